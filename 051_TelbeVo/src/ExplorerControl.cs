/*
 * Renders a tree explorer, optionally docked beside a right-hand view, and answers the client's
 * tree events for it. CreateContent builds the tree inside the toolbar control, docks the right
 * view with a splitter when there is one, and can append the script that constructs the client
 * Explorer object. HandleTreeEvent changes the presentation explorer's state (expand, collapse,
 * select, search, widths), saves its settings, and queues replacement HTML or scripts through the
 * owner's content objects. After the switch the event type is cleared; a branch that returns early
 * skips that, which is how a search with no results turns into a warning message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
	public class ExplorerControl : ExplorerControlBase
	{
		protected int levelSpace = 22;
		protected int toolBarHeight = 24;
		/// <summary>
		/// Parent selector found while the scripts are built; its presence, together with a nonzero
		/// modal level, sets the client's fromSelector flag.
		/// </summary>
		protected AlfaPresentationSelector selector = null;

		/// <summary>
		/// Fixes the client variable name to "explorer" and starts in single selection; the view's
		/// selector info can switch it to multiple and add a space-separated list of selectable
		/// class ids.
		/// </summary>
		public ExplorerControl(IContentProvider anOwner, AlfaPresentationExplorer anObj) : base(anOwner, anObj)
		{
			poExpl = anObj;
			varName = "explorer";			
			Attributes["var_name"] = varName;
			ClassName = "explorer jsobj po";
			Attributes["selection_mode"] = "single";
			// Selection mode and selectable classes are only read from the view's selector info
			// outside the client web app mode (Browser); there the mode stays "single", as in DataSetControlBase.
			if (owner.App.WebAppMode != AlfaWebAppMode.Browser)
			{
				if (anObj.View != null && anObj.View.SelectorInfo != null)
				{
					if (anObj.View.SelectorInfo.MultiSelect)
						Attributes["selection_mode"] = "multiple";
					AlfaStrArray classArry = anObj.View.SelectorInfo.GetSelectableClassesId(owner.App.ModelSource);
					// The attribute is left out entirely when no classes come back, rather than
					// set to an empty list.
					if (classArry.Count > 0)
						Attributes["selectable_classes"] = classArry.ToString(" ");
				}
			}
		}		

		protected override void AddEmbededScripts()
		{
			bool isMobile = owner.IsMobileBrowser;
			// The current culture is cloned and swapped for a fixed one while the constructor
			// script is formatted, so the numeric width is written the same way whatever the
			// request culture; finally restores it even if formatting throws.
			curCulture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
			try
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(127);
				StringBuilder sb = new StringBuilder();
				string jsString = "";
				selector = poExpl.GetParentSelector();				
				// Booleans are lowered to true/false so they read as JavaScript literals in the
				// constructor call.
				string tbShow = poExpl.HasToolBar.ToString().ToLower();
				string previewShow = poExpl.HasPreview.ToString().ToLower();
				// True only when the explorer sits under a selector and a modal level is open.
				string fromSelector = (selector != null && owner.PresentationManager.ModalLevel
						 != 0).ToString().ToLower();
				// Example: with id "po1", control ID "c1", width 200 and only a toolbar, this
				// yields explorer = new Explorer("explorer", "po1", "c1", 200, true, false,
				// false).
				jsString = string.Format("{0} = new Explorer(\"{0}\", \"{1}\", \"{2}\", {3}, {4}, {5}, {6})",
				varName, poExpl.Id, ID, poExpl.SavedWidth, tbShow,
				previewShow, fromSelector);
				sb.AppendLine(jsString);
				owner.AddContentObject("", null, sb.ToString());
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
			}
		}		

		#region CreateContent

		/// <summary>
		/// The tree always goes into the toolbar control; with a right view it is docked left at
		/// ExplorerWidth and the view fills the rest, otherwise the tree is stretched to the right
		/// edge.
		/// </summary>
		public override void CreateContent(bool bInsertScript)
		{
			GenericControl toolBarControl = CreateToolBars();
			// The user's saved search pattern is put both on the explorer element and on the tree.
			string pattern = AlfaExplorerSearchManager.GetUserPattern(
					owner.App.ModelSource.User.Reference.ToString());
			Attributes["search_pattern"] = pattern;
			int treeId = owner.GenerateTreeId();
			TreeControl treeControl = new TreeControl(owner, poExpl, poExpl.Explorer, treeId);			
			// The tree takes the next tab index, and the shared counter then resumes from whatever
			// TabIndex the tree ends with, so the right view continues the sequence.
			treeControl.TabIndex = tabIndex++;
			treeControl.SearchPattern = pattern;
			treeControl.SearchResult = poExpl.GetSearchStatus();
			// The tree draws its own toolbar only when the explorer has none.
			treeControl.TreeToolBar = !poExpl.HasToolBar;
			treeControl.CreateContent();
			toolBarControl.Controls.Add(treeControl);
			tabIndex = treeControl.TabIndex;

			if (poExpl.RightView != null)
			{
				GenericControl rightView = CreateRightView();
				toolBarControl.Controls.Add(rightView);
				DockedControlsArry arry = new DockedControlsArry(owner);
				// Width changes on the splitter call the client explorer's TreeWidthChanged.
				arry.AddDockedControl(treeControl, VSPanelDocking.Left, poExpl.ExplorerWidth, varName + ".TreeWidthChanged()");
				arry.AddFillControl(rightView, true, false);
                List<VerticalSplitter> splitters = DockingSupport.DockControls(toolBarControl, arry);

				// Only the first splitter returned is exposed to the client, through splVarName.
				VerticalSplitter spl = splitters[0];
				Attributes["splVarName"] = spl.JsVarName;
			}
			else
				treeControl.Style["right"] = "0px";
			
			if (bInsertScript)
				AddEmbededScripts();
		}		
	
		/// <summary>
		/// Builds the markup of a single node for partial updates, using a fresh TreeControl with
		/// the tree id the client sent.
		/// </summary>
		public GenericControl CreateTreeNode(GenericControl aCtrl, AlfaExplNode aNode, int aTreeId)
		{
			TreeControl tc = new TreeControl(owner, poExpl, poExpl.Explorer, aTreeId);
			return tc.CreateTreeNode(tc, aNode);
		}
		#endregion

		#region HandleEvent
		
		public override void HandleTreeEvent(PresentationEvent ev)
		{
			// The tree id stays 0 when the event has no tree_id attribute or it isn't a number.
			int treeId = 0;
			string sTreeId = ev.XmlAttributes["tree_id"];
			if (!string.IsNullOrEmpty(sTreeId))
				int.TryParse(sTreeId, out treeId);

			switch (ev.Type)
			{
				case PresentationEventType.Explorer_CollapseNode:
				{
					string nodeId = (string)ev.Arg;
					// Selection is captured before collapsing because CollapseNode may change it;
					// if it changed, the right view and toolbar enablers are rebuilt for the new
					// selection.
					AlfaExplNode curNode = poExpl.Explorer.SelectedNode;
					AlfaExplNode node = poExpl.CollapseNode(nodeId);
					// An unknown node id ends the event here without clearing its type.
					if (node == null)
						return;

					poExpl.SaveSettings();
					GenericControl gc = CreateTreeNode(this, node, treeId);
					ContentObject cobj = Owner.AddContentObject(gc.ID, gc, "");
					// OuterHtml replaces the whole node element on the client with the newly
					// rendered one.
					cobj.HtmlInsertType = HtmlInsertType.OuterHtml;
					if(curNode!=poExpl.Explorer.SelectedNode)
					{
						if (poExpl.RightView != null)
						{
							CreateRightViewForEvent();
						}
						if(poExpl.HasToolBar)
						{
							string jsString = POToolBar.GetEnablerScript(owner,poExpl);
							owner.AddContentObject("", null, jsString);
						}
					}					
					break;
				}
				case PresentationEventType.Explorer_ExpandNode:
				{
					string nodeId = (string)ev.Arg;
					AlfaExplNode node = poExpl.ExpandNode(nodeId);
					if (node == null)
						return;
					poExpl.SaveSettings();

					GenericControl gc = CreateTreeNode(this, node, treeId);
					ContentObject cobj = Owner.AddContentObject(gc.ID, gc, "");
					cobj.HtmlInsertType = HtmlInsertType.OuterHtml;
					// After expanding, focus is moved to the expanded node on the client.
					Owner.AddContentObject("", null, string.Format("{0}.SetFocusByNodeId('{1}');", varName, node.Id));
					break;
				}
				// The Db variants change and save the expand state only, with no markup sent back;
				// the type is cleared first so that early returns leave it cleared too.
				case PresentationEventType.DbCollapseNode:
				{
					ev.Type = PresentationEventType.None;// to prevent update form dataserver
					string nodeId = (string)ev.Arg;
					AlfaExplNode node = poExpl.CollapseNode(nodeId);
					if (node == null)
						return;
					poExpl.SaveSettings();
					break;
				}
				case PresentationEventType.DbExpandNode:
				{
					ev.Type = PresentationEventType.None;// to prevent update form dataserver
					string nodeId = (string)ev.Arg;
					AlfaExplNode node = poExpl.ExpandNode(nodeId);
					if (node == null)
						return;
					poExpl.SaveSettings();
					break;
				}
				case PresentationEventType.Explorer_SelectNode:
				{
					string nodeId = (string)ev.Arg;
					// Selecting always rerenders the right view and main toolbar when there is a
					// right view, unlike collapse, which does so only when the selection changed.
					poExpl.SelectNode(nodeId);
					poExpl.SaveSettings();
					if (poExpl.RightView != null)
					{
						CreateRightViewForEvent();
						MainToolbar.UpdateMainToolbarAjax(owner);
					}
					if (poExpl.HasToolBar)
					{
						string jsString = POToolBar.GetEnablerScript(owner, poExpl);
						owner.AddContentObject("", null, jsString);
					}
					break;
				}
				case PresentationEventType.Application_SetExplorer:
				{
					string result = (string)ev.Arg;
					// Arg is "treeWidth,savedWidth": "250,400" sets ExplorerWidth 250 and
					// SavedWidth 400; any other number of parts is ignored, and non-numeric parts
					// throw from int.Parse.
					AlfaStrArray arr = new AlfaStrArray(result, ",");
					if (arr.Count != 2)
						return;
					poExpl.ExplorerWidth  = int.Parse(arr[0]);
					poExpl.SavedWidth = int.Parse(arr[1]);
					poExpl.SaveSettings();
					break;
				}
				case PresentationEventType.Explorer_ShowSearchPage:
				{
					// Root selection is read before the search runs; when the pattern is cleared,
					// the explorer is refreshed and asked to select the root only if the root
					// wasn't selected before.
					bool isRootSel = poExpl.IsRootSelected;
					owner.PresentationManager.HandleEvent(ev);
					poExpl.SaveSettings();
					if (poExpl.Explorer.NoSearchPattern)
					{
						RefreshExplorer(ev, !isRootSel);
						break;
					}
					if (poExpl.SearchManager.ResultCount != 0)
					{
						// With results, the whole explorer is re-rendered with its script and
						// replaces the element whose id is poExpl.Id; after_search marks it for
						// the client.
						CreateContent(true);
						Attributes["after_search"] = "true";
						ContentObject cObj = owner.AddContentObject(poExpl.Id, this, "");
						cObj.HtmlInsertType = HtmlInsertType.OuterHtml;
					}
					else
					{
						// With no results, the event becomes a warning message box and the method
						// returns so this type is kept; a non-root selection also triggers a
						// refresh.
						ev.Type = PresentationEventType.Message_Show;
						ev.EventMessage = new EventMessage(poExpl.CreateEmptyResultMessage(), MessageType.Warning, MessageBoxButtons.OK);
						if (!isRootSel)
							RefreshExplorer(ev, false);
						return;
					}
					break;

				}
				case PresentationEventType.RequestNextPage:
				{
					if (poExpl.Explorer.NoSearchPattern)
					{
						RefreshExplorer(ev, !poExpl.IsRootSelected);
						break;
					}
					// ev.Result carries the requested page index, which is handed to the
					// presentation manager through ev.Arg.
					int rIndex = 1;
					if (!int.TryParse(ev.Result, out rIndex))
					{
						// if only button clicked on explorer toolbar form client side like 
						// find icon instead of enter otherwise ev.Result=""
						ev.Type = PresentationEventType.None;
						return;
					}
					ev.Arg = rIndex;
					owner.PresentationManager.HandleEvent(ev);
					poExpl.SaveSettings();
					if (poExpl.SearchManager.ResultCount != 0)
					{
						CreateContent(true);
						Attributes["after_search"] = "true";
						ContentObject cObj = owner.AddContentObject(poExpl.Id, this, "");
						cObj.HtmlInsertType = HtmlInsertType.OuterHtml;
					}
					else
					{
						ev.Type = PresentationEventType.Message_Show;
						ev.EventMessage = new EventMessage(poExpl.CreateEmptyResultMessage(), MessageType.Warning, MessageBoxButtons.OK);
						return;
					}
					break;
				}
				case PresentationEventType.Explorer_Refresh:
					// A plain refresh passes false, so the root is not forced as the selection.
					RefreshExplorer(ev, false);
					break;
			}
			ev.Type = PresentationEventType.None;// to prevent update form dataserver
		}		

		/// <summary>
		/// Delegates to the owner, which rebuilds this explorer for the given event.
		/// </summary>
		private void RefreshExplorer(PresentationEvent ev, bool bSelectRoot)
		{
			owner.RefreshExplorer(poExpl, ev, bSelectRoot);
		}
		#endregion HandleEvent
	}
}
