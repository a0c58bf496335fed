/*
 * Callback for log messages, passed with their DebugLevel.
 */
namespace TE
{
    public interface ILogMessageListener
    {
        void OnMessageAdded(string message, DebugLevel debugLevel);
    }
}
