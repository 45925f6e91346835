using System;
using System.IO;
using System.Text;
using System.Xml;
using MibeNor;
using PrideRen;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using PrideRen.Expand;


namespace ZendeLin
{
    using System.Collections.Generic;


    /// <summary>
    /// (HTML) Designer for workflow definitions. 
    /// </summary>
    public class AlfaWorkflowDesigner : ZendeLin.ExpandWeb_Old.ExpandDesignerBase_OLD
    {

        #region Constants
        /// <summary>
        /// Read both by GetExpandModuleName and by the constructor as settingsKey, so the module
        /// name and the settings key stay equal only while both come from this one constant.
        /// </summary>
        private const string ModuleName = "WFDesigner";
        #endregion

        #region Attributes
        /// <summary>
        /// Top node built by RescanTree, with wfManager as its Tag. Template nodes sit either
        /// directly under it or under a group folder one level down. GetTemplates, FindNodeByTag
        /// and the menu code all rely on this two-level layout.
        /// </summary>
        private AlfaExplNode root;
        /// <summary>
        /// When false, OnNodeChanged only relabels an edited template node instead of rebuilding
        /// the whole tree. CmCreateTemplateAsCopy then adds the copy to a parent Survey rather than
        /// refreshing from root.
        /// </summary>
        private bool bIsRootManager = true;
        /// <summary>
        /// Gates only the "Create New Workflow Template as Copy" menu entry, which is offered just
        /// for templates in Plan state.
        /// </summary>
        private bool bEnableCreateAsCopy = true;
        /// <summary>
        /// Gates the create/read migration definition entries on template nodes; they also need
        /// ms.ExpandManager to report no unsaved changes.
        /// </summary>
        private bool bEnableMigration = true;
        /// <summary>
        /// Cached once in the constructor and used as the root Tag and by CmTranslateAll. Most
        /// other code reads ms.WorkflowManager again on every use.
        /// </summary>
        private AlfaWorkflowManager wfManager;
        #endregion

        public bool IsRootManager
        {
            get { return bIsRootManager; }
            set { bIsRootManager = value; }
        }
        public bool EnableMigration
        {
            get { return bEnableMigration; }
            set { bEnableMigration = value; }
        }
        public bool EnableCreateAsCopy
        {
            get { return bEnableCreateAsCopy; }
            set { bEnableCreateAsCopy = value; }
        }

        /// <summary>
        /// Sets the settings key and caches the manager. The explorer, grid and tree do not exist
        /// until Init runs.
        /// </summary>
        public AlfaWorkflowDesigner(AlfaView aView, AlfaControl aControl)
                : base(aView, aControl)
        {
            this.settingsKey = ModuleName;
            wfManager = ms.WorkflowManager;
        }


        #region Public interface

        public override String GetExpandModuleName()
        {
            return ModuleName;
        }


        public override String GetExpandCaption()
        {
            return Tr.Translate("Workflow Designer");
        }


        /// <summary>
        /// Order matters: the explorer and grid must exist before RescanTree replaces
        /// explorer.rootNode and fills it. Run-time settings are restored only after the tree is
        /// built. The grid id is the designer id with "_grid" appended.
        /// </summary>
        public override void Init()
        {
            base.Init();
            explorer = new AlfaExplorer(ms);
            grid = new PrideRen.AlfaPresentationPropertyGrid(ms, this);
            grid.Id = id + "_grid";
            // Null selects no template, so the tree starts with no template node selected.
            RescanTree(null);
            RestoreRunTimeSettings();
        }


        /// <summary>
        /// True for the root, for any template, migration info, step, check, step action,
        /// event-type folder or check-type folder node. Group folders count only in design mode, so
        /// outside it a group node returns false like any unknown tag.
        /// </summary>
        public bool IsManagerObject(AlfaExplNode aNode)
        {
            if (aNode == root)
                return true;
            if (IsDesignMode && GROUP.Equals(aNode.Tag))
                return true;
            if (aNode.Tag is AlfaWorkflowTemplate)
                return true;
            if (aNode.Tag is AlfaWorkflowTemplateUpdateInfo)
                return true;
            if (aNode.Tag is AlfaWorkflowStepTemplate)
                return true;
            if (aNode.Tag is AlfaWorkflowCheck)
                return true;
            if (aNode.Tag is AlfaWorkflowStepAction)
                return true;
            if (aNode.Tag is AlfaWorkflowEvent.Types)
                return true;
            if (aNode.Tag is AlfaWorkflowCheck.Types)
                return true;
            return false;
        }


        /// <summary>
        /// After the base handling, a template with an empty Reference gets its tech info stamped
        /// as created, any other template as changed. Either way it is flagged Changed, which
        /// CeCustomizeEnabler later reads to disable Configure View. Null or non-template
        /// arguments, as passed after deletes and merges, get only the base handling.
        /// </summary>
        public override void SetChanges(Object anObj)
        {
            base.SetChanges(anObj);

            if (anObj is AlfaWorkflowTemplate)
            {
                AlfaWorkflowTemplate aTemplate = (AlfaWorkflowTemplate)anObj;

                if (aTemplate.Reference.IsEmpty)
                    aTemplate.TechInfo.ChangeTechInfoAsCreated(false);
                else
                    aTemplate.TechInfo.ChangeTechInfo();
                aTemplate.Changed = true;
            }
        }


        /// <summary>
        /// Resets state for every event. Before base processing, explorer menu commands get their
        /// edit dialogs prepared. A missing or empty cmd attribute returns early, so the base
        /// PreprocessEvent is not called in that case.
        /// </summary>
        public override void PreprocessEvent(PresentationEvent e)
        {
            state.Clear();

            if (e.Type == PresentationEventType.Explorer_MenuCmd)
            {
                string cmd = e.XmlAttributes["cmd"];
                if (string.IsNullOrEmpty(cmd))
                    return;

                if (cmd == "CmSaveChangesByDate")
                {
                    CreateEditEvent(e, cmd, "SaveChangesByDate");
                    // The save-by-date dialog opens with today's date as its default Date value.
                    tmpInstance.PutValue("Date", DateTime.Today);
                }
                else if (cmd == "CmOpenMigrationDef")
                {
                    CreateEditEvent(e, cmd, "WorkflowMigrationEditor", false);
                    AlfaWorkflowTemplate aWfTemplate = null;
                    // The template comes from the selected template node, or from the parent when
                    // its migration-info node is selected. Any other selection stores null in
                    // Globals.
                    if (SelectedNode.Tag is AlfaWorkflowTemplate)
                        aWfTemplate = (SelectedNode.Tag as AlfaWorkflowTemplate);
                    else if (SelectedNode.Tag is AlfaWorkflowTemplateUpdateInfo)
                        aWfTemplate = (SelectedNode.Parent.Tag as AlfaWorkflowTemplate);
                    Globals["AlfaWorkflowTemplate"] = aWfTemplate;
                }
            }

            base.PreprocessEvent(e);
        }

        /// <summary>
        /// A new menu is built for every request and kept in state.Menu as well as returned to the
        /// caller.
        /// </summary>
        protected override WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
        {
            WebDesignerMenu aMenu = new WebDesignerMenu();

            FillContextMenu(aMenu, aNode);

            state.Menu = aMenu;
            return aMenu;
        }
        #endregion


        /// <summary>
        /// Chooses a property-grid descriptor from the type of the node Tag. Checks and step
        /// actions take their step from the grandparent, because they sit under a folder under the
        /// step. Event and check-type folders take the step from their direct parent. Root, group
        /// and migration-info nodes match no branch and leave the grid empty.
        /// </summary>
        public override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            state.GridChanged = true;

            // GridChanged is already set, so even an early return here reports a grid change.
            if (aNode == null || grid == null)
                return;

            grid.SelectedObject = null;
            AlfaObjDescriptor aDescriptor = null;

            if (aNode.Tag is AlfaWorkflowTemplate)
            {
                AlfaWorkflowTemplate wfTemplate = (AlfaWorkflowTemplate)aNode.Tag;
                // The template descriptor also receives the whole DesignTimeTemplates list, not
                // just the selected template.
                aDescriptor = new AlfaWorkflowDescriptor(grid, wfTemplate, ms.WorkflowManager.DesignTimeTemplates);
            }
            else if (aNode.Tag is AlfaWorkflowStepTemplate)
            {
                AlfaWorkflowStepTemplate wfStep = (AlfaWorkflowStepTemplate)aNode.Tag;
                aDescriptor = new AlfaWorkflowStepDescriptor(grid, wfStep);
            }
            else if (aNode.Tag is AlfaWorkflowCheck)
            {
                AlfaWorkflowCheck wfCheck = (AlfaWorkflowCheck)aNode.Tag;
                // Tree shape step → check-type folder → check, so Parent.Parent is the step node.
                AlfaWorkflowStepTemplate wfStep = (AlfaWorkflowStepTemplate)aNode.Parent.Parent.Tag;
                aDescriptor = new AlfaWorkflowCheckDescriptor(grid, wfCheck, wfStep);
            }
            else if (aNode.Tag is AlfaWorkflowStepAction)
            {
                AlfaWorkflowStepAction wfStepAction = (AlfaWorkflowStepAction)aNode.Tag;
                AlfaWorkflowStepTemplate wfStep = (AlfaWorkflowStepTemplate)aNode.Parent.Parent.Tag;
                aDescriptor = new AlfaWorkflowStepActionDescriptor(grid, wfStepAction, wfStep);
            }
            else if (aNode.Tag is AlfaWorkflowEvent.Types)
            {
                AlfaWorkflowTemplate aWFTemplate = GetCurrentTemplate(aNode);
                AlfaWorkflowEvent.Types aEventType = (AlfaWorkflowEvent.Types)aNode.Tag;
                AlfaWorkflowStepTemplate wfStepTemplate = (AlfaWorkflowStepTemplate)aNode.Parent.Tag;
                // Each event folder maps to its own step descriptor. For example, a folder tagged
                // StepRefused gets AlfaWorkflowStepRefuseActionsDescriptor for its parent step.
                if (aEventType == AlfaWorkflowEvent.Types.StepEntered)
                    aDescriptor = new AlfaWorkflowStepEnterActionsDescriptor(grid, wfStepTemplate);
                else if (aEventType == AlfaWorkflowEvent.Types.StepRefused)
                    aDescriptor = new AlfaWorkflowStepRefuseActionsDescriptor(grid, wfStepTemplate);
                else if (aEventType == AlfaWorkflowEvent.Types.StepExpired)
                    aDescriptor = new AlfaWorkflowStepExpireActionsDescriptor(grid, wfStepTemplate);
                else if (aEventType == AlfaWorkflowEvent.Types.StepExited)
                    aDescriptor = new AlfaWorkflowStepExitActionsDescriptor(grid, wfStepTemplate);
                else if (aEventType == AlfaWorkflowEvent.Types.StepExpired)
                    aDescriptor = new AlfaWorkflowStepExitActionsDescriptor(grid, wfStepTemplate);
            }
            else if (aNode.Tag is AlfaWorkflowCheck.Types)
            {
                AlfaWorkflowTemplate aWFTemplate = GetCurrentTemplate(aNode);
                AlfaWorkflowCheck.Types aCheckType = (AlfaWorkflowCheck.Types)aNode.Tag;
                AlfaWorkflowStepTemplate wfStepTemplate = (AlfaWorkflowStepTemplate)aNode.Parent.Tag;
                // The POST folder edits post-conditions and the PRE folder edits pre-conditions;
                // both are bound to the same parent step.
                if (aCheckType == AlfaWorkflowCheck.Types.POST)
                    aDescriptor = new AlfaWorkflowStepPostConditionsDescriptor(grid, wfStepTemplate);
                else if (aCheckType == AlfaWorkflowCheck.Types.PRE)
                    aDescriptor = new AlfaWorkflowStepPreConditionsDescriptor(grid, wfStepTemplate);
            }

