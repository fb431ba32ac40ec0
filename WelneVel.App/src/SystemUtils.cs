using System;
using System.Runtime.InteropServices;

namespace WelneVel.App
{
    /// <summary>
    /// System-wide mouse cursor: the arrow tool swaps the normal arrow for a pointer image, and
    /// every way out of the toolbar puts the user's cursor scheme back.
    /// </summary>
    public static class SystemUtils
    {
        private const uint SPI_SETCURSORS = 0x0057;
        private const uint OCR_NORMAL = 32512;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadCursorFromFile(string lpFileName);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetSystemCursor(IntPtr hcur, uint id);

        /// <summary>
        /// Reloads the system cursors from the user's settings.
        /// </summary>
        public static void ResetSystemMouseStyle()
        {
            SystemParametersInfo(SPI_SETCURSORS, 0, IntPtr.Zero, 0);
        }

        /// <summary>
        /// Replaces the normal arrow with the cursor file at path; a file that does not load
        /// leaves the cursor as it is.
        /// </summary>
        public static void SetSystemCursor(string path)
        {
            IntPtr cursor = LoadCursorFromFile(path);
            if (cursor != IntPtr.Zero)
                SetSystemCursor(cursor, OCR_NORMAL);
        }
    }
}
