/*
 * Declares Dispose without implementing IDisposable, so a using statement cannot wrap it.
 */
namespace TE
{
    public interface IClient
    {
        void HandleMessages();
        void RegisterIncomingMessageHandler(IIncomingMessageHandler handler);
        void Start();
        void Dispose();
    }
}
