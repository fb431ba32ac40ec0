using System.Collections.Generic;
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
        public string IpAddress { get; set; }
    }

    public static class LocalNetworkExtendHelper
    {
        /// <summary>
        /// 每个已启用的非回环网卡上的每个IPv4地址各一项
        /// </summary>
        public static List<LocalNetworkInfo> GetAllNetworkInfoByIpv4()
        {
            List<LocalNetworkInfo> result = new List<LocalNetworkInfo>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        result.Add(new LocalNetworkInfo() { NicType = nic.NetworkInterfaceType, NicDesc = nic.Description ?? string.Empty, IpAddress = address.Address.ToString() });
                }
            }
            return result;
        }
    }
}
