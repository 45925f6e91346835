/*
 * Paints and hit-tests a grid control whose columns are split into a fixed part
 * (headerPanel1/dataPanel1) and a horizontally scrolling part (headerPanel2/dataPanel2), with
 * optional header rows under the column captions and a button column at the right of each row.
 * InitHorScroll sizes the horizontal scroll bar in whole columns, and xScroll and yScroll give the
 * first scrollable column and first row that both InitHotSpots and the paint handlers start from.
 * InitHotSpots builds hit-test rectangles that follow the same layout the paint code draws, so
 * they describe only the scroll position in effect when it ran. The paint handlers return early
 * while bInit is set, and they read the shared ds, endColumns and focusCell state.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using AlfaCore;
using QuanoLix;
namespace BellaTra
{
    /// <summary>
    /// Summary description for TorlafenGrid.
    /// </summary>
    public partial class AlfaGrid : UserControl
    {
        /// <summary>
        /// Resets the horizontal scroll to the first scrollable column and enables the bar only
        /// when the scrollable columns are wider than dataPanel2.
        /// </summary>
        private void InitHorScroll()
        {
            // The bar starts enabled and at zero, and each early return below turns it off,
            // leaving xScroll at 0.
            EnableHorScrollBar(true);
            xScroll = 0;
            hScrollBar.Value = 0;
            hScrollBar.Maximum = 0;
            if (dataPanel2.Width <= 0)
            {
                EnableHorScrollBar(false);
                return;
            }
            int colCount = ColCount;
            if (colCount == FixedColCount)
            {
                EnableHorScrollBar(false);
                return;
            }
            // colCount1 counts scrollable columns whose running right edge passes the panel width.
            // Example: panel 300, widths 100,100,100,100 give running totals 100,200,300,400, and
            // only 400 exceeds 300, so colCount1 is 1 (300 is not greater than 300).
            int colCount1 = 0;
            int width = 0;
            // Fixed columns sit in another panel, so only the scrollable ones are summed.
            for (int x = FixedColCount; x < colCount; x++)
            {
                width += GetColWidth(x);
                if (width > dataPanel2.Width)
                {
                    colCount1++;
                }
            }
            // Every scrollable column fits, so no scrolling is needed.
            if (colCount1 == 0)
            {
                EnableHorScrollBar(false);
                return;
            }
            hScrollBar.Minimum = 0;
            // The range is counted in columns, not pixels: Maximum is the number of scrollable
            // columns, and LargeChange 1 moves one column per page step.
            hScrollBar.Maximum = colCount - FixedColCount;
            hScrollBar.LargeChange = 1;
        }
        /// <summary>
        /// Rebuilds the three hit-test arrays: column-header spots, data-cell and row-button spots,
        /// and header-row cell and button spots.
        /// </summary>
        protected void InitHotSpots()
        {
            // The header arrays are capped at 1000 entries and cells at maxHotSpots, and every
            // loop below stops at its cap, so spots past it are dropped.
            hrCellHotSpots = new GridHotSpot[1000];
            colHeaderHotSpots = new GridHotSpot[1000];
            cellHotSpots = new GridHotSpot[maxHotSpots];
            for (int x = 0; x < 1000; x++)
            {
                hrCellHotSpots[x] = null;
                hrCellHotSpots[x] = null;
            }
            for (int x = 0; x < maxHotSpots; x++)
            {
                cellHotSpots[x] = null;
            }

            // With no data set or no columns, all three arrays stay full of nulls.
            if (ds == null || ds.Columns.Count == 0)
            {
                return;
            }
            int colOffset = 0;
            int rowOffset = 0;
            // One hsIndex is shared by both header loops, so fixed-column headers come first in
            // colHeaderHotSpots, followed by the scrollable ones.
            int hsIndex = 0;
            for (int iCol = 0; iCol < FixedColCount; iCol++)
            {
                if (hsIndex >= 1000)
                {
                    break;
                }
                AlfaDataSetColInfo aColInfo = endColumns[iCol];
                if (!aColInfo.IsVisible)
                {
                    continue;
                }
                // The top offset comes from the column itself, so nested caption levels each get
                // their own vertical position.
                int yoffset = aColInfo.GetColumnTopOffset();
                GridHotSpot hotSpot = new GridHotSpot(headerPanel1, colOffset, yoffset, aColInfo.Rectangle.Width, aColInfo.Rectangle.Height);
                // Row -1 marks a column-header spot rather than a data cell.
                hotSpot.Row = -1;
                hotSpot.Column = iCol;
                hotSpot.ColInfo = aColInfo;
                colHeaderHotSpots[hsIndex++] = hotSpot;
                colOffset += aColInfo.Rectangle.Width; 
            }
            // Offsets restart at 0 because each spot is placed relative to its own panel, and
            // headerPanel2 starts with the first column not scrolled off.
            colOffset = 0;
            rowOffset = 0;
            // Example: FixedColCount 1 and xScroll 3 make column 4 the first scrollable header;
            // hidden columns are skipped and take up no width.
            for (int iCol = xScroll + FixedColCount; iCol < ColCount; iCol++)
            {
                if (hsIndex >= 1000)
                {
                    break;
                }
                AlfaDataSetColInfo aColInfo = endColumns[iCol];
                if (!aColInfo.IsVisible)
                {
                    continue;
                }
                int yoffset = aColInfo.GetColumnTopOffset();
                GridHotSpot hotSpot = new GridHotSpot(headerPanel2, colOffset, yoffset, aColInfo.Rectangle.Width, aColInfo.Rectangle.Height);
                hotSpot.Row = -1;
                hotSpot.Column = iCol;
                hotSpot.ColInfo = aColInfo;
                colHeaderHotSpots[hsIndex++] = hotSpot;
                colOffset += aColInfo.Rectangle.Width; 
            }

            // GetDataPanel decides which panel receives the row-button spots and limits how many
            // rows are covered.
            Panel toPaint = GetDataPanel();
            colOffset = 0;
            rowOffset = 0;
            // cellHotSpots is a separate array, so its index starts again at 0.
            hsIndex = 0;
            for (int iRow = yScroll; iRow < ds.Rows.Count; iRow++)
            {
                if (hsIndex >= maxHotSpots)
                {
                    break;
                }
                int rowHeight = GetRowHeight(iRow);
                for (int iCol = 0; iCol < FixedColCount; iCol ++)
                {
                    if (hsIndex >= maxHotSpots)
                    {
                        break;
                    }
                    
                    if (!endColumns[iCol].IsVisible)
                    {
                        continue;
                    }
                    // Cell geometry comes from GetCellRectangle rather than from the running
                    // offsets used for headers.
                    Rectangle rc = GetCellRectangle(iRow, iCol);
                    GridHotSpot hotSpot = new GridHotSpot(dataPanel1, rc.X, rc.Y, rc.Width, rc.Height);
                    hotSpot.Row = iRow;
                    hotSpot.Column = iCol;
                    hotSpot.ColInfo = endColumns[iCol];
                    cellHotSpots[hsIndex++] = hotSpot;

                }

                for (int iCol = xScroll + FixedColCount; iCol < ColCount; iCol++)
                {
                    if (hsIndex >= maxHotSpots)
                    {
                        break;
                    }
                    
                    if (!endColumns[iCol].IsVisible)
                    {
                        continue;
                    }
                    Rectangle rc = GetCellRectangle(iRow, iCol);
                    GridHotSpot hotSpot = new GridHotSpot(dataPanel2, rc.X, rc.Y, rc.Width, rc.Height);
                    hotSpot.Row = iRow;
                    hotSpot.Column = iCol;
                    hotSpot.ColInfo = endColumns[iCol];
                    cellHotSpots[hsIndex++] = hotSpot;
                }
                // Buttons start 6 px inside the button column and step by buttonSize + 4. Example:
                // width 500, buttonsColWidth 60, buttonSize 16 gives x = 446, then 466.
                int xoffset = toPaint.Width - buttonsColWidth + 4 + 2;
                for (int iBtn = 0; iBtn < ds.Info.RowButtons.Count; iBtn++)
                {
                    if (hsIndex >= maxHotSpots)
                    {
                        break;
                    }
                    GridHotSpot hotSpot = new GridHotSpot(toPaint, xoffset, rowOffset + 2, buttonSize, buttonSize);
                    hotSpot.Button = ds.Info.RowButtons[iBtn];
                    hotSpot.Row = iRow;
                    // Column -1 with a null ColInfo marks a button spot, and Button holds the
                    // button that was hit.
                    hotSpot.Column = -1;
                    hotSpot.ColInfo = null;
                    cellHotSpots[hsIndex++] = hotSpot;
                    xoffset += buttonSize + 4;
                }
                rowOffset += rowHeight;
                // The loop stops after the row that reaches the panel's bottom, so a partly
                // visible last row still gets spots.
                if (rowOffset >= toPaint.Height)
                {
                    break;
                }
            }

            // Header rows fill the bottom headerRowsHeight pixels of the header panel, under the
            // column captions.
            rowOffset = headerPanel2.Height - headerRowsHeight;
            // hrCellHotSpots is filled from 0, independent of the column-header array.
            hsIndex = 0;
            for (int iRow = 0; iRow < ds.HeaderRows.Count; iRow++)
            {
                if (hsIndex >= 1000)
                    break;
                // A header row's Height is a count of default rows. Example: Height 2 with
                // defRowHeight 20 gives 40 px.
                int heightToDraw = ds.HeaderRows[iRow].Height * defRowHeight;
                colOffset = 0;
                for (int iCol = 0; iCol < FixedColCount; iCol++)
                {
                    if (hsIndex >= 1000)
                    {
                        break;
                    }
                    if (!endColumns[iCol].IsVisible)
                    {
                        continue;
                    }
                    int widthToDraw = endColumns[iCol].Rectangle.Width;
                    GridHotSpot hotSpot = new GridHotSpot(headerPanel1, colOffset, rowOffset, widthToDraw, heightToDraw);
                    hotSpot.Row = iRow;
                    hotSpot.Column = iCol;
                    hotSpot.ColInfo = endColumns[iCol];
                    hrCellHotSpots[hsIndex++] = hotSpot;
                    colOffset += widthToDraw;
                }
                colOffset = 0;
                for (int iCol = xScroll + FixedColCount; iCol < ColCount; iCol++)
                {
                    if (hsIndex >= 1000)
                    {
                        break;
                    }
                    if (!endColumns[iCol].IsVisible)
                    {
                        continue;
                    }
                    int widthToDraw = endColumns[iCol].Rectangle.Width;
                    GridHotSpot hotSpot = new GridHotSpot(headerPanel2, colOffset, rowOffset, widthToDraw, heightToDraw);
                    hotSpot.Row = iRow;
                    hotSpot.Column = iCol;
                    hotSpot.ColInfo = endColumns[iCol];
                    hrCellHotSpots[hsIndex++] = hotSpot;
                    colOffset += widthToDraw;
                }
                // Header-row buttons follow directly after the last scrollable column's right edge
                // plus 6 px, while data-row buttons are measured from the panel's right side.
                int xoffset = colOffset + 4 + 2;
                for (int iBtn = 0; iBtn < ds.Info.HeaderRowButtons.Count; iBtn++)
                {
                    if (hsIndex >= 1000)
                    {
                        break;
                    }
                    GridHotSpot hotSpot = new GridHotSpot(headerPanel2, xoffset, rowOffset + 2, buttonSize, buttonSize);
                    hotSpot.Button = ds.Info.HeaderRowButtons[iBtn];
                    hotSpot.Row = iRow;
                    hotSpot.Column = -1;
                    hotSpot.ColInfo = null;
                    hrCellHotSpots[hsIndex++] = hotSpot;
                    xoffset += buttonSize + 4;
                }

                rowOffset += heightToDraw;
            }
        }
        /// <summary>
        /// Paints the scrollable column captions, shifted left by the width of the scrolled-off
        /// columns, then the separator line and the header rows.
        /// </summary>
        private void OnPaintDataHeader(object sender, PaintEventArgs e)
        {
            if (this.bInit)
            {
                return;
            }
            if (ds == null)
            {
                return;
            }
            // Example: FixedColCount 1, xScroll 2 and columns 1 and 2 at 80 and 60 px give
            // horzOffset 140, so captions move 140 px left.
            int horzOffset = 0;
            for (int x = FixedColCount; x < xScroll + FixedColCount; x++)
            {
                horzOffset += GetColWidth(x);
            }
            AlfaDataSetColInfoArray toDraw = new AlfaDataSetColInfoArray();
            //get list of 1st level columns
            for (int x = FixedColCount; x < endColumns.Count; x++)
            {
                // Each end column is walked up its Parent chain to its root. IndexOfObject keeps a
                // root shared by several end columns from being added twice, so roots stay in
                // order of first appearance.
                AlfaDataSetColInfo c = endColumns[x];
                while (c != null)
                {
                    if (c.Parent == null)
                    {
                        //add c to list at 1st level
                        if (toDraw.IndexOfObject(c) != -1)
                        {
                            break;
                        }
                        toDraw.Add(c);
                        break;
                    }
                    c = c.Parent;
                }
            }
            // xoffset starts at 0 and also counts scrolled-off roots, because PaintDataHeader
            // subtracts horzOffset itself.
            int xoffset = 0;
            int yoffset = 0;
            for (int x = 0; x < toDraw.Count; x++)
            {
                this.PaintDataHeader(e, toDraw[x], xoffset, yoffset, horzOffset);
                xoffset += toDraw[x].Rectangle.Width;
            }
            // Vertical separator at the left edge of the row-button column.
            int iLine = headerPanel2.Width - buttonsColWidth;
            e.Graphics.DrawLine(gridPen, iLine, 0, iLine, headerPanel2.Height);
            // Header rows use the same horzOffset so they line up with the captions above.
            PaintHeaderRows(e, horzOffset);
        }

        /// <summary>
        /// Draws one caption cell and then, recursively, its child columns on the level beneath it,
        /// with x given in unscrolled coordinates.
        /// </summary>
        private void PaintDataHeader(PaintEventArgs e, AlfaDataSetColInfo aColInfo, 
            int x, int y, int aScrollOffset)
        {
            // A column with no children is an end column and is drawn as a leaf.
            if (aColInfo.Columns == null || aColInfo.Columns.Count == 0)
            {
                Rectangle rc = new Rectangle(x, y, aColInfo.Rectangle.Width, aColInfo.Rectangle.Height);
                rc.Offset(-aScrollOffset, 0);
                // A leaf stores RunTimeRectangle before the clip test, so it is updated even when
                // it is not drawn.
                aColInfo.RunTimeRectangle = rc;
                if (rc.Right < e.ClipRectangle.Left || rc.Left > e.ClipRectangle.Right)
                {
                    return;
                }
                DrawHeaderCell(e, aColInfo, rc, true);
                return;
            }
            Rectangle cellRectangle = new Rectangle(x, y, aColInfo.Rectangle.Width,
                aColInfo.Rectangle.Height);
            cellRectangle.Offset(-aScrollOffset, 0);
            // A group is clip-tested before storing RunTimeRectangle. Its children are laid out
            // from its own x, so when it is skipped its whole subtree keeps earlier
            // RunTimeRectangle values.
            if (cellRectangle.Right < e.ClipRectangle.Left || cellRectangle.Left > e.ClipRectangle.Right)
            {
                return;
            }
            aColInfo.RunTimeRectangle = cellRectangle;
            this.DrawHeaderCell(e, aColInfo, cellRectangle, false);
            // Children sit side by side from the parent's left edge, one level down at y plus the
            // parent's height. The unshifted x is passed on so the scroll offset is subtracted
            // only once per cell.
            int xoffset = x;
            for (int i = 0; i < aColInfo.Columns.Count; i++)
            {
                this.PaintDataHeader(e, aColInfo.Columns[i], xoffset, y + aColInfo.Rectangle.Height, aScrollOffset);
                xoffset += aColInfo.Columns[i].Rectangle.Width;
            }
        }
        /// <summary>
        /// Fills the caption background, draws border lines by grid style, writes the caption
        /// horizontally or rotated, and adds the sort arrow on the sorted end column.
        /// </summary>
        protected virtual void DrawHeaderCell(PaintEventArgs e, AlfaDataSetColInfo aColInfo, Rectangle aCellRect, 
                    bool bEndCol)
        {
            if (this.bInit)
            {
                return;
            }

            if (aColInfo.Rectangle.Width == 0)
            {
                return;
            }
            Font aFont = aColInfo.CaptionFont;
            String sColName = "";
            // The data-set column name is looked up only for end columns with a caption font. If
            // the lookup throws, "???" remains and the error is logged, and the name is used only
            // to match the sort column.
            if (bEndCol)
            {
                if (aColInfo.CaptionFont != null)
                {
                    sColName = "???";
                    try
                    {
                        sColName = ds.Columns[aColInfo.ColIndex];
                    }
                    catch (Exception oEx)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Data, oEx.Message, oEx);
                    }
                }
            }

            SolidBrush brush = new SolidBrush(aColInfo.BgColor);
            e.Graphics.FillRectangle(brush, aCellRect);
            // Group cells lose one pixel of height, so their bottom line at Bottom - 1 is drawn
            // one pixel higher.
            if (aColInfo.Columns != null && aColInfo.Columns.Count > 0)
            {
                aCellRect.Height = aCellRect.Height - 1;
            }
            brush.Dispose();
            // Border style draws the left and bottom lines, Column draws only the bottom line, and
            // other styles draw none.
            if (gridStyle == DataSetGridStyle.Border || gridStyle == DataSetGridStyle.Column)
            {
                Pen gridPen = new Pen(AlfaGuiScheme.CurrentScheme.DSHeaderGridColor);
                if (gridStyle == DataSetGridStyle.Border)
                {
                    e.Graphics.DrawLine(gridPen, aCellRect.Left, aCellRect.Bottom, aCellRect.Left, 
                        aCellRect.Top);
                }
                e.Graphics.DrawLine(gridPen, aCellRect.Left, aCellRect.Bottom - 1,
                    aCellRect.Right, aCellRect.Bottom - 1); 
                gridPen.Dispose();
            }

            // The shared stringFormat is set back to centered on every call. The rotated branch
            // works on a copy, so its changes stay local.
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            Rectangle tr = new Rectangle(0, 0, aCellRect.Width, aCellRect.Height);
            // For rotated captions the origin moves to the cell's bottom-right and turns 180°, so
            // the rectangle at (0,0) covers the cell and vertical text reads bottom to top.
            // Inflate(0,-4) keeps 4 px clear at each end.
            if (aColInfo.CaptionOrientation == TextOrientation.RightToLeft || 
                aColInfo.CaptionOrientation == TextOrientation.RotatedByAngle270)
            {
                e.Graphics.TranslateTransform(aCellRect.Right, aCellRect.Bottom);
                e.Graphics.RotateTransform(180);
                StringFormat aFormat = new StringFormat(stringFormat);
                aFormat.FormatFlags = StringFormatFlags.DirectionVertical;
                aFormat.Alignment = StringAlignment.Near;
                tr.Inflate(0, -4);
                e.Graphics.DrawString(aColInfo.ShowName, aFont, textBrush, tr, aFormat);
                aFormat.Dispose();
            }
            else
            {
                // Horizontal captions are drawn at the cell's position, shrunk 1 px per side.
                // EndEllipsis cuts long text with an ellipsis and NoPrefix shows '&' literally.
                tr.X = aCellRect.X;
                tr.Y = aCellRect.Y;
                tr.Inflate(-1, -1);
                flags |= TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
                TextRenderer.DrawText(e.Graphics, aColInfo.ShowName, aFont, tr, textBrush.Color, flags);
                
            }
            // Clears the rotation before the sort image is drawn, and it also clears any transform
            // the Graphics already had.
            e.Graphics.ResetTransform();

            // Images[0] marks ascending order and Images[1] any other order.
            if (bEndCol && ds.CurrentSortColumn == sColName)
            {
                Image img = sortImageList.Images[1];
                if (ds.SortOrder == SqlSortOrder.Ascending)
                {
                    img = sortImageList.Images[0];
                }
                RectangleF rcImgRect = new RectangleF(0, 0, img.Width, img.Height);
                // Integer division centers the arrow. Example: Left 100, width 81, image 16 gives
                // 100 + 40 - 8 = 132, drawn 2 px below the top.
                float x1 = aCellRect.Left + aCellRect.Width / 2 - img.Width / 2;
                e.Graphics.DrawImage(img, x1,
                    aCellRect.Top + 2, rcImgRect, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Draws the header rows' cells, hint icons, focus mark, buttons and grid lines for the
        /// columns within the clip rectangle.
        /// </summary>
        private void PaintHeaderRows(PaintEventArgs e, int aHorzScroll)
        {
            if (headerRowsHeight == 0)
            {
                return;
            }
            // Header rows take the bottom headerRowsHeight pixels of headerPanel2.
            int top = headerPanel2.Height - headerRowsHeight;
            // -1 means no column lies at the clip's left edge, so nothing is drawn.
            int firstCol = GetStartCol(headerPanel2, e.ClipRectangle.Left);
            if (firstCol == -1)
            {
                return;
            }
            int lastCol = GetEndCol(firstCol, e.ClipRectangle.Right);
            // fromX and toX bound the drawn columns in pixels for the grid lines below.
            int fromX = GetColOffset(firstCol);
            int toX = GetColOffset(lastCol) + GetColWidth(lastCol);
            int yOffset = top;
            int xOffset = fromX;
            for (int iRow = 0; iRow < ds.HeaderRows.Count; iRow++)
            {
                AlfaDataSetRow aRow = ds.HeaderRows[iRow];
                int height = aRow.Height * defRowHeight;
                xOffset = fromX;
                for (int iCol = firstCol; iCol <= lastCol; iCol++)
                {
                    AlfaDataSetCellInfo cellInfo = GetHeaderRowCellInfo(aRow, iCol);
                    int wDraw = GetCellDrawWidth(iCol, cellInfo);
                    Rectangle rc = new Rectangle(xOffset, yOffset, wDraw, height);
                    DrawDataCell(e, cellInfo, rc, aRow, iCol);
                    if (cellInfo.HintType != AlfaDataSetCellHintType.Regular)
                    {
                        DrawHintIcon(e, cellInfo, rc, iRow, iCol);
                    }
                    // The header row index is compared with focusCell.Y, the same field the
                    // data-row painting checks.
                    if (iRow == focusCell.Y && iCol == focusCell.X)
                    {
                        DrawFocusCell(e, rc);
                    }
                    xOffset += wDraw;
                    if (cellInfo.ColSpan > 1)
                    {
                        // A spanning cell moves the column index by ColSpan - 1 on top of the loop's
                        // own increment, so the next column drawn is the one after the span.
                        iCol += cellInfo.ColSpan - 1;
                    }
                }
                // The buttons cell begins where the last drawn cell ended.
                if (ds.Info.HeaderRowButtons.Count != 0)
                {
                    var rc = new Rectangle(xOffset, yOffset, buttonsColWidth, height);
                    DrawButtonsCell(e.Graphics, rc, ds.Info.HeaderRowButtons);
                }
                yOffset += height;
            }
            // Grid lines are drawn after all cells so they lie on top; each horizontal line is on
            // the last pixel row of its header row.
            yOffset = top;
            for (int iRow = 0; iRow < ds.HeaderRows.Count; iRow++)
            {
                int height = ds.HeaderRows[iRow].Height * defRowHeight;
                e.Graphics.DrawLine(gridPen, fromX, yOffset + height - 1, toX, yOffset + height - 1);
                yOffset += height;
            }
            xOffset = fromX;
            // The left edge is drawn once for the first column, then a line at each column's right
            // edge from GetColWidth, regardless of any cell spans.
            for (int iCol = firstCol; iCol <= lastCol; iCol++)
            {
                if (iCol == firstCol)
                {
                    e.Graphics.DrawLine(gridPen, xOffset, top, xOffset, top + headerRowsHeight);
                }
                xOffset += GetColWidth(iCol);
                e.Graphics.DrawLine(gridPen, xOffset, top, xOffset, top + headerRowsHeight);
            }
        }
        /// <summary>
        /// Paints the data cells within the clip rectangle of whichever panel raised the event,
        /// then the buttons and grid lines.
        /// </summary>
        private void OnPaintData(object sender, PaintEventArgs e)
        {
            if (this.bInit)
            {
                return;
            }
            // The sending panel is passed to GetStartCol, so one handler serves any data panel.
            Panel toPaint = (Panel)sender;
            if (RowCount == 0 || ColCount == 0)
            {
                return;
            }
            // -1 means no row starts within the clip, so nothing is drawn.
            int firstRow = GetStartRow(e.ClipRectangle.Top);
            if (firstRow == -1)
            {
                return;
            }
            int lastRow = GetEndRow(firstRow, e.ClipRectangle.Bottom);

            int firstCol = GetStartCol(toPaint, e.ClipRectangle.Left);
            if (firstCol == -1)
            {
                return;
            }
            int lastCol = GetEndCol(firstCol, e.ClipRectangle.Right);

            // Pixel bounds of the visible block, passed to DrawGrid as rc1.
            int fromY = GetRowOffset(firstRow);
            int toY = GetRowOffset(lastRow) + GetRowHeight(lastRow);
            int fromX = GetColOffset(firstCol);
            int toX = GetColOffset(lastCol) + GetColWidth(lastCol);

            // Given in cell units: the inclusive columns 2..5 become X 2 and Width 3, and rows are
            // handled the same way.
            Rectangle selected = new Rectangle(firstCol, firstRow, lastCol - firstCol,
                lastRow - firstRow);

            Rectangle rc1 = new Rectangle(fromX, fromY, toX - fromX, toY - fromY);

            int yOffset = fromY;
            for (int iRow = firstRow; iRow <= lastRow; iRow++)
            {
                AlfaDataSetRow aRow = ds[iRow];
                int rowHeight = GetRowHeight(iRow);
                int xOffset = fromX;
                for (int iCol = firstCol; iCol <= lastCol; iCol++)
                {
                    AlfaDataSetCellInfo cellInfo = GetCellInfo(iRow, iCol);
                    int wDraw = GetCellDrawWidth(iCol, cellInfo);
                    Rectangle rc = new Rectangle(xOffset, yOffset, wDraw, rowHeight);
                    DrawDataCell(e, cellInfo, rc, aRow, iCol);
                    if (cellInfo.HintType != AlfaDataSetCellHintType.Regular)
                    {
                        DrawHintIcon(e, cellInfo, rc, iRow, iCol);
                    }
                    if (iRow == focusCell.Y && iCol == focusCell.X)
                    {
                        DrawFocusCell(e, rc);
                    }
                    xOffset += wDraw;
                    if (cellInfo.ColSpan > 1)
                    {
                        // Example: a cell at column 2 with ColSpan 3 sets iCol to 4, and the loop
                        // increment makes it 5, so columns 3 and 4 are not drawn on their own.
                        iCol += cellInfo.ColSpan - 1;
                    }
                }
                // The buttons cell is drawn after the last column of every row when any row
                // buttons are defined.
                if (ds.Info.RowButtons.Count != 0)
                {
                    var rc = new Rectangle(xOffset, yOffset, buttonsColWidth, rowHeight);
                    DrawButtonsCell(e.Graphics, rc, ds.Info.RowButtons);
                }
                
                yOffset += rowHeight;
            }
            // DrawGrid runs after all cells so its lines lie over the cell backgrounds.
            DrawGrid(e, selected, rc1);
        }
        /// <summary>
        /// Draws the hint marker for a cell; it returns early when there is no hint text, during
        /// init or when the cell has no width.
        /// </summary>
        protected virtual void DrawHintIcon(PaintEventArgs e, AlfaDataSetCellInfo aCellInfo, Rectangle aCellRect, int iRow, int iCol)
        {
            if (string.IsNullOrEmpty(aCellInfo.Hint))
            {
                return;
            }
            if (this.bInit)
            {
                return;
            }

            if (aCellRect.Width == 0)
            {
                return;
            }
            try
            {
                // Only Error hints with a loaded bitmap draw anything here, and other hint types
                // leave the cell unmarked.
                if(aCellInfo.HintType==AlfaDataSetCellHintType.Error && errorHintBmp!=null)
                {
                    Image img = errorHintBmp;
                    // The bitmap keeps its natural size and is inset 2 px from the cell's top-left
                    // corner.
                    Rectangle imgRec = new Rectangle(aCellRect.X+2, aCellRect.Y + 2, img.Width, img.Height);
                    DrawImage(e.Graphics, imgRec, errorHintBmp, true);
                }
                
            }
            catch (Exception oEx)
            {
                // The error is logged at debug level and not rethrown, so painting goes on for the
                // remaining cells.
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Data, oEx.Message, oEx);
            }
        }
    }
}
