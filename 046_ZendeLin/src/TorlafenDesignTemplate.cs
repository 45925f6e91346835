using System;
using System.Drawing;

using QuanoLix;
using TorlafenCore;

using ZalveDor;

namespace ZendeLin
{
	#region Project compatible
	[TorlafenClass("TorlafenDesignTemplate")]
	public class TorlafenTreeControlTemplate
	{
		#region Common properties
		[TorlafenDMember("Name", "Name")]
		public string name = "";

		[TorlafenDMember("Caption", "Caption")]
		public string caption = "";

		/// <summary>
		/// Read-only in the grid, so the control type can only come from code, never from user
		/// input.
		/// </summary>
		[TorlafenDMember("Control Type", "Type", IsReadOnly = true)]
		public string type = "";

		[TorlafenDMember("Sub-Type", "SubType", HasConverter = true)]
		public string subType = "";

		[TorlafenDMember("Property", "PropertyName", HasConverter = true)]
		public string propName = "";

		[TorlafenDMember("Image Properties", "ImageProperties", DesignEditorType = TorlafenPropGridEditorTypes.SubTypesList,
			Description = "Defines a list of properties used to build an image of a referenced instance.")]
		public string showProps = "";

		[TorlafenDMember("Sort Properties", "SortProperties", DesignEditorType = TorlafenPropGridEditorTypes.SubTypesList,
			Description = "Defines a list of properties used to sort the referenced instances.")]
		public string sortProps = "";

		[TorlafenDMember("Background Color", "BgColor")]
		public System.Drawing.Color bColor = Color.WhiteSmoke;

		/// <summary>
		/// IsEditable is false while the member is still shown, which differs from the read-only
		/// flag used on type above. Both flags exist, so pick deliberately when changing either.
		/// </summary>
		[TorlafenDMember("Foreground Color", "FgColor", IsEditable = false)]
		public System.Drawing.Color fColor = Color.Black;

		[TorlafenDMember("Tab Index", "TabIndex")]
		public int tabIndex = 0;

		[TorlafenDMember("Standard Context-Sensitive Help Index", "HelpIndex")]
		public string helpIndex = "";

		[TorlafenDMember("Visible", "Visible")]
		public bool bVisible = true;

		[TorlafenDMember("Submit", "Submit")]
		public bool bSubmit = false;
		#endregion

		#region Methods
		/// <summary>
		/// This hook is on ViewHandler. The presentation template declares OnGetExplorerNodes on
		/// PresentationObjectHandler instead.
		/// </summary>
		[TorlafenDMethod("ViewHandler", "OnGetExplorerNodes", "Methods", Description = "Event fired to get node's children.")]
		public void GetExplorerNodes() { }
		#endregion
	}
	#endregion

	#region View Scheme
	[TorlafenClass("TorlafenDesignTemplate")]
	public class TorlafenViewSchemeTemplate
	{
		#region Common properties
		/// <summary>
		/// The default is a minimal root element carrying a Version attribute. A new view scheme
		/// therefore starts with a well-formed but empty definition instead of an empty string.
		/// Keep it parseable XML if the default changes.
		/// </summary>
		[TorlafenDMember("XML Design Definition", "XmlDesignDef", DesignEditorType = TorlafenPropGridEditorTypes.MultiLinesString, ShowInExpand = false)]
		public string xmlDesignDef = "<TorlafenView Version=\"2.5.0\"></TorlafenView>";

		[TorlafenDMember("(Name)", "Name", EditInExpand = ExpandEditModes.EditableReadOnly, Description = "Enter a name for the view scheme.")]
		public string name = "";

		/// <summary>
		/// The template is named by an assembly-qualified string, "namespace.type,assembly", so
		/// renaming or moving IxviDexInfoTemplate breaks this reference without a compile
		/// error. The same string appears on techInfo in the presentation object template.
		/// </summary>
		[TorlafenDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.EditableReadOnly, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
			Description = "For Briritor only. This information should not be edited.")]
		public int techInfo = (int)TechInfoTypes.None;

		/// <summary>
		/// It is declared non-editable but uses the SubTypesList editor, so whether the list can
		/// change depends on how the grid treats IsEditable together with the editor type.
		/// </summary>
		[TorlafenDMember("Excluded Views", "ExcludedViews", EditInExpand = ExpandEditModes.EditableReadOnly, IsEditable = false,
			DesignEditorType = TorlafenPropGridEditorTypes.SubTypesList, Description = "Define the views that should not be visible for this view scheme.")]
		public QuanoLix.TorlafenStrArray excludedView = new QuanoLix.TorlafenStrArray();

