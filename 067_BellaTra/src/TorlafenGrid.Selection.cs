/*
 * Works out how each grid cell is painted, turns mouse points into grid hits, and changes row and
 * cell selection while redrawing only the areas affected. Cell attributes are built in layers: the
 * cell's stored info or the column defaults, then row info, then scheme colors, then selection and
 * hover overrides. Hit testing walks the hot spot arrays in order and stops at the first null
 * entry. The selection methods update the selection in ds, invalidate rows or cells through
 * RepaintRow and RepaintCell, and raise OnSelectRow or OnSelectCell.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using MibeNor;
using System.Security;

namespace BellaTra
{
	/////////////////////////////////////////////////////////////////////////////
	//
	// torlafenGrid
	//
	/////////////////////////////////////////////////////////////////////////////
	public partial class AlfaGrid : UserControl
	{
		/// <summary>
		/// iRow is a data set row and iCol is an index into endColumns, not a data set column;
		/// colInfo.ColIndex maps it to the data set column. With iCol -1 no column is looked up, so
		/// font and colors come only from the row, the control and the scheme.
		/// </summary>
		private AlfaCore.AlfaDataSetCellInfo GetCellInfo(int iRow, int iCol)
		{
			AlfaCore.AlfaDataSetCellInfo cellInfo = new AlfaCore.AlfaDataSetCellInfo();

			AlfaDataSetColInfo colInfo = null;

			if (iCol != -1)
			{
				try
				{
					// Any exception from the column lookup is logged and leaves colInfo null, and
					// the method then returns a default cell info with no font or colors filled
					// in.
					colInfo = endColumns[iCol];
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Query, ex.Message, ex);
				}
				if (colInfo == null) { return cellInfo; }

				// get cell info
				cellInfo = ds.GetCellInfo(iRow, colInfo.ColIndex);
				if (cellInfo == null)
				{
					// There is no stored info for this cell, so editing and layout attributes come
					// from the column, while font and colors stay unset for the fallbacks below.
					cellInfo = new AlfaCore.AlfaDataSetCellInfo();
					cellInfo.ReadOnly = colInfo.ReadOnly;
					cellInfo.Range = colInfo.Range;
					cellInfo.SubType = colInfo.SubType;
					cellInfo.Alignment = colInfo.Alignment;
				}
				else
					cellInfo = new AlfaCore.AlfaDataSetCellInfo(cellInfo);
			}

			// Row info may be null, and every fallback that reads it checks for null first.
			AlfaCore.AlfaDataSetRowInfo rowInfo = (ds[iRow] as AlfaCore.AlfaDataSetRow).RowInfo;

			// set font
			if (cellInfo.Font == null)
			{
				// The row font is assigned after the column font, so it wins even when it is null;
				// for example, a column font with a row whose Font is null leaves null here, and
				// the control font is then used.
				if (colInfo != null)
				{
					cellInfo.Font = colInfo.TextFont;
				}
				if (rowInfo != null)
				{
					cellInfo.Font = rowInfo.Font;
				}
			}
			if (cellInfo.Font == null)
			{
				cellInfo.Font = this.Font;
			}

			// Html cells return before any color step, so they get no scheme colors, selection
			// colors or hover color.
			if (cellInfo.SubType == AlfaCore.AlfaDataSetColSubType.Html)
			{
				return cellInfo;
			}

			// set colors
			if (cellInfo.FgColor == Color.Transparent && rowInfo != null && rowInfo.FgColor != Color.Transparent)
			{
				cellInfo.FgColor = rowInfo.FgColor;
			}
			if (cellInfo.BgColor == Color.Transparent && rowInfo != null && rowInfo.BgColor != Color.Transparent)
			{
				cellInfo.BgColor = rowInfo.BgColor;
			}
			
			if (cellInfo.FgColor == Color.Transparent)
			{
				cellInfo.FgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSForeColor;
			}
			
			if (cellInfo.BgColor == Color.Transparent)
			{
				// Unset backgrounds form a checkerboard: row 2 col 3 gets DSBackColor2 and row 1
				// col 0 gets DSBackAlterColor1. For iCol -1, -1 % 2 is -1 in C#, so it takes the
				// odd-column color.
				if ((iRow % 2) == 0)
				{
					if ((iCol % 2) == 0)
						cellInfo.BgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSBackColor1;
					else
						cellInfo.BgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSBackColor2;
				}
				else
				{
					if ((iCol % 2) == 0)
						cellInfo.BgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSBackAlterColor1;
					else
						cellInfo.BgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSBackAlterColor2;
				}
			}

			// check cell selection
			if (iCol != -1 && ds.Info?.AllowCellSelection == true)
			{
				if (ds.IsCellSelected(iRow, colInfo.ColIndex))
				{
					cellInfo.BgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSBackSelColor;
				}
			}
			// check selection
			else if (iCol != -1 && (ds[iRow] as AlfaCore.AlfaDataSetRow).IsSelected)
			{
				cellInfo.BgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSBackSelColor;
				cellInfo.FgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSForeSelColor;
			}
			// check over
			if (rowOverInfo != null && iRow == rowOverInfo.Row)
			{
				if (ds.Info == null || ds.Info.AllowCellSelection == false)
				{
					cellInfo.FgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSForeOverColor;
				}
			}
			return cellInfo;
		}
		/// <summary>
		/// Uses the same layering as GetCellInfo for a row passed in directly, but unset
		/// backgrounds always get DSBackColor1 and there is no cell selection or hover handling.
		/// </summary>
		private AlfaCore.AlfaDataSetCellInfo GetHeaderRowCellInfo(AlfaCore.AlfaDataSetRow aRow, int iCol)
		{
			AlfaCore.AlfaDataSetCellInfo cellInfo = new AlfaCore.AlfaDataSetCellInfo();

			AlfaDataSetColInfo colInfo = null;
			if (iCol != -1)
			{
				try
				{
					colInfo = endColumns[iCol];
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Query, ex.Message, ex);
				}
				if (colInfo == null) { return cellInfo; }

				// get cell info
				cellInfo = aRow.GetCellInfo(colInfo.ColIndex);
				if (cellInfo == null)
				{
					cellInfo = new AlfaCore.AlfaDataSetCellInfo();
					
					cellInfo.ReadOnly = colInfo.ReadOnly;
					cellInfo.Range = colInfo.Range;
					cellInfo.SubType = colInfo.SubType;

					cellInfo.Alignment = colInfo.Alignment;
				}
				else
					cellInfo = new AlfaCore.AlfaDataSetCellInfo(cellInfo);
			}

			AlfaCore.AlfaDataSetRowInfo rowInfo = aRow.RowInfo;

			// set font
			if (cellInfo.Font == null)
			{
				if (colInfo != null)
				{
					cellInfo.Font = colInfo.TextFont;
				}
				if (rowInfo != null)
				{
					cellInfo.Font = rowInfo.Font;
				}
			}
			if (cellInfo.Font == null)
			{
				cellInfo.Font = this.Font;
			}

			if (cellInfo.SubType == AlfaCore.AlfaDataSetColSubType.Html)
			{
				return cellInfo;
			}

			// set colors
			if (cellInfo.FgColor == Color.Transparent && rowInfo != null && rowInfo.FgColor != Color.Transparent)
			{
				cellInfo.FgColor = rowInfo.FgColor;
			}
			if (cellInfo.BgColor == Color.Transparent && rowInfo != null && rowInfo.BgColor != Color.Transparent)
			{
				cellInfo.BgColor = rowInfo.BgColor;
			}
			
			if (cellInfo.FgColor == Color.Transparent)
			{
				cellInfo.FgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSForeColor;
			}
			if (cellInfo.BgColor == Color.Transparent)
			{
				cellInfo.BgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSBackColor1;
			}
			// check selection
			if (iCol != -1 && aRow.IsSelected)
			{
				cellInfo.BgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSBackSelColor;
				cellInfo.FgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSForeSelColor;
			}
			return cellInfo;
		}

		//
		// utility functions
		//
		public int GetRowFromPoint(Control aCtrl, Point aMousePoint)
		{
			if (aCtrl != dataPanel1 && aCtrl != dataPanel2) return -1;

			Panel tempPanel = (Panel)aCtrl;

			GridHit hit = GetHit(tempPanel, aMousePoint);
			if (hit.Position == GridPosition.DataCell)
			{
				return hit.Row;
			}

			return -1;
		}
		/// <summary>
		/// SelectedPanel is cleared after one use, so a second call returns -1 unless the panel is
		/// set again.
		/// </summary>
		public int GetRowFromPoint(Point aMousePoint)
		{
			if (SelectedPanel == null) return -1;

			Panel tempPanel = SelectedPanel;

			GridHit hit = GetHit(tempPanel, aMousePoint);

			SelectedPanel = null;

			if (hit.Position == GridPosition.DataCell)
			{
				return hit.Row;
			}

			return -1;
		}
		/// <summary>
		/// Header panels are handed to GetHeaderHit. The admin panel only gets a row from the Y
		/// position and leaves Position unset.
		/// </summary>
		private GridHit GetHit(Panel aPanel, Point aMousePoint)
		{
			if (aPanel == headerPanel1 || aPanel == headerPanel2)
			{
				return GetHeaderHit(aPanel, aMousePoint);
			}

			GridHit hit = new GridHit();

			if (aPanel == adminDataPanel)
			{
				hit.HotSpot = new GridHotSpot();
				hit.HotSpot.Row = GetStartRow(aMousePoint.Y);
				return hit;
			}

			GridHotSpot hs = null;
			for (int i = 0; i < this.maxHotSpots; i++)
			{
				hs = cellHotSpots[i];
				if (hs == null)
				{
					break;
				}

				if (hs.Panel == aPanel)
				{
					// A band of resizeWidth pixels on each side of a hot spot's bottom edge counts
					// as a row resize line and is checked before containment; with resizeWidth 2
					// and Bottom 40, Y from 38 to 41 hits the line.
					if (aMousePoint.Y >= hs.Bottom - resizeWidth && aMousePoint.Y < hs.Bottom + resizeWidth)
					{
						hit.Position = GridPosition.HorGrid;
						hit.HotSpot = hs;
						hit.X = aMousePoint.X;
						hit.Y = GetRowOffset(hit.Row) + GetRowHeight(hit.Row);
						return hit;
					}
					else
					{
						// The first hot spot containing the point wins; break rather than return
						// still ends at the single return below.
						if (hs.ContainsPoint(aMousePoint))
						{
							hit.Position = GridPosition.DataCell;
							if (hs.Button != null)
							{
								hit.Position = GridPosition.RowButton;
							}
							hit.HotSpot = hs;
							hit.X = aMousePoint.X;
							hit.Y = aMousePoint.Y;
							break;
						}
					}
				}
			}
			return hit;
		}
		/// <summary>
		/// Column header hot spots are tried first (at most 1000), then header-row cells; a point
		/// matching neither returns a hit with no HotSpot set.
		/// </summary>
		private GridHit GetHeaderHit(Panel aPanel, Point aMousePoint)
		{
			GridHit hit = new GridHit();

			int i = 0;

			GridHotSpot hs = null;
			for (i = 0; i < 1000; i++)
			{
				hs = colHeaderHotSpots[i];

				if (hs == null)
				{
					break;
				}

				if (hs.Panel == aPanel)
				{
					// separator
					if (aMousePoint.X >= hs.Right - resizeWidth && aMousePoint.X < hs.Right + resizeWidth)
					{
						hit.Position = GridPosition.VerGrid;
						hit.X = aMousePoint.X;
						// For a column separator hit, Y holds the separator's x coordinate
						// hs.Right, not a y value.
						hit.Y = hs.Right;
						hit.HotSpot = hs;
						return hit;
					}
					else
					{
						// column inside
						if (hs.ContainsPoint(aMousePoint))
						{
							hit.Position = GridPosition.ColHeader;
							hit.HotSpot = hs;
							hit.X = aMousePoint.X;
							hit.Y = aMousePoint.Y;
							return hit;
						}
						else
						{
							// headers
							if (aMousePoint.X >= hs.X && aMousePoint.X < hs.Right)
							{
								AlfaDataSetColInfo parent = hs.ColInfo.Parent;
								// Walks up the group headers above this leaf column. Both bounds
								// are strict, so a point exactly on a parent's top or bottom edge
								// does not match that parent.
								while (parent != null)
								{
									if (aMousePoint.Y > parent.RunTimeRectangle.Top)
									{
										if (aMousePoint.Y < parent.RunTimeRectangle.Bottom)
										{
											hit.Position = GridPosition.ColHeader;
											hit.HotSpot = hs;
											hit.X = aMousePoint.X;
											hit.Y = aMousePoint.Y;
											return hit;
										}
									}
									parent = parent.Parent;
								}
							}
						}
					}
				}
			}

			// Header-row cells are reached only when no column header hot spot on this panel
			// matched.
			for (i = 0; i < 1000; i++)
			{
				hs = hrCellHotSpots[i];
				if (hs == null)
				{
					break;
				}

				if (hs.Panel == aPanel)
				{
					if (hs.ContainsPoint(aMousePoint))
					{
						hit.Position = GridPosition.HeaderRowCell;
						if (hs.Button != null)
						{
							hit.Position = GridPosition.HeaderRowButton;
						}
						hit.HotSpot = hs;
						hit.X = aMousePoint.X;
						hit.Y = aMousePoint.Y;
						return hit;
					}
				}
			}
			return hit;
		}

		/// <summary>
		/// Acts only on an in-range row that has children, and only when the click is inside its
		/// tree box. The selection is cleared and reported as (-1, -1) before the toggle handler
		/// runs.
		/// </summary>
		protected void ToggleRow(int iRow, Point aClickPoint)
		{
			if (iRow < 0 || iRow >= ds.Count)
				return;

			if (ds[iRow].HasChildren == false)
				return;

			if (GetTreeBox(iRow).Contains(aClickPoint))
			{
				ds.ClearSelect();
				selectionBaseRow = -1;
				if (this.OnSelectRow != null)
				{
					OnSelectRow(-1, -1);
				}

				if (OnToggleDataSetRow != null)
				{
					this.OnToggleDataSetRow(iRow);
				}

				// The first visible row is saved before the row heights and scroll bar are rebuilt
				// so it can be shown again. Hot spots are rebuilt last so hit tests match the new
				// layout.
				int fvr = yScroll;
				this.InitRowHeightTable();
				this.InitVerScroll();
				this.MakeRowVisible(fvr);
				this.InitHotSpots();

				this.Refresh();
			}
		}

		/// <summary>
		/// The box is centered vertically and indented one box width per tree level. For a row at
		/// offset 100, height 20, and a 9x9 box: top is 100 + (20 - 9) / 2 = 105 in integer math,
		/// and left is treeBoxOffset + Level * 9.
		/// </summary>
		private Rectangle GetTreeBox(int iRow)
		{
			int offset = GetRowOffset(iRow);
			int bottom = offset + GetRowHeight(iRow);

			offset += ((bottom - offset) - this.treeBoxSize.Height) / 2;

			int left = treeBoxOffset + (ds[iRow].Level * this.treeBoxSize.Width);

			return (new Rectangle(left,
				offset,
				this.treeBoxSize.Width,
				this.treeBoxSize.Height));
		}

		protected Image GetImageFromList(int anIndex)
		{
			return this.imageList.Images[anIndex];
		}

		/// <summary>
		/// Clicking a cell that is already selected only repaints it. Otherwise every selected cell
		/// and its row are cleared and repainted, then the new cell is selected, along with its
		/// whole column in Vertical mode or its row otherwise.
		/// </summary>
		protected virtual void SelectCell(Panel aPanel, int iRow, int iCol)
		{
			AlfaDataSetColInfo colInfo = null;
			try
			{
				colInfo = endColumns[iCol];
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Query, ex.Message, ex);
			}
			if (colInfo == null) { return; }

			int col = colInfo.ColIndex;

			int startRow = yScroll;
			int endRow = GetEndRow(startRow, aPanel.Height);
			
			// These early returns skip the finally block, so OnSelectCell is not raised for a
			// missing data set or an out-of-range row.
			if (ds == null) return;

			if (iRow < 0 || iRow >= this.RowCount)
			{
				return;
			}

			try
			{
				if (ds.IsCellSelected(iRow, col))
				{
					RepaintCell(iRow, iCol);
					return;
				}
				else
				{
					// SelectedCells is read again on each pass. Each Point holds the data set
					// column in X and the row in Y, so X is mapped back to a grid column before
					// repainting.
					for (int i = ds.SelectedCells.Length - 1; i >= 0; i--)
					{
						Point p = ds.SelectedCells[i];
						ds.SelectCell(p.Y, p.X, false);
                        ds.Select(p.Y, false);
                        int iCol1 = GetGridColIndex(p.X);
                        RepaintCell(p.Y, iCol1);
                    }

					ds.SelectCell(iRow, col, true);
					RepaintCell(iRow, iCol);
					
					if (GridSelMode == GridSelectionMode.Vertical)
					{
						SelectColumn(col, true);
					}
					else
						ds.Select(iRow, true);
				}
			}
			finally
			{
				// This runs even when the try block returns early. isColumnSelected becomes true
				// whenever any cell is still selected, not only when a whole column is.
				if (ds.SelectedCells.Length > 0)
				{
					isColumnSelected = true;
				}
				else
				{
					isColumnSelected = false;
				}

				if (this.OnSelectCell != null)
				{
					this.OnSelectCell(iRow, col);
				}
			}
		}
		/// <summary>
		/// Linear search over the displayed columns; -1 means the data set column is not shown.
		/// </summary>
		private int GetGridColIndex(int dsCol)
		{
			// finds corresponding grid col index
			for (int i = 0; i < endColumns.Count; i++)
			{
				if (endColumns[i].ColIndex == dsCol)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Sets the cell in every data set row, repaints each, then updates isColumnSelected in the
		/// same way as SelectCell.
		/// </summary>
		private void SelectColumn(int dsCol, bool bFlag)
		{
			// sets selection to all column rows
			int iCol1 = GetGridColIndex(dsCol);

			for (int i = 0; i < ds.Count; i++)
			{
				ds.SelectCell(i, dsCol, bFlag);
				RepaintCell(i, iCol1);
			}

			if (ds.SelectedCells.Length > 0)
			{
				isColumnSelected = true;
			}
			else
			{
				isColumnSelected = false;
			}
		}

		/// <summary>
		/// When selection is off or the row cannot be selected, only the focus cell (X column, Y
		/// row) is repainted. Ctrl toggles the row, a plain click selects just this row, and Shift
		/// with multi-select selects a range from selectionBaseRow.
		/// </summary>
		protected virtual void SelectRow(Panel aPanel, int iRow)
		{
			if (ds.SelectionMode == AlfaCore.DataSetSelMode.None)
			{
				this.RepaintCell(focusCell.Y, focusCell.X);
				return;
			}

			// row is not selectable
			if (ds[iRow].IsSelectable == false)
			{
				this.RepaintCell(focusCell.Y, focusCell.X);
				return;
			}

			int iCol = -1;
			if (curHit != null)
				iCol = curHit.Col;

			// Modifier keys are read when the call is made, not from the event that triggered it.
			bool ctrlPressed = ((Control.ModifierKeys & Keys.Control) == Keys.Control);
			
            bool shiftPressed = ((Control.ModifierKeys & Keys.Shift) == Keys.Shift);
			
            if (ctrlPressed == true)
			{
				if (ds[iRow].IsSelected)
				{
					ds.Select(iRow, false);
				}
				else
				{
					if (this.bMultiSelect == false)
					{
						for (int i = 0; i < ds.Count; i++)
						{
							if (ds[i].IsSelected)
							{
								ds[i].IsSelected = false;
								RepaintRow(i);
							}
						}
					}
					ds.Select(iRow, true);
					this.selectionBaseRow = iRow;
				}

				RepaintRow(iRow);

				if (OnSelectRow != null)
				{
					this.OnSelectRow(iRow, iCol);
				}
			}
			else if (shiftPressed == false || this.bMultiSelect == false)
			{
				for (int i = 0; i < ds.Count; i++)
				{
					if (ds[i].IsSelected && iRow != i)
					{
						ds[i].IsSelected = false;
						RepaintRow(i);
					}
				}
				ds.Select(iRow, true);
				this.selectionBaseRow = iRow;
                RepaintRow(iRow);

                if (OnSelectRow != null)
				{
					this.OnSelectRow(iRow, iCol);
				}
			}
			else if (shiftPressed == true)
			{
				int selBaseRow = this.selectionBaseRow;
				// With no recorded base row, the first other selected row is used; if there is
				// none, a Shift click does nothing.
				if (selBaseRow == -1)
				{
					for (int i = 0; i < ds.Count; i++)
					{
						if (ds[i].IsSelected && i != iRow)
						{
							selBaseRow = i;
							break;
						}
					}
				}

				if (selBaseRow != -1)
				{
					// Only rows from the one at y 0 down to the panel bottom are checked for
					// repaint: rows entering the range that are unselected but selectable, and
					// rows leaving it that are selected.
					int startRow = GetStartRow(0);
					int endRow = GetEndRow(startRow, aPanel.Height);

					// remove old selected rows
					int downEnd = Math.Min(iRow, selBaseRow);
					int downStart = Math.Max(iRow, selBaseRow);
					AlfaIntArray invalidRows = new AlfaIntArray();

					for (int i = startRow; i <= endRow; i++)
					{
						bool isFilled = false;
						if (i >= downEnd && i <= downStart)
						{
							isFilled = true;
						}
						if (isFilled && !ds[i].IsSelected && ds[i].IsSelectable)
						{
							invalidRows.Add(i);
						}
						else if (!isFilled && ds[i].IsSelected)
						{
							invalidRows.Add(i);
						}
					}

					// Clearing must come after the loop above, because that loop reads the old
					// IsSelected values.
					ds.ClearSelect();

					// add selected rows
					for (int i = downEnd; i <= downStart; i++)
					{
						if (ds[i].IsSelectable)
						{
							ds.Select(i, true);
						}
					}

					if (this.OnSelectRow != null)
					{
						this.OnSelectRow(downStart, iCol);
					}

					for (int i = 0; i < invalidRows.Count; i++)
					{
						RepaintRow(invalidRows[i]);
					}
				}
			}
		}
		protected virtual void SelectCol(Panel aPanel, int iRow, int iCol)
		{
			if (iRow >= 0 && iCol >= 0)
			{
				// Passes point (0,0), so any click-position logic in OnCellMouseClick sees the
				// top-left corner.
				OnCellMouseClick(aPanel, iRow, iCol, new System.Drawing.Point(0, 0));
			}
		}

		/// <summary>
		/// Row -1 resets the hover info to row -1 with an empty extent.
		/// </summary>
		private void CreateRowOverInfo(int iRow)
		{
			if (iRow == -1)
			{
				rowOverInfo.Row = -1;
				rowOverInfo.Start = 0;
				rowOverInfo.End = 0;
				return;
			}
			
			// Start and End are pixel offsets within the data panels; a row at offset 60 with
			// height 20 gives 60 to 80.
			rowOverInfo.Row = iRow;
            rowOverInfo.Start = GetRowOffset(iRow);
			rowOverInfo.End = this.rowOverInfo.Start + GetRowHeight(iRow);
		}
		/// <summary>
		/// Invalidates a full-width band on each visible panel; the admin panel is skipped in tree
		/// mode.
		/// </summary>
		public void RepaintRow(int iRow)
		{
			int yOffset = GetRowOffset(iRow);
			int yHeight = GetRowHeight(iRow);

			if (dataPanel1.Visible)
			{
				Rectangle r = new Rectangle(0, yOffset, dataPanel1.Width, yHeight);
				dataPanel1.Invalidate(r);
			}

			if (dataPanel2.Visible)
			{
				Rectangle r = new Rectangle(0, yOffset, dataPanel2.Width, yHeight);
				dataPanel2.Invalidate(r);
			}

			if (adminDataPanel.Visible && !ds.IsTree)
			{
				Rectangle r = new Rectangle(0, yOffset, adminDataPanel.Width, yHeight);
				adminDataPanel.Invalidate(r);
			}
		}
		/// <summary>
		/// The same rectangle goes to dataPanel1 for fixed columns or to dataPanel2 for the rest;
		/// the admin panel is not invalidated.
		/// </summary>
		public void RepaintCell(int iRow, int iCol)
		{
			int yOffset = GetRowOffset(iRow);
			int yHeight = GetRowHeight(iRow);

			int xOffset = GetColOffset(iCol);
			int xWidth = GetColWidth(iCol);

			Rectangle r = new Rectangle(xOffset, yOffset, xWidth, yHeight);

			if (iCol >= 0 && iCol < FixedColCount)
				dataPanel1.Invalidate(r);

			if (iCol >= FixedColCount)
				dataPanel2.Invalidate(r);
		}

		private void RepaintRow(RowOverInfo aRowInfo)
		{
			// Invalidates the hover band. The 1 pixel inset leaves the top grid line untouched on
			// both data panels.
			if (aRowInfo.IsEmpty) return;

			// The bounds come from the rowOverInfo field; the argument is only used for the
			// IsEmpty check. Start 60 and End 80 give y 61 with height 19.
			if (dataPanel2.Visible)
			{
				Rectangle r = new Rectangle(0, rowOverInfo.Start + 1, dataPanel2.Width, rowOverInfo.End - rowOverInfo.Start - 1);
				dataPanel2.Invalidate(r);
			}

			if (dataPanel1.Visible)
			{
				Rectangle r = new Rectangle(0, rowOverInfo.Start + 1, dataPanel1.Width, rowOverInfo.End - rowOverInfo.Start - 1);
				dataPanel1.Invalidate(r);
			}

			if (adminDataPanel.Visible && !ds.IsTree)
			{
				// The admin panel gets the full band without the inset: y 60 with height 20 for
				// the same example.
				Rectangle r = new Rectangle(0, rowOverInfo.Start, adminDataPanel.Width, rowOverInfo.End - rowOverInfo.Start);
				adminDataPanel.Invalidate(r);
			}
		}
    }
}
