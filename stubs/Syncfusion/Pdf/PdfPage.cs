// Stand-in for Syncfusion PDF's PdfPage (not served by NuGet): a page whose Graphics draw inside its margins.
using System.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public class PdfPage
    {
        internal PdfPage(PdfSharp.Pdf.PdfPage inner, PdfMargins margins)
        {
            Inner = inner;
            Margins = margins;
            Graphics = new PdfGraphics(this);
        }

        internal PdfSharp.Pdf.PdfPage Inner { get; }

        internal PdfMargins Margins { get; }

        public PdfGraphics Graphics { get; }

        public SizeF Size => new SizeF((float)Inner.Width.Point, (float)Inner.Height.Point);

        /// <summary>The page size less the margins, in points.</summary>
        public SizeF GetClientSize()
        {
            return new SizeF(Size.Width - Margins.Left - Margins.Right, Size.Height - Margins.Top - Margins.Bottom);
        }
    }
}
