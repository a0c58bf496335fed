/*
 * Join outcomes from the master server; an unset value reads as CouldntReachMasterserver, which is
 * zero.
 */
namespace TE
{
    public enum MasterserverCommunicationStatus : int
    {
        CouldntReachMasterserver,
        RequestTimedOut,
        LobbyClosedByOwner,
        LobbyFull,
        Banned,
        Kicked,
        Proceed,
        Waiting,
    }
}
