using TE;
using Lidgren.Network;

namespace TE.Lidgren
{
    public class Lidgren_Communicator
    {
        protected const byte MSG_TYPE_CONNECTION_INIT = 0;
        protected NetPeer peer;

        public NetOutgoingMessage CreateMessage(byte messageType)
        {
            NetOutgoingMessage msg = peer.CreateMessage();
            msg.Write(messageType);
            return msg;
        }

        internal virtual void SendMessage(NetOutgoingMessage msg, NetworkConnectionInfo connection, NetDeliveryMethod deliveryMethod)
        {
            connection.EncryptMessage(msg);
            peer.SendMessage(msg, connection.LowLevelConnection, deliveryMethod);
        }
        internal virtual void SendMessage(NetOutgoingMessage msg, NetworkConnectionInfo connection, NetDeliveryMethod deliveryMethod, int sequenceChannel)
        {
            connection.EncryptMessage(msg);
            peer.SendMessage(msg, connection.LowLevelConnection, deliveryMethod, sequenceChannel);
        }

        internal NetworkConnectionInfo GetConnectionInfo(NetConnection connection)
        {
            if (connection == null)
                return null;
            else return (NetworkConnectionInfo)connection.Tag;
        }
    }
}
