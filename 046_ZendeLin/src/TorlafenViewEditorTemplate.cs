using System;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;

using MibeNor;
using PrideRen;
using QuanoLix;
using TorlafenCore;
using TorlafenCore.Core;

namespace ZendeLin
{
	/// <summary>
	/// Template for generic viewers/editors in Web and Desktop
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate", true)]
	public class TorlafenViewTemplate
	{
		/// <summary>
		/// The second argument of each member is the Getter name on the edited object. The first is
		/// only the caption shown in the grid.
		/// </summary>
		[TorlafenDMember("(Name)", "Name", EditInExpand=ExpandEditModes.EditVerify,
			Description="Edit the technical name of the custom editor.")]
		public string name;

		[TorlafenDMember("Group", "Group", HasConverter = true)]
		public string group;

		/// <summary>
		/// Generated ID, so both the grid and the expanded view keep it read-only.
		/// </summary>
		[TorlafenDMember("GUID", "Guid", IsReadOnly = true, EditInExpand = ExpandEditModes.NotEditable,
			Description="Displays an automatically generated ID for the interface.", Group="Expert")]
		public string guid;

		[TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.EditVerify,
            Description="Define the caption to display on the custom editor.")]
        public string caption;


		[TorlafenDMember("Description", "Comment", EditInExpand=ExpandEditModes.EditVerify,
			DesignEditorType = TorlafenPropGridEditorTypes.TextEditor,
			Description="Enter text in order to provide information about the custom editor.")]
		public string comment;

		[TorlafenDMember("Format String", "FormatString", IsEditable = true, ShowInExpand=false,
			DesignEditorType = TorlafenPropGridEditorTypes.TextEditor, Group="Expert")]
		public string formatStr;

		/// <summary>
		/// Read-only in the grid; the converter supplies how the value is shown.
		/// </summary>
		[TorlafenDMember("Type", "Type", HasConverter=true, IsReadOnly=true, ShowInExpand=false, Group = "Expert")]
		public string aType;

		[TorlafenDMember("Sub-Type", "SubType", HasConverter=true, ShowInExpand=false, Group="Expert")]
		public string subType;

		[TorlafenDMember("Class Name", "ClassName", HasConverter=true,
			EditInExpand = ExpandEditModes.EditVerify,
			Description="Displays the object class that the custom editor is defined for.")]
		public string aClassName;

		[TorlafenDMember("Assembly", "AssemblyName", IsEditable=false, ShowInExpand=false, Group="Expert")]
		public string assembly;

		/// <summary>
		/// CodeClassType ties this class to the ViewHandler methods declared below.
		/// </summary>
		[TorlafenDMember("Assembly Class", "AssemblyClass", IsEditable=false, ShowInExpand=false,
			CodeClassType="ViewHandler", Group="Expert")]
		public string assemblyClass;


		/// <summary>
		/// Shown in the expanded view but never editable there; the converter supplies the choices.
		/// </summary>
		[TorlafenDMember("Standard Context-Sensitive Help Index", "HelpIndex", HasConverter = true,
			ShowInExpand=true, Group="Custom Help", EditInExpand=ExpandEditModes.NotEditable)]
		public string helpIndex;

		/// <summary>
		/// EditInvoke members apply through the handler; EditVerify members are checked first.
		/// </summary>
		[TorlafenDMember("Custom Context-Sensitive Help URL", "CustomHelpIndex", 
			ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.EditInvoke)]
		public string customHelpIndex;

		[TorlafenDMember("Standard Context-Sensitive Help Visible", "StandardHelpVisible",
            ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.EditInvoke)]
        public bool standardHelpVisible;

		[TorlafenDMember("Automated Assistant URL", "AutomatedHelpIndex",
			ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.EditInvoke,
            Description = "Enter an external URL to configure the automated online Help for the object. For example http://urlname/main.html.")]
		public string automatedHelpIndex;

