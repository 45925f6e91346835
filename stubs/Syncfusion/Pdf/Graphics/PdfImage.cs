// Stand-in for Syncfusion PDF's PdfImage (not served by NuGet): an image to draw; the PDF image is a PDFsharp XImage.
using System.Drawing;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public abstract class PdfImage
    {
        internal abstract XImage XImage { get; }

        /// <summary>Width in pixels.</summary>
        public int Width => XImage.PixelWidth;

        /// <summary>Height in pixels.</summary>
        public int Height => XImage.PixelHeight;

        /// <summary>Size in points at the image's resolution.</summary>
        public SizeF PhysicalDimension => new SizeF((float)XImage.PointWidth, (float)XImage.PointHeight);
    }
}
