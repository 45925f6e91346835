/*
 * Hosts document controls as a row of hand-drawn tabs above a work panel that shows one document
 * at a time. The document list is the design manager's Documents collection, and events from the
 * manager drive refreshes, selection and rescans. Tab widths are cached in itemWidths, cleared
 * whenever the list or captions change and remeasured on the next tab paint. Painting, click
 * hit-testing and the visibility check each replay the same layout rules, so a change to one must
 * be made in all three. Switching pages always deactivates the control in workPanel.Controls[0],
 * swaps in the new one and then activates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using AlfaCore;
using BellaTra;
using QuanoLix;

namespace AlfaDesign
{
	public partial class AlfaDesignWindowContainer : System.Windows.Forms.UserControl
    {
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Panel workPanel;
		private System.Windows.Forms.Panel toolPanel;
		private System.Windows.Forms.Panel tabPanel;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripDropDownButton sbDocuments;
		private System.Windows.Forms.ToolStripButton sbClose;

		/// <summary>
		/// Assign through DesignManager so the event subscription follows the manager.
		/// </summary>
		protected AlfaDesignManager designManager;
		/// <summary>
		/// Per-tab pixel widths, parallel to Items by index; an empty array means they must be
		/// recomputed before use.
		/// </summary>
		protected AlfaIntArray itemWidths = new AlfaIntArray();
		/// <summary>
		/// Extra width given to the first and the selected tab for their slanted left edge; also
		/// the x where the first tab's normal position starts.
		/// </summary>
		protected int offset = 10;

		public AlfaDesignWindowContainer()
		{
			InitializeComponent();
			this.DoubleBuffered = true;
		}

		/// <summary>
		/// With no manager this returns a new empty list on each call, so inserts, removals and
		/// clears on it have no lasting effect.
		/// </summary>
		protected virtual ArrayList Items
		{
			get
			{
				if(designManager != null)
					return designManager.Documents;
				return new ArrayList();
			}
		}
		/// <summary>
		/// The caption is the tab text, the drop-down item name and the key for name lookups, so
		/// documents sharing a caption resolve to the first one in Items.
		/// </summary>
		public virtual string GetDocumentCaption(Control aCtrl)
		{
			if(aCtrl is IDesignWindow)
				return ((IDesignWindow)aCtrl).GetDocumentCaption();
			else
				return aCtrl.Name;
		}
		
		public AlfaDesignManager DesignManager
		{
			get{return designManager;}
			// The handler is detached from the old manager before the swap so only the current
			// manager drives this container.
			set
			{
				if(designManager != null)
				{
					designManager.EventHandler -= new AlfaDesignEventHandler(OnHadleDesignEvents);
				}

				designManager = value;

				if(designManager != null)
				{
					designManager.EventHandler += new AlfaDesignEventHandler(OnHadleDesignEvents);
				}
			}
		}
		
		protected void OnHadleDesignEvents(AlfaDesignEvent e)
		{
			switch(e.Type)
			{
				// Widths are cleared because a changed document may have a new caption that needs
				// remeasuring.
				case AlfaDesignEventType.DocumentChanged:
					Control aCtrl = (Control)e.Argument;
					itemWidths.Clear();
					FillDocumentMenu();
					this.Refresh();
					break;
				case AlfaDesignEventType.SelectDocument:
					Control bCtrl = (Control)e.Argument;
					SelectPage(bCtrl);
					break;
				case AlfaDesignEventType.RescanDocuments:
					Rescan();						
					break;
			}
		}

		public void Rescan()
		{
			itemWidths.Clear();
			FillDocumentMenu();
			this.tabPanel.Refresh();
			this.Refresh();
		}
		/// <summary>
		/// Every document is deactivated, closed and disposed, then the shared list is emptied;
		/// callers handle any manager-side cleanup.
		/// </summary>
		public void Clear()
		{
			workPanel.Controls.Clear();
			for(int n=0;n<Items.Count;n++)
			{
				Control aCtrl = (Control)Items[n];
				if(aCtrl is IDesignWindow)
				{
					((IDesignWindow)aCtrl).Deactivate();
					((IDesignWindow)aCtrl).Close();
				}
				aCtrl.Dispose();
			}
			Items.Clear();
			itemWidths.Clear();
			sbDocuments.DropDownItems.Clear();
		}

		/// <summary>
		/// Each width is the rounded-up text width plus 10 px padding; a caption measuring 57.3 px
		/// gives 58 + 10 = 68.
		/// </summary>
		private void CalculateItemWidth(Graphics gr)
		{
			itemWidths.Clear();
			for(int n=0;n<Items.Count;n++)
			{
				Control aCtrl = (Control)Items[n];
				string aCaption = GetDocumentCaption(aCtrl);
				SizeF sz = gr.MeasureString(aCaption,this.Font);
				Size iSz = new Size((int)Math.Ceiling(sz.Width),(int)Math.Ceiling(sz.Height));
				itemWidths.Add(iSz.Width+10);
			}
		}
		public bool IsPageSelected(Control aCtrl)
		{
			if(workPanel.Controls.IndexOf(aCtrl) != -1)
				return true;
			return false;
		}
		/// <summary>
		/// A tab counts as visible when its left edge lies left of the tab panel's right edge. With
		/// offset 10 and widths [68, 50], tab 0 is shifted to x 0 and widened to 78, then restored,
		/// so tab 1 starts at 10 + 68 = 78.
		/// </summary>
		private bool IsPageVisible(string aName)
		{
			int Position = offset;
			for(int n=0;n<Items.Count;n++)
			{
				int Width = itemWidths[n];
				Control aCtrl = (Control)Items[n];
				bool isSelected = IsPageSelected(aCtrl);
				if(n == 0 || isSelected)
				{
					Position -= offset;
					Width += offset;
				}
				if(GetDocumentCaption(aCtrl) == aName)
				{
					if(Position < tabPanel.Width)
						return true;
					else
						return false;
				}
				if(n == 0 || isSelected)
				{
					Position += offset;
					Width -= offset;
				}
				Position += Width;
			}
			return false;			
		}
		private void OnPaintTabs(object sender,PaintEventArgs e)
		{
			// Widths are computed lazily here because measuring needs a Graphics, which only the
			// paint handler has.
			if(itemWidths.Count == 0)
				CalculateItemWidth(e.Graphics);

			int Position = offset;
			// Tabs are drawn against the bottom of the 24 px top panel, rising at most 17 px from
			// its bottom edge.
			int y = topPanel.Height;
			Pen penShadow = new Pen(Color.Gray);
			SolidBrush brushText = new SolidBrush(Color.FromArgb(51,51,51));
			Pen penInterior = new Pen(Color.WhiteSmoke);
			SolidBrush brushInterior = new SolidBrush(Color.WhiteSmoke);
			StringFormat drawFormat = new StringFormat();
			drawFormat.Alignment = StringAlignment.Center;
			drawFormat.LineAlignment = StringAlignment.Center;
			for(int n=0;n<Items.Count;n++)
			{
				int Width = itemWidths[n];
				Control aCtrl = (Control)Items[n];
				GraphicsPath path = new GraphicsPath();
				Rectangle rc = new Rectangle(Position+3,y-15,Width,14);
				bool isSelected = IsPageSelected(aCtrl);
				// The first and the selected tab get a long slanted left side that starts offset
				// pixels earlier, overlapping the previous tab; the shift is undone afterwards so
				// the next tab's position is unaffected.
				if(n == 0 || isSelected)
				{
					Position -= offset;
					Width += offset;

					path.AddLine(Position,y-1,Position+13,y-14);
					path.AddLine(Position+14,y-15,Position+15,y-15);
					path.AddLine(Position+16,y-16,Position+17,y-16);
					path.AddLine(Position+18,y-17,Position+Width-2,y-17);
					path.AddLine(Position+Width-2,y-17,Position+Width,y-15);
					path.AddLine(Position+Width,y-15,Position+Width,y-1);
					// The selected tab's baseline uses the fill colour so it looks open toward the
					// work panel instead of closed by a grey line.
					if(!isSelected)
						e.Graphics.DrawLine(penShadow,Position,y-1,Position+Width,y-1);
					else
						e.Graphics.DrawLine(penInterior,Position,y-1,Position+Width,y-1);
					// After the last tab the grey baseline is carried on to the right edge of the
					// top panel.
					if(n == Items.Count-1)
						e.Graphics.DrawLine(penShadow,Position+Width,y-1,topPanel.Width,y-1);
					rc = new Rectangle(Position+10,y-15,Width-offset,14);
					Position += offset;
					Width -= offset;
				}
				else
				{
					path.AddLine(Position,y-1,Position,y-10);
					path.AddLine(Position,y-10,Position+4,y-14);
					path.AddLine(Position+5,y-15,Position+6,y-15);
					path.AddLine(Position+7,y-16,Position+8,y-16);
					path.AddLine(Position+9,y-17,Position+Width-2,y-17);
					path.AddLine(Position+Width-2,y-17,Position+Width,y-15);
					path.AddLine(Position+Width,y-15,Position+Width,y-1);
					e.Graphics.DrawLine(penShadow,Position,y-1,Position+Width,y-1);
					if(n == Items.Count-1)
						e.Graphics.DrawLine(penShadow,Position+Width,y-1,topPanel.Width,y-1);
				}
				// Drawing stops at the first tab starting past the panel width; those tabs can
				// still be reached through the drop-down.
				if(Position >= tabPanel.Width)
				{
					path.Dispose();
					break;
				}
				if(isSelected)
					e.Graphics.FillPath(brushInterior,path);
				e.Graphics.DrawPath(penShadow,path);
				path.Dispose();
				string aCaption = GetDocumentCaption(aCtrl);
				if(isSelected)
				{
					Font boldFont = new Font(this.Font,FontStyle.Bold);
					e.Graphics.DrawString(aCaption,boldFont,brushText,rc,drawFormat);
					boldFont.Dispose();
				}					
				else
					e.Graphics.DrawString(aCaption,this.Font,brushText,rc,drawFormat);
				Position += Width;
			}
			drawFormat.Dispose();
			penShadow.Dispose();
			penInterior.Dispose();
			brushText.Dispose();
			brushInterior.Dispose();
		}
		/// <summary>
		/// Only the control currently shown is asked to rescan, then the tabs and menu are rebuilt.
		/// </summary>
		public virtual void RescanActiveDocument(object anObj)
		{
			if(workPanel.Controls.Count != 0)
			{
				if(workPanel.Controls[0] is IDesignWindow)
					((IDesignWindow)workPanel.Controls[0]).Rescan(anObj);
			}
			Rescan();
		}
		/// <summary>
		/// New pages are inserted at index 0, so they become the first tab and are always within
		/// the visible strip.
		/// </summary>
		public void AddPage(Control aCtrl)
		{
			workPanel.SuspendLayout();
			Items.Insert(0,aCtrl);
			itemWidths.Clear();
			FillDocumentMenu();
			
			aCtrl.Dock = DockStyle.Fill;
			if(workPanel.Controls.Count != 0)
			{
				Control cCtrl = workPanel.Controls[0];
				if(cCtrl is IDesignWindow)
					((IDesignWindow)cCtrl).Deactivate();
			}
			workPanel.Controls.Clear();
			workPanel.Controls.Add(aCtrl);
			workPanel.ResumeLayout(true);
			this.Refresh();
			if(aCtrl is IDesignWindow)
				((IDesignWindow)aCtrl).Activate();
		}	
		/// <summary>
		/// Pages not in Items are ignored.
		/// </summary>
		public void RemovePage(Control aCtrl)
		{
			int iIndex = Items.IndexOf(aCtrl);
			if(iIndex == -1)
				return;
			Focus();

			if(workPanel.Controls.Count != 0)
			{
				Control cCtrl = workPanel.Controls[0];
				if(cCtrl is IDesignWindow)
					((IDesignWindow)cCtrl).Deactivate();
			}

			workPanel.SuspendLayout();
			workPanel.Controls.Clear();
			Items.RemoveAt(iIndex);
			itemWidths.Clear();
			// The page before the removed one is shown next, clamped to the list: removing index 2
			// from [a, b, c, d] shows b, and removing index 0 shows the new first page.
			if(Items.Count != 0)
			{
				iIndex--;
				if(iIndex < 0)
					iIndex = 0;
				if(iIndex >= Items.Count)
					iIndex = Items.Count-1;
				workPanel.Controls.Add((Control)Items[iIndex]);
				if(Items[iIndex] is IDesignWindow)
					((IDesignWindow)Items[iIndex]).Activate();
			}
			workPanel.ResumeLayout(true);
			
			FillDocumentMenu();

			if(aCtrl is IDesignWindow)
			{
				((IDesignWindow) aCtrl).Close();
			}

			aCtrl.Dispose();
			
			this.Refresh();

			string aName = GetDocumentCaption(aCtrl);
			designManager.DocumentClosed(aName);

			// при закрытии всех контролов закрывается рабочая область
			if(Items.Count == 0)
			{
				designManager.ClearDocumentContainer();
			}
		}
		public Control FindPageByName(string aName)
		{
			for(int n=0;n<Items.Count;n++)
			{
				Control aCtrl = (Control)Items[n];
				if(GetDocumentCaption(aCtrl) == aName)
					return aCtrl;
			}
			return null;
		}
		/// <summary>
		/// Tags are compared by reference, since both sides are typed as object.
		/// </summary>
		public Control FindPageByTag(object aTag)
		{
			for(int n=0;n<Items.Count;n++)
			{
				Control aCtrl = (Control)Items[n];
				if(aCtrl.Tag == aTag)
					return aCtrl;
			}
			return null;
		}
		/// <summary>
		/// Unlike SelectPage, unknown names are ignored and the page is found by caption.
		/// </summary>
		public void SelectPageByName(string aName)
		{
			Control aCtrl = FindPageByName(aName);
			if(aCtrl == null)
				return;
			if(workPanel.Controls.Count != 0)
			{
				Control cCtrl = workPanel.Controls[0];
				if(cCtrl is IDesignWindow)
					((IDesignWindow)cCtrl).Deactivate();
			}
			aCtrl.Dock = DockStyle.Fill;
			workPanel.SuspendLayout();
			workPanel.Controls.Clear();
			workPanel.Controls.Add(aCtrl);
			workPanel.ResumeLayout(true);
			tabPanel.Refresh();
			aCtrl.Focus();
			if(aCtrl is IDesignWindow)
				((IDesignWindow)aCtrl).Activate();
		}
		public void SelectPage(Control aCtrl)
		{
			aCtrl.Dock = DockStyle.Fill;
			if (workPanel.Controls.Count != 0)
			{
				Control cCtrl = workPanel.Controls[0];
				if (cCtrl is IDesignWindow)
				{
					((IDesignWindow) cCtrl).Deactivate();
				}
			}
			workPanel.SuspendLayout();
			workPanel.Controls.Clear();
			workPanel.Controls.Add(aCtrl);
			workPanel.ResumeLayout(true);
			this.tabPanel.Refresh();
			aCtrl.Focus();
			if(aCtrl is IDesignWindow)
				((IDesignWindow)aCtrl).Activate();
		}
		/// <summary>
		/// Uses the same geometry as IsPageVisible, so the first or selected tab also owns the
		/// offset-wide strip to its left; clicks on the selected tab or past the last tab do
		/// nothing.
		/// </summary>
		private void OnPageClick(object sender,MouseEventArgs e)
		{
			int Position = offset;
			for(int n=0;n<Items.Count;n++)
			{
				int Width = itemWidths[n];
				Control aCtrl = (Control)Items[n];
				bool isSelected = IsPageSelected(aCtrl);
				if(n == 0 || isSelected)
				{
					Position -= offset;
					Width += offset;
				}
				if(e.X >= Position && e.X < Position+Width)
				{
					if(!isSelected)
						SelectPage(aCtrl);
					return;
				}
				if(n == 0 || isSelected)
				{
					Position += offset;
					Width -= offset;
				}
				Position += Width;
			}
		}

		/// <summary>
		/// Shared by topPanel and toolPanel to draw a grey line along the bottom of whichever panel
		/// is painting.
		/// </summary>
		private void OnPaintToolPanel(object sender, PaintEventArgs e)
		{
			var pnl = (Panel) sender;
			var penBottom = new Pen(Color.Gray);
			e.Graphics.DrawLine(penBottom, 0, pnl.Height - 1, pnl.Width - 1, pnl.Height - 1);
			penBottom.Dispose();
		}

		/// <summary>
		/// Each document item's Name is set to its caption, which OnSelectDocument reads back to
		/// find the page; with no documents the menu stays empty.
		/// </summary>
		private void FillDocumentMenu()
		{
			sbDocuments.DropDownItems.Clear();
			if(Items.Count == 0)
				return;
			ToolStripMenuItem smi;

			smi = new ToolStripMenuItem();
			smi.ForeColor = Color.FromArgb(51, 51, 51);
			smi.Name = "CLOSE_ALL";
			smi.Text = Tr.Translate("Close All Pages");
			smi.AutoToolTip = false;
			smi.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			smi.Click += new EventHandler(OnCloseAllDocuments);
			sbDocuments.DropDownItems.Add(smi);

			ToolStripSeparator sep = new ToolStripSeparator();
			sbDocuments.DropDownItems.Add(sep);
			for(int n=0;n<Items.Count;n++)
			{
				Control aCtrl = (Control)Items[n];
				string aCaption = GetDocumentCaption(aCtrl);
				smi = new ToolStripMenuItem();
				smi.ForeColor = Color.FromArgb(51, 51, 51);
				smi.Name = aCaption;
				smi.Text = aCaption;
				smi.AutoToolTip = false;
				smi.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				smi.Click += new EventHandler(OnSelectDocument);
				sbDocuments.DropDownItems.Add(smi);
			}
			tabPanel.Refresh();
		}
		/// <summary>
		/// Only switches to the page when its tab is within the visible strip.
		/// </summary>
		public void RescanDoc(string aName)
		{
			if(IsPageVisible(aName))
			{
				SelectPageByName(aName);
			}
		}
		/// <summary>
		/// A page whose tab is off-screen is moved to the front of Items before being selected, so
		/// its tab becomes the first one shown.
		/// </summary>
		public void OnSelectDocument(object sender,EventArgs e)
		{
			string aName = ((ToolStripMenuItem)sender).Name;
			if(IsPageVisible(aName))
			{
				SelectPageByName(aName);
			}
			else
			{
				Control aCtrl = FindPageByName(aName);
				Items.Remove(aCtrl);
				Items.Insert(0,aCtrl);
				itemWidths.Clear();
				FillDocumentMenu();
				SelectPage(aCtrl);
			}
			tabPanel.Refresh();
		}
		/// <summary>
		/// Closes the page currently shown in the work panel, the only one IsPageSelected reports
		/// as true.
		/// </summary>
		private void OnCloseDocument(object sender,EventArgs e)
		{
			for(int n=0;n<Items.Count;n++)
			{
				Control aCtrl = (Control)Items[n];
				if(IsPageSelected(aCtrl))
				{
					RemovePage(aCtrl);
					return;
				}
			}
		}
		/// <summary>
		/// The current page is deactivated here as well as inside Clear, and the manager is told to
		/// clear its container afterwards.
		/// </summary>
		protected void OnCloseAllDocuments(object sender,EventArgs e)
		{
			if(workPanel.Controls.Count != 0)
			{
				if(workPanel.Controls[0] is IDesignWindow)
					((IDesignWindow)workPanel.Controls[0]).Deactivate();
			}

			Clear();
			designManager.ClearDocumentContainer();
		}
	}
}
