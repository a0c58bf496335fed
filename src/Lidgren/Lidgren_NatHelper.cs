using System.Collections.Generic;
using System.Net;
using Lidgren.Network;

namespace TE.Lidgren
{
    /// <summary>
    /// Punches a hole through NATs: an unconnected message to the other side's internal and external
    /// endpoints opens the way for its packets to come back in.
    /// </summary>
    public static class Lidgren_NatHelper
    {
        /// <summary>
        /// The message is [byte: 1 if sent by a server][app identifier][version], the form that
        /// Lidgren_Server reads from unconnected data.
        /// </summary>
        public static void SendNatPunchMessage(NetPeer peer, NatPunchData joiner, INetworkSettingsProvider settings)
        {
            NetOutgoingMessage msg = peer.CreateMessage();
            msg.Write((byte)(joiner.IsServer ? 1 : 0));
            msg.Write(settings.AppIdentifier);
            msg.Write(settings.Version);

            if (joiner.InternalIPEndPoint.Equals(joiner.ExternalIPEndPoint))
            {
                peer.SendUnconnectedMessage(msg, joiner.ExternalIPEndPoint);
            }
            else
            {
                peer.SendUnconnectedMessage(msg, new List<IPEndPoint> { joiner.InternalIPEndPoint, joiner.ExternalIPEndPoint });
            }
        }
    }
}
