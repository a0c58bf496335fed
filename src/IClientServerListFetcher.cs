/*
 * Discovers servers: a registered retriever receives the results, SendDiscoveryRequest starts a
 * search with a millisecond timeout, and Update advances it, with progress reflected in Status.
 */
using System;

namespace TE
{
    /// <summary>
    /// Fetches the list of available servers for the client
    /// </summary>
    public interface IClientServerListFetcher : IDisposable
    {
        ClientServerListFetcherStatus Status { get; }

        void RegisterRetriever(IServerDiscoveryResultRetriver retriever);
        void SendDiscoveryRequest(int timeoutMilliseconds);
        void Update(float realDeltaTime);
    }
}
