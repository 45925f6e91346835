// Stand-in for Syncfusion PDF's PdfPen (not served by NuGet): line colour and width.
using System.Drawing;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfPen
    {
        public PdfPen(Color color, float width)
        {
            Color = color;
            Width = width;
        }

        public PdfPen(Color color) : this(color, 1f)
        {
        }

        public Color Color { get; set; }

        public float Width { get; set; }

        internal XPen ToXPen()
        {
            return new XPen(XColor.FromArgb(Color.A, Color.R, Color.G, Color.B), Width);
        }
    }
}
