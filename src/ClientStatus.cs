/*
 * Connection stages; zero is ErrorCreatingClient, so an unset status means an error.
 */
namespace TE
{
    public enum ClientStatus
    {
        ErrorCreatingClient,
        Joining,
        Connecting,
        Handshaking,
        Connected,
        Closed
    }
}
