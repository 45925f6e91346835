/*
 * Builds a PDF from an AlfaPresentationDataSet by assembling a Syncfusion DocIO Word document and
 * converting it with DocToPDFConverter. Export adds an optional title section, then a content
 * section, a legend section and a filter-summary section, and saves the converted PDF.
 * CreateWordContent first runs the nested LayoutCalculator, which measures text through a 72 DPI
 * GDI+ surface and caches icon images in the shared _imageDict. It then copies the calculated
 * block starts, sizes, columns and cell values into fields. RenderHeaders and RenderContent read
 * those fields while filling one DocIO table per pair of column block and row block.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.Pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using static AlfaCore.DsInfoBase;
using static PrideRen.DataSetPresentationExportLayoutCalculator;
using BorderStyle = Syncfusion.DocIO.DLS.BorderStyle;

namespace PrideRen
{
    public partial class DataSetPDFExporter : PDFExporBase
    {
        /// <summary>
        /// Default font style: header text is rendered with it, and data cells fall back to it when
        /// their cell info has no font style.
        /// </summary>
        private readonly FontStyleInfo defFontStyle = new();
        private readonly Color borderColor = Color.LightGray;
        private readonly Color headerBackColor = Color.WhiteSmoke;
        private readonly Color textColor = Color.Black;
        /// <summary>
        /// Re-evaluated on every access; the `as` cast yields null when _po is not an
        /// AlfaPresentationDataSet.
        /// </summary>
        private AlfaPresentationDataSet _poDs => _po as AlfaPresentationDataSet;

        /// <summary>
        /// Layout results copied from the calculator in CreateWordContent. Each list holds the
        /// start index of every block plus a final end bound, so N entries describe N-1 blocks.
        /// </summary>
        private List<int> horStarts = new();
        private List<int> verStarts = new();
        private int headerRowCount;
        private int fixedColCount;
        /// <summary>
        /// Heights of data rows only; header rows have their own array, and both are indexed
        /// independently of the table row index.
        /// </summary>
        private double[] rowHeight;
        private double[] headerRowHeight;
        private double[] colWidth;
        /// <summary>
        /// Table columns in layout order; RenderContent indexes this list directly with layout
        /// column indices.
        /// </summary>
        private List<TableColInfo> tCols = new();

        /// <summary>
        /// Cell values keyed by (layout column index, global data row index); row-number columns
        /// keep their formatting under row 0.
        /// </summary>
        private Dictionary<Tuple<int, int>, ValueCellInfo> valDict = new();

        /// <summary>
        /// Used both when measuring and when rendering, so the measured text heights match the
        /// heights DocIO draws.
        /// </summary>
        private float fontHeight = 16f;
        private float textMargin = 4f;
        private float levelIndent = 4f;

        ExportPageSetup _pageSetup;
        private IDictionary<string, Image> _imageDict = new Dictionary<string, Image>();

        private SizeF _pageSize = SizeF.Empty;

        /// <summary>
        /// Measures text on a 1x1 bitmap at 72 DPI with PageUnit Point, so the returned sizes are
        /// in points, the unit DocIO uses for row heights and column widths.
        /// </summary>
        private class TextSizeMeter : IDisposable
        {
            private Bitmap _bmp;
            private Graphics _g;
            private bool disposedValue;

            internal TextSizeMeter(DataSetPDFExporter anExporter)
            {
                _bmp = new Bitmap(1, 1);
                _bmp.SetResolution(72, 72);
                _g = Graphics.FromImage(_bmp);
                _g.PageUnit = GraphicsUnit.Point;
                _g.TextRenderingHint = TextRenderingHint.AntiAlias;
            }

            /// <summary>
            /// Builds a StringFormat that mirrors the cell's wrapping, direction and alignment
            /// before measuring, so the measured size fits the way the cell will be drawn.
            /// </summary>
            internal SizeF MeasureString(string aStr, Font aFont, SizeF aProposedSize, bool aVertical = false, bool bWrapText = true, QuanoLix.HorizontalAlignment horAlignment = QuanoLix.HorizontalAlignment.Center, QuanoLix.VerticalAlignment vertAlignment = QuanoLix.VerticalAlignment.Bottom)
            {
                using var sf = new StringFormat();
                if (!bWrapText)
                {
                    sf.FormatFlags |= StringFormatFlags.NoWrap;
                }

                if (aVertical)
                {
                    sf.FormatFlags |= StringFormatFlags.DirectionVertical;
                }

                //Horizontal Alignment
                switch (horAlignment)
                {
                    case QuanoLix.HorizontalAlignment.Center:
                        sf.Alignment = StringAlignment.Center;
                        break;
                    case QuanoLix.HorizontalAlignment.Left:
                        sf.Alignment = StringAlignment.Near;
                        break;
                    case QuanoLix.HorizontalAlignment.Right:
                        sf.Alignment = StringAlignment.Far;
                        break;
                }

                //Vertical Alignment
                switch (vertAlignment)
                {
                    case QuanoLix.VerticalAlignment.Top:
                        sf.LineAlignment = StringAlignment.Near;
                        break;
                    // Bottom and any unlisted value measure as vertically centred, the same as
                    // Center.
                    case QuanoLix.VerticalAlignment.Center:
                    case QuanoLix.VerticalAlignment.Bottom:
                    default:
                        sf.LineAlignment = StringAlignment.Center;
                        break;
                }

                return _g.MeasureString(aStr, aFont, aProposedSize, sf);
            }

            /// <summary>
            /// Standard dispose pattern: the graphics and bitmap are released once, and later calls
            /// do nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        if (_g != null)
                        {
                            _g.Dispose();
                            _g = null;
                        }
                        if (_bmp != null)
                        {
                            _bmp.Dispose();
                            _bmp = null;
                        }
                        
                    }
                    disposedValue = true;
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
            }
        }

        /// <summary>
        /// Supplies the base layout calculator with GDI+ text measurement and icon loading, and
        /// uses the IgnoreFixed behaviour for fixed columns on resize.
        /// </summary>
        private class LayoutCalculator : DataSetPresentationExportLayoutCalculator, IDisposable
        {
            private TextSizeMeter _textMeter;
            private readonly AlfaModelSource _ms;
            private SizeF _pageSize = SizeF.Empty;
            private readonly DataSetPDFExporter _owner;
            private bool disposedValue;

            public LayoutCalculator(DataSetPDFExporter anOwner, AlfaPresentationDataSet aPoDs, FontStyleInfo aDefaultFontStyle)
                : base(aPoDs.DataSet, aPoDs.ModelSource, aDefaultFontStyle, DataSetPresentationExportLayoutCalculator.FixedColumnsOnResizeBehaviour.IgnoreFixed)
            {
                _ms = aPoDs.ModelSource;
                _owner=anOwner;
            }

            /// <summary>
            /// The measure methods use _textMeter, which is created only here, so InitImpl must
            /// have run before any measurement.
            /// </summary>
            internal override void InitImpl(SizeF aPageSizeLowResPoints)
            {
                _textMeter = new TextSizeMeter(_owner);
                _pageSize = aPageSizeLowResPoints;
            }
            /// <summary>
            /// Caches each icon image under its picPath in the owner's _imageDict on first use,
            /// looking it up by picture type and then by name. A repeated picPath hits the cache,
            /// so the Add never sees a duplicate key. The returned size always comes from the icon
            /// info, even when no image was found.
            /// </summary>
            internal override Size LoadImage(DSIconInfo anIconInfo)
            {
                Image img;
                if (!_owner._imageDict.TryGetValue(anIconInfo.picPath, out img))
                {
                    var lIcHash = _ms.IconManager.GetHashtableByType(anIconInfo.picType);
                    if (lIcHash != null)
                    {
                        var localBitmap = (AlfaIcon)lIcHash[anIconInfo.picName];
                        if (localBitmap != null && localBitmap.Image != null)
                        {
                            img = localBitmap.Image;
                            _owner._imageDict.Add(anIconInfo.picPath, img);
                        }
                    }
                }

                return new Size(anIconInfo.width, anIconInfo.height);
            }

            /// <summary>
            /// A null cell width becomes a proposed width of 0. The font is created per call and
            /// disposed right after measuring.
            /// </summary>
            internal override SizeF MeasureDataCellTextSize(string aText, FontStyleInfo aFontStyleInfo, float? aCellWidth, bool bWrapText, QuanoLix.HorizontalAlignment anAlignment)
            {
                var proposedCellSize = new SizeF(aCellWidth ?? 0f, 0f);
                using (var f = _owner.CreateFont(aFontStyleInfo))
                {
                    return _textMeter.MeasureString(aText, f, proposedCellSize, false, bWrapText, anAlignment, QuanoLix.VerticalAlignment.Bottom);
                }
            }

            /// <summary>
            /// Header text is measured centred, with the default font style, and optionally
            /// vertical for rotated headers.
            /// </summary>
            internal override SizeF MeasureHeaderCellTextSize(string aText, float? aCellWidth, bool bVerticalText, bool bWrapText)
            {
                var proposedCellSize = new SizeF(aCellWidth ?? 0f, 0f);
                using (var f = _owner.CreateFont(defFontStyle))
                {
                    return _textMeter.MeasureString(aText, f, proposedCellSize, bVerticalText, bWrapText, QuanoLix.HorizontalAlignment.Center, QuanoLix.VerticalAlignment.Bottom);
                }
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        if (_textMeter != null)
                        {
                            _textMeter.Dispose();
                            _textMeter = null;
                        }
                    }
                    disposedValue = true;
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
            }
        }


        public DataSetPDFExporter(AlfaPresentationDataSet aDs, string aTitle, string aSubTitle, AlfaViewSummaryItemArray aViewSummary)
            : base(aDs, aTitle, aSubTitle, aViewSummary) { }

        /// <summary>
        /// Always Arial at fontHeight points; only bold, italic and underline vary, and the caller
        /// owns and disposes the returned font.
        /// </summary>
        private Font CreateFont(FontStyleInfo aFontStyleInfo)
        {
            var fs = FontStyle.Regular;
            if (aFontStyleInfo.Bold)
            {
                fs |= FontStyle.Bold;
            }
            if (aFontStyleInfo.Italic)
            {
                fs |= FontStyle.Italic;
            }
            if (aFontStyleInfo.Underline)
            {
                fs |= FontStyle.Underline;
            }
            return new Font("Arial", fontHeight, fs, GraphicsUnit.Point);
        }

        /// <summary>
        /// An empty data set short-circuits to a no-data document. Otherwise page setup and page
        /// size are stored first, because CreateWordContent reads both.
        /// </summary>
        public override void Export(ExportPageSetup aPageSetup, string aFilePath)
        {
            if (_po.IsEmpty())
            {
                CreateNoDataExportDocument(aPageSetup, aFilePath);
                return;
            }

            _pageSetup = aPageSetup;
            _pageSize = GetPageSizeInLowResPoints(aPageSetup.PageSizeName);

            using (var wordDocument = new WordDocument())
            {
                wordDocument.XHTMLValidateOption = XHTMLValidationType.None;
                if (_title.HasContent() || _subTitle.HasContent())
                {
                    // Title and subtitle go in their own section, and the table content then
                    // starts in a separate section. Each section gets the page setup, because
                    // DocIO keeps page settings per section.
                    var tsection = wordDocument.AddSection();
                    ApplyPageSetup(tsection);
                    IWParagraph paragraph = null;
                    if (_title.HasContent())
                    {
                        paragraph = tsection.AddParagraph();
                        SetTextAttributes(paragraph, new FontStyleInfo { Bold = true }, 
                            QuanoLix.HorizontalAlignment.Center);
                        var te = paragraph.AppendText(_title);
                        te.CharacterFormat.FontName = "Arial";
                        te.CharacterFormat.FontSize = 16;
                        te.CharacterFormat.Bold = true;
                        paragraph.AppendBreak(BreakType.LineBreak);
                    }
                    if (_subTitle.HasContent())
                    {
                        paragraph = tsection.AddParagraph();
                        SetTextAttributes(paragraph, new FontStyleInfo(), 
                            QuanoLix.HorizontalAlignment.Center);
                        paragraph.AppendText(_subTitle);
                    }
                }
                // The content section receives the first table; any further tables go into
                // sections added after it.
                var contentSection = wordDocument.AddSection();
                ApplyPageSetup(contentSection);

                CreateWordContent(contentSection);

                // The legend follows the last section present, which is the section holding the
                // last rendered table.
                var legendSection = AddLegend(wordDocument, wordDocument.Sections[wordDocument.Sections.Count - 1]);

                AddViewSummary(wordDocument, legendSection);

                using (var docxConverter = new DocToPDFConverter())
                {
                    using (var docPDF = docxConverter.ConvertToPDF(wordDocument))
                    {
                        docPDF.Save(aFilePath);
                    }
                }
            }
            // The saved file is registered in TmpFiles only after the PDF has been written.
            _po.TmpFiles.Add(aFilePath);
        }

        private void CreateWordContent(IWSection aContentSection)
        {
            // Printable area is the page size minus the margins, swapped for landscape. Example:
            // 595x842 with 36pt margins gives 523x770, which becomes 770x523 in landscape.
            SizeF sizeInLoRes = new SizeF((float)(_pageSize.Width - _pageSetup.LeftMarginInLowResPoints - _pageSetup.RightMarginInLowResPoints),
                (float)(_pageSize.Height - _pageSetup.TopMarginInLowResPoints - _pageSetup.BottomMarginInLowResPoints));
            if (_pageSetup.Orientation == ExportPageSetup.PageOrientation.Landscape)
            {
                sizeInLoRes = new SizeF(sizeInLoRes.Height, sizeInLoRes.Width);
            }

            // The calculator is disposed at the end of this block, so every result it produced is
            // copied into fields first.
            using (var cl = new LayoutCalculator(this, _poDs, defFontStyle))
            {
                cl.textMargin = textMargin;
                cl.levelIndent = levelIndent;
                cl.CalculateLayout(sizeInLoRes);

                horStarts = cl.HorStarts;
                verStarts = cl.VertStarts;
                headerRowCount = cl.HeaderRowCount;
                fixedColCount = cl.FixedColCount;
                rowHeight = cl.RowHeights;
                headerRowHeight = cl.HeaderRowHeights;
                colWidth = cl.ColWidths;
                tCols = cl.TCols;
                valDict = cl.ValueDictionary;
            }

            // With no blocks the content section is left empty, but the legend and summary are
            // still added.
            if (horStarts.Count == 0 || verStarts.Count == 0)
            {
                return;
            }

            // Example: horStarts {2, 6, 10} gives 2 column blocks, covering columns 2-5 and 6-9.
            var horBlocks = horStarts.Count - 1;
            var verBlocks = verStarts.Count - 1;

            var nextSection = aContentSection;
            // Column blocks form the outer loop, so all row blocks of the first column block are
            // emitted before the next column block.
            for (var h = 0; h < horBlocks; h++)
            {
                for (var v = 0; v < verBlocks; v++)
                {
                    var horStart = horStarts[h];
                    var horCount = horStarts[h + 1] - horStart;

                    var vertStart = verStarts[v];
                    var vertCount = verStarts[v + 1] - vertStart;

                    // Header row heights come first and are repeated in every table, followed by
                    // this block's slice of data rows. Example: vertStart 20 and vertCount 15 take
                    // data rows 20-34.
                    var rh = headerRowHeight.Concat(rowHeight.Skip(vertStart).Take(vertCount)).Select(d => (float)d).ToArray();
                    // Fixed columns are repeated at the left of every table, followed by this
                    // block's columns. Example: 2 fixed columns and block 6-9 give 6 table
                    // columns.
                    var cw = colWidth.Take(fixedColCount).Concat(colWidth.Skip(horStart).Take(horCount)).Select(d => (float)d).ToArray();

                    // Only the first table uses the given content section; every later table gets
                    // a new section, and each section is set to continue without a break.
                    if (nextSection == null)
                    {
                        nextSection = aContentSection.Document.AddSection();
                    }
                    nextSection.BreakCode = SectionBreakCode.NoBreak;

                    var table = CreateTable(nextSection, rh, cw);

                    RenderHeaders(table, horStart, horCount);

                    RenderContent(table, horStart, horCount, vertStart, vertCount);

                    nextSection = null;
                }
            }
        }

        /// <summary>
        /// Rows get an exact height taken from the layout. Zero table padding leaves cell spacing
        /// to the paragraph margins. With no rows or columns, an empty table is returned.
        /// </summary>
        private IWTable CreateTable(IWSection aContentSection, float[] aRowHeights, float[] aColumnWidths)
        {
            var table = aContentSection.AddTable();
            var rowsCount = aRowHeights.Count();
            var colsCount = aColumnWidths.Count();

            if (rowsCount == 0 || colsCount == 0)
            {
                return table;
            }

            table.TableFormat.Paddings.All = 0;

            table.ResetCells(rowsCount, colsCount);
            for (var r = 0; r < rowsCount; r++)
            {
                var tableRow = table.Rows[r];
                tableRow.HeightType = TableRowHeightType.Exactly;
                tableRow.Height = aRowHeights[r];
                for (var c = 0; c < colsCount; c++)
                {
                    tableRow.Cells[c].Width = aColumnWidths[c];
                }
            }
            return table;
        }

        /// <summary>
        /// Collects the leaf columns in the fixed range and in this block, then fills header rows
        /// from the bottom level up. The early break assumes tCols is ordered by Position.
        /// </summary>
        private void RenderHeaders(IWTable aTable, int aHorStart, int aHorCount)
        {
            if (headerRowCount == 0)
            {
                return;
            }
            var leftFixedIndex = 0;
            var rightFixedIndex = fixedColCount - 1;
            var rightStartIndex = aHorStart;
            var rightEndIndex = aHorStart + aHorCount - 1;
            var rightColsCount = rightEndIndex - rightStartIndex + 1;

            var tColls = new List<TableColInfo>();
            foreach (var tc in tCols)
            {
                var pos = tc.Position;
                if (pos >= leftFixedIndex && pos <= rightFixedIndex)
                {
                    tColls.Add(tc);
                }
                if (pos >= rightStartIndex)
                {
                    if (pos > rightEndIndex)
                    {
                        break;
                    }
                    tColls.Add(tc);
                }
            }

            // The bottom header row holds leaf columns. Each pass gathers the distinct parents of
            // the current level to render in the row above.
            for (var r = headerRowCount - 1; r >= 0; r--)
            {
                var nextLevelColls = new List<TableColInfo>();
                foreach (var tCol in tColls)
                {
                    var tcParent = tCol.Parent;
                    if (tcParent != null && !nextLevelColls.Contains(tcParent))
                    {
                        nextLevelColls.Add(tcParent);
                    }
                    
                    // A right part still contributes its parent above, but it gets no cell of its
                    // own, because its left part is widened to span both.
                    if (tCol.IsSplitted && tCol.IsRightPart)
                    {
                        continue;
                    }

                    var r1 = r;
                    var c1 = tCol.Position;
                    var colSpan = tCol.ColSpan;
                    if (tCol.IsSplitted && !tCol.IsRightPart)
                    {
                        colSpan = 2;
                    }

                    // Fixed columns keep their index. Block columns shift left by rightStartIndex
                    // and right by fixedColCount, with their span cut at the block end. Example:
                    // block 6-9, 2 fixed columns, c1 8 with span 3 becomes table column 4 with
                    // span 2.
                    if (!(c1 >= leftFixedIndex && c1 <= rightFixedIndex))
                    {
                        if (c1 >= rightStartIndex && c1 <= rightEndIndex)
                        {
                            if (c1 + colSpan > rightEndIndex)
                            {
                                colSpan = rightEndIndex - c1 + 1;
                            }
                            c1 = c1 - rightStartIndex + fixedColCount;
                        }
                        else if (c1 + colSpan > rightStartIndex && c1 + colSpan <= rightEndIndex)
                        {
                            if (c1 < rightStartIndex)
                            {
                                colSpan = c1 + colSpan - rightStartIndex;
                            }
                            c1 = fixedColCount;
                        }
                        else
                        {
                            // Any other parent spans the whole block width from the first
                            // non-fixed table column.
                            c1 = fixedColCount;
                            colSpan = rightColsCount;
                        }
                    }

                    var tCell = aTable[r1, c1];
                    if (colSpan > 1)
                    {
                        aTable.ApplyHorizontalMerge(r1, c1, c1 + colSpan - 1);
                    }

                    SetHeaderCellFormat(tCell, tCol);

                    var text = tCol.ColInfo?.ShowName ?? string.Empty;

                    // A clipped header drops its label when the visible part is narrower than the
                    // block and smaller than the hidden part. Example: ColSpan 5 with 2 visible
                    // and block width 4 clears the text, while 3 visible keeps it.
                    if (colSpan != tCol.ColSpan && colSpan < rightColsCount && colSpan < (tCol.ColSpan - colSpan))
                    {
                        text = string.Empty;
                    }

                    var tParagraph = tCell.AddParagraph();
                    tParagraph.AppendText(text);
                    SetTextAttributes(tParagraph, defFontStyle, QuanoLix.HorizontalAlignment.Center);
                    SetHeaderCellMargins(tParagraph);
                    SetCellBorders(tCell);
                }
                tColls = nextLevelColls;
            }
        }

        private void SetHeaderCellMargins(IWParagraph aParagraph)
        {
            SetAllParagraphMargins(aParagraph, textMargin);
        }

        /// <summary>
        /// Sets all four paragraph spacings to one value; with zero table padding, this is the only
        /// space between the text and the cell border.
        /// </summary>
        private void SetAllParagraphMargins(IWParagraph aParagraph, float aMargin)
        {
            var pf = aParagraph.ParagraphFormat;
            pf.BeforeSpacing = pf.AfterSpacing = pf.LeftIndent = pf.RightIndent =aMargin;
        }

        /// <summary>
        /// Header cells get the header background, middle vertical alignment and wrapping. The text
        /// direction follows the column orientation.
        /// </summary>
        private void SetHeaderCellFormat(WTableCell aCell, TableColInfo aTcInfo)
        {
            var cf = aCell.CellFormat;
            cf.BackColor = headerBackColor;
            switch (aTcInfo.Orientation)
            {
                case QuanoLix.TextOrientation.LeftToRight:
                // Right-to-left (rotated 180) text is drawn horizontally, because DocIO has no matching direction.
                case QuanoLix.TextOrientation.RightToLeft:
                    cf.TextDirection = Syncfusion.DocIO.DLS.TextDirection.Horizontal;
                    break;
                case QuanoLix.TextOrientation.BottomToTop:
                    cf.TextDirection = Syncfusion.DocIO.DLS.TextDirection.VerticalBottomToTop;
                    break;
                case QuanoLix.TextOrientation.TopToBottom:
                    cf.TextDirection = Syncfusion.DocIO.DLS.TextDirection.VerticalTopToBottom;
                    break;
            }
            cf.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
            cf.TextWrap = true;
        }

        /// <summary>
        /// Uses the exporter's text colour and fontHeight, so the rendered size matches the size
        /// used for measuring.
        /// </summary>
        private void SetTextAttributes(IWParagraph aParagraph, FontStyleInfo aFontStyleInfo, 
            QuanoLix.HorizontalAlignment aTextAlignment)
        {
            SetTextAttributes(aParagraph, aFontStyleInfo, aTextAlignment, textColor, fontHeight);
        }

        /// <summary>
        /// Top and bottom borders are always single; right and left are single only when their
        /// flags are true, and both flags default to true.
        /// </summary>
        private void SetCellBorders(WTableCell aCell, bool bRight = true, bool bLeft = true)
        {
            var cellBorders = aCell.CellFormat.Borders;
            cellBorders.Color = borderColor;

            cellBorders.Top.BorderType = BorderStyle.Single;
            cellBorders.Bottom.BorderType = BorderStyle.Single;
            cellBorders.Right.BorderType = bRight ? BorderStyle.Single : BorderStyle.None;
            cellBorders.Left.BorderType = bLeft ? BorderStyle.Single : BorderStyle.None;
        }

        /// <summary>
        /// Data rows start below the header rows in each table. Table columns map to layout columns
        /// through the fixed and block offsets, and rows map to global data rows through
        /// aVertStart.
        /// </summary>
        private void RenderContent(IWTable aTable, int aHorStart, int aHorCount, int aVertStart, int aVertCount)
        {
            for (var r = 0; r < aVertCount; r++)
            {
                var r0 = r + headerRowCount;

                for (var c = 0; c < fixedColCount + aHorCount; c++)
                {
                    var bTableCell = aTable[r0, c];
                    bTableCell.CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;

                    // Example: 2 fixed columns and aHorStart 6 map table column 3 to layout column
                    // 7.
                    var cInDic = c < fixedColCount ? c : aHorStart + c - fixedColCount;
                    var tc = tCols[cInDic];

                    var rInDic = r + aVertStart;

                    // Row numbers are 1-based global indices, so numbering continues across row
                    // blocks. Their formatting comes from the column's row 0 entry; without that
                    // entry the cell stays empty and has no borders.
                    if (tc.IsRowNumber)
                    {
                        if (valDict.TryGetValue(new(cInDic, 0), out ValueCellInfo vc))
                        {
                            var text = (rInDic + 1).ToString();

                            var p = bTableCell.AddParagraph();
                            p.AppendText(text);

                            SetCellTextFormat(p, vc);
                            SetCellMargins(p, vc);

                            SetCellBorders(bTableCell);
                        }

                        continue;
                    }

                    // A cell with no entry in valDict keeps only its vertical alignment, with no
                    // borders or text.
                    if (valDict.TryGetValue(new(cInDic, rInDic), out ValueCellInfo valueCell))
                    {
                        if (!IsColorEmpty(valueCell.CellInfo.BgColor))
                        {
                            bTableCell.CellFormat.BackColor = valueCell.CellInfo.BgColor;
                        }

                        var outRight = true;
                        var outLeft = true;

                        if (tc.IsSplitted)
                        {
                            if (tc.IsRightPart)
                            {
                                outRight = false;
                            }
                            else
                            {
                                outLeft = false;
                            }
                        }

                        var textVal = valueCell.StrValue;

                        //Icons
                        if(valueCell.TagObject is DSIconInfo iconInfo) 
                        { 
                            if (_imageDict.TryGetValue(iconInfo.picPath, out var imgBytes))
                            {
                                var p = bTableCell.AddParagraph();
                                p.AppendPicture(imgBytes);

                                textVal = string.Empty;
                            }
                        }
                        else
                        {
                            // A Color tag fills the cell and hides the text. Color.Empty leaves
                            // both the background and the text as they are.
                            if (valueCell.TagObject is Color)
                            {
                                var bgColor = (Color)valueCell.TagObject;
                                if (bgColor != Color.Empty)
                                {
                                    bTableCell.CellFormat.BackColor = bgColor;
                                    textVal = string.Empty;
                                }
                            }
                        }

                        //Text
                        if (textVal.HasContent())
                        {
                            var p = bTableCell.AddParagraph();
                            p.AppendText(textVal);
                            SetCellTextFormat(p, valueCell);
                            SetCellMargins(p, valueCell);

                            bTableCell.CellFormat.TextWrap = true;
                        }

                        SetCellBorders(bTableCell, outLeft, outRight);
                    }
                }
            }
        }

        /// <summary>
        /// Cell margins from the layout become paragraph spacing and indents, because the table
        /// itself has zero padding.
        /// </summary>
        private void SetCellMargins(IWParagraph aParagraph, ValueCellInfo aValInfo)
        {
            var pf = aParagraph.ParagraphFormat;
            pf.BeforeSpacing = (float)aValInfo.MarginTop;
            pf.AfterSpacing = (float)aValInfo.MarginBottom;
            pf.LeftIndent = (float)aValInfo.MarginLeft;
            pf.RightIndent = (float)aValInfo.MarginRight;
        }

        /// <summary>
        /// Empty and Transparent both count as no colour, so callers keep their defaults for
        /// either.
        /// </summary>
        private bool IsColorEmpty(Color colour)
        {
            return colour == Color.Empty || colour == Color.Transparent;
        }

        /// <summary>
        /// Starts from black, left alignment and the default font style. Cell info, when present,
        /// always overrides the alignment, and overrides the colour and font only when set.
        /// </summary>
        private void SetCellTextFormat(IWParagraph aParagraph, ValueCellInfo aValInfo)
        {
            var clr = textColor;
            var alignment = QuanoLix.HorizontalAlignment.Left;
            var fsi = defFontStyle;
            var valCellInfo = aValInfo.CellInfo;
            if (valCellInfo != null)
            {
                if (!IsColorEmpty(valCellInfo.FgColor))
                {
                    clr = valCellInfo.FgColor;
                }
                alignment = valCellInfo.Alignment;
                if (valCellInfo.FontStyle != null)
                {
                    fsi = valCellInfo.FontStyle;
                }
            }
            SetTextAttributes(aParagraph, fsi, alignment, clr, fontHeight);
        }

        private void ApplyPageSetup(IWSection aSection)
        {
            ApplyPageSetupToWordSection(aSection, _pageSetup);
        }

        /// <summary>
        /// The legend image is created lazily. If it is still null, the previous section is
        /// returned so later content chains on from it.
        /// </summary>
        private IWSection AddLegend(WordDocument aWordDocument, IWSection aPreviousSection)
        {
            if (_legendImage == null)
            {
                CreateLegendImage();
            }

            if (_legendImage == null)
            {
                return aPreviousSection;
            }

            var section = aWordDocument.AddSection();
            ApplyPageSetup(section);

            var para2 = section.AddParagraph();
            para2.AppendPicture(_legendImage);

            return section;
        }

        /// <summary>
        /// Skipped when there are no summary items. Otherwise it starts on a new page with one
        /// header row plus one row per item.
        /// </summary>
        private IWSection AddViewSummary(WordDocument aWordDocument, IWSection aPreviousSection)
        {
            if (_viewSummary == null || _viewSummary.Count == 0)
            {
                return aPreviousSection;
            }

            var section = aWordDocument.AddSection();
            section.BreakCode = SectionBreakCode.NewPage;
            ApplyPageSetup(section);

            var p = section.AddParagraph();
            p.ApplyStyle(BuiltinStyle.Heading4);
            p.AppendText(Tr.Translate("Filter Summary"));

            var tbl = section.AddTable();
            tbl.ResetCells(_viewSummary.Count + 1, 2);
            tbl.TableFormat.IsAutoResized = true;
            var r1 = tbl.Rows[0];
            r1.RowFormat.BackColor = headerBackColor;
            var paragraph = r1.Cells[0].AddParagraph();
            paragraph.AppendText("Caption".Translate());
            SetAllParagraphMargins(paragraph, textMargin);
            var hFontStyle = new FontStyleInfo { Bold = true };
            // This local variable hides the field of the same name within this method.
            var defFontStyle = new FontStyleInfo();

            SetTextAttributes(paragraph, hFontStyle, QuanoLix.HorizontalAlignment.Center);
            paragraph = r1.Cells[1].AddParagraph();
            paragraph.AppendText("Value".Translate());
            SetAllParagraphMargins(paragraph, textMargin);
            SetTextAttributes(paragraph, hFontStyle, QuanoLix.HorizontalAlignment.Center);
            // DocIO repeats a header row at the top of each page when the table breaks across
            // pages.
            r1.IsHeader = true;
            for (var j = 0; j < _viewSummary.Count; j++)
            {
                var item = _viewSummary[j];
                var rowIdx = j + 1;
                var r2 = tbl.Rows[rowIdx];

                // Borders go on every item row before any merge; the header row gets no borders
                // here.
                foreach (WTableCell c in r2.Cells)
                {
                    SetCellBorders(c);
                }

                // A non-empty item's caption spans both columns. Otherwise a normal caption gets
                // caption and value cells, and a "&nbsp" caption shows only the value across both
                // columns.
                if (!item.IsEmpty)
                {
                    var paragraphText = r2.Cells[0].AddParagraph();
                    paragraphText.AppendText(item.Caption.TranslateMM());
                    SetAllParagraphMargins(paragraphText, textMargin);
                    SetTextAttributes(paragraphText, defFontStyle, QuanoLix.HorizontalAlignment.Left);
                    tbl.ApplyHorizontalMerge(rowIdx, 0, 1);
                }
                else if (item.Caption != "&nbsp")
                {
                    var paragraphCapt = r2.Cells[0].AddParagraph();
                    paragraphCapt.AppendText(item.Caption.TranslateMM());
                    SetAllParagraphMargins(paragraphCapt, textMargin);
                    SetTextAttributes(paragraphCapt, defFontStyle, QuanoLix.HorizontalAlignment.Left);

                    var paragraphVal = r2.Cells[1].AddParagraph();
                    paragraphVal.AppendText(item.Value);
                    SetAllParagraphMargins(paragraphVal, textMargin);
                    SetTextAttributes(paragraphVal, defFontStyle, QuanoLix.HorizontalAlignment.Left);
                }
                else
                {
                    var p2 = r2.Cells[0].AddParagraph();
                    p2.AppendText(item.Value);
                    SetAllParagraphMargins(p2, textMargin);
                    SetTextAttributes(p2, defFontStyle, QuanoLix.HorizontalAlignment.Left);
                    tbl.ApplyHorizontalMerge(rowIdx, 0, 1);
                }
            }
            return section;
        }

        #region IDisposable Support

        private bool alreadyDisposed = false;
        /// <summary>
        /// Disposal only clears the reference to the image cache, and only once; the call is always
        /// forwarded to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.alreadyDisposed)
            {
                if (disposing)
                {
                    _imageDict = null;
                }

                this.alreadyDisposed = true;
            }
            base.Dispose(disposing);
        }

        #endregion
    }


}
