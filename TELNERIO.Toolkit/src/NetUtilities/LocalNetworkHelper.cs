/*
 * Collects the text form of every IPv4 unicast address on adapters that are up, plus loopback
 * adapters in any state. It reports success only when at least one address was found.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TELNERIO.Toolkit.NetUtilities
{
    public static class LocalNetworkHelper
    {
        /// <summary>
        /// 获取本机所有已启用网卡（含回环）上的IPv4地址
        /// </summary>
        public static bool TryGetLocalIpAddressEx(ref List<string> localIps)
        {
            List<string> result = new List<string>();
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        continue;
                    foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                            result.Add(address.Address.ToString());
                    }
                }
            }
            catch (NetworkInformationException)
            {
                // On an enumeration failure, localIps keeps the value the caller passed in.
                return false;
            }
            // localIps is replaced even when the result is empty, and the method then returns
            // false.
            localIps = result;
            return result.Count > 0;
        }
    }
}
