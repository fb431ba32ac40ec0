using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.CommonUtils
{
    public static class ImageHelper
    {
        /// <summary>
        /// Pixel size of the image file.
        /// </summary>
        public static Size GetBitmapSize(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var frame = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0];
                return new Size(frame.PixelWidth, frame.PixelHeight);
            }
        }

        /// <summary>
        /// Saves the image scaled to width by height as a JPEG file.
        /// </summary>
        public static void ReduceImage(string sourcePath, string targetPath, int width, int height)
        {
            BitmapSource source;
            using (var stream = File.OpenRead(sourcePath))
            {
                source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            var scaled = new TransformedBitmap(source, new ScaleTransform((double)width / source.PixelWidth, (double)height / source.PixelHeight));
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(scaled));
            using (var stream = File.Create(targetPath))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// Stand-in: a video frame is taken by the native recording/encoding engine, which is not
        /// here, so no thumbnail is written; the request is logged.
        /// </summary>
        public static bool GenThumbnailPath(string videoPath, string thumbnailPath, int positionMs, int width, int height)
        {
            Log.Warning($"GenThumbnailPath({videoPath}, {thumbnailPath}, {positionMs}, {width}, {height}): no video engine here, no thumbnail");
            return false;
        }
    }
}
