using QuanoLix;
using TorlafenCore;
using PrideRen;
using ZalveDor;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Loader;

namespace ZendeLin
{
    //----------------------------------------------------------------------------
    //
    // The following classes are used by the designer to store working objects.
    // They are used by Descriptors and editor forms.
    //

    public class TorlafenDesignDiagramDefInfo
    {
        /// <summary>
        /// Working objects the designer's descriptors and editor forms use while a diagram
        /// definition is being edited.
        /// </summary>
        private TorlafenDiagramDescription diagramDef;
        private TorlafenDiagramManager dm;
        public DiagramDesignerInfo XmlDiagramDesigner { get; set; }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Create object
        /// </summary>
        public TorlafenDesignDiagramDefInfo()
        {
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Diagram definition
        /// </summary>
        public TorlafenDiagramDescription DiagramDef
        {
            get { return diagramDef; }
            set { diagramDef = value; }
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Diagram manager to emulate diagram
        /// </summary>
        public TorlafenDiagramManager DiagramManager
        {
            get { return dm; }
            set { dm = value; }
        }
    }

    public class TorlafenDiagramDefDescriptors
    {

        //---------------------------------------------------------------------------
        /// <summary>
        /// Create object.
        /// </summary>
        public TorlafenDiagramDefDescriptors()
        {
        }
    }

    /// <summary>
    /// The names in the fields below are matched to item operation flags on diagram nodes. The
    /// field types set only the editor the grid shows.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class DiagramNodeOperationsTemplate
    {
        [TorlafenDMember("Navigate", "Navigate")]
        public bool bNavigate;

        [TorlafenDMember("Move", "Move")]
        public bool bMove;

        [TorlafenDMember("Resize", "Resize")]
        public bool bResize;

        [TorlafenDMember("Delete", "Delete")]
        public bool bDelete;

        [TorlafenDMember("Detach", "Detach")]
        public bool bDetach;

        [TorlafenDMember("Edit", "Edit")]
        public bool bEdit;

        [TorlafenDMember("Confirm Deletion", "ConfirmDelete")]
        public bool bConfirmDelete;

        [TorlafenDMember("Cannot Add to Node Group", "CannotComeInGroup")]
        public bool bCannotComeInGroup;

        [TorlafenDMember("Cannot Remove from Node Group", "CannotLeaveGroup")]
        public bool bCannotLeaveGroup;
    }

    /// <summary>
    /// Connections have no Detach flag and no node group flags, unlike the node operations.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class DiagramConnectionOperationsTemplate
    {
        [TorlafenDMember("Navigate", "Navigate")]
        public bool bNavigate;

        [TorlafenDMember("Move", "Move")]
        public bool bMove;

        [TorlafenDMember("Resize", "Resize")]
        public bool bResize;

        [TorlafenDMember("Delete", "Delete")]
        public bool bDelete;

        [TorlafenDMember("Edit", "Edit")]
        public bool bEdit;

        [TorlafenDMember("Confirm Deletion", "ConfirmDelete")]
        public bool bConfirmDelete;
    }

    /// <summary>
    /// Sets the property grid layout for a diagram definition. Each attribute maps a grid caption
    /// to a member name of the definition. The field names and types serve only to carry the
    /// attributes, and their values are never read.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramDefTemplate
    {
        [TorlafenDMember("Name", "Name")]
        public string name;

        [TorlafenDMember("Caption", "Caption")]
        public string caption;

        [TorlafenDMember("GUID", "Guid", IsReadOnly = true)]
        public string guid;

        /// <summary>
        /// Expert members are grouped apart and hidden in the expanded view.
        /// </summary>
        [TorlafenDMember("Assembly Name", "AssemblyName", ShowInExpand = false, Group ="Expert")]
        public string assemblyName;

        /// <summary>
        /// The handler class is not typed in; it is taken from code classes of type DiagramHandler.
        /// </summary>
        [TorlafenDMember("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "DiagramHandler", ShowInExpand = false, Group = "Expert")]
        public string assemblyClass;

        [TorlafenDMember("Help File", "HelpFile")]
        public string helpFile;

        [TorlafenDMember("Standard Context-Sensitive Help Index", "HelpIndex", HasConverter = true, ShowInExpand = false)]
        public string helpIndex;

        [TorlafenDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.Combined,
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "Contains information about the implementation.",
            Group = "Expert")]
        public int techInfo;

        [TorlafenDMember("Group", "Group", HasConverter = true)]
        public int Group;

        [TorlafenDMember("Create Connections on Rescan", "CreateConnectionsOnRescan")]
        public bool bCreateConnectionsOnRescan;

        [TorlafenDMember("Visibility", "Visibility", Description = "Select one of the predefined types.",
            Group ="Expert")]
        public Visibility visibility;

        [TorlafenDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.",
            Group ="Expert")]
        public TorlafenAccessibility accessibility;

        [TorlafenDMember("Name Dependency", "NameDependency")]
        public bool NameDependency;

        /// <summary>
        /// The sequence members are declared as bool only to carry their attributes. They are
        /// edited as string collections in the expanded member.
        /// </summary>
        [TorlafenDMember("Toolbox Items Sequence", "CustomButtons", IsEditable = false, EditInExpand = ExpandEditModes.MemberExpanded,
            DesignEditorType = TorlafenPropGridEditorTypes.StringCollectionEditor, Description = "Define the sequence of the toolbox items that have been configured for the diagram designer.")]
        public bool CustomButtons;

        [TorlafenDMember("Shape Sequence", "Buttons", IsEditable = false, EditInExpand = ExpandEditModes.MemberExpanded,
            DesignEditorType = TorlafenPropGridEditorTypes.StringCollectionEditor, Description = "Define the sequence of the shapes that have been configured for the diagram designer.")]
        public bool Buttons;

        [TorlafenDMember("Nodes Sequence", "Nodes", IsEditable = false, EditInExpand = ExpandEditModes.MemberExpanded,
            DesignEditorType = TorlafenPropGridEditorTypes.StringCollectionEditor, Description = "Define the sequence of the nodes that have been configured for the diagram designer.")]
        public bool Nodes;

        [TorlafenDMember("Connections Sequence", "Connections", IsEditable = false, EditInExpand = ExpandEditModes.MemberExpanded,
            DesignEditorType = TorlafenPropGridEditorTypes.StringCollectionEditor, Description = "Define the sequence of the connections that have been configured for the diagram designer.")]
        public bool Connections;

        [TorlafenDMember("Custom Actions", "CustomActions", IsEditable = false, EditInExpand = ExpandEditModes.MemberExpanded,
            DesignEditorType = TorlafenPropGridEditorTypes.StringPairArray, Description = "Define the list of custom actions availabe in diagram designer.")]
        public bool CustomActions;

        /// <summary>
        /// Each method declares a DiagramHandler event by name for the Methods group. The method
        /// bodies are empty and are never run here.
        /// </summary>
        [TorlafenDMethod("DiagramHandler", "OnRescan", "Methods", Description = "Event fired when rescan diagram.")]
        public virtual void OnRescan()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnPostRescan", "Methods", Description = "Event fired when rescan diagram finished.")]
        public virtual void OnPostRescan()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnGetToolboxItem", "Methods", Description = "Event fired when fill toolbox items for diagram.")]
        public virtual void OnGetToolboxItem()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnGetData", "Methods", Description = "Event fired to get matrix data.")]
        public void OnGetData()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnCreateInstance", "Methods", Description = "Occurs when user creates instances.")]
        public void OnCreateInstance()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnDuplicateInstance", "Methods", Description = "Occurs when user creates instance from other instance.")]
        public void OnDuplicateInstance()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnAddInstance", "Methods", Description = "Occurs when user adds instance.")]
        public void OnAddInstance()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnDeleteInstance", "Methods", Description = "Occurs when user deletes instance.")]
        public void OnDeleteInstance()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnDetachInstance", "Methods", Description = "Occurs when user detaches instance.")]
        public void OnDetachInstance()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnMoveItem", "Methods", Description = "Event is fired to move an item from one cell to another one.")]
        public void OnMoveItem()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnCanDropItem", "Methods", Description = "Event is fired to get a permission to create a new item in the cell.")]
        public void OnCanDropItem()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnGetSelector", "Methods", Description = "Event is fired to initialize select operations.")]
        public void OnGetSelector()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnMouseDown", "Methods", Description = "Event is fired to responce to mous click.")]
        public void OnMouseDown()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnExecuteAction", "Methods", Description = "Event is fired to activate action on drop operation.")]
        public void OnExecuteAction()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnEnableAction", "Methods", Description = "Event is fired to enable or disbale action buttons")]
        public void OnEnableAction()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnBeforeEdit", "Methods", Description = "Event is fired before edit instance.")]
        public void OnBeforeEdit()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnBeforeNavigate", "Methods", Description = "Event is fired before navigate to instance.")]
        public void OnBeforeNavigate()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnGenerateNet", "Methods", Description = "Event is fired on \"Generate Net\" action.")]
        public void OnGenerateNet()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnGetConnections", "Methods", Description = "Event is fired as part of diagram rescaning.")]
        public void OnGetConnections()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnStartDesigner", "Methods", Description = "Event is fired on start diagram designer.")]
        public void OnStartDesigner()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnGetEngineActionExecutor", "Methods", Description = "return diagram specific engine action executor.")]
        public void OnGetEngineActionExecutor()
        {
        }
    }

