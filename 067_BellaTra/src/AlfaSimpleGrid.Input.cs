/*
 * Handles mouse, keyboard and in-place editing for the grid. A left press on the edge of a header
 * element starts a column or row resize. gridState records which element is resized, and the
 * control captures the mouse. Each move applies the change since the previous event, and the
 * release calls AfterColumnResized or AfterRowResized. Any other press followed by a move past
 * half the system drag size starts a drag, and navigation keys move focusCell inside the
 * non-header area. The Show methods place an in-place control over the cell or its merged region.
 * WndProc turns the messages those controls send back into the virtual hooks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using AlfaCore;
using AlfaWin;

namespace BellaTra
{
	// mouse, keyboard and in-place editing of AlfaSimpleGrid
	public partial class AlfaSimpleGrid
	{
		/// <summary>
		/// Set only by a left press and cleared on release; with mouseDownPos it decides when a
		/// drag starts.
		/// </summary>
		protected bool bMouseDown;
		protected Point mouseDownPos;
		protected bool bDragging;

		#region hooks for derived grids
		// returns false to stop the grid's own mouse move handling
		protected virtual bool BeforeMouseMove(MouseEventArgs e)
		{
			return true;
		}
		protected virtual void AfterLeftMouseButtonDown(MouseEventArgs e)
		{
		}
		protected virtual void AfterDoubleClick(MouseEventArgs e)
		{
		}
		// returns false when the key was handled and the grid should not move the focus
		protected virtual bool BeforeKeyDown(KeyEventArgs e)
		{
			return true;
		}
		// called when the mouse moves with the left button held; ends a running edition
		protected virtual void StartDrag(MouseEventArgs e)
		{
			bDragging = true;
			HideInplaceControls();
		}
		protected virtual void AfterColumnResized(MouseEventArgs e, int aColNum)
		{
		}
		protected virtual void AfterRowResized(MouseEventArgs e, int aRowNum)
		{
		}
		// called when the in-place edit box is completed with the text in GetEditText()
		protected virtual void EndEdition(int colNum, int rowNum)
		{
		}
		// called when a value is picked in the in-place combo box
		protected virtual void ComboBoxSelectionMade(int colNum, int rowNum, ComboBox comboBox)
		{
		}
		// called when the in-place button is pressed
		protected virtual void ButtonClicked(int colNum, int rowNum)
		{
		}
		#endregion

		#region mouse
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Any button press first takes the focus and hides open in-place controls; only the
			// left button continues.
			base.OnMouseDown(e);
			if (!Focused)
				Focus();
			HideInplaceControls();
			if (e.Button != MouseButtons.Left)
				return;

			bMouseDown = true;
			bDragging = false;
			mouseDownPos = new Point(e.X, e.Y);
			SyncClient();

			// resizing starts on the edge of a header element
			GridCell hit = HitTest(e.X, e.Y).Cell;
			// Column resize: the press lies in a header row and horDim reports x on a resize edge.
			// dragStart keeps the last x, and capture keeps moves arriving after the pointer
			// leaves the control.
			if (vertDim.InHeader(hit.Row) && horDim.GetResizeAction(e.X) == GridAction.Resize)
			{
				gridState.Action = GridAction.HorResize;
				gridState.Col = horDim.GetResized(e.X);
				dragStart = e.X;
				Capture = true;
				return;
			}
			if (horDim.InHeader(hit.Col) && vertDim.GetResizeAction(e.Y) == GridAction.Resize)
			{
				gridState.Action = GridAction.VertResize;
				gridState.Row = vertDim.GetResized(e.Y);
				dragStart = e.Y;
				Capture = true;
				return;
			}

			// A plain click clears the resize state and leaves selection or focus handling to
			// derived grids.
			gridState.Reset();
			AfterLeftMouseButtonDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!BeforeMouseMove(e))
				return;

			SyncClient();
			switch (gridState.Action)
			{
				case GridAction.HorResize:
					// Only the increment since the last event is applied. With dragStart 100, a
					// move to 105 widens by 5, and a later move to 103 narrows by 2.
					ResizeElement(horDim, gridState.Col, e.X - dragStart);
					dragStart = e.X;
					return;
				case GridAction.VertResize:
					ResizeElement(vertDim, gridState.Row, e.Y - dragStart);
					dragStart = e.Y;
					return;
			}

			if (bMouseDown && !bDragging && (e.Button & MouseButtons.Left) != 0)
			{
				Size dz = SystemInformation.DragSize;
				// The threshold is half the system drag size on either axis. If DragSize were 4 by
				// 4, a 3-pixel move would start the drag.
				if (Math.Abs(e.X - mouseDownPos.X) > dz.Width / 2 || Math.Abs(e.Y - mouseDownPos.Y) > dz.Height / 2)
					StartDrag(e);
				// While the left button is held, the cursor shape is not updated.
				return;
			}

			GridCell hit = HitTest(e.X, e.Y).Cell;
			bool bOnEdge = (vertDim.InHeader(hit.Row) && horDim.GetResizeAction(e.X) == GridAction.Resize);
			bool bOnVertEdge = (horDim.InHeader(hit.Col) && vertDim.GetResizeAction(e.Y) == GridAction.Resize);
			// VSplit is shown over a column edge in the header rows and HSplit over a row edge in
			// the header columns.
			Cursor = bOnEdge ? Cursors.VSplit : (bOnVertEdge ? Cursors.HSplit : Cursors.Default);
		}

		private void ResizeElement(SimpleGridDimention dim, int el, int delta)
		{
			// A negative element, meaning no edge was found, or a zero move changes nothing; any
			// limit on the new length is left to SetLength.
			if (el < 0 || delta == 0)
				return;
			dim.SetLength(el, dim.GetLength(el) + delta);
			RepaintTable();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// The state is copied before Reset so that the hooks still get the resized column or
			// row.
			GridAction action = gridState.Action;
			int col = gridState.Col;
			int row = gridState.Row;
			bMouseDown = false;
			bDragging = false;
			Capture = false;
			gridState.Reset();
			if (action == GridAction.HorResize)
				AfterColumnResized(e, col);
			else if (action == GridAction.VertResize)
				AfterRowResized(e, row);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			// The second press of a double click on a header edge has already started a resize, so
			// AfterDoubleClick is skipped there.
			if (gridState.Action == GridAction.None)
				AfterDoubleClick(e);
		}
		#endregion

		#region keyboard
		protected override bool IsInputKey(Keys keyData)
		{
			// Modifiers are masked off, so these keys reach OnKeyDown with or without Shift or
			// Ctrl instead of moving focus to another control.
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Home:
				case Keys.End:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!BeforeKeyDown(e) || focusCell.IsEmpty)
				return;

			int col = focusCell.Col;
			int row = focusCell.Row;
			// A page is the number of default-height rows that fit, minus one, and at least 1. A
			// client height of 200 with rows of 20 gives 9.
			int page = Math.Max(1, vertDim.ClientLength / Math.Max(1, vertDim.DefLength) - 1);
			switch (e.KeyCode)
			{
				case Keys.Up: row--; break;
				case Keys.Down: row++; break;
				case Keys.Left: col--; break;
				case Keys.Right: col++; break;
				case Keys.PageUp: row -= page; break;
				case Keys.PageDown: row += page; break;
				// Home and End change only the row, to the first non-header row and the last row.
				case Keys.Home: row = vertDim.HeadersElCount; break;
				case Keys.End: row = RowCount - 1; break;
				default: return;
			}
			// Keeps the target inside the non-header range. With two header rows and RowCount 10,
			// row -3 becomes 2 and row 12 becomes 9.
			col = Math.Max(horDim.HeadersElCount, Math.Min(ColCount - 1, col));
			row = Math.Max(vertDim.HeadersElCount, Math.Min(RowCount - 1, row));
			if (col < 0 || row < 0)
				return;
			SetCellFocus(new GridCell(col, row), true);
			// Handled is set only when the focus was moved.
			e.Handled = true;
		}

		// key presses of the in-place edit box; Return and Escape are handled through messages
		public virtual void EditKeyPressEventHandler(object sender, KeyPressEventArgs e)
		{
			// Marking the key handled keeps the Return character out of a single-line box and
			// stops the box from acting on Escape itself.
			if (e.KeyChar == (char)Keys.Return && !inplaceEdit.Multiline)
				e.Handled = true;
			else if (e.KeyChar == (char)Keys.Escape)
				e.Handled = true;
		}
		#endregion

		#region in-place controls
		private Rectangle GetEditorRect(int col, int row)
		{
			GridCell cell = new GridCell(col, row);
			MergedRegion mr = mergedRegions.GetCellRegion(cell);
			// A cell inside a merged region is edited over the whole region.
			return mr != null ? GetRegionRect(mr) : GetCellRect(cell);
		}

		public void ShowEdit(int col, int row, HorizontalAlignment align, bool bMultiline)
		{
			HideInplaceControls();
			// Focus and scrolling happen before the rectangle is taken, so the editor lands where
			// the cell is after any scroll. When the cell stays hidden, the focus still moves but
			// no editor is shown.
			SetCellFocus(new GridCell(col, row), true);
			Rectangle rc = GetEditorRect(col, row);
			if (rc.IsEmpty)
				return;
			inplaceEdit.Cell = new GridCell(col, row);
			inplaceEdit.Multiline = bMultiline;
			inplaceEdit.AcceptsReturn = bMultiline;
			inplaceEdit.TextAlign = align;
			inplaceEdit.Font = Font;
			// The box starts empty; the caller sets Text after this call.
			inplaceEdit.Text = string.Empty;
			// Inset by one pixel so that the grid lines at the cell edges stay visible around the
			// box.
			inplaceEdit.Bounds = Rectangle.Inflate(rc, -1, -1);
			inplaceEdit.Visible = true;
			inplaceEdit.Focus();
		}

		public void ShowComboBox(int col, int row)
		{
			HideInplaceControls();
			SetCellFocus(new GridCell(col, row), true);
			Rectangle rc = GetEditorRect(col, row);
			if (rc.IsEmpty)
				return;
			inplaceCombo.Cell = new GridCell(col, row);
			inplaceCombo.Font = Font;
			// Items and Tag are cleared, so the caller fills the list after the call; the style
			// set in the constructor allows only values from the list.
			inplaceCombo.Items.Clear();
			inplaceCombo.Tag = null;
			inplaceCombo.Bounds = rc;
			inplaceCombo.Visible = true;
			inplaceCombo.Focus();
		}

		public void ShowCalendar(int col, int row)
		{
			HideInplaceControls();
			SetCellFocus(new GridCell(col, row), true);
			Rectangle rc = GetEditorRect(col, row);
			if (rc.IsEmpty)
				return;
			inplaceCalendar.Cell = new GridCell(col, row);
			inplaceCalendar.Bounds = rc;
			inplaceCalendar.Visible = true;
			inplaceCalendar.Focus();
		}

		public void ShowButton(int col, int row)
		{
			// Unlike the other Show methods, this neither hides the other controls nor moves the
			// focus. It must therefore come after ShowEdit or ShowComboBox, which would hide it.
			Rectangle rc = GetEditorRect(col, row);
			if (rc.IsEmpty)
				return;
			// The button is square plus 2 pixels, capped at the cell width: a 100 by 20 cell gets
			// a 22-pixel button at its right edge.
			int w = Math.Min(rc.Width, rc.Height + 2);
			inplaceButton.Cell = new GridCell(col, row);
			inplaceButton.Bounds = new Rectangle(rc.Right - w, rc.Top, w, rc.Height);
			inplaceButton.Visible = true;
		}

		// text of the visible in-place editor
		public string GetEditText()
		{
			// The calendar's text wins while it is visible; otherwise the edit box's text is
			// returned.
			if (inplaceCalendar.Visible)
				return inplaceCalendar.Text;
			return inplaceEdit.Text;
		}

		public void HideInplaceControls()
		{
			// Focus is read before hiding, because hidden editors no longer report it. The grid
			// then takes the focus back so that keys keep working.
			bool bFocus = inplaceEdit.Focused || inplaceCombo.Focused || inplaceCalendar.ContainsFocus;
			inplaceEdit.Visible = false;
			inplaceCombo.Visible = false;
			inplaceButton.Visible = false;
			inplaceCalendar.Visible = false;
			if (bFocus)
				Focus();
		}

		protected override void WndProc(ref Message m)
		{
			switch ((uint)m.Msg)
			{
				case GridInplaceMessages.EDIT_COMPLETED:
					// The two parameters are passed on unchanged to OnEditCompleted.
					OnEditCompleted((uint)m.WParam.ToInt64(), (uint)m.LParam.ToInt64());
					return;
				case GridInplaceMessages.SELECT_CHANGED:
					if (inplaceCombo.Visible)
					{
						GridCell c = inplaceCombo.Cell;
						// The hook runs while the combo box is still visible, so it can read the
						// selection; the cell is then repainted with the new value.
						ComboBoxSelectionMade(c.Col, c.Row, inplaceCombo);
						HideInplaceControls();
						RepaintCell(c);
					}
					return;
				case GridInplaceMessages.ROLLUP_CLICK:
					if (inplaceButton.Visible)
						ButtonClicked(inplaceButton.Cell.Col, inplaceButton.Cell.Row);
					return;
			}
			// Every message other than these three goes to the base control.
			base.WndProc(ref m);
		}

		// wParam COMPLETED saves the edition (0 means escape); lParam tells where the focus goes
		protected virtual void OnEditCompleted(uint wParam, uint lParam)
		{
			// The cell is picked while the editors are still visible, and EndEdition runs before
			// they are hidden. Otherwise GetEditText would no longer see the calendar.
			GridCell cell = inplaceCalendar.Visible ? inplaceCalendar.Cell : inplaceEdit.Cell;
			if (wParam == GridInplaceMessages.COMPLETED && !cell.IsEmpty)
				EndEdition(cell.Col, cell.Row);
			HideInplaceControls();
			if (cell.IsEmpty)
				return;
			// Moves to the next column only when one exists; otherwise the focus stays on the
			// edited cell.
			if (lParam == GridInplaceMessages.SHOULD_MOVE_NEXT && cell.Col + 1 < ColCount)
				SetCellFocus(new GridCell(cell.Col + 1, cell.Row), true);
			else
				SetCellFocus(cell, true);
			RepaintCell(cell);
		}
		#endregion
	}
}
