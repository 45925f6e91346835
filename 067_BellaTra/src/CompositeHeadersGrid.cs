/*
 * Lays out a grid whose first rows and columns hold composite headers (a left-top corner, column
 * headers across the top, row headers down the left) and whose remaining cells form a data area
 * addressed from zero. ApplyHeaders sizes the grid from the data counts and the header trees,
 * places each header's cells with offsets, and turns them into merged regions. Data-area helpers
 * move between data coordinates and grid coordinates by adding or subtracting RowHeadersColCount
 * and ColHeadersRowCount. During drawing, headers with a repeating pattern get temporary merged
 * regions for the range being drawn, and these are removed afterwards. Each cell or region is then
 * sent to a virtual per-area draw method.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using QuanoLix;
using System.Diagnostics.Contracts;

namespace BellaTra
{
    public class CompositeHeadersGrid : AlfaSimpleGrid
    {
        private LeftTopGridHeader leftTopHeader;
        private HorizontalGridHeader columnHeaders;
        private VerticalGridHeader rowHeaders;
        private int dataRowsCount;
        private int dataColumnsCount;
        /// <summary>
        /// Kept here as well as in the base so that ApplyHeaders can re-apply the requested value
        /// after the row and column counts have been rebuilt.
        /// </summary>
        private int frozenColsCount = 0;
        private int frozenRowsCount = 0;

        public CompositeHeadersGrid()
        {            
            this.leftTopHeader = new LeftTopGridHeader(this);
            this.columnHeaders = new HorizontalGridHeader(this);
            this.rowHeaders = new VerticalGridHeader(this);
        }

        public LeftTopGridHeader LeftTopHeader { get { return this.leftTopHeader; } }
        public HorizontalGridHeader ColumnsHeader { get { return this.columnHeaders; } }
        public VerticalGridHeader RowsHeader { get { return this.rowHeaders; } }

        public int DataRowsCount { get { return this.dataRowsCount; } set { this.dataRowsCount = value; } }
        public int DataColumnsCount { get { return this.dataColumnsCount; } set { this.dataColumnsCount = value; } }
        public override int FrozenColsCount
        {
          get
          {
            return frozenColsCount;
          }
          set
          {
            frozenColsCount = value;
            base.FrozenColsCount = value;
          }
        }

        public override int FrozenRowsCount
        {
          get
          {
            return frozenRowsCount;
          }
          set
          {
            frozenRowsCount = value;
            base.FrozenRowsCount = value;
          }
        }

        /// <summary>
        /// The data area starts right after the row-header columns, so a data column index plus
        /// this value gives the grid column.
        /// </summary>
        public int FirstDataCol { get { return RowHeadersColCount; } }
        public int FirstDataRow { get { return ColHeadersRowCount; } }

        /// <summary>
        /// True only when the region's Tag is a GridHeaderCell; data regions carry some other Tag
        /// or none.
        /// </summary>
        public static bool IsRegionInHeader(MergedRegion aRegion)
        {
            return aRegion.Tag != null && aRegion.Tag is GridHeaderCell;
        }

        /// <summary>
        /// Setting the frozen counts through the properties resets the base grid too, and the
        /// header child lists are emptied so that a later ApplyHeaders starts from empty headers.
        /// </summary>
        public void ClearContents()
        {
            this.FrozenRowsCount = 0;
            this.FrozenColsCount = 0;
            this.ColHeadersRowCount = 0;
            this.RowHeadersColCount = 0;
            this.ColCount = 0;
            this.RowCount = 0;
            this.MergedRegions.Clear();
            this.leftTopHeader.Children.Clear();
            this.rowHeaders.Children.Clear();
            this.columnHeaders.Children.Clear();
        }

        protected int GetHorizontalMinFirstScroll()
        {
            return this.RowHeadersColCount + this.frozenColsCount;
        }

        protected int GetVerticalMinFirstScroll()
        {
            return this.ColHeadersRowCount + this.frozenRowsCount;
        }

        /// <summary>
        /// The order matters: header counts are zeroed before ColCount and RowCount are summed so
        /// that old header sizes are not counted again. Positions are calculated only after the
        /// final level counts are known, then shifted by the other header's size, and merged
        /// regions are created last.
        /// </summary>
        public void ApplyHeaders()
        {
            if (!this.rowHeaders.IsEmpty)
            {
                this.RowHeadersColCount = 0;
                // Without a repeating pattern the header itself sets the data extent, so the
                // stored data count is dropped and the header's endwise length is used instead.
                if (!this.rowHeaders.HasRepeatingPattern)
                {
                    this.dataRowsCount = 0;
                }
            }

            if (!this.columnHeaders.IsEmpty)
            {
                this.ColHeadersRowCount = 0;
                if (!this.columnHeaders.HasRepeatingPattern)
                {
                    this.dataColumnsCount = 0;
                }
            }

            // Example: a non-repeating column header five cells long over a two-level row header
            // gives ColCount = 0 + 2 + 0 + 5 = 7.
            this.ColCount = this.dataColumnsCount + this.rowHeaders.GetLevelsCount() + this.RowHeadersColCount + this.columnHeaders.GetEndwiseLengthInCells();
            this.RowCount = this.dataRowsCount + this.columnHeaders.GetLevelsCount() + this.ColHeadersRowCount + this.rowHeaders.GetEndwiseLengthInCells();

            if (!this.columnHeaders.IsEmpty)
            {
                this.ColHeadersRowCount = this.columnHeaders.GetLevelsCount();
                this.columnHeaders.CalculateCellsPositions();
            }
            if (!this.rowHeaders.IsEmpty)
            {
                this.RowHeadersColCount = this.rowHeaders.GetLevelsCount();
                this.rowHeaders.CalculateCellsPositions();
            }
            // A corner cell is created by default only when both header bands exist, so the empty
            // top-left block gets a cell.
            if (this.leftTopHeader.IsEmpty && this.RowHeadersColCount > 0 && this.ColHeadersRowCount > 0)
            {
                this.leftTopHeader.CreateDefaultCell();
            }
            if (!this.leftTopHeader.IsEmpty)
            {
                this.leftTopHeader.CalculateCellsPositions();
            }

            if (!this.leftTopHeader.IsEmpty)
            {
                // The corner sits at the origin; column headers shift right past the row-header
                // columns, and row headers shift down past the column-header rows.
                this.leftTopHeader.AdjustCellsPositions(0);
            }
            if (!this.columnHeaders.IsEmpty)
            {
                this.columnHeaders.AdjustCellsPositions(this.RowHeadersColCount);
            }
            if (!this.rowHeaders.IsEmpty)
            {
                this.rowHeaders.AdjustCellsPositions(this.ColHeadersRowCount);
            }

            if (!this.leftTopHeader.IsEmpty)
            {
                this.leftTopHeader.CreateMergedRegions();
            }
            if (!this.columnHeaders.IsEmpty)
            {
                this.columnHeaders.CreateMergedRegions();
            }
            if (!this.rowHeaders.IsEmpty)
            {
                this.rowHeaders.CreateMergedRegions();
            }

            // Re-applies the stored frozen counts to the base after ColCount and RowCount have
            // changed.
            this.FrozenColsCount = this.frozenColsCount;
            this.FrozenRowsCount = this.frozenRowsCount;
        }

        /// <summary>
        /// Takes corners in data coordinates; for example (0,0)-(1,1) with two header rows and
        /// three header columns becomes grid (3,2)-(4,3). The Points are copies, so the caller's
        /// values are unchanged.
        /// </summary>
        public virtual MergedRegion AddDataAreaMergedRegion(Point aLeftTop, Point aRightBottom)
        {
            aLeftTop.X += this.RowHeadersColCount;
            aLeftTop.Y += this.ColHeadersRowCount;
            aRightBottom.X += this.RowHeadersColCount;
            aRightBottom.Y += this.ColHeadersRowCount;
            return AddMergedRegion(aLeftTop, aRightBottom);
        }

        /// <summary>
        /// The lower bound check rejects negative data rows. With ColHeadersRowCount 2, data row 3
        /// selects grid row 5 only if RowCount is greater than 5.
        /// </summary>
        public void SelectDataRow(int dataRowNum)
        {
            int gridRowInd = dataRowNum + this.ColHeadersRowCount;
            if (gridRowInd >= this.ColHeadersRowCount && gridRowInd < this.RowCount)
            {
                this.SelRows.Add(gridRowInd);
            }
        }

        public void SelectDataCol(int dataColNum)
        {
            int gridColInd = dataColNum + this.RowHeadersColCount;
            if (gridColInd >= this.RowHeadersColCount && gridColInd < this.ColCount)
            {
                this.SelColums.Add(gridColInd);
            }
        }

        /// <summary>
        /// Inverse of the offset used by SelectDataRow; header rows give negative results.
        /// </summary>
        public int GetDataRow(int gridRowNum)
        {
            return gridRowNum - this.ColHeadersRowCount;
        }

        public int GetDataCol(int gridColNum)
        {
            return gridColNum - this.RowHeadersColCount;
        }

        #region Drawing
        /// <summary>
        /// Repeating headers get merged regions only for the part being drawn. The finally block
        /// removes every region listed in RepeatingMergedRegions from mergedRegions and clears the
        /// list even if base.Draw throws, so regions from one pass are never kept for the next.
        /// </summary>
        protected override void Draw(Graphics graph, Rectangle clipRect, bool bAll)
        {
            try
            {
                if (this.rowHeaders.HasRepeatingPattern)
                {
                    CreateTmpMergeRegions(clipRect, bAll, this.vertDim, this.rowHeaders);
                }
                if (this.columnHeaders.HasRepeatingPattern)
                {
                    CreateTmpMergeRegions(clipRect, bAll, this.horDim, this.columnHeaders);
                }
                base.Draw(graph, clipRect, bAll);
            }
            finally
            {
                if (this.rowHeaders.HasRepeatingPattern)
                {
                    for (int i = 0; i < this.rowHeaders.RepeatingMergedRegions.Count; i++)
                    {
                        MergedRegion aRegion = this.rowHeaders.RepeatingMergedRegions[i];
                        this.mergedRegions.Remove(aRegion);
                    }
                    this.rowHeaders.RepeatingMergedRegions.Clear();
                }

                if (this.columnHeaders.HasRepeatingPattern)
                {
                    for (int i = 0; i < this.columnHeaders.RepeatingMergedRegions.Count; i++)
                    {
                        MergedRegion aRegion = this.columnHeaders.RepeatingMergedRegions[i];
                        this.mergedRegions.Remove(aRegion);
                    }
                    this.columnHeaders.RepeatingMergedRegions.Clear();
                }
            }
        }

        /// <summary>
        /// Finds the first and last non-header element indices to draw along dim and lets the
        /// header build its temporary regions for that span.
        /// </summary>
        protected void CreateTmpMergeRegions(Rectangle clipRect, bool bAll, SimpleGridDimention dim, GridHeader aHeader)
        {
            int firstElInd = 0, lastElInd = 0;
            this.GetElementsRangeToDraw(clipRect, bAll, dim, out firstElInd, out lastElInd);
            aHeader.CreateTmpMergedRegions(dim.HeadersElCount, firstElInd, lastElInd);
        }

        /// <summary>
        /// The clip rectangle's Left and Width are used as the segment whatever dim is. start
        /// becomes the first non-header index the iterator returns, and end keeps the index from
        /// the previous pass, so when the iterator returns -1 it holds the last one seen. Both stay
        /// -1 if nothing is returned.
        /// </summary>
        protected void GetElementsRangeToDraw(Rectangle clipRect, bool bAll, SimpleGridDimention dim, out int start, out int end)
        {
            GridSegment clipSegment = new GridSegment(clipRect.Left, clipRect.Width);
            start = -1;
            end = -1;

            GridElementsIterator aiter;
            if (bAll)
            {
                aiter = new AllElementsIterator(dim);
            }
            else
            {
                aiter = new VisibleElementsIterator(dim);
            }

            GridSegment elPosition = new GridSegment();
            int i = -1;
            while (true)
            {
                end = i;
                int elementCount;
                i = aiter.GetNext(ref elPosition, out elementCount);
                // Header elements are skipped by setting i to -1, which makes end -1 on the next
                // pass.
                if (i != -1 && dim.InHeader(i))
                {
                    i = -1;
                    continue;
                }
                if (i < 0)
                {
                    break;
                }
                if (start == -1)
                {
                    start = i;
                }
                if (clipSegment.IntersectsWith(elPosition))
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Header regions are dispatched by the type of the owning header. The corner cell gets its
        /// header-relative coordinates, while the other headers get the region's top-left grid
        /// cell. Exceptions are logged and not rethrown.
        /// </summary>
        protected override void DrawMergedRegion(Graphics graph, MergedRegion aRegion, Rectangle regRect)
        {
            try
            {
                if (IsRegionInHeader(aRegion))
                {
                    GridHeaderCell cellObject = (GridHeaderCell)aRegion.Tag;
                    if (cellObject.Header is LeftTopGridHeader)
                    {
                        DrawLeftTopAreaCell(graph, aRegion, cellObject, cellObject.HeaderCoordinates, regRect);
                    }
                    else if (cellObject.Header is VerticalGridHeader)
                    {
                        DrawRowHeaderCell(graph, aRegion, cellObject, new GridCell(aRegion.LT.X, aRegion.LT.Y), regRect);
                    }
                    else
                    { // columns header
                        DrawColumnHeaderCell(graph, aRegion, cellObject, new GridCell(aRegion.LT.X, aRegion.LT.Y), regRect);
                    }
                }
                else
                { // data region
                    // Data regions are converted to data coordinates so that overrides never see
                    // the header offset.
                    GridCell first = new GridCell(aRegion.LT.X - this.RowHeadersColCount, aRegion.LT.Y - this.ColHeadersRowCount);
                    GridCell last = new GridCell(aRegion.RB.X - this.RowHeadersColCount, aRegion.RB.Y - this.ColHeadersRowCount);
                    DrawDataMergedRegion(graph, aRegion, first, last, regRect);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Debug, e.Message, e, false);
            }
        }

        /// <summary>
        /// Any cell in a header that is not in the row header goes to the column-header method;
        /// there is no separate corner branch for single cells. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        protected override void DrawCell(Graphics graph, GridCell cell, Rectangle cellRect)
        {
            try
            {
                if (!IsCellInHeader(cell))
                { // data region cell
                    // For example, grid cell (5,4) with three header columns and two header rows
                    // becomes data cell (2,2); both forms are passed on.
                    GridCell dataCell = new GridCell(cell.Col - this.RowHeadersColCount, cell.Row - this.ColHeadersRowCount);
                    DrawDataCell(graph, cell, dataCell, cellRect);
                }
                else
                if (IsCellInRowHeader(cell))
                {
                    DrawRowHeaderCell(graph, cell, cellRect);
                }
                else
                { // columns header
                    DrawColumnHeaderCell(graph, cell, cellRect);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Debug, e.Message, e, false);
            }
        }

        /// <summary>
        /// Empty hooks that subclasses override to paint each area; the base grid calls them
        /// through DrawCell and DrawMergedRegion.
        /// </summary>
        public virtual void DrawDataCell(Graphics graph, GridCell gridCell, GridCell dataCell, Rectangle cellRect)
        {
        }

        protected virtual void DrawRowHeaderCell(Graphics graph, GridCell cell, Rectangle cellRect) { }
        protected virtual void DrawRowHeaderCell(Graphics graph, MergedRegion aRegion, GridHeaderCell cellObject, GridCell cell, Rectangle cellRect) { }

        protected virtual void DrawColumnHeaderCell(Graphics graph, GridCell cell, Rectangle cellRect) { }
        protected virtual void DrawColumnHeaderCell(Graphics graph, MergedRegion aRegion, GridHeaderCell cellObject, GridCell cell, Rectangle cellRect) { }

        protected virtual void DrawLeftTopAreaCell(Graphics graph, MergedRegion aRegion, GridHeaderCell cellObject, GridCell cell, Rectangle cellRect) { }

        protected virtual void DrawDataMergedRegion(Graphics graph, MergedRegion aRegion, GridCell leftTop, GridCell rightBottom, Rectangle regRect) { }

        #endregion
    }
}