            if (aDescriptor != null)
            {
                grid.SelectedObject = aDescriptor;

                // A new descriptor is created on every selection, so these handlers are attached
                // once per descriptor instance.
                aDescriptor.OnMemberChangeEvent += OnNodeChanged;
                aDescriptor.OnMethodChangeEvent += OnNodeChanged;
            }
        }


        #region Event handlers

        /// <summary>
        /// Handles grid change events for the selected node. It first stamps tech info on
        /// IIxviDexInfo tags and renames IDefAttributes objects whose Name no longer matches the
        /// node text. Then it reshapes the tree according to the Tag type and the changed property
        /// name. It ends with SetChanges on the template found along the way, or null when none was
        /// set.
        /// </summary>
        public void OnNodeChanged(Object sender, AlfaDEventArgs e)
        {
            state.Clear();
            state.GridChanged = true;

            AlfaExplNode aNode = SelectedNode;
            // Group folders carry a string tag and have no editable object behind them.
            if (aNode == null || aNode.Tag is String)
                return;

            state.Node = aNode;
            Object aTag = aNode.Tag;
            AlfaExplNode aParent;
            AlfaWorkflowTemplate aTemplate = null;

            if (aTag is IIxviDexInfo)
                ((IIxviDexInfo)aTag).TechInfo.ChangeTechInfo();

            if (aNode.Tag is IDefAttributes)
            {
                IDefAttributes aDef = (IDefAttributes)aNode.Tag;
                // The node text is treated as the wanted name, so a mismatch triggers RenameObject
                // with that text.
                if (!aDef.Name.Equals(aNode.Text))
                    RenameObject(aDef, aNode.Text);
            }

            aParent = null;
            if (aTag is AlfaWorkflowTemplate)
            {
                aTemplate = (AlfaWorkflowTemplate)SelectedNode.Tag;
                aParent = aNode;
                // These three properties can change the label or the group folder a template
                // belongs under. Other properties take the branches below.
                if (e.Property.Name == "Name" || e.Property.Name == GROUP || e.Property.Name == "XmlDef")
                {
                    // An XmlDef edit can replace the name. If looking up the node's current text
                    // no longer returns this same template, the new name is run through
                    // GetWorkflowTemplateUniqueName so it cannot clash with another template.
                    if (e.Property.Name == "XmlDef" && ms.WorkflowManager.DesignTimeTemplates.FindByName(aParent.Text) != aTemplate)
                        aTemplate.Name = ms.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateUniqueName(aTemplate.Name);

                    // Outside the root manager only the label is refreshed. As root manager the
                    // whole tree is rebuilt, because a new Group means the node must move to
                    // another folder. The rebuild selects the template's new node again.
                    if (!bIsRootManager)
                    {
                        aNode.Text = aTemplate.Name;
                        state.TreeChanged = true;
                        state.Node = (AlfaExplNode)SelectedNode.Parent;
                    }
                    else
                    {
                        CreateWorkflowTemplateTree(aTemplate);
                        state.TreeChanged = true;
                        state.Node = root;
                    }
                    // After a rebuild this is the new node created for the template, scrolled into
                    // view.
                    if (SelectedNode != null)
                        SelectedNode.EnsureVisible();
                }
                else if (e.Property.Name == "State")
                {
                    // A state change only affects the icon, which SetNodeImage derives from the
                    // template.
                    SetNodeImage(aNode);
                }
                else if (e.Property.Name == "StepTemplates")
                {
                    // The step list changed, so all child nodes are dropped and recreated from
                    // StepTemplates, including the migration node.
                    aParent.Nodes.Clear();
                    CreateWorkflowTemplateSubnodes(aParent);
                    SelectedNode.EnsureVisible();
                }
            }
            else if (aTag is AlfaWorkflowStepTemplate)
            {
                // A step node's parent is always its template node.
                aParent = (AlfaExplNode)aNode.Parent;
                aTemplate = (AlfaWorkflowTemplate)aParent.Tag;
                if (e.Property.Name == "Name")
                {
                    String Name = aNode.Text;
                    // RescanStepName may adjust the requested name, so the node text is read back
                    // from the step afterwards instead of keeping what was typed.
                    aTemplate.RescanStepName((AlfaWorkflowStepTemplate)aTag, Name);
                    aNode.Text = ((AlfaWorkflowStepTemplate)aNode.Tag).Name;
                }
                else if (e.Property.Name.Contains("ActionsOn") || e.Property.Name.Equals("PreConditions") || e.Property.Name.Equals("PostConditions"))
                {
                    aNode.Nodes.Clear();
                    BuildStepNode(aNode);
                }
            }
            else if (aTag is AlfaWorkflowCheck)
            {
                // Three hops up: check → check-type folder → step → template.
                aTemplate = (AlfaWorkflowTemplate)aNode.Parent.Parent.Parent.Tag;
                AlfaWorkflowCheck aCheck = (AlfaWorkflowCheck)aNode.Tag;
                aNode.Text = aCheck.ToString();
            }
            else if (aTag is AlfaWorkflowStepAction)
            {
                aTemplate = (AlfaWorkflowTemplate)aNode.Parent.Parent.Parent.Tag;
                // Rebuilding refreshes the action's label and picture from its current Type.
                BuildStepActionNode(aNode);
            }
            else if (aTag is AlfaWorkflowEvent.Types)
            {
                aTemplate = (AlfaWorkflowTemplate)aNode.Parent.Parent.Parent.Tag;
                // The folder's parent is the step node. Its whole subtree is cleared and rebuilt
                // so every folder shows the current lists.
                AlfaExplNode aStepNode = (AlfaExplNode)aNode.Parent;
                aStepNode.Nodes.Clear();
                BuildStepNode(aStepNode);
            }
            else if (aTag is AlfaWorkflowCheck.Types)
            {
                aTemplate = (AlfaWorkflowTemplate)aNode.Parent.Parent.Parent.Tag;
                AlfaExplNode aStepNode = (AlfaExplNode)aNode.Parent;
                aStepNode.Nodes.Clear();
                BuildStepNode(aStepNode);
            }

            // A null aTemplate happens when no branch assigned it, and then only the base change
            // handling runs.
            SetChanges(aTemplate);
        }


