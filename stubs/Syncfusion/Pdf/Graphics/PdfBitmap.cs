// Stand-in for Syncfusion PDF's PdfBitmap (not served by NuGet): a raster image taken from a
// System.Drawing image (kept as PNG) or from image bytes.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfBitmap : PdfImage, IDisposable
    {
        private readonly MemoryStream data;
        private readonly XImage image;

        public PdfBitmap(Image image)
        {
            data = new MemoryStream();
            image.Save(data, ImageFormat.Png);
            data.Position = 0;
            this.image = XImage.FromStream(data);
        }

        public PdfBitmap(Stream stream)
        {
            data = new MemoryStream();
            stream.CopyTo(data);
            data.Position = 0;
            image = XImage.FromStream(data);
        }

        internal override XImage XImage => image;

        public void Dispose()
        {
            image.Dispose();
            data.Dispose();
        }
    }
}
