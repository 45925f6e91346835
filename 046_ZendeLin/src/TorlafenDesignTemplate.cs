/*
 * Defines default values and attribute metadata for four kinds of design-time objects: a tree
 * control, a view scheme, a presentation object and a presentation item. Each field pairs a typed
 * default with an AlfaDMember attribute that carries a readable first string, a key string and
 * flags such as IsReadOnly, IsEditable, EditInExpand and ShowInExpand. The empty methods carry
 * AlfaDMethod attributes that name a handler type and an event string. Nothing here reads the
 * attributes or checks values, so ranges given in Description texts are not enforced by these
 * classes. The classes share no state, and each new instance gets its own copies of the field
 * initializers, including a fresh GUID in the presentation template.
 */
using System;
using System.Drawing;

using QuanoLix;
using AlfaCore;


namespace ZendeLin
{
	#region Project compatible
	/// <summary>
	/// Passes only the template name to AlfaClass, with no second argument, unlike the two
	/// presentation templates further down.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaTreeControlTemplate
	{
		#region Common properties
		/// <summary>
		/// In every member attribute in this file the first string is readable text and the second
		/// is a key that can differ from the field name, as with propName keyed as PropertyName, so
		/// search by key string as well as by field name.
		/// </summary>
		[AlfaDMember("Name", "Name")]
		public string name = "";

		[AlfaDMember("Caption", "Caption")]
		public string caption = "";

		/// <summary>
		/// Marked IsReadOnly, and the initializer leaves it as an empty string, so any real value
		/// has to be set from outside this class.
		/// </summary>
		[AlfaDMember("Control Type", "Type", IsReadOnly = true)]
		public string type = "";

		/// <summary>
		/// HasConverter is set on subType and propName but not on the other string fields, so only
		/// these two are flagged for converted values.
		/// </summary>
		[AlfaDMember("Sub-Type", "SubType", HasConverter = true)]
		public string subType = "";

		[AlfaDMember("Property", "PropertyName", HasConverter = true)]
		public string propName = "";

		/// <summary>
		/// showProps and sortProps are plain strings edited through the CheckObjectsDlg editor, so
		/// any list they hold is packed into one string rather than kept in an array type.
		/// </summary>
		[AlfaDMember("Image Properties", "ImageProperties", DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg,
			Description = "Defines a list of properties used to build an image of a referenced instance.")]
		public string showProps = "";

		[AlfaDMember("Sort Properties", "SortProperties", DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg,
			Description = "Defines a list of properties used to sort the referenced instances.")]
		public string sortProps = "";

		/// <summary>
		/// This template keys its colors as BgColor and FgColor, while the presentation templates
		/// use BColor and FColor, so the same color is stored under different keys in the two
		/// groups.
		/// </summary>
		[AlfaDMember("Background Color", "BgColor")]
		public System.Drawing.Color bColor = Color.WhiteSmoke;

		/// <summary>
		/// IsEditable is false here but not on bColor, so only the background default is flagged as
		/// editable.
		/// </summary>
		[AlfaDMember("Foreground Color", "FgColor", IsEditable = false)]
		public System.Drawing.Color fColor = Color.Black;

		/// <summary>
		/// Starts at zero for every new instance, so two controls built from this template share
		/// the same tab index until one is changed.
		/// </summary>
		[AlfaDMember("Tab Index", "TabIndex")]
		public int tabIndex = 0;

		[AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex")]
		public string helpIndex = "";

		[AlfaDMember("Visible", "Visible")]
		public bool bVisible = true;

		/// <summary>
		/// Visible defaults to true and Submit to false, so a new control is shown but has the
		/// Submit flag off.
		/// </summary>
		[AlfaDMember("Submit", "Submit")]
		public bool bSubmit = false;
		#endregion

		#region Methods
		/// <summary>
		/// The method name GetExplorerNodes differs from the event string OnGetExplorerNodes in the
		/// attribute; the presentation template uses the same event string but under the
		/// PresentationObjectHandler type instead of ViewHandler.
		/// </summary>
		[AlfaDMethod("ViewHandler", "OnGetExplorerNodes", "Methods", Description = "Event fired to get node's children.")]
		public void GetExplorerNodes() { }
		#endregion
	}
	#endregion

	#region View Scheme
	/// <summary>
	/// Uses the same single-argument AlfaClass form as the tree-control template.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaViewSchemeTemplate
	{
		#region Common properties
		/// <summary>
		/// The default is an empty root element with a version attribute, so a new scheme starts
		/// with well-formed XML rather than an empty string; ShowInExpand is false here.
		/// </summary>
		[AlfaDMember("XML Design Definition", "XmlDesignDef", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, ShowInExpand = false)]
		public string xmlDesignDef = "<AlfaView Version=\"2.5.0\"></AlfaView>";

		/// <summary>
		/// EditInExpand is ReadOnly here, while the tree-control name field sets no such flag.
		/// </summary>
		[AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a name for the view scheme.")]
		public string name = "";

		/// <summary>
		/// The template is named by an assembly-qualified string, "namespace.type,assembly", so
		/// renaming or moving IxviDexInfoTemplate breaks this reference without a compile
		/// error. The same string appears on techInfo in the presentation object template.
		/// </summary>
		[AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
			Description = "For Briritor only. This information should not be edited.")]
		public int techInfo = (int)TechInfoTypes.None;

		/// <summary>
		/// Initialized to a new empty array so the field is not null on a fresh instance;
		/// IsEditable is false although a CheckObjectsDlg editor is named.
		/// </summary>
		[AlfaDMember("Excluded Views", "ExcludedViews", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = false,
			DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg, Description = "Define the views that should not be visible for this view scheme.")]
		public QuanoLix.AlfaStrArray excludedView = new QuanoLix.AlfaStrArray();

		/// <summary>
		/// accessibility and visibility are typed enums here, whereas techInfo just above is an int
		/// cast from TechInfoTypes, so an int field can hold values the enum does not name.
		/// </summary>
		[AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
		public AlfaAccessibility accessibility = AlfaAccessibility.Public;

		[AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
		public QuanoLix.Visibility visibility = QuanoLix.Visibility.Visible;

		/// <summary>
		/// Defaults to false and is hidden in expand mode; the presentation template has a field
		/// with the same key and the same default.
		/// </summary>
		[AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
		public bool bCachedDef = false;

		/// <summary>
		/// Starts as an empty AlfaViewSchemeItemArray rather than null. It combines ShowInWebOnly,
		/// IsEditable false, a read-only expand mode and the ViewSchemeEditor type, the only use of
		/// that editor in this file.
		/// </summary>
		[AlfaDMember("Object Configurations", "Content", ShowInWebOnly = true, IsEditable = false, EditInExpand=ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ViewSchemeEditor,
			Description = "Contains information about the configuration of the objects associated with the view scheme.")]
		public QuanoLix.AlfaViewSchemeItemArray content = new QuanoLix.AlfaViewSchemeItemArray();
		#endregion
	}
#endregion

	#region Presentation Object Design Template
	/// <summary>
	/// Unlike the tree-control and view-scheme templates, this class and the item template pass
	/// true as the second TorlafenClass argument. Keep that flag when copying a template from one
	/// group to the other.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate", true)]
	public class AlfaPresentationTemplate
	{
		#region Common properties
		/// <summary>
		/// Presentation fields mostly set EditInExpand to ReadOnly; the visibility, accessibility,
		/// techInfo and bCachedDef fields further down do not set it.
		/// </summary>
		[AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly)]
		public string name = "";

		[AlfaDMember("Group", "Group", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
		public string group = "";

		[AlfaDMember("Sub-Type", "SubType", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
		public string subType = "";

		/// <summary>
		/// Stored as an int cast from AlfaPresentationObjectCategory.Leafs, so out-of-range ints
		/// are not rejected by this field.
		/// </summary>
		[AlfaDMember("Runtime Category", "Category", EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines the category of runtime complexity for a presentation object.")]
		public int category = (int)AlfaPresentationObjectCategory.Leafs;

		[AlfaDMember("Content Object", "ContentObject", EditInExpand = ExpandEditModes.ReadOnly,
			Description = "The application or explorer name to display in the presentation object.")]
		public string contentObject = "";

		/// <summary>
		/// Guid.NewGuid runs in the field initializer, so each construction gets a different value
		/// in the standard 36-character hyphenated form, and IsReadOnly marks it as not user-set.
		/// </summary>
		[AlfaDMember("GUID", "Guid", IsReadOnly = true)]
		public string guid = Guid.NewGuid().ToString();

		[AlfaDMember("Description", "Comment", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string comment = "";

		/// <summary>
		/// bCustomizable (IsCustomizable, in the Expert group) and bConfigurable (IsConfigurable)
		/// are separate keys with separate false defaults, so setting one does not change the
		/// other.
		/// </summary>
		[AlfaDMember("Can Be Configured", "IsCustomizable", EditInExpand = ExpandEditModes.ReadOnly, Group = "Expert")]
		public bool bCustomizable = false;

		/// <summary>
		/// The assembly name defaults to AlfaPortal and is not editable; assemblyClass starts
		/// empty.
		/// </summary>
		[AlfaDMember("Assembly", "AssemblyName", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly)]
		public string assembly = "AlfaPortal";

		/// <summary>
		/// CodeClassType is PresentationObjectHandler, the same string most AlfaDMethod attributes
		/// below use as their handler type.
		/// </summary>
		[AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly, CodeClassType = "PresentationObjectHandler")]
		public string assemblyClass = "";

		[AlfaDMember("Parameter", "Parameters", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string parameters = "";

		/// <summary>
		/// Separate from bCustomizable above; both start false.
		/// </summary>
		[AlfaDMember("Configurable", "IsConfigurable", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool bConfigurable = false;

		/// <summary>
		/// Unlike xmlDesignDef in the view scheme, this XML field starts as an empty string, not a
		/// root element.
		/// </summary>
		[AlfaDMember("XML Definition", "XmlDef", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string xmlDef = "";
		#endregion

		#region Graphic parameters
		/// <summary>
		/// The first field in the Graphic group; daHeight and bDetailsArea lower down are separate
		/// fields, and nothing here links them.
		/// </summary>
		[AlfaDMember("Details Area Height", "DetailsAreaHeight", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public int daHeight = 100;

		/// <summary>
		/// The field name colRatio is keyed as DetailsRatio. The default 0.5 lies inside the 0.1 to
		/// 1.0 range in the description, but a value such as 2.0 would not be rejected here.
		/// </summary>
		[AlfaDMember("Details Ratio", "DetailsRatio", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a number between 0.1 and 1.0", Group = "Graphic")]
		public float colRatio = 0.5f;

		[AlfaDMember("Item Width", "ItemWidth", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public int itemWidth = 70;

		[AlfaDMember("Item Height", "ItemHeight", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public int itemHeight = 30;

		[AlfaDMember("Top Margin", "TopMargin", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public int topMargin = 5;

		[AlfaDMember("Left Margin", "LeftMargin", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public int leftMargin = 5;

		[AlfaDMember("Distance Between Items", "DistanceBetweenItems", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public int distanceBetweenItems = 5;

		/// <summary>
		/// attrBoxSize is a System.Drawing.Size of 10 by 10, built anew for each instance.
		/// </summary>
		[AlfaDMember("Attribute Box Size", "AttrBoxSize", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Size attrBoxSize = new Size(10, 10);

		[AlfaDMember("Attribute Box Background Color", "AttrBColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Color attrBColor = Color.WhiteSmoke;

		/// <summary>
		/// The zoom bounds are stored as ints taken from TorlafenZoomSteps. Nothing here keeps
		/// minZoom no greater than maxZoom, or zoomStep above zero.
		/// </summary>
		[AlfaDMember("Min. Zoom", "MinZoom", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public int minZoom = (int)AlfaZoomSteps.Smallest;

		/// <summary>
		/// Defaults to the Largest step, so the default zoom range runs from Smallest to Largest.
		/// </summary>
		[AlfaDMember("Max. Zoom", "MaxZoom", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public int maxZoom = (int)AlfaZoomSteps.Largest;

		/// <summary>
		/// A step of 1 is in the same units as the TorlafenZoomSteps values used for minZoom and
		/// maxZoom.
		/// </summary>
		[AlfaDMember("Zoom Step", "ZoomStep", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public int zoomStep = 1;

		/// <summary>
		/// An int width with default 5; nothing keeps it positive.
		/// </summary>
		[AlfaDMember("Select Pen Width", "SelectPenWidth", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public int selPenWidth = 5;

		/// <summary>
		/// bColor and alternatingColor default to WhiteSmoke and White, so alternate rows differ
		/// only slightly by default.
		/// </summary>
		[AlfaDMember("Background Color", "BColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Color bColor = Color.WhiteSmoke;

		[AlfaDMember("Alternating Background Color", "AlternatingBackColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Color alternatingColor = Color.White;

		[AlfaDMember("Text Color", "FColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Color fColor = Color.Black;

		/// <summary>
		/// gridColor and cellSelColor both default to LightGray, so by default a selected cell has
		/// the same color as the grid lines.
		/// </summary>
		[AlfaDMember("Grid Color", "GridColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Color gridColor = Color.LightGray;

		[AlfaDMember("Cell Select Color", "CellSelectColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Color cellSelColor = Color.LightGray;

		[AlfaDMember("Item Background Color", "ItemBColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Color itemBColor = Color.AliceBlue;

		[AlfaDMember("Item Select Color", "ItemSelectColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Color itemSelColor = Color.SteelBlue;

		[AlfaDMember("Item Border Color", "ItemBorderColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Color itemBorderColor = Color.LightGray;

		[AlfaDMember("Item Text Color", "ItemTextColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
		public Color itemTextColor = Color.Black;

		/// <summary>
		/// An enum field with default Windows; unlike most neighbours it sets no Group.
		/// </summary>
		[AlfaDMember("Action Bar Style", "ActionBarStyle", EditInExpand = ExpandEditModes.ReadOnly)]
		public ActionBarStyle actStyle = ActionBarStyle.Windows;

		/// <summary>
		/// Both action strings use HasConverter and are hidden in expand mode, and both start
		/// empty.
		/// </summary>
		[AlfaDMember("Double Click Action", "DoubleClickAction", HasConverter = true, ShowInExpand = false)]
		public string dblClickAction = "";

		[AlfaDMember("Click Navigation Action", "ClickNavigationAction", HasConverter = true, ShowInExpand = false)]
		public string clickNavigationAction = "";

		/// <summary>
		/// Of the toolbar and button flags, hasToolBar, hasZoomButton and hasActionButton default
		/// to true and the rest to false.
		/// </summary>
		[AlfaDMember("Has Tool Bar", "HasToolBar", Group = "Buttons", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool hasToolBar = true;

		[AlfaDMember("Has Caption Bar", "HasCaptionBar", Group = "Buttons", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool hasCaptionBar = false;

		[AlfaDMember("Has Export Button", "HasExportButton", Group = "Buttons", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool hasExportButton = false;

		[AlfaDMember("Has Edit Button", "HasEditButton", Group = "Buttons", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool hasEditButton = false;

		[AlfaDMember("Has Navigate Button", "HasNavigateButton", Group = "Buttons", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool hasNavigateButton = false;

		[AlfaDMember("Has Show Button", "HasShowButton", Group = "Buttons", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool hasShowButton = false;

		[AlfaDMember("Has Delete Button", "HasDeleteButton", Group = "Buttons", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool hasDeleteButton = false;

		[AlfaDMember("Has Detach Button", "HasDetachButton", Group = "Buttons", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool hasDetachButton = false;

		[AlfaDMember("Has Zoom Button", "HasZoomButton", Group = "Buttons", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool hasZoomButton = true;

		[AlfaDMember("Has Action Button", "HasActionButton", Group = "Buttons", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool hasActionButton = true;

		/// <summary>
		/// The key is HasDetailsArea; daHeight above keeps its value of 100 whether this flag is
		/// true or false.
		/// </summary>
		[AlfaDMember("Has Details", "HasDetailsArea", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool bDetailsArea = false;

		/// <summary>
		/// The ordered button list starts empty and uses the CollectionEditor type, with IsEditable
		/// false.
		/// </summary>
		[AlfaDMember("Buttons", "ButtonNames", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
			Description = "Defines an ordered list of buttons.")]
		public QuanoLix.AlfaStrArray btnNames = new QuanoLix.AlfaStrArray();

		/// <summary>
		/// Defaults to true, so automatic button rescanning is on unless turned off.
		/// </summary>
		[AlfaDMember("Auto Rescan Buttons", "ButtonsAutoRescan", EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines if the platform rescans buttons automatically or not.")]
		public bool bAutoRescan = true;

		/// <summary>
		/// These last fields omit EditInExpand, unlike most fields in this class.
		/// </summary>
		[AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
		public QuanoLix.Visibility visibility = QuanoLix.Visibility.Visible;

		[AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
		public AlfaAccessibility accessibility = AlfaAccessibility.Public;

		/// <summary>
		/// Unlike the view-scheme techInfo, this one sets no EditInExpand mode and no read-only
		/// wording in its description.
		/// </summary>
		[AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains information about the implementation.")]
		public int techInfo = (int)TechInfoTypes.None;

		[AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
		public bool bCachedDef = false;
		#endregion

		#region Methods
		/// <summary>
		/// The empty method bodies are only markers. The TorlafenDMethod attribute names the
		/// handler type, the event name and the "Methods" group shown in the grid, so renaming an
		/// event string changes which handler hook it binds to.
		/// </summary>
		[AlfaDMethod("PresentationObjectHandler", "OnInitObject", "Methods")]
		public void OnInitObject() { }

		/// <summary>
		/// Most events in this class use PresentationObjectHandler; OnBeforeCellEdit and
		/// OnAfterCellEdit use ViewHandler, so check the handler type string when adding or copying
		/// an event.
		/// </summary>
		[AlfaDMethod("PresentationObjectHandler", "OnGetData", "Methods", Description = "Event fired to get Presentation data.")]
		public void OnGetData() { }

		[AlfaDMethod("PresentationObjectHandler", "OnCreateInstance", "Methods", Description = "Occurs when user creates instances.")]
		public void OnCreateInstance() { }

		[AlfaDMethod("PresentationObjectHandler", "OnDuplicateInstance", "Methods", Description = "Occurs when user creates instance from other instance.")]
		public void OnDuplicateInstance() { }

		[AlfaDMethod("PresentationObjectHandler", "OnAddInstance", "Methods", Description = "Occurs when user adds instance.")]
		public void OnAddInstance() { }

		[AlfaDMethod("PresentationObjectHandler", "OnDeleteInstance", "Methods", Description = "Occurs when user deletes instance.")]
		public void OnDeleteInstance() { }

		[AlfaDMethod("PresentationObjectHandler", "OnDetachInstance", "Methods", Description = "Occurs when user detaches instance.")]
		public void OnDetachInstance() { }

		[AlfaDMethod("PresentationObjectHandler", "OnMoveItem", "Methods", Description = "Event is fired to move an item from one position to another one.")]
		public void OnMoveItem() { }

		[AlfaDMethod("PresentationObjectHandler", "OnCanDropItem", "Methods", Description = "Event is fired to get a permission to create a new item in the cell.")]
		public void OnCanDropItem() { }

		[AlfaDMethod("PresentationObjectHandler", "OnGetSelector", "Methods", Description = "Event is fired to initialize select operations.")]
		public void OnGetSelector() { }

		[AlfaDMethod("PresentationObjectHandler", "OnMouseDown", "Methods", Description = "Event is fired to responce to mouse click.")]
		public void OnMouseDown() { }

		[AlfaDMethod("PresentationObjectHandler", "OnExecuteAction", "Methods", Description = "Event is fired to activate action on drop operation.")]
		public void OnExecuteAction() { }

		[AlfaDMethod("PresentationObjectHandler", "OnNavigateToExplorerNode", "Methods", Description = "Event is fired to navigate into explorer.")]
		public void OnNavigateToExplorerNode() { }

		[AlfaDMethod("PresentationObjectHandler", "OnBeforeEdit", "Methods", Description = "Event is fired before editor is shown.")]
		public void OnBeforeEdit() { }

		[AlfaDMethod("PresentationObjectHandler", "OnAfterEdit", "Methods", Description = "Event is fired after editor is closed and transaction commited.")]
		public void OnAfterEdit() { }

		/// <summary>
		/// One of two ViewHandler events in this class, paired with OnAfterCellEdit below.
		/// </summary>
		[AlfaDMethod("ViewHandler", "OnBeforeCellEdit", "Methods", Description = "Event is fired before editor is shown.")]
		public void OnBeforeCellEdit() { }

		[AlfaDMethod("ViewHandler", "OnAfterCellEdit", "Methods", Description = "Event is fired after editor is closed and transaction commited.")]
		public void OnAfterCellEdit() { }

		[AlfaDMethod("PresentationObjectHandler", "OnBeforeShow", "Methods", Description = "Event is fired before viewer is shown.")]
		public void OnBeforeShow() { }

		[AlfaDMethod("PresentationObjectHandler", "OnBeforeNavigate", "Methods", Description = "Event is fired before navigator is shown.")]
		public void OnBeforeNavigate() { }

		[AlfaDMethod("PresentationObjectHandler", "OnGetConformationMessage", "Methods", Description = "Event is fired before execute an action.")]
		public void OnGetConformationMessage() { }

		[AlfaDMethod("PresentationObjectHandler", "OnClose", "Methods", Description = "Event is fired before dialog, where object is placed, is closed.")]
		public void OnClose() { }

		/// <summary>
		/// Same event string as the tree-control template's GetExplorerNodes, but under
		/// PresentationObjectHandler rather than ViewHandler.
		/// </summary>
		[AlfaDMethod("PresentationObjectHandler", "OnGetExplorerNodes", "Methods", Description = "Event is fired to get explorer nodes.")]
		public void OnGetExplorerNodes() { }

		[AlfaDMethod("PresentationObjectHandler", "OnGetExplorerMenu", "Methods", Description = "Event is fired to get explorer node menu.")]
		public void OnGetExplorerMenu() { }

		[AlfaDMethod("PresentationObjectHandler", "OnExecuteExplorerMenu", "Methods", Description = "Event is fired to execute explorer node menu.")]
		public void OnExecuteExplorerMenu() { }

		[AlfaDMethod("PresentationObjectHandler", "OnSelectExplorerNode", "Methods", Description = "Event is fired after explorer node has been selected.")]
		public void OnSelectExplorerNode() { }

		[AlfaDMethod("PresentationObjectHandler", "OnGetCommandPrompt", "Methods", Description = "Event is fired before execute explorer menu in Design Tree.")]
		public void OnGetCommandPrompt() { }

		[AlfaDMethod("PresentationObjectHandler", "OnToggleDataSetRow", "Methods", Description = "Event fired to expand/collapse data set row.")]
		public void OnToggleDataSetRow() { }

		[AlfaDMethod("PresentationObjectHandler", "OnClickHotSpot", "Methods", Description = "Event fired if cell is clicked.")]
		public void OnClickHotSpot() { }

		[AlfaDMethod("PresentationObjectHandler", "OnExport", "Methods", Description = "Occurs on export.")]
		public void OnExport() { }

		[AlfaDMethod("PresentationObjectHandler", "OnGetDetailsHtml", "Methods", Description = "To get details html for data set.")]
		public void OnGetDetailsHtml() { }

		[AlfaDMethod("PresentationObjectHandler", "OnSaveRunTimeSettings", "Methods", Description = "To save solution specific presentation object settings.")]
		public void OnSaveRunTimeSettings() { }

		[AlfaDMethod("PresentationObjectHandler", "OnUploadFile", "Methods", Description = "Event is fired to upload file.")]
		public void OnUploadFile() { }

		[AlfaDMethod("PresentationObjectHandler", "OnBeforeSendMail", "Methods", Description = "Event is fired to get information for 'Send Email' function.")]
		public void OnBeforeSendMail() { }

		[AlfaDMethod("PresentationObjectHandler", "OnBeforeAddToClipboard", "Methods", Description = "Event is fired to get information for 'Add To Clipboard' function.")]
		public void OnBeforeAddToClipboard() { }

		[AlfaDMethod("PresentationObjectHandler", "OnBeforeRemoveFromClipboard", "Methods", Description = "Event is fired to get information for 'Remove From Clipboard' function.")]
		public void OnBeforeRemoveFromClipboard() { }

		[AlfaDMethod("PresentationObjectHandler", "OnCreateBookmark", "Methods", Description = "To get more info for bookmark.")]
		public void OnCreateBookmark() { }

		[AlfaDMethod("PresentationObjectHandler", "OnOpenPresentationDiagram", "Methods", Description = "To open diagram designer in windows client.")]
		public void OnOpenPresentationDiagram() { }

		[AlfaDMethod("PresentationObjectHandler", "OnGetPreviewDataSet", "Methods", Description = "Event is fired to get preview information about object.")]
		public void OnGetPreviewDataSet() { }

		[AlfaDMethod("PresentationObjectHandler", "OnMasterPropertyValueChanged", "Methods", Description = "Event is fired whenever a value of a property, identified as a master, changed.")]
		public void OnMasterPropertyValueChanged() { }
		#endregion
	}
	#endregion

	#region Presentation Item Design Template
	/// <summary>
	/// Shares the true TorlafenClass flag with the presentation object template. Several field
	/// defaults here match that template (WhiteSmoke background, LightGray border, Black text), so
	/// a change to one set may need the same change in the other.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate", true)]
	public class AlfaPresentationItemTemplate
	{
		/// <summary>
		/// The only field in the file with no initializer, so it is null on a new instance rather
		/// than an empty string.
		/// </summary>
		[AlfaDMember("Class Name", "ClassName", IsReadOnly = true)]
		public string className;

		/// <summary>
		/// Starts false while borderColor is still set to LightGray.
		/// </summary>
		[AlfaDMember("Has Border", "HasBorder", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false)]
		public bool bHasBorder = false;

		/// <summary>
		/// The text color key here is TextColor, while the presentation object template keys its
		/// text color as FColor.
		/// </summary>
		[AlfaDMember("Background Color", "BColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false)]
		public Color bColor = Color.WhiteSmoke;

		[AlfaDMember("Border Color", "BorderColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false)]
		public Color borderColor = Color.LightGray;

		[AlfaDMember("Text Color", "TextColor", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false)]
		public Color textColor = Color.Black;

		/// <summary>
		/// An int field that is also marked HasPicture, with EditStyle DropDown and the
		/// CheckObjectsDlg editor; it defaults to 0.
		/// </summary>
		[AlfaDMember("Icon", "Picture", Group = "Graphic", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg,
			Description = "Defines the name of the icon (22x22).", ShowInExpand = false)]
		public int icon = 0;

		[AlfaDMember("Image Properties", "ImageProperties", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg,
			Description = "Defines a list of properties used to build an image string of the item.", ShowInExpand = false)]
		public string imageProps = "";

		[AlfaDMember("Preview Properties", "PreviewProperties", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg,
			Description = "Defines a list of properties used to build a popup preview for the item (Mobile Portfolio Manager only)", ShowInExpand = false)]
		public string previewProps = "";

		/// <summary>
		/// editView and WizardView set HasConverter to true; preview below sets it to false
		/// explicitly.
		/// </summary>
		[AlfaDMember("Edit View", "EditView", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
		public string editView = "";

		[AlfaDMember("Wizard View", "WizardView", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
		public string WizardView = "";

		/// <summary>
		/// preview is hidden in expand mode, while navigatorView below has no ShowInExpand flag.
		/// </summary>
		[AlfaDMember("Preview", "Preview", HasConverter = false, EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false)]
		public string preview = "";

		[AlfaDMember("Navigator View", "NavigatorView", EditInExpand = ExpandEditModes.ReadOnly)]
		public string navigatorView = "";

		[AlfaDMember("Can Edit", "CanEdit", Group = "Operations", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool bCanEdit = false;

		[AlfaDMember("Can Navigate", "CanNavigate", Group = "Operations", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool bCanNavigate = false;

		/// <summary>
		/// The field name bCanView is keyed as CanShow; code that looks up the key will not find
		/// the field name.
		/// </summary>
		[AlfaDMember("Can Show", "CanShow", Group = "Operations", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false)]
		public bool bCanView = false;

		[AlfaDMember("Can Delete", "CanDelete", Group = "Operations", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool bCanDelete = false;

		[AlfaDMember("Can Detach", "CanDetach", Group = "Operations", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool bCanDetach = false;

		[AlfaDMember("Can Copy", "CanCopy", Group = "Operations", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand =false)]
		public bool bCanCopy = false;

		/// <summary>
		/// The field name bCanCut is keyed as CanDrag, and its label reads Can Move; all of the Can
		/// flags default to false.
		/// </summary>
		[AlfaDMember("Can Move", "CanDrag", Group = "Operations", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false)]
		public bool bCanCut = false;
	}
	#endregion
}
