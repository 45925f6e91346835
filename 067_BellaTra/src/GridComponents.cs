using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using AlfaCore;
using QuanoLix;
using AlfaWin;
using MibeNor;

namespace BellaTra
{
	// returns position and offset information of the scroll thumbs (horiz. and vert.)
	public struct GridScrollInfo
	{
		int firstHor;
		int firstHorOff; 
		int firstVert;
		int firstVertOff;
		public GridScrollInfo(int aFirstHor, int aFirstHorOff, int aFirstVert, int aFirstVertOff)
		{
			firstHor = aFirstHor;
			firstHorOff = aFirstHorOff;
			firstVert = aFirstVert;
			firstVertOff = aFirstVertOff;
		}

		public int FirstHor
		{
			get { return firstHor; }
		}
		public int FirstHorOff
		{
			get { return firstHorOff; }
		}
		public int FirstVert
		{
			get { return firstVert; }
		}
		public int FirstVertOff
		{
			get { return firstVertOff; }
		}
	}

	// *** TorlafenSimpleGrid helper classes and structures

	// window messages and values used by the in-place editors
	internal static class GridInplaceMessages
	{
		public const int WM_KEYDOWN = 0x0100;
		public const int WM_CHAR = 0x0102;
		public const int WM_GETDLGCODE = 0x0087;
		public const int DLGC_WANTTAB = 0x0002;
		public const int DLGC_WANTALLKEYS = 0x0004;

		// messages posted to the grid
		public const uint EDIT_COMPLETED = 1124;
		/// <summary>
		/// These ids sit above WM_USER (0x0400, 1024), clear of system messages. The grid's window
		/// procedure must use the same numbers.
		/// </summary>
		public const uint ROLLUP_CLICK = 1125;
		public const uint SELECT_CHANGED = 1126;

		// wParam of EDIT_COMPLETED
		public const uint COMPLETED = 1;
		// lParam of EDIT_COMPLETED
		public const uint RETURN_TO_EDIT = 1;
		/// <summary>
		/// Escape posts EDIT_COMPLETED with wParam 0 and lParam 0, meaning editing was not
		/// completed.
		/// </summary>
		public const uint SHOULD_MOVE_NEXT = 2;
	}

	// cell line, either horizontal or vertical
	public struct GridSegment
	{
		long start;
		long length;

		public GridSegment(long aStart, long aLength)
		{
			start = aStart;
			length = aLength;
		}
		
		public long Start
		{
			get { return start; }
			set { start = value; }
		}
		public long Length
		{
			get { return length; }
			set { length = value; }
		}
		// whether pos contained in this seg.
		public bool Contains(int pos)
		{
			// Both ends are inclusive. Start 10 with length 3 contains 10 through 13.
			return (pos >= start && pos <= (start + length));
		}

		// returns true if there's an intersection
		public bool IntersectsWith(GridSegment aSeg)
		{
			// Segments that only touch at an end count as intersecting. (0, 5) and (5, 3) share
			// position 5.
			return (aSeg.Start <= start && (aSeg.Start + aSeg.Length) >= start) ||
				(aSeg.Start >= start && aSeg.Start <= (start + length));
		}
	}

	// cell coordinates
	public struct GridCell
	{
		int col;
		int row;

		public GridCell(int aCol, int aRow)
		{
			col = aCol;
			row = aRow;
		}

		public int Col
		{
			get { return col; }
			set { col = value; }
		}
		public int Row
		{
			get { return row; }
			set { row = value; }
		}
		static public GridCell Empty
		{
			get { return new GridCell(-1, -1); }
		}
		public bool IsEmpty
		{
			// A single negative coordinate is enough to make the cell empty.
			get { return (col < 0 || row < 0); }
		}

		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType().Name != "GridCell")
				return false;

