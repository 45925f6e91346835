// Stand-in for Syncfusion PDF's PdfStringFormat (not served by NuGet): alignment and wrapping of drawn text.
namespace Syncfusion.Pdf.Graphics
{
    public class PdfStringFormat
    {
        public PdfWordWrapType WordWrap { get; set; } = PdfWordWrapType.Word;

        public PdfTextAlignment Alignment { get; set; }

        public PdfVerticalAlignment LineAlignment { get; set; }
    }
}
