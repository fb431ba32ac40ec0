// Stand-in for O2S.Components.PDFRender4NET.PDFFile (a PDF rasteriser). Plain: it counts the page
// objects of the file, and each page image is a blank white A4 page at the asked resolution; no PDF
// content is drawn.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace O2S.Components.PDFRender4NET
{
    public class PDFFile : IDisposable
    {
        private PDFFile(int pageCount) { PageCount = pageCount; }

        public int PageCount { get; }

        public static PDFFile Open(string fileName)
        {
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(fileName));
            if (!text.StartsWith("%PDF"))
            {
                throw new InvalidDataException("not a PDF file: " + fileName);
            }
            return new PDFFile(Regex.Matches(text, @"/Type\s*/Page(?!s)").Count);
        }

        public Bitmap GetPageImage(int pageIndex, float dpi)
        {
            if (pageIndex < 0 || pageIndex >= PageCount)
            {
                throw new ArgumentOutOfRangeException(nameof(pageIndex));
            }
            var bitmap = new Bitmap((int)(8.27 * dpi), (int)(11.69 * dpi));
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
            }
            return bitmap;
        }

        public void Dispose()
        {
        }
    }
}
