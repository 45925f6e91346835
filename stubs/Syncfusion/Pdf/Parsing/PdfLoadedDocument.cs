// Stand-in for Syncfusion PDF's PdfLoadedDocument (not served by NuGet): an existing PDF opened by
// PDFsharp so that its pages can be merged into another document.
using System.IO;
using PdfSharp.Pdf.IO;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument : PdfDocumentBase
    {
        private readonly PdfSharp.Pdf.PdfDocument inner;

        public PdfLoadedDocument(Stream stream)
        {
            stream.Position = 0;
            inner = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
        }

        public PdfLoadedDocument(string fileName)
        {
            inner = PdfReader.Open(fileName, PdfDocumentOpenMode.Import);
        }

        internal override PdfSharp.Pdf.PdfDocument Inner => inner;

        public int PageCount => inner.PageCount;
    }
}