		[TorlafenDMember("Parameter", "Parameters", ShowInExpand = false, Group="Expert",
			DesignEditorType = TorlafenPropGridEditorTypes.TextEditor)]
		public string parameters;

		[TorlafenDMember("XML Definition", "XmlDef", ShowInExpand=false,
			DesignEditorType=TorlafenPropGridEditorTypes.TextEditor)]
		public string xmlDef;

		[TorlafenDMember("Object View Filter", "ObjectViewFilter", ShowInExpand=false, Group="Expert",
			DesignEditorType=TorlafenPropGridEditorTypes.TextEditor)]
		public string objViewFilter;

		[TorlafenDMember("Check Rights", "CheckRights", EditInExpand= ExpandEditModes.EditVerify, Group="Expert")]
		public bool bCheckRights;

		[TorlafenDMember("Can Create Bookmark", "CanCreateBookmark", EditInExpand = ExpandEditModes.EditInvoke, Group="Expert")]
        public bool bBookmark;

		[TorlafenDMember("Can Create Express View", "CanCreateExpressView", EditInExpand=ExpandEditModes.EditInvoke, Group="Expert")]
        public bool bExpressView;

		[TorlafenDMember("Context-Dependent", "ContextDependent", ShowInExpand=false,
			Description = "Define if the view is available without a context (for example, GlobalVars).", Group="Expert")]
		public bool bCntxDependent;

		[TorlafenDMember("Protected", "Protected", ShowInExpand=false, Group="Expert")]
		public bool bProtected;

		[TorlafenDMember("Visible", "Visible", ShowInExpand = false, Group = "Expert")]
		public bool bVisible;

		[TorlafenDMember("Can Be Configured", "IsCustomizable", EditInExpand=ExpandEditModes.NotEditable, Group="Expert")]
		public bool bCustomizable;

		[TorlafenDMember("Has Cancel Button", "HasCancelButton", ShowInExpand=false, Group="Expert")]
		public bool bHasCancelButton;

		[TorlafenDMember("Has OK Button", "HasOKButton", ShowInExpand=false, Group="Expert")]
		public bool bHasOKButton;

		[TorlafenDMember("Pop-Up Window", "PopupWindow", ShowInExpand=false, Group="Expert", 
			Description = "The window will close without saving the data if you click outside of the window. ")]
		public bool bPopupWindow;


		[TorlafenDMember("View Position", "ViewPosition", ShowInExpand=true, EditInExpand=ExpandEditModes.EditVerify,
			Group="Expert", Description="Use this attribute to handle the view position as in subviews.")]
		public ViewPositionType viewPosition;

		[TorlafenDMember("Show Help Icon in Caption", "ShowHelpIconInCaption", ShowInExpand=false, Group="Expert",
			Description="Defines if the help icon should be shown in dialog's caption.")]
		public bool bShowHelpIconInCaption;


		/// <summary>
		/// Declared bool although the caption names a text; the Getter is what binds.
		/// </summary>
		[TorlafenDMember("Cancel Button Caption", "CancelButtonCaption", ShowInExpand=false, Group="Expert")]
		public bool cancelButtonCaption;

		[TorlafenDMember("OK Button Caption", "OkButtonCaption", ShowInExpand=false, Group="Expert")]
		public bool okButtonCaption;

		[TorlafenDMember("Has Object Caption", "HasObjectCaption", ShowInExpand=false, Group="Expert")]
		public bool bHasObjectCaption;


		[TorlafenDMember("Use for Archive", "UseForArchive", ShowInExpand=false, Group="Expert")]
		public bool bUseForArchive;

		[TorlafenDMember("Inline Navigation", "InlineNavigation", ShowInExpand = false)]
        public bool bInlineNavigation;

		[TorlafenDMember("Add Custom Editor", "AddCustomEditor", ShowInExpand=false, Group="Expert")]
		public bool bAddCustomEditor;

