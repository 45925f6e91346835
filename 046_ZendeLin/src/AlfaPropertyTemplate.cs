/*
 * Describes how each member of a property definition appears in the design grid and in Expand. Its
 * fields carry only attributes: label, bound member name, editor kind, group, read-only, edit and
 * converter flags, and a description. Two members pull in nested templates named by
 * assembly-qualified type strings, and one uses a custom editor window named the same way. Two
 * empty methods carry method attributes that list the handler names "OnGetValue" and "OnPutValue"
 * under "Methods".
 */
using QuanoLix;
using System;

namespace ZendeLin
{
    /// <summary>
    /// Members refer to their nested templates by "Namespace.Type,Assembly" strings, so renaming or
    /// moving those types must be matched in the strings below.
    /// </summary>
    [AlfaCore.AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaPropertyTemplate
    {
        /// <summary>
        /// The naming limits in the description (64 characters, no leading space, no listed
        /// symbols) are text shown to users.
        /// </summary>
        [AlfaDMemberAttribute("Name", "Name", EditInExpand = ExpandEditModes.All, Description = "Specifies a unique name for the property used in the solution configuration. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name;

        /// <summary>
        /// CharCasing = Upper sets upper-case entry for the technical name, and the row is editable
        /// both in the grid and in Expand.
        /// </summary>
        [AlfaDMemberAttribute("Tech Name", "TechName", IsReadOnly = false, EditInExpand = ExpandEditModes.All, CharCasing=AlfaCharacterCasing.Upper, Description = "Specifies the technical name for the property that is used in the database table.")]
        public string techName;

        /// <summary>
        /// This is the read-only counterpart of techName, shown as the value used when no technical
        /// name is given.
        /// </summary>
        [AlfaDMemberAttribute("Tech Name Default", "TechNameDefault", IsReadOnly = true, Description = "Specifies the default technical name for the property if no technical name is explicitly defined.")]
        public string defaultTechName;

        /// <summary>
        /// Binds the "PartialTechName_DesignTime" member rather than a plain name, routes values
        /// through a converter and uses upper-case entry like techName.
        /// </summary>
        [AlfaDMemberAttribute("Partial Tech Name", "PartialTechName_DesignTime", IsReadOnly = false, EditInExpand = ExpandEditModes.All, HasConverter = true, CharCasing = AlfaCharacterCasing.Upper, Description = "Specifies the technical name for the property that is used as a last part of the database view name.")]
        public string partialTechName;

        [AlfaDMemberAttribute("Caption", "Caption", EditInExpand = ExpandEditModes.All, Description = "Enter a name for the property. This is the default caption that is displayed in the solution interface. If no caption is defined, the value defined for the Name attribute is used. This attribute can only be edited for a custom property.")]
        public string caption;

        /// <summary>
        /// Read-only, and its description tells users not to edit it.
        /// </summary>
        [AlfaDMemberAttribute("GUID", "Guid", IsReadOnly = true, Description = "For Briritor only. This attribute should not be edited.")]
        public string guid;

        [AlfaDMemberAttribute("Alias", "Alias", EditInExpand = ExpandEditModes.ReadOnly)]
        public string alias;

        [AlfaDMemberAttribute("Comments", "Comment", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Provides information about the property.")]
        public string comment;


        /// <summary>
        /// Grouped with the validator under "Validator Definition" and read-only in Expand. Its
        /// description is empty, so no help text appears.
        /// </summary>
        [AlfaDMemberAttribute("Validator Message", "ValidatorMessage", EditInExpand = ExpandEditModes.ReadOnly, Group = "Validator Definition", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "")]
        public string validatorMessage;


        [AlfaDMemberAttribute("Hint", "Hint", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specifies the tooltip displayed for the property in the Attributes section of object views. A maximum of 600 characters is allowed. Not valid for property type ReferenceArray.")]
        public string hint;


        /// <summary>
        /// Three members share the label "Property Type" but bind "Type", "CustomValueType" and
        /// "CustomValueTypeCalculatedClassProperty". Only "Type" is hidden in Expand, so the label
        /// does not show which member a row edits.
        /// </summary>
        [AlfaDMemberAttribute("Property Type", "Type", ShowInExpand = false, Description = "Specifies the property type. This attribute should not be changed if values have already been defined for the property in the solution interface and saved to the database.")]
        public AlfaValueType type;

        [AlfaDMemberAttribute("Property Type", "CustomValueType", EditInExpand = ExpandEditModes.All, Description = "Specifies the property type. This attribute should not be changed if values have already been defined for the property in the solution interface and saved to the database.")]
        public AlfaCustomValueType customValType;

        [AlfaDMemberAttribute("Property Type", "CustomValueTypeCalculatedClassProperty", EditInExpand = ExpandEditModes.All, Description = "Specifies the property type. This attribute should not be changed if values have already been defined for the property in the solution interface and saved to the database.")]
        public AlfaCustomValueTypeCalculatedClassProperty customValTypeCalculatedClassProperty;

        /// <summary>
        /// Picks reference target classes through a check-list dialog, stored as a string array and
        /// shown through a converter.
        /// </summary>
        [AlfaDMemberAttribute("Type Info", "TypeInfo", HasConverter = true, EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg, Description = "Select the object classes that the reference should be made to.")]
        public AlfaStrArray typeInfo;

        /// <summary>
        /// A converter backs the back-reference choice. The description says to leave it blank when
        /// neither class should be queried through the relationship.
        /// </summary>
        [AlfaDMemberAttribute("Back Reference", "BackReference", HasConverter = true, EditInExpand = ExpandEditModes.All, Description = "Specifies the property of the object class that is back-referenced in the query. Leave blank if both object classes in the relationship should not be queried.")]
        public string backReference;

        [AlfaDMemberAttribute("Shadow Reference", "IsShadow", EditInExpand = ExpandEditModes.All, Description = "")]
        public bool bShadow;

        [AlfaDMemberAttribute("Precision", "Precision", EditInExpand = ExpandEditModes.All, Description = "Specifies the number of decimal places allowed after a comma/period for a property of type Real.")]
        public int precision;

        [AlfaDMemberAttribute("Mandatory", "Mandatory", ShowInExpand = false, Description = "Specifies whether the property is mandatory. No enforcement mechanism is implemented if the property is undefined unless the property is included in a class key definition.")]
        public bool bMandatory;

        /// <summary>
        /// The 1 to 1999 range in the description is text for users. The attribute sets no bounds
        /// itself.
        /// </summary>
        [AlfaDMemberAttribute("Size", "Size", EditInExpand = ExpandEditModes.All, Description = "Specifies a number between 1-1999 to set the maximum number of characters in the string. Strings with more than 600 characters might exceed the size restrictions of the database server that hosts the Briritor database. It is recommended to use properties of type Text whenever more than 600 characters are to be stored.")]
        public int size;


        [AlfaDMemberAttribute("Accessibility", "Accessibility", Description = "Specifies to what extent the property can be modified.")]
        public AlfaAccessibility accessibility;

        [AlfaDMemberAttribute("Visibility", "Visibility", Description = "Specifies whether the property is visible in Briritor Expand.")]
        public Visibility visibility;

        /// <summary>
        /// The only row here shown in Expand yet read-only there without a description.
        /// </summary>
        [AlfaDMemberAttribute("Automatically Managed", "AutomaticallyManaged", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bAutoManaged;



        /// <summary>
        /// Combines IsEditable = true with EditInExpand = ReadOnly, so these flags are set
        /// independently. The row is editable in the grid but read-only in Expand.
        /// </summary>
        [AlfaDMemberAttribute("Selector Definition", "Selector", EditInExpand = ExpandEditModes.ReadOnly, Group = "Selector Configuration", IsEditable = true, HasConverter = true, Description = "Define the selector for users to specify the target object. The Selector Definition attribute defined on the property in class settings will override this attribute. If no selector is defined for the property, the selector specified for the target object class is used.")]
        public string selector;

        /// <summary>
        /// Shares the "Selector Configuration" group with the selector definition. The description
        /// says class-level settings override it.
        /// </summary>
        [AlfaDMemberAttribute("Hide Selector", "HideSelector", EditInExpand = ExpandEditModes.ReadOnly, Group = "Selector Configuration", Description = "If set to True, the selector will be hidden and the Advanced Search functionality will be  deactivated. The Hide Selector attribute defined on the property in class settings will override this attribute.")]
        public bool hideSelector;

        /// <summary>
        /// Uses the same check-list dialog as typeInfo but sits in the "Value Range Definition"
        /// group and is read-only in Expand.
        /// </summary>
        [AlfaDMemberAttribute("Limit to Classes or Stereotypes", "SelectableClasses", EditInExpand = ExpandEditModes.ReadOnly, Group = "Value Range Definition", Description = "Limit permitted values to the given classes or stereotypes.", DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg)]
        public AlfaStrArray SelectableClasses;

        /// <summary>
        /// Sets IsEditable = false yet allows editing in Expand, the reverse of the selector row.
        /// Values come through a converter.
        /// </summary>
        [AlfaDMemberAttribute("Enumeration", "EnumInfo", Group = "Value Range Definition", EditInExpand = ExpandEditModes.All, IsEditable = false, HasConverter = true, Description = "Specifies the enumeration associated with the property.")]
        public string enumInfo;

        /// <summary>
        /// The native SQL range and the query-language range below sit side by side with their own
        /// editors (SQLEditor and AQLEditor). Both are editable in the grid and read-only in
        /// Expand.
        /// </summary>
        [AlfaDMemberAttribute("Range as Native SQL Query", "RangeAsNativeQuery", Group = "Value Range Definition", DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, IsEditable = true, ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines property values range as a native SQL query.")]
        public string rangeAsNativeQuery;

        [AlfaDMemberAttribute("Range as Briritor Query", "RangeAsBriritorQuery", Group = "Value Range Definition", DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, IsEditable = true, IsReadOnly = false, ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines property values range as an AQL query.")]
        public string rangeAsAQLQuery;


        [AlfaDMemberAttribute("Enable Depending Range Query", "EnableDependingRangeQuery", Group = "Value Range Definition", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enable Depending Range Query")]
        public string enableDependingRangeQuery;


        /// <summary>
        /// The label binds "DefaultValueString", the string form of the default, and edits it in a
        /// text editor. The description asks for an enumeration item when an enumeration is set.
        /// </summary>
        [AlfaDMemberAttribute("Default Value", "DefaultValueString", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specifies the default value for the property. A default value is highly recommended for properties of type Boolean. An enumeration item must be specified if the Enum attribute is defined.")]
        public AlfaCore.AlfaValue deafultValue;

        [AlfaDMemberAttribute("Integrity", "IsIntegrity", EditInExpand = ExpandEditModes.All)]
        public bool integrity;

        [AlfaDMemberAttribute("Reference Support", "HasRefSupport", EditInExpand = ExpandEditModes.All, Description = "Specifies whether the reference is represented by RELATIONS table entries (True) or if it is represented as a property of its own in the class table (False).")]
        public bool refSupport;

        /// <summary>
        /// These four flags (persistent, persistent in user context, static, visible) are hidden in
        /// Expand and carry no descriptions.
        /// </summary>
        [AlfaDMemberAttribute("Persistent", "IsPersistent", ShowInExpand = false)]
        public bool isPersistent;

        [AlfaDMemberAttribute("Persistent In User Context", "IsPersistentInUsrCntx", ShowInExpand = false)]
        public bool isPersistentInUsrCntx;

        [AlfaDMemberAttribute("Static", "IsStatic", ShowInExpand = false)]
        public bool isStatic;

        [AlfaDMemberAttribute("Visible", "IsVisible", ShowInExpand = false)]
        public bool isVisible;


        /// <summary>
        /// The three access levels in the description are No, Read and Write Access, shown through
        /// a converter.
        /// </summary>
        [AlfaDMemberAttribute("Access in User Interface", "AccessRight", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true, Description = "Specify whether the property should be hidden in data workbenches (No Access), be visible but not editable (Read Access), or be editable (Write Access)")]
        public PropAccessRight accessRight;

        /// <summary>
        /// The group is picked with an object-reference editor and stored as a string array.
        /// </summary>
        [AlfaDMemberAttribute("Property Group", "Group", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.AlfaObjRefEdit, Description = "Specify the property group which is intended to be shown on the property section of class-based content area.")]
        public QuanoLix.AlfaStrArray group;


        [AlfaDMemberAttribute("Validator", "Validator", EditInExpand = ExpandEditModes.ReadOnly, Group = "Validator Definition", Description = "Specifies a required format for input values as a regular expression according to Microsoft syntax conventions.")]
        public string validator;


        [AlfaDMemberAttribute("Encrypted", "IsEncrypted", ShowInExpand = true, EditInExpand = ExpandEditModes.All)]
        public bool isEncrypted;

        [AlfaDMemberAttribute("Disable Mass Update", "IsMassUpdateDisabled", ShowInExpand = true, EditInExpand = ExpandEditModes.All)]
        public bool disableMassUpdate;

        [AlfaDMemberAttribute("Enable for Data Capture Templates", "EnableForDataCaptureTemplates", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bEnableForDataCaptureTemplate;

        /// <summary>
        /// The nested template named in DesignTemplate supplies the rows shown for this member, so
        /// the string must track that type's namespace and assembly.
        /// </summary>
        [AlfaDMemberAttribute("Local Settings", "PropertyLocalSettings_DesignTime", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate="ZendeLin.AlfaPropertyLocalSettingsTemplate,ZendeLin", Description = "Contains information about the implementation.")]
        public int propLocalSettings;

        [AlfaDMemberAttribute("Help File", "HelpFile", ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specifies the HTML file for the context-sensitive help.")]
        public string helpFile;


        /// <summary>
        /// Following the description, a counter start of 1000 and an imported object id whose
        /// numeric part is 42 give the unique id 1042.
        /// </summary>
        [AlfaDMemberAttribute("Counter Start", "CounterStart", ShowInExpand = true, Description = "Specifies the integer used as the basis to create a unique ID for an object imported from another system. The ID is created as the sum of the specified integer and the numerical part of the object ID.")]
        public int counterStart;

        /// <summary>
        /// The tech info rows come from the nested template named in the DesignTemplate string, so
        /// that string must track the type's namespace and assembly.
        /// </summary>
        [AlfaDMemberAttribute("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains technical information about the implementation.")]
        public int techInfo;


        [AlfaDMemberAttribute("Enable Data Translation", "DataTranslation", ShowInExpand=true, EditInExpand = ExpandEditModes.All, Description = "Specifies whether the property data is available for translation.")]
        public AlfaCore.AlfaProperty.DataTranslatableOption dataTranslation;

        [AlfaDMemberAttribute("Translatable in Meta-Model Vocabulary", "TranslatableMM", ShowInExpand = true, EditInExpand = ExpandEditModes.All, Description = "Specifies whether the property is available in the vocabulary for translation.")]
        public bool translatableMM;

        [AlfaDMemberAttribute("Searchable", "Searchable", EditInExpand = ExpandEditModes.ReadOnly, Description = "Specifies whether the property can be used in the search functionalities.")]
        public bool searchable;

        /// <summary>
        /// Hidden in Expand and read-only there. The description limits it to String and Text
        /// properties.
        /// </summary>
        [AlfaDMemberAttribute("Has Full-Text Search Support", "HasFullTextSearchSupport", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false, Description = "For property types String and Text. Specifies whether the property will be used in the full-text search.")]
        public bool bHasMSSQLFullTextSearchSupport;

        [AlfaDMemberAttribute("Can Have Rich Text Content", "HasRichText", EditInExpand = ExpandEditModes.ReadOnly, Description = "For property type Text. Specifies if the property can have a formatted content.")]
        public bool IsRichText;

        /// <summary>
        /// DesignEditorType = Custom hands editing to the window type named in EditorWin, so that
        /// "Type, Assembly" string must resolve where the grid runs.
        /// </summary>
        [AlfaDMemberAttribute("Calculation SQL Query", "CalculationSQLQuery", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.Custom, EditorWin = "BellaTra.SqlTextEditorWithSqlValidation, BellaTra", IsEditable = true, Description = "SQL query for calculating the property value.")]
        public string CalculationSQLQuery;

        /// <summary>
        /// The body is empty. The method attribute places this entry under "Methods" with the
        /// arguments "ClassHandler" and "OnGetValue", and the description marks it as the read
        /// event.
        /// </summary>
        [AlfaDMethodAttribute("ClassHandler", "OnGetValue", "Methods", Description = "Event fired when value of property must be read.")]
        public void GetValue()
        {
        }


        /// <summary>
        /// This is the write counterpart of GetValue, with the handler name "OnPutValue" under the
        /// same "Methods" category.
        /// </summary>
        [AlfaDMethodAttribute("ClassHandler", "OnPutValue", "Methods", Description = "Event fired when value of property must be written.")]
        public void PutValue()
        {
        }
    }
}
