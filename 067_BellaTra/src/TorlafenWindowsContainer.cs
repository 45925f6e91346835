/*
 * Hosts a set of page controls, one at a time filling a work panel, with a hand-drawn tab strip
 * above it and a drop-down list of all pages beside it. The shared state is the ordered page list
 * and a cache of measured tab widths. Methods that add, remove or reorder pages clear that cache
 * and update the drop-down menu before repainting, and the paint handler measures again when it
 * finds the cache empty. The click hit test repeats the paint geometry, so the two must change
 * together. Pages registered as main controls survive closing pages one by one or all at once.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using QuanoLix;

namespace BellaTra
{
	public class AlfaWindowsContainer : UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Panel workPanel;
		private System.Windows.Forms.Panel toolPanel;
		private System.Windows.Forms.Panel tabPanel;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripDropDownButton sbDocuments;
		private System.Windows.Forms.ToolStripButton sbClose;
		/// <summary>
		/// Pages in tab order; index 0 is the leftmost tab, and both AddPage and OnSelectDocument
		/// put pages there.
		/// </summary>
		protected System.Collections.ArrayList items = new System.Collections.ArrayList();
		/// <summary>
		/// Tab widths parallel to items, one per page; an empty cache means the widths are stale,
		/// and OnPaintTabs measures again.
		/// </summary>
		protected AlfaIntArray itemWidths = new AlfaIntArray();
		/// <summary>
		/// Left start of the tab strip, and also how far the first and the selected tab reach left
		/// over their neighbour.
		/// </summary>
		protected int offset = 10;

		/// <summary>
		/// Pages that RemovePage refuses to close and Clear keeps; AddPage registers them when its
		/// last argument is true.
		/// </summary>
		protected System.Collections.ArrayList mainControls = new System.Collections.ArrayList();

		public AlfaWindowsContainer()
		{
			InitializeComponent();
			DoubleBuffered = true;
		}

		public virtual System.Collections.ArrayList Items
		{
			get
			{
				return items;
			}
		}

		/// <summary>
		/// Text used for tab captions, tab measuring, menu entries and FindPageByName; overriding
		/// it changes all four.
		/// </summary>
		public virtual string GetDocumentCaption(System.Windows.Forms.Control aCtrl)
		{
			return aCtrl.Name;
		}

		public System.Collections.ArrayList MainControls
		{
			get
			{ 
				return mainControls;
			}
		}

		/// <summary>
		/// Call after captions change: clearing the widths makes the next paint measure again, and
		/// the menu is rebuilt with the new captions.
		/// </summary>
		public void Rescan()
		{
			itemWidths.Clear();
			FillDocumentMenu();
			this.Refresh();
		}

		public void Clear()
		{
			System.Windows.Forms.Control ctrl = null;

			// Walks backwards so RemoveAt does not shift entries still to be visited. Because of
			// that, ctrl ends as the kept main page with the lowest index, and that page becomes
			// the shown page.
			for(int i = Items.Count - 1; i >= 0; i--)
			{
				System.Windows.Forms.Control item = (System.Windows.Forms.Control)Items[i];
				if(mainControls.IndexOf(item) == -1)
				{
					items.RemoveAt(i);
					item.Dispose();
					workPanel.Controls.Remove(item);
				}
				else
				{
					ctrl = item;
				}
			}
			itemWidths.Clear();

			// Index 0 is the "Close All" entry and index 1 the separator; neither is removed.
			for(int i = sbDocuments.DropDownItems.Count - 1; i >= 2; i--)
			{
				ToolStripItem menuItem = sbDocuments.DropDownItems[i];
				// Entries whose Tag is a kept main page stay, so the menu still matches items
				// without a rebuild.
				if(mainControls.IndexOf(menuItem.Tag) == -1)
				{
					sbDocuments.DropDownItems.RemoveAt(i);
				}
			}

			// Reselecting re-docks and focuses the kept page and repaints the tab strip.
			if(ctrl != null)
			{
				SelectPage(ctrl);
			}
			this.Refresh();
		}

		/// <summary>
		/// Each width is the caption's measured width rounded up plus 10 pixels of padding; e.g. a
		/// caption measuring 37.2 pixels gives 38 + 10 = 48.
		/// </summary>
		private void CalculateItemWidth(System.Drawing.Graphics gr)
		{
			itemWidths.Clear();
			for(int i = 0; i < Items.Count; i++)
			{
				System.Windows.Forms.Control ctrl = (System.Windows.Forms.Control)Items[i];
				string caption = GetDocumentCaption(ctrl);
				SizeF headsize = gr.MeasureString(caption, Font);
				Size size = new Size((int)Math.Ceiling(headsize.Width), (int)Math.Ceiling(headsize.Height));
				itemWidths.Add((double)(size.Width + 10));
			}
		}

		/// <summary>
		/// A page counts as selected when it is a child of workPanel; AddPage, SelectPage and
		/// RemovePage clear the panel before adding, so it holds at most one page.
		/// </summary>
		public bool IsPageSelected(System.Windows.Forms.Control aCtrl)
		{
			if(workPanel.Controls.IndexOf(aCtrl) != -1)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Walks the same geometry as OnPaintTabs, using widths cached by the last paint, and
		/// reports whether the tab's left edge, including the leftward reach of the first or
		/// selected tab, starts inside the tab panel.
		/// </summary>
		private bool IsPageVisible(System.Windows.Forms.Control aCtrl)
		{
			int x = offset;
			for(int i = 0; i < Items.Count; i++)
			{
				int width = (int)itemWidths[i];
				System.Windows.Forms.Control item = (System.Windows.Forms.Control)Items[i];
				bool bIsSelected = IsPageSelected(item);
				if((i == 0) | bIsSelected)
				{
					x -= offset;
					width += offset;
				}
				if(item == aCtrl)
				{
					if(x < tabPanel.Width)
					{
						return true;
					}
					return false;
				}
				if((i == 0) | bIsSelected)
				{
					x += offset;
					width -= offset;
				}
				x += width;
			}
			return false;
		}

		/// <summary>
		/// Draws tabs left to right from offset in the bottom 17 pixels of the top panel,
		/// re-measuring first if the width cache was cleared.
		/// </summary>
		private void OnPaintTabs(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(itemWidths.Count == 0)
			{
				CalculateItemWidth(e.Graphics);
			}
			int x = offset;
			int y = topPanel.Height;
			Pen wireFramePen = new Pen(Color.Gray);
			SolidBrush blackBrush = new SolidBrush(Color.FromArgb(51, 51, 51));
			Pen whitePen = new Pen(Color.WhiteSmoke);
			SolidBrush whiteBrush = new SolidBrush(Color.WhiteSmoke);

			System.Drawing.StringFormat format = new System.Drawing.StringFormat();
			format.Alignment = System.Drawing.StringAlignment.Center;
			format.LineAlignment = System.Drawing.StringAlignment.Center;

			for(int i = 0; i < Items.Count; i++)
			{
				int width = itemWidths[i];
				System.Windows.Forms.Control item = (System.Windows.Forms.Control)Items[i];
				System.Drawing.Drawing2D.GraphicsPath graphics = new System.Drawing.Drawing2D.GraphicsPath();
				Rectangle rc = new Rectangle(x + 3, y - 15, width, 14);
				bool bIsSelected = IsPageSelected(item);
				// The first and the selected tab start offset pixels further left, with a long
				// slanted edge, and overlap the tab before them; x is restored afterwards so later
				// tabs don't shift. With widths 50 and 70 and tab 1 selected, tab 0 spans 0 to 60
				// and tab 1 spans 50 to 130.
				if((i == 0) | bIsSelected)
				{
					x -= offset;
					width += offset;
					graphics.AddLine(x, y - 1, x + 13, y - 14);
					graphics.AddLine(x + 14, y - 15, x + 15, y - 15);
					graphics.AddLine(x + 16, y - 16, x + 17, y - 16);
					graphics.AddLine(x + 18, y - 17, x + width - 2, y - 17);
					graphics.AddLine(x + width - 2, y - 17, x + width, y - 15);
					graphics.AddLine(x + width, y - 15, x + width, y - 1);
					if(!bIsSelected)
					{
						e.Graphics.DrawLine(wireFramePen, x, y - 1, x + width, y - 1);
					}
					else
					{
						e.Graphics.DrawLine(whitePen, x, y - 1, x + width, y - 1);
					}
					// After the last tab, the gray base line runs on to the panel's right edge.
					if(i == (Items.Count - 1))
					{
						e.Graphics.DrawLine(wireFramePen, x + width, y - 1, topPanel.Width, y - 1);
					}
					// Caption box is moved right, past the slanted edge.
					rc = new Rectangle(x + 10, y - 15, width - offset, 14);
					x += offset;
					width -= offset;
				}
				else
				{
					// Other tabs get a short vertical left edge and a small bevel instead of the
					// long slant.
					graphics.AddLine(x, y - 1, x, y - 10);
					graphics.AddLine(x, y - 10, x + 4, y - 14);
					graphics.AddLine(x + 5, y - 15, x + 6, y - 15);
					graphics.AddLine(x + 7, y - 16, x + 8, y - 16);
					graphics.AddLine(x + 9, y - 17, x + width - 2, y - 17);
					graphics.AddLine(x + width - 2, y - 17, x + width, y - 15);
					graphics.AddLine(x + width, y - 15, x + width, y - 1);
					e.Graphics.DrawLine(wireFramePen, x, y - 1, x + width, y - 1);
					if(i == (Items.Count - 1))
					{
						e.Graphics.DrawLine(wireFramePen, x + width, y - 1, topPanel.Width, y - 1);
					}
				}
				// Once a tab starts at or beyond the panel's right edge, neither it nor any later
				// tab is drawn.
				if(x >= tabPanel.Width)
				{
					graphics.Dispose();
					break;
				}

				if(bIsSelected)
				{
					e.Graphics.FillPath(whiteBrush, graphics);
				}
				e.Graphics.DrawPath(wireFramePen, graphics);
				graphics.Dispose();
				string caption = GetDocumentCaption(item);
				if(bIsSelected)
				{
					Font boldFont = new Font(Font, FontStyle.Bold);
					e.Graphics.DrawString(caption, boldFont, blackBrush, rc, format);
					boldFont.Dispose();
				}
				else
				{
					e.Graphics.DrawString(caption, Font, blackBrush, rc, format);
				}

				x += width;
			}

			format.Dispose();
			wireFramePen.Dispose();
			whitePen.Dispose();
			blackBrush.Dispose();
			whiteBrush.Dispose();
			
		}

		/// <summary>
		/// Puts the page at the front of the tab order and shows it in place of the current page,
		/// registering it as a main page if asked. Layout is suspended while the work panel's
		/// content is swapped.
		/// </summary>
		public void AddPage(System.Windows.Forms.Control aCtrl, bool bSetFocus, bool bIsMainControl)
		{
			workPanel.SuspendLayout();

			Items.Insert(0, aCtrl);
			itemWidths.Clear();
			if(bIsMainControl)
			{
				mainControls.Add(aCtrl);
			}

			FillDocumentMenu();

			aCtrl.Dock = DockStyle.Fill;
			workPanel.Controls.Clear();
			workPanel.Controls.Add(aCtrl);
			workPanel.ResumeLayout(true);
			this.Refresh();
			if(bSetFocus)
			{
				aCtrl.Focus();
			}
		}

		/// <summary>
		/// Main pages and pages not in the list are ignored. The page shown afterwards is the one
		/// before the removed index, clamped to the list: removing index 2 of four shows the new
		/// index 1, and removing index 0 shows the new front page. The removed page is disposed.
		/// </summary>
		public void RemovePage(System.Windows.Forms.Control aCtrl)
		{
			if(mainControls.IndexOf(aCtrl) != -1)
			{
				return;
			}
			int index = Items.IndexOf(aCtrl);
			if(index == -1)
			{
				return;
			}

			Focus();
			workPanel.SuspendLayout();

			workPanel.Controls.Clear();

			Items.RemoveAt(index);
			itemWidths.Clear();

			if(Items.Count != 0)
			{
				index--;
				if(index < 0)
				{
					index = 0;
				}
				if(index >= Items.Count)
				{
					index = Items.Count - 1;
				}
				workPanel.Controls.Add((System.Windows.Forms.Control)Items[index]);
			}
			workPanel.ResumeLayout(true);

			FillDocumentMenu();
			aCtrl.Dispose();
			this.Refresh();
		}

		public System.Windows.Forms.Control FindPageByName(string aName)
		{
			for(int i = 0; i < Items.Count; i++)
			{
				System.Windows.Forms.Control ctrl = (System.Windows.Forms.Control)Items[i];
				if(GetDocumentCaption(ctrl) == aName)
				{
					return ctrl;
				}
			}
			return null;
		}

		/// <summary>
		/// Object == compares references, so only the same Tag instance matches, not an equal boxed
		/// value or an equal but distinct string.
		/// </summary>
		public System.Windows.Forms.Control FindPageByTag(object aTag)
		{
			for(int i = 0; i < Items.Count; i++)
			{
				System.Windows.Forms.Control ctrl = (System.Windows.Forms.Control)Items[i];
				if(ctrl.Tag == aTag)
				{
					return ctrl;
				}
			}
			return null;
		}

		/// <summary>
		/// Shows the page without changing tab order; a page not in items would be shown with no
		/// tab marked.
		/// </summary>
		public void SelectPage(System.Windows.Forms.Control aCtrl)
		{
			aCtrl.Dock = DockStyle.Fill;
			workPanel.SuspendLayout();
			workPanel.Controls.Clear();
			workPanel.Controls.Add(aCtrl);
			workPanel.ResumeLayout(true);
			tabPanel.Refresh();
			aCtrl.Focus();
		}

		/// <summary>
		/// Hit test mirroring OnPaintTabs with the cached widths. Tabs are tested left to right, so
		/// where a selected tab overlaps its left neighbour, the neighbour wins; clicking the
		/// already selected tab does nothing.
		/// </summary>
		private void OnPageClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int x = offset;
			for(int i = 0; i < Items.Count; i++)
			{
				int width = (int)itemWidths[i];
				System.Windows.Forms.Control item = (System.Windows.Forms.Control)Items[i];
				bool bIsSelected = IsPageSelected(item);
				if((i == 0) | bIsSelected)
				{
					x -= offset;
					width += offset;
				}
				if(e.X >= x && e.X < x + width)
				{
					if(!bIsSelected)
					{
						SelectPage(item);
					}
					return;
				}
				if((i == 0) | bIsSelected)
				{
					x += offset;
					width -= offset;
				}
				x += width;
			}
		}

		/// <summary>
		/// Draws a one-pixel gray line along the bottom of the sender panel; shared by the top and
		/// tool panels.
		/// </summary>
		private void OnPaintToolPanel(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			System.Windows.Forms.Panel panel = (System.Windows.Forms.Panel)sender;
			Pen gray = new Pen(Color.Gray);
			e.Graphics.DrawLine(gray, 0, panel.Height - 1, panel.Width - 1, panel.Height - 1);
			gray.Dispose();
		}

		/// <summary>
		/// Menu layout is Close All at index 0, a separator at 1, then one entry per page in items
		/// order with the page in Tag; Clear depends on this layout. With no pages, the menu is
		/// left empty.
		/// </summary>
		private void FillDocumentMenu()
		{
 			sbDocuments.DropDownItems.Clear();
			if(Items.Count == 0)
			{
				return;
			}

			ToolStripMenuItem menuItem;

			menuItem = new ToolStripMenuItem();
			menuItem.ForeColor = Color.FromArgb(51, 51, 51);
			menuItem.Name = "CLOSE_ALL";
			menuItem.Text = AlfaCore.Tr.Translate("Close All Pages");
			menuItem.AutoToolTip = false;
			menuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
			menuItem.Click += new System.EventHandler(this.OnCloseAllDocuments);
			sbDocuments.DropDownItems.Add(menuItem);

			ToolStripSeparator separator = new ToolStripSeparator();
			sbDocuments.DropDownItems.Add(separator);

			for(int i = 0; i < Items.Count; i++)
			{
				System.Windows.Forms.Control ctrl = (System.Windows.Forms.Control)Items[i];
				string caption = GetDocumentCaption(ctrl);
				menuItem = new ToolStripMenuItem();
				menuItem.Tag = ctrl;
				menuItem.ForeColor = Color.FromArgb(51, 51, 51);
				menuItem.Name = caption;
				menuItem.Text = caption;
				menuItem.AutoToolTip = false;
				menuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
				menuItem.Click += new System.EventHandler(this.OnSelectDocument);
				sbDocuments.DropDownItems.Add(menuItem);
			}

		}

		/// <summary>
		/// A page whose tab is drawn is just selected; a hidden one is first moved to the front of
		/// the tab order so its tab becomes visible.
		/// </summary>
		protected void OnSelectDocument(object sender, System.EventArgs e)
		{
			System.Windows.Forms.Control ctrl = (System.Windows.Forms.Control)((ToolStripMenuItem)sender).Tag;
			if(IsPageVisible(ctrl))
			{
				SelectPage(ctrl);
			}
			else
			{
				Items.Remove(ctrl);
				Items.Insert(0, ctrl);
				itemWidths.Clear();
				FillDocumentMenu();
				SelectPage(ctrl);
			}
			tabPanel.Refresh();
		}

		/// <summary>
		/// Closes whichever page is shown; RemovePage ignores it if it is a main page.
		/// </summary>
		private void OnCloseDocument(object sender, System.EventArgs e)
		{
			for(int i = 0; i < Items.Count; i++)
			{
				System.Windows.Forms.Control ctrl = (System.Windows.Forms.Control)Items[i];
				if(IsPageSelected(ctrl))
				{
					RemovePage(ctrl);
					return;
				}
			}
		}

		protected void OnCloseAllDocuments(object sender, System.EventArgs e)
		{
			Clear();
		}

		/// <summary>
		/// Returns the shown page, or null when the work panel is empty.
		/// </summary>
		public System.Windows.Forms.Control GetSelectedPage()
		{
			if(workPanel.Controls.Count > 0)
			{
				return workPanel.Controls[0];
			}
			return null;
		}

		/// <summary>
		/// Pages are disposed from items because pages not currently shown are not children of
		/// workPanel.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				foreach(System.Windows.Forms.Control item in items)
				{
					item.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the layout: a 24-pixel top strip, with the tab panel filling it and a 38-pixel
		/// tool panel on the right holding the drop-down and close buttons, and below it the work
		/// panel with 10 pixels of padding. topPanel is added after workPanel, so WinForms docks it
		/// first and the work panel fills what remains.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaWindowsContainer));
			this.topPanel = new System.Windows.Forms.Panel();
			this.tabPanel = new System.Windows.Forms.Panel();
			this.toolPanel = new System.Windows.Forms.Panel();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.sbDocuments = new System.Windows.Forms.ToolStripDropDownButton();
			this.sbClose = new System.Windows.Forms.ToolStripButton();
			this.workPanel = new System.Windows.Forms.Panel();
			this.topPanel.SuspendLayout();
			this.toolPanel.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// topPanel
			// 
			this.topPanel.BackColor = System.Drawing.Color.Transparent;
			this.topPanel.Controls.Add(this.tabPanel);
			this.topPanel.Controls.Add(this.toolPanel);
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Location = new System.Drawing.Point(0, 0);
			this.topPanel.Margin = new System.Windows.Forms.Padding(0);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(768, 24);
			this.topPanel.TabIndex = 0;
			this.topPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintToolPanel);
			// 
			// tabPanel
			// 
			this.tabPanel.BackColor = System.Drawing.Color.Transparent;
			this.tabPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPanel.Location = new System.Drawing.Point(0, 0);
			this.tabPanel.Margin = new System.Windows.Forms.Padding(0);
			this.tabPanel.Name = "tabPanel";
			this.tabPanel.Size = new System.Drawing.Size(730, 24);
			this.tabPanel.TabIndex = 0;
			this.tabPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintTabs);
			this.tabPanel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnPageClick);
			// 
			// toolPanel
			// 
			this.toolPanel.BackColor = System.Drawing.Color.Transparent;
			this.toolPanel.Controls.Add(this.toolStrip1);
			this.toolPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.toolPanel.Location = new System.Drawing.Point(730, 0);
			this.toolPanel.Margin = new System.Windows.Forms.Padding(0);
			this.toolPanel.Name = "toolPanel";
			this.toolPanel.Size = new System.Drawing.Size(38, 24);
			this.toolPanel.TabIndex = 1;
			this.toolPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintToolPanel);
			// 
			// toolStrip1
			// 
			this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
			this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.sbDocuments,
            this.sbClose});
			this.toolStrip1.Location = new System.Drawing.Point(-6, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			this.toolStrip1.Size = new System.Drawing.Size(48, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "";
			// 
			// sbDocuments
			// 
			this.sbDocuments.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.sbDocuments.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.sbDocuments.Name = "sbDocuments";
			this.sbDocuments.Size = new System.Drawing.Size(13, 22);
			this.sbDocuments.ToolTipText = "Open Documents";
			// 
			// sbClose
			// 
			this.sbClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.sbClose.Image = ((System.Drawing.Image)(resources.GetObject("sbClose.Image")));
			this.sbClose.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.sbClose.Name = "sbClose";
			this.sbClose.Size = new System.Drawing.Size(23, 22);
			this.sbClose.Text = "Close";
			this.sbClose.ToolTipText = "Close Document";
			this.sbClose.Click += new System.EventHandler(this.OnCloseDocument);
			// 
			// workPanel
			// 
			this.workPanel.BackColor = System.Drawing.Color.White;
			this.workPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.workPanel.Location = new System.Drawing.Point(0, 24);
			this.workPanel.Name = "workPanel";
			this.workPanel.Padding = new System.Windows.Forms.Padding(10);
			this.workPanel.Size = new System.Drawing.Size(768, 610);
			this.workPanel.TabIndex = 1;
			// 
			// TorlafenWindowsContainer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.workPanel);
			this.Controls.Add(this.topPanel);
			this.Name = "AlfaWindowsContainer";
			this.Size = new System.Drawing.Size(768, 634);
			this.topPanel.ResumeLayout(false);
			this.toolPanel.ResumeLayout(false);
			this.toolPanel.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
