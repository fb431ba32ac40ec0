using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRCoder;

namespace WelneVel.CommonUtils.QRCode
{
    public static class QRCodeHelper
    {
        /// <summary>
        /// A QR code image of the text, about width by height pixels.
        /// </summary>
        public static ImageSource GenerateQRCodeEx(string text, uint width, uint height)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            {
                var pixelsPerModule = (int)System.Math.Max(1, System.Math.Min(width, height) / data.ModuleMatrix.Count);
                var png = new PngByteQRCode(data).GetGraphic(pixelsPerModule);
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(png);
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
