/*
 * Reads the screen's horizontal and vertical DPI once each, from a desktop Graphics, and caches
 * them.
 */
namespace WelneVel.App.Common
{
    /// <summary>
    /// Screen resolution in dots per inch (96 at 100 % scaling).
    /// </summary>
    public static class SystemTool
    {
        private static double? _dpiX;
        private static double? _dpiY;

        public static double DpiX => _dpiX ?? (_dpiX = ReadDpi(true)).Value;

        public static double DpiY => _dpiY ?? (_dpiY = ReadDpi(false)).Value;

        private static double ReadDpi(bool x)
        {
            // Handle zero gives a Graphics for the whole screen, and it is disposed right after
            // the read.
            using (var g = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero))
            {
                return x ? g.DpiX : g.DpiY;
            }
        }
    }
}
