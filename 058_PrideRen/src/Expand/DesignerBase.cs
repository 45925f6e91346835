/*
 * Drives a designer page built from an explorer tree and a property grid. Tree events enter
 * through PreprocessEvent and ExecuteEvent, and menu commands are dispatched by name through
 * reflection. Each of these paths sets the shared WebDesignerState so the page knows which node to
 * render and whether to focus the selection. SelectNode is the one place where the tree selection,
 * the state and the grid are brought into line. Flags, clipboard, search options and saved
 * explorer settings are read from and written to ms.ExpandManager.
 */
using QuanoLix;
using System.Collections.Generic;
using AlfaCore;
using System;
using System.Text.RegularExpressions;
using System.Reflection;
using AlfaCore.ClassModelDefs;

namespace PrideRen.Expand
{
    /// <summary>
    /// Has only a parameterless constructor and holds no state.
    /// </summary>
    public class DesignerBase
    {
        public DesignerBase()
        {
        }
    }

    public abstract partial class WebDesignerBase : AlfaPresentationObject
    {
        /// <summary>
        /// Key passed to ExplorerSettings when saving; RestoreRunTimeSettings looks settings up by
        /// this key, so derived designers that share the empty default also share one saved entry.
        /// </summary>
        protected string settingsKey = "";

        protected AlfaExplorer explorer;
        protected AlfaPresentationPropertyGrid grid;
        public AlfaControl GridControl;
        protected WebDesignerState state;
        /// <summary>
        /// Node where the next FindNextNode call resumes; it is reset to null whenever the user
        /// selects a node, so a new search starts from that selection.
        /// </summary>
        protected AlfaExplNode searchNode;
        public abstract string GetExpandCaption();

        public WebDesignerBase()
        {
            // CreateState is virtual and runs here before any derived constructor body, so an
            // override must not depend on fields that the derived constructor sets.
            state = CreateState();
        }

        public WebDesignerBase(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            state = CreateState();
        }

        public override void Init()
        {
            base.Init();
        }

        public virtual string GetExpandModuleName()
        {
            return "";
        }

        public override void GetChildObjects(PresentationObjectArray anArray)
        {
            // Lists the designer itself and then the grid when present; TraverseChildObjects
            // yields the same sequence and the two must stay in step.
            anArray.Add(this);
            if (grid != null)
                anArray.Add(grid);
        }

        public override System.Collections.Generic.IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield return this;
            if (grid != null)
                yield return grid;
        }

        public AlfaExplorer Explorer
        {
            get { return explorer; }
            set { explorer = value; }
        }

        public AlfaPresentationPropertyGrid Grid
        {
            get { return grid; }
            set { grid = value; }
        }

        public WebDesignerState State
        {
            get { return state; }
            set { state = value; }
        }

        public bool Changed
        {
            // The three flags below read ExpandManager members with different names: IsDesignMode
            // reads IsDeveloper and IsDesignLightMode reads IsExpand.
            get { return ms.ExpandManager.Changed; }
        }

        public bool IsDesignMode
        {
            get { return ms.ExpandManager.IsDeveloper; }
        }

        public bool IsDesignLightMode
        {
            get { return ms.ExpandManager.IsExpand; }
        }

        public AlfaExplNode SelectedNode
        {
            // Requires explorer to be set; a null explorer throws here instead of returning null.
            get { return explorer.SelectedNode; }
            set { explorer.SelectedNode = value; }
        }

        public string ExplorerId
        {
            get { return id + "_tree"; }
        }

        public string GridId
        {
            // Requires grid to be set.
            get { return grid.Id; }
        }

        public virtual WebDesignerState CreateState()
        {
            return new WebDesignerState();
        }

        public virtual void SetChanges(object anObj)
        {
            ms.ExpandManager.SetChanges(anObj);
        }

        public AlfaClassModelDesignManager MMManager
        {
            get { return ms.ExpandManager.ClassModelManager; }
        }

