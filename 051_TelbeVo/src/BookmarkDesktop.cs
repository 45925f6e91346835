/*
 * Renders a bookmark desktop as HTML: an optional folder tree docked on the left and a right panel
 * holding the bookmarks of the selected folder, shown either as a details grid or as a grid of
 * icon cells. CreateContent builds both parts, optionally emits the client script that creates the
 * desktop's client object, and passes a running tab index through each child so numbering
 * continues across them. HandleTreeEvent applies tree actions sent back from the client to the
 * desktop object and saves its settings; for collapse and select it also queues replacement HTML
 * by element id. The static CommitSelection stores a client selection on the desktop and refreshes
 * the Delete button's confirmation text.
 */
using System;
using System.Text;
using QuanoLix;
using TelbeVo;
using PrideRen;
using PrideRen.Html;
using AlfaCore;

namespace TelbeVo
{
	/**
	 * HTML rendering of Bookmark Manager desktop. 
	 * 
	 * Rendering of an TorlafenBookmarkDesktop consists of a tree control at left,displaying the shortcut folder structure
	 * and a view window at right, the bookmarks.
	 */
	public class BookmarkDesktop : POControl
	{
		public const string DesktopJsVarName = "_bmk_desktop";

		/// <summary>
		/// The desktop object being rendered; its data set, explorer, clipboard and settings drive
		/// every part of the output.
		/// </summary>
		protected PrideRen.AlfaBookmarkDesktop poDesktop = null;
		
		protected AlfaCore.AlfaDataSet ds = null;

		public BookmarkDesktop(IContentProvider anOwner, AlfaBookmarkDesktop anObj)
			: base(anOwner, anObj)
		{
			this.poDesktop = anObj;
			this.ds = anObj.DataSet;
			// The client variable name equals this ID, so each desktop gets its own script object,
			// e.g. a desktop with Id d1 is reached through d1_bmkdt.
			ID = anObj.Id + "_bmkdt";
			varName = this.ID;
			Attributes["var_name"] = varName;
			ClassName = "explorer jsobj";
		}

		protected void AddEmbededScripts()
		{
			bool bMobile = owner.IsMobileBrowser;
			// The current culture is cloned before it is replaced, so the finally block can
			// restore the caller's culture even if building the script throws.
			this.curCulture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();

			try
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(127);

				StringBuilder sb = new StringBuilder();
				string sRet = "";

				// Creates the client Explorer object, passing it its own variable name, the
				// desktop id and this control's id.
				sRet = string.Format("{0} = new Explorer(\"{0}\", \"{1}\", \"{2}\", {3})", varName, poDesktop.Id, ID, 200);
				sb.AppendLine(sRet);

				sRet = string.Format("{0}.plusImage = \"{1}\";", varName, AlfaRunTimeEnv.GetSystemIconFullPath(PlusImage));
				sb.AppendLine(sRet);

				sRet = string.Format("{0}.minusImage = \"{1}\";", varName, AlfaRunTimeEnv.GetSystemIconFullPath(MinusImage));
				sb.AppendLine(sRet);
				// Added with an empty id and no control, so only the script text is queued.
				owner.AddContentObject("", null, sb.ToString());
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = this.curCulture;
			}
		}

		public override void CreateContent(bool bInsertScript)
		{
			if (bInsertScript)
				AddEmbededScripts();

			BookmarkTreeControl tree=null;
			// Without an explorer no tree is built, and the right panel is placed at the left edge
			// instead of being docked.
			if (poDesktop.Explorer!= null)    
			{
				int treeId = owner.GenerateTreeId();
				tree = new BookmarkTreeControl(owner, poDesktop, poDesktop.Explorer, treeId);
				// The tab index is handed to the tree and read back afterwards, so the right
				// panel's controls continue numbering after the tree's.
				tree.TabIndex = tabIndex++;
				tree.TreeToolBar = true;
				tree.CreateContent();
				tabIndex = tree.TabIndex;
				Controls.Add(tree);             
			}

			GenericControl rightPanel=CreateRightPanel();
			if (tree!=null)
			{
                DockedControlsArry da = new DockedControlsArry(owner);
				// The tree is docked left at the saved explorer width and calls the client
				// TreeWidthChanged handler when resized, while the right panel fills the remaining
				// space.
				da.AddDockedControl(tree, VSPanelDocking.Left, poDesktop.ExplorerWidth, varName + ".TreeWidthChanged()");
                da.AddFillControl(rightPanel, true, false);
                DockingSupport.DockControls(this, da);
			}
			else
				rightPanel.Style["left"] = "0px";
		}


