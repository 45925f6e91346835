/*
 * Declares three design templates, each marked AlfaClass("AlfaDesignTemplate"): one for an object
 * profile, one for a property group within it and one for a single property entry. Their public
 * fields carry no logic. Each AlfaDMember attribute gives a member's caption, the member name that
 * descriptors test, its editor and its help text. ObjectProfileTemplate and ProfileGroupTemplate
 * both expose an Entries member of type AlfaViewEntryArray whose order is set in the collection
 * editor. ProfilePropertyTemplate describes what one such entry shows: a class property or a query
 * result, its formatting and its display flags.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class ObjectProfileTemplate
    {
        /// <summary>
        /// ShowInExpand is false here, as on the XML and Separate Row members of the other
        /// templates, and no Description is given.
        /// </summary>
        [AlfaDMember("Max. Chars","MaxChars", ShowInExpand = false)]
        public int maxChars;
        
        [AlfaDMember("XML Definition","Xml", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "For Briritor only. This information should not be edited.")]
        public string xml;
        
        /// <summary>
        /// The int type is only a slot: the nested ZendeLin.TorlafenViewEntryTemplate supplies the
        /// expandable sub-properties, so the type name string must match that class and assembly.
        /// </summary>
        [AlfaDMember("Local Settings","ViewEntry", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.AlfaViewEntryTemplate,ZendeLin", Description = "Contains information about the implementation of the object view. Click the + symbol to define a caption for the Attributes section of the object view.")]
        public int viewEntry;

        /// <summary>
        /// IsEditable is false while a CollectionEditor is attached, the same pairing used for
        /// Stereotypes and Branches. For those, the descriptors supply and take back the list
        /// through GetObjectsForCollectionEditor and SetObjectsFromCollectionEditor.
        /// </summary>
        [AlfaDMember("Attribute Sequence","Entries", IsEditable = false, EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Define the sequence of the properties that have been configured for the Attributes section of the object view.")]
        public AlfaViewEntryArray entries;
    }
    /// <summary>
    /// Template for a property group of the profile; like ObjectProfileTemplate it keeps an ordered
    /// Entries list, and it adds an icon and a preview flag.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class ProfileGroupTemplate
    {
        [AlfaDMember("Caption","Caption",
            EditInExpand = ExpandEditModes.ReadOnly ,Description = "Enter a name for the property group.")]
        public string caption;

        /// <summary>
        /// IsEditable is false and HasPicture is true, so the value is picked with the drop-down
        /// icon selector rather than typed; the description names a 22x22 icon size.
        /// </summary>
        [AlfaDMember("Icon", "Picture", ShowInExpand = false,
            IsEditable = false, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
            Description = "Defines the name of the icon (22x22).")]
        public string picture;

        /// <summary>
        /// The caption shown differs from the member name, so code that looks for this member must
        /// test "ShowInPreview".
        /// </summary>
        [AlfaDMember("Show in Foreign Mandates","ShowInPreview",
            EditInExpand = ExpandEditModes.All, Description = "Set to True if the property group should be displayed in the preview pane for an object in the object class. Set to False if the property group should not be displayed in the preview pane.")]
        public bool bShowInPreview;

        [AlfaDMember("XML Definition","Xml", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, ShowInExpand = false, 
            Description = "Displays the XML definition of the selected object.")]
        public string xml;

        /// <summary>
        /// Unlike the profile's Entries member, EditInExpand is ReadOnly here.
        /// </summary>
        [AlfaDMember("Attribute Sequence","Entries", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly ,DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Define the sequence of the properties that have been assigned to the property group.")]
        public AlfaViewEntryArray entries;
    }
    /// <summary>
    /// Template for one entry of an Entries list: either a class property chosen in Property or a
    /// Briritor query in Query, plus display and formatting options.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class ProfilePropertyTemplate
    {
        [AlfaDMember("Caption","Caption",
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a caption for a custom property. This is the default caption that will be displayed in the solution interface. If no caption is defined, the caption defined for the custom property will be displayed. This attribute can only be edited for a custom property.")]
        public string caption;

        [AlfaDMember("Icon", "Picture", ShowInExpand = false,
            IsEditable = false, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
            Description = "Defines the name of the icon (22x22).")]
        public string picture;

        [AlfaDMember("Show in Foreign Mandates","ShowInPreview", 
            EditInExpand = ExpandEditModes.All, Description = "Select True if the property should be displayed in the preview pane when an object is selected in a view. Select False if the property should not be displayed in the preview pane.")]
        public bool bShowInPreview;

        /// <summary>
        /// HasConverter is set, as on the decision tree members for which a descriptor supplies a
        /// value list. Per its description, this member is the alternative to Query.
        /// </summary>
        [AlfaDMember("Property","PropName", HasConverter = true,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Select the standard or custom property configured for the associated object class that you want to display in the Attributes section. This field should only be defined if the Query attribute is left blank.")]
        public string property;    

        [AlfaDMember("Enable Data Translation","TranslateMM",
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Specifies whether the caption should be available in the vocabulary for translation.")]
        public bool bTranslateMM;

        [AlfaDMember("Navigate", "Navigate",
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Allow navigation if the value is the reference to the other object.")]
        public bool bNavigate;

        /// <summary>
        /// Used together with Sort Properties on the objects returned by the query entered in
        /// Query.
        /// </summary>
        [AlfaDMember("Show Properties","ShowProps", 
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter the properties of the objects found by the Briritor query defined in the Query attribute that should be displayed in the Attributes section.")]
        public string showProps;

        [AlfaDMember("Sort Properties","SortProps",
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter the sort order of the properties specified in the Show Properties attribute.")]
        public string sortProps;

        /// <summary>
        /// The query is an Briritor query for a value that is not a standard or custom property of
        /// the class.
        /// </summary>
        [AlfaDMember("Query","Sql", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter an Briritor query to find a property to display in the Attributes section that is not a standard or custom property configured for the associated object class.")]
        public string sql;
        
        /// <summary>
        /// The type is the nested SqlTypes enum of ProfilePropertyDef; its Description is empty, as
        /// for Mark as Mandatory and Rich Text.
        /// </summary>
        [AlfaDMember("SQL Type","SqlType", 
            EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public ProfilePropertyDef.SqlTypes sqlType;

        /// <summary>
        /// The field is named formatStr but binds to member "FormatString".
        /// </summary>
        [AlfaDMember("Format String","FormatString", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, 
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a comma-separated list of the attributes that should be displayed for the property.")]
        public string formatStr;

        /// <summary>
        /// No EditInExpand setting is given, and ShowInExpand is false.
        /// </summary>
        [AlfaDMember("As Separate Row","SeparateRow", ShowInExpand = false, Description = "Enter True if the property should be displayed on a separate row in the preview pane. Enter False if the property should be displayed in its default position in the preview pane.")]
        public bool bSeparateRow;

       [AlfaDMember("Mark as Mandatory", "Mandatory",
            EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bMandatory;

        [AlfaDMember("Rich Text", "UseRichText", EditInExpand = ExpandEditModes.ReadOnly,
            Description = "")]
        public bool UseRichText;

        /// <summary>
        /// Binds to member "Xml", like the XML members of the other two templates, with
        /// ShowInExpand false.
        /// </summary>
        [AlfaDMember("XML Definition","Xml", ShowInExpand = false,
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Edit the XML.")]
        public string xml;
    }
}
