/*
 * Computes a paged table layout for exporting a data set: the column widths, the row and header
 * heights, the text of each cell, and the column and row indexes where pages begin.
 * CalculateLayout runs Reset, the subclass's InitImpl, LayoutInit and Calculate in that order.
 * LayoutInit collects rows and visible columns into tCols and builds the header levels. Calculate
 * measures captions and cells through the abstract measuring methods, then fits fixed columns into
 * half the page and the others into the rest. It then widens narrow tables, settles header
 * heights, caps row heights to the page and splits columns and rows into pages. The layout state
 * lives in dictionaries keyed by tCols index and row index, and callers read the results through
 * the internal properties.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PrideRen
{
    /// <summary>
    /// Subclasses supply text measuring, image loading and per-run setup. This class turns those
    /// measurements into widths, heights and page breaks. Per-run state is rebuilt on every
    /// CalculateLayout call, so an instance can be laid out again for another page size.
    /// </summary>
    internal abstract class DataSetPresentationExportLayoutCalculator
    {
        /// <summary>
        /// The fixed-columns behaviour defaults to IgnoreFixed. In that mode, fixed columns that
        /// cannot fit make CalculateLayout retry the whole layout with no fixed columns.
        /// </summary>
        internal DataSetPresentationExportLayoutCalculator(AlfaDataSet aDs, AlfaModelSource aMS, 
            DsInfoBase.FontStyleInfo aDefaultFontStyle, 
            FixedColumnsOnResizeBehaviour aFixedColumnsOnResizeBehaviour = FixedColumnsOnResizeBehaviour.IgnoreFixed)
        {
            ds = aDs;
            ms = aMS;
            defFontStyle = aDefaultFontStyle;

            _fixedColumnsOnResizeBehaviour = aFixedColumnsOnResizeBehaviour;
        }

        /// <summary>
        /// Chosen once per instance. It decides between throwing ExportLayoutException and scaling
        /// the fixed columns down when they are too wide for half the page.
        /// </summary>
        private readonly FixedColumnsOnResizeBehaviour _fixedColumnsOnResizeBehaviour;

        private readonly AlfaDataSet ds;
        private readonly AlfaModelSource ms;
        protected readonly DsInfoBase.FontStyleInfo defFontStyle;

        /// <summary>
        /// headerRowCount is the depth of the caption hierarchy plus one. fixedColCount counts the
        /// tCols entries marked fixed, the row-number column included.
        /// </summary>
        protected int headerRowCount = 0;
        protected int fixedColCount = 0;

        /// <summary>
        /// Indexed like tCols. rowHeight is indexed like rows, and headerRowHeight by header level,
        /// where 0 is the top level.
        /// </summary>
        private double[] colWidth = null;
        protected double[] rowHeight = null;
        protected double[] headerRowHeight = null;

        /// <summary>
        /// fixedWidth is the total width of the fixed columns. maxContentWidth is the page width
        /// left for the scrolling columns, and it caps each column page in
        /// SetPageHorisontalSplitting.
        /// </summary>
        private double fixedWidth = 0, maxContentWidth = 0;
        private double fixedHeight = 0;
        /// <summary>
        /// Page height minus the header rows. SetPageVerticalSplitting uses it as the height budget
        /// for the rows of each page.
        /// </summary>
        protected double maxContentHeight = 0;

        /// <summary>
        /// refWidth and refHeight are the smallest size any column or row may get, and the size of
        /// cells that have nothing measurable. textMargin pads each side of a cell. levelIndent is
        /// added to the left margin of a tree-column cell for each row level. Reset leaves these
        /// fields unchanged, so InitImpl can set them before measuring starts.
        /// </summary>
        internal double refWidth = 10, refHeight = 10;
        internal float textMargin = 4, levelIndent = 12;

        /// <summary>
        /// Called on every attempt right after Reset, before any measuring, with the same page size
        /// the layout will use.
        /// </summary>
        internal abstract void InitImpl(SizeF aPageSizeLowResPoints);
        /// <summary>
        /// A null width means the text is measured unconstrained. With a width and bWrapText true,
        /// the returned height reflects wrapping at that width.
        /// </summary>
        internal abstract SizeF MeasureDataCellTextSize(string aText, DsInfoBase.FontStyleInfo aFontStyleInfo, 
            float? aCellWidth, bool bWrapText, HorizontalAlignment anAlignment);
        internal abstract SizeF MeasureHeaderCellTextSize(string aText, float? aCellWidth, bool bVerticalText, bool bWrapText);
        /// <summary>
        /// Returns the pixel size of the icon image. That size is used directly as the cell's
        /// content width and height.
        /// </summary>
        internal abstract Size LoadImage(DSIconInfo anIconInfo);
        /// <summary>
        /// Runs one layout. If it fails with ExportLayoutException while fixed columns exist and
        /// the behaviour is IgnoreFixed, it sets the data set's FixedColCount to 0 and runs the
        /// whole layout again. The finally block puts the data set's original fixed count back in
        /// every outcome, so the retry never changes the caller's data set.
        /// </summary>
        internal void CalculateLayout(SizeF aPageSizeLowResPoints)
        {
            int fixedColCnt = ds.Info.FixedColCount;
            try
            {
                CalculateLayoutImpl(aPageSizeLowResPoints);
            } catch (ExportLayoutException)
            {
                // fixedColCount here is the field that the failed attempt set in Calculate, not
                // the local copy. A failure with no fixed columns, or in Scale mode, is rethrown
                // unchanged.
                if (fixedColCount == 0 || 
                    _fixedColumnsOnResizeBehaviour != FixedColumnsOnResizeBehaviour.IgnoreFixed)
                { 
                    throw;
                } else
                {
                    ds.Info.FixedColCount = 0;
                    CalculateLayoutImpl(aPageSizeLowResPoints);
                }
            } finally
            {
                ds.Info.FixedColCount = fixedColCnt;
            }
        }

        private AlfaDataSetColInfoArray endColumns = new AlfaDataSetColInfoArray();
        private AlfaDataSetRowArray rows = new AlfaDataSetRowArray();

        protected List<TableColInfo> tCols = new List<TableColInfo>();
        protected Dictionary<Tuple<int, int>, ValueCellInfo> valDict = new Dictionary<Tuple<int, int>, ValueCellInfo>();
        Dictionary<int, List<double>> cwDict = new Dictionary<int, List<double>>();
        Dictionary<int, List<double>> rhDict = new Dictionary<int, List<double>>();
        Dictionary<int, List<TableColInfo>> headerDict = new Dictionary<int, List<TableColInfo>>();


        List<int> horStarts = new List<int>();
        protected List<int> verStarts = new List<int>();

        internal List<int> HorStarts { get { return horStarts; } }
        internal List<int> VertStarts { get { return verStarts; } }
        internal int HeaderRowCount { get { return headerRowCount; } }
        internal int FixedColCount { get { return fixedColCount; } }
        internal List<TableColInfo> TCols { get { return tCols; } }
        internal Dictionary<Tuple<int, int>, ValueCellInfo> ValueDictionary { get { return valDict; } }
        internal double[] RowHeights { get { return rowHeight; } }
        internal double[] HeaderRowHeights { get { return headerRowHeight; } }
        internal double[] ColWidths { get { return colWidth; } }
        /// <summary>
        /// The order matters. Reset clears every result from an earlier run, InitImpl may adjust
        /// measuring parameters, LayoutInit builds the columns and rows, and Calculate needs those
        /// in place.
        /// </summary>
        private void CalculateLayoutImpl(SizeF aPageSizeLowResPoints)
        {
            Reset();

            InitImpl(aPageSizeLowResPoints);

            LayoutInit(aPageSizeLowResPoints);
            Calculate(aPageSizeLowResPoints);
        }

        /// <summary>
        /// Gives every collection a new instance instead of clearing it. A caller that still holds
        /// the lists returned by a previous run's properties keeps those old results intact.
        /// </summary>
        private void Reset()
        {
            endColumns = new AlfaDataSetColInfoArray();
            rows = new AlfaDataSetRowArray();

            tCols = new List<TableColInfo>();
            valDict = new Dictionary<Tuple<int, int>, ValueCellInfo>();
            cwDict = new Dictionary<int, List<double>>();
            rhDict = new Dictionary<int, List<double>>();
            headerDict = new Dictionary<int, List<TableColInfo>>();
            horStarts = new List<int>();
            verStarts = new List<int>();

            headerRowCount = 0;
            fixedColCount = 0;
            colWidth = null;
            rowHeight = null;
            headerRowHeight = null;

            fixedWidth = 0;
            maxContentWidth = 0;
            fixedHeight = 0;
            maxContentHeight = 0;
        }

        /// <summary>
        /// Builds the layout's column list, tCols, from the data set. When the data set is null or
        /// empty, or has no visible columns, it returns early and endColumns stays empty, which
        /// makes Calculate do nothing.
        /// </summary>
        private void LayoutInit(SizeF aPageSize)
        {
            endColumns = new AlfaDataSetColInfoArray();
            tCols = new List<TableColInfo>();

            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            // Each level-0 row fills the shared rows array through GetAllChildRows. The row index
            // used everywhere after this point is the position in rows, not in the data set.
            for (int rowInd = 0; rowInd < ds.Count; rowInd++)
            {
                if (ds[rowInd].Level == 0)
                {
                    ds[rowInd].GetAllChildRows(rows);
                }
            }

            AlfaDataSetColInfoArray rawCols = ds.Info.GetEndColumns();

            // The row-number column always comes first in tCols and is always fixed.
            // ScaleFixedColumnHeaders, CalculateFixedColumns and ScaleNarrowDataSetIfAny check
            // tCols[0].IsRowNumber for this reason and never rescale it.
            if (ds.Info.ShowRowNumbers)
            {
                TableColInfo rowNumber = new TableColInfo();
                rowNumber.IsRowNumber = true;
                rowNumber.IsFixedCol = true;
                tCols.Add(rowNumber);
            }

            for (int cInd = 0; cInd < rawCols.Count; cInd++)
            {
                AlfaDataSetColInfo colInfo = rawCols[cInd];
                if (colInfo.IsVisible)
                {
                    TableColInfo endCol = new TableColInfo(colInfo);
                    // cInd counts raw end columns, hidden ones included. If a hidden column falls
                    // within the first FixedColCount, fewer visible columns become fixed.
                    if (cInd < ds.Info.FixedColCount)
                    {
                        endCol.IsFixedCol = true;
                    }
                    tCols.Add(endCol);
                    // A split subtype turns one data column into two adjacent tCols entries that
                    // share the same ColInfo. The second entry is a copy with IsRightPart set, so
                    // it inherits IsFixedCol. For left-icon subtypes the icon is the first entry
                    // and the text the second; for right-icon subtypes the order is reversed.
                    switch (colInfo.SubType)
                    {
                        case AlfaDataSetColSubType.SplittedLeftIcon:
                        case AlfaDataSetColSubType.SplittedLeftColorIcon:
                            endCol.IsSplitted = true;
                            endCol.IsIconCol = true;

                            endCol = new TableColInfo(endCol);
                            endCol.IsIconCol = false;
                            endCol.IsRightPart = true;

                            tCols.Add(endCol);
                            break;
                        case AlfaDataSetColSubType.SplittedRightIcon:
                        case AlfaDataSetColSubType.SplittedRightColorIcon:
                            endCol.IsSplitted = true;
                            endCol.IsIconCol = false;

                            endCol = new TableColInfo(endCol);
                            endCol.IsIconCol = true;
                            endCol.IsRightPart = true;

                            tCols.Add(endCol);
                            break;
                    }

                    // endColumns gets one entry per visible data column, even when that column
                    // became two tCols entries. It is only used to check for emptiness and to find
                    // the header depth.
                    endColumns.Add(colInfo);
                }
            }

            if (endColumns.Count == 0)
            {
                return;
            }

            // Must run after tCols is complete. It assigns Position, Level and ColSpan to every
            // tCols entry and sets headerRowCount.
            headerDict = CreateHeaderColStructure();

            valDict = new Dictionary<Tuple<int, int>, ValueCellInfo>();
            cwDict = new Dictionary<int, List<double>>();
            rhDict = new Dictionary<int, List<double>>();
            horStarts = new List<int>();
            verStarts = new List<int>();
        }

        /// <summary>
        /// The steps depend on one another. Caption and cell measurements feed the column widths,
        /// the final widths feed the wrapped header and cell heights, and the header height reduces
        /// the space left for rows. Only then can pages be cut.
        /// </summary>
        private void Calculate(SizeF aPageSize)
        {
            if (endColumns.Count == 0)
                return;

            int colCount = tCols.Count;
            int rowCount = rows.Count;

            colWidth = new double[colCount];
            rowHeight = new double[rowCount];

            CalculateHeaderStructure();
            CalculateContentStructure();

            // Counted after LayoutInit, so a split fixed column contributes two entries. Because
            // fixed columns come first in tCols, indexes below fixedColCount are exactly the fixed
            // ones.
            fixedColCount = tCols.Count(s => s.IsFixedCol);

            fixedWidth = CalculateFixedColumns(aPageSize);

            CalculateContentColumns(aPageSize);

            ScaleNarrowDataSetIfAny(aPageSize);

            headerRowHeight = new double[headerRowCount];
            // Needs the final colWidth, including any scaling from ScaleNarrowDataSetIfAny,
            // because captions are re-measured wrapped at those widths.
            RecalculateHeaderHeights();

            fixedHeight = headerRowHeight.Sum();

            CalculateContentRows(aPageSize);

            SetPageSplitting(rowCount, colCount);
        }

        private void SetPageSplitting(int aRowCount, int aColCount)
        {
            SetPageHorisontalSplitting(aColCount);
            SetPageVerticalSplitting(aRowCount);
        }

        /// <summary>
        /// Greedily packs the non-fixed columns into pages of at most maxContentWidth. A split pair
        /// is measured and advanced as one unit, so it never breaks across pages. The result lists
        /// the first column index of each page followed by tCols.Count. For example, with
        /// fixedColCount 1, widths 100, 200 and 150 for columns 1 to 3, and a budget of 300,
        /// columns 1 and 2 fill 300 and column 3 overflows, giving [1, 3, 4]. The loop only
        /// advances when the current unit fits an empty page, which relies on
        /// CalculateContentColumns having capped every unit to maxContentWidth.
        /// </summary>
        private void SetPageHorisontalSplitting(int aColCount)
        {
            horStarts = new List<int>();
            double currWidth = 0;
            int i = fixedColCount;
            int firstColInPage = fixedColCount;

            while (i < tCols.Count)
            {
                double width = colWidth[i];
                // The left part of a split pair carries the right part's width, and both indexes
                // are skipped together when the pair fits.
                if (tCols[i].IsSplitted && !tCols[i].IsRightPart)
                    width += colWidth[i + 1];

                // On overflow, i stays where it is, and the same unit is tried again on the fresh
                // page.
                if (currWidth + width > maxContentWidth)
                {
                    horStarts.Add(firstColInPage);
                    firstColInPage = i;
                    currWidth = 0;
                }
                else
                {
                    currWidth += width;

                    if (tCols[i].IsSplitted && !tCols[i].IsRightPart)
                        i++;

                    i++;
                }
            }

            horStarts.Add(firstColInPage);
            horStarts.Add(tCols.Count);
        }

        /// <summary>
        /// Same greedy packing as the horizontal split, applied to rows with the maxContentHeight
        /// budget. It produces page start rows followed by aRowCount. Termination relies on
        /// CalculateContentRows having capped every row to maxContentHeight. Virtual, so a subclass
        /// can break pages differently, for example by keeping rows together.
        /// </summary>
        protected virtual void SetPageVerticalSplitting(int aRowCount)
        {
            verStarts = new List<int>();
            double currHeight = 0;
            int i = 0, firstRowInPage = 0;

            while (i < aRowCount)
            {
                double height = rowHeight[i];

                if (currHeight + height > maxContentHeight)
                {
                    verStarts.Add(firstRowInPage);
                    firstRowInPage = i;
                    currHeight = 0;
                } else
                {
                    currHeight += height;
                    i++;
                }
            }

            verStarts.Add(firstRowInPage);
            verStarts.Add(aRowCount);
        }

        /// <summary>
        /// A row is as tall as its tallest cell, and never shorter than refHeight. Rows taller than
        /// the space below the header are cut to that space, and their over-tall cells get
        /// truncated text so that they fit.
        /// </summary>
        private void CalculateContentRows(SizeF aPageSize)
        {
            for (int i = 0; i < rowHeight.Length; i++)
            {
                double currRheight = refHeight;
                if (rhDict.TryGetValue(i, out List<double> rhList))
                    currRheight = Math.Max(currRheight, rhList.Max());

                rowHeight[i] = currRheight;
            }

            // Floored so that summing capped rows cannot exceed the page by a fraction.
            // fixedHeight is the total of all header row heights.
            maxContentHeight = Math.Floor(aPageSize.Height - fixedHeight);
            for (int i = 0; i < rowHeight.Length; i++)
            {
                if (rowHeight[i] > maxContentHeight)
                {
                    rowHeight[i] = maxContentHeight;
                    RecalcRowContent(i, maxContentHeight);
                }
            }
        }

        /// <summary>
        /// Sizes the fixed columns so that together they take at most half the page width. Starting
        /// from caption widths, it first lets group captions above the fixed columns widen them, as
        /// long as the result stays under half. Each fixed column then becomes the widest of its
        /// caption, its cells and refWidth. If the sum still exceeds half the page, Scale mode
        /// shrinks every fixed column except the row number by one ratio and re-wraps its cells,
        /// while IgnoreFixed mode throws. Returns the final total, which CalculateContentColumns
        /// subtracts from the page width.
        /// </summary>
        private double CalculateFixedColumns(SizeF aPageSize)
        {
            float maxFixedWidth = aPageSize.Width / 2;
            double finalFixedWidth = 0;
            double[] widths = new double[fixedColCount];
            double[] calcWidths = new double[fixedColCount];

            for (int i = 0; i < fixedColCount; i++)
            {
                widths[i] = tCols[i].Width;
                finalFixedWidth += widths[i];
            }

            if (finalFixedWidth < maxFixedWidth)
            {
                double headerWidth = GetHeaderWidth(0, fixedColCount);
                // The group header width counts each top-level caption once, using the larger of
                // its own width and its children's combined width. Leaf columns are stretched only
                // when that is wider than the leaves but still under the half-page limit.
                if (headerWidth > finalFixedWidth && headerWidth < maxFixedWidth)
                {
                    ScaleFixedColumnHeaders(headerWidth, finalFixedWidth);
                    finalFixedWidth = headerWidth;
                }
            }

            // The captions are scaled down to the limit here. The later content pass may still
            // push the total back over it.
            if (finalFixedWidth > maxFixedWidth)
            {
                ScaleFixedColumnHeaders(maxFixedWidth, finalFixedWidth);
            }

            for (int colInd = 0; colInd < fixedColCount; colInd++)
            {
                double calcWidth = tCols[colInd].Width;
                if (cwDict.TryGetValue(colInd, out List<double> cwList))
                    calcWidth = Math.Max(calcWidth, cwList.Max());

                calcWidths[colInd] = Math.Max(calcWidth, refWidth);
            }

            finalFixedWidth = calcWidths.Sum();
            if (finalFixedWidth > maxFixedWidth)
            {
                if (_fixedColumnsOnResizeBehaviour == FixedColumnsOnResizeBehaviour.IgnoreFixed)
                {
                    throw new ExportLayoutException(string.Format(Tr.Translate("Unable to calculate layout for {0} fixed columns."), fixedColCount));
                }

                bool skipRowNumber = tCols[0].IsRowNumber;

                if (skipRowNumber)
                {
                    finalFixedWidth -= calcWidths[0];
                }

                // The ratio is computed without the row-number column, so the other fixed columns
                // together come to exactly maxFixedWidth and the row number is added on top. For
                // example, with a limit of 300, a row number of 30, A at 200 and B at 250, the
                // ratio is 300/450. A becomes about 133 and B 167, for a total of 330.
                double coeff = maxFixedWidth / finalFixedWidth;

                for (int colInd = skipRowNumber ? 1 : 0; colInd < fixedColCount; colInd++)
                {
                    calcWidths[colInd] *= coeff;
                    // A narrower column wraps its text into more lines. Each cell height recorded
                    // for this column is re-measured so that CalculateContentRows sees the taller
                    // rows.
                    RecalcColumnHeights(colInd, calcWidths[colInd]);
                }

                finalFixedWidth = calcWidths.Sum();
            }

            calcWidths.CopyTo(colWidth, 0);
            return finalFixedWidth;
        }

        /// <summary>
        /// Walks each column in the range up to its top-level caption, counts every distinct top
        /// caption once, and adds up their aggregated widths.
        /// </summary>
        private double GetHeaderWidth(int aStart, int aCount)
        {
            List<TableColInfo> parentList = new List<TableColInfo>();
            for (int i = aStart; i < aStart + aCount; i++)
            {
                TableColInfo topPar = tCols[i].GetTopParent();
                if (!parentList.Contains(topPar))
                    parentList.Add(topPar);
            }

            double result = 0;
            foreach (TableColInfo tcInfo in parentList)
            {
                result += tcInfo.GetAggregatedWidth();
            }

            return result;
        }

        /// <summary>
        /// Multiplies each fixed column's caption width, row number excluded, by aReqWidth divided
        /// by the current total without the row number. The scaled columns then sum to aReqWidth.
        /// For example, a requested 240 from a current 200 with a 20 row number gives a factor of
        /// 240/180.
        /// </summary>
        private void ScaleFixedColumnHeaders(double aReqWidth, double aCurrWidth)
        {
            bool skipRowNumber = tCols[0].IsRowNumber;

            if (skipRowNumber)
            {
                aCurrWidth -= tCols[0].Width;
            }

            double coeffFixed = aReqWidth / aCurrWidth;

            for (int colInd = skipRowNumber ? 1 : 0; colInd < fixedColCount; colInd++)
            {
                tCols[colInd].Width *= coeffFixed;
            }
        }

        /// <summary>
        /// Rows without an rhDict entry, or without a value cell in this column, keep their old
        /// height. The row-number column has a value cell only in row 0.
        /// </summary>
        private void RecalcColumnHeights(int aCol, double aWidth)
        {
            int rowCnt = rows.Count;
            for (int i = 0; i < rowCnt; i++)
            { 
                if (rhDict.TryGetValue(i, out List<double> currRowList) && valDict.TryGetValue(new Tuple<int, int>(aCol, i), out ValueCellInfo valInfo))
                {
                    double contentHeight = GetValueCellHeight(valInfo, aWidth);
                    currRowList[aCol] = contentHeight;
                }
            }
        }

        /// <summary>
        /// The text area is the column width minus the left and right margins, and the wrapped text
        /// height is rounded up. Adding back the top and bottom margins gives the full cell height.
        /// </summary>
        private double GetValueCellHeight(ValueCellInfo valInfo, double aColWidth)
        {
            double textWidth = aColWidth - valInfo.MarginLeft - valInfo.MarginRight;
            return Math.Ceiling(MeasureDataCellTextSize(valInfo.StrValue, valInfo.CellInfo.FontStyle,
                (float)textWidth, true, HorizontalAlignment.Center).Height) +
                valInfo.MarginTop + valInfo.MarginBottom;
        }

        /// <summary>
        /// Copies the final column widths into the leaf captions and re-measures them wrapped,
        /// which sets the bottom header row's height. Then, working upward, each group caption
        /// takes the combined width of its children. The height of each upper header row is the
        /// tallest caption on that level.
        /// </summary>
        private void RecalculateHeaderHeights()
        {
            for (int i = 0; i < tCols.Count; i++)
            {
                TableColInfo tcInfo = tCols[i];
                tcInfo.Width = colWidth[i];
                SetHeaderHeight(tcInfo);
            }

            headerRowHeight[headerRowCount - 1] = tCols.Max(s => s.Height);

            if (headerRowCount == 1)
                return;

            for (int rInd = headerRowCount - 2; rInd >= 0; rInd--)
            {
                if (!headerDict.TryGetValue(rInd, out List<TableColInfo> tcList))
                {
                    break;
                }

                for (int colInd = 0; colInd < tcList.Count; colInd++)
                {
                    TableColInfo par = tcList[colInd];

                    double chWidth = 0;
                    for (int j = 0; j < par.Children.Count; j++)
                    {
                        TableColInfo ch = par.Children[j];
                        chWidth += ch.Width;
                    }

                    // A group caption narrower than its children is only widened. Its earlier
                    // unwrapped height still holds at a larger width, so it is not measured again.
                    if (par.Width < chWidth)
                    {
                        par.Width = chWidth;
                    }
                    else
                    {
                        // A group caption at least as wide as its children is narrowed to their
                        // total, which can make its text wrap, so its height is measured again.
                        par.Width = chWidth;
                        SetHeaderHeight(par);
                    }
                }

                headerRowHeight[rInd] = tcList.Max(s => s.Height);
            } 
        }

        /// <summary>
        /// Measures every caption on every header level unwrapped. This gives each caption's
        /// natural single-line size plus margins, used as a starting width for columns. Icon parts
        /// and captions without ColInfo, such as the row-number column, get refWidth by refHeight.
        /// </summary>
        private void CalculateHeaderStructure()
        {
            for (int rInd = headerRowCount - 1; rInd >= 0; rInd--)
            {
                if (!headerDict.TryGetValue(rInd, out List<TableColInfo> tcList))
                {
                    break;
                }

                for (int colInd = 0; colInd < tcList.Count; colInd++)
                {
                    TableColInfo tcInfo = tcList[colInd];
                    double headerWidth = refWidth, headerHeight = refHeight;
                    if (tcInfo.ColInfo != null && !tcInfo.IsIconCol)
                    {
                        AlfaDataSetColInfo colInfo = tcInfo.ColInfo;
                        // Vertical captions are measured with vertical text, so their measured
                        // width reflects the rotated text instead of its length.
                        bool useVerTextInMeasure = colInfo.CaptionOrientation == TextOrientation.BottomToTop || colInfo.CaptionOrientation == TextOrientation.TopToBottom;
                        SizeF sf = MeasureHeaderCellTextSize(colInfo.ShowName, null, useVerTextInMeasure, false);
                        headerWidth = Math.Ceiling(sf.Width) + textMargin * 2;
                        headerHeight = Math.Ceiling(sf.Height) + textMargin * 2;
                    }

                    tcInfo.Width = headerWidth;
                    tcInfo.Height = headerHeight;
                }
            }
        }

        /// <summary>
        /// Gives each scrolling column the page width left after the fixed columns, then makes sure
        /// each column, or each split pair together, fits within that width. The first pass sizes
        /// each column from its caption, its widest cell and refWidth. The second pass caps an
        /// oversized icon part at half the budget. The third pass shrinks every other column to
        /// whatever space its partner leaves. For example, with a budget of 500, an icon of 300 and
        /// its text of 400, the icon drops to 250 and the text to 250.
        /// </summary>
        private void CalculateContentColumns(SizeF aPageSize)
        {
            maxContentWidth = aPageSize.Width - fixedWidth;
     
            int maxColInd = tCols.Count;
            for (int i = fixedColCount; i < maxColInd; i++)
            {
                double currWidth = tCols[i].Width;
                if (cwDict.TryGetValue(i, out List<double> cwList))
                    currWidth = Math.Max(currWidth, cwList.Max());

                colWidth[i] = Math.Max(currWidth, refWidth);
            }

            for (int colInd = fixedColCount; colInd < maxColInd; colInd++)
            {
                TableColInfo tcInfo = tCols[colInd];
                if (tcInfo.IsSplitted && tcInfo.IsIconCol)
                {
                    double width = colWidth[colInd];
                    double sibsWidth = 0;
                    if (tcInfo.IsRightPart)
                        sibsWidth = colWidth[colInd - 1];
                    else
                        sibsWidth = colWidth[colInd + 1];

                    if (width + sibsWidth > maxContentWidth && width > maxContentWidth / 2)
                    {
                        width = maxContentWidth / 2;
                        colWidth[colInd] = width;
                        RecalcIconColumnHeights(colInd, width);
                    }
                }
            }

            for (int colInd = fixedColCount; colInd < maxColInd; colInd++)
            {
                TableColInfo tcInfo = tCols[colInd];
                if (tcInfo.IsSplitted && tcInfo.IsIconCol)
                    continue;

                double width = colWidth[colInd];
                double sibsWidth = 0;

                if (tcInfo.IsSplitted)
                {
                    if (tcInfo.IsRightPart)
                        sibsWidth = colWidth[colInd - 1];
                    else
                        sibsWidth = colWidth[colInd + 1];
                }
                if (width + sibsWidth > maxContentWidth)
                {
                    width = maxContentWidth - sibsWidth;
                    colWidth[colInd] = width;
                    RecalcColumnHeights(colInd, width);
                }   
            }
        }

        private void RecalcIconColumnHeights(int aCol, double aWidth)
        {
        }

        /// <summary>
        /// Called for a row already capped to aContentHeight. Icon cells are simply given that
        /// height. A text cell whose recorded height exceeds the cap has its text shortened with an
        /// ellipsis, and its recorded height is set to the cap.
        /// </summary>
        private void RecalcRowContent(int aRow, double aContentHeight)
        {
            int maxColInd = tCols.Count;
            if (rhDict.TryGetValue(aRow, out List<double> rhList))
            {
                for (int i = 0; i < maxColInd; i++)
                {
                    if (tCols[i].IsIconCol)
                    {
                        rhList[i] = aContentHeight;
                    }
                    else
                    {
                        double colWidth = this.colWidth[i];
                        if (valDict.TryGetValue(new Tuple<int, int>(i, aRow), out ValueCellInfo valInfo) && rhList[i] > aContentHeight)
                        {
                            ReduceContentToFitCell(valInfo, colWidth, aContentHeight);
                            rhList[i] = aContentHeight;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finds the longest prefix that, with "..." added, wraps within the cell's text area,
        /// using halving steps. newTextLeft is the accepted prefix and newTextRight the untested
        /// rest. Each step tries adding the first half of the rest: if that fits it is accepted,
        /// and the second half is tried next; if not, only the first half stays to be tested. For
        /// example, "abcdefgh" accepts "abcd", rejects "abcdef", accepts "abcde", then stops with
        /// "f" left, giving "abcde...". If not even the first character fits, the value becomes
        /// "...".
        /// </summary>
        private void ReduceContentToFitCell(ValueCellInfo valInfo, double aColWidth, double aRowHeight)
        {
            double textWidth = aColWidth - valInfo.MarginLeft - valInfo.MarginRight;
            double textHeight = aRowHeight - valInfo.MarginTop - valInfo.MarginBottom;

            string newTextLeft = "";
            string newTextRight = valInfo.StrValue;
            while (true)
            {
                // A remainder of one character can no longer be split, so the search ends there.
                if (newTextRight.Length < 2)
                    break;

                int splittedPos = newTextRight.Length / 2;
                if (splittedPos == 0)
                    break;

                string currTextLeft = newTextRight.Substring(0, splittedPos);
                string currTextRight = newTextRight.Substring(splittedPos);

                double currSplittedHeight = Math.Ceiling(MeasureDataCellTextSize(newTextLeft + currTextLeft + "...", valInfo.CellInfo.FontStyle,
                    (float)textWidth, true, HorizontalAlignment.Center).Height);
                if (currSplittedHeight > textHeight)
                {
                    newTextRight = currTextLeft;
                }
                else
                {
                    newTextLeft += currTextLeft;
                    newTextRight = currTextRight;
                }
            }
            // If the whole original text was accepted, the value is kept as it is, with no
            // ellipsis.
            if (newTextLeft == valInfo.StrValue)
                return;

            valInfo.StrValue = newTextLeft + "...";
        }

        /// <summary>
        /// Re-measures a caption wrapped at its current width and sets its height from that.
        /// Captions without ColInfo and icon parts keep the height they already have.
        /// </summary>
        private void SetHeaderHeight(TableColInfo tcInfo)
        {
            if (tcInfo.ColInfo != null && !tcInfo.IsIconCol)
            {
                double width = tcInfo.Width;
                AlfaDataSetColInfo colInfo = tcInfo.ColInfo;
                bool useVerTextInMeasure = colInfo.CaptionOrientation == TextOrientation.BottomToTop || colInfo.CaptionOrientation == TextOrientation.TopToBottom;
                SizeF sf = MeasureHeaderCellTextSize(colInfo.ShowName, (float)width, useVerTextInMeasure, true);
                tcInfo.Height = Math.Ceiling(sf.Height) + textMargin*2;
            }
        }

        /// <summary>
        /// Tables narrower than two thirds of the page are widened to that width. Every column
        /// except the row number is multiplied by one ratio, fixed columns included, and each
        /// caption width is kept in step. For example, on a 900-wide page the minimum is 600. A
        /// total of 400 with a 40 row number gives a ratio of 600/360.
        /// </summary>
        private void ScaleNarrowDataSetIfAny(SizeF aPageSize)
        {
            double minWidth = aPageSize.Width * (2.0 / 3);
            double totalWidth = colWidth.Sum();
            if (totalWidth < minWidth)
            {
                bool skipRowNumber = tCols[0].IsRowNumber;

                if (skipRowNumber)
                {
                    totalWidth -= colWidth[0];
                }

                double coeff = minWidth / totalWidth;
                for (int i = skipRowNumber ? 1 : 0; i < colWidth.Length; i++)
                {
                    colWidth[i] *= coeff;
                    tCols[i].Width = colWidth[i];
                }
            } 
        }

        /// <summary>
        /// For every column and row, builds the display text, alignment and font of the cell along
        /// with its margins. It stores the padded size twice: in cwDict[column][row] for width, and
        /// in rhDict[row][column] for height. It also records the cell's ValueCellInfo in valDict
        /// under (column, row). The lists are pre-filled with zeros, so a missing cell never raises
        /// a column's or row's maximum.
        /// </summary>
        private void CalculateContentStructure()
        {
            int colCount = tCols.Count;
            int rowCount = rows.Count;
            for (int colInd = 0; colInd < tCols.Count; colInd++)
            {
                TableColInfo cInfo = tCols[colInd];

                int colPosInDict = colInd;

                for (int rInd = 0; rInd < rows.Count; rInd++)
                {
                    int currRowInd = rInd;

                    bool sumRow = ds.Info.SumRow >= 0 && ds.IsSumRow(currRowInd);

                    AlfaDataSetRow row = rows[rInd];
                    double cellWidth = refWidth;
                    double cellHeight = refHeight;
                    AlfaDataSetCellInfo cellInfo = null;
                    string strValue = "";
                    object tagObject = null;
                    double marginLeft = textMargin;
                    double marginRight = textMargin;
                    double marginTop = textMargin;
                    double marginBottom = textMargin;

                    if (cInfo.ColInfo != null)
                    {
                        AlfaDataSetColInfo colInfo = cInfo.ColInfo;
                        int orderedColInd = colInfo.ColIndex;
                        // A data column with index -1 produces no cell at all for any row: nothing
                        // in valDict, and a zero in both size lists.
                        if (orderedColInd == -1)
                            continue;

                        // The bold flag set below is applied to this cell info object, after which
                        // cellInfo supplies the alignment and font for both measuring and
                        // rendering.
                        cellInfo = AlfaPresentationDataSet.GetWebCellInfo(ds.Info, row, colInfo);

                        bool sumCol = ds.Info.SumCol >= 0 && colInfo.ColIndex == ds.Info.SumCol;

                        if (sumRow || sumCol)
                        {
                            cellInfo.FontStyle.Bold = true;
                        }

                        AlfaValue val = null;
                        try
                        {
                            // Any failure reading the value is shown as error text instead of
                            // stopping the export.
                            val = row[orderedColInd];
                        } catch
                        {
                            val = new AlfaStrValue("!error!");
                        }

                        switch (val.Type)
                        {
                            case AlfaValueType.Boolean:
                                cellInfo.Alignment = HorizontalAlignment.Center;
                                break;
                            case AlfaValueType.Integer:
                            case AlfaValueType.Real:
                                cellInfo.Alignment = HorizontalAlignment.Right;
                                break;
                        }

                        tagObject = val;
                        strValue = GetValue(val, cellInfo, colInfo.SubType);

                        // Tree-column cells are indented by row depth. At level 2, with the
                        // default textMargin of 4 and levelIndent of 12, the left margin becomes 4
                        // + 2 + 24 = 30.
                        if (colInfo.IsTreeColumn)
                        {
                            marginLeft += 2 + row.Level * levelIndent;
                        }

                        bool autoCalcCellWidth = true;
                        // The switch uses the cell's own SubType. Icon and bar cells do not take
                        // their size from text: icons use the loaded image size, and bar cells
                        // keep refWidth by refHeight.
                        switch (cellInfo.SubType)
                        {
                            case AlfaDataSetColSubType.Icon:
                                autoCalcCellWidth = false;
                                DSIconInfo icon = AlfaDataSet.GetIconName(ms, cellInfo, strValue);
                                if (icon != null && !string.IsNullOrEmpty(icon.picName))
                                {
                                    Size iSize = LoadImage(icon);
                                    double heightRestriction = ConvertHeightRestriction(cellInfo.HeightRestriction);
                                    // The image is limited only in height, and only by a positive
                                    // restriction that is smaller than the image. Its width stays
                                    // the full image width.
                                    double expHeight = heightRestriction > 0 && iSize.Height > heightRestriction ? heightRestriction : iSize.Height;
                                    cellWidth = iSize.Width;
                                    cellHeight = expHeight;
                                    tagObject = icon;
                                }
                                break;
                            case AlfaDataSetColSubType.SplittedLeftIcon:
                            case AlfaDataSetColSubType.SplittedLeftColorIcon:
                                // Only the icon part of a split pair loads the image. The text
                                // part falls through to text measuring with the same value text.
                                if (cInfo.IsSplitted && !cInfo.IsRightPart)
                                {
                                    autoCalcCellWidth = false;
                                    DSIconInfo icon2 = AlfaDataSet.GetIconName(ms, cellInfo, strValue);
                                    if (icon2 != null && !string.IsNullOrEmpty(icon2.picName))
                                    {
                                        Size iSize = LoadImage(icon2);
                                        double heightRestriction = ConvertHeightRestriction(cellInfo.HeightRestriction);
                                        double exphcs = heightRestriction > 0 && iSize.Height > heightRestriction ? heightRestriction : -1;
                                        double expHeight = exphcs > 0 ? exphcs : iSize.Height;
                                        cellWidth = iSize.Width;
                                        cellHeight = expHeight;
                                        tagObject = icon2;
                                    }
                                }
                                break;
                            case AlfaDataSetColSubType.SplittedRightIcon:
                            case AlfaDataSetColSubType.SplittedRightColorIcon:
                                if (cInfo.IsSplitted && cInfo.IsRightPart)
                                {
                                    autoCalcCellWidth = false;
                                    DSIconInfo icon2 = AlfaDataSet.GetIconName(ms, cellInfo, strValue);
                                    if (icon2 != null && !string.IsNullOrEmpty(icon2.picName))
                                    {
                                        Size iSize = LoadImage(icon2);
                                        double heightRestriction = ConvertHeightRestriction(cellInfo.HeightRestriction);
                                        double exphcs = heightRestriction > 0 && iSize.Height > heightRestriction ? heightRestriction : -1;
                                        double expHeight = exphcs > 0 ? exphcs : iSize.Height;
                                        cellWidth = iSize.Width;
                                        cellHeight = expHeight;
                                        tagObject = icon2;
                                    }
                                }
                                break;
                            case AlfaDataSetColSubType.RealBar:
                                autoCalcCellWidth = false;
                                Color barClr = Color.Empty;

                                try
                                {
                                    // The value text is read as an HTML color for the bar. If it
                                    // cannot be read, the color stays Color.Empty, and the cell
                                    // text is cleared in both cases.
                                    barClr = ColorTranslator.FromHtml(strValue);
                                } catch { }

                                tagObject = barClr;
                                strValue = "";
                                break;
                        }

                        if (autoCalcCellWidth)
                        {
                            SizeF sf = MeasureDataCellTextSize(strValue, cellInfo.FontStyle, null, false, 0);
                            cellWidth = Math.Ceiling(sf.Width);
                            cellHeight = Math.Ceiling(sf.Height);
                        }
                    }
                    else if (cInfo.IsRowNumber)
                    {
                        if (currRowInd > 0)
                            break;

                        string maxString = (rows.Count + 1).ToString();
                        SizeF sf = MeasureDataCellTextSize(maxString, defFontStyle, null, false, HorizontalAlignment.Right);
                        cellWidth = Math.Ceiling(sf.Width);
                        cellHeight = Math.Ceiling(sf.Height);
                        strValue = 1.ToString();
                        cellInfo = new AlfaDataSetCellInfo();
                        cellInfo.Alignment = HorizontalAlignment.Right;
                    }

                    if (!cwDict.TryGetValue(colPosInDict, out List<double> cwList))
                    {
                        cwList = new List<double>(rowCount);
                        for (int ri = 0; ri < rowCount; ri++)
                            cwList.Add(0);
                        cwDict.Add(colPosInDict, cwList);
                    }
                    if (!rhDict.TryGetValue(currRowInd, out List<double> rhList))
                    {
                        rhList = new List<double>(colCount);
                        for (int ci = 0; ci < colCount; ci++)
                            rhList.Add(0);
                        rhDict.Add(currRowInd, rhList);
                    }

                    cellWidth += marginLeft  + marginRight;
                    cellHeight += marginTop + marginBottom;

                    cwList[currRowInd] = cellWidth;
                    rhList[colPosInDict] = cellHeight;

                    ValueCellInfo valInfo = new ValueCellInfo
                    {
                        StrValue = strValue,
                        ColInfo = cInfo,
                        CellInfo = cellInfo,
                        TagObject = tagObject,
                        MarginTop = marginTop,
                        MarginBottom = marginBottom,
                        MarginLeft = marginLeft,
                        MarginRight = marginRight,
                    };

                    valDict.Add(new Tuple<int, int>(colPosInDict, currRowInd), valInfo);
                }
            }
        }

        /// <summary>
        /// Non-positive restrictions are returned unchanged, and callers treat them as no
        /// restriction. Positive values are scaled by 72/96, so 48 becomes 36.
        /// </summary>
        private double ConvertHeightRestriction(double aHeightRestriction)
        {
            if (aHeightRestriction <= 0)
            {
                return aHeightRestriction;
            }

            double cellHeight = aHeightRestriction;
            double k = 96;
            double k1 = 72;

            return cellHeight / k * k1;
        }

        /// <summary>
        /// Formats a value for display. Reals use the cell's format, or "N2" when none is set.
        /// Dates and times use the cell's format or the short-date and long-time patterns. Enums
        /// and other types use translated text. A true Boolean shows "X" only in a column with no
        /// subtype, and a false one or an undefined value shows nothing. A format that throws
        /// leaves the text empty.
        /// </summary>
        private string GetValue(AlfaValue aVal, AlfaDataSetCellInfo aCellInfo, AlfaDataSetColSubType aSubType)
        {
            string strValue = "";
            if (aVal.Defined())
            {
                switch (aVal.Type)
                {
                    case AlfaValueType.Real:
                        if (aCellInfo.ValueFormat != "")
                        {
                            try
                            {
                                strValue = ((AlfaRealValue)aVal).Datum.ToString(aCellInfo.ValueFormat);
                            }
                            catch { }
                        }
                        else
                        {
                            strValue = ((AlfaRealValue)aVal).Datum.ToString("N2");
                        }
                        break;
                    case AlfaValueType.DateTime:
                    case AlfaValueType.Date:
                    case AlfaValueType.Time:
                        if (!string.IsNullOrEmpty(aCellInfo.ValueFormat))
                        {
                            DateTime dateVal = ((AlfaDateTimeValue)aVal).Datum;
                            try
                            {
                                strValue = dateVal.ToString(aCellInfo.ValueFormat);
                            }
                            catch { }
                        } else {
                            if (aVal.Type == AlfaValueType.Date)
                                strValue = ((AlfaDateTimeValue)aVal).Datum.ToShortDateString();

                            if (aVal.Type == AlfaValueType.DateTime)
                                strValue = ((AlfaDateTimeValue)aVal).Datum.ToShortDateString() + " " + ((AlfaDateTimeValue)aVal).Datum.ToLongTimeString();

                            if (aVal.Type == AlfaValueType.Time)
                                strValue = ((AlfaDateTimeValue)aVal).Datum.ToLongTimeString();
                        }

                        break;
                    case AlfaValueType.Enum:
                        strValue = aVal.ToTranslatedString();
                        break;
                    case AlfaValueType.Boolean:
                        if (((AlfaBoolValue)aVal).Datum && aSubType == AlfaDataSetColSubType.None)
                            strValue = "X";
                        break;
                    case AlfaValueType.Integer:
                        strValue = aVal.ToString();
                        break;
                    default:
                        strValue = aVal.ToTranslatedString();
                        break;
                }
            }

            // With a positive limit, only text more than three characters over the limit is cut,
            // down to the limit plus "...". For example, with a limit of 10, a 14-character text
            // becomes 13 characters, while a 13-character text stays whole.
            if (ms != null && ms.User != null && ms.User.UserSettings != null)
            {
                int maxTextLen = ms.User.UserSettings.MaxTextLenDsCells;
                if (maxTextLen > 0 && maxTextLen + 3 < strValue.Length)
                    strValue = strValue.Substring(0, maxTextLen) + "...";
            }

            return strValue;
        }

        /// <summary>
        /// Builds the header levels from the bottom up. The deepest level is tCols itself. Each
        /// level above it merges adjacent columns that share a parent ColInfo into one group
        /// caption, whose ColSpan is the sum of its children's. Columns without ColInfo, such as
        /// the row number, get a one-to-one placeholder on every level. The depth is taken from the
        /// first end column's parent chain.
        /// </summary>
        private Dictionary<int, List<TableColInfo>> CreateHeaderColStructure()
        {
            Dictionary<int, List<TableColInfo>> headerDict = new Dictionary<int, List<TableColInfo>>();
            if (endColumns.Count == 0)
                return headerDict;

            int levels = 0;
            AlfaDataSetColInfo parent = endColumns[0];
            while (parent.Parent != null)
            {
                parent = parent.Parent;
                levels++;
            }

            headerRowCount = levels + 1;
            int currentPos = 0;
            for (int i = 0; i < tCols.Count; i++)
            {
                TableColInfo ch = tCols[i];
                ch.Position = currentPos++;
                ch.ColSpan = 1;
                ch.Level = levels;
            }

            headerDict.Add(levels, tCols);
            List<TableColInfo> preHeaderDict = tCols;

            while (levels > 0)
            {
                List<TableColInfo> currDict = new List<TableColInfo>();
                TableColInfo groupCol = null;

                for (int i = 0; i < preHeaderDict.Count; i++)
                {
                    TableColInfo tcInfo = preHeaderDict[i];

                    if (tcInfo.IsRowNumber || tcInfo.ColInfo == null)
                    {
                        TableColInfo newTcInfo = new TableColInfo(tcInfo);
                        newTcInfo.Level = tcInfo.Level - 1;

                        tcInfo.SetParent(newTcInfo);
                        currDict.Add(newTcInfo);
                    }
                    else
                    {
                        AlfaDataSetColInfo colPar = tcInfo.ColInfo.Parent;

                        // Only neighbouring columns merge. If a parent's columns are separated by
                        // other columns, that parent gets two separate group captions on the same
                        // level.
                        if (groupCol == null || groupCol.ColInfo != colPar)
                        {
                            groupCol = new TableColInfo(tcInfo);
                            groupCol.Level = tcInfo.Level - 1;
                            groupCol.ColInfo = colPar;
                            groupCol.IsSplitted = false;
                            groupCol.IsIconCol = false;
                            currDict.Add(groupCol);
                        }
                        else
                        {
                            groupCol.ColSpan += tcInfo.ColSpan;
                        }

                        tcInfo.SetParent(groupCol);
                    }
                }
                levels--;
                headerDict.Add(levels, currDict);
                preHeaderDict = currDict;
            }

            return headerDict;
        }

        /// <summary>
        /// Chooses what CalculateFixedColumns does when the fixed columns exceed half the page.
        /// IgnoreFixed throws, so that CalculateLayout lays out again with no fixed columns. Scale
        /// shrinks the fixed columns to fit.
        /// </summary>
        internal enum FixedColumnsOnResizeBehaviour
        {
            IgnoreFixed
            ,Scale
        }

        /// <summary>
        /// One header cell. At the bottom level it is also one physical column of the table. Parent
        /// and Children link the levels built by CreateHeaderColStructure, and Width and Height are
        /// updated through each layout step.
        /// </summary>
        internal class TableColInfo
        {
            public TableColInfo()
            {
            }
            public TableColInfo(AlfaDataSetColInfo aColInfo)
            {
                ColInfo = aColInfo;
            }

            /// <summary>
            /// Copies every field except Parent and Children. A copy therefore starts unlinked,
            /// with its own empty child list.
            /// </summary>
            public TableColInfo(TableColInfo tcInfo)
            {
                ColInfo = tcInfo.ColInfo;
                IsSplitted = tcInfo.IsSplitted;
                IsRightPart = tcInfo.IsRightPart;
                IsRowNumber = tcInfo.IsRowNumber;
                IsFixedCol = tcInfo.IsFixedCol;
                IsIconCol = tcInfo.IsIconCol;
                Level = tcInfo.Level;
                Position = tcInfo.Position;
                ColSpan = tcInfo.ColSpan;
                Width = tcInfo.Width;
                Height = tcInfo.Height;
            }

            /// <summary>
            /// Links in both directions. Calling it twice for the same parent adds this cell twice
            /// to that parent's children.
            /// </summary>
            public void SetParent(TableColInfo aParent)
            {
                Parent = aParent;
                aParent.Children.Add(this);
            }

            public AlfaDataSetColInfo ColInfo;
            public bool IsSplitted;
            public bool IsRightPart;

            public bool IsRowNumber;
            public bool IsFixedCol;
            public bool IsIconCol;
            public TextOrientation Orientation
            {
                get
                {
                    if (ColInfo == null)
                        return TextOrientation.LeftToRight;

                    return ColInfo.CaptionOrientation;
                }
            }

            public TableColInfo Parent;
            public int Level;
            public List<TableColInfo> Children = new List<TableColInfo>();
            public int ColSpan = 1;

            public int Position;

            public double Width;
            public double Height;

            public TableColInfo GetTopParent()
            {
                TableColInfo currPar = this;
                while (currPar.Parent != null)
                    currPar = currPar.Parent;

                return currPar;
            }

            /// <summary>
            /// Returns the larger of this caption's own width and the combined aggregated width of
            /// its descendants. For example, a caption 120 wide over children of 50 and 40 reports
            /// 120, and over children of 80 and 70 it reports 150.
            /// </summary>
            public double GetAggregatedWidth()
            {
                double childrenWidth = 0;
                foreach (TableColInfo chInfo in Children)
                {
                    childrenWidth += chInfo.GetAggregatedWidth();
                }

                return Math.Max(Width, childrenWidth);
            }

            public override string ToString()
            {
                if (ColInfo != null)
                    return ColInfo.ShowName;

                return "";
            }
        }

        /// <summary>
        /// The content of one body cell: the display text, which ReduceContentToFitCell may
        /// shorten; the cell's formatting and column; its margins; and TagObject. TagObject is the
        /// value itself, the icon info for icon cells, or the bar color for bar cells.
        /// </summary>
        internal class ValueCellInfo
        {
            public ValueCellInfo()
            {
            }

            /// <summary>
            /// Copies field by field. CellInfo, ColInfo and TagObject stay shared with the source.
            /// </summary>
            public ValueCellInfo(ValueCellInfo aValInfo)
            {
                StrValue = aValInfo.StrValue;
                CellInfo = aValInfo.CellInfo;
                ColInfo = aValInfo.ColInfo;
                MarginLeft = aValInfo.MarginLeft;
                MarginRight = aValInfo.MarginRight;
                MarginTop = aValInfo.MarginTop;
                MarginBottom = aValInfo.MarginBottom;
                TagObject = aValInfo.TagObject;
            }

            public string StrValue = "";
            public AlfaStrArray SplittedStrValue;
            public AlfaDataSetCellInfo CellInfo;
            public TableColInfo ColInfo;
            public double MarginLeft;
            public double MarginRight;
            public double MarginTop;
            public double MarginBottom;
            public object TagObject;
        }

        /// <summary>
        /// Thrown by CalculateFixedColumns when the fixed columns cannot fit in IgnoreFixed mode.
        /// CalculateLayout catches it to retry without fixed columns, and rethrows it in the other
        /// cases.
        /// </summary>
        public class ExportLayoutException : AlfaSolutionException
        {
            public ExportLayoutException(Exception ex) : base(ex)
            {
            }

            public ExportLayoutException(string aMessage) : base(aMessage)
            {
            }
        }
    }
}
