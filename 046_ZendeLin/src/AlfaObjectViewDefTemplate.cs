/*
 * Declares, as a plain field list, which properties of an object view definition the design tools
 * show and how each one may be edited. Each field carries an AlfaDMemberAttribute whose first
 * argument is the label and whose second is the member name that descriptor code matches on. The
 * flags then control editability, visibility in the expanded view, the editor type, the converter
 * and the grouping. The two empty methods do nothing when run, and their AlfaDMethodAttribute
 * names the handler events. A descriptor uses a template like this by its assembly-qualified name
 * string, as the descriptors in this document do for their own templates.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using QuanoLix;
using AlfaCore;

using MibeNor;
using ZendeLin;
using PrideRen;

namespace ZendeLin
{
    // ################################
    // AlfaObjectViewDefTemplate
    // ################################
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaObjectViewDefTemplate
    {
        /// <summary>
        /// The second attribute argument, not the field name, is the member key: sibling
        /// descriptors test md.Name against strings such as "Name", "Group" and "ClassName".
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("(Name)", "Name", EditInExpand = QuanoLix.ExpandEditModes.All, Description = @"Enter a technical name for the object view. Special characters are not allowed.")]
        public string name;

        /// <summary>
        /// The field name baseOV differs from its member key OriginalObjectView, so descriptor code
        /// must use the key. HasConverter is set, but the member is kept out of the expanded view.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Base Object View", "OriginalObjectView", HasConverter = true, ShowInExpand = false)]
        public string baseOV;

        /// <summary>
        /// Read-only here, whereas GuidedDataViewDefDescriptor gives its own ClassName member a
        /// non-exclusive list of class names.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Class Name", "ClassName", IsReadOnly = true, Description = @"Displays the object class that the object view is configured for.")]
        public string className;

        /// <summary>
        /// Not editable and hidden in the expanded view. Descriptors supply these values through
        /// GetAssemblyName and GetAssemblyClass overrides, as GuidedDataViewDefDescriptor shows.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Assembly", "AssemblyName", IsEditable = false, ShowInExpand = false)]
        public string assembly;

        /// <summary>
        /// CodeClassType "ObjectViewHandler" is the same string passed as the first argument of
        /// both method attributes below, which ties this class to those events.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "ObjectViewHandler")]
        public string assemblyClass;

        [QuanoLix.AlfaDMemberAttribute("Caption", "Caption", HasConverter = false, EditInExpand = QuanoLix.ExpandEditModes.ReadOnly)]
        public string caption;

        [QuanoLix.AlfaDMemberAttribute("Format String", "FormatString", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = QuanoLix.ExpandEditModes.All, Description = @"Enter a comma-separated list of the standard or custom properties that should be displayed in the header of the object profile.")]
        public string formatStr;

        /// <summary>
        /// Same text editor as the format string, but ShowInExpand is false, so only the full
        /// design grid lists it.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Format SQL", "FormatSql", IsEditable = true, ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string formatSql;

        /// <summary>
        /// HasConverter is set. In the guided data view descriptor, the matching Group member gets
        /// a non-exclusive list, so both existing and new group names are accepted.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Group", "Group", HasConverter = true, EditInExpand = QuanoLix.ExpandEditModes.All, Description = @"Create a new object view group by entering a name in the field. The new object view group will be created and the selected object view will be automatically located below the new group. Or select an existing object view group in the selector. The selected object view will be automatically located below the existing group.")]
        public string group;

        [QuanoLix.AlfaDMemberAttribute("Description", "Comment", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = QuanoLix.ExpandEditModes.All, Description = @"Enter text in order to provide information about the object view.")]
        public string comment;

        /// <summary>
        /// Placed in the "Expert" group and read-only in the expanded view.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Can Be Configured", "IsCustomizable", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Group = "Expert")]
        public bool bCustomizable;  // can user use this view

        [QuanoLix.AlfaDMemberAttribute("XML Definition", "XmlDef", ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string xmlDef;

        /// <summary>
        /// These three collections are not directly editable (IsEditable = false) and are changed
        /// only through the collection editor. For "Entries", GuidedDataViewDefDescriptor shows the
        /// round trip through its GetObjectsForCollectionEditor and SetObjectsFromCollectionEditor
        /// overrides.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Buttons", "ButtonNames", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, EditInExpand = QuanoLix.ExpandEditModes.All, Description = "Defines an ordered list of buttons.")]
        public AlfaButtonArray btnNames;

        [QuanoLix.AlfaDMemberAttribute("Workspace Sequence", "Entries", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, EditInExpand = QuanoLix.ExpandEditModes.All, Description = "Define the sequence of the workspaces that have been configured for the object view.")]
        public AlfaViewEntryArray entries;

        [QuanoLix.AlfaDMemberAttribute("Object Cockpits", "Cockpits", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, EditInExpand = QuanoLix.ExpandEditModes.All, Description = "Define the sequence of cockpits for the object view.")]
        public AlfaObjectCockpitDefArray cockpits;

        [QuanoLix.AlfaDMemberAttribute("Edit View", "EditView", HasConverter = true, ShowInExpand = false)]
        public string editView;

        [QuanoLix.AlfaDMemberAttribute("Show View", "ShowView", HasConverter = true)]
        public string showView;

        [QuanoLix.AlfaDMemberAttribute("Object Profile", "Profile", HasConverter = true, ShowInExpand = true, IsEditable = true, EditInExpand = QuanoLix.ExpandEditModes.ReadOnly)]
        public string profile; 

        /// <summary>
        /// This member and the next three share the "Custom Help" group. Only this one is fully
        /// editable in the expanded view, and the other three are read-only there.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Standard Context-Sensitive Help Index", "HelpIndex", EditInExpand = QuanoLix.ExpandEditModes.All, Description = @"Enter the name of the customized online Help for the object view that you have configured. The Help file is stored externally. Specify the location of the external help file with the following syntax:  CUSTOM_HELP:<URL> For example: CUSTOM_HELP:http://helphost/report1.html The external help file will be displayed for the configured report/object profile when the user clicks the context-sensitive Help link in the standard Briritor Help menu.", Group = "Custom Help")]
        public string helpIndex;

        [QuanoLix.AlfaDMemberAttribute("Custom Context-Sensitive Help URL", "CustomHelpIndex", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = "Enter the name of the customized online Help for the object view that you have configured. The Help file is stored externally. Specify the location of the external help file detailing the URL (for example: http://helphost/report1.html). The external help file will be displayed for the configured report/object profile when the user clicks the context-sensitive Custom Help link in the standard Briritor Help menu.", Group = "Custom Help")]
        public string customHelpIndex;

        [QuanoLix.AlfaDMemberAttribute("Standard Context-Sensitive Help Visible", "StandardHelpVisible", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = @"Select False if the link to the standard online help should not be available and should not be displayed in the Help selector.", Group = "Custom Help")]
        public bool standardHelpVisible;

        [QuanoLix.AlfaDMemberAttribute("Automated Assistant URL", "AutomatedHelpIndex", ShowInExpand = true, EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = @"Enter an external URL to configure the automated online Help for the object. For example http://urlname/main.html.", Group = "Custom Help")]
        public string automatedHelpIndex;

        [QuanoLix.AlfaDMemberAttribute("Can Create Bookmark", "CanCreateBookmark", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = @"Select True if bookmarks can be created for the object view. Select False if bookmarks cannot be created for the object view.")]
        public bool bBookmark;

        [QuanoLix.AlfaDMemberAttribute("Can Create Express View", "CanCreateExpressView", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly)]
        public bool bExpressView;

        [QuanoLix.AlfaDMemberAttribute("Automatically Hide Content Page Tabs", "AutoHideContentPageTabs", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = "Select True if the content page tabs needs to be hidden when there is only one page.")]
        public bool bAutoHideContentPageTabs;

        [QuanoLix.AlfaDMemberAttribute("Base Object Query", "BaseObjectQuery", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = @"Define a SQL query to return an object from a related class table. Example: SELECT REFSTR FROM PERSON p WHERE p.REFSTR = @CURRENT_USER")]
        public string baseObjectQuery;

        [QuanoLix.AlfaDMemberAttribute("Enable Class Operations", "EnableClassOperations", EditInExpand = QuanoLix.ExpandEditModes.All, Description = "")]
        public bool bEnableClassOperations;

        /// <summary>
        /// The empty body is intended, because the attribute supplies the event name and the
        /// handler class for the designer.
        /// </summary>
        [QuanoLix.AlfaDMethodAttribute("ObjectViewHandler", "OnGetBaseReference", "Methods", Description = @"Event fired to get base reference for object view.")]
        public void OnGetBaseReference()
        {
        }

        /// <summary>
        /// The method name OnEnter differs from the event key "OnEnterObjectView" given in the
        /// attribute.
        /// </summary>
        [QuanoLix.AlfaDMethodAttribute("ObjectViewHandler", "OnEnterObjectView", "Methods", Description = @"Event fired after object view is created.")]
        public void OnEnter()
        {
        }

        [QuanoLix.AlfaDMemberAttribute("Visibility", "Visibility", Description = @"Select one of the predefined types.")]
        public Visibility visibility;

        /// <summary>
        /// Despite the b prefix, this is a string, mapped through a converter to the member
        /// PreventInplaceEditing_DesignTime.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Prevent Inline Editing in Object Views", "PreventInplaceEditing_DesignTime", HasConverter = true, Description = @"Defines wether object views can be edited inline.")]
        public string bPreventInplaceEditing;

        /// <summary>
        /// DesignTemplate names another template type in "Type,Assembly" form, so this int member
        /// is edited with that template's own layout.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This information should not be edited.")]
        public int techInfo;

        [QuanoLix.AlfaDMemberAttribute("Accessibility", "Accessibility", Description = @"Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        /// <summary>
        /// Hidden in the expanded view and only shown in the full grid.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;   // has a cached definition been stored    

        /// <summary>
        /// With mode ReadOnly, this member is not edited in the expanded view at all.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Web Layout", "UserDefinedLayout", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = QuanoLix.ExpandEditModes.ReadOnly)]
        public string userDefinedLayout;
    }
}
