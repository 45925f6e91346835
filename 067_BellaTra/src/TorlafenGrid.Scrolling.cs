/*
 * Paints the grid's row-number and tree column (the "admin" panels), its grid lines and the resize
 * feedback lines, and handles vertical and horizontal scrolling and mouse movement over the grid
 * panels. Single-step scrolls move the existing pixels with ScrollWindow by exactly one row height
 * or column width, so only the uncovered strip is repainted. Larger jumps invalidate whole panels
 * instead. yScroll and xScroll are the first visible row and first visible scrolling column,
 * shared by the scroll handlers, the wheel handler and the paint code. Mouse moves pick cursors
 * and tooltips from GetHit and drive the reversible resize lines, row hover highlighting and drag
 * start.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using MibeNor;
using AlfaWin;

#pragma warning disable 1591

namespace BellaTra
{
    public partial class AlfaGrid : UserControl
    {
        /// <summary>
        /// Fills the admin header area above the header rows and draws a line under each header
        /// row. For tree datasets it also draws one numbered box per tree level, labelled 1, 2, 3
        /// and so on from the left. Does nothing while bInit is set.
        /// </summary>
        protected virtual void OnPaintAdminHeader(object sender, PaintEventArgs e)
        {
            if (bInit)
            {
                return;
            }
            // Only the part above the header rows is filled. The header rows occupy the bottom
            // headerRowsHeight pixels of the panel.
            Rectangle rcBack = new(0, 0, adminHeaderPanel.Width, adminHeaderPanel.Height - headerRowsHeight);

            SolidBrush br = new(AlfaGuiScheme.CurrentScheme.DSHeaderBackColor2);
            e.Graphics.FillRectangle(br, rcBack);
            br.Dispose();

            Pen gridPen = new(Color.FromArgb(109, 127, 139));

            if (gridStyle != DataSetGridStyle.None)
            {
                gridPen.Color = AlfaGuiScheme.CurrentScheme.DSHeaderGridColor;
                e.Graphics.DrawLine(gridPen, rcBack.Left, rcBack.Bottom - 1, rcBack.Right, rcBack.Bottom - 1);
            }

            // Each header row is Height units of defRowHeight pixels tall, so a separator lands at
            // the running bottom minus one. With defRowHeight 18 and heights 1 and 2, lines are
            // drawn 17 and 71 pixels below rcBack.Bottom.
            if (ds != null && headerRowsHeight > 0)
            {
                gridPen.Color = AlfaGuiScheme.CurrentScheme.DSHeaderGridColor;
                int yStart = rcBack.Bottom;
                for (int iHr = 0; iHr < ds.HeaderRows.Count; iHr++)
                {
                    int currentHeight = ds.HeaderRows[iHr].Height * defRowHeight;

                    e.Graphics.DrawLine(gridPen, rcBack.Left, yStart + currentHeight - 1, rcBack.Right, yStart + currentHeight - 1);

                    yStart += currentHeight;
                }
            }

            // The level boxes are only meaningful for a tree with level info. Otherwise the pen is
            // released here, because the normal disposal at the end is skipped.
            if (ds == null || !ds.IsTree || ds.Info == null)
            {
                gridPen.Dispose();
                return;
            }

            int treeLevel = ds.Info.TreeLevel;
            // Boxes are two pixels smaller than treeBoxSize and sit 4 pixels above the header-row
            // area. Each next box starts s.Width + 2 to the right, so with treeBoxSize 12 the
            // boxes are 10 wide at treeBoxOffset, +12, +24.
            Size s = new(treeBoxSize.Width - 2, treeBoxSize.Height - 2);
            int boxLeft = treeBoxOffset;
            int boxRight = boxLeft + s.Width;
            int boxTop = adminHeaderPanel.Height - headerRowsHeight - s.Height - 4;
            int boxBottom = boxTop + s.Height;

            br = new SolidBrush(Color.LightGray);
            gridPen.Color = AlfaGuiScheme.CurrentScheme.DSTreeColor;
            for (int level = 0; level < treeLevel; level++)
            {
                rcBack = new Rectangle(boxLeft, boxTop, boxRight - boxLeft, boxBottom - boxTop);
                br.Color = AlfaGuiScheme.CurrentScheme.DSBackAlterColor1;
                e.Graphics.FillRectangle(br, rcBack);
                e.Graphics.DrawRectangle(gridPen, rcBack);

                string text = (level + 1).ToString();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                br.Color = AlfaGuiScheme.CurrentScheme.DSTreeColor;

                TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis;
                TextRenderer.DrawText(e.Graphics, text, treeFont, rcBack, AlfaGuiScheme.CurrentScheme.DSForeColor,
                    flags);
                boxLeft += s.Width + 2;
                boxRight = boxLeft + s.Width;
            }
            br.Dispose();
            gridPen.Dispose();
        }

        /// <summary>
        /// Repaints only the rows that intersect the clip rectangle. GetStartRow returns -1 when no
        /// row lies under the clip top, and then nothing is drawn.
        /// </summary>
        private void OnPaintAdminData(object sender, PaintEventArgs e)
        {
            if (bInit)
            {
                return;
            }
            int startRow = GetStartRow(e.ClipRectangle.Top);
            if (startRow == -1)
            {
                return;
            }

            int endRow = GetEndRow(startRow, e.ClipRectangle.Bottom);
            // GetRowOffset gives the pixel top of startRow within the panel. Adding each row's
            // height keeps the following rows contiguous even when their heights differ.
            int yStart = GetRowOffset(startRow);

            for (int iRow = startRow; iRow <= endRow; iRow++)
            {
                int currentHeight = GetRowHeight(iRow);

                Rectangle rcCell = new(0, yStart, adminPanel.Width, currentHeight);

                AlfaDataSetCellInfo cellInfo = GetCellInfo(iRow, -1);
                DrawAdminCell(e, cellInfo, rcCell, iRow);

                yStart += currentHeight;
            }
        }

        /// <summary>
        /// Draws one cell of the admin column. Without a tree it shows the 1-based row number; with
        /// a tree it draws the grid line and hands over to DrawTree. Derived classes can override
        /// it to change this cell.
        /// </summary>
        protected virtual void DrawAdminCell(PaintEventArgs e, AlfaDataSetCellInfo aCellInfo, Rectangle aCellRect, int iRow)
        {
            if (bInit)
            {
                return;
            }

            Brush b = null;
            int yStart = aCellRect.Top;
            int yEnd = aCellRect.Bottom;

            bool bAlSelected = false;
            
                b = new SolidBrush(aCellInfo.BgColor);

            // The top pixel of a row is left unfilled when the row above may have drawn its bottom
            // grid line there, so that line survives. Rows drawn flush are the first row, any row
            // when there are no grid lines, and odd rows in Light style, whose preceding even row
            // draws no bottom line.
            if (yStart == 0 || gridStyle == DataSetGridStyle.None ||
                (gridStyle == DataSetGridStyle.Light && (iRow % 2 != 0)) || bAlSelected)
            {
                e.Graphics.FillRectangle(b, aCellRect.Left, yStart, aCellRect.Width, aCellRect.Height);
            }
            else
            {
                e.Graphics.FillRectangle(b, aCellRect.Left, yStart + 1, aCellRect.Width, aCellRect.Height - 1);
            }
            b.Dispose();

            if (!bShowTree)
            {
                // The number is inset 4 pixels horizontally and 2 vertically, then right-aligned
                // and vertically centred with TextRenderer. Row index 0 shows as "1".
                aCellRect.Inflate(-4, -2);
                
                    string strRow = (iRow + 1).ToString();
                    stringFormat.Alignment = StringAlignment.Far;
                    stringFormat.LineAlignment = StringAlignment.Near;

                    TextFormatFlags flags = TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis;
                    TextRenderer.DrawText(e.Graphics, strRow, aCellInfo.Font, aCellRect, aCellInfo.FgColor, flags);

                    // Full style draws a bottom line under every row; Light style draws it only
                    // under odd rows. This is the same rule DrawGrid uses for the data panels, so
                    // lines continue across both.
                    if (gridStyle == DataSetGridStyle.Full)
                    {
                        e.Graphics.DrawLine(gridPen, 0, yEnd, adminPanel.Width, yEnd);
                    }
                    else if ((gridStyle == DataSetGridStyle.Light &&
                              (iRow % 2 != 0)) || bAlSelected)
                    {
                        e.Graphics.DrawLine(gridPen, 0, yEnd, adminPanel.Width, yEnd);
                    }

                    return;
                
            }

            if (gridStyle == DataSetGridStyle.Full)
            {
                e.Graphics.DrawLine(gridPen, 0, yEnd, adminPanel.Width, yEnd);
            }
            else if ((gridStyle == DataSetGridStyle.Light &&
                      (iRow % 2 != 0)) || bAlSelected)
            {
                e.Graphics.DrawLine(gridPen, 0, yEnd, adminPanel.Width, yEnd);
            }
            // In tree mode the grid line is drawn before the tree graphics, so the connector lines
            // are painted on top of it.
            DrawTree(e, yStart, yEnd, iRow);
        }

        /// <summary>
        /// Draws the tree graphics for one row: the expand or collapse box if the row has children,
        /// a dot before leaf rows, and one connector line for each ancestor level. It reads the row
        /// at iRow and the next row's level from ds.
        /// </summary>
        private void DrawTree(PaintEventArgs e, int yStart, int yEnd, int iRow)
        {
            if (bInit)
            {
                return;
            }

            Pen gridPen = new(AlfaGuiScheme.CurrentScheme.DSForeColor);

            AlfaDataSetRow r = ds[iRow];
            if (r.HasChildren)
            {
                // The box is indented one treeBoxSize.Width per level and centred vertically,
                // shifted one pixel down. For a 20-pixel row and a 9-pixel box, iTop is yStart +
                // (20 - 9) / 2 + 1 = yStart + 6.
                int iLeft = (r.Level * treeBoxSize.Width) + treeBoxOffset;
                int iTop = yStart + ((yEnd - yStart - treeBoxSize.Height) / 2) + 1;
                Rectangle rcExpDown = new Rectangle(iLeft, iTop, treeBoxSize.Width, treeBoxSize.Height);
                if (r.IsExpanded)
                {
                    DrawImage(e.Graphics, rcExpDown, minusBmp, true);
                }
                else
                {
                    DrawImage(e.Graphics, rcExpDown, plusBmp, true);
                }
            }

            int iIndent = treeBoxOffset;
            gridPen.Color = AlfaGuiScheme.CurrentScheme.DSTreeColor;
            // indentBlock is the level of the next row, or -1 for the last row. Levels at or above
            // it end at this row, so they get an elbow instead of a line running through to the
            // bottom.
            int indentBlock = -1;
            if (iRow + 1 < ds.Count)
            {
                indentBlock = ds[iRow + 1].Level;
            }
            SolidBrush brushFill = new SolidBrush(Color.FromArgb(109, 127, 139));
            for (int iLev = 0; iLev < r.Level; iLev++)
            {
                // y is the vertical middle of the row, where elbows turn right and the leaf dot is
                // placed.
                int y = yStart + ((yEnd - yStart) / 2);
                if (iLev == r.Level - 1 && !r.HasChildren)
                {
                    Rectangle rcDot = new Rectangle(iIndent + treeBoxSize.Width + 5, y, 2, 2);
                    e.Graphics.FillRectangle(brushFill, rcDot);
                }

                // Example: a level-2 row followed by a level-1 row. At iLev 0 (0 < 1) the line
                // runs to yEnd; at iLev 1 (1 >= 1) it stops at y and turns 5 pixels right. Lines
                // start 4 pixels above yStart so they meet the previous row's connector.
                if (iLev >= indentBlock)
                {
                    e.Graphics.DrawLine(gridPen, iIndent + 5, yStart - 4, iIndent + 5, y);
                    e.Graphics.DrawLine(gridPen, iIndent + 5, y, iIndent + 10, y);
                }
                else
                {
                    e.Graphics.DrawLine(gridPen, iIndent + 5, yStart - 4, iIndent + 5, yEnd);
                }
                iIndent += treeBoxSize.Width;
            }

            brushFill.Dispose();
            gridPen.Dispose();
        }

        /// <summary>
        /// Draws the count panel's top border and right border, using the gridPen field.
        /// </summary>
        private void OnPaintCountPanel(object sender, PaintEventArgs e)
        {
            if (bInit)
            {
                return;
            }
            e.Graphics.DrawLine(gridPen, 0, 0, countPanel.Width, 0);
            e.Graphics.DrawLine(gridPen, countPanel.Width - 1, 0, countPanel.Width - 1, countPanel.Height);
        }

        /// <summary>
        /// aGridRect holds cell indices: Top and Bottom are the first and last rows, Left and Right
        /// the first and last columns, all inclusive. aPixRect holds the pixel area they occupy.
        /// Draws nothing when the grid style is None.
        /// </summary>
        protected virtual void DrawGrid(PaintEventArgs e, Rectangle aGridRect, Rectangle aPixRect)
        {
            if (gridStyle == DataSetGridStyle.None)
            {
                return;
            }

            int iFirstRow = aGridRect.Top;
            int iLastRow = aGridRect.Bottom;
            int iFirstCol = aGridRect.Left;
            int iLastCol = aGridRect.Right;

            int iLeft = aPixRect.Left;
            int iRight = aPixRect.Right;
            int iTop = aPixRect.Top;
            int iBottom = aPixRect.Bottom;

            // iTop advances by each row's height before drawing, so every line falls on that row's
            // bottom edge. In Light style a line is drawn below odd rows and below selected rows.
            for (int i = iFirstRow; i <= iLastRow; i++)
            {
                iTop += GetRowHeight(i);

                if (gridStyle == DataSetGridStyle.Full)
                {
                    e.Graphics.DrawLine(gridPen, iLeft, iTop, iRight, iTop);
                }
                else if ((gridStyle == DataSetGridStyle.Light && (i % 2 != 0)) || ds[i].IsSelected)
                {
                    e.Graphics.DrawLine(gridPen, iLeft, iTop, iRight, iTop);
                }
            }

            // Vertical lines are drawn only in Full style: one at the left edge of the first
            // column, then one at the right edge of every column, accumulating widths from
            // GetColWidth.
            if (gridStyle == DataSetGridStyle.Full)
            {
                iTop = aPixRect.Top;
                for (int i = iFirstCol; i <= iLastCol; i++)
                {
                    if (i == iFirstCol)
                    {
                        e.Graphics.DrawLine(gridPen, iLeft, iTop, iLeft, iBottom);
                    }
                    iLeft += GetColWidth(i);
                    e.Graphics.DrawLine(gridPen, iLeft, iTop, iLeft, iBottom);
                }
            }
        }

        /// <summary>
        /// Draws the horizontal row-resize guide in screen coordinates as a reversible line, so
        /// drawing it a second time at the same position erases it. It draws across the scrolling
        /// data panel when there are scrolling columns and across the fixed panel when there are
        /// fixed columns.
        /// </summary>
        private void PaintRowResizeLine(object sender, GridHit aHit)
        {
            if (ColCount > FixedColCount)
            {
                Point p1 = new Point(0, aHit.Y);
                Point p2 = new Point(dataPanel2.Width, aHit.Y);
                p1 = dataPanel2.PointToScreen(p1);
                p2 = dataPanel2.PointToScreen(p2);
                ControlPaint.DrawReversibleLine(p1, p2, Color.White);
            }

            if (FixedColCount > 0)
            {
                Point p1 = new Point(aHit.X, aHit.Y);
                Point p2 = new Point(dataPanel1.Width, aHit.Y);
                p1 = dataPanel1.PointToScreen(p1);
                p2 = dataPanel1.PointToScreen(p2);
                ControlPaint.DrawReversibleLine(p1, p2, Color.White);
            }
        }

        /// <summary>
        /// Draws the vertical column-resize guide as a reversible line, from the top of whichever
        /// header panel raised the event down the height of its matching grid panel. Drawing it
        /// again at the same X erases it.
        /// </summary>
        private void PaintColResizeLine(object sender, GridHit aHit)
        {
            if (sender == headerPanel1)
            {
                Point p1 = new Point(aHit.X, 0);
                Point p2 = new Point(aHit.X, gridPanel1.Height);
                p1 = headerPanel1.PointToScreen(p1);
                p2 = headerPanel1.PointToScreen(p2);
                ControlPaint.DrawReversibleLine(p1, p2, Color.White);
            }

            if (sender == headerPanel2)
            {
                Point p1 = new Point(aHit.X, 0);
                Point p2 = new Point(aHit.X, gridPanel2.Height);
                p1 = headerPanel2.PointToScreen(p1);
                p2 = headerPanel2.PointToScreen(p2);
                ControlPaint.DrawReversibleLine(p1, p2, Color.White);
            }
        }

        /// <summary>
        /// Handles vertical scroll bar events. yScroll is the top visible row and is kept within
        /// 0..bottomRow. Single steps shift pixels with ScrollLineVer; page and thumb moves set
        /// yScroll and repaint through ScrollVer. The focus cell follows the new top row, and any
        /// open edit is ended first.
        /// </summary>
        private void OnScrollVer(object sender, ScrollEventArgs e)
        {
            if (IsEditMode)
            {
                EndEdit(1, 0);
            }

            GetDataPanel();

            switch (e.Type)
            {
                case ScrollEventType.SmallDecrement:
                    if (yScroll == 0)
                    {
                        return;
                    }

                    ScrollLineVer(-1);
                    ChangeFocusCellRow(yScroll, true);
                    break;
                case ScrollEventType.SmallIncrement:
                    // At the last scrollable row the bar is pinned to bottomRow so the thumb does
                    // not move past the data.
                    if (yScroll == bottomRow)
                    {
                        e.NewValue = bottomRow;
                        return;
                    }

                    ScrollLineVer(1);
                    e.NewValue = yScroll;
                    ChangeFocusCellRow(yScroll, true);
                    break;
                case ScrollEventType.LargeDecrement:
                    // Page up moves yScroll back by LargeChange rows, clamped at 0. For example, 5
                    // - 10 becomes 0. The panels are then fully invalidated because the jump can
                    // exceed one row.
                    yScroll -= vScrollBar.LargeChange;
                    if (yScroll < 0)
                    {
                        yScroll = 0;
                    }

                    ScrollVer();
                    e.NewValue = yScroll;
                    ChangeFocusCellRow(yScroll, true);
                    break;
                case ScrollEventType.LargeIncrement:
                    // Page down takes the scroll bar's proposed value, capped at bottomRow, and
                    // writes the cap back so thumb and content agree.
                    if (e.NewValue >= bottomRow)
                    {
                        yScroll = bottomRow;
                        e.NewValue = bottomRow;
                    }
                    else
                    {
                        yScroll = e.NewValue;
                    }

                    ScrollVer();
                    ChangeFocusCellRow(yScroll, true);
                    break;
                // Other event types, such as ThumbTrack and EndScroll, do not match any case; only
                // InitHotSpots runs for them.
                case ScrollEventType.ThumbPosition:
                    yScroll = Math.Min(e.NewValue, bottomRow);
                    if (yScroll == bottomRow)
                    {
                        e.NewValue = bottomRow;
                    }

                    ScrollVer();
                    ChangeFocusCellRow(yScroll, true);
                    break;
            }
            // Hot spots depend on which rows are visible, so they are rebuilt after every scroll
            // event.
            InitHotSpots();
        }

        /// <summary>
        /// Scrolls exactly one row per wheel message, whatever the size of Delta. Positive Delta
        /// scrolls toward the top. Nothing happens when the vertical bar is disabled or already at
        /// either end.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (IsEditMode)
            {
                EndEdit(1, 0);
            }

            if (e.Delta == 0)
            {
                return;
            }

            if (!vScrollBar.Enabled)
            {
                return;
            }

            if (e.Delta > 0)
            {
                if (yScroll == 0)
                {
                    return;
                }
                ScrollLineVer(-1);
                // Setting Value moves the thumb to match yScroll; in WinForms this raises
                // ValueChanged, not Scroll, so OnScrollVer does not run again.
                vScrollBar.Value = yScroll;
            }
            else
            {
                if (yScroll >= bottomRow)
                {
                    return;
                }
                ScrollLineVer(1);
                vScrollBar.Value = yScroll;
            }

            InitHotSpots();
        }

        /// <summary>
        /// Handles horizontal scroll bar events. xScroll counts scrolling columns past the fixed
        /// ones, in the range 0..cols-1. Line and page events both move a single column.
        /// </summary>
        private void OnScrollHor(object sender, ScrollEventArgs e)
        {
            if (IsEditMode)
            {
                EndEdit(1, 0);
            }

            GetDataPanel();

            int cols = ColCount - FixedColCount;

            switch (e.Type)
            {
                case ScrollEventType.SmallDecrement:
                case ScrollEventType.LargeDecrement:
                    if (xScroll == 0)
                    {
                        return;
                    }

                    ScrollLineHor(-1);
                    if (xScroll == 0)
                    {
                        e.NewValue = 0;
                    }
                    break;
                case ScrollEventType.SmallIncrement:
                case ScrollEventType.LargeIncrement:
                    // Scrolling right stops once the last scrolling column is the first visible
                    // one. When that position is reached, the bar is forced to Maximum so the
                    // thumb sits at the end.
                    if (xScroll + 1 == cols)
                    {
                        return;
                    }

                    ScrollLineHor(1);
                    if (xScroll == cols - 1)
                    {
                        e.NewValue = hScrollBar.Maximum;
                    }
                    break;
                case ScrollEventType.ThumbPosition:
                    // A thumb drop jumps directly to the column index, capped at cols - 1, and
                    // repaints the scrolling panels in full.
                    xScroll = Math.Min(e.NewValue, cols - 1);
                    ScrollHor();
                    if (xScroll == cols - 1)
                    {
                        e.NewValue = hScrollBar.Maximum;
                    }
                    break;
            }
            InitHotSpots();
        }

        /// <summary>
        /// Moves yScroll by one row and shifts the visible pixels of each visible data panel and
        /// the admin data panel by that row's height. ScrollWindow invalidates the uncovered strip,
        /// and the next paint fills it.
        /// </summary>
        private void ScrollLineVer(int direction)
        {
            int Amount = 0;
            if (direction == -1)
            {
                if (yScroll == 0)
                {
                    return;
                }
                yScroll--;
                // Scrolling up uses the height of the row that comes into view. Scrolling down
                // uses the height of the row that leaves, before yScroll is incremented. From
                // yScroll 5 going down, content moves up by row 5's height and yScroll becomes 6.
                Amount = GetRowHeight(yScroll);
            }
            else
            {
                // The downward limit here is vScrollBar.Maximum, while the scroll handlers check
                // bottomRow before calling.
                if (yScroll == vScrollBar.Maximum)
                {
                    return;
                }
                Amount = -GetRowHeight(yScroll);
                yScroll++;
            }

            if (dataPanel1.Visible)
            {
                RECT rect = new RECT(0, 0, dataPanel1.Width, dataPanel1.Height);
                RECT fixedRect = new RECT(0, 0, dataPanel1.Width, dataPanel1.Height);
                AlfaWin32.ScrollWindow(dataPanel1.Handle, 0, Amount, ref rect, ref fixedRect);
            }

            if (dataPanel2.Visible)
            {
                RECT rect = new RECT(0, 0, dataPanel2.Width, dataPanel2.Height);
                RECT fixedRect = new RECT(0, 0, dataPanel2.Width, dataPanel2.Height);
                AlfaWin32.ScrollWindow(dataPanel2.Handle, 0, Amount, ref rect, ref fixedRect);
            }

            // The check is on adminPanel's visibility, but the pixels scrolled are those of
            // adminDataPanel.
            if (adminPanel.Visible)
            {
                RECT rect = new RECT(0, 0, adminDataPanel.Width, adminDataPanel.Height);
                RECT fixedRect = new RECT(0, 0, adminDataPanel.Width, adminDataPanel.Height);
                AlfaWin32.ScrollWindow(adminDataPanel.Handle, 0, Amount, ref rect, ref fixedRect);
            }
        }

        /// <summary>
        /// Invalidates every visible vertically scrolling panel so it repaints from the current
        /// yScroll. Used when the top row has moved by more than a single row.
        /// </summary>
        public void ScrollVer()
        {
            if (dataPanel1.Visible)
            {
                dataPanel1.Invalidate();
            }

            if (dataPanel2.Visible)
            {
                dataPanel2.Invalidate();
            }

            if (adminDataPanel.Visible)
            {
                adminDataPanel.Invalidate();
            }
        }

        /// <summary>
        /// Moves xScroll by one column and shifts the scrolling data panel and its header
        /// horizontally by that column's width. Fixed columns are not moved. Callers check the
        /// bounds first, because no limit is tested here.
        /// </summary>
        private void ScrollLineHor(int direction)
        {
            int amount = 0;
            if (direction == -1)
            {
                xScroll--;
                // Column widths are indexed over all columns, so FixedColCount is added to reach
                // the absolute column index. Going left uses the column coming into view; going
                // right uses the column leaving.
                amount = GetColWidth(xScroll + FixedColCount);
            }
            else
            {
                amount = -GetColWidth(xScroll + FixedColCount);
                xScroll++;
            }

            if (dataPanel2.Visible)
            {
                RECT rect = new RECT(0, 0, dataPanel2.Width, dataPanel2.Height);
                RECT fixedRect = new RECT(0, 0, dataPanel2.Width, dataPanel2.Height);
                AlfaWin32.ScrollWindow(dataPanel2.Handle, amount, 0, ref rect, ref fixedRect);
            }

            // The header is shifted by the same amount so headings stay aligned with their data. A
            // zero-width header is skipped.
            if (headerPanel2.Visible && headerPanel2.Width > 0)
            {
                RECT rect = new RECT(0, 0, headerPanel2.Width, headerPanel2.Height);
                RECT fixedRect = new RECT(0, 0, headerPanel2.Width, headerPanel2.Height);
                AlfaWin32.ScrollWindow(headerPanel2.Handle, amount, 0, ref rect, ref fixedRect);
            }
        }

        /// <summary>
        /// Invalidates the scrolling data panel and its header, for horizontal jumps larger than
        /// one column.
        /// </summary>
        private void ScrollHor()
        {
            if (dataPanel2.Visible)
            {
                dataPanel2.Invalidate();
            }

            if (headerPanel2.Visible)
            {
                headerPanel2.Invalidate();
            }
        }

        /// <summary>
        /// Copies the window's whole area, including the non-client part obtained through
        /// GetWindowDC, into a memory bitmap with BitBlt. It then converts the result to a managed
        /// Bitmap. The old bitmap is selected back before the memory DC is deleted, and the GDI
        /// bitmap is deleted after FromHbitmap has made its managed image.
        /// </summary>
        Image CaptureWindow(IntPtr handle)
        {
            IntPtr hdc = User32.GetWindowDC(handle);
            User32.RECT rect = new User32.RECT();
            User32.GetWindowRect(handle, ref rect);
            int width = rect.right - rect.left;
            int height = rect.bottom - rect.top;
            IntPtr hdcMem = GDI32.CreateCompatibleDC(hdc);
            IntPtr hbmMem = GDI32.CreateCompatibleBitmap(hdc, width, height);
            IntPtr hbmOld = GDI32.SelectObject(hdcMem, hbmMem);
            GDI32.BitBlt(hdcMem, 0, 0, width, height, hdc, 0, 0, GDI32.SRCCOPY);
            GDI32.SelectObject(hdcMem, hbmOld);
            GDI32.DeleteDC(hdcMem);
            User32.ReleaseDC(handle, hdc);
            Bitmap bmpCapture = Image.FromHbitmap(hbmMem);
            GDI32.DeleteObject(hbmMem);
            return bmpCapture;
        }

        /// <summary>
        /// Mouse-move handler shared by the grid panels. It updates any resize guide in progress,
        /// sets the cursor and tooltip from the hit under the pointer, tracks the hovered row and
        /// may start a drag. Moves with the right or middle button held are ignored.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (ds == null)
            {
                return;
            }
            if (e.Button == MouseButtons.Right || e.Button == MouseButtons.Middle)
            {
                return;
            }

            Panel panel = (Panel)sender;

            // curHit is set while a row or column resize is in progress. The guide is drawn once
            // at its old place to erase it (it is reversible), then drawn again at the new mouse
            // coordinate.
            if (curHit != null)
            {
                if (curHit.Position == GridPosition.HorGrid)
                {
                    PaintRowResizeLine(sender, curHit);
                    curHit.Y = e.Y;
                    PaintRowResizeLine(sender, curHit);
                    toolTip.RemoveAll();
                    return;
                }
                else if (curHit.Position == GridPosition.VerGrid)
                {
                    PaintColResizeLine(sender, curHit);
                    curHit.X = e.X;
                    PaintColResizeLine(sender, curHit);
                    toolTip.RemoveAll();
                    return;
                }
            }

            // The base cursor is a hand when the dataset uses inline navigation; the hit tests
            // below then override it.
            if (ds.InlineNavigation)
            {
                panel.Cursor = Cursors.Hand;
            }
            else
            {
                panel.Cursor = Cursors.Default;
            }

            Point p = new Point(e.X, e.Y);
            GridHit hit = GetHit((Panel)sender, p);

            if (hit.Position == GridPosition.None)
            {
                panel.Cursor = Cursors.Default;
                toolTip.RemoveAll();
            }

            // Derived classes receive every hit through this hook. It runs after the no-hit reset
            // and before the position-specific cursor handling.
            OnMouseMove(sender, e, hit);
            if (hit.Position == GridPosition.ColHeader)
            {
                if (hit.ColInfo == null)
                {
                    toolTip.RemoveAll();
                    panel.Cursor = Cursors.Default;
                    return;
                }
                // The tooltip is set only when its text differs from the current one, so the same
                // tip is not applied again on every mouse move over the same header.
                if (hit.ColInfo.Hint != "")
                {
                    if (!toolTip.GetToolTip(panel).Equals(hit.ColInfo.Hint))
                    {
                        toolTip.SetToolTip(panel, hit.ColInfo.Hint);
                    }
                }
                else
                {
                    toolTip.RemoveAll();
                }

                if (IsColSortable(hit.ColInfo))
                {
                    panel.Cursor = Cursors.Hand;
                }
                return;
            }

            if (hit.Position == GridPosition.HorGrid)
            {
                panel.Cursor = Cursors.HSplit;
                toolTip.RemoveAll();
                return;
            }

            if (hit.Position == GridPosition.VerGrid)
            {
                toolTip.RemoveAll();
                panel.Cursor = Cursors.VSplit;
                return;
            }

            if (hit.Position == GridPosition.HeaderRowCell)
            {
                // Editable header-row cells show a hand cursor; read-only ones keep the current
                // cursor.
                if (!GetHeaderRowCellInfo(ds.HeaderRows[hit.Row], hit.Col).ReadOnly)
                {
                    panel.Cursor = Cursors.Hand;
                }
                return;
            }

            if (hit.Position == GridPosition.RowButton || hit.Position == GridPosition.HeaderRowButton)
            {
                // Row and header buttons are expected to be TorlafenButton.
                AlfaButton oLButton = hit.HotSpot.Button as AlfaButton;
                // Enabled buttons get a hand cursor and their Hint as tooltip; disabled buttons
                // clear the tooltip.
                if (oLButton.Enabled)
                {
                    panel.Cursor = Cursors.Hand;
                    if (!toolTip.GetToolTip(panel).Equals(oLButton.Hint))
                    {
                        toolTip.SetToolTip(panel, oLButton.Hint);
                    }
                }
                else
                {
                    toolTip.RemoveAll();
                }

                return;
            }

            if (hit.Position == GridPosition.DataCell)
            {
                AlfaDataSetCellInfo cellInfo = GetCellInfo(hit.Row, hit.Col);
                if (!cellInfo.ReadOnly)
                {
                    panel.Cursor = Cursors.Hand;
                }

                if (cellInfo != null && cellInfo.Hint != "")
                {
                    if (!toolTip.GetToolTip(panel).Equals(cellInfo.Hint))
                    {
                        toolTip.SetToolTip(panel, cellInfo.Hint);
                    }
                }
                else
                {
                    toolTip.RemoveAll();
                }

                // Se la cella contiene un immagine da visualizzare
                // imposta il puntatore a mano
                if (endColumns[hit.Col].SubType == AlfaDataSetColSubType.Picture)
                {
                    // A hand cursor is shown for a picture cell only when its value is defined and
                    // refers to an image that is non-empty, has a positive InstanceId and has a
                    // non-empty Image name. In that case the method returns before hover tracking.
                    AlfaValue cellValue = ds[hit.Row][hit.Col];
                    if (cellValue.Defined())
                    {
                        AlfaRefImage image = ((AlfaRefImageValue)cellValue).Datum;

                        if (!image.IsEmpty && image.InstanceId > 0)
                        {
                            if (image.Image != "")
                            {
                                panel.Cursor = Cursors.Hand;
                                return;
                            }
                        }
                    }
                }

                // rowOverInfo holds the pixel band of the highlighted row. Once the pointer leaves
                // that band, the old row is repainted with Row -1 so its highlight is cleared.
                // Then the info is rebuilt for the row under the pointer and that row is
                // repainted.
                if (e.Y < rowOverInfo.Start || e.Y > rowOverInfo.End)
                {
                    rowOverInfo.Row = -1;
                    RepaintRow(rowOverInfo);

                    CreateRowOverInfo(hit.Row);
                    RepaintRow(rowOverInfo);
                }
            }

            // A drag starts only after the pointer leaves dragBox while a dragRow is pending, so
            // small moves within the box do not start it.
            if (bAllowDrag)
            {
                if (dragRow != -1 && !dragBox.Contains(e.X, e.Y))
                {
                    StartDrag(panel, e);
                }
            }
        }

        /// <summary>
        /// Empty hook for derived classes, called from the mouse-move handler with the hit under
        /// the pointer.
        /// </summary>
        protected virtual void OnMouseMove(object sender, MouseEventArgs e, GridHit aHit)
        {
        }

        /// <summary>
        /// Clears dragRow and dragBox before raising OnStartDrag, so a drag starts once for each
        /// pending row. It does nothing when dragging is off or no handler is attached.
        /// </summary>
        protected void StartDrag(Panel aPanel, MouseEventArgs e)
        {
            if (bAllowDrag && OnStartDrag != null)
            {
                int iRow = dragRow;
                dragRow = -1;
                dragBox = System.Drawing.Rectangle.Empty;
                OnStartDrag(iRow);
            }
        }

        /// <summary>
        /// Entering a panel resets the hover state, so the first move then sets up the row under
        /// the pointer.
        /// </summary>
        private void OnMouseEnter(object sender, EventArgs e)
        {
            rowOverInfo.Clear();
        }

        /// <summary>
        /// Leaving a panel restores the default cursor and repaints the hovered row with Row -1,
        /// which removes its hover highlight.
        /// </summary>
        private void OnMouseLeave(object sender, EventArgs e)
        {
            Panel panel = (Panel)sender;
            panel.Cursor = Cursors.Default;
            rowOverInfo.Row = -1;
            RepaintRow(rowOverInfo);
        }

    }
}
