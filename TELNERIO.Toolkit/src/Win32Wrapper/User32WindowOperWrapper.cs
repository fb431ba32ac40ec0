using System;
using System.Runtime.InteropServices;
using System.Text;
using TELNERIO.Toolkit.Win32Wrapper.User32;

namespace TELNERIO.Toolkit.Win32Wrapper
{
    /// <summary>
    /// user32.dll窗口操作的封装（仅Windows可用）
    /// </summary>
    public static class User32WindowOperWrapper
    {
        /// <summary>
        /// Return true to continue the enumeration or false to stop it.
        /// </summary>
        public delegate bool EnumWindowsDelegate(IntPtr hWnd, Int32 lParam);

        /// <summary>
        /// GetWindow的关系参数
        /// </summary>
        public enum WindowRelationshipOption
        {
            /// <summary>
            /// These values are the Win32 relationship codes that GetWindow expects, so they must
            /// not be renumbered.
            /// </summary>
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5
        }

        /// <summary>
        /// Four sequential ints match the Win32 RECT filled by GetWindowRect. The field order must
        /// stay Left, Top, Right, Bottom.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WindowRectArea
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// PostMessage queues the message and returns at once. SendMessage blocks until the target
        /// window has processed it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// CharSet.Unicode binds to the wide-character entry points, so strings are passed as
        /// UTF-16. A null argument matches any class or title.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string className, string windowName);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsDelegate callback, Int32 lParam);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Coordinates are in screen pixels, and Right and Bottom lie just outside the window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out WindowRectArea rect);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetricsType index);

        [DllImport("user32.dll", EntryPoint = "GetWindow")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint relationship);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetClassName")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowText")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        public static IntPtr GetWindowByRelationShip(IntPtr hWnd, WindowRelationshipOption relationship)
        {
            // Returns IntPtr.Zero when no window has that relationship.
            return GetWindow(hWnd, (uint)relationship);
        }

        public static string GetWindowClassName(IntPtr hWnd)
        {
            // Capacity is passed as maxCount, so longer class names are cut to fit. The result is
            // empty if the call fails.
            StringBuilder sb = new StringBuilder(256);
            GetClassName(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        public static string GetWindowText(IntPtr hWnd)
        {
            // maxCount includes the terminating null, so text longer than 511 characters is cut
            // off.
            StringBuilder sb = new StringBuilder(512);
            GetWindowText(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }
    }
}
