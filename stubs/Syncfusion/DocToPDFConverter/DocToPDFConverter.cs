// Stand-in for Syncfusion's DocToPDFConverter (not served by NuGet): only the members this product
// calls. It lays out the stand-in WordDocument's sections, paragraphs, pictures and tables on
// PDF pages through PDFsharp.
using System;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;

namespace Syncfusion.DocToPDFConverter
{
    public class DocToPDFConverter : IDisposable
    {
        public PdfDocument ConvertToPDF(WordDocument document)
        {
            var pdf = new PdfDocument();
            new WordLayoutRenderer(pdf).Render(document);
            return pdf;
        }

        public PdfDocument ConvertToPDF(string fileName)
        {
            using (var document = new WordDocument(fileName))
            {
                return ConvertToPDF(document);
            }
        }

        public void Dispose()
        {
        }
    }
}