        public virtual void RescanTree(object aSelObj)
        {
        }

        public AlfaExplNode GetTreeNodeById(string aNodeId)
        {
            // Returns null rather than throwing when the tree is not built yet, so event handlers
            // can simply ignore the event.
            if (explorer == null || explorer.RootNode == null)
                return null;

            return ((AlfaExplNode)explorer.RootNode).FindNodeById(aNodeId);
        }

        protected virtual AlfaExplNode GetNodeByEvent(PresentationEvent ev)
        {
            // The event argument must be the node id as a string; a missing id, an unknown id or a
            // node with a null Tag all give null, so untagged nodes never reach selection or
            // menus.
            string nodeId = ev.Arg as string;
            if (string.IsNullOrEmpty(nodeId))
                return null;

            AlfaExplNode node = GetTreeNodeById(nodeId);
            if (node == null || node.Tag == null)
                return null;

            return node;            
        }

        protected virtual void SelectNode(AlfaExplNode aNode)
        {
            // The explorer selection and state.Node are updated before the grid, so
            // SetPropertyGridObject already sees the new selection.
            SelectedNode = aNode;
            state.Node = aNode;

            if (grid != null)
            {
                SetPropertyGridObject(aNode);

                string caption = "";
                if (aNode != null)
                {
                    caption = aNode.Text;
                    // In developer mode the caption gets the template class, e.g. node text
                    // "Orders" with TemplateClassName "OrderDef" gives "Orders (OrderDef)". The
                    // cast requires SetPropertyGridObject to have put an AlfaObjDescriptor into
                    // the grid.
                    if (ms.ExpandManager.IsDeveloper && grid.SelectedObject != null)
                    {
                        string className = ((AlfaObjDescriptor)grid.SelectedObject).TemplateClassName;
                        caption = caption + " (" + className + ")";
                    }
                }

                grid.Caption = caption;
            }
        }

        public virtual void SetPropertyGridObject(AlfaExplNode aNode)
        {
        }

        public virtual void DragDropNode(PresentationEvent ev)
        {
        }

        public virtual void ToggleNode(PresentationEvent ev)
        {
            // Clears state before any early return, so a toggle on an unknown node still leaves a
            // clean state.
            state.Clear();
            AlfaExplNode node = GetNodeByEvent(ev);
            if (node == null)
                return;

            if (SelectedNode != null)
            {
                // When the current selection is found by searching from the toggled node, the
                // selection moves to the toggled node itself. This happens on expand as well as on
                // collapse.
                if (node.FindNodeById(SelectedNode.Id) != null)
                    SelectNode(node);
            }

            node.IsExpanded = !node.IsExpanded;
            state.Node = node;
            // The toggled node is reported for redraw without moving focus to the selection.
            state.FocusSelection = false;
        }

        public override void PreprocessEvent(PresentationEvent e)
        {
            string cmd = e.XmlAttributes["cmd"];
            if (string.IsNullOrWhiteSpace(cmd))
                return;

            switch (cmd)
            {
                case "CmClipboard":
                    {
                        // The clipboard command opens a TextEditor and then pre-fills its Text
                        // with the stored clipboard, using an empty string for null. ExecuteEvent
                        // copies the edited Text back into the clipboard.
                        this.CreateEditEvent(e, cmd, "TextEditor");
                        string szText = ms.ExpandManager.Clipboard;
                        if (szText == null)
                            szText = "";
                        tmpInstance.PutValue("Text", szText);
                        break;
                    }
                case "CmStartAssistant":
                    {
                        // Uses the selected node's Tag as the assistant owner; when the Tag is not
                        // an IAssistantOwner, StartAssistant receives null and does nothing.
                        StartAssistant(e, cmd, SelectedNode.Tag as IAssistantOwner);
                        break;
                    }
            }
        }

        protected AlfaExplNode FindNode(AlfaExplNode aStartNode, object anObj)
        {
            return aStartNode.FindNode(anObj);
        }

