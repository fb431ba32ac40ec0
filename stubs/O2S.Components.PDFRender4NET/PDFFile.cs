// Stand-in for O2S.Components.PDFRender4NET.PDFFile (a PDF rasteriser), handing on to Docnet.Core
// (PDFium): the page count and each page drawn on white at the asked resolution.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;

namespace O2S.Components.PDFRender4NET
{
    public class PDFFile : IDisposable
    {
        private readonly string _fileName;
        private readonly Dictionary<float, IDocReader> _readers = new Dictionary<float, IDocReader>();

        private PDFFile(string fileName)
        {
            _fileName = fileName;
            PageCount = Reader(72).GetPageCount();
        }

        public int PageCount { get; }

        public static PDFFile Open(string fileName) => new PDFFile(fileName);

        public Bitmap GetPageImage(int pageIndex, float dpi)
        {
            using (var page = Reader(dpi).GetPageReader(pageIndex))
            {
                var width = page.GetPageWidth();
                var height = page.GetPageHeight();
                var bgra = page.GetImage();
                using (var drawn = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                {
                    var data = drawn.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    for (var y = 0; y < height; y++)
                    {
                        Marshal.Copy(bgra, y * width * 4, data.Scan0 + y * data.Stride, width * 4);
                    }
                    drawn.UnlockBits(data);

                    var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                    bitmap.SetResolution(dpi, dpi);
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.White);
                        g.DrawImageUnscaled(drawn, 0, 0);
                    }
                    return bitmap;
                }
            }
        }

        /// <summary>
        /// PDFium sizes pages in points (1/72 inch); one reader per resolution.
        /// </summary>
        private IDocReader Reader(float dpi)
        {
            if (!_readers.TryGetValue(dpi, out var reader))
            {
                reader = DocLib.Instance.GetDocReader(_fileName, new PageDimensions(dpi / 72.0));
                _readers[dpi] = reader;
            }
            return reader;
        }

        public void Dispose()
        {
            foreach (var reader in _readers.Values)
            {
                reader.Dispose();
            }
            _readers.Clear();
        }
    }
}