		/**
			 * Create the right side panel where the bookmarks are displayed
			 */
		public GenericControl CreateRightPanel()
		{
			GenericControl wrapper = CreateControl("div");

			// The wrapper is stretched from top to bottom, and the view panel inside it is
			// positioned at its top-left corner.
			wrapper.ID = poDesktop.Id + "_rvwrapper";
			wrapper.AddClass("rv_wrap");
			wrapper.Style["bottom"] = "0px";
			wrapper.Style["top"] = "0px";


			GenericControl viewPanel = CreateRightPanelForEvent();  //  refreshes panel on certain events
			wrapper.Controls.Add(viewPanel);
			return wrapper;
		}

		/**
		 * Create the view panel where the bookmarks are displayed
		 */
		public GenericControl CreateRightPanelForEvent()
		{
			// Disable the rows whose objects are on the clipboard
			if (!AlfaDataSet.IsNullOrEmpty(poDesktop.DataSet))
			{
				// The flag is set on the data set rows themselves, so it must be set before either
				// view below reads them; BookmarkPane draws such rows at half opacity.
				for (int i = 0; i < poDesktop.DataSet.Count; i++)
				{
					AlfaCore.AlfaDataSetRow row = poDesktop.DataSet[i];
					if (poDesktop.Clipboard.Contains(row.Reference))
						row.IsEnabled = false;
				}
			}

			GenericControl viewParent = new GenericControl(owner, "div");

			// The fixed id lets the Explorer_SelectNode case replace this panel by id as outer HTML when a folder is
			// selected.
			viewParent.ID = "objectview";
			viewParent.ClassName = "viewpanel jsobj";
			// On mobile browsers the panel scrolls on its own, with touch momentum scrolling.
			if (owner.IsMobileBrowser)
			{
				viewParent.Style["-webkit-overflow-scrolling"] = "touch";
				viewParent.Style["overflow"] = "scroll";
			}

			viewParent.Style["left"] = "0px";
			viewParent.Style["top"] = "0px";

			// With no data set the panel is returned with no content.
			if (ds != null)
			{
				AlfaRefArray selection = ds.Selection;
				BookmarkDesktopViewType e = poDesktop.GetDesktopViewType();
				if (e == BookmarkDesktopViewType.Details)
				{
					DataSetControl dataControl = new DataSetControl(owner, poDesktop);
					dataControl.TabIndex = tabIndex++;
					dataControl.CreateContent(true);
					tabIndex = dataControl.TabIndex;
					viewParent.Controls.Add(dataControl);

					// Prevent the grid from scrolling the whole page
					dataControl.Style["display"] = "inline-block";
					dataControl.Style["position"] = "absolute";
					dataControl.Style["top"] = "0px";
					dataControl.Style["left"] = "0px";
					dataControl.Style["right"] = "0px";
					dataControl.Style["bottom"] = "0px";
					dataControl.Style["margin"] = "0px";
					dataControl.Style["border"] = "0px";

					// Only the first selected reference is passed to the client, as selectedItem.
					if (selection.Count > 0)
						dataControl.Attributes["selectedItem"] = selection[0].ToString();

				}
				else
				{
					BookmarkPane bmpane = new BookmarkPane(owner, poDesktop);
					bmpane.TabIndex = tabIndex++;
					viewParent.Controls.Add(bmpane);
					// ClientSelection must be set before CreateContent, which reads it to mark the
					// selected cells.
					bmpane.ClientSelection = selection.ToCommaString();
					bmpane.CreateContent(true);
					tabIndex = bmpane.TabIndex;

					viewParent.AddClass("bkm_pane");

					if (selection.Count > 0)
						bmpane.Attributes["selectedItem"] = selection[0].ToString();
				}

			}
			return viewParent;
		}

