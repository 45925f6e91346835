using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.ClassModelDefs;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;

namespace PrideRen.Expand
{
    /// <summary>
    /// Base presentation object for advanced graphical design (mmDesigner and cmpDesigner)
    /// </summary>
    public abstract partial class AlfaPresentationDesigner : AlfaPresentationObject
    {
        /// <summary>
        /// Explorer object that has gaphical interface to represent objects (class model, user interfаce, assistants).
        /// </summary>
        protected AlfaExplorer explorer;

        /// <summary>
        /// Property grid object that has gaphical interface to represent and edit object attribute values
        /// </summary>
        protected AlfaPresentationPropertyGrid grid;
        /// <summary>
        /// Control object where property grid is located.
        /// </summary>
        public AlfaControl GridControl;
        /// <summary>
        /// Object which stores information about current Designer state
        /// </summary>
        protected WebDesignerState state;
        /// <summary>
        /// Internal variable for tree search operation
        /// </summary>
        protected AlfaExplNode searchNode;

        /// <summary>
        /// Returns Expand module title
        /// </summary>
        public abstract string GetExpandCaption();

        /// <summary>
        /// Create an instance.
        /// </summary>
        public AlfaPresentationDesigner()
        {
             // The state object is created in both constructors so that event handlers can call
             // state.Clear() without a null check; subclasses supply their own state type through
             // the virtual CreateState.
             state = CreateState();
        }

        /// <summary>
        /// Create an instance for the passed view and control.
        /// </summary>
        /// <param name="aView">View object which contains the control</param>
        /// <param name="aControl">Control object which is represented by this presentation object</param>
        public AlfaPresentationDesigner(AlfaView aView, AlfaControl aControl): base(aView, aControl)
        {
            state = CreateState();
        }
        /// <summary>
        /// Initializes TorlafenPresentationDesigner
        /// </summary>
        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Key under which the explorer settings are saved and restored; subclasses set it so each
        /// designer keeps its own last selection.
        /// </summary>
        protected string settingsKey = "";

        /// <summary>
        /// Get name of Expand module which need to get additional information from cache.<para/>
        /// Used when designer content is modified because of modification of model in parallel with "Model Explorer" (during model upgrade for example)
        /// </summary>
        /// <returns></returns>
        public virtual string GetExpandModuleName()
        {
            return "";
        }

        /// <summary>
        /// Returns an array of descendant objects
        /// </summary>
        /// <param name="anArray">Array of objects that contains descendant objects</param>
        public override void GetChildObjects(PresentationObjectArray anArray)
        {
            // The designer lists itself first and the property grid after it, and only when the
            // grid exists.
            anArray.Add(this);
            if (grid != null)
                anArray.Add(grid);
        }

        public override IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            // Yields the same objects in the same order as GetChildObjects, so both traversals
            // must be changed together.
            yield return this;
            if (grid != null)
                yield return grid;
        }

        /// <summary>
        /// Gets or sets Explorer object
        /// </summary>
        public AlfaExplorer Explorer { get { return explorer; } set { explorer = value; } }
        /// <summary>
        /// Gets or sets Grid object
        /// </summary>
        public AlfaPresentationPropertyGrid Grid { get { return grid; } set { grid = value; } }
        /// <summary>
        /// Gets or sets designer state object
        /// </summary>
        public WebDesignerState State { get { return state; } set { state = value; } }

        /// <summary>
        /// Gets true is model is changed
        /// </summary>
        public bool Changed { get { return ms.ExpandManager.Changed; } }
        /// <summary>
        /// Gets true is IDE mode
        /// </summary>
        public bool IsDesignMode { get { return ms.ExpandManager.IsDeveloper; } }
        /// <summary>
        /// Gets true, if advanced mode mode
        /// </summary>
        public bool IsDesignLightMode { get { return ms.ExpandManager.IsExpand; } }

        /// <summary>
        /// Gets or sets selected node in Explorer
        /// </summary>
        public AlfaExplNode SelectedNode { get { return explorer.SelectedNode; } set { explorer.SelectedNode = value; } }

