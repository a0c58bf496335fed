using System;
using System.Collections.Generic;
using Lidgren.Network;

namespace TE.Lidgren
{
    /// <summary>
    /// Provides server communication using the Lidgren network libraries.
    /// </summary>
    public class Lidgren_Server : Lidgren_Communicator, IServerCommunication
    {
        #region Members
        private const string MSG_SHUTDOWN = "bye";
        private const int MAX_CONNECTIONS = 100;

        private readonly INetworkSettingsProvider settings;
        private NetServer server;
        private IServerToMasterServerCommunication masterServer;

        // We're gonna send an encrypted message once the client connects so that all following messages are encrypted,
        // but in the meantime, encrypt it with a secret key.
        private string outGoingMsgEncryptionKey;
        private NetEncryption outGoingMsgEncryption;
        private NetPeerConfiguration config;

        private ServerInfo serverInfo;
        private ServerStatus status;

        private List<NetConnection> connectionsToBroadCastTo = new List<NetConnection>();
        private IIncomingMessageHandler messageHandler;

        private bool disposed = false;

        private bool started = false;
        private bool connected = false;
        private int usedConnections = 0;
        #endregion
        #region Constructor
        /// <summary>
        /// Creates a new server instance.
        /// <param name="serverInfo">Information about the server.</param>
        /// <param name="settings">Additional settings.</param>
        /// </summary>
        public Lidgren_Server(ServerInfo serverInfo, INetworkSettingsProvider settings)
        {
            this.serverInfo = serverInfo;
            this.settings = settings;

            config = new NetPeerConfiguration(settings.AppIdentifier);
            config.EnableMessageType(NetIncomingMessageType.ConnectionApproval);
            config.EnableMessageType(NetIncomingMessageType.UnconnectedData);
            if (serverInfo.IsLocal)
                config.EnableMessageType(NetIncomingMessageType.DiscoveryRequest);
            config.UseMessageRecycling = true;
            config.MaximumConnections = MAX_CONNECTIONS;
            config.Port = serverInfo.ExternalIP.Port;
            config.ConnectionTimeout = settings.ServerTimeoutSeconds;

            server = new NetServer(config);
            peer = server; // Set this in the communicator base class as well.

            // Create encryption for all outgoing messages.
            outGoingMsgEncryptionKey = settings.GenerateEncryptionKey();
            outGoingMsgEncryption = settings.CreateEncryptionObject(outGoingMsgEncryptionKey);

            if (!serverInfo.IsLocal)
            {
                // Create a HTTP communication with the master server, this is used to add this server to the 
                // list of servers that people can join from the internet.
                status = ServerStatus.Registering;
                masterServer = new ServerToMasterserverCommunicationHttp(settings.MasterServerUrl, this);
                masterServer.AddServer(serverInfo);
            }
            else
            {
                // Started listening for local connections immediately.
                server.Start();

                status = ServerStatus.Hosting;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the registration status with the master server; a local server registers nowhere and reads OK.
        /// </summary>
        public MasterserverCommunicationStatus RegistrationStatus
        {
            get { return this.masterServer != null ? this.masterServer.RegistrationStatus : MasterserverCommunicationStatus.OK; }
        }

        /// <summary>
        /// Gets or sets the boolean value indicating if verbose debug messages are enabled or not.
        /// </summary>
        public bool VerboseDebugMessages { get; set; }
        /// <summary>
        /// Gets the number of currently connected clients
        /// </summary>
        public int ConnectedClientCount
        {
            get { return server.ConnectionsCount; }
        }

        public NetPeerConfiguration Config
        {
            get { return server.Configuration; }
        }

        #endregion
        #region Public
        /// <summary>
        /// Updates the server's internal state.
        /// </summary>
        public void Update(float realDeltaTime)
        {
            switch (status)
            {
                case ServerStatus.Registering:
                    this.HandleRegistering(realDeltaTime);
                    break;

                case ServerStatus.Hosting:
                    this.HandleHeartbeats(realDeltaTime);
                    this.HandleMessages();
                    break;
            }
        }
        /// <summary>
        /// Register a handler so it can handle incoming messages from clients.
        /// </summary>
        /// <param name="handler">The handler for incoming messages.</param>
        public void RegisterIncomingMessageHandler(IIncomingMessageHandler handler)
        {
            this.messageHandler = handler;
        }
        /// <summary>
        /// Closes the running server. Will always call shutdown, but always be explicit to make code readable!
        /// </summary>
        /// <param name="reason"></param>
        public void Shutdown(string reason)
        {
            server.Shutdown(reason);
            started = false;
        }
        public void SendToAllButOneClient(NetOutgoingMessage msg, NetConnection clientToNotBroadcastTo, NetDeliveryMethod deliveryMethod, int sequenceChannel)
        {
            outGoingMsgEncryption.Encrypt(msg);
            connectionsToBroadCastTo.Clear();
            int connectionsCount = server.Connections.Count;
            for (int i = 0; i < connectionsCount; i++)
            {
                NetConnection c = server.Connections[i];
                if (c != clientToNotBroadcastTo && GetConnectionInfo(c).IsInitialized)
                {
                    connectionsToBroadCastTo.Add(c);
                }
            }

            if (connectionsToBroadCastTo.Count > 0)
                server.SendMessage(msg, connectionsToBroadCastTo, deliveryMethod, sequenceChannel);
        }
        #endregion
        #region Private methods
        #region Handle messages
        private void HandleRegistering(float realDeltaTime)
        {
            // If this is a global server, then we are going to communicate
            // with the master server first to register and get a server ID.
            if (!serverInfo.IsLocal)
                this.masterServer.HandleRegistering(realDeltaTime);
        }

        private void HandleHeartbeats(float realDeltaTime)
        {
            int nrOfCharactersPerClient = 35; // 32 characters for the client's ID + Username = ~20 bytes

            if (!serverInfo.IsLocal)
                this.masterServer.HandleHeartbeats(realDeltaTime, serverInfo, nrOfCharactersPerClient);
        }

        private void HandleMessages()
        {
            NetIncomingMessage msg;
            while ((msg = server.ReadMessage()) != null)
            {
                NetConnection connection = msg.SenderConnection;
                NetworkConnectionInfo connectionInfo = (NetworkConnectionInfo)GetConnectionInfo(connection);

                // Decrypt the message using the normal encryption method; only data comes from the client, status
                // changes come from Lidgren itself.
                if (connectionInfo != null && msg.MessageType == NetIncomingMessageType.Data)
                    connectionInfo.DecryptMessage(msg);

                switch (msg.MessageType)
                {
                    case NetIncomingMessageType.VerboseDebugMessage:
                    case NetIncomingMessageType.DebugMessage:
                    case NetIncomingMessageType.WarningMessage:
                    case NetIncomingMessageType.ErrorMessage:
                        if (VerboseDebugMessages)
                        {
                            string debugMessage = msg.ReadString();
                            messageHandler.HandleDebugMessage(debugMessage);
                        }
                        break;

                    case NetIncomingMessageType.DiscoveryRequest:
                        if (serverInfo.IsLocal)
                            SendLanDiscoveryResponse(msg);
                        break;

                    case NetIncomingMessageType.StatusChanged:
                        string text;
                        NetConnectionStatus statusReason = (NetConnectionStatus)msg.ReadByte();

                        switch (statusReason)
                        {
                            case NetConnectionStatus.Disconnected:
                                messageHandler.OnClientDisconnected(GetConnectionInfo(connection));
                                break;

                            default:
                                if (VerboseDebugMessages)
                                {
                                    try
                                    {
                                        text = msg.ReadString();
                                        messageHandler.HandleDebugMessage(NetUtility.ToHexString(msg.SenderConnection.RemoteUniqueIdentifier) + " " + statusReason + ": " + text);
                                    }
                                    catch (Exception) { }
                                }
                                break;

                            case NetConnectionStatus.RespondedAwaitingApproval:
                            case NetConnectionStatus.RespondedConnect:
                            case NetConnectionStatus.Connected:
                                break;
                        }
                        break;

                    case NetIncomingMessageType.ConnectionApproval:
                        try
                        {
                            // Initial init procedure, make sure the client has the correct game version, and 
                            // has otherwise good data to join.
                            if (HasFreeConnections() && messageHandler.CanClientConnect(msg))
                            {
                                // Approve them; once connected, the client starts the negotiation with a ConnectionInit message
                                // (nothing can be sent to it before that).
                                msg.SenderConnection.Approve();
                                NetworkConnectionInfo netInfo = new NetworkConnectionInfo(msg.SenderConnection, settings, true);
                                msg.SenderConnection.Tag = netInfo;
                            }
                            else
                                msg.SenderConnection.Deny("Connection not approved");
                        }
                        catch (NetException)
                        {
                            msg.SenderConnection.Deny("Bad approve data, go away!");
                        }
                        break;

                    case NetIncomingMessageType.Data:
                        byte id = msg.ReadByte();

                        // Check if the message is a connectionInit message.
                        if (id != MessageIDs.ConnectionInit)
                        {
                            // Handle it
                            if (messageHandler != null)
                                messageHandler.HandleMessage(GetConnectionInfo(connection), id, msg);
                        }
                        else
                        {
                            // This is an init message, handle it.
                            HandleClientConnectionInit(msg);
                        }
                        break;

                    case NetIncomingMessageType.UnconnectedData:
                        byte nextByte = msg.ReadByte();
                        string appIdentifier = msg.ReadString();
                        int appVersion = msg.ReadInt32();

                        if (appIdentifier == settings.AppIdentifier && appVersion == settings.Version)
                            SendNatPunchMessage(new NatPunchData(msg.SenderEndPoint, msg.SenderEndPoint, true));

                        // NOTE: This will trigger the peer to send an empty message to the recieving party, and thus add it as a 
                        // connection option to the server face. However, this is 'unsafe', as it is up to the client to decide 
                        // whether we let them into the game or not. We could easily add the feature to only let people in on this
                        // request if this particular client actually has already been discovered with it using hole punching. This
                        // would however make it impossible to "force-join" a client without using hole-punching, and bypass a global
                        // master server.
                        break;

                    default:
                        if (VerboseDebugMessages)
                        {
                            messageHandler.HandleDebugMessage("Unhandled network message type: " + msg.MessageType + " " + msg.LengthBytes + " bytes " + msg.DeliveryMethod + "|" + msg.SequenceChannel);
                        }
                        break;
                }

                server.Recycle(msg);
            }
        }

        /// <summary>
        /// Handle the initial message from each client.
        /// </summary>
        /// <param name="msg">The incoming message.</param>
        private void HandleClientConnectionInit(NetIncomingMessage msg)
        {
            byte step;

            if (msg.LengthBytes > 0)
            {
                step = msg.ReadByte();
            }
            else
            {
                step = 0;
            }

            switch (step)
            {
                default:
                    {
                        break;
                    }
                // Connection init step 0 - Exchange encryption keys
                case ConnectionInitStep.EncryptionKeys:
                    {
                        NetConnection connection = msg.SenderConnection; // We can safely assume tag is NetworkConnectionInfo, as this will only ever be called after ConnectionApproval.
                        NetworkConnectionInfo connectionInfo = (NetworkConnectionInfo)GetConnectionInfo(connection);

                        // Generate a new secret key and an xor encryption object for subsequent comminutaction with this client.
                        string messageKey = settings.GenerateEncryptionKey();

                        // Create a new init message
                        NetOutgoingMessage initMsg = CreateMessage(MessageIDs.ConnectionInit);
                        initMsg.Write(ConnectionInitStep.EncryptionKeys);
                        initMsg.Write(messageKey); // This key is for subsequent messages TO THE CLIENT.
                        initMsg.Write(outGoingMsgEncryptionKey); // This is the key for messages THIS SERVER is sending.

                        // Send to the client, use a one-time xor encryption for this message only.
                        SendMessage(initMsg, connectionInfo, NetDeliveryMethod.ReliableOrdered);
                        connectionInfo.SetEncryption(messageKey); // When we get subsequent messages, that this client encrypted with the messageKey we just sent, we can decrypt them.
                    }
                    break;
                // Connection init step 1 - Client has got the encryption keys
                case ConnectionInitStep.EncryptionOK:
                    {
                        NetConnection connection = msg.SenderConnection; // We can safely assume tag is NetworkConnectionInfo, as this will only ever be called after ConnectionApproval.
                        NetworkConnectionInfo connectionInfo = (NetworkConnectionInfo)GetConnectionInfo(connection);

                        // Check that the encryption key sent from the client is correct, so that we are indeed able to send and receive data to
                        // and from this client.
                        string validationKey = msg.ReadString();
                        if (connectionInfo.EncryptionKey == validationKey)
                        {
                            // Create a new init message
                            NetOutgoingMessage initMsg = CreateMessage(MessageIDs.ConnectionInit);
                            initMsg.Write(ConnectionInitStep.EncryptionOK);

                            // Send to the client, use one time xor encryption for this message only.
                            SendMessage(initMsg, connectionInfo, NetDeliveryMethod.ReliableOrdered);
                        }
                        else
                            connection.Disconnect("Incorrect encryption data.");
                    }
                    break;
                // Connection init step 2 - User is sending user-infromation and is now above 0 joinned from now on.
                case ConnectionInitStep.UserInfo:
                    {
                        NetConnection connection = msg.SenderConnection; // We can safely assume tag is NetworkConnectionInfo, as this will only ever be called after ConnectionApproval.
                        NetworkConnectionInfo connectionInfo = (NetworkConnectionInfo)GetConnectionInfo(connection);

                        // Read the user name sent by the client.
                        string username = msg.ReadString();

                        connectionInfo.UserName = username;

                        // Create a new init message
                        NetOutgoingMessage initMsg = CreateMessage(MessageIDs.ConnectionInit);
                        initMsg.Write(ConnectionInitStep.UserInfo);

                        // Send to the client, use the standard secure encryption
                        SendMessage(initMsg, connectionInfo, NetDeliveryMethod.ReliableOrdered);
                        connectionInfo.IsInitialized = true;

                        messageHandler.OnClientConnected(connectionInfo);
                    }
                    break;
            }
        }

        private void SendLanDiscoveryResponse(NetIncomingMessage msg)
        {
            NetOutgoingMessage response = server.CreateMessage();
            string tag = serverInfo.ToString();

            response.Write(tag);
            server.SendDiscoveryResponse(response, msg.SenderEndPoint);
        }
        #endregion
        private bool HasFreeConnections()
        {
            return this.usedConnections < MAX_CONNECTIONS;
        }
        #endregion
        #region Explicit methods
        internal override void SendMessage(NetOutgoingMessage msg, NetworkConnectionInfo connectionInfo, NetDeliveryMethod deliveryMethod)
        {
            if (connectionInfo.IsEncrypted)
                outGoingMsgEncryption.Encrypt(msg);

            peer.SendMessage(msg, connectionInfo.LowLevelConnection, deliveryMethod);
        }

        internal override void SendMessage(NetOutgoingMessage msg, NetworkConnectionInfo connection, NetDeliveryMethod deliveryMethod, int sequenceChannel)
        {
            if (connection.IsEncrypted)
                outGoingMsgEncryption.Encrypt(msg);

            peer.SendMessage(msg, connection.LowLevelConnection, deliveryMethod, sequenceChannel);
        }
        #endregion
        #region IDisposable
        public void Dispose()
        {
            // Dispose of the managed resources.
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release managed resources
                if (disposed == false)
                {
                    if (server != null)
                        server.Shutdown("bye");

                    started = false;
                }
            }
        }
        #endregion
        #region IServerCommunication

        public INetworkSettingsProvider Settings
        {
            get { return this.settings; }
        }

        public IIncomingMessageHandler MessageHandler
        {
            get { return this.messageHandler; }
        }

        public void SendNatPunchMessage(NatPunchData joiner)
        {
            Lidgren_NatHelper.SendNatPunchMessage(server, joiner, settings);
        }

        public void Die()
        {
            this.Shutdown("Lost connection with the master server.");
            this.status = ServerStatus.Closed;
        }

        public void OnRegisteredToMasterServer(int id, string privateKey)
        {
            this.serverInfo.SetCredentials(id, privateKey);
            this.server.Start();
            this.status = ServerStatus.Hosting;
            this.messageHandler.HandleDebugMessage("Server created and registered succesfully.");
        }

        public void OnCouldNotRegisterToMasterServer(MasterserverCommunicationStatus response)
        {
            this.Shutdown("Could not register to master server.");
            this.status = ServerStatus.Closed;

            if (VerboseDebugMessages)
                this.messageHandler.HandleDebugMessage("Could not create server: " + response);
        }

        #endregion
    }
}
