namespace ZendeLin;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;

/// <summary>
/// Designer for viewing and modification of diagram definitions and toolbox items.
/// </summary>
public partial class AlfaDMDesigner : ExpandWeb_Old.ExpandDesignerBase_OLD
{
    #region Construction and destruction
    /// <summary>
    /// Module name.
    /// </summary>
    private const string ModuleName = "DMDesigner";

    /// <summary>
    /// Reference to the object containng diagram models.
    /// </summary>
    private AlfaDiagramManager dm;

    /// <summary>
    /// These strings go into AlfaExplNode.Tag to mark structural nodes; FillObjectContextMenu,
    /// CanCreatePasteEntry, CmPaste, GetFileName and WriteObjectXmlDocument compare a node's Tag
    /// against them with ==, so changing a value changes which branch a node falls into. Several
    /// are also shown as captions after Tr.Translate, and tagNodes and tagConnections double as the
    /// property names tested in OnNodeChanged.
    /// </summary>
    private const string tagToolDiagramsRoot = "Diagram Tools";
    private const string tagToolboxItems = "Toolbox Items";
    private const string tagDiagramDefRoot = "Descriptions";
    private const string tagPseudoNode = "PseudoNode";
    private const string tagNodes = "Nodes";
    private const string tagConnections = "Connections";
    private const string tagButtons = "Shapes";
    private const string tagGroupNode = "Group";
    private const string tagTBItemGroupNode = "TBItemGroup";
    private const string tagDDGroupNode = "DDGroup";
    private const string tagQueries = "Default Objects Queries";
    private const string tagConnectedDiagrams = "Connected Diagrams";

    /// <summary>
    /// Registers captions of the tree tags for translation.
    /// </summary>
    private static void TranslateCaptions()
    {
        // Lists the tag strings that the tree builders show as node text; the marker-only tags
        // such as tagDiagramDefRoot, tagDDGroupNode and tagTBItemGroupNode are left out, and none
        // of them is shown as text, the definitions root taking its caption from a separate
        // literal.
        Tr.Translate(tagToolDiagramsRoot);
        Tr.Translate(tagToolboxItems);
        Tr.Translate(tagNodes);
        Tr.Translate(tagConnections);
        Tr.Translate(tagButtons);
        Tr.Translate(tagQueries);
        Tr.Translate(tagConnectedDiagrams);
    }

    /// <summary>
    /// Error message used when the clipboard content cannot be pasted.
    /// </summary>
    private string pasteErrorMsg = "";

    /// <summary>
    /// This constructor must be invvoked by inheriting classeses after initialization of their info object.
    /// </summary>
    /// <param name="aView">Presentation view.</param>
    /// <param name="aControl">Control object.</param>
    public AlfaDMDesigner(PrideRen.AlfaView aView, PrideRen.AlfaControl aControl) : base(aView, aControl)
    {
        // The same ModuleName constant is returned by GetExpandModuleName, so the settings key and
        // the module name stay equal.
        settingsKey = ModuleName;   // for sttings 
        // The manager is cached once in dm; most handlers use this field, while CmNewCustomItem,
        // CmNewDiagram and CmNewCustomDescription read ms.DiagramManager again into a local also
        // named dm that hides the field inside those methods.
        dm = ms.DiagramManager;

        // Computed once per designer and thrown by every PasteIn method that scans the clipboard
        // XML to its end without finding an element it accepts.
        pasteErrorMsg = Tr.Translate("Clipboard does not contain content that can be pasted here.");

        // A WebDMDesignerState replaces the base state object; the State property relies on this,
        // since its as-cast yields null for any other state type, and CmNewConFromClass and
        // CmNewConnection pass the chosen source class from one step to the next through
        // State.FromClass.
        state = new WebDMDesignerState();
    }

    #endregion // Construction and destruction

    #region Other methods

    /// <summary>
    /// Name of the core module, that has initiated creation of the designer (i.e., UDesignConfiguration).
    /// It must be implemented by any designer.
    /// </summary>
    /// <returns>Module name.</returns>
    public override string GetExpandModuleName()
    {
        return ModuleName;
    }

    /// <summary>
    /// Gets designer caption for a webui pop-up window.
    /// </summary>
    public override string GetExpandCaption()
    {
        return Tr.Translate("Diagram Model Designer");
    }

    /// <summary>
    /// Gets current state of the designer.
    /// </summary>
    public WebDMDesignerState State
    {
        get { return state as WebDMDesignerState; }
    }

    /// <summary>
    /// Sets changes as parameter of module.
    /// </summary>
    /// <param name="anObj">Object of the node.</param>
    public override void SetChanges(object anObj)
    {
        // Edit paths in this class report through here: objects inside a definition report the
        // owning AlfaDiagramDescription, diagrams and new top-level objects report themselves, and
        // deletes of groups, diagrams and definitions, as well as file read and merge, pass null.
        base.SetChanges(anObj);
    }

    /// <summary>
    /// The method is being called before excution of an event (usually by TorlafenView.ExecuteEvent).
    /// If some aditional actions shoul be performed an evet sender should call PreprocessEvent before
    /// explicit call of ExecuteEvent.
    /// </summary>
    /// <param name="e">Event.</param>
    public override void PreprocessEvent(PresentationEvent e)
    {
        // Only explorer menu commands are inspected. For commands that need a class or item chosen
        // before they can run, CreateEditEvent is called with the DM_ItemSelector edit name and
        // the "String" member of tmpInstance receives a key naming the list to offer (BaseItem,
        // BaseDef, NodeClass, FromClass, ToClass, StdButton or TBClass); the matching Cm handler
        // later reads the same member as the chosen name.
        if (e.Type == PresentationEventType.Explorer_MenuCmd)
        {
            // A menu event without a cmd attribute returns here, so base.PreprocessEvent is not
            // called for it.
            string aCommand = e.XmlAttributes["cmd"];
            if (string.IsNullOrEmpty(aCommand))
            {
                return;
            }

            switch (aCommand)
            {
                case "CmNewCustomItem":
                    CreateEditEvent(e, aCommand, "DM_ItemSelector", false);
                    tmpInstance.PutValue("String", "BaseItem");
                    break;
                case "CmNewCustomDescription":
                    CreateEditEvent(e, aCommand, "DM_ItemSelector", false);
                    tmpInstance.PutValue("String", "BaseDef");
                    break;
                case "CmNewNode":
                    CreateEditEvent(e, aCommand, "DM_ItemSelector", false);
                    tmpInstance.PutValue("String", "NodeClass");
                    break;
                case "CmNewConFromClass":
                    // Clearing FromClass first keeps a source class picked in an earlier,
                    // unfinished connection from reaching CmNewConnection.
                    State.FromClass = "";
                    CreateEditEvent(e, aCommand, "DM_ItemSelector", false);
                    tmpInstance.PutValue("String", "FromClass");
                    break;
                // Reached as the second step of connection creation: CmNewConFromClass rewrites
                // its own event to this command and calls PreprocessEvent again, so the selector
                // now asks for the target class.
                case "CmNewConnection":
                    CreateEditEvent(e, aCommand, "DM_ItemSelector", false);
                    tmpInstance.PutValue("String", "ToClass");
                    break;
                // CmNewStandardButton reads the StdButton selector result as a comma-separated
                // list, so several shapes can be added in one step.
                case "CmNewStandardButton":
                    CreateEditEvent(e, aCommand, "DM_ItemSelector", false);
                    tmpInstance.PutValue("String", "StdButton");
                    break;
                case "CmNewCustomButton":
                    CreateEditEvent(e, aCommand, "DM_ItemSelector", false);
                    tmpInstance.PutValue("String", "TBClass");
                    break;
                // Commands that need no selection step, such as CmNewDiagramQuery or CmDelete,
                // pass through unchanged to the base.
                default:
                    break;
            }
        }

        // The base processing runs after the selector setup above for every event that reaches
        // this line.
        base.PreprocessEvent(e);
    }

    /// <summary>
    /// This method should be overridded by any inheriting method. Events are executed by TorlafenView.ExecuteEvent.
    /// </summary>
    /// <param name="ev">Executed event.</param>
    public override void ExecuteEvent(PresentationEvent ev)
    {
        base.ExecuteEvent(ev);
    }

    /// <summary>
    /// Gets internal menu for traversing nodes.
    /// </summary>
    /// <param name="aNode">Tree node.</param>
    protected override PrideRen.Expand.WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
    {
        // A new menu is built on each request, so enabled flags reflect the current clipboard and
        // selection. CeDelete, CeCut and CeCopy, called from FillContextMenu, look at SelectedNode
        // rather than aNode, so the flags describe SelectedNode, which callers should make equal
        // to aNode.
        PrideRen.Expand.WebDesignerMenu menu = new PrideRen.Expand.WebDesignerMenu();
        FillContextMenu(menu, aNode);
        state.Menu = menu;
        return menu;
    }

    #endregion // Other methods

    #region Default implementation

    /// <summary>
    /// Initialization - general properties and children (tree and grid).
    /// </summary>
    public override void Init()
    {
        // base.Init runs first; explorer must exist before RescanTree fills explorer.rootNode, and
        // the grid is created before the tree so later selections can bind descriptors to it. The
        // grid id is derived from the designer id, e.g. id "dm1" gives "dm1_grid".
        base.Init();

        explorer = new AlfaExplorer(ms);

        grid = new AlfaPresentationPropertyGrid(ms, this);
        grid.Id = id + "_grid";

        // Passing null means no node is marked as SelectedNode while the tree is built.
        RescanTree(null);

        // Processes saved parameters.
        RestoreRunTimeSettings();
    }

    #endregion

    #region Customization for TorlafenDMDesigner objects

    /// <summary>
    /// Rebuilds the whole explorer tree from the diagram manager and marks the node whose Tag is
    /// aSelObj as SelectedNode. In design mode the root gets a definitions subtree and a subtree of
    /// Toolbox groups, and customItemsRoot is looked up among those groups; otherwise it gets only
    /// custom definitions plus a custom item templates node tagged directly with the custom items
    /// group. root, descrRoot and customItemsRoot are set here, toolboxItemsRoot only in design
    /// mode, and later commands work on them.
    /// </summary>
    public void RescanTree(object aSelObj)
    {
        try
        {
            // ClearNodes on the explorer root detaches every node built before; the fields below
            // are then pointed at the new nodes.
            explorer.rootNode.ClearNodes();

            // The root carries the tagToolDiagramsRoot string; FindGroupRoot scans its direct
            // children for marker tags, and FillObjectContextMenu offers the file commands on it.
            root = explorer.rootNode.CreateNode(Tr.Translate(tagToolDiagramsRoot)) as AlfaExplNode;
            root.Tag = tagToolDiagramsRoot;
            root.Picture = "Group";
            root.IsExpanded = true;
            root.HasMenu = false;

            // descrRoot is tagged tagDiagramDefRoot; that tag selects the New Definition menu,
            // paste of a whole definition and the "DiagramDefs" Save As file. OnNodeChanged
            // rebuilds this node when a definition's Group changes.
            descrRoot = root.CreateNode(Tr.Translate("Diagram Definitions")) as AlfaExplNode;
            descrRoot.Tag = tagDiagramDefRoot;
            descrRoot.Picture = "Group";
            descrRoot.HasMenu = true;

            // Fetched on each rescan; BuildGroupNode compares groups to this reference to choose
            // the folder layout, and PasteInDiagramDesignGroup pastes into it.
            customItemsGroup = ms.DiagramManager.GetCustomItemsGroup();
            
            if (IsDesignMode)
            {
                // toolboxItemsRoot is tagged tagToolboxItems, the tag FindGroupRoot looks for and
                // the one CanCreatePasteEntry excludes from paste.
                toolboxItemsRoot = root.CreateNode(Tr.Translate(tagToolboxItems)) as AlfaExplNode;
                toolboxItemsRoot.Tag = tagToolboxItems;
                toolboxItemsRoot.Picture = "Group";
                toolboxItemsRoot.HasMenu = true;

                if (AlfaRunTimeEnv.ModelSource == null)
                {
                    // in case of import has just started an backup of dictionaries has started
                    // and since backups of not all dictionaries have finihsh, starting a tree rescan would fail.
                    return;
                }

                // Definitions are built first; the toolbox subtree must be complete before
                // FindGroupNode below, which searches it for the custom items group.
                BuildDescriptionNodes(descrRoot, aSelObj);
                BuildToolboxItemsNodes(toolboxItemsRoot, aSelObj);

                // FindGroupNode returns null when the custom items group is not a Toolbox group,
                // since BuildToolboxItemsNodes creates nodes only for Toolbox groups.
                customItemsRoot = FindGroupNode(customItemsGroup);
            }
            else
            {
                // Outside design mode the same definitions node is renamed and filled from
                // GetDescriptionGroupDictionary(false).
                descrRoot.Text = Tr.Translate("Custom Diagram Definitions");
                BuildDescriptionNodes(descrRoot, aSelObj);

                // Here the custom templates node is created directly under the root and tagged
                // with the group object itself, so selection, menus and the grid treat it as an
                // AlfaDiagramGroup; CeDelete disables delete for it.
                customItemsRoot = root.CreateNode(Tr.Translate("Custom Diagram Item Templates")) as AlfaExplNode;
                customItemsRoot.HasMenu = true;
                customItemsRoot.Tag = customItemsGroup;
                customItemsRoot.Picture = "Group";
                customItemsRoot.IsExpanded = true;
                // Must follow the Tag assignment above, because CreateCustomItemsNodes reads
                // customItemsRoot.Tag to find the group to build.
                CreateCustomItemsNodes(aSelObj);
            }

        }
        catch (Exception e)
        {
            // Failures are only logged; no state error is set, and the tree keeps whatever nodes
            // were created before the exception.
            LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
        }
    }

    /// <summary>
    /// Establish tree of description nodes.
    /// </summary>
    /// <param name="aParentNode">Parent node of the tree.</param>
    private void BuildDescriptionNodes(AlfaExplNode aParentNode, object aSelObj)
    {
        // Definitions are fetched grouped by their Group name. Keys are sorted, each named group
        // gets a folder node, and the empty key's definitions are held back and added straight
        // under aParentNode after all folders. Example: keys "", "B", "A" sort to "", "A", "B";
        // folders A and B are created, then the ungrouped definitions follow them.
        aParentNode.ClearNodes();
        Dictionary<string, AlfaDiagramDescriptionArray> grDefsDict = dm.GetDescriptionGroupDictionary(IsDesignMode);
        List<string> orderedKeys = new List<string>(grDefsDict.Keys);
        orderedKeys.Sort();

        AlfaDiagramDescriptionArray noGroupDescriptions = null;

        foreach (string key in orderedKeys)
        {
            AlfaDiagramDescriptionArray ddArray;
            if (grDefsDict.TryGetValue(key, out ddArray))
            {
                if (key == "")
                {
                    noGroupDescriptions = ddArray;
                }
                else
                {
                    // A folder's Text is the raw group key, not a translated caption:
                    // CmNewDescription, CmNewCustomDescription, PasteInDiagramDescriptionGroup,
                    // GetFileName and WriteDescriptionsXmlDocument read node Text back as the
                    // group name, and the tagDDGroupNode string marks the node as such a folder.
                    AlfaExplNode node = aParentNode.CreateNode(key) as AlfaExplNode;
                    node.Tag = tagDDGroupNode;
                    node.Picture = "Group";
                    node.HasMenu = true;

                    // Definitions inside a folder are sorted before their nodes are created; the
                    // order comes from AlfaDiagramDescriptionArray.Sort.
                    ddArray.Sort();
                    foreach (AlfaDiagramDescription dd in ddArray)
                    {
                        CreateDescriptionNode(node, dd, aSelObj);
                    }
                }
            }
        }

        // Ungrouped definitions are sorted the same way and appended last, below the folders.
        if (noGroupDescriptions != null)
        {
            noGroupDescriptions.Sort();
            foreach (AlfaDiagramDescription dd in noGroupDescriptions)
            {
                CreateDescriptionNode(aParentNode, dd, aSelObj);
            }
        }
    }

    /// <summary>
    /// Establish tree of toolbox items nodes.
    /// </summary>
    /// <param name="aParentNode">Parent node of the tree.</param>
    private void BuildToolboxItemsNodes(AlfaExplNode aParentNode, object aSelObj)
    {
        // Sorting is done on a new AlfaDiagramGroupArray built from dm.Groups rather than on
        // dm.Groups itself. Only groups with Toolbox set get nodes, which is why FindGroupNode can
        // miss a group.
        AlfaDiagramGroupArray groups = new AlfaDiagramGroupArray(dm.Groups);
        groups.Sort();

        for (int i = 0; i < groups.Count; i++)
        {
            AlfaDiagramGroup gr = groups[i];
            if (gr.Toolbox)
            {
                CreateGroupNode(aParentNode, gr, aSelObj);
            }
        }
    }

    /// <summary>
    /// Rebuilds the children of customItemsRoot and marks it selected when aSelObj is its Tag. When
    /// the Tag is an AlfaDiagramGroup, BuildGroupNode fills it, and the custom items group gets the
    /// design-group folder layout there because it equals customItemsGroup.
    /// </summary>
    private void CreateCustomItemsNodes(object aSelObj)
    {
        customItemsRoot.ClearNodes();
        if (customItemsRoot.Tag == aSelObj)
        {
            SelectedNode = customItemsRoot;
        }

        AlfaDiagramGroup obj = customItemsRoot.Tag as AlfaDiagramGroup;
        if (obj != null)
        {
            BuildGroupNode(customItemsRoot, obj, aSelObj);
        }
    }

    /// <summary>
    /// Creates a diagram group tree node.
    /// </summary>
    /// <param name="aParentNode">Node to be created as acild of the node.</param>
    /// <param name="obj">Object of DiagramGroup class.</param>
    /// <returns></returns>
    private AlfaExplNode CreateGroupNode(AlfaExplNode aParentNode, AlfaDiagramGroup obj, object aSelObj)
    {
        // SetNodeProperties sets Tag, Text and picture from the group; the node is marked selected
        // before its diagrams are added under it.
        AlfaExplNode node = aParentNode.CreateNode(obj.Name) as AlfaExplNode;
        SetNodeProperties(node, obj);
        if (aSelObj == obj)
        {
            SelectedNode = node;
        }

        BuildGroupNode(node, obj, aSelObj);
        return node;
    }

    /// <summary>
    /// Builds a group node.
    /// </summary>
    /// <param name="aGroupNode">Node to be built.</param>
    /// <param name="anObj">Toolbox item group object.</param>
    private void BuildGroupNode(AlfaExplNode aGroupNode, AlfaDiagramGroup anObj, object aSelObj)
    {
        // Two layouts: the custom items group is split into folders by design group, read from
        // GetCustomItemsGroupDictionary, while any other group lists its diagrams flat and sorted.
        // Children are cleared first, so this also refreshes an existing group node, as
        // OnNodeChanged and CmNewDiagram use it.
        aGroupNode.ClearNodes();

        if (anObj == customItemsGroup)
        {
            // Same folder scheme as BuildDescriptionNodes: sorted keys, one tagTBItemGroupNode
            // folder per non-empty key, and diagrams under the empty key added after the folders
            // directly under aGroupNode.
            Dictionary<string, AlfaDiagramArray> grDefsDict = dm.GetCustomItemsGroupDictionary(IsDesignMode);
            List<string> orderedKeys = new List<string>(grDefsDict.Keys);
            orderedKeys.Sort();

            AlfaDiagramArray noGroupItems = null;

            foreach (string key in orderedKeys)
            {
                AlfaDiagramArray diags;
                if (grDefsDict.TryGetValue(key, out diags))
                {
                    if (key == "")
                    {
                        noGroupItems = diags;
                    }
                    else
                    {
                        // The folder's Text is the design-group key; PasteInDiagramDesignGroup
                        // uses it as the DesignGroup of pasted items, and GetFileName and
                        // WriteToolboxItemsXmlDocument use it for Save As.
                        AlfaExplNode node = aGroupNode.CreateNode(key) as AlfaExplNode;
                        node.Tag = tagTBItemGroupNode;
                        node.Picture = "Group";

                        diags.Sort();
                        foreach (AlfaDiagram diag in diags)
                        {
                            CreateDiagramNode(node, diag, aSelObj);
                        }
                    }
                }
            }

            if (noGroupItems != null)
            {
                noGroupItems.Sort();
                foreach (AlfaDiagram diag in noGroupItems)
                {
                    CreateDiagramNode(aGroupNode, diag, aSelObj);
                }
            }
        }
        else
        {
            // sesorting diagrams
            AlfaDiagramArray dLst = new AlfaDiagramArray(anObj.Diagrams);
            // Sorting acts on a new AlfaDiagramArray built from anObj.Diagrams, not on
            // anObj.Diagrams itself.
            dLst.Sort();

            for (int i = 0; i < dLst.Count; i++)
            {
                AlfaDiagram d = dLst[i];
                CreateDiagramNode(aGroupNode, d, aSelObj);
            }
        }
    }

