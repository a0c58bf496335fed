/*
 * Fetches the game server list from a master server over HTTP and hands each server to a
 * registered retriever. Call RegisterRetriever, then SendDiscoveryRequest, which starts the
 * request and sets the status to GettingServers. Update is then polled each frame: once the fetch
 * finishes, the body is parsed, each ServerInfo goes to the retriever, and the status becomes
 * Completed or Error. Dispose kills any open connection.
 */
using System;
using System.Collections.Generic;

namespace TE.Lidgren
{
    public class ClientServerListFetcherIntenet : IClientServerListFetcher, IDisposable
    {
        #region ClientServerListFetcher implementation

        public void RegisterRetriever(IServerDiscoveryResultRetriver retriever)
        {
            this.retriever = retriever;
        }

        public void SendDiscoveryRequest(int timeoutMilliseconds)
        {
            this.masterServer.TimeoutMilliseconds = timeoutMilliseconds;
            this.http = this.masterServer.GetServerList();
            this.Status = ClientServerListFetcherStatus.GettingServers;
        }

        public void Update(float realDeltaTime)
        {
            // Once the status leaves GettingServers this returns at once, so each result reaches
            // the retriever a single time.
            if (this.retriever == null || this.Status != ClientServerListFetcherStatus.GettingServers) { return; }

            // States other than Finished and Error, such as a fetch still running, match no case,
            // and polling continues on the next Update.
            switch (this.http.PageFetchState)
            {
                case HttpFetchState.Finished:
                    string body = this.http.PageSource;

                    List<ServerInfo> infos;

                    MasterserverCommunicationStatus status =
                        this.masterServer.ParseGetServerListResponse(body, out infos);

                    // On any status other than OK, no servers are reported, even if some were
                    // parsed.
                    if (status == MasterserverCommunicationStatus.OK)
                    {
                        int count = infos.Count;
                        for (int i = 0; i < count; i++)
                        {
                            this.retriever.OnServerDiscovered(infos[i]);
                        }
                        this.Status = ClientServerListFetcherStatus.Completed;
                    }
                    else
                    {
                        this.Status = ClientServerListFetcherStatus.Error;
                        Log.Write("Could not fetch serverlist:\n " + status);
                    }
                    break;

                case HttpFetchState.Error:
                    this.Status = ClientServerListFetcherStatus.Error;
                    Log.Write("Could not fetch serverlist:\n Connection error.");
                    break;
            }
        }

        public ClientServerListFetcherStatus Status
        {
            get;
            private set;
        }

        #endregion

        private const string MSG_DISCONNECT = "bye";

        private MasterserverCommunicationHttpHelper masterServer;

        private HttpFetcherThreaded http;
        private INetworkSettingsProvider settings;
        private IServerDiscoveryResultRetriver retriever;

        public ClientServerListFetcherIntenet(INetworkSettingsProvider settings)
        {
            this.settings = settings;
            this.masterServer =
                new MasterserverCommunicationHttpHelper(settings.MasterServerUrl);
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless, and the connection is only killed if a
        /// request was sent.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                if (this.http != null)
                {
                    this.http.KillConnection();
                }
                this.disposed = true;
            }
        }

        private bool disposed;
    }
}
