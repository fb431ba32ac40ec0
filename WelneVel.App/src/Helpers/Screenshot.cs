using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace WelneVel.App.Common
{
    public static class Screenshot
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// A WPF copy of the GDI+ bitmap; with dispose the bitmap is disposed afterwards.
        /// </summary>
        public static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap, bool dispose)
        {
            var hBitmap = bitmap.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
                if (dispose)
                {
                    bitmap.Dispose();
                }
            }
        }
    }
}
