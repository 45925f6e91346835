using System;
using System.Collections.Generic;
using System.Drawing;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Affinity matrix: a grid of cells (RowCount x ColCount) whose first FixedRowCount rows and
    /// FixedColCount columns are headers that stay in place while the rest scrolls. Each cell holds
    /// stacked AlfaMatrixItems. CreateLayout computes the rectangles of cells and items at the
    /// current zoom and scroll position; the converters draw from them.
    /// </summary>
    public partial class AlfaMatrix : AlfaPresentationObject
    {
        /// <summary>
        /// How an export cuts the scrollable part of the matrix into pages. Every slice is
        /// ContentPageWidth wide; vertical slices start at VertSliceStarts and are
        /// VertSliceHeights high (cut at row borders where a row fits on a page). The fixed
        /// header rows and columns are repeated on every slice.
        /// </summary>
        public class MatrixExportSlicing
        {
            public int HorSlicesCount { get; set; } = 1;
            public int VertSlicesCount => VertSliceStarts.Count;
            public int ContentPageWidth { get; set; }
            public AlfaIntArray VertSliceStarts { get; } = new AlfaIntArray();
            public AlfaIntArray VertSliceHeights { get; } = new AlfaIntArray();
        }

        /// <summary>Unscaled sizes in pixels (multiplied by the zoom factor in the layout).</summary>
        public const int DefaultColumnWidth = 150;
        public const int DefaultHeaderRowHeight = 40;
        public const int DefaultRowHeight = 40;
        public const int DefaultItemHeight = 22;
        public const int CellPadding = 4;

        private AlfaMatrixCell[,] cells = new AlfaMatrixCell[0, 0];
        private int fixedRowCount = 1;
        private int fixedColCount = 1;
        private int xScroll;
        private int yScroll;
        private int fixedWidth;
        private int fixedHeight;
        private Size realSize = Size.Empty;
        private bool bLayoutCreated;
        private int[] colWidths = new int[0];
        private int[] rowHeights = new int[0];
        private readonly Dictionary<int, object> objDict = new Dictionary<int, object>();
        private AlfaMatrixItem selectedItem;
        private AlfaMatrixCell selectedCell;

        public AlfaMatrix(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
        }

        #region Grid
        /// <summary>
        /// Width = number of columns, Height = number of rows (headers included). Setting it
        /// builds a new, empty grid of cells.
        /// </summary>
        public Size MatrixSize
        {
            get { return new Size(ColCount, RowCount); }
            set
            {
                int rows = Math.Max(0, value.Height);
                int cols = Math.Max(0, value.Width);
                cells = new AlfaMatrixCell[rows, cols];
                for (int row = 0; row < rows; row++)
                {
                    for (int col = 0; col < cols; col++)
                    {
                        cells[row, col] = new AlfaMatrixCell(row, col);
                    }
                }
                bLayoutCreated = false;
            }
        }

        public int RowCount
        {
            get { return cells.GetLength(0); }
        }

        public int ColCount
        {
            get { return cells.GetLength(1); }
        }

        public int FixedRowCount
        {
            get { return fixedRowCount; }
            set { fixedRowCount = Math.Max(0, value); }
        }

        public int FixedColCount
        {
            get { return fixedColCount; }
            set { fixedColCount = Math.Max(0, value); }
        }

        /// <summary>
        /// Returns null outside the grid.
        /// </summary>
        public AlfaMatrixCell GetCell(int aRow, int aCol)
        {
            if (aRow < 0 || aCol < 0 || aRow >= RowCount || aCol >= ColCount)
            {   return null;
            }
            return cells[aRow, aCol];
        }

        /// <summary>
        /// The matrix is empty when no cell outside the headers holds an item.
        /// </summary>
        public override bool IsEmpty()
        {
            for (int row = Math.Min(fixedRowCount, RowCount); row < RowCount; row++)
            {
                for (int col = Math.Min(fixedColCount, ColCount); col < ColCount; col++)
                {
                    if (cells[row, col].Items.Count > 0)
                    {   return false;
                    }
                }
            }
            return true;
        }
        #endregion

        #region Zoom and scroll
        public override void SetZoomFactor(float aZoomFactor)
        {
            base.SetZoomFactor(aZoomFactor);
            if (zoom.ZoomTo(aZoomFactor))
            {   CreateLayout();
            }
        }

        /// <summary>
        /// Horizontal scroll offset of the scrollable columns, in pixels at the current zoom.
        /// Takes effect with the next CreateLayout.
        /// </summary>
        public int XScroll
        {
            get { return xScroll; }
            set { xScroll = value; }
        }

        /// <summary>
        /// Vertical scroll offset of the scrollable rows, in pixels at the current zoom.
        /// </summary>
        public int YScroll
        {
            get { return yScroll; }
            set { yScroll = value; }
        }

        /// <summary>
        /// Scrolls by the given offsets relative to the current position and moves the
        /// scrollable cells and their items accordingly; the header cells stay in place.
        /// </summary>
        public void UpdateMatrixByScroll(int dx, int dy)
        {
            if (!bLayoutCreated)
            {   CreateLayout();
            }
            xScroll += dx;
            yScroll += dy;
            for (int row = 0; row < RowCount; row++)
            {
                int offY = row >= fixedRowCount ? -dy : 0;
                for (int col = 0; col < ColCount; col++)
                {
                    int offX = col >= fixedColCount ? -dx : 0;
                    if (offX == 0 && offY == 0)
                    {   continue;
                    }
                    AlfaMatrixCell cell = cells[row, col];
                    cell.Offset(offX, offY);
                    for (int i = 0; i < cell.Items.Count; i++)
                    {   cell.Items[i].Offset(offX, offY);
                    }
                }
            }
        }
        #endregion

        #region Layout
        /// <summary>Width of the fixed header columns at the current zoom.</summary>
        public int FixedWidth
        {
            get { return fixedWidth; }
        }

        /// <summary>Height of the fixed header rows at the current zoom.</summary>
        public int FixedHeight
        {
            get { return fixedHeight; }
        }

        /// <summary>
        /// Size of the whole matrix (headers and all scrollable rows and columns) at the current
        /// zoom, as computed by the last CreateLayout.
        /// </summary>
        public Size RealSize
        {
            get { return realSize; }
        }

        /// <summary>
        /// Size of the whole matrix; lays it out first when that has not happened yet.
        /// </summary>
        public Size GetSize()
        {
            if (!bLayoutCreated)
            {   CreateLayout();
            }
            return realSize;
        }

        /// <summary>
        /// Computes column widths and row heights (a row grows with the items stacked in its
        /// cells), places cells and items at the current zoom and scroll position, and hands out
        /// the ids the client uses to address cells and items.
        /// </summary>
        public void CreateLayout()
        {
            float factor = zoom.Factor > 0 ? zoom.Factor : 1.0f;
            int rows = RowCount;
            int cols = ColCount;
            int padding = Scale(CellPadding, factor);

            colWidths = new int[cols];
            for (int col = 0; col < cols; col++)
            {   colWidths[col] = Scale(ItemWidth > 0 ? ItemWidth : DefaultColumnWidth, factor);
            }

            rowHeights = new int[rows];
            for (int row = 0; row < rows; row++)
            {
                int minHeight = Scale(row < fixedRowCount ? DefaultHeaderRowHeight : DefaultRowHeight, factor);
                int height = minHeight;
                for (int col = 0; col < cols; col++)
                {
                    AlfaMatrixItemArray items = cells[row, col].Items;
                    int itemsHeight = padding;
                    for (int i = 0; i < items.Count; i++)
                    {   itemsHeight += GetItemHeight(items[i], factor) + padding;
                    }
                    height = Math.Max(height, itemsHeight);
                }
                rowHeights[row] = height;
            }

            fixedWidth = Sum(colWidths, 0, Math.Min(fixedColCount, cols));
            fixedHeight = Sum(rowHeights, 0, Math.Min(fixedRowCount, rows));
            realSize = new Size(Sum(colWidths, 0, cols), Sum(rowHeights, 0, rows));

            int y = 0;
            for (int row = 0; row < rows; row++)
            {
                int cellY = row >= fixedRowCount ? y - yScroll : y;
                int x = 0;
                for (int col = 0; col < cols; col++)
                {
                    int cellX = col >= fixedColCount ? x - xScroll : x;
                    AlfaMatrixCell cell = cells[row, col];
                    cell.CellRect = new Rectangle(cellX, cellY, colWidths[col], rowHeights[row]);

                    AlfaMatrixItemArray items = cell.Items;
                    int itemY = cellY + padding;
                    for (int i = 0; i < items.Count; i++)
                    {
                        AlfaMatrixItem item = items[i];
                        // An item starts in the cell that holds it.
                        item.StartRow = row;
                        item.StartCol = col;
                        item.EndRow = Math.Max(row, item.EndRow);
                        item.EndCol = Math.Max(col, item.EndCol);
                        // An item spanning several columns reaches to the right edge of its last one.
                        int lastCol = Math.Min(cols - 1, item.EndCol);
                        int spanWidth = Sum(colWidths, col, lastCol + 1);
                        int itemHeight = GetItemHeight(item, factor);
                        item.ItemRect = new Rectangle(cellX + padding, itemY, Math.Max(0, spanWidth - 2 * padding), itemHeight);
                        item.Index = i;
                        itemY += itemHeight + padding;
                    }
                    x += colWidths[col];
                }
                y += rowHeights[row];
            }

            SetIDs();
            bLayoutCreated = true;
        }

        /// <summary>
        /// Ids run row by row: a cell, then its items (and their indicator areas); the connections last.
        /// </summary>
        private void SetIDs()
        {
            objDict.Clear();
            int id = 1;
            for (int row = 0; row < RowCount; row++)
            {
                for (int col = 0; col < ColCount; col++)
                {
                    AlfaMatrixCell cell = cells[row, col];
                    cell.ID = id++;
                    objDict[cell.ID] = cell;
                    cell.SetItemsID(ref id, viewMode, objDict);
                }
            }
            SetConnectionIDs(ref id);
        }

        private static int Scale(int aValue, float aFactor)
        {
            return Math.Max(1, (int)Math.Round(aValue * aFactor));
        }

        private int GetItemHeight(AlfaMatrixItem anItem, float aFactor)
        {
            double multiplier = anItem.HeightMultiplier > 0 ? anItem.HeightMultiplier : 1.0;
            return Math.Max(1, (int)Math.Round((ItemHeight > 0 ? ItemHeight : DefaultItemHeight) * multiplier * aFactor));
        }

        private static int Sum(int[] aValues, int aFrom, int aTo)
        {
            int sum = 0;
            for (int i = Math.Max(0, aFrom); i < aTo && i < aValues.Length; i++)
            {   sum += aValues[i];
            }
            return sum;
        }
        #endregion

        #region Export
        /// <summary>
        /// Cuts the scrollable part of the laid-out matrix into pages of aClientSize (headers
        /// included on every page). Rows are not split unless a single row is higher than a page.
        /// With bFitToPage the whole matrix goes on one page, to be scaled down by the caller.
        /// </summary>
        public MatrixExportSlicing CalculateExportSlicing(Size aClientSize, bool bFitToPage)
        {
            if (!bLayoutCreated)
            {   CreateLayout();
            }

            MatrixExportSlicing slicing = new MatrixExportSlicing();
            int contentWidth = Math.Max(0, realSize.Width - fixedWidth);
            int contentHeight = Math.Max(0, realSize.Height - fixedHeight);

            if (bFitToPage)
            {
                slicing.HorSlicesCount = 1;
                slicing.ContentPageWidth = contentWidth;
                slicing.VertSliceStarts.Add(0);
                slicing.VertSliceHeights.Add(contentHeight);
                return slicing;
            }

            int pageWidth = Math.Max(1, aClientSize.Width - fixedWidth);
            int pageHeight = Math.Max(1, aClientSize.Height - fixedHeight);
            slicing.ContentPageWidth = pageWidth;
            slicing.HorSlicesCount = Math.Max(1, (contentWidth + pageWidth - 1) / pageWidth);

            int sliceStart = 0;
            int sliceHeight = 0;
            for (int row = Math.Min(fixedRowCount, rowHeights.Length); row < rowHeights.Length; row++)
            {
                int rowHeight = rowHeights[row];
                if (sliceHeight > 0 && sliceHeight + rowHeight > pageHeight)
                {
                    slicing.VertSliceStarts.Add(sliceStart);
                    slicing.VertSliceHeights.Add(sliceHeight);
                    sliceStart += sliceHeight;
                    sliceHeight = 0;
                }
                // A row higher than a page is cut into page-high pieces.
                while (rowHeight > pageHeight)
                {
                    slicing.VertSliceStarts.Add(sliceStart);
                    slicing.VertSliceHeights.Add(pageHeight);
                    sliceStart += pageHeight;
                    rowHeight -= pageHeight;
                }
                sliceHeight += rowHeight;
            }
            if (sliceHeight > 0 || slicing.VertSliceStarts.Count == 0)
            {
                slicing.VertSliceStarts.Add(sliceStart);
                slicing.VertSliceHeights.Add(sliceHeight);
            }
            return slicing;
        }
        #endregion

        #region Selection
        public AlfaMatrixItem FindItemByID(int anId)
        {
            if (!bLayoutCreated)
            {   CreateLayout();
            }
            return objDict.TryGetValue(anId, out object obj) ? obj as AlfaMatrixItem : null;
        }

        public AlfaMatrixCell FindCellByID(int anId)
        {
            if (!bLayoutCreated)
            {   CreateLayout();
            }
            return objDict.TryGetValue(anId, out object obj) ? obj as AlfaMatrixCell : null;
        }

        public AlfaMatrixItem SelectedItem
        {
            get { return selectedItem; }
        }

        public override AlfaRefArray GetSelection()
        {
            AlfaRefArray sel = new AlfaRefArray();
            if (selectedItem != null && selectedItem.Reference.IsEmpty == false)
            {   sel.Add(selectedItem.Reference);
            }
            return sel;
        }

        /// <summary>
        /// Selects the item, cell, indicator area or connection with the given id; an unknown id clears
        /// the selection.
        /// </summary>
        public void SetSelection(int anId)
        {
            selectedItem = FindItemByID(anId);
            selectedCell = selectedItem == null ? FindCellByID(anId) : null;
            SelectAreaOrConnection(selectedItem == null && selectedCell == null ? anId : -1);
        }

        /// <summary>
        /// Selection made on the client; it is saved so that it survives the next rescan.
        /// </summary>
        public void SetClientSelection(AlfaPresentationManager pm, int anId)
        {
            SetSelection(anId);
            SaveRunTimeSettings();
        }

        /// <summary>
        /// Adds the position of the selection to the event's action: row, column and index of
        /// the selected item (or the selected cell), and the item's reference when the action
        /// has none yet.
        /// </summary>
        public void FillEvent(PresentationEvent ev)
        {
            AlfaActionInfo info = ev?.ActionInfo;
            if (info == null)
            {   return;
            }

            if (selectedItem != null)
            {
                info.Row = selectedItem.Row;
                info.Column = selectedItem.Column;
                info.ItemIndex = selectedItem.Index;
                if (info.Reference == null || info.Reference.IsEmpty)
                {   info.Reference = selectedItem.Reference;
                }
                info.Tag = selectedItem;
            }
            else if (selectedCell != null)
            {
                info.Row = selectedCell.Row;
                info.Column = selectedCell.Column;
                info.ItemIndex = -1;
                info.Tag = selectedCell;
            }
        }
        #endregion
    }
}
