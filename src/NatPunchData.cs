using System.Net;

namespace TE
{
    public class NatPunchData
    {
        public IPEndPoint InternalIPEndPoint { get; private set; }
        public IPEndPoint ExternalIPEndPoint { get; private set; }
        public bool IsServer { get; private set; }

        public NatPunchData(IPEndPoint internalIPEndPoint, IPEndPoint externalIPEndPoint, bool isServer)
        {
            InternalIPEndPoint = internalIPEndPoint;
            ExternalIPEndPoint = externalIPEndPoint;
            IsServer = isServer;
        }
    }
}
