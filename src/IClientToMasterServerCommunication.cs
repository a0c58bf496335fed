/*
 * Join requests a server with an endpoint; progress shows in JoinStatus.
 */
using System.Net;

namespace TE
{
    public interface IClientToMasterServerCommunication
    {
        MasterserverCommunicationStatus JoinStatus { get; }

        void Join(ServerInfo serverToJoin, IPEndPoint natData);
        void HandleJoin();
    }
}