		[TorlafenDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
		public TorlafenAccessibility accessibility = TorlafenAccessibility.All;

		[TorlafenDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
		public QuanoLix.Visibility visibility = QuanoLix.Visibility.Visible;

		[TorlafenDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
		public bool bCachedDef = false;

		/// <summary>
		/// Shown only in the web client and not directly editable. The ViewSchemeContent editor is
		/// the only designed way to change the collection.
		/// </summary>
		[TorlafenDMember("Object Configurations", "Content", ShowInWebOnly = true, IsEditable = false, EditInExpand=ExpandEditModes.EditableReadOnly, DesignEditorType = TorlafenPropGridEditorTypes.ViewSchemeContent,
			Description = "Contains information about the configuration of the objects associated with the view scheme.")]
		public QuanoLix.TorlafenViewSchemeItemArray content = new QuanoLix.TorlafenViewSchemeItemArray();
		#endregion
	}
#endregion

	#region Presentation Object Design Template
	/// <summary>
	/// Unlike the tree-control and view-scheme templates, this class and the item template pass
	/// true as the second TorlafenClass argument. Keep that flag when copying a template from one
	/// group to the other.
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate", true)]
	public class TorlafenPresentationTemplate
	{
		#region Common properties
		[TorlafenDMember("(Name)", "Name", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public string name = "";

		[TorlafenDMember("Group", "Group", HasConverter = true, EditInExpand = ExpandEditModes.EditableReadOnly)]
		public string group = "";

		[TorlafenDMember("Sub-Type", "SubType", HasConverter = true, EditInExpand = ExpandEditModes.EditableReadOnly)]
		public string subType = "";

		[TorlafenDMember("Runtime Category", "Category", EditInExpand = ExpandEditModes.EditableReadOnly, Description = "Defines the category of runtime complexity for a presentation object.")]
		public int category = (int)TorlafenPresentationObjectCategory.Leafs;

		[TorlafenDMember("Content Object", "ContentObject", EditInExpand = ExpandEditModes.EditableReadOnly,
			Description = "The application or explorer name to display in the presentation object.")]
		public string contentObject = "";

		/// <summary>
		/// The initializer runs for every new template instance, so each instance gets a fresh GUID
		/// string in the default "D" format, such as 32 hex digits in five dash-separated groups.
		/// Because the member is read-only in the grid, it stays that way unless it is loaded from
		/// elsewhere.
		/// </summary>
		[TorlafenDMember("GUID", "Guid", IsReadOnly = true)]
		public string guid = Guid.NewGuid().ToString();

		[TorlafenDMember("Description", "Comment", EditInExpand = ExpandEditModes.EditableReadOnly, DesignEditorType = TorlafenPropGridEditorTypes.MultiLinesString)]
		public string comment = "";

		/// <summary>
		/// This is the only member using ExpandEditModes.NonEditable. The others use
		/// EditableReadOnly, so this one behaves differently in expanded editing.
		/// </summary>
		[TorlafenDMember("Can Be Configured", "IsCustomizable", EditInExpand = ExpandEditModes.NonEditable, Group = "Expert")]
		public bool bCustomizable = false;

		/// <summary>
		/// The default assembly name is fixed, and the member is not editable in the grid, so
		/// instances keep this value unless code assigns another.
		/// </summary>
		[TorlafenDMember("Assembly", "AssemblyName", IsEditable = false, EditInExpand = ExpandEditModes.EditableReadOnly)]
		public string assembly = "TorlafenPortal";

		/// <summary>
		/// CodeClassType ties the class name to PresentationObjectHandler, the same handler type
		/// named by most of the event hooks below.
		/// </summary>
		[TorlafenDMember("Assembly Class", "AssemblyClass", IsEditable = false, EditInExpand = ExpandEditModes.EditableReadOnly, CodeClassType = "PresentationObjectHandler")]
		public string assemblyClass = "";

		[TorlafenDMember("Parameter", "Parameters", EditInExpand = ExpandEditModes.EditableReadOnly, DesignEditorType = TorlafenPropGridEditorTypes.MultiLinesString)]
		public string parameters = "";

		[TorlafenDMember("Configurable", "IsConfigurable", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool bConfigurable = false;

		[TorlafenDMember("XML Definition", "XmlDef", DesignEditorType = TorlafenPropGridEditorTypes.MultiLinesString, EditInExpand = ExpandEditModes.EditableReadOnly)]
		public string xmlDef = "";
		#endregion

		#region Graphic parameters
		[TorlafenDMember("Details Area Height", "DetailsAreaHeight", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public int daHeight = 100;

		/// <summary>
		/// The stated range 0.1 to 1.0 appears only in the description; nothing here enforces it.
		/// The default 0.5 sits in the middle.
		/// </summary>
		[TorlafenDMember("Details Ratio", "DetailsRatio", EditInExpand = ExpandEditModes.EditableReadOnly, Description = "Enter a number between 0.1 and 1.0", Group = "Graphic")]
		public float colRatio = 0.5f;

		[TorlafenDMember("Item Width", "ItemWidth", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public int itemWidth = 70;

		[TorlafenDMember("Item Height", "ItemHeight", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public int itemHeight = 30;

		[TorlafenDMember("Top Margin", "TopMargin", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public int topMargin = 5;

		[TorlafenDMember("Left Margin", "LeftMargin", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public int leftMargin = 5;

		[TorlafenDMember("Distance Between Items", "DistanceBetweenItems", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public int distanceBetweenItems = 5;

		[TorlafenDMember("Attribute Box Size", "AttrBoxSize", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Size attrBoxSize = new Size(10, 10);

		[TorlafenDMember("Attribute Box Background Color", "AttrBColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Color attrBColor = Color.WhiteSmoke;

		/// <summary>
		/// The zoom bounds are stored as ints taken from TorlafenZoomSteps. Nothing here keeps
		/// minZoom no greater than maxZoom, or zoomStep above zero.
		/// </summary>
		[TorlafenDMember("Min. Zoom", "MinZoom", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public int minZoom = (int)TorlafenZoomSteps.Smallest;

		[TorlafenDMember("Max. Zoom", "MaxZoom", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public int maxZoom = (int)TorlafenZoomSteps.Largest;

		/// <summary>
		/// A step of 1 is in the same units as the TorlafenZoomSteps values used for minZoom and
		/// maxZoom.
		/// </summary>
		[TorlafenDMember("Zoom Step", "ZoomStep", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public int zoomStep = 1;

		[TorlafenDMember("Select Pen Width", "SelectPenWidth", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public int selPenWidth = 5;

		[TorlafenDMember("Background Color", "BColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Color bColor = Color.WhiteSmoke;

		[TorlafenDMember("Alternating Background Color", "AlternatingBackColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Color alternatingColor = Color.White;

		[TorlafenDMember("Text Color", "FColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Color fColor = Color.Black;

		[TorlafenDMember("Grid Color", "GridColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Color gridColor = Color.LightGray;

		[TorlafenDMember("Cell Select Color", "CellSelectColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Color cellSelColor = Color.LightGray;

		[TorlafenDMember("Item Background Color", "ItemBColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Color itemBColor = Color.AliceBlue;

		[TorlafenDMember("Item Select Color", "ItemSelectColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Color itemSelColor = Color.SteelBlue;

		[TorlafenDMember("Item Border Color", "ItemBorderColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Color itemBorderColor = Color.LightGray;

		[TorlafenDMember("Item Text Color", "ItemTextColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public Color itemTextColor = Color.Black;

		/// <summary>
		/// This member has no Group, so it appears outside the "Graphic" group even though it sits
		/// in the graphic region.
		/// </summary>
		[TorlafenDMember("Action Bar Style", "ActionBarStyle", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public ActionBarStyle actStyle = ActionBarStyle.Popup;

		/// <summary>
		/// With HasConverter true and ShowInExpand false, the value is chosen through a converter
		/// and is hidden in expanded mode. The click navigation action below is declared the same
		/// way.
		/// </summary>
		[TorlafenDMember("Double Click Action", "DoubleClickAction", HasConverter = true, ShowInExpand = false)]
		public string dblClickAction = "";

		[TorlafenDMember("Click Navigation Action", "ClickNavigationAction", HasConverter = true, ShowInExpand = false)]
		public string clickNavigationAction = "";

		[TorlafenDMember("Has Tool Bar", "HasToolBar", Group = "Buttons", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool hasToolBar = true;

		[TorlafenDMember("Has Caption Bar", "HasCaptionBar", Group = "Buttons", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool hasCaptionBar = false;

		[TorlafenDMember("Has Export Button", "HasExportButton", Group = "Buttons", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool hasExportButton = false;

		[TorlafenDMember("Has Edit Button", "HasEditButton", Group = "Buttons", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool hasEditButton = false;

		[TorlafenDMember("Has Navigate Button", "HasNavigateButton", Group = "Buttons", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool hasNavigateButton = false;

		[TorlafenDMember("Has Show Button", "HasShowButton", Group = "Buttons", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool hasShowButton = false;

		[TorlafenDMember("Has Delete Button", "HasDeleteButton", Group = "Buttons", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool hasDeleteButton = false;

		[TorlafenDMember("Has Detach Button", "HasDetachButton", Group = "Buttons", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool hasDetachButton = false;

		[TorlafenDMember("Has Zoom Button", "HasZoomButton", Group = "Buttons", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool hasZoomButton = true;

		[TorlafenDMember("Has Action Button", "HasActionButton", Group = "Buttons", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool hasActionButton = true;

		[TorlafenDMember("Has Details", "HasDetailsArea", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool bDetailsArea = false;

		/// <summary>
		/// The order of the entries is meaningful ("ordered list"). Editors and code that rebuild
		/// the array must preserve it.
		/// </summary>
		[TorlafenDMember("Buttons", "ButtonNames", IsEditable = false, EditInExpand = ExpandEditModes.EditableReadOnly, DesignEditorType = TorlafenPropGridEditorTypes.ButtonsList,
			Description = "Defines an ordered list of buttons.")]
		public QuanoLix.TorlafenStrArray btnNames = new QuanoLix.TorlafenStrArray();

		/// <summary>
		/// With the default true, the platform rescans buttons itself. The stored btnNames may then
		/// not be the final button set.
		/// </summary>
		[TorlafenDMember("Auto Rescan Buttons", "ButtonsAutoRescan", EditInExpand = ExpandEditModes.EditableReadOnly, Description = "Defines if the platform rescans buttons automatically or not.")]
		public bool bAutoRescan = true;

		[TorlafenDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
		public QuanoLix.Visibility visibility = QuanoLix.Visibility.Visible;

		[TorlafenDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
		public TorlafenAccessibility accessibility = TorlafenAccessibility.All;

		/// <summary>
		/// Same string template reference as on the view scheme. Both must be updated together if
		/// the type's name or assembly changes.
		/// </summary>
		[TorlafenDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains information about the implementation.")]
		public int techInfo = (int)TechInfoTypes.None;

		[TorlafenDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
		public bool bCachedDef = false;
		#endregion

		#region Methods
		/// <summary>
		/// The empty method bodies are only markers. The TorlafenDMethod attribute names the
		/// handler type, the event name and the "Methods" group shown in the grid, so renaming an
		/// event string changes which handler hook it binds to.
		/// </summary>
		[TorlafenDMethod("PresentationObjectHandler", "OnInitObject", "Methods")]
		public void OnInitObject() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnGetData", "Methods", Description = "Event fired to get Presentation data.")]
		public void OnGetData() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnCreateInstance", "Methods", Description = "Occurs when user creates instances.")]
		public void OnCreateInstance() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnDuplicateInstance", "Methods", Description = "Occurs when user creates instance from other instance.")]
		public void OnDuplicateInstance() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnAddInstance", "Methods", Description = "Occurs when user adds instance.")]
		public void OnAddInstance() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnDeleteInstance", "Methods", Description = "Occurs when user deletes instance.")]
		public void OnDeleteInstance() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnDetachInstance", "Methods", Description = "Occurs when user detaches instance.")]
		public void OnDetachInstance() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnMoveItem", "Methods", Description = "Event is fired to move an item from one position to another one.")]
		public void OnMoveItem() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnCanDropItem", "Methods", Description = "Event is fired to get a permission to create a new item in the cell.")]
		public void OnCanDropItem() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnGetSelector", "Methods", Description = "Event is fired to initialize select operations.")]
		public void OnGetSelector() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnMouseDown", "Methods", Description = "Event is fired to responce to mouse click.")]
		public void OnMouseDown() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnExecuteAction", "Methods", Description = "Event is fired to activate action on drop operation.")]
		public void OnExecuteAction() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnNavigateToExplorerNode", "Methods", Description = "Event is fired to navigate into explorer.")]
		public void OnNavigateToExplorerNode() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnBeforeEdit", "Methods", Description = "Event is fired before editor is shown.")]
		public void OnBeforeEdit() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnAfterEdit", "Methods", Description = "Event is fired after editor is closed and transaction commited.")]
		public void OnAfterEdit() { }

		/// <summary>
		/// These two cell-edit hooks are bound to ViewHandler, not PresentationObjectHandler, as
		/// are the tree-control node hook and the other hooks in this class.
		/// </summary>
		[TorlafenDMethod("ViewHandler", "OnBeforeCellEdit", "Methods", Description = "Event is fired before editor is shown.")]
		public void OnBeforeCellEdit() { }

		[TorlafenDMethod("ViewHandler", "OnAfterCellEdit", "Methods", Description = "Event is fired after editor is closed and transaction commited.")]
		public void OnAfterCellEdit() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnBeforeShow", "Methods", Description = "Event is fired before viewer is shown.")]
		public void OnBeforeShow() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnBeforeNavigate", "Methods", Description = "Event is fired before navigator is shown.")]
		public void OnBeforeNavigate() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnGetConformationMessage", "Methods", Description = "Event is fired before execute an action.")]
		public void OnGetConformationMessage() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnClose", "Methods", Description = "Event is fired before dialog, where object is placed, is closed.")]
		public void OnClose() { }

		/// <summary>
		/// The tree-control template binds the same event name through ViewHandler, while this one
		/// uses PresentationObjectHandler.
		/// </summary>
		[TorlafenDMethod("PresentationObjectHandler", "OnGetExplorerNodes", "Methods", Description = "Event is fired to get explorer nodes.")]
		public void OnGetExplorerNodes() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnGetExplorerMenu", "Methods", Description = "Event is fired to get explorer node menu.")]
		public void OnGetExplorerMenu() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnExecuteExplorerMenu", "Methods", Description = "Event is fired to execute explorer node menu.")]
		public void OnExecuteExplorerMenu() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnSelectExplorerNode", "Methods", Description = "Event is fired after explorer node has been selected.")]
		public void OnSelectExplorerNode() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnGetCommandPrompt", "Methods", Description = "Event is fired before execute explorer menu in Design Tree.")]
		public void OnGetCommandPrompt() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnToggleDataSetRow", "Methods", Description = "Event fired to expand/collapse data set row.")]
		public void OnToggleDataSetRow() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnClickHotSpot", "Methods", Description = "Event fired if cell is clicked.")]
		public void OnClickHotSpot() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnExport", "Methods", Description = "Occurs on export.")]
		public void OnExport() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnGetDetailsHtml", "Methods", Description = "To get details html for data set.")]
		public void OnGetDetailsHtml() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnSaveRunTimeSettings", "Methods", Description = "To save solution specific presentation object settings.")]
		public void OnSaveRunTimeSettings() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnUploadFile", "Methods", Description = "Event is fired to upload file.")]
		public void OnUploadFile() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnBeforeSendMail", "Methods", Description = "Event is fired to get information for 'Send Email' function.")]
		public void OnBeforeSendMail() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnBeforeAddToClipboard", "Methods", Description = "Event is fired to get information for 'Add To Clipboard' function.")]
		public void OnBeforeAddToClipboard() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnBeforeRemoveFromClipboard", "Methods", Description = "Event is fired to get information for 'Remove From Clipboard' function.")]
		public void OnBeforeRemoveFromClipboard() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnCreateBookmark", "Methods", Description = "To get more info for bookmark.")]
		public void OnCreateBookmark() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnOpenPresentationDiagram", "Methods", Description = "To open diagram designer in windows client.")]
		public void OnOpenPresentationDiagram() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnGetPreviewDataSet", "Methods", Description = "Event is fired to get preview information about object.")]
		public void OnGetPreviewDataSet() { }

		[TorlafenDMethod("PresentationObjectHandler", "OnMasterPropertyValueChanged", "Methods", Description = "Event is fired whenever a value of a property, identified as a master, changed.")]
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
	[TorlafenClass("TorlafenDesignTemplate", true)]
	public class TorlafenPresentationItemTemplate
	{
		/// <summary>
		/// Unlike every other string member, this field has no initializer, so it is null until
		/// something assigns it. Code reading it must handle null rather than an empty string.
		/// </summary>
		[TorlafenDMember("Class Name", "ClassName", IsReadOnly = true)]
		public string className;

		[TorlafenDMember("Has Border", "HasBorder", EditInExpand = ExpandEditModes.EditableReadOnly, ShowInExpand = false)]
		public bool bHasBorder = false;

		[TorlafenDMember("Background Color", "BColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly, ShowInExpand = false)]
		public Color bColor = Color.WhiteSmoke;

		[TorlafenDMember("Border Color", "BorderColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly, ShowInExpand = false)]
		public Color borderColor = Color.LightGray;

		[TorlafenDMember("Text Color", "TextColor", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly, ShowInExpand = false)]
		public Color textColor = Color.Black;

		/// <summary>
		/// The int default 0 is stored even though the grid shows a dropdown of pictures. The
		/// description asks for 22x22 icons, a size nothing here checks.
		/// </summary>
		[TorlafenDMember("Icon", "Picture", Group = "Graphic", EditInExpand = ExpandEditModes.EditableReadOnly, IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType = TorlafenPropGridEditorTypes.Properties,
			Description = "Defines the name of the icon (22x22).", ShowInExpand = false)]
		public int icon = 0;

		[TorlafenDMember("Image Properties", "ImageProperties", EditInExpand = ExpandEditModes.EditableReadOnly, DesignEditorType = TorlafenPropGridEditorTypes.SubTypesList,
			Description = "Defines a list of properties used to build an image string of the item.", ShowInExpand = false)]
		public string imageProps = "";

		[TorlafenDMember("Preview Properties", "PreviewProperties", EditInExpand = ExpandEditModes.EditableReadOnly, DesignEditorType = TorlafenPropGridEditorTypes.SubTypesList,
			Description = "Defines a list of properties used to build a popup preview for the item (Mobile Portfolio Manager only)", ShowInExpand = false)]
		public string previewProps = "";

		[TorlafenDMember("Edit View", "EditView", HasConverter = true, EditInExpand = ExpandEditModes.EditableReadOnly)]
		public string editView = "";

		/// <summary>
		/// The field name is capitalised unlike its neighbours. Reflection or serialisation by
		/// field name must match it exactly.
		/// </summary>
		[TorlafenDMember("Wizard View", "WizardView", HasConverter = true, EditInExpand = ExpandEditModes.EditableReadOnly)]
		public string WizardView = "";

		/// <summary>
		/// HasConverter is set to false explicitly here, while the neighbouring view members set it
		/// to true, so this one takes free text.
		/// </summary>
		[TorlafenDMember("Preview", "Preview", HasConverter = false, EditInExpand = ExpandEditModes.EditableReadOnly, ShowInExpand = false)]
		public string preview = "";

		[TorlafenDMember("Navigator View", "NavigatorView", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public string navigatorView = "";

		[TorlafenDMember("Can Edit", "CanEdit", Group = "Operations", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool bCanEdit = false;

		[TorlafenDMember("Can Navigate", "CanNavigate", Group = "Operations", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool bCanNavigate = false;

		/// <summary>
		/// The key "CanShow" is bound to the field bCanView. Lookups by key and by field name
		/// differ here.
		/// </summary>
		[TorlafenDMember("Can Show", "CanShow", Group = "Operations", EditInExpand = ExpandEditModes.EditableReadOnly, ShowInExpand = false)]
		public bool bCanView = false;

		[TorlafenDMember("Can Delete", "CanDelete", Group = "Operations", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool bCanDelete = false;

		[TorlafenDMember("Can Detach", "CanDetach", Group = "Operations", EditInExpand = ExpandEditModes.EditableReadOnly)]
		public bool bCanDetach = false;

		[TorlafenDMember("Can Copy", "CanCopy", Group = "Operations", EditInExpand = ExpandEditModes.EditableReadOnly, ShowInExpand =false)]
		public bool bCanCopy = false;

		/// <summary>
		/// The display name says "Can Move" and the key is "CanDrag" while the field is bCanCut.
		/// Code matching on any one of the three names must use it exactly as it stands.
		/// </summary>
		[TorlafenDMember("Can Move", "CanDrag", Group = "Operations", EditInExpand = ExpandEditModes.EditableReadOnly, ShowInExpand = false)]
		public bool bCanCut = false;
	}
	#endregion
}
