// Stand-in for Syncfusion PDF's PdfDocumentBase (not served by NuGet): the common base of created
// and loaded documents; the file itself is a PDFsharp document.
namespace Syncfusion.Pdf
{
    public abstract class PdfDocumentBase
    {
        internal abstract PdfSharp.Pdf.PdfDocument Inner { get; }

        /// <summary>Appends all pages of the source document to the destination document.</summary>
        public static PdfDocumentBase Merge(PdfDocumentBase dest, PdfDocumentBase src)
        {
            PdfSharp.Pdf.PdfDocument target = dest.Inner;
            foreach (PdfSharp.Pdf.PdfPage page in src.Inner.Pages)
            {
                target.AddPage(page);
            }
            (dest as PdfDocument)?.PagesImported();
            return dest;
        }
    }
}
