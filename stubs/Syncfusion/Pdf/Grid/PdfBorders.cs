// Stand-in for Syncfusion PDF's PdfBorders (not served by NuGet): the four border pens of a cell.
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Grid
{
    public class PdfBorders
    {
        public PdfPen Left { get; set; }

        public PdfPen Top { get; set; }

        public PdfPen Right { get; set; }

        public PdfPen Bottom { get; set; }

        public PdfPen All
        {
            set
            {
                Left = value;
                Top = value;
                Right = value;
                Bottom = value;
            }
        }
    }
}