        /// <summary>
        /// Returns name of Explorer object
        /// </summary>
        public string ExplorerId
        {
            // The tree id is derived from the designer id, for example "mmDesigner" gives
            // "mmDesigner_tree", so renaming the designer also renames the tree element.
            get { return id + "_tree"; }
        }
        /// <summary>
        /// Returns name of Grid object
        /// </summary>
        public string GridId
        {
            // Throws if no grid has been assigned yet, because this reads grid.Id directly.
            get { return grid.Id; }
        }

        /// <summary>
        /// Creates object for storing Designer state
        /// </summary>
        /// <returns>Object that represents designer state</returns>
        public virtual WebDesignerState CreateState() { return new WebDesignerState(); }


        /// <summary>
        /// Informs about changes so far
        /// For Class model supports preparation for XML serialization
        /// </summary>
        /// <param name="anObj">Modified object</param>
        public virtual void SetChanges(object anObj) {
            ms.ExpandManager.SetChanges(anObj); 
        }



        /// <summary>
        /// Returns the Class model manager
        /// </summary>
        public AlfaClassModelDesignManager MMManager { get { return ms.ExpandManager.ClassModelManager; } }

        /// <summary>
        /// Rescans designer content (Content Definition, User Interface, Process Maps)
        /// </summary>
        /// <param name="aSelObj">Object which will be selected after rescan completion</param>
        public virtual void RescanTree(object aSelObj) { }

        /// <summary>
        /// Finds node in design content by node identifier
        /// </summary>
        /// <param name="aNodeId">Node identifier</param>
        /// <returns>.Net TorlafenExplorer UI node</returns>
        public AlfaExplNode GetTreeNodeById(string aNodeId)
        {
            // Returns null rather than throwing when the explorer or its root has not been built
            // yet, for example before the first scan.
            if (null == explorer || null == explorer.RootNode)
                return null;
            return explorer.RootNode.FindNodeById(aNodeId);
        }

        /// <summary>
        /// Gets node from command event
        /// </summary>
        /// <param name="ev">Command event</param>
        /// <returns>Explorer node</returns>
        protected virtual AlfaExplNode GetNodeByEvent(PresentationEvent ev)
        {
            string aNodeId = ev.Arg as string;
            // A missing or empty node id in the event argument is treated as "no node", not as an
            // error.
            if (string.IsNullOrEmpty(aNodeId))  return null;

            AlfaExplNode DesignerNode = GetTreeNodeById(aNodeId);
            // Nodes without a Tag are rejected, since the handlers that follow work on the model
            // object stored in the Tag.
            if (DesignerNode == null || DesignerNode.Tag == null)
                return null;

            return DesignerNode;
        }

        /// <summary>
        /// Select node in tree. Preprocesses node as:<para/>
        /// sets selected node in tree<para/>
        /// sets state node for redrawing<para/>
        /// and searches and selects nodes in property drid.<para/>
        /// Override method if need to show additional elements in the property grid or additional actions are required.
        /// </summary>
        /// <param name="aNode">Node to select</param>
        protected virtual void SelectNode(AlfaExplNode aNode)
        {
            // Selection is set in the explorer first and then recorded in the state, so the
            // browser redraws this node.
            SelectedNode = aNode;
            state.Node = aNode;
            if (grid != null)
            {
                SetPropertyGridObject(aNode);
                string caption = "";
                if (aNode != null)
                {
                    caption = aNode.Text;
                    // In developer mode the caption also shows the descriptor's template class,
                    // for example "Customer (ClassDef)". The cast assumes the grid always holds a
                    // TorlafenObjDescriptor.
                    if (ms.ExpandManager.IsDeveloper && grid.SelectedObject != null)
                    {
                        string s = ((AlfaObjDescriptor)grid.SelectedObject).TemplateClassName;
                        caption += " (" + s + ")";
                    }
                }

                grid.Caption = caption;
            }
        }

        /// <summary>
        /// Display information about selected node in property grid
        /// </summary>
        /// <param name="aNode"></param>
        public virtual void SetPropertyGridObject(AlfaExplNode aNode)
        {
        }

