using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace WelneVel.CommonUtils.Authorization
{
    /// <summary>
    /// Hardware descriptions sent with usage reports.
    /// </summary>
    public static class HardWareTool
    {
        public static string GetCPUId()
        {
            return Ctools.ReadWmi("Win32_Processor", "ProcessorId");
        }

        public static string GetDiskIds()
        {
            return Ctools.ReadWmi("Win32_DiskDrive", "SerialNumber");
        }

        /// <summary>
        /// MAC addresses of the network cards that are up (loopback excluded), comma-separated.
        /// </summary>
        public static string GetMacAddresses()
        {
            return string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString()));
        }

        public static string GetOSType()
        {
            return Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " 64bit" : " 32bit");
        }
    }
}
