/*
 * Handles keyboard navigation and in-place cell editing for the grid. OnKeyDown first calls
 * EndEdit when an in-place editor exists, then handles Ctrl+A, Ctrl+digit tree levels and the
 * navigation keys. Navigation changes focusCell, xScroll or yScroll, syncs the scroll bars and
 * rebuilds the hot spots before moving focus, because SetCurrentHitFromFocusCell rebuilds curHit
 * by looking up the focused cell in cellHotSpots. OnKeyPress passes typed characters to StartEdit,
 * which uses curHit either to toggle a boolean in place or to open a combobox, calendar or text
 * editor over the cell's hot spot rectangle. IsEditMode is true only while one of the inplace
 * editor fields is set.
 */
using QuanoLix;
using AlfaCore;
using MibeNor;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BellaTra {
	public partial class AlfaGrid : UserControl {
		/// <summary>
		/// Returns without doing anything when the dataset is null or empty. An open editor is
		/// ended with EndEdit(1, 0) before the key is handled, so navigation never runs with an
		/// editor still showing.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			if (AlfaDataSet.IsNullOrEmpty(ds)) {
				return;
			}
			if (IsEditMode) {
				EndEdit(1, 0);
			}

			base.OnKeyDown(e);
			// base.OnKeyDown raises the KeyDown event, and its handlers run before this check, so
			// ds is tested again here.
			if (ds == null)
				return;
			// Ctrl+A works only in multi-select mode and selects every selectable row.
			// iRowToSelect ends as the last selectable index; with rows 0 to 4 of which only 1 and
			// 3 are selectable, it becomes 3. That index becomes selectionBaseRow and is passed to
			// OnSelectRow with column -1.
			if (e.Control == true && e.KeyCode == Keys.A && bMultiSelect == true) {
				ds.ClearSelect();
				int iRowToSelect = -1;
				for(int i=0;i<ds.Count;i++) {
					if(ds[i].IsSelectable == true) { 
						iRowToSelect = i;
						ds.Select(i, true);
					}
				}
				Refresh();

				if (iRowToSelect != -1 && OnSelectRow != null) {
					selectionBaseRow = iRowToSelect;
					OnSelectRow(iRowToSelect, -1);
				}
				return;
			}

            // Ctrl+1 to Ctrl+9 apply only to tree datasets; the Keys.D1 to D9 values are
            // contiguous, so a range check is enough.
            if (ds.Info.TreeLevel > 0 && e.Control == true && (int)e.KeyCode >= (int)Keys.D1 && (int)e.KeyCode <= (int)Keys.D9) {
				SetTreeLevelByKeyDown(e);
				return;
			}

			Panel panel;
			switch (e.KeyCode) {
				// With no horizontal scroll, focus moves left unless it is already at column 0.
				// When scrolled, the view moves one column left first; hot spots are rebuilt
				// before the focus change so the new hit can find its cell.
				case Keys.Left: {
						int iOldFocus = focusCell.X;
						if (xScroll == 0) {
							if (focusCell.X > 0)
								ChangeFocusCellCol(iOldFocus - 1, true);
						} else if (hScrollBar.Enabled) {
							ScrollLineHor(-1);
							hScrollBar.Value = xScroll;
							InitHotSpots();
							ChangeFocusCellCol(iOldFocus - 1, true);
						}
						break;
					}
				case Keys.Right: {
						int iOldFocus = focusCell.X;
						// Inside the fixed columns, or with no horizontal scroll bar, only focus
						// moves; ChangeFocusCellCol ignores a column at or past ColCount.
						if (focusCell.X < FixedColCount || hScrollBar.Enabled == false) {
							ChangeFocusCellCol(iOldFocus + 1, true);
						} else if (hScrollBar.Enabled) {
							// Column -1 only repaints the old focus row and leaves focusCell.X
							// unchanged.
							ChangeFocusCellCol(-1, false);
							// Scrolling stops one step before iMax. With ColCount 10 and
							// FixedColCount 2, iMax is 8 and no scroll happens once xScroll is 7;
							// the step that reaches 7 sets the bar to its Maximum. When no scroll
							// happens, focus stays where it is.
							int iMax = ColCount - FixedColCount;
							if (xScroll + 1 != iMax) {
								ScrollLineHor(1);
								if (xScroll == iMax - 1) {
									hScrollBar.Value = hScrollBar.Maximum;

								} else
									hScrollBar.Value = xScroll;
								InitHotSpots();
								ChangeFocusCellCol(iOldFocus + 1, true);
							}
						}
						break;
					}
				case Keys.Up: {
						int iOldFocus = focusCell.Y;
						// Focus below the first visible row just moves up. At the top visible row
						// the view scrolls one line first if yScroll > 0. Shift also selects the
						// new row.
						if (iOldFocus > yScroll) {
							ChangeFocusCellRow(iOldFocus - 1, true);
							if (e.Shift == true) {
								panel = GetDataPanel();
								SelectRow(panel, iOldFocus - 1);
							}
						} else if (vScrollBar.Enabled) {
							if (yScroll > 0) {
								this.ScrollLineVer(-1);
								this.vScrollBar.Value = this.yScroll;
								InitHotSpots();
								ChangeFocusCellRow(iOldFocus - 1, true);
								if (e.Shift == true) {
									panel = GetDataPanel();
									SelectRow(panel, iOldFocus - 1);
								}
							} else {
								// At scroll position 0, focus moves up only when the first visible
								// row is row 0 and focus is not already on it.
								Panel dataPanel = GetDataPanel();
								int iStartIndex = GetStartRow(0);
								int iEndIndex = GetEndRow(iStartIndex, dataPanel.Height);
								if (iStartIndex == 0 && iOldFocus > 0) {
									ChangeFocusCellRow(iOldFocus - 1, true);
									if (e.Shift == true) {
										SelectRow(dataPanel, iOldFocus - 1);
									}
								}
							}
						}
						break;
					}
				case Keys.Down: {
						int iOldFocus = focusCell.Y;
						// Nothing happens on the last row.
						if (iOldFocus == RowCount - 1) {
							return;
						}
						Panel dataPanel = GetDataPanel();
						int iStartIndex = GetStartRow(this.yScroll);
						// iEndIndex is one less than the end row that GetEndRow returns for the
						// visible page.
						int iEndIndex = GetEndRow(iStartIndex, dataPanel.Height) - 1;
						if (vScrollBar.Enabled == false) {
							ChangeFocusCellRow(iOldFocus + 1, true);
							if (e.Shift == true) {
								SelectRow(dataPanel, iOldFocus + 1);
							}
						} else if (iOldFocus + 1 < iEndIndex) {
							ChangeFocusCellRow(iOldFocus + 1, true);
							if (e.Shift == true) {
								SelectRow(dataPanel, iOldFocus + 1);
							}
						} else if (this.yScroll == bottomRow) {
							ChangeFocusCellRow(iOldFocus + 1, true);
							this.vScrollBar.Value = bottomRow;
							if (e.Shift == true) {
								SelectRow(dataPanel, iOldFocus + 1);
							}
						} else {
							// The old focus row is repainted before the rows shift, then the view
							// scrolls one line and hot spots are rebuilt before focus moves.
							ChangeFocusCellRow(-1, true);
							this.ScrollLineVer(1);
							this.vScrollBar.Value = this.yScroll;
							InitHotSpots();
							ChangeFocusCellRow(iOldFocus + 1, true);
							if (e.Shift == true) {
								SelectRow(dataPanel, iOldFocus + 1);
							}
						}
						break;
					}
				case Keys.PageUp:
					if (vScrollBar.Enabled) {
						if (yScroll == 0) {
							return;
						}

						// The view moves back by LargeChange, clamped at 0; for example yScroll 25
						// with LargeChange 10 gives 15, and yScroll 4 gives 0. Focus goes to the
						// new top row.
						yScroll -= this.vScrollBar.LargeChange;
						if (yScroll < 0)
							yScroll = 0;
						this.ScrollVer();
						this.vScrollBar.Value = this.yScroll;
						InitHotSpots();
						ChangeFocusCellRow(yScroll, true);
					}
					break;
				case Keys.PageDown:
					if (vScrollBar.Enabled) {
						if (yScroll >= bottomRow) {
							return;
						}

						// The view moves down by LargeChange, clamped to bottomRow; yScroll 30
						// with LargeChange 10 and bottomRow 35 gives 35. Focus goes to the new top
						// row.
						int iNewValue = yScroll + this.vScrollBar.LargeChange;
						if (iNewValue >= bottomRow) {
							yScroll = bottomRow;
							this.vScrollBar.Value = bottomRow;
						} else {
							yScroll = iNewValue;
							this.vScrollBar.Value = yScroll;
						}
						this.ScrollVer();
						InitHotSpots();
						ChangeFocusCellRow(yScroll, true);
					}
					break;
				case Keys.Home:
					// Already at the top, the key returns without moving focus.
					if (yScroll == 0)
						return;
					this.yScroll = 0;
					this.ScrollVer();
					this.vScrollBar.Value = 0;
					InitHotSpots();
					ChangeFocusCellRow(0, true);
					break;
				case Keys.End:
					if (yScroll >= bottomRow)
						return;
					// The key also returns when bottomRow is not below the scroll bar's Maximum.
					// Otherwise the view scrolls to bottomRow and focus goes to the last dataset
					// row.
					if (bottomRow >= vScrollBar.Maximum)
						return;
					this.yScroll = this.bottomRow;
					this.ScrollVer();

					this.vScrollBar.Value = bottomRow;
					InitHotSpots();
					ChangeFocusCellRow(ds.Count - 1, true);
					break;
				case Keys.Insert:
                    // Insert selects the focused row, if there is one.
                    if (focusCell.Y != -1) {
						Panel dataPanel = GetDataPanel();
						SelectRow(dataPanel, focusCell.Y);
					}
					break;
				case Keys.Add:
				case Keys.Oemplus:
					// Ctrl+plus raises OnToggleDataSetRow for the focused row. Row heights and the
					// vertical scroll range are then rebuilt, and the saved yScroll is passed to
					// MakeRowVisible afterwards.
					if (e.Control == true && focusCell.Y >= 0 && focusCell.Y < ds.Count) {
						if (OnToggleDataSetRow != null) {
							OnToggleDataSetRow(focusCell.Y);
						}

						int iScroll = yScroll;
						InitRowHeightTable();
						InitVerScroll();

						MakeRowVisible(iScroll);
                        InitHotSpots();
                        Refresh();
                    }
                    break;
				case Keys.Tab:
					break;
				default: {
                        // Pressing Ctrl, Shift or Alt (Keys.Menu) alone is not passed on; any
                        // other unhandled key goes to OnActionKeyDown.
                        if (e.KeyCode != Keys.ControlKey && e.KeyCode != Keys.ShiftKey && e.KeyCode != Keys.Menu) {
                            if (OnActionKeyDown != null) {
                                OnActionKeyDown(e);
                            }
                        }
                    }
                    break;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e) {
			base.OnKeyPress(e);
			if (ds == null)
				return;
			// Marking the key as handled when an editor opened stops further processing of the
			// character.
			if (StartEdit(e.KeyChar) == true)
				e.Handled = true;
		}

		private void SetTreeLevelByKeyDown(KeyEventArgs e) {
			// Ctrl+1 maps to level 0 and Ctrl+3 to level 2; the level must be below
			// ds.Info.TreeLevel.
			int iLevel = (int)e.KeyCode - (int)Keys.D1;
            if (iLevel >= 0 && iLevel < ds.Info.TreeLevel) {
				// A subscribed handler takes over level changes completely; otherwise the grid
				// collapses everything and expands rows itself.
				if (OnSetDataSetTreeLevel != null) {
					OnSetDataSetTreeLevel(iLevel);
				} else {
                    if (iLevel == 0) {
                        ds.ClearCellSelection();
						ds.CollapseAllRows();
                    } else {
						ds.ClearCellSelection();
						ds.CollapseAllRows();

						// Expansion runs one pass per level. For level 2, the first pass expands
						// rows at level 0 and the second expands rows at level 1.
						for (int jLevel = 0; jLevel < iLevel; jLevel++) {
							for (int iRow = ds.Count - 1; iRow >= 0; iRow--) {
								if (ds[iRow].Level == jLevel) {
									ds.ExpandRow(iRow);
								}
							}
						}
					}
				}

				// After the row set changes, row heights and the scroll range are rebuilt. Focus
				// then goes to column 0 of the top visible row, and curHit is rebuilt from it.
				int iScroll = yScroll;
				InitRowHeightTable();
				InitVerScroll();

				MakeRowVisible(iScroll);
				InitHotSpots();
				focusCell = new Point(0, yScroll);
				SetCurrentHitFromFocusCell();
				Refresh();
			}
		}

        /// <summary>
        /// Passing -1, or setting bRepaintOldRow, repaints the current focus row. An index outside
        /// 0 to RowCount-1 leaves focus unchanged; otherwise focus moves, curHit is rebuilt and the
        /// new row is repainted.
        /// </summary>
        private void ChangeFocusCellRow(int iRow, bool bRepaintOldRow) {
			if ((iRow == -1 || bRepaintOldRow) && focusCell.Y != -1)
                RepaintRow(focusCell.Y);
			if (iRow >= RowCount || iRow < 0)
				return;
			focusCell.Y = iRow;
			SetCurrentHitFromFocusCell();
			RepaintRow(iRow);
		}

		/// <summary>
		/// The whole focus row is repainted because column focus is drawn within that row. Columns
		/// outside 0 to ColCount-1 are rejected after the repaint.
		/// </summary>
		private void ChangeFocusCellCol(int iCol, bool bRepaintOldCell) {
			if ((iCol == -1 || bRepaintOldCell) && focusCell.Y != -1)
				RepaintRow(focusCell.Y);

			if (iCol >= ColCount || iCol < 0)
				return;
			focusCell.X = iCol;
			
			SetCurrentHitFromFocusCell();
			RepaintRow(focusCell.Y);
		}

		/// <summary>
		/// curHit is null when either focus coordinate is negative. Otherwise it becomes a DataCell
		/// hit, and the hot spot table is searched up to the first null entry or maxHotSpots. If
		/// the cell has no hot spot, HotSpot stays unset; lookup exceptions are only logged.
		/// </summary>
		private void SetCurrentHitFromFocusCell() {
			curHit = null;
			if (focusCell.Y < 0 || focusCell.X < 0)
				return;
			curHit = new GridHit();
			curHit.X = focusCell.X;
			curHit.Y = focusCell.Y;
			curHit.Position = GridPosition.DataCell;

			try {
				for (int i = 0; i < maxHotSpots; i++) {
					if (cellHotSpots[i] == null) {
						break;
					}

					if (cellHotSpots[i].Row == focusCell.Y && cellHotSpots[i].Column == focusCell.X) {
						curHit.HotSpot = cellHotSpots[i];
						break;
					}
				}
			} catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
			}
		}

		/// <summary>
		/// Invalidates only this row's strip across the admin panel, using the row's offset and
		/// height, and only while the panel is visible.
		/// </summary>
		private void RepaintAdminRow(int iRow) {
			if (adminDataPanel.Visible == true) {
				int iOffset = GetRowOffset(iRow);
				Rectangle rect = new Rectangle(0, iOffset, adminDataPanel.Width, this.GetRowHeight(iRow));
				adminDataPanel.Invalidate(rect);
			}
		}

		#region "Edit"
		protected virtual bool IsEditMode { 
			get {
				if (inplaceEdit != null || inplaceCombobox != null || inplaceCalendar != null || inplaceColorControl != null) {
					return true;
				}
				
				return false;
			}
		}

		/// <summary>
		/// Only space, digits and letters start editing. Data cells read from ds and header row
		/// cells from ds.HeaderRows; any other position leaves cellInfo null, so the method returns
		/// false.
		/// </summary>
		bool StartEdit(char aChar) {
			if (curHit == null) {
				return false;
			}
			if (aChar != ' ' && !char.IsDigit(aChar) && !char.IsLetter(aChar)) {
				return false;
			}

			int row = curHit.Row;
			int col = curHit.Col;
			if (curHit.ColInfo == null) {
				return false;
			}

			int colIndex = curHit.ColInfo.ColIndex;
			AlfaDataSetCellInfo cellInfo = null;
			AlfaDataSetRow currentRow = null;
			if (curHit.Position == GridPosition.DataCell) {
				cellInfo = GetCellInfo(row, col);
				currentRow = ds[row];
			}

			if (curHit.Position == GridPosition.HeaderRowCell) {
				currentRow = ds.HeaderRows[row];
				cellInfo = GetHeaderRowCellInfo(currentRow, col);
			}
			if (cellInfo == null) {
				return false;
			}
			if (cellInfo.ReadOnly) {
				return false;
			}

			// The editor works on a copy, so seeding it with the typed character does not change
			// the row.
			AlfaValue val = currentRow[colIndex].GetCopy();
			// On a boolean cell, space toggles the stored value directly, marks it changed and
			// raises AfterEdit and OnCellChanged with the old and new values as strings. Boolean
			// cells always return false, so the key press is never marked handled.
			if (val.Type == AlfaValueType.Boolean) {
				if (aChar == ' ') {
					bool bOldValue = currentRow.GetBool(colIndex);
					currentRow[colIndex].Set(bOldValue == false);
					currentRow[colIndex].SetChanged();
					currentRow.Changed = true;
					RepaintCell(row, col);
					AfterEdit(row, colIndex);
					if (OnCellChanged != null) {
						OnCellChanged(colIndex, row, new CellChangedEventArgs(bOldValue.ToString(), (bOldValue == false).ToString()));
					}
				}
				return false;
			}

			// A letter or digit replaces the copied value and leaves the caret after it; space
			// keeps the current value and selects it all.
			if (aChar != ' ') {
				val.Set(new string(aChar, 1));
			}
			Panel aPanel = curHit.HotSpot.Panel;
			// A Range is checked before Time, so a range cell of any type gets the combobox.
			if (cellInfo.Range != null) {
				ShowCombobox(aPanel, cellInfo, val);
				return true;
			}

			if (val.Type == AlfaValueType.Time) {
				ShowCalendar(aPanel, cellInfo, val);
				return true;
			}

			ShowEdit(aPanel, cellInfo, val, aChar == ' ');

			return true;
		}

		protected void ShowCalendar(Panel aPanel, AlfaDataSetCellInfo aCellInfo, AlfaValue aVal) {
			inplaceCalendar = new GridCalendar(this);
			this.inplaceCalendar.SetBorderStyle(System.Windows.Forms.BorderStyle.FixedSingle);
			inplaceCalendar.OnCalendarButtonClick += new EventHandler(OnCalendarClick);
			inplaceCalendar.Hit = curHit;
			inplaceCalendar.Name = "inplaceCalendar";
			aPanel.Controls.Add(inplaceCalendar);
			Rectangle r = curHit.HotSpot.Rectangle;
			inplaceCalendar.PutIntoCell(r);
			string s = aVal.ToString();
			inplaceCalendar.Text = s;
			inplaceCalendar.Focus();
		}

		/// <summary>
		/// If the text does not parse, val stays MinValue and the dialog opens without a preset
		/// date. The dialog is placed at the editor's left and bottom coordinates, converted
		/// through the grid's PointToScreen.
		/// </summary>
		private void OnCalendarClick(object sender, EventArgs e) {
			DateTime val = DateTime.MinValue;
			try {
				val = DateTime.Parse(inplaceCalendar.Text);
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
			}

			AlfaCalendarDlg dlg = new AlfaCalendarDlg();
			if (val != DateTime.MinValue) {
				dlg.SelectedDate = val;
			}

			Rectangle r = inplaceCalendar.Bounds;
			Point p = new Point(inplaceCalendar.Left, inplaceCalendar.Bottom);
			p = PointToScreen(p);
			dlg.Location = new Point(p.X, p.Y);

			dlg.ShowDialog();
			// Cancel leaves the editor text unchanged. OK writes the short date string and ends
			// the edit as if Return had been pressed.
			if (dlg.DialogResult != System.Windows.Forms.DialogResult.OK) {
				dlg.Dispose();
				return;
			}

			val = dlg.SelectedDate;
			dlg.Dispose();
			inplaceCalendar.Text = val.ToShortDateString();
			EndEdit(1, (int)Keys.Return);
		}

		protected virtual void ShowObjectSelector(Panel aPanel, int iRow, int iCol, AlfaValue aVal) {
            if (AlfaDataSet.IsNullOrEmpty(ds)) {
				return;
			}
			// Only reference-image values get the selector.
			if (aVal is not AlfaRefImageValue) {
				return;
			}
			objectSelector = new GridSearchControl(this, ds.ModelSource, "");
			objectSelector.Name = "implaceObjectSelector";
			aPanel.Controls.Add(objectSelector);
			Rectangle r = GetCellRectangle(iRow, iCol);
			objectSelector.PutIntoCell(r);
			objectSelector.RefImage = ((AlfaRefImageValue)aVal).Datum;
			objectSelector.Focus();
			objectSelector.OnSearchButtonClick += new EventHandler(OnEditSearchButtonClick);
			objectSelector.OnSelect += new EventHandler(OnEditSearchComboboxSelected);
		}

		private void OnEditSearchButtonClick(object sender, EventArgs e) {
		}

		private void OnEditSearchComboboxSelected(object sender, EventArgs e) {
        }

		protected virtual void ShowCombobox(Panel aParent, AlfaDataSetCellInfo aCellInfo, AlfaValue aVal) {
			inplaceCombobox = new GridComboBox(this);
			this.inplaceCombobox.LostFocus += new System.EventHandler(this.inplaceCombobox_LostFocus);
			inplaceCombobox.Hit = curHit;
			inplaceCombobox.Name = "inplaceCombobox";
			aParent.Controls.Add(inplaceCombobox);
			Rectangle r = curHit.HotSpot.Rectangle;
			inplaceCombobox.PutIntoCell(r);
			string s = aVal.ToString();
			AlfaDataSet range = aCellInfo.Range;
			// Each range row is listed by the GetRefImage text with the true flag. Preselection
			// compares stored references for defined reference values and otherwise compares the
			// false-flag text with the value's string. The range's first selected index, if any,
			// overrides that choice.
			for (int i = 0; i < range.Count; i++) {
				string val = range.GetRefImage(i, " ", false).Image;
				string image = range.GetRefImage(i, " ", true).Image;
				inplaceCombobox.Items.Add(image);
				if (aVal.Defined() && aVal.Type == AlfaValueType.Reference) {
					if (range[i].Reference.Equals(((AlfaRefValue)aVal).Datum)) {
						inplaceCombobox.SelectedIndex = i;
					}
				} else {
					if (val == s) {
						inplaceCombobox.SelectedIndex = i;
					}
				}
			}
			AlfaIntArray selectedIndexes = range.SelectedIndexes;
			if (selectedIndexes.Count > 0) {
				inplaceCombobox.SelectedIndex = selectedIndexes[0];
			}
			inplaceCombobox.DroppedDown = true;
			// Tag keeps the range dataset together with the combobox.
			inplaceCombobox.Tag = range;
			inplaceCombobox.Focus();
		}

		private void inplaceCombobox_LostFocus(object sender, System.EventArgs e) {
		}

		protected virtual void EditCellValue(Panel aPanel, AlfaDataSetCellInfo aCellInfo, AlfaValue aVal) {
			// Hidden or read-only cells and negative rows are ignored. Header row hits edit
			// ds.HeaderRows instead of ds.Rows.
			if (aCellInfo.ShowValue == false) {
				return;
			}
			if (aCellInfo.ReadOnly) {
				return;
			}

			int iRow = curHit.Row;
			if (iRow < 0) {
				return;
			}
			int iCol = curHit.ColInfo.ColIndex;

			AlfaDataSetRowArray rows = ds.Rows;
			if (curHit.Position == GridPosition.HeaderRowCell) {
				rows = ds.HeaderRows;
			}

			// An undefined boolean counts as false, so the first click sets it to true.
			if (aVal.Type == AlfaValueType.Boolean) {
				bool bEnabled = false;
				if (aVal.Defined()) {
					bEnabled = ((AlfaBoolValue)aVal).Datum;
				}
				bool bNewEnabled = !bEnabled;

				aVal.Set(bNewEnabled);
				rows[iRow][iCol].SetChanged();
				rows[iRow].Changed = true;
				RepaintCell(iRow, curHit.Col);
				if (bNewEnabled == true) {
					// Setting the value to true with EditColExclusive clears this column in every
					// other editable row, so only one row keeps it set. EditRowExclusive clears
					// the other editable cells of the same row.
					if (aCellInfo.EditColExclusive) {
						for (int i = 0; i < rows.Count; i++) {
							if (i != iRow) {
								AlfaDataSetCellInfo ci = rows[i].GetCellInfo(iCol);
								if (ci != null && ci.ReadOnly == false) {
									rows[i][iCol].Clear();
									rows[i][iCol].SetChanged();
									rows[i].Changed = true;
									RepaintCell(i, curHit.Col);
								}
							}
						}
					}
					if (aCellInfo.EditRowExclusive) {
						for (int i = 0; i < endColumns.Count; i++) {
							if (i != curHit.Col) {
								AlfaDataSetCellInfo ci = rows[iRow].GetCellInfo(i);
								if (ci != null && ci.ReadOnly == false) {
									rows[iRow][i].Clear();
									rows[iRow][i].SetChanged();
									rows[iRow].Changed = true;
									RepaintCell(iRow, i);
								}
							}
						}
					}
				}

				AfterEdit(iRow, iCol);
                if (OnCellChanged != null) {
                    OnCellChanged(iCol, iRow, new CellChangedEventArgs(bEnabled.ToString(), bNewEnabled.ToString()));
                }
				return;
			}

			// No editor opens while a row drag is in progress. The editor is then chosen in order:
			// range combobox, calendar for Time, color control for Color cells of the Color
			// subtype, and otherwise a text editor with all text selected.
			if (dragRow != -1) {
				return;
			}
			if (aCellInfo.Range != null) {
				ShowCombobox(aPanel, aCellInfo, aVal);
				return;
			}
			if (aVal.Type == AlfaValueType.Time) {
				ShowCalendar(aPanel, aCellInfo, aVal);
				return;
			}
            if (aVal.Type == AlfaValueType.Color && aCellInfo.SubType == AlfaDataSetColSubType.Color) {
                ShowColorControl(aPanel, aCellInfo, aVal.ToString());
                return;
            }

            ShowEdit(aPanel, aCellInfo, aVal, true);
		}

		protected virtual void ShowEdit(Panel aParent, AlfaDataSetCellInfo aCellInfo, AlfaValue aVal, bool bSelect) {
			inplaceEdit = new GridEdit(this);
			inplaceEdit.Name = "inplaceEdit";
			inplaceEdit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			aParent.Controls.Add(inplaceEdit);
			inplaceEdit.Hit = curHit;
			Rectangle r = curHit.HotSpot.Rectangle;
			int iColIndex = curHit.ColInfo.ColIndex;
			// Text values get a multiline box 3 pixels narrower and 1 pixel shorter than the cell.
			// It accepts Return and Tab and is limited to edtTextMaxSize; other types are limited
			// to edtStringMaxSize.
			if (aVal.Type == AlfaValueType.Text) {
				inplaceEdit.Multiline = true;
				inplaceEdit.Size = new Size((r.Width - 3), r.Height - 1);
                inplaceEdit.AutoSize = false;
                inplaceEdit.MaxLength = edtTextMaxSize;
				inplaceEdit.AcceptsReturn = true;
				inplaceEdit.AcceptsTab = true;
			} else {
				inplaceEdit.MaxLength = edtStringMaxSize;
			}
			inplaceEdit.PutIntoCell(r);
			string s = aVal.ToString();
			inplaceEdit.Text = s;
			inplaceEdit.Focus();
			// Without selection the caret goes to the end, so after typing "a" the text is "a"
			// with the caret after it.
			if (bSelect)
				inplaceEdit.SelectAll();
			else {
				inplaceEdit.DeselectAll();
				inplaceEdit.SelectionStart = inplaceEdit.Text.Length;
			}
		}

		/// <summary>
		/// Hook called after a boolean edit with the data column index; it does nothing here.
		/// </summary>
		protected virtual void AfterEdit(int iRow, int iCol) {
        }
		#endregion
	}
}
