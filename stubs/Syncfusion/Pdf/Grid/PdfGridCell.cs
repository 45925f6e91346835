// Stand-in for Syncfusion PDF's PdfGridCell (not served by NuGet): one cell of a grid.
namespace Syncfusion.Pdf.Grid
{
    public class PdfGridCell
    {
        public object Value { get; set; }

        public PdfGridCellStyle Style { get; set; }
    }
}
