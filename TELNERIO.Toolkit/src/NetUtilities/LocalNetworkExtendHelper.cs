/*
 * Lists the network adapters that are up, are not loopback, and hold at least one IPv4 unicast
 * address, recording each adapter's type and description.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TELNERIO.Toolkit.NetUtilities
{
    /// <summary>
    /// 本机网卡信息
    /// </summary>
    public class LocalNetworkInfo
    {
        public NetworkInterfaceType NicType { get; set; }
        public string NicDesc { get; set; }
    }

    public static class LocalNetworkExtendHelper
    {
        /// <summary>
        /// 每个带有IPv4地址的已启用非回环网卡各一项
        /// </summary>
        public static List<LocalNetworkInfo> GetAllNetworkInfoByIpv4()
        {
            List<LocalNetworkInfo> result = new List<LocalNetworkInfo>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Adapters that are down or loopback are skipped before their addresses are read.
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                // Each adapter gets one entry however many IPv4 addresses it has; a null
                // description becomes an empty string.
                if (nic.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
                    result.Add(new LocalNetworkInfo() { NicType = nic.NetworkInterfaceType, NicDesc = nic.Description ?? string.Empty });
            }
            return result;
        }
    }
}
