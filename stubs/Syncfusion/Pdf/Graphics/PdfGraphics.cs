// Stand-in for Syncfusion PDF's PdfGraphics (not served by NuGet): draws on one page inside its
// margins through PDFsharp's XGraphics; only the members this product calls.
using System.Drawing;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfGraphics
    {
        private readonly PdfPage page;
        private XGraphics gfx;

        internal PdfGraphics(PdfPage page)
        {
            this.page = page;
        }

        /// <summary>The PDFsharp graphics of the page, with the origin at the top-left margin corner.</summary>
        internal XGraphics X
        {
            get
            {
                if (gfx == null)
                {
                    FontResolver.Ensure();
                    gfx = XGraphics.FromPdfPage(page.Inner, XGraphicsPdfPageOptions.Append);
                    gfx.TranslateTransform(page.Margins.Left, page.Margins.Top);
                }
                return gfx;
            }
        }

        /// <summary>Draws the image at its physical size (pixels at the image's resolution).</summary>
        public void DrawImage(PdfImage image, float x, float y)
        {
            SizeF size = image.PhysicalDimension;
            DrawImage(image, x, y, size.Width, size.Height);
        }

        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            X.DrawImage(image.XImage, x, y, width, height);
        }

        public void DrawImage(PdfImage image, PointF point)
        {
            DrawImage(image, point.X, point.Y);
        }

        internal void Flush()
        {
            if (gfx != null)
            {
                gfx.Dispose();
                gfx = null;
            }
        }
    }
}
