/*
 * Holds the grid's state and maps most public properties straight onto the column dimension
 * (horDim) or the row dimension (vertDim). Setters that change the layout (counts, headers, frozen
 * counts, widths, heights) call RepaintTable. The appearance setters only store their value, which
 * shows at the next paint. Geometry methods call SyncClient first, and GetCellRect and
 * GetRegionRect feed both painting and invalidation. Between BeginUpdate and the matching
 * EndUpdate, every repaint call does nothing, and the last EndUpdate invalidates the whole
 * control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using AlfaWin;

namespace BellaTra
{
	/// <summary>
	/// Owner-drawn grid. Columns and rows are laid out by two SimpleGridDimention objects (horDim,
	/// vertDim); the first RowHeadersColCount columns and ColHeadersRowCount rows are headers.
	/// Cells are painted through DrawCell, merged regions through DrawMergedRegion. Editing runs in
	/// the in-place controls of GridComponents, which post EDIT_COMPLETED, ROLLUP_CLICK and
	/// SELECT_CHANGED back to the grid.
	/// </summary>
	public partial class AlfaSimpleGrid : System.Windows.Forms.UserControl
	{
		protected SimpleGridDimention horDim = new SimpleGridDimention();
		protected SimpleGridDimention vertDim = new SimpleGridDimention();
		protected GridState gridState = new GridState();
		protected MergedRegionArray mergedRegions = new MergedRegionArray();
		/// <summary>
		/// Empty means no focus cell; painting and key handling both test for it.
		/// </summary>
		protected GridCell focusCell = GridCell.Empty;
		protected Color textColor = SystemColors.WindowText;
		protected Color selBgColor = SystemColors.Highlight;
		protected Color selForeColor = SystemColors.HighlightText;
		/// <summary>
		/// Empty keeps the background computed from selection or highlighting.
		/// </summary>
		protected Color focusCellColor = Color.Empty;
		protected Color focusCellSelColor = Color.Empty;
		protected bool bClipCells = true;
		protected bool bDrawGridFirst = false;
		/// <summary>
		/// Nesting depth of BeginUpdate calls; repaints run only at zero.
		/// </summary>
		protected int updateCount;
		/// <summary>
		/// The last mouse coordinate of a running resize, in x or y depending on the direction.
		/// </summary>
		protected int dragStart;
		protected int resizedEl = -1;

		protected GridInplaceEdit inplaceEdit;
		protected GridInplaceComboBox inplaceCombo;
		protected GridInplaceButton inplaceButton;
		protected GridInplaceCalendar inplaceCalendar;

		public AlfaSimpleGrid()
		{
			// The control paints everything itself with double buffering, is invalidated on
			// resize, and can take the keyboard focus.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint |
				ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);

			// The four in-place controls are created once, hidden, and kept as child controls; the
			// Show methods only move them and make them visible.
			inplaceEdit = new GridInplaceEdit(this);
			inplaceCombo = new GridInplaceComboBox(this);
			inplaceButton = new GridInplaceButton(this);
			inplaceCalendar = new GridInplaceCalendar(this);
			inplaceEdit.Visible = false;
			inplaceEdit.BorderStyle = System.Windows.Forms.BorderStyle.None;
			inplaceCombo.Visible = false;
			inplaceCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			inplaceButton.Visible = false;
			inplaceCalendar.Visible = false;
			Controls.Add(inplaceEdit);
			Controls.Add(inplaceCombo);
			Controls.Add(inplaceButton);
			Controls.Add(inplaceCalendar);
		}

		#region counts and sizes
		public int ColCount
		{
			get { return horDim.Count; }
			// Changing the count repaints the whole table, unless an update is open.
			set { horDim.Count = value; RepaintTable(); }
		}
		public int RowCount
		{
			get { return vertDim.Count; }
			set { vertDim.Count = value; RepaintTable(); }
		}
		// number of header columns at the left
		public int RowHeadersColCount
		{
			get { return horDim.HeadersElCount; }
			set { horDim.HeadersElCount = value; RepaintTable(); }
		}
		// number of header rows at the top
		public int ColHeadersRowCount
		{
			get { return vertDim.HeadersElCount; }
			set { vertDim.HeadersElCount = value; RepaintTable(); }
		}
		public virtual int FrozenColsCount
		{
			get { return horDim.Frozen.Count; }
			set { horDim.Frozen.Count = value; RepaintTable(); }
		}
		public virtual int FrozenRowsCount
		{
			get { return vertDim.Frozen.Count; }
			set { vertDim.Frozen.Count = value; RepaintTable(); }
		}
		public bool FocusInFrozenCols
		{
			get { return horDim.FocusInFrozen; }
			// Stored only; no repaint follows.
			set { horDim.FocusInFrozen = value; }
		}
		public bool FocusInFrozenRows
		{
			get { return vertDim.FocusInFrozen; }
			set { vertDim.FocusInFrozen = value; }
		}
		public int DefColWidth
		{
			get { return horDim.DefLength; }
			// Stored without a repaint; page moves in OnKeyDown use DefRowHeight.
			set { horDim.DefLength = value; }
		}
		public int DefRowHeight
		{
			get { return vertDim.DefLength; }
			set { vertDim.DefLength = value; }
		}
		public int GetColWidth(int col)
		{
			return horDim.GetLength(col);
		}
		public void SetColWidth(int col, int width)
		{
			horDim.SetLength(col, width);
			RepaintTable();
		}
		public int GetRowHeight(int row)
		{
			return vertDim.GetLength(row);
		}
		public void SetRowHeight(int row, int height)
		{
			vertDim.SetLength(row, height);
			RepaintTable();
		}
		// scales the columns so they fill the client width
		public void AdjustColumnsToClient()
		{
			// Sets the client width itself before scaling; no repaint follows.
			horDim.ClientLength = ClientSize.Width;
			horDim.AdjustElementsToClient();
		}
		#endregion

		#region merged regions
		public MergedRegionArray MergedRegions
		{
			get { return mergedRegions; }
		}
		public MergedRegion AddMergedRegion(Point aLeftTop, Point aRightBottom)
		{
			// Appends the region and returns it without repainting.
			MergedRegion mr = new MergedRegion(aLeftTop, aRightBottom);
			mergedRegions.Add(mr);
			return mr;
		}
		#endregion

		#region appearance
		public Color TextColor
		{
			get { return textColor; }
			set { textColor = value; }
		}
		public Color SelBgColor
		{
			get { return selBgColor; }
			set { selBgColor = value; }
		}
		public Color SelForeColor
		{
			get { return selForeColor; }
			set { selForeColor = value; }
		}
		// background of the focus cell, and of the focus cell in a selected row; Empty: none
		public Color FocusCellColor
		{
			get { return focusCellColor; }
			set { focusCellColor = value; }
		}
		public Color FocusCellSelColor
		{
			get { return focusCellSelColor; }
			set { focusCellSelColor = value; }
		}
		// whether the text of a cell is cut at the cell's border
		public bool ClipCells
		{
			get { return bClipCells; }
			set { bClipCells = value; }
		}
		// whether the grid lines are drawn before (under) the cells instead of over them
		public bool DrawGridFirst
		{
			get { return bDrawGridFirst; }
			set { bDrawGridFirst = value; }
		}
		public GridHeaderType ColHeaderType
		{
			get { return vertDim.HeaderType; }
			set { vertDim.HeaderType = value; }
		}
		public GridHeaderType RowHeaderType
		{
			get { return horDim.HeaderType; }
			set { horDim.HeaderType = value; }
		}
		// highlighting of odd/even columns
		public GridHighlighting ColHighlighting
		{
			get { return horDim.Highlighting; }
			set { horDim.Highlighting = value; }
		}
		public GridHighlighting ColType
		{
			get { return ColHighlighting; }
		}
		public Color ColHighlightingColor
		{
			get { return horDim.HighlightingColor; }
			set { horDim.HighlightingColor = value; }
		}
		public GridHighlighting RowHighlighting
		{
			get { return vertDim.Highlighting; }
			set { vertDim.Highlighting = value; }
		}
		public Color RowHighlightingColor
		{
			get { return vertDim.HighlightingColor; }
			set { vertDim.HighlightingColor = value; }
		}
		public bool GridInColHeader
		{
			get { return vertDim.GridInHeader; }
			set { vertDim.GridInHeader = value; }
		}
		public bool GridInRowHeader
		{
			get { return horDim.GridInHeader; }
			set { horDim.GridInHeader = value; }
		}
		// horizontal grid lines run between rows
		public bool HorGrid
		{
			get { return vertDim.DrawGrid; }
			set { vertDim.DrawGrid = value; }
		}
		public Color HorGridColor
		{
			get { return vertDim.GridColor; }
			set { vertDim.GridColor = value; }
		}
		public bool HorGridFrame
		{
			get { return vertDim.GridFrame; }
			set { vertDim.GridFrame = value; }
		}
		public int HorGridFramePenWidth { get; set; } = 2;
		public GridLinesStyle HorGridStyle
		{
			get { return vertDim.GridStyle; }
			set { vertDim.GridStyle = value; }
		}
		// vertical grid lines run between columns
		public bool VertGrid
		{
			get { return horDim.DrawGrid; }
			set { horDim.DrawGrid = value; }
		}
		public Color VertGridColor
		{
			get { return horDim.GridColor; }
			set { horDim.GridColor = value; }
		}
		public bool VertGridFrame
		{
			get { return horDim.GridFrame; }
			set { horDim.GridFrame = value; }
		}
		public int VertGridFramePenWidth { get; set; } = 2;
		public GridLinesStyle VertGridStyle
		{
			get { return horDim.GridStyle; }
			set { horDim.GridStyle = value; }
		}
		public GridScrollMode HorScrollMode
		{
			get { return horDim.ScrollMode; }
			set { horDim.ScrollMode = value; }
		}
		public int HorScrollStep
		{
			get { return horDim.ScrollStep; }
			set { horDim.ScrollStep = value; }
		}
		public GridScrollMode VertScrollMode
		{
			get { return vertDim.ScrollMode; }
			set { vertDim.ScrollMode = value; }
		}
		public int VertScrollStep
		{
			get { return vertDim.ScrollStep; }
			set { vertDim.ScrollStep = value; }
		}
		public bool AllowColResize
		{
			get { return horDim.AllowResize; }
			set { horDim.AllowResize = value; }
		}
		public bool AllowRowResize
		{
			get { return vertDim.AllowResize; }
			set { vertDim.AllowResize = value; }
		}
		#endregion

		#region selection and focus
		public GridSelectionType RowSelectionType
		{
			get { return vertDim.SelectionType; }
			set { vertDim.SelectionType = value; }
		}
		public GridSelectionType ColSelectionType
		{
			get { return horDim.SelectionType; }
			set { horDim.SelectionType = value; }
		}
		public AlfaIntArray SelRows
		{
			get { return vertDim.Selected; }
		}
		public AlfaIntArray SelColums
		{
			get { return horDim.Selected; }
		}
		public int RowSelCount
		{
			get { return vertDim.SelCount; }
		}
		public bool IsRowSelected(int row)
		{
			return vertDim.IsSelected(row);
		}
		// toggles the row selection and repaints the rows involved
		public void SelectRow(int row)
		{
			// A non-negative result from Select is also repainted, so that row is redrawn together
			// with the toggled one.
			int prev = vertDim.Select(row);
			if (prev >= 0)
				RepaintRow(prev);
			RepaintRow(row);
		}
		public GridCell FocusCell
		{
			get { return focusCell; }
		}
		public void SetCellFocus(GridCell cell, bool bMakeVisible)
		{
			GridCell old = focusCell;
			// The new cell is stored before scrolling, so any repaint already shows it focused. An
			// Empty cell clears the focus and repaints only the old cell.
			focusCell = cell;
			if (!cell.IsEmpty && bMakeVisible)
			{
				// If either dimension scrolled, every cell moved and the whole table is
				// invalidated; otherwise only the old and new cells are.
				bool scrolled = horDim.MakeVisible(cell.Col) != 0;
				scrolled |= vertDim.MakeVisible(cell.Row) != 0;
				if (scrolled)
				{
					RepaintTable();
					return;
				}
			}
			if (!old.IsEmpty)
				RepaintCell(old);
			if (!cell.IsEmpty)
				RepaintCell(cell);
		}
		// moves the focus one row down
		public void DownKey()
		{
			// Does nothing when there is no focus or the focus is on the last row; headers are not
			// skipped here.
			if (focusCell.IsEmpty || focusCell.Row + 1 >= RowCount)
				return;
			SetCellFocus(new GridCell(focusCell.Col, focusCell.Row + 1), true);
		}
		public bool IsCellInHeader(GridCell cell)
		{
			// A cell counts as a header if either its column or its row is a header element.
			return horDim.InHeader(cell.Col) || vertDim.InHeader(cell.Row);
		}
		public bool IsCellInRowHeader(GridCell cell)
		{
			return horDim.InHeader(cell.Col);
		}
		#endregion

		#region geometry
		// client rectangle of the cell's visible part; empty when hidden
		public Rectangle GetCellRect(GridCell cell)
		{
			SyncClient();
			GridSegment h = horDim.GetElementVisibleSegment(cell.Col);
			GridSegment v = vertDim.GetElementVisibleSegment(cell.Row);
			// A hidden column or row gives Rectangle.Empty. A column segment at 40 and 60 long
			// with a row at 20 and 18 long gives the rectangle (40, 20, 60, 18).
			if (h.Length <= 0 || v.Length <= 0)
				return Rectangle.Empty;
			return new Rectangle((int)h.Start, (int)v.Start, (int)h.Length, (int)v.Length);
		}
		// bounds of a merged region over its visible cells
		public Rectangle GetRegionRect(MergedRegion mr)
		{
			Rectangle res = Rectangle.Empty;
			// Calls GetCellRect for every cell of the region and joins those that are visible. A
			// partly scrolled region gives only its visible part, and a fully hidden one gives
			// Empty.
			for (int c = mr.LT.X; c <= mr.RB.X; c++)
				for (int r = mr.LT.Y; r <= mr.RB.Y; r++)
				{
					Rectangle rc = GetCellRect(new GridCell(c, r));
					if (rc.IsEmpty)
						continue;
					res = res.IsEmpty ? rc : Rectangle.Union(res, rc);
				}
			return res;
		}
		public GridHitTest HitTest(int x, int y)
		{
			SyncClient();
			int col = horDim.FromPoint(x);
			int row = vertDim.FromPoint(y);
			GridHitTest ght = new GridHitTest(new Point(x, y), new GridCell(col, row));
			// Type is set to Cell only when both coordinates fall on an element; a negative index
			// leaves the GridHitTest default.
			if (col >= 0 && row >= 0)
				ght.Type = GridHitType.Cell;
			return ght;
		}
		public GridScrollInfo GetScrollInfo()
		{
			// Use with RestoreScroll to keep the scroll position across a reload.
			return new GridScrollInfo(horDim.FirstScroll, horDim.ScrollOffset, vertDim.FirstScroll, vertDim.ScrollOffset);
		}
		public void RestoreScroll(GridScrollInfo info)
		{
			// The first element is set before its offset. No repaint follows.
			horDim.FirstScroll = info.FirstHor;
			horDim.SetScrollOffset(info.FirstHorOff);
			vertDim.FirstScroll = info.FirstVert;
			vertDim.SetScrollOffset(info.FirstVertOff);
		}
		/// <summary>
		/// Must run before any geometry query, because the visible segments depend on the current
		/// client width and height.
		/// </summary>
		protected void SyncClient()
		{
			horDim.ClientLength = ClientSize.Width;
			vertDim.ClientLength = ClientSize.Height;
		}
		#endregion

		#region repaint
		public void BeginUpdate()
		{
			updateCount++;
		}
		public void EndUpdate()
		{
			// The count never goes below zero. After two BeginUpdate calls, the first EndUpdate
			// leaves 1 and does not repaint; the second reaches 0 and repaints. An extra EndUpdate
			// repaints again.
			if (updateCount > 0)
				updateCount--;
			if (updateCount == 0)
				RepaintTable();
		}
		public void RepaintTable()
		{
			if (updateCount == 0)
				Invalidate();
		}
		public void RepaintCell(GridCell cell)
		{
			if (updateCount != 0)
				return;
			MergedRegion mr = mergedRegions.GetCellRegion(cell);
			// A cell inside a merged region invalidates the whole region.
			Rectangle rc = mr != null ? GetRegionRect(mr) : GetCellRect(cell);
			if (!rc.IsEmpty)
				Invalidate(rc);
		}
		public void RepaintRow(int row)
		{
			if (updateCount != 0)
				return;
			SyncClient();
			GridSegment v = vertDim.GetElementVisibleSegment(row);
			if (v.Length > 0)
				Invalidate(new Rectangle(0, (int)v.Start, ClientSize.Width, (int)v.Length));
		}
		#endregion
	}
}
