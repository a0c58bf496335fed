/*
 * Exercises Lidgren_Server over loopback, first as a LAN server answering discovery, running the
 * connection handshake, routing messages, refusing clients and answering punch requests, then as
 * an internet server that registers with HttpMasterServer, is listed by
 * ClientServerListFetcherIntenet and joined through ClientToMasterserverCommunicationHttp. Each
 * test builds the server from Settings and registers a Handler that records every callback as
 * text. Nothing advances on its own: state changes only when a test calls Update, HandleJoin or
 * Client.Pump, so each assertion waits behind the bounded static Pump helper. Most tests shut
 * their peers down in finally blocks, so sockets are released even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lidgren.Network;
using MasterServer;
using TE;
using TE.Lidgren;
using Xunit;

namespace TrueEngine.Tests
{
    /// <summary>
    /// Lidgren_Server on the LAN and through the stand-in master server, with plain Lidgren clients doing the
    /// client's half of the key exchange; loopback only, every wait bounded.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Fixed settings shared by the server, the list fetcher and the join code; MasterServerUrl
        /// is the only settable value and is filled in once a master server's URL is known. The
        /// version is 3 and only equal versions count as compatible, and the tests expect a punch
        /// request carrying version 4 to go unanswered.
        /// </summary>
        private class Settings : INetworkSettingsProvider
        {
            // NetEncryption objects need a peer, which they do not use for XOR.
            private static readonly NetPeer keyPeer = new NetPeer(new NetPeerConfiguration("TrueEngineTests"));

            public string AppIdentifier { get { return "TrueEngineTests"; } }
            public int Version { get { return 3; } }
            public string MasterServerUrl { get; set; }
            public int TimeBetweenServerHeartbeatsInSeconds { get { return 30; } }
            public int ServerPort { get { return 0; } }
            public int ClientPort { get { return 0; } }
            public int ServerTimeoutSeconds { get { return 5; } }
            public int ClientTimeoutSeconds { get { return 5; } }
            public bool IsEncrypted { get { return true; } }
            public string PlayerName { get { return "player"; } }
            /// <summary>
            /// The "N" format gives 32 hex digits without dashes, and each call returns a new key.
            /// </summary>
            public string GenerateEncryptionKey() { return Guid.NewGuid().ToString("N"); }
            /// <summary>
            /// Every encryption object shares the single static keyPeer, so creating keys never
            /// starts another peer.
            /// </summary>
            public NetEncryption CreateEncryptionObject(string key) { return new NetXorEncryption(keyPeer, key); }
            public bool AreVersionsCompatible(int clientVersion, int serverVersion) { return clientVersion == serverVersion; }
        }

        /// <summary>
        /// Plays the message handler, the discovery retriever and the client side of a join at
        /// once, turning each callback into a string or list entry so tests can compare exact
        /// results.
        /// </summary>
        private class Handler : IIncomingMessageHandler, IServerDiscoveryResultRetriver, IClientCommunication
        {
            /// <summary>
            /// Read by CanClientConnect; when false, the tests expect the server to refuse the
            /// connection with "Connection not approved".
            /// </summary>
            public bool Allow = true;
            public readonly Dictionary<string, NetworkConnectionInfo> Connected = new Dictionary<string, NetworkConnectionInfo>();
            public readonly List<string> Messages = new List<string>(), Disconnected = new List<string>(), Debug = new List<string>();
            public readonly List<ServerInfo> Servers = new List<ServerInfo>();
            public readonly List<string> Joins = new List<string>();

            public void HandleMessage(NetworkConnectionInfo sender, byte messageType, NetIncomingMessage msg) { Messages.Add(sender.UserName + " " + messageType + " " + msg.ReadString()); }
            public void HandleDebugMessage(string msg) { Debug.Add(msg); }
            /// <summary>
            /// Reads the hail string that Client.Connect writes, so approval needs both Allow and
            /// the matching application name.
            /// </summary>
            public bool CanClientConnect(NetIncomingMessage msg) { return Allow && msg.ReadString() == "TrueEngineTests"; }
            /// <summary>
            /// Keyed by user name, so a second connection with the same name replaces the first
            /// entry instead of adding one.
            /// </summary>
            public void OnClientConnected(NetworkConnectionInfo connectionInfo) { Connected[connectionInfo.UserName] = connectionInfo; }
            public void OnClientDisconnected(NetworkConnectionInfo connectionInfo) { Disconnected.Add(connectionInfo.UserName); }
            public void OnServerDiscovered(ServerInfo server) { Servers.Add(server); }
            public INetworkSettingsProvider Settings { get; set; }
            public IIncomingMessageHandler MessageHandler { get { return this; } }
            /// <summary>
            /// Entries look like "Connecting 29", and the internet test parses the number from
            /// index 11, the length of "Connecting ".
            /// </summary>
            public void UpdateJoinInfo(ClientStatus clientStatus, int estimatedTimeToActualJoin) { Joins.Add(clientStatus + " " + estimatedTimeToActualJoin); }
            public void OnCouldNotJoin(MasterserverCommunicationStatus response) { Joins.Add("could not " + response); }
            public void OnMasterServerCommunicationError() { Joins.Add("communication error"); }
        }

        /// <summary>
        /// The client's half: asks for the keys once connected, proves it got them, sends its name.
        /// </summary>
        private class Client
        {
            /// <summary>
            /// A raw Lidgren client that does by hand what the engine's client would do, so each
            /// handshake step can be driven and faked.
            /// </summary>
            public readonly NetClient Peer;
            public readonly List<string> Data = new List<string>(), Unconnected = new List<string>();
            /// <summary>
            /// Status starts empty rather than null, so StartsWith checks work before any status
            /// change has arrived; it later holds "&lt;status&gt; &lt;reason&gt;".
            /// </summary>
            public string Discovered, Status = "";
            /// <summary>
            /// WrongKey makes the client echo "wrong" instead of the key it received, which the
            /// server is expected to answer by disconnecting it.
            /// </summary>
            public bool Initialized, WrongKey;
            private readonly string name;
            /// <summary>
            /// Both stay null until the keys message arrives, so that message is read without
            /// decryption; toServer must be set before Send is asked to encrypt.
            /// </summary>
            private NetEncryption toServer, fromServer;

            public Client(string name)
            {
                this.name = name;
                // Bound to loopback, with discovery responses and unconnected data enabled so Pump
                // receives them.
                NetPeerConfiguration config = new NetPeerConfiguration("TrueEngineTests") { LocalAddress = IPAddress.Loopback };
                config.EnableMessageType(NetIncomingMessageType.DiscoveryResponse);
                config.EnableMessageType(NetIncomingMessageType.UnconnectedData);
                Peer = new NetClient(config);
                Peer.Start();
            }

            public void Connect(int port)
            {
                // The hail carries the application name that Handler.CanClientConnect checks
                // during approval.
                NetOutgoingMessage hail = Peer.CreateMessage();
                hail.Write("TrueEngineTests");
                Peer.Connect("127.0.0.1", port, hail);
            }

            /// <summary>
            /// Values are written in the order given and must be bytes or strings; anything else
            /// fails the string cast. Encryption covers the whole payload, message id included, and
            /// happens only after everything is written.
            /// </summary>
            public void Send(bool encrypted, params object[] values)
            {
                NetOutgoingMessage msg = Peer.CreateMessage();
                foreach (object value in values)
                {
                    if (value is byte) msg.Write((byte)value); else msg.Write((string)value);
                }
                if (encrypted) msg.Encrypt(toServer);
                Peer.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
            }

            /// <summary>
            /// Drains every queued message and drives the handshake: on Connected it asks
            /// unencrypted for the keys, then echoes the first received key encrypted, then sends
            /// its name after EncryptionOK comes back; any other init step from the server marks it
            /// Initialized.
            /// </summary>
            public void Pump()
            {
                NetIncomingMessage msg;
                while ((msg = Peer.ReadMessage()) != null)
                {
                    switch (msg.MessageType)
                    {
                        case NetIncomingMessageType.DiscoveryResponse:
                            Discovered = msg.ReadString();
                            break;
                        case NetIncomingMessageType.UnconnectedData:
                            Unconnected.Add(msg.ReadByte() + " " + msg.ReadString() + " " + msg.ReadInt32());
                            break;
                        case NetIncomingMessageType.StatusChanged:
                            // A status change carries the status byte and a reason string, giving
                            // texts such as "Disconnected bye" that the tests compare against.
                            NetConnectionStatus status = (NetConnectionStatus)msg.ReadByte();
                            Status = status + " " + msg.ReadString();
                            if (status == NetConnectionStatus.Connected)
                                Send(false, MessageIDs.ConnectionInit, ConnectionInitStep.EncryptionKeys);
                            break;
                        case NetIncomingMessageType.Data:
                            // Once keys are set, every data message is decrypted before its id is
                            // read.
                            if (fromServer != null) msg.Decrypt(fromServer);
                            byte id = msg.ReadByte();
                            if (id != MessageIDs.ConnectionInit)
                            {
                                Data.Add(id + " " + msg.ReadString());
                                break;
                            }
                            byte step = msg.ReadByte();
                            if (step == ConnectionInitStep.EncryptionKeys)
                            {
                                string messageKey = msg.ReadString();
                                // The first key encrypts traffic to the server and the second
                                // decrypts traffic from it; the echo below is encrypted with the
                                // first key.
                                toServer = new NetXorEncryption(Peer, messageKey);
                                fromServer = new NetXorEncryption(Peer, msg.ReadString());
                                Send(true, MessageIDs.ConnectionInit, ConnectionInitStep.EncryptionOK, WrongKey ? "wrong" : messageKey);
                            }
                            else if (step == ConnectionInitStep.EncryptionOK)
                                Send(true, MessageIDs.ConnectionInit, ConnectionInitStep.UserInfo, name);
                            else
                                Initialized = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Calls step and then checks until, sleeping 5 ms between rounds; returns true as soon as
        /// until holds and false once the deadline passes. With until always false it simply keeps
        /// pumping for the whole period, which the tests use to catch late or stray deliveries.
        /// </summary>
        private static bool Pump(Func<bool> until, Action step, int milliseconds = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                step();
                if (until()) return true;
                Thread.Sleep(5);
            }
            return false;
        }

        /// <summary>
        /// Binds a loopback UDP socket to port 0 so the OS picks a port, reads that port and
        /// releases it when the using block disposes the socket.
        /// </summary>
        private static int FreeUdpPort()
        {
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// Same approach for TCP, used for the HTTP master servers and listeners.
        /// </summary>
        private static int FreeTcpPort()
        {
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        [Fact]
        public void LanServer_AnswersDiscovery_RunsKeyExchange_HandsOnMessages_SendsToAllButOne_ShutsDown()
        {
            int port = FreeUdpPort();
            Lidgren_Server server = new Lidgren_Server(new ServerInfo("lan game", new IPEndPoint(IPAddress.Loopback, port), true), new Settings());
            // A LAN server needs no master server, so its registration status is expected to be OK
            // right after construction.
            Assert.Equal(MasterserverCommunicationStatus.OK, server.RegistrationStatus);
            Handler handler = new Handler();
            server.RegisterIncomingMessageHandler(handler);
            Client alice = new Client("alice"), bob = new Client("bob");
            // One round advances the server by 0.01 seconds and drains both clients.
            Action step = () => { server.Update(0.01f); alice.Pump(); bob.Pump(); };
            try
            {
                alice.Peer.DiscoverKnownPeer("127.0.0.1", port);
                Assert.True(Pump(() => alice.Discovered != null, step));
                // The discovery response is a ServerInfo string; the true flag matches the LAN
                // flag given to the constructor above.
                ServerInfo found = ServerInfo.Parse(alice.Discovered, true);
                Assert.Equal("lan game", found.Name);
                Assert.Equal(port, found.ExternalIP.Port);

                alice.Connect(port);
                bob.Connect(port);
                Assert.True(Pump(() => alice.Initialized && bob.Initialized, step));
                // Sorted because dictionary key order is not something to assert on.
                Assert.Equal(new[] { "alice", "bob" }, handler.Connected.Keys.OrderBy(k => k));

                // Type byte 5 followed by the text; the expected "alice 5 hello" shows the server
                // decrypted the message and passed the type separately from the body.
                alice.Send(true, (byte)5, "hello");
                Assert.True(Pump(() => handler.Messages.Count > 0, step));
                Assert.Equal("alice 5 hello", handler.Messages.Single());

                NetOutgoingMessage news = server.CreateMessage(7);
                news.Write("news");
                // The first client's connection is the one excluded, so only the second should
                // receive type 7.
                server.SendToAllButOneClient(news, handler.Connected["alice"].LowLevelConnection, NetDeliveryMethod.ReliableOrdered, 0);
                Assert.True(Pump(() => bob.Data.Count > 0, step));
                // Keeps pumping for 200 ms so a duplicate to the second client or a stray copy to
                // the first would show up before the checks.
                Pump(() => false, step, 200);
                Assert.Equal(new[] { "7 news" }, bob.Data);
                Assert.Empty(alice.Data);

                // A leaving client reaches the handler although its messages were encrypted.
                alice.Peer.Disconnect("quit");
                // The server is expected to report the departure to the handler under the user
                // name sent during the handshake.
                Assert.True(Pump(() => handler.Disconnected.Count > 0, step));
                Assert.Equal(new[] { "alice" }, handler.Disconnected);
                // Bob is the only client left: sending to all but him reaches nobody and must not throw.
                NetOutgoingMessage none = server.CreateMessage(7);
                server.SendToAllButOneClient(none, handler.Connected["bob"].LowLevelConnection, NetDeliveryMethod.ReliableOrdered, 0);

                server.Shutdown("bye");
                // Only the remaining client is pumped, since the server has been shut down.
                Assert.True(Pump(() => bob.Status == "Disconnected bye", bob.Pump));
            }
            finally
            {
                // Runs even after a failed assertion, so no peer keeps its socket bound.
                alice.Peer.Shutdown("");
                bob.Peer.Shutdown("");
                server.Shutdown("");
            }
        }

        [Fact]
        public void LanServer_RefusesUnapprovedClient_DropsWrongKey_AnswersOnlyMatchingPunchRequest()
        {
            int port = FreeUdpPort();
            Lidgren_Server server = new Lidgren_Server(new ServerInfo("lan game", new IPEndPoint(IPAddress.Loopback, port), true), new Settings());
            // Starts refusing, so the first client is turned away before any key exchange.
            Handler handler = new Handler { Allow = false };
            server.RegisterIncomingMessageHandler(handler);
            Client eve = new Client("eve"), mallory = new Client("mallory") { WrongKey = true }, punch = new Client("punch");
            Action step = () => { server.Update(0.01f); eve.Pump(); mallory.Pump(); punch.Pump(); };
            try
            {
                eve.Connect(port);
                Assert.True(Pump(() => eve.Status.StartsWith("Disconnected"), step));
                Assert.Equal("Disconnected Connection not approved", eve.Status);

                // Approval is re-enabled so the next client gets through approval and fails only
                // at the key check.
                handler.Allow = true;
                mallory.Connect(port);
                Assert.True(Pump(() => mallory.Status.StartsWith("Disconnected"), step));
                Assert.Equal("Disconnected Incorrect encryption data.", mallory.Status);
                // A client dropped for a wrong key must never reach OnClientConnected.
                Assert.Empty(handler.Connected);

                // Each request is a zero byte, the application name and a version; the version-4
                // request comes first so an answer to it could not be missed.
                foreach (int version in new[] { 4, 3 })
                {
                    NetOutgoingMessage request = punch.Peer.CreateMessage();
                    request.Write((byte)0);
                    request.Write("TrueEngineTests");
                    request.Write(version);
                    punch.Peer.SendUnconnectedMessage(request, new IPEndPoint(IPAddress.Loopback, port));
                }
                Assert.True(Pump(() => punch.Unconnected.Count > 0, step));
                // The extra 200 ms makes sure no second reply, for version 4, arrives late.
                Pump(() => false, step, 200);
                // The reply is expected to be type byte 1, the application name and the matching
                // version 3.
                Assert.Equal(new[] { "1 TrueEngineTests 3" }, punch.Unconnected);
            }
            finally
            {
                eve.Peer.Shutdown("");
                mallory.Peer.Shutdown("");
                punch.Peer.Shutdown("");
                server.Shutdown("");
            }
        }

        /// <summary>
        /// A false LAN flag makes the server register with the master server; this pumps only until
        /// the status leaves WAITING, and the caller checks which outcome it was.
        /// </summary>
        private static Lidgren_Server StartInternetServer(Settings settings, Handler handler, out ServerInfo info)
        {
            // info is handed back so tests can compare the listing against it and join or connect
            // by its port.
            info = new ServerInfo("net game", new IPEndPoint(IPAddress.Loopback, FreeUdpPort()), false);
            Lidgren_Server server = new Lidgren_Server(info, settings);
            server.RegisterIncomingMessageHandler(handler);
            Assert.True(Pump(() => server.RegistrationStatus != MasterserverCommunicationStatus.WAITING, () => server.Update(0.01f)));
            return server;
        }

        /// <summary>
        /// Tells the master server the client's real loopback port, which is where the server later
        /// punches, then pumps HandleJoin until the join status leaves WAITING.
        /// </summary>
        private static ClientToMasterserverCommunicationHttp Join(Settings settings, Handler handler, ServerInfo server, Client client)
        {
            ClientToMasterserverCommunicationHttp join = new ClientToMasterserverCommunicationHttp(settings, handler);
            join.Join(server, new IPEndPoint(IPAddress.Loopback, client.Peer.Port));
            Assert.True(Pump(() => join.JoinStatus != MasterserverCommunicationStatus.WAITING, join.HandleJoin));
            return join;
        }

        [Fact]
        public void InternetServer_Registers_IsListedOnce_ClientJoins_HeartbeatPunchesClient()
        {
            Settings settings = new Settings();
            Handler handler = new Handler { Settings = settings };
            Client carol = new Client("carol");
            Lidgren_Server server = null;
            using (HttpMasterServer master = new HttpMasterServer(FreeTcpPort()))
            {
                settings.MasterServerUrl = master.Url;
                // Created only after MasterServerUrl is set, so it talks to this master server.
                ClientServerListFetcherIntenet fetcher = new ClientServerListFetcherIntenet(settings);
                try
                {
                    ServerInfo info;
                    server = StartInternetServer(settings, handler, out info);
                    Assert.Equal(MasterserverCommunicationStatus.OK, server.RegistrationStatus);

                    fetcher.RegisterRetriever(handler);
                    fetcher.SendDiscoveryRequest(2000);
                    Assert.True(Pump(() => fetcher.Status != ClientServerListFetcherStatus.GettingServers, () => fetcher.Update(0.01f)));
                    // One more Update after the status left GettingServers, before the completed
                    // status and the listed server are checked.
                    fetcher.Update(0.01f);
                    Assert.Equal(ClientServerListFetcherStatus.Completed, fetcher.Status);
                    ServerInfo listed = Assert.Single(handler.Servers);
                    // Name, id and port must all survive the trip through the master server.
                    Assert.Equal(new object[] { "net game", info.Id, info.ExternalIP.Port }, new object[] { listed.Name, listed.Id, listed.ExternalIP.Port });

                    ClientToMasterserverCommunicationHttp join = Join(settings, handler, listed, carol);
                    Assert.Equal(MasterserverCommunicationStatus.OK, join.JoinStatus);
                    string joinInfo = Assert.Single(handler.Joins);
                    Assert.StartsWith("Connecting ", joinInfo);
                    // The estimated wait has to fall within 28 to 30 seconds, matching the
                    // 30-second heartbeat interval.
                    Assert.InRange(int.Parse(joinInfo.Substring(11)), 28, 30);

                    // The next heartbeat hands the client to the server, which punches through to it; the client then joins.
                    server.Update(30.5f);
                    Assert.True(Pump(() => carol.Unconnected.Count > 0, () => { server.Update(0.01f); carol.Pump(); }));
                    // The punch arrives in the same format as the LAN punch reply.
                    Assert.Equal(new[] { "1 TrueEngineTests 3" }, carol.Unconnected);
                    carol.Connect(info.ExternalIP.Port);
                    Assert.True(Pump(() => carol.Initialized, () => { server.Update(0.01f); carol.Pump(); }));
                }
                finally
                {
                    fetcher.Dispose();
                    carol.Peer.Shutdown("");
                    if (server != null) server.Shutdown("");
                }
            }
        }

        [Fact]
        public void InternetServer_ForgottenByMasterServer_ShutsDown_AndCannotBeJoined()
        {
            Settings settings = new Settings();
            Handler handler = new Handler { Settings = settings };
            Client carol = new Client("carol");
            int masterPort = FreeTcpPort();
            // Not in a using block because it is disposed and replaced halfway; the finally block
            // disposes whichever instance is current.
            HttpMasterServer master = new HttpMasterServer(masterPort);
            Lidgren_Server server = null;
            try
            {
                settings.MasterServerUrl = master.Url;
                ServerInfo info;
                server = StartInternetServer(settings, handler, out info);
                carol.Connect(info.ExternalIP.Port);
                Assert.True(Pump(() => carol.Initialized, () => { server.Update(0.01f); carol.Pump(); }));

                // A restarted master server knows nothing of the server.
                master.Dispose();
                // Reuses the same port, so the server's next heartbeat reaches a master server
                // with no record of it.
                master = new HttpMasterServer(masterPort);
                server.Update(30.5f);
                Assert.True(Pump(() => carol.Status.StartsWith("Disconnected"), () => { server.Update(0.01f); carol.Pump(); }));
                // The test expects the server to shut down and give its connected client this
                // reason.
                Assert.Equal("Disconnected Lost connection with the master server.", carol.Status);

                ClientToMasterserverCommunicationHttp join = Join(settings, handler, info, carol);
                // The master server no longer lists the server, so joining it is expected to fail
                // with ERROR_SERVER_DEAD, reported through OnCouldNotJoin.
                Assert.Equal(MasterserverCommunicationStatus.ERROR_SERVER_DEAD, join.JoinStatus);
                Assert.Equal(new[] { "could not ERROR_SERVER_DEAD" }, handler.Joins);
            }
            finally
            {
                master.Dispose();
                carol.Peer.Shutdown("");
                if (server != null) server.Shutdown("");
            }
        }

        [Fact]
        public void MasterServerNotAnswering_ServerGivesUpOnce_ListFails_JoinReportsError()
        {
            // The port was free when picked and nothing listens on it, so every master server
            // request fails to connect.
            Settings settings = new Settings { MasterServerUrl = "http://127.0.0.1:" + FreeTcpPort() + "/" };
            Handler handler = new Handler { Settings = settings };
            ServerInfo info;
            Lidgren_Server server = StartInternetServer(settings, handler, out info);
            // Extra updates after the failure must not repeat it: the debug list is expected to
            // hold a single message.
            for (int i = 0; i < 5; i++)
            {
                server.Update(0.01f);
            }
            Assert.Equal(MasterserverCommunicationStatus.INTERNALERROR_MASTERSERVER_CONNECTIONERROR, server.RegistrationStatus);
            Assert.Equal(new[] { "Could not create server: Masterserver connection error." }, handler.Debug);

            using (ClientServerListFetcherIntenet fetcher = new ClientServerListFetcherIntenet(settings))
            {
                fetcher.RegisterRetriever(handler);
                fetcher.SendDiscoveryRequest(2000);
                Assert.True(Pump(() => fetcher.Status != ClientServerListFetcherStatus.GettingServers, () => fetcher.Update(0.01f)));
                Assert.Equal(ClientServerListFetcherStatus.Error, fetcher.Status);
            }

            Client carol = new Client("carol");
            try
            {
                ClientToMasterserverCommunicationHttp join = Join(settings, handler, info, carol);
                // A connection failure is reported through OnMasterServerCommunicationError rather
                // than OnCouldNotJoin.
                Assert.Equal(MasterserverCommunicationStatus.INTERNALERROR_MASTERSERVER_CONNECTIONERROR, join.JoinStatus);
                Assert.Equal(new[] { "communication error" }, handler.Joins);
            }
            finally
            {
                carol.Peer.Shutdown("");
            }

            // Answers other than 200 are errors and give their connection back: the third fetch from the host gets its page.
            using (HttpListener web = new HttpListener())
            {
                string url = "http://127.0.0.1:" + FreeTcpPort() + "/";
                web.Prefixes.Add(url);
                web.Start();
                // Each status gets its own background thread that answers exactly one request; the
                // fetch on this thread then reads that answer.
                foreach (int status in new[] { 201, 201, 200 })
                {
                    new Thread(() =>
                    {
                        HttpListenerResponse response = web.GetContext().Response;
                        response.StatusCode = status;
                        response.OutputStream.Write(new byte[] { 111, 107 }, 0, 2);
                        response.Close();
                    }) { IsBackground = true }.Start();
                    // pageSource is expected to be null for any status other than 200; if the 201
                    // answers kept their connections, the last fetch would not get its page.
                    Assert.Equal(status == 200 ? "ok" : null, new HttpFetcher(url, 2000).pageSource);
                }
            }
        }
    }
}