        /// <summary>
        /// Handle drag & drop of nodes in designer tree
        /// </summary>
        /// <param name="ev">Drag & drop event parameters</param>
        public virtual void DragDropNode(PresentationEvent ev)
        {

        }

        /// <summary>
        /// Expands or collapses node  
        /// </summary>
        /// <param name="ev">Expand/ Collapse event parameters</param>
        public virtual void ToggleNode(PresentationEvent ev) {
            // The state is reset first, so leftovers from an earlier request are never sent back
            // with this toggle.
            state.Clear();
            AlfaExplNode n = GetNodeByEvent(ev);
            if (n == null)
                return;

            //Test if explorer could be possible wrong after full rescan (RescanTree), so not active node 
            if (SelectedNode != null && n.FindNodeById(SelectedNode.Id) != null)
                SelectNode(n);

            // Flips the current expanded flag, so a repeated event toggles the node back.
            n.IsExpanded = !n.IsExpanded;
            state.Node = n;
            // Expand and collapse should not scroll the client to the selection.
            state.FocusSelection = false;
        }

        /// <summary>
        /// Initalize and prepare event for run
        /// </summary>
        /// <param name="e">Event parameters which should be preprocessed</param>
        public override void PreprocessEvent(PresentationEvent e)
        {
            // Only events that carry a "cmd" attribute are preprocessed; every other event passes
            // through unchanged.
            string aCmd = e.XmlAttributes["cmd"];
            if (string.IsNullOrWhiteSpace(aCmd)) return;

            switch (aCmd)
            {
                case "CmClipboard":
                    // The clipboard command opens a text editor. The edit instance created here is
                    // filled with the current clipboard text, and null becomes an empty string.
                    CreateEditEvent(e, aCmd, "TextEditor");
                    string txt = ms.ExpandManager.Clipboard;
                    if (null == txt)
                        txt = "";
                    tmpInstance.PutValue("Text", txt);
                    break;
                case "CmStartAssistant":
                    // Throws when nothing is selected, because SelectedNode is dereferenced before
                    // the owner is checked.
                    StartAssistant(e, aCmd, SelectedNode.Tag as IAssistantOwner);
                    break;
            }
        }
        /// <summary>
        /// Finds specific node in tree
        /// </summary>
        /// <param name="aStartNode">Node from where to start search</param>
        /// <param name="anObj">Object to search in nodes</param>
        /// <returns>Explorer node</returns>
        protected AlfaExplNode FindNode(AlfaExplNode aStartNode, object anObj) {
            return aStartNode.FindNode(anObj);
        }

        /// <summary>
        /// Replaces object in node tag
        /// </summary>
        /// <param name="aStartNode">Node from where to start search</param>
        /// <param name="anObj">Object to search in nodes</param>
        /// <param name="aNewTagObj">Object which replaces node tag of found node</param>
        /// <returns>Explorer node</returns>
        protected AlfaExplNode ReplaceNodeTag(AlfaExplNode aStartNode, object anObj, object aNewTagObj)
        {
            AlfaExplNode aNode = FindNode(aStartNode, anObj);
            if(aNode != null)
                aNode.Tag = aNewTagObj;
            return aNode;
        }
        /// <summary>
        /// Prepares node which description was changed
        /// </summary>
        /// <param name="aNodeToUpdate">Node which description needs to update</param>
        /// <param name="anObjToSelect">Object to search and select in nodes</param>
        protected void PrepareTreeUpdate(AlfaExplNode aNodeToUpdate, object anObjToSelect)
        {
            AlfaExplNode selNode = FindNode(aNodeToUpdate, anObjToSelect);
            if (selNode != null)
            {
                SelectNode(selNode);
                selNode.EnsureVisible();
            }
            // The node to update is recorded in the state even when the object to select is not
            // found under it.
            state.Node = aNodeToUpdate;
        }
        protected string GetObjectXml(IAlfaXmlSerializable anObj)
        {
            // The stream is closed in the finally block so it is released even if WriteXml throws.
            MemoryStream memoryStream = null;
            try
            {
                memoryStream = new MemoryStream(1024);

                AlfaXmlWriter writer = new AlfaXmlWriter(memoryStream, Encoding.UTF8);
                writer.WriteStartDocument();
                anObj.WriteXml(writer);
                writer.WriteEndDocument();
                writer.Flush();
                // The position is rewound to 0 so the reader starts at the beginning of the
                // written document.
                memoryStream.Position = 0;

                String xmlString;
                using (var sr = new StreamReader(memoryStream, Encoding.UTF8))
                {
                    xmlString = sr.ReadToEnd(); //XmlWriter doesn't have read function + 
                }
                return xmlString;
            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Close();
            }
        }