		/// <summary>
		/// Every class listed must be present before the view can open.
		/// </summary>
		[TorlafenDMember("Base Classes", "BaseClasses", DesignEditorType = TorlafenPropGridEditorTypes.StringArrayEditor,
			ShowInExpand = false, 
			Description="Defines a list of classes required to open this view.", Group="Expert")]
		public TorlafenStrArray baseClasses;

		/// <summary>
		/// The nested editor comes from IxviDexInfoTemplate in this assembly.
		/// </summary>
		[TorlafenDMember("Tech Info", "TechInfo", EditInExpand=ExpandEditModes.EditVerify,
			DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
			Description="For Briritor only. This information should not be edited.", Group="Expert")]
		public int techInfo;

		[TorlafenDMember("Header Height", "HeaderHeight", ShowInExpand=false,
			Description="Enter an integer to define the height in pixel of the header field in the custom editor.", Group="Expert")]
		public int headerHeight;

		[TorlafenDMember("Icon", "Picture", IsEditable = false, HasPicture = true, EditStyle = "DropDown",
			DesignEditorType = TorlafenPropGridEditorTypes.PictureEditor,
			ShowInExpand = false,
			Description = "Defines the name of the icon (22x22).", Group = "Expert")]
		public string picture;

		[TorlafenDMember("Visibility", "Visibility",
			Description="Select one of the predefined types.", Group="Expert")]
		public Visibility visibility;

		[TorlafenDMember("Accessibility", "Accessibility",
			Description="Select one of the predefined types.", Group="Expert")]
		public TorlafenAccessibility accessibility;

		[TorlafenDMember("Save Context", "SaveContext", ShowInExpand=false,
			Description="Saves the settings of the controls.", Group="Expert")]
		public bool bSaveContext;

		[TorlafenDMember("Object View Presentation Type", "ObjectViewMode", ShowInExpand=false,
			Description="Select one of the predefined presentation modes.")]
		public ObjectViewMode presentationMode;

		[TorlafenDMember("Usage Type", "UsageType", ShowInExpand=false, Group="Expert")]
		public FunctionUsageType usageType;

		[TorlafenDMember("Cached Definition", "CachedDef", ShowInExpand=false, Group="Expert")]
		public bool bCachedDef;

		[TorlafenDMember("Keep Traditional Layout", "KeepTraditionalLayout", ShowInExpand=false,
			Description="Keep traditional dialog layout regardless of settings elsewhere.", Group="Expert")]
		public bool bKeepTradLayout;

        [TorlafenDMember("Presentation Type", "PresentationType", ShowInExpand = false, Group = "Expert",
            Description = "Used for Mobile Portfolio Manager")]
        public TorlafenPresentationType aPresType;

		[TorlafenDMember("Restrict to Administrative User Profiles", "RestrictToAdminProfiles")]
		public bool bAdmin;

		/// <summary>
		/// The ViewHandler methods below are placeholders. Only their attributes are read, binding
		/// each handler event name to the Methods group.
		/// </summary>
		[TorlafenDMethod("ViewHandler", "OnEnterView","Methods",
		    Description = "Event fired after view is created.")]
		public void OnEnter() { }
		[TorlafenDMethod("ViewHandler", "OnInitComplete","Methods",
		    Description = "Event fired after view is created and all controls are initialized.")]
		public void OnInitComplete() { }
		[TorlafenDMethod("ViewHandler", "OnExitView","Methods",
		    Description = "Event fired before exit view.")]
		public void OnExit() { }