    /// <summary>
    /// Sets the grid layout for one node of a diagram definition. The class name is shown but
    /// cannot be changed.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramDefNodeTemplate
    {
        [TorlafenDMember("Class Name", "ClassName", IsReadOnly = true)]
        public string className;

        /// <summary>
        /// Opens the node operations template as a nested editor.
        /// </summary>
        [TorlafenDMember("Item Operations", "ItemOperationsWrapper", IsEditable = false,
            DesignTemplate = "ZendeLin.DiagramNodeOperationsTemplate,ZendeLin",
            Description = "Defines a list of item operations.")]
        public string itemOperations;

        [TorlafenDMember("Diagram Item Template", "ShapeTemplate", HasConverter = true)]
        public string ShapeTemplate;

        [TorlafenDMember("Images", "Images", ShowInExpand = false, IsEditable = false, 
            DesignEditorType = TorlafenPropGridEditorTypes.StringPairArray)]
        public string images;

        [TorlafenDMember("Node Group Item Only", "GroupItemOnly")]
        public bool bGroupItemOnly;

        [TorlafenDMember("Node Group Owner", "GroupOwner", IsEditable = true, HasConverter = true)]
        public string groupOwner;

        [TorlafenDMember("Enable Substitute", "EnableSubstitute")]
        public bool bEnableSubstitute;

        [TorlafenDMember("Enable Change Diagram Item Template", "CanChangeSource")]
        public bool bCanChangeSource;

        [TorlafenDMethod("DiagramHandler", "OnRescanNode", "Methods", Description = "Event fired when rescan node.")]
        public void OnRescanNode()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnCreateNode", "Methods", Description = "Event fired when create node.")]
        public void OnCreateNode()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnAddNode", "Methods", Description = "Event fired when add node.")]
        public void OnAddNode()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnDuplicateNode", "Methods", Description = "Event fired when duplicate node.")]
        public void OnDuplicateNode()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnDeleteNode", "Methods", Description = "Event fired when delete node.")]
        public void OnDeleteNode()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnEditNode", "Methods", Description = "Event fired when edit node.")]
        public void OnEditNode()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnGetNodeSelector", "Methods", Description = "Event fired when create or add node.")]
        public void OnGetNodeSelector()
        {
        }
    }

    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramDefDecorationTemplate
    {
        [TorlafenDMember("Property", "Property", IsEditable = true, HasConverter = true)]
        public string property;

        [TorlafenDMember("Position", "PositionDesign", HasConverter = true)]
        public int Position;
    }

