using System.Drawing;
using System.Drawing.Imaging;

namespace WelneVel.App.Tools
{
    /// <summary>
    /// Screen capture for the screenshot tool.
    /// </summary>
    public class ImgeTool
    {
        private static readonly ImgeTool instance = new ImgeTool();

        public static ImgeTool GetInstanse()
        {
            return instance;
        }

        /// <summary>
        /// Copies the screen rectangle at (left, top) of width x height pixels into a new bitmap,
        /// which the caller disposes.
        /// </summary>
        public Bitmap ShotScreen(int width, int height, int left, int top)
        {
            var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bmp))
            {
                g.CopyFromScreen(left, top, 0, 0, new Size(width, height), CopyPixelOperation.SourceCopy);
            }
            return bmp;
        }
    }
}
