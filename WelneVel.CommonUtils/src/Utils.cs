using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelneVel.CommonUtils
{
    public static class Utils
    {
        /// <summary>
        /// The first http(s) address in the text (shared links often carry a title or an ad
        /// around it); the text itself when it holds none.
        /// </summary>
        public static string GetValidUrl(string text)
        {
            var match = Regex.Match(text, @"https?://[^\s""'<>]+", RegexOptions.IgnoreCase);
            return match.Success ? match.Value : text;
        }

        /// <summary>
        /// Opens the address in the default browser.
        /// </summary>
        public static void OpenBrowser(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>
        /// A path in the folder named by the prefix and the current ticks.
        /// </summary>
        public static string GetTickFilePath(string folder, string prefix, string extension)
        {
            return Path.Combine(folder, prefix + DateTime.Now.Ticks + extension);
        }

        /// <summary>
        /// Renders the element at its current size to a JPEG (.jpg/.jpeg) or PNG file.
        /// </summary>
        public static void SaveToImage(FrameworkElement element, string path)
        {
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(element.ActualWidth), (int)Math.Ceiling(element.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            var ext = Path.GetExtension(path).ToLower();
            BitmapEncoder encoder = ext == ".jpg" || ext == ".jpeg" ? new JpegBitmapEncoder() : (BitmapEncoder)new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }
}