			return this == (GridCell)obj;
		}
		public override int GetHashCode()
		{
			return 0;
		}

		public static bool operator == (GridCell c1, GridCell c2) 
		{
			return (c1.col == c2.col && c1.row == c2.row);
		}
		public static bool operator != (GridCell c1, GridCell c2) 
		{
			return (c1.col != c2.col || c1.row != c2.row);
		}

	};

	// rectangular grid area
	public class RegionBounds
	{
		GridCell ul = GridCell.Empty;
		GridCell lr = GridCell.Empty;
	
		public RegionBounds()
		{
		}

		public bool IsEmpty
		{
			// Bounds start empty and stay empty until both corners hold non-negative cells.
			get { return ul.IsEmpty || lr.IsEmpty; }
		}
		public GridCell UL
		{
			get { return ul; }
			set { ul = value; }
		}
		public GridCell LR
		{
			get { return lr; }
			set { lr = value; }
		}
	}

	// grid area
	public class GridArea
	{
		RegionBounds logo = new RegionBounds();
		RegionBounds colHeaders = new RegionBounds();
		RegionBounds rowHeaders = new RegionBounds();
		RegionBounds body = new RegionBounds();

		public GridArea()
		{
		}

		public RegionBounds Logo
		{
			get { return logo; }
			set { logo = value; }
		}
		public RegionBounds ColHeaders
		{
			get { return colHeaders; }
			set { colHeaders = value; }
		}
		public RegionBounds RowHeaders
		{
			get { return rowHeaders; }
			set { rowHeaders = value; }
		}
		public RegionBounds Body
		{
			get { return body; }
			set { body = value; }
		}
	}

	// a combined cell
	public class MergedRegion
	{
		/// <summary>
		/// X is the column and Y the row, and both corners are inclusive.
		/// </summary>
		Point lt = new Point(0, 0);			// left top cell
		Point rb = new Point(0, 0);			// right bottom cell
		bool bCanHaveFocus;					// can region have focus?
		bool bDrawCells = true;				// whether to draw cell content
		bool bVertGrid = true;				// whether to draw vertical grid
		bool bHorGrid = true;				// whether to draw hotizontal grid

		object tag;		// user defined

		// ctors
		public MergedRegion(Point aLeftTop, Point aRightBottom)
		{
			lt = aLeftTop;
			rb = aRightBottom;
		}

		// property access
		public Point LT
		{
			get { return lt; }
			set { lt = value; }
		}
		public Point RB
		{
			get { return rb; }
			set { rb = value; }
		}
		public bool DrawCells
		{
			get { return bDrawCells; }
			set { bDrawCells = value; }
		}
		public bool HorGrid
		{
			get { return bHorGrid; }
			set { bHorGrid = value; }
		}
		public bool VertGrid 
		{
			get { return bVertGrid; }
			set { bVertGrid = value; }
		}
		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}
		public bool CanHaveFocus
		{
			get { return bCanHaveFocus; }
			set { bCanHaveFocus = value; }
		}

		public bool CellInRegion(GridCell aCell)
		{
			return (aCell.Col >= lt.X) && (aCell.Col <= rb.X) && 
				(aCell.Row >= lt.Y) && (aCell.Row <= rb.Y);
		}

		/// <summary>
		/// Tests each cell of mr against this region, so the cost grows with the area of mr.
		/// </summary>
		public bool Overlap(MergedRegion mr)
		{
			bool bRes = false;
			for(int j = mr.LT.X; j <= mr.RB.X; j++)
			{
				for(int i = mr.LT.Y; i <= mr.RB.Y; i++)
				{
					GridCell c = new GridCell(j, i);
					if (CellInRegion(c))
					{
						bRes = true;
						break;
					}
				}
			}
			return bRes;
		}
	}

	// list of merged cells
	public class MergedRegionArray : ArrayList
	{
		// ctors
		public MergedRegionArray()
		{
		}
		public MergedRegionArray(int aSize) : base (aSize)
		{
		}

		// add override to maintain only allowed cells
		public override int Add(object aValue)
		{
			// Rejects any object that isn't a MergedRegion, and any region overlapping one already
			// stored.
			if (!(aValue is MergedRegion))
				throw new Exception(Tr.Translate("Attempt to add invalid object to grid regions."));

			MergedRegion mr1 = (MergedRegion)aValue;
			for(int i = 0; i < this.Count; i++)
			{
				if (this[i].Overlap(mr1))
					throw new Exception(Tr.Translate("Grid regions overlapping."));
			}

			return base.Add(mr1);
		}

		// strongly-typed property
		new public MergedRegion this[int index]
		{
			get { return (MergedRegion)base[index]; }
			set { base[index] = value; }
		}

		// whether any of the region incapsulating a cell
		public bool CellInRegion(GridCell aCell)
		{
			bool bRes = false;
			for(int i = 0; i < this.Count; i++)
			{
				if (this[i].CellInRegion(aCell))
				{
					bRes = true;
					break;
				}
			}
			return bRes;
		}

		// returns region for the cell
		public MergedRegion GetCellRegion(GridCell aCell)
		{
			// Returns the first region holding the cell, or null if none does. Regions added
			// through Add never overlap, so at most one of them can match.
			MergedRegion res = null;
			for(int i = 0; i < this.Count; i++)
			{
				MergedRegion mr = this[i];
				if (mr.CellInRegion(aCell))
				{
					res = mr;
					break;
				}
			}
			return res;
		}

		// sort regions horizontally
		public void SortHor()
		{
			this.Sort(new HorComparer());
		}
		// sort regions vertically
		public void SortVert()
		{
			this.Sort(new VertComparer());
		}
	}

	// vertical sort helpers
	public class VertComparer : IComparer
	{
		int IComparer.Compare(Object x, Object y) 
		{
			MergedRegion mr1 = (MergedRegion)x;
			MergedRegion mr2 = (MergedRegion)y;
			// Orders only by the top row. Regions with equal LT.Y compare as 0, and ArrayList.Sort
			// may put them in any order.
			if (mr1.LT.Y < mr2.LT.Y)
				return -1;
			if (mr1.LT.Y > mr2.LT.Y)
				return 1;

			return 0;
		}
	}

	// horizontal sort helpers
	public class HorComparer : IComparer
	{
		int IComparer.Compare(Object x, Object y) 
		{
			MergedRegion mr1 = (MergedRegion)x;
			MergedRegion mr2 = (MergedRegion)y;
			if (mr1.LT.X < mr2.LT.X)
				return -1;
			if (mr1.LT.X > mr2.LT.X)
				return 1;

			return 0;
		}
	}

	// hit test result
	public struct GridHitTest
	{
		GridHitType type;
		Point pos;
		GridCell cell;
		public GridHitTest(Point aPos, GridCell aCell)
		{
			// Type starts as Nowhere until the hit-testing code sets it.
			type = GridHitType.Nowhere;
			pos = aPos;
			cell = aCell;
		}

		public GridHitType Type
		{
			get { return type; }
			set { type = value; }
		}
		public Point Pos
		{
			get { return pos; }
			set 
			{ 
				pos.X = value.X;
				pos.Y = value.Y;
			}
		}
		public GridCell Cell
		{
			get { return cell; }
			set 
			{ 
				cell.Col = value.Col;
				cell.Row = value.Row;
			}
		}
	}

	// an array with int indexes (key) and integer values sorted by key (position)
	public class GridIndexedValueArray : SortedList
	{
		public GridIndexedValueArray()
		{
		}

		// finds value for the index
		public int Find(int key)
		{
			// int.MaxValue means the key is absent, so callers must test for it before using the
			// result as a value.
			if (!Contains(key))
				return int.MaxValue;

			return (int)GetByIndex(IndexOfKey(key));
		}

		// adds new index / value pair; if index exists, updates its value
		public void Adjoin(int key, int val)
		{
			if (!Contains(key))
				// add new
				base.Add(key, val);
			else
				// update value
				SetByIndex(IndexOfKey(key), val);
		}

		// add override
		public void Add(int key, int val)
		{
			// Goes through Adjoin, so a duplicate key updates its value instead of making
			// SortedList.Add throw.
			Adjoin(key, val);
		}

		/// <summary>
		/// Rebuilds the list with every key &gt;= pos shifted by toMove and keys below pos
		/// unchanged. For example, keys {2, 5, 7} with Move(5, 1) become {2, 6, 8}. A zero shift
		/// returns early and leaves the list untouched.
		/// </summary>
		public void Move(int pos, int toMove)
		{
			if (toMove == 0)
				return;

			// The pairs are copied out and the list cleared because a key can't be changed in
			// place in a SortedList, and a shifted key may land where another key still sits.
			GridIndexedValueArray temp = new GridIndexedValueArray();
			for (int i = 0; i < this.Count; i++)
			{
				int key = (int)GetKey(i);
				temp.Add(key, GetByIndex(i));
			}

			Clear();

			for (int i = 0; i < temp.Count; i++)
			{
				int key = (int)temp.GetKey(i);
				if (key >= pos)
					key += toMove;
				// GetByIndex returns object, so this call goes to SortedList.Add rather than the
				// int overload. A shifted key must not equal a key already re-added, or
				// SortedList.Add throws.
				Add(key, temp.GetByIndex(i));
			}
		}

		// removes an element; all keys between pos + 1 and Count moved backwards by 1
		public void RemoveElement(int pos)
		{
			// Removing pos first frees that key, so key pos + 1 can shift down into it. For
			// example, {2, 5, 6, 9} with RemoveElement(5) becomes {2, 5, 8}.
			Remove(pos);
			Move(pos, -1);
		}

		// inserts element in place; all keys between pos + 1 and Count moved forwards by 1
		public void MakePlaceForElement(int pos)
		{
			// Only opens a gap and adds no entry. For example, {3, 4} with MakePlaceForElement(3)
			// becomes {4, 5}, leaving key 3 free.
			Move(pos, 1);
		}
	}

	// grid fixed area
	// if number of fixed elems is von-zero, all sort functions are disabled and after scrolling
	// to FirstScroll position the non-fixed elems scrolled by ScrollOffset
	// sample: count = 2, start = 5, first scroll = 4, scroll offset = 10
	// initial: [0] [1] [2] [3] [4] [5] [6] [7] [8]
	// after two scroll:
	//          [0] [1] [2] [3] [4] [5] [6] [7] [8]
	//          [fixed] [non-fixed elem # 5 (first in list), 6, 7, 8......]
	// ... and will remain fixed after any additional scroll
	public class GridFixed
	{
		int count;			// number of fixed elems
		int start;			// start fixed elem
		int firstScroll;	// position to scroll
		int scrollOffset;	// amount of scrolling after FirstScroll reached

		public GridFixed()
		{
		}

		public int Count
		{
			get { return count; }
			set { count = Math.Max(0, value); }
		}
		public int Start
		{
			get { return start; }
			set { start = Math.Max(0, value); }
		}
		public int FirstScroll
		{
			get { return firstScroll; }
			// The clamp uses the current start, so Start must be set before FirstScroll. Otherwise
			// a later, larger Start can leave firstScroll below it.
			set { firstScroll = Math.Max(start, value); }
		}
		public int ScrollOffset
		{
			get { return scrollOffset; }
			set { scrollOffset = Math.Max(0, value); }
		}

		// reset fixed area
		public void Reset()
		{
			count = 0;
			start = 0;
			firstScroll = 0;
			scrollOffset = 0;
		}

		// whether the elNum is between start and start + count
		public bool Contains(int elNum)
		{
			// The range is half-open. With start = 5 and count = 2 it holds 5 and 6, and
			// NextScrollable returns 7. With count 0 it holds nothing.
			return (elNum >= start && elNum < start + count);
		}

		// returns the position of first scrollable after fixed elements
		public int NextScrollable()
		{
			return start + count;
		}
	}

	// in-place combo box
	public class GridInplaceComboBox : System.Windows.Forms.ComboBox
	{
		AlfaSimpleGrid grid;
		GridCell cell = new GridCell(-1, -1);

		// ctors 
		public GridInplaceComboBox(AlfaSimpleGrid aGrid)
		{
			grid = aGrid;
		} 

		public GridCell Cell
		{
			get { return cell; }
			set { cell = value; }
		}

		// overrides
		protected override void OnEnter(EventArgs e)
		{
			// Without a base call the Enter event is not raised.
			Cursor = Cursors.Default;
		}

		protected override void OnSelectionChangeCommitted(EventArgs e)
		{
			// The message is posted, so the grid handles it only after the combo box finishes its
			// own processing. The SelectionChangeCommitted event is not raised.
			if (IsHandleCreated)
				AlfaWin32.PostMessageA(grid.Handle, GridInplaceMessages.SELECT_CHANGED, 0, 0);
		}
	}

	// in-place multi-value button
	public class GridInplaceButton : System.Windows.Forms.Button
	{
		AlfaSimpleGrid grid;
		GridCell cell = new GridCell(-1, -1);

		// ctors
		public GridInplaceButton(AlfaSimpleGrid aGrid)
		{
			grid = aGrid;
			Font = aGrid.Font;
			Text = "...";
		} 

		// property access
		public GridCell Cell
		{
			get { return cell; }
			set { cell = value; }
		}

		// overrides
		protected override void OnEnter(EventArgs e)
		{
			Cursor = Cursors.Default;
		}
		protected override void WndProc(ref Message m) 
		{
			if (m.Msg == GridInplaceMessages.WM_GETDLGCODE)
			{
				// Claiming Tab and all keys keeps dialog navigation from taking Tab, Return and
				// Escape, so they reach OnKeyDown.
				m.Result = (IntPtr)(GridInplaceMessages.DLGC_WANTTAB | GridInplaceMessages.DLGC_WANTALLKEYS);
				return;
			}

			base.WndProc(ref m);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Return:
					// Return acts the same as a mouse click.
					AlfaWin32.PostMessageA(grid.Handle, GridInplaceMessages.ROLLUP_CLICK, 0, 0);
					break;
				case Keys.Tab:
					AlfaWin32.PostMessageA(grid.Handle, GridInplaceMessages.EDIT_COMPLETED, 
						GridInplaceMessages.COMPLETED, GridInplaceMessages.SHOULD_MOVE_NEXT);
					break;
				case Keys.Escape:
					AlfaWin32.PostMessageA(grid.Handle, GridInplaceMessages.EDIT_COMPLETED, 
						0, 0);
					break;
				default:
					base.OnKeyDown(e);
					break;
			}
		}
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress (e);
		}

		protected override void OnClick(EventArgs e)
		{ 
			// The Click event is not raised, only the grid is notified.
			AlfaWin32.PostMessageA(grid.Handle, GridInplaceMessages.ROLLUP_CLICK, 0, 0);
		}
	}

	// in-place edit box
	public class GridInplaceEdit : System.Windows.Forms.TextBox
	{
		AlfaSimpleGrid grid;
		GridCell cell = new GridCell(-1, -1);

		// ctors
		public GridInplaceEdit(AlfaSimpleGrid aGrid)
		{
			grid = aGrid;
			// The grid handles key presses itself, so aGrid must not be null.
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(grid.EditKeyPressEventHandler);
		} 

		// property access
		public GridCell Cell
		{
			get { return cell; }
			set { cell = value; }
		}

		// overrides
		public override bool PreProcessMessage(ref Message m)
		{
			if (!Multiline)
			{
				switch (m.Msg)
				{
					// used to catch Tab key
					case GridInplaceMessages.WM_KEYDOWN:
						// For a single-line box, Tab is handled here and returning true consumes
						// it, so focus doesn't move and OnKeyDown never sees it.
						if (m.WParam.ToInt32() != (int)Keys.Tab)
							return base.PreProcessMessage (ref m);

						// parent's window proc won't get this one, so will send it ourself
						AlfaWin32.PostMessageA(grid.Handle, GridInplaceMessages.EDIT_COMPLETED, 
							GridInplaceMessages.COMPLETED, GridInplaceMessages.SHOULD_MOVE_NEXT);

						return true;
					case GridInplaceMessages.WM_CHAR: 
						// Dropping the Tab WM_CHAR keeps a tab character out of the text.
						return m.WParam.ToInt32() == (int)Keys.Tab ? true :
							base.PreProcessMessage (ref m);

					default:
						return base.PreProcessMessage (ref m);
				}
			}

			// A multiline box skips all base preprocessing, and its Tab reaches OnKeyDown.
			return false;
		}

		protected override void WndProc(ref Message m) 
		{
			switch(m.Msg)
			{
					// for the text box to want all keys
				case GridInplaceMessages.WM_GETDLGCODE:
					m.Result = (IntPtr)(GridInplaceMessages.DLGC_WANTTAB | GridInplaceMessages.DLGC_WANTALLKEYS);
					return;
				case GridInplaceMessages.WM_CHAR: 
					// Tab characters are never inserted, in either mode.
					if (m.WParam.ToInt32() != (int)Keys.Tab)
						base.WndProc(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Return:
					// in multilined edit box return key pressed should not complete the editing,
					// just proceed as usual
					if (Multiline)
						break;
					
					// completed and return to edit cell
					AlfaWin32.PostMessageA(grid.Handle, GridInplaceMessages.EDIT_COMPLETED, 
						GridInplaceMessages.COMPLETED, GridInplaceMessages.RETURN_TO_EDIT);
					break;

				// Only reached when Multiline is set, because single-line Tab is consumed in
				// PreProcessMessage.
				case Keys.Tab:
					AlfaWin32.PostMessageA(grid.Handle, GridInplaceMessages.EDIT_COMPLETED, 
						GridInplaceMessages.COMPLETED, GridInplaceMessages.SHOULD_MOVE_NEXT);
					break;

				case Keys.Escape:
					AlfaWin32.PostMessageA(grid.Handle, GridInplaceMessages.EDIT_COMPLETED, 0, 0);
					break;

				default: 
					// do not capture key press, leave to base
					base.OnKeyDown(e);
					break;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress (e);
		}
	}
}
