/*
 * Renders an AlfaDataSet as one or more PowerPoint table slides through Aspose.Slides. Insert
 * first runs the nested LayoutCalculator, which measures text with autofit shapes on a scratch
 * slide and loads icon images into a shared cache. The resulting page boundaries, row heights,
 * column widths, column tree and per-cell value map are then copied into fields. Insert walks the
 * grid of horizontal and vertical pages and adds one table per slide: FillDataSetSlide sizes the
 * table, RenderHeaders merges and labels the header rows, and RenderContent fills the value cells.
 * Finally the scratch slide is removed from the presentation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aspose.Slides;
using System.Drawing;
using QuanoLix;
using AlfaCore;

namespace PrideRen.PowerPoint
{
    public class DataSetPPPresentation : AsposeSlidePresentation
    {
        #region Fields
        /// <summary>
        /// Dataset being exported; every constructor sets it, and the layout calculator reads it
        /// through the DataSet property.
        /// </summary>
        protected AlfaDataSet ds;
        /// <summary>
        /// Model source of the dataset; it supplies the icon manager when the calculator loads icon
        /// images.
        /// </summary>
        AlfaModelSource ms;
        /// <summary>
        /// Stays null when the object is built with the AlfaDataSet constructor, so
        /// PresentationObject then returns null.
        /// </summary>
        protected AlfaPresentationDataSet poDataSet;            
        /// <summary>
        /// Scratch slide that LayoutCalculator.InitImpl adds for text measurement; Insert removes
        /// it from the presentation after layout or rendering.
        /// </summary>
        ISlide testSlide;

        /// <summary>
        /// Number of header rows at the top of every page table; zero means RenderHeaders draws
        /// nothing and data starts at table row 0.
        /// </summary>
        int headerRowCount;

        /// <summary>
        /// Columns repeated at the left of every horizontal page; they occupy table columns 0 to
        /// fixedColCount - 1.
        /// </summary>
        int fixedColCount;

        /// <summary>
        /// Data row heights indexed by record, header row heights indexed by header row, and column
        /// widths indexed by absolute column position with the fixed columns first.
        /// </summary>
        double[] rowHeight;
        double[] headerRowHeight;
        double[] colWidth;


        /// <summary>
        /// Images keyed by icon picPath. LoadImage fills this during layout and RenderContent reads
        /// it, so an icon not loaded during layout is rendered as text.
        /// </summary>
        Dictionary<string, IPPImage> imageDict = new Dictionary<string, IPPImage>();

        DsInfoBase.FontStyleInfo defFontStyle = new DsInfoBase.FontStyleInfo();
        Color borderColor = Color.LightGray;
        Color headerBackColor = Color.WhiteSmoke;
        Color textColor = Color.Black;

        /// <summary>
        /// Page boundaries from the calculator: page i covers horStarts[i] up to horStarts[i + 1] -
        /// 1, so n pages need n + 1 entries; verStarts does the same for records.
        /// </summary>
        List<int> horStarts = new List<int>();
        List<int> verStarts = new List<int>();

        /// <summary>
        /// Column descriptors indexed by absolute column position, and value cells keyed by
        /// (column, record); the row number column uses record 0 as its only format entry.
        /// </summary>
        List<DataSetPresentationExportLayoutCalculator.TableColInfo> tCols = new List<DataSetPresentationExportLayoutCalculator.TableColInfo>();
        Dictionary<Tuple<int, int>, DataSetPresentationExportLayoutCalculator.ValueCellInfo> valDict = new Dictionary<Tuple<int, int>, DataSetPresentationExportLayoutCalculator.ValueCellInfo>();

        /// <summary>
        /// Defaults in points. fontHeight drives both measurement and rendering, textMargin sets
        /// header cell margins and is passed to the calculator, and levelIndent goes only to the
        /// calculator.
        /// </summary>
        float fontHeight =12f;
        float textMargin =4f;
        float levelIndent = 12f;
        #endregion
        #region Constructor, Initialization
        public DataSetPPPresentation(AlfaPresentationDataSet anObject, string aTitle, string aSubTitle, AlfaViewSummaryItemArray aViewSummary)
            : base(anObject, aTitle, aSubTitle, aViewSummary)
        {
            poDataSet = anObject;
            ds = anObject.DataSet;
            ms = anObject.ModelSource;
        }

        public DataSetPPPresentation(AlfaPresentationDataSet anObject)
            : base(anObject)
        {
            poDataSet = anObject;
            ds = anObject.DataSet;
            ms = anObject.ModelSource;
        }

        /// <summary>
        /// Builds from a bare dataset with an empty subtitle; no presentation object is attached.
        /// </summary>
        public DataSetPPPresentation(AlfaDataSet aDataSet, string aTitle, AlfaViewSummaryItemArray aViewSummary)
            : base(null, aTitle, "",aViewSummary)
        {
            ds = aDataSet;
            ms = aDataSet.ModelSource;
        }
        #endregion
        #region Public properties
        public AlfaDataSet DataSet
        {
            get
            {
                return ds;
            }
        }

        /// <summary>
        /// Read during layout and rendering, so a change takes effect only if it is made before
        /// Insert.
        /// </summary>
        public float FontHeight
        {
            get
            {
                return fontHeight;
            }
            set
            {
                fontHeight = value;
            }
        }
        public float TextMargin
        {
            get
            {
                return textMargin;
            }
            set
            {
                textMargin = value;
            }
        }
        #endregion
        #region Overrides
        public override AlfaPresentationObject PresentationObject
        {
            get { return poDataSet; }
        }

        /// <summary>
        /// Exports the dataset into the exporter's slides and registers each slide in SlideDict
        /// under (page column, page row), shifted down by the page rows already exported.
        /// </summary>
        public override void Insert(AsposeSlideExporter anExp)
        {
            IPresentation pres = anExp.Presentation;
            ISlide slide = anExp.CurrSlide;
            var orgSlideSize = anExp.OrgSlideSize;

            SetSlideInfo(anExp);

            Dictionary<Tuple<int, int>, ISlide> slideDict = anExp.SlideDict;

            var slideOffset = new Point(0, anExp.SlideCount.Height);

            // An empty dataset still yields one placeholder slide, counted as a 1 by 1 page grid,
            // so later content keeps its offsets.
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                ISlide noDataSlide = CreateNoDataSlide(anExp);
                slideDict.Add(new Tuple<int, int>(slideOffset.X, slideOffset.Y), noDataSlide);
                anExp.AddSlideCount(1, 1);
                return;
            }

            var slideRect = anExp.ContentSize;

            if (AlfaDataSet.IsNullOrEmpty(ds))    // there is no data to insert
            {
                return;
            }

            // The calculator needs textMargin and levelIndent for CalculateLayout, so they are set
            // before it runs.
            var calculator = new LayoutCalculator(this, pres, anExp.LayoutSlide);
            calculator.textMargin = this.textMargin;
            calculator.levelIndent = this.levelIndent;
            calculator.CalculateLayout(slideRect);

            horStarts = calculator.HorStarts;
            verStarts = calculator.VertStarts;
            headerRowCount= calculator.HeaderRowCount;
            fixedColCount = calculator.FixedColCount;
            rowHeight = calculator.RowHeights;
            headerRowHeight = calculator.HeaderRowHeights;
            colWidth = calculator.ColWidths;

            tCols = calculator.TCols;
            valDict = calculator.ValueDictionary;

            // No pages means nothing to draw: the scratch slide is dropped and no slide count is
            // added.
            if (horStarts.Count == 0 || verStarts.Count == 0)
            {
                if (testSlide != null)
                {
                    pres.Slides.Remove(testSlide);
                }
                return;
            }

            // Page counts are one less than the boundary counts; for example, horStarts [2, 6, 9]
            // gives hLast = 2 pages across.
            int hLast = horStarts.Count - 1;
            int vLast = verStarts.Count - 1;

            for (int x = 0; x < hLast; x++)
            {
                for (int y = 0; y < vLast; y++)
                {
                    // The first page goes on the exporter's current slide if there is one; every
                    // later page gets a fresh slide, because slide is reset to null after each
                    // page.
                    if (slide == null)
                    {
                        slide = anExp.PrepareNextSlide();
                    }

                    // Only a 1 by 1 page table is centred on the slide; multi-page tables start at
                    // the content origin.
                    bool bSingleSlide = (hLast == 1 && vLast == 1);
                    slideDict.Add(new Tuple<int, int>(x + slideOffset.X, y + slideOffset.Y), slide);
                    AddTitles(anExp, slide);
                    var startPos = anExp.ContentStart;
                    FillDataSetSlide(pres, slide, x, y, startPos, slideRect, bSingleSlide);
                    anExp.RemovePlaceholderShapes(slide);
                    slide = null;
                }
            }

            // Reports the grid size so that the next presentation object's offset starts below
            // these rows.
            anExp.AddSlideCount(hLast, vLast);
            AddLegend(anExp);
            AddViewSummary(anExp);

            // Removes the measurement slide created during layout.
            if (testSlide != null)
            {
                pres.Slides.Remove(testSlide);
            }

        }

        /// <summary>
        /// Builds one page table from the header rows plus this page's records, and from the fixed
        /// columns plus this page's data columns.
        /// </summary>
        private void FillDataSetSlide(IPresentation pres, ISlide aSlide, int aHorSlide, int aVerSlide, PointF aStartPos, System.Drawing.SizeF aSlideSize, bool bSingleSlide)
        {
            int hStart = horStarts[aHorSlide];
            int hDataCount = horStarts[aHorSlide + 1] - hStart;

            int vStart = verStarts[aVerSlide];
            int vDataCount = verStarts[aVerSlide + 1] - vStart;


            List<double> heights = new List<double>();
            List<double> widths = new List<double>();

            // Header heights come first, then the page's records. For example, 2 header rows and
            // vStart 10 give headerRowHeight[0], [1], then rowHeight[10], [11] and so on.
            for (int i = 0; i < headerRowCount + vDataCount; i++)
            {
                if (i < headerRowCount)
                {
                    heights.Add(headerRowHeight[i]);
                }
                else
                {
                    heights.Add(rowHeight[vStart + i - headerRowCount]);
                }
            }

            // Fixed widths come from the start of colWidth and data widths from the page's
            // absolute positions. For example, fixedColCount 2, hStart 5 and hDataCount 3 give
            // colWidth[0], [1], [5], [6], [7].
            for (int i = 0; i < fixedColCount + hDataCount; i++)
            {
                if (i < fixedColCount)
                {
                    widths.Add(colWidth[i]);
                }
                else
                {
                    widths.Add(colWidth[hStart + i - fixedColCount]);
                }
            }

            // Centres the table in the content area: a 500 pt wide table in a 700 pt area moves
            // right by 100 pt, while a table larger than the area is not moved.
            if (bSingleSlide)
            {
                double sumWidth = widths.Sum();
                double sumHeight = heights.Sum();

                if (sumWidth < aSlideSize.Width)
                {
                    aStartPos.X += (float)((aSlideSize.Width - sumWidth) / 2.0);
                }
                if (sumHeight < aSlideSize.Height)
                {
                    aStartPos.Y += (float)((aSlideSize.Height - sumHeight) / 2.0);
                }
            }

            // AddTable creates one column per width and one row per height, so the header and
            // content indices used below must stay within these counts.
            ITable tbl = aSlide.Shapes.AddTable(aStartPos.X, aStartPos.Y, widths.ToArray(), heights.ToArray());

            RenderHeaders(tbl, hStart, hDataCount);
            RenderContent(tbl, hStart, hDataCount, vStart, vDataCount);
        }

        /// <summary>
        /// Draws the header rows bottom up, each row holding the parents of the columns drawn in
        /// the row below. Spans are clipped and merged to fit the fixed columns and this page's
        /// data columns.
        /// </summary>
        void RenderHeaders(ITable aTable, int aHorStart, int aHorCount)
        {
            if (headerRowCount == 0)
                return;

            // Inclusive absolute column ranges for the fixed block and for this page's data block.
            int[] fixColRange = new int[] { 0, fixedColCount - 1 };
            int[] dataColRange = new int[] { aHorStart, aHorStart + aHorCount - 1 };

            int renderedColCount = dataColRange[1] - dataColRange[0] + 1;

            List<DataSetPresentationExportLayoutCalculator.TableColInfo> colInfoList = new List<DataSetPresentationExportLayoutCalculator.TableColInfo>();

            // Collects the leaf columns on this page. The loop stops at the first column past the
            // page, so columns listed after it in tCols are not checked.
            for (int i = 0; i < tCols.Count; i++)
            {
                var col = tCols[i];
                int pos = col.Position;

                if (pos >= fixColRange[0] && pos <= fixColRange[1])
                {
                    colInfoList.Add(col);
                }
                else if (pos >= dataColRange[0])
                {
                    if (pos > dataColRange[1])
                        break;

                    colInfoList.Add(col);
                }
            }

            // Last headerrow contains real column headers.
            // From last to first process superheaders.
            for (int ri = headerRowCount - 1; ri >= 0; ri--)
            {
                // Parents gathered here become the columns of the next higher header row; the
                // Contains check keeps a shared parent from being drawn twice.
                List<DataSetPresentationExportLayoutCalculator.TableColInfo> nextList = new List<DataSetPresentationExportLayoutCalculator.TableColInfo>();

                for (int ci = 0; ci < colInfoList.Count; ci++)
                {
                    var tInfo = colInfoList[ci];


                    if (tInfo.Parent != null && !nextList.Contains(tInfo.Parent))
                        nextList.Add(tInfo.Parent);


                    // A split column is drawn once, from its left part with span 2, so the right
                    // part is skipped.
                    if (tInfo.IsSplitted && tInfo.IsRightPart)
                        continue;

                    int rowIdx = ri;
                    int colIdx = tInfo.Position;
                    int colSpan = tInfo.ColSpan;

                    // left part of fixed header but on data area
                    if (tInfo.IsSplitted && !tInfo.IsRightPart)
                    {
                        colSpan = 2;
                    }

                    // Fixed headers keep their position as the table index; all other headers are
                    // mapped onto the page's data block.
                    if (colIdx < fixColRange[0] || colIdx > fixColRange[1])
                    {
                        // The header starts on this page, so it is clipped at the page end and
                        // converted to a table index. For example, with data range 5 to 7 and
                        // fixedColCount 2, position 6 with span 3 becomes table column 3 with span
                        // 2.
                        if (colIdx >= dataColRange[0] && colIdx <= dataColRange[1])
                        {
                            if (colIdx + colSpan > dataColRange[1])
                            {
                                colSpan = dataColRange[1] - colIdx + 1;
                            }
                            colIdx = colIdx - dataColRange[0] + fixedColCount;

                        }
                        else if (colIdx + colSpan >= dataColRange[0] && colIdx + colSpan <= dataColRange[1])
                        {
                            // The header starts on an earlier page and ends on this one, so only
                            // the part inside the page is kept. For example, position 3 with span
                            // 4 and data start 5 gives span 2 at table column fixedColCount.
                            if (colIdx < dataColRange[0])
                            {
                                colSpan = colIdx + colSpan - dataColRange[0];
                            }
                            colIdx = fixedColCount;
                        }
                        else
                        {
                            // In the remaining case the header is drawn across every data column
                            // of the page.
                            colIdx = fixedColCount;
                            colSpan = renderedColCount;
                        }
                    }

                    // Aspose ITable is indexed [column, row]; the header cell is merged rightwards
                    // with the next colSpan - 1 cells of its row.
                    ICell cell = aTable[colIdx, rowIdx];
                    if (colSpan > 1)
                    {
                        for (int i = 1; i < colSpan; i++)
                        {
                            ICell srcCell = aTable[colIdx + i, rowIdx];
                            aTable.MergeCells(cell, srcCell, true);
                        }
                    }

                    cell.CellFormat.FillFormat.FillType = FillType.Solid;
                    cell.CellFormat.FillFormat.SolidFillColor.Color = headerBackColor;

                    string strHeader = GetHeaderValue(tInfo);
                    // A clipped header keeps its text only where the piece fills the page's data
                    // block or is at least as wide as the part lying elsewhere. For example, a
                    // total span of 5 clipped to 2 on a 3-column page gives 2 < 3 and 2 < 3, so
                    // the text is blanked.
                    if (colSpan != tInfo.ColSpan)
                    {
                        if (colSpan < renderedColCount && colSpan < (tInfo.ColSpan - colSpan))
                        {
                            strHeader = "";
                        }
                    }

                    cell.TextFrame.Text = strHeader;
                    SetHeaderCellTextFormat(cell, tInfo.Orientation);
                    SetCellBorders(cell);
                }

                // Moves up one header row, to the parents collected above.
                colInfoList = nextList;
            }
        }


        /// <summary>
        /// Top and bottom borders always use borderColor. A suppressed side border is painted in
        /// the cell's fill color, which is read first, so the fill must be set before this call.
        /// </summary>
        void SetCellBorders(ICell aCell, bool bLeftBorder = true, bool bRightBorder = true)
        {
            Color org = aCell.CellFormat.FillFormat.SolidFillColor.Color;

            Color topBorder = borderColor;
            SetBorderLine(aCell.CellFormat.BorderTop, topBorder);
            SetBorderLine(aCell.CellFormat.BorderBottom, topBorder);

            Color leftBorder = bLeftBorder ? borderColor : org;
            SetBorderLine(aCell.CellFormat.BorderLeft, leftBorder);
            Color rightBorder = bRightBorder ? borderColor : org;
            SetBorderLine(aCell.CellFormat.BorderRight, rightBorder);
        }

        void SetBorderLine(ILineFormat aBorder, Color aBorderColor)
        {
            aBorder.FillFormat.SolidFillColor.Color = aBorderColor;
            aBorder.FillFormat.FillType = FillType.Solid;
            aBorder.Width = 1.0f;
        }

        /// <summary>
        /// Header cells are centred, use textMargin on every side and take the default font style.
        /// </summary>
        void SetHeaderCellTextFormat(ICell aCell, TextOrientation anOrientation)
        {
            aCell.TextAnchorType = TextAnchorType.Center;
            aCell.MarginLeft = (double)textMargin;
            aCell.MarginRight = (double)textMargin;
            aCell.MarginTop = (double)textMargin;
            aCell.MarginBottom = (double)textMargin;

            switch (anOrientation)
            {
                case TextOrientation.LeftToRight: aCell.TextVerticalType = TextVerticalType.Horizontal; break;
                case TextOrientation.TopToBottom: aCell.TextVerticalType = TextVerticalType.Vertical; break;

                case TextOrientation.BottomToTop: aCell.TextVerticalType = TextVerticalType.Vertical270; break;
                // RightToLeft has no matching Aspose vertical type and is drawn as plain
                // horizontal text.
                case TextOrientation.RightToLeft: aCell.TextVerticalType = TextVerticalType.Horizontal; break;
            }

            SetTextAttributes(aCell.TextFrame, defFontStyle, TextAlignment.Center, textColor);
        }



        /// <summary>
        /// Uses the cell's own foreground color and alignment when given; alignments other than
        /// Left, Right and Center leave the text left aligned.
        /// </summary>
        void SetCellTextFormat(ICell aCell, DataSetPresentationExportLayoutCalculator.ValueCellInfo aValInfo)
        {
            Color fColor = textColor;
            TextAlignment textAlignment = TextAlignment.Left;

            if (aValInfo.CellInfo != null)
            {
                if (!IsColorEmpty(aValInfo.CellInfo.FgColor))
                {
                    fColor = aValInfo.CellInfo.FgColor;
                }

                switch (aValInfo.CellInfo.Alignment)
                {
                    case HorizontalAlignment.Left: textAlignment = TextAlignment.Left; break;
                    case HorizontalAlignment.Right: textAlignment = TextAlignment.Right; break;
                    case HorizontalAlignment.Center: textAlignment = TextAlignment.Center; break;
                }

            }

            aCell.TextAnchorType = TextAnchorType.Center;
            aCell.TextVerticalType = TextVerticalType.Horizontal;

            SetTextAttributes(aCell.TextFrame, aValInfo.CellInfo.FontStyle, textAlignment, fColor);
        }

        /// <summary>
        /// Only values equal to Color.Transparent or Color.Empty under System.Drawing.Color
        /// equality count; that equality also compares how a color was created, so a fully
        /// transparent color built from ARGB is not treated as empty.
        /// </summary>
        bool IsColorEmpty(Color aColor)
        {
            if (aColor == System.Drawing.Color.Transparent || aColor == System.Drawing.Color.Empty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the margins the calculator stored for this value cell.
        /// </summary>
        void SetCellMargins(ICell aCell, DataSetPresentationExportLayoutCalculator.ValueCellInfo aValInfo)
        {
            aCell.MarginLeft = aValInfo.MarginLeft;
            aCell.MarginRight = aValInfo.MarginRight;
            aCell.MarginTop = aValInfo.MarginTop;
            aCell.MarginBottom = aValInfo.MarginBottom;
        }

        /// <summary>
        /// Applies the shared fontHeight through the base-class overload.
        /// </summary>
        void SetTextAttributes(ITextFrame aFrame, DsInfoBase.FontStyleInfo aFontStyle, TextAlignment aTextAlignment, Color aColor)
        {
            SetTextAttributes(aFrame, aFontStyle, aTextAlignment, aColor, fontHeight);
        }

        string GetHeaderValue(DataSetPresentationExportLayoutCalculator.TableColInfo tcInfo)
        {
            if (tcInfo.ColInfo == null)
                return "";

            return tcInfo.ColInfo.ShowName;
        }

        /// <summary>
        /// Fills the data rows below the headers. Each cell starts white and gets text, format and
        /// borders only if valDict holds an entry for it.
        /// </summary>
        void RenderContent(ITable aTable, int aHorStart, int aHorCount, int aVerStart, int aVerCount)
        {
            for (int yDraw = 0; yDraw < aVerCount; yDraw++)
            {
                for (int xHdr = 0; xHdr < fixedColCount + aHorCount; xHdr++)
                {
                    ICell cell = aTable[xHdr, yDraw + headerRowCount ];

                    cell.CellFormat.FillFormat.FillType = FillType.Solid;
                    cell.CellFormat.FillFormat.SolidFillColor.Color = System.Drawing.Color.White;

                    // The record index is absolute, and the table column maps to an absolute
                    // column exactly as in FillDataSetSlide.
                    int recIndex = aVerStart + yDraw;
                    int colIndex;

                    if (xHdr < fixedColCount)
                    {
                        colIndex = xHdr;
                    }
                    else
                    {
                        colIndex = aHorStart + xHdr - fixedColCount;
                    }


                    var ti = tCols[colIndex];

                    // Row number cells show the 1-based record index, so record 0 prints 1, and
                    // all rows share the format stored at (column, 0).
                    if (ti.IsRowNumber)
                    {
                        DataSetPresentationExportLayoutCalculator.ValueCellInfo pinfo;

                        var rowPos = new Tuple<int, int>(colIndex, 0);
                        if (valDict.TryGetValue(rowPos, out pinfo))
                        {

                            string strCurrRecord = (recIndex + 1).ToString();
                            cell.TextFrame.Text = strCurrRecord;
                            SetCellTextFormat(cell, pinfo);
                            SetCellMargins(cell, pinfo);
                            SetCellBorders(cell);
                        }
                    }
                    else
                    {
                        var valPos = new Tuple<int, int>(colIndex, recIndex);

                        DataSetPresentationExportLayoutCalculator.ValueCellInfo pinfo;

                        // A background color from the cell info replaces the white fill unless
                        // that color is empty or transparent.
                        if (valDict.TryGetValue(valPos, out pinfo))
                        {
                            if (!IsColorEmpty(pinfo.CellInfo.BgColor))
                            {
                                cell.CellFormat.FillFormat.SolidFillColor.Color = pinfo.CellInfo.BgColor;
                            }

                            // The two halves of a split column drop their shared inner border.
                            bool bLeftBorder = true;
                            bool bRightBorder = true;
                            if (ti.IsSplitted)
                            {
                                if (ti.IsRightPart)
                                    bLeftBorder = false;
                                else
                                    bRightBorder = false;
                            }

                            string v = pinfo.StrValue;

                            object tagObject = pinfo.TagObject;
                            if (tagObject != null)
                            {
                                if (tagObject is DSIconInfo)
                                {
                                    DSIconInfo ico = tagObject as DSIconInfo;

                                    IPPImage image;
                                    // Only icons loaded into imageDict during layout are drawn;
                                    // otherwise the cell keeps its text.
                                    if (imageDict.TryGetValue(ico.picPath, out image))
                                    {
                                        cell.CellFormat.FillFormat.FillType = FillType.Picture;
                                        cell.CellFormat.FillFormat.PictureFillFormat.PictureFillMode = PictureFillMode.Stretch;
                                        cell.CellFormat.FillFormat.PictureFillFormat.Picture.Image = image;
                                        // Negative crops widen the stretched picture so the icon
                                        // keeps its natural size, centred in the cell. For
                                        // example, cell width 40 and icon width 20 give w = 20 /
                                        // 40 * 100 = 50, so each side is cropped by -50 percent
                                        // and the 20 pt icon fills the middle half.
                                        if (cell.Width > (double)ico.width)
                                        {
                                            double w = ((cell.Width - ico.width) / (2.0 * ico.width)) * 100.0;
                                            cell.CellFormat.FillFormat.PictureFillFormat.CropLeft = (float)(-w); // cropping with negative value will actually expand the picture!
                                            cell.CellFormat.FillFormat.PictureFillFormat.CropRight = (float)(-w);
                                        }
                                        // The same centring, applied vertically using the icon's
                                        // height.
                                        if (cell.Height > (double)ico.height)
                                        {
                                            double h = ((cell.Height - ico.height) / (2.0 * ico.height)) * 100.0;
                                            cell.CellFormat.FillFormat.PictureFillFormat.CropTop = (float)(-h);
                                            cell.CellFormat.FillFormat.PictureFillFormat.CropBottom = (float)(-h);
                                        }
                                        // Text is cleared so that it does not overlap the icon.
                                        v = "";
                                    }
                                }
                                else if (tagObject is Color)
                                {
                                    // A color tag paints the cell and replaces its text;
                                    // Color.Empty leaves the text as it is.
                                    Color c = (Color)tagObject;
                                    if (c != Color.Empty)
                                    {
                                        cell.CellFormat.FillFormat.SolidFillColor.Color = c;
                                        v = "";
                                    }
                                }
                            }

                            cell.TextFrame.Text = v;
                            SetCellTextFormat(cell, pinfo);
                            SetCellMargins(cell, pinfo);
                            // Borders are set last because SetCellBorders reads the fill color
                            // chosen above.
                            SetCellBorders(cell, bLeftBorder, bRightBorder);
                        }
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// Gives the base layout calculator Aspose-based text measurement and icon sizing, with
        /// fixed-column handling set to IgnoreFixed.
        /// </summary>
        private class LayoutCalculator : DataSetPresentationExportLayoutCalculator
        {
            readonly DataSetPPPresentation _dsPres;
            readonly IPresentation _ppPres;
            readonly ILayoutSlide _ls;
            private IAutoShape horTest;
            private IAutoShape verTest;

            public LayoutCalculator(DataSetPPPresentation aDsPres, IPresentation aPPPres, ILayoutSlide ls)
                : base(aDsPres.DataSet, aDsPres.ms, aDsPres.defFontStyle, FixedColumnsOnResizeBehaviour.IgnoreFixed)
            {
                _dsPres = aDsPres;
                _ppPres = aPPPres;
                _ls = ls;
            }

            /// <summary>
            /// Adds the scratch slide, recorded in testSlide, and two measuring shapes: a
            /// horizontal one as wide as the page and a vertical-text one as tall as the page. Both
            /// use shape autofit, no wrap, zero margins and the export font height.
            /// </summary>
            internal override void InitImpl(SizeF aPageSizeLowResPoints)
            {
                ISlide slide = _dsPres.testSlide = _ppPres.Slides.AddEmptySlide(_ls);

                var shape = slide.Shapes.AddAutoShape(ShapeType.Rectangle, 1, 1, aPageSizeLowResPoints.Width, 2);
                shape.AddTextFrame(" ");
                var tf = shape.TextFrame;

                tf.TextFrameFormat.AutofitType = TextAutofitType.Shape;
                tf.TextFrameFormat.WrapText = NullableBool.False;
                tf.TextFrameFormat.MarginBottom = 0;
                tf.TextFrameFormat.MarginLeft = 0;
                tf.TextFrameFormat.MarginRight = 0;
                tf.TextFrameFormat.MarginTop = 0;

                // The font height is set on the initial single-space portion.
                tf.Paragraphs[0].Portions[0].PortionFormat.FontHeight = _dsPres.fontHeight;

                // lets measure height when vertical
                var shapeV = slide.Shapes.AddAutoShape(ShapeType.Rectangle, 1, 1, 2, aPageSizeLowResPoints.Height);
                shapeV.AddTextFrame(" ");
                var tfv = shapeV.TextFrame;
                tfv.TextFrameFormat.AutofitType = TextAutofitType.Shape;
                tfv.TextFrameFormat.WrapText = NullableBool.False;
                tfv.TextFrameFormat.TextVerticalType = TextVerticalType.Vertical;
                tfv.TextFrameFormat.MarginBottom = 0;
                tfv.TextFrameFormat.MarginLeft = 0;
                tfv.TextFrameFormat.MarginRight = 0;
                tfv.TextFrameFormat.MarginTop = 0;

                tfv.Paragraphs[0].Portions[0].PortionFormat.FontHeight = _dsPres.fontHeight;

                // Both shapes are kept and reused by every measurement call.
                horTest = shape;
                verTest = shapeV;
            }

            internal override Size LoadImage(DSIconInfo anIconInfo)
            {
                return LoadImage(_ppPres, anIconInfo);
            }

            /// <summary>
            /// Loads each icon once per picPath into both the presentation and imageDict, then
            /// writes its size in points back into the DSIconInfo.
            /// </summary>
            private Size LoadImage(IPresentation pres, DSIconInfo ico)
            {
                IPPImage image;
                Dictionary<string, IPPImage> dict = _dsPres.imageDict;

                if (!dict.TryGetValue(ico.picPath, out image))
                {
                    // Icons are looked up by picType, then by picName; a missing table or icon
                    // leaves image null and the cache untouched.
                    Hashtable images = _dsPres.ms.IconManager.GetHashtableByType(ico.picType);
                    if (images != null)
                    {
                        AlfaIcon picIco = (AlfaIcon)images[ico.picName];
                        if (picIco != null && picIco.Image != null)
                        {
                            image = pres.Images.AddImage(picIco.Image);
                            dict.Add(ico.picPath, image);
                        }
                    }
                }

                if (image != null && image.SystemImage != null)
                {
                    Image img = image.SystemImage;
                    // Converts pixels to points through the image resolution, rounded up; for
                    // example, 32 px at 96 dpi gives 24 pt.
                    ico.height = (int)Math.Ceiling((double)img.Height / img.VerticalResolution * 72.0);
                    ico.width = (int)Math.Ceiling((double)img.Width / img.HorizontalResolution * 72.0);
                }

                // Without an image, the icon's existing width and height are returned unchanged.
                return new Size(ico.width, ico.height);
            }

            /// <summary>
            /// Reuses one shape for every measurement. Width stays as set by earlier calls unless a
            /// cell width is given; wrap is set on every call.
            /// </summary>
            internal override SizeF MeasureDataCellTextSize(string aText, DsInfoBase.FontStyleInfo aFontStyleInfo, float? aCellWidth, bool bWrapText, HorizontalAlignment anAlignment)
            {
                // The size is read back from the shape after its text is set, relying on its
                // autofit; a given width sets the wrapping width.
                IAutoShape shape = horTest;
                if (aCellWidth.HasValue)
                {
                    shape.Width = aCellWidth.Value;
                }
                if (bWrapText)
                {
                    shape.TextFrame.TextFrameFormat.WrapText = NullableBool.True;
                }
                else
                {
                    shape.TextFrame.TextFrameFormat.WrapText = NullableBool.False;
                }
                shape.TextFrame.Text = aText;

                TextAlignment textAlignment;
                // Alignments other than Right and Left are measured as centred; the black color
                // has no effect on the size.
                switch (anAlignment)
                {
                    case HorizontalAlignment.Right: textAlignment = TextAlignment.Right; break;
                    case HorizontalAlignment.Left: textAlignment = TextAlignment.Left; break;
                    default: textAlignment = TextAlignment.Center; break;
                }

                _dsPres.SetTextAttributes(shape.TextFrame, aFontStyleInfo, textAlignment, Color.Black);
                return new SizeF(shape.Width, shape.Height);
            }

            internal override SizeF MeasureHeaderCellTextSize(string aText, float? aCellWidth, bool bVerticalText, bool bWrapText)
            {
                // Vertical header text is measured on the tall vertical shape, and headers always
                // use the default font style.
                IAutoShape shape = bVerticalText ? verTest : horTest;
                if (aCellWidth.HasValue)
                {
                    shape.Width = aCellWidth.Value;
                }
                if (bWrapText)
                {
                    shape.TextFrame.TextFrameFormat.WrapText = NullableBool.True;
                }
                else
                {
                    shape.TextFrame.TextFrameFormat.WrapText = NullableBool.False;
                }
                shape.TextFrame.Text = aText;

                _dsPres.SetTextAttributes(shape.TextFrame, _dsPres.defFontStyle, TextAlignment.Center, Color.Black);
                return new SizeF(shape.Width, shape.Height);
            }

        }

    }

}