    /// <summary>
    /// Sets the grid layout for a node group. The group can be defined by properties, an Briritor
    /// query, a native SQL query or query text.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramDefNodeGroupTemplate
    {
        [TorlafenDMember("Property", "Property", IsEditable = true, HasConverter = true)]
        public string property;

        [TorlafenDMember("Back Property", "BackProperty", IsEditable = true, HasConverter = true)]
        public string backProperty;

        [TorlafenDMember("Class Name", "ClassName", HasConverter = true)]
        public string className;

        [TorlafenDMember("Node Group Type", "GroupType")]
        public int groupType;

        [TorlafenDMember("Caption", "Caption")]
        public string caption;

        /// <summary>
        /// The three query members each open a different editor: the Briritor query builder, a SQL
        /// editor or a plain string editor.
        /// </summary>
        [TorlafenDMember("Briritor Query", "AQLEditor", IsEditable = true,
            EditInExpand = ExpandEditModes.MemberExpanded,
            DesignEditorType = TorlafenPropGridEditorTypes.AQSQLEditor,
            Description = "Use the Briritor Query Builder to define an Briritor query.")]
        public string sql;

        [TorlafenDMember("Native SQL Query", "NativeSqlEditor", IsEditable = true,
            EditInExpand = ExpandEditModes.MemberExpanded,
            DesignEditorType = TorlafenPropGridEditorTypes.SQLEditor,
            Description = "Define a native SQL query using a text editor.")]
        public string nativeSql;

        [TorlafenDMember("Query as Text", "Query", IsEditable = true,
            EditInExpand = ExpandEditModes.MemberExpanded,
            DesignEditorType =TorlafenPropGridEditorTypes.StringEditor,
            Description = "Define a query using a text editor.")]
        public string sqlAsText;

        [TorlafenDMember("Information Message", "InfoMessage", IsEditable = true,
            DesignEditorType = TorlafenPropGridEditorTypes.StringEditor,
            Description = "Define an information message using a text editor.")]
        public string InfoMessage;
    }

