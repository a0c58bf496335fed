/*
 * Three server states, with Registering as the default 0.
 */
namespace TE
{
    public enum ServerStatus
    {
        Registering, Hosting, Closed
    }
}