        /// <summary>
        /// Method which executes designer client command
        /// </summary>
        /// <param name="ev">Event parameters</param>
        public override void ExecuteEvent(PresentationEvent ev)
        {
            // Every command starts from a cleared state, so the reply describes only this
            // operation.
            state.Clear();
            string aCmd = ev.XmlAttributes["cmd"];
            // Without a "cmd" attribute the event type decides the action: selecting a node or
            // opening a context menu.
            if (string.IsNullOrEmpty(aCmd))
            {
                PresentationEventType t = ev.Type;
                switch (t)
                {
                    case PresentationEventType.Explorer_SelectNode:
                        {
                            AlfaExplNode aExplNode = GetNodeByEvent(ev);
                            if (aExplNode == null)
                                return;

                            SelectNode(aExplNode);
                            // A new selection restarts the text search from the selected node on
                            // the next FindNextNode.
                            searchNode = null;
                            // The selection is saved so RestoreRunTimeSettings can bring it back
                            // later.
                            SaveRunTimeSettings();
                            break;
                        }
                    case PresentationEventType.Explorer_GetCntxMenu:
                        {
                            AlfaExplNode aExplNode1 = GetNodeByEvent(ev);
                            if (aExplNode1 == null)
                                return;
                            state.Node = aExplNode1;
                            GetTreeNodeMenu(aExplNode1);
                            break;
                        }
                }
            }
            else
                switch (aCmd)
                {
                    case "CmClipboard":
                        {
                            if (tmpInstance != null)
                            {
                                // The text edited in the clipboard dialog is written back to the
                                // shared clipboard, and only when an edit instance exists.
                                string txt = ms.Context.GetStrValue(tmpInstance, "Text");
                                ms.ExpandManager.Clipboard = txt;
                            }
                        }
                        break;
                }
        }

        /// <summary>
        /// Method which creates designer context menu
        /// </summary>
        /// <param name="aNode">Object which context menu is created </param>
        /// <returns>Designer menu which is used for rendering context menu</returns>
        protected virtual WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
        {
            return new WebDesignerMenu();
        }

