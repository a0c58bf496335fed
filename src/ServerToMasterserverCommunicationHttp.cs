/*
 * Registers a game server with a master server over HTTP and keeps it listed with periodic
 * heartbeats, reporting results to an IServerCommunication. AddServer starts an asynchronous
 * request and sets the status to WAITING; the caller then polls HandleRegistering each frame until
 * the fetch finishes or fails. HandleHeartbeats accumulates time, starts a heartbeat once the
 * configured interval has passed and polls it on later calls. Registration and heartbeat share the
 * single http field, so a new heartbeat replaces whichever request was being polled.
 */
namespace TE
{
    using System.Collections.Generic;

    public class ServerToMasterserverCommunicationHttp : IServerToMasterServerCommunication
    {
        /// <summary>
        /// Seconds accumulated toward the next heartbeat.
        /// </summary>
        private float timeSinceLastHeartbeat;
        /// <summary>
        /// Filled by the heartbeat parser and emptied after every listed client has been punched.
        /// </summary>
        List<NatPunchData> clientsWaitingToJoin = new List<NatPunchData>();

        /// <summary>
        /// True from starting a heartbeat until its response finishes or errors.
        /// </summary>
        private bool waitingHeartbeatResponse;

        private MasterserverCommunicationHttpHelper masterServer;
        private HttpFetcherThreaded http;

        private IServerCommunication serverCommunication;

        public ServerToMasterserverCommunicationHttp(string masterServerUrl, IServerCommunication communication)
        {
            this.masterServer = new MasterserverCommunicationHttpHelper(masterServerUrl);
            this.serverCommunication = communication;
        }

        /// <summary>
        /// AddServer must run first, because http is null until a request exists. A still-pending
        /// fetch returns without changing the status.
        /// </summary>
        public void HandleRegistering(float realDeltaTime)
        {
            switch (http.PageFetchState)
            {
                case HttpFetchState.Finished:
                    string httpSource = http.PageSource;
                    int port;
                    string serverId;
                    MasterserverCommunicationStatus state = masterServer.ParseAddServerResponse(httpSource, out port, out serverId);

                    if(state == MasterserverCommunicationStatus.OK)
                    {
                        serverCommunication.OnRegisteredToMasterServer(port, serverId);
                        this.RegistrationStatus = MasterserverCommunicationStatus.OK;
                    }
                    else
                    {
                        serverCommunication.OnCouldNotRegisterToMasterServer(state);
                        this.RegistrationStatus = state;
                    }
                    break;
                case HttpFetchState.Error:
                    this.RegistrationStatus = MasterserverCommunicationStatus.INTERNALERROR_MASTERSERVER_CONNECTIONERROR;
                    serverCommunication.MessageHandler.HandleDebugMessage("Could not create server: Masterserver connection error.");
                    serverCommunication.OnCouldNotRegisterToMasterServer(this.RegistrationStatus);
                    break;
                default:
                    return;
            }
        }

        public void HandleHeartbeats(float realDeltaTime, ServerInfo serverInfo, int pingMilliseconds)
        {
            timeSinceLastHeartbeat += realDeltaTime;
            // The interval is subtracted, not reset, so leftover time carries over. Example:
            // interval 30, accumulated 30.5 sends a heartbeat and keeps 0.5.
            if (timeSinceLastHeartbeat > serverCommunication.Settings.TimeBetweenServerHeartbeatsInSeconds)
            {
                waitingHeartbeatResponse = true;
                http = masterServer.Hearbeat(serverInfo, pingMilliseconds);
                timeSinceLastHeartbeat -= serverCommunication.Settings.TimeBetweenServerHeartbeatsInSeconds;
            }
            if (waitingHeartbeatResponse)
            {
                switch (http.PageFetchState)
                {
                    case HttpFetchState.Finished:
                        string httpSource = http.PageSource;

                        MasterserverCommunicationStatus result = masterServer.ParseHearbeatResponse(httpSource, ref clientsWaitingToJoin);

                        if (result == MasterserverCommunicationStatus.OK)
                        {
                            serverCommunication.MessageHandler.HandleDebugMessage("Hearbeat successful.");
                            // Each client the master server listed as waiting gets a NAT punch
                            // message from this server.
                            foreach (NatPunchData client in clientsWaitingToJoin)
                            {
                                serverCommunication.SendNatPunchMessage(client);

                                serverCommunication.MessageHandler.HandleDebugMessage("   " + client.InternalIPEndPoint + " wants to join.");
                            }
                            clientsWaitingToJoin.Clear();
                        }
                        else
                        {
                            serverCommunication.MessageHandler.HandleDebugMessage("Hearbeat error: " + result);
                            // Only ERROR_SERVER_DEAD shuts the server down; other errors are just
                            // logged.
                            if(result == MasterserverCommunicationStatus.ERROR_SERVER_DEAD)
                            {
                                serverCommunication.Die();
                            }
                        }

                        waitingHeartbeatResponse = false;
                        break;
                    case HttpFetchState.Error:
                        waitingHeartbeatResponse = false;
                        serverCommunication.MessageHandler.HandleDebugMessage("Hearbeat error: Connection error.");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sets WAITING before the request so a status read in between never shows an old result.
        /// </summary>
        public void AddServer(ServerInfo info)
        {
            this.RegistrationStatus = MasterserverCommunicationStatus.WAITING;
            http = masterServer.AddServer(info);
        }

        #region IServerToMasterServerCommunication-members

        public MasterserverCommunicationStatus RegistrationStatus { get; private set; }

        #endregion
    }
}
