using System.Linq;
using System.Net.NetworkInformation;

namespace TE
{
    public static class NetworkingHelper
    {
        /// <summary>
        /// Returns the physical address of the first network interface that is up, or null if none is.
        /// </summary>
        public static string GetMyMacAddress()
        {
            string macAddress = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .FirstOrDefault();

            return macAddress;
        }
    }
}
