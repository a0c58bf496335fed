/*
 * Callback contract that receives a discovered server as a ServerInfo.
 */
namespace TE
{
    public interface IServerDiscoveryResultRetriver
    {
        void OnServerDiscovered(ServerInfo server);
    }
}
