/*
 * Drives a tree-based editor for guide page projects: it mirrors a GPProject's pages, views,
 * menus, navigator items, topics, links and styles as AlfaExplNode trees whose Tag holds the model
 * object, and turns user events into model edits. ExecuteCommand routes tree events to their
 * handlers and routes other actions, by method name through reflection, to the On... methods.
 * Those methods change the model, rebuild the affected subtree and record in the shared
 * CommandResponse what the UI must refresh. Destructive actions run in two steps: the first call
 * only fills a question prompt naming the ...Confirmed method that does the work. Selecting a node
 * makes its page the project's current page, which drives the preview, and saves the selection so
 * RestoreRunTimeSettings can reopen it; topics can be shared by several parents, so edits to one
 * occurrence make RescanTopicTreeNodes rebuild the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin.ExpandWeb_Old;
using PrideRen.Expand;

namespace ZendeLin
{
	public class GPDesigner : ExpandDesignerBase_OLD, IDisposable
	{
		/// <summary>
		/// Runtime settings record that also carries the project being edited, so
		/// RestoreRunTimeSettings can reopen the same project together with the saved explorer
		/// state.
		/// </summary>
		public class GPDesignerSettings : ExplorerSettings
		{
			private GPProject project = null;

			public GPDesignerSettings(AlfaExplorer anExpl, string aKey, GPProject aProject)
			: base(anExpl, aKey)
			{
				project = aProject;
			}

			public GPProject Project
			{
				get { return project; }
				set { project = value; }
			}
		}

		/// <summary>
		/// One row of the invalid-link list returned in the response. NodeId is the explorer node
		/// id that OnErrorTableSelection later receives to locate and reveal the link, and Type is
		/// a translated label chosen in RescanLinks(bool).
		/// </summary>
		public class InvalidLink
		{
			private string nodeId = "";
			private string name = "";
			private string type = "";

			public InvalidLink(string aNodeId, string aName, string aType)
			{
				nodeId = aNodeId;
				name = aName;
				type = aType;
			}
			
			public string NodeId
			{
				get { return nodeId; }
				set { nodeId = value; }
			}

			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			public string Type
			{
				get { return type; }
				set { type = value; }
			}
		}

		/// <summary>
		/// Extra actions the client must take after a command: OnUploadFilesFromFiskConfirmed sets
		/// UploadFilesFromFisk and OnAddTopic sets ShowAddTopicDialog.
		/// </summary>
		[Flags]
		public enum Response
		{
			None				= 0x0001,
			ShowPrompt			= 0x0002,
			ShowAddTopicDialog	= 0x0004,
			UploadFilesFromFisk	= 0x0010
		}

		/// <summary>
		/// Collects everything the UI has to refresh after commands: flags for grid, preview,
		/// project combo and tree, an optional message or question prompt, a context menu, invalid
		/// links and a minimal set of tree branches to redraw. Handlers only set fields here;
		/// nothing in this class acts on them.
		/// </summary>
		public class CommandResponse
		{
			private Response		response = Response.None;
			private bool			bUpdateGrid = false;
			private bool			bUpdatePreview = false;
			private bool			bUpdatePrjCombo = false;
			private bool			bRebuildTree = false;
			private bool			bHideErrorPane = false;
			private bool			bMarkProjectChanged = false;
			private bool			bRewriteCssFile = false;
			private string		dlgCaption = "";
			private MessageType	msgType;
			private string		msgString = "";
			/// <summary>
			/// Name of the method that performs a confirmed action, such as
			/// OnDeleteProjectConfirmed, in the same form that ExecuteGPDesignerCommand resolves
			/// through reflection.
			/// </summary>
			private string		promptCommand = "None";
			private List<InvalidLink> invalidLinks = new List<InvalidLink>();
			/// <summary>
			/// Branch roots to redraw; AddNodeToRebuild keeps it free of entries that lie inside
			/// another entry's branch.
			/// </summary>
			private List<AlfaExplNode> nodesToRebuild = new List<AlfaExplNode>();
			private PrideRen.Expand.WebDesignerMenu	menu = null;
			private ArrayList toReorder = null;


			public CommandResponse()
			{
			}

			public Response Response
			{
				get { return response; }
				set { response = value; }
			}

			public bool UpdateGrid
			{
				get { return bUpdateGrid; }
				set { bUpdateGrid = value; }
			}

			public bool UpdatePreview
			{
				get { return bUpdatePreview; }
				set { bUpdatePreview = value; }
			}

			public bool UpdatePrjCombo
			{
				get { return bUpdatePrjCombo; }
				set { bUpdatePrjCombo = value; }
			}

			public bool RebuildTree
			{
				get { return bRebuildTree; }
				set { bRebuildTree = value; }
			}

			public bool HideErrorPane
			{
				get { return bHideErrorPane; }
				set { bHideErrorPane = value; }
			}

			public bool MarkProjectChanged
			{
				get { return bMarkProjectChanged; }
				set { bMarkProjectChanged = value; }
			}

			public bool RewriteCssFile
			{
				get { return bRewriteCssFile; }
				set { bRewriteCssFile = value; }
			}
			
			public string DialogCaption
			{
				get { return dlgCaption; }
				set { dlgCaption = value; }
			}

			public MessageType MessageType
			{
				get { return msgType; }
				set { msgType = value; }
			}

			public string MessageString
			{
				get { return msgString; }
				set { msgString = value; }
			}

			public string PromptCommand
			{
				get { return promptCommand; }
				set { promptCommand = value; }
			}

			/// <summary>
			/// Exposes the list itself; RescanLinks(bool) appends to it, so entries accumulate
			/// until ResetResponse creates a new response.
			/// </summary>
			public List<InvalidLink> InvalidLinks
			{
				get { return invalidLinks; }
			}

			public PrideRen.Expand.WebDesignerMenu Menu
			{
				get { return menu; }
				set { menu = value; }
			}

			public ArrayList ToReorder
			{
				get { return toReorder; }
				set { toReorder = value; }
			}

			/// <summary>
			/// Adds aNode unless it, or one of its ancestors, is already queued; when it is added,
			/// queued descendants are dropped because redrawing aNode covers them. Example: with
			/// [Page/Nav, Page/TopMenu] queued, adding Page removes both and leaves [Page]; adding
			/// Page/Nav/Item afterwards is skipped because Page is its ancestor.
			/// </summary>
			public void AddNodeToRebuild(AlfaExplNode aNode)
			{
				bool bAdd = true;
				if (nodesToRebuild.IndexOf(aNode) >= 0)
				{
					bAdd = false;
				}
				else
				{
					// Walks backwards so RemoveAt does not shift entries that are still to be
					// visited.
					for (int n = nodesToRebuild.Count - 1; n >= 0; n--)
					{
						AlfaExplNode nd = nodesToRebuild[n];
						// IsSameBranch(nd, aNode) is true when nd is aNode or one of its
						// ancestors; the reversed call below detects queued descendants of aNode.
						if (IsSameBranch(nd, aNode))
						{
							bAdd = false;
							break;
						}
						else
						{
							if (IsSameBranch(aNode, nd))
							{
								nodesToRebuild.RemoveAt(n);
							}
						}
					}
				}

				if (bAdd) nodesToRebuild.Add(aNode);
			}

			/// <summary>
			/// Returns the live list rather than a copy.
			/// </summary>
			public List<AlfaExplNode> GetNodesToRebuild()
			{
				return nodesToRebuild;
			}
		}



		/// <summary>
		/// Project being edited; null until one is created, opened or restored, and IsButtonEnabled
		/// disables the project-bound buttons while it is null.
		/// </summary>
		private GPProject project = null;
		/// <summary>
		/// Top tree node whose Tag is the project; replaced by each BuildExplorer call and used as
		/// the stopping point of the walk in GetPageNodeOfChild.
		/// </summary>
		private AlfaExplNode projectNode = null;
		/// <summary>
		/// Response shared by all handlers; ExecuteCommand does not reset it, so flags accumulate
		/// until ResetResponse or OnNodeChanged swaps in a new instance.
		/// </summary>
		CommandResponse resp = null;

		const string ModuleName = "GPDesigner";

		//--------------------------------------------------------------------
		// Construction & initialization
		//--------------------------------------------------------------------


		public GPDesigner(AlfaView aView, AlfaControl aControl)
		: base(aView, aControl)
		{
			// settingsKey selects the stored GPDesignerSettings that RestoreRunTimeSettings reads
			// back.
			settingsKey = ModuleName;
			grid = new AlfaPresentationPropertyGrid(ms, this);
			grid.Id = id + "_grid";
			CreateToolbarButtons();
			// Handlers write to resp without null checks, so it is created here before any command
			// can run.
			resp = new CommandResponse();
		}

		public GPProject Project
		{
			get { return project; }
		}

		public AlfaExplNode ProjectNode
		{
			get { return projectNode; }
			set { projectNode = value; }
		}

		public CommandResponse ExecutionResponse
		{
			get { return resp; }
		}


		//--------------------------------------------------------------------
		// ImpelMENTatiON of IPresentationObject metHODs
		//--------------------------------------------------------------------

		public override void Init()
		{
			// Restoring runs after base.Init; it can call SetProject, which replaces the explorer
			// and fills resp.
			base.Init();
			RestoreRunTimeSettings();
		}

		//--------------------------------------------------------------------
		// Destructiom
		//--------------------------------------------------------------------

		public override void Dispose()
		{
		}

		//--------------------------------------------------------------------
		// Returns expand module name
		//--------------------------------------------------------------------

		public override string GetExpandModuleName()
		{
			return ModuleName;
		}

		public override string GetExpandCaption()
		{
			return Tr.Translate("Guide Page Designer");
		}

		//--------------------------------------------------------------------
		// Creation of toolbar buttons
		//--------------------------------------------------------------------

		private void CreateToolbarButtons()
		{
			// Each button's Name is the exact name of its handler method: ExecuteCommand's Action
			// branch finds the button by Id and passes Name to ExecuteGPDesignerCommand, so
			// renaming either side disconnects the button.
			AlfaButton btn = rootButton.CreateChildButton();
			btn.Name = "OnNewProject";
			btn.Caption = Tr.Translate("New Guide Page Project");
			btn.Id = "gpdnewprojectbtn";

			btn = rootButton.CreateChildButton();
			btn.Name = "OnDeleteProject";
			btn.Caption = Tr.Translate("Delete Project");
			btn.Id = "gpddeleteprojectbtn";

			btn = rootButton.CreateChildButton();
			btn.Name = "OnGetCurrentPages";
			btn.Caption = Tr.Translate("Open Current Guide Page Project");
			btn.Id = "gpdgetcurrentbtn";
			btn = rootButton.CreateChildButton();
			btn.Name = "OnSetPageAsCurrent";
			btn.Caption = Tr.Translate("Update Guide Pages");
			btn.Id = "gpdsetascurrentbtn";
			btn = rootButton.CreateChildButton();
			btn.Name = "OnUploadFilesFromFisk";
			btn.Caption = Tr.Translate("Upload from Disk");
			btn.Id = "gpduploadfromdiskbtn";

			btn = rootButton.CreateChildButton();
			btn.Name = "OnRescanLinks";
			btn.Caption = Tr.Translate("Rescan Links");
			btn.Id = "gpdrescanlinksbtn";
		}

		//--------------------------------------------------------------------
		// Button IsEnabled
		//--------------------------------------------------------------------

		public override bool IsButtonEnabled(AlfaButton aBtn)
		{
			// Buttons not listed, such as OnNewProject, stay enabled; every button listed below
			// needs a loaded project.
			bool enabled = true;
			
			switch (aBtn.Name)
			{
				case "OnDeleteProject":
					enabled = project != null;
					break;
				case "OnGetCurrentPages":
				{
					enabled = project != null;
					break;
				}
				case "OnSetPageAsCurrent":
					enabled = project != null;
					break;
				case "OnUploadFilesFromFisk":
					enabled = project != null;
					break;
				case "OnRescanLinks":
					enabled = project != null;
					break;
			}

			return enabled;
		}

		//--------------------------------------------------------------------
		// Event handlers for messages not mapped to toolbar buttons
		//--------------------------------------------------------------------

		private void OnSelectTreeNode(PresentationEvent ev)
		{
			// ev.Arg carries the tree node id. MustUpdatePreview runs before SelectNode because it
			// compares the clicked node with the selection that is still current.
			string id = (string)ev.Arg;
			AlfaExplNode item = GetTreeNodeById(id);
			resp.UpdatePreview = MustUpdatePreview(item);
			SelectNode(item);
		}

		private void OnExpandTreeNode(PresentationEvent ev)
		{
			string id = (string)ev.Arg;
			AlfaExplNode item = GetTreeNodeById(id);
			// Only the tree state changes, so neither grid nor preview is refreshed.
			item.IsExpanded = true;
			resp.UpdatePreview = false;
			resp.UpdateGrid = false;
		}

		private void OnCollapseTreeNode(PresentationEvent ev)
		{
			string id = (string)ev.Arg;
			AlfaExplNode item = GetTreeNodeById(id);
			item.IsExpanded = false;
			resp.UpdateGrid = false;
			resp.UpdatePreview = false;
			// When the current selection lies inside the collapsed branch it would become hidden,
			// so the selection moves to the collapsed node; FindNodeById searches only item's
			// subtree.
			if (explorer.SelectedNode != null && explorer.SelectedNode != item)
			{
				AlfaExplNode en = item.FindNodeById(explorer.SelectedNode.Id);
				if (en != null)
				{
					resp.UpdatePreview = MustUpdatePreview(item);
					SelectNode(item);
				}
			}
		}

		//--------------------------------------------------------------------
		// Context menu events
		//--------------------------------------------------------------------
		
		private void OnGetTreeNodeMenu(PresentationEvent ev)
		{
			// The menu is built for the current selection, not from ev.Arg, so a node must be
			// selected; NodeId tells the client which tree node the menu belongs to.
			resp.Menu = GetTreeNodeMenu((GPDesignerNode)explorer.SelectedNode.Tag);
			resp.Menu.NodeId = explorer.SelectedNode.Id;
			resp.UpdateGrid = false;
			resp.UpdatePreview = false;
		}

		/// <summary>
		/// Names come in DesignProjects order, which OnOpenProject relies on to map a combo index
		/// back to a project.
		/// </summary>
		public AlfaStrArray GetProjectsForCombobox()
		{
			AlfaStrArray arr = new AlfaStrArray();
			
			for (int i = 0; i < ms.GPManager.DesignProjects.Count; i++)
			{
				arr.Add(ms.GPManager.DesignProjects[i].Name);
			}

			return arr;
		}

		//--------------------------------------------------------------------
		// Explorer builder
		//--------------------------------------------------------------------
		private void BuildExplorer()
		{
			// Chooses the first start page, or failing that the first guide view, as the node to
			// select; null when the project has neither.
			GPStartPageBase toSelect = null;

			if (project.StartPages.Count > 0)
			{
				toSelect = project.StartPages[0]; 
			}
			else if (project.StartViews.Count > 0)
			{
				toSelect = project.StartViews[0];
			}

			BuildExplorer(toSelect);
		}

		/// <summary>
		/// Replaces the whole explorer with a fresh tree: project node, the design personal info
		/// node and, only when pages or views exist, one node per page, one per view and the styles
		/// container. toSelect must be null or one of the project's pages or views, because its
		/// node is expanded and selected; with no pages or views the project node is selected.
		/// </summary>
		private void BuildExplorer(GPStartPageBase toSelect)
		{
			explorer = new AlfaExplorer(ms);
			projectNode = (AlfaExplNode)explorer.RootNode.CreateNode("");
			projectNode.Text = GetProjectNodeCaption();
			projectNode.Tag = project;
			projectNode.Picture = "gpd_project";
			projectNode.HasMenu = HasMenu(Project);

			// The personal info topic hangs directly under the project node; SetPropertyGridObject
			// uses that parent to put it into design mode.
			AlfaExplNode piNode = (AlfaExplNode)projectNode.CreateNode(Tr.Translate("Personal Info (Design)"));
			piNode.Picture = GetTopicNodeImage(project.PersonalInfoTopic);
			piNode.Tag = project.PersonalInfoTopic;

			if (project.StartPages.Count > 0 || project.StartViews.Count > 0)
			{
				if (toSelect == null)
				{
					if (project.StartPages.Count > 0)
					{
						toSelect = project.StartPages[0];
					}
					else if (project.StartViews.Count > 0)
					{
						toSelect = project.StartViews[0];
					}
				}

				AlfaExplNode toSelectNode = null;

				for (int i = 0; i < project.StartPages.Count; i++)
				{
					GPStartPage p = project.StartPages[i];
					AlfaExplNode pNode = BuildPageNode(p);
					if (p == toSelect) toSelectNode = pNode;
				}

				for (int i = 0; i < project.StartViews.Count; i++)
				{
					GPStartView v = project.StartViews[i];
					AlfaExplNode gvNode = BuildGuideViewNode(v);
					if (v == toSelect) toSelectNode = gvNode;
				}

				// Style nodes exist only when the project has a page or a view, because the
				// container is created inside this branch.
				AlfaExplNode stylesContNode = (AlfaExplNode)projectNode.CreateNode(project.Styles.DisplayName);
				stylesContNode.Picture = "gpd_stylescontainer";
				stylesContNode.Tag = project.Styles;
				stylesContNode.HasMenu = HasMenu(project.Styles);
				BuildStyleNodes(stylesContNode);

				projectNode.IsExpanded = true;
				toSelectNode.IsExpanded = true;
				SelectNode(toSelectNode);
			}
			else
			{
				SelectNode(projectNode);
			}
		}

		/// <summary>
		/// Page nodes are always appended to projectNode; their children come from RebuildPageNode.
		/// </summary>
		private AlfaExplNode BuildPageNode(GPStartPage aPage)
		{
			AlfaExplNode pageNode = (AlfaExplNode)projectNode.CreateNode(aPage.DisplayName);
			pageNode.Tag = aPage;
			pageNode.Picture = "GuidePage.png";
			RebuildPageNode(pageNode);

			return pageNode;
		}

		/// <summary>
		/// Clears and regenerates a page node from its GPStartPage, so it also serves after a
		/// paste. Children appear in the order search field, top menu, welcome pane, navigator,
		/// each only when the page has it.
		/// </summary>
		private void RebuildPageNode(AlfaExplNode aPageNode)
		{
			if (aPageNode.HasSubNodes) aPageNode.Nodes.Clear();
			GPStartPage p = (GPStartPage)aPageNode.Tag;
			aPageNode.Text = p.DisplayName;
			aPageNode.HasMenu = HasMenu(p);

			if (p.SearchField != null)
			{
				AlfaExplNode sfNode = (AlfaExplNode)aPageNode.CreateNode(p.SearchField.DisplayName);
				sfNode.Tag = p.SearchField;
				sfNode.Picture = "gpd_searchfield";
				sfNode.HasMenu = HasMenu(p.SearchField);
			}

			if (p.TopMenu != null)
			{
				BuildTopMenu(aPageNode, p.TopMenu);
			}

			if (p.WelcomePane != null)
			{
				AlfaExplNode wpNode = (AlfaExplNode)aPageNode.CreateNode(p.WelcomePane.DisplayName);
				wpNode.Tag = p.WelcomePane;
				wpNode.Picture = "gpd_welcomepane";
				wpNode.HasMenu = HasMenu(p.WelcomePane);
			}

			if (p.Navigator != null)
			{
				AlfaExplNode naviNode = (AlfaExplNode)aPageNode.CreateNode(p.Navigator.DisplayName);
				naviNode.Tag = p.Navigator;
				naviNode.Picture = "gpd_navigator";
				naviNode.HasMenu = HasMenu(p.Navigator);
				BuidNavigatorContent(naviNode);
			}
		}

		private AlfaExplNode BuildGuideViewNode(GPStartView aView)
		{
			AlfaExplNode viewNode = (AlfaExplNode)projectNode.CreateNode(aView.DisplayName);
			viewNode.Tag = aView;
			viewNode.Picture = "GuideView.png";
			RebuildGuideViewNode(viewNode);

			return viewNode;
		}

		/// <summary>
		/// Same as RebuildPageNode for a guide view, which has only an optional search field and
		/// top menu.
		/// </summary>
		private void RebuildGuideViewNode(AlfaExplNode aViewNode)
		{
			if (aViewNode.HasSubNodes) aViewNode.Nodes.Clear();
			GPStartView v = (GPStartView)aViewNode.Tag;
			aViewNode.Text = v.DisplayName;
			aViewNode.HasMenu = HasMenu(v);

			if (v.SearchField != null)
			{
				AlfaExplNode sfNode = (AlfaExplNode)aViewNode.CreateNode(v.SearchField.DisplayName);
				sfNode.Tag = v.SearchField;
				sfNode.Picture = "gpd_searchfield";
				sfNode.HasMenu = HasMenu(v.SearchField);
			}

			if (v.TopMenu != null)
			{
				BuildTopMenu(aViewNode, v.TopMenu);
			}
		}
		
		private void BuildTopMenu(AlfaExplNode aPageNode, GPTopMenu aTopMenu)
		{
			AlfaExplNode tmNode = (AlfaExplNode)aPageNode.CreateNode(aTopMenu.DisplayName);
			tmNode.Tag = aTopMenu;
			tmNode.Picture = "gpd_topmenu";
			tmNode.HasMenu = HasMenu(aTopMenu);

			BuildTopMenuItems(tmNode);
		}

		/// <summary>
		/// Appends one node per top-level item without clearing, so callers either clear the node
		/// first, as OnNodeChanged and OnPasteFromClipboard do, or pass a new empty node.
		/// </summary>
		private void BuildTopMenuItems(AlfaExplNode topMenuNode)
		{
			GPTopMenu tm = (GPTopMenu)topMenuNode.Tag;

			for (int i = 0; i < tm.Items.Count; i++)
			{
				var topLevelItem = tm.Items[i];
				BuildTopMenuItem(topMenuNode, topLevelItem);
			}
		}
		
		private AlfaExplNode BuildTopMenuItem(AlfaExplNode topMenuNode, GPTopMenuItem topLevelItem)
		{
			AlfaExplNode tmiNode = (AlfaExplNode)topMenuNode.CreateNode(topLevelItem.DisplayName);
			tmiNode.Tag = topLevelItem;
			tmiNode.Picture = "gpd_topmenuitem";

			RebuildTopMenuItem(tmiNode);

			return tmiNode;
		}
		
		/// <summary>
		/// Refreshes a top-level item's menu flag and then its dropdown, which clears the children
		/// itself.
		/// </summary>
		private void RebuildTopMenuItem(AlfaExplNode explNode)
		{
			if (explNode.HasSubNodes) explNode.Nodes.Clear();
			GPTopMenuItem tlItem = (GPTopMenuItem)explNode.Tag;
			explNode.HasMenu = HasMenu(tlItem);

			BuildTopMenuDropdown(explNode);
		}
		
		/// <summary>
		/// Top menu trees have two levels here: dropdown entries get nodes but no children of their
		/// own.
		/// </summary>
		private void BuildTopMenuDropdown(AlfaExplNode topLevelItemNode)
		{
			if (topLevelItemNode.HasSubNodes) topLevelItemNode.Nodes.Clear();
			GPTopMenuItem tlItem = (GPTopMenuItem)topLevelItemNode.Tag;

			for (int i = 0; i < tlItem.Items.Count; i++)
			{
				GPTopMenuItem i1d = (GPTopMenuItem)tlItem.Items[i];
				AlfaExplNode i1dNode = (AlfaExplNode)topLevelItemNode.CreateNode(i1d.DisplayName);
				i1dNode.Tag = i1d;
				i1dNode.Picture = "gpd_topmenuitem";
				i1dNode.HasMenu = HasMenu(i1d);
			}
		}

		/// <summary>
		/// Rebuilds the navigator's children, recursing through BuildNavigetorItem into nested
		/// items and their topics.
		/// </summary>
		private void BuidNavigatorContent(AlfaExplNode navigatorTreeNode)
		{
			if (navigatorTreeNode.HasSubNodes) navigatorTreeNode.Nodes.Clear();
			GPNavigator navigator = (GPNavigator)navigatorTreeNode.Tag;

			if (navigator.Items.Count > 0)
			{
				for (int i = 0; i < navigator.Items.Count; i++)
				{
					GPDesignerNode item = navigator.Items[i];
					BuildNavigetorItem(navigatorTreeNode, item);
				}
			}
		}

		private void BuildNavigetorItem(AlfaExplNode parentExplNode, GPDesignerNode anItem)
		{
			AlfaExplNode itemNode = (AlfaExplNode)parentExplNode.CreateNode(anItem.DisplayName);
			itemNode.Tag = anItem;
			RebuildNavigetorItem(itemNode);
		}

		/// <summary>
		/// Both navigator items and navigator app links pass through here; only NavigatorItem nodes
		/// get topic and sub-item children, while app links stay leaves.
		/// </summary>
		private void RebuildNavigetorItem(AlfaExplNode explNode)
		{
			if (explNode.HasSubNodes) explNode.Nodes.Clear();

			GPDesignerNode item = (GPDesignerNode)explNode.Tag;
			explNode.Picture = (item.Type == GPDesignerNodeType.NavigatorItem ? "gpd_navigatoritem" : "gpd_navigatorapplink");
			explNode.HasMenu = HasMenu(item);

			if (item.Type == GPDesignerNodeType.NavigatorItem)
			{
				BuildNavigetorItemContentNodes(explNode);
			}
		}
		
		/// <summary>
		/// Topics are listed before sub-items under a navigator item node. Nothing is removed here,
		/// so the node must already be empty; RebuildNavigetorItem clears it first.
		/// </summary>
		public void BuildNavigetorItemContentNodes(AlfaExplNode anItemNode)
		{
			GPNavigatorItem item = (GPNavigatorItem)anItemNode.Tag;

			for (int i = 0; i < item.Topics.Count; i++)
			{
				GPTopicBase topic = item.Topics[i];
				BuildTopicNode(anItemNode, topic);
			}

			for (int i = 0; i < item.Items.Count; i++)
			{
				GPDesignerNode subitem = item.Items[i];
				BuildNavigetorItem(anItemNode, subitem);
			}
		}
		
		private void BuildTopicNode(AlfaExplNode parentTreeNode, GPTopicBase topic)
		{
			AlfaExplNode topicNode = (AlfaExplNode)parentTreeNode.CreateNode(topic.DisplayName);
			topicNode.Tag = topic;
			RebuildTopicNode(topicNode);
		}
		
		/// <summary>
		/// Regenerates a topic node: picture from its reference count, then link nodes, then
		/// sub-topic nodes, which recurse through BuildTopicNode. RescanTopicTreeNodes also uses it
		/// to refresh every occurrence of a shared topic.
		/// </summary>
		private void RebuildTopicNode(AlfaExplNode explNode)
		{
			if (explNode.HasSubNodes) explNode.Nodes.Clear();
			GPTopicBase topic = (GPTopicBase)explNode.Tag;

			explNode.Picture = GetTopicNodeImage(topic);
			explNode.HasMenu = HasMenu(topic);
			BuildTopicLinks(explNode);
			BuildTopics(explNode);
		}

		/// <summary>
		/// Only GPTopic carries links; other GPTopicBase kinds get no link nodes.
		/// </summary>
		private void BuildTopicLinks(AlfaExplNode topicNode)
		{
			GPTopicBase topic = (GPTopicBase)topicNode.Tag;

			if (topic is GPTopic)
			{
				GPTopic grp = (GPTopic)topic;

				for (int i = 0; i < grp.Links.Count; i++)
				{
					GPLink link = grp.Links[i];
					AlfaExplNode linkNode = (AlfaExplNode)topicNode.CreateNode(link.DisplayName);
					string picture = "";
					// The picture is chosen by the link's runtime class; any link class not listed
					// falls back to the help link image.
					if (link is GPAppLink) picture = "gpd_applicationlink";
					else if (link is GPInternalLink) picture = "gpd_internallink";
					else if (link is GPExternalLink) picture = "gpd_externallink";
					else if (link is GPIDocLink) picture = "gpd_idoclink";
					else picture = "gpd_helplink";
					linkNode.Picture = picture;
					linkNode.Tag = link;
					linkNode.HasMenu = HasMenu(link);
				}
			}
		}

		private void BuildTopics(AlfaExplNode topicNode)
		{
			GPTopicBase topic = (GPTopicBase)topicNode.Tag;

			if (topic is GPTopic)
			{
				GPTopic actTp = topic as GPTopic;

				for (int i = 0; i < actTp.Topics.Count; i++)
				{
					GPTopic tp = actTp.Topics[i] as GPTopic;
					BuildTopicNode(topicNode, tp);
				}
			}
		}

		/// <summary>
		/// Only styles flagged VisibleInDesigner get nodes; captions are translated and the style
		/// comment is copied to the node.
		/// </summary>
		private void BuildStyleNodes(AlfaExplNode stylesContTreeNode)
		{
			GPstylesContainer sc = (GPstylesContainer)stylesContTreeNode.Tag;

			for (int i = 0; i < sc.Count; i++)
			{
				GPStyle style = sc[i];
				if (style.VisibleInDesigner)
				{
					AlfaExplNode styleNode = (AlfaExplNode)stylesContTreeNode.CreateNode(Tr.Translate(style.DisplayName));
					styleNode.Picture = "gpd_style";
					styleNode.Comment = style.Comment;
					styleNode.Tag = style;
					styleNode.HasMenu = HasMenu(style);
				}
			}
		}

		/// <summary>
		/// Does nothing when no project or explorer exists; projectNode then belongs to the tree
		/// built by the last BuildExplorer call.
		/// </summary>
		public void UpdateProjectNodeCaption()
		{
			if (project != null && explorer != null)
			{
				projectNode.Text = GetProjectNodeCaption();
			}
		}

		/// <summary>
		/// A trailing asterisk marks unsaved changes: a project named Main shows as Main* once
		/// project.Changed is true.
		/// </summary>
		private string GetProjectNodeCaption()
		{
			return project.Name + (project.Changed ? "*" : "");
		}

		/// <summary>
		/// A GPTopic referenced more than once gets the shared image, e.g. RefCount 2 gives
		/// gpd_topic_shared and 1 gives gpd_topic; any topic that is not a GPTopic also gets the
		/// shared image.
		/// </summary>
		private string GetTopicNodeImage(GPTopicBase aTopic)
		{
			string img = "";

			if (aTopic is GPTopic)
				img = ((GPTopic)aTopic).RefCount > 1 ? "gpd_topic_shared" : "gpd_topic";
			else
				img = "gpd_topic_shared";
			
			return img;
		}

		/// <summary>
		/// Makes aPage the project's current page. The outgoing guide view's preview AlfaView is
		/// disposed and cleared first; for an incoming guide view a new preview view is created and
		/// initialized with user input ignored, but only when the project shows previews in design
		/// mode. Start pages get no view here.
		/// </summary>
		private void SetCurrentPage(GPStartPageBase aPage)
		{
			if (project.CurrentPage is GPStartView)
			{
				GPStartView v = project.CurrentPage as GPStartView;
				if (v.View != null)
				{
					v.View.Dispose();
					v.View = null;
				}
			}

			if (aPage is GPStartView)
			{
				GPStartView v = aPage as GPStartView;

				if (v.View != null) v.View.Dispose();

				if (project.ShowPreviewInDesign)
				{
					AlfaView view = new AlfaView(ms, v.ViewDef, "GP_START_VIEW");
					v.View = view;
					view.IgnoreUserInput = true;
					view.Init();
				}
			}
			
			project.CurrentPage = aPage;
		}
		
		/// <summary>
		/// Same first-page-then-first-view choice as BuildExplorer(); does nothing when the project
		/// has neither.
		/// </summary>
		private void SetCurrentPage()
		{
			GPStartPageBase toSelect = null;
			
			if (project.StartPages.Count > 0)
			{
				toSelect = project.StartPages[0]; 
			}
			else if (project.StartViews.Count > 0)
			{
				toSelect = project.StartViews[0];
			}

			if (toSelect != null)
			{
				SetCurrentPage(toSelect);
			}
		}

		/// <summary>
		/// Builds the context menu for a design node; the second argument of each item is a handler
		/// method name that ExecuteGPDesignerCommand later resolves.
		/// </summary>
		private PrideRen.Expand.WebDesignerMenu GetTreeNodeMenu(GPDesignerNode desNode)
		{
			PrideRen.Expand.WebDesignerMenu menu = new PrideRen.Expand.WebDesignerMenu();

			switch (desNode.Type)
			{
				case GPDesignerNodeType.Project:
					menu.AddItem(Tr.Translate("Add Guide Page"), "OnAddPage");
					menu.AddItem(Tr.Translate("Add Guide View"), "OnAddGuideView");
					break;

				case GPDesignerNodeType.StartPage:
					// Remove is offered on pages and views only while the project has more than
					// one of them together, so the last one cannot be removed from this menu.
					if ((project.StartPages.Count + project.StartViews.Count) > 1)
						menu.AddItem(Tr.Translate("Remove..."), "OnRemoveNode");
					break;

				case GPDesignerNodeType.GuideView:
					if (desNode is GPStartView)
						menu.AddItem(Tr.Translate("Design View..."), "CmDesignGuideView");
					if ((project.StartPages.Count + project.StartViews.Count) > 1)
						menu.AddItem(Tr.Translate("Remove..."), "OnRemoveNode");
					break;

				case GPDesignerNodeType.TopMenu:
					//top menu subitems
					menu.AddItem(Tr.Translate("Add Item"), "OnAddTopMenuItem");
					break;
				
				case GPDesignerNodeType.TopMenuItem:
					// Only top-level items take sub-items, so the link sub-item entries appear
					// only for them.
					if (((GPTopMenuItem)desNode).TopLevel) //top menu subitems
					{
						menu.AddItem(Tr.Translate("Add Application Link Sub-Item"), "OnAddTopMenuAppLinkSubitem");
						menu.AddItem(Tr.Translate("Add External Link Sub-Item"), "OnAddTopMenuExtLinkSubitem");
					}
					menu.AddItem(Tr.Translate("Remove..."), "OnRemoveNode");
					break;

				case GPDesignerNodeType.Navigator:
					menu.AddItem(Tr.Translate("Add Navigator Item"), "OnAddNavigatorItem");
					menu.AddItem(Tr.Translate("Add Application Link"), "OnAddNavigatorAppLink");
					break;

				case GPDesignerNodeType.NavigatorItem:
					GPNavigatorItem navigatorItem = (GPNavigatorItem)desNode;
					menu.AddItem(Tr.Translate("Add Sub-Item"), "OnAddNavigatorItem");
					menu.AddItem(Tr.Translate("Add Application Link"), "OnAddNavigatorAppLink");
					menu.AddItem(Tr.Translate("Create Topic"), "OnCreateTopic");
					menu.AddItem(Tr.Translate("Add Topic..."), "OnAddTopic");

					// The personal info entry is hidden once the navigator item already has a
					// personal info topic among its topics.
					bool hasPersInfoTopic = false;
					for (int i = 0; i < navigatorItem.Topics.Count; i++)
					{
						GPTopicBase topic = navigatorItem.Topics[i];
						if (topic is GPPersonalInfoTopic)
						{
							hasPersInfoTopic = true;
							break;
						}
					}

					if (!hasPersInfoTopic) menu.AddItem(Tr.Translate("Add Personal Info Topic..."), "OnAddPersonalInfoTopic");
					menu.AddItem(Tr.Translate("Remove..."), "OnRemoveNode");
					break;
				
				case GPDesignerNodeType.NavigatorAppLink:
					menu.AddItem(Tr.Translate("Remove..."), "OnRemoveNode");
					break;

				case GPDesignerNodeType.Topic:
					menu.AddItem(Tr.Translate("Add Application Link"), "OnAddTopicAppLink");
					menu.AddItem(Tr.Translate("Add Internal Link"), "OnAddTopicIntLink");
					menu.AddItem(Tr.Translate("Add External Link"), "OnAddTopicExtLink");
					menu.AddItem(Tr.Translate("Add Help Link"), "OnAddTopicHelpLink");
					menu.AddItem(Tr.Translate("Add Document Link"), "OnAddTopicIDocLink");
					menu.AddSeparator();
					menu.AddItem(Tr.Translate("Create Topic"), "OnCreateTopic");
					menu.AddItem(Tr.Translate("Add Topic..."), "OnAddTopic");
					menu.AddItem(Tr.Translate("Remove..."), "OnRemoveNode");
					break;

				case GPDesignerNodeType.PersTopic:
					menu.AddItem(Tr.Translate("Remove..."), "OnRemoveNode");
					break;

				case GPDesignerNodeType.AppLink:
				case GPDesignerNodeType.IDocLink:
				case GPDesignerNodeType.InternalLink:
				case GPDesignerNodeType.HelpLink:
				case GPDesignerNodeType.ExternalLink:
					menu.AddItem(Tr.Translate("Remove..."), "OnRemoveNode");
					break;
			}

			// Copy is offered for every node except the project and the personal info topic; Paste
			// appears whenever the shared clipboard string is non-empty, whatever it holds.
			if (desNode.Type != GPDesignerNodeType.PersTopic)
			{
				if (desNode.Type != GPDesignerNodeType.Project) menu.AddItem(Tr.Translate("Copy"), "OnCopyToClipboard");

				if (!string.IsNullOrEmpty(ms.ExpandManager.Clipboard))
					menu.AddItem(Tr.Translate("Paste"), "OnPasteFromClipboard");
			}

			return menu;
		}

		/// <summary>
		/// Looks up the tree node by id and defers to HasMenu(GPDesignerNode); the id must belong
		/// to the current explorer.
		/// </summary>
		public new bool HasMenu(string aNodeId)
		{
			AlfaExplNode treeNode = GetTreeNodeById(aNodeId);
			GPDesignerNode desNode = (GPDesignerNode)treeNode.Tag;
			return HasMenu(desNode);
		}

		/// <summary>
		/// Mirrors GetTreeNodeMenu: after the switch, any node other than the project and the
		/// personal info topic gets a menu because Copy is offered for it, and those two types are
		/// covered inside the switch.
		/// </summary>
		public bool HasMenu(GPDesignerNode desNode)
		{
			bool hasMenu = false;

			switch (desNode.Type)
			{
				case GPDesignerNodeType.StartPage:
					if (project.StartPages.Count > 1) hasMenu = true;
					break;
				case GPDesignerNodeType.TopMenuItem:
				case GPDesignerNodeType.TopMenu:
				case GPDesignerNodeType.Topic:
				case GPDesignerNodeType.PersTopic:
				case GPDesignerNodeType.AppLink:
				case GPDesignerNodeType.IDocLink:
				case GPDesignerNodeType.InternalLink:
				case GPDesignerNodeType.HelpLink:
				case GPDesignerNodeType.ExternalLink:
				case GPDesignerNodeType.NavigatorItem:
				case GPDesignerNodeType.NavigatorAppLink:
				case GPDesignerNodeType.Navigator:
				case GPDesignerNodeType.Project:
				case GPDesignerNodeType.GuideView:
					hasMenu = true;
					break;
			}

			if (desNode.Type != GPDesignerNodeType.PersTopic)
			{
				if (desNode.Type != GPDesignerNodeType.Project) hasMenu = true;

				if (!string.IsNullOrEmpty(ms.ExpandManager.Clipboard)) hasMenu = true;
			}

			return hasMenu;
		}

		public void ResetResponse()
		{
			resp = new CommandResponse();
		}

		/// <summary>
		/// Entry point for UI events. UpdatePreview starts as true and handlers turn it off when
		/// nothing visible changes. Explorer events go to their handlers, Action events come from
		/// toolbar buttons and run the method named by the button, and any other event runs the
		/// method named in its cmd XML attribute, if present.
		/// </summary>
		public void ExecuteCommand(PresentationEvent ev)
		{
			resp.UpdatePreview = true;

			switch (ev.Type)
			{
				case PresentationEventType.Explorer_SelectNode:
					OnSelectTreeNode(ev);
					break;

				case PresentationEventType.Explorer_ExpandNode:
					OnExpandTreeNode(ev);
					break;

				case PresentationEventType.Explorer_CollapseNode:
					OnCollapseTreeNode(ev);
					break;

				case PresentationEventType.Explorer_GetCntxMenu:
					OnGetTreeNodeMenu(ev);
					break;

				case PresentationEventType.Action:
				{
					AlfaButton btn = FindButtonById(ev.ButtonId);
					if (btn != null) ExecuteGPDesignerCommand(ev, btn.Name);
					break;
				}

				default:
					string cmd = ev.XmlAttributes["cmd"];
					if (!string.IsNullOrEmpty(cmd)) ExecuteGPDesignerCommand(ev, cmd);
					break;
			}
		}

		//--------------------------------------------------------------------
		// Execution of commands invoked from user interface
		//--------------------------------------------------------------------
		public void ExecuteGPDesignerCommand(PresentationEvent ev, string cmd)
		{
			// Resolves cmd to an instance method of this class by name, public or not, and invokes
			// it with ev as the only argument; an unknown name does nothing. The name must
			// identify one method taking a single PresentationEvent: GetMethod throws
			// AmbiguousMatchException for overloaded names, and exceptions thrown by a handler
			// arrive wrapped in TargetInvocationException.
			MethodInfo method = this.GetType().GetMethod(cmd, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (method != null)
			{
				object[] args = new object[] { ev };
				method.Invoke(this, args);
			}
		}

		private void OnNewProject(PresentationEvent ev)
		{
			// Order matters below: project is set before SetProjectChanged and SetCurrentPage read
			// it, and BuildExplorer ends with SelectNode, which sets the current page again from
			// the selected node.
			GPProject newProj = ms.GPManager.CreateNewProject();
			
			project = newProj;
			SetProjectChanged();
			SetCurrentPage();
			BuildExplorer();
			resp.RewriteCssFile = true;
			resp.HideErrorPane = true;
			resp.RebuildTree = true;
			resp.UpdatePrjCombo = true;
		}
		
		private void OnDeleteProject(PresentationEvent ev)
		{
			// First step of deletion only asks the question; OnDeleteProjectConfirmed removes the
			// project.
			resp.MessageType = MessageType.Question;
			resp.MessageString = Tr.Translate("Are you sure that you want to delete the project?");
			resp.PromptCommand = "OnDeleteProjectConfirmed";
			resp.UpdateGrid = false;
			resp.UpdatePreview = false;
			resp.UpdatePrjCombo = false;
		}

		private void OnDeleteProjectConfirmed(PresentationEvent ev)
		{
			// Afterwards the designer holds no project or explorer, so the project-bound buttons
			// become disabled and the grid is emptied.
			ms.GPManager.RemoveObject(project);
			
			project = null; explorer = null; grid.SelectedObject = null;
			SetChanges(null);
			resp.RebuildTree = true;
			resp.UpdateGrid = true;
			resp.UpdatePreview = true;
			resp.UpdatePrjCombo = true;
		}

		private void OnOpenProject(PresentationEvent ev)
		{
			// ev.Arg is the combo index as a string, e.g. "2" picks the third name from
			// GetProjectsForCombobox; int.Parse throws on non-numeric text.
			int projectPos = int.Parse((string)ev.Arg);
			
			string projectName = GetProjectsForCombobox()[projectPos];

			GPProject selPrj = ms.GPManager.GetProjectForEdit(projectName);
			
			SetProject(selPrj);
		}

		private void OnCloseProject(PresentationEvent ev)
		{
			// Drops the project and the tree without touching the manager, the grid or the
			// response.
			project = null; explorer = null;
		}
		
		private void OnUploadFilesFromFisk(PresentationEvent ev)
		{
			resp.MessageType = MessageType.Question;
			resp.MessageString = Tr.Translate("The content of the currently selected guide page project will be overwritten.") + Environment.NewLine +
				Tr.Translate("Would you like to continue?");
			resp.PromptCommand = "OnUploadFilesFromFiskConfirmed";
			resp.UpdateGrid = false;
			resp.UpdatePreview = false;
			resp.UpdatePrjCombo = false;
		}

		private void OnUploadFilesFromFiskConfirmed(PresentationEvent ev)
		{
			// Only sets the response flag; reading the files happens in OnUploadProjectFromFiles,
			// which takes a Stream in ev.Arg.
			resp.Response = Response.UploadFilesFromFisk;
		}
		
		private void OnUploadProjectFromFiles(PresentationEvent ev)
		{
			// Loads a project from the stream into a fresh project object and swaps it in for the
			// current one, keeping the old name and Reference. If reading fails, the half-built
			// project is disposed and removed from the manager and the exception is rethrown,
			// leaving the current project in place.
			Stream strm = (Stream)ev.Arg;
			GPProject newProj = ms.GPManager.CreateNewProject();

			try
			{
				ms.GPManager.ReadProjectFromStream(newProj, strm, true);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
				newProj.Dispose();
				ms.GPManager.RemoveObject(newProj);
				throw;
			}

			//replace id's in order not to modify existing page
			ms.GPManager.DesignProjects.Remove(project);
			// Name and Reference are copied before the old project is disposed, because they are
			// read from it.
			newProj.Name = project.Name;
			newProj.Reference = project.Reference;
			project.Dispose();
			
			project = newProj;
			
			SetProjectChanged();
			SetCurrentPage();
			BuildExplorer();
			// Fills InvalidLinks for the new content without an OK message.
			RescanLinks(false);
			resp.RebuildTree = true;
			resp.HideErrorPane = true;
			resp.UpdatePrjCombo = true;
		}

		private void OnGetCurrentPages(PresentationEvent ev)
		{
			resp.MessageType = MessageType.Question;
			resp.MessageString = Tr.Translate("The content of the currently selected guide page project will be overwritten.") + Environment.NewLine +
				Tr.Translate("Would you like to continue?");
			resp.PromptCommand = "OnGetCurrentPagesConfirmed";
			resp.UpdateGrid = false;
			resp.UpdatePreview = false;
			resp.UpdatePrjCombo = false;
		}

		private void OnGetCurrentPagesConfirmed(PresentationEvent ev)
		{
			// Same swap as OnUploadProjectFromFiles, but the source is the PROJECT text value of
			// the project instance in the database; when that instance is missing or the value is
			// undefined, only a warning is returned and nothing changes.
			AlfaInstance projectInst = GPProject.GetProjectInstance(ms);
			if (projectInst == null || !projectInst.GetValue("PROJECT").Defined())
			{
				resp.MessageType = MessageType.Warning;
				resp.MessageString = Tr.Translate("There are no current guide pages in the database.");
				return;
			}
			AlfaTextValue modelSource = (AlfaTextValue)projectInst.GetValue("PROJECT");
			GPProject newProj = ms.GPManager.CreateNewProject();

			try
			{
				ms.GPManager.ReadProjectFromString(newProj, modelSource.Datum, true);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
				newProj.Dispose();
				ms.GPManager.RemoveObject(newProj);
				throw;
			}

			//replace id's in order not to modify existing page

			ms.GPManager.DesignProjects.Remove(project);
			newProj.Name = project.Name;
			newProj.Reference = project.Reference;
			project.Dispose();

			project = newProj;
			
			SetProjectChanged();
			SetCurrentPage();
			BuildExplorer();
			RescanLinks(false);
			resp.RebuildTree = true;
			resp.HideErrorPane = true;
			resp.UpdatePrjCombo = true;
		}
		
		private void OnSetPageAsCurrent(PresentationEvent ev)
		{
			resp.MessageType = MessageType.Question;
			resp.MessageString = Tr.Translate("Are you sure that you want to specify this guide page project as the current guide page project?");
			resp.PromptCommand = "OnSetPageAsCurrentConfirmed";
			resp.UpdateGrid = false;
			resp.UpdatePreview = false;
			resp.UpdatePrjCombo = false;
		}

		private void OnSetPageAsCurrentConfirmed(PresentationEvent ev)
		{
			ms.GPManager.SetCurrentProject(project);
			// Besides the manager call, the expand manager's Changed flag is raised.
			ModelSource.ExpandManager.Changed = true;
		}
		
		private void OnRescanLinks(PresentationEvent ev)
		{
			RescanLinks(true);
		}

		/// <summary>
		/// Turns each broken link node into an InvalidLink row labelled by the tagged object: top
		/// menu item, navigator app link, or any other link as a topic link. With no broken links,
		/// an info message is set only when bShowOkMessage is true, so the scans after loading a
		/// project stay silent.
		/// </summary>
		private void RescanLinks(bool bShowOkMessage)
		{
			List<AlfaExplNode> brokenLinks = RescanLinks();

			if (brokenLinks.Count == 0)
			{
				if (bShowOkMessage)
				{
					resp.MessageType = MessageType.Info;
					resp.MessageString = Tr.Translate("No invalid links found.");
				}
			}
			else
			{
				for (int i = 0; i < brokenLinks.Count; i++ )
				{
					AlfaExplNode node = brokenLinks[i];
					GPLink link = (GPLink)node.Tag;
					string type = "";
					if (link is GPTopMenuItem) type = Tr.Translate("Top Menu Item");
					else if (link is GPNavigatorAppLink) type = Tr.Translate("Navigator Item");
					else type = Tr.Translate("Topic Link");

					InvalidLink il = new InvalidLink(node.Id, link.DisplayName, type);
					resp.InvalidLinks.Add(il);
				}
			}
		}

		private void OnErrorTableSelection(PresentationEvent ev)
		{
			// Reveals the tree node of a clicked error row: every collapsed ancestor is expanded
			// and the highest of them is queued for redraw, which covers the rest; if all
			// ancestors were open, the node itself is queued. The former selection is queued as
			// well, and the node is selected if it was not already.
			string id = (string)ev.Arg;

			if (explorer.SelectedNode != null)
				resp.AddNodeToRebuild(explorer.SelectedNode);

			AlfaExplNode node = GetTreeNodeById(id);
			AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
			AlfaExplNode firstUnexpandedParent = null;

			// firstUnexpandedParent is overwritten at each collapsed ancestor while walking up, so
			// it ends as the topmost one: with Navigator and Page both collapsed above a link, it
			// ends as Page.
			while (parentNode != null)
			{
				if (!parentNode.IsExpanded)
				{
					firstUnexpandedParent = parentNode;
					parentNode.IsExpanded = true;
				}

				parentNode = (AlfaExplNode)parentNode.Parent;
			}

			if (firstUnexpandedParent != null)
				resp.AddNodeToRebuild(firstUnexpandedParent);
			else
				resp.AddNodeToRebuild(node);
			

			if (explorer.SelectedNode != node)
			{
				resp.UpdatePreview = MustUpdatePreview(node);
				SelectNode(node);
				resp.AddNodeToRebuild(node);
			}
		}

		private void OnCopyToClipboard(PresentationEvent ev)
		{
			// Copies the selected node's serialized form into the manager's clipboard, which Paste
			// in GetTreeNodeMenu and HasMenu checks.
			GPDesignerNode desNode = (GPDesignerNode)explorer.SelectedNode.Tag;
			ms.ExpandManager.Clipboard = desNode.GetClipboardString();
			resp.UpdateGrid = false;
			resp.UpdatePreview = false;
			resp.UpdatePrjCombo = false;
		}

		private void OnPasteFromClipboard(PresentationEvent ev)
		{
			// Applies the clipboard string to the selected design node, which returns the object
			// that received the content (trgNode, possibly a new child). A failure only produces
			// an error message with no tree change. Afterwards the tree under the node is rebuilt
			// for its type, shared topics are refreshed, and the selection moves to trgNode's node
			// when that is a different child.
			AlfaExplNode selTreeNode = explorer.SelectedNode;
			AlfaExplNode outerParentNode = null;
			GPDesignerNode destNode = (GPDesignerNode)selTreeNode.Tag;
			string clipbdString = ms.ExpandManager.Clipboard;
			GPDesignerNode trgNode = null;

			try
			{
				trgNode = destNode.SetFromClipboardString(clipbdString);
			}
			catch(Exception ex)
			{
				resp.MessageType = MessageType.Error;
				resp.MessageString = ex.Message;
				resp.UpdateGrid = false;
				resp.UpdatePreview = false;
				resp.UpdatePrjCombo = false;
				return;
			}

			selTreeNode.Text = destNode.DisplayName;

			// The project node is not cleared here because its case below rebuilds the whole
			// explorer instead.
			if (destNode.Type != GPDesignerNodeType.Project &&
				selTreeNode.HasSubNodes)
				selTreeNode.Nodes.Clear();

			switch (destNode.Type)
			{
				case GPDesignerNodeType.Project:
				{
					// Pasting onto the project adds a page or a view; the tree is rebuilt with it
					// selected and expanded.
					if (trgNode is GPStartPage)
					{
						GPStartPage page = (GPStartPage)trgNode;
						BuildExplorer(page);
 						GetExplNodeByTagObject(projectNode, page).IsExpanded = true;
					}
					else
					{
						GPStartView page = (GPStartView)trgNode;
						BuildExplorer(page);
 						GetExplNodeByTagObject(projectNode, page).IsExpanded = true;
					}

					outerParentNode = projectNode;
					break;
				}

				case GPDesignerNodeType.StartPage:
				{
					RebuildPageNode(selTreeNode);
					break;
				}

				case GPDesignerNodeType.GuideView:
				{
					RebuildGuideViewNode(selTreeNode);
					break;
				}

				case GPDesignerNodeType.TopMenu:
				{
					BuildTopMenuItems(selTreeNode);
					break;
				}

				case GPDesignerNodeType.TopMenuItem:
				{
					BuildTopMenuDropdown(selTreeNode);
					break;
				}

				case GPDesignerNodeType.Navigator:
				{			
					BuidNavigatorContent(selTreeNode);
					break;
				}

				case GPDesignerNodeType.NavigatorItem:
				{
					BuildNavigetorItemContentNodes(selTreeNode);
					break;
				}
			
				case GPDesignerNodeType.Topic:
				{
					BuildTopicLinks(selTreeNode);
					BuildTopics(selTreeNode);
					break;
				}
			
				case GPDesignerNodeType.Styles:
				{
					BuildStyleNodes(selTreeNode);
					break;
				}
			}

			//settings were pasted from clipboard
			//update time stamp
			destNode.SetModifiedTime();

			// Link and topic pastes can change a shared topic, so when RefCount > 1 its other
			// occurrences are rebuilt, starting from the pasted topic itself or from the link's
			// parent topic. Navigator and page pastes may add or drop topic references anywhere,
			// so every topic node is rebuilt.
			if (destNode.Type == GPDesignerNodeType.AppLink ||
				destNode.Type == GPDesignerNodeType.InternalLink ||
				destNode.Type == GPDesignerNodeType.HelpLink ||
				destNode.Type == GPDesignerNodeType.ExternalLink ||
				destNode.Type == GPDesignerNodeType.IDocLink ||
				destNode.Type == GPDesignerNodeType.Topic)
			{
				AlfaExplNode startNode = null;

				if (destNode is GPTopic && ((GPTopic)destNode).RefCount > 1)
				{
					startNode = selTreeNode;
				}
				else
				{
					AlfaExplNode parentNode = (AlfaExplNode)selTreeNode.Parent;
					if (parentNode.Tag is GPTopic && ((GPTopic)(parentNode.Tag)).RefCount > 1)
						startNode = parentNode;
				}

				if (startNode != null) RescanTopicTreeNodes(startNode, resp);
			}
			else if (destNode.Type == GPDesignerNodeType.Navigator ||
					destNode.Type == GPDesignerNodeType.StartPage)
			{
				RescanTopicTreeNodes(null, resp);
			}

			// The node is looked up again by its design object because a project paste replaced
			// the whole tree, leaving selTreeNode outside it.
			selTreeNode = GetExplNodeByTagObject(projectNode, destNode);

			if (outerParentNode == null)
				outerParentNode = selTreeNode;
			resp.AddNodeToRebuild(outerParentNode);
			
			// When the node has children, the pasted child is selected if it differs from the
			// target; otherwise the target itself is selected.
			if (selTreeNode.HasSubNodes && selTreeNode.Nodes.Count > 0)
			{
				selTreeNode.IsExpanded = true;

				if (trgNode != null && trgNode != destNode)
				{
					for (int i = 0; i < selTreeNode.Nodes.Count; i++)
					{
						AlfaExplNode tn = (AlfaExplNode)selTreeNode.Nodes[i];
						if (tn.Tag == trgNode)
						{
							SelectNode(tn);
							break;
						}
					}
				}
			}
			else
			{
				SelectNode(selTreeNode);
			}

			SetProjectChanged();
		}
		
		private void OnAddPage(PresentationEvent ev)
		{
			_ = explorer.SelectedNode;
			// Adds a page to the model and rebuilds the entire explorer with the new page
			// selected, then queues the project node so the client redraws everything below it.
			GPStartPage page = project.AddPage();
			BuildExplorer(page);
			GetExplNodeByTagObject(projectNode, page).IsExpanded = true;

			SetProjectChanged();
			resp.AddNodeToRebuild(projectNode);
		}
		
		private void OnAddGuideView(PresentationEvent ev)
		{
			_ = explorer.SelectedNode;
			GPStartView view = project.AddGuideView();
			BuildExplorer(view);
			GetExplNodeByTagObject(projectNode, view).IsExpanded = true;

			SetProjectChanged();
			resp.AddNodeToRebuild(projectNode);
		}
		
		private void OnAddTopMenuItem(PresentationEvent ev)
		{
			// Does nothing unless a top menu node is selected; the new item is appended as a node
			// without rebuilding its siblings, then selected.
			AlfaExplNode selTreeNode = explorer.SelectedNode;
			AlfaExplNode treeNode = null;
			GPDesignerNode desNode = (GPDesignerNode)selTreeNode.Tag;
			
			if (desNode is GPTopMenu)
			{
				GPTopMenuItem item = ((GPTopMenu)desNode).AddItem("New Item");
				treeNode = BuildTopMenuItem(selTreeNode, item);
				selTreeNode.IsExpanded = true;
				SelectNode(treeNode);
				SetProjectChanged();
				resp.AddNodeToRebuild(selTreeNode);
			}
		}
		
		private void OnAddTopMenuAppLinkSubitem(PresentationEvent ev)
		{
			AddTopMenuSubitem(ev, true);
		}

		private void OnAddTopMenuExtLinkSubitem(PresentationEvent ev)
		{
			AddTopMenuSubitem(ev, false);
		}

		private void OnAddNavigatorItem(PresentationEvent ev)
		{
			//create and add a new navigator item into either an existing navigator item or a navigator
			AlfaExplNode selTreeNode = explorer.SelectedNode;
			AlfaExplNode treeNode = null;
			GPDesignerNode desNode = (GPDesignerNode)selTreeNode.Tag;
			GPNavigatorItem newItem = null;

			// The item is added to the current page's navigator rather than through desNode.
			// SelectNode has already made the selected node's page current, so this is the same
			// navigator, and the cast holds because navigator nodes are built only under start
			// pages.
			if (desNode is GPNavigator)
			{
				//navigator can add only top level items, not sub-items
				newItem = ((GPStartPage)project.CurrentPage).Navigator.AddItem();
				BuidNavigatorContent(selTreeNode);
			}
			else if (desNode is GPNavigatorItem)
			{
				newItem = ((GPNavigatorItem)desNode).AddItem();
				RebuildNavigetorItem(selTreeNode);
			}

			treeNode = GetExplNodeByTagObject(selTreeNode, newItem);

			selTreeNode.IsExpanded = true;
			SelectNode(treeNode);
			SetProjectChanged();
			resp.AddNodeToRebuild(selTreeNode);
		}

		private void OnAddNavigatorAppLink(PresentationEvent ev)
		{
			AlfaExplNode selTreeNode = explorer.SelectedNode;
			AlfaExplNode treeNode = null;
			GPDesignerNode desNode = (GPDesignerNode)selTreeNode.Tag;
			GPNavigatorAppLink nail = null;

			if (desNode is GPNavigator)
			{
				nail = ((GPStartPage)project.CurrentPage).Navigator.AddAppLink();
				BuidNavigatorContent(selTreeNode);
			}
			else if (desNode is GPNavigatorItem)
			{
				nail = ((GPNavigatorItem)desNode).AddAppLink();
				RebuildNavigetorItem(selTreeNode);
			}

			treeNode = GetExplNodeByTagObject(selTreeNode, nail);
			selTreeNode.IsExpanded = true;
			SelectNode(treeNode);
			SetProjectChanged();
			resp.AddNodeToRebuild(selTreeNode);
		}

		private void OnAddTopic(PresentationEvent ev)
		{
			// Only asks the client to show the topic picker; the chosen topic id comes back
			// through OnAddTopicSelected.
			resp.Response = Response.ShowAddTopicDialog;
		}

		private void OnAddTopicSelected(PresentationEvent ev)
		{
			// ev.Arg holds a topic id, matched against project.AllTopics; an unknown id does
			// nothing. Under a topic, CanAddSubtopic blocks a topic from being nested under
			// itself. After the add, RefCount 2 means the topic has just become shared, so all its
			// occurrences are rebuilt with the shared image.
			AlfaExplNode selTreeNode = explorer.SelectedNode;
			ITopicsParent navItem = (ITopicsParent)selTreeNode.Tag;
			string topicId = (string)ev.Arg;
			GPTopic topic = null;

			//first look through all topics in project
			for (int i = 0; i < project.AllTopics.Count; i++)
			{
				GPTopic t = project.AllTopics[i];
				if (t.Id == topicId)
				{
					topic = t;
					break;
				}
			}
			
			if (topic != null)
			{
				bool bAdd = true;
				if (navItem is GPTopic) //these are sub-topics
				{
					if (!CanAddSubtopic(selTreeNode, topic))
					{
						bAdd = false;
					}
				}
			
				if (bAdd)
				{
					navItem.AddTopic(topic);
					selTreeNode.IsExpanded = true;
					if (navItem is GPNavigatorItem)
					{
						RebuildNavigetorItem(selTreeNode);
					}
					else
					{
						RebuildTopicNode(selTreeNode);
					}

					AlfaExplNode treeNode = GetExplNodeByTagObject(selTreeNode, topic);
					if (treeNode != null) SelectNode(treeNode);
					resp.AddNodeToRebuild(selTreeNode);

					if (treeNode != null && topic.RefCount == 2) RescanTopicTreeNodes(treeNode, resp);
					SetProjectChanged();
				}
				else
				{
					resp.MessageString = Tr.Translate("You cannot add a topic to its own sub-topics.");
					resp.MessageType = MessageType.Info;
					resp.UpdateGrid = false;
					resp.UpdatePreview = false;
				}
			}
		}

		private void OnAddPersonalInfoTopic(PresentationEvent ev)
		{
			// Requires a navigator item selection, as offered by GetTreeNodeMenu; the item is
			// rebuilt to show the new topic.
			AlfaExplNode selTreeNode = explorer.SelectedNode;
			AlfaExplNode treeNode = null;
			GPNavigatorItem item = (GPNavigatorItem)selTreeNode.Tag;

			GPPersonalInfoTopic topic = item.AddPersonalTopic();

			selTreeNode.IsExpanded = true;
			RebuildNavigetorItem(selTreeNode);
			treeNode = GetExplNodeByTagObject(selTreeNode, topic);
			if (treeNode != null) SelectNode(treeNode);
			resp.AddNodeToRebuild(selTreeNode);
			SetProjectChanged();
		}
		
		private void OnCreateTopic(PresentationEvent ev)
		{
			// Creates a topic under the selected navigator item or topic, both ITopicsParent, and
			// rebuilds that node with the matching rebuild method.
			AlfaExplNode selTreeNode = explorer.SelectedNode;
			AlfaExplNode treeNode = null;
			ITopicsParent erItem = (ITopicsParent)selTreeNode.Tag;

			GPTopic topic = erItem.AddTopic();
			selTreeNode.IsExpanded = true;
			if (erItem is GPNavigatorItem)
			{
				RebuildNavigetorItem(selTreeNode);
			}
			else
			{
				RebuildTopicNode(selTreeNode);
			}

			treeNode = GetExplNodeByTagObject(selTreeNode, topic);
			if (treeNode != null) SelectNode(treeNode);
			resp.AddNodeToRebuild(selTreeNode);
			SetProjectChanged();
		}
		
		private void OnAddTopicAppLink(PresentationEvent ev)
		{
			// The link is added to the topic model, and RescanTopicTreeNodes rebuilds the selected
			// topic node and every other node showing the same topic, so the link appears in each
			// occurrence before it is located and selected.
			AlfaExplNode linkTreeNode = explorer.SelectedNode;
			GPTopic grTopic = (GPTopic)linkTreeNode.Tag;
			GPAppLink appLnk = grTopic.AddAppLink();
			RescanTopicTreeNodes(linkTreeNode, resp);
			AlfaExplNode appLnkTreeNode = GetExplNodeByTagObject(linkTreeNode, appLnk);
			linkTreeNode.IsExpanded = true;
			SelectNode(appLnkTreeNode);
			resp.AddNodeToRebuild(linkTreeNode);
			SetProjectChanged();
		}

		private void OnAddTopicIntLink(PresentationEvent ev)
		{
			// Same steps as OnAddTopicAppLink, with an internal link.
			AlfaExplNode linkTreeNode = explorer.SelectedNode;
			GPTopic grTopic = (GPTopic)linkTreeNode.Tag;
			GPInternalLink intLnk = grTopic.AddInternalLink();
			RescanTopicTreeNodes(linkTreeNode, resp);
			AlfaExplNode intLnkTreeNode = GetExplNodeByTagObject(linkTreeNode, intLnk);
			linkTreeNode.IsExpanded = true;
			SelectNode(intLnkTreeNode);
			resp.AddNodeToRebuild(linkTreeNode);
			SetProjectChanged();
		}

		private void OnAddTopicExtLink(PresentationEvent ev)
		{
			// Same steps as OnAddTopicAppLink, with an external link.
			AlfaExplNode linkTreeNode = explorer.SelectedNode;
			GPTopic grTopic = (GPTopic)linkTreeNode.Tag;
			GPExternalLink extLnk = grTopic.AddExternalLink();
			RescanTopicTreeNodes(linkTreeNode, resp);
			AlfaExplNode extLnkTreeNode = GetExplNodeByTagObject(linkTreeNode, extLnk);
			linkTreeNode.IsExpanded = true;
			SelectNode(extLnkTreeNode);
			resp.AddNodeToRebuild(linkTreeNode);
			SetProjectChanged();
		}

		private void OnAddTopicHelpLink(PresentationEvent ev)
		{
			// Same steps as OnAddTopicAppLink, with a help link.
			AlfaExplNode linkTreeNode = explorer.SelectedNode;
			GPTopic grTopic = (GPTopic)linkTreeNode.Tag;
			GPHelpLink helLnk = grTopic.AddHelpLink();
			RescanTopicTreeNodes(linkTreeNode, resp);
			AlfaExplNode helpLnkTreeNode = GetExplNodeByTagObject(linkTreeNode, helLnk);
			linkTreeNode.IsExpanded = true;
			SelectNode(helpLnkTreeNode);
			resp.AddNodeToRebuild(linkTreeNode);
			SetProjectChanged();
		}

		private void OnAddTopicIDocLink(PresentationEvent ev)
		{
			// Same steps as OnAddTopicAppLink, with a document link.
			AlfaExplNode linkTreeNode = explorer.SelectedNode;
			GPTopic grTopic = (GPTopic)linkTreeNode.Tag;
			GPIDocLink iDocLnk = grTopic.AddIDocLink();
			RescanTopicTreeNodes(linkTreeNode, resp);
			AlfaExplNode iDocLnkTreeNode = GetExplNodeByTagObject(linkTreeNode, iDocLnk);
			linkTreeNode.IsExpanded = true;
			SelectNode(iDocLnkTreeNode);
			resp.AddNodeToRebuild(linkTreeNode);
			SetProjectChanged();
		}

		private void OnRemoveNode(PresentationEvent ev)
		{
			// First step of removal: builds the warning text, joining parts with newlines, for
			// unique topics in the subtree, the last instance of a topic, or a link inside a
			// shared topic, and then appends the removal question.
			AlfaExplNode selTreeNode = explorer.SelectedNode;
			GPDesignerNode desNode = (GPDesignerNode)selTreeNode.Tag;
			string msg = "";

			if (HasUniqueTopics(selTreeNode))
			{
				msg += Tr.Translate("This node has one or more topics that are referenced only once in the selected guide page project. If you delete the node, the topics will be irrevocably deleted from the database.");
			}

			AlfaExplNode parentTreeNode = (AlfaExplNode)selTreeNode.Parent;

			if (desNode is GPTopicBase)
			{
				if (desNode is GPTopic)
				{
					GPTopic topic = (GPTopic)desNode;
					if (topic.RefCount == 1)
					{
						if (msg != "") msg += Environment.NewLine;
						msg += Tr.Translate("This is the last instance of this topic in the guide page project.");
					}
				}
			}
			else if (desNode.Type == GPDesignerNodeType.AppLink ||
					desNode.Type == GPDesignerNodeType.InternalLink ||
					desNode.Type == GPDesignerNodeType.HelpLink  ||
					desNode.Type == GPDesignerNodeType.ExternalLink  ||
					desNode.Type == GPDesignerNodeType.IDocLink  )
			{
				if (selTreeNode.Parent.Tag is GPTopic && ((GPTopic)selTreeNode.Parent.Tag).RefCount > 1)
				{
					if (msg != "") msg += Environment.NewLine;
					msg += Tr.Translate("The topic you are about to change is referenced by other navigator items in the guide page project. Changing this topic will result in changes to the topics referenced by the other navigator items. Would you like to proceed?");
				}
			}
			
			if (msg != "") msg += Environment.NewLine;
			msg += String.Format(Tr.Translate("Would you like to remove {0}?"), desNode.DisplayName);

			resp.DialogCaption = Tr.Translate("Delete Item");
			resp.MessageType = MessageType.Question;
			resp.MessageString = msg;
			resp.PromptCommand = "OnRemoveNodeConfirmed";
			resp.UpdateGrid = false;
			resp.UpdatePreview = false;
			resp.UpdatePrjCombo = false;
		}

		private void OnRemoveNodeConfirmed(PresentationEvent ev)
		{
			// Removes the design object, deletes its tree node and selects the parent. A topic is
			// detached from this parent only; when its RefCount was 2 the remaining occurrence
			// loses its shared image, so all topic nodes are rebuilt since nodeToRescan stays
			// null. A link in a shared topic rebuilds every occurrence of that topic, and a
			// navigator item holding topics anywhere below rebuilds all topic nodes.
			AlfaExplNode selTreeNode = explorer.SelectedNode;
			GPDesignerNode desNode = (GPDesignerNode)selTreeNode.Tag;

			bool bRescanTopics = false;
			AlfaExplNode nodeToRescan = null;
			AlfaExplNode parentTreeNode = (AlfaExplNode)selTreeNode.Parent;

			if (desNode is GPTopicBase)
			{
				GPTopicBase topic = (GPTopicBase)desNode;
				if (topic is GPTopic && ((GPTopic)topic).RefCount == 2)
				{
					bRescanTopics = true;
				}
				ITopicsParent curParent = (ITopicsParent)selTreeNode.Parent.Tag;
				topic.Remove(curParent);
			}
			else if (desNode.Type == GPDesignerNodeType.AppLink ||
					desNode.Type == GPDesignerNodeType.InternalLink ||
					desNode.Type == GPDesignerNodeType.HelpLink  ||
					desNode.Type == GPDesignerNodeType.ExternalLink  ||
					desNode.Type == GPDesignerNodeType.IDocLink  )
			{
				if (selTreeNode.Parent.Tag is GPTopic && ((GPTopic)selTreeNode.Parent.Tag).RefCount > 1)
				{
					bRescanTopics = true;
					nodeToRescan = parentTreeNode;
				}
				desNode.Remove();
			}
			else
			{
				if (desNode is GPNavigatorItem && HasTopics((GPNavigatorItem)desNode)) bRescanTopics = true;
				desNode.Remove();
			}

			parentTreeNode.Nodes.Remove(selTreeNode);
			SelectNode(parentTreeNode);
			SetProjectChanged();
			resp.AddNodeToRebuild(parentTreeNode);

			if (bRescanTopics)
				RescanTopicTreeNodes(nodeToRescan, resp);
		}

		private bool HasTopics(GPNavigatorItem anItem)
		{
			// Breadth-first search over the item and its nested navigator items; true as soon as
			// one of them holds a topic, while app links among Items are skipped.
			bool bHasTopics = false;

			List<GPNavigatorItem> toCheck = new List<GPNavigatorItem>();
			toCheck.Add(anItem);
			while (toCheck.Count > 0)
			{
				anItem = toCheck[0];
				toCheck.RemoveAt(0);
				
				if (anItem.Topics.Count > 0)
				{
					bHasTopics = true;
					break;
				}

				for (int i = 0; i < anItem.Items.Count; i++)
				{
					GPDesignerNode item = anItem.Items[i];
					if (item is GPNavigatorItem) toCheck.Add((GPNavigatorItem)item);
				}
			}

			return bHasTopics;
		}
		
		private void AddTopMenuSubitem(PresentationEvent ev, bool bAppLink)
		{
			// Adds an app link or external link sub-item to a top menu item and rebuilds its
			// dropdown; nothing happens when the selection is not a top menu item.
			AlfaExplNode treeNode = explorer.SelectedNode;
			GPDesignerNode desNode = (GPDesignerNode)treeNode.Tag;
			
			if (desNode is GPTopMenuItem)
			{
				GPTopMenuItem item = (GPTopMenuItem)desNode;
				GPTopMenuItem newItem = null;

				if (bAppLink)
					newItem = item.AddAppLinkItem("New App Link Subitem");
				else
					newItem = item.AddExternalLinkItem("New External Link Subitem");

				RebuildTopMenuItem(treeNode);
				AlfaExplNode newItemNode = GetExplNodeByTagObject(treeNode, newItem);
				treeNode.IsExpanded = true;
				SelectNode(newItemNode);
				resp.AddNodeToRebuild(treeNode);
				SetProjectChanged();
			}
		}

		private void RescanTopicTreeNodes(AlfaExplNode startNode, CommandResponse resp)
		{
			// Rebuilds tree nodes of shared topics. With a startNode, whose Tag must be a GPTopic,
			// that node and every other node tagged with the same topic are rebuilt; with null,
			// every topic node is rebuilt. The breadth-first walk descends only through project,
			// start page, navigator, navigator item and topic nodes, and each rebuilt node is
			// queued in the given response.
			GPTopicBase topic = null;

			if (startNode != null)
			{
				topic =	(GPTopic)startNode.Tag;
				RebuildTopicNode(startNode);
				resp.AddNodeToRebuild(startNode);
			}
			
			List<AlfaExplNode> nodes = new List<AlfaExplNode>();
			if (projectNode.HasSubNodes)
			{
				for (int i = 0; i < projectNode.Nodes.Count; i++)
				{
					nodes.Add((AlfaExplNode)projectNode.Nodes[i]);
				}

				while (nodes.Count > 0)
				{
					AlfaExplNode en = nodes[0];
					nodes.RemoveAt(0);
					if (en.Tag is GPTopic && (topic == null || en.Tag == topic))
					{
						// startNode was already rebuilt above, so it is skipped here.
						if (en != startNode)
						{
							RebuildTopicNode(en);
							resp.AddNodeToRebuild(en);
						}
					}

					if (en.Tag is GPProject || en.Tag is GPStartPage || 
						en.Tag is GPNavigator || en.Tag is GPNavigatorItem || 
						en.Tag is GPTopic)
					{
						if (en.HasSubNodes)
						{
							for (int i = 0; i < en.Nodes.Count; i++) nodes.Add((AlfaExplNode)en.Nodes[i]);
						}
					}
				}
			}
		}

		private void SetProjectChanged()
		{
			// Response flags are raised only on the first change, when the caption gains its
			// asterisk; later changes leave them alone.
			SetChanges(null);
			bool wasNotChanged = !project.Changed;
			project.Changed = true;
			if (wasNotChanged)
			{
				resp.UpdatePrjCombo = true;
				resp.MarkProjectChanged = true;
			}
		}

		//--------------------------------------------------------------------
		// Returns a list of topics that are available for adding to a navigator item
		// or as sub-topic for other topics
		//--------------------------------------------------------------------
		public new List<GPTopic> GetTopicsForTopicSelector()
		{
			// Offers every GPTopic in the project that is not already a topic of the selected
			// parent; the selection must be a navigator item or a topic. The CanAddSubtopic check
			// is applied later, in OnAddTopicSelected.
			List<GPTopic> topics = new List<GPTopic>();
			ITopicsParent navItem = (ITopicsParent)explorer.SelectedNode.Tag;

			GPTopicArray prTopics = project.AllTopics.GetTopics();
			for (int j = 0; j < prTopics.Count; j++)
			{
				GPTopicBase tp = prTopics[j];
				if (navItem.Topics.IndexOf(tp) < 0 && tp is GPTopic)
				{
					topics.Add((GPTopic)tp);
				}
			}
			
			return topics;
		}
		
		//--------------------------------------------------------------------
		// Search functions
		//--------------------------------------------------------------------

		private AlfaExplNode GetExplNodeByTagObject(AlfaExplNode startParent, object aTagObject)
		{
			// Breadth-first search from startParent, itself included, for the first node whose Tag
			// is the given object; null if none. When an object appears more than once, as a
			// shared topic does, the occurrence nearest the top wins.
			AlfaExplNode found = null;
			List<AlfaExplNode> toProcess = new List<AlfaExplNode>();
			toProcess.Add(startParent);

			while (toProcess.Count > 0)
			{
				AlfaExplNode node = toProcess[0];
				toProcess.RemoveAt(0);

				if (node.Tag == aTagObject)
				{
					found = node;
					break;
				}

				if (node.HasSubNodes)
				{
					for (int i = 0; i < node.Nodes.Count; i++)
					{
						toProcess.Add((AlfaExplNode)node.Nodes[i]);
					}
				}
			}

			return found;
		}

		private bool HasUniqueTopics(AlfaExplNode parentNode)
		{
			// Searches below parentNode, not the node itself, for a topic referenced once,
			// descending through the same node kinds as RescanTopicTreeNodes.
			bool bHasUnique = false;

			List<AlfaExplNode> nodes = new List<AlfaExplNode>();
			if (parentNode.HasSubNodes)
			{
				for (int i = 0; i < parentNode.Nodes.Count; i++)
				{
					nodes.Add((AlfaExplNode)parentNode.Nodes[i]);
				}

				while (nodes.Count > 0)
				{
					AlfaExplNode en = nodes[0];
					nodes.RemoveAt(0);
					
					if (en.Tag is GPTopic && ((GPTopic)en.Tag).RefCount == 1)
					{
						bHasUnique = true;
						break;
					}

					if (en.Tag is GPProject || en.Tag is GPStartPage || 
						en.Tag is GPNavigator || en.Tag is GPNavigatorItem || 
						en.Tag is GPTopic)
					{
						if (en.HasSubNodes)
						{
							for (int i = 0; i < en.Nodes.Count; i++) nodes.Add((AlfaExplNode)en.Nodes[i]);
						}
					}
				}
			}

			return bHasUnique;
		}

		protected override void SelectNode(AlfaExplNode aNode)
		{
			// Selecting a node makes the page or view above it current, which rebuilds a guide
			// view's preview; aNode must be projectNode or lie under it, since the walk stops only
			// there. The selection is saved every time and the grid refreshed.
			AlfaExplNode pageNode = (aNode != null ? GetPageNodeOfChild(aNode) : null);
			if (pageNode != null) SetCurrentPage((GPStartPageBase)pageNode.Tag);

			base.SelectNode(aNode);
			SaveRunTimeSettings();
			resp.UpdateGrid = true;
		}

		public override void SetPropertyGridObject(AlfaExplNode aNode)
		{
			GPDesignerNode desNode = (aNode != null ? (GPDesignerNode)aNode.Tag : null);
			if (desNode == null)
			{
				grid.SelectedObject = null;
				return;
			}

			// The personal info topic is in design mode only on the node directly under the
			// project.
			if (desNode is GPPersonalInfoTopic)
			{
				GPPersonalInfoTopic t = desNode as GPPersonalInfoTopic;
				AlfaExplNode parent = (AlfaExplNode) aNode.Parent;
				t.InDesignMode = parent.Tag is GPProject;
			}

			DesignerNodeDescriptor descr = DesignerNodeDescriptor.GetDescriptorObject(this, grid, desNode);
			grid.SelectedObject = descr;

			// The descriptor's change events feed OnNodeChanged, so edits made in the grid flow
			// back into the tree.
			if (descr != null)
			{
				descr.OnMemberChangeEvent += OnNodeChanged;
				descr.OnMethodChangeEvent += OnNodeChanged;
			}
		}

		public override void SaveRunTimeSettings()
		{
			// Stores the explorer state together with the current project, so the project can be
			// reopened with its selection.
			GPDesignerSettings s = new GPDesignerSettings(explorer, settingsKey, project);
			ms.ExpandManager.SetSettings(s.HashKey, s);
		}

		public override void RestoreRunTimeSettings()
		{
			// Reopens the saved project and tries to reselect the saved node by its level path;
			// when that fails or no path was saved, the first page or view becomes current
			// instead.
			GPDesignerSettings s = ms.ExpandManager.GetSettings(settingsKey) as GPDesignerSettings;
			if (s != null && s.Project != null)
			{
				SetProject(s.Project);
				
				if (!string.IsNullOrEmpty(s.SelectionPath))
				{
					explorer.NavigateToNodeByLevelPath(s.SelectionPath);
					if (explorer.SelectedNode != null)
					{
						SelectNode(explorer.SelectedNode);
					}
					else
					{
						SetCurrentPage();
					}
				}
				else
				{
					SetCurrentPage();
				}
			}
		}

		//--------------------------------------------------------------------
		// Property Grid respons
		//--------------------------------------------------------------------

		void OnNodeChanged (object sender, AlfaDEventArgs e)
		{
			// A fresh response is started, so only this edit's effects are reported.
			state.GridChanged = true;
			ResetResponse();

			AlfaExplNode selTreeNode = explorer.SelectedNode;
			if (selTreeNode != null)
			{
				GPDesignerNode selDesNode = (GPDesignerNode)selTreeNode.Tag;

				selDesNode.SetModifiedTime();

				// Edits to the Items, Topics or Links collections change tree structure, so the
				// nearest navigator or top menu node above the selection is rebuilt; the walk up
				// requires such an ancestor. Expanded state is remembered by design object,
				// because the tree nodes are recreated, and restored afterwards before the
				// selection is found again.
				if (e.Property.Name == "Items" || e.Property.Name == "Topics" || e.Property.Name == "Links")
				{
					AlfaExplNode parentTreeNode = selTreeNode;
					while (!((parentTreeNode.Tag is GPNavigator) || (parentTreeNode.Tag is GPTopMenu)))
						parentTreeNode = (AlfaExplNode)parentTreeNode.Parent;

					GPDesignerNodeArray exNodes = GetExpandedNodes(parentTreeNode);

					if (parentTreeNode.Nodes != null)
						parentTreeNode.Nodes.Clear();

					if (parentTreeNode.Tag is GPNavigator)
						BuidNavigatorContent(parentTreeNode);

					if (parentTreeNode.Tag is GPTopMenu)
						BuildTopMenuItems(parentTreeNode);

					if (exNodes != null)
						ExpandChildNodes(parentTreeNode, exNodes);

					if (selDesNode is GPTopic)
					{
						AlfaExplNode topicTreeNode = GetExplNodeByTagObject(parentTreeNode, selDesNode);
						RescanTopicTreeNodes(topicTreeNode, resp);
					}

					SelectChildNode(parentTreeNode, selDesNode);
					resp.AddNodeToRebuild(parentTreeNode);
					resp.UpdatePreview = true;
				}
				else
				{
					// Other property edits only affect the caption and, for shared topics, the
					// other occurrences.
					selTreeNode.Text = selDesNode.DisplayName;
					resp.AddNodeToRebuild(selTreeNode);
					resp.UpdatePreview = true;

					if (selDesNode is GPProject)
					{
						resp.UpdatePrjCombo = true;
						resp.MarkProjectChanged = true;
					}

					// Style edits ask for the CSS file to be written again.
					if (selDesNode.Type == GPDesignerNodeType.Style) resp.RewriteCssFile = true;

					if (selDesNode.Type == GPDesignerNodeType.AppLink ||
						selDesNode.Type == GPDesignerNodeType.InternalLink ||
						selDesNode.Type == GPDesignerNodeType.HelpLink  ||
						selDesNode.Type == GPDesignerNodeType.ExternalLink  ||
						selDesNode.Type == GPDesignerNodeType.IDocLink  ||
						selDesNode.Type == GPDesignerNodeType.Topic)
					{
						AlfaExplNode startNode = null;

						if (selDesNode is GPTopic && ((GPTopic)selDesNode).RefCount > 1)
						{
							startNode = selTreeNode;
						}
						else
						{
							AlfaExplNode parentNode = (AlfaExplNode)selTreeNode.Parent;
							if (parentNode.Tag is GPTopic && ((GPTopic)(parentNode.Tag)).RefCount > 1)
								startNode = parentNode;
						}

						if (startNode != null) RescanTopicTreeNodes(startNode, resp);
					}
				}

				SetProjectChanged();
			}
		}

		/// <summary>
		/// Walks up from aNode, itself included, to the first node tagged with a page or guide
		/// view; returns null when projectNode is reached first, as for the project, personal info
		/// and style nodes.
		/// </summary>
		public AlfaExplNode GetPageNodeOfChild(AlfaExplNode aNode)
		{
			AlfaExplNode pageNode = null;

			while (aNode != projectNode)
			{
				if (aNode.Tag is GPStartPageBase)
				{
					pageNode = aNode;
					break;
				}
				aNode = (AlfaExplNode)aNode.Parent;
			}

			return pageNode;
		}

		/// <summary>
		/// True when aParent is aNode or one of its ancestors; walks up through Parent until null.
		/// </summary>
		public static bool IsSameBranch(AlfaExplNode aParent, AlfaExplNode aNode)
		{
			bool rzl = false;
			while (aNode != null)
			{
				if (aParent == aNode)
				{
					rzl = true;
					break;
				}
				aNode = (AlfaExplNode)aNode.Parent;
			}

			return rzl;
		}

		//--------------------------------------------------------------------
		// Rescans all links and returns a list of links that don't have a referenced object
		//--------------------------------------------------------------------
		private List<AlfaExplNode> RescanLinks()
		{
			// Only start pages are checked; for each page, top menu items, internal links and app
			// links are checked in that order and their tree nodes collected.
			List<AlfaExplNode> brokenLinks = new List<AlfaExplNode>();

			//iterate through pages and check all links
			for (int i = 0; i < project.StartPages.Count; i++)
			{
				GPStartPage page = project.StartPages[i];
				AlfaExplNode pageNode = GetExplNodeByTagObject(projectNode, page);

				RescanTopMenuItems(pageNode, brokenLinks);

				RescanInternalLinks(pageNode, brokenLinks);

				RescanAppLinks(pageNode, brokenLinks);
			}

			return brokenLinks;
		}

		/// <summary>
		/// An internal link counts as broken when its NavigatorItemName is not among the
		/// navigator's item names, or when it names the very item whose topic holds it. Example: in
		/// item Help, links to Help or to a removed item Old are reported, while a link to an
		/// existing item News is not. Duplicates are skipped because a shared topic is visited once
		/// per item holding it.
		/// </summary>
		private void RescanInternalLinks(AlfaExplNode aPageNode, List<AlfaExplNode> brokenLinks)
		{
			GPStartPage page = (GPStartPage)aPageNode.Tag;
			GPNavigatorItemArray items = page.Navigator.GetAllItems();
			AlfaStrArray labels = page.Navigator.GetAllItemsNames(null);

			for (int j = 0; j < items.Count; j++)
			{
				GPDesignerNode item = items[j];
				if (item is GPNavigatorItem)
				{
					GPNavigatorItem navItem = (GPNavigatorItem)item;

					if (navItem.Topics.Count > 0)
					{
						for (int k = 0; k < navItem.Topics.Count; k++)
						{
							GPTopicBase topic = navItem.Topics[k];
							if (topic is GPTopic)
							{
								GPTopic t = (GPTopic)topic;
								for (int l = 0; l < t.Links.Count; l++)
								{
									GPLink name = t.Links[l];
									if (name is GPInternalLink)
									{
										GPInternalLink intLink = (GPInternalLink)name;
										if (labels.IndexOf(intLink.NavigatorItemName) < 0 || intLink.NavigatorItemName == navItem.Text)
										{
											AlfaExplNode node = GetExplNodeByTagObject(aPageNode, intLink);
											if (brokenLinks.IndexOf(node) < 0) brokenLinks.Add(node);
											continue;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks app links inside the topics of each entry of GetAllItems, as well as app links
		/// placed directly among the navigator's items.
		/// </summary>
		private void RescanAppLinks(AlfaExplNode aPageNode, List<AlfaExplNode> brokenLinks)
		{
			GPStartPage page = (GPStartPage)aPageNode.Tag;
			GPNavigatorItemArray items = page.Navigator.GetAllItems();

			for (int j = 0; j < items.Count; j++)
			{
				GPDesignerNode item = items[j];
				if (item is GPNavigatorItem)
				{
					GPNavigatorItem navItem = (GPNavigatorItem)item;

					if (navItem.Topics.Count > 0)
					{
						for (int k = 0; k < navItem.Topics.Count; k++)
						{
							GPTopicBase topic = navItem.Topics[k];
							if (topic is GPTopic)
							{
								GPTopic t = (GPTopic)topic;
								for (int l = 0; l < t.Links.Count; l++)
								{
									GPLink name = t.Links[l];
									if (name is GPAppLink)
									{
										GPAppLink appLink = (GPAppLink)name;
										if (!CheckAppLinkReference(appLink))
										{
											AlfaExplNode node = GetExplNodeByTagObject(aPageNode, appLink);
											if (brokenLinks.IndexOf(node) < 0) brokenLinks.Add(node);
										}
									}
								}
							}
						}
					}
				}
				else if (item is GPAppLink)
				{
					GPAppLink appLink = (GPAppLink)item;
					if (!CheckAppLinkReference(appLink))
					{
						AlfaExplNode node = GetExplNodeByTagObject(aPageNode, appLink);
						brokenLinks.Add(node);
					}
				}
			}
		}

		/// <summary>
		/// Breadth-first walk over the top menu; items with sub-items are only descended into, and
		/// only leaf items with an app link are checked.
		/// </summary>
		private void RescanTopMenuItems(AlfaExplNode aPageNode, List<AlfaExplNode> brokenLinks)
		{
			GPStartPage page = (GPStartPage)aPageNode.Tag;

			List<GPTopMenuItem> toCheck = new List<GPTopMenuItem>();
			for (int k = 0; k < page.TopMenu.Items.Count; k++)
			{
				GPTopMenuItem item = page.TopMenu.Items[k];
				toCheck.Add(item);
			}

			while (toCheck.Count > 0)
			{
				GPTopMenuItem item = toCheck[0];
				toCheck.RemoveAt(0);
				if (item.Items.Count > 0)
				{
					for (int i = 0; i < item.Items.Count; i++)
					{
						toCheck.Add(item.Items[i]);
					}
				}
				else if (item.Link != null && item.Link is GPAppLink && !CheckAppLinkReference((GPAppLink)item.Link))
				{
					AlfaExplNode node = GetExplNodeByTagObject(aPageNode, item);
					brokenLinks.Add(node);
				}
			}
		}

		/// <summary>
		/// Looks for the target named by the link in the list that matches its type, with exact,
		/// case-sensitive string comparison; a link type not handled here is reported as broken.
		/// </summary>
		private bool CheckAppLinkReference(GPAppLink appLink)
		{
			bool bFound = false;

			switch (appLink.AppLinkType)
			{
				case GPAppLinkType.BusinessFunction:
				{
					for (int i = 0; i < ms.ViewManager.BusinessFunctions.Count; i++)
					{
						if (ms.ViewManager.BusinessFunctions[i].Name == appLink.BusinessFunction)
						{
							bFound = true;
							break;
						}
					}
					break;
				}

				case GPAppLinkType.Report:
				{
					// Report names come from a fresh ALFA_REPORT query on each call, reading
					// column 0 of each row; a null data set means not found.
					AlfaSql sqlText = new AlfaSql("ALFA_REPORT", "NAME", "NAME");
					AlfaDataSet dr = ms.GetDataSet(sqlText);
					if (dr != null)
					{
						for (int i = 0; i < dr.Count; i++)
						{
							if (dr[i].GetString(0, true) == appLink.Report)
							{
								bFound = true;
								break;
							}
						}
					}
					break;
				}

				case GPAppLinkType.GraphicView:
				{
						for (int i = 0; i < ms.ViewManager.Views.Count; i++)
						{
							if (ms.ViewManager.Views[i].Name == appLink.GraphicView)
							{
								bFound = true;
								break;
							}
						}
					break;
				}
				
				case GPAppLinkType.GuideView:
				{
					if (ms.GPManager.MainDesignTimeProject != null)
					{
						for (int i = 0; i < ms.GPManager.MainDesignTimeProject.StartViews.Count; i++)
						{
							if (ms.GPManager.MainDesignTimeProject.StartViews[i].Name == appLink.GraphicView)
							{
								bFound = true;
								break;
							}
						}
					}
					break;
				}
				
				case GPAppLinkType.ObjectView:
				{
					for (int i = 0; i < ms.ViewManager.ObjectViews.Count; i++)
					{
						if (ms.ViewManager.ObjectViews[i].Name == appLink.ObjectView)
						{
							bFound = true;
							break;
						}
					}
					break;
				}
			}

			return bFound;
		}

		private bool MustUpdatePreview(AlfaExplNode aNode)
		{
			// Style and styles container nodes never refresh the preview. Otherwise the preview
			// refreshes only when the clicked node lies outside the page of the current selection:
			// with a link under Page1 selected, clicking Page1's navigator gives false, and
			// clicking Page2 gives true. With nothing selected, or a selection outside any page,
			// the result stays true.
			GPDesignerNode desNode = (GPDesignerNode)aNode.Tag;
			
			//don't update preview when styles are browser
			bool update = !(desNode is GPStyle) && !(desNode is GPstylesContainer);

			//update only when a different page node has been selected
			if (update && explorer.SelectedNode != null)
			{
				AlfaExplNode pageNode = GetPageNodeOfChild(explorer.SelectedNode);
				if (pageNode == null)
				{
					update = true;
				}
				else
				{
					update = !IsSameBranch(pageNode, aNode);
				}
			}

			return update;
		}

		private GPDesignerNodeArray GetExpandedNodes(AlfaExplNode startNode)
		{
			// Collects the design objects of expanded nodes below startNode, itself excluded, so
			// their expansion can be restored after the tree is recreated.
			GPDesignerNodeArray exNodes = new GPDesignerNodeArray();
			
			if (startNode.HasSubNodes)
			{
				List<AlfaExplNode> toCheck = new List<AlfaExplNode>();
				for (int i = 0; i < startNode.Nodes.Count; i++)
				{
					toCheck.Add((AlfaExplNode)startNode.Nodes[i]);
				}

				while (toCheck.Count > 0)
				{
					AlfaExplNode node = toCheck[0];
					toCheck.RemoveAt(0);

					if (node.IsExpanded) exNodes.Add((GPDesignerNode)node.Tag);
					
					if (node.HasSubNodes)
					{
						for (int i = 0; i < node.Nodes.Count; i++)
						{
							toCheck.Add((AlfaExplNode)node.Nodes[i]);
						}
					}
				}
			}

			return exNodes;
		}

		private void ExpandChildNodes(AlfaExplNode parentTreeNode, GPDesignerNodeArray desNodesToExpand)
		{
			// Re-expands each node below parentTreeNode whose design object is in the list.
			if (parentTreeNode.HasSubNodes)
			{
				List<AlfaExplNode> toCheck = new List<AlfaExplNode>();
				for (int i = 0; i < parentTreeNode.Nodes.Count; i++)
				{
					toCheck.Add((AlfaExplNode)parentTreeNode.Nodes[i]);
				}

				while (toCheck.Count > 0)
				{
					AlfaExplNode node = toCheck[0];
					toCheck.RemoveAt(0);

					if (desNodesToExpand.IndexOf(node.Tag as GPDesignerNode) >= 0) node.IsExpanded = true;
					
					if (node.HasSubNodes)
					{
						for (int i = 0; i < node.Nodes.Count; i++)
						{
							toCheck.Add((AlfaExplNode)node.Nodes[i]);
						}
					}
				}
			}
		}

		private void SelectChildNode(AlfaExplNode parentTreeNode, object desNodeToSelect)
		{
			// Breadth-first search that includes parentTreeNode itself and selects the first
			// match; when parentTreeNode has no children, nothing is selected.
			if (parentTreeNode.HasSubNodes)
			{
				List<AlfaExplNode> toCheck = new List<AlfaExplNode>();
				toCheck.Add(parentTreeNode);
				for (int i = 0; i < parentTreeNode.Nodes.Count; i++)
				{
					toCheck.Add((AlfaExplNode)parentTreeNode.Nodes[i]);
				}

				while (toCheck.Count > 0)
				{
					AlfaExplNode node = toCheck[0];
					toCheck.RemoveAt(0);

					if (node.Tag == desNodeToSelect)
					{
						SelectNode(node);
						break;
					}
					
					if (node.HasSubNodes)
					{
						for (int i = 0; i < node.Nodes.Count; i++)
						{
							toCheck.Add((AlfaExplNode)node.Nodes[i]);
						}
					}
				}
			}
		}

		private void SetProject(GPProject aPrj)
		{
			// Same sequence used after loading a project: current page, explorer, silent link scan
			// and full refresh flags. Unlike OnNewProject, it does not mark the project changed.
			project = aPrj;
			SetCurrentPage();
			BuildExplorer();
			RescanLinks(false);
			resp.RewriteCssFile = true;
			resp.HideErrorPane = true;
			resp.RebuildTree = true;
			resp.UpdatePrjCombo = true;
		}

		private bool CanAddSubtopic(AlfaExplNode anExplNode, GPTopic aSubtopic)
		{
			// Walks up through the unbroken chain of topic nodes starting at the selection and
			// refuses aSubtopic when it appears in that chain. Example: under navigator item N,
			// topic A holds B; with B selected, adding A is refused, while adding an unrelated
			// topic C is allowed. Only ancestors on this tree path are checked.
			bool canAdd = true;
			GPDesignerNode en = anExplNode.Tag as GPDesignerNode;

			while (en is GPTopic)
			{
				if (en == aSubtopic)
				{
					canAdd = false;
					break;
				}

				anExplNode = anExplNode.Parent as AlfaExplNode;
				en = anExplNode.Tag as GPDesignerNode;
			}

			return canAdd;
		}
	}
}
