/*
 * Lays out the child controls of a table-layout control definition in a grid whose rows and
 * columns come from its TableLayout string. Init gives every column the same floored share of the
 * control's width and lays out nested table layouts first, at that width. It then places each
 * child in its own cell or in a free one, and derives row heights and the control's height from
 * the placed items. The insert and remove methods shift the children's indexes, rewrite
 * TableLayout as rows "x" columns, and rerun Init.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	public class AlfaTableLayoutDesignBase : AlfaTableLayoutBase
	{
		protected AlfaControlDef controlDef;

		public AlfaTableLayoutDesignBase(AlfaControlDef aControlDef): base(aControlDef.TableLayout)
		{
			controlDef = aControlDef;
		}

		public AlfaControlDef ControlDef
		{
			get
			{
				return controlDef;
			}
		}

		/// <summary>
		/// Overriding this lets nested table layouts be built with a derived type.
		/// </summary>
		protected virtual AlfaTableLayoutDesignBase CreateNested(AlfaControlDef aChild)
		{
			return new AlfaTableLayoutDesignBase(aChild);
		}

		public override void Init()
		{
			try
			{
				// Example: a width of 305 over 3 columns gives 101 per column and 303 overall, so
				// the 2 leftover units are dropped.
				int width = (int)Math.Floor((double)((double)controlDef.Width / (double)size.Width));
				for (int i = 0; i < controlDef.Controls.Count; i++)
				{
					AlfaControlDef childDef = controlDef.Controls[i];
					if (childDef.IsTableLayoutPanel)
					{
						childDef.AutoSize = false;
						childDef.Width = width;
						// Nested layouts get the column width and run their own Init first, so
						// their Height is already set when this table measures its rows.
						CreateNested(childDef).Init();
					}
				}
				int overallWidth = width * size.Width;
				rows = new int[size.Height];
				columns = new int[size.Width];
				cells = new AlfaTableCell[size.Width, size.Height];
				int sum = 0;
				for (int c = 0; c < size.Width; c++)
				{
					// The last column takes whatever is left of overallWidth. With equal shares
					// this is width again, for example 303 − 202 = 101.
					if (c == size.Width - 1)
					{
						columns[c] = overallWidth - sum;
					}
					else
					{
						columns[c] = width;
					}
					sum += width;
				}
				for (int r = 0; r < size.Height; r++)
				{
					rows[r] = 40;
				}
				for (int c = 0; c < size.Width; c++)
				{
					for (int r = 0; r < size.Height; r++)
					{
						cells[c, r] = new AlfaTableCell();
					}
				}
				for (int i = 0; i < controlDef.Controls.Count; i++)
				{
					AlfaControlDef childDef = controlDef.Controls[i];
					childDef.Width = width;
					childDef.Dock = "Fill";
					// A child that cannot go into its own cell is put into a free one.
					if (!PlaceControl((IAlfaControlItem)childDef))
					{
						PlaceControlFree((IAlfaControlItem)childDef);
					}
				}
				int overallHeight = 0;
				for (int r = 0; r < size.Height; r++)
				{
					int rowHeight = GetRowMaxHeight(r, width);
					// A row that returns Int32.MinValue falls back to the default height of 40.
					if (rowHeight == Int32.MinValue)
					{
						rowHeight = 40;
					}
					rows[r] = rowHeight;
					overallHeight += rowHeight;
				}
				// One extra unit is added per row, so two rows of height 40 give 82.
				controlDef.Height = overallHeight + size.Height;
			}
			catch (Exception ex)
			{
				// Exceptions are logged and not rethrown, so callers such as AddColumnRight
				// receive no error.
				LogHelper.WriteDebug(LogSubjects.Jobs, ex.Message, ex, false);
			}
		}

		public void PlaceControls()
		{
			try
			{
				// Rebuilds only the cell grid and keeps the column and row sizes. Unlike Init, it
				// skips children that are not visible.
				cells = new AlfaTableCell[size.Width, size.Height];
				for (int c = 0; c < size.Width; c++)
				{
					for (int r = 0; r < size.Height; r++)
					{
						cells[c, r] = new AlfaTableCell();
					}
				}
				for (int i = 0; i < controlDef.Controls.Count; i++)
				{
					AlfaControlDef childDef = controlDef.Controls[i];
					if (childDef.Visible)
					{
						if (!PlaceControl((IAlfaControlItem)childDef))
						{
							PlaceControlFree((IAlfaControlItem)childDef);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Jobs, ex.Message, ex, false);
			}
		}
		
		public void AddColumnRight(int aCol)
		{
			// Only columns after aCol shift, so the new empty column lands at aCol+1. For example,
			// with aCol=1 a child in column 2 moves to column 3.
			for (int i = 0; i < controlDef.Controls.Count; i++)
			{
				AlfaControlDef childDef = controlDef.Controls[i];
				if (childDef.ColIndex > aCol)
                    childDef.ColIndex++;
			}
			size.Width++;
			controlDef.TableLayout = size.Height.ToString() + "x" + size.Width.ToString();
			Init();
		}

		public void AddColumnLeft(int aCol)
		{
			// Here the child at aCol shifts as well, so the new column takes index aCol.
			for (int i = 0; i < controlDef.Controls.Count; i++)
			{
				AlfaControlDef childDef = controlDef.Controls[i];
				if (childDef.ColIndex >= aCol)
                    childDef.ColIndex++;
			}
			size.Width++;
			controlDef.TableLayout = size.Height.ToString() + "x" + size.Width.ToString();
			Init();
		}
		
		public void RemoveColumn(int aCol)
		{
			if (size.Width <= 1)
                throw new Exception(Tr.Translate("Last column cannot be removed."));
			// Relies on cells from the last Init or PlaceControls call. An aCol outside the grid
			// throws IndexOutOfRangeException.
			for (int r = 0; r < size.Height; r++)
			{
				if (cells[aCol, r].Item != null)
                    throw new Exception(Tr.Translate("Column contains items and cannot be removed."));
			}
			for (int i = 0; i < controlDef.Controls.Count; i++)
			{
				AlfaControlDef childDef = controlDef.Controls[i];
				// Children to the right of the removed column move one column left.
				if (childDef.ColIndex > aCol)
                    childDef.ColIndex--;
			}
			size.Width--;
            controlDef.TableLayout = size.Height.ToString() + "x" + size.Width.ToString();
			Init();
		}

		public void AddRowDown(int aRow)
		{
			for (int i = 0; i < controlDef.Controls.Count; i++)
			{
				AlfaControlDef childDef = controlDef.Controls[i];
				// Works like the column methods: only rows after aRow shift, so the new row is
				// aRow+1, while AddRowUp also shifts aRow itself.
				if (childDef.RowIndex > aRow)
                    childDef.RowIndex++;
			}
			size.Height++;
			controlDef.TableLayout = size.Height.ToString() + "x" + size.Width.ToString();
			Init();
		}

		public void AddRowUp(int aRow)
		{
			for (int i = 0; i < controlDef.Controls.Count; i++)
			{
				AlfaControlDef childDef = controlDef.Controls[i];
				if (childDef.RowIndex >= aRow)
                    childDef.RowIndex++;
			}
			size.Height++;
			controlDef.TableLayout = size.Height.ToString() + "x" + size.Width.ToString();
			Init();
		}

		public void RemoveRow(int aRow)
		{
			if (size.Height <= 1)
                throw new Exception(Tr.Translate("Last row cannot be removed."));
			for (int c = 0; c < size.Width; c++)
			{
				if (cells[c, aRow].Item != null)
                    throw new Exception(Tr.Translate("Row contains items and cannot be removed."));
			}
			for (int i = 0; i < controlDef.Controls.Count; i++)
			{
				AlfaControlDef childDef = controlDef.Controls[i];
				if (childDef.RowIndex > aRow)
                    childDef.RowIndex--;
			}
			size.Height--;
            controlDef.TableLayout = size.Height.ToString() + "x" + size.Width.ToString();
			Init();
		}

		protected override Size MeasureItem(IAlfaControlItem anItem, int aWidth)
		{
			// Returns the item's own size; aWidth is not used.
			Size newSize = new Size(anItem.Width, anItem.Height);
			return newSize;
		}
	}
}
