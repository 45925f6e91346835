// Stand-in for DevExpress.XtraPrinting.PrintingSystem and PrintableComponentLink, and
// DevExpress.XtraPrintingLinks.CompositeLink (not served by NuGet). The DevExpress document engine is
// not part of this build: creating a document or exporting throws NotSupportedException, so no empty
// or made-up file is ever sent.
using System;
using System.Collections.Generic;
using System.IO;

namespace DevExpress.XtraPrinting
{
    public class PrintingSystem : IDisposable
    {
        internal const string NotAvailable = "DevExpress printing and export are not available in this build.";

        public ExportOptions ExportOptions { get; } = new ExportOptions();

        public void ExportToPdf(Stream stream) => throw new NotSupportedException(NotAvailable);

        public void ExportToXlsx(Stream stream) => throw new NotSupportedException(NotAvailable);

        public void ExportToXls(Stream stream) => throw new NotSupportedException(NotAvailable);

        public void ExportToCsv(Stream stream) => throw new NotSupportedException(NotAvailable);

        public void ExportToHtml(Stream stream) => throw new NotSupportedException(NotAvailable);

        /// <summary>
        /// Frees nothing, as no document is ever built; DevExpress releases the built document
        /// here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ExportOptions
    {
        public PdfExportOptions Pdf { get; } = new PdfExportOptions();
    }

    public class PdfExportOptions
    {
        public PdfDocumentOptions DocumentOptions { get; } = new PdfDocumentOptions();
    }

    public class PdfDocumentOptions
    {
        public string Author { get; set; }
    }

    public class PrintableComponentLink
    {
        public object Component { get; set; }

        public PrintingSystem PrintingSystem { get; set; }
    }
}

namespace DevExpress.XtraPrintingLinks
{
    using DevExpress.XtraPrinting;

    public class CompositeLink
    {
        public PrintingSystem PrintingSystem { get; set; }

        /// <summary>
        /// Links are only collected; CreateDocument throws before reading them, whereas DevExpress
        /// joins the pages of each link into one document.
        /// </summary>
        public List<PrintableComponentLink> Links { get; } = new List<PrintableComponentLink>();

        public void CreateDocument() => throw new NotSupportedException(PrintingSystem.NotAvailable);
    }
}
