/*
 * Progress of a server list fetch as reported by IClientServerListFetcher.Status; Idle is zero.
 */
namespace TE
{
    public enum ClientServerListFetcherStatus
    {
        Idle,
        GettingServers,
        Completed,
        Error
    }
}
