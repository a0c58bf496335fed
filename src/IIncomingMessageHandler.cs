/*
 * Callbacks for Lidgren networking. Each message arrives with its sender and a separate
 * messageType byte. There are also debug text, a connection approval check, and connect and
 * disconnect notices.
 */
using Lidgren.Network;

namespace TE
{
    public interface IIncomingMessageHandler
    {
        void HandleMessage(NetworkConnectionInfo sender, byte messageType, NetIncomingMessage msg);

        void HandleDebugMessage(string msg);

        bool CanClientConnect(NetIncomingMessage msg);

        void OnClientConnected(NetworkConnectionInfo connectionInfo);

        void OnClientDisconnected(NetworkConnectionInfo connectionInfo);
    }
}