    /// <summary>
    /// Sets the grid layout for a connection. The from and to classes are shown but cannot be
    /// changed, while the properties come from pick lists.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramDefConnectionTemplate
    {
        [TorlafenDMember("Caption", "Caption")]
        public string Caption;

        [TorlafenDMember("From Class", "FromClass", IsReadOnly = true)]
        public string fromClass;

        [TorlafenDMember("From Property", "FromProperty", HasConverter = true)]
        public string fromProperty;

        [TorlafenDMember("To Class", "ToClass", IsReadOnly = true)]
        public string toClass;

        [TorlafenDMember("To Property", "ToProperty", IsEditable = true, HasConverter = true)]
        public string toProperty;

        [TorlafenDMember("Link Class", "LinkClass", IsEditable = true, HasConverter = true)]
        public string linkClass;

        [TorlafenDMember("Input Property", "InputProperty", IsEditable = true, HasConverter = true)]
        public string inputProperty;

        [TorlafenDMember("Output Property", "OutputProperty", IsEditable = true, HasConverter = true)]
        public string outputProperty;

        [TorlafenDMember("Rescan", "Rescan", ShowInExpand = false)]
        public bool rescan;

        [TorlafenDMember("Implicit", "Implicit")]
        public bool bImplicit;

        [TorlafenDMember("Isolated", "Isolated")]
        public bool bIsolated;

        [TorlafenDMember("Available for Generate Net", "GenerateNetAvailable")]
        public bool bGenerateNetAvailable;

        [TorlafenDMember("Allow Self Connection", "AllowSelfConnection")]
        public bool bAllowSelfConnection;

        [TorlafenDMember("Diagram Item Template", "ShapeTemplate", HasConverter = true)]
        public string ShapeTemplate;

        [TorlafenDMember("Images", "Images", ShowInExpand = false, IsEditable = false,
            DesignEditorType = TorlafenPropGridEditorTypes.StringPairArray)]
        public string images;

        /// <summary>
        /// Uses the connection operations template, which has fewer flags than the node version.
        /// </summary>
        [TorlafenDMember("Item Operations", "ItemOperationsWrapper", IsEditable = false,
            DesignTemplate = "ZendeLin.DiagramConnectionOperationsTemplate,ZendeLin",
            Description = "Defines a list of item operations.")]
        public string itemOperations;

        [TorlafenDMember("Enable Change Diagram Item Template", "CanChangeSource")]
        public bool bCanChangeSource;

        [TorlafenDMethod("DiagramHandler", "OnRescanLink", "Methods", Description = "Event fired when rescan link.")]
        public void OnRescanLink()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnCreateLink", "Methods", Description = "Event fired when create link.")]
        public void OnCreateLink()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnAddLink", "Methods", Description = "Event fired when add link.")]
        public void OnAddLink()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnDuplicateLink", "Methods", Description = "Event fired when duplicate link.")]
        public void OnDuplicateLink()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnDeleteLink", "Methods", Description = "Event fired when delete link.")]
        public void OnDeleteLink()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnEditLink", "Methods", Description = "Event fired when edit link.")]
        public void OnEditLink()
        {
        }

        [TorlafenDMethod("DiagramHandler", "OnGetLinkSelector", "Methods", Description = "Event fired when create or add link.")]
        public void OnGetLinkSelector()
        {
        }
    }

    /// <summary>
    /// The group name is shown but cannot be changed; the items are edited as string pairs.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramDefToolboxItemTemplate
    {
        [TorlafenDMember("Group Name", "GroupName", IsReadOnly = true)]
        public string groupName;

        [TorlafenDMember("Items", "Items", IsEditable = false,
            DesignEditorType = TorlafenPropGridEditorTypes.StringPairArray)]
        public string items;
    }

    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramDefObjectImageTemplate
    {
        [TorlafenDMember("Group Name", "GroupName", HasConverter = true)]
        public string groupName;

        [TorlafenDMember("Item Name", "Name", HasConverter = true)]
        public string itemName;
    }

    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramDefConnectionDecorationTemplate
    {
        [TorlafenDMember("Image", "Image", HasConverter = true)]
        public string image;

        [TorlafenDMember("Property", "Property", IsEditable = true, HasConverter = true)]
        public string property;

        [TorlafenDMember("Position", "Position")]
        public string position;
    }

    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramDefQueryTemplate
    {
        [TorlafenDMember("Report", "Name", IsEditable = true, HasConverter = true)]
        public string name;
    }

    /// <summary>
    /// Links a diagram definition and a view link, both chosen from pick lists that also accept
    /// typed values.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class ConnectedDiagramTemplate
    {
        [TorlafenDMember("Diagram Definition", "DiagramDef", IsEditable = true, HasConverter = true)]
        public string diagramDef;

        [TorlafenDMember("View Link", "ViewLink", IsEditable = true, HasConverter = true)]
        public string viewLink;
    }
}
