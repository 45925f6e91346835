/*
 * Writes a single presentation image into a Word document and saves it as PDF or Word. Export
 * builds one section from the page setup with header and footer, an optional title line, the image
 * and the legend. An optional filter summary goes into a second section, then SaveFile converts or
 * saves the document and registers the file as temporary. GetPageAvailableSize measures the client
 * size using the same paragraph setup the image later gets.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.Pdf;
using System.Drawing;

namespace PrideRen
{
    public class ImageWordOrPDFExport
    {
        protected readonly AlfaPresentationObject _po;
        private readonly AlfaViewSummary _summary;
        protected readonly string _title;
        protected readonly string _subTitle;
        protected System.Drawing.Image _legendImage;

        /// <summary>
        /// Measures in a throwaway document with a paragraph built by AddImageParagraph, so its
        /// spacing matches the paragraph the exported image is placed in.
        /// </summary>
        public static SizeF GetPageAvailableSize(AlfaModelSource aMs, ExportPageSetup aPageSetup)
        {
            using (var doc = new WordDocument())
            {
                var section = doc.SetupNewSection(aPageSetup, aMs);
                var legendParagraph = AddImageParagraph(section);
                return legendParagraph.GetClientSize();
            }
        }

        public ImageWordOrPDFExport(AlfaPresentationObject aPo, string aTitle, string aSubTitle, AlfaViewSummary aSummary = null)
        {
            _po = aPo;
            _title = aTitle ?? string.Empty;
            _subTitle = aSubTitle ?? string.Empty;
            _summary = aSummary;
        }

        public string Export(ExportPageSetup aPageSetup, string aFileName, AlfaPOImage anImage, Image aLegendImage, string fileExt)
        {
            using (WordDocument doc = new WordDocument())
            {
                doc.XHTMLValidateOption = XHTMLValidationType.None;
                IWSection wordSection = doc.SetupNewSection(aPageSetup, _po.ModelSource);
                PDFExport.ExportHeaderFooterHelper.ReadValuesForHeaderAndFooterParagraph(wordSection, aPageSetup, _po);
                var view = _po?.View;

                // The view's caption is the fallback title. The subtitle is appended only when
                // some title exists, giving for example "Title / Sub".
                string title = _title.HasContent() ? _title : view?.Caption;

                if (title.HasContent())
                {
                    string subTitle = _subTitle.HasContent() ? _subTitle : view?.SubCaption;
                    if (subTitle.HasContent())
                    {
                        title += " / " + subTitle;
                    }
                    wordSection.AddParagraph().AppendText(title);
                }
                // The main image is disposed here once fitted; the legend image is not.
                using (var image = anImage.Image)
                {
                    if (image != null)
                        AddImageParagraph(wordSection).FitPicture(image);
                    if (aLegendImage != null)
                        wordSection.AddParagraph().FitPicture(aLegendImage);
                }

                var viewSummary = _summary;
                // An explicitly given summary wins. Otherwise the view's summary is used, but only
                // when the object asks for a filter summary.
                if (viewSummary == null && _po.IncludeFilterSummary && view != null)
                    viewSummary = view.GetViewSummary(false);
                if (viewSummary != null && !viewSummary.IsEmpty)
                {
                    var summaryHtml = viewSummary.GetSummaryHtml();
                    if (summaryHtml.HasContent())
                    {
                        var summarySection = doc.SetupNewSection(aPageSetup, _po.ModelSource);
                        summarySection.AddParagraph().AppendHTML(summaryHtml);
                    }
                }

                SaveFile(doc, aFileName, fileExt);
                return aFileName;
            }
        }

        private void SaveFile(WordDocument doc, string fileName, string fileExt)
        {
            // Only ".pdf" goes through PDF conversion. ".doc" saves as Doc, and every other
            // extension saves as Docx.
            if (fileExt == ".pdf")
            {
                using (PdfDocument pdfDocument = new DocToPDFConverter().ConvertToPDF(doc))
                {
                    pdfDocument.Save(fileName);
                }
            }
            else
            {
                FormatType formatType = fileExt == ".doc" ? FormatType.Doc : FormatType.Docx;
                doc.Save(fileName, formatType);
            }
            // The written file is added to the object's temporary files.
            _po.TmpFiles.Add(fileName);
        }

        private static IWParagraph AddImageParagraph(IWSection aSection)
        {
            var res = aSection.AddParagraph();
            var format = res.ParagraphFormat;
            // Before and after spacing are both set to twice the line spacing; for example, 12
            // gives 24.
            format.AfterSpacing = format.BeforeSpacing = format.LineSpacing * 2;
            return res;
        }
    }
}