		[TorlafenDMethod("ViewHandler", "OnGetHeader","Methods", 
		    Description="Gets header html text.")]
		public void OnGetHeader() { }
		[TorlafenDMethod("PresentationObjectHandler", "OnGetDraggedObjects","Methods",
		    Description="To get dragged references.")]
		public void OnGetDraggedObjects() { }
		[TorlafenDMethod("ViewHandler", "OnCreateBookmark","Methods",
		    Description="To get more info for bookmark.")]
		public void OnCreateBookmark() { }
		[TorlafenDMethod("ViewHandler", "OnExitWizardStep","Methods",
		    Description="To make actions before switch to next/previous step.")]
		public void OnExitWizardStep() { }
		/// <summary>
		/// The event names carry a GE_ prefix that the method names share; the first string given
		/// to TorlafenDMethod is the handler type.
		/// </summary>
		[TorlafenDMethod("ViewHandler", "GE_OnGetDataSet", "Methods",
		    Description="Gets group of objects to be edited.")]
		public void GE_OnGetObjects() { }
		[TorlafenDMethod("ViewHandler", "GE_OnCreateInstance", "Methods",
		    Description="To fullfil instance creation.")]
		public void GE_OnCreateInstance() { }
		[TorlafenDMethod("ViewHandler", "GE_OnDeleteInstance", "Methods",
		    Description="Event is fired before instance is deleted.")]
		public void GE_OnDeleteInstance() { }
		[TorlafenDMethod("ViewHandler", "GE_OnEndEdit", "Methods",
		    Description="Event is fired before edit transaction has been commited or rolled back.")]
		public void GE_OnEndEdit() { }

