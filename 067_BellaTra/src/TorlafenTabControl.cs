/*
 * A tab container: each page is a child of an inner workspace panel, which sits in a holder docked
 * under a header panel holding one item per page. The tabs list and selectedTab (-1 when empty)
 * are the shared state that every path reads and updates. Pages arrive either through AddTabPageAt
 * or by adding straight to the overridden Controls collection, where FakeControlAdded and
 * FakeControlRemoved keep tabs and header in step. The explicit add and delete methods unhook
 * those handlers while they change the workspace, so the bookkeeping runs only once. Selection
 * changes run through SendTabUnselect and SendTabSelect, which notify the handler delegates and
 * pages implementing AlfaStdTabPageInterface, and most changes end in RefreshMenu.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using AlfaCore;

namespace BellaTra
{
	public class AlfaTabControl : ContainerControl
	{
		private System.ComponentModel.IContainer components;
		private ImageList tabControlButtons;

		/// <summary>
		/// Strip of per-page items; its ButtonDown and TabDelete events drive selection and
		/// closing.
		/// </summary>
		private AlfaTCHeaderPanel header;
		/// <summary>
		/// Parent of every page; it is not docked, so the holder sets its bounds.
		/// </summary>
		private Panel workspace;

		private AlfaTabControlWorkspaceHolder wsHolder;
		
		private ImageList menuImageList;

		/// <summary>
		/// Toolbar supplied by AttachToMenuToolbar; myMenu is the window menu this control last
		/// merged into it.
		/// </summary>
		private AlfaMenuToolbar menuToolbar;
		private AlfaMenuToolbar myMenu;

		/// <summary>
		/// Kept in a field so the shown context menu stays referenced after OnButtonDown returns.
		/// </summary>
		private AlfaContextMenu currentContextMenu;

		/// <summary>
		/// Builds header, holder and workspace, then hides the header and holder until the first
		/// page arrives.
		/// </summary>
		public AlfaTabControl()
		{
			InitializeComponent();
			//
			header = new AlfaTCHeaderPanel(tabControlButtons);
			header.Dock = DockStyle.Top;
			
			wsHolder = new AlfaTabControlWorkspaceHolder();
			wsHolder.Dock = DockStyle.Fill;
			workspace = new Panel();
			workspace.Dock = DockStyle.None;
			//
			header.ButtonDown += new AlfaTabHeaderMouseEventHandler(OnButtonDown);
			header.TabDelete  += new AlfaTabHeaderEventHandler(OnTabDelete);
			//
			workspace.ControlAdded += new ControlEventHandler(FakeControlAdded);
			workspace.ControlRemoved += new ControlEventHandler(FakeControlRemoved);
			//
			wsHolder.Controls.Add(workspace);
			//
			base.Controls.Add(wsHolder);
			// The Fill holder is added before the Top header, so the header keeps its strip and
			// the holder takes the rest.
			base.Controls.Add(header);
			//
			DistribProportionally = false;
			AppearanceType = AlfaTabAppearanceType.eDotNet;
			menuToolbar = null;
			//
			Width = 3000;
			Height = 3000;
			//
			header.Visible = TabCount > 0;
			wsHolder.Visible = TabCount > 0;
		}

		/// <summary>
		/// Along with the designer components, drops this control's AttributesChanged subscription
		/// on every standard page.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// сотри все подписки
				for(int i = 0; i < TabCount; i++)
				{
					AlfaStdTabPageInterface standardPage = StdInterfaceByPage(i);
					if(standardPage != null)
					{
						standardPage.AttributesChanged -= new EventHandler(OnStdTabPageAttrChanged);
					}
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlfaTabControl));
			this.tabControlButtons = new System.Windows.Forms.ImageList(components);
			this.menuImageList = new System.Windows.Forms.ImageList(components);
			//
			// tabControlButtons
			//
			this.tabControlButtons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.tabControlButtons.ImageSize = new System.Drawing.Size(10, 10);
			this.tabControlButtons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("tabControlButtons.ImageStream")));
			this.tabControlButtons.TransparentColor = System.Drawing.Color.Transparent;
			//
			// menuImageList
			//
			this.menuImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
			this.menuImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.menuImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("menuImageList.ImageStream")));
			this.menuImageList.TransparentColor = System.Drawing.Color.Transparent;
			//
			// TorlafenTabControl
			//
			this.Name = "AlfaTabControl";
			this.Size = new System.Drawing.Size(328, 384);
		}
		#endregion

		//-------------------------------------------------------------------------------------------
		#region Public Props
		public AlfaTabAppearanceType AppearanceType
		{
			// The getter reads the header; the setter updates the holder first, then the header.
			get { return header.AppearanceType; }
			set
			{
				wsHolder.AppearanceType = value;
				header.AppearanceType = value;
			}
		}
		//
		public bool DistribProportionally
		{
			get { return header.DistribProportionally; }
			set { header.DistribProportionally = value; }
		}
		//
		public bool NeedCloseButton
		{
			get { return header.NeedCloseButton; }
			set { header.NeedCloseButton = value; }
		}
		//
		public new System.Windows.Forms.Control.ControlCollection Controls 
		{ 
			// Hides the base collection so outside Add and Remove calls land on the workspace and
			// pass through FakeControlAdded and FakeControlRemoved.
			get { return workspace.Controls; }
		}
		//
		public int SelectedTabIndex
		{
			get { return selectedTab; }
			// An out-of-range index leaves the selection unchanged, because SelectTab returns
			// false.
			set { SelectTab(value); }
		}
		//
		public Control SelectedTab
		{
			get { return selectedTab == -1 ? null : PageByIndex(selectedTab); }
			set
			{
				// A control that is not a page yields -1, which SelectTab rejects unless nothing
				// is selected.
				int index = IndexByPage(value);
				SelectTab(index);
			}
		}
		//
		public AlfaTabBeforeActionHandler BeforeTabSelect
		{
			// Each handler is a single delegate, so setting one replaces whatever was there
			// before.
			get { return beforeSelect; }
			set { beforeSelect = value; }
		}
		//
		public AlfaTabActionHandler TabSelect
		{
			get { return select; }
			set { select = value; }
		}
		//
		public AlfaTabBeforeActionHandler BeforeTabUnselect
		{
			get { return beforeUnselect; }
			set { beforeUnselect = value; }
		}
		//
		public AlfaTabActionHandler TabUnselect
		{
			get { return unselect; }
			set { unselect = value; }
		}
		//
		public AlfaTabBeforeActionHandler BeforeTabDelete
		{
			get { return beforeDelete; }
			set { beforeDelete = value; }
		}
		//
		public AlfaTabActionHandler TabDelete
		{
			get { return delete; }
			set { delete = value; }
		}
		//
		public int TabCount
		{
			get { return tabs.Count; }
		}
		#endregion
	
		#region Public Functions
		public Control PageByIndex(int aPage)
		{
			// ArrayList throws on an index outside 0..TabCount-1.
			Control ctl = (Control)tabs[aPage];
			//
			return ctl;
		}
		//
		public int IndexByPage(Control aPage)
		{
			for(int i = 0; i < tabs.Count; i++)
			{
				Control ctl = (Control)tabs[i];
				if(aPage == ctl)
				{
					return i;
				}
			}
			//
			return -1;
		}
		//
		public int PageIndexByPoint(Point clientPoint)
		{
			// Both rectangles go to screen coordinates so they can be compared with the converted
			// point. A hit in the workspace returns the selected tab, the only page shown there. A
			// hit in the header asks the header which ear is under the point. Anything else gives
			// -1.
			Point pp = PointToScreen(clientPoint);
			Rectangle r = workspace.Parent.RectangleToScreen(workspace.Bounds);
			//
			if(r.Contains(pp))
			{
				return selectedTab;
			}
			//
			r = header.Parent.RectangleToScreen(header.Bounds);
			if(r.Contains(pp))
			{
				return header.EarAtPoint(pp);
			}
			//
			return -1;
		}
		//
		public bool PointInTabbedSpace(Point aPoint)
		{
			Point pp = PointToScreen(aPoint);
			Rectangle r = workspace.Parent.RectangleToScreen(workspace.Bounds);
			//
			return r.Contains(pp);
		}
		//
		public void ActivateOnMouse(Point aPoint)
		{
			// Raises this control's MouseDown as a single left click at the given point.
			MouseEventArgs mea = new MouseEventArgs(MouseButtons.Left, 1, aPoint.X, aPoint.Y, 0);
			OnMouseDown(mea);
		}
		//
		public bool SelectTab(int iTab)
		{
			if(selectedTab == iTab)
			{
				return true;
			}
			//
			if(iTab < 0) return false;
			if(iTab >= tabs.Count) return false;
			//
			SendTabUnselect(); //send unselectino to current
			//
			selectedTab = iTab;
			header.SelectTab(iTab);
			// Index 0 brings the page to the front of the workspace z-order.
			workspace.Controls.SetChildIndex((Control)tabs[iTab], 0);
			//
			for(int i = 0; i < tabs.Count; i++)
			{
				Control cur = (Control)tabs[i];
				if(i == selectedTab)
				{
					cur.Show();
					ActiveControl = cur;
				}
			}
			//
			for(int i = 0; i < tabs.Count; i++)
			{
				Control cur = (Control)tabs[i];
				if(i != selectedTab)
				{
					cur.Hide();
				}
			}
			//
			SendTabSelect(); //send selection to new
			RefreshMenu();
			//
			return true;
		}
		//
		public void AddTabPage(Control aPage)
		{
			// Appends at TabCount, the largest index AddTabPageAt accepts.
			AddTabPageAt(aPage, TabCount);
		}
		//
		public void AddTabPageAt(Control aPage, int anIndex)
		{
			// Valid positions are 0..TabCount inclusive; TabCount means append.
			if(anIndex < 0 || anIndex > TabCount) 
				throw new Exception(
					string.Format(Tr.Translate("Torlafen System Error: Invalid index in '{0}' function"), "AddTabPageAt"));
			//
			workspace.ControlAdded -= new ControlEventHandler(FakeControlAdded);
			//
			if(TabCount != 0) // we must hide new page
				aPage.Hide();
			//
			header.Visible = true;
			wsHolder.Visible = true;
			//
			workspace.Controls.Add(aPage);
			// The workspace simply appends, but tabs and the header use anIndex, so tab order is
			// set here.
			tabs.Insert(anIndex, aPage);
			//
			AlfaStdTabPageInterface spInterface = StdInterfaceByControl(aPage);
			Image image = null;
			//
			if(spInterface != null)
			{
				image = spInterface.TabImage;
				spInterface.AttributesChanged += new EventHandler(OnStdTabPageAttrChanged);
			}
			//
			aPage.TextChanged += new EventHandler(OnControlTextChanged);
			header.AddItemAt(aPage.Name, aPage.Text, image, anIndex);
			//
			if(TabCount == 1)
				SelectTab(0); // automatically select this one - need to fire select...
			else if(anIndex <= selectedTab)
			{
				selectedTab++;
				header.SelectTab(selectedTab); // update tab pos
			}
			//
			workspace.ControlAdded += new ControlEventHandler(FakeControlAdded);
			//
			header.Visible = TabCount > 0;
			wsHolder.Visible = TabCount > 0;
		}
		//
		public bool DeleteTabPage(int aPage)
		{
			AlfaStdTabPageInterface spInterface = StdInterfaceByPage(aPage);
			if(spInterface != null)
			{
				if(!spInterface.Close()) return false;
			}
			//
			workspace.ControlRemoved -= new ControlEventHandler(FakeControlRemoved);
			//
			if(spInterface != null)
			{
				spInterface.AttributesChanged -= new EventHandler(OnStdTabPageAttrChanged);
			}
			//
			((Control)tabs[aPage]).TextChanged -= new EventHandler(OnControlTextChanged);
			//
			if(aPage == selectedTab)
			{
				SendTabUnselect();
				//
				int newSelected = -1;
				if(tabs.Count > aPage + 1)
					newSelected = aPage;
				else if(tabs.Count > 1)
					newSelected = aPage - 1;
				//
				if(AlfaFocusUtil.FocusInSubcontrols((Control)tabs[aPage]))
				{
					Focus();
				}
				// Fired before removal, so the handler still finds the page at aPage.
				SendTabDelete(aPage);
				//
				ActiveControl = null; // remove, when focused control has been removed! dotNet fuck!
				workspace.Controls.Remove((Control)tabs[aPage]);
				tabs.RemoveAt(aPage);
				header.DeleteItem(aPage);
				//
				selectedTab = newSelected;
				if(newSelected != -1)
				{
					((Control)tabs[selectedTab]).Show();
					header.SelectTab(newSelected);
					workspace.Controls.SetChildIndex((Control)tabs[newSelected], 0);
					SendTabSelect();
				}
			}
			else
			{
				SendTabDelete(aPage);
				header.DeleteItem(aPage);
				// Deleting before the selection shifts it down: selected 3, delete 1, selection
				// becomes 2, and the header is reselected to match.
				if(aPage < selectedTab)
				{
					selectedTab--;
					header.SelectTab(selectedTab);
				}
				workspace.Controls.Remove((Control)tabs[aPage]);
				tabs.RemoveAt(aPage);
			}
			//
			if(spInterface != null)
			{
				// Called after the page is gone from tabs, the header and the workspace.
				spInterface.AfterClosed();
			}
			//
			workspace.ControlRemoved += new ControlEventHandler(FakeControlRemoved);
			//
			header.Visible = TabCount > 0;
			wsHolder.Visible = TabCount > 0;
			//
			RefreshMenu();
			//
			return true;
		}
		#endregion

		#region Menu
		/// <summary>
		/// Only stores the toolbar; the window menu appears on the next RefreshMenu.
		/// </summary>
		public void AttachToMenuToolbar(AlfaMenuToolbar aMenuToolbar)
		{
			this.menuToolbar = aMenuToolbar;
		}
		public void DetachFromMenuToolbar()
		{
			if(menuToolbar != null && myMenu != null)
			{
				menuToolbar.RemoveMenu(myMenu);
			}
			menuToolbar = null;
		}
		#endregion

		#region Private Functions
		/// <summary>
		/// Returns null for pages that do not implement the interface, and every caller
		/// null-checks.
		/// </summary>
		private AlfaStdTabPageInterface StdInterfaceByControl(Control aPage)
		{
			if(aPage is AlfaStdTabPageInterface)
			{
				return (AlfaStdTabPageInterface)aPage;
			}
			//
			return null;
		}
		private AlfaStdTabPageInterface StdInterfaceByPage(int aPage)
		{
			Control ctl = PageByIndex(aPage);
			//
			return StdInterfaceByControl(ctl);
		}
		//
		//
		private bool CanTabUnselect()
		{
			bool retVal = true;
			if(selectedTab != -1 && beforeUnselect != null)
			{
				beforeUnselect(this, selectedTab, ref retVal);
			}
			//
			return retVal;
		}
		//
		private void SendTabUnselect()
		{
			if(selectedTab == -1) return;
			if(unselect != null)
			{
				unselect(this, selectedTab);
			}
			Focus(); // - in handler chnage Focus will run
			//
			AlfaStdTabPageInterface spInterface = StdInterfaceByPage(selectedTab);
			if(spInterface != null)
			{
				spInterface.Deactivate();
			}
		}
		//
		private bool CanTabSelect(int iTab)
		{
			bool retVal = true;
			if(beforeSelect != null)
			{
				beforeSelect(this, iTab, ref retVal);
			}
			//
			return retVal;
		}
		//
		private void SendTabSelect()
		{
			if(selectedTab == -1) return;
			//
			Control cur = PageByIndex(selectedTab);
			cur.Focus();
			//
			AlfaStdTabPageInterface spInterface = StdInterfaceByControl(cur);
			if(spInterface != null)
			{
				spInterface.Activate();
			}
			//
			if(select != null)
			{
				select(this, selectedTab);
			}
		}
		//
		private bool CanTabDelete(int iTab)
		{
			bool retVal = true;
			if(beforeDelete != null)
			{
				beforeDelete(this, iTab, ref retVal);
			}
			//
			return retVal;
		}
		//
		private void SendTabDelete(int iTab)
		{
			if(delete != null)
			{
				delete(this, iTab);
			}
		}
		#endregion

		#region EventHandlers
		/// <summary>
		/// On a different ear, an unselect veto skips the selection but still reaches the context
		/// menu code, while a select veto returns at once. A right click on a standard page builds
		/// its ear menu and shows it only when it has entries. aPoint is in screen coordinates,
		/// since it goes through PointToClient.
		/// </summary>
		private void OnButtonDown(int iTab, MouseButtons aButton, Point aPoint)
		{
			if(selectedTab != iTab)
			{
				//selected
				if(CanTabUnselect())
				{
					if(CanTabSelect(iTab))
					{
						SelectTab(iTab);
					}
					else
					{
						return;
					}
				}
			}
			//
			AlfaStdTabPageInterface stdPageInterface = StdInterfaceByPage(iTab);
			if(stdPageInterface != null)
			{
				if(aButton == MouseButtons.Right)
				{
					currentContextMenu = new AlfaContextMenu();
					stdPageInterface.FillEarMenu(currentContextMenu);
					//
					if(stdPageInterface.NeedStandartEarMenupart == true)
					{
						FillEarStandartMenu(currentContextMenu);
					}
					//
					if(currentContextMenu.Entries.Count > 0)
					{
						currentContextMenu.Show(this, PointToClient(aPoint));
					}
				}
			}
		}
		//
		private void OnTabDelete()
		{
			//
			if(CanTabDelete(selectedTab))
			{
				DeleteTabPage(selectedTab);
			}
		}
		//
		private void OnStdTabPageAttrChanged(object sender, EventArgs e)
		{
			int index = IndexByPage((Control)sender);
			AlfaStdTabPageInterface spInterface =  StdInterfaceByControl((Control)sender);
			header.UpdateItem(index, ((Control)sender).Name, ((Control)sender).Text, spInterface.TabImage);
			RefreshMenu();
		}
		//
		private void FillEarStandartMenu(AlfaContextMenu aMenu)
		{
			// add separator if something before
			if(aMenu.Entries.Count > 0)
			{
				AlfaUniEntry v = AlfaMenuManager.CreateSeparatorEntry();
				aMenu.AddEntry(v);
			}
			//
			// nou give save item
			Control c = PageByIndex(selectedTab);
			AlfaUniEntry uni = new AlfaUniEntry("Save", "Save " + c.Text, menuImageList.Images[0], false);
			// Combining with a null handler yields just the new delegate.
			uni.Handler = (ActionHandler)Delegate.Combine(uni.Handler, new ActionHandler(SaveMenuResponce));
			aMenu.AddEntry(uni);
			//
			AlfaUniEntry savvvv = new AlfaUniEntry("Close", "Close", null, false);
			savvvv.Handler = (ActionHandler)Delegate.Combine(savvvv.Handler, new ActionHandler(CloseMenuResponse));
			aMenu.AddEntry(savvvv);
		}
		//
		private void SaveMenuResponce(AlfaUniEntry entry)
		{
			AlfaStdTabPageInterface spInterface = StdInterfaceByPage(selectedTab);
			if(spInterface != null)
			{
				spInterface.Save();
			}
		}
		//
		private void CloseMenuResponse(AlfaUniEntry entry)
		{
			if(CanTabDelete(selectedTab))
			{
				DeleteTabPage(selectedTab);
			}
		}
		
		/// <summary>
		/// Unlike the attribute handler, this also serves plain controls, which get a null image.
		/// </summary>
		protected void OnControlTextChanged(object sender, EventArgs e)
		{
			int index = IndexByPage((Control)sender);
			//image?
			Image image = null;
			AlfaStdTabPageInterface spInterface =  StdInterfaceByPage(index);
			if(spInterface != null)
			{
				image = spInterface.TabImage;
			}
			//
			header.UpdateItem(index, ((Control)sender).Name, ((Control)sender).Text, image);
			RefreshMenu();
		}
		//
		protected void FakeControlAdded(object sender, ControlEventArgs e)
		{
			header.Visible = true;
			wsHolder.Visible = true;
			//
			Control c = e.Control;
			if(TabCount != 0) // we must hide new page
				c.Hide();
			//
			int index = workspace.Controls.IndexOf(c);
			tabs.Insert(index, c);
			if(index <= selectedTab)
			{
				selectedTab++;
			}
			//
			AlfaStdTabPageInterface spInterface = StdInterfaceByControl(c);
			Image img = null;
			if(spInterface != null)
			{
				img = spInterface.TabImage;
				spInterface.AttributesChanged += new EventHandler(OnStdTabPageAttrChanged);
			}
			//
			c.TextChanged += new EventHandler(OnControlTextChanged);
			//
			header.AddItemAt(c.Name, c.Text, img, index);
			//
			if(TabCount == 1)
				SelectTab(0); // automaticaly select this one - need to fire select...
			//
			header.Visible = TabCount > 0;
			wsHolder.Visible = TabCount > 0;
			RefreshMenu();
		}
		//
		protected void FakeControlRemoved(object sender, ControlEventArgs e)
		{
			Control c = e.Control;
			//
			AlfaStdTabPageInterface spInterface = StdInterfaceByControl(c);
			if(spInterface != null)
			{
				spInterface.AttributesChanged -= new EventHandler(OnStdTabPageAttrChanged);
			}
			//
			c.TextChanged -= new EventHandler(OnControlTextChanged);
			//
			int index = tabs.IndexOf(c);
			if(index == selectedTab)
			{
				int newSelected = -1;
				if(tabs.Count > index + 1)
					newSelected = index;
				else if(tabs.Count > 1)
					newSelected = index - 1;
				//
				if(AlfaFocusUtil.FocusInSubcontrols((Control)tabs[index]))
				{
					Focus();
				}
				ActiveControl = null; // remove, when focused control has been removed! dotNet fuck!
				tabs.RemoveAt(index);
				header.DeleteItem(index);
				//
				selectedTab = newSelected;
				if(newSelected != -1)
				{
					((Control)tabs[selectedTab]).Show();
					header.SelectTab(newSelected);
					workspace.Controls.SetChildIndex((Control)tabs[newSelected], 0);
					SendTabSelect();
				}
			}
			else
			{
				header.DeleteItem(index);
				if(index < selectedTab)
				{
					selectedTab--;
					header.SelectTab(selectedTab);
				}
				tabs.RemoveAt(index);
			}
			//
			if(spInterface != null)
			{
				spInterface.AfterClosed();
			}
			//
			header.Visible = TabCount > 0;
			wsHolder.Visible = TabCount > 0;
			//
			RefreshMenu();
		}
		//
		protected void CreateWindowsMenu()
		{
			if(menuToolbar == null)
			{
				return;
			}
			//
			if(myMenu != null)
			{
				menuToolbar.RemoveMenu(myMenu);
				myMenu = null;
			}
			//
			if(tabs.Count < 2)
			{
				return;
			}
			//
			myMenu = new AlfaMenuToolbar();
			AlfaUniEntry windowsEntry = AlfaMenuManager.CreateWindowEntry();
			myMenu.Part4.AddEntry(windowsEntry);
			//
			for(int i = 0; i < tabs.Count; i++)
			{
				Control c = (Control)tabs[i];
				AlfaUniEntry uni = new AlfaUniEntry(i.ToString(), c.Text, null, false);
				uni.Tag = c;
				uni.Checked = (i == selectedTab);
				uni.Handler = (ActionHandler)Delegate.Combine(uni.Handler, new ActionHandler(OnWindowMenu));
				windowsEntry.AddEntry(uni);
			}
			//
			menuToolbar.MergeMenu(myMenu);
		}
		//
		protected void RefreshMenu()
		{
			CreateWindowsMenu();
		}
		//
		private void OnWindowMenu(AlfaUniEntry anEntry)
		{
			SelectedTab = (Control)anEntry.Tag;
		}
		//
		#endregion

		#region VariabLes
		//
		private ArrayList tabs = new ArrayList();
		/// <summary>
		/// -1 means no page is selected.
		/// </summary>
		private int selectedTab = -1;
		//
		AlfaTabBeforeActionHandler beforeSelect = null;
		AlfaTabActionHandler	   select = null;
		AlfaTabBeforeActionHandler beforeUnselect = null;
		AlfaTabActionHandler	   unselect = null;
		AlfaTabBeforeActionHandler beforeDelete = null;
		AlfaTabActionHandler	   delete = null;
		#endregion
	}
}
