// Stand-in for Syncfusion PDF's PdfPageCollection (not served by NuGet): the pages of a document.
using System.Collections.Generic;

namespace Syncfusion.Pdf
{
    public class PdfPageCollection
    {
        private readonly PdfDocument document;
        private readonly List<PdfPage> pages = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public int Count => pages.Count;

        public PdfPage this[int index] => pages[index];

        /// <summary>Adds a page with the document's current page settings.</summary>
        public PdfPage Add()
        {
            PdfPageSettings s = document.PageSettings;
            PdfSharp.Pdf.PdfPage inner = document.Inner.AddPage();
            inner.Width = PdfSharp.Drawing.XUnit.FromPoint(s.ActualWidth);
            inner.Height = PdfSharp.Drawing.XUnit.FromPoint(s.ActualHeight);
            var page = new PdfPage(inner, s.Margins.Clone());
            pages.Add(page);
            return page;
        }

        internal void FlushGraphics()
        {
            foreach (PdfPage p in pages)
            {
                p.Graphics.Flush();
            }
        }

        internal void SyncWithInner()
        {
            for (int i = pages.Count; i < document.Inner.PageCount; i++)
            {
                pages.Add(new PdfPage(document.Inner.Pages[i], new PdfMargins()));
            }
        }
    }
}
