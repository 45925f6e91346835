// Stand-in for Syncfusion PDF's PdfDocument (not served by NuGet): only the members this product
// calls; pages, drawing and saving are done by PDFsharp.
using System;
using System.IO;

namespace Syncfusion.Pdf
{
    /// <summary>
    /// Wraps a PDFsharp document; Save and Close call Pages.FlushGraphics before writing or
    /// disposing, and Dispose closes completely, disposing the PDFsharp document.
    /// </summary>
    public class PdfDocument : PdfDocumentBase, IDisposable
    {
        private readonly PdfSharp.Pdf.PdfDocument inner = new PdfSharp.Pdf.PdfDocument();

        public PdfDocument()
        {
            PageSettings = new PdfPageSettings();
            Pages = new PdfPageCollection(this);
        }

        internal override PdfSharp.Pdf.PdfDocument Inner => inner;

        public PdfPageCollection Pages { get; }

        public PdfPageSettings PageSettings { get; }

        public void Save(string fileName)
        {
            Pages.FlushGraphics();
            inner.Save(fileName);
        }

        public void Save(Stream stream)
        {
            Pages.FlushGraphics();
            inner.Save(stream, false);
        }

        public void Close(bool completely)
        {
            Pages.FlushGraphics();
            if (completely)
            {
                inner.Dispose();
            }
        }

        public void Dispose()
        {
            Close(true);
        }

        internal void PagesImported()
        {
            Pages.SyncWithInner();
        }
    }
}
