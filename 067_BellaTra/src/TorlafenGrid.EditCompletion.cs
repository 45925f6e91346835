/*
 * Commits or discards the value in whichever in-place editor (text box, combo box, calendar or
 * color control) is open over a grid cell, then removes that editor. EndEdit finds the target cell
 * from the editor's Hit, writes the value into the data set row, marks the cell and row changed,
 * and calls AfterEdit and OnCellChanged. The editor fields are shared state: the color editor is
 * created by ShowColorControl, and every editor this code commits is cleared here. OnLeave calls
 * EndEdit as a commit with Enter. The remaining helpers check whether a column can be sorted,
 * re-sort the data set, move open editors back over their cells and run the color dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace BellaTra
{
	public partial class AlfaGrid : UserControl
	{
		/// <summary>
		/// A bRes of zero cancels: no value is written, but the finally blocks still remove the
		/// editor. When aKey is Enter, a committed text edit also moves focus one row down.
		/// </summary>
		protected virtual void EndEdit(int bRes, int aKey)
		{
			if (ds == null)
				return;

			if (inplaceEdit != null)
			{
				GridHit hit = inplaceEdit.Hit;
				int r = hit.Row;
				int c = hit.ColInfo.ColIndex;
				if (r < 0)
					return;
				string neuVal = inplaceEdit.Text;
				AlfaDataSetRow row = null;
				// The Hit position selects the collection: data cells index ds by r, and header
				// cells index ds.HeaderRows.
				if (hit.Position == GridPosition.DataCell)
					row = ds[r];
				else
					row = ds.HeaderRows[r];
				// The edit commits only if the text differs from the stored text, so retyping "5"
				// over "5" raises no validation and no event.
				string curVal = row[c].ToString();

				try
				{
					// Returning inside try still runs finally, so cancelling disposes the editor.
					if (bRes == 0)
						return;
					if (curVal != neuVal)
					{
						// If validation throws, the catch shows an error and finally still removes
						// the editor, so the input is discarded.
						ds.PutValueWithValidation(row[c], neuVal);
						row[c].SetChanged();
						row.Changed = true;
						AfterEdit(r, c);
						if (OnCellChanged != null)
							OnCellChanged(c, r, new CellChangedEventArgs(curVal, neuVal));
					}
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
					AlfaGui.ShowError(Tr.Translate("Invalid format of input value."));
				}
				finally
				{
					inplaceEdit.Parent.Controls.Remove(inplaceEdit);
					inplaceEdit.Dispose();
					inplaceEdit = null;
					ActiveControl = null;
				}

				// Focus moves only when r is above the last data row, and the new row is
				// focusCell.Y + 1 rather than r + 1.
				if (aKey == (int)Keys.Enter)
					if (r < ds.Count - 1)
					{
						ChangeFocusCellRow(focusCell.Y + 1, true);
					}
			}
			else
			if (inplaceCombobox != null)
			{
				try
				{
					// The handler is unhooked first so removing the combo box below does not raise
					// it.
					inplaceCombobox.LostFocus -= inplaceCombobox_LostFocus;
					if (bRes == 0)
						return;
					int info = inplaceCombobox.SelectedIndex;
					// With no selection nothing is written, but finally still removes the combo
					// box.
					if (info == -1)
						return;

					GridHit hit = inplaceCombobox.Hit;
					int r = hit.Row;
					int c = hit.ColInfo.ColIndex;
					// Tag holds the list data set; its rows line up with the combo items by index.
					AlfaDataSet lista = (AlfaDataSet)inplaceCombobox.Tag;
					AlfaDataSetRow row = null;
					if (hit.Position == GridPosition.DataCell)
						row = ds[r];
					else
						row = ds.HeaderRows[r];
					AlfaValue aVal = row[c];
					lista.ClearSelect();
					AlfaValue neuVal = null;
					// Enum cells store a reference to the chosen list row, with an empty reference
					// becoming an empty AlfaRefValue. Other types take the value from the list's
					// first column.
					if (aVal.Type == AlfaValueType.Enum)
					{
						if (lista[info].Reference.IsEmpty)
							neuVal = new AlfaRefValue();
						else
							neuVal = new AlfaRefValue(lista[info].Reference);
					}
					else
						neuVal = lista.GetValue(info, lista.Columns[0]);
					if (!aVal.Equals(neuVal))
					{
						// The copy is needed because Set changes aVal in place, and the event
						// still has to report the old text.
						AlfaValue oldVal = aVal.GetCopy();
						aVal.Set(neuVal);//сетим им новое значение
						row[c].SetChanged();
						row.Changed = true;
						// The cell's reference is updated to the chosen list row so it matches the
						// new value.
						AlfaDataSetCellInfo cInfo = row.GetCellInfo(c);
						if (cInfo != null)
							cInfo.Reference = lista[info].Reference;
						AfterEdit(r, c);
						if (OnCellChanged != null)
							OnCellChanged(c, r, new CellChangedEventArgs(oldVal.ToString(), neuVal.ToString()));
					}
				}
				catch (Exception e)
				{
					// Combo errors are only logged; no message is shown.
					LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
				}
				finally
				{
					inplaceCombobox.Parent.Controls.Remove(inplaceCombobox);
					inplaceCombobox.Dispose();
					inplaceCombobox = null;
					ActiveControl = null;
				}
			}
			else
			//реакция на изменение календаря в ячейке
			if (inplaceCalendar != null)
			{
				GridHit hit = inplaceCalendar.Hit;
				int r = hit.Row;
				int c = hit.ColInfo.ColIndex;
				// Same flow as the text editor, but with no Enter navigation.
				string neuVal = inplaceCalendar.Text;
				AlfaDataSetRow row = null;
				if (hit.Position == GridPosition.DataCell)
					row = ds[r];
				else
					row = ds.HeaderRows[r];
				string curVal = row[c].ToString();

				try
				{
					if (bRes == 0)
						return;
					if (curVal != neuVal)
					{
						ds.PutValueWithValidation(row[c], neuVal);
						row[c].SetChanged();
						row.Changed = true;
						AfterEdit(r, c);
						if (OnCellChanged != null)
							OnCellChanged(c, r, new CellChangedEventArgs(curVal, neuVal));
					}
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
					AlfaGui.ShowError(Tr.Translate("Invalid format of input value."));
				}
				finally
				{
					inplaceCalendar.Parent.Controls.Remove(inplaceCalendar);
					inplaceCalendar.Dispose();
					inplaceCalendar = null;
					ActiveControl = null;
				}
			}

			//реакция на изменение цвета в ячейке
			if (inplaceColorControl != null)
			{
				// This block is not chained with else, so it is checked even after one of the
				// editors above has been handled.
				GridHit hit = inplaceColorControl.Hit;
				int r = hit.Row;
				int c = hit.ColInfo.ColIndex;
				string neuVal = inplaceColorControl.Text;
				AlfaDataSetRow row = null;
				if (hit.Position == GridPosition.DataCell)
					row = ds[r];
				else
					row = ds.HeaderRows[r];
				string curVal = row[c].ToString();
				bool bIsReal = true;

				try
				{
					if (bRes == 0)
						return;
					if (curVal != neuVal)
					{
						// The value is set directly, without PutValueWithValidation.
						row[c].Set(neuVal);
						row[c].SetChanged();
						row.Changed = true;
						AfterEdit(r, c);
						if (OnCellChanged != null)
							OnCellChanged(c, r, new CellChangedEventArgs(curVal, neuVal));
					}
				}
				catch (Exception e)
				{
					AlfaGui.ShowError(this, e);
					// On failure the editor stays open and gets focus again, so the user can
					// correct the color.
					bIsReal = false;
				}
				finally
				{
					if (bIsReal)
					{
						Control cParent = inplaceColorControl.Parent;
						// The editor is removed and cleared only when it still has a parent.
						if (cParent != null)
						{
							cParent.Controls.Remove(inplaceColorControl);
							inplaceColorControl.Dispose();
							inplaceColorControl = null;
							ActiveControl = null;
						}
					}
					else
						inplaceColorControl.Focus();
				}
			}
		}

		/// <summary>
		/// Returns true only when the index lies within ds.Columns and that column's name appears
		/// in ds.SortColumns.
		/// </summary>
		private bool IsColSortable(AlfaDataSetColInfo aColInfo)
		{
			if (aColInfo.ColIndex == -1 || aColInfo.ColIndex >= ds.Columns.Count)
				return false;

			string colName = ds.Columns[aColInfo.ColIndex];
			if (ds.SortColumns.IndexOf(colName) == -1)
				return false;

			return true;
		}

		/// <summary>
		/// Uses the same checks as IsColSortable, and also does nothing when ds is null or empty.
		/// Otherwise it sorts by column name and repaints.
		/// </summary>
		private void SortDataSet(AlfaDataSetColInfo aColInfo)
		{
			if (aColInfo == null || ds == null || aColInfo.ColIndex == -1 || aColInfo.ColIndex >= ds.Columns.Count)
				return;

			if (ds == null || ds.Count == 0)
				return;

			string colName = ds.Columns[aColInfo.ColIndex];
			if (ds.SortColumns.IndexOf(colName) == -1)
				return;

			ds.SortByColumn(colName);
			this.Refresh();
		}

		/// <summary>
		/// Leaving the grid while editing commits the edit as if Enter had been pressed.
		/// </summary>
		private void OnLeave(object sender, EventArgs e)
		{
			if (IsEditMode)
				EndEdit(1, (int)Keys.Enter);
		}

		protected virtual void UpdateInplaceControlPosition()
		{
			if (inplaceButton != null)
				UpdateInplaceControlPosition(inplaceButton);
			if (inplaceCalendar != null)
				UpdateInplaceControlPosition(inplaceCalendar);
			if (inplaceCombobox != null)
				UpdateInplaceControlPosition(inplaceCombobox);
			if (inplaceEdit != null)
				UpdateInplaceControlPosition(inplaceEdit);
		}

		protected virtual void UpdateInplaceControlPosition(IGridControl aControl)
		{
			// The rectangle is re-read from the hit's current hot spot each call, so the editor
			// follows the cell.
			Rectangle aRect = aControl.Hit.HotSpot.Rectangle;
			aControl.PutIntoCell(aRect);
		}

		protected void ShowColorControl(Panel aPanel, AlfaDataSetCellInfo anInfo, string aText)
		{
			inplaceColorControl = new GridColorControl(this) { Name = "inplaceColorControl" };
			inplaceColorControl.OnColorButtonClick += OnColorButtonClick;
			inplaceColorControl.Hit = curHit;

			Color aColor = Color.Transparent;
			try
			{
				// Unparsable text falls back to Transparent, while the editor's Text keeps the raw
				// string.
				aColor = ColorTranslator.FromHtml(aText);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
			}
			inplaceColorControl.BackColor = aColor;
			inplaceColorControl.Text = aText;
			aPanel.Controls.Add(inplaceColorControl);

			Rectangle aRect = curHit.HotSpot.Rectangle;
			inplaceColorControl.PutIntoCell(aRect);
		}

		void OnColorButtonClick(object sender, EventArgs e)
		{
			ShowColorDialog(inplaceColorControl);
		}

		/// <summary>
		/// Cancelling the dialog leaves the control unchanged. On OK, the control gets the color as
		/// HTML text plus a matching BackColor, and EndEdit later reads that text.
		/// </summary>
		protected void ShowColorDialog(Control aCtrl)
		{
			Color aColor = Color.Transparent;
			try
			{
				aColor = ColorTranslator.FromHtml(aCtrl.Text);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
			}
			using (ColorDialog dlg = new ColorDialog())
			{
				dlg.Color = aColor;
				dlg.AnyColor = true;
				if (dlg.ShowDialog() != DialogResult.OK)
					return;
				aColor = dlg.Color;
			}
			try
			{
				aCtrl.Text = ColorTranslator.ToHtml(aColor);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
			}
			aCtrl.BackColor = aColor;
		}
	}
}
