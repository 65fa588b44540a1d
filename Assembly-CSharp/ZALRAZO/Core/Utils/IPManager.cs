using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ZALRAZO.Core.Utils
{
    /// <summary>
    /// Local address lookup: the first address of the family on an interface that is up and not loopback, or an empty string.
    /// </summary>
    public static class IPManager
    {
        public static string GetIP(ADDRESSFAM family)
        {
            AddressFamily wanted = family == ADDRESSFAM.IPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.OperationalStatus != OperationalStatus.Up || item.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    if (ip.Address.AddressFamily == wanted)
                        return ip.Address.ToString();
            }
            return string.Empty;
        }
    }
}