        protected AlfaExplNode ReplaceNodeTag(AlfaExplNode aStartNode, object anObj, object aNewTagObj)
        {
            // Returns the node found from aStartNode whether or not its Tag was replaced; null
            // means nothing matched and nothing changed.
            AlfaExplNode node = FindNode(aStartNode, anObj);
            if (node != null)
            {
                node.Tag = aNewTagObj;
            }
            return node;
        }

        protected void PrepareTreeUpdate(AlfaExplNode aNodeToUpdate, object anObjToSelect)
        {
            // The object is searched only below aNodeToUpdate. state.Node is set to that subtree
            // root even when the object is not found, so the subtree is still redrawn.
            AlfaExplNode node = FindNode(aNodeToUpdate, anObjToSelect);
            if (node != null)
            {
                SelectNode(node);
                node.EnsureVisible();
            }
            state.Node = aNodeToUpdate;
        }

        /// <summary>
        /// Serializes the object as a complete UTF-8 XML document into a growable 1024-byte memory
        /// stream and returns the text.
        /// </summary>
        protected string GetObjectXml(IAlfaXmlSerializable anObj)
        {
            System.IO.MemoryStream m = null;
            try
            {
                m = new System.IO.MemoryStream(1024);
                AlfaXmlWriter writer = new AlfaXmlWriter(m, System.Text.Encoding.UTF8);
                writer.WriteStartDocument();
                anObj.WriteXml(writer);
                writer.WriteEndDocument();
                // Flush pushes buffered writer output into the stream, and the rewind lets
                // ReadToEnd start at the first byte; without either step the result would be empty
                // or partial.
                writer.Flush();
                m.Position = 0;
                return new System.IO.StreamReader(m, System.Text.Encoding.UTF8).ReadToEnd();
            }
            finally
            {
                if (m != null)
                {
                    m.Close();
                }
            }
        }

        public override void ExecuteEvent(PresentationEvent ev)
        {
            // Any event that carries a cmd attribute ends after the optional clipboard copy-back,
            // so only cmd-less events reach the tree-event switch.
            state.Clear();
            string cmd = ev.XmlAttributes["cmd"];
            if (!string.IsNullOrEmpty(cmd))
            {
                if (cmd == "CmClipboard" && tmpInstance != null)
                {
                    string szText = ms.Context.GetStrValue(tmpInstance, "Text");
                    ms.ExpandManager.Clipboard = szText;
                }

                return;
            }

            switch (ev.Type)
            {
                case PresentationEventType.Explorer_SelectNode:
                    {
                        AlfaExplNode selnode = GetNodeByEvent(ev);
                        if (selnode == null)
                            return;

                        SelectNode(selnode);
                        // A user selection resets the search anchor and saves the explorer
                        // settings, so a later restore returns to this node.
                        searchNode = null;
                        SaveRunTimeSettings();
                        break;
                    }
                case PresentationEventType.Explorer_GetCntxMenu:
                    {
                        AlfaExplNode node = GetNodeByEvent(ev);
                        if (node == null)
                            return;

                        // Records the node for redraw before the context menu is built.
                        state.Node = node;
                        GetTreeNodeMenu(node);
                        break;
                    }
            }
        }

        protected virtual WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
        {
            return new WebDesignerMenu();
        }

        public virtual string GetCommandPrompt(string aCmd)
        {
            return null;
        }

        public virtual void ExecuteMenuCommand(string aCmd, PresentationEvent ev)
        {
            state.Clear();
            // Finds an instance method, public or non-public, whose name equals the command, e.g.
            // "CmCollapseAll" reaches the protected CmCollapseAll. An unknown name is ignored. The
            // method must take exactly one PresentationEvent argument, or Invoke throws. Two
            // methods with that name make GetMethod throw AmbiguousMatchException, and an
            // exception inside the command arrives wrapped in a TargetInvocationException.
            MethodInfo mi = GetType().GetMethod(aCmd, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (mi != null)
            {
                mi.Invoke(this, new object[] { ev });
            }
        }

        public virtual void CmExpandAll(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode != null)
            {
                // Expands the whole subtree under the selection, then selects it again to refresh
                // the grid and focus it.
                ExpandNode(SelectedNode);
                SelectNode(SelectedNode);
                state.FocusSelection = true;
            }
        }

