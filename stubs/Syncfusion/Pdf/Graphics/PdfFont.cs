// Stand-in for Syncfusion PDF's PdfFont (not served by NuGet): a font for drawing text; the PDF font is a PDFsharp XFont.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public abstract class PdfFont
    {
        internal abstract XFont XFont { get; }

        public float Size => (float)XFont.Size;
    }
}