        /// <summary>
        /// Gets prompt of context menu command
        /// </summary>
        /// <param name="aCmd"></param>
        /// <returns></returns>
        public virtual string GetCommandPrompt(string aCmd)
        {
            return null;
        }
        public virtual void ExecuteMenuCommand(string aCmd, PresentationEvent ev)
        {
            state.Clear();
            // The menu command name is resolved by reflection to an instance method of this name,
            // public or not, that takes exactly one PresentationEvent. An unknown name does
            // nothing.
            MethodInfo m = GetType().GetMethod(aCmd, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.ExactBinding, null, new[] { typeof(PresentationEvent) }, null);
            if (m != null)
            {
                object[] aParam = { ev };
                m.Invoke(this, aParam);
            }
        }
            /// <summary>
            /// Expands all subnodes
            /// </summary>
            /// <param name="ev">Event parameters</param>
        public virtual void CmExpandAll(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode != null)
            {
                ExpandNode(SelectedNode);
                SelectNode(SelectedNode);
                state.FocusSelection = true;
            }
        }
        /// <summary>
        /// Collapse all subnodes
        /// </summary>
        /// <param name="ev">Event parameters</param>
        protected virtual void CmCollapseAll(PresentationEvent ev)
        {
            state.Clear();

            // FocusSelection is already true after Clear; it is set again after selecting so the
            // client scrolls to the collapsed node.
            state.FocusSelection = true;
            if (SelectedNode != null)
            {
                CollapseNode(SelectedNode);
                SelectNode(SelectedNode);
                state.FocusSelection = true;
            }
        }

        /// <summary>
        /// Expands all subtags of node
        /// </summary>
        /// <param name="aNode"></param>
        public virtual void ExpandNode(AlfaExplNode aNode)
        {
            // Recursive, so a very deep tree uses stack depth in proportion to its height.
            aNode.IsExpanded = true;
            if (aNode.HasSubNodes)
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    ExpandNode(aNode.Nodes[i]);
                }
            }
        }
        /// <summary>
        /// Collapses all subtags of node
        /// </summary>
        /// <param name="aNode"></param>
        public virtual void CollapseNode(AlfaExplNode aNode)
        {
            aNode.IsExpanded = false;
            if (aNode.HasSubNodes)
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    CollapseNode(aNode.Nodes[i]);
                }
            }
        }
        /// <summary>
        /// Finds appropriate node in tree with search parameters
        /// </summary>
        /// <param name="aPattern">Search pattern</param>
        /// <param name="aMatchCase">Indicates if search is case sensitive</param>
        /// <param name="aWordOnly">Indicates if match only whole words</param>
        public virtual void FindNextNode(string aPattern, bool aMatchCase, bool aWordOnly)
        {
            ms.ExpandManager.SearchPattern = aPattern;
            ms.ExpandManager.SearchMatchCase = aMatchCase;
            ms.ExpandManager.SearchWordOnly = aWordOnly;

            // Search settings are stored before the pattern is validated, so even a pattern that
            // fails is remembered.
            string regex_pattern = Utils.ConvertToRegExPattern(aPattern, aWordOnly);

            Regex regex = null;
            try
            {
                if (!aMatchCase)
                    regex = new Regex(regex_pattern, RegexOptions.IgnoreCase);
                else
                    regex = new Regex(regex_pattern);
            }
            catch (Exception ex)
            {
                // An invalid regular expression is reported as a user-facing exception that
                // includes the parser's message.
                throw new PrideRenException(Tr.Translate("The search pattern uses an incorrect regular expression. Define the search pattern without the use of special characters like {,},[,] if the use of regular expressions in the search was unintended.") + "\r\n" + string.Format(Tr.Translate("Error: {0}"), ex.Message));
            }

            // Searching continues from the last hit; otherwise it starts at the current selection,
            // or at the root when nothing is selected.
            if (searchNode == null)
            {
                if (explorer.SelectedNode != null)
                    searchNode = explorer.SelectedNode;
                else
                    searchNode = explorer.rootNode;
            }

            bool bFound = false;
            // The first pass skips the start node itself, so a repeated search moves past the
            // current hit instead of finding it again.
            bool bCheckSelf = false;
            while (searchNode != null)
            {
                AlfaExplNode aNode = FindNode(searchNode, regex, bCheckSelf);
                bCheckSelf = false;
                if (aNode != null)
                {
                    SelectNode(aNode);
                    aNode.MakeVisible();
                    state.FocusSelection = true;
                    // The root of the hit's tree is sent back so the client redraws the whole
                    // tree, since ancestors may have been expanded.
                    state.Node = aNode.Root as AlfaExplNode;
                    searchNode = aNode;
                    bFound = true;
                    break;
                }
                else
                {
                    // When nothing is found below this node, the search moves to the next sibling,
                    // or up to the first ancestor that has one, and that node is also checked
                    // itself.
                    aNode = searchNode.NextNode;
                    if (aNode == null)
                        searchNode = GetParentNextNode(searchNode);
                    else
                        searchNode = aNode;

                    bCheckSelf = true;
                }
            }

            // Reaching the end of the tree ends the search; it does not wrap around to the top.
            if (!bFound)
                throw new PrideRenException(Tr.Translate("The specified text has not been found"));

        }
        /// <summary>
        /// Gets next node of parent
        /// </summary>
        /// <param name="aNode">Current node to process</param>
        /// <returns>If exists next node of parent returns it, unless return null value</returns>
        protected AlfaExplNode GetParentNextNode(AlfaExplNode aNode)
        {
            // Returns null at the root, which ends the search loop in FindNextNode.
            if (aNode.Parent == null)
                return null;
            AlfaExplNode aParentNode = aNode.Parent as AlfaExplNode;
            if (aParentNode.NextNode != null)
                return aParentNode.NextNode;

            return GetParentNextNode(aParentNode);

        }
        /// <summary>
        /// Finds search pattern in node
        /// </summary>
        /// <param name="aStartNode">Node for searching</param>
        /// <param name="regex">Object with search pattern</param>
        /// <param name="bCheckSelf">Indicates if contains pattern also subnodes</param>
        /// <returns>If search is successful returns found explorer node, unless return null value</returns>
        protected virtual AlfaExplNode FindNode(AlfaExplNode aStartNode, Regex regex, bool bCheckSelf)
        {
            // Depth-first in child order: the node's own text is tested only when bCheckSelf is
            // true, while its children are always tested.
            if (bCheckSelf && regex.IsMatch(aStartNode.Text))
                return aStartNode;

            if (aStartNode.HasSubNodes)
            {
                for (int i = 0; i < aStartNode.Nodes.Count; i++)
                {
                    AlfaExplNode aNode = aStartNode.Nodes[i];
                    AlfaExplNode aFoundNode = FindNode(aNode, regex, true);
                    if (aFoundNode != null)
                        return aFoundNode;
                }
            }

            return null;
        }
        /// <summary>
        /// Adds assistant context menu item if member is TorlafenDesignLightMember. 
        /// </summary>
        /// <param name="aMenu">Context menu in UI</param>
        /// <param name="aNode">Currently selected node</param>
        protected void CreateAssistanMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            IAlfaDesignLightInfo lm = aNode.Tag as IAlfaDesignLightInfo;
            if (lm == null)
                return;

            //Check according to the current mode
            if (IsDesignLightMode && lm.Accessibility == AlfaAccessibility.DesignMode)
                return;

            IAssistantOwner ao = aNode.Tag as IAssistantOwner;
            // The item is added only when the owner names an assistant that is not blank.
            if (ao != null && !string.IsNullOrWhiteSpace(ao.Assistant))
            {
                aMenu.AddItem(Tr.Translate("Start Assistant...") , "CmStartAssistant");
                aMenu.AddSeparator();
            }
        }
        /// <summary>
        /// Starts assistant event, by creating global variable, fills event variables and registers designer callback method 
        /// </summary>
        /// <param name="aCmd">Assistant event command name</param>
        /// <param name="e">Event parameters</param>
        /// <param name="anOwner">Object that has assistant as design aspect</param>
        protected void StartAssistant(PresentationEvent e, string aCmd, IAssistantOwner anOwner)
        {
            if (null != anOwner)
            {
                // The owner is handed to the assistant editor through a view global, set before
                // the edit event is created.
                Globals["ASSISTANT_OWNER"] = anOwner;
                CreateEditEvent(e, aCmd, anOwner.Assistant);
            }
        }
        /// <summary>
        /// Starts assistant event 
        /// </summary>
        /// <param name="e">Event parameters</param>
        protected virtual void CmStartAssistant(PresentationEvent e)
        {
        }

        /// <summary>
        /// Save state of the tree - last selected node.
        /// </summary>
        public override void SaveRunTimeSettings()
        {
            if(explorer != null)
            {
                // The settings are stored under their own HashKey, while restore reads them with
                // settingsKey, so the two keys are expected to match.
                ExplorerSettings settings = new ExplorerSettings(explorer, settingsKey);
                ms.ExpandManager.SetSettings(settings.HashKey, settings);
            }
        }

        /// <summary>
        /// Restore state of the tree - last selected node.
        /// </summary>
        public override void RestoreRunTimeSettings()
        {
            ExplorerSettings settings = ms.ExpandManager.GetSettings(settingsKey) as ExplorerSettings; 
            if (settings != null)
            {
                if(!string.IsNullOrEmpty(settings.SelectionPath))
                {
                    // The last selection is restored by its level path; if the path no longer
                    // resolves, the root is selected below.
                    explorer.NavigateToNodeByLevelPath(settings.SelectionPath);
                    if(explorer.SelectedNode != null)
                    {
                        SelectNode(explorer.SelectedNode); 
                    }
                }
            }
            //If no node is selected select root node
            if (SelectedNode == null)
            {
                // Throws if the explorer has no root and nothing was selected.
                SelectNode((AlfaExplNode)explorer.RootNode);
            }
        }
    }

    /// <summary>
    /// This is container for transferring designer UI state properties between designer and UI.
    /// </summary>
    public class WebDesignerState
    {
        /// <summary>
        /// Tag node to refresh in client browser
        /// </summary>
        private AlfaExplNode node;
        private bool bTree;
        private bool bGrid;
        /// <summary>
        /// Menu to show after operation
        /// </summary>
        private WebDesignerMenu menu;
        private System.Exception exception;
        private string error;
        private string errorStack;
        private string infoMessage;
        private AlfaDataSet reportDataSet;
        private object resultObj;
        /// <summary>
        /// Defaults to true and is reset to true by Clear, so the client focuses the selection
        /// unless a handler turns this off.
        /// </summary>
        private bool bFocusSelection = true;
        private string logText = "";
        private string exportFilePath = "";

        /// <summary>
        /// Create an instance.
        /// </summary>
        public WebDesignerState()
        {
        }
        /// <summary>
        /// Tag node to refresh in client browser
        /// </summary>
        public AlfaExplNode Node { get { return node; } set { node = value; } }

        public string ExportFilePath { get { return exportFilePath; } set { exportFilePath = value; } }

        public string LogText { get { return logText; } set { logText = value; } }

        public bool FocusSelection { get { return bFocusSelection; } set { bFocusSelection = value; } }
        /// <summary>
        /// True if some data in the tree have changed.
        /// </summary>
        public bool TreeChanged { get { return bTree; } set { bTree = value; } }
        /// <summary>
        /// True if some data in the property grid have changed.
        /// </summary>
        public bool GridChanged { get { return bGrid;} set { bGrid = value;} }
        /// <summary>
        /// Menu to show after operation
        /// </summary>
        public WebDesignerMenu Menu { get { return menu; } set { menu = value; } }

        /// <summary>
        /// Exception object to show after operation.
        /// </summary>
        public System.Exception Exception { get { return exception; } set { exception = value; } }

        /// <summary>
        /// Error message to show after operation
        /// </summary>
        public string Error { get { return error; } set { error = value; } }
        public string ErrorStack { get { return errorStack; } set { errorStack = value; } }

        /// <summary>
        /// Keeps only the innermost exception, so the message and stack shown are those of the root
        /// cause, for example the exception inside a TargetInvocationException from a reflective
        /// call.
        /// </summary>
        public void SetError(System.Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;
            exception = ex;
            error = ex.Message;
            errorStack = ex.StackTrace;
        }

        public string InfoMessage { get { return infoMessage; } set { infoMessage = value; } }

        public AlfaDataSet ReportDataSet { get { return reportDataSet; } set { reportDataSet = value; } }

        public object ResultObject { get { return resultObj; } set { resultObj = value; } }

        public bool IsEmpty
        {
            get
            {
                // Node, FocusSelection, ErrorStack, LogText and ExportFilePath do not count here,
                // so a state holding only a node is still empty.
                return !bGrid && !bTree && menu == null && exception == null && string.IsNullOrEmpty(error) && string.IsNullOrEmpty(infoMessage) && reportDataSet == null && resultObj == null;
            }
        }

        /// <summary>
        /// LogText and ExportFilePath are not reset, so they carry over between operations.
        /// </summary>
        public virtual void Clear()
        {
            exception = null;
            error = "";
            errorStack = "";
            node = null;
            bFocusSelection = true;
            bTree = false;
            bGrid = false;
            menu = null;
            infoMessage = null;
            reportDataSet = null;
            resultObj = null;
        }
    }

}