		public void HandleTreeEvent(PresentationEvent ev)
		{
			int treeId = 0;
			// A missing or non-numeric tree_id leaves treeId at 0.
			string s = ev.XmlAttributes["tree_id"];
			if (!string.IsNullOrEmpty(s))
				int.TryParse(s, out treeId);

			switch (ev.Type)
			{
				case PresentationEventType.TreeCollapseExtended:
					// This case and the expand case reset the event type to None; the select,
					// collapse and width cases leave it unchanged.
					ev.Type = PresentationEventType.None;
					{
						var path = (string)ev.Arg;
						var expNode = poDesktop.CollapseNode(path);
						// A null node returned by the desktop means nothing was collapsed, so
						// settings are not saved.
						if (expNode == null)
							return;
						poDesktop.SaveSettings();
					}
					break;

				case PresentationEventType.Explorer_CollapseNode:
					{
						var path = (string)ev.Arg;
						var curNode = poDesktop.Explorer.SelectedNode;
						var expNode = poDesktop.CollapseNode(path);
						if (expNode == null)
							return;
						poDesktop.SaveSettings();

						// The collapsed node is re-rendered and queued to replace the existing
						// node element, matched by id, as outer HTML.
						TreeControl TreeControl = new TreeControl(owner, poDesktop, poDesktop.Explorer, treeId);
						var newTreeNode = TreeControl.CreateTreeNode(this, expNode);
						var co = Owner.AddContentObject(newTreeNode.ID, newTreeNode, "");
						co.HtmlInsertType = HtmlInsertType.OuterHtml;
					}
					break;

				case PresentationEventType.Explorer_ExpandNode:
					ev.Type = PresentationEventType.None;
					{
						var path = (string)ev.Arg;
						var expNode = poDesktop.ExpandNode(path);
						if (expNode == null)
							return;
						poDesktop.SaveSettings();
					}
					break;

				case PresentationEventType.Explorer_SelectNode:
					{
						var path = (string)ev.Arg;
						// After the folder is selected, the view panel is rebuilt and replaces the
						// element with the fixed id objectview.
						poDesktop.SelectFolder(path);
						poDesktop.SaveSettings();

						GenericControl rightPanel = CreateRightPanelForEvent();
						ContentObject co = owner.AddContentObject(rightPanel.ID, rightPanel, "");
						co.HtmlInsertType = HtmlInsertType.OuterHtml;
					}
					break;

				case PresentationEventType.Explorer_ChangeWidth:
					{
						string wdt = (string)ev.Arg;
						// The argument holds two comma-separated integers, e.g. 250,180 sets
						// ExplorerWidth 250 and SavedWidth 180; any other number of parts is
						// ignored, and a non-numeric part makes int.Parse throw.
						AlfaStrArray widths = new AlfaStrArray(wdt, ",");

						if (widths.Count == 2)
						{
							poDesktop.ExplorerWidth = int.Parse(widths[0]);
							poDesktop.SavedWidth = int.Parse(widths[1]);
							poDesktop.SaveSettings();
						}
					}
					break;
			}
		}

		public static void CommitSelection(IContentProvider cp, PresentationEvent ev)
		{
			// The sender must be an AlfaBookmarkDesktop, otherwise the cast throws.
			AlfaBookmarkDesktop bookmarkDesktop = (AlfaBookmarkDesktop)ev.Sender;

			if (bookmarkDesktop.BMViewType == BookmarkDesktopViewType.Details)
			{
				DataSetControlBase.CommitSelection(cp, ev);
			}
			else
			{
                // The icon view sends space-separated references in ev.Result; the old selection
                // is cleared before the new one is set and saved.
                bookmarkDesktop.ClearSelect();
				AlfaRefArray Selection = new AlfaRefArray(ev.Result, ' ');
                bookmarkDesktop.SetSelection(Selection);
                bookmarkDesktop.SaveRunTimeSettings();

				if (bookmarkDesktop.HasToolBar)
				{
                    // When the desktop has a toolbar, a script is queued that updates which of its
                    // buttons are enabled.
                    string s = POToolBar.GetEnablerScript(cp, bookmarkDesktop);
					cp.AddContentObject("", null, s);
				}
			}

            // In both views, every button named Delete gets its confirmation message recomputed by
            // GetBookmarkUsage(true).
            for (int i = 0; i < bookmarkDesktop.Buttons.Count; i++)
            {
                if (bookmarkDesktop.Buttons[i].Name == "Delete")
                {
                    bookmarkDesktop.Buttons[i].ConfirmMessage = bookmarkDesktop.GetBookmarkUsage(true);
                }
            }

        }

    }
}
