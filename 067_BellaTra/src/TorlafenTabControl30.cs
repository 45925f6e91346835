/*
 * Draws a custom tab strip where a UserControl keeps an ordered list of AlfaPage30 controls,
 * paints a button for each visible page across a top strip, and shows only the selected page
 * inside a content panel. Mouse clicks, picks from the drop-down page menu and the drag-and-drop
 * helpers all turn a position into an index into that list, and a page switch goes through
 * SelectPage. SelectPage swaps the content panel's child, raises OnSelectPage and scrolls the
 * strip. Painting, click testing, hovering and point lookup share one layout rule: start at index
 * xScroll, skip hidden pages, and advance by ButtonWidth plus pageInterval. Pages work out their
 * button width from their caption and call back into the owner when made visible or hidden.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
	{
	/// <summary>
	/// Holds grey palette colors and one-pixel drawing helpers; each color property builds a new
	/// opaque Color on every read.
	/// </summary>
	public class AlfaTabUtils
		{
		public static Color ExtraLightControl => Color.FromArgb(250, 250, 250);

		public static Color AlfaLightLightControl => Color.FromArgb(240, 240, 240);

		public static Color AlfaLightControl => Color.FromArgb(217, 217, 217);

		public static Color AlfaControl => Color.FromArgb(224, 224, 224);

		public static Color AlfaDarkControl => Color.FromArgb(200, 200, 200);

		public static Color AlfaDarkDarkControl => Color.FromArgb(150, 150, 150);

		public static Color AlfaRedControl => Color.FromArgb(255, 0, 0);

		public static Color Color131 => Color.FromArgb(131, 131, 131);

		public static Color Color137 => Color.FromArgb(137, 137, 137);

		public static Color Color154 => Color.FromArgb(154, 154, 154);

		public static Color Color161 => Color.FromArgb(161, 161, 161);

		public static Color Color166 => Color.FromArgb(166, 166, 166);

		public static Color Color177 => Color.FromArgb(177, 177, 177);

		public static Color Color184 => Color.FromArgb(184, 184, 184);

		public static Color Color190 => Color.FromArgb(190, 190, 190);

		public static Color Color195 => Color.FromArgb(195, 195, 195);

		public static Color Color201 => Color.FromArgb(201, 201, 201);

		public static Color Color206 => Color.FromArgb(206, 206, 206);

		public static Color Color207 => Color.FromArgb(207, 207, 207);

		public static Color Color219 => Color.FromArgb(219, 219, 219);

		public static Color Color225 => Color.FromArgb(225, 225, 225);

		public static Color Color228 => Color.FromArgb(228, 228, 228);

		public static Color Color255 => Color.FromArgb(255, 255, 255);

		/// <summary>
		/// A zero-length line is drawn as a filled 1x1 rectangle at (x1, y1), so it still marks
		/// exactly one pixel; the pen or brush is disposed on both paths.
		/// </summary>
		public static void DrawLine(Graphics aGr, Color aCol, int x1, int y1, int x2, int y2)
			{
			if (x1 == x2 && y1 == y2)
				{
				SolidBrush lBrush = new SolidBrush(aCol);
				Rectangle lRect = new Rectangle(x1, y1, 1, 1);
				aGr.FillRectangle(lBrush, lRect);
				lBrush.Dispose();
				return;
				}
			Pen lPen = new Pen(aCol, 1);
			aGr.DrawLine(lPen, x1, y1, x2, y2);
			lPen.Dispose();
			}

		public static void DrawPixel(Graphics aGr, Color aCol, int x1, int y1)
			{
			SolidBrush lBrush = new SolidBrush(aCol);
			Rectangle lRect = new Rectangle(x1, y1, 1, 1);
			aGr.FillRectangle(lBrush, lRect);
			lBrush.Dispose();
			}
		}


	public class AlfaTabControl30 : UserControl
		{
		/// <summary>
		/// Public delegate fields that are invoked directly. OnBeforeSelectPage gets the currently
		/// shown page as sender and can set Cancel to veto a switch from a click or a menu pick;
		/// SelectPage itself never consults it.
		/// </summary>
		public CancelEventHandler OnBeforeSelectPage;
		public EventHandler OnSelectPage;
		/// <summary>
		/// Index into pages of the shown page; becomes -1 when that page is removed.
		/// </summary>
		public int selectedPage;

		private Color tabBackColor = ColorTranslator.FromHtml("#D4DCDE");
		private Color tabShadowColor = ColorTranslator.FromHtml("#8D9192");
		private Color pageBackColor = ColorTranslator.FromHtml("#E7EBEF");
		private Color pageForeColor = ColorTranslator.FromHtml("#333230");
		private Color inactivePageBackColor = ColorTranslator.FromHtml("#B7C5C6");
		private Color inactivePageForeColor = ColorTranslator.FromHtml("#333230");
		/// <summary>
		/// Gap in pixels after each tab button; its first 3 pixels are painted as the tab's shadow.
		/// </summary>
		private int pageInterval = 6;

		/// <summary>
		/// Order here is the tab order and defines PageIndex; every entry is cast to AlfaPage30.
		/// </summary>
		private ArrayList pages = new ArrayList();
		/// <summary>
		/// Index of the first page drawn in the strip, not a pixel offset.
		/// </summary>
		private int xScroll = 0;
		private StringFormat format = new StringFormat();
		/// <summary>
		/// Keyed by the int passed to CreatePageToolTip and looked up by the hovered page's
		/// PageIndex.
		/// </summary>
		private Hashtable toolTipHash = new Hashtable();
		private ToolTip toolTip;
		/// <summary>
		/// Last hovered PageIndex, so the tooltip is only rebuilt when the pointer moves to a
		/// different tab.
		/// </summary>
		private int pageUnderMouse = -1;

		private IContainer components;
		private AlfaDoubleBufferedPanel topPanel;
		private AlfaDoubleBufferedPanel scrollPanel;
		private AlfaDoubleBufferedPanel tabContainer;
		private AlfaDoubleBufferedPanel contentPanel;
		private ImageList imageList1;
		private ToolStrip toolStrip1;
		private ToolStripDropDownButtonEx sbPages;

		public AlfaTabControl30()
			{
			InitializeComponent();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			BackColor = tabBackColor;
			DoubleBuffered = true;
			sbPages.ToolTipText = AlfaCore.Tr.Translate("Switch Page");
			toolTip = new ToolTip();
			toolTip.IsBalloon = true;
			toolTip.UseFading = true;
			}

		protected override void Dispose(bool disposing)
			{
			if (disposing)
				{
				if (components != null)
					{
					components.Dispose();
					}
				// Only the selected page is a child of contentPanel, so every page in the list is
				// disposed here explicitly.
				for (int i = 0; i < pages.Count; ++i)
					{
					((AlfaPage30)pages[i]).Dispose();
					}
				if (toolTip != null)
					{
					toolTip.RemoveAll();
					toolTip.Dispose();
					toolTip = null;
					}
				if (format != null)
					{
					format.Dispose();
					format = null;
					}
				toolTipHash.Clear();
				}
			base.Dispose(disposing);
			}
		#region Public ------------------------------------------------------------
		public Color PageBackColor
			{
			get { return pageBackColor; }
			set { pageBackColor = value; }
			}

		public Color PageForeColor
			{
			get { return pageForeColor; }
			set { pageForeColor = value; }
			}
		public Color InactivePageBackColor
			{
			get { return inactivePageBackColor; }
			set { inactivePageBackColor = value; }
			}

		public Color InactivePageForeColor
			{
			get { return inactivePageForeColor; }
			set { inactivePageForeColor = value; }
			}

		public int PageInterval
			{
			get { return pageInterval; }
			set { pageInterval = value; }
			}

		public int PageCount
			{
			get { return pages.Count; }
			}

		public ArrayList Pages
			{
			get { return pages; }
			}

		/// <summary>
		/// Wraps the hint and stores it: once more than 80 characters have passed since the last
		/// break, the next space, comma, period or semicolon is replaced by CRLF and the counter
		/// restarts. With a separator at index 85, characters 0-84 come first, then CRLF, and that
		/// separator is dropped. An empty hint leaves any earlier tip in place.
		/// </summary>
		public void CreatePageToolTip(int aPage, string aHint)
			{
			if (aHint == "")
				{
				return;
				}
			int lMax = 80;
			string lRes = "";
			int i = 0;
			int lSplitCount = 0;
			while (i < aHint.Length)
				{
				++lSplitCount;
				if (lSplitCount > lMax)
					{
					if (aHint[i] == ' ' || aHint[i] == ',' || aHint[i] == '.' || aHint[i] == ';')
						{
						lRes += "\r\n";
						lSplitCount = 0;
						++i;
						continue;
						}
					}
				lRes += aHint[i];
				++i;
				}
			toolTipHash[aPage] = lRes;
			}

		/// <summary>
		/// Appends the page at the end; when bActive it becomes the selected page and the only
		/// child of contentPanel, without raising OnSelectPage or refreshing the strip.
		/// </summary>
		public AlfaPage30 CreatePage(string aPageCaption, bool bActive)
			{
			AlfaPage30 lPage = new AlfaPage30(this, aPageCaption);
			lPage.Dock = DockStyle.Fill;
			lPage.BackColor = pageBackColor;
			pages.Add(lPage);
			if (bActive)
				{
				selectedPage = pages.IndexOf(lPage);
				contentPanel.Controls.Clear();
				contentPanel.Controls.Add(lPage);
				}
			CreatePageMenu();
			return lPage;
			}

		/// <summary>
		/// An out-of-range index changes nothing but the menu. Removing a page before the selected
		/// one shifts the index so the same page stays selected (selected 3, remove 1 gives 2);
		/// removing the selected page leaves no selection.
		/// </summary>
		public void RemovePage(int aPageIndex)
			{
			Control lPage = FindPageByIndex(aPageIndex);
			
			if (lPage != null)
				{
				pages.Remove(lPage);
				if (aPageIndex < selectedPage)
					{
					--selectedPage;
					}
				else if (aPageIndex == selectedPage)
					{
					selectedPage = -1;
					}
				contentPanel.Controls.Remove(lPage);
				lPage.Dispose();
				}
			CreatePageMenu();
			}

		/// <summary>
		/// Returns null for a negative index or one at or past Count.
		/// </summary>
		public AlfaPage30 FindPageByIndex(int aPageIndex)
			{
			for (int i = 0; i < pages.Count; ++i)
				{
				if (i == aPageIndex)
					{
					return (AlfaPage30)pages[i];
					}
				}
			return null;
			}

		/// <summary>
		/// Shows the drop-down panel only when the visible buttons plus gaps exceed Width minus
		/// Padding.Left, and always resets scrolling to the first page. Visible widths 60, 80 and
		/// 50 with gap 6 sum to 208, so in a 200-wide control the panel appears.
		/// </summary>
		public void RescanVisiblePages()
			{
			int totalWidth = 0;
			for (int i = 0; i < pages.Count; ++i)
				{
				AlfaPage30 lPage = (AlfaPage30)pages[i];
				if (lPage.Visible)
					{
					totalWidth += lPage.ButtonWidth + pageInterval;
					}
				}
			if (totalWidth <= this.Width - this.Padding.Left)
				{
				scrollPanel.Visible = false;
				xScroll = 0;
				Refresh();
				return;
				}
			scrollPanel.Visible = true;
			xScroll = 0;
			Refresh();
			}

		/// <summary>
		/// An invalid index is ignored. The page is added with layout suspended, then the event
		/// fires, then xScroll is recomputed before topPanel repaints, so the strip draws with the
		/// new scroll.
		/// </summary>
		public void SelectPage(int aPageIndex)
			{
			AlfaPage30 lPage = FindPageByIndex(aPageIndex);
			if (lPage != null)
				{
				selectedPage = aPageIndex;
				contentPanel.Controls.Clear();
				lPage.SuspendLayout();
				contentPanel.Controls.Add(lPage);
				lPage.ResumeLayout(true);
				lPage.Select();
				if (OnSelectPage != null)
					{
					EventArgs lArgs = new EventArgs();
					OnSelectPage(lPage, lArgs);
					}
				MakePageVisible(lPage);
				topPanel.Refresh();
				}
			}

		#endregion
		#region Private ------------------------------------------------------------
		/// <summary>
		/// Walks from the page back toward index 0, summing visible widths; when the sum reaches
		/// contentPanel.Width, xScroll becomes the index after the one that crossed. With 100-wide
		/// buttons, gap 6 and width 300, page 4 gives 106, 212, then 318 at i=2, so xScroll is 3.
		/// If the sum never reaches the width, xScroll stays 0.
		/// </summary>
		private void MakePageVisible(AlfaPage30 aPage)
			{
			xScroll = 0;
			int index = pages.IndexOf(aPage);
			int poscount = 0;
			for (int i = index; i >= 0; --i)
				{
				AlfaPage30 page = (AlfaPage30)pages[i];
				if (page.Visible)
					{
					poscount += (page.ButtonWidth + pageInterval);
					if (poscount >= contentPanel.Width)
						{
						xScroll = i + 1;
						return;
						}
					}
				}
			}

		/// <summary>
		/// Each visible page from xScroll gets a full-height rectangle with its caption centered,
		/// then a 3-pixel shadow column from y=1 at its right edge; drawing stops once xpos reaches
		/// the panel width. One brush is reused by changing its color.
		/// </summary>
		private void OnPaintTabs(object sender, PaintEventArgs e)
			{
			Panel p = (Panel)sender;
			SolidBrush lBrush = new SolidBrush(pageBackColor);
			int xpos = 0;
			for (int i = xScroll; i < pages.Count; ++i)
				{
				AlfaPage30 lPage = (AlfaPage30)pages[i];
				if (lPage.Visible)
					{
					Color lBackColor = inactivePageBackColor;
					Color lForeColor = inactivePageForeColor;
					Font lFont = Font;
					if (i == selectedPage)
						{
						lBackColor = pageBackColor;
						lForeColor = pageForeColor;
						}
					Rectangle lTabRect = new Rectangle(xpos, 0, lPage.ButtonWidth, p.Height);
					lBrush.Color = lBackColor;
					e.Graphics.FillRectangle(lBrush, lTabRect);
					lBrush.Color = lForeColor;
					e.Graphics.DrawString(lPage.Caption, lFont, lBrush, lTabRect, format);
					xpos = xpos + lPage.ButtonWidth;
					lTabRect = new Rectangle(xpos, 1, 3, p.Height);
					lBrush.Color = tabShadowColor;
					e.Graphics.FillRectangle(lBrush, lTabRect);
					xpos = xpos + pageInterval;
					if (xpos >= p.Width)
						{
						break;
						}
					}
				}
			lBrush.Dispose();
			}

		/// <summary>
		/// Runs on mouse down. The hit test includes both ends, so pixel xpos+ButtonWidth belongs
		/// to the page and the rest of the gap hits nothing. Clicking the selected tab does
		/// nothing, and the veto runs only while a page is shown.
		/// </summary>
		private void OnTabClicked(object sender, MouseEventArgs e)
			{
			int xpos = 0;
			for (int i = xScroll; i < pages.Count; ++i)
				{
				AlfaPage30 lPage = (AlfaPage30)pages[i];
				if (lPage.Visible)
					{
					if (e.X >= xpos && e.X <= (xpos + lPage.ButtonWidth))
						{
						if (i == selectedPage)
							{
							return;
							}
						if (OnBeforeSelectPage != null && contentPanel.Controls.Count > 0)
							{
							CancelEventArgs lEventArgs = new CancelEventArgs();
							OnBeforeSelectPage(contentPanel.Controls[0], lEventArgs);
							if (lEventArgs.Cancel)
								{
								return;
								}
							}
						SelectPage(i);
						return;
						}
					xpos = xpos + lPage.ButtonWidth + pageInterval;
					}
				}
			return;
			}

		/// <summary>
		/// Paints 3-pixel bands along the bottom and right edges, inset 3 from the top-left; the
		/// panel's Padding of 3 on those sides keeps the docked page off them.
		/// </summary>
		private void OnPaintShadow(object sender, PaintEventArgs e)
			{
			Panel p = (Panel)sender;
			SolidBrush lBrush = new SolidBrush(tabShadowColor);

			Rectangle lRect = new Rectangle(3, p.Height - 3, p.Width - 3, 3);
			e.Graphics.FillRectangle(lBrush, lRect);

			lRect = new Rectangle(p.Width - 3, 3, 3, p.Height-3);
			e.Graphics.FillRectangle(lBrush, lRect);
			lBrush.Dispose();
			}

		/// <summary>
		/// When the hovered tab changes, old tips are cleared and that page's tip, if any, is set
		/// on the whole tabContainer. The cursor is a hand over unselected tabs and the default
		/// elsewhere.
		/// </summary>
		private void OnTabMouseMove(object sender, MouseEventArgs e)
			{
			Panel p = (Panel)sender;
			int xpos = 0;
			for (int i = xScroll; i < pages.Count; ++i)
				{
				AlfaPage30 lPage = (AlfaPage30)pages[i];
				if (lPage.Visible)
					{
					if (e.X >= xpos && e.X <= (xpos + lPage.ButtonWidth))
						{
						if (pageUnderMouse != lPage.PageIndex)
							{
							toolTip.RemoveAll();
							pageUnderMouse = lPage.PageIndex;
							string lTip = (string)toolTipHash[lPage.PageIndex];
							if (!string.IsNullOrEmpty(lTip))
								{
								toolTip.SetToolTip(tabContainer, lTip);
								}
							}

						if (i == selectedPage)
							{
							p.Cursor = Cursors.Default;
							return;
							}
						else
							{
							p.Cursor = Cursors.Hand;
							return;
							}
						}
					xpos = xpos + lPage.ButtonWidth + pageInterval;
					}
				}
			p.Cursor = Cursors.Default;
			}

		/// <summary>
		/// The item's Tag holds the page, and its index is read at click time, so a reorder after
		/// the menu was built still resolves to the right page.
		/// </summary>
		protected void OnSelectPageMenuItem(object sender, EventArgs e)
			{
			int index = ((AlfaPage30)((ToolStripMenuItem)sender).Tag).PageIndex;
			if (index == selectedPage)
				{
				return;
				}
			if (OnBeforeSelectPage != null && contentPanel.Controls.Count > 0)
				{
				CancelEventArgs lEventArgs = new CancelEventArgs();
				OnBeforeSelectPage(contentPanel.Controls[0], lEventArgs);
				if (lEventArgs.Cancel)
					{
					return;
					}
				}
			SelectPage(index);
			}

		/// <summary>
		/// Rebuilt from scratch on each call; hidden pages get no item.
		/// </summary>
		private void CreatePageMenu()
			{
			sbPages.DropDownItems.Clear();
			for (int i = 0; i < pages.Count; ++i)
				{
				AlfaPage30 lPage = (AlfaPage30)pages[i];
				if (lPage.Visible)
					{
					ToolStripMenuItem lMenu = new ToolStripMenuItem();
					lMenu.Tag = lPage;
					lMenu.ForeColor = Color.FromArgb(51, 51, 51);
					lMenu.Name = lPage.Name;
					lMenu.Text = lPage.Caption;
					lMenu.AutoToolTip = false;
					lMenu.DisplayStyle = ToolStripItemDisplayStyle.Text;
					lMenu.Click += OnSelectPageMenuItem;
					sbPages.DropDownItems.Add(lMenu);
					}
				}
			}

		public void sbPages_DropDownOpening(object sender, EventArgs e)
			{
			CreatePageMenu();
			}

		/// <summary>
		/// Rebuilds the menu, then opens it from code.
		/// </summary>
		public void OnShowDropDownForm(object sender, MouseEventArgs e)
			{
			CreatePageMenu();
			sbPages.ShowDropDown();
			}
		#endregion
		#region for drag&drop
		/// <summary>
		/// Height of the strip above the page area.
		/// </summary>
		public  int TopPanelHeight
			{
			get {return topPanel.Height;}
			}

		/// <summary>
		/// aPoint is in this control's client coordinates; both sides are compared in screen
		/// coordinates.
		/// </summary>
		public bool PointInPageSpace(Point aPoint)
			{
			Point lPoint = PointToScreen(aPoint);
			Rectangle lRect = contentPanel.Parent.RectangleToScreen(contentPanel.Bounds);
			return (lRect.Contains(lPoint));
			}

		/// <summary>
		/// Returns selectedPage inside the page area, the index of the button under the point in
		/// the strip, and -1 elsewhere, including gaps between buttons.
		/// </summary>
		public int PageIndexByPoint(Point aPont)
			{
			int lRes = -1;
			Point lPoint = PointToScreen(aPont);
			Rectangle lRectCont = contentPanel.Parent.RectangleToScreen(contentPanel.Bounds);
			if (lRectCont.Contains(lPoint))
				{
				lRes = selectedPage;
				}
			Rectangle lRectTop = topPanel.Parent.RectangleToScreen(topPanel.Bounds);
			if (lRectTop.Contains(lPoint))
				{
				Point lPoint2 = topPanel.PointToClient(lPoint);
				int xpos = 0;
				for (int i = xScroll; i < pages.Count; ++i)
					{
					AlfaPage30 lPage = (AlfaPage30)pages[i];
					if (lPage.Visible)
						{
						if (lPoint2.X >= xpos && lPoint2.X <= (xpos + lPage.ButtonWidth))
							{
							lRes = i;
							break;
							}
						xpos = xpos + lPage.ButtonWidth + pageInterval;
						}
					}
				}
			return lRes;
			}

		/// <summary>
		/// Removes the page, then inserts it at newPos or appends when newPos is past the end, and
		/// shifts selectedPage to keep the same page selected. With A B C D, C selected and A moved
		/// from 0 to 3, the list becomes B C D A and the selection goes from 2 to 1, still C.
		/// </summary>
		public void MovePageToPos(AlfaPage30 aPage, int newPos)
			{
			int curPos = pages.IndexOf(aPage);
			if (curPos >= 0 && curPos != newPos)
				{
				pages.RemoveAt(curPos);
				if (newPos < pages.Count)
					{
					pages.Insert(newPos, aPage);
					}
				else
					{
					pages.Add(aPage);
					}
				int posMin = Math.Min(curPos, newPos);
				int posMax = Math.Max(curPos, newPos);
				if (selectedPage == curPos)
					{
					selectedPage = pages.IndexOf(aPage);
					}
				else if (selectedPage == newPos)
					{
					selectedPage = curPos < newPos ? newPos - 1 : newPos + 1;
					}
				else if (selectedPage > posMin && selectedPage < posMax)
					{
					selectedPage = curPos < newPos ? selectedPage - 1 : selectedPage + 1;
					}
				topPanel.Refresh();
				}
			}

		#endregion

		private void OnShowDropDownForm(object sender, EventArgs e)
			{

			}

		/// <summary>
		/// Lays out a 30-pixel topPanel docked at the top, holding the painted tabContainer and a
		/// right-docked scrollPanel with the drop-down button, and a contentPanel filling the rest.
		/// </summary>
		private void InitializeComponent()
			{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaTabControl30));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.contentPanel = new BellaTra.AlfaDoubleBufferedPanel();
			this.topPanel = new BellaTra.AlfaDoubleBufferedPanel();
			this.scrollPanel = new BellaTra.AlfaDoubleBufferedPanel();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.sbPages = new BellaTra.ToolStripDropDownButtonEx();
			this.tabContainer = new BellaTra.AlfaDoubleBufferedPanel();
			this.topPanel.SuspendLayout();
			this.scrollPanel.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.White;
			this.imageList1.Images.SetKeyName(0, "TabControlDropDown.bmp");
			this.imageList1.Images.SetKeyName(1, "TabControlDropDown_Selected.bmp");
			// 
			// contentPanel
			// 
			this.contentPanel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.contentPanel.Location = new System.Drawing.Point(0, 30);
			this.contentPanel.Name = "contentPanel";
			this.contentPanel.Padding = new System.Windows.Forms.Padding(0, 0, 3, 3);
			this.contentPanel.Size = new System.Drawing.Size(464, 276);
			this.contentPanel.TabIndex = 3;
			this.contentPanel.TabStop = false;
			this.contentPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintShadow);
			// 
			// topPanel
			// 
			this.topPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(220)))), ((int)(((byte)(222)))));
			this.topPanel.Controls.Add(this.scrollPanel);
			this.topPanel.Controls.Add(this.tabContainer);
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Location = new System.Drawing.Point(0, 0);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(464, 30);
			this.topPanel.TabIndex = 0;
			this.topPanel.TabStop = false;
			// 
			// scrollPanel
			// 
			this.scrollPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(220)))), ((int)(((byte)(222)))));
			this.scrollPanel.Controls.Add(this.toolStrip1);
			this.scrollPanel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.scrollPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.scrollPanel.Location = new System.Drawing.Point(426, 0);
			this.scrollPanel.Name = "scrollPanel";
			this.scrollPanel.Size = new System.Drawing.Size(38, 30);
			this.scrollPanel.TabIndex = 0;
			this.scrollPanel.TabStop = false;
			// 
			// toolStrip1
			// 
			this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
			this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sbPages});
			this.toolStrip1.Location = new System.Drawing.Point(20, 3);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolStrip1.Size = new System.Drawing.Size(16, 25);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.TabStop = true;
			this.toolStrip1.Text = "";
			// 
			// sbPages
			// 
			this.sbPages.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.sbPages.Name = "sbPages";
			this.sbPages.Size = new System.Drawing.Size(13, 22);
			this.sbPages.ToolTipText = "Switch Page";
			this.sbPages.DropDownOpening += new System.EventHandler(this.sbPages_DropDownOpening);
			// 
			// tabContainer
			// 
			this.tabContainer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(220)))), ((int)(((byte)(222)))));
			this.tabContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabContainer.Location = new System.Drawing.Point(0, 0);
			this.tabContainer.Name = "tabContainer";
			this.tabContainer.Size = new System.Drawing.Size(464, 30);
			this.tabContainer.TabIndex = 1;
			this.tabContainer.TabStop = false;
			this.tabContainer.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintTabs);
			this.tabContainer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTabClicked);
			this.tabContainer.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnTabMouseMove);
			// 
			// TorlafenTabControl30
			// 
			this.Controls.Add(this.contentPanel);
			this.Controls.Add(this.topPanel);
			this.Name = "AlfaTabControl30";
			this.Size = new System.Drawing.Size(464, 306);
			this.topPanel.ResumeLayout(false);
			this.scrollPanel.ResumeLayout(false);
			this.scrollPanel.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);

			}



		}

	/// <summary>
	/// A page whose caption sets the width of its tab button; it is shown inside the owner's
	/// content panel while selected.
	/// </summary>
	public class AlfaPage30 : Control
		{
		private int btnWidth;
		private AlfaTabControl30 tabControl;
		private string caption = "";

		/// <summary>
		/// Leaves the caption empty and the button width 0.
		/// </summary>
		internal AlfaPage30(AlfaTabControl30 aTabControl)
			{
			tabControl = aTabControl;
			DoubleBuffered = true;
			}

		internal AlfaPage30(AlfaTabControl30 aTabControl, string aCaption)
			{
			BackColor = Color.WhiteSmoke;
			tabControl = aTabControl;
			caption = aCaption;
			btnWidth = CalculateButtonWidth(aCaption);
			DoubleBuffered = true;
			}

		public override string ToString()
			{
			return caption;
			}

		/// <summary>
		/// Position in the owner's list, or -1 if the page is not in it.
		/// </summary>
		public int PageIndex
			{
			get { return TabControl.Pages.IndexOf(this); }
			}

		/// <summary>
		/// This hides Control.Visible. Only a set through a TorlafenPage30 reference rescans the
		/// strip; a set through a Control reference does not.
		/// </summary>
		public new bool Visible
			{
			get { return base.Visible; }
			// The rescan also resets the strip's scroll to the first page and repaints it.
			set { base.Visible = value;   if (tabControl != null)tabControl.RescanVisiblePages(); }
			}

		public AlfaTabControl30 TabControl
			{
			get { return tabControl; }
			}

		public string Caption
			{
			get { return caption; }
			// Setting the caption recomputes the width, but the strip only shows it on its next
			// repaint.
			set { caption = value; btnWidth = CalculateButtonWidth(value); }
			}

		public int ButtonWidth
			{
			get { return btnWidth; }
			}

		/// <summary>
		/// Measures the caption with two spaces on each side in a throwaway AutoSize Label using
		/// this page's Font, adds 8, and never returns less than 30. A measured 50 gives 58; a
		/// measured 15 gives 30.
		/// </summary>
		private int CalculateButtonWidth(string aText)
			{
			Label lLabel = new Label();
			lLabel.Text = "  " + aText + "  ";
			lLabel.Font = Font;
			lLabel.AutoSize = true;
			Size lProposedSize = new Size(0, 0);
			int lWidth = lLabel.GetPreferredSize(lProposedSize).Width;
			lLabel.Dispose();
			return Math.Max(lWidth + 8, 30);
			}
		}
	}
