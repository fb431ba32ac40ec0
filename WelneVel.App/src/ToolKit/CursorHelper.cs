using System;
using System.IO;
using System.Windows.Input;

namespace TY.WPF.ToolKit.Input
{
    public static class CursorHelper
    {
        /// <summary>
        /// A cursor from PNG image bytes, hot spot in the middle of the image.
        /// </summary>
        public static Cursor CreateCursorEx(byte[] pngBytes)
        {
            int width, height;
            using (var png = new MemoryStream(pngBytes))
            {
                var frame = System.Windows.Media.Imaging.BitmapDecoder.Create(png, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad).Frames[0];
                width = frame.PixelWidth;
                height = frame.PixelHeight;
            }

            // A .cur file with one PNG-compressed image: ICONDIR, one ICONDIRENTRY (hot spot in
            // the planes/bit-count fields), then the PNG data.
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);
            writer.Write((byte)(width >= 256 ? 0 : width));
            writer.Write((byte)(height >= 256 ? 0 : height));
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)(width / 2));
            writer.Write((short)(height / 2));
            writer.Write(pngBytes.Length);
            writer.Write(6 + 16);
            writer.Write(pngBytes);
            writer.Flush();
            stream.Position = 0;
            return new Cursor(stream);
        }
    }
}
