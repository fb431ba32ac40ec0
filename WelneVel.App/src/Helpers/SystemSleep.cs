using System;
using System.Runtime.InteropServices;

namespace WelneVel.App.Common
{
    /// <summary>
    /// Keeps the system (and optionally the display) awake while the calling thread records.
    /// </summary>
    public static class SystemSleep
    {
        [Flags]
        private enum ExecutionState : uint
        {
            SystemRequired = 0x00000001,
            DisplayRequired = 0x00000002,
            Continuous = 0x80000000,
        }

        [DllImport("kernel32.dll")]
        private static extern ExecutionState SetThreadExecutionState(ExecutionState state);

        public static void PreventForCurrentThread(bool keepDisplayOn)
        {
            Set(ExecutionState.Continuous | ExecutionState.SystemRequired | (keepDisplayOn ? ExecutionState.DisplayRequired : 0));
        }

        public static void RestoreForCurrentThread()
        {
            Set(ExecutionState.Continuous);
        }

        private static void Set(ExecutionState state)
        {
            try
            {
                SetThreadExecutionState(state);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // Not Windows: there is no execution state to set.
            }
        }
    }
}
