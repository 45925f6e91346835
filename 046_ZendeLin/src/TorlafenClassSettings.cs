/*
 * Defines a design-time template for a class setting. It is one class with no methods, and each
 * public field is a setting described by its AlfaDMember attribute. The named arguments on each
 * attribute set how the setting is edited: IsReadOnly, IsEditable and EditInExpand control
 * editing, and ShowInExpand controls whether it shows in the expanded view. Group places it in a
 * section, DesignEditorType and DesignTemplate pick its editor, and HasConverter marks a
 * converter-backed value. View-related fields share the "Views" group, and the supplementary
 * reports field alone sits under "Custom Chart Views".
 */
using System;
using AlfaCore;
using QuanoLix;
using MibeNor;
using System.Drawing;
using System.ComponentModel;


namespace ZendeLin
{
    /// <summary>
    /// Design-time template for a class setting: every public field is surfaced through a
    /// TorlafenDMember attribute. The first argument is the caption shown to the administrator and
    /// the second is the stored member name. The code reads these by those names, so renaming a
    /// field alone leaves the stored name unchanged.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaClassSettingsTemplate
    {
        #region Design Variables

        /// <summary>
        /// The stored member name is the string "IsExlcuded" exactly as written, so anything
        /// reading this setting by name has to match that spelling rather than the field name.
        /// </summary>
        [AlfaDMember("Excluded", "IsExlcuded", EditInExpand = ExpandEditModes.All)]
        public bool bExcluded;

                /// <summary>
                /// ShowInExpand = false keeps the XML definition out of the expanded view, and
                /// DesignEditorType None gives it no property-grid editor, so it is not edited
                /// through either surface.
                /// </summary>
                [AlfaDMember("XML Design Definition", "XmlDesignDef", ShowInExpand = false,
                    DesignEditorType = AlfaPropGridEditorTypes.None)]
        public string xmlDesignDef;

        /// <summary>
        /// Read-only because it records which object class the setting is attached to, not a choice
        /// made by the administrator.
        /// </summary>
        [AlfaDMember("Class Name", "ClassName", IsReadOnly = true,
             Description = "Displays the name of the object class that the class setting is defined for.")]
        public string className;

        /// <summary>
        /// Read-only for the same reason as className: it identifies the stereotype the setting
        /// applies to.
        /// </summary>
        [AlfaDMember("Object Stereotype", "Stereotype", IsReadOnly = true,
            Description = "Displays the object class stereotype that this class setting is for.")]
        public string stereotype;

        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.All,
        Description = "Enter a name for the class setting.")]
        public string name;

        [AlfaDMember("Default", "IsDefault", EditInExpand = ExpandEditModes.All,
            Description = "Select True if these class settings are the default class settings for the selected object class. Select False if these class settings are not the default class settings for the selected object class. If no value is defined, the class setting template [ObjectClass]_Standard* provided by Briritor BD GmbH is the default.")]
        public bool bDefault;

        /// <summary>
        /// Unlike the other chooser-edited lists below, which are plain strings, this one is held
        /// as a TorlafenStrArray.
        /// </summary>
        [AlfaDMember("Excluded Properties", "ExcludedProperties", EditInExpand = ExpandEditModes.All,
            Description = "Select the custom and protected properties that should not be displayed in editors or page view for users accessing the solution with the relevant view scheme."
           , DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray)]
        public AlfaStrArray exclProps;

        /// <summary>
        /// Held as a string rather than a bool, so it can be left undefined (null) as a third state
        /// besides True and False; the description gives False as the effective value in that case.
        /// </summary>
        [AlfaDMember("Consider in New Objects", "ConsiderInNewObjects", EditInExpand = ExpandEditModes.All,
            Description = "Select True if objects of this object class should be displayed in the New and Changed Objects functionality. Select False if objects should not be displayed. If no value is defined, the default value False will apply and no objects will be displayed for the object class.")]
        public string bConsiderInNewObjects;

        /// <summary>
        /// A string for the same reason as bConsiderInNewObjects: undefined is a valid state, and
        /// it is treated as False.
        /// </summary>
        [AlfaDMember("Consider in Recent Objects", "ConsiderInRecentObjects", EditInExpand = ExpandEditModes.All,
            Description = "Select True if objects of this object class should be displayed in the Recently Used Objects functionality. Select False if objects should not be displayed. If no value is defined, the default value False will apply and no objects will be displayed for the object class.")]
        public string bConsiderInRecentObjects;

        /// <summary>
        /// EditInExpand ReadOnly shows the value in the expanded view but does not allow changing
        /// it there.
        /// </summary>
        [AlfaDMember("Searchable", "Searchable", EditInExpand = ExpandEditModes.ReadOnly,
            Description = "Set to True if this object class should be searchable in the Simple Search, Browse, and Ad-Hoc Reporting functionalities. Set to False if this object class should not be searchable in the Search functionalities.")]
        public bool bSearchable;

        /// <summary>
        /// Marked editable and converter-backed, so the grid offers values through a converter
        /// rather than as free text alone.
        /// </summary>
        [AlfaDMember("Edit View", "EditView", IsEditable = true, HasConverter = true, Group = "Views",
            EditInExpand = ExpandEditModes.All)]
        public string editView;

        /// <summary>
        /// Edited with the object-reference editor, because the value refers to a view, custom
        /// report or business function rather than being plain text.
        /// </summary>
        [AlfaDMember("View for Missing Object Button", "NewObjectButtonView",
            EditInExpand = ExpandEditModes.All,
            DesignEditorType = AlfaPropGridEditorTypes.AlfaObjRefEdit,
            Group = "Views", Description = "Define standard view, custom report or business function upon invoking the 'Add Missing [Class.Caption]' button in the associated selector for the view displayed.")]
        public string newObjectButtonView;

        /// <summary>
        /// Depends on editorType: per its description, a wizard takes effect only when the Default
        /// Editor Type is Wizard, and only one wizard may be chosen.
        /// </summary>
        [AlfaDMember("Wizard", "Wizard", IsEditable = true, HasConverter = true,
            Group = "Views", EditInExpand = ExpandEditModes.All,
            Description = "Select the wizard to implement for the class setting definition. Only one wizard may be selected per class setting. The Default Editor Type field must be set to Wizard if a wizard is to be implemented.")]
        public string wizard;

        [AlfaDMember("Suppress Object Profile", "SuppressProfile",
             Group = "Views", EditInExpand = ExpandEditModes.All,
            Description = "If set to True, the object profile will not be displayed for the object view.")]
        public bool bSuppressProfile;

        /// <summary>
        /// Takes precedence over graphicView: if both are set, the object view definition
        /// supersedes the graphic view.
        /// </summary>
        [AlfaDMember("Content View", "ObjectView", HasConverter = true,
            Group = "Views", EditInExpand = ExpandEditModes.All,
            Description = "Select the standard or custom object view to display for the class setting.")]
        public string objectView;
        
        /// <summary>
        /// For a graphic view to show, objectView must stay empty, because a defined object view
        /// overrides this value.
        /// </summary>
        [AlfaDMember("Graphic View", "GraphicView", HasConverter = true,
           Group = "Views", EditInExpand = ExpandEditModes.All,
            Description = "Select a graphic view to display in the Briritor interface instead of an object view. A user accessing the object profile with the relevant user profile will see only the graphic view defined. If you define a graphic view, the Object View attribute for the class setting must remain empty, otherwise the object view definition will supersede the graphic view definition. This attribute should only be used by Briritor BD GmbH.")]
        public string graphicView;

        /// <summary>
        /// The field is customView, but the stored name is "CustomEditor". It applies only when
        /// editorType is SimpleEditor; with no custom editor set, the standard editor is used.
        /// </summary>
        [AlfaDMember("Custom Editor", "CustomEditor", IsEditable = true, HasConverter = true,
            Group = "Views", EditInExpand = ExpandEditModes.All,
            Description = "Select an existing custom editor in order to apply these class settings to the selected custom editor.  The class settings determine the visibility of the custom properties defined in the custom editor. Only one custom editor may be selected per class setting. The Default Editor Type field must be set to SimpleEditor if a custom editor is to be implemented.")]
        public string customView;

        /// <summary>
        /// Selects which of wizard and customView applies: Wizard uses the wizard field, and Simple
        /// Editor uses customView or falls back to the standard editor.
        /// </summary>
        [AlfaDMember("Default Editor Type", "DefaultEditorType", IsEditable = true,
             Group = "Views", EditInExpand = ExpandEditModes.All, HasConverter = true,
          Description = "Select Simple Editor if an editor should be implemented for views in which an object of this object class can be created. You may specify a custom editor in the Custom Editor field. If no custom editor is specified, the standard Briritor editor will be implemented.  Select Wizard if a configured wizard should be implemented for views in which an object of this object class can be created. Specify which wizard to implement in the Wizard field.")]
        public DefaultEditorType editorType;

        /// <summary>
        /// An int whose value is edited through the separate EditorRenderingOptioinsTemplate design
        /// template, named in "type,assembly" form, rather than typed directly.
        /// </summary>
        [AlfaDMember("Editor Rendering Options", "EditorStyle",
            DesignTemplate = "ZendeLin.EditorRenderingOptioinsTemplate,ZendeLin",
            Group = "Views", Description = "Defines how editor is rendered.")]
        public int editorStyle;

        /// <summary>
        /// The stored name carries a "_DesignTime" suffix. The field is a string like the other
        /// b-prefixed string fields, so it can stay undefined as well as true or false.
        /// </summary>
        [AlfaDMember("Prevent Inline Editing in Object Views", "PreventInplaceEditing_DesignTime", HasConverter = true,
            Description = "Defines wether object views can be edited inline.")]
        public string bPreventInplaceEditing;

        /// <summary>
        /// Editable and converter-backed, with an empty description, so the grid shows no help text
        /// for it.
        /// </summary>
        [AlfaDMember("Selector Definition", "Selector", EditInExpand = ExpandEditModes.All,
        IsEditable=true, HasConverter=true, Description="")]
        public string selector;
        
        /// <summary>
        /// Stored as a plain string but edited with the AlfaStrArray editor, unlike exclProps,
        /// which is typed as AlfaStrArray.
        /// </summary>
        [AlfaDMember("Image Properties", "ImageProperties",  EditInExpand = ExpandEditModes.All,
            DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "")]
        public string imageProps;

        /// <summary>
        /// Order is significant here: the listed properties are applied in sequence when sorting
        /// search results for the class.
        /// </summary>
        [AlfaDMember("Sort Properties", "SortProperties",  EditInExpand = ExpandEditModes.All,
        DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
            Description = "Define and sequence the properties that should be used to sort the objects in this object class when found via search functionalities.")]
        public string sortProps;

        /// <summary>
        /// A string edited as a list through the AlfaStrArray editor, like imageProps and
        /// sortProps.
        /// </summary>
        [AlfaDMember("Search Properties", "SearchProperties", EditInExpand = ExpandEditModes.All,
        DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "")]
        public string searchProperty;

        /// <summary>
        /// Converter-backed, so the grid offers a choice from converted values for the single
        /// property used for mapping.
        /// </summary>
        [AlfaDMember("Mapping Property", "MappingProperty", EditInExpand = ExpandEditModes.All,
        HasConverter=true, Description = "")]
        public string mappingProperty;

        /// <summary>
        /// Converter-backed like mappingProperty, with no description text.
        /// </summary>
        [AlfaDMember("Visualization Item", "VisualizationItem", EditInExpand = ExpandEditModes.All,
        HasConverter = true, Description = "")]
        public string visualizationItem;

        /// <summary>
        /// A list held as a string; per its description, it feeds a popup preview in the mobile
        /// client only.
        /// </summary>
        [AlfaDMember("Preview Properties", "PreviewProperties", EditInExpand=ExpandEditModes.All,
        DesignEditorType=AlfaPropGridEditorTypes.AlfaStrArray,
         Description = "Defines a list of properties used to build a popup preview for the item (Mobile Portfolio Manager only)")]
        public  string previewProps;

        /// <summary>
        /// Uses the icon selector editor, and the chosen value is kept as a string.
        /// </summary>
        [AlfaDMember("Icon", "Picture", EditInExpand = ExpandEditModes.All,
            DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
         Description = "Select an icon to replace the default icon in explorers.")]
        public string icon;

        /// <summary>
        /// Used as a fallback only: treemap and layered diagram reports use this color when they
        /// define none of their own.
        /// </summary>
        [AlfaDMember("Background Color", "BackColor", EditInExpand = ExpandEditModes.All,
        IsEditable=true, Description = "Define the background color to display in treemap reports and layered diagram reports if no color has been explicitly defined for the reports.")]
        public Color bgColor;

        /// <summary>
        /// The foreground counterpart of bgColor, with the same fallback rule for treemap and
        /// layered diagram reports.
        /// </summary>
        [AlfaDMember("Foreground Color", "ForeColor",EditInExpand = ExpandEditModes.All,
        IsEditable=true, Description = "Define the foreground color to display in treemap reports and layered diagram reports if no color has been explicitly defined for the reports.")]
        public Color fgColor;

        /// <summary>
        /// This value is edited through the IxviDexInfoTemplate design template, resolved by
        /// the "type,assembly" name. Per its description, administrators should not edit it.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.All,
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description="For Briritor only. This attribute should not be edited.")]
        public int techInfo;

        /// <summary>
        /// Has no EditInExpand or Group, unlike most settings here, so only the defaults of
        /// AlfaDMember apply to it.
        /// </summary>
        [AlfaDMember("Accessibility", "Accessibility", 
            Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;
        
        /// <summary>
        /// Configured like accessibility, with only a caption, a stored name and a description.
        /// </summary>
        [AlfaDMember("Visibility", "Visibility",
            Description = "Select one of the predefined types.")]
        public Visibility visibility;
        
        /// <summary>
        /// Editable in the expanded view, but DesignEditorType None gives it no property-grid
        /// editor.
        /// </summary>
        [AlfaDMember("Format String", "FormatString", IsEditable = true, EditInExpand = ExpandEditModes.All,
            DesignEditorType = AlfaPropGridEditorTypes.None)]
        public string formatStr;

        /// <summary>
        /// Hidden from the expanded view like xmlDesignDef, with no other editing options set.
        /// </summary>
        [AlfaDMember("Cached Definition", "CachedDef",
             ShowInExpand = false)]
        public bool bCachedDef;

        /// <summary>
        /// One of three independent permission flags; allowing writes through the REST API does not
        /// turn on reads.
        /// </summary>
        [AlfaDMember("Allow Write via Rest API", "AllowWriteByRestApi", EditInExpand = ExpandEditModes.All)]
        public bool bAllowWriteByRestApi;

        /// <summary>
        /// Controls REST API reads separately from bAllowWriteByRestApi.
        /// </summary>
        [AlfaDMember("Allow Read via Rest API", "AllowReadByRestApi", EditInExpand = ExpandEditModes.All)]
        public bool bAllowReadByRestApi;

        /// <summary>
        /// Separate from both REST API flags; it gates updates that come from the external
        /// reference data service.
        /// </summary>
        [AlfaDMember("Allow Update from External Reference Data Service", "AllowUpdateByExtRefData", EditInExpand = ExpandEditModes.All)]
        public bool bAllowUpdateByExtRefData;

        /// <summary>
        /// The only field in the "Custom Chart Views" group. IsEditable is false, yet it is a
        /// string edited through the AlfaStrArray editor.
        /// </summary>
        [AlfaDMember("Supplementary reports", "SupplementaryReports",
           Group = "Custom Chart Views", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
           Description="Reports used in chart view tabs.")]
        public string items;

        /// <summary>
        /// This is read-only in the expanded view, and is held as a TorlafenStrArray rather than a
        /// string.
        /// </summary>
        [AlfaDMember("Preview Property Group", "PreviewPropertyGroup", EditInExpand = ExpandEditModes.ReadOnly,
           DesignEditorType = AlfaPropGridEditorTypes.PropGroupSelector,
           Description = "")]
        public AlfaStrArray previewPropertyGroup;

        /// <summary>
        /// In the Views group; the converter supplies the class's workflows that can start creating
        /// a new object.
        /// </summary>
        [AlfaDMember("New Object Workflow", "Workflow", HasConverter = true, Group = "Views",
         EditInExpand = ExpandEditModes.All, Description = "Select the workflows for this class that can be started to create a new object. .")]
        public string workflow;

        /// <summary>
        /// Chooses the guided data view used for guided editing; hideEditButtonInGDVConfig below
        /// acts on content areas based on it.
        /// </summary>
        [AlfaDMember("Guided Data View", "GuidedDataView", HasConverter = true, Group = "Views",
        EditInExpand = ExpandEditModes.All, Description = "Select the guided data view for this class that can be used for guided editing.")]
        public string gdv;

        /// <summary>
        /// Unlike the other fields, the field name matches its stored name exactly, so renaming the
        /// field would separate them.
        /// </summary>
        [AlfaDMember("Hide Edit Button In GDV Config", "HideEditButtonInGDVConfig", Group = "Views",
        EditInExpand = ExpandEditModes.All, Description = "Hide the edit button automatically on Content Areas based on GDV.")]

        public bool HideEditButtonInGDVConfig;

        /// <summary>
        /// A bool in the Views group with an empty description, editable in the expanded view.
        /// </summary>
        [AlfaDMember("Default Object Navigation View", "DefaultObjectNavigationViewType",  Group = "Views",
        EditInExpand = ExpandEditModes.All, Description = "")]
        public bool DefaultObjectNavigationViewType;

        /// <summary>
        /// ShowInExpand is set to true explicitly, but EditInExpand ReadOnly keeps the value
        /// display-only there.
        /// </summary>
        [AlfaDMember("Enable for Data Capture Templates", "EnableForDataCaptureTemplate", ShowInExpand =true,
       EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bEnableForDataCaptureTemplate;

        #endregion
    }
 
}
