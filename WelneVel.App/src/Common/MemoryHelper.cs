/*
 * Guards memory-heavy operations. CheckOverMemory reports whether the process working set is above
 * 700 MB, and separately warns when free physical memory is below 300 MB. In either case it logs,
 * tracks an event and shows a dialog.
 */
using Microsoft.VisualBasic.Devices;
using System.Diagnostics;
using WelneVel.App.Controls;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Common
{
    public class MemoryHelper
    {
        public static bool IsOverMemory
        {
            get
            {
                return Process.GetCurrentProcess().WorkingSet64 > 700L * 1024 * 1024;
            }
        }

        public static bool CheckOverMemory()
        {
            var over = IsOverMemory;
            if (over)
            {
                AppCenter.TrackEvent("程序内存不足");
                Log.Info($"程序内存不足，WorkingSet64:{Process.GetCurrentProcess().WorkingSet64 / 1024 / 1024}M");
                var info = Singleton<InfoWindow>.Instance;
                info.InfoText = "程序内存不足，无法进行此操作";
                info.ShowDialog();
                return over;
            }

            var mem = new ComputerInfo().AvailablePhysicalMemory;
            if (mem < 300UL * 1024 * 1024)
            { 
                Log.Info($"系统内存不足,可用物理内存：{new ComputerInfo().AvailablePhysicalMemory / 1024 / 1024}M");
                AppCenter.TrackEvent("程序内存不足");
                var info = Singleton<InfoWindow>.Instance;
                info.InfoText = "系统内存不足，无法进行此操作";
                info.ShowDialog();
            }

            // The low-system-memory case shows its dialog but still returns false, so callers stop
            // only on the process limit.
            return over;
        }
    }
}
