using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace WelneVel.Windows.Media.Imaging
{
    /// <summary>
    /// Image facts read from the file header, without decoding the pixels.
    /// </summary>
    public static class BitmapImageUtilities
    {
        /// <summary>
        /// True for a GIF with more than one frame.
        /// </summary>
        public static bool IsGifAnimation(Uri uri)
        {
            try
            {
                var decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                return decoder is GifBitmapDecoder && decoder.Frames.Count > 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Pixel width and height of the first frame. With applyOrientation, a photo whose EXIF
        /// orientation turns it a quarter (5 to 8) reports the size as it is shown.
        /// </summary>
        public static Size GetPixelSize(string path, bool applyOrientation)
        {
            using (var stream = File.OpenRead(path))
            {
                var frame = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0];
                var size = new Size(frame.PixelWidth, frame.PixelHeight);
                if (applyOrientation && frame.Metadata is BitmapMetadata metadata)
                {
                    object orientation = null;
                    try
                    {
                        if (metadata.ContainsQuery("System.Photo.Orientation"))
                            orientation = metadata.GetQuery("System.Photo.Orientation");
                    }
                    catch (NotSupportedException)
                    {
                    }
                    if (orientation is ushort value && value >= 5 && value <= 8)
                        size = new Size(size.Height, size.Width);
                }
                return size;
            }
        }
    }
}
