using WelneVel.App.Common;

namespace WelneVel.App._Extensions
{
    /// <summary>
    /// WPF units (1/96 inch) to screen pixels.
    /// </summary>
    public static class ScreenExtensions
    {
        public static int ToScreenX(this int value) => (int)System.Math.Round(value * SystemTool.DpiX / 96);

        public static int ToScreenY(this int value) => (int)System.Math.Round(value * SystemTool.DpiY / 96);
    }
}