    /// <summary>
    /// Creates a diagram tree node.
    /// </summary>
    /// <param name="aParentNode">Node to be created as acild of the node.</param>
    /// <param name="anObj">Object of Diagram class.</param>
    private void CreateDiagramNode(AlfaExplNode aParentNode, AlfaDiagram anObj, object aSelObj)
    {
        // The translated DisplayName passed here is replaced at once: SetNodeProperties sets Text
        // to ItemName for every AlfaDiagram, so diagram nodes show ItemName.
        AlfaExplNode node = aParentNode.CreateNode(Tr.TranslateMM(anObj.DisplayName)) as AlfaExplNode;
        SetNodeProperties(node, anObj);

        if (anObj == aSelObj)
        {
            SelectedNode = node;
        }
        
        // BuildDiagramNode only clears children, so diagram nodes stay leaves.
        BuildDiagramNode(node, anObj, aSelObj);
    }

    /// <summary>
    /// Creates node children for a diagram tree node.
    /// </summary>
    /// <param name="aParentNode">Node to be created as acild of the node.</param>
    /// <param name="anObj">Object of Diagram class.</param>
    private void BuildDiagramNode(AlfaExplNode aNode, AlfaDiagram anObj, object aSelObj)
    {
        aNode.ClearNodes();
    }

    /// <summary>
    /// Creates a tree node for node description.
    /// </summary>
    /// <param name="sNode">Node to be created as acild of the node.</param>
    /// <param name="obj">Object of node description class.</param>
    private AlfaExplNode CreateNodeDescriptionNode(AlfaExplNode sNode, AlfaNodeDescription obj, object aSelObj)
    {
        // Creates the node, then adds one child per node group; node group nodes are the deepest
        // level below a definition.
        AlfaExplNode node = sNode.CreateNode(obj.ShowName) as AlfaExplNode;
        SetNodeProperties(node, obj);

        if (aSelObj == obj)
        {
            SelectedNode = node;
        }

        BuildNodeDescriptionNode(node, obj, aSelObj);

        return node;
    }

    /// <summary>
    /// Clears the node and adds one child per AlfaNodeGroup in obj.Groups, in stored order with no
    /// sorting.
    /// </summary>
    private void BuildNodeDescriptionNode(AlfaExplNode aNode, AlfaNodeDescription obj, object aSelObj)
    {
        aNode.ClearNodes();
        foreach (AlfaNodeGroup grp in obj.Groups)
        {
            CreateNodeGroupNode(aNode, grp, aSelObj);
        }
    }

    /// <summary>
    /// Creates a tree node for node group.
    /// </summary>
    /// <param name="sNode">Node to be created as acild of the node.</param>
    /// <param name="obj">Object of node group class.</param>
    private AlfaExplNode CreateNodeGroupNode(AlfaExplNode sNode, AlfaNodeGroup obj, object aSelObj)
    {
        // Node groups are leaves; the node is marked selected when the group is aSelObj by
        // reference.
        AlfaExplNode node = sNode.CreateNode(obj.ShowName) as AlfaExplNode;
        SetNodeProperties(node, obj);

        if (aSelObj == obj)
        {
            SelectedNode = node;
        }

        return node;
    }

    /// <summary>
    /// Creates a tree node for connection description.
    /// </summary>
    /// <param name="sNode">Node to be created as acild of the node.</param>
    /// <param name="obj">Object of connection description class.</param>
    private AlfaExplNode CreateConnectionDescriptionNode(AlfaExplNode sNode, AlfaConnectionDescription obj, object aSelObj)
    {
        AlfaExplNode node = sNode.CreateNode(obj.ShowName) as AlfaExplNode;
        SetNodeProperties(node, obj);

        if (aSelObj == obj)
        {
            SelectedNode = node;
        }

        return node;
    }

    /// <summary>
    /// Creates a tree node for button description.
    /// </summary>
    /// <param name="sNode">Node to be created as acild of the node.</param>
    /// <param name="obj">Object of button description class.</param>
    private AlfaExplNode CreateButtonDescriptionNode(AlfaExplNode sNode, AlfaButtonDescription obj, object aSelObj)
    {
        // The caption comes from GetDesignCaption, the same text SetNodeProperties sets for
        // buttons, so the node text stays stable after later refreshes.
        AlfaExplNode node = sNode.CreateNode(obj.GetDesignCaption()) as AlfaExplNode;
        SetNodeProperties(node, obj);

        if (aSelObj == obj)
        {
            SelectedNode = node;
        }

        return node;
    }

    /// <summary>
    /// Creates tree nodes for node descriptions from a diagram description superior node.
    /// </summary>
    /// <param name="sNode">Node to be created as acild of the node.</param>
    /// <param name="obj">Object of diagram description class.</param>
    private void CreateNodeDescriptions(AlfaExplNode sNode, AlfaDiagramDescription obj, object aSelObj)
    {
        // Clears the category node and adds the definition's node descriptions in list order;
        // unlike definitions and diagrams they are not sorted. PasteInNodeDescriptionArray calls
        // this with the collection as aSelObj, which matches no child, so no child becomes
        // selected.
        sNode.ClearNodes();
        AlfaNodeDescriptionArray grLst = obj.Nodes;
        for (int i = 0; i < grLst.Count; i++)
        {
            AlfaNodeDescription gr = grLst[i];
            CreateNodeDescriptionNode(sNode, gr, aSelObj);
        }
    }

    /// <summary>
    /// Creates tree nodes for connection descriptions from a diagram description superior node.
    /// </summary>
    /// <param name="sNode">Node to be created as acild of the node.</param>
    /// <param name="obj">Object of diagram description class.</param>
    private void CreateConnectionDescriptions(AlfaExplNode sNode, AlfaDiagramDescription obj, object aSelObj)
    {
        // Connections are listed in stored order under the Connections category node.
        sNode.ClearNodes();
        AlfaConnectionDescriptionArray grLst = obj.Connections;
        for (int i = 0; i < grLst.Count; i++)
        {
            AlfaConnectionDescription gr = grLst[i];
            CreateConnectionDescriptionNode(sNode, gr, aSelObj);
        }
    }

    /// <summary>
    /// Creates tree nodes for toolbox item descriptions from a diagram description superior node.
    /// </summary>
    /// <param name="sNode">Node to be created as acild of the node.</param>
    /// <param name="obj">Object of diagram description class.</param>
    private void CreateToolboxItemDescriptions(AlfaExplNode sNode, AlfaDiagramDescription obj, object aSelObj)
    {
        // CustomButtons can hold any button kind, but only entries that are neither standard nor
        // designed shapes get a node here; CreateButtonDescriptions applies the opposite filter to
        // Buttons. An entry of the other kind stays in its list without a tree node.
        sNode.ClearNodes();
        for (int i = 0; i < obj.CustomButtons.Count; i++)
        {
            AlfaButtonDescription gr = obj.CustomButtons[i];
            if (!gr.IsStandard && !gr.IsDesignedShape)
            {
                CreateButtonDescriptionNode(sNode, gr, aSelObj);
            }
        }
    }

    /// <summary>
    /// Creates tree nodes for button descriptions from a diagram description superior node.
    /// </summary>
    /// <param name="sNode">Node to be created as acild of the node.</param>
    /// <param name="obj">Object of diagram description class.</param>
    private void CreateButtonDescriptions(AlfaExplNode sNode, AlfaDiagramDescription obj, object aSelObj)
    {
        // Shows only standard and designed-shape buttons from Buttons, the complement of the
        // filter used for the toolbox items category.
        sNode.ClearNodes();
        for (int i = 0; i < obj.Buttons.Count; i++)
        {
            AlfaButtonDescription gr = obj.Buttons[i];
            if (gr.IsStandard || gr.IsDesignedShape)
            {
                CreateButtonDescriptionNode(sNode, gr, aSelObj);
            }
        }
    }

    /// <summary>
    /// Clears the Default Objects Queries category node and adds one leaf per query description in
    /// stored order.
    /// </summary>
    private void CreateQueryDescriptions(AlfaExplNode sNode, AlfaDiagramDescription obj, object aSelObj)
    {
        sNode.ClearNodes();
        for (int i = 0; i < obj.Queries.Count; i++)
        {
            AlfaDiagramQueryDescription q = obj.Queries[i];
            CreateQueryDescriptionNode(sNode, q, aSelObj);
        }
    }

    /// <summary>
    /// Same pattern as the other leaf creators: text from ShowName, Tag and picture from
    /// SetNodeProperties, and selection when the query is aSelObj by reference.
    /// </summary>
    private AlfaExplNode CreateQueryDescriptionNode(AlfaExplNode sNode, AlfaDiagramQueryDescription obj, object aSelObj)
    {
        AlfaExplNode node = sNode.CreateNode(obj.ShowName) as AlfaExplNode;
        SetNodeProperties(node, obj);

        if (aSelObj == obj)
        {
            SelectedNode = node;
        }

        return node;
    }

    /// <summary>
    /// Clears the Connected Diagrams category node and adds one leaf per connected diagram
    /// description in stored order.
    /// </summary>
    private void CreateConnectedDiagramDescriptions(AlfaExplNode sNode, AlfaDiagramDescription obj, object aSelObj)
    {
        sNode.ClearNodes();
        for (int i = 0; i < obj.ConnectedDiagrams.Count; i++)
        {
            ConnectedDiagramDescription q = obj.ConnectedDiagrams[i];
            CreateConnectedDiagramDescriptionNode(sNode, q, aSelObj);
        }
    }

    /// <summary>
    /// Creates a leaf for one connected diagram description and marks it selected when it is
    /// aSelObj.
    /// </summary>
    private AlfaExplNode CreateConnectedDiagramDescriptionNode(AlfaExplNode sNode, ConnectedDiagramDescription obj, object aSelObj)
    {
        AlfaExplNode node = sNode.CreateNode(obj.ShowName) as AlfaExplNode;
        SetNodeProperties(node, obj);

        if (aSelObj == obj)
        {
            SelectedNode = node;
        }

        return node;
    }

    /// <summary>
    /// Creates a diagram description tree node.
    /// </summary>
    /// <param name="aParentNode">Node to be created as acild of the node.</param>
    /// <param name="obj">Object of Diagram description class.</param>
    private AlfaExplNode CreateDescriptionNode(AlfaExplNode aParentNode, AlfaDiagramDescription obj, object aSelObj)
    {
        // Creates the definition node, marks it selected if it is aSelObj, then builds its six
        // category children.
        AlfaExplNode node = aParentNode.CreateNode(obj.Name) as AlfaExplNode;
        SetNodeProperties(node, obj);

        if (aSelObj == obj)
        {
            SelectedNode = node;
        }

        BuildDescriptionNode(node, obj, aSelObj);

        return node;
    }

    /// <summary>
    /// Builds the six category nodes of a definition. The expansion of the old children is read by
    /// position before clearing, which relies on the children being exactly these six, in this
    /// order: Nodes, Connections, Toolbox Items, Shapes, Default Objects Queries, Connected
    /// Diagrams. Adding, removing or reordering a category means changing the array size and every
    /// index together. Example: with Connections expanded, intExpanded[1] is true and the rebuilt
    /// Connections node is expanded again.
    /// </summary>
    private void BuildDescriptionNode(AlfaExplNode aParentNode, AlfaDiagramDescription obj, object aSelObj)
    {
        bool[] intExpanded = new bool[6];

        if (aParentNode.HasSubNodes)
        {
            intExpanded[0] = aParentNode.Nodes[0].IsExpanded;
            intExpanded[1] = aParentNode.Nodes[1].IsExpanded;
            intExpanded[2] = aParentNode.Nodes[2].IsExpanded;
            intExpanded[3] = aParentNode.Nodes[3].IsExpanded;
            intExpanded[4] = aParentNode.Nodes[4].IsExpanded;
            intExpanded[5] = aParentNode.Nodes[5].IsExpanded;
        }
        aParentNode.ClearNodes();
        AlfaExplNode groupsNode;



        groupsNode = aParentNode.CreateNode(Tr.Translate(tagNodes)) as AlfaExplNode;
        // Each category node is tagged with the live collection object of the definition;
        // FillObjectContextMenu, GetCommandPrompt, CmDelete and CmPaste pick their branch from
        // that collection's runtime type.
        groupsNode.Tag = obj.Nodes;
        groupsNode.Picture = "PresentationItem";
        groupsNode.HasMenu = true;
        CreateNodeDescriptions(groupsNode, obj, aSelObj);
        if (intExpanded[0])
        {
            groupsNode.IsExpanded = true;
        }

        groupsNode = aParentNode.CreateNode(Tr.Translate(tagConnections)) as AlfaExplNode;
        groupsNode.Tag = obj.Connections;
        groupsNode.Picture = "PresentationItem";
        groupsNode.HasMenu = true;
        CreateConnectionDescriptions(groupsNode, obj, aSelObj);
        if (intExpanded[1])
        {
            groupsNode.IsExpanded = true;
        }

        // This category's caption reuses tagToolboxItems, but its Tag is obj.CustomButtons, not
        // the string, so FindGroupRoot, CanCreatePasteEntry and the menus do not take it for the
        // toolbox items root.
        groupsNode = aParentNode.CreateNode(Tr.Translate(tagToolboxItems)) as AlfaExplNode;
        groupsNode.Tag = obj.CustomButtons;
        groupsNode.Picture = "PresentationItem";
        groupsNode.HasMenu = true;
        CreateToolboxItemDescriptions(groupsNode, obj, aSelObj);
        if (intExpanded[2])
        {
            groupsNode.IsExpanded = true;
        }

        // The Shapes category holds Buttons; its Tag type AlfaButtonDescriptionArray routes paste
        // and delete to the standard-button branches.
        groupsNode = aParentNode.CreateNode(Tr.Translate(tagButtons)) as AlfaExplNode;
        groupsNode.Tag = obj.Buttons;
        groupsNode.Picture = "PresentationItem";
        groupsNode.HasMenu = true;
        CreateButtonDescriptions(groupsNode, obj, aSelObj);
        if (intExpanded[3])
        {
            groupsNode.IsExpanded = true;
        }

        groupsNode = aParentNode.CreateNode(Tr.Translate(tagQueries)) as AlfaExplNode;
        groupsNode.Tag = obj.Queries;
        groupsNode.Picture = "PresentationItem";
        groupsNode.HasMenu = true;
        CreateQueryDescriptions(groupsNode, obj, aSelObj);
        if (intExpanded[4])
        {
            groupsNode.IsExpanded = true;
        }

        groupsNode = aParentNode.CreateNode(Tr.Translate(tagConnectedDiagrams)) as AlfaExplNode;
        groupsNode.Tag = obj.ConnectedDiagrams;
        groupsNode.Picture = "PresentationItem";
        groupsNode.HasMenu = true;
        CreateConnectedDiagramDescriptions(groupsNode, obj, aSelObj);
        if (intExpanded[5])
        {
            groupsNode.IsExpanded = true;
        }
    }


    /// <summary>
    /// Anchors of the current tree, set by RescanTree. descrRoot is the node rebuilt when a
    /// definition changes group; customItemsRoot is the parent rebuilt when a custom item changes
    /// DesignGroup or a new custom item is created; toolboxItemsRoot exists only in design mode.
    /// </summary>
    AlfaExplNode root;
    AlfaExplNode descrRoot;
    AlfaExplNode toolboxItemsRoot;
    AlfaExplNode customItemsRoot;
    /// <summary>
    /// The group returned by GetCustomItemsGroup at the last rescan; compared by reference in
    /// BuildGroupNode and used as the target of PasteInDiagramDesignGroup.
    /// </summary>
    AlfaDiagramGroup customItemsGroup;

    /// <summary>
    /// Sets node tag and node properties depending on its tag object.
    /// </summary>
    /// <param name="aNode">Node.</param>
    /// <param name="anObj">Tag object.</param>
    private void SetNodeProperties(AlfaExplNode aNode, object anObj)
    {
        // Tag is set first for any object, since every later type switch reads the node's identity
        // from Tag. The first matching type sets Picture, Text and HasMenu and returns; an object
        // of any other type gets only the Tag.
        aNode.Tag = anObj;

        AlfaDiagram obj = anObj as AlfaDiagram;
        if (obj != null)
        {
            // Picture names are built from the accessibility value, e.g. Accessibility Public
            // gives "PropertyPublic" here and "DiagramDefinition_Public.png" for definitions.
            aNode.Picture = "Property" + obj.Accessibility.ToString();
            aNode.Text = obj.ItemName;
            aNode.HasMenu = true;
            return;
        }

        AlfaDiagramDescription ddObj = anObj as AlfaDiagramDescription;
        if (ddObj != null)
        {
            aNode.Picture = "DiagramDefinition_" + ddObj.Accessibility.ToString() + ".png";
            aNode.Text = ddObj.Name;
            aNode.HasMenu = true;
            return;
        }

        AlfaDiagramGroup grObj = anObj as AlfaDiagramGroup;
        if (grObj != null)
        {
            aNode.Picture = "Group";
            aNode.Text = grObj.Name;
            aNode.HasMenu = true;
            return;
        }

        AlfaNodeDescription ndObj = anObj as AlfaNodeDescription;
        if (ndObj != null)
        {
            aNode.Picture = "MenuItem";
            aNode.Text = ndObj.ShowName;
            aNode.HasMenu = true;
            return;
        }

        AlfaNodeGroup nGrObj = anObj as AlfaNodeGroup;
        if (nGrObj != null)
        {
            aNode.Picture = "InheritProperty";
            aNode.Text = nGrObj.ShowName;
            aNode.HasMenu = true;
            return;
        }

        AlfaConnectionDescription coObj = anObj as AlfaConnectionDescription;
        if (coObj != null)
        {
            aNode.Picture = "MenuItem";
            aNode.Text = coObj.ShowName;
            aNode.HasMenu = true;
            return;
        }

        // Buttons take their text from GetDesignCaption, matching CreateButtonDescriptionNode.
        AlfaButtonDescription buObj = anObj as AlfaButtonDescription;
        if (buObj != null)
        {
            aNode.Picture = "MenuItem";
            aNode.Text = buObj.GetDesignCaption();
            aNode.HasMenu = true;
            return;
        }

        AlfaDiagramQueryDescription quObj = anObj as AlfaDiagramQueryDescription;
        if (quObj != null)
        {
            aNode.Picture = "MenuItem";
            aNode.Text = quObj.ShowName;
            aNode.HasMenu = true;
            return;
        }

        ConnectedDiagramDescription cdObj = anObj as ConnectedDiagramDescription;
        if (cdObj != null)
        {
            aNode.Picture = "MenuItem";
            aNode.Text = cdObj.ShowName;
            aNode.HasMenu = true;
            return;
        }
    }

