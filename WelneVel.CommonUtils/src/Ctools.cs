using System;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.CommonUtils
{
    /// <summary>
    /// Serial numbers of this machine's CPU, main board, BIOS and first disk, read through WMI by
    /// SetHardInfoAsync; null until read or where WMI gives none.
    /// </summary>
    public static class Ctools
    {
        public static string CpuSn { get; private set; }

        public static string MonthBoardSn { get; private set; }

        public static string BiosSn { get; private set; }

        public static string DiskSn { get; private set; }

        public static Task SetHardInfoAsync()
        {
            return Task.Run(() =>
            {
                CpuSn = ReadWmi("Win32_Processor", "ProcessorId");
                MonthBoardSn = ReadWmi("Win32_BaseBoard", "SerialNumber");
                BiosSn = ReadWmi("Win32_BIOS", "SerialNumber");
                DiskSn = ReadWmi("Win32_DiskDrive", "SerialNumber");
            });
        }

        /// <summary>
        /// The property of the class's first instance, trimmed; null when WMI fails.
        /// </summary>
        internal static string ReadWmi(string wmiClass, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}"))
                {
                    return searcher.Get().Cast<ManagementBaseObject>().Select(o => o[property]?.ToString().Trim()).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                Log.Error($"读取 {wmiClass}.{property} 失败", e);
                return null;
            }
        }
    }
}
