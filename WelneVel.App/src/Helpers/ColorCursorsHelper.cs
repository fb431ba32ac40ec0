using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TY.WPF.ToolKit.Input;

namespace WelneVel.App.Common
{
    public static class ColorCursorsHelper
    {
        /// <summary>
        /// A 16 × 16 round pen-tip cursor filled with the brush, hot spot in its middle.
        /// </summary>
        public static Cursor CreateCursor(Brush brush)
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawEllipse(brush, new Pen(Brushes.White, 1), new Point(8, 8), 4, 4);
            }
            var bitmap = new RenderTargetBitmap(16, 16, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return CursorHelper.CreateCursorEx(stream.ToArray());
            }
        }
    }
}