    /// <summary>
    /// Finds the diagram group node in the subtree of toolbox items. If it is not found, then null is returned.
    /// </summary>
    /// <param name="aGroup">Diagram group.</param>
    /// <returns>Diagram group tree node or null.</returns>
    private AlfaExplNode FindGroupNode(AlfaDiagramGroup aGroup)
    {
        // Only direct children of the toolbox items node are compared, by reference, with aGroup.
        // Outside design mode FindGroupRoot finds no such node and null is returned.
        AlfaExplNode dtRoot = FindGroupRoot(tagToolboxItems);
        if (dtRoot != null)
        {
            for (int i = 0; i < dtRoot.Nodes.Count; i++)
            {
                AlfaExplNode node = dtRoot.Nodes[i];
                if (node.Tag == aGroup)
                {
                    return node;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gets a node, that is the superior node for the sub-tree, whose root node has the tag tagGroupRoot.
    /// If such node is not found null is returned.
    /// </summary>
    /// <param name="tagGroupRoot">Tag.</param>
    /// <returns>Node or null.</returns>
    private AlfaExplNode FindGroupRoot(string tagGroupRoot)
    {
        // Checks only the root's direct children for a string Tag equal to tagGroupRoot, e.g.
        // tagToolboxItems yields toolboxItemsRoot; deeper nodes are not searched.
        AlfaExplNode node = root;

        for (int i = 0; i < node.Nodes.Count; i++)
        {
            AlfaExplNode stNode = node.Nodes[i];
            if (stNode.Tag is string && (string)stNode.Tag == tagGroupRoot)
            {
                return stNode;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets parent diagram group of a diagram.
    /// </summary>
    /// <param name="aNode">Node of a diagram.</param>
    /// <returns>Diagram group.</returns>
    private AlfaDiagramGroup GetParentGroup(AlfaExplNode aNode)
    {
        // Handles the two places a diagram node sits: directly under a group node, or under one
        // string-tagged design-group folder. Example: a custom item under a folder under the
        // custom items node has a string-tagged parent, so aNode moves up to the folder, whose
        // parent Tag is the group and is returned. Any other layout yields null.
        AlfaDiagramGroup gr = null;
        if (aNode.Parent != null)
        {
            if (aNode.Parent.Tag is string)
            {
                aNode = aNode.Parent as AlfaExplNode;
            }

            if (aNode.Parent != null && aNode.Parent.Tag is AlfaDiagramGroup)
            {
                gr = aNode.Parent.Tag as AlfaDiagramGroup;
            }
        }

        return gr;
    }

    /// <summary>
    /// Gets parent diagram description of a node.
    /// </summary>
    /// <param name="aNode">Node.</param>
    /// <returns>Diagram description or null.</returns>
    private AlfaDiagramDescription GetParentDescription(AlfaExplNode aNode)
    {
        // Walks ancestors from the parent upward and returns the nearest one tagged with an
        // AlfaDiagramDescription. The search starts at the parent, so for a definition node itself
        // the result is null unless another definition encloses it.
        AlfaExplNode anNode = aNode.Parent as AlfaExplNode;
        while (anNode != null)
        {
            if (anNode.Tag is AlfaDiagramDescription)
            {
                return (AlfaDiagramDescription)anNode.Tag;
            }
            anNode = anNode.Parent as AlfaExplNode;
        }

        return null;
    }

    /// <summary>
    /// Gets the object associated to the node with its tag content.
    /// </summary>
    /// <param name="aNode">Selected node.</param>
    public override void SetPropertyGridObject(AlfaExplNode aNode)
    {
        // GridChanged is raised before the null checks, so it is set even when nothing gets bound.
        state.GridChanged = true;
        if (aNode == null || grid == null)
        {
            return;
        }

        // The grid is emptied first; a node whose Tag matches no branch, or whose owning
        // definition is not found, leaves it empty.
        grid.SelectedObject = null;

        // designInfo is one shared object: DiagramManager and, for items inside a definition,
        // DiagramDef are written before each descriptor is built, so the new descriptor sees the
        // definition that owns the selected item.
        designInfo.DiagramManager = dm;
        
        if (aNode.Tag is AlfaNodeGroup)
        {
            AlfaNodeGroup nGroup = aNode.Tag as AlfaNodeGroup;

            AlfaDiagramDescription dDef = GetParentDescription(aNode);
            if (dDef != null)
            {
                designInfo.DiagramDef = dDef;

                AlfaDiagramDefNodeGroupDescriptor descriptor = new AlfaDiagramDefNodeGroupDescriptor(grid, nGroup, designInfo);
                grid.SelectedObject = descriptor;
                // OnNodeChanged and OnNodeMethodChanged act on SelectedNode, not on the
                // descriptor's object, so they assume the selection has not moved since this
                // binding.
                descriptor.OnMemberChangeEvent += OnNodeChanged;
                descriptor.OnMethodChangeEvent += OnNodeMethodChanged;
            }
        }
        else if (aNode.Tag is AlfaDiagramDescription)
        {
            AlfaDiagramDescription dDef = (AlfaDiagramDescription)aNode.Tag;

            AlfaDiagramDefDescriptor descriptor = new AlfaDiagramDefDescriptor(grid, dDef, designInfo);
            grid.SelectedObject = descriptor;
            descriptor.OnMemberChangeEvent += OnNodeChanged;
            descriptor.OnMethodChangeEvent += OnNodeMethodChanged;
        }
        else if (aNode.Tag is AlfaNodeDescription)
        {
            AlfaDiagramDescription dDef = GetParentDescription(aNode);
            if (dDef != null)
            {
                designInfo.DiagramDef = dDef;

                AlfaNodeDescription nDesc = (AlfaNodeDescription)aNode.Tag;

                AlfaDiagramDefNodeDescriptor descriptor = new AlfaDiagramDefNodeDescriptor(grid, nDesc, designInfo);
                grid.SelectedObject = descriptor;
                descriptor.OnMemberChangeEvent += OnNodeChanged;
                descriptor.OnMethodChangeEvent += OnNodeMethodChanged;
            }
        }
        else if (aNode.Tag is AlfaConnectionDescription)
        {
            AlfaDiagramDescription dDef = GetParentDescription(aNode);
            if (dDef != null)
            {
                designInfo.DiagramDef = dDef;

                AlfaConnectionDescription cDesc = (AlfaConnectionDescription)aNode.Tag;

                AlfaDiagramDefConnectionDescriptor descriptor = new AlfaDiagramDefConnectionDescriptor(grid, cDesc, designInfo);
                grid.SelectedObject = descriptor;
                descriptor.OnMemberChangeEvent += OnNodeChanged;
                descriptor.OnMethodChangeEvent += OnNodeMethodChanged;
            }
        }
        else if (aNode.Tag is AlfaButtonDescription)
        {
            AlfaButtonDescription bDesc = (AlfaButtonDescription)aNode.Tag;

            AlfaDiagramDescription dDef = GetParentDescription(aNode);
            if (dDef != null)
            {
                designInfo.DiagramDef = dDef;

                AlfaDiagramDefButtonDescriptor descriptor = null;
                // The descriptor class follows the button Type string: "Custom" for toolbox items,
                // "Standard" for standard shapes and "DesignedShape" for designed shapes.
                switch (bDesc.Type)
                {
                    case "Custom":
                        descriptor = new AlfaDiagramDefButtonDescriptor(grid, bDesc, designInfo);
                        break;
                    case "Standard":
                        descriptor = new AlfaDiagramDefStdButtonDescriptor(grid, bDesc, designInfo);
                        break;
                    case "DesignedShape":
                        descriptor = new AlfaDiagramDefDesignedButtonDescriptor(grid, bDesc, designInfo);
                        break;
                }

                grid.SelectedObject = descriptor;
                descriptor.OnMemberChangeEvent += OnNodeChanged;
                descriptor.OnMethodChangeEvent += OnNodeMethodChanged;
            }
        }
        else if (aNode.Tag is AlfaDiagramQueryDescription)
        {
            AlfaDiagramDescription dDef = GetParentDescription(aNode);
            if (dDef != null)
            {
                designInfo.DiagramDef = dDef;

                AlfaDiagramQueryDescription qDesc = (AlfaDiagramQueryDescription)aNode.Tag;

                AlfaDiagramDefQueryDescriptor descriptor = new AlfaDiagramDefQueryDescriptor(grid, qDesc, designInfo);
                grid.SelectedObject = descriptor;
                descriptor.OnMemberChangeEvent += OnNodeChanged;
                descriptor.OnMethodChangeEvent += OnNodeMethodChanged;
            }
        }
        else if (aNode.Tag is ConnectedDiagramDescription)
        {
            AlfaDiagramDescription dDef = GetParentDescription(aNode);
            if (dDef != null)
            {
                designInfo.DiagramDef = dDef;

                ConnectedDiagramDescription cdDesc = (ConnectedDiagramDescription)aNode.Tag;

                ConnectedDiagramDescriptor descriptor = new ConnectedDiagramDescriptor(grid, cdDesc, designInfo);
                grid.SelectedObject = descriptor;
                descriptor.OnMemberChangeEvent += OnNodeChanged;
                descriptor.OnMethodChangeEvent += OnNodeMethodChanged;
            }
        }
        else if (aNode.Tag is AlfaDiagramGroup)
        {
            AlfaDiagramGroup obj = (AlfaDiagramGroup)aNode.Tag;

            // Group descriptors receive dm directly instead of designInfo.
            AlfaDiagramGroupDescriptor descriptor = new AlfaDiagramGroupDescriptor(grid, obj, dm);
            grid.SelectedObject = descriptor;
            descriptor.OnMemberChangeEvent += OnNodeChanged;
            descriptor.OnMethodChangeEvent += OnNodeMethodChanged;
        }
        else if (aNode.Tag is AlfaDiagram)
        {
            AlfaDiagram dgObj = (AlfaDiagram)aNode.Tag;

            // A diagram is shown in the grid only when GetParentGroup finds its group and the
            // diagram is a toolbox item.
            AlfaDiagramGroup grObj = GetParentGroup(aNode);
            if (grObj != null && dgObj.IsToolbox)
            {
                AlfaDesignDiagramDescriptor descriptor = new AlfaDesignDiagramDescriptor(grid, dgObj, grObj);
                grid.SelectedObject = descriptor;
                descriptor.OnMemberChangeEvent += OnNodeChanged;
                descriptor.OnMethodChangeEvent += OnNodeMethodChanged;
            }
        }
    }

    // DesignInfo - this object can be modofied only in grid construction and only because the state is not serialized
    private AlfaDesignDiagramDefInfo designInfo = new AlfaDesignDiagramDefInfo();

    #endregion

    #region Event handlers

    /// <summary>
    /// Data controller event handler.
    /// Sets changes as parameter of module.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event parameters.</param>
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
        // Handles property edits from the bound descriptor. aPrepNode and aPrepObj start as the
        // selected node and its object; branches that rebuild part of the tree redirect them to
        // the rebuilt parent and the object to reselect, and both go to PrepareTreeUpdate at the
        // end. Example: editing a definition's Group rebuilds all of descrRoot, and the
        // definition's node, now under its new folder, becomes SelectedNode.
        state.Clear();
        state.GridChanged = true;

        AlfaExplNode aNode = SelectedNode;
        AlfaExplNode aPrepNode = aNode;
        object aPrepObj = aNode.Tag;

        if (aNode.Tag is AlfaDiagramDescription)
        {
            AlfaDiagramDescription aaObj = (AlfaDiagramDescription)aNode.Tag;

            // Name changes reach the tree and grid caption here; SetNodeProperties then refreshes
            // picture and text, so accessibility edits also show up.
            aNode.Text = aaObj.Name;
            grid.Caption = aaObj.Name;
            SetNodeProperties(aNode, aaObj);
            SetChanges(aNode.Tag);

            if (e.Property.Name == "Group")
            {
                BuildDescriptionNodes(descrRoot, aaObj);
                aPrepNode = descrRoot;
                aPrepObj = aaObj;

                state.TreeChanged = true;
            }
            else if (e.Property.Name == "CustomButtons" || e.Property.Name == "Buttons" || e.Property.Name == tagNodes || e.Property.Name == tagConnections || e.Property.Name == "ConnectedDiagrams")
            {
                // The property names compared include tagNodes and tagConnections, whose values
                // match the collection property names; for these collection properties only this
                // definition's node is rebuilt, keeping category expansion through
                // BuildDescriptionNode, and the definition itself stays selected.
                BuildDescriptionNode(aNode, aaObj, aaObj);
                aPrepNode = aNode;
                aPrepObj = aaObj;

                state.TreeChanged = true;
            }
        }
        else if (aNode.Tag is AlfaDiagramGroup)
        {
            // For groups only the node text and grid caption are refreshed.
            AlfaDiagramGroup aaObj = (AlfaDiagramGroup)aNode.Tag;

            aNode.Text = aaObj.Name;
            grid.Caption = aaObj.Name;
        }
        else if (aNode.Tag is AlfaDiagram)
        {
            AlfaDiagram aaObj = (AlfaDiagram)aNode.Tag;

            // An edited ItemName is trimmed, e.g. "  Box " becomes "Box", before it is shown.
            if (e.Property.Name == "ItemName")
            {
                aaObj.ItemName = aaObj.ItemName.Trim();
            }

            aNode.Text = aaObj.ItemName;
            grid.Caption = aaObj.ItemName;

            // Check if parent node must be changed.
            if (e.Property.Name == "DesignGroup")
            {
                // A DesignGroup change moves the diagram into another folder, so the custom items
                // subtree is rebuilt from customItemsGroup with the diagram as selection object.
                BuildGroupNode(customItemsRoot, customItemsGroup, aaObj);
                aPrepNode = customItemsRoot;
                aPrepObj = aaObj;
                state.TreeChanged = true;
            }
            SetChanges(aaObj);
        }
        else if (aNode.Tag is AlfaNodeGroup)
        {
            // Node groups, queries and connected diagrams live inside a definition, so the change
            // is reported against the owning definition found by GetParentDescription.
            AlfaNodeGroup aaObj = (AlfaNodeGroup)aNode.Tag;
            aNode.Text = aaObj.ShowName;
            AlfaDiagramDescription dDef = GetParentDescription(aNode);
            SetChanges(dDef);
        }
        else if (aNode.Tag is AlfaDiagramQueryDescription)
        {
            AlfaDiagramQueryDescription aaObj = (AlfaDiagramQueryDescription)aNode.Tag;
            aNode.Text = aaObj.ShowName;
            AlfaDiagramDescription dDef = GetParentDescription(aNode);
            SetChanges(dDef);
        }
        else if (aNode.Tag is ConnectedDiagramDescription)
        {
            ConnectedDiagramDescription aaObj = (ConnectedDiagramDescription)aNode.Tag;
            aNode.Text = aaObj.ShowName;
            AlfaDiagramDescription dDef = GetParentDescription(aNode);
            SetChanges(dDef);
        }
        else if (aNode.Tag is AlfaButtonDescription || aNode.Tag is AlfaNodeDescription || aNode.Tag is AlfaConnectionDescription)
        {
            // For buttons, node and connection descriptions the owning definition is reported and
            // SetNodeProperties refreshes the node from its own Tag, which updates the text.
            AlfaDiagramDescription dDef = GetParentDescription(aNode);
            SetChanges(dDef);
            SetNodeProperties(aNode, aPrepObj);
        }

        PrepareTreeUpdate(aPrepNode, aPrepObj);

        state.GridChanged = true;
    }

    /// <summary>
    /// Data controller event handler for method calls.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event parameters.</param>
    public void OnNodeMethodChanged(object sender, AlfaDEventArgs e)
    {
        // Method calls from a descriptor are reported only for diagrams; other selected objects
        // produce no SetChanges call.
        state.Clear();
        state.GridChanged = true;

        AlfaExplNode aNode = SelectedNode;
        if (aNode.Tag is AlfaDiagram)
        {
            AlfaDiagram aaObj = aNode.Tag as AlfaDiagram;
            SetChanges(aaObj);
        }
    }
    #endregion


    #region Designer commands

    #region Context menu

    /// <summary>
    /// Fills designer context menu for a particular node.
    /// </summary>
    /// <param name="aMenu"></param>
    /// <param name="aNode"></param>
    public void FillContextMenu(PrideRen.Expand.WebDesignerMenu aMenu, AlfaExplNode aNode)
    {
        // Object-specific entries come first, then Save As in design mode, then cut, copy, paste
        // and delete, then navigation. Each Can check decides whether an entry is added at all,
        // and the matching Ce method then sets its Enabled flag.
        if (aNode == null)
        {
            return;
        }

        FillObjectContextMenu(aMenu, aNode);

        PrideRen.Expand.WebDesignerMenuItem menuEntry = null;

        if (aNode.Tag != null && IsDesignMode)
        {
            // Save As is enabled only outside of diagram descriptions.
            AlfaDiagramDescription dodef = GetParentDescription(aNode);
            // GetParentDescription is null for nodes outside any definition, including a
            // definition node itself, so a whole definition can be saved but its categories and
            // items cannot.
            if (dodef == null) 
            {
                menuEntry = aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
                aMenu.AddSeparator();
            }
        }

        if (CanCreateCutEntry(aNode))
        {
            menuEntry = aMenu.CreateCutItem();
            CeCut(menuEntry);
        }

        if (CanCreateCopyEntry(aNode))
        {
            menuEntry = aMenu.CreateCopyItem();
            CeCopy(menuEntry);
        }

        if (CanCreatePasteEntry(aNode))
        {
            menuEntry = aMenu.CreatePasteItem();
            CePaste(menuEntry);
        }

        if (CanCreateDeleteEntry(aNode))
        {
            menuEntry = aMenu.CreateDeleteItem();
            CeDelete(menuEntry);
        }

        aMenu.CreateNavigationMenu();
    }

    /// <summary>
    /// Fills object part of context menu for a node.
    /// </summary>
    /// <param name="aMenu">Rda menu.</param>
    /// <param name="aNode">Explorer node.</param>
    public void FillObjectContextMenu(PrideRen.Expand.WebDesignerMenu aMenu, AlfaExplNode aNode)
    {
        // Marker strings and model objects lead to different entries. The root offers file
        // commands in design mode; the definitions root and definition folders offer New
        // Definition in design mode and a custom definition in any mode; design-group folders
        // offer a custom item template; the toolbox items root offers a new group.
        object obj = aNode.Tag;

        string aTag = obj as string;
        if (aTag != null)
        {
            if (aTag == tagToolDiagramsRoot)
            {
                if (IsDesignMode)
                {
                    aMenu.AddItem(Tr.Translate("Read from File..."), "CmReadFromFile");
                    aMenu.AddItem(Tr.Translate("Merge from File(s)..."), "CmMergeFromFiles");
                    aMenu.AddItem(Tr.Translate("Save Changes for Date..."), "CmSaveChangesByDate");
                    aMenu.AddSeparator();
                }
            }
            else if (aTag == tagDiagramDefRoot)
            {
                if (IsDesignMode)
                {
                    aMenu.AddItem(Tr.Translate("New Definition"), "CmNewDescription");
                }

                string caption = Tr.Translate("Create New Custom Diagram Definition") + "...";
                aMenu.AddItem(caption, "CmNewCustomDescription");

                aMenu.AddSeparator();
            }
            else if (aTag == tagDDGroupNode)
            {
                if (IsDesignMode)
                {
                    aMenu.AddItem(Tr.Translate("New Definition"), "CmNewDescription");
                }

                string caption = Tr.Translate("Create New Custom Diagram Definition") + "...";
                aMenu.AddItem(caption, "CmNewCustomDescription");

                aMenu.AddSeparator();
            }
            else if (aTag == tagTBItemGroupNode)
            {
                aMenu.AddItem(Tr.Translate("Create New Custom Diagram Item Template") + "...", "CmNewCustomItem");

                aMenu.AddSeparator();
            }
            else if (aTag == tagToolboxItems)
            {
                aMenu.AddItem(Tr.Translate("New Group"), "CmNewGroup");
                aMenu.AddSeparator();
            }
        }
        else
        {
            AlfaDiagramGroup dgGr = obj as AlfaDiagramGroup;
            if (dgGr != null)
            {
                // The custom items group is recognized here by its Name "CustomItems", while tree
                // building compares it by reference with customItemsGroup; both tests must keep
                // pointing at the same group.
                if (dgGr.Name == "CustomItems")
                {
                    aMenu.AddItem(Tr.Translate("Create New Custom Diagram Item Template") + "...", "CmNewCustomItem");
                }
                else
                {
                    // Other groups get CmNewDiagram, which creates a plain toolbox item with a
                    // generated name.
                    aMenu.AddItem(Tr.Translate("New Item"), "CmNewDiagram");
                }
            }
            else if (obj is AlfaDiagram)
            {
                aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                aMenu.AddSeparator();
                aMenu.AddItem(Tr.Translate("Design Diagram Item Template") + "...", "CmEditItem");
            }
            else if (obj is AlfaDiagramDescription)
            {
                aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                aMenu.AddSeparator();
            }
            else if (obj is AlfaNodeDescriptionArray)
            {
                // New Node, New Connection, New Toolbox Item and New Shape go through the selector
                // set up in PreprocessEvent; the query and connected diagram commands below create
                // empty entries at once.
                aMenu.AddItem(Tr.Translate("New Node") + "...", "CmNewNode");
            }
            else if (obj is AlfaConnectionDescriptionArray)
            {
                aMenu.AddItem(Tr.Translate("New Connection") + "...", "CmNewConFromClass");
            }
            else if (obj is CustomButtonDescriptionArray)
            {
                // Keep the CustomButtonDescriptionArray check ahead of the
                // AlfaButtonDescriptionArray one, as in CmDelete and CmPaste, so the toolbox items
                // category matches its own branch even if the first type derives from the second.
                aMenu.AddItem(Tr.Translate("New Toolbox Item") + "...", "CmNewCustomButton");
            }
            else if (obj is AlfaButtonDescriptionArray)
            {
                aMenu.AddItem(Tr.Translate("New Shape") + "...", "CmNewStandardButton");
            }
            else if (obj is AlfaDiagramQueryDescriptionArray)
            {
                aMenu.AddItem(Tr.Translate("New Default Objects Query"), "CmNewDiagramQuery");
            }
            else if (obj is ConnectedDiagramDescriptionArray)
            {
                aMenu.AddItem(Tr.Translate("New Connected Diagram"), "CmNewConnectedDiagram");
            }
            else if (obj is AlfaNodeDescription)
            {
                aMenu.AddItem(Tr.Translate("New Node Group"), "CmNewNodeGroup");
            }
        }
    }

    /// <summary>
    /// Determines whether the cut entry can be created for a node.
    /// </summary>
    /// <param name="aNode">Explorer node.</param>
    public bool CanCreateCutEntry(AlfaExplNode aNode)
    {
        // Cut, copy and delete share one rule: the node must carry a model object, so untagged
        // nodes and string-tagged folders and roots get none of these entries.
        if (aNode.Tag != null && !(aNode.Tag is string))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether the copy entry can be created for a node.
    /// </summary>
    /// <param name="aNode">Explorer node.</param>
    public bool CanCreateCopyEntry(AlfaExplNode aNode)
    {
        if (aNode.Tag != null && !(aNode.Tag is string))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether the delete entry can be created for a node.
    /// </summary>
    /// <param name="aNode">Explorer node.</param>
    public bool CanCreateDeleteEntry(AlfaExplNode aNode)
    {
        if (aNode.Tag != null && !(aNode.Tag is string))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether the paste entry can be created for a node.
    /// </summary>
    /// <param name="aNode">Explorer node.</param>
    public bool CanCreatePasteEntry(AlfaExplNode aNode)
    {
        // Paste is not offered on the toolbox items root or on a standard button, and elsewhere
        // only while the clipboard string is not blank. It can still be offered on string-tagged
        // nodes that CmPaste does not handle, where pasting then changes nothing.
        if (aNode.Tag is string && aNode.Tag as string == tagToolboxItems)
        {
            return false;
        }

        if (aNode.Tag is AlfaButtonDescription && ((AlfaButtonDescription)aNode.Tag).IsStandard)
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(ModelSource.ExpandManager.Clipboard))
        {
            return true;
        }

        return false;
    }


    #endregion //#region Context menu
    #region Save commands

    /// <summary>
    /// Determines prompt for a command.
    /// </summary>
    /// <param name="aCmd">Command.</param>
    /// <returns>Prompt.</returns>
    public override string GetCommandPrompt(string aCmd)
    {
        // Returns the confirmation text for CmDelete only; any other command, or no selected
        // object, yields an empty string. The type checks follow the same order as CmDelete, and
        // whole-category prompts name the owning definition's ShowName.
        if (SelectedNode == null || SelectedNode.Tag == null)
        {
            return "";
        }

        if (aCmd == "CmDelete")
        {
            AlfaExplNode node = SelectedNode;
            object obj = node.Tag;

            AlfaDiagramGroup group = obj as AlfaDiagramGroup;
            if (group != null)
            {
                return String.Format(Tr.Translate("The diagram group '{0}' and all its diagrams will be irrevocably deleted. Are you sure to delete the diagram group?"), group.Name);
            }

            AlfaDiagram diag = obj as AlfaDiagram;
            if (diag != null)
            {
                return String.Format(Tr.Translate("The diagram '{0}' will be irrevocably deleted. Are you sure that you want to delete the diagram?"), diag.Name);
            }

            AlfaDiagramDescription dDesc = obj as AlfaDiagramDescription;
            if (dDesc != null)
            {
                return String.Format(Tr.Translate("The diagram description '{0}' will be irrevocably deleted. Are you sure that you want to delete the diagram description?"), dDesc.Name);
            }

            AlfaNodeDescription nDesc = obj as AlfaNodeDescription;
            if (nDesc != null)
            {
                return String.Format(Tr.Translate("The node description '{0}' will be irrevocably deleted. Are you sure that you want to delete the node description?"), nDesc.ShowName);
            }

            AlfaNodeGroup nGroup = obj as AlfaNodeGroup;
            if (nGroup != null)
            {
                return String.Format(Tr.Translate("The node group description '{0}' will be irrevocably deleted. Are you sure that you want to delete the node group description?"), nGroup.ShowName);
            }

            if (obj is AlfaNodeDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                return String.Format(Tr.Translate("All node descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete node descriptions?"), dDef.ShowName);
            }

            AlfaConnectionDescription coDesc = obj as AlfaConnectionDescription;
            if (coDesc != null)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                return String.Format(Tr.Translate("The connection description '{0}' will be irrevocably deleted. Are you sure that you want to delete the connection description?"), coDesc.ShowName);
            }

            if (obj is AlfaConnectionDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                return String.Format(Tr.Translate("All connection descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete connection descriptions?"), dDef.ShowName);
            }

            AlfaButtonDescription bnDesc = obj as AlfaButtonDescription;
            if (bnDesc != null)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                string ttEntry = String.Format(Tr.Translate("The button description '{0}' will be irrevocably deleted. Are you sure that you want to delete the button description?"), bnDesc.ShowName);
                // Entries that are neither standard nor designed shapes come from the toolbox
                // items category, so they get the toolbox item wording.
                if (!bnDesc.IsStandard && !bnDesc.IsDesignedShape)
                {
                    ttEntry = String.Format(Tr.Translate("The toolbox item description '{0}' will be irrevocably deleted. Are you sure that you want to delete the toolbox item?"), bnDesc.ShowName);
                }
                return ttEntry;
            }

            if (obj is CustomButtonDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                return String.Format(Tr.Translate("All toolbox item descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete toolbox item descriptions?"), dDef.ShowName);
            }

            if (obj is AlfaButtonDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                return String.Format(Tr.Translate("All button descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete button descriptions?"), dDef.ShowName);
            }

            AlfaDiagramQueryDescription quDesc = obj as AlfaDiagramQueryDescription;
            if (quDesc != null)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                return String.Format(Tr.Translate("The query description '{0}' will be irrevocably deleted. Are you sure that you want to delete the query description?"), quDesc.ShowName);
            }

            if (obj is AlfaDiagramQueryDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                return String.Format(Tr.Translate("All query descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete query descriptions?"), dDef.ShowName);
            }

            ConnectedDiagramDescription cdDesc = obj as ConnectedDiagramDescription;
            if (cdDesc != null)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                return String.Format(Tr.Translate("The connected diagram description '{0}' will be irrevocably deleted. Are you sure that you want to delete the query description?"), cdDesc.ShowName);
            }

            if (obj is ConnectedDiagramDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                return String.Format(Tr.Translate("All connected diagram descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete query descriptions?"), dDef.ShowName);
            }
        }

        return "";
    }

    /// <summary>
    /// Can create delete entry.
    /// </summary>
    private void CeDelete(PrideRen.Expand.WebDesignerMenuItem anItem)
    {
        // In light design mode only Public objects can be deleted; otherwise the entry's Enabled
        // flag is left as the menu created it, apart from the custom templates node, which is
        // disabled in every mode. In design mode that node is the custom items group's own node.
        AlfaExplNode selNode = SelectedNode;

        if (IsDesignLightMode && selNode.Tag is IAlfaDesignLightInfo)
        {
            anItem.Enabled = (((IAlfaDesignLightInfo)selNode.Tag).Accessibility == AlfaAccessibility.Public);
        }

        // Delete command is not enabled when this is the node Custom Diagram Item Templates.
        if (selNode == customItemsRoot)
        {
            anItem.Enabled = false;
        }
    }

    /// <summary>
    /// Can create cut entry.
    /// </summary>
    private void CeCut(PrideRen.Expand.WebDesignerMenuItem anItem)
    {
        // Cut follows the delete rules and additionally excludes groups; when CeDelete has already
        // disabled the entry nothing further is checked.
        CeDelete(anItem);
        if (anItem.Enabled)
        {
            AlfaExplNode selNode = SelectedNode;
            if (selNode == null)
            {
                return;
            }

            if (selNode.Tag is AlfaDiagramGroup)
            {
                anItem.Enabled = false;
            }
        }
    }

    /// <summary>
    /// Can create copy entry.
    /// </summary>
    private void CeCopy(PrideRen.Expand.WebDesignerMenuItem anItem)
    {
        // Copy starts enabled and is turned off only for diagram group nodes.
        anItem.Enabled = true;

        AlfaExplNode selNode = SelectedNode;
        if (selNode == null)
        {
            return;
        }

        if (selNode.Tag is AlfaDiagramGroup)
        {
            anItem.Enabled = false;
        }
    }

    /// <summary>
    /// Can create  paste entry.
    /// </summary>
    private void CePaste(PrideRen.Expand.WebDesignerMenuItem anItem)
    {
        // Enabled exactly when the clipboard string is not blank, the same test
        // CanCreatePasteEntry used to add the entry.
        anItem.Enabled = false;

        if (string.IsNullOrWhiteSpace(ModelSource.ExpandManager.Clipboard))
        {
            return;
        }

        anItem.Enabled = true;
    }

    #region Copy, Cut and Delete support

    /// <summary>
    /// Performs copy operation.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    private void CmCopy(PrideRen.PresentationEvent ev)
    {
        // Serializes the selected object with GetObjectXml and stores the string in
        // ms.ExpandManager.Clipboard. String-tagged nodes are skipped, and objects that are not
        // IAlfaXmlSerializable leave the clipboard as it was. Errors are stored in state rather
        // than thrown.
        state.Clear();

        try
        {
            AlfaExplNode node = SelectedNode;

            if (node == null || node.Tag is string)
            {
                return;
            }

            object tag = node.Tag;

            if (tag is IAlfaXmlSerializable)
            {
                string aResult = GetObjectXml((IAlfaXmlSerializable)tag);
                ms.ExpandManager.Clipboard = aResult;
            }
        }

        catch (Exception anException)
        {
            state.SetError(anException);
        }
    }

    /// <summary>
    /// Performs cut operation.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    private void CmCut(PrideRen.PresentationEvent ev)
    {
        // Cut is copy followed by delete on the same SelectedNode; once the delete removes the
        // object from the model and tree, the clipboard holds its only serialized form.
        state.Clear();
        AlfaExplNode selNode = SelectedNode;
        if (selNode == null || selNode.Tag == null)
        {
            return;
        }

        CmCopy(ev);
        CmDelete(ev);
    }

    /// <summary>
    /// Performs delete operation.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    public void CmDelete(PrideRen.PresentationEvent ev)
    {
        // Removes the selected object by type. Groups, diagrams and definitions are removed
        // through dm and reported with SetChanges(null); objects inside a definition are removed
        // from their owning collection and the definition is reported. After a single removal the
        // parent node is selected; a category node instead has its collection and tree children
        // cleared and stays selected. Each branch changes the model before the tree.
        state.Clear();

        if (SelectedNode == null || SelectedNode.Tag == null)
        {
            return;
        }

        try
        {
            AlfaExplNode node = SelectedNode;

            AlfaExplNode pNode = SelectedNode.Parent as AlfaExplNode;

            object obj = node.Tag;
            AlfaDiagramGroup group = obj as AlfaDiagramGroup;
            if (group != null)
            {
                dm.RemoveGroup(group);
                pNode.Nodes.Remove(node);
                SetChanges(null);
                SelectNode(pNode);
                return;
            }

            AlfaDiagram diag = obj as AlfaDiagram;
            if (diag != null)
            {
                dm.RemoveDiagram(diag);
                pNode.Nodes.Remove(node);
                SetChanges(null);
                SelectNode(pNode);
                return;
            }

            AlfaDiagramDescription dDesc = obj as AlfaDiagramDescription;
            if (dDesc != null)
            {
                dm.RemoveDiagramDef(dDesc);
                pNode.Nodes.Remove(node);
                SetChanges(null);
                SelectNode(pNode);
                return;
            }

            AlfaNodeDescription nDesc = obj as AlfaNodeDescription;
            if (nDesc != null)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                dDef.Nodes.Remove(nDesc);
                SetChanges(dDef);
                pNode.Nodes.Remove(node);
                SelectNode(pNode);
                return;
            }

            if (obj is AlfaNodeDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                // Clearing a whole category keeps the category node; only the collection entries
                // and their child nodes go.
                dDef.Nodes.Clear();
                SetChanges(dDef);
                node.Nodes.Clear();
                return;
            }

            AlfaNodeGroup nGroup = obj as AlfaNodeGroup;
            if (nGroup != null)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                // A node group's parent node carries the AlfaNodeDescription that owns it, so the
                // group is removed from that description's Groups.
                AlfaNodeDescription nd = node.Parent.Tag as AlfaNodeDescription;
                nd.Groups.Remove(nGroup);
                SetChanges(dDef);
                pNode.Nodes.Remove(node);
                SelectNode(pNode);
                return;
            }

            AlfaConnectionDescription coDesc = obj as AlfaConnectionDescription;
            if (coDesc != null)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                dDef.Connections.Remove(coDesc);
                SetChanges(dDef);
                pNode.Nodes.Remove(node);
                SelectNode(pNode);
                return;
            }

            if (obj is AlfaConnectionDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                dDef.Connections.Clear();
                SetChanges(dDef);
                node.Nodes.Clear();
                return;
            }

            AlfaButtonDescription bnDesc = obj as AlfaButtonDescription;
            if (bnDesc != null)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                // A button is removed from the list its kind belongs to, matching the filters the
                // tree uses for the Shapes and Toolbox Items categories.
                if (bnDesc.IsStandard || bnDesc.IsDesignedShape)
                {
                    dDef.Buttons.Remove(bnDesc);
                }
                else
                {
                    dDef.CustomButtons.Remove(bnDesc);
                }
                SetChanges(dDef);
                pNode.Nodes.Remove(node);
                SelectNode(pNode);
                return;
            }

            if (obj is CustomButtonDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                dDef.CustomButtons.Clear();
                SetChanges(dDef);
                node.Nodes.Clear();
                return;
            }

            if (obj is AlfaButtonDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                dDef.Buttons.Clear();
                SetChanges(dDef);
                node.Nodes.Clear();
                return;
            }

            AlfaDiagramQueryDescription quDesc = obj as AlfaDiagramQueryDescription;
            if (quDesc != null)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                dDef.Queries.Remove(quDesc);
                SetChanges(dDef);
                pNode.Nodes.Remove(node);
                SelectNode(pNode);
                return;
            }

            if (obj is AlfaDiagramQueryDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                dDef.Queries.Clear();
                SetChanges(dDef);
                node.Nodes.Clear();
                return;
            }

            ConnectedDiagramDescription cdDesc = obj as ConnectedDiagramDescription;
            if (cdDesc != null)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                dDef.ConnectedDiagrams.Remove(cdDesc);
                SetChanges(dDef);
                pNode.Nodes.Remove(node);
                SelectNode(pNode);
                return;
            }

