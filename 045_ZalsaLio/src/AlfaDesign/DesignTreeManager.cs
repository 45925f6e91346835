/*
 * Base manager for one design explorer tree, wrapping its tree control, the model source and the
 * property grid, with virtual hooks (menus, drag and drop, keys, double click) that subclasses
 * override and that here do nothing, return false or return true. It saves and restores the tree
 * view state as an index path to the selected node and as the list of expanded definition nodes.
 * It finds and selects nodes by visible text, by tag reference or by a leaf-first path of names.
 * Under a configurable definition it builds "Workspaces" nodes from the stored configuration set
 * and the current license, and its commands copy a definition into a workspace or apply a
 * workspace back to the definition. Repository commands check definitions out or undo them, and
 * the cached repository manager and the shared errors list carry state between calls.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using ADIF_Debugger;
using QuanoLix;
using QuanoLix.Utilities;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.Licensing;
using BellaTra;
using AlfaCore.ClassModelDefs;
using PrideRen;
using ZendeLin.MMRepository;

namespace AlfaDesign
{
	/// <summary>
	/// Subclasses supply the behaviour of each tree kind by overriding the virtual members, and the
	/// node helpers below work on the tree through the tree field.
	/// </summary>
	public class DesignTreeManager
    {
        // constants...
        protected const string GROUP = "Group";

        // attributes...
        protected AlfaDesignManager designManager;
        /// <summary>
        /// The explorer control that all node, selection, update and cursor calls forward to;
        /// Nodes, SelectedNode, BeginUpdate, EndUpdate and Cursor use it without a null check, so
        /// those members need a tree.
        /// </summary>
        protected AlfaDesignExplorer tree;
        protected AlfaModelSource ms;
        /// <summary>
        /// Collects exception messages from GetClipboardContent; nothing in this class clears it,
        /// so callers read and clear it through Errors.
        /// </summary>
        protected AlfaStrArray errors = new AlfaStrArray();
        protected IAlfaPropertyGrid propGrid;
        protected object storedSelObj;
        /// <summary>
        /// Defaults to true and is only read and written through IsRootManager.
        /// </summary>
        protected bool bRootManager = true;

        /// <summary>
        /// Filled on the first RepoManager read and reused after that.
        /// </summary>
        private RepositoryManager _repoManager = null;

        /// <summary>
        /// When aTree or its DesignManager is null, designManager and propGrid stay null, and
        /// CheckAndSaveMMChanges then fails when it saves.
        /// </summary>
        public DesignTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree)
        {
            this.ms = aMS;
            tree = aTree;
            if (tree != null)
            {
                designManager = tree.DesignManager;
                if (designManager != null)
                    this.propGrid = designManager.PropertyGrid;
            }
        }

		/// <summary>
		/// Read through the expand manager on every call and never cached; IsRemoteDesign and
		/// IsClassViewChanged treat null as no class model manager.
		/// </summary>
		public AlfaClassModelDesignManager MMManager { get { return ms.ExpandManager.ClassModelManager; } }
        public RepositoryManager RepoManager
        {
			get
			{
				// The cast gives null when the expand manager holds a repository manager of
				// another type, and then the lookup runs again on the next read.
				_repoManager ??= ms.ExpandManager.RepositoryManager as RepositoryManager;
				return _repoManager;
			}
		}
        public AlfaModelSource MS { get { return ms; } }
		/// <summary>
		/// Developer and Expand are compared against the same Mode value, so IsDesignMode and
		/// IsDesignLightMode are never both true.
		/// </summary>
		public bool IsDesignMode { get { return ms.ExpandManager.Mode == DeveloperMode.Developer; } }
        public bool IsDesignLightMode { get { return ms.ExpandManager.Mode == DeveloperMode.Expand; } }
        /// <summary>Designing with the class model manager of the expand manager (as 046's remote designers do).</summary>
        public bool IsRemoteDesign { get { return MMManager != null; } }
        public bool IsRootManager { get { return bRootManager; } set { bRootManager = value; } }
        public TreeNodeCollection Nodes { get { return tree.Nodes; } }
		public TreeNode SelectedNode
		{
			get { return tree.SelectedNode; }
			set { tree.SelectedNode = value; }
		}

		public void BeginUpdate() { tree.BeginUpdate(); }
        public void EndUpdate() { tree.EndUpdate(); }
		public Cursor Cursor
		{
			get { return tree.Cursor; }
			set { tree.Cursor = value; }
		}

		public virtual void Dispose() { }

		public AlfaStrArray Errors { get { return errors; } }
		/// <summary>
		/// The null test comes first so that IsClassViewChanged is only called on an existing
		/// manager.
		/// </summary>
		public bool IsClassViewChanged() { return MMManager != null && MMManager.IsClassViewChanged(); }
        public virtual void SaveMetaModel() { }
        public virtual void SetMetaModelChanged() { }

        public virtual void SetPropertyGridObject(TreeNode aNode) { }
        public virtual void OnDoubleClick(EventArgs e) { }
        public virtual bool OnItemDrag(TreeNode dragNode, object sender, ItemDragEventArgs e) { return false; }
        public virtual bool OnDragOver(TreeNode destNode, object sender, DragEventArgs e) { return false; }
        public virtual bool OnDragDrop(TreeNode destNode, object sender, DragEventArgs e) { return false; }

		public virtual bool IsManagerObject(TreeNode aNode) { return false; }
        public virtual void FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode) { }
        public virtual void FillObjectContextMenu(AlfaContextMenu cMenu, TreeNode aNode) { }
		/// <summary>
		/// The four clipboard entry checks allow every node by default, and subclasses return false
		/// to hide an entry.
		/// </summary>
		public virtual bool CanCreateCutEntry(TreeNode aNode) { return true; }
        public virtual bool CanCreateCopyEntry(TreeNode aNode) { return true; }
        public virtual bool CanCreateDeleteEntry(TreeNode aNode) { return true; }
        public virtual bool CanCreatePasteEntry(TreeNode aNode) { return true; }
        public virtual void AddNavigationMenu(AlfaContextMenu aMenu) { tree.AddNavigationMenu(aMenu); }

        /// <summary>
        /// Records the selected node as child indexes from the root down, for example [1, 2] for
        /// the third child of the second root node, and returns an empty array when nothing is
        /// selected; ExpandSelectionPath reads the same form.
        /// </summary>
        public AlfaIntArray GetSelectionPath()
        {
            AlfaIntArray anArray = new AlfaIntArray();
            if (SelectedNode == null) return anArray;

            TreeNode aNode = SelectedNode;
            while (true)
            {
                // A root node has no parent, so its index comes from the tree's own root
                // collection and the walk ends there.
                if (aNode.Parent == null)
                {
                    anArray.Insert(0, Nodes.IndexOf(aNode));
					break;
                }
                // Inserting at position 0 while climbing upward leaves the finished array ordered
                // from the root to the selected node.
                anArray.Insert(0, aNode.Parent.Nodes.IndexOf(aNode));
                aNode = aNode.Parent;
            }
            return anArray;
        }

        /// <summary>
        /// Walks the whole tree depth first and adds a DesignObjectInfo to the array for each
        /// expanded node whose Tag implements IDefAttributes; other tags such as group strings are
        /// skipped.
        /// </summary>
        public void GetExpandedNodes(TreeNodeCollection nodes, DesignObjectInfoArray array)
        {
            if (nodes == null || nodes.Count == 0) return;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].IsExpanded)
                {
					object obj = nodes[i].Tag;
                    if (obj is IDefAttributes)
                    {
                        DesignObjectInfo info = new DesignObjectInfo((IDefAttributes)obj);
                        array.Add(info);
                    }
                }
                // The recursion also enters collapsed nodes, so expanded descendants under a
                // collapsed parent are still recorded.
                GetExpandedNodes(nodes[i].Nodes, array);
            }
        }

        /// <summary>
        /// Restores the state saved by GetExpandedNodes by expanding each node whose IDefAttributes
        /// tag the array reports as contained, so the match follows the array's Contains and not
        /// node positions.
        /// </summary>
        public void ExpandNodes(TreeNodeCollection nodes, DesignObjectInfoArray array)
        {
            if (nodes == null || nodes.Count == 0) return;

            for (int i = 0; i < nodes.Count; i++)
            {
                object obj = nodes[i].Tag;
                if (obj is IDefAttributes)
                {
					if (array.Contains(obj)) nodes[i].Expand();
                }

                ExpandNodes(nodes[i].Nodes, array);
            }
        }

        /// <summary>
        /// Replays a path from GetSelectionPath by expanding and scrolling to each node in turn,
        /// then selects the last node; an empty path sets the selection to null.
        /// </summary>
        public void ExpandSelectionPath(AlfaIntArray anArray)
        {
            TreeNode curNode = null;
            for (int index = 0; index < anArray.Count; index++)
            {
                int pos = anArray[index];
                if (index == 0)
                {
                    // An index past the end, for example after nodes were removed, stops the
                    // replay early and keeps the current selection.
                    if (pos >= Nodes.Count) return;
                    curNode = Nodes[pos];
                    curNode.Expand();
                    curNode.EnsureVisible();
                }
                else
                {
                    // The same bound check at each deeper level, against the children of the node
                    // reached so far.
                    if (pos >= curNode.Nodes.Count) return;
                    curNode = curNode.Nodes[pos];
                    curNode.Expand();
                    curNode.EnsureVisible();
                }
            }
            // Only reached when every index in the path was in range.
            SelectedNode = curNode;
        }

        // events...
        public virtual bool OnKeyDown(object sender, KeyEventArgs e) { return false; }
        public virtual void OnMouseDown(MouseEventArgs e) { }
        public virtual void RescanTree(object anObj) { }

        internal virtual void SetNodeImage(TreeNode aNode) { }

        /// <summary>
        /// The help image entry is added only for nodes tagged with an object, not a string, and
        /// only when the expand manager reports a developer.
        /// </summary>
        public virtual void AddNodeInfoMenu(TreeNode aNode, AlfaContextMenu aMenu)
        {
            if (aNode.Tag != null && !(aNode.Tag is string))
            {
                if (ms.ExpandManager.IsDeveloper)
                {
                    aMenu.AddSeparator();
                    aMenu.Add("Show Node Help Image", new ActionHandler(this.CmGetNodeHelpImage), new ItemEnabler(this.CeGetNodeHelpImage));
                }
            }
        }     

        /// <summary>
        /// Returns through reader an XmlTextReader over the clipboard text, preferring Unicode text
        /// over plain text; reader stays null when neither format is present or when an exception
        /// occurs, and the caller owns and closes it.
        /// </summary>
        public void GetClipboardContent(out XmlTextReader reader)
        {
            reader = null;
            try
            {
                System.Windows.Forms.IDataObject data = System.Windows.Forms.Clipboard.GetDataObject();
				if (data.GetDataPresent(System.Windows.Forms.DataFormats.UnicodeText))
				{
					// A StringReader hands the characters to the XML reader directly, so no byte
					// decoding takes place in this branch.
					System.IO.StringReader inStream = new System.IO.StringReader((string)data.GetData(System.Windows.Forms.DataFormats.UnicodeText));
					reader = new System.Xml.XmlTextReader(inStream);
					// Setting XmlResolver to null stops the reader from loading external DTDs or
					// entities named in the clipboard text.
					reader.XmlResolver = null;
				}
				else if (data.GetDataPresent(System.Windows.Forms.DataFormats.Text))
				{
					string text = (string)data.GetData(System.Windows.Forms.DataFormats.Text);
					// Plain text is turned into UTF-8 bytes in a memory stream that starts at 1024
					// bytes and grows as needed.
					MemoryStream stream = new System.IO.MemoryStream(1024);
					Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
					stream.Write(bytes, 0, bytes.Length);
					// The stream is rewound after writing, or the reader would start at its end
					// and find no content.
					stream.Seek(0, System.IO.SeekOrigin.Begin);
					reader = new System.Xml.XmlTextReader(stream);
					reader.XmlResolver = null;
				}
			}
            catch (Exception ex)
            {
                // Failures are recorded and not rethrown, so callers check for a null reader and
                // read Errors.
                errors.Add(ex.Message);
            }
        }

        // commands...
        protected virtual void CeGetNodeHelpImage(AlfaUniEntry entry)
        {
            // Uses the same tag test as AddNodeInfoMenu and reads SelectedNode.Tag, so it needs a
            // selected node.
            entry.Enabled = SelectedNode.Tag != null && !(SelectedNode.Tag is string) && !(SelectedNode.Tag is string);
        }

        protected void CmGetNodeHelpImage(AlfaUniEntry entry)
        {
            AlfaGui.ShowInfo(tree.GetNodeHelpImage(SelectedNode));
        }

        /// <summary>
        /// Virtual so that subclasses can act on a change while keeping the forward to the expand
        /// manager.
        /// </summary>
        public virtual void SetChanges(object anObj) { ms.ExpandManager.SetChanges(anObj); }

		// node helpers...
		protected TreeNode SearchTree(string aString, TreeNode aCurrentNode)
		{
			// Pre-order depth-first search that returns the first node whose visible Text equals
			// aString exactly, case included, or null.
			if (aCurrentNode.Text == aString)
				return aCurrentNode;
			for (int i = 0; i < aCurrentNode.Nodes.Count; i++)
			{
				TreeNode aNode = aCurrentNode.Nodes[i];
				TreeNode foundNode = SearchTree(aString, aNode);
				if (foundNode != null)
					return foundNode;
			}
			return null;
		}

		/// <summary>
		/// Matches a path stored leaf first: aPathLevel points at the name still sought, and a
		/// match lowers it for that node's descendants until a match at level 0 returns the node.
		/// For example ["Model", "Tables", "Orders"] starts at level 2 on "Orders", then seeks
		/// "Tables" below it, then "Model" below that.
		/// </summary>
		protected TreeNode SearchTree(AlfaStrArray nodePath, int aPathLevel, TreeNode aCurrentNode)
		{
			// Also covers an empty path and a start level past its end, which both return null.
			if (nodePath.Count <= aPathLevel)
				return null;

			string nodeText = nodePath[aPathLevel];
			string currentNodeText = aCurrentNode.Text;
			// A node tagged with a string is matched by that string and not by its Text.
			if (aCurrentNode.Tag != null && aCurrentNode.Tag is string)
				currentNodeText = (string)aCurrentNode.Tag;

			if (currentNodeText == nodeText)
			{
				if (aPathLevel == 0)
				{
					return aCurrentNode;
				}
				else
				{
					// The lowered level is a local copy, so siblings and other branches keep
					// seeking the same name, and non-matching nodes in between are passed over
					// without using up a path level.
					aPathLevel--;
				}
			}

			for (int i = 0; i < aCurrentNode.Nodes.Count; i++)
			{
				TreeNode aNode = aCurrentNode.Nodes[i];
				TreeNode foundNode = SearchTree(nodePath, aPathLevel, aNode);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
			return null;
		}

        public void CreateAssistantMenu(BellaTra.AlfaContextMenu cMenu, TreeNode aNode)
        {
			// The menu needs a tag implementing IAlfaDesignLightInfo; in Expand mode private items
			// get no assistant entry.
			IAlfaDesignLightInfo callerAnn = aNode.Tag as IAlfaDesignLightInfo;
            if (callerAnn == null)
                return;

            if (ms.ExpandManager.IsExpand && callerAnn.Accessibility == AlfaAccessibility.Private)
				return;

            IAssistantOwner caller = aNode.Tag as IAssistantOwner;
            // The entry also needs the tag to implement IAssistantOwner with a non-blank Assistant
            // name.
            if (caller != null && !string.IsNullOrWhiteSpace(caller.Assistant))
				cMenu.Add(Tr.Translate("Start Assistant..."), new ActionHandler(this.tree.CmStartAssistant));
        }

        /// <summary>
        /// Adds a "Workspaces" group node under a configurable definition node unless the license
        /// lacks workspace design and no configuration set is stored; the group Tag is the set and
        /// may be null.
        /// </summary>
        protected void CreateDefConfigNodes(TreeNode aNode)
        {
            IDefMultipleConfigurable def = aNode.Tag as IDefMultipleConfigurable;
            if (def == null)
                return;
            DefConfigSet cfgSet = ms.SourceManager.MultipleConfigManager.FindConfigSet(def);
            if (!ms.LicenseManager.CurrentLicense.SupportWorkspaces_Design && cfgSet == null)
                return;

            TreeNode grNode = aNode.Nodes.Add("Workspaces");
            grNode.Tag = cfgSet;
            BuildDefConfigNodes(grNode, def);
        }

        /// <summary>
        /// Fills the group with a "Custom" node and then one node per workspace id of the
        /// definition that resolves to a workspace. Stored configurations are reused, and new
        /// unsaved DefConfig objects stand in for missing ones only when the license supports
        /// workspace design.
        /// </summary>
        protected void BuildDefConfigNodes(TreeNode grNode, IDefMultipleConfigurable aDef)
        {
            DefConfig cfg = null;
            DefConfigSet cfgSet = ms.SourceManager.MultipleConfigManager.FindConfigSet(aDef);

            // A stored "Custom" entry comes first; without it a new "Custom" config is created
            // only under a license that supports workspace design.
            if (cfgSet != null && cfgSet.Configurations.Any() && cfgSet.Configurations.ContainsKey("Custom"))
            {
                TreeNode customNode = grNode.Nodes.Add("Custom");
                cfg = cfgSet.Configurations["Custom"];
                customNode.Tag = cfg;
            }
            else if (ms.LicenseManager.CurrentLicense.SupportWorkspaces_Design)
            {
                cfg = new DefConfig(aDef);
                cfg.ID = "Custom";
                grNode.Nodes.Add("Custom").Tag = cfg;
            }

            AlfaLicenseManager licMan = ms.LicenseManager;
            for (int i = 0; i < aDef.TechInfo.Workspaces.Count; i++)
            {
                if(ms.LicenseManager.IsMatchWorkspaces(aDef))
                {
                    IWorkspace workspace = licMan.ProductScopeManager.GetWorkspaceById(aDef.TechInfo.Workspaces[i]);
                    if (workspace != null)
                    {
                        // Cleared for each workspace so that the "Custom" config or the previous
                        // workspace's config is never attached to this node.
                        cfg = null;
                        if (cfgSet != null)
                            cfg = cfgSet.FindById(workspace.ID);

                        // Stored configurations are always shown, while new ones are added only
                        // when the license supports workspace design.
                        if (cfg != null || ms.LicenseManager.CurrentLicense.SupportWorkspaces_Design)
                        {
                            if (cfg == null)
                            {
                                cfg = new DefConfig(aDef);
                                cfg.ID = workspace.ID;
                            }

                            TreeNode node = grNode.Nodes.Add(workspace.Name);
                            node.Tag = cfg;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the entries for a workspace node: saving into a workspace needs workspace design
        /// support and a non-Custom id, and applying needs a Config that is not null.
        /// </summary>
        protected void CreateMultipleConfigMenu(AlfaContextMenu cMenu, TreeNode aNode)
        {
			if (ms.LicenseManager == null || ms.LicenseManager.CurrentLicense == null)
				return;

			DefConfig cfg = aNode.Tag as DefConfig;
            if (cfg != null)
            {
				if (ms.LicenseManager.SupportWorkspace_Design && cfg.ID != "Custom")
					cMenu.Add(Tr.Translate("Save definition to workspace"), new ActionHandler(this.CmSaveDefToWorkspaceConfig));

                if (cfg.Config != null)
					cMenu.Add(Tr.Translate("Set workspace as active definition"), new ActionHandler(this.CmSaveWorkspaceConfigToDef));
            }
        }

        /// <summary>
        /// Walks up to the owning definition, writes the definition into the configuration with the
        /// selected node's id, marks the definition changed and then points the node's Tag at the
        /// stored entry in the set, so later menus see the stored config and not the earlier one.
        /// </summary>
        protected void CmSaveDefToWorkspaceConfig(AlfaUniEntry entry)
        {
            TreeNode node = this.GetDefConfigParentNode(SelectedNode);
            IDefMultipleConfigurable def = node.Tag as IDefMultipleConfigurable;
            DefConfig cfg = SelectedNode.Tag as DefConfig;

            ms.SourceManager.MultipleConfigManager.UpdateConfig(def, cfg.ID, (AlfaReference)null);
            this.SetChanges(def);

            this.BeginUpdate();
            if (SelectedNode.Tag is DefConfig)
            {
                DefConfigSet cfgSet = ms.SourceManager.MultipleConfigManager.FindConfigSet(def);
                TreeNode configSetNode = SelectedNode.Parent;
                // The group Tag is null when CreateDefConfigNodes found no stored set; filling it
                // here lets GetDefConfigGroupNode find the group later.
                if (configSetNode.Tag == null)
                    configSetNode.Tag = cfgSet;
                SelectedNode.Tag = cfgSet.FindById(cfg.ID);
            }
			SelectedNode.EnsureVisible();
            this.EndUpdate();

			this.tree.ShowMessage(Tr.Translate("Workspace-based configuration was updated."));
        }

        /// <summary>
        /// Applies the selected configuration to the owning definition: "Custom" restores the
        /// backup into the definition, and a workspace is applied after a backup is requested when
        /// no workspace is active. The group's child nodes are then rebuilt to show the new state.
        /// </summary>
        protected void CmSaveWorkspaceConfigToDef(AlfaUniEntry entry)
        {
            TreeNode defNode = this.GetDefConfigParentNode(SelectedNode);
            IDefMultipleConfigurable def = defNode.Tag as IDefMultipleConfigurable;
            DefConfig cfg = SelectedNode.Tag as DefConfig;
            DefConfigSet cfgSet = ms.SourceManager.MultipleConfigManager.FindConfigSet(def);

            if (cfg.ID == "Custom")
            {
                ms.SourceManager.MultipleConfigManager.ResetBackupConfigToDef(def);
            }
            else
            {
                // ActiveID is empty when no workspace is active, so the backup is only requested
                // before the first workspace is applied.
                if (string.IsNullOrEmpty(cfgSet.ActiveID))
                    ms.SourceManager.MultipleConfigManager.UpdateBackupConfig(def, false);

                ms.SourceManager.MultipleConfigManager.UpdateDef(def, cfg);
            }
            this.SetChanges(def);

            this.BeginUpdate();
            // The group node is found before its children are cleared, because the selected node
            // is one of the children removed.
            TreeNode grNode = this.GetDefConfigGroupNode(SelectedNode);
            grNode.Nodes.Clear();
            this.BuildDefConfigNodes(grNode, def);
            // Selecting the definition node replaces a selection that pointed at a removed node.
            SelectedNode = defNode;
			SelectedNode.EnsureVisible();
            this.EndUpdate();

			this.tree.ShowMessage(string.Format(Tr.Translate("Current object definition was updated. Active Workspace is {0}"), cfg.ID));
		}

        /// <summary>
        /// Climbs from aNode itself toward the root and returns the first node tagged with a
        /// configurable definition, or null.
        /// </summary>
        protected TreeNode GetDefConfigParentNode(TreeNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is IDefMultipleConfigurable)
                    return aNode;
                aNode = aNode.Parent;
            }
            return null;
        }

        /// <summary>
        /// Climbs from aNode toward the root to the node tagged with a DefConfigSet; a group whose
        /// Tag is still null is not found.
        /// </summary>
        protected TreeNode GetDefConfigGroupNode(TreeNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is DefConfigSet)
                    return aNode;
                aNode = aNode.Parent;
            }
            return null;
        }

        protected TreeNode SearchTreeByTag(object aTag, TreeNode aCurrentNode)
        {
            // Compares with == on object, which is reference equality unless overloaded, so a
            // distinct but equal tag does not match.
            if (aCurrentNode.Tag == aTag)
				return aCurrentNode;
			for (int i = 0; i < aCurrentNode.Nodes.Count; i++)
			{
				TreeNode aNode = aCurrentNode.Nodes[i];
                TreeNode foundNode = SearchTreeByTag(aTag, aNode);
				if (foundNode != null)
					return foundNode;
			}
			return null;
        }

        /// <summary>
        /// Searches the root nodes in order and selects the first text match after scrolling it
        /// into view; returns false when nothing matches.
        /// </summary>
        public bool NavigateTreeNodeByText(string aNodeText)
        {
            if (Nodes.Count == 0)
				return false;

			for (int i = 0; i < Nodes.Count; i++)
			{
				TreeNode aNode = Nodes[i];
				TreeNode foundNode = SearchTree(aNodeText, aNode);
				if (foundNode != null)
				{
					foundNode.EnsureVisible();
					SelectedNode = foundNode;
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Same as NavigateTreeNodeByText, but matched by tag reference through SearchTreeByTag.
        /// </summary>
        public bool NavigateTreeNodeByTag(object aNodeTag)
        {
            if (Nodes.Count == 0)
                return false;

            for (int i = 0; i < Nodes.Count; i++)
            {
                TreeNode aNode = Nodes[i];
                TreeNode foundNode = SearchTreeByTag(aNodeTag, aNode);
                if (foundNode != null)
                {
                    foundNode.EnsureVisible();
                    SelectedNode = foundNode;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts at level Count - 1, so the last element of nodePath names the outermost node and
        /// the first element names the node to select.
        /// </summary>
        public bool NavigateTreeNode(AlfaStrArray nodePath)
        {
            if (Nodes.Count == 0)
                return false;
            if (nodePath.Count == 0)
                return false;

            for (int i = 0; i < Nodes.Count; i++)
            {
                TreeNode aNode = Nodes[i];
                TreeNode foundNode = SearchTree(nodePath, nodePath.Count - 1, aNode);
                if (foundNode != null)
                {
                    foundNode.EnsureVisible();
                    SelectedNode = null;  // to get one selection event
                    SelectedNode = foundNode;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds a sibling explorer by Name among the container's items; returns null when there is
        /// no container or no item of that name.
        /// </summary>
        public AlfaDesignExplorer FindDesignExplorer(string aTreeName)
        {
            AlfaDesignTreeContainer container = FindTreeContainer();
            if (container == null)
                return null;

            for (int i = 0; i < container.Items.Count; i++)
            {
                object item = container.Items[i];
                if (item is AlfaDesignExplorer)
                {
                    AlfaDesignExplorer designer = (AlfaDesignExplorer)item;
                    if (designer.Name == aTreeName)
                        return designer;
                }
            }
            return null;
        }

        /// <summary>
        /// Prefers the explorer's own TreeContainer and otherwise walks the parent controls from
        /// the tree upward.
        /// </summary>
        private AlfaDesignTreeContainer FindTreeContainer()
        {
            if (tree != null && tree.TreeContainer != null)
                return tree.TreeContainer;

			Control aControl = this.tree;
			while (aControl != null)
			{
				if (aControl is AlfaDesignTreeContainer)
				{
					return (AlfaDesignTreeContainer)aControl;
				}
				aControl = aControl.Parent;
			}
			return null;
        }

        /// <summary>
        /// Returns false only when the save prompt is shown and not answered Yes; without pending
        /// changes it returns true and saves nothing.
        /// </summary>
        public bool CheckAndSaveMMChanges()
        {
            if (ms.ExpandManager.Changed)
            {
                if (!ms.ExpandManager.MMSaveWithoutPrompt)
                {
                    MMSavePrompt prompt = new MMSavePrompt(ms);
					prompt.ShowDialog();
                    prompt.Dispose();
                    if (prompt.DialogResult != DialogResult.Yes)
                        return false;
                }
                // After the save the changed flag is cleared and the solution options, Teams
                // configuration and translation services settings are reset or set up again.
                this.designManager.SaveChanges();
                ms.ExpandManager.Changed = false;
                SolutionOptionsManager.Reset();
                AlfaMSTeamsConfigurationManager.Reset();
                AlfaTranslationServicesManager.InitTranslationServicesConfig(ms);
            }
            return true;
        }

        /// <summary>
        /// With a connected repository, nodes whose definition is not editable are drawn grey and
        /// the others in the normal text colour; disconnected or non-definition nodes are left as
        /// they are.
        /// </summary>
        public virtual void SetRepositoryNodeImage(TreeNode aNode)
        {
            if (this.RepoManager == null || !this.RepoManager.IsConnected)
                return;
            IDefAttributes attr = aNode.Tag as IDefAttributes;
            if (attr == null)
				return;
            aNode.ForeColor = this.RepoManager.IsEditable(attr) ? SystemColors.ControlText : SystemColors.GrayText;
        }

        /// <summary>
        /// Adds the check-out or undo entry for a definition node and returns true when check-out
        /// is required or the definition is not editable, and false when it is checked out,
        /// editable or the repository is not connected.
        /// </summary>
        public virtual bool AddRepositoryMenu(AlfaContextMenu cMenu, TreeNode aNode)
        {
            if (this.RepoManager == null || !this.RepoManager.IsConnected)
				return false;
			IDefAttributes attr = aNode.Tag as IDefAttributes;
			if (attr == null)
				return false;
			bool cfgMenu = false;
            if (this.RepoManager.IsCheckOutForEditRequired(attr))
            {
				cMenu.Add(Tr.Translate("Check Out for Edit..."), new ActionHandler(this.CmRepositoryCheckOutForEdit));
                cfgMenu = true;
            }
            else if (this.RepoManager.IsCheckedOutForEdit(attr))
            {
				cMenu.Add(Tr.Translate("Undo and Reload from Repository..."), new ActionHandler(this.CmRepositoryUndo));
                cMenu.AddSeparator();
                cfgMenu = false;
            }
            else if (!this.RepoManager.IsEditable(attr))
            {
                cfgMenu = true;
            }
            return cfgMenu;
        }

		/// <summary>
		/// Returns true when there is no connected repository, no object, or when the repository
		/// check throws; the error is then shown and the cursor reset.
		/// </summary>
		public bool IsRepositoryEditable(IDefAttributes anObj)
		{
			try
			{
				if (this.RepoManager == null || !this.RepoManager.IsConnected)
					return true;
				if (anObj == null)
					return true;
				return this.RepoManager.IsEditable(anObj);
			}
			catch (Exception ex)
			{
				Cursor = Cursors.Default;
				AlfaGui.ShowError(tree, ex);
				return true;
			}
		}

		/// <summary>
		/// Checks the definition out, refreshes through the virtual UpateFromRepository and resets
		/// the wait cursor on both the success and the error path.
		/// </summary>
		private void CmRepositoryCheckOutForEdit(AlfaUniEntry entry)
		{
			try
			{
				if (this.RepoManager == null || !this.RepoManager.IsConnected)
					return;
				IDefAttributes attr = SelectedNode.Tag as IDefAttributes;
				if (attr == null)
					return;
                this.Cursor = Cursors.WaitCursor;
                this.RepoManager.CheckOutForEdit(attr, true);
                this.UpateFromRepository(attr);
                this.Cursor = Cursors.Default;
			}
			catch (Exception ex)
			{
				Cursor = Cursors.Default;
				AlfaGui.ShowError(tree, ex);
			}
		}

		/// <summary>
		/// Undoes the checked-out definition, then refreshes and resets the cursor in the same way
		/// as check-out.
		/// </summary>
		private void CmRepositoryUndo(AlfaUniEntry entry)
		{
			try
			{
				if (this.RepoManager == null || !this.RepoManager.IsConnected)
					return;
				IDefAttributes attr = SelectedNode.Tag as IDefAttributes;
				if (attr == null)
					return;
				this.Cursor = Cursors.WaitCursor;
				this.RepoManager.Undo(attr);
				this.UpateFromRepository(attr);
                this.Cursor = Cursors.Default;
			}
			catch (Exception ex)
			{
				Cursor = Cursors.Default;
				AlfaGui.ShowError(tree, ex);
			}
		}

		/// <summary>
		/// Refresh hook for subclasses after a repository check-out or undo; it does nothing here.
		/// </summary>
		public virtual void UpateFromRepository(IDefAttributes attr) { }

        /// <summary>
        /// Clears bIncludeWorkspace on the object's TechInfo only when a license manager exists and
        /// does not support workspace design.
        /// </summary>
        public void WorkspaceReadFlagSet(object anObj)
        {
            if (anObj != null)
            {
                IIxviDexInfo obj = anObj as IIxviDexInfo;
                if (obj != null && ms.LicenseManager != null && !ms.LicenseManager.SupportWorkspace_Design)
                    obj.TechInfo.bIncludeWorkspace =false;
            }
        }

        /// <summary>
        /// Sets bIncludeWorkspace back to true whatever the license, undoing WorkspaceReadFlagSet.
        /// </summary>
        public void WorkspaceReadFlagReSet(object anObj)
        {
            if (anObj != null)
            {
                IIxviDexInfo obj = anObj as IIxviDexInfo;
                if (obj != null)
                    obj.TechInfo.bIncludeWorkspace = true;
            }
        }
    }
}