        protected virtual void CmCollapseAll(PresentationEvent ev)
        {
            state.Clear();
            state.FocusSelection = true;
            if (SelectedNode != null)
            {
                CollapseNode(SelectedNode);
                SelectNode(SelectedNode);
                state.FocusSelection = true;
            }
        }

        public virtual void ExpandNode(AlfaExplNode aNode)
        {
            // Recurses once per tree level; each node's flag is set before its children are
            // visited.
            aNode.IsExpanded = true;
            if (aNode.HasSubNodes)
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    AlfaExplNode childNode = aNode.Nodes[i];
                    ExpandNode(childNode);
                }
            }
        }

        public virtual void CollapseNode(AlfaExplNode aNode)
        {
            aNode.IsExpanded = false;
            if (aNode.HasSubNodes)
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    AlfaExplNode childNode = aNode.Nodes[i];
                    CollapseNode(childNode);
                }
            }
        }

        public virtual void FindNextNode(string aPattern, bool aMatchCase, bool aWordOnly)
        {
            // Stores the search options in ExpandManager before the regex is built, so they are
            // kept even when the pattern turns out to be invalid.
            ms.ExpandManager.SearchPattern = aPattern;
            ms.ExpandManager.SearchMatchCase = aMatchCase;
            ms.ExpandManager.SearchWordOnly = aWordOnly;
            string pattern = Utils.ConvertToRegExPattern(aPattern, aWordOnly);
            Regex regex = null;
            try
            {
                if (!aMatchCase)
                {
                    regex = new Regex(pattern, RegexOptions.IgnoreCase);
                }
                else
                {
                    regex = new Regex(pattern);
                }
            }
            catch (Exception ex)
            {
                // An invalid pattern is reported as a PrideRenException that carries the Regex
                // parser message.
                throw new PrideRenException(Tr.Translate("The search pattern uses an incorrect regular expression. Define the search pattern without the use of special characters like {,},[,] if the use of regular expressions in the search was unintended.") + "\r\n" + string.Format(Tr.Translate("Error: {0}"), ex.Message));
            }
            if (searchNode == null)
            {
                // The first search starts at the selected node, or at the root when nothing is
                // selected; later calls resume from the last match.
                if (explorer.SelectedNode != null)
                    searchNode = explorer.SelectedNode;
                else
                    searchNode = explorer.rootNode;
            }

            bool bFound = false;
            bool bSelf = false;
            while (searchNode != null)
            {
                // The first pass checks only the descendants of searchNode, so the previous match
                // is not found again. Each sibling or ancestor-sibling reached after that is
                // checked itself as well.
                AlfaExplNode node = FindNode(searchNode, regex, bSelf);
                bSelf = false;
                if (node != null)
                {
                    SelectNode(node);
                    node.MakeVisible();
                    state.FocusSelection = true;
                    // The matched node's root is reported for redraw, because making the match
                    // visible can expand nodes anywhere above it.
                    state.Node = node.Root as AlfaExplNode;
                    searchNode = node;
                    bFound = true;
                    break;
                }

                node = searchNode.NextNode;
                bSelf = true;
                if (node == null)
                {
                    // With no next sibling, the search climbs to the nearest ancestor that has
                    // one. For Root{A{A1},B}, a search from A1 goes on to B. At the end of the
                    // tree searchNode becomes null, so there is no wrap-around and the next call
                    // starts from the selection again.
                    searchNode = GetParentNextNode(searchNode);
                }
                else
                {
                    searchNode = node;
                }
            }

            if (!bFound)
                throw new PrideRenException(Tr.Translate("The specified text has not been found"));
        }

        protected AlfaExplNode GetParentNextNode(AlfaExplNode aNode)
        {
            // Returns null once the root is reached, which ends the FindNextNode loop.
            if (aNode.Parent == null)
                return null;
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            if (parentNode.NextNode != null)
                return parentNode.NextNode;
            return GetParentNextNode(parentNode);
        }

        protected virtual AlfaExplNode FindNode(AlfaExplNode aStartNode, Regex regex, bool bCheckSelf)
        {
            // Depth-first, pre-order search. The start node is tested only when bCheckSelf is set,
            // and every child is always tested itself before its own children.
            if (bCheckSelf)
            {
                if (regex.IsMatch(aStartNode.Text))
                    return aStartNode;
            }

            if (aStartNode.HasSubNodes)
            {
                for (int i = 0; i < aStartNode.Nodes.Count; i++)
                {
                    AlfaExplNode childNode = aStartNode.Nodes[i];
                    AlfaExplNode node = FindNode(childNode, regex, true);
                    if (node != null)
                        return node;
                }
            }
            return null;
        }

        protected void CreateAssistanMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            // The menu item is added only for tags that implement IAlfaDesignLightInfo and
            // IAssistantOwner with a non-blank Assistant. In light mode, tags with Accessibility
            // None get no item.
            IAlfaDesignLightInfo lightInfo = aNode.Tag as IAlfaDesignLightInfo;
            if (lightInfo == null)
                return;

            if (IsDesignLightMode)
            {
                if (lightInfo.Accessibility == AlfaAccessibility.None)
                {
                    return;
                }
            }

            IAssistantOwner owner = aNode.Tag as IAssistantOwner;
            if (owner != null)
            {
                if (!string.IsNullOrWhiteSpace(owner.Assistant))
                {
                    // The command name matches the CmStartAssistant case that PreprocessEvent
                    // handles.
                    aMenu.AddItem(Tr.Translate("Start Assistant..."), "CmStartAssistant");
                    aMenu.AddSeparator();
                }
            }
        }

        protected void StartAssistant(PresentationEvent e, string aCmd, IAssistantOwner anOwner)
        {
            if (anOwner != null)
            {
                // Stores the owner under the same Globals key that
                // DesignAssistantHelper.StartAssistant uses, then opens the assistant named by the
                // owner as the edit target.
                Globals["ASSISTANT_OWNER"] = anOwner;
                this.CreateEditEvent(e, aCmd, anOwner.Assistant);
            }
        }

        protected virtual void CmStartAssistant(PresentationEvent e)
        {
        }

        public override void SaveRunTimeSettings()
        {
            if (explorer != null)
            {
                // The settings snapshot the current explorer and are stored under their own
                // HashKey.
                ExplorerSettings settings = new ExplorerSettings(explorer, settingsKey);
                ms.ExpandManager.SetSettings(settings.HashKey, settings);
            }
        }

        public override void RestoreRunTimeSettings()
        {
            ExplorerSettings settings = ms.ExpandManager.GetSettings(settingsKey) as ExplorerSettings;
            if (settings != null)
            {
                if (!string.IsNullOrEmpty(settings.SelectionPath))
                {
                    // Navigates the tree by the saved level path, then runs the full SelectNode so
                    // the grid and state follow the restored node.
                    explorer.NavigateToNodeByLevelPath(settings.SelectionPath);
                    if (explorer.SelectedNode != null)
                    {
                        SelectNode(explorer.SelectedNode);
                    }
                }
            }
            if (SelectedNode == null)
            {
                // When nothing is restored, the root is selected, so after this call a node is
                // always selected if the explorer has a root. An explorer must already be set.
                SelectNode((AlfaExplNode)explorer.RootNode);
            }
        }
    }
}