            if (obj is ConnectedDiagramDescriptionArray)
            {
                AlfaDiagramDescription dDef = GetParentDescription(node);
                dDef.ConnectedDiagrams.Clear();
                SetChanges(dDef);
                node.Nodes.Clear();
                return;
            }
        }
        catch (Exception anException)
        {
            state.SetError(anException);
        }
    }

    /// <summary>
    /// Performs Read from File command.
    /// </summary>
    /// <param name="ev">The respective event.</param>
    /// <param name="aStream">The selected resource file.</param>
    public void CmReadFromFile(PresentationEvent ev, Stream aStream)
    {
        // Replaces the live model with the content of one file: the view manager is cleared, the
        // stream is read as UTF-8 XML, the tree is rebuilt with nothing selected, and the root is
        // selected, expanded and scrolled into view. Errors land in state through the catch below.
        state.Clear();
        try
        {
            AlfaViewManager vManager = ms.ViewManager;

            // Clear the current live diagram models.
            vManager.Clear();
            vManager.EmptyBySave = true;

            // Read diagram models form a selected file.
            XmlTextReader reader = new XmlTextReader(new StreamReader(aStream, Encoding.UTF8));
            // With XmlResolver set to null the reader does not fetch external DTDs or entities
            // referenced by the file.
            reader.XmlResolver = null;
            vManager.ReadXml(reader);

            RescanTree(null);

            SetChanges(null);

            AlfaExplNode node = root;
            SelectNode(node);
            node.IsExpanded = true;
            node.EnsureVisible();
        }

        catch (Exception anException)
        {
            state.SetError(anException);
        }

    }

    /// <summary>
    /// Performs Merge From File(s) command.
    /// </summary>
    /// <param name="ev">The respective event.</param>
    /// <param name="streams">The selected files.</param>
    public void CmMergeFromFiles(PresentationEvent ev, List<Stream> streams)
    {
        // Each stream is read into its own fresh AlfaViewManager and merged into the live one.
        // mrgCnt counts the files whose MergeContent returned true, and the tree is rebuilt only
        // when it is above zero. Example: three files of which two merge with a true result give
        // mrgCnt 2 and a single rescan; three false results leave the tree alone.
        state.Clear();
        try
        {
            // Get the diagram manager as a view manager.
            AlfaViewManager vMggg = ms.ViewManager;
            int mrgCnt = 0;

            // Read diagram models form a selected tree of files.
            for (int i = 0; i < streams.Count; i++)
            {
                // A separate manager per file keeps each file's content apart until MergeContent
                // folds it into the live manager.
                AlfaViewManager vMgg = new AlfaViewManager(ModelSource);
                XmlTextReader rrd = new XmlTextReader(new StreamReader(streams[i], Encoding.UTF8));
                rrd.XmlResolver = null;
                vMgg.ReadXml(rrd);

                bool mrgCont = vMggg.MergeContent(vMgg);
                if (mrgCont)
                {
                    mrgCnt = mrgCnt + 1;
                }
            }

            if (mrgCnt > 0)
            {
                RescanTree(null);
                AlfaExplNode node = root;
                SelectNode(node);
                node.IsExpanded = true;
                node.EnsureVisible();
                SetChanges(null);
            }
        }

        catch (Exception anException)
        {
            state.SetError(anException);
        }

    }

    /// <summary>
    /// Prerforms Save Changes by Date command.
    /// </summary>
    /// <param name="ev">The respective event.</param>
    private void CmSaveChangesByDate(PresentationEvent ev)
    {
        // Writes every live object changed after a chosen date into a temporary XML file returned
        // as the action result. tmpInstance must hold the "Date" member; when tmpInstance is null
        // the command does nothing.
        state.Clear();
        if (tmpInstance == null)
        {
            return;
        }

        AlfaXmlWriter xmlFile = null;

        try
        {
            // Get the date and time from the input parameter.
            DateTime aTimeStamp = ms.Context.GetDateTimeValue(tmpInstance, "Date");
            // DateTime.MinValue is rejected along with any date after DateTime.Today; the "Invalid
            // Date" exception lands in the catch below and becomes the state error.
            if (aTimeStamp == DateTime.MinValue || aTimeStamp > DateTime.Today)
            {
                throw new AlfaSolutionException(Tr.Translate("Invalid Date"));
            }

            AlfaViewManager viewManager = ModelSource.ViewManager;

            // Read tehe changed live diagram models.
            IxviDexInfoFilter aInfoFilter = new IxviDexInfoFilter();
            // The chosen timestamp becomes the filter's UpdatedAfter value, so
            // GetChangedObjectsByFilter selects by that moment.
            aInfoFilter.UpdatedAfter = aTimeStamp;
            AlfaObjectArray viewObjects = viewManager.GetChangedObjectsByFilter(aInfoFilter);
            // When nothing matches the filter the user gets an info message and no file is
            // created.
            if (viewObjects.Count == 0)
            {
                state.InfoMessage = Tr.Translate("No changes have been found.");
                return;
            }

            // Day and month are padded to two digits with D2, so day 5 of month 3 gives "05_03_"
            // followed by the year.
            string dStr = aTimeStamp.Day.ToString("D2") + "_" + aTimeStamp.Month.ToString("D2") + "_" + aTimeStamp.Year.ToString();
            string fileName = "DiagramModel_Changes_" + dStr + ".xml";
            fileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fileName);
            // The path is registered in TmpFiles and set as ev.ActionInfo.ResultFile before the
            // file is written.
            TmpFiles.Add(fileName);

            // Save as result the result file of the save operation.
            AlfaButton aButton = new AlfaButton(ButtonOperation.Save);
            ev.ActionInfo = new AlfaActionInfo(aButton);
            ev.ActionInfo.ResultFile = fileName;

            // Make a file the resource files.
            xmlFile = new AlfaXmlWriter(fileName, Encoding.UTF8);
            xmlFile.WriteStartDocument();
            // This root element name differs from the "TorlafenDiagramModel" root written by Save
            // As.
            xmlFile.WriteStartElement("BriritorDiagramModel");
            // Each changed object is cast to AlfaObjectDef; any other element type throws
            // InvalidCastException, which the catch stores in state, and the finally still closes
            // the writer.
            for (int i = 0; i < viewObjects.Count; i++)
            {
                ((AlfaObjectDef)viewObjects[i]).WriteXml(xmlFile);
            }

            xmlFile.WriteEndElement();
            xmlFile.WriteEndDocument();
        }

        catch (Exception anException)
        {
            state.SetError(anException);
        }

        finally
        {
            if (xmlFile != null)
            {
                xmlFile.Close();
            }
        }
    }

    /// <summary>
    /// Performs Show Usage command.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    protected override void CmShowObjectUsage(PresentationEvent ev)
    {
        // Only tags that implement IDefAttributes are analysed; for other nodes the command ends
        // without any message. The analyzer's usage dataset becomes the report when it has rows,
        // otherwise an info message is shown.
        state.Clear();
        if (SelectedNode == null)
        {
            return;
        }

        try
        {
            AlfaViewManager viewManager = ModelSource.ViewManager;
            AlfaExplNode selNode = SelectedNode;
            IDefAttributes defObj = null;
            if (selNode.Tag is IDefAttributes)
            {
                defObj = (IDefAttributes)selNode.Tag;
            }

            if (defObj != null)
            {
                List<IDefAttributes> defObjLst = new List<IDefAttributes>();
                defObjLst.Add(defObj);
                AlfaMMAnalyzer analyzer = new AlfaMMAnalyzer(ms);
                analyzer.GetObjectsUsage("", defObjLst);

                if (!AlfaDataSet.IsNullOrEmpty(analyzer.UsageDataSet))
                {
                    state.ReportDataSet = analyzer.UsageDataSet;
                }
                else
                {
                    state.InfoMessage = Tr.Translate("No usage has been found");
                }
            }
        }
        catch (Exception anException)
        {
            state.SetError(anException);
        }
    }

    /// <summary>
    /// Builds the base file name for Save As from the node's tag. Group folders add the folder
    /// text, and objects add a prefix and their name. Any other tag falls back to
    /// "BriritorDiagrams".
    /// </summary>
    public static string GetFileName(object aNodeTag, string aNodeText)
    {
        // Example: a definition named "Flow" gives "Def-Flow", a definition folder with text
        // "Sales" gives "DiagramDefs_Sales", and a toolbox group named "Basic" gives
        // "Group-Basic"; a model object of another type keeps "BriritorDiagrams".
        string fName = "BriritorDiagrams";

        string aTag = aNodeTag as string;
        if (aTag != null)
        {
            if (aTag == tagToolDiagramsRoot)
            {
                fName = "Diagrams";
            }
            else if (aTag == tagDiagramDefRoot)
            {
                fName = "DiagramDefs";
            }
            else if (aTag == tagToolboxItems)
            {
                fName = "DiagramToolboxes";
            }
            else if (aTag == tagTBItemGroupNode)
            {
                fName = "DiagramToolboxes_" + aNodeText;
            }
            else if (aTag == tagDDGroupNode)
            {
                fName = "DiagramDefs_" + aNodeText;
            }
        }
        else
        {
            AlfaDiagramDescription dcObj = aNodeTag as AlfaDiagramDescription;
            if (dcObj != null)
            {
                fName = "Def-" + dcObj.Name;
            }
            else
            {
                AlfaDiagramGroup dgObj = aNodeTag as AlfaDiagramGroup;
                if (dgObj != null)
                {
                    fName = "Group-" + dgObj.Name;
                }
                else
                {
                    AlfaDiagram diagObj = aNodeTag as AlfaDiagram;
                    if (diagObj != null)
                    {
                        fName = "Item-" + diagObj.Name;
                    }
                }
            }
        }

        return fName;
    }

    /// <summary>
    /// Writes the Save As document for a node into aFileName, choosing the writer helper by the
    /// same tag tests as GetFileName. The writer is created before the dispatch, so a tag that
    /// matches no branch, or a folder whose group is not found, still leaves a created file with
    /// nothing written; the finally closes the writer on every path.
    /// </summary>
    public static void WriteObjectXmlDocument(AlfaDiagramManager dm, string aFileName, object aNodeTag, string aNodeText)
    {
        AlfaXmlWriter xmlWriter = null;

        try
        {
            xmlWriter = new AlfaXmlWriter(aFileName, Encoding.UTF8);

            string aTag = aNodeTag as string;
            if (aTag != null)
            {
                if (aTag == tagToolDiagramsRoot)
                {
                    WriteAllObjectsXmlDocument(xmlWriter, dm);
                }
                else if (aTag == tagDiagramDefRoot)
                {
                    // A null group selects all definitions in dm.DiagramDefs.
                    WriteDescriptionsXmlDocument(xmlWriter, dm, null);
                }
                else if (aTag == tagToolboxItems)
                {
                    WriteAllToolboxItemsXmlDocument(xmlWriter, dm);
                }
                else if (aTag == tagTBItemGroupNode)
                {
                    WriteToolboxItemsXmlDocument(xmlWriter, dm, aNodeText);
                }
                else if (aTag == tagDDGroupNode)
                {
                    // The folder text is the group key; the lookup uses
                    // GetDescriptionGroupDictionary(true) whatever mode the designer runs in.
                    WriteDescriptionsXmlDocument(xmlWriter, dm, aNodeText);
                }
            }
            else
            {
                AlfaDiagramDescription dcObj = aNodeTag as AlfaDiagramDescription;
                if (dcObj != null)
                {
                    WriteDescriptionXmlDocument(xmlWriter, dcObj);
                }
                else
                {
                    AlfaDiagramGroup dgObj = aNodeTag as AlfaDiagramGroup;
                    if (dgObj != null)
                    {
                        WriteDiagramGroupXmlDocument(xmlWriter, dgObj);
                    }
                    else
                    {
                        AlfaDiagram diagObj = aNodeTag as AlfaDiagram;
                        if (diagObj != null)
                        {
                            WriteDiagramXmlDocument(xmlWriter, diagObj);
                        }
                    }
                }
            }
        }
        finally
        {
            if (xmlWriter != null)
            {
                xmlWriter.Close();
            }
        }
    }

    #region Writer helpers

    /// <summary>
    /// Writes one AlfaDiagramModel element holding every definition, then each Toolbox group
    /// followed by its diagrams. Diagrams are written as siblings after their group element, not
    /// nested inside it, and groups without Toolbox set are skipped.
    /// </summary>
    private static void WriteAllObjectsXmlDocument(AlfaXmlWriter writer, AlfaDiagramManager dm)
    {
        writer.WriteStartDocument();

        writer.WriteStartElement("AlfaDiagramModel");

        // write definitions
        foreach (AlfaDiagramDescription dd in dm.DiagramDefs)
        {
            dd.WriteXml(writer);
        }

        // write all toolbox items (including added )
        for (int i = 0; i < dm.Groups.Count; i++)
        {
            AlfaDiagramGroup gr = dm.Groups[i];
            if (gr.Toolbox)
            {
                gr.WriteXml(writer);
                for (int j = 0; j < gr.Diagrams.Count; j++)
                {
                    gr.Diagrams[j].WriteXml(writer);
                }
            }
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// Writes the definitions of one group, or all definitions when aGroup is null. An unknown
    /// group returns before WriteStartDocument, so nothing reaches the file.
    /// </summary>
    private static void WriteDescriptionsXmlDocument(AlfaXmlWriter writer, AlfaDiagramManager dm, string aGroup)
    {
        AlfaDiagramDescriptionArray ddArray;
        if (aGroup != null)
        {
            if (!dm.GetDescriptionGroupDictionary(true).TryGetValue(aGroup, out ddArray))
            {
                return;
            }
        }
        else
        {
            ddArray = dm.DiagramDefs;
        }

        writer.WriteStartDocument();

        writer.WriteStartElement("AlfaDiagramModel");

        foreach (AlfaDiagramDescription dd in ddArray)
        {
            dd.WriteXml(writer);
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// Same group and diagram sequence as the second half of WriteAllObjectsXmlDocument, without
    /// the definitions.
    /// </summary>
    private static void WriteAllToolboxItemsXmlDocument(AlfaXmlWriter writer, AlfaDiagramManager dm)
    {
        writer.WriteStartDocument();

        writer.WriteStartElement("AlfaDiagramModel");

        // write all toolbox items (including added )
        for (int i = 0; i < dm.Groups.Count; i++)
        {
            AlfaDiagramGroup gr = dm.Groups[i];
            if (gr.Toolbox)
            {
                gr.WriteXml(writer);
                for (int j = 0; j < gr.Diagrams.Count; j++)
                {
                    gr.Diagrams[j].WriteXml(writer);
                }
            }
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// Writes the custom items of one design group, found by key in
    /// GetCustomItemsGroupDictionary(true). A null key or an unknown group returns without writing.
    /// </summary>
    private static void WriteToolboxItemsXmlDocument(AlfaXmlWriter writer, AlfaDiagramManager dm, string aDesignGroup)
    {
        AlfaDiagramArray diags = null;

        if (aDesignGroup != null)
        {
            if (!dm.GetCustomItemsGroupDictionary(true).TryGetValue(aDesignGroup, out diags))
            {
                return;
            }
        }
        else
        {
            return;
        }

        writer.WriteStartDocument();

        writer.WriteStartElement("AlfaDiagramModel");

        foreach (AlfaDiagram diag in diags)
        {
            diag.WriteXml(writer);
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// Single-object documents still wrap the object in an AlfaDiagramModel root, like the
    /// collection writers above.
    /// </summary>
    private static void WriteDescriptionXmlDocument(AlfaXmlWriter writer, AlfaDiagramDescription obj)
    {
        writer.WriteStartDocument();

        writer.WriteStartElement("AlfaDiagramModel");

        obj.WriteXml(writer);

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// The group element is followed by its diagrams as siblings, the same layout the all-items
    /// writers use.
    /// </summary>
    private static void WriteDiagramGroupXmlDocument(AlfaXmlWriter writer, AlfaDiagramGroup obj)
    {
        writer.WriteStartDocument();

        writer.WriteStartElement("AlfaDiagramModel");

        obj.WriteXml(writer);
        for (int i = 0; i < obj.Diagrams.Count; i++)
        {
            obj.Diagrams[i].WriteXml(writer);
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    private static void WriteDiagramXmlDocument(AlfaXmlWriter writer, AlfaDiagram obj)
    {
        writer.WriteStartDocument();

        writer.WriteStartElement("AlfaDiagramModel");

        obj.WriteXml(writer);

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    #endregion // writer helpers

    /// <summary>
    /// Save As command.
    /// </summary>
    /// <param name="ev"></param>
    private void CmSaveAs(PresentationEvent ev)
    {
        // Builds a time-stamped file name with Utils.CreateFileNameWithTime from GetFileName,
        // places it under the temporary physical path, records it in TmpFiles and returns it
        // through ev.Result, then writes the document. Exceptions other than AlfaSolutionException
        // are wrapped in one before being stored in state.
        state.Clear();
        AlfaExplNode selNode = SelectedNode;
        if (selNode == null)
        {
            return;
        }

        try
        {
            // save object to file
            string resultFileName = GetFileName(selNode.Tag, selNode.Text);

            resultFileName = Utils.CreateFileNameWithTime(resultFileName, "xml");
            resultFileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, resultFileName);
            TmpFiles.Add(resultFileName);
            ev.Result = resultFileName;

            WriteObjectXmlDocument(dm, resultFileName, selNode.Tag, selNode.Text);
        }

        catch (Exception anException)
        {
            if (!(anException is AlfaSolutionException))
            {
                anException = new AlfaSolutionException(anException);
            }
            state.SetError(anException);
        }

    }
    #endregion // #region Copy, Cut and Delete support

    #endregion // #region Save commands
    #region Designer specific commands

    /// <summary>
    /// Perform New Custom Diagram Item Template command.
    /// </summary>
    /// <param name="ev">The respective event.</param>
    private void CmNewCustomItem(PresentationEvent ev)
    {
        // Creates a custom item template from the base item chosen in the selector, whose name is
        // read from the "String" member of tmpInstance. pNode.Tag is an AlfaDiagramGroup on the
        // custom items node and a string on a design-group folder, in which case grp is null. A
        // null result from CreateCustomItemDiagram is turned into an AlfaSolutionException, and on
        // success the whole custom items subtree is rebuilt with the new diagram selected.
        state.Clear();
        if (SelectedNode == null)
        {
            return;
        }

        try
        {
            AlfaExplNode pNode = SelectedNode;

            AlfaDiagramManager dm = ms.DiagramManager;
            AlfaDiagramGroup grp = pNode.Tag as AlfaDiagramGroup;
            string es = ms.Context.GetStrValue(tmpInstance, "String");
            AlfaDiagram diag = CreateCustomItemDiagram(ms, es, grp);

            if (diag == null)
            {
                throw new AlfaSolutionException(Tr.Translate("Cannot create custom item"));
            }

            // Let's get read new Custom Template 
            diag.Accessibility = AlfaAccessibility.Public;
            diag.Visibility = Visibility.Visible;

            SetChanges(diag);
            CreateCustomItemsNodes(diag);
            PrepareTreeUpdate(pNode, diag);
        }
        catch (Exception anException)
        {
            state.SetError(anException);
        }
    }

    /// <summary>
    /// Performs New Diagram command.
    /// </summary>
    /// <param name="ev">The respective event.</param>
    private void CmNewDiagram(PresentationEvent ev)
    {
        // Adds a toolbox item to the selected diagram group. GetDiagramUniqueName with base
        // "ToolboxItem" keeps the name unique within the group; the diagram gets the group's name,
        // creation tech info, Public accessibility and visibility, and the group node is rebuilt
        // with it selected.
        state.Clear();
        if (SelectedNode == null)
        {
            return;
        }
        try
        {
            AlfaExplNode pNode = SelectedNode;
            AlfaDiagramManager dm = ms.DiagramManager;
            AlfaDiagramGroup obj = pNode.Tag as AlfaDiagramGroup;
            AlfaDiagram diag = new AlfaDiagram(dm, dm.ModelSource);

            diag.SetStateFlags(AlfaDiagramState.Toolbox, true);
            diag.SetToolboxDefaultValues();

            string nm = "ToolboxItem";
            diag.ItemName = obj.GetDiagramUniqueName(nm);
            diag.DiagramGroupName = obj.Name;
            diag.TechInfo.ChangeTechInfoAsCreated();
            obj.Diagrams.Add(diag);

            diag.Accessibility = AlfaAccessibility.Public;
            diag.Visibility = Visibility.Visible;

            SetChanges(diag);

            BuildGroupNode(pNode, obj, diag);
            PrepareTreeUpdate(pNode, diag);
        }
        catch (Exception anException)
        {
            state.SetError(anException);
        }
    }

    /// <summary>
    /// Performs command New Diagram Def.
    /// Creates a new collection
    /// </summary>
    /// <param name="ev">The respective event.</param>
    private void CmNewDescription(PresentationEvent ev)
    {
        // Creates an empty definition. When the selected node is a definition folder its Text
        // becomes the Group; from the definitions root the Group stays empty. The name is made
        // unique from "DiagramDefinition", and the node is added under the selected node without
        // resorting its siblings.
        state.Clear();
        if (SelectedNode == null)
        {
            return;
        }

        try
        {
            AlfaExplNode aNode = SelectedNode;
            string gr = "";
            if (SelectedNode.Tag is string && (string)SelectedNode.Tag == tagDDGroupNode)
            {
                gr = SelectedNode.Text;
            }

            AlfaDiagramDescription dcObj = new AlfaDiagramDescription();

            dcObj.Name = dm.GetDiagramDefUniqueName("DiagramDefinition");

            dcObj.Group = gr;
            dcObj.TechInfo.ChangeTechInfoAsCreated();
            dm.DiagramDefs.Add(dcObj);

            // Create the description node.
            CreateDescriptionNode(SelectedNode, dcObj, dcObj);

            SetChanges(dcObj);
            PrepareTreeUpdate(aNode, dcObj);
        }
        catch (Exception anException)
        {
            state.SetError(anException);
        }
    }

    /// <summary>
    /// This method should create a new Custom Diagram description
    /// </summary>
    /// <param name="ev">The respective event.</param>
    private void CmNewCustomDescription(PresentationEvent ev)
    {
        // Copies the base definition chosen in the selector into a new custom definition; the base
        // name comes from the "String" member of tmpInstance. The group is taken from the selected
        // folder as in CmNewDescription, and CreateCustomDefinition has already added the copy to
        // dm.DiagramDefs.
        state.Clear();
        if (SelectedNode == null)
        {
            return; 
        }

        string gr = "";
        if (SelectedNode.Tag is string && (string)SelectedNode.Tag == tagDDGroupNode)
        {
            gr = SelectedNode.Text;
        }

        try
        {
            AlfaExplNode pNode = SelectedNode;
            AlfaDiagramManager dm = ms.DiagramManager;
            object tag = pNode.Tag;
            string nName = ms.Context.GetStrValue(tmpInstance, "String");
            AlfaDiagramDescription diagDef = CreateCustomDefinition(ms, nName);

            if (diagDef == null)
            {
                throw new AlfaSolutionException(Tr.Translate("Cannot create custom definition"));
            }

            // Let's get read new Custom Template 
            diagDef.Accessibility = AlfaAccessibility.Public;
            diagDef.Visibility = Visibility.Visible;

            diagDef.Group = gr;
            diagDef.TechInfo.ChangeTechInfoAsCreated();
            
            CreateDescriptionNode(SelectedNode, diagDef, diagDef);
            diagDef.Accessibility = AlfaAccessibility.Public;
            diagDef.Visibility = Visibility.Visible;

            SetChanges(diagDef);
            PrepareTreeUpdate(pNode, diagDef);
        }
        catch (Exception anException)
        {
            state.SetError(anException);
        }
    }

    /// <summary>
    /// Runs only on the toolbox items root. The group gets a unique name from "ToolboxGroup" and
    /// Toolbox set, which makes BuildToolboxItemsNodes and the toolbox writers include it.
    /// </summary>
    private void CmNewGroup(PresentationEvent ev)
    {
        AlfaExplNode aNode = SelectedNode;

        if (aNode.Tag is string && (string)aNode.Tag == tagToolboxItems)
        {
            AlfaDiagramGroup g = new AlfaDiagramGroup(dm.GetGroupUniqueName("ToolboxGroup"), dm);
            g.Toolbox = true;
            dm.Groups.Add(g);

            SetChanges(g);
            CreateGroupNode(SelectedNode, g, g);
            PrepareTreeUpdate(aNode, g);
        }
    }

    #region New element edit selectors

    /// <summary>
    /// Can create new node entry
    /// </summary>
    /// <param name="ev"></param>
    private void CmNewNode(PresentationEvent ev)
    {
        // Adds a node description for the class chosen in the selector. A definition keeps one
        // node description per class: when Find returns an entry for that class an
        // AlfaSolutionException is thrown, and this method does not catch it.
        AlfaExplNode aNode = SelectedNode;
        if (aNode == null)
        {
            return;
        }

        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        string nodeClass = ms.Context.GetStrValue(tmpInstance, "String");


        if (dDef.Nodes.Find(nodeClass) != null)
        {
            AlfaSolutionException assEx = new AlfaSolutionException(String.Format(Tr.Translate("Node already exists for selected class '{0}'."), nodeClass));
            throw assEx;
        }

        AlfaNodeDescription sbObj = new AlfaNodeDescription();
        sbObj.ClassName = nodeClass;
        dDef.Nodes.Add(sbObj);

        SetChanges(dDef);

        // Create node description node.
        CreateNodeDescriptionNode(aNode, sbObj, sbObj);

        PrepareTreeUpdate(aNode, sbObj);
    }

    /// <summary>
    /// First step of connection creation. The chosen source class goes into State.FromClass, the
    /// event is rewritten to CmNewConnection and run through PreprocessEvent again so the selector
    /// now offers the target class, and ev.Stop is cleared so processing continues. Example:
    /// picking "Order" here and "Customer" next yields a connection from Order to Customer.
    /// </summary>
    private void CmNewConFromClass(PresentationEvent ev)
    {
        AlfaExplNode aNode = SelectedNode;
        if (aNode == null)
        {
            return;
        }

        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        string fromClass = ms.Context.GetStrValue(tmpInstance, "String");
        State.FromClass = fromClass;

        ev.XmlAttributes["cmd"] = "CmNewConnection";
        ev.Type = PrideRen.PresentationEventType.Explorer_MenuCmd;
        this.PreprocessEvent(ev);
        ev.Stop = false;
    }

    /// <summary>
    /// Second step: the target class comes from the selector and the source class from
    /// State.FromClass stored by CmNewConFromClass. The new connection is appended to the
    /// definition and its node selected.
    /// </summary>
    private void CmNewConnection(PresentationEvent ev)
    {
        AlfaExplNode aNode = SelectedNode;
        if (aNode == null)
        {
            return;
        }

        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        string toClass = ms.Context.GetStrValue(tmpInstance, "String");

        AlfaConnectionDescription nObj = new AlfaConnectionDescription();
        nObj.FromClass = State.FromClass;
        nObj.ToClass = toClass;
        dDef.Connections.Add(nObj);

        SetChanges(dDef);

        // Create connection description node.
        CreateConnectionDescriptionNode(aNode, nObj, nObj);

        PrepareTreeUpdate(aNode, nObj);
    }

    /// <summary>
    /// The selector value is a comma-separated list, and names already present in Buttons are
    /// skipped. An entry that ParseItemSourceString splits into both a package and an item becomes
    /// a designed shape with a unique "DS_Button" name and the entry as ShapeTemplate; any other
    /// entry becomes a standard button named by the entry. The last new button is selected, and
    /// nothing is reported when every entry was skipped.
    /// </summary>
    private void CmNewStandardButton(PresentationEvent ev)
    {
        AlfaExplNode aNode = SelectedNode;
        if (aNode == null)
        {
            return;
        }

        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        AlfaStrArray bTmps = new AlfaStrArray(ms.Context.GetStrValue(tmpInstance, "String"), ',');
        AlfaButtonDescription nDesc = null;

        for (int i = 0; i < bTmps.Count; i++)
        {
            if(dDef.Buttons.FindByName(bTmps[i]) == null)
            {
                AlfaButtonDescription nnDesc = new AlfaButtonDescription();
                var tupRes = AlfaDiagramSource.ParseItemSourceString(bTmps[i]);
                string pckName = tupRes.Item1;
                string pckItem = tupRes.Item2;
                if (!String.IsNullOrEmpty(pckName) && !String.IsNullOrEmpty(pckItem))
                {
                    nnDesc.IsDesignedShape = true;
                    nnDesc.Name = dDef.Buttons.GetUniqueName("DS_Button");
                    nnDesc.ShapeTemplate = bTmps[i];
                }
                else
                { 
                    nnDesc.IsStandard = true;
                    nnDesc.Name = bTmps[i];
                }
                dDef.Buttons.Add(nnDesc);

                // Create node description node.
                CreateButtonDescriptionNode(aNode, nnDesc, nnDesc);

                nDesc = nnDesc; // remember the last to select it in tree
            }
        }

        if (nDesc != null)
        {
            SetChanges(dDef);
            PrepareTreeUpdate(aNode, nDesc);
        }
    }

    /// <summary>
    /// Creates a new button description.
    /// </summary>
    /// <param name="ev">The respective event.</param>
    private void CmNewCustomButton(PresentationEvent ev)
    {
        // Adds a toolbox item built from the chosen class, with a name made unique from
        // "ToolboxItem" within CustomButtons, and selects it.
        AlfaExplNode aNode = SelectedNode;
        if (aNode == null)
        {
            return;
        }

        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        string toolClass = ms.Context.GetStrValue(tmpInstance, "String");

        AlfaButtonDescription nObj = new AlfaButtonDescription(toolClass);
        nObj.IsStandard = false;
        nObj.Name = dDef.CustomButtons.GetUniqueName("ToolboxItem");
        dDef.CustomButtons.Add(nObj);

        // Create node description node.
        CreateButtonDescriptionNode(aNode, nObj, nObj);

        SetChanges(dDef);
        PrepareTreeUpdate(aNode, nObj);
    }

    /// <summary>
    /// Creates a new node group description.
    /// </summary>
    /// <param name="ev">The respective event.</param>
    private void CmNewNodeGroup(PresentationEvent ev)
    {
        // Adds a node group for the class of the selected node description and selects it; the
        // change is reported against the owning definition.
        AlfaExplNode aNode = SelectedNode;
        if (aNode == null)
        {
            return;
        }

        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        AlfaNodeDescription nnd = aNode.Tag as AlfaNodeDescription;

        AlfaNodeGroup nObj = new AlfaNodeGroup(nnd.ClassName);
        nnd.Groups.Add(nObj);

        // Create node description node.
        CreateNodeGroupNode(aNode, nObj, nObj);

        SetChanges(dDef);
        PrepareTreeUpdate(aNode, nObj);
    }

    /// <summary>
    /// Creates a new diagram query description.
    /// </summary>
    /// <param name="ev">The respective event.</param>
    private void CmNewDiagramQuery(PresentationEvent ev)
    {
        // Appends an empty query description without a selector step and selects its new node.
        AlfaExplNode aNode = SelectedNode;
        if (aNode == null)
        {
            return;
        }

        AlfaDiagramDescription dDef = GetParentDescription(aNode);

        AlfaDiagramQueryDescription nObj = new AlfaDiagramQueryDescription();
        dDef.Queries.Add(nObj);

        // Create diagram query description node.
        CreateQueryDescriptionNode(aNode, nObj, nObj);

        SetChanges(dDef);
        PrepareTreeUpdate(aNode, nObj);
    }

    /// <summary>
    /// Creates a new connected diagram description.
    /// </summary>
    /// <param name="ev">The respective event.</param>
    private void CmNewConnectedDiagram(PresentationEvent ev)
    {
        // Appends an empty connected diagram description without a selector step and selects its
        // new node.
        AlfaExplNode aNode = SelectedNode;
        if (aNode == null)
        {
            return;
        }

        AlfaDiagramDescription dDef = GetParentDescription(aNode);

        ConnectedDiagramDescription nObj = new ConnectedDiagramDescription();
        dDef.ConnectedDiagrams.Add(nObj);

        // Create connected diagram description node.
        CreateConnectedDiagramDescriptionNode(aNode, nObj, nObj);

        SetChanges(dDef);
        PrepareTreeUpdate(aNode, nObj);
    }

    #endregion // #region New element edit selectors

    /// <summary>
    /// Performs paste operation.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    public void CmPaste(PresentationEvent ev)
    {
        // Parses the clipboard string as XML and hands the reader to the PasteIn method for the
        // selected node's type; each of those scans forward to the first element it accepts. Where
        // a paste would replace something, the first call only sets ev.Message and returns, and
        // the change is applied when the command is repeated with ev.Result filled. Other
        // exceptions are wrapped in AlfaSolutionException, and the reader is closed on every path.
        state.Clear();
        string aClipboard = ms.ExpandManager.Clipboard;

        if (string.IsNullOrWhiteSpace(aClipboard))
        {
            return;
        }

        AlfaExplNode aNode = SelectedNode;
        if (aNode == null || aNode.Tag == null)
        {
            return;
        }

        XmlTextReader xmlReader = null;

        try
        {
            xmlReader = new XmlTextReader(new StringReader(aClipboard));
            // With XmlResolver null, external DTDs and entities named in the clipboard XML are not
            // fetched.
            xmlReader.XmlResolver = null;
            object obj = aNode.Tag;

            AlfaDiagramGroup dGroup = obj as AlfaDiagramGroup;
            if (dGroup != null)
            {
                PasteInDiagramGroup(ev, xmlReader, aNode);
                return;
            }

            AlfaDiagram diag = obj as AlfaDiagram;
            if (diag != null)
            {
                PasteInDiagram(ev, xmlReader, aNode);
                return;
            }

            AlfaDiagramDescription dDesc = obj as AlfaDiagramDescription;
            if (dDesc != null)
            {
                PasteInDiagramDescription(ev, xmlReader, aNode);
                return;
            }

            AlfaNodeDescription nDesc = obj as AlfaNodeDescription;
            if (nDesc != null)
            {
                PasteInNodeDescription(ev, xmlReader, aNode);
                return;
            }

            AlfaConnectionDescription coDesc = obj as AlfaConnectionDescription;
            if (coDesc != null)
            {
                PasteInConnectionDescription(ev, xmlReader, aNode);
                return;
            }

            AlfaButtonDescription bnDesc = obj as AlfaButtonDescription;
            if (bnDesc != null)
            {
                // A button node's category decides the target list: under the toolbox items
                // category it is a custom button, under Shapes a standard or designed one.
                if (aNode.Parent.Tag is CustomButtonDescriptionArray)
                {
                    PasteInToolboxItemDescription(ev, xmlReader, aNode);
                }
                else
                {
                    PasteInButtonDescription(ev, xmlReader, aNode);
                }
                return;
            }

            AlfaDiagramQueryDescription quDesc = obj as AlfaDiagramQueryDescription;
            if (quDesc != null)
            {
                PasteInQueryDescription(ev, xmlReader, aNode);
                return;
            }

            ConnectedDiagramDescription cdDesc = obj as ConnectedDiagramDescription;
            if (cdDesc != null)
            {
                PasteInConnectedDiagramDescription(ev, xmlReader, aNode);
                return;
            }

            if (obj is AlfaNodeDescriptionArray)
            {
                PasteInNodeDescriptionArray(ev, xmlReader, aNode);
                return;
            }

            if (obj is AlfaConnectionDescriptionArray)
            {
                PasteInConnectionDescriptionArray(ev, xmlReader, aNode);
                return;
            }

            if (obj is AlfaDiagramQueryDescriptionArray)
            {
                PasteInQueryDescriptionArray(ev, xmlReader, aNode);
                return;
            }

            if (obj is ConnectedDiagramDescriptionArray)
            {
                PasteInConnectedDiagramDescriptionArray(ev, xmlReader, aNode);
                return;
            }

            if (obj is CustomButtonDescriptionArray)
            {
                PasteInCustomButtonDescriptionArray(ev, xmlReader, aNode);
                return;
            }

            if (obj is AlfaButtonDescriptionArray)
            {
                PasteInButtonDescriptionArray(ev, xmlReader, aNode);
                return;
            }

            string tag = obj as string;

            // Only these three marker tags accept a paste; on other string-tagged nodes the call
            // ends without change.
            if (tag != null)
            {
                if (tag == tagDiagramDefRoot)
                {
                    PasteInDiagramDescriptionGroup(ev, xmlReader, aNode, null);
                }
                else if (tag == tagDDGroupNode)
                {
                    PasteInDiagramDescriptionGroup(ev, xmlReader, aNode, aNode.Text);
                }
                else if (tag == tagTBItemGroupNode)
                {
                    PasteInDiagramDesignGroup(ev, xmlReader, aNode);
                }
            }
        }
        catch (Exception anException)
        {
            if (!(anException is AlfaSolutionException))
            {
                anException = new AlfaSolutionException(anException);
            }
            state.SetError(anException);
        }

        finally
        {
            if (xmlReader != null)
            {
                xmlReader.Close();
            }
        }
    }

    /// <summary>
    /// Performs paste operation into diagram.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInDiagram(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // Replaces a diagram's content with a pasted AlfaDiagram, keeping ItemName, Caption,
        // template and toolbox flags, group name and Reference of the old one. The new diagram
        // takes the old one's index in its group, the old one is disposed, and the tree node is
        // retagged. If the old diagram is not in its group, the tag is restored, the new diagram
        // disposed and an error thrown.
        AlfaDiagram diag = aNode.Tag as AlfaDiagram;
        AlfaExplNode pDiag = aNode.Parent as AlfaExplNode;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaDiagram")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the diagram content?");
                        return; // must repeate with ev.Result
                    }

                    AlfaDiagram newDiag = new AlfaDiagram(dm, dm.ModelSource);
                    newDiag.ReadXml(xmlReader);
                    newDiag.ItemName = diag.ItemName;
                    newDiag.Caption = diag.Caption;
                    newDiag.SetStateFlags(AlfaDiagramState.Template, diag.IsTemplate);
                    newDiag.SetStateFlags(AlfaDiagramState.Toolbox, diag.IsToolbox);
                    newDiag.DiagramGroupName = diag.DiagramGroupName;
                    newDiag.Reference = diag.Reference;

                    aNode.Tag = newDiag;
                    // The group is found by the old diagram's DiagramGroupName, and IndexOf
                    // locates the old diagram in that group's list.
                    AlfaDiagramGroup dgrp = dm.Groups.FindByName(diag.DiagramGroupName);
                    if (dgrp != null)
                    {
                        int inx = dgrp.Diagrams.IndexOf(diag);
                        if (inx == -1)
                        {
                            aNode.Tag = diag;
                            newDiag.Dispose();
                            throw new AlfaSolutionException(Tr.Translate("Cannot remove previous content object."));
                        }
                        dgrp.Diagrams.RemoveAt(inx);
                        diag.Dispose();
                        dgrp.Diagrams.Insert(inx, newDiag);
                        ReplaceNodeTag(pDiag, diag, newDiag);
                        SetChanges(newDiag);
                        PrepareTreeUpdate(pDiag, newDiag);
                    }
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into a design diagram group.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInDiagramDesignGroup(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // Pastes a diagram into the custom items group under the design group named by the
        // selected folder's Text; SelectedNode is the same node CmPaste passed as aNode. Only the
        // first AlfaDiagram element found is used.
        string gr = "";
        if (SelectedNode.Tag is string && (string)SelectedNode.Tag == tagTBItemGroupNode)
        {
            gr = SelectedNode.Text;
        }

        if (gr == "")
        {
            return;
        }

        AlfaDiagramGroup dGroup = customItemsGroup;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaDiagram")
                {
                    AlfaDiagram newDiag = new AlfaDiagram(dm, dm.ModelSource);
                    newDiag.ReadXml(xmlReader);
                    newDiag.SetStateFlags(AlfaDiagramState.Toolbox, dGroup.Toolbox);
                    newDiag.DiagramGroupName = dGroup.Name;

                    // GetDiagramUniqueName derives a name not yet used in the group from the
                    // pasted ItemName, so pasting the same template twice keeps both copies.
                    newDiag.ItemName = dGroup.GetDiagramUniqueName(newDiag.ItemName);

                    newDiag.DesignGroup = gr;

                    dGroup.Diagrams.Add(newDiag);
                    CreateDiagramNode(aNode, newDiag, newDiag);
                    SetChanges(newDiag);
                    PrepareTreeUpdate(aNode, newDiag);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Paste in diagram group.
    /// </summary>
    /// <param name="ev"></param>
    /// <param name="xmlReader"></param>
    /// <param name="aNode"></param>
    private void PasteInDiagramGroup(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // Adds the first pasted AlfaDiagram to the selected group, taking the group's Toolbox flag
        // and name and a unique ItemName.
        AlfaDiagramGroup dGroup = aNode.Tag as AlfaDiagramGroup;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaDiagram")
                {
                    AlfaDiagram newDiag = new AlfaDiagram(dm, dm.ModelSource);
                    newDiag.ReadXml(xmlReader);
                    newDiag.SetStateFlags(AlfaDiagramState.Toolbox, dGroup.Toolbox);
                    newDiag.DiagramGroupName = dGroup.Name;

                    newDiag.ItemName = dGroup.GetDiagramUniqueName(newDiag.ItemName);

                    dGroup.Diagrams.Add(newDiag);
                    CreateDiagramNode(aNode, newDiag, newDiag);
                    SetChanges(newDiag);
                    PrepareTreeUpdate(aNode, newDiag);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into diagram description group.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    /// <param name="aGroup">Name of the description group.</param>
    private void PasteInDiagramDescriptionGroup(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode, string aGroup)
    {
        // Adds the first pasted definition under the definitions root (aGroup null, stored as "")
        // or under a definition folder.
        if (String.IsNullOrEmpty(aGroup))
        {
            aGroup = "";
        }

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaDiagramDescription")
                {
                    AlfaDiagramDescription newDd = new AlfaDiagramDescription();
                    newDd.ReadXml(xmlReader);

                    // The pasted name is made unique against existing definitions, and its Group
                    // is set to the target so BuildDescriptionNodes later files it under the same
                    // folder.
                    newDd.Name = dm.GetDiagramDefUniqueName(newDd.Name);
                    newDd.Group = aGroup;

                    dm.DiagramDefs.Add(newDd);
                    CreateDescriptionNode(aNode, newDd, newDd);
                    SetChanges(newDd);
                    PrepareTreeUpdate(aNode, newDd);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into diagram description.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInDiagramDescription(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // Accepts either a whole definition or one of its six collections. A whole definition
        // replaces the target after confirmation, keeping Name, Guid and Reference. A collection
        // is read first and compared with CompareContent; when that returns true the text in
        // diffLst is shown for confirmation, then MergeContent merges it, and the node is rebuilt
        // and reported only when the merge returns true.
        AlfaDiagramDescription dDef = (AlfaDiagramDescription)aNode.Tag;
        string name = dDef.Name;
        string guid = dDef.Guid;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaDiagramDescription")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the diagram definition?");
                        return; // must repeate with ev.Result
                    }

                    AlfaDiagramDescription newDd = new AlfaDiagramDescription();
                    newDd.ReadXml(xmlReader);

                    newDd.Name = name;
                    newDd.Guid = guid;
                    newDd.Reference = dDef.Reference;

                    aNode.Tag = newDd;
                    // The replacement takes the old definition's index, so its position in
                    // dm.DiagramDefs is unchanged.
                    int inx = dm.DiagramDefs.IndexOf(dDef);
                    dm.DiagramDefs.RemoveAt(inx);
                    dm.DiagramDefs.Insert(inx, newDd);

                    BuildDescriptionNode(aNode, newDd, newDd);

                    SetChanges(newDd);

                    PrepareTreeUpdate(aNode, newDd);
                    return;
                }
                else if (xmlReader.Name == "NodeArray")
                {
                    AlfaNodeDescriptionArray sbLst = new AlfaNodeDescriptionArray();
                    sbLst.ReadXml(xmlReader);

                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        string diffLst = "";
                        if (dDef.Nodes.CompareContent(sbLst, ref diffLst))
                        {
                            ev.Message = Tr.Translate("You are about to substitute the following nodes") + ":\r\n" + diffLst;
                            return; // must repeate with ev.Result
                        }
                    }

                    // A false result from MergeContent leaves the tree and the change state
                    // untouched.
                    if (dDef.Nodes.MergeContent(sbLst))
                    {
                        BuildDescriptionNode(aNode, dDef, dDef);

                        SetChanges(dDef);
                        PrepareTreeUpdate(aNode, dDef);
                    }
                    return;
                }
                else if (xmlReader.Name == "ConnectionArray")
                {
                    AlfaConnectionDescriptionArray cnLst = new AlfaConnectionDescriptionArray();
                    cnLst.ReadXml(xmlReader);

                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        string diffLst = "";
                        if (dDef.Connections.CompareContent(cnLst, ref diffLst))
                        {
                            ev.Message = Tr.Translate("You are about to substitute the following connections") + ":\r\n" + diffLst;
                            return; // must repeate with ev.Result
                        }
                    }

                    if (dDef.Connections.MergeContent(cnLst))
                    {
                        BuildDescriptionNode(aNode, dDef, dDef);

                        SetChanges(dDef);
                        PrepareTreeUpdate(aNode, dDef);
                    }
                    return;
                }
                else if (xmlReader.Name == "ButtonArray")
                {
                    AlfaButtonDescriptionArray bnLst = new AlfaButtonDescriptionArray();
                    bnLst.ReadXml(xmlReader);

                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        string diffLst = "";
                        if (dDef.Buttons.CompareContent(bnLst, ref diffLst))
                        {
                            ev.Message = Tr.Translate("You are about to substitute the following buttons") + ":\r\n" + diffLst;
                            return; // must repeate with ev.Result
                        }
                    }

                    if (dDef.Buttons.MergeContent(bnLst))
                    {
                        BuildDescriptionNode(aNode, dDef, dDef);

                        SetChanges(dDef);
                        PrepareTreeUpdate(aNode, dDef);
                    }
                    return;
                }
                else if (xmlReader.Name == "ToolboxItemArray")
                {
                    CustomButtonDescriptionArray bnLst = new CustomButtonDescriptionArray();
                    bnLst.ReadXml(xmlReader);

                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        string diffLst = "";
                        if (dDef.CustomButtons.CompareContent(bnLst, ref diffLst))
                        {
                            ev.Message = Tr.Translate("You are about to substitute the following toolbox items") + ":\r\n" + diffLst;
                            return; // must repeate with ev.Result
                        }
                    }

                    if (dDef.CustomButtons.MergeContent(bnLst))
                    {
                        BuildDescriptionNode(aNode, dDef, dDef);

                        SetChanges(dDef);
                        PrepareTreeUpdate(aNode, dDef);
                    }
                    return;
                }
                else if (xmlReader.Name == "QueryArray")
                {
                    AlfaDiagramQueryDescriptionArray liLst = new AlfaDiagramQueryDescriptionArray();
                    liLst.ReadXml(xmlReader);

                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        string diffLst = "";
                        if (dDef.Queries.CompareContent(liLst, ref diffLst))
                        {
                            ev.Message = Tr.Translate("You are about to substitute the following queries") + ":\r\n" + diffLst;
                            return; // must repeate with ev.Result
                        }
                    }

                    if (dDef.Queries.MergeContent(liLst))
                    {
                        BuildDescriptionNode(aNode, dDef, dDef);

                        SetChanges(dDef);
                        PrepareTreeUpdate(aNode, dDef);
                    }
                    return;
                }
                else if (xmlReader.Name == "ConnectedDiagramArray")
                {
                    ConnectedDiagramDescriptionArray liLst = new ConnectedDiagramDescriptionArray();
                    liLst.ReadXml(xmlReader);

                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        string diffLst = "";
                        if (dDef.ConnectedDiagrams.CompareContent(liLst, ref diffLst))
                        {
                            ev.Message = Tr.Translate("You are about to substitute the following connected diagrams") + ":\r\n" + diffLst;
                            return; // must repeate with ev.Result
                        }
                    }

                    if (dDef.ConnectedDiagrams.MergeContent(liLst))
                    {
                        BuildDescriptionNode(aNode, dDef, dDef);

                        SetChanges(dDef);
                        PrepareTreeUpdate(aNode, dDef);
                    }
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into node description.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInNodeDescription(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // A NodeDescription element replaces the target after confirmation, keeping its ClassName
        // and list position; a NodeGroup element is appended to the target's groups with the
        // target's class name.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        AlfaNodeDescription nd = (AlfaNodeDescription)aNode.Tag;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "NodeDescription")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the node description?");
                        return; // must repeate with ev.Result
                    }

                    AlfaNodeDescription newNd = new AlfaNodeDescription();
                    newNd.ReadXml(xmlReader);
                    newNd.ClassName = nd.ClassName;

                    aNode.Tag = newNd;
                    int inx = dDef.Nodes.IndexOf(nd);
                    dDef.Nodes.RemoveAt(inx);
                    dDef.Nodes.Insert(inx, newNd);
                    ReplaceNodeTag(aNode, nd, newNd);

                    SelectedNode = aNode;

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, newNd);
                    return;
                }
                else if (xmlReader.Name == "NodeGroup")
                {
                    AlfaNodeGroup nGrParam = new AlfaNodeGroup(nd.ClassName);
                    nGrParam.ReadXml(xmlReader);

                    nd.Groups.Add(nGrParam);
                    CreateNodeGroupNode(aNode, nGrParam, nGrParam);

                    SetChanges(dDef);
                    PrepareTreeUpdate(aNode, nGrParam);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into a connection description.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInConnectionDescription(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // A pasted ConnectionDescription replaces the target after confirmation, keeping
        // FromClass, ToClass and list position.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        AlfaConnectionDescription con = (AlfaConnectionDescription)aNode.Tag;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "ConnectionDescription")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the connection description?");
                        return; // must repeate with ev.Result
                    }

                    AlfaConnectionDescription newCon = new AlfaConnectionDescription();
                    newCon.ReadXml(xmlReader);
                    newCon.FromClass = con.FromClass;
                    newCon.ToClass = con.ToClass;

                    aNode.Tag = newCon;
                    int inx = dDef.Connections.IndexOf(con);
                    dDef.Connections.RemoveAt(inx);
                    dDef.Connections.Insert(inx, newCon);
                    ReplaceNodeTag(aNode, con, newCon);

                    SelectedNode = aNode;

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, newCon);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into button description.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInButtonDescription(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // A pasted Button replaces the target after confirmation, keeping the target's Name and
        // list position. A Button of another Type is passed over and scanning continues, so
        // clipboard content with no Button of the same Type ends in the paste error.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        AlfaButtonDescription bn = (AlfaButtonDescription)aNode.Tag;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "Button")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the button description?");
                        return; // must repeate with ev.Result
                    }

                    AlfaButtonDescription newBn = new AlfaButtonDescription();
                    newBn.ReadXml(xmlReader);
                    newBn.Name = bn.Name;
                    if (newBn.Type != bn.Type)
                    {
                        continue;
                    }

                    aNode.Tag = newBn;
                    int inx = dDef.Buttons.IndexOf(bn);
                    dDef.Buttons.RemoveAt(inx);
                    dDef.Buttons.Insert(inx, newBn);
                    ReplaceNodeTag(aNode, bn, newBn);

                    SelectedNode = aNode;

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, newBn);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into toolbox item description.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInToolboxItemDescription(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // Like PasteInButtonDescription but for CustomButtons: the pasted Name is kept, a Button
        // of another Type is passed over in the same way, and SetNodeProperties retags the node
        // with the new object.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        AlfaButtonDescription bn = (AlfaButtonDescription)aNode.Tag;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "Button")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the toolbox item description?");
                        return; // must repeate with ev.Result
                    }

                    AlfaButtonDescription newBn = new AlfaButtonDescription();
                    newBn.ReadXml(xmlReader);
                    if (newBn.Type != bn.Type)
                    {
                        continue;
                    }

                    int inx = dDef.CustomButtons.IndexOf(bn);
                    dDef.CustomButtons.RemoveAt(inx);
                    dDef.CustomButtons.Insert(inx, newBn);
                    SetNodeProperties(aNode, newBn);

                    SelectedNode = aNode;

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, newBn);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into query description.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInQueryDescription(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // A pasted Query replaces the target after confirmation at the same position; no field is
        // carried over from the old query.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        AlfaDiagramQueryDescription qu = (AlfaDiagramQueryDescription)aNode.Tag;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "Query")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the query description?");
                        return; // must repeate with ev.Result
                    }

                    AlfaDiagramQueryDescription newQu = new AlfaDiagramQueryDescription();
                    newQu.ReadXml(xmlReader);

                    aNode.Tag = newQu;
                    int inx = dDef.Queries.IndexOf(qu);
                    dDef.Queries.RemoveAt(inx);
                    dDef.Queries.Insert(inx, newQu);
                    ReplaceNodeTag(aNode, qu, newQu);

                    SelectedNode = aNode;

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, newQu);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into connected diagram description.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInConnectedDiagramDescription(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // A pasted ConnectedDiagram replaces the target after confirmation at the same position;
        // no field is carried over.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        ConnectedDiagramDescription cd = (ConnectedDiagramDescription)aNode.Tag;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "ConnectedDiagram")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the connected diagram description?");
                        return; // must repeate with ev.Result
                    }

                    ConnectedDiagramDescription newCd = new ConnectedDiagramDescription();
                    newCd.ReadXml(xmlReader);

                    aNode.Tag = newCd;
                    int inx = dDef.ConnectedDiagrams.IndexOf(cd);
                    dDef.ConnectedDiagrams.RemoveAt(inx);
                    dDef.ConnectedDiagrams.Insert(inx, newCd);
                    ReplaceNodeTag(aNode, cd, newCd);

                    SelectedNode = aNode;

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, newCd);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into node description array.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInNodeDescriptionArray(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // A NodeArray element replaces all node descriptions, with confirmation only when the
        // definition already has some. A single NodeDescription replaces the entry Find matches,
        // after confirmation, or is appended with a new node when none matches.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "NodeArray")
                {
                    if (dDef.Nodes.Count > 0 && String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the definition of all nodes?");
                        return; // must repeate with ev.Result
                    }

                    AlfaNodeDescriptionArray nodeDescs = new AlfaNodeDescriptionArray();
                    nodeDescs.ReadXml(xmlReader);

                    dDef.Nodes.Clear();

                    for (int i = 0; i < nodeDescs.Count; i++)
                    {
                        AlfaNodeDescription nd = nodeDescs[i];
                        dDef.Nodes.Add(nd);
                    }

                    // The collection is passed as aSelObj; it equals no child, so the category
                    // node itself stays the selection target.
                    CreateNodeDescriptions(aNode, dDef, aNode.Tag);

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, aNode.Tag);
                    return;
                }
                else if (xmlReader.Name == "NodeDescription")
                {
                    AlfaNodeDescription newNd = new AlfaNodeDescription();
                    newNd.ReadXml(xmlReader);

                    AlfaNodeDescription nd = dDef.Nodes.Find(newNd);
                    if (nd != null)
                    {
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to the substitute node definition?");
                            return; // must repeate with ev.Result
                        }
                        int inx = dDef.Nodes.IndexOf(nd);
                        dDef.Nodes.RemoveAt(inx);
                        dDef.Nodes.Insert(inx, newNd);

                        ReplaceNodeTag(aNode, nd, newNd);
                    }
                    else
                    {
                        dDef.Nodes.Add(newNd);
                        CreateNodeDescriptionNode(aNode, newNd, newNd);
                    }

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, newNd);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into connection description array.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInConnectionDescriptionArray(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // Same scheme as PasteInNodeDescriptionArray for ConnectionArray and ConnectionDescription
        // elements.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "ConnectionArray")
                {
                    if (dDef.Connections.Count > 0 && String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the definition of all connections?");
                        return; // must repeate with ev.Result
                    }

                    AlfaConnectionDescriptionArray coDescs = new AlfaConnectionDescriptionArray();
                    coDescs.ReadXml(xmlReader);

                    dDef.Connections.Clear();

                    for (int i = 0; i < coDescs.Count; i++)
                    {
                        AlfaConnectionDescription nd = coDescs[i];
                        dDef.Connections.Add(nd);
                    }

                    CreateConnectionDescriptions(aNode, dDef, aNode.Tag);

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, aNode.Tag);
                    return;
                }
                else if (xmlReader.Name == "ConnectionDescription")
                {
                    AlfaConnectionDescription newNd = new AlfaConnectionDescription();
                    newNd.ReadXml(xmlReader);

                    AlfaConnectionDescription nd = dDef.Connections.Find(newNd);
                    if (nd != null)
                    {
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to substitute the connection definition?");
                            return; // must repeate with ev.Result
                        }
                        int inx = dDef.Connections.IndexOf(nd);
                        dDef.Connections.RemoveAt(inx);
                        dDef.Connections.Insert(inx, newNd);

                        ReplaceNodeTag(aNode, nd, newNd);
                    }
                    else
                    {
                        dDef.Connections.Add(newNd);
                        CreateConnectionDescriptionNode(aNode, newNd, newNd);
                    }

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, newNd);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into custom button description array.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInCustomButtonDescriptionArray(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // ToolboxItemArray replaces all custom buttons, confirming only when some exist; a single
        // Button replaces its Find match in CustomButtons after confirmation or is appended.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "ToolboxItemArray")
                {
                    if (dDef.CustomButtons.Count > 0 && String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the definition of all toolbox items?");
                        return; // must repeate with ev.Result
                    }

                    CustomButtonDescriptionArray btDescs = new CustomButtonDescriptionArray();
                    btDescs.ReadXml(xmlReader);

                    dDef.CustomButtons.Clear();

                    for (int i = 0; i < btDescs.Count; i++)
                    {
                        AlfaButtonDescription nd = btDescs[i];
                        dDef.CustomButtons.Add(nd);
                    }

                    CreateToolboxItemDescriptions(aNode, dDef, aNode.Tag);

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, aNode.Tag);
                    return;
                }
                else if (xmlReader.Name == "Button")
                {
                    AlfaButtonDescription newNd = new AlfaButtonDescription();
                    newNd.ReadXml(xmlReader);

                    // A standard or designed-shape button is never pasted among toolbox items. Scanning continues,
                    // and with no acceptable button the paste fails.
                    if (!newNd.IsStandard && !newNd.IsDesignedShape)
                    {
                        AlfaButtonDescription nd = dDef.CustomButtons.Find(newNd);
                        if (nd != null)
                        {
                            if (String.IsNullOrWhiteSpace(ev.Result))
                            {
                                ev.Message = Tr.Translate("Would you like to substitute the toolbox item definition?");
                                return; // must repeate with ev.Result
                            }
                            int inx = dDef.CustomButtons.IndexOf(nd);
                            dDef.CustomButtons.RemoveAt(inx);
                            dDef.CustomButtons.Insert(inx, newNd);

                            ReplaceNodeTag(aNode, nd, newNd);
                        }
                        else
                        {
                            dDef.CustomButtons.Add(newNd);
                            CreateButtonDescriptionNode(aNode, newNd, newNd);
                        }

                        SetChanges(dDef);

                        PrepareTreeUpdate(aNode, newNd);
                        return;
                    }
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into button description array.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInButtonDescriptionArray(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // ButtonArray replaces all buttons of the Shapes category; a single Button is accepted
        // only when it is standard or a designed shape, and other buttons are passed over while
        // scanning continues.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "ButtonArray")
                {
                    if (dDef.Buttons.Count > 0 && String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the definition of all buttons?");
                        return; // must repeate with ev.Result
                    }

                    AlfaButtonDescriptionArray btDescs = new AlfaButtonDescriptionArray();
                    btDescs.ReadXml(xmlReader);

                    dDef.Buttons.Clear();

                    for (int i = 0; i < btDescs.Count; i++)
                    {
                        AlfaButtonDescription nd = btDescs[i];
                        dDef.Buttons.Add(nd);
                    }

                    CreateButtonDescriptions(aNode, dDef, aNode.Tag);

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, aNode.Tag);
                    return;
                }
                else if (xmlReader.Name == "Button")
                {
                    AlfaButtonDescription newNd = new AlfaButtonDescription();
                    newNd.ReadXml(xmlReader);

                    if (newNd.IsStandard || newNd.IsDesignedShape)
                    {
                        AlfaButtonDescription nd = dDef.Buttons.Find(newNd);
                        if (nd != null)
                        {
                            if (String.IsNullOrWhiteSpace(ev.Result))
                            {
                                ev.Message = Tr.Translate("Would you like to substitute the button definition?");
                                return; // must repeate with ev.Result
                            }
                            int inx = dDef.Buttons.IndexOf(nd);
                            dDef.Buttons.RemoveAt(inx);
                            dDef.Buttons.Insert(inx, newNd);

                            ReplaceNodeTag(aNode, nd, newNd);
                        }
                        else
                        {
                            dDef.Buttons.Add(newNd);
                            CreateButtonDescriptionNode(aNode, newNd, newNd);
                        }

                        SetChanges(dDef);

                        PrepareTreeUpdate(aNode, newNd);
                        return;
                    }
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into query description array.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInQueryDescriptionArray(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // QueryArray replaces all default objects queries; a single Query replaces its Find match
        // after confirmation or is appended.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "QueryArray")
                {
                    if (dDef.Queries.Count > 0 && String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the definition of all default objects queries?");
                        return; // must repeate with ev.Result
                    }

                    AlfaDiagramQueryDescriptionArray liDescs = new AlfaDiagramQueryDescriptionArray();
                    liDescs.ReadXml(xmlReader);

                    dDef.Queries.Clear();

                    for (int i = 0; i < liDescs.Count; i++)
                    {
                        AlfaDiagramQueryDescription nd = liDescs[i];
                        dDef.Queries.Add(nd);
                    }

                    CreateQueryDescriptions(aNode, dDef, aNode.Tag);

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, aNode.Tag);
                    return;
                }
                else if (xmlReader.Name == "Query")
                {
                    AlfaDiagramQueryDescription newNd = new AlfaDiagramQueryDescription();
                    newNd.ReadXml(xmlReader);

                    AlfaDiagramQueryDescription nd = dDef.Queries.Find(newNd);
                    if (nd != null)
                    {
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to the substitute the queries definition?");
                            return; // must repeate with ev.Result
                        }
                        int inx = dDef.Queries.IndexOf(nd);
                        dDef.Queries.RemoveAt(inx);
                        dDef.Queries.Insert(inx, newNd);

                        ReplaceNodeTag(aNode, nd, newNd);
                    }
                    else
                    {
                        dDef.Queries.Add(newNd);
                        CreateQueryDescriptionNode(aNode, newNd, newNd);
                    }

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, newNd);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Performs paste operation into connected diagram description array.
    /// </summary>
    /// <param name="ev">Event that invokes the method.</param>
    /// <param name="xmlReader">Reference to xmlReader with reference to clipboard content.</param>
    /// <param name="aNode">Node to paste.</param>
    private void PasteInConnectedDiagramDescriptionArray(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
        // ConnectedDiagramArray replaces all connected diagrams; a single ConnectedDiagram
        // replaces its Find match after confirmation or is appended.
        AlfaDiagramDescription dDef = GetParentDescription(aNode);
        if (dDef == null)
        {
            return;
        }

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "ConnectedDiagramArray")
                {
                    if (dDef.ConnectedDiagrams.Count > 0 && String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the definition of all connected diagrams?");
                        return; // must repeate with ev.Result
                    }

                    ConnectedDiagramDescriptionArray liDescs = new ConnectedDiagramDescriptionArray();
                    liDescs.ReadXml(xmlReader);

                    dDef.ConnectedDiagrams.Clear();

                    for (int i = 0; i < liDescs.Count; i++)
                    {
                        ConnectedDiagramDescription nd = liDescs[i];
                        dDef.ConnectedDiagrams.Add(nd);
                    }

                    CreateConnectedDiagramDescriptions(aNode, dDef, aNode.Tag);

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, aNode.Tag);
                    return;
                }
                else if (xmlReader.Name == "ConnectedDiagram")
                {
                    ConnectedDiagramDescription newCd = new ConnectedDiagramDescription();
                    newCd.ReadXml(xmlReader);

                    ConnectedDiagramDescription cd = dDef.ConnectedDiagrams.Find(newCd);
                    if (cd != null)
                    {
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to the substitute the connected diagram definition?");
                            return; // must repeate with ev.Result
                        }
                        int inx = dDef.ConnectedDiagrams.IndexOf(cd);
                        dDef.ConnectedDiagrams.RemoveAt(inx);
                        dDef.ConnectedDiagrams.Insert(inx, newCd);

                        ReplaceNodeTag(aNode, cd, newCd);
                    }
                    else
                    {
                        dDef.ConnectedDiagrams.Add(newCd);
                        CreateConnectedDiagramDescriptionNode(aNode, newCd, newCd);
                    }

                    SetChanges(dDef);

                    PrepareTreeUpdate(aNode, newCd);
                    return;
                }
            }
        }

        throw new AlfaSolutionException(pasteErrorMsg);
    }

    #endregion // Designer specific commands

    #region CustomItem handling

    /// <summary>
    /// Makes a copy of the custom diagram description with the defined base item name.
    /// </summary>
    /// <param name="ms"></param>
    /// <param name="aBaseDefName"></param>
    public static AlfaDiagramDescription CreateCustomDefinition(AlfaModelSource ms, string aBaseDefName)
    {
        // Looks the base definition up by name and returns null when it is absent, which callers
        // turn into an error. The copy from CreateReportDiagramDef gets a unique name based on the
        // base name, fresh tech info, and a unique caption only when the base caption is not
        // empty, and is added to DiagramDefs before being returned.
        AlfaDiagramManager dmgr = ms.DiagramManager;

        AlfaDiagramDescription item = dmgr.DiagramDefs.FindByName(aBaseDefName);
        if (item == null)
        {
            return null;
        }

        AlfaDiagramDescription ret = AlfaDiagramDescription.CreateReportDiagramDef(item);

        ret.Name = dmgr.DiagramDefs.GetDiagramDefUniqueName(item.Name);
        ret.TechInfo = new IxviDexInfo(true, true);

        if (item.Caption != "")
        {
            ret.Caption = dmgr.DiagramDefs.GetDiagramDefUniqueCaption(item.Caption);
        }

        dmgr.DiagramDefs.Add(ret);
        return ret;
    }

    #region DataSets for custom items and definitions introductions

    /// <summary>
    /// Builds the selector list of base definitions: visible definitions whose accessibility is not
    /// Public. Each row stores Name in both columns, with the translated caption attached to the
    /// Caption cell for display, and rows are sorted by Caption.
    /// </summary>
    public static AlfaDataSet CreateBaseDefinitionsDataSet(IAlfaContext aCntx)
    {
        bool isDevel = aCntx.ModelSource.ExpandManager != null ? aCntx.ModelSource.ExpandManager.IsDeveloper : false;

        AlfaDiagramManager dm = aCntx.ModelSource.DiagramManager;

        AlfaDataSet dset = aCntx.CreateDataSet();
        dset.AddColumn("Caption", AlfaValueType.String);
        dset.AddColumn("Name", AlfaValueType.String);

        dset.Info = new AlfaDataSetInfo();
        dset.Info.CreateColInfo(Tr.Translate("Caption"), dset.GetColIndex("Caption"));
        dset.Info.CreateColInfo(Tr.Translate("Name"), dset.GetColIndex("Name"));

        // fillDataset is a local function declared below; it captures dset and dm, so it must run
        // after the columns exist.
        fillDataset();

        dset.SortColumns.Add("Caption");
        dset.Sort();

        void fillDataset()
        {
            foreach (AlfaDiagramDescription dd in dm.DiagramDefs)
            {
                // Public definitions are left out of the base list, so custom definitions made
                // Public by CmNewCustomDescription do not show up as bases.
                if (dd.Accessibility != QuanoLix.AlfaAccessibility.Public && dd.Visibility == QuanoLix.Visibility.Visible)
                {
                    AlfaDataSetRow nRow = dset.AddEmptyRow();
                    nRow[0].Set(dd.Name);
                    nRow[0].TranslatedDatum = Tr.TranslateMM(dd.Caption);
                    nRow[1].Set(dd.Name);
                }
            }
        }
        return dset;
    }

    /// <summary>
    /// Dataset must have columns Caption, Description and QName, that contain the relevant content of respective toolbox items.
    /// </summary>
    /// <param name="aCntx">Execution context.</param>
    /// <param name="bWithCustomItemTree">whether to include custom items in a tree</param>
    /// <param name="aBaseItemsFilter">delegate returning true for items that should be listed</param>
    /// <param name="bExcludeDesignableShapeRoot">true for custom shape - designable shape items</param>
    public static AlfaDataSet CreateBaseItemsDataSet(IAlfaContext aCntx, bool bWithCustomItemTree=false, Func<AlfaDiagram, bool> aBaseItemsFilter=null, bool bExcludeDesignableShapeRoot=false)
    {
        // Lists toolbox item templates usable as bases: visible diagrams of visible groups other
        // than "CustomItems" that pass aBaseItemsFilter. Each row holds the caption, description
        // and the qualified name from GetSourceString; with bWithCustomItemTree the custom items
        // derived from that name become sub-rows and the dataset turns into a tree.
        AlfaDiagramManager dm = aCntx.ModelSource.DiagramManager;

        AlfaDataSet dset = CreateShapesDataSet(aCntx);

        foreach (AlfaDiagramGroup dg in dm.Groups)
        {
            // add templates (Or toolbox items) from the group that are available for the user
            if (dg.Visibility == Visibility.Visible)
            {
                if (dg.Name == "CustomItems")
                {
                    continue;
                }

                foreach (AlfaDiagram diag in dg.Diagrams)
                {
                    if (diag.Visibility == Visibility.Visible)
                    {
                        if (aBaseItemsFilter is null || aBaseItemsFilter(diag))
                        {
                            string nm = AlfaDiagramSource.GetSourceString(diag.DiagramGroupName, diag.ItemName);
                            // The designable custom shape root is skipped when requested, so
                            // CreateCombinedBaseItemsDataSet does not list it twice.
                            if (bExcludeDesignableShapeRoot && nm == "SystemItems:CustomShape")
                            {
                                continue;
                            }
                            AlfaDataSetRow row = dset.AddEmptyRow();
                            // The stored value is ItemName; the translated UI caption is attached
                            // as the display text.
                            row[0].Set(diag.ItemName); // caption
                            row[0].TranslatedDatum = Tr.TranslateMM(diag.GetUICaption());
                            row[1].Set(diag.Description); // description
                            row[1].TranslatedDatum = Tr.TranslateMM(diag.Description);
                            row[2].Set(nm);

                            if (bWithCustomItemTree)
                            {
                                AlfaDiagramArray ca = dm.GetCustomItems(nm);
                                if (ca is not null && ca.Count > 0)
                                {
                                    // IsTree is switched on as soon as one base row gets sub-rows.
                                    dset.IsTree = true;
                                    foreach (AlfaDiagram citem in ca)
                                    {
                                        // The filter applies to the custom sub-rows as well as to
                                        // the base rows.
                                        if (aBaseItemsFilter is null || aBaseItemsFilter(citem))
                                        {
                                            AlfaDataSetRow citRow = row.CreateSubRow();
                                            citRow[0].Set(citem.Name);
                                            citRow[0].TranslatedDatum = Tr.TranslateMM(citem.GetUICaption());
                                            citRow[1].Set(citem.Description);
                                            citRow[1].TranslatedDatum = Tr.TranslateMM(citem.Description);
                                            string qcitName = AlfaDiagramSource.GetSourceString(citem.DiagramGroupName, citem.ItemName);
                                            citRow[2].Set(qcitName);
                                        }
                                    }
                                } 
                            }

                        }

                    }
                }
            }
        }

        dset.SortColumns.Add("Caption");
        dset.Sort();

        return dset;
    }

    /// <summary>
    /// Creates the three-column layout shared by the shape selectors. The QualifiedName column
    /// exists for every user, but only developers get column info for it; GetQualifiedBaseItem
    /// reads it either way.
    /// </summary>
    private static AlfaDataSet CreateShapesDataSet(IAlfaContext aCntx)
    {
        bool isDevel = aCntx.ModelSource.ExpandManager != null ? aCntx.ModelSource.ExpandManager.IsDeveloper : false;
        AlfaDataSet dset = aCntx.CreateDataSet();

        dset.AddColumn("Caption", AlfaValueType.String);
        dset.AddColumn("Description", AlfaValueType.Memo);
        dset.AddColumn("QualifiedName", AlfaValueType.String);

        dset.Info = new AlfaDataSetInfo();
        dset.Info.CreateColInfo(Tr.Translate("Caption"), dset.GetColIndex("Caption"));
        dset.Info.CreateColInfo(Tr.Translate("Description"), dset.GetColIndex("Description"));
        if (isDevel)
        {
            dset.Info.CreateColInfo(Tr.Translate("Qualified Name"), dset.GetColIndex("QualifiedName"));
        }

        return dset;
    }

    /// <summary>
    /// Lists the designable standard items plus the empty custom shape and the generic link, each
    /// as an STD row whose key serves as name and qualified name. The two Add calls throw if
    /// GetDesignableStandardItems already holds either key. With bWithCustomItemTree, custom items
    /// derived from each key become sub-rows.
    /// </summary>
    public static AlfaDataSet CreateDesignableShapesDataSet(IAlfaContext aCntx, bool bWithCustomItemTree = false)
    {
        AlfaDiagramManager dm = aCntx.ModelSource.DiagramManager;

        AlfaDataSet dset = CreateShapesDataSet(aCntx);

        // add standard designable items - root items and empty custom item
        Dictionary<string, string> standardItems = AlfaDiagramObjectProvider.GetDesignableStandardItems();
        standardItems.Add("SystemItems:CustomShape", "SystemItems:CustomShape");
        standardItems.Add(AlfaDiagramGenericLink.Name, AlfaDiagramGenericLink.Name);
        foreach (var kvp in standardItems)
        {
            AlfaDataSetRow row = dset.AddEmptyRow();
            row.Category = "STD";
            string nm = kvp.Key;
            if (kvp.Key == "SystemItems:CustomShape")
            {
                row[0].Set(kvp.Key); // Name
                row[0].TranslatedDatum = Tr.Translate("Custom Shape");
                row[1].Set(Tr.Translate("Custom empty shape")); // caption 
                row[1].TranslatedDatum = Tr.Translate("Custom empty shape");
                row[2].Set(nm); // QualifiedName
            }
            else
            {
                row[0].Set(kvp.Key); // Name
                row[0].TranslatedDatum = AlfaDiagramObjectProvider.GetTranslatedCaption(kvp.Key); // Caption
                row[1].Set(Tr.Translate("Designable basic shape")); // caption 
                row[1].TranslatedDatum = Tr.Translate("Designable basic shape");
                row[2].Set(nm); // QualifiedName
            }

            if (bWithCustomItemTree)
            {
                AlfaDiagramArray ca = dm.GetCustomItems(nm);
                if (ca is not null && ca.Count > 0)
                {
                    dset.IsTree = true;
                    foreach (AlfaDiagram citem in ca)
                    {
                        AlfaDataSetRow citRow = row.CreateSubRow();
                        citRow[0].Set(citem.Name);
                        citRow[0].TranslatedDatum = Tr.TranslateMM(citem.GetUICaption());
                        citRow[1].Set(citem.Description);
                        citRow[1].TranslatedDatum = Tr.TranslateMM(citem.Description);
                        string qcitName = AlfaDiagramSource.GetSourceString(citem.DiagramGroupName, citem.ItemName);
                        citRow[2].Set(qcitName);

                    }
                } 
            }
        }

        dset.SortColumns.Add("Caption");
        dset.Sort();

        return dset; 
    }

    /// <summary>
    /// the dataset includes both available secondadry items and designable shapes (as tree of custom items)
    /// </summary>
    /// <param name="aCntx"></param>
    /// <param name="bWithCustomItemTree"></param>
    /// <returns></returns>
    public static AlfaDataSet CreateCombinedBaseItemsDataSet(IAlfaContext aCntx, bool bWithCustomItemTree = false)
    {
        // The base list drops the custom shape root because the designable shapes dataset appended
        // next adds it.
        AlfaDataSet dset = CreateBaseItemsDataSet(aCntx, bWithCustomItemTree, null, true);
        AlfaDataSet dshset = CreateDesignableShapesDataSet(aCntx, bWithCustomItemTree);
        dset.AddDataSet(dshset);
        return dset;
    }

    /// <summary>
    /// Builds the standard shape list: object names without user item and user link, with Line and
    /// Polygon merged into one Line row and Ellipse and Circle into one Ellipse row. Example: names
    /// Polygon, Rect, Line give rows Line and Rect, since Polygon adds Line first and Line is then
    /// skipped. addedItems maps each added name to its row for the custom tree step.
    /// </summary>
    public static AlfaDataSet CreateCombinedStandardButtonsDataSet(IAlfaContext aCntx, bool bWithCustomItemTree = false)
    {
        AlfaDiagramManager dm = aCntx.ModelSource.DiagramManager;
        AlfaStrArray nstLst = aCntx.ModelSource.DiagramManager.ObjectProvider.GetObjectNames(false, false);
        nstLst.Remove(AlfaDiagramUserItem.Name);
        nstLst.Remove(AlfaDiagramUserLink.Name);
        Dictionary<string, AlfaDataSetRow> addedItems = new Dictionary<string, AlfaDataSetRow>();

        AlfaDataSet dset = CreateShapesDataSet(aCntx);

        // add the standard items added to designable shapes
        bool gnlAdded = false;
        bool gcircAdded = false;
        AlfaDataSetRow nrow = null;
        string nrName = "";
        string qName = "";
        for (int i = 0; i < nstLst.Count; i++)
        {
            nrName = nstLst[i];
            if (nrName == AlfaDiagramLine.Name || nrName == AlfaDiagramPolygon.Name)
            {
                if (gnlAdded)
                {
                    continue;
                }
                nrName = AlfaDiagramLine.Name;
                gnlAdded = true;
            }
            else if (nrName == AlfaDiagramEllipse.Name || nrName == AlfaDiagramCircle.Name)
            {
                if (gcircAdded)
                {
                    continue;
                }
                nrName = AlfaDiagramEllipse.Name;
                gcircAdded = true;
            }

            nrow = dset.AddEmptyRow();
            // Dictionary.Add throws on a repeated name, so the object name list must not contain
            // duplicates after the merging above.
            addedItems.Add(nrName, nrow);
            nrow.Category = "STD";
            nrow[0].Set(nrName);
            nrow[0].TranslatedDatum = AlfaDiagramObjectProvider.GetTranslatedCaption(nrName);
            nrow[1].Set(Tr.Translate("Basic Shape"));
            nrow[1].TranslatedDatum = Tr.Translate("Basic Shape");
            qName = nrName;
            nrow[2].Set(qName);

            // The generic link row is shown but cannot be selected.
            if (nrName == AlfaDiagramGenericLink.Name)
            {
                nrow.IsSelectable = false;
            }
        }

        nrName = "SystemItems:CustomShape";
        // The empty custom shape is listed only if the manager has it as a toolbox item, and it is
        // not selectable.
        if (dm.GetToolboxItem(nrName) != null)
        {
            nrow = dset.AddEmptyRow();
            addedItems.Add(nrName, nrow);
            nrow.Category = "STD";
            nrow[0].Set(nrName);
            nrow[0].TranslatedDatum = AlfaDiagramObjectProvider.GetTranslatedCaption(nrName);
            nrow[1].Set(Tr.Translate("Custom empty shape"));
            nrow[1].TranslatedDatum = Tr.Translate("Custom empty shape");
            qName = nrName;
            nrow[2].Set(qName);
            nrow.IsSelectable = false;
        }

        // Designable rows whose qualified name is already listed lend their custom sub-rows to the
        // existing row; rows not yet listed are appended whole.
        if (bWithCustomItemTree)
        {
            AlfaDataSet dshset = CreateDesignableShapesDataSet(aCntx, bWithCustomItemTree);
            for (int i = 0; i < dshset.Count; i++)
            {
                AlfaDataSetRow drow = dshset[i];
                nrName = drow.GetString(2);
                if (addedItems.TryGetValue(nrName,out var etitem))
                {
                    if (drow.Rows is not null && drow.Rows.Count>0)
                    {
                        dset.IsTree = true;
                        etitem.AddRows(new AlfaDataSetRowArray(drow.Rows));
                    }
                }
                else
                {
                    dset.Rows.Add(drow);
                }
            }
        }

        dset.SortColumns.Add("Caption");
        dset.Sort();
        dset.ExpandAllRows();

        return dset;
    }

    /// <summary>
    /// Gets a qualified item with a packahe and item name from a dataset provided by CreateBaseItemsDataSet.
    /// </summary>
    /// <param name="dsItems">Dataset</param>
    /// <param name="anIndex">index of the selected iem</param>
    /// <returns>qualified item with a packahe and item name </returns>
    /// <exception cref="TorlafenSolutionException"></exception>
    public static string GetQualifiedBaseItem(AlfaDataSet dsItems, int anIndex)
    {
        // The index must lie in 0..Count-1; e.g. with 3 rows, index 3 or -1 raises "Invalid
        // argument", as does a null or empty dataset.
        if (AlfaDataSet.IsNullOrEmpty(dsItems) || anIndex < 0 || anIndex >= dsItems.Count)
        {
            throw new AlfaSolutionException(Tr.Translate("Invalid argument")); 
        }
        return dsItems.GetString(anIndex, "QualifiedName");
    }

    /// <summary>
    /// Gets diagram templates that present custom versions of nodes, links or glyphs. 
    /// </summary>
    /// <param name="aCntx"></param>
    /// <param name="bUserNodeOnly"></param>
    /// <param name="bUserLinkOnly"></param>
    /// <param name="bExcludeDesinedShapes"></param>
    /// <returns></returns>
    public static AlfaStrArray GetAvailableShapeTemplates(IAlfaContext aCntx, bool bUserNodeOnly = false, bool bUserLinkOnly = false, bool bExcludeDesinedShapes = true)
    {
        // Collects qualified names of visible diagrams in visible groups, optionally only user
        // nodes or user links. With bExcludeDesinedShapes, diagrams whose BaseItem is a designable
        // standard item, the custom shape or the generic link are left out. The list starts with
        // capacity 100 and is sorted before return.
        bool isDevel = aCntx.ModelSource.ExpandManager != null ? aCntx.ModelSource.ExpandManager.IsDeveloper : false;

        AlfaDiagramManager dm = aCntx.ModelSource.DiagramManager;

        AlfaStrArray retLst = new AlfaStrArray(100);

        Dictionary<string, string> standardItems =  AlfaDiagramObjectProvider.GetDesignableStandardItems();
        standardItems.Add("SystemItems:CustomShape", "SystemItems:CustomShape");
        standardItems.Add(AlfaDiagramGenericLink.Name, AlfaDiagramGenericLink.Name);

        foreach (AlfaDiagramGroup dg in dm.Groups)
        {
            // add available templates from the group
            if (dg.Visibility == Visibility.Visible)
            {
                foreach (AlfaDiagram diag in dg.Diagrams)
                {
                    if (diag.Visibility == Visibility.Visible)
                    {
                        if (bUserNodeOnly && !diag.UserNode)
                        {
                            continue;
                        }
                        if (bUserLinkOnly && !diag.UserLink)
                        {
                            continue;
                        }
                        if (!String.IsNullOrEmpty(diag.BaseItem) && bExcludeDesinedShapes && standardItems.ContainsKey(diag.BaseItem))
                        {
                            continue;
                        }
                        string nm = AlfaDiagramSource.GetSourceString(diag.DiagramGroupName, diag.ItemName);
                        retLst.Add(nm);
                    }
                }
            }
        }

        retLst.Sort();

        return retLst;
    }

    /// <summary>
    /// Gets diagram templates that present designed shapes 
    /// </summary>
    /// <param name="aCntx"></param>
    /// <param name="bDerivedOnlyFromImptyItem"></param>
    /// <returns></returns>
    public static AlfaStrArray GetAvailableDesignedShapeTemplates(IAlfaContext aCntx, bool bDerivedOnlyFromImptyItem = false)
    {
        // The counterpart of GetAvailableShapeTemplates: only diagrams whose BaseItem is in the
        // designable set are returned. With bDerivedOnlyFromImptyItem the set holds just the
        // custom shape, so only items derived from the empty custom shape qualify.
        bool isDevel = aCntx.ModelSource.ExpandManager != null ? aCntx.ModelSource.ExpandManager.IsDeveloper : false;

        AlfaDiagramManager dm = aCntx.ModelSource.DiagramManager;

        AlfaStrArray retLst = new AlfaStrArray(100);

        Dictionary<string, string> standardItems;
        if (!bDerivedOnlyFromImptyItem)
        {
            standardItems = AlfaDiagramObjectProvider.GetDesignableStandardItems(); // only designable standard items !!!
            standardItems.Add(AlfaDiagramGenericLink.Name, AlfaDiagramGenericLink.Name);
        }
        else
        {
            standardItems = new Dictionary<string, string>();
        }
        standardItems.Add("SystemItems:CustomShape", "SystemItems:CustomShape");

        foreach (AlfaDiagramGroup dg in dm.Groups)
        {
            // add available templates from the group
            if (dg.Visibility == Visibility.Visible)
            {
                foreach (AlfaDiagram diag in dg.Diagrams)
                {
                    if (diag.Visibility == Visibility.Visible && !String.IsNullOrEmpty(diag.BaseItem) && standardItems.ContainsKey(diag.BaseItem))   // for designable items
                    {
                        string nm = AlfaDiagramSource.GetSourceString(diag.DiagramGroupName, diag.ItemName);
                        retLst.Add(nm);
                    }
                }
            }
        }

        retLst.Sort();

        return retLst;
    }

    /// <summary>
    /// Developers get every class name from GetAllClassNames; other users get only visible classes.
    /// The result is sorted either way.
    /// </summary>
    public static AlfaStrArray GetSelectorClassNames(IAlfaContext aCntx)
    {
        bool isDevel = aCntx.ModelSource.ExpandManager != null ? aCntx.ModelSource.ExpandManager.IsDeveloper : false;
        AlfaStrArray ret = new AlfaStrArray();
        if (isDevel)
        {
            ret = aCntx.ModelSource.GetAllClassNames();
        }
        else
        {
            foreach (AlfaClass cl in aCntx.ModelSource.Classes)
            {
                if (cl.Visibility == Visibility.Visible)
                {
                    ret.Add(cl.Name);
                }
            }
        }

        ret.Sort();
        return ret;
    }

    # endregion // DataSets for custom items and definitions introductions
    #endregion
    #endregion
}
