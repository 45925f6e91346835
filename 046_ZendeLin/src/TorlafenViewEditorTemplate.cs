/*
 * Declares design-time templates that lay out property-grid pages for custom views, selectors,
 * selector class entries, control styles, border styles and dynamic web links, plus two
 * descriptors that present style objects through those templates. The templates hold no logic:
 * each field's AlfaDMember attribute supplies a caption, the getter name, and options such as
 * group, editor type, read-only state or a nested DesignTemplate. ControlStyleDescriptor binds a
 * control style to ControlStyleTemplate by that template's type string. It sets member visibility
 * from the style's PropUsage flags and editability from its parent's type. Through
 * GetNextDescriptor it hands out border, box-shadow and padding descriptors for nested members.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;

using MibeNor;
using PrideRen;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
	/// <summary>
	/// Template for generic viewers/editors in Web and Desktop
	/// </summary>
	[AlfaClass("AlfaDesignTemplate", true)]
	public class AlfaViewTemplate
	{
		/// <summary>
		/// EditInExpand sets how a member behaves in expanded mode. It is All for editable members
		/// like this one, and ReadOnly for GUID, the standard help index and Can Be Configured.
		/// </summary>
		[AlfaDMember("(Name)", "Name", EditInExpand=ExpandEditModes.All,
			Description="Edit the technical name of the custom editor.")]
		public string name;

		[AlfaDMember("Group", "Group", HasConverter = true)]
		public string group;

		/// <summary>
		/// IsReadOnly together with EditInExpand ReadOnly keeps the GUID read-only both in the grid
		/// and in expanded mode.
		/// </summary>
		[AlfaDMember("GUID", "Guid", IsReadOnly = true, EditInExpand = ExpandEditModes.ReadOnly,
			Description="Displays an automatically generated ID for the interface.", Group="Expert")]
		public string guid;

		[AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.All,
            Description="Define the caption to display on the custom editor.")]
        public string caption;


		[AlfaDMember("Description", "Comment", EditInExpand=ExpandEditModes.All,
			DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
			Description="Enter text in order to provide information about the custom editor.")]
		public string comment;

		/// <summary>
		/// ShowInExpand=false keeps this member out of expanded mode, as for many members in the
		/// Expert group.
		/// </summary>
		[AlfaDMember("Format String", "FormatString", IsEditable = true, ShowInExpand=false,
			DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Group="Expert")]
		public string formatStr;

		/// <summary>
		/// Type is read-only, while Sub-Type, also backed by a converter, stays editable.
		/// </summary>
		[AlfaDMember("Type", "Type", HasConverter=true, IsReadOnly=true, ShowInExpand=false, Group = "Expert")]
		public string aType;

		[AlfaDMember("Sub-Type", "SubType", HasConverter=true, ShowInExpand=false, Group="Expert")]
		public string subType;

		/// <summary>
		/// The field is named aClassName, but it binds to the getter ClassName. This is the member
		/// that ties the editor to an object class.
		/// </summary>
		[AlfaDMember("Class Name", "ClassName", HasConverter=true,
			EditInExpand = ExpandEditModes.All,
			Description="Displays the object class that the custom editor is defined for.")]
		public string aClassName;

		[AlfaDMember("Assembly", "AssemblyName", IsEditable=false, ShowInExpand=false, Group="Expert")]
		public string assembly;

		/// <summary>
		/// CodeClassType ViewHandler matches the handler type named by every AlfaDMethod in this
		/// class except OnGetDraggedObjects.
		/// </summary>
		[AlfaDMember("Assembly Class", "AssemblyClass", IsEditable=false, ShowInExpand=false,
			CodeClassType="ViewHandler", Group="Expert")]
		public string assemblyClass;


		/// <summary>
		/// The four members of the Custom Help group are all shown in expanded mode. Only this
		/// standard index is read-only there, and it is also backed by a converter.
		/// </summary>
		[AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex", HasConverter = true,
			ShowInExpand=true, Group="Custom Help", EditInExpand=ExpandEditModes.ReadOnly)]
		public string helpIndex;

		[AlfaDMember("Custom Context-Sensitive Help URL", "CustomHelpIndex", 
			ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.All)]
		public string customHelpIndex;

		[AlfaDMember("Standard Context-Sensitive Help Visible", "StandardHelpVisible",
            ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.All)]
        public bool standardHelpVisible;

		[AlfaDMember("Automated Assistant URL", "AutomatedHelpIndex",
			ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.All,
            Description = "Enter an external URL to configure the automated online Help for the object. For example http://urlname/main.html.")]
		public string automatedHelpIndex;

		[AlfaDMember("Parameter", "Parameters", ShowInExpand = false, Group="Expert",
			DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string parameters;

		[AlfaDMember("XML Definition", "XmlDef", ShowInExpand=false,
			DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public string xmlDef;

		[AlfaDMember("Object View Filter", "ObjectViewFilter", ShowInExpand=false, Group="Expert",
			DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public string objViewFilter;

		[AlfaDMember("Check Rights", "CheckRights", EditInExpand= ExpandEditModes.All, Group="Expert")]
		public bool bCheckRights;

		[AlfaDMember("Can Create Bookmark", "CanCreateBookmark", EditInExpand = ExpandEditModes.All, Group="Expert")]
        public bool bBookmark;

		[AlfaDMember("Can Create Express View", "CanCreateExpressView", EditInExpand=ExpandEditModes.All, Group="Expert")]
        public bool bExpressView;

		[AlfaDMember("Context-Dependent", "ContextDependent", ShowInExpand=false,
			Description = "Define if the view is available without a context (for example, GlobalVars).", Group="Expert")]
		public bool bCntxDependent;

		[AlfaDMember("Protected", "Protected", ShowInExpand=false, Group="Expert")]
		public bool bProtected;

		[AlfaDMember("Visible", "Visible", ShowInExpand = false, Group = "Expert")]
		public bool bVisible;

		[AlfaDMember("Can Be Configured", "IsCustomizable", EditInExpand=ExpandEditModes.ReadOnly, Group="Expert")]
		public bool bCustomizable;

		[AlfaDMember("Has Cancel Button", "HasCancelButton", ShowInExpand=false, Group="Expert")]
		public bool bHasCancelButton;

		[AlfaDMember("Has OK Button", "HasOKButton", ShowInExpand=false, Group="Expert")]
		public bool bHasOKButton;

		[AlfaDMember("Pop-Up Window", "PopupWindow", ShowInExpand=false, Group="Expert", 
			Description = "The window will close without saving the data if you click outside of the window. ")]
		public bool bPopupWindow;


		/// <summary>
		/// This enum-typed member is one of the few Expert-group members that stays both visible
		/// and editable in expanded mode.
		/// </summary>
		[AlfaDMember("View Position", "ViewPosition", ShowInExpand=true, EditInExpand=ExpandEditModes.All,
			Group="Expert", Description="Use this attribute to handle the view position as in subviews.")]
		public ViewPositionType viewPosition;

		[AlfaDMember("Show Help Icon in Caption", "ShowHelpIconInCaption", ShowInExpand=false, Group="Expert",
			Description="Defines if the help icon should be shown in dialog's caption.")]
		public bool bShowHelpIconInCaption;


		[AlfaDMember("Cancel Button Caption", "CancelButtonCaption", ShowInExpand=false, Group="Expert")]
		public bool cancelButtonCaption;

		[AlfaDMember("OK Button Caption", "OkButtonCaption", ShowInExpand=false, Group="Expert")]
		public bool okButtonCaption;

		[AlfaDMember("Has Object Caption", "HasObjectCaption", ShowInExpand=false, Group="Expert")]
		public bool bHasObjectCaption;


		[AlfaDMember("Use for Archive", "UseForArchive", ShowInExpand=false, Group="Expert")]
		public bool bUseForArchive;

		[AlfaDMember("Inline Navigation", "InlineNavigation", ShowInExpand = false)]
        public bool bInlineNavigation;

		[AlfaDMember("Add Custom Editor", "AddCustomEditor", ShowInExpand=false, Group="Expert")]
		public bool bAddCustomEditor;

		/// <summary>
		/// This member uses the AlfaStrArray editor and is itself typed AlfaStrArray, unlike list
		/// settings stored as plain strings.
		/// </summary>
		[AlfaDMember("Base Classes", "BaseClasses", DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
			ShowInExpand = false, 
			Description="Defines a list of classes required to open this view.", Group="Expert")]
		public AlfaStrArray baseClasses;

		/// <summary>
		/// The nested editor comes from IxviDexInfoTemplate in this assembly.
		/// </summary>
		[AlfaDMember("Tech Info", "TechInfo", EditInExpand=ExpandEditModes.All,
			DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
			Description="For Briritor only. This information should not be edited.", Group="Expert")]
		public int techInfo;

		/// <summary>
		/// The height is given in pixels as an integer, and the member is hidden from expanded
		/// mode.
		/// </summary>
		[AlfaDMember("Header Height", "HeaderHeight", ShowInExpand=false,
			Description="Enter an integer to define the height in pixel of the header field in the custom editor.", Group="Expert")]
		public int headerHeight;

		/// <summary>
		/// This is the same icon binding as the explorer node template, but it is hidden from
		/// expanded mode and placed in the Expert group.
		/// </summary>
		[AlfaDMember("Icon", "Picture", IsEditable = false, HasPicture = true, EditStyle = "DropDown",
			DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
			ShowInExpand = false,
			Description = "Defines the name of the icon (22x22).", Group = "Expert")]
		public string picture;

		[AlfaDMember("Visibility", "Visibility",
			Description="Select one of the predefined types.", Group="Expert")]
		public Visibility visibility;

		[AlfaDMember("Accessibility", "Accessibility",
			Description="Select one of the predefined types.", Group="Expert")]
		public AlfaAccessibility accessibility;

		[AlfaDMember("Save Context", "SaveContext", ShowInExpand=false,
			Description="Saves the settings of the controls.", Group="Expert")]
		public bool bSaveContext;

		/// <summary>
		/// The field presentationMode binds to the getter ObjectViewMode. Only the attribute links
		/// the two names.
		/// </summary>
		[AlfaDMember("Object View Presentation Type", "ObjectViewMode", ShowInExpand=false,
			Description="Select one of the predefined presentation modes.")]
		public ObjectViewMode presentationMode;

		[AlfaDMember("Usage Type", "UsageType", ShowInExpand=false, Group="Expert")]
		public FunctionUsageType usageType;

		[AlfaDMember("Cached Definition", "CachedDef", ShowInExpand=false, Group="Expert")]
		public bool bCachedDef;

		[AlfaDMember("Keep Traditional Layout", "KeepTraditionalLayout", ShowInExpand=false,
			Description="Keep traditional dialog layout regardless of settings elsewhere.", Group="Expert")]
		public bool bKeepTradLayout;

        [AlfaDMember("Presentation Type", "PresentationType", ShowInExpand = false, Group = "Expert",
            Description = "Used for Mobile Portfolio Manager")]
        public AlfaPresentationType aPresType;

		/// <summary>
		/// Unlike most flags here, this member has no group and no ShowInExpand option, so it takes
		/// the attribute's defaults.
		/// </summary>
		[AlfaDMember("Restrict to Administrative User Profiles", "RestrictToAdminProfiles")]
		public bool bAdmin;

		/// <summary>
		/// These handler methods have empty bodies. Each attribute names a handler type, an event
		/// name and the Methods group. The C# names can differ from the events: OnEnter binds
		/// OnEnterView, and OnExit binds OnExitView.
		/// </summary>
		[AlfaDMethod("ViewHandler", "OnEnterView","Methods",
		    Description = "Event fired after view is created.")]
		public void OnEnter() { }
		[AlfaDMethod("ViewHandler", "OnInitComplete","Methods",
		    Description = "Event fired after view is created and all controls are initialized.")]
		public void OnInitComplete() { }
		[AlfaDMethod("ViewHandler", "OnExitView","Methods",
		    Description = "Event fired before exit view.")]
		public void OnExit() { }

		[AlfaDMethod("ViewHandler", "OnGetHeader","Methods", 
		    Description="Gets header html text.")]
		public void OnGetHeader() { }
		/// <summary>
		/// This is the only event in this template bound to PresentationObjectHandler rather than
		/// ViewHandler.
		/// </summary>
		[AlfaDMethod("PresentationObjectHandler", "OnGetDraggedObjects","Methods",
		    Description="To get dragged references.")]
		public void OnGetDraggedObjects() { }
		[AlfaDMethod("ViewHandler", "OnCreateBookmark","Methods",
		    Description="To get more info for bookmark.")]
		public void OnCreateBookmark() { }
		[AlfaDMethod("ViewHandler", "OnExitWizardStep","Methods",
		    Description="To make actions before switch to next/previous step.")]
		public void OnExitWizardStep() { }
		/// <summary>
		/// The event names carry a GE_ prefix that the method names share; the first string given
		/// to TorlafenDMethod is the handler type.
		/// </summary>
		[AlfaDMethod("ViewHandler", "GE_OnGetDataSet", "Methods",
		    Description="Gets group of objects to be edited.")]
		public void GE_OnGetObjects() { }
		/// <summary>
		/// GE_OnGetObjects, above, binds to GE_OnGetDataSet. This method and the next two carry the
		/// same name as their event.
		/// </summary>
		[AlfaDMethod("ViewHandler", "GE_OnCreateInstance", "Methods",
		    Description="To fullfil instance creation.")]
		public void GE_OnCreateInstance() { }
		[AlfaDMethod("ViewHandler", "GE_OnDeleteInstance", "Methods",
		    Description="Event is fired before instance is deleted.")]
		public void GE_OnDeleteInstance() { }
		[AlfaDMethod("ViewHandler", "GE_OnEndEdit", "Methods",
		    Description="Event is fired before edit transaction has been commited or rolled back.")]
		public void GE_OnEndEdit() { }

		/// <summary>
		/// This is the last event binding of the view template, and it sits in the same Methods
		/// group as the others.
		/// </summary>
		[AlfaDMethod("ViewHandler","OnGetSummary","Methods", 
		    Description="Event is fired to get summary for the view. For briritor use only")]
		public void OnGetSummary() { }
	}

	/// <summary>
	/// Designer-level properties of a view. Unlike TorlafenViewTemplate, the assembly and assembly
	/// class can be edited here.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaViewDesignerTemplate
	{
		[AlfaDMember("Assembly", "AssemblyName", IsEditable = true, ShowInExpand = false, Group = "Expert")]
		public string assembly;

		[AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = true, ShowInExpand = false,
			CodeClassType = "ViewHandler", Group = "Expert")]
		public string assemblyClass;

   
        /// <summary>
        /// The fields minWidth and minHeight bind to the getters Width and Height. The descriptions
        /// treat both as minimum sizes in pixels.
        /// </summary>
        [AlfaDMember("Width", "Width",
			Description = "Enter an integer to define the minimum width in pixel of the custom editor.")]
		public int minWidth;

		[AlfaDMember("Height", "Height",
			Description="Enter an integer to define the minimum height in pixel of the custom editor.")]
		public int minHeight;

        [AlfaDMember("Background Color", "BColor")]
        public Color bColor;

        /// <summary>
        /// These repeat AlfaViewTemplate's OnEnterView and OnInitComplete bindings with the same
        /// handler type and event names, so both templates list these two events.
        /// </summary>
        [AlfaDMethod("ViewHandler", "OnEnterView", "Methods",
            Description = "Event fired after view is created.")]
        public void OnEnter() { }
        [AlfaDMethod("ViewHandler", "OnInitComplete", "Methods",
            Description = "Event fired after view is created and all controls are initialized.")]
        public void OnInitComplete() { }
    }

	/// <summary>
	/// Every member is IsReadOnly, and each getter here is one that AlfaViewTemplate also binds.
	/// The result is a fixed, read-only summary of a view.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaViewSimpleTemplate
	{
		[AlfaDMember("(Name)", "Name", IsReadOnly = true)]
		public string name;

		[AlfaDMember("Caption", "Caption", IsReadOnly = true)]
		public string caption;

		[AlfaDMember("Description", "Comment", IsReadOnly = true)]
		public string comment;

		[AlfaDMember("Type", "Type", IsReadOnly = true)]
		public string aType;

		[AlfaDMember("Sub-Type", "SubType", IsReadOnly = true)]
		public string subType;

		[AlfaDMember("Class Name", "ClassName", IsReadOnly = true)]
		public string aClassName;

		[AlfaDMember("Assembly", "AssemblyName", IsReadOnly = true)]
		public string assembly;

		[AlfaDMember("Assembly Class", "AssemblyClass", IsReadOnly = true)]
		public string assemblyClass;

		[AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex", IsReadOnly = true)]
		public string helpIndex;
	}


	/// <summary>
	/// Template for generic selector view
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaSelectorDefTemplate
	{
		[AlfaDMember("(Name)","Name", EditInExpand=ExpandEditModes.All)]
		public string name;

		[AlfaDMember("Caption","Caption", EditInExpand=ExpandEditModes.All)]
		public string caption;

		[AlfaDMember("GUID", "Guid", IsReadOnly = true)]
		public string guid;

		/// <summary>
		/// The field name formatStr matches AlfaViewTemplate's Format String field, but here it
		/// binds to the getter LookaheadQuery.
		/// </summary>
		[AlfaDMember("Lookahead Query", "LookaheadQuery", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
			EditInExpand=ExpandEditModes.All, 
            Description = "Enter a query for the auto-fill function.")]
		public string formatStr;

		[AlfaDMember("Technical Comment", "TechComment",
            Description = "Specify a comment for the selector.")]
        public string techComment;


		[AlfaDMember("Accessibility", "Accessibility",
            Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

		[AlfaDMember("Visibility", "Visibility",
            Description = "Select one of the predefined types.")]
        public Visibility visibility;

		/// <summary>
		/// Opens the same nested IxviDexInfoTemplate as the view and explorer templates, given as
		/// "namespace.type,assembly".
		/// </summary>
		[AlfaDMember("Tech Info", "TechInfo", DesignTemplate="ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "Displays technical information about the implementation.")]
        public int techInfo;
    }

	/// <summary>
	/// Name sets only IsReadOnly=false. The other three members are also editable in expanded mode.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaSelectorClassEntryTemplate
	{
		[AlfaDMember("Class Name","ClassName", IsReadOnly=false)]
		public string name;

		[AlfaDMember("Selectable Classes","SelectableClassesAsString", IsReadOnly=false, EditInExpand = ExpandEditModes.All)]
		public string selClasses;

		[AlfaDMember("Max. Record Count","MaxRecCount", EditInExpand = ExpandEditModes.All)]
		public int iMaxRecCount;

		[AlfaDMember("Add My Objects Tab ","AddMyObjectsTab", IsReadOnly=false, EditInExpand=ExpandEditModes.All)]
		public bool bAddMyObjectsTab;
	}

	/// <summary>
	/// ControlStyleDescriptor passes this template to its base by its type string. The getter names
	/// here are the keys that SetMemberVisible, SetMemberEnabled and GetNextDescriptor use.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class ControlStyleTemplate
	{
		[AlfaDMember("Font Color", "ForeColor")]
		public Color foreColor;

		[AlfaDMember("Background Color", "BgColor")]
		public Color bgColor;

		[AlfaDMember("Font", "Font", DesignTemplate = "ZendeLin.TextAttributesTemplate,ZendeLin",
            Description = "Define the font for the control.")]
        public string font;

		[AlfaDMember("Box Shadow", "BoxShadow", DesignTemplate="ZendeLin.BoxShadowTemplate,ZendeLin",
            Description= "Define the box shadow for the interface control.")]
        public string boxShadow;

		/// <summary>
		/// Padding and Margin share PaddingTemplate. This matches GetNextDescriptor, which builds a
		/// PaddingDescriptor for either one.
		/// </summary>
		[AlfaDMember("Padding", "Padding", DesignTemplate="ZendeLin.PaddingTemplate,ZendeLin", 
            Description = "")]
        public int padding;

		[AlfaDMember("Margin", "Margin", DesignTemplate="ZendeLin.PaddingTemplate,ZendeLin", 
            Description = "")]
        public int margin;

		[AlfaDMember("Border Radius", "BorderRadius",
            Description = "Define the rounded corners radius. Applied only to elements on guide views.")]
        public string borderRadius;

		/// <summary>
		/// The five border members, grouped under Borders, each name BorderStyleTemplate. The four
		/// side borders get a BorderStyleDescriptor child in GetNextDescriptor.
		/// </summary>
		[AlfaDMember("All Borders", "AllBorders", DesignTemplate="ZendeLin.BorderStyleTemplate,ZendeLin", 
			Description = "Define all borders.", Group="Borders")]
        public string allBorders;


        [AlfaDMember("Border Left", "BorderLeft", DesignTemplate="ZendeLin.BorderStyleTemplate,ZendeLin", 
			Description = "Define the left border style.", Group="Borders")]
        public string borderLeft;

		[AlfaDMember("Border Right", "BorderRight", DesignTemplate="ZendeLin.BorderStyleTemplate,ZendeLin", 
			Description = "Define the right border style.", Group="Borders")]
        public string borderRight;

		[AlfaDMember("Border Top", "BorderTop", DesignTemplate="ZendeLin.BorderStyleTemplate,ZendeLin", 
			Description = "Define the top border style.", Group="Borders")]
        public string borderTop;

		[AlfaDMember("Border Bottom", "BorderBottom", DesignTemplate="ZendeLin.BorderStyleTemplate,ZendeLin", 
			Description = "Define the bottom border style.", Group="Borders")]
        public string borderBottom;

		[AlfaDMember("Line Height", "LineHeight",
            Description = "Define the height of the lines in pixel as a text (For example: ten). A negative value means this style will not be explicitly applied. Applied only to text elements in guide views.")]
        public string LineSpacing;
	}

	/// <summary>
	/// Property-grid descriptor for a TorlafenControlStyle, laid out by ControlStyleTemplate. It
	/// decides which style members are shown, which can be edited, and which open nested editors.
	/// </summary>
	public class ControlStyleDescriptor : AlfaObjDescriptor
    {
		/// <summary>
		/// aStyle is handed to the base as the object to present, laid out by the
		/// ControlStyleTemplate type string. aParent also goes to the base, and the editability
		/// check below reads it.
		/// </summary>
		public ControlStyleDescriptor(IAlfaPropertyGrid aGrid, AlfaControlStyle aStyle, AlfaObjDescriptor aParent ) 
          : base (aGrid, aStyle, "Control Style Descriptor", "ZendeLin.ControlStyleTemplate,ZendeLin", aParent) 
        {
			// The grid passes the TorlafenControlStyle in as the base object, so this cast yields
			// the same style the constructor received.
			AlfaControlStyle cstyle = baseObject as AlfaControlStyle;
			// Each member's visibility follows one PropUsage flag: ShowName for Name, BackColor
			// for BgColor, and so on. The border members and BoxShadow are not touched here.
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
			bool bIsEditable = !String.Equals(aParent.GetType().Name, "AlfaGuiSchemeDescriptor", StringComparison.OrdinalIgnoreCase);
			// For example, a parent of type AlfaGuiSchemeDescriptor makes bIsEditable false, so
			// these six members are disabled. Any other parent leaves them enabled. Padding and
			// Margin get visibility above but no SetMemberEnabled call.
			SetMemberEnabled("Name", bIsEditable);
			SetMemberEnabled("Font", bIsEditable);
			SetMemberEnabled("BgColor", bIsEditable);
			SetMemberEnabled("ForeColor", bIsEditable);
			SetMemberEnabled("BorderRadius", bIsEditable);
			SetMemberEnabled("LineHeight", bIsEditable);

		}
        
		/// <summary>
		/// Builds the child descriptor for a nested member, chosen by attr.Getter. It passes this
		/// descriptor as the child's parent, so the chain links back. It returns null with no
		/// parent, with a parent of any other type, or for a getter with no branch.
		/// </summary>
		public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
        {
            if (parent == null)
                return null;

			// Nested border, shadow and padding editors exist only under a
			// TorlafenGuiSchemeDescriptor parent. This check compares the exact type name, with
			// case.
			if (parent.GetType().Name != "AlfaGuiSchemeDescriptor")
				return null;

			// Each branch casts baseObject to AlfaControlStyle again and hands the matching part
			// of the style, here BorderBottom, to a new descriptor.
			if (attr.Getter == "BorderBottom")
			{
				AlfaControlStyle cstyle = this.baseObject as AlfaControlStyle;
				return new BorderStyleDescriptor(this.grid, cstyle.BorderBottom, this);
			}
			else if (attr.Getter == "BorderLeft")
			{
				AlfaControlStyle cstyle = this.baseObject as AlfaControlStyle;
				return new BorderStyleDescriptor(this.grid, cstyle.BorderLeft, this);
			}
			else if (attr.Getter == "BorderRight")
			{
				AlfaControlStyle cstyle = this.baseObject as AlfaControlStyle;
				return new BorderStyleDescriptor(this.grid, cstyle.BorderRight, this);
			}
			else if (attr.Getter == "BorderTop")
			{
				AlfaControlStyle cstyle = this.baseObject as AlfaControlStyle;
				return new BorderStyleDescriptor(this.grid, cstyle.BorderTop, this);
			}
            else if(attr.Getter == "BoxShadow")
            {
                AlfaControlStyle cstyle = this.baseObject as AlfaControlStyle;
                // BoxShadow gets its own BoxShadowDescriptor over the style's BoxShadow member.
                return new BoxShadowDescriptor(grid, cstyle.BoxShadow, this);
            }            
			else if(attr.Getter == "Padding")
			{
                // Padding and Margin both produce a PaddingDescriptor, each over a different
                // member of the style.
                AlfaControlStyle cstyle = this.baseObject as AlfaControlStyle;
				return new PaddingDescriptor(grid, cstyle.Padding, this);
			}
            else if (attr.Getter == "Margin")
            {
                AlfaControlStyle cstyle = this.baseObject as AlfaControlStyle;
                return new PaddingDescriptor(grid, cstyle.Margin, this);
            }


            // Any getter without a branch, such as Font or AllBorders, gets no nested descriptor.
            return null;
        }
    }
    
	/// <summary>
	/// The two getters here, Color and Border, are the members that BorderStyleDescriptor disables.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class BorderStyleTemplate
	{
		[AlfaDMember("Color", "Color")]
		public Color color;

		[AlfaDMember("Border", "Border")]
		public int border;
	}

	public class BorderStyleDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Uses the same caption string as ControlStyleDescriptor, but lays the border out with
        /// BorderStyleTemplate.
        /// </summary>
        public BorderStyleDescriptor(IAlfaPropertyGrid aGrid, AlfaBorderStyle aStyle, AlfaObjDescriptor aParent) 
          : base (aGrid, aStyle, "Control Style Descriptor", "ZendeLin.BorderStyleTemplate,ZendeLin", aParent)
        {
			// bEnable is always false, so Border and Color can never be edited through this
			// descriptor, whatever the parent.
			bool bEnable=false;
			SetMemberEnabled("Border", bEnable);
			SetMemberEnabled("Color", bEnable);
		}
    }

	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaValueControlDynamicWebLinkTemplate
	{


		/// <summary>
		/// This is the template's only member: a converter-backed web link that is editable in
		/// expanded mode.
		/// </summary>
		[AlfaDMember("Web Link", "WebLink", EditInExpand = ExpandEditModes.All, HasConverter = true,
			Description="Define the web link to display")]
		public string webLink;

	}
}
