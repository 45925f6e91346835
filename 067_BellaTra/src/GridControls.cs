/*
 * Editor controls that sit in a grid cell and hand keyboard navigation back to the grid. When
 * GridControl is set, the text box and button take all keys through WM_GETDLGCODE. They turn
 * Escape, Tab and Enter into a custom message posted to the grid, with WParam 0 for Escape, 1 for
 * Tab or Enter, and the key code as LParam. The colour, checked-combobox and search controls
 * implement IGridControl: they keep the grid and the current GridHit, and PutIntoCell positions
 * them inside a cell rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace BellaTra
{
	public class GridEnabledTextBox : TextBox
	{
		new const int WM_KEYDOWN = 0x100;
		const int WM_GETDLGCODE = 0x87;
		const int VK_TAB    = 0x9;
		const int VK_RETURN = 0xD;
		const int VK_ESCAPE = 0x1B;
		const uint ALFA_AFTERENTER_MSG = 0x464;

		private Control gridControl = null;

		public GridEnabledTextBox()
			: base()
		{	
		}

		public Control GridControl
		{
			get { return gridControl; }
			set { gridControl = value; }
		}

		/// <summary>
		/// Catches the keys before normal dialog processing. Returning true consumes the key, so
		/// the text box never sees it and the grid gets the message asynchronously instead. With no
		/// grid attached, this behaves like an ordinary text box.
		/// </summary>
		public override bool PreProcessMessage(ref Message m)
		{
			if (gridControl != null)
			{
				if (m.Msg == WM_KEYDOWN)
				{
					if (m.WParam.ToInt32() == VK_ESCAPE)
					{
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 0, (uint)m.WParam.ToInt32());
						return true;
					}
					if (m.WParam.ToInt32() == VK_TAB)
					{
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 1, (uint)m.WParam.ToInt32());
						return true;
					}
					// In a multiline box Enter stays in the text so line breaks can be typed.
					if (m.WParam.ToInt32() == VK_RETURN &&	!(this.Multiline))
					{
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 1, (uint)m.WParam.ToInt32());
						return true;
					}
				}
			}
			return base.PreProcessMessage(ref m);
		}

		protected override void WndProc(ref Message m)
		{
			if (gridControl != null)
			{
				if (m.Msg ==WM_GETDLGCODE)
				{
					// The base handler is skipped for this message, so only this fixed result is
					// returned.
					m.Result = new IntPtr(6);
				}
				else	base.WndProc(ref m);
			}
			else	base.WndProc(ref m);
		}
		
		// iguro nece se trage VK_RETURN I VK_TAB
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Second path to the grid for keys that reach this handler. A key already consumed by
			// PreProcessMessage does not arrive here.
			base.OnKeyDown(e);
			if (gridControl != null)
			{
				switch (e.KeyCode)
				{
					case (Keys.Return):
						if (this.Multiline == false)
							AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 1, VK_RETURN);
						break;
						
					case (Keys.Tab):
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 1, VK_TAB);
						break;
                        
					case (Keys.Escape):
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 0, VK_ESCAPE);
						break;
				}
			}
		}
	}

	public class GridEnabledButton : Button
	{
		new const int WM_KEYDOWN = 0x100;
		const int WM_GETDLGCODE = 0x87;
		const int VK_TAB    = 0x9;
		const int VK_RETURN = 0xD;
		const int VK_ESCAPE = 0x1B;
		const uint ALFA_AFTERENTER_MSG = 0x464;

		private Control gridControl = null;

		public GridEnabledButton()
			: base()
		{	
		}

		public Control GridControl
		{
			get { return gridControl; }
			set { gridControl = value; }
		}

		/// <summary>
		/// Same redirection as the text box.
		/// </summary>
		public override bool PreProcessMessage(ref Message m)
		{
			if (gridControl != null)
			{
				if (m.Msg == WM_KEYDOWN)
				{
					if (m.WParam.ToInt32() == VK_ESCAPE)
					{
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 0, (uint)m.WParam.ToInt32());
						return true;
					}
					if (m.WParam.ToInt32() == VK_TAB)
					{
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 1, (uint)m.WParam.ToInt32());
						return true;
					}
					// Unlike the text box, Enter is always redirected, because a button has no
					// multiline mode.
					if (m.WParam.ToInt32() == VK_RETURN)
					{
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 1, (uint)m.WParam.ToInt32());
						return true;
					}
				}
			}
			return base.PreProcessMessage(ref m);
		}

		protected override void WndProc(ref Message m)
		{
			if (gridControl != null)
			{
				if (m.Msg ==WM_GETDLGCODE)
				{
					m.Result = new IntPtr(6);
				}
				else	base.WndProc(ref m);
			}
			else	base.WndProc(ref m);
		}
		
		// iguro nece se trage VK_RETURN I VK_TAB
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (gridControl != null)
			{
				switch (e.KeyCode)
				{
					case (Keys.Return):
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 1, VK_RETURN);
						break;
						
					case (Keys.Tab):
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 1, VK_TAB);
						break;
                        
					case (Keys.Escape):
						AlfaWin.AlfaWin32.PostMessageA(gridControl.Handle, ALFA_AFTERENTER_MSG, 0, VK_ESCAPE);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Unlike the other two cell editors, this constructor does not set GridControl.
	/// </summary>
	public class GridColorControl : AlfaColorControl, IGridControl
	{
		private AlfaGrid grid = null;
		private GridHit  hit  = null;
		
		public GridColorControl(AlfaGrid aGrid) : base()
		{
			grid = aGrid;
		}
		public GridHit Hit
		{
			get { return hit; } 
			set { hit = value; }
		}
		
		/// <summary>
		/// Does not call base.OnEnter, so only the cursor is reset and Enter handlers are not
		/// raised.
		/// </summary>
		protected override void OnEnter(EventArgs e)
		{
			Cursor = Cursors.Default;
		}
		/// <summary>
		/// Offsets by one pixel to sit inside the cell border. For example, a cell at (40,20) sized
		/// 100x18 gives Location (41,21) and Width 100. The height is left to the control.
		/// </summary>
		public void PutIntoCell(Rectangle aCellRect)
		{
			Point loc   = aCellRect.Location;
			loc.X++;
			loc.Y++;
			Size  sz    = aCellRect.Size;
			Location = loc;
			Width    = sz.Width;
		}
	}

	public class GridCheckedCombobox : AlfaCheckedComboBox, IGridControl
	{
		private AlfaGrid grid = null;
		private GridHit  hit  = null;
		
		public GridCheckedCombobox(AlfaGrid aGrid) : base()
		{
			grid        = aGrid;
			// Points the combobox's own key redirection at the grid that hosts it.
			GridControl = aGrid;
		}
		public GridHit Hit
		{
			get { return hit; } 
			set { hit = value; }
		}
		
		protected override void OnEnter(EventArgs e)
		{
			Cursor = Cursors.Default;
		}
		public void PutIntoCell(Rectangle aCellRect)
		{
			Point loc   = aCellRect.Location;
			loc.X++;
			loc.Y++;
			Size  sz    = aCellRect.Size;
			Location = loc;
			Width    = sz.Width;
		}
	}

	public class GridSearchControl : AutoSuggestSearchControl, IGridControl
	{
		private AlfaGrid grid = null;
		private GridHit  hit  = null;
		
		public GridSearchControl(AlfaGrid aGrid, AlfaModelSource aMS, string aClassName) : base(aMS, aClassName)
		{
			grid        = aGrid;
			// Same as the other constructor: both the hosting grid and the key-redirection target
			// are the grid.
			GridControl = aGrid;
		}
		
		public GridSearchControl(AlfaGrid aGrid, AlfaView aView, AlfaControl aControl) : base(aView, aControl)
		{
			grid            = aGrid;
			GridControl     = aGrid;
		}
		
		private bool bMultipleValues = false;
		
		public bool MultipleValues
		{
			get { return bMultipleValues; }
			set { bMultipleValues = value; }
		}
		
		public GridHit Hit
		{
			get { return hit; } 
			set { hit = value; }
		}
		
		protected override void OnEnter(EventArgs e)
		{
			Cursor = Cursors.Default;
		}
		public void PutIntoCell(Rectangle aCellRect)
		{
			Point loc   = aCellRect.Location;
			loc.X++;
			loc.Y++;
			Size  sz    = aCellRect.Size;
			Location = loc;
			Width    = sz.Width;
		}
	}
}
