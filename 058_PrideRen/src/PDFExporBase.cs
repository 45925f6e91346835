/*
 * Exports a presentation object to a PDF file, with subclasses supplying the main body through
 * AddContent. Export builds a Syncfusion Word document in order: an optional title, then a
 * continuous section whose paragraphs come from a factory handed to AddContent and to the tiled
 * legend, then a filter summary table in a section of its own. The whole document is then
 * converted to PDF and saved. When the presentation is empty, a PDF is built directly instead,
 * with title pages merged in from a converted Word document and a bordered no-data message. Page
 * size, margins and orientation come from ExportPageSetup in low-resolution points, and each saved
 * path is added to the presentation's TmpFiles.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using static AlfaCore.DsInfoBase;
using PrideRen.PDFExport;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Parsing;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using HorizontalAlignment = QuanoLix.HorizontalAlignment;

namespace PrideRen
{
    /// <summary>
    /// Base for PDF exporters; derived classes implement AddContent, which Export calls once per
    /// non-empty export with a paragraph factory and the available page size in low-resolution
    /// points.
    /// </summary>
    public abstract class PDFExporBase : IDisposable
    {
        /// <summary>
        /// Presentation being exported; IsEmpty chooses the export path, ModelSource resolves page
        /// sizes, and TmpFiles receives each written file path.
        /// </summary>
        protected readonly AlfaPresentationObject _po;
        /// <summary>
        /// Title and subtitle are never null after construction because null becomes an empty
        /// string; when both are empty no title paragraphs or title pages are produced.
        /// </summary>
        protected readonly String _title;
        protected readonly String _subTitle;
        /// <summary>
        /// Filter items rendered as the summary table; null or an empty array means no table is
        /// added.
        /// </summary>
        protected AlfaViewSummaryItemArray _viewSummary;
        /// <summary>
        /// Vertical gap in points left between content already on a PDF page and a legend drawn
        /// below it.
        /// </summary>
        protected const float InterElementsGap = 5;
        /// <summary>
        /// Point size used for the title, the subtitle and every summary heading and table cell.
        /// </summary>
        protected const float _fontHeight = 16;
        /// <summary>
        /// Legend bitmap, built lazily by CreateLegendImage on first use and reused by later calls;
        /// disposed and cleared by Dispose.
        /// </summary>
        protected Image _legendImage;
        /// <summary>
        /// Set once disposal has run with disposing true, so later Dispose calls do nothing.
        /// </summary>
        private bool alreadyDisposed = false;

        /// <summary>
        /// Writes the PDF to aFilePath and records the path in TmpFiles on both branches. Content,
        /// legend and summary are added in that order to one Word document, so they appear in that
        /// order in the output.
        /// </summary>
        public virtual void Export(ExportPageSetup aPageSetup, String aFilePath)
        {
            if (_po.IsEmpty())
            {
                // This branch builds the PDF directly, with no Word conversion, and registers the
                // path itself, hence the early return.
                CreateNoDataExportDocument(aPageSetup, aFilePath);
                return;
            }
            else
                using (WordDocument doc = CreateTitleWordDocument(aPageSetup))
                {
                    IWSection section = doc.AddSection();
                    // NoBreak makes this section continue on the same page as the title section,
                    // so the content follows the title instead of starting a new page.
                    section.BreakCode = SectionBreakCode.NoBreak;
                    ApplyPageSetupToWordSection(section, aPageSetup);
                    // The page setup derives the available area from the named page size;
                    // AddContent uses it to size the pieces it places.
                    SizeF clientSizeInLowResolutionPoints = aPageSetup.GetAvailableSizeInLowResPoints(GetPageSizeInLowResPoints(aPageSetup.PageSizeName));
                    // Each factory call appends a fresh paragraph to this same section, so the
                    // content and the legend share its page setup.
                    AddContent(() =>
                    {
                        IWParagraph paragraph = addParag();
                        return paragraph;
                    }, clientSizeInLowResolutionPoints);
                    AddLegend(() => addParag());
                    // The summary table goes into a new section of its own, after the legend.
                    AddViewSummarContent(doc, aPageSetup);
                    using (DocToPDFConverter converter = new DocToPDFConverter())
                    {
                        // The converted PDF is saved, then closed with true; the Word document is
                        // disposed when the outer using ends.
                        PdfDocument pdfDocument = converter.ConvertToPDF(doc);
                        pdfDocument.Save(aFilePath);
                        pdfDocument.Close(true);
                    }
                    // Local function capturing section. Clearing the format drops inherited
                    // paragraph formatting, and PageBreakAfter is kept off so no forced page break
                    // follows each added paragraph.
                    IWParagraph addParag()
                    {
                        IWParagraph paragraph = section.AddParagraph();
                        WParagraphFormat wParagraphFormat = paragraph.ParagraphFormat;
                        wParagraphFormat.ClearFormatting();
                        wParagraphFormat.PageBreakAfter = false;
                        return paragraph;
                    }
                }
            _po.TmpFiles.Add(aFilePath);
        }

        /// <summary>
        /// Stores the arguments. aViewSummary may be null, which only disables the summary table.
        /// </summary>
        protected PDFExporBase(AlfaPresentationObject aPo, String aTitle, String aSubTitle, AlfaViewSummaryItemArray aViewSummary)
        {
            _po = aPo;
            _title = aTitle ?? String.Empty;
            _subTitle = aSubTitle ?? String.Empty;
            _viewSummary = aViewSummary;
        }

        /// <summary>
        /// Appends title pages to an existing PDF. The title and subtitle are laid out in a
        /// temporary Word document with the same page setup, then converted and merged into aDoc.
        /// Does nothing when both strings are empty, so no blank page is added.
        /// </summary>
        protected void CreateTitle(PdfDocument aDoc, ExportPageSetup aPageSetup)
        {
            if (_title.IsEmptyOrNull() && _subTitle.IsEmptyOrNull())
                return;
            using (WordDocument doc = new WordDocument())
            {
                IWSection section = doc.AddSection();
                ApplyPageSetupToWordSection(section, aPageSetup);
                IWParagraph paragraph = null;
                if (_title.HasContent())
                {
                    paragraph = section.AddParagraph();
                    paragraph.AppendText(_title);
                    // Formatting comes after AppendText because SetTextAttributes only styles text
                    // ranges already in the paragraph.
                    SetTextAttributes(paragraph, new FontStyleInfo() { Bold = true }, HorizontalAlignment.Center, Color.Black, _fontHeight);
                }
                if (_subTitle.HasContent())
                {
                    paragraph = section.AddParagraph();
                    paragraph.AppendText(_subTitle);
                    SetTextAttributes(paragraph, new FontStyleInfo(), HorizontalAlignment.Center, Color.Black, _fontHeight);
                }
                MergeWordDocument(aDoc, doc);
            }
        }

        /// <summary>
        /// Word counterpart of CreateTitle that returns the document itself for Export to keep
        /// filling; the caller owns and disposes it. With no title and no subtitle it has no
        /// sections, and the section Export adds becomes the first one.
        /// </summary>
        private WordDocument CreateTitleWordDocument(ExportPageSetup aPageSetup)
        {
            WordDocument doc = new WordDocument();
            if (_title.IsEmptyOrNull() && _subTitle.IsEmptyOrNull())
                return doc;
            IWSection section = doc.AddSection();
            ApplyPageSetupToWordSection(section, aPageSetup);
            IWParagraph paragraph = null;
            if (_title.HasContent())
            {
                paragraph = section.AddParagraph();
                // Called before the text is appended, so only the centered alignment takes effect;
                // the font, size and bold of the title run are set directly on the returned range
                // below.
                SetTextAttributes(paragraph, new FontStyleInfo() { Bold = true }, HorizontalAlignment.Center, Color.Black, _fontHeight);
                var range = paragraph.AppendText(_title);
                range.CharacterFormat.FontName = "Arial";
                range.CharacterFormat.FontSize = _fontHeight;
                range.CharacterFormat.Bold = true;
                // The trailing line break leaves an empty line under the title, before the
                // subtitle or the content.
                paragraph.AppendBreak(BreakType.LineBreak);
            }
            if (_subTitle.HasContent())
            {
                paragraph = section.AddParagraph();
                paragraph.AppendText(_subTitle);
                SetTextAttributes(paragraph, new FontStyleInfo() { Bold = false }, HorizontalAlignment.Center, Color.Black, _fontHeight);
            }
            return doc;
        }

        /// <summary>
        /// Appends the pages of aWordDoc, converted to PDF, to the end of aPDFDoc. The conversion
        /// result is serialized to memory and reloaded so it can be passed to Merge as a
        /// PdfLoadedDocument.
        /// </summary>
        protected void MergeWordDocument(PdfDocument aPDFDoc, WordDocument aWordDoc)
        {
            using (DocToPDFConverter converter = new DocToPDFConverter())
            {
                using (var pdfDocument = converter.ConvertToPDF(aWordDoc))
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        pdfDocument.Save(stream);
                        // The bytes are already in the stream, so the converted document can be
                        // closed before they are reloaded.
                        pdfDocument.Close(false);
                        PdfLoadedDocument loadedDocument = new PdfLoadedDocument(new MemoryStream(stream.ToArray()));
                        // The loaded document reads its own copy of the bytes, so the merged
                        // pages stay valid after this stream is disposed.
                        PdfDocumentBase.Merge(aPDFDoc, loadedDocument);
                    }
                }
            }
        }

        /// <summary>
        /// New empty PDF whose default page settings follow the page setup, so pages added later
        /// get its size, margins and orientation.
        /// </summary>
        protected PdfDocument CreatePdfDocument(ExportPageSetup aPageSetup)
        {
            PdfDocument pdfDocument = new PdfDocument();
            ApplyPageSetupToPdfPageSettings(pdfDocument.PageSettings, aPageSetup);
            return pdfDocument;
        }

        /// <summary>
        /// SetMargins takes left, top, right and bottom in that order, matching the arguments
        /// passed here.
        /// </summary>
        private void ApplyPageSetupToPdfPageSettings(PdfPageSettings aPDFPageSettings, ExportPageSetup aPageSetup)
        {
            SizeF size = GetPageSizeInLowResPoints(aPageSetup.PageSizeName);

            aPDFPageSettings.Height = size.Height;
            aPDFPageSettings.Width = size.Width;
            aPDFPageSettings.SetMargins((float)aPageSetup.LeftMarginInLowResPoints, (float)aPageSetup.TopMarginInLowResPoints,
                                    (float)aPageSetup.RightMarginInLowResPoints, (float)aPageSetup.BottomMarginInLowResPoints);
            aPDFPageSettings.Orientation = aPageSetup.Orientation == ExportPageSetup.PageOrientation.Landscape ? PdfPageOrientation.Landscape : PdfPageOrientation.Portrait;
        }

        /// <summary>
        /// Resolves a page size name through the default page size manager of the presentation's
        /// model source. Both the PDF page settings and the Word sections use it, so both paths get
        /// the same dimensions.
        /// </summary>
        protected SizeF GetPageSizeInLowResPoints(String aPageSizeName)
        {
            var exportDocumentPageSizeManager = AlfaExportDocumentPageSizeManager.GetDefaultExportDocumentPageSizeManager(_po.ModelSource);
            var pageSizeDef = exportDocumentPageSizeManager.FindPageSizeDefByName(aPageSizeName);
            return pageSizeDef.PageSizeInLowResPoints;
        }

        /// <summary>
        /// Builds the PDF for an empty presentation: optional title pages first, then one page with
        /// the no-data message. The file is saved to aFilePath and registered in TmpFiles.
        /// </summary>
        protected void CreateNoDataExportDocument(ExportPageSetup aPageSetup, String aFilePath)
        {
            using (PdfDocument doc = CreatePdfDocument(aPageSetup))
            {
                CreateTitle(doc, aPageSetup);
                // Added after CreateTitle so the message page follows the merged title pages.
                PdfPage pdfPage = doc.Pages.Add();
                CreateNoDataContent(pdfPage);
                doc.Save(aFilePath);
            }             
            _po.TmpFiles.Add(aFilePath);
        }

        /// <summary>
        /// Copies page size, orientation and margins from the setup to a Word section. Header and
        /// footer paragraphs are added only when the setup lists header or footer items.
        /// </summary>
        protected void ApplyPageSetupToWordSection(IWSection aSection, ExportPageSetup aPageSetup)
        {
            WPageSetup section = aSection.PageSetup;
            section.PageSize = GetPageSizeInLowResPoints(aPageSetup.PageSizeName);
            section.Margins.Top = (float)aPageSetup.TopMarginInLowResPoints;
            section.Orientation = aPageSetup.Orientation == ExportPageSetup.PageOrientation.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
            section.Margins.Bottom = (float)aPageSetup.BottomMarginInLowResPoints;
            section.Margins.Left = (float)aPageSetup.LeftMarginInLowResPoints;
            section.Margins.Right = (float)aPageSetup.RightMarginInLowResPoints;

            if (!string.IsNullOrEmpty(aPageSetup.HeaderItems) || !string.IsNullOrEmpty(aPageSetup.FooterItems))
            {
                ExportHeaderFooterHelper.ReadValuesForHeaderAndFooterParagraph(aSection, aPageSetup, _po);
            }
        }

        /// <summary>
        /// Styles a paragraph: alignment for the paragraph, then Arial at aFontHeight in the given
        /// color for each text range already present. Alignments other than center, left and right
        /// leave the current one unchanged. Bold, italic and underline are only switched on, never
        /// off, so a range keeps any style it already had.
        /// </summary>
        protected void SetTextAttributes(IWParagraph aParagraph, FontStyleInfo aFontStyleInfo, HorizontalAlignment aTextAlignment, Color aTextColor, float aFontHeight)
        {
            WParagraphFormat wParagraphFormat = aParagraph.ParagraphFormat;
            switch(aTextAlignment)
            {
                case HorizontalAlignment.Center:
                    wParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
                    break;
                case HorizontalAlignment.Left:
                    wParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Left;
                    break;
                case HorizontalAlignment.Right:
                    wParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Right;
                    break;
            }
            // Only IWTextRange items already in the paragraph are changed; text appended after
            // this call keeps its default formatting.
            foreach (var wCharacterFormat in aParagraph.Items.OfType<IWTextRange>().Select(t => t.CharacterFormat))
            {
                wCharacterFormat.FontName = "Arial";
                wCharacterFormat.FontSize = aFontHeight;
                if (aFontStyleInfo.Bold)
                    wCharacterFormat.Bold = true;
                if (aFontStyleInfo.Italic)
                    wCharacterFormat.Italic = true;
                if (aFontStyleInfo.Underline)
                    wCharacterFormat.UnderlineStyle = UnderlineStyle.Single;
                wCharacterFormat.TextColor = aTextColor;
            }
        }

        /// <summary>
        /// Draws a one-cell grid at the page's top-left holding the translated no-data message. The
        /// text is word-wrapped and centered inside a 2-point black border.
        /// </summary>
        private void CreateNoDataContent(PdfPage pdfPage)
        {
            PdfGrid grid = new PdfGrid();
            grid.Columns.Add(1);
            PdfGridRow row = grid.Rows.Add();
            PdfGridCell cell = row.Cells[0];
            cell.Value = Tr.Translate("No data provided...");
            using (PdfTrueTypeFont font = CreateFont())
            {
                PdfGridCellStyle cellStyle = new PdfGridCellStyle()
                {
                    Font = font,
                    StringFormat = new PdfStringFormat() { WordWrap = PdfWordWrapType.Word, Alignment = PdfTextAlignment.Center, LineAlignment = PdfVerticalAlignment.Middle },
                    Borders = new PdfBorders() { All = new PdfPen(System.Drawing.Color.Black, 2) }
                };
                cell.Style = cellStyle;
                // Drawing happens inside the using, so the font is still alive while the grid
                // renders with it.
                grid.Draw(pdfPage, 0, 0);
            }
        }

        /// <summary>
        /// Arial 14 point in the requested style; the caller owns and disposes the returned font.
        /// </summary>
        protected PdfTrueTypeFont CreateFont(System.Drawing.FontStyle aFontStyle = System.Drawing.FontStyle.Regular)
        {
            return new PdfTrueTypeFont(new Font("Arial", 14f, aFontStyle, GraphicsUnit.Point));
        }

        /// <summary>
        /// Rebuilds the cached legend bitmap from the presentation legend. It stays null when there
        /// is no legend or the converter yields no bitmap, and callers treat null as no legend.
        /// </summary>
        protected void CreateLegendImage()
        {
            _legendImage = null;
            if (_po.Legend == null)
                return;
            var converter = new POLegendConverter(_po.Legend, _po.ModelSource).GetBitmap();
            if (converter == null)
                return;
            _legendImage = converter.Image;
        }

        /// <summary>
        /// Adds the legend to the Word document as tiles cut to the page's client size in pixels.
        /// It walks columns left to right and, within each column, rows top to bottom. Returns the
        /// fitted height of the last tile, or 0 with no legend. Example: a 1000 x 300 pixel legend
        /// on a 600 x 800 pixel client area gives two tiles, 600 x 300 then 400 x 300.
        /// </summary>
        private float AddLegend(Func<IWParagraph> aPageFactory)
        {
            if (_legendImage == null)
                CreateLegendImage();
            if (_legendImage == null)
                return 0;

            int width = _legendImage.Width;            
            int height = _legendImage.Height;

            IWParagraph paragraph = aPageFactory();
            // Client size of the first paragraph's page, converted from points to whole pixels so
            // it matches the bitmap's units.
            SizeF clientSize = paragraph.GetClientSize();
            int pageDestWidth = (int)Math.Floor(UnitConversion.LowResPointsToPixels(clientSize.Width));
            int pageDestHeight = (int)Math.Floor(UnitConversion.LowResPointsToPixels(clientSize.Height));

            int cx = 0;
            bool firstIter = false;
            float legendHeight = 0;
            while (cx < width)
            {
                int cy = 0;
                // The last tile in a row or column is narrower or shorter, taking only what
                // remains of the image.
                int curSourceWidth = Math.Min(width - cx, pageDestWidth);
                while (cy < height)
                {
                    int curSourceHeight = Math.Min(height - cy, pageDestHeight);
                    using (Bitmap tempBitmap = new Bitmap(curSourceWidth, curSourceHeight))
                    {
                        using (Graphics graphics = Graphics.FromImage(tempBitmap))
                        {
                            // Copies the source rectangle at (cx, cy) into the tile's origin, in
                            // pixels.
                            graphics.DrawImage(_legendImage, 0, 0, new Rectangle((int)cx, (int)cy, curSourceWidth, curSourceHeight), GraphicsUnit.Pixel);                            
                        }
                        // The first tile reuses the paragraph fetched for measuring; firstIter is
                        // false only then, so each later tile gets a new paragraph.
                        if (firstIter)
                            paragraph = aPageFactory();
                        firstIter = true;
                        legendHeight = paragraph.FitPicture(tempBitmap).Height;
                    }
                    cy += curSourceHeight;
                }
                cx += curSourceWidth;
            }
            return legendHeight;
        }

        /// <summary>
        /// PDF counterpart. Draws the legend on aLastPage below aUsedHeight plus InterElementsGap
        /// when it fits, else at the top of a fresh page from aPageFactory. Returns the new used
        /// height on whichever page received it, or aUsedHeight with no legend. Example: client
        /// height 700 with 500 used gives y 505 and 195 remaining, so a 200-point legend goes to a
        /// new page and 200 is returned.
        /// </summary>
        private float AddLegend(PdfPage aLastPage, Func<PdfPage> aPageFactory, float aUsedHeight)
        {
            if (_legendImage == null)
                CreateLegendImage();
            if (_legendImage == null)
                return aUsedHeight;

            // Image size is rounded up to whole points, so a near fit is treated as not fitting
            // and goes to a new page.
            SizeF imageSize = new SizeF((float)Math.Ceiling(UnitConversion.PixelsToLowResPoints(_legendImage.Width)), (float)Math.Ceiling(UnitConversion.PixelsToLowResPoints(_legendImage.Height)));
            SizeF currentPageClientSize = aLastPage.GetClientSize();

            float y = aUsedHeight + InterElementsGap;
            float remainingHeight = currentPageClientSize.Height - y;


            using (PdfBitmap pdfBitmap = new PdfBitmap(_legendImage))
            {
                if ((remainingHeight >= imageSize.Height))
                {
                    aLastPage.Graphics.DrawImage(pdfBitmap, 0, y);
                    return y + pdfBitmap.Height;
                }
                // The image is drawn at its own size in both cases, with no scaling or splitting.
                aLastPage = aPageFactory();
                aLastPage.Graphics.DrawImage(pdfBitmap, 0, 0);
                return pdfBitmap.Height;
            }
        }

        /// <summary>
        /// Adds the Filter Summary heading and a two-column Caption/Value table in a new section of
        /// aDoc, one row per item after a row marked as header. Items with IsEmpty false show only
        /// their caption, merged across both columns. Other items show caption and value, unless
        /// their caption is the literal "&amp;nbsp"; then the value alone spans both columns.
        /// Captions go through TranslateMM, while values are written as they are.
        /// </summary>
        private void AddViewSummarContent(WordDocument aDoc, ExportPageSetup aPageSetup)
        {
            // Gives a 1-point border to each cell that receives text; the second cell of a merged
            // row is not passed here.
            Action<WTableCell> applyCellFormat = aCell =>
            {
                aCell.CellFormat.Borders.LineWidth = 1;
            };

            if (_viewSummary == null || _viewSummary.Count == 0)
                return;

            IWSection section = aDoc.AddSection();
            ApplyPageSetupToWordSection(section, aPageSetup);
            var paragraph = section.AddParagraph();
            paragraph.AppendText(Tr.Translate("Filter Summary"));
            SetTextAttributes(paragraph, new FontStyleInfo() { Bold = true }, HorizontalAlignment.Center, Color.Black, _fontHeight);
            var tbl = section.AddTable();
            // One header row plus one row per item, in two columns; for example, 3 items give a 4
            // x 2 table.
            tbl.ResetCells(_viewSummary.Count + 1, 2);
            tbl.TableFormat.Borders.LineWidth = 1;
            float paddings = 2;
            tbl.TableFormat.Paddings.Right = paddings;
            tbl.TableFormat.Paddings.Left = paddings;
            tbl.Rows[0].IsHeader = true;
            FontStyleInfo styleHeader = new FontStyleInfo() { Bold = true };
            var wCell = tbl[0, 0];
            applyCellFormat(wCell);
            paragraph = wCell.AddParagraph();
            paragraph.AppendText(Tr.Translate("Caption"));
            SetTextAttributes(paragraph, styleHeader, HorizontalAlignment.Left, Color.Black, _fontHeight);
            wCell = tbl[0, 1];
            applyCellFormat(wCell);
            paragraph = wCell.AddParagraph();
            paragraph.AppendText(Tr.Translate("Value"));
            SetTextAttributes(paragraph, styleHeader, HorizontalAlignment.Left, Color.Black, _fontHeight);

            FontStyleInfo style = new FontStyleInfo();
            for (int i = 0; i < _viewSummary.Count; i++)
            {
                int rowIndex = i + 1;
                var viewSummaryItem = _viewSummary[i];
                WTableCell tablecell = tbl[rowIndex, 0];
                applyCellFormat(tablecell);
                if (!viewSummaryItem.IsEmpty)
                {
                    paragraph = tablecell.AddParagraph();
                    paragraph.AppendText(Tr.TranslateMM(viewSummaryItem.Caption));
                    SetTextAttributes(paragraph, style, HorizontalAlignment.Left, Color.Black, _fontHeight);
                    // Merges columns 0 and 1 of this row so the caption spans the table's width.
                    tbl.ApplyHorizontalMerge(rowIndex, 0, 1);
                }
                else
                {
                    if (viewSummaryItem.Caption != "&nbsp")
                    {
                        paragraph = tablecell.AddParagraph();
                        paragraph.AppendText(Tr.TranslateMM(viewSummaryItem.Caption));
                        SetTextAttributes(paragraph, style, HorizontalAlignment.Left, Color.Black, _fontHeight);

                        tablecell = tbl[rowIndex, 1];
                        applyCellFormat(tablecell);
                        paragraph = tablecell.AddParagraph();
                        paragraph.AppendText(viewSummaryItem.Value);
                        SetTextAttributes(paragraph, style, HorizontalAlignment.Left, Color.Black, _fontHeight);
                    }
                    else
                    {
                        paragraph = tablecell.AddParagraph();
                        paragraph.AppendText(viewSummaryItem.Value);
                        SetTextAttributes(paragraph, style, HorizontalAlignment.Left, Color.Black, _fontHeight);
                        tbl.ApplyHorizontalMerge(rowIndex, 0, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same summary table as AddViewSummarContent in a standalone Word document and
        /// merges its converted pages onto the end of aDoc. Returns usedHeight unchanged, since the
        /// table lands on appended pages of its own.
        /// </summary>
        private float AddViewSummary(PdfDocument aDoc, ExportPageSetup aPageSetup, float usedHeight)
        {
            Action<WTableCell> applyCellFormat = aCell =>
            {
                aCell.CellFormat.Borders.LineWidth = 1;
            };

            if (_viewSummary == null || _viewSummary.Count == 0)
                return usedHeight;

            using (WordDocument doc = new WordDocument())
            {
                IWSection section = doc.AddSection();
                ApplyPageSetupToWordSection(section, aPageSetup);
                var paragraph = section.AddParagraph();
                paragraph.AppendText(Tr.Translate("Filter Summary"));
                SetTextAttributes(paragraph, new FontStyleInfo() { Bold = true }, HorizontalAlignment.Center, Color.Black, _fontHeight);
                var tbl = section.AddTable();
                tbl.ResetCells(_viewSummary.Count + 1, 2);
                tbl.TableFormat.Borders.LineWidth = 1;
                float paddings = 2;
                tbl.TableFormat.Paddings.Right = tbl.TableFormat.Paddings.Left = paddings;
                tbl.Rows[0].IsHeader = true; 
                FontStyleInfo styleHeader = new FontStyleInfo() { Bold = true };
                var wCell = tbl[0, 0];
                applyCellFormat(wCell);
                paragraph = wCell.AddParagraph();
                paragraph.AppendText(Tr.Translate("Caption"));
                SetTextAttributes(paragraph, styleHeader, HorizontalAlignment.Left, Color.Black, _fontHeight);
                wCell = tbl[0, 1];
                applyCellFormat(wCell);
                paragraph = wCell.AddParagraph();
                paragraph.AppendText(Tr.Translate("Value"));
                SetTextAttributes(paragraph, styleHeader, HorizontalAlignment.Left, Color.Black, _fontHeight);

                FontStyleInfo style = new FontStyleInfo();
                for (int i = 0; i < _viewSummary.Count; i++)
                {
                    int rowIndex = i + 1;
                    var viewSummaryItem = _viewSummary[i];
                    WTableCell tablecell = tbl[rowIndex, 0];
                    applyCellFormat(tablecell);
                    if (!viewSummaryItem.IsEmpty)
                    {
                        paragraph = tablecell.AddParagraph();
                        paragraph.AppendText(Tr.TranslateMM(viewSummaryItem.Caption));
                        SetTextAttributes(paragraph, style, HorizontalAlignment.Left, Color.Black, _fontHeight);
                        tbl.ApplyHorizontalMerge(rowIndex, 0, 1);
                    }
                    else
                    {
                        if (viewSummaryItem.Caption != "&nbsp")
                        {
                            paragraph = tablecell.AddParagraph();
                            paragraph.AppendText(Tr.TranslateMM(viewSummaryItem.Caption));
                            SetTextAttributes(paragraph, style, HorizontalAlignment.Left, Color.Black, _fontHeight);

                            tablecell = tbl[rowIndex, 1];
                            applyCellFormat(tablecell);
                            paragraph = tablecell.AddParagraph();
                            paragraph.AppendText(viewSummaryItem.Value);
                            SetTextAttributes(paragraph, style, HorizontalAlignment.Left, Color.Black, _fontHeight);
                        }
                        else
                        {
                            paragraph = tablecell.AddParagraph();
                            paragraph.AppendText(viewSummaryItem.Value);
                            SetTextAttributes(paragraph, style, HorizontalAlignment.Left, Color.Black, _fontHeight);
                            tbl.ApplyHorizontalMerge(rowIndex, 0, 1);
                        }
                    }
                }
                MergeWordDocument(aDoc, doc);
                return usedHeight;
            }
        }

        /// <summary>
        /// Appends anImage unscaled as a picture in a new paragraph from the factory and returns
        /// the picture's height; null adds nothing and returns 0.
        /// </summary>
        protected float CreateOnePageImageContent(System.Drawing.Image anImage, Func<IWParagraph> aPageFactory)
        {
            if (anImage == null)
                return 0;
            IWParagraph paragraph = aPageFactory();
            return paragraph.AppendPicture(anImage).Height;
        }

        /// <summary>
        /// Draws anImage at the page's top-left, shrunk uniformly by the smaller of the height and
        /// width ratios when it exceeds the client area; it is never enlarged. Returns the drawn
        /// height, or the full client height when anImage is null. Example: an 800 x 600 image on a
        /// 500 x 700 area overflows only in width, so the scale is 0.625 and it is drawn at 500 x
        /// 375, returning 375.
        /// </summary>
        public float CreateOnePageImageContent(System.Drawing.Image anImage, PdfPage aPdfPage, Func<PdfPage> aPageFactory)
        {
            SizeF clientSize = aPdfPage.GetClientSize();
            if (anImage == null)
                return clientSize.Height;
            using (PdfBitmap pdfBitmap = new PdfBitmap(anImage))
            {
                bool needResize = false;
                double scale = 1;
                if (pdfBitmap.Height > clientSize.Height)
                {
                    scale = clientSize.Height/ pdfBitmap.Height;
                    needResize = true;
                }
                if (pdfBitmap.Width > clientSize.Width)
                {
                    scale = Math.Min(scale, clientSize.Width/pdfBitmap.Width);
                    needResize = true;
                }
                float resultWidth = pdfBitmap.Width;
                float resultHeight = pdfBitmap.Height;
                if (needResize)
                {
                    resultWidth = (float)(resultWidth * scale);
                    resultHeight = (float)(resultHeight * scale);
                }
                aPdfPage.Graphics.DrawImage(pdfBitmap, 0, 0, resultWidth, resultHeight);
                return resultHeight;
            }
        }


        /// <summary>
        /// Releases the cached legend image on explicit disposal. With disposing false nothing
        /// happens and alreadyDisposed stays unset.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!alreadyDisposed)
            {
                if (disposing)
                {
                    if (_legendImage != null)
                    {
                        _legendImage.Dispose();
                        _legendImage = null;
                    }
                    alreadyDisposed = true;
                }
            }
        }

        /// <summary>
        /// Public disposal entry; calling it again after the first time does nothing further.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected abstract float AddContent(Func<IWParagraph> aPageFactory, SizeF aClientSizeInLowResolutionPoints);        
    }
}