		[TorlafenDMethod("ViewHandler","OnGetSummary","Methods", 
		    Description="Event is fired to get summary for the view. For briritor use only")]
		public void OnGetSummary() { }
	}

	/// <summary>
	/// Designer-level properties of a view. Unlike TorlafenViewTemplate, the assembly and assembly
	/// class can be edited here.
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate")]
	public class TorlafenViewDesignerTemplate
	{
		[TorlafenDMember("Assembly", "AssemblyName", IsEditable = true, ShowInExpand = false, Group = "Expert")]
		public string assembly;

		[TorlafenDMember("Assembly Class", "AssemblyClass", IsEditable = true, ShowInExpand = false,
			CodeClassType = "ViewHandler", Group = "Expert")]
		public string assemblyClass;

   
        /// <summary>
        /// Width and Height set minimums in pixels, not fixed sizes.
        /// </summary>
        [TorlafenDMember("Width", "Width",
			Description = "Enter an integer to define the minimum width in pixel of the custom editor.")]
		public int minWidth;

		[TorlafenDMember("Height", "Height",
			Description="Enter an integer to define the minimum height in pixel of the custom editor.")]
		public int minHeight;

        [TorlafenDMember("Background Color", "BColor")]
        public Color bColor;

        [TorlafenDMethod("ViewHandler", "OnEnterView", "Methods",
            Description = "Event fired after view is created.")]
        public void OnEnter() { }
        [TorlafenDMethod("ViewHandler", "OnInitComplete", "Methods",
            Description = "Event fired after view is created and all controls are initialized.")]
        public void OnInitComplete() { }
    }

	/// <summary>
	/// Read-only variant of the view template. Every member is locked, so it fits display-only
	/// listings.
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate")]
	public class TorlafenViewSimpleTemplate
	{
		[TorlafenDMember("(Name)", "Name", IsReadOnly = true)]
		public string name;

		[TorlafenDMember("Caption", "Caption", IsReadOnly = true)]
		public string caption;

		[TorlafenDMember("Description", "Comment", IsReadOnly = true)]
		public string comment;

		[TorlafenDMember("Type", "Type", IsReadOnly = true)]
		public string aType;

		[TorlafenDMember("Sub-Type", "SubType", IsReadOnly = true)]
		public string subType;

		[TorlafenDMember("Class Name", "ClassName", IsReadOnly = true)]
		public string aClassName;

		[TorlafenDMember("Assembly", "AssemblyName", IsReadOnly = true)]
		public string assembly;

		[TorlafenDMember("Assembly Class", "AssemblyClass", IsReadOnly = true)]
		public string assemblyClass;

		[TorlafenDMember("Standard Context-Sensitive Help Index", "HelpIndex", IsReadOnly = true)]
		public string helpIndex;
	}


	/// <summary>
	/// Template for generic selector view
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate")]
	public class TorlafenSelectorDefTemplate
	{
		[TorlafenDMember("(Name)","Name", EditInExpand=ExpandEditModes.EditVerify)]
		public string name;

		[TorlafenDMember("Caption","Caption", EditInExpand=ExpandEditModes.EditVerify)]
		public string caption;

		[TorlafenDMember("GUID", "Guid", IsReadOnly = true)]
		public string guid;

		/// <summary>
		/// The field is named formatStr, but the Getter LookaheadQuery decides what gets bound.
		/// </summary>
		[TorlafenDMember("Lookahead Query", "LookaheadQuery", DesignEditorType = TorlafenPropGridEditorTypes.TextEditor,
			EditInExpand=ExpandEditModes.EditInvoke, 
            Description = "Enter a query for the auto-fill function.")]
		public string formatStr;

		[TorlafenDMember("Technical Comment", "TechComment",
            Description = "Specify a comment for the selector.")]
        public string techComment;


		[TorlafenDMember("Accessibility", "Accessibility",
            Description = "Select one of the predefined types.")]
        public TorlafenAccessibility accessibility;

		[TorlafenDMember("Visibility", "Visibility",
            Description = "Select one of the predefined types.")]
        public Visibility visibility;

		[TorlafenDMember("Tech Info", "TechInfo", DesignTemplate="ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "Displays technical information about the implementation.")]
        public int techInfo;
    }

	/// <summary>
	/// One selector class entry. Selectable classes are edited as a single string, through the
	/// SelectableClassesAsString getter.
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate")]
	public class TorlafenSelectorClassEntryTemplate
	{
		[TorlafenDMember("Class Name","ClassName", IsReadOnly=false)]
		public string name;

		[TorlafenDMember("Selectable Classes","SelectableClassesAsString", IsReadOnly=false, EditInExpand = ExpandEditModes.EditVerify)]
		public string selClasses;

		/// <summary>
		/// Edits are checked before they are applied, because this uses EditVerify mode in the
		/// expanded view.
		/// </summary>
		[TorlafenDMember("Max. Record Count","MaxRecCount", EditInExpand = ExpandEditModes.EditVerify)]
		public int iMaxRecCount;

		[TorlafenDMember("Add My Objects Tab ","AddMyObjectsTab", IsReadOnly=false, EditInExpand=ExpandEditModes.EditInvoke)]
		public bool bAddMyObjectsTab;
	}

	/// <summary>
	/// Member order and Getter names are what ControlStyleDescriptor addresses by string; keep them
	/// in step.
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate")]
	public class ControlStyleTemplate
	{
		[TorlafenDMember("Font Color", "ForeColor")]
		public Color foreColor;

		[TorlafenDMember("Background Color", "BgColor")]
		public Color bgColor;

		[TorlafenDMember("Font", "Font", DesignTemplate = "ZendeLin.TextAttributesTemplate,ZendeLin",
            Description = "Define the font for the control.")]
        public string font;

		[TorlafenDMember("Box Shadow", "BoxShadow", DesignTemplate="ZendeLin.BoxShadowTemplate,ZendeLin",
            Description= "Define the box shadow for the interface control.")]
        public string boxShadow;

		/// <summary>
		/// Padding and Margin share the same nested template, so both expose the same sides.
		/// </summary>
		[TorlafenDMember("Padding", "Padding", DesignTemplate="ZendeLin.PaddingTemplate,ZendeLin", 
            Description = "")]
        public int padding;

		[TorlafenDMember("Margin", "Margin", DesignTemplate="ZendeLin.PaddingTemplate,ZendeLin", 
            Description = "")]
        public int margin;

		[TorlafenDMember("Border Radius", "BorderRadius",
            Description = "Define the rounded corners radius. Applied only to elements on guide views.")]
        public string borderRadius;

		/// <summary>
		/// The DesignTemplate value is "namespace.type,assembly". It must name a class in this file
		/// exactly, or the nested template cannot be found.
		/// </summary>
		[TorlafenDMember("All Borders", "AllBorders", DesignTemplate="ZendeLin.BorderStyleTemplate,ZendeLin", 
			Description = "Define all borders.", Group="Borders")]
        public string allBorders;


        [TorlafenDMember("Border Left", "BorderLeft", DesignTemplate="ZendeLin.BorderStyleTemplate,ZendeLin", 
			Description = "Define the left border style.", Group="Borders")]
        public string borderLeft;

		[TorlafenDMember("Border Right", "BorderRight", DesignTemplate="ZendeLin.BorderStyleTemplate,ZendeLin", 
			Description = "Define the right border style.", Group="Borders")]
        public string borderRight;

		[TorlafenDMember("Border Top", "BorderTop", DesignTemplate="ZendeLin.BorderStyleTemplate,ZendeLin", 
			Description = "Define the top border style.", Group="Borders")]
        public string borderTop;

		[TorlafenDMember("Border Bottom", "BorderBottom", DesignTemplate="ZendeLin.BorderStyleTemplate,ZendeLin", 
			Description = "Define the bottom border style.", Group="Borders")]
        public string borderBottom;

		/// <summary>
		/// The value is kept as text, not a number. Per its description, a negative value leaves
		/// the style unapplied.
		/// </summary>
		[TorlafenDMember("Line Height", "LineHeight",
            Description = "Define the height of the lines in pixel as a text (For example: ten). A negative value means this style will not be explicitly applied. Applied only to text elements in guide views.")]
        public string LineSpacing;
	}

	/// <summary>
	/// Property-grid descriptor for a TorlafenControlStyle, laid out by ControlStyleTemplate. It
	/// decides which style members are shown, which can be edited, and which open nested editors.
	/// </summary>
	public class ControlStyleDescriptor : TorlafenObjDescriptor
    {
		public ControlStyleDescriptor(ITorlafenPropertyGrid aGrid, TorlafenControlStyle aStyle, TorlafenObjDescriptor aParent ) 
          : base (aGrid, aStyle, "Control Style Descriptor", "ZendeLin.ControlStyleTemplate,ZendeLin", aParent) 
        {
			// The grid passes the TorlafenControlStyle in as the base object, so this cast yields
			// the same style the constructor received.
			TorlafenControlStyle cstyle = baseObject as TorlafenControlStyle;
			// Each visibility flag comes from the style's PropUsage, so a style shows only the
			// properties it declares as used. The first argument must match the Getter name in
			// ControlStyleTemplate.
			SetMemberVisible("Name", cstyle.PropUsage.ShowName);
			SetMemberVisible("Font", cstyle.PropUsage.Font);
			SetMemberVisible("BgColor", cstyle.PropUsage.BackColor);
			SetMemberVisible("ForeColor", cstyle.PropUsage.ForeColor);
			SetMemberVisible("BorderRadius", cstyle.PropUsage.BorderRadius);
			SetMemberVisible("LineHeight", cstyle.PropUsage.LineHeight);
			SetMemberVisible("Padding", cstyle.PropUsage.Padding);
			SetMemberVisible("Margin", cstyle.PropUsage.Margin);

			// Style properties are editable unless the owning descriptor's type is named
			// TorlafenGuiSchemeDescriptor, compared ignoring case. aParent must be non-null here,
			// because its type is read directly.
			bool bIsEditable = !String.Equals(aParent.GetType().Name, "TorlafenGuiSchemeDescriptor", StringComparison.OrdinalIgnoreCase);
			// Padding and Margin get no enabled state here; whatever the base descriptor sets for
			// them still applies.
			SetMemberEnabled("Name", bIsEditable);
			SetMemberEnabled("Font", bIsEditable);
			SetMemberEnabled("BgColor", bIsEditable);
			SetMemberEnabled("ForeColor", bIsEditable);
			SetMemberEnabled("BorderRadius", bIsEditable);
			SetMemberEnabled("LineHeight", bIsEditable);

		}
        
		/// <summary>
		/// Returns the nested descriptor that opens when a style property is expanded, keyed by the
		/// member's Getter name. Null means the property has no nested editor.
		/// </summary>
		public override TorlafenObjDescriptor GetNextDescriptor(TorlafenDMemberAttribute attr)
        {
            // A top-level style has no parent, so none of its members expand.
            if (parent == null)
                return null;

			// Nested border, shadow and padding editors exist only under a
			// TorlafenGuiSchemeDescriptor parent. This check compares the exact type name, with
			// case.
			if (parent.GetType().Name != "TorlafenGuiSchemeDescriptor")
				return null;

			// The Getter strings tested below must match the Getter names in ControlStyleTemplate;
			// if one is renamed, that property falls through to null and stops expanding.
			if (attr.Getter == "BorderBottom")
			{
				TorlafenControlStyle cstyle = this.baseObject as TorlafenControlStyle;
				// The new descriptor gets this descriptor as its parent, so the chain of nested
				// editors can be traced back to the style.
				return new BorderStyleDescriptor(this.grid, cstyle.BorderBottom, this);
			}
			else if (attr.Getter == "BorderLeft")
			{
				TorlafenControlStyle cstyle = this.baseObject as TorlafenControlStyle;
				return new BorderStyleDescriptor(this.grid, cstyle.BorderLeft, this);
			}
			else if (attr.Getter == "BorderRight")
			{
				TorlafenControlStyle cstyle = this.baseObject as TorlafenControlStyle;
				return new BorderStyleDescriptor(this.grid, cstyle.BorderRight, this);
			}
			else if (attr.Getter == "BorderTop")
			{
				TorlafenControlStyle cstyle = this.baseObject as TorlafenControlStyle;
				return new BorderStyleDescriptor(this.grid, cstyle.BorderTop, this);
			}
            else if(attr.Getter == "BoxShadow")
            {
                TorlafenControlStyle cstyle = this.baseObject as TorlafenControlStyle;
                return new BoxShadowDescriptor(grid, cstyle.BoxShadow, this);
            }            
			else if(attr.Getter == "Padding")
			{
                TorlafenControlStyle cstyle = this.baseObject as TorlafenControlStyle;
				// Padding and Margin share PaddingDescriptor; they differ only in which box of the
				// style they wrap.
				return new PaddingDescriptor(grid, cstyle.Padding, this);
			}
            else if (attr.Getter == "Margin")
            {
                TorlafenControlStyle cstyle = this.baseObject as TorlafenControlStyle;
                return new PaddingDescriptor(grid, cstyle.Margin, this);
            }


            // AllBorders, Font and any other Getter have no nested descriptor here.
            return null;
        }
    }
    
	/// <summary>
	/// Template laid out by BorderStyleDescriptor for each border side.
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate")]
	public class BorderStyleTemplate
	{
		[TorlafenDMember("Color", "Color")]
		public Color color;

		[TorlafenDMember("Border", "Border")]
		public int border;
	}

	/// <summary>
	/// Wraps a single border side opened from ControlStyleDescriptor.
	/// </summary>
	public class BorderStyleDescriptor : TorlafenObjDescriptor
    {
        public BorderStyleDescriptor(ITorlafenPropertyGrid aGrid, TorlafenBorderStyle aStyle, TorlafenObjDescriptor aParent) 
          : base (aGrid, aStyle, "Control Style Descriptor", "ZendeLin.BorderStyleTemplate,ZendeLin", aParent)
        {
			// Both members are always disabled, so a border opened through this descriptor can be
			// viewed but not changed.
			bool bEnable=false;
			SetMemberEnabled("Border", bEnable);
			SetMemberEnabled("Color", bEnable);
		}
    }

	[TorlafenClass("TorlafenDesignTemplate")]
	public class TorlafenValueControlDynamicWebLinkTemplate
	{


		[TorlafenDMember("Web Link", "WebLink", EditInExpand = ExpandEditModes.EditInvoke, HasConverter = true,
			Description="Define the web link to display")]
		public string webLink;

	}
}
