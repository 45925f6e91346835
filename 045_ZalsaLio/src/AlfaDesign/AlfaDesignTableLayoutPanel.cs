/*
 * A table layout grid for the designer that takes its size and its row and column percentages from
 * an AlfaTableLayoutDesign, maps a point to a cell, and reports whether a cell holds a control.
 * The constructor and SetProperties both set single cell borders and FixedSize growth, so adding a
 * control to a full grid throws instead of adding rows.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using BellaTra;
using QuanoLix;
using PrideRen;

namespace AlfaDesign
{
    /// <summary>
    /// AlfaDesignTableLayoutPanel
    /// </summary>
    internal class AlfaDesignTableLayoutPanel : TableLayoutPanel
    {
        private AlfaViewDesigner viewDesigner;

        internal AlfaDesignTableLayoutPanel(AlfaViewDesigner aViewDesigner)
        {
            DoubleBuffered = true;
            viewDesigner = aViewDesigner;
            AutoSize = false;
            CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
        }

        public void SetProperties(AlfaTableLayoutDesign aTable)
        {
            // Layout is suspended so the style and count changes below cause one relayout at
            // ResumeLayout.
            SuspendLayout();
            if (aTable.ControlDef.Dock == "Top")
            {
                Dock = DockStyle.Top;
            }
            Width = aTable.ControlDef.Width;
            // Adds one pixel per row plus one; for ControlDef.Height 100 and 3 rows the panel is
            // 104 high.
            Height = aTable.ControlDef.Height + aTable.Size.Height +1 ;
            GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
            CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;

            ColumnStyles.Clear();
            RowStyles.Clear();

            // Counts come from Size, while styles come from the Rows and Columns arrays, whose
            // values are used as percentages as given.
            RowCount = aTable.Size.Height;
            ColumnCount = aTable.Size.Width;
            for (int i = 0; i < aTable.Columns.Length; i++)
            {
                int width = aTable.Columns[i];
                ColumnStyle newColStyle = new ColumnStyle(SizeType.Percent, width );
                ColumnStyles.Add(newColStyle);
            }
            for (int j = 0; j < aTable.Rows.Length; j++)
            {
                int height = aTable.Rows[j];
                RowStyle newRowStyle = new RowStyle(SizeType.Percent, height);
                RowStyles.Add(newRowStyle);
            }

            ResumeLayout();

        }

        /// <summary>
        /// Walks the rows, then the columns of each row, summing widths and heights from zero to
        /// build each cell's rectangle, and returns (column,row) as X and Y, or (-1,-1) when no
        /// cell holds the point. With widths 50,50 and heights 30,30, point (60,40) gives (1,1).
        /// </summary>
        public Point GetRowColumnFromPoint(Point aPoint)
        {
            int y = 0;
            int row = 0;
            foreach(int height in GetRowHeights())
            {
                int x = 0;
                int col = 0;
                foreach (int width in GetColumnWidths())
                {
                    Rectangle rect = new Rectangle(x, y, width, height);
                    if (rect.Contains(aPoint))
                    {
                        return new Point(col,row);
                    }
                    x = x + width;
                    col++;
                }
                y = y + height;
                row++;
            }
            return new Point(-1, -1);
        }

        /// <summary>
        /// True when any control sits at that column and row.
        /// </summary>
        public bool IsCellOccupied(int aCol, int aRow)
        {
            return GetControlFromPosition(aCol, aRow) != null;
        }
    }

}
