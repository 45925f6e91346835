/*
 * Supplies the in-place editors that an AlfaGrid places over a cell: a button, a text box, a
 * drop-down list and a calendar, each implementing IGridControl. Each one keeps its grid and a
 * GridHit that the caller assigns; these classes only store that hit. PutIntoCell moves the editor
 * onto a cell rectangle with small pixel offsets and sets its width, leaving the height to the
 * control. The combo box reports commits and the Return, Tab and Escape keys back to the grid by
 * posting WmIgnoreMessage to the grid's window handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlfaCore;
using AlfaWin;

namespace BellaTra
{
	public class GridButton : Button, IGridControl 
	{
		private AlfaGrid	grid;
		private GridHit		hit;

		#region "Constructors"

		public GridButton(AlfaGrid aGrid)
		{
			grid 		= aGrid; 
            
            this.Font 	= aGrid.Font;
            this.Text 	= "...";
		}

		#endregion

		#region "Properties"

		public GridHit Hit { get { return hit; } set { hit = value; } }

		#endregion

		#region "Overrides"

		protected override void OnEnter(EventArgs e)
		{
            Cursor = Cursors.Default;
		}

		#endregion

		#region "Public Functions"

		/// <summary>
		/// Moves one pixel right and down from the cell corner and narrows by one. For example, a
		/// cell at (10, 20) that is 80 wide gives location (11, 21) and width 79.
		/// </summary>
		public void PutIntoCell(Rectangle aCellRect)
		{
			// Adjust x and y
			Point location = aCellRect.Location;

			location.X++;
			location.Y++;

			Size size = aCellRect.Size;

			size.Width--;
            
            Location    = location;
            Width       = size.Width;		
		}

		#endregion

	}

	public class GridEdit : GridEnabledTextBox, IGridControl 
	{
		private AlfaGrid	grid;
		private GridHit		hit;

		#region "Constructors"

		public GridEdit(AlfaGrid aGrid)
		{
			grid 		= aGrid; 
			// Also hands the grid to the base text box through GridControl.
			GridControl = aGrid;
		}

		#endregion

		#region "Properties"

		public GridHit Hit { get { return hit; } set { hit = value; } }

		#endregion

		#region "Overrides"

		#endregion
		
		#region "Public Functions"

		/// <summary>
		/// Indents 3 pixels and narrows by 3. For example, a cell at (10, 20) that is 80 wide gives
		/// x 13 and width 77.
		/// </summary>
		public void PutIntoCell(Rectangle aCellRect)
		{
		    Point	location	= aCellRect.Location;
		    Size	size		= aCellRect.Size;
            
            size.Width  -= 3;
            location.X += 3;
		                			
			// A single-line box drops one pixel, to y 21 in the example. A multiline box keeps the
			// cell's top.
			if (!Multiline)
				location.Y++;			
			else
			    size.Height--;			
 
			Location   = location;
            Width      = size.Width;
		}
		
		#endregion


	}
	
	public class GridComboBox : ComboBox, IGridControl
	{
		/// <summary>
		/// The third argument is 1 when Return or Tab is passed as the last argument, and 0 with
		/// Escape.
		/// </summary>
		private const uint WmIgnoreMessage = 1124;

		private AlfaGrid	grid;
		private GridHit		hit;

		#region "Constructors"

		public GridComboBox(AlfaGrid aGrid)
		{
			// DropDownList restricts input to choosing from the list, so no free text can be
			// typed.
			DropDownStyle 	= ComboBoxStyle.DropDownList;
			
            grid = aGrid;
		}

		#endregion

		#region "Properties"

		public GridHit Hit { get { return hit; } set { hit = value; } }

		#endregion

		#region "Overrides"
        protected override void OnEnter(EventArgs e)
        {
            Cursor = Cursors.Default;
        }

		/// <summary>
		/// Raised when the user picks an item. Posting Return here makes the grid treat the choice
		/// as confirmed. Posting queues the message for the grid's window rather than calling the
		/// grid directly.
		/// </summary>
		protected override void OnSelectionChangeCommitted(EventArgs e)
		{
		    AlfaWin32.PostMessageA(grid.Handle, WmIgnoreMessage, 1, (int)Keys.Return);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// The base runs first, so KeyDown subscribers see the key before the grid is notified.
			// Keys other than the three below post nothing.
			base.OnKeyDown(e);
			
			switch(e.KeyCode)
			{
			    case Keys.Return:
			 		AlfaWin32.PostMessageA(grid.Handle, WmIgnoreMessage, 1, (int)Keys.Return);
					 break;
			    case Keys.Tab:
			 		AlfaWin32.PostMessageA(grid.Handle, WmIgnoreMessage, 1, (int)Keys.Tab);
					 break;
				case Keys.Escape:
					AlfaWin32.PostMessageA(grid.Handle, WmIgnoreMessage, 0, (int)Keys.Escape);
					break;
			}
		}

		#endregion

		#region "Public Functions"

		/// <summary>
		/// Offsets one pixel right and down but keeps the full cell width. For example, a cell at
		/// (10, 20) that is 80 wide gives (11, 21) and width 80.
		/// </summary>
		public void PutIntoCell(Rectangle aCellRect)
		{
		    Point	location	= aCellRect.Location;
		    Size	size		= aCellRect.Size;
		                			
			location.X++;
			location.Y++;

            Location   = location;
            Width      = size.Width;
		} 

		#endregion

	}
	
	public class GridCalendar : AlfaCalendarControl, IGridControl 
	{
		private AlfaGrid	grid;
		private GridHit		hit;

		#region "Constructors"

		public GridCalendar(AlfaGrid aGrid)
		{
			grid = aGrid;
		    // Ties both inherited parts, the text box and the button, to the grid through their
		    // GridControl.
		    edtText.GridControl     = aGrid;
		    btnCalender.GridControl = aGrid;
		}

		#endregion

		#region "Properties"

		public GridHit Hit { get { return hit; } set { hit = value; } }

		#endregion
		
		#region "Overrides"
		
		protected override void OnEnter(EventArgs e)
        {
            Cursor = Cursors.Default;
        }
		#endregion

		#region "Public Functions"

		/// <summary>
		/// Uses the same placement as GridComboBox: +1 on x and y, with the full cell width.
		/// </summary>
		public void PutIntoCell(Rectangle aCellRect)
		{
		    Point	location	= aCellRect.Location;
		    Size	size		= aCellRect.Size;
		                			
			location.X++;
			location.Y++;

			Location    = location;
            Width       = size.Width;
		}

		#endregion

	}
}
