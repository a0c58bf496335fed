/*
 * Drives a client's join request to the master server over HTTP and reports the outcome back to
 * the client. Join starts the request through MasterserverCommunicationHttpHelper and keeps the
 * threaded fetcher it returns. HandleJoin is then polled; once the fetch finishes or fails, it
 * parses the reply, sets JoinStatus and makes one callback on the client communication object for
 * that request. Join must come before the first HandleJoin, because the fetcher is assigned only
 * there.
 */
using System.Linq;
using System.Net;

namespace TE
{
    public class ClientToMasterserverCommunicationHttp : IClientToMasterServerCommunication
    {
        /// <summary>
        /// WAITING from Join until HandleJoin sees the fetch end. It then becomes OK, the failure
        /// status parsed from the reply, or the connection-error status.
        /// </summary>
        public MasterserverCommunicationStatus JoinStatus { get; private set; }

        private float timeSinceLastHeartbeat = 0.0f;
        private bool waitingHeartbeatResponse = false;

        private MasterserverCommunicationHttpHelper masterServer;

        private HttpFetcherThreaded http;
        private IClientCommunication clientCommunication;

        private INetworkSettingsProvider settings;

        /// <summary>
        /// Set once the fetch ends, so later HandleJoin calls return at once instead of parsing
        /// again or repeating callbacks. Join clears it for the next attempt.
        /// </summary>
        private bool finished = false;

        /// <summary>
        /// Only MasterServerUrl is read from settings here.
        /// </summary>
        public ClientToMasterserverCommunicationHttp(INetworkSettingsProvider settings, IClientCommunication communication)
        {
            masterServer = new MasterserverCommunicationHttpHelper(settings.MasterServerUrl);
            clientCommunication = communication;
        }

        public void Join(ServerInfo serverToJoin, IPEndPoint natData)
        {
            http = masterServer.Join(serverToJoin, natData);

            this.JoinStatus = MasterserverCommunicationStatus.WAITING;
            this.finished = false;
        }

        public void HandleJoin()
        {
            if (finished)
            {
                return;
            }

            // Any other fetch state leaves everything unchanged, so the caller simply polls again
            // on a later call.
            switch (http.PageFetchState)
            {
                case HttpFetchState.Finished:
                    {
                        finished = true;

                        string response = http.PageSource;

                        int syncTime;
                        MasterserverCommunicationStatus result = masterServer.ParseJoinResponse(response, out syncTime);

                        if (result == MasterserverCommunicationStatus.OK)
                        {
                            // The delay passed on is the heartbeat interval minus the server's
                            // sync time. With a 10 second interval and syncTime 3, the client is
                            // told 7.
                            clientCommunication.UpdateJoinInfo(ClientStatus.Connecting, clientCommunication.Settings.TimeBetweenServerHeartbeatsInSeconds - syncTime);

                            this.JoinStatus = MasterserverCommunicationStatus.OK;
                        }
                        else
                        {
                            this.JoinStatus = result;
                            clientCommunication.OnCouldNotJoin(result);
                        }
                        break;
                    }
                case HttpFetchState.Error:
                    {
                        // A failed fetch goes to OnMasterServerCommunicationError rather than
                        // OnCouldNotJoin, and no reply is parsed.
                        finished = true;

                        //Error
                        this.JoinStatus = MasterserverCommunicationStatus.INTERNALERROR_MASTERSERVER_CONNECTIONERROR;
                        clientCommunication.OnMasterServerCommunicationError();
                        break;
                    }
            }
        }
    }
}
