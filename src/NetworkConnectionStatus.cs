/*
 * Three connection states in declared order, with Initializing as the default 0.
 */
namespace TE
{
    public enum NetworkConnectionStatus{
        Initializing, Connected, Closing
    }
}
