/*
 * Builds and edits the grid model behind a table-layout control in a web view designer. A
 * WebTableLayoutDesign wraps a DesignControlDef and registers itself on it as TableDesign. Init
 * recursively creates designs for nested table-layout children. It splits the control's width into
 * equal columns, places each child into cells, then sizes rows from measured content. Row and
 * column edits change size, write the "rows x columns" text back through
 * SetControlTableLayoutProperty, and rerun Init, so child indexes are shifted before that call.
 * Hit-testing and rectangle helpers walk cumulative column widths and row heights.
 * DesignControlComparer orders controls by Position, Left or Top.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin
{
	public class WebTableLayoutDesign : AlfaTableLayoutBase
	{
		protected DesignControlDef controlDef;

		public WebTableLayoutDesign(DesignControlDef aControlDef) : base(aControlDef.ControlDef.TableLayout)
		{
			// The wrapped definition gets a back reference to this design, so each nested panel
			// can reach its own grid model.
			this.controlDef = aControlDef;
			aControlDef.TableDesign = this;
		}

		public DesignControlDef ControlDef
		{
			get { return controlDef; }
		}

		public override void Init()
		{
			try
			{				
				for (int i=0; i< controlDef.Controls.Count; i++)
				{
                    DesignControlDef childControlDef = controlDef.Controls[i];
					if (childControlDef.IsTableLayoutPanel)
					{
						// Nested table panels lose AutoSize and are laid out first, so their own
						// width and height are final before this grid measures them.
						childControlDef.AutoSize = false;
						WebTableLayoutDesign childTableLayout = new WebTableLayoutDesign(childControlDef);
						childTableLayout.Init();
					}
				}

				// adjust width and set column widths
				int colWidth = controlDef.Width / this.size.Width;
				if (colWidth == 0)
					colWidth = 1;

				// Rows, columns and cells are reallocated on every Init, so sizes set earlier
				// through UpdateLayoutStructure are recomputed.
				this.rows = new int[this.size.Height];
				this.columns = new int[this.size.Width];
				this.cells = new AlfaTableCell[this.size.Width, this.size.Height];
				int totalWidth = 0;
				for (int i=0; i< this.size.Width; i++)
				{
					if (i == this.size.Width - 1)
					{
						this.columns[i] = controlDef.Width - totalWidth < colWidth ? colWidth : controlDef.Width - totalWidth;
					}
					else
						this.columns[i] = colWidth;
					totalWidth += this.columns[i];
				}
				if (totalWidth > 0)
					controlDef.Width = totalWidth;

				// set row height to 40
				for (int i=0; i< this.size.Height; i++)
				{
					this.rows[i] = 40;
				}
				for (int i=0; i< this.size.Width; i++)
				{
					for (int j=0; j< this.size.Height; j++)
					{
						this.cells[i,j] = new AlfaTableCell();
					}
				}
				// place controls on cells
				for (int i=0; i<controlDef.Controls.Count; i++)
				{
					DesignControlDef cDef = controlDef.Controls[i];
					// Every child is forced to one column width and Fill docking. PlaceControlFree
					// is the fallback when PlaceControl returns false.
					cDef.Width = colWidth;
					cDef.Dock = "Fill";
                    if (!PlaceControl(cDef))
                        PlaceControlFree(cDef);
				}

				// calculate row height and adjust rows
				int totalHeight = 0;
				for (int i=0; i< this.size.Height; i++)
				{
					int rowHeight = GetRowMaxHeight(i, colWidth);
					// int.MinValue from GetRowMaxHeight means no item sits in the row, so it gets
					// the default 40.
					if (rowHeight == int.MinValue)
						rowHeight = 40;
					if (i == this.size.Height - 1)
					{
						// The last row takes the control's remaining height, at least 40. Height
						// 200 with earlier rows of 50 and 60 gives 90. If the earlier rows already
						// exceed the height, the last row gets 40.
						this.rows[i] = controlDef.Height - totalHeight < 40 ? 40 : controlDef.Height - totalHeight;
					}
					else
						this.rows[i] = rowHeight;
					totalHeight += this.rows[i];
				}
				if (totalHeight > 0)
					controlDef.Height = totalHeight;
			}
			catch(Exception ex)
			{
				// Any failure is only traced as a warning, and the arrays stay as far as they were
				// built.
				Trace.TraceWarning("Exception in Method {0} {1}",
					MethodBase.GetCurrentMethod().Name, ex.Message);
			}
		}

        public void PlaceControls()
        {
            try
            {
                // Rebuilds only the cell occupancy; row heights, column widths and child sizes are
                // left as they are.
                this.cells = new AlfaTableCell[this.size.Width, this.size.Height];
                for (int i = 0; i < this.size.Width; i++)
                {
                    for (int j = 0; j < this.size.Height; j++)
                    {
                        this.cells[i, j] = new AlfaTableCell();
                    }
                }
                // place controls on cells
                for (int i = 0; i < controlDef.Controls.Count; i++)
                {
                    DesignControlDef cDef = controlDef.Controls[i];
                    if (!PlaceControl(cDef))
                        PlaceControlFree(cDef);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Exception in Method {0} {1}",
                    MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

		public Point GetRowColIndexByPoint(Point aPoint)
		{
			int row = -1;
			int col = -1;

			int x = 0;
			int y = 0;

			// x is the start and y the end of the current column. With columns 83, 83 and 84,
			// X=170 falls in 166..250, which is column 2. A point outside every band leaves -1.
			for (int i = 0; i < this.columns.Length; i++)
			{
				y = x + this.columns[i];
				if (aPoint.X >= x && aPoint.X < y)
				{
					col = i;
					break;
				}
				x = y;
			}

			x = 0;
			y = 0;

			for (int i = 0; i < this.rows.Length; i++)
			{
				y = x + this.rows[i];
				if (aPoint.Y >= x && aPoint.Y < y)
				{
					row = i;
					break;
				}
				x = y;
			}

			// X of the result is the column and Y is the row.
			return new Point(col, row);
		}
		public Point ToValidCellIndex(Point aCellIndex)
		{
			Point newIndex = new Point(aCellIndex.X, aCellIndex.Y);
			// Only -1, the miss value from GetRowColIndexByPoint, is lifted to 0; indexes past the
			// end are clamped to the last row or column.
			if (newIndex.X == -1)
			{
				newIndex.X = 0;
			}
			if (newIndex.X >= this.size.Width)
			{
				newIndex.X = this.size.Width - 1;
			}
			if (newIndex.Y == -1)
			{
				newIndex.Y = 0;
			}
			if (newIndex.Y >= this.size.Height)
			{
				newIndex.Y = this.size.Height - 1;
			}
			return newIndex;
		}
		public void UpdateLayoutStructure(AlfaStrArray hList, AlfaStrArray wList)
		{
			// The update is ignored unless both lists match the current row and column counts.
			if (hList.Count != this.rows.Length || wList.Count != this.columns.Length)
				return;

			for (int i = 0; i < hList.Count; i++)
			{
				int n = this.rows[i];
				try
				{
					// An unparsable entry is logged and the old size is kept for that row.
					n = int.Parse(hList[i]);

				}
				catch (Exception exception)
				{
					LogHelper.WriteDebug(LogSubjects.Startup, exception.Message, exception);
				}
				this.rows[i] = n;
			}

			for (int i = 0; i < wList.Count; i++)
			{
				int n = this.columns[i];
				try
				{
					n = int.Parse(wList[i]);
				}
				catch (Exception exception)
				{
					LogHelper.WriteDebug(LogSubjects.Startup, exception.Message, exception);
				}
				this.columns[i] = n;
			}
		}
		public Rectangle GetRectangle(AlfaControlDef aDef)
		{
			Point loc = new Point();
			Size siz = new Size();
			// Columns before ColIndex add to the left offset and ColSpan columns from ColIndex add
			// to the width. With columns 83, 83 and 84, ColIndex 1 and ColSpan 2, this gives x 83
			// and width 167.
			for (int i = 0; i < this.columns.Length; i++)
			{
				if (i < aDef.ColIndex)
				{
					loc.X += this.columns[i];
				}
				else if (i >= aDef.ColIndex)
				{
					if (i >= aDef.ColIndex + aDef.ColSpan)
						break;

					siz.Width += this.columns[i];
				}
			}
			for (int i = 0; i < this.rows.Length; i++)
			{
				if (i < aDef.RowIndex)
				{
					loc.Y += this.rows[i];
				}
				else if (i >= aDef.RowIndex)
				{
					if (i >= aDef.RowIndex + aDef.RowSpan)
						break;

					siz.Height += this.rows[i];
				}
			}
			return new Rectangle(loc, siz);
		}

		public void UpdateControlSpan(AlfaControlDef aDef)
		{
			// Clips spans that run past the grid; for example, ColIndex 2 and ColSpan 3 in a
			// 4-column grid becomes ColSpan 2.
			if (aDef.ColIndex + aDef.ColSpan > this.columns.Length)
				aDef.ColSpan = this.columns.Length - aDef.ColIndex;

			if (aDef.RowIndex + aDef.RowSpan > this.rows.Length)
				aDef.RowSpan = this.rows.Length - aDef.RowIndex;
		}

		public void AddRow()
		{
			// Init then spreads the width evenly again, so adding a column resets every column
			// width.
			this.size.Height += 1;
			this.SetControlTableLayoutProperty();
			Init();
		}
        public void AddColumn()
		{
			this.size.Width += 1;
			this.SetControlTableLayoutProperty();
			Init();
		}
        public void InsertRow(int aRow)
        {
            // Controls at or after the inserted row move down one. An index at or past the end
            // appends without shifting anything.
            if (aRow < Size.Height)
            {
                for (int i = 0; i < controlDef.Controls.Count; i++)
                {
                    DesignControlDef cDef = controlDef.Controls[i];
                    if (cDef.RowIndex >= aRow)
                        cDef.RowIndex += 1;
                }
            }
            this.size.Height += 1;
            this.SetControlTableLayoutProperty();
            Init();
        }
        public void InsertColumn(int aColumn)
        {
            if (aColumn < Size.Width)
            {
                for (int i = 0; i < controlDef.Controls.Count; i++)
                {
                    DesignControlDef cDef = controlDef.Controls[i];
                    if (cDef.ColIndex >= aColumn)
                        cDef.ColIndex += 1;
                }
            }
            this.size.Width += 1;
            this.SetControlTableLayoutProperty();
            Init();
        }
        public int RemoveEmptyRows()
        {
            int rows = this.size.Height;
            int removed = 0;
            if (rows <= 1)
                return 0;
            // Scans from the bottom because the cells array is not rebuilt during the loop.
            // Removing row i only shifts controls below it, and those rows are already checked, so
            // the cells of rows still to be checked keep their indexes.
            for (int i = rows-1; i >= 0; i--)
            {
                bool lEmpty = true;
                for (int j = 0; j < this.size.Width; j++)
                {
                    AlfaTableCell cell = GetCell(j, i);
                    if (cell != null && cell.Item != null)
                    {
                        lEmpty = false;
                        break;
                    }
                }
                if (lEmpty)
                {
                    for (int j = 0; j < controlDef.Controls.Count; j++)
                    {
                        DesignControlDef cDef = controlDef.Controls[j];
                        if (cDef.RowIndex > i)
                            cDef.RowIndex -= 1;
                    }
                    removed += 1;
                    this.size.Height -= 1;
                    // The grid never shrinks below one row; a single-row grid returns 0 at once.
                    if (this.size.Height == 1)
                        break;
                }
            }

            if (removed > 0)
            {
                SetControlTableLayoutProperty();
                Init();
            }
            return removed;
        }

        public int RemoveEmptyColumns()
        {
            int columns = this.size.Width;
            int removed = 0;
            if (columns <= 1)
                return 0;
            for (int i = columns-1; i >= 0; i--)
            {
                bool lEmpty = true;
                for (int j = 0; j < this.size.Height; j++)
                {
                    AlfaTableCell cell = GetCell(i, j);
                    if (cell != null && cell.Item != null)
                    {
                        lEmpty = false;
                        break;
                    }
                }
                if (lEmpty)
                {
                    for (int j = 0; j < controlDef.Controls.Count; j++)
                    {
                        DesignControlDef cDef = controlDef.Controls[j];
                        if (cDef.ColIndex > i)
                            cDef.ColIndex -= 1;
                    }
                    removed += 1;
                    this.size.Width -= 1;
                    if (this.size.Width == 1)
                        break;
                }
            }

            if (removed > 0)
            {
                SetControlTableLayoutProperty();
                Init();
            }
            return removed;
        }

        public void SetControlTableLayoutProperty()
        {
			if (controlDef != null)
			    controlDef.TableLayout = this.size.Height.ToString() + "x" + this.size.Width.ToString();
        }

		public override int GetRowMaxHeight(int aRow, int aColWidth)
		{
			int maxValue = int.MinValue;
			AlfaObjectArray aList = new AlfaObjectArray();
			for (int i = 0; i < this.size.Width; i++)
			{
				AlfaTableCell cell = this.cells[i,aRow];
				// A control that spans several columns is collected only once.
				if (cell.Item != null && aList.IndexOfObject(cell.Item) == -1)
				{
					aList.Add(cell.Item);
				}
			}
			for (int i = 0; i < aList.Count; i++)
			{
                IAlfaControlItem item = (IAlfaControlItem)aList[i];
				// Each item is measured at the width of its column span. Its height is split over
				// its row span, so a 2-row item measuring 100 counts as 50.
				int width = item.ColSpan * aColWidth;
				Size siz = this.MeasureItem(item, width);
				maxValue = Math.Max(maxValue, siz.Height/item.RowSpan);
			}
			return maxValue;
		}
    }

    public class DesignControlComparer : IComparer<DesignControlDef>
    {
        /// <summary>
        /// Values start at 1; any other value makes Compare return 0.
        /// </summary>
        public enum Type { Position = 1, Left, Top };

        private Type type = Type.Position;

        public DesignControlComparer(Type aType)
        {
            type = aType;
        }
        int IComparer<DesignControlDef>.Compare(DesignControlDef ox, DesignControlDef oy)
        {
            // A null left operand sorts first, even when both are null.
            if (ox == null)
                return -1;

            if (oy == null)
                return 1;

            switch (type)
            {
                case Type.Position:
                    return ox.Position.CompareTo(oy.Position);
                case Type.Left:
                    return ox.Left.CompareTo(oy.Left);
                case Type.Top:
                    return ox.Top.CompareTo(oy.Top);
            }

            return 0;
        }
    }
}