        /// <summary>
        /// Serializes the selected content into an XML string in ms.ExpandManager.Clipboard, which
        /// CmPaste and CanCreatePasteEntry read. Root writes every design-time template, a group
        /// writes the templates of its child nodes, and any other IAlfaXmlSerializable tag writes
        /// itself. Any other tag yields just the empty wrapper element. On an exception the
        /// clipboard keeps its earlier value.
        /// </summary>
        internal void CmCopy(PresentationEvent ev)
        {
            state.Clear();
            String content = "";
            AlfaXmlWriter writer = null;
            StreamReader reader = null;

            try
            {
                AlfaExplNode aNode = SelectedNode;
                if (aNode == null)
                    return;

                MemoryStream output = null;
                output = new MemoryStream();
                // Written as UTF-8 and read back with UTF-8 below, so the text round-trips
                // unchanged.
                writer = new AlfaXmlWriter(output, Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement("AlfaWorkflowManager");

                if (aNode == root)
                {
                    for (int i = 0; i < ms.WorkflowManager.DesignTimeTemplates.Count; i++)
                        ms.WorkflowManager.DesignTimeTemplates[i].WriteXml(writer);
                }
                else if (GROUP.Equals(aNode.Tag))
                {
                    for (int i = 0; i < aNode.Nodes.Count; i++)
                        ((AlfaWorkflowTemplate)aNode.Nodes[i].Tag).WriteXml(writer);
                }
                else if (aNode.Tag is IAlfaXmlSerializable)
                    ((IAlfaXmlSerializable)aNode.Tag).WriteXml(writer);

                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Flushing first pushes buffered XML into the stream before it is rewound and
                // read.
                writer.Flush();

                // Rewinding is required: reading from the end position would return an empty
                // string.
                output.Position = 0;
                reader = new StreamReader(output, UTF8Encoding.UTF8);
                content = reader.ReadToEnd();
                ms.ExpandManager.Clipboard = content;
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
            finally
            {
                // Both are closed in finally, so they are released on failure too.
                if (writer != null)
                    writer.Close();
                if (reader != null)
                    reader.Close();
            }
        }


        /// <summary>
        /// Applies the clipboard XML to the selected node. At root each AlfaWorkflowTemplate
        /// element becomes a new template. On a template node a pasted template overwrites its
        /// content, or a migration element becomes its UpdateInfo. Step, check, step-action and
        /// event-folder nodes replace or add checks and actions. Each applied element marks the
        /// owning template changed and refreshes its subtree. Errors are wrapped in
        /// AlfaSolutionException before being reported.
        /// </summary>
        internal void CmPaste(PresentationEvent ev)
        {
            state.Clear();
            AlfaExplNode aNode = SelectedNode;

            if (aNode == null)
                return;

            string buffer = ms.ExpandManager.Clipboard;

            // Whitespace-only content counts as empty and produces an info message, not an error.
            if (string.IsNullOrWhiteSpace(buffer))
            {
                state.InfoMessage = Tr.Translate("Clipboard is empty");
                return;
            }

            MemoryStream input = null;

            try
            {
                // The initial capacity of 1024 bytes is only a starting size; the stream grows for
                // longer clipboard text.
                input = new MemoryStream(1024);
                StreamWriter writer = new StreamWriter(input, UTF8Encoding.UTF8);
                writer.Write(buffer);
                writer.Flush();

                input.Position = 0;
                // With XmlResolver set to null, external resources referenced by the clipboard
                // text are not resolved while reading.
                XmlTextReader reader = new XmlTextReader(input) { XmlResolver = null };

                if (aNode == root)
                {
                    // The reader is scanned to the end, so a buffer holding three templates adds
                    // all three, one after another.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaWorkflowTemplate")
                        {
                            AlfaWorkflowTemplate aTemplate = new AlfaWorkflowTemplate();
                            aTemplate.ReadXml(reader);

                            //Provide unique name inside the model
                            aTemplate.Name = ms.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateUniqueName(aTemplate.Name);

                            //Clear Active state
                            if (aTemplate.State == AlfaWorkflowTemplate.States.Active)
                                aTemplate.State = AlfaWorkflowTemplate.States.Plan;

                            // The template must be in the list before RescanTree, because the tree
                            // is rebuilt from that list. The rebuild then selects the new
                            // template, so after several pastes the last one ends up selected.
                            ms.WorkflowManager.DesignTimeTemplates.Add(aTemplate);
                            SetChanges(aTemplate);
                            RescanTree(aTemplate);
                            PrepareTreeUpdate(root, aTemplate);
                        }
                    }
                }
                else if (aNode.Tag is AlfaWorkflowTemplate)
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "AlfaWorkflowTemplate")
                            {
                                // The pasted data is read into a fresh object and then copied into
                                // the existing template, so the node Tag and list entry keep
                                // pointing at the same instance.
                                AlfaWorkflowTemplate aCopy = new AlfaWorkflowTemplate();
                                aCopy.ReadXml(reader);
                                AlfaWorkflowTemplate aTemplate = (AlfaWorkflowTemplate)aNode.Tag;
                                // Name and SystemTag are set on the source before copying, so the
                                // target keeps its own values after XmlSerializableUtils.Copy.
                                aCopy.Name = aTemplate.Name;
                                aCopy.TechInfo.SystemTag = aTemplate.TechInfo.SystemTag;
                                XmlSerializableUtils.Copy(aCopy, "AlfaWorkflowTemplate", aTemplate);

                                //Clear Active state
                                if (aTemplate.State == AlfaWorkflowTemplate.States.Active)
                                    aTemplate.State = AlfaWorkflowTemplate.States.Plan;

                                SetChanges(aTemplate);
                                // Children are cleared before rebuilding so the subtree does not
                                // grow duplicates.
                                if (aNode.Nodes != null)
                                    aNode.Nodes.Clear();
                                BuildWorkflowTemplateNode(aNode);
                                PrepareTreeUpdate(aNode, aTemplate);
                            }
                            else if (reader.Name == AlfaWorkflowTemplateUpdateInfo.XMLTAG)
                            {
                                AlfaWorkflowTemplate aTemplate = (AlfaWorkflowTemplate)aNode.Tag;
                                aTemplate.UpdateInfo = new AlfaWorkflowTemplateUpdateInfo();
                                aTemplate.UpdateInfo.ReadXml(reader);
                                // SourceTemplate is forced to this template's name whatever the
                                // pasted XML held, so the migration info always points at the
                                // template it is attached to.
                                aTemplate.UpdateInfo.SourceTemplate = aTemplate.Name;

                                SetChanges(aTemplate);
                                if (aNode.Nodes != null)
                                    aNode.Nodes.Clear();
                                BuildWorkflowTemplateNode(aNode);
                                PrepareTreeUpdate(aNode, aTemplate.UpdateInfo);
                            }
                        }
                    }
                }
                else if (aNode.Tag is AlfaWorkflowTemplateUpdateInfo)
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == AlfaWorkflowTemplateUpdateInfo.XMLTAG)
                        {
                            // With the migration node selected, the work moves to its parent
                            // template node, whose UpdateInfo is replaced.
                            aNode = (AlfaExplNode)aNode.Parent;
                            AlfaWorkflowTemplate aTemplate = (AlfaWorkflowTemplate)aNode.Tag;
                            aTemplate.UpdateInfo = new AlfaWorkflowTemplateUpdateInfo();
                            aTemplate.UpdateInfo.ReadXml(reader);
                            aTemplate.UpdateInfo.SourceTemplate = aTemplate.Name;

                            SetChanges(aTemplate);
                            if (aNode.Nodes != null)
                                aNode.Nodes.Clear();
                            BuildWorkflowTemplateNode(aNode);
                            PrepareTreeUpdate(aNode, aTemplate.UpdateInfo);
                        }
                    }
                }
                else if (aNode.Tag is AlfaWorkflowStepTemplate)
                {
                    while (reader.Read())
                    {
                        // A whole pasted step is matched by the element name AlfaWorkflowStep. Its
                        // content replaces the selected step while keeping that step's name.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaWorkflowStep")
                        {
                            AlfaWorkflowTemplate aParent = GetCurrentTemplate(aNode);
                            AlfaWorkflowStepTemplate aCopyStep = new AlfaWorkflowStepTemplate(aParent);
                            aCopyStep.ReadXml(reader);
                            AlfaWorkflowStepTemplate aWFStepTemplate = (AlfaWorkflowStepTemplate)aNode.Tag;
                            aCopyStep.Name = aWFStepTemplate.Name;
                            XmlSerializableUtils.Copy(aCopyStep, "AlfaWorkflowStep", aWFStepTemplate);
                            SetChanges(aParent);
                            AlfaExplNode aParentNode = (AlfaExplNode)aNode.Parent;
                            CreateStepNode(aParentNode, aWFStepTemplate);
                        }
                        // Pasted checks and actions are added to the selected step's lists rather
                        // than replacing anything.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaWorkflowCheck")
                        {
                            AlfaWorkflowCheck aCheck = new AlfaWorkflowCheck();
                            aCheck.ReadXml(reader);
                            ((AlfaWorkflowStepTemplate)aNode.Tag).Checks.Add(aCheck);
                            AlfaWorkflowTemplate aParent = GetCurrentTemplate(aNode);
                            SetChanges(aParent);
                            BuildStepNode(aNode);
                            PrepareTreeUpdate(aNode, aCheck);
                        }
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaWorkflowStepAction")
                        {
                            AlfaWorkflowStepAction aStepAction = new AlfaWorkflowStepAction();
                            aStepAction.ReadXml(reader);
                            ((AlfaWorkflowStepTemplate)aNode.Tag).Actions.Add(aStepAction);
                            AlfaWorkflowTemplate aParent = GetCurrentTemplate(aNode);
                            SetChanges(aParent);
                            BuildStepNode(aNode);
                            PrepareTreeUpdate(aNode, aStepAction);
                        }
                    }
                }
                else if (aNode.Tag is AlfaWorkflowCheck)
                {
                    while (reader.Read())
                    {
                        // The target check keeps its own Type. For example, a POST check pasted
                        // onto a PRE check copies all other fields but stays PRE, so it remains in
                        // its folder.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaWorkflowCheck")
                        {
                            AlfaWorkflowCheck aCopy = new AlfaWorkflowCheck();
                            aCopy.ReadXml(reader);
                            AlfaWorkflowCheck aCheck = (AlfaWorkflowCheck)aNode.Tag;
                            AlfaWorkflowCheck.Types aType = aCheck.Type;
                            XmlSerializableUtils.Copy(aCopy, "AlfaWorkflowCheck", aCheck);
                            aCheck.Type = aType;
                            AlfaWorkflowTemplate aParent = GetCurrentTemplate(aNode);
                            SetChanges(aParent);
                            BuildCheckNode(aNode);
                            PrepareTreeUpdate((AlfaExplNode)aNode.Parent, aCheck);
                        }
                    }
                }
                else if (aNode.Tag is AlfaWorkflowStepAction)
                {
                    while (reader.Read())
                    {
                        // Same rule for actions: EventType is saved and restored, so a pasted
                        // action stays in the event folder it was pasted onto.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaWorkflowStepAction")
                        {
                            AlfaWorkflowStepAction aCopy = new AlfaWorkflowStepAction();
                            aCopy.ReadXml(reader);
                            AlfaWorkflowStepAction aStepAction = (AlfaWorkflowStepAction)aNode.Tag;
                            AlfaWorkflowEvent.Types aType = aStepAction.EventType;
                            XmlSerializableUtils.Copy(aCopy, "AlfaWorkflowStepAction", aStepAction);
                            aStepAction.EventType = aType;
                            AlfaWorkflowTemplate aParent = GetCurrentTemplate(aNode);
                            SetChanges(aParent);
                            BuildStepActionNode(aNode);
                            PrepareTreeUpdate((AlfaExplNode)aNode.Parent, aStepAction);
                        }
                    }
                }
                else if (aNode.Tag is AlfaWorkflowEvent.Types)
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaWorkflowStepAction")
                        {
                            AlfaWorkflowStepAction aStepAction = new AlfaWorkflowStepAction();
                            aStepAction.ReadXml(reader);
                            // Pasting onto an event folder adopts that folder's event type,
                            // whatever the XML said.
                            aStepAction.EventType = (AlfaWorkflowEvent.Types)aNode.Tag;
                            ((AlfaWorkflowStepTemplate)aNode.Parent.Tag).Actions.Add(aStepAction);
                            AlfaWorkflowTemplate aParent = GetCurrentTemplate(aNode);
                            SetChanges(aParent);
                            CreateStepActionNode((AlfaExplNode)aNode.Parent, aStepAction);
                            PrepareTreeUpdate((AlfaExplNode)aNode.Parent, aStepAction);
                        }
                    }
                }
            }
            catch (Exception
                ex)
            {
                // Non-solution exceptions are wrapped so state.SetError always receives an
                // AlfaSolutionException here.
                if (!(ex is AlfaSolutionException))
                    ex = new AlfaSolutionException(ex);
                state.SetError(ex);
            }
            finally
            {
                // Only the memory stream is closed here; the StreamWriter and XmlTextReader around
                // it are left to garbage collection.
                if (input != null)
                    input.Close();
            }
        }


        /// <summary>
        /// Removes the selected object from its owner and its node from the tree. Migration info is
        /// cleared from its template, a step is removed through DeleteStepTemplate, a check leaves
        /// its step's or template's Checks list, and a step action leaves its step's Actions. Root,
        /// group and template nodes go through the workflow manager. Root and group delete only
        /// retired templates, while a template node is deleted whatever its state.
        /// </summary>
        internal void CmDelete(PresentationEvent ev)
        {
            state.Clear();

            try
            {
                AlfaExplNode aNode = SelectedNode;
                if (aNode == null)
                    return;

                if (aNode.Tag is AlfaWorkflowTemplateUpdateInfo)
                {
                    AlfaWorkflowTemplate aTemplate = GetCurrentTemplate(aNode);
                    aTemplate.UpdateInfo = null;
                    SetChanges(aTemplate);
                    AlfaExplNode aParent = (AlfaExplNode)aNode.Parent;
                    // The parent is selected before the node is removed, so the selection never
                    // points at a detached node.
                    SelectNode(aParent);
                    aNode.Remove();
                }
                else if (aNode.Tag is AlfaWorkflowStepTemplate)
                {
                    AlfaWorkflowStepTemplate aStep = (AlfaWorkflowStepTemplate)aNode.Tag;
                    AlfaWorkflowTemplate aTemplate = (aStep).WorkflowTemplate;
                    aTemplate.DeleteStepTemplate(aStep);
                    SetChanges(aTemplate);
                    AlfaExplNode aParent = (AlfaExplNode)aNode.Parent;
                    SelectNode(aParent);
                    aNode.Remove();
                }
                else if (aNode.Tag is AlfaWorkflowCheck)
                {
                    AlfaWorkflowTemplate aTemplate = null;
                    AlfaWorkflowCheck aCond = (AlfaWorkflowCheck)aNode.Tag;
                    // A check's grandparent is normally the step. Otherwise it is treated as a
                    // template holding template-level checks.
                    AlfaExplNode parent = (AlfaExplNode)aNode.Parent.Parent;
                    if (parent.Tag is AlfaWorkflowStepTemplate)
                    {
                        AlfaWorkflowStepTemplate aWFStepTemplate = (AlfaWorkflowStepTemplate)parent.Tag;
                        aTemplate = aWFStepTemplate.WorkflowTemplate;
                        aWFStepTemplate.Checks.Remove(aCond);
                    }
                    else
                    {
                        aTemplate = (AlfaWorkflowTemplate)parent.Tag;
                        aTemplate.Checks.Remove(aCond);
                    }
                    SetChanges(aTemplate);

                    parent = (AlfaExplNode)aNode.Parent;
                    SelectNode(parent);
                    aNode.Remove();
                }
                else if (aNode.Tag is AlfaWorkflowStepAction)
                {
                    AlfaWorkflowStepAction aStepAction = (AlfaWorkflowStepAction)aNode.Tag;
                    AlfaWorkflowStepTemplate aStep = (AlfaWorkflowStepTemplate)aNode.Parent.Parent.Tag;
                    AlfaWorkflowTemplate aTemplate = aStep.WorkflowTemplate;
                    aStep.Actions.Remove(aStepAction);
                    SetChanges(aTemplate);

                    AlfaExplNode parent = (AlfaExplNode)aNode.Parent;
                    SelectNode(parent);
                    aNode.Remove();
                }
                else
                {
                    AlfaWorkflowTemplateArray aTemplates = new AlfaWorkflowTemplateArray();
                    AlfaExplNode aSelected = null;
                    // At root only retired templates are collected, so Plan and Active templates
                    // survive.
                    if (aNode == root)
                    {
                        for (int i = 0; i < ms.WorkflowManager.DesignTimeTemplates.Count; i++)
                        {
                            if (ms.WorkflowManager.DesignTimeTemplates[i].IsRetired)
                                aTemplates.Add(ms.WorkflowManager.DesignTimeTemplates[i]);
                        }
                        aSelected = root;
                    }
                    else if (GROUP.Equals(aNode.Tag))
                    {
                        for (int i = 0; i < aNode.Nodes.Count; i++)
                        {
                            AlfaWorkflowTemplate aWFTemplate = (AlfaWorkflowTemplate)aNode.Nodes[i].Tag;
                            if (aWFTemplate.IsRetired)
                                aTemplates.Add(aWFTemplate);
                        }
                        aSelected = aNode;
                    }
                    else if (aNode.Tag is AlfaWorkflowTemplate)
                    {
                        aTemplates.Add(aNode.Tag as AlfaWorkflowTemplate);
                        aSelected = (AlfaExplNode)aNode.Parent;
                    }

                    // With nothing collected, for example a group holding no retired templates,
                    // nothing is removed and no message is set.
                    if (aTemplates.Count > 0)
                    {
                        for (int i = 0; i < aTemplates.Count; i++)
                        {
                            AlfaWorkflowTemplate aTemplate = aTemplates[i];
                            ms.WorkflowManager.RemoveObject(aTemplate);
                        }

                        AlfaExplNode parent = (AlfaExplNode)aNode.Parent;
                        aNode.Remove();
                        // A group left empty after its last template is deleted is removed as
                        // well, and root becomes the selection.
                        if (parent != root && parent.Nodes.Count == 0)
                        {
                            parent.Remove();
                            aSelected = root;
                        }
                        // Null is passed because several templates may have been removed, so there
                        // is no single owner to stamp.
                        SetChanges(null);
                        SelectNode(aSelected);
                    }
                }
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Build the workflow template tree. 
        /// If "aSelObj" param is given, the node of that object is selected.
        /// </summary>
        /// <param name="aSelObj"></param>
        public void RescanTree(Object aSelObj)
        {

            // Each call discards the previous tree by creating a new explorer root. Failures are
            // only written to the debug log, and the user sees no error.
            try
            {
                explorer.rootNode = new AlfaExplNode();
                root = (AlfaExplNode)explorer.rootNode.CreateNode(Tr.Translate("Workflow Templates"));
                root.HasMenu = true;
                // Menu building compares a node's Tag with wfManager to offer the file
                // merge/replace and translate-all entries only on this node.
                root.Tag = wfManager;
                // The same GROUP value serves as group folder tag and as picture name, so root
                // shows the folder icon.
                root.Picture = GROUP;
                root.IsExpanded = true;
                CreateWorkflowTemplateTree(aSelObj);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
        }

        #endregion

        /// <summary>
        /// Check the selected workflow definition
        /// </summary>
        public void CmValidate(PresentationEvent ev)
        {
            // The selection is cast to a template, so any other node ends in state.SetError. The
            // collected messages are joined with ToText into one info message.
            state.Clear();

            try
            {
                AlfaWorkflowTemplate aWFTemplate = (AlfaWorkflowTemplate)SelectedNode.Tag;
                AlfaStrArray aMessages = new AlfaStrArray();

                aWFTemplate.Validate(ms, aMessages);
                if (aMessages.Count == 0)
                    state.InfoMessage = Tr.Translate("No errors found");
                else
                    state.InfoMessage = aMessages.ToText();
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }

        private void CmTranslate(PresentationEvent ev)
        {
            try
            {
                // Only a template node works here; any other Tag fails the cast and is reported
                // through state.SetError.
                AlfaWorkflowTemplate aWFTemplate = (AlfaWorkflowTemplate)SelectedNode.Tag;
                // The only model effect here is SetChanges on the selected template, which stamps
                // its tech info and marks it Changed.
                SetChanges(aWFTemplate);
                state.InfoMessage = Tr.Translate("The translated strings available for the selected workflow template and its workflow steps, workflow step actions, and pre- and post-conditions have been updated.");
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }

        private void CmTranslateAll(PresentationEvent ev)
        {
            try
            {
                // Both manager updates run in this order and cover every template, whatever is
                // selected.
                wfManager.UpdateTranslation();
                wfManager.UpdateWorkflowTranslation();
                state.InfoMessage = Tr.Translate("The translated strings available for workflow templates, workflow steps, workflow step actions, and pre- and post-conditions have been updated for all workflow templates.");
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }


        /// <summary>
        /// Clears root and leaves it empty when no class named WorkflowBase exists. Otherwise it
        /// sorts the list and creates one folder per group containing that group's templates.
        /// Ungrouped templates follow directly under root after all folders. A template equal to
        /// aSelObj is selected and expanded; passing root itself selects the root node.
        /// </summary>
        private void CreateWorkflowTemplateTree(Object aSelObj)
        {
            root.ClearNodes();

            if (ms.FindClassByName("WorkflowBase") == null)
                return;

            // The WF template list is a member variable of the Torlafen Workflow Manager. Before it is enumerated, shall be sorted.
            ms.WorkflowManager.DesignTimeTemplates.Sort();

            // Each group scans the whole template list, so the cost grows as groups times
            // templates.
            AlfaStrArray aGroups = ms.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateGroups();
            for (int i = 0; i < aGroups.Count; i++)
            {
                AlfaExplNode aGroup = (AlfaExplNode)root.CreateNode(aGroups[i]);
                aGroup.Tag = GROUP;
                aGroup.Picture = GROUP;
                aGroup.HasMenu = true;

                for (int j = 0; j < ms.WorkflowManager.DesignTimeTemplates.Count; j++)
                {
                    if (ms.WorkflowManager.DesignTimeTemplates[j].Group == aGroups[i])
                        CreateWorkflowTemplateNode(aGroup, ms.WorkflowManager.DesignTimeTemplates[j], aSelObj);
                }
            }

            for (int j = 0; j < ms.WorkflowManager.DesignTimeTemplates.Count; j++)
            {
                // Only a Group equal to String.Empty counts as ungrouped here.
                if (ms.WorkflowManager.DesignTimeTemplates[j].Group == String.Empty)
                    CreateWorkflowTemplateNode(root, ms.WorkflowManager.DesignTimeTemplates[j], aSelObj);
            }

            // aSelObj is compared with the root node itself, not with a template, so callers pass
            // root to select it.
            if (aSelObj == root)
            {
                SelectedNode = root;
                SelectedNode.EnsureVisible();
            }
        }


        /// <summary>
        /// Places one template without rebuilding the tree. It looks for a root child tagged GROUP
        /// whose text equals the template's Group, and appends a new folder at the end of root if
        /// none matches. Ungrouped templates go directly under root.
        /// </summary>
        private void CreateWorkflowTemplateNode(AlfaWorkflowTemplate anObj, Object aSelObj)
        {
            AlfaExplNode aParent = null;
            if (anObj.Group != String.Empty)
            {
                for (int i = 0; i < root.Nodes.Count; i++)
                {
                    if (GROUP.Equals(root.Nodes[i].Tag) && anObj.Group.Equals(root.Nodes[i].Text))
                    {
                        aParent = root.Nodes[i];
                        break;
                    }
                }
                if (aParent == null)
                {
                    aParent = (AlfaExplNode)root.CreateNode(anObj.Group);
                    aParent.Tag = GROUP;
                    aParent.Picture = GROUP;
                    aParent.HasMenu = true;
                }
            }
            else
                aParent = root;

            CreateWorkflowTemplateNode(aParent, anObj, aSelObj);
        }


        public void CreateWorkflowTemplateNode(AlfaExplNode aParentNode, AlfaWorkflowTemplate anObj, Object aSelObj)
        {
            // The node label is the template Name at creation time; later renames need
            // OnNodeChanged to update it.
            AlfaExplNode aNode = (AlfaExplNode)aParentNode.CreateNode(anObj.Name);
            aNode.Tag = anObj;
            aNode.HasMenu = true;
            // Only the template equal to aSelObj is selected and expanded.
            if (anObj == aSelObj)
            {
                SelectNode(aNode);
                aNode.IsExpanded = true;
            }
            BuildWorkflowTemplateNode(aNode);
        }


        /// <summary>
        /// Icon first, then children. The subnode builder clears existing children, so this can be
        /// called again on a node that is already filled.
        /// </summary>
        private void BuildWorkflowTemplateNode(AlfaExplNode aWFNode)
        {
            SetNodeImage(aWFNode);
            CreateWorkflowTemplateSubnodes(aWFNode);
        }


        /// <summary>
        /// A template node gets a picture chosen from the template by ExpandUtils. Any other node
        /// recurses into its children, so calling it on root or a group refreshes every template
        /// icon below. Children of template nodes are never visited.
        /// </summary>
        private void SetNodeImage(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaWorkflowTemplate)
            {
                AlfaWorkflowTemplate aWFTemplate = (AlfaWorkflowTemplate)aNode.Tag;
                aNode.Picture = ExpandUtils.GetWorkflowTemplateExplNodePicture(aWFTemplate);
            }
            else
            {
                foreach (AlfaExplNode aSubNode in aNode.Nodes)
                {
                    SetNodeImage(aSubNode);
                }
            }
        }


        /// <summary>
        /// The migration node, when present, is created first and so sits at index 0.
        /// CmReadMigrationDef relies on that position. Step nodes follow in StepTemplates order.
        /// </summary>
        private void CreateWorkflowTemplateSubnodes(AlfaExplNode wfNode)
        {
            if (wfNode.Nodes != null)
                wfNode.Nodes.Clear();

            AlfaWorkflowTemplate aWFTemplate = (AlfaWorkflowTemplate)wfNode.Tag;
            if (aWFTemplate.UpdateInfo != null)
                CreateUpdateInfoNode(wfNode);
            for (int i = 0; i < aWFTemplate.StepTemplates.Count; i++)
                CreateStepNode(wfNode, aWFTemplate.StepTemplates[i]);
        }


        private AlfaExplNode CreateUpdateInfoNode(AlfaExplNode aParentNode)
        {
            // The parent must be a template node, since its Tag is cast and its UpdateInfo becomes
            // the new node's Tag.
            AlfaWorkflowTemplate aWFTemplate = (AlfaWorkflowTemplate)aParentNode.Tag;
            AlfaExplNode aNode = (AlfaExplNode)aParentNode.CreateNode("Migration Definition");
            aNode.Tag = aWFTemplate.UpdateInfo;
            aNode.HasMenu = true;
            return aNode;
        }


        /// <summary>
        /// Adds a step node at the end of the parent's children and fills it with the six fixed
        /// folders.
        /// </summary>
        private void CreateStepNode(AlfaExplNode aParentNode, AlfaWorkflowStepTemplate anObj)
        {
            AlfaExplNode aNode = (AlfaExplNode)aParentNode.CreateNode(anObj.Name);
            aNode.Tag = anObj;
            aNode.Picture = "Step";
            aNode.HasMenu = true;
            BuildStepNode(aNode);
        }


        /// <summary>
        /// Appends six folders in a fixed order: Pre-Conditions, Entered, Refused, Expired,
        /// Post-Conditions, Exited. The folder tags are enum values that SetPropertyGridObject, the
        /// menus and CmPaste switch on. Existing children are not removed, so callers clear the
        /// node first when rebuilding.
        /// </summary>
        private void BuildStepNode(AlfaExplNode aNode)
        {
            AlfaWorkflowStepTemplate aStep = (AlfaWorkflowStepTemplate)aNode.Tag;
            AlfaExplNode aSubNode;

            #region Pre processing conditions
            aSubNode = (AlfaExplNode)aNode.CreateNode(Tr.Translate("Pre-Conditions"));
            aSubNode.Tag = AlfaWorkflowCheck.Types.PRE;
            aSubNode.Picture = "Event";
            aSubNode.HasMenu = true;
            // Only checks whose Type is PRE go under this folder; POST checks are placed further
            // down.
            for (int i = 0; i < aStep.Checks.Count; i++)
            {
                if (aStep.Checks[i].Type == AlfaWorkflowCheck.Types.PRE)
                    CreateCheckNode(aSubNode, aStep.Checks[i]);
            }
            #endregion

            #region Action on entered step
            aSubNode = (AlfaExplNode)aNode.CreateNode(Tr.Translate("Action on Entered Step"));
            // The Tag is set before CreateStepActionsNode runs, because that method reads the
            // event type from the folder's Tag.
            aSubNode.Tag = AlfaWorkflowEvent.Types.StepEntered;
            aSubNode.HasMenu = true;
            CreateStepActionsNode(aSubNode, aStep);
            #endregion

            #region Action on refused step
            aSubNode = (AlfaExplNode)aNode.CreateNode(Tr.Translate("Action on Refused Step"));
            aSubNode.Tag = AlfaWorkflowEvent.Types.StepRefused;
            aSubNode.HasMenu = true;
            CreateStepActionsNode(aSubNode, aStep);
            #endregion

            #region Action on expired step
            aSubNode = (AlfaExplNode)aNode.CreateNode(Tr.Translate("Action on Expired Step"));
            aSubNode.Tag = AlfaWorkflowEvent.Types.StepExpired;
            aSubNode.HasMenu = true;
            CreateStepActionsNode(aSubNode, aStep);
            #endregion

            #region Post processing conditions
            aSubNode = (AlfaExplNode)aNode.CreateNode(Tr.Translate("Post-Conditions"));
            aSubNode.Tag = AlfaWorkflowCheck.Types.POST;
            aSubNode.HasMenu = true;
            aSubNode.Picture = "Event";
            for (int i = 0; i < aStep.Checks.Count; i++)
            {
                if (aStep.Checks[i].Type == AlfaWorkflowCheck.Types.POST)
                    CreateCheckNode(aSubNode, aStep.Checks[i]);
            }
            #endregion

            #region Action on exited step
            aSubNode = (AlfaExplNode)aNode.CreateNode(Tr.Translate("Action on Exited Step"));
            aSubNode.Tag = AlfaWorkflowEvent.Types.StepExited;
            aSubNode.HasMenu = true;
            CreateStepActionsNode(aSubNode, aStep);
            #endregion
        }


        private void CreateCheckNode(AlfaExplNode aParentNode, AlfaWorkflowCheck anObj)
        {
            // The label comes from the check's ToString, the same text OnNodeChanged uses after an
            // edit.
            String anName = anObj.ToString();
            AlfaExplNode aNode = (AlfaExplNode)aParentNode.CreateNode(anName);
            aNode.Tag = anObj;
            BuildCheckNode(aNode);
        }


        /// <summary>
        /// Sets only the picture and menu flag; the label is left as it is.
        /// </summary>
        private void BuildCheckNode(AlfaExplNode aNode)
        {
            aNode.Picture = "StepCondition";
            aNode.HasMenu = true;
        }


        /// <summary>
        /// Filters the step's actions by the folder's event type. A step with two StepEntered
        /// actions and one StepExited action therefore gets two nodes here for the Entered folder.
        /// </summary>
        private void CreateStepActionsNode(AlfaExplNode aParentNode, AlfaWorkflowStepTemplate aStep)
        {
            AlfaWorkflowEvent.Types aType = (AlfaWorkflowEvent.Types)aParentNode.Tag;
            aParentNode.Picture = GROUP;
            AlfaWorkflowStepActionArray aStepActions = aStep.Actions.FindByEvent(aType);
            for (int i = 0; i < aStepActions.Count; i++)
                CreateStepActionNode(aParentNode, aStepActions[i]);
        }


        private void CreateStepActionNode(AlfaExplNode aParentNode, AlfaWorkflowStepAction anObj)
        {
            // The label comes from ToString; BuildStepActionNode sets it again right after.
            String anName = anObj.ToString();
            AlfaExplNode aNode = (AlfaExplNode)aParentNode.CreateNode(anName);
            aNode.Tag = anObj;
            aNode.HasMenu = true;
            BuildStepActionNode(aNode);
        }


        /// <summary>
        /// Clears any children, refreshes the label and picks the picture from Type:
        /// TriggerWorkflow shows "StartWorkflow", Notification shows "Notify", every other type
        /// shows "StepAction".
        /// </summary>
        private void BuildStepActionNode(AlfaExplNode aNode)
        {
            if (aNode.Nodes != null)
                aNode.Nodes.Clear();

            AlfaWorkflowStepAction aStepAction = (AlfaWorkflowStepAction)aNode.Tag;
            aNode.Text = aStepAction.ToString();
            switch (aStepAction.Type)
            {
                case AlfaWorkflowStepAction.Types.TriggerWorkflow:
                    aNode.Picture = "StartWorkflow";
                    break;
                case AlfaWorkflowStepAction.Types.Notification:
                    aNode.Picture = "Notify";
                    break;
                default:
                    aNode.Picture = "StepAction";
                    break;
            }
        }


        private void RemoveEmptyGroups()
        {
            if (root == null)
                return;
            // The loop runs from the last index down so removing a node does not shift the nodes
            // still to visit. With [G1 empty, G2 empty], both go.
            for (int i = root.Nodes.Count - 1; i >= 0; i--)
            {
                AlfaExplNode aNode = root.Nodes[i];
                // Only group folders directly under root are checked; template nodes at root level
                // are left alone.
                if (GROUP.Equals(aNode.Tag))
                {
                    if (aNode.Nodes == null || aNode.Nodes.Count == 0)
                        aNode.Remove();
                }
            }

        }

        #region Commands
        #region Create
        /// <summary>
        /// Creates a template named from the prefix "Workflow", made unique, and adds it to the
        /// list. If a group folder is selected the template joins that group. The node is then
        /// placed in its folder and selected. Root's Tag is not a string, so a template created
        /// from root stays ungrouped.
        /// </summary>
        protected void CmCreateWorkflowTemplate(PresentationEvent ev)
        {
            AlfaExplNode aNode = SelectedNode;
            try
            {
                AlfaWorkflowTemplate wfTemplate = CreateWorkflowTemplate("Workflow");
                if (aNode.Tag is String && GROUP.Equals(aNode.Tag))
                    wfTemplate.Group = aNode.Text;
                CreateWorkflowTemplateNode(wfTemplate, wfTemplate);
                PrepareTreeUpdate(aNode, wfTemplate);
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }


        /// <summary>
        /// Clones the selected template through XML copy and names the clone from the original name
        /// plus "_Copy", made unique. For "Order" the clone is based on "Order_Copy". The clone is
        /// added to the list and gets a selected node. A non-template selection fails the cast and
        /// is reported through state.SetError.
        /// </summary>
        private void CmCreateTemplateAsCopy(PresentationEvent ev)
        {
            state.Clear();

            try
            {
                AlfaExplNode aNode = SelectedNode;

                AlfaWorkflowTemplate aTemplate = (AlfaWorkflowTemplate)aNode.Tag;
                AlfaWorkflowTemplate aCopy = new AlfaWorkflowTemplate();
                XmlSerializableUtils.Copy(aTemplate, "AlfaWorkflowTemplate", aCopy);
                aCopy.Name = ms.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateUniqueName(aCopy.Name + "_Copy");
                SetChanges(aCopy);

                //Append it directly to the model
                ms.WorkflowManager.DesignTimeTemplates.Add(aCopy);
                CreateWorkflowTemplateNode(aCopy, aCopy);

                // Outside the root manager the copy is also recorded in a parent Survey, when the
                // selected node's parent carries one.
                if (!bIsRootManager)
                {
                    //Add it to the parent tag
                    if (aNode.Parent != null && aNode.Parent.Tag is Survey)
                    {
                        Survey aParent = (Survey)aNode.Parent.Tag;
                        aParent.WorkflowTemplates.Add(aCopy);
                        aNode.Parent.Tag = aParent;
                        state.Node = SelectedNode;
                    }
                }
                else
                    //and update the tree
                    PrepareTreeUpdate(root, aCopy);
            }
            catch (Exception
                   ex)
            {
                state.SetError(ex);
            }
        }


        /// <summary>
        /// Returns a template already added to DesignTimeTemplates and stamped by SetChanges. In
        /// design-light mode it is made Private. The caller must still create its tree node.
        /// </summary>
        internal AlfaWorkflowTemplate CreateWorkflowTemplate(String aNamePrefix)
        {
            AlfaWorkflowTemplate aWFTemplate = new AlfaWorkflowTemplate();
            aWFTemplate.Name = ms.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateUniqueName(aNamePrefix);
            if (IsDesignLightMode)
                aWFTemplate.Accessibility = AlfaAccessibility.Private;
            // SetChanges runs before Add; with an empty Reference the tech info is stamped as
            // created rather than changed.
            SetChanges(aWFTemplate);

            ms.WorkflowManager.DesignTimeTemplates.Add(aWFTemplate);
            return aWFTemplate;
        }


        /// <summary>
        /// Create new workflow step template definition
        /// </summary>
        protected void CmCreateStep(PresentationEvent ev)
        {
            try
            {
                // The selection must be a template node; the new step comes from the template's
                // CreateNewStep and its node is appended under that template.
                AlfaExplNode aNode = SelectedNode;
                AlfaWorkflowTemplate aWFTemplate = (AlfaWorkflowTemplate)aNode.Tag;
                AlfaWorkflowStepTemplate aStepTemplate = aWFTemplate.CreateNewStep();
                SetChanges(aWFTemplate);
                CreateStepNode(aNode, aStepTemplate);
                PrepareTreeUpdate(aNode, aStepTemplate);
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }


        /// <summary>
        /// Create new workflow step template checking definition
        /// </summary>
        protected void CmCreateCondition(PresentationEvent ev)
        {
            try
            {
                // The selection must be a check-type folder: its Tag supplies the check type, and
                // its parent owns the new check.
                AlfaExplNode aNode = SelectedNode;
                AlfaWorkflowCheck aCheck = new AlfaWorkflowCheck();
                aCheck.Type = (AlfaWorkflowCheck.Types)aNode.Tag;
                AlfaWorkflowTemplate aTemplate = null;
                AlfaExplNode parent = (AlfaExplNode)aNode.Parent;
                // A step parent receives the check in its own list. Otherwise the parent is taken
                // as a template and the check joins the template-level Checks.
                if (parent.Tag is AlfaWorkflowStepTemplate)
                {
                    AlfaWorkflowStepTemplate aStep = (AlfaWorkflowStepTemplate)aNode.Parent.Tag;
                    aStep.Checks.Add(aCheck);
                    aTemplate = aStep.WorkflowTemplate;
                }
                else
                {
                    aTemplate = (AlfaWorkflowTemplate)parent.Tag;
                    aTemplate.Checks.Add(aCheck);
                }
                SetChanges(aTemplate);
                CreateCheckNode(aNode, aCheck);
                PrepareTreeUpdate(aNode, aCheck);
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Create new workflow step action
        /// </summary>
        protected void CmCreateStepAction(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode aNode = SelectedNode;

                // The event folder's Tag becomes the action's EventType, and its parent step
                // receives the action.
                AlfaWorkflowEvent.Types aType = (AlfaWorkflowEvent.Types)aNode.Tag;
                AlfaWorkflowStepTemplate aStep = (AlfaWorkflowStepTemplate)aNode.Parent.Tag;
                AlfaWorkflowStepAction aStepAction = new AlfaWorkflowStepAction();
                aStepAction.EventType = aType;
                // New actions start with Type None, which BuildStepActionNode shows with the plain
                // "StepAction" picture.
                aStepAction.Type = AlfaWorkflowStepAction.Types.None;
                aStep.Actions.Add(aStepAction);

                SetChanges(aStep.WorkflowTemplate);
                CreateStepActionNode(aNode, aStepAction);

                PrepareTreeUpdate(aNode, aStepAction);

            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }
        #endregion


        /// <summary>
        /// Writes the selected content to a new XML file in the temporary folder and puts its path
        /// in ev.Result. The name comes from the node text plus a time stamp, made a valid file
        /// name, and the file is registered in TmpFiles. The XML has the same AlfaWorkflowManager
        /// wrapper as CmCopy. Event and check-type folders write only the empty wrapper.
        /// </summary>
        private void CmSaveAs(PresentationEvent ev)
        {
            state.Clear();
            AlfaXmlWriter writer = null;

            try
            {
                AlfaExplNode aNode = SelectedNode;
                String aFileName = Utils.CreateFileNameWithTime(aNode.Text, "xml");
                aFileName = Utils.ToValidFileName(aFileName);
                aFileName = System.IO.Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, aFileName);
                TmpFiles.Add(aFileName);
                // The path is set before writing starts, so ev.Result holds it even when writing
                // fails.
                ev.Result = aFileName;
                writer = new AlfaXmlWriter(aFileName, Encoding.UTF8);
                writer.WriteStartDocument();
                String aComment = DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
                writer.WriteStartElement("AlfaWorkflowManager");

                if (aNode == root)
                {
                    for (int i = 0; i < ms.WorkflowManager.DesignTimeTemplates.Count; i++)
                        ms.WorkflowManager.DesignTimeTemplates[i].WriteXml(writer);
                }
                else if (GROUP.Equals(aNode.Tag))
                {
                    for (int i = 0; i < aNode.Nodes.Count; i++)
                        ((AlfaWorkflowTemplate)aNode.Nodes[i].Tag).WriteXml(writer);
                }
                else if (aNode.Tag is AlfaWorkflowTemplate)
                    ((AlfaWorkflowTemplate)aNode.Tag).WriteXml(writer);
                else if (aNode.Tag is AlfaWorkflowTemplateUpdateInfo)
                    ((AlfaWorkflowTemplateUpdateInfo)aNode.Tag).WriteXml(writer);
                else if (aNode.Tag is AlfaWorkflowStepTemplate)
                    ((AlfaWorkflowStepTemplate)aNode.Tag).WriteXml(writer);
                else if (aNode.Tag is AlfaWorkflowCheck)
                    ((AlfaWorkflowCheck)aNode.Tag).WriteXml(writer);
                else if (aNode.Tag is AlfaWorkflowStepAction)
                    ((AlfaWorkflowStepAction)aNode.Tag).WriteXml(writer);

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            catch (Exception
                ex)
            {
                // As in CmPaste, errors are wrapped into AlfaSolutionException before being
                // reported.
                if (!(ex is AlfaSolutionException))
                    ex = new AlfaSolutionException(ex);
                state.SetError(ex);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }


        public void CmReadFromFile(PresentationEvent ev, Stream stream)
        {
            // True means the file's templates replace existing content; CmMergeFromFile passes
            // false to merge instead.
            MergeFromFile(ev, stream, true);
        }


        public void CmMergeFromFile(PresentationEvent ev, Stream stream)
        {
            MergeFromFile(ev, stream, false);
        }


        /// <summary>
        /// The stream first passes through CheckXmlDtdProcessing, then every AlfaWorkflowTemplate
        /// element is read. The set is handed to MergeContent with the replace flag and the
        /// design-mode flag, and the tree is rebuilt with nothing selected. There is no catch here,
        /// so errors, including an empty file, reach the caller.
        /// </summary>
        private void MergeFromFile(PresentationEvent ev, Stream stream, bool bReplace)
        {
            stream = AlfaMetaModel.CheckXmlDtdProcessing(stream);

            AlfaWorkflowTemplateArray aWorkflowTemplates = new AlfaWorkflowTemplateArray();
            XmlReader reader = null;
            try
            {
                reader = new XmlTextReader(new StreamReader(stream, Encoding.UTF8)) { XmlResolver = null };

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaWorkflowTemplate")
                    {
                        AlfaWorkflowTemplate wfTemplate = new AlfaWorkflowTemplate();
                        wfTemplate.ReadXml(reader);
                        aWorkflowTemplates.Add(wfTemplate);
                    }
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            // A file with no template elements throws before MergeContent runs, so the model stays
            // untouched.
            if (aWorkflowTemplates.Count == 0)
                throw new Exception(Tr.Translate("No workflow templates have been found."));

            ms.WorkflowManager.MergeContent(aWorkflowTemplates, bReplace, IsDesignMode, null);
            SetChanges(null);

            CreateWorkflowTemplateTree(null);
        }


        /// <summary>
        /// Only refreshes the template subtree; the editor itself was prepared in PreprocessEvent.
        /// With the migration node selected, nothing happens here.
        /// </summary>
        public void CmOpenMigrationDef(PresentationEvent ev)
        {
            if (SelectedNode.Tag is AlfaWorkflowTemplate)
            {
                BuildWorkflowTemplateNode(SelectedNode);
                PrepareTreeUpdate(SelectedNode, SelectedNode.Tag);
            }
        }


        /// <summary>
        /// Reads migration info from an uploaded XML stream and attaches it to the selected
        /// template. If the file holds several migration elements, the last one read wins. The
        /// file's SourceTemplate must equal the template name exactly, or an error is reported and
        /// nothing changes.
        /// </summary>
        public void CmReadMigrationDef(PresentationEvent ev, Stream stream)
        {
            try
            {
                AlfaWorkflowTemplateUpdateInfo aUpdateInfo = null;

                XmlReader reader = null;
                try
                {
                    reader = new XmlTextReader(new StreamReader(stream, Encoding.UTF8)) { XmlResolver = null };

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == AlfaWorkflowTemplateUpdateInfo.XMLTAG)
                        {
                            aUpdateInfo = new AlfaWorkflowTemplateUpdateInfo();
                            aUpdateInfo.ReadXml(reader);
                        }
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }

                if (aUpdateInfo == null)
                    throw new Exception(Tr.Translate("The XML file you have selected is not a valid migration definition. Please contact your system administrator for further instructions."));

                AlfaWorkflowTemplate aSelTemplate = (AlfaWorkflowTemplate)SelectedNode.Tag;

                // Captured before the assignment below, so the message can tell a first read from
                // a replacement.
                bool isNew = aSelTemplate.UpdateInfo == null;

                if (aUpdateInfo.SourceTemplate != aSelTemplate.Name)
                    throw new Exception(Tr.Translate("The name of the selected workflow template is not equal to the name defined in the XML file."));

                aSelTemplate.UpdateInfo = aUpdateInfo;
                SetChanges(aSelTemplate);

                // Any old migration node can only be at index 0, since
                // CreateWorkflowTemplateSubnodes creates it first.
                if (SelectedNode.Nodes != null && SelectedNode.Nodes.Count > 0 && SelectedNode.Nodes[0].Tag is AlfaWorkflowTemplateUpdateInfo)
                    SelectedNode.Nodes[0].Remove();

                BuildWorkflowTemplateNode(SelectedNode);

                PrepareTreeUpdate(SelectedNode, aSelTemplate);
                if (isNew)
                    state.InfoMessage = Tr.Translate("The migration definition has been successfully read.");
                else
                    state.InfoMessage = Tr.Translate("The migration definition has been successfully updated.");
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }


        /// <summary>
        /// Works in two passes over the templates from GetTemplates. The first pass checks every
        /// start base class and aborts before any activation if a found class lacks an ID or Name
        /// global property. The second pass activates each non-active template together with the
        /// templates it uses and refreshes its icon. Private templates are skipped in design-light
        /// mode.
        /// </summary>
        private void CmSetStateToActive(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode aNode = null;

                AlfaWorkflowTemplateArray aTemplates = GetTemplates();

                AlfaStrArray activeWorkflowtemplates = new AlfaStrArray();

                //Make sure the base class is valid
                foreach (AlfaWorkflowTemplate aWFTemplate in aTemplates)
                {
                    AlfaClass cl = ms.FindClassByName(aWFTemplate.StartBaseClass);
                    bool bHasName = false;
                    bool bHasID = false;

                    // A start base class that cannot be found passes this check; only found
                    // classes are inspected.
                    if (cl != null)
                    {
                        AlfaStrArray clProperties = cl.GetGlobalPropertiesNames();

                        bHasID = clProperties.Contains("ID");
                        bHasName = clProperties.Contains("Name");
                        if (!bHasID || !bHasName)
                        {
                            state.Clear();
                            String message = String.Format(Tr.Translate("Only classes providing an ID and Name property may be used as the start base class of a workflow template. Please change your workflow template definition '{0}' before proceeding."),
                                Tr.TranslateMM(aWFTemplate.Caption));
                            state.Error = message;
                            return;
                        }
                    }
                }


                foreach (AlfaWorkflowTemplate aWFTemplate in aTemplates)
                {
                    if (aWFTemplate.IsPrivate() && IsDesignLightMode)
                        continue;

                    if (!aWFTemplate.IsActive)
                    {
                        // One list is shared across the loop, so templates already activated as
                        // dependencies are visible to later calls.
                        ms.WorkflowManager.ActivateWorkflowTemplateWithUsedTemplates(aWFTemplate, activeWorkflowtemplates);
                    }
                    aNode = FindNodeByTag(aWFTemplate);
                    if (aNode != null)
                        SetNodeImage(aNode);
                }

                // Change tracking is saved once after the loop, not once per template.
                AlfaMMChangesTracker.SaveMMChangesTracking();

                PrepareTreeUpdate(root, SelectedNode.Tag);
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }


        private void CmSetStateToPlan(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode aNode = null;

                AlfaWorkflowTemplateArray aTemplates = GetTemplates();
                foreach (AlfaWorkflowTemplate aWFTemplate in aTemplates)
                {
                    if (aWFTemplate.IsPrivate() && IsDesignLightMode)
                        continue;

                    // The manager call uses the template's Reference, and the in-memory State is
                    // then set to match, so the icon below reflects Plan.
                    AlfaWorkflowManager.SetStateToPlan(ms, aWFTemplate.Reference);
                    aWFTemplate.State = AlfaWorkflowTemplate.States.Plan;

                    aNode = FindNodeByTag(aWFTemplate);
                    if (aNode != null)
                        SetNodeImage(aNode);
                }

                AlfaMMChangesTracker.SaveMMChangesTracking();

                PrepareTreeUpdate(root, SelectedNode.Tag);
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }


        private void CmSetStateToRetired(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode aNode = null;

                AlfaWorkflowTemplateArray aTemplates = GetTemplates();
                foreach (AlfaWorkflowTemplate aWFTemplate in aTemplates)
                {
                    if (aWFTemplate.IsPrivate() && IsDesignLightMode)
                        continue;

                    // Same pattern as Plan: manager call by Reference, local State updated, icon
                    // refreshed; private templates are skipped in design-light mode.
                    AlfaWorkflowManager.SetStateToRetired(ms, aWFTemplate.Reference);
                    aWFTemplate.State = AlfaWorkflowTemplate.States.Retired;

                    aNode = FindNodeByTag(aWFTemplate);
                    if (aNode != null)
                        SetNodeImage(aNode);
                }

                AlfaMMChangesTracker.SaveMMChangesTracking();

                PrepareTreeUpdate(root, SelectedNode.Tag);
            }
            catch (Exception
                ex)
            {
                state.SetError(ex);
            }
        }


        private void CeCustomizeEnabler(WebDesignerMenuItem entry)
        {
            // The entry is enabled only for a saved template (not Changed, non-empty Reference) in
            // Plan state, whose step has a View and is of type Report, Start or Navigate.
            AlfaWorkflowStepTemplate aWfStep = SelectedNode.Tag as AlfaWorkflowStepTemplate;
            entry.Enabled = aWfStep.WorkflowTemplate != null && !aWfStep.WorkflowTemplate.Changed && !aWfStep.WorkflowTemplate.Reference.IsEmpty
                            && aWfStep.WorkflowTemplate.IsPlan && aWfStep.View != String.Empty
                            && (aWfStep.Type == AlfaWorkflowStepTemplate.Types.Report || aWfStep.Type == AlfaWorkflowStepTemplate.Types.Start || aWfStep.Type == AlfaWorkflowStepTemplate.Types.Navigate || aWfStep.Type == AlfaWorkflowStepTemplate.Types.Navigate);
        }

        /// <summary>
        /// Returns the selected template alone, or for root or a group its template children plus
        /// templates one level inside child group folders. Deeper levels are not searched.
        /// </summary>
        private AlfaWorkflowTemplateArray GetTemplates()
        {
            AlfaWorkflowTemplateArray aTemplates = new AlfaWorkflowTemplateArray();
            if (SelectedNode.Tag is AlfaWorkflowTemplate)
                aTemplates.Add(SelectedNode.Tag as AlfaWorkflowTemplate);
            else
                foreach (AlfaExplNode aSubNode in SelectedNode.Nodes)
                {
                    if (aSubNode.Tag is AlfaWorkflowTemplate)
                        aTemplates.Add(aSubNode.Tag as AlfaWorkflowTemplate);
                    else if (GROUP.Equals(aSubNode.Tag))
                        foreach (AlfaExplNode aSubTemplate in aSubNode.Nodes)
                        {
                            if (aSubTemplate.Tag is AlfaWorkflowTemplate)
                                aTemplates.Add(aSubTemplate.Tag as AlfaWorkflowTemplate);
                        }
                }

            return aTemplates;
        }

        #region Utilities
        /// <summary>
        /// Depth-first, pre-order search starting at root's children, so root itself is never
        /// returned.
        /// </summary>
        private AlfaExplNode FindNodeByTag(Object aTag)
        {
            return FindNodeByTag(root.Nodes, aTag);
        }


        private AlfaExplNode FindNodeByTag(AlfaExplNodeArray nodes, Object aTag)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                AlfaExplNode aNode = nodes[i];
                // Comparing two object references with == tests identity; an enum tag is boxed
                // separately each time, so a folder tag would never match.
                if (aNode.Tag == aTag)
                    return aNode;

                if (aNode.Nodes != null && aNode.Nodes.Count != 0)
                {
                    AlfaExplNode aResult = FindNodeByTag(aNode.Nodes, aTag);
                    if (aResult != null)
                        return aResult;
                }
            }

            return null;
        }
        #endregion


        #endregion

        #region Private methods

        /// <summary>
        /// Climbs parents until a template node is found. Root, group folders or a node above the
        /// template give null.
        /// </summary>
        private AlfaExplNode GetCurrentTemplateNode(AlfaExplNode aNode)
        {
            while (!(aNode.Tag is AlfaWorkflowTemplate))
            {
                if (aNode.Parent == null)
                    return null;

                aNode = (AlfaExplNode)aNode.Parent;
            }
            return aNode;
        }

        private AlfaWorkflowTemplate GetCurrentTemplate(AlfaExplNode aNode)
        {
            AlfaExplNode aConfigNode = GetCurrentTemplateNode(aNode);
            if (aConfigNode != null)
                return (AlfaWorkflowTemplate)aConfigNode.Tag;

            return null;
        }
        #endregion


        /// <summary>
        /// Fill tree node menu
        /// </summary>
        public void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            // Entries follow a fixed order: object-specific items, then Cut, Copy, Paste and
            // Delete as their checks allow, then the navigation menu.
            if (aNode == null)
                return;

            // Fill object menu
            FillObjectContextMenu(aMenu, aNode);

            if (CanCreateCutEntry(aNode))
                aMenu.CreateCutItem();

            if (CanCreateCopyEntry(aNode))
                aMenu.CreateCopyItem();

            if (CanCreatePasteEntry(aNode))
                aMenu.CreatePasteItem();


            if (CanCreateDeleteEntry(aNode))
                aMenu.CreateDeleteItem();

            aMenu.CreateNavigationMenu();
        }

        public bool CanCreateDeleteEntry(AlfaExplNode aNode)
        {
            // Root and group folders have no template above them, so Delete is never offered for
            // them here.
            AlfaWorkflowTemplate aTemplate = GetCurrentTemplate(aNode);
            if (aTemplate == null)
                return false;

            // Event and check-type folders are fixed parts of a step and cannot be deleted.
            if (aNode.Tag is AlfaWorkflowEvent.Types || aNode.Tag is AlfaWorkflowCheck.Types)
                return false;

            if (IsDesignLightMode && !aTemplate.IsPublic)
                return false;

            // A template can be deleted in Plan or Retired state, or when its Reference is empty;
            // children of a template only while it is in Plan.
            if (aNode.Tag is AlfaWorkflowTemplate)
                return aTemplate.IsPlan || aTemplate.IsRetired || aTemplate.Reference.IsEmpty;

            return aTemplate.IsPlan;
        }

        public bool CanCreateCutEntry(AlfaExplNode aNode)
        {
            // Cut follows exactly the same rule as Delete.
            return CanCreateDeleteEntry(aNode);
        }

        public bool CanCreateCopyEntry(AlfaExplNode aNode)
        {
            return true;
        }

        public bool CanCreatePasteEntry(AlfaExplNode aNode)
        {
            if (string.IsNullOrWhiteSpace(ModelSource.ExpandManager.Clipboard))
                return false;

            AlfaWorkflowTemplate aTemplate = GetCurrentTemplate(aNode);
            // Paste is offered outside any template (root or group) or inside a template in Plan
            // state.
            return aTemplate == null || aTemplate.IsPlan;
        }

        internal bool CanChangeState()
        {
            // In design-light mode non-template selections pass. A template also needs to be
            // non-private and to match the license workspace check. Outside design-light mode
            // every selection passes.
            if (IsDesignLightMode)
                return (!(SelectedNode.Tag is AlfaWorkflowTemplate)
                        || (!(SelectedNode.Tag as AlfaWorkflowTemplate).IsPrivate()
                            && ms.LicenseManager.IsMatchWorkspaces_Design(SelectedNode.Tag as QuanoLix.IIxviDexInfo)));
            return true;
        }

        public void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            // Root and group folders get create and bulk state entries. File merge/replace and
            // translate-all appear only on root, recognised by its wfManager tag.
            if (aNode == root || GROUP.Equals(aNode.Tag))
            {
                aMenu.AddItem(Tr.Translate("Create New Workflow Template"), "CmCreateWorkflowTemplate");
                aMenu.AddSeparator();
                if (aNode.Tag == wfManager)
                {
                    aMenu.AddItem(Tr.Translate("Merge from File..."), "CmMergeFromFile");
                    aMenu.AddItem(Tr.Translate("Replace from File..."), "CmReadFromFile");
                    aMenu.AddItem(Tr.Translate("Translate All..."), "CmTranslateAll");
                    aMenu.AddSeparator();
                }

                aMenu.AddItem(Tr.Translate("Set Workflow State to 'Plan'"), "CmSetStateToPlan");
                aMenu.AddItem(Tr.Translate("Set Workflow State to 'Active'"), "CmSetStateToActive");
                aMenu.AddItem(Tr.Translate("Set Workflow State to 'Retired'"), "CmSetStateToRetired");
                aMenu.AddSeparator();
            }


            // Every node, folders included, gets Save As.
            aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
            aMenu.AddSeparator();

            if (aNode.Tag is AlfaWorkflowTemplate)
            {
                AlfaWorkflowTemplate wfTemplate = (AlfaWorkflowTemplate)aNode.Tag;

                aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");

                if (CanChangeState())
                {
                    // Only the two states other than the current one are listed; an Active
                    // template gets Plan and Retired.
                    if (wfTemplate.State != AlfaWorkflowTemplate.States.Plan)
                        aMenu.AddItem(Tr.Translate("Set Workflow State to 'Plan'"), "CmSetStateToPlan");

                    if (wfTemplate.State != AlfaWorkflowTemplate.States.Active)
                        aMenu.AddItem(Tr.Translate("Set Workflow State to 'Active'"), "CmSetStateToActive");

                    if (wfTemplate.State != AlfaWorkflowTemplate.States.Retired)
                        aMenu.AddItem(Tr.Translate("Set Workflow State to 'Retired'"), "CmSetStateToRetired");
                    aMenu.AddSeparator();
                }

                // Editing entries (new step, validate, translation, diagram, copy) exist only
                // while the template is in Plan state.
                if (wfTemplate.IsPlan)
                {
                    aMenu.AddItem(Tr.Translate("Add New Workflow Step"), "CmCreateStep");
                    aMenu.AddSeparator();

                    aMenu.AddItem(Tr.Translate("Validate"), "CmValidate");
                    aMenu.AddSeparator();

                    if (!ms.ExpandManager.Changed)
                        aMenu.AddItem(Tr.Translate("Update Translation"), "CmTranslate");

                    aMenu.AddItem(Tr.Translate("Open Diagram..."), "CmOpenDiagram");

                    if (bEnableCreateAsCopy)
                        aMenu.AddItem(Tr.Translate("Create New Workflow Template as Copy"), "CmCreateTemplateAsCopy");
                    aMenu.AddSeparator();
                }

                if (bEnableMigration && !ms.ExpandManager.Changed)
                {
                    // Create is offered only when no migration info exists yet; Read is always
                    // offered so the info can be replaced.
                    if (wfTemplate.UpdateInfo == null)
                        aMenu.AddItem(Tr.Translate("Create Migration Definition"), "CmOpenMigrationDef");
                    aMenu.AddItem(Tr.Translate("Read Migration Definition"), "CmReadMigrationDef");
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Tag is AlfaWorkflowTemplateUpdateInfo)
            {
                if (!ms.ExpandManager.Changed)
                    aMenu.AddItem(Tr.Translate("Open Migration Definition"), "CmOpenMigrationDef");
            }
            else if (aNode.Tag is AlfaWorkflowStepTemplate)
            {
                WebDesignerMenuItem entry = aMenu.AddItem(Tr.Translate("Configure View..."), "CmCustomizeView");
                CeCustomizeEnabler(entry);
            }
            else if (aNode.Tag is AlfaWorkflowEvent.Types)
            {
                AlfaWorkflowTemplate aWFTemplate = GetCurrentTemplate(aNode);
                AlfaWorkflowEvent.Types aEventType = (AlfaWorkflowEvent.Types)aNode.Tag;
                // Creating actions is offered only in Plan state, but the separator is added
                // either way.
                if (aWFTemplate.IsPlan)
                {
                    if (aEventType == AlfaWorkflowEvent.Types.StepEntered)
                        aMenu.AddItem(Tr.Translate("New Action on Entered Step"), "CmCreateStepAction");
                    else if (aEventType == AlfaWorkflowEvent.Types.StepRefused)
                        aMenu.AddItem(Tr.Translate("New Action on Refused Step"), "CmCreateStepAction");
                    else if (aEventType == AlfaWorkflowEvent.Types.StepExpired)
                        aMenu.AddItem(Tr.Translate("New Action on Expired Step"), "CmCreateStepAction");
                    else if (aEventType == AlfaWorkflowEvent.Types.StepExited)
                        aMenu.AddItem(Tr.Translate("New Action on Exited Step"), "CmCreateStepAction");
                    else
                        aMenu.AddItem(Tr.Translate("Add New Step Action"), "CmCreateStepAction");
                }
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is AlfaWorkflowCheck.Types)
            {
                AlfaWorkflowTemplate aWFTemplate = GetCurrentTemplate(aNode);
                AlfaWorkflowCheck.Types aCheckType = (AlfaWorkflowCheck.Types)aNode.Tag;
                // Condition creation is offered whatever the template's state.
                if (aCheckType == AlfaWorkflowCheck.Types.PRE)
                    aMenu.AddItem(Tr.Translate("Add New Pre-Condition"), "CmCreateCondition");
                else if (aCheckType == AlfaWorkflowCheck.Types.POST)
                    aMenu.AddItem(Tr.Translate("Add New Post-Condition"), "CmCreateCondition");
                else
                    aMenu.AddItem(Tr.Translate("Add New Condition"), "CmCreateCondition");
                aMenu.AddSeparator();
            }
        }


        /// <summary>
        /// Returns the confirmation text for a command, or an empty string when none applies.
        /// </summary>
        public override string GetCommandPrompt(string aCmd)
        {
            AlfaExplNode aNode = SelectedNode;
            // Without a selection or a tagged node no prompt is given.
            if (aNode == null || aNode.Tag == null)
                return "";

            String prompt = "";

            // && binds tighter than ||, so CmMergeFromFile always gets the merge prompt while
            // CmPaste gets it only at root. A CmPaste on any other node falls to the replace
            // prompt.
            if (aCmd == "CmReadFromFile")
                prompt = Tr.Translate("Are you sure that you want to replace the workflow templates?");
            else if (aCmd == "CmMergeFromFile" || aCmd == "CmPaste" && aNode == root)
                prompt = Tr.Translate("Are you sure that you want to merge the workflow templates?");
            else if (aCmd == "CmPaste")
                prompt = Tr.Translate("Would you like to replace the workflow template definition?");


            else if (aCmd == "CmDelete" || aCmd == "CmCut")
                if (aNode.Tag is AlfaWorkflowTemplateUpdateInfo)
                    prompt = Tr.Translate("Would you like to delete the migration definition?");
                else if (aNode.Tag is AlfaWorkflowStepTemplate)
                    prompt = Tr.Translate("Would you like to delete the workflow step?");
                else if (aNode.Tag is AlfaWorkflowCheck)
                    prompt = Tr.Translate("Would you like to delete the condition?");
                else if (aNode.Tag is AlfaWorkflowStepAction)
                    prompt = Tr.Translate("Would you like to delete the workflow step action?");
                else if (aNode == root)
                    prompt = Tr.Translate("All running workflows based on the workflow template that you are deleting will also be deleted.") + "\r\n"
                        + Tr.Translate("Are you sure that you want to delete all retired workflow templates?");
                else if (GROUP.Equals(aNode.Tag))
                    prompt = Tr.Translate("All running workflows based on the workflow template that you are deleting will also be deleted.") + "\r\n"
                        + Tr.Translate("Are you sure that you want to delete retired workflow templates from this group?");
                else if (aNode.Tag is AlfaWorkflowTemplate)
                    prompt = Tr.Translate("All running workflows based on the workflow template that you are deleting will also be deleted.") + "\r\n"
                        + Tr.Translate("Are you sure that you want to delete the workflow template?");
                else { }
            else if (ms.ExpandManager.Changed && (aCmd == "CmSetStateToPlan" || aCmd == "CmSetStateToActive" || aCmd == "CmSetStateToRetired"))
            {
                // The state commands prompt only while ms.ExpandManager reports unsaved changes.
                // The empty else above closes the delete/cut chain, so this else belongs to the
                // outer command chain.
                prompt = Tr.Translate("The operation cannot be executed because changes to the meta-model have not been saved.  Save changes and continue with the execution of the operation?");
            }
            else if (aCmd =="CmReadMigrationDef")
            {
                // The selection is cast to a template, matching the menu that offers this command
                // only on template nodes.
                if ((SelectedNode.Tag as AlfaWorkflowTemplate).UpdateInfo == null)
                    prompt = Tr.Translate("Are you sure that you want to read the migration definition?");
                else
                    prompt = Tr.Translate("Are you sure that you want to update the migration definition?");
            }

            return prompt;

        }
    }
}
