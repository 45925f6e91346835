/*
 * Shows suggestions for an AutoSuggestTextBox in a borderless, topmost popup form that holds one
 * list box and is never activated. ResetContent copies the edit box's ListSource into the list,
 * and CalculateGeometry then sizes and places the form beside the edit box on the primary screen.
 * Once shown, the form registers itself as an application-wide message filter. Mouse moves
 * highlight the item under the cursor, a left click on an item calls back into the edit box's
 * ActivatePopupItem, and clicks outside both the popup and the edit box hide it. ControlEdit must
 * be set before content is reset or any click is filtered.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

using PrideRen;

namespace BellaTra
{
    public class AutoSuggestPopUp : System.Windows.Forms.Form, System.Windows.Forms.IMessageFilter
	{
		/// <summary>
		/// The edit box this popup serves. Its Parent and Bounds position the popup and decide
		/// which clicks count as inside the edit box, and its ListSource supplies the items.
		/// </summary>
		private AutoSuggestTextBox ctrlEdit;
        private System.Windows.Forms.ListBox listBox;
		
		#region Windows API members
		private const int WM_MOUSEACTIVATE = 0x0021;
		private const int MA_NOACTIVATE = 3;
		private const int MA_NOACTIVATEANDEAT = 4;
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const int WM_MOUSEWHEEL = 0x020A;
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int WM_NCRBUTTONDOWN = 0x00A4;
        private const int WM_NCMBUTTONDOWN = 0x00A7;
        private const int WM_LBUTTONDBLCLK = 0x0203;

        private const int WS_CAPTION = 0x00C00000;
        private const int WS_BORDER = 0x00800000;
        private const int WS_POPUP = unchecked((int)0x80000000);
        private const int WS_EX_CONTROLPARENT = 0x00010000;
        private const int WS_EX_TOPMOST = 0x00000008;
        private const int WS_EX_NOPARENTNOTIFY = 0x00000004;
		#endregion

		public AutoSuggestPopUp()
		{
			StartPosition = FormStartPosition.Manual;
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;

			Size = new System.Drawing.Size(100, 100);

			listBox = new System.Windows.Forms.ListBox();
			listBox.BorderStyle = BorderStyle.None;
			listBox.SelectionMode = System.Windows.Forms.SelectionMode.One;
			listBox.Dock = DockStyle.Fill;
			// Lets the list box fill exactly the height CalculateGeometry gives the form, instead
			// of snapping to whole rows.
			listBox.IntegralHeight = false;
			Controls.Add(listBox);
			VScroll = false;
			HScroll = false;
		}


        #region Public members
		public AutoSuggestTextBox ControlEdit
		{
			get {return ctrlEdit;}
			set {ctrlEdit = value;}
		}

        #endregion

		/// <summary>
		/// Answering WM_MOUSEACTIVATE with MA_NOACTIVATE stops a click on the popup from taking
		/// activation, and so focus, away from the edit box's window, so typing keeps going there.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_MOUSEACTIVATE)
			{
				m.Result = (IntPtr) MA_NOACTIVATE;
				return;
			}
			base.WndProc(ref m);
		}

        #region IMessageFilter implementation

		/// <summary>
		/// Returning true swallows the message before it is dispatched to any window of the
		/// application. The filter stays registered after the popup is merely hidden, so it acts
		/// only while Visible. While visible, double clicks and wheel messages are swallowed
		/// everywhere, moves pass through, and other button presses may hide the popup but are
		/// never swallowed.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
            if (Visible)
            {
                switch (m.Msg)
                {
					case WM_LBUTTONDBLCLK:
					case WM_MOUSEWHEEL:
						{
							return true;
						}
                    case WM_MOUSEMOVE:
                        {
                            CheckMouseMove();
                        }
                        break;
                    case WM_LBUTTONDOWN:
                        {
                            return CheckMouseDownActivation();
                        }
                    case WM_NCLBUTTONDOWN:
                    case WM_NCRBUTTONDOWN:
                    case WM_NCMBUTTONDOWN:
                    case WM_RBUTTONDOWN:
                    case WM_MBUTTONDOWN:
                        {
                            return CheckMouseDown();
                        }
                }
            }
			return false;
		}

        private void CheckMouseMove()
        {
            // Uses the screen cursor position rather than the message's coordinates, because the
            // filter sees messages aimed at any window. IndexFromPoint returns -1 between or past
            // the items, which clears the selection.
            Point pt = Cursor.Position;
            if (this.Bounds.Contains(pt))
            {
                Point localPoint = this.PointToClient(pt);
                int nItemUnderMouse = listBox.IndexFromPoint(localPoint);

                listBox.SelectedIndex = nItemUnderMouse;
            }
        }

		private bool CheckMouseDown()
		{
			Point pt = Cursor.Position;

			// Edit box bounds are in its parent's client coordinates and are converted to screen
			// coordinates to compare with the cursor. A press inside the edit box keeps the popup
			// open.
			System.Drawing.Rectangle rect = ctrlEdit.Parent.RectangleToScreen(ctrlEdit.Bounds);
			if (rect.Contains(pt))
				return false;

			if (!Bounds.Contains(pt))
			{
				// Hides without closing, so OnFormClosed does not run and the message filter stays
				// installed.
				Visible = false;
			}
			return false;
		}

		/// <summary>
		/// A left press inside the popup is always swallowed, even off any item, so the list box
		/// itself never handles it. A hit item is selected first because ActivatePopupItem reads
		/// the selection.
		/// </summary>
		private bool CheckMouseDownActivation()
		{
			Point pt = Cursor.Position;

			System.Drawing.Rectangle rect = ctrlEdit.Parent.RectangleToScreen(ctrlEdit.Bounds);
			if (rect.Contains(pt))
				return false;

			if (!Bounds.Contains(pt))
			{
				Visible = false;
				return false;
			}
			else
			{
        		Point localPoint = PointToClient(pt);

		            int nItemUnderMouse = listBox.IndexFromPoint(localPoint);
				if (nItemUnderMouse != -1)
				{
					listBox.SelectedIndex = nItemUnderMouse;
					ctrlEdit.ActivatePopupItem();
				}
				
				return true;
			}
		}
		#endregion

		#region Override methods
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Application.RemoveMessageFilter(this);
			base.OnFormClosed(e);
		}

		protected override void OnShown(EventArgs e)
		{
			Application.AddMessageFilter(this);
			base.OnShown(e);
		}

		/// <summary>
		/// Strips the caption and adds a popup style with a thin border. Clears WS_EX_CONTROLPARENT
		/// and adds topmost and no-parent-notify extended styles.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
                cp.Style &= (~WS_CAPTION); //Убираем заголовок и рамку диалога
                cp.Style |= WS_POPUP | WS_BORDER; // Добавляем стиль всплывающего окна с тонкой рамкой
				cp.ExStyle &= ~WS_EX_CONTROLPARENT;
				cp.ExStyle |= WS_EX_TOPMOST | WS_EX_NOPARENTNOTIFY;
				return cp;
			}
		}

		/// <summary>
		/// Makes setting Visible to true show the form without taking focus from the edit box.
		/// </summary>
		protected override bool ShowWithoutActivation
		{
			get{return true;}
		}
        #endregion

        #region Public implementation

		public void ClearContent()
		{
			listBox.BeginUpdate();
			listBox.Items.Clear();
			listBox.EndUpdate();
		}

        public int SelectedIndex
        {
			get {return listBox.SelectedIndex;}
			set 
            {
				listBox.SelectedIndex = value;
				// Clearing the selection also scrolls back to the top, so the next Down starts
				// from the first row.
				if(value == -1)
				{
					listBox.TopIndex = 0;
				}
			}
        }

		public int GetItemsCount()
        {
			return listBox.Items.Count;
		}

		public object GetItem(int anItemIndex)
        {
			return listBox.Items[anItemIndex];
		}

		/// <summary>
		/// Rebuilds the items in list order between BeginUpdate and EndUpdate so the list repaints
		/// once. It then recomputes geometry, which hides the popup when no items remain.
		/// </summary>
		public void ResetContent()
		{
			AutoSuggestList enList = ctrlEdit.ListSource;

			listBox.BeginUpdate();
			listBox.Items.Clear();

			if (!enList.IsEmpty())
			{
				for (int i = 0; i < enList.Count; i++)
				{
					object anItem = enList[i];
					listBox.Items.Add(anItem);
				}
			}
			listBox.EndUpdate();
			CalculateGeometry();
		}

		private void CalculateGeometry()
		{
			int nDesiredWidth = 0, nDesiredHeight = 0;

			for (int i = 0; i < listBox.Items.Count; i++)
			{
				string sItem = listBox.Items[i].ToString();

				// Measures against an unbounded size with NoPrefix so each item is measured on one
				// line and an ampersand is drawn rather than treated as a mnemonic.
				Size itemRect = new Size(int.MaxValue, int.MaxValue);
                
				itemRect = System.Windows.Forms.TextRenderer.MeasureText(sItem, listBox.Font, itemRect, TextFormatFlags.NoPrefix);
				int nIncrement = itemRect.Width;

				nDesiredWidth = Math.Max(nDesiredWidth, nIncrement);
			}

			// Adds two pixels to the widest item's width.
			nDesiredWidth += 2;

			// Screen position of the edit box's top-left corner, the anchor for both axes.
			System.Drawing.Point startPoint = ctrlEdit.Parent.PointToScreen(ctrlEdit.Location);
			
			int nEditWidth = ctrlEdit.Width;
			System.Drawing.Point ptNewLoc = startPoint;

			int nItemsToShow = listBox.Items.Count;

			if (nItemsToShow == 0)
			{
				Visible = false;
				return;
			}

			// Caps the visible rows and reserves width for the vertical scroll bar. For example,
			// 12 items with MaxShowItems 7 and a 13-pixel item height give a height of 7 * 13 + 5
			// = 96.
			if (nItemsToShow > ctrlEdit.MaxShowItems)
			{
				nDesiredWidth += System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
				nItemsToShow = ctrlEdit.MaxShowItems;
			}

			int nItemHeight = listBox.GetItemHeight(0);
			nDesiredHeight = nItemsToShow * nItemHeight + 5;

			nDesiredWidth = Math.Max(nEditWidth, nDesiredWidth);

			//Прижимаем к правому краю экрана
			int nScreenWidth = Screen.PrimaryScreen.Bounds.Width;

			// Pixels the popup would extend past the primary screen's right edge if left-aligned
			// with the edit box. For example, with X 900, width 200 and a screen 1024 wide, the
			// value is 76, so the popup tries right alignment.
			int nOffset = startPoint.X + nDesiredWidth - nScreenWidth;			
			
			listBox.HorizontalScrollbar = false;

			if (nOffset >= 0)
			{
				// Left edge the popup would have if right-aligned with the edit box. With X 900,
				// edit width 150 and width 200 this is 850, which is positive, so the popup sits
				// at 850.
				int nLeftEdge = startPoint.X + nEditWidth - nDesiredWidth;

				if (nLeftEdge <= 0)
				{
					// When neither alignment fits, the width shrinks and a horizontal scroll bar
					// is added. With X 100, edit width 150, width 1100 and screen width 1024, the
					// offset is 176 and the left edge is -850, so the width becomes 904 at X 100.
					// With X 900, edit width 100 and width 1100, the offset is 976 and the left
					// edge is -100, so the width becomes 980 at X 20.
					if (Math.Abs(nLeftEdge) > nOffset)
					{
						//Мы не можем выйти за пределы экрана справа,
						//мы не можем выйти за пределы экрана слева,
						//ничего не делаем!
						nDesiredWidth -= nOffset+20;
						ptNewLoc.X = startPoint.X;
					}
					else
					{
						//Мы не можем выйти за пределы экрана справа, переходим даже физически
						//за левый край экрана ввода, но по левому краю экрана даже не в одну цифру
						//так как не получится, скроллим горизонтальный скроллбар
						
						nDesiredWidth -= Math.Abs(nLeftEdge) + 20;
						ptNewLoc.X = startPoint.X + nEditWidth - nDesiredWidth;
					}
					listBox.HorizontalScrollbar = true;
					nDesiredHeight += System.Windows.Forms.SystemInformation.HorizontalScrollBarHeight;
				}
				else
				{
					//как можем, следуем по правому краю экрана ввода, если не выходим за
					//пределы экрана
					ptNewLoc.X = startPoint.X + nEditWidth - nDesiredWidth;
				}
			}
           
			//Прижимаем к нижнему краю экрана
			int nScreenHeight = Screen.PrimaryScreen.Bounds.Height;
			// If the popup would run past the bottom of the primary screen, it is placed above the
			// edit box with a one-pixel gap.
			if (startPoint.Y + ctrlEdit.Height + nDesiredHeight > nScreenHeight)
			{
				ptNewLoc.Y = startPoint.Y - nDesiredHeight - 1;
			}
			else
			{
				//Располагаем под окном ввода
				ptNewLoc.Y = startPoint.Y + ctrlEdit.Height;
			}

			Width = nDesiredWidth;
			Height = nDesiredHeight;
			Location = ptNewLoc;
		}
		#endregion
	}
}
