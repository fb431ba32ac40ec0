using System.Windows;

namespace WelneVel.CommonUtils
{
    /// <summary>
    /// Constants and screen measures shared by the app and the drawing board.
    /// </summary>
    public static class GlobalConstantCU
    {
        /// <summary>
        /// The tool the toolbar is in.
        /// </summary>
        public enum ToolType
        {
            Curve,
            PaintBoard,
            Desk,
            PPT,
            PDF,
            远程演示
        }

        /// <summary>
        /// Return code of the recording engine for success.
        /// </summary>
        public const int RESULT_SUCCESS = 0;

        /// <summary>
        /// Password of the zipped .tir exercise packages; null opens packages that have none.
        /// </summary>
        public static string ZipTirPwd { get; set; }

        /// <summary>
        /// The board's size: the primary screen in device-independent pixels.
        /// </summary>
        public static double ViewboxWidth { get; private set; } = 1920;

        public static double ViewboxHeight { get; private set; } = 1080;

        /// <summary>
        /// Largest size of an item placed on the board.
        /// </summary>
        public static double ItemMaxWidth => ViewboxWidth;

        public static double ItemMaxHeight => ViewboxHeight;

        /// <summary>
        /// Screen height against the 1080 design height, for controls laid out at that size.
        /// </summary>
        public static double Scale { get; private set; } = 1;

        /// <summary>
        /// Scale applied to the edit controls (the same screen-to-design ratio).
        /// </summary>
        public static double WKScale => Scale;

        /// <summary>
        /// Reads the primary screen's size into the board measures.
        /// </summary>
        public static void InvalidateMeasure()
        {
            ViewboxWidth = SystemParameters.PrimaryScreenWidth;
            ViewboxHeight = SystemParameters.PrimaryScreenHeight;
            Scale = ViewboxHeight / 1080;
        }
    }
}
