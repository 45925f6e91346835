/*
 * Declares designer-side objects for diagram definitions: a holder for a diagram description, its
 * manager and designer info, an empty descriptor class, and twelve template classes marked
 * AlfaClass("AlfaDesignTemplate"). The templates hold no logic. Their fields carry AlfaDMember
 * attributes, each with a spaced text, a member name and edit flags. Their empty methods carry
 * AlfaDMethod attributes naming a handler class, an event name, a group and a description. The
 * node and connection templates refer to the two operations templates declared here through
 * DesignTemplate strings in Namespace.Type,Assembly form.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.ComponentModel;
using System.IO;

namespace ZendeLin
{
    //----------------------------------------------------------------------------
    //
    // The following classes are used by the designer to store working objects.
    // They are used by Descriptors and editor forms.
    //

    public class AlfaDesignDiagramDefInfo
    {
        /// <summary>
        /// Backing field of DiagramDef. It stays null until set, because the constructor assigns
        /// nothing.
        /// </summary>
        private AlfaDiagramDescription diagramDef;
        /// <summary>
        /// Backing field of DiagramManager, also null until assigned.
        /// </summary>
        private AlfaDiagramManager dm;
        /// <summary>
        /// Auto-property that this class never assigns. Like the other two members, it is only
        /// filled from outside.
        /// </summary>
        public DiagramDesignerInfo XmlDiagramDesigner { get; set; }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Create object
        /// </summary>
        public AlfaDesignDiagramDefInfo()
        {
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Diagram definition
        /// </summary>
        public AlfaDiagramDescription DiagramDef
        {
            get { return diagramDef; }
            set { diagramDef = value; }
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Diagram manager to emulate diagram
        /// </summary>
        public AlfaDiagramManager DiagramManager
        {
            get { return dm; }
            set { dm = value; }
        }
    }

    /// <summary>
    /// Holds no state and has no members besides the empty constructor.
    /// </summary>
    public class AlfaDiagramDefDescriptors
    {

        //---------------------------------------------------------------------------
        /// <summary>
        /// Create object.
        /// </summary>
        public AlfaDiagramDefDescriptors()
        {
        }
    }

    /// <summary>
    /// Operation switches for diagram nodes, one bool per operation. The Item Operations member of
    /// AlfaDiagramDefNodeTemplate names this class in its DesignTemplate string.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class DiagramNodeOperationsTemplate
    {
        /// <summary>
        /// Each attribute takes a spaced text and a compact member name. The two do not always
        /// match word for word, as with Confirm Deletion and ConfirmDelete.
        /// </summary>
        [AlfaDMember("Navigate", "Navigate")]
        public bool bNavigate;

        [AlfaDMember("Move", "Move")]
        public bool bMove;

        [AlfaDMember("Resize", "Resize")]
        public bool bResize;

        [AlfaDMember("Delete", "Delete")]
        public bool bDelete;

        /// <summary>
        /// Detach and the two node-group flags below appear only in this node set.
        /// DiagramConnectionOperationsTemplate has no counterparts for them.
        /// </summary>
        [AlfaDMember("Detach", "Detach")]
        public bool bDetach;

        [AlfaDMember("Edit", "Edit")]
        public bool bEdit;

        [AlfaDMember("Confirm Deletion", "ConfirmDelete")]
        public bool bConfirmDelete;

        /// <summary>
        /// The spaced text and the member name differ in wording here: Add to Node Group against
        /// CannotComeInGroup.
        /// </summary>
        [AlfaDMember("Cannot Add to Node Group", "CannotComeInGroup")]
        public bool bCannotComeInGroup;

        [AlfaDMember("Cannot Remove from Node Group", "CannotLeaveGroup")]
        public bool bCannotLeaveGroup;
    }

    /// <summary>
    /// Operation switches for connections. It has the six flags shared with the node set, without
    /// Detach or the two node-group flags, and AlfaDiagramDefConnectionTemplate names this class
    /// for its Item Operations member.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class DiagramConnectionOperationsTemplate
    {
        [AlfaDMember("Navigate", "Navigate")]
        public bool bNavigate;

        [AlfaDMember("Move", "Move")]
        public bool bMove;

        [AlfaDMember("Resize", "Resize")]
        public bool bResize;

        [AlfaDMember("Delete", "Delete")]
        public bool bDelete;

        [AlfaDMember("Edit", "Edit")]
        public bool bEdit;

        [AlfaDMember("Confirm Deletion", "ConfirmDelete")]
        public bool bConfirmDelete;
    }

    /// <summary>
    /// Members of the diagram definition itself, followed by AlfaDMethod entries for its handler
    /// events.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramDefTemplate
    {
        /// <summary>
        /// Name and Caption are plain strings with no extra attribute settings.
        /// </summary>
        [AlfaDMember("Name", "Name")]
        public string name;

        [AlfaDMember("Caption", "Caption")]
        public string caption;

        /// <summary>
        /// GUID is the only member in this class marked IsReadOnly.
        /// </summary>
        [AlfaDMember("GUID", "Guid", IsReadOnly = true)]
        public string guid;

        /// <summary>
        /// The Expert group holds Assembly Name, Assembly Class, Tech Info, Visibility and
        /// Accessibility. The first two are also kept out of the expanded view by ShowInExpand =
        /// false.
        /// </summary>
        [AlfaDMember("Assembly Name", "AssemblyName", ShowInExpand = false, Group ="Expert")]
        public string assemblyName;

        /// <summary>
        /// Marked IsEditable = false with CodeClassType DiagramHandler. Every AlfaDMethod in this
        /// file names that same DiagramHandler as its first argument.
        /// </summary>
        [AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "DiagramHandler", ShowInExpand = false, Group = "Expert")]
        public string assemblyClass;

        [AlfaDMember("Help File", "HelpFile")]
        public string helpFile;

        /// <summary>
        /// Of the two help members, only the help index has HasConverter set, and only it is hidden
        /// in the expanded view.
        /// </summary>
        [AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex", HasConverter = true, ShowInExpand = false)]
        public string helpIndex;

        /// <summary>
        /// Declared as int but tied to a template class through DesignTemplate. EditInExpand is set
        /// to ReadOnly.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly,
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "Contains information about the implementation.",
            Group = "Expert")]
        public int techInfo;

        /// <summary>
        /// An int field with HasConverter. Its field name is capitalised like its member name,
        /// unlike most fields here.
        /// </summary>
        [AlfaDMember("Group", "Group", HasConverter = true)]
        public int Group;

        /// <summary>
        /// A plain bool with no further attribute settings, as is Name Dependency below.
        /// </summary>
        [AlfaDMember("Create Connections on Rescan", "CreateConnectionsOnRescan")]
        public bool bCreateConnectionsOnRescan;

        /// <summary>
        /// Unlike the members around them, these two use the platform types Visibility and
        /// AlfaAccessibility rather than string, int or bool.
        /// </summary>
        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.",
            Group ="Expert")]
        public Visibility visibility;

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.",
            Group ="Expert")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Name Dependency", "NameDependency")]
        public bool NameDependency;

        /// <summary>
        /// The next five members share one pattern: declared bool, IsEditable = false, read-only
        /// when expanded, and their own editor type. The four sequences use AlfaStrArray and Custom
        /// Actions uses NameValueEditor.
        /// </summary>
        [AlfaDMember("Toolbox Items Sequence", "CustomButtons", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Define the sequence of the toolbox items that have been configured for the diagram designer.")]
        public bool CustomButtons;

        [AlfaDMember("Shape Sequence", "Buttons", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Define the sequence of the shapes that have been configured for the diagram designer.")]
        public bool Buttons;

        [AlfaDMember("Nodes Sequence", "Nodes", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Define the sequence of the nodes that have been configured for the diagram designer.")]
        public bool Nodes;

        [AlfaDMember("Connections Sequence", "Connections", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Define the sequence of the connections that have been configured for the diagram designer.")]
        public bool Connections;

        [AlfaDMember("Custom Actions", "CustomActions", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.NameValueEditor, Description = "Define the list of custom actions availabe in diagram designer.")]
        public bool CustomActions;

        /// <summary>
        /// The handler bodies are empty, and each attribute supplies DiagramHandler, the event
        /// name, the Methods group and a description. OnRescan, OnPostRescan and OnGetToolboxItem
        /// are the only virtual methods in this class.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnRescan", "Methods", Description = "Event fired when rescan diagram.")]
        public virtual void OnRescan()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnPostRescan", "Methods", Description = "Event fired when rescan diagram finished.")]
        public virtual void OnPostRescan()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnGetToolboxItem", "Methods", Description = "Event fired when fill toolbox items for diagram.")]
        public virtual void OnGetToolboxItem()
        {
        }

        /// <summary>
        /// From here on the handler entries are plain non-virtual methods.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnGetData", "Methods", Description = "Event fired to get matrix data.")]
        public void OnGetData()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnCreateInstance", "Methods", Description = "Occurs when user creates instances.")]
        public void OnCreateInstance()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnDuplicateInstance", "Methods", Description = "Occurs when user creates instance from other instance.")]
        public void OnDuplicateInstance()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnAddInstance", "Methods", Description = "Occurs when user adds instance.")]
        public void OnAddInstance()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnDeleteInstance", "Methods", Description = "Occurs when user deletes instance.")]
        public void OnDeleteInstance()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnDetachInstance", "Methods", Description = "Occurs when user detaches instance.")]
        public void OnDetachInstance()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnMoveItem", "Methods", Description = "Event is fired to move an item from one cell to another one.")]
        public void OnMoveItem()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnCanDropItem", "Methods", Description = "Event is fired to get a permission to create a new item in the cell.")]
        public void OnCanDropItem()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnGetSelector", "Methods", Description = "Event is fired to initialize select operations.")]
        public void OnGetSelector()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnMouseDown", "Methods", Description = "Event is fired to responce to mous click.")]
        public void OnMouseDown()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnExecuteAction", "Methods", Description = "Event is fired to activate action on drop operation.")]
        public void OnExecuteAction()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnEnableAction", "Methods", Description = "Event is fired to enable or disbale action buttons")]
        public void OnEnableAction()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnBeforeEdit", "Methods", Description = "Event is fired before edit instance.")]
        public void OnBeforeEdit()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnBeforeNavigate", "Methods", Description = "Event is fired before navigate to instance.")]
        public void OnBeforeNavigate()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnGenerateNet", "Methods", Description = "Event is fired on \"Generate Net\" action.")]
        public void OnGenerateNet()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnGetConnections", "Methods", Description = "Event is fired as part of diagram rescaning.")]
        public void OnGetConnections()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnStartDesigner", "Methods", Description = "Event is fired on start diagram designer.")]
        public void OnStartDesigner()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnGetEngineActionExecutor", "Methods", Description = "return diagram specific engine action executor.")]
        public void OnGetEngineActionExecutor()
        {
        }
    }

    /// <summary>
    /// Settings for each node. Class Name is read-only, and Item Operations opens
    /// DiagramNodeOperationsTemplate.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramDefNodeTemplate
    {
        [AlfaDMember("Class Name", "ClassName", IsReadOnly = true)]
        public string className;

        /// <summary>
        /// Declared as string, but its DesignTemplate names the nine-flag node operations class
        /// declared above.
        /// </summary>
        [AlfaDMember("Item Operations", "ItemOperationsWrapper", IsEditable = false,
            DesignTemplate = "ZendeLin.DiagramNodeOperationsTemplate,ZendeLin",
            Description = "Defines a list of item operations.")]
        public string itemOperations;

        /// <summary>
        /// The connection template has a member with the same name, ShapeTemplate, the same text
        /// and a converter as well.
        /// </summary>
        [AlfaDMember("Diagram Item Template", "ShapeTemplate", HasConverter = true)]
        public string ShapeTemplate;

        /// <summary>
        /// Uses the name-value editor, is not editable inline and is hidden when expanded. The
        /// connection template declares Images with the same flags.
        /// </summary>
        [AlfaDMember("Images", "Images", ShowInExpand = false, IsEditable = false, 
            DesignEditorType = AlfaPropGridEditorTypes.NameValueEditor)]
        public string images;

        [AlfaDMember("Node Group Item Only", "GroupItemOnly")]
        public bool bGroupItemOnly;

        /// <summary>
        /// The only member in this class that sets IsEditable = true explicitly, and it also has a
        /// converter.
        /// </summary>
        [AlfaDMember("Node Group Owner", "GroupOwner", IsEditable = true, HasConverter = true)]
        public string groupOwner;

        /// <summary>
        /// Enable Substitute is specific to nodes. Enable Change Diagram Item Template below also
        /// appears in the connection template under the same member name, CanChangeSource.
        /// </summary>
        [AlfaDMember("Enable Substitute", "EnableSubstitute")]
        public bool bEnableSubstitute;

        [AlfaDMember("Enable Change Diagram Item Template", "CanChangeSource")]
        public bool bCanChangeSource;

        /// <summary>
        /// Node events follow the pattern of the diagram events: empty bodies, DiagramHandler and
        /// the Methods group. Each one has a link counterpart with the same verb in the connection
        /// template.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnRescanNode", "Methods", Description = "Event fired when rescan node.")]
        public void OnRescanNode()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnCreateNode", "Methods", Description = "Event fired when create node.")]
        public void OnCreateNode()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnAddNode", "Methods", Description = "Event fired when add node.")]
        public void OnAddNode()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnDuplicateNode", "Methods", Description = "Event fired when duplicate node.")]
        public void OnDuplicateNode()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnDeleteNode", "Methods", Description = "Event fired when delete node.")]
        public void OnDeleteNode()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnEditNode", "Methods", Description = "Event fired when edit node.")]
        public void OnEditNode()
        {
        }

        /// <summary>
        /// Its description covers both create and add, like OnGetLinkSelector in the connection
        /// template.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnGetNodeSelector", "Methods", Description = "Event fired when create or add node.")]
        public void OnGetNodeSelector()
        {
        }
    }

    /// <summary>
    /// Pairs a property with a position. Here Position is an int with a converter under the member
    /// name PositionDesign, while the connection decoration template keeps Position as a plain
    /// string.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramDefDecorationTemplate
    {
        [AlfaDMember("Property", "Property", IsEditable = true, HasConverter = true)]
        public string property;

        [AlfaDMember("Position", "PositionDesign", HasConverter = true)]
        public int Position;
    }

    /// <summary>
    /// Sets the grid layout for a node group. The group can be defined by properties, an Briritor
    /// query, a native SQL query or query text.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramDefNodeGroupTemplate
    {
        /// <summary>
        /// Property and Back Property are both editable and have converters.
        /// </summary>
        [AlfaDMember("Property", "Property", IsEditable = true, HasConverter = true)]
        public string property;

        [AlfaDMember("Back Property", "BackProperty", IsEditable = true, HasConverter = true)]
        public string backProperty;

        /// <summary>
        /// Class Name here has a converter and is not read-only, unlike Class Name in the node
        /// template.
        /// </summary>
        [AlfaDMember("Class Name", "ClassName", HasConverter = true)]
        public string className;

        /// <summary>
        /// A bare int with no converter or editor setting.
        /// </summary>
        [AlfaDMember("Node Group Type", "GroupType")]
        public int groupType;

        [AlfaDMember("Caption", "Caption")]
        public string caption;

        /// <summary>
        /// The three query members each open a different editor: the Briritor query builder, a SQL
        /// editor or a plain string editor.
        /// </summary>
        [AlfaDMember("Briritor Query", "AQLEditor", IsEditable = true,
            EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.AQLEditor,
            Description = "Use the Briritor Query Builder to define an Briritor query.")]
        public string sql;

        /// <summary>
        /// All three query members are editable but set to ReadOnly for the expanded view.
        /// </summary>
        [AlfaDMember("Native SQL Query", "NativeSqlEditor", IsEditable = true,
            EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.SQLEditor,
            Description = "Define a native SQL query using a text editor.")]
        public string nativeSql;

        [AlfaDMember("Query as Text", "Query", IsEditable = true,
            EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType =AlfaPropGridEditorTypes.None,
            Description = "Define a query using a text editor.")]
        public string sqlAsText;

        /// <summary>
        /// Unlike the three query members, Information Message has no EditInExpand setting, though
        /// it uses the same editor type, None, as Query as Text.
        /// </summary>
        [AlfaDMember("Information Message", "InfoMessage", IsEditable = true,
            DesignEditorType = AlfaPropGridEditorTypes.None,
            Description = "Define an information message using a text editor.")]
        public string InfoMessage;
    }

    /// <summary>
    /// Connection settings. From Class and To Class are read-only, and the remaining string members
    /// carry converters.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramDefConnectionTemplate
    {
        [AlfaDMember("Caption", "Caption")]
        public string Caption;

        [AlfaDMember("From Class", "FromClass", IsReadOnly = true)]
        public string fromClass;

        /// <summary>
        /// From Property has a converter but no IsEditable flag, unlike To Property, Link Class and
        /// the input and output properties.
        /// </summary>
        [AlfaDMember("From Property", "FromProperty", HasConverter = true)]
        public string fromProperty;

        [AlfaDMember("To Class", "ToClass", IsReadOnly = true)]
        public string toClass;

        [AlfaDMember("To Property", "ToProperty", IsEditable = true, HasConverter = true)]
        public string toProperty;

        [AlfaDMember("Link Class", "LinkClass", IsEditable = true, HasConverter = true)]
        public string linkClass;

        [AlfaDMember("Input Property", "InputProperty", IsEditable = true, HasConverter = true)]
        public string inputProperty;

        [AlfaDMember("Output Property", "OutputProperty", IsEditable = true, HasConverter = true)]
        public string outputProperty;

        /// <summary>
        /// Apart from Images, Rescan is the only member of this template hidden in the expanded
        /// view.
        /// </summary>
        [AlfaDMember("Rescan", "Rescan", ShowInExpand = false)]
        public bool rescan;

        /// <summary>
        /// Four plain bool switches follow, with no extra attribute settings.
        /// </summary>
        [AlfaDMember("Implicit", "Implicit")]
        public bool bImplicit;

        [AlfaDMember("Isolated", "Isolated")]
        public bool bIsolated;

        [AlfaDMember("Available for Generate Net", "GenerateNetAvailable")]
        public bool bGenerateNetAvailable;

        [AlfaDMember("Allow Self Connection", "AllowSelfConnection")]
        public bool bAllowSelfConnection;

        [AlfaDMember("Diagram Item Template", "ShapeTemplate", HasConverter = true)]
        public string ShapeTemplate;

        [AlfaDMember("Images", "Images", ShowInExpand = false, IsEditable = false,
            DesignEditorType = AlfaPropGridEditorTypes.NameValueEditor)]
        public string images;

        /// <summary>
        /// Points at DiagramConnectionOperationsTemplate, the six-flag set without Detach or the
        /// node-group flags.
        /// </summary>
        [AlfaDMember("Item Operations", "ItemOperationsWrapper", IsEditable = false,
            DesignTemplate = "ZendeLin.DiagramConnectionOperationsTemplate,ZendeLin",
            Description = "Defines a list of item operations.")]
        public string itemOperations;

        /// <summary>
        /// The node template also has this member, with the same text and the same member name,
        /// CanChangeSource.
        /// </summary>
        [AlfaDMember("Enable Change Diagram Item Template", "CanChangeSource")]
        public bool bCanChangeSource;

        /// <summary>
        /// Link events match the node events one for one: rescan, create, add, duplicate, delete,
        /// edit and selector.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnRescanLink", "Methods", Description = "Event fired when rescan link.")]
        public void OnRescanLink()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnCreateLink", "Methods", Description = "Event fired when create link.")]
        public void OnCreateLink()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnAddLink", "Methods", Description = "Event fired when add link.")]
        public void OnAddLink()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnDuplicateLink", "Methods", Description = "Event fired when duplicate link.")]
        public void OnDuplicateLink()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnDeleteLink", "Methods", Description = "Event fired when delete link.")]
        public void OnDeleteLink()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnEditLink", "Methods", Description = "Event fired when edit link.")]
        public void OnEditLink()
        {
        }

        [AlfaDMethod("DiagramHandler", "OnGetLinkSelector", "Methods", Description = "Event fired when create or add link.")]
        public void OnGetLinkSelector()
        {
        }
    }

    /// <summary>
    /// A toolbox group: a read-only group name plus its items, edited through the name-value
    /// editor.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramDefToolboxItemTemplate
    {
        [AlfaDMember("Group Name", "GroupName", IsReadOnly = true)]
        public string groupName;

        [AlfaDMember("Items", "Items", IsEditable = false,
            DesignEditorType = AlfaPropGridEditorTypes.NameValueEditor)]
        public string items;
    }

    /// <summary>
    /// Refers to an image by group name and item name, and both have converters. The itemName field
    /// maps to the member name Name.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramDefObjectImageTemplate
    {
        [AlfaDMember("Group Name", "GroupName", HasConverter = true)]
        public string groupName;

        [AlfaDMember("Item Name", "Name", HasConverter = true)]
        public string itemName;
    }

    /// <summary>
    /// Adds an Image member, with a converter, to the property and position pair. Position here is
    /// a plain string with no converter.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramDefConnectionDecorationTemplate
    {
        [AlfaDMember("Image", "Image", HasConverter = true)]
        public string image;

        [AlfaDMember("Property", "Property", IsEditable = true, HasConverter = true)]
        public string property;

        [AlfaDMember("Position", "Position")]
        public string position;
    }

    /// <summary>
    /// A single member with the text Report, stored under the member name Name, editable and with a
    /// converter.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramDefQueryTemplate
    {
        [AlfaDMember("Report", "Name", IsEditable = true, HasConverter = true)]
        public string name;
    }

    /// <summary>
    /// Refers to a diagram definition and a view link, both editable strings with converters.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class ConnectedDiagramTemplate
    {
        [AlfaDMember("Diagram Definition", "DiagramDef", IsEditable = true, HasConverter = true)]
        public string diagramDef;

        [AlfaDMember("View Link", "ViewLink", IsEditable = true, HasConverter = true)]
        public string viewLink;
    }
}
