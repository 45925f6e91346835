// Stand-in for Syncfusion PDF's PdfGridCellStyle (not served by NuGet): font, text format and borders of a cell.
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Grid
{
    public class PdfGridCellStyle
    {
        public PdfFont Font { get; set; }

        public PdfStringFormat StringFormat { get; set; }

        public PdfBorders Borders { get; set; }
    }
}
