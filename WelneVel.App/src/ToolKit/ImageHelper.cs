/*
 * Turns WPF drawing into image files. CombinePngImages draws image files at given rectangles, and
 * CreateImageFile paints an element through a VisualBrush at a scale. Both render a DrawingVisual
 * into a 96-dpi Pbgra32 RenderTargetBitmap, which Save encodes by ImageFormatType and writes to
 * disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TY.WPF.ToolKit.Imaging;

namespace TY.WPF.ToolKit.Imaging
{
    /// <summary>
    /// Only Jpeg and Bmp have their own case in Save; Png and any other value get the PNG encoder.
    /// </summary>
    public enum ImageFormatType
    {
        Png,
        Jpeg,
        Bmp,
    }
}

namespace TELNERIO.WPF.ToolKit.Imaging
{
    public static class ImageHelper
    {
        /// <summary>
        /// Draws each image (left, top, width, height, path) onto a transparent width × height
        /// canvas and saves it as PNG. Returns whether the file was written.
        /// </summary>
        public static bool CombinePngImages(List<Tuple<double, double, double, double, string>> images, int width, int height, string targetPath)
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                foreach (var image in images)
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad reads the whole image during EndInit, so the file is not held open
                    // afterwards.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    // Item5 must be an absolute path or URI; a relative one makes the Uri
                    // constructor throw.
                    bitmap.UriSource = new Uri(image.Item5, UriKind.Absolute);
                    bitmap.EndInit();
                    // Images are drawn in list order, so later ones cover earlier ones. At 96 dpi
                    // one unit is one pixel, and anything outside width × height is cut off.
                    dc.DrawImage(bitmap, new Rect(image.Item1, image.Item2, image.Item3, image.Item4));
                }
            }
            var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            return Save(target, ImageFormatType.Png, targetPath);
        }

        /// <summary>
        /// Renders the element at its actual size times scale into an image file.
        /// </summary>
        public static bool CreateImageFile(FrameworkElement element, ImageFormatType format, double scale, string targetPath)
        {
            // Rounded up so nothing is cropped: 200.4 units at scale 1.5 is 300.6, giving 301
            // pixels.
            var width = (int)Math.Ceiling(element.ActualWidth * scale);
            var height = (int)Math.Ceiling(element.ActualHeight * scale);
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                // The brush stretches the element over the whole rectangle, which is how scale
                // takes effect.
                dc.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, width, height));
            }
            var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            return Save(target, format, targetPath);
        }

        private static bool Save(BitmapSource source, ImageFormatType format, string targetPath)
        {
            BitmapEncoder encoder;
            switch (format)
            {
                case ImageFormatType.Jpeg:
                    encoder = new JpegBitmapEncoder();
                    break;
                case ImageFormatType.Bmp:
                    encoder = new BmpBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var stream = File.Create(targetPath))
            {
                encoder.Save(stream);
            }
            // Returns true when the file exists after writing; encoding and IO errors surface as
            // exceptions, not as false.
            return File.Exists(targetPath);
        }
    }
}
