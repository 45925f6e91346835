/*
 * Declares a design-time template whose public fields and empty methods carry metadata attributes
 * and hold no behavior. Every field is tagged with an AlfaDMember attribute, which gives two
 * leading strings plus options such as a group, an editor type, a converter flag or an
 * expand-editing mode. Every method is tagged with AlfaDMethod under the same ViewHandler category
 * and Methods group. No member reads or writes another, and every method body is empty, so the
 * class has no shared state and needs no call order. The attribute arguments are the part a
 * maintainer actually changes.
 */
using System;
using System.Collections.Generic;

using AlfaCore;
using QuanoLix;

namespace ZendeLin
{
  /// <summary>
  /// The class declares no constructor and no field initializers. A new instance therefore leaves
  /// every string field null, every int field 0, zoomFactor 0.0, every bool false, and each field
  /// of the other declared types at that type's default, until something assigns them.
  /// </summary>
  [AlfaClass("AlfaDesignTemplate", true)]
  public class AlfaViewControlTemplate
  {
    /// <summary>
    /// Each AlfaDMember takes two leading strings, and the second one often differs from the C#
    /// field name: aText pairs with Caption, propName with PropertyName, bDefBtn with
    /// DefaultButton. A search by that second string will not find the field under its C# name, and
    /// renaming the field leaves the string unchanged.
    /// </summary>
    [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a technical name for the interface control. This name must be unique for the custom editor. The name may not contain spaces or special characters. A unique default name is automatically generated.")]
    public string name;
    [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter the caption to display in the custom editor for the selected interface control. The caption is typically the same as the name of the associated custom property.")]
    public string aText;
    [AlfaDMember("Hint", "Hint", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter text providing the user with information about how to define the interface control. The Help text will be available in the user interface.")]
    public string hint;
    /// <summary>
    /// The Validator Definition group is shared with formatString further down, whose second string
    /// is Validator. The two fields sit far apart in the source but are grouped together by this
    /// argument.
    /// </summary>
    [AlfaDMember("Validator Message", "ValidatorMessage", Group = "Validator Definition", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "")]
    public string validatorMessage;
    /// <summary>
    /// This field and placeholderMemo below have the same first string, Placeholder, so only their
    /// second strings (Placeholder and PlaceholderMemo) tell them apart. Of the two, only the memo
    /// variant names the TextEditor editor type.
    /// </summary>
    [AlfaDMember("Placeholder", "Placeholder", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter the text that will show as a placeholder in empty interface controls.")]
    public string placeholder;
    [AlfaDMember("Placeholder", "PlaceholderMemo", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter the text that will show as a placeholder in empty interface controls.")]
    public string placeholderMemo;
    /// <summary>
    /// This is the only member that sets IsReadOnly = true. The other non-editable fields use
    /// EditInExpand = ExpandEditModes.ReadOnly, or IsEditable = false as presence does, which are
    /// separate named options on the same attribute.
    /// </summary>
    [AlfaDMember("Control Type", "Type", IsReadOnly = true, Description = "Displays the type of interface control that is currently selected.")]
    public string type;
    /// <summary>
    /// This is one of eight string fields flagged HasConverter = true. The others are dock,
    /// propName, objectSelector, selectedClass, presence, operation and roleType. The flag is only
    /// declared here; no conversion code appears in this class.
    /// </summary>
    [AlfaDMember("Sub-Type", "SubType", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "Select the type of values associated with the custom property defined in the Property attribute to determine the values that should be listed in, for example, a multi-select list box.  If the Property attribute is an enumeration, select Enum or if the Property attribute is a reference array, select SqlEnum. You may be required to enter a query in the Range property to determine the values to display in the multi-select list box.")]
    public string subType;
    /// <summary>
    /// This field is declared as string, not bool like the neighbouring flags, so any value
    /// assigned to it is stored as text.
    /// </summary>
    [AlfaDMember("Rich Text", "IsRichTextCapable", EditInExpand = ExpandEditModes.ReadOnly, Description = "Set True if you want the control to contain a formatted text.")]
    public string IsRichTextCapable;
    [AlfaDMember("Dock", "Dock", HasConverter = true, Description = "Define the position of the selected interface control. Select None if the interface control should be manually positioned in the custom editor.")]
    public string dock;
    [AlfaDMember("Property", "PropertyName", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "Select the custom property for which values can be defined in the selected interface control. You must ensure that the Property Type attribute of the custom property corresponds to the interface control. For example, a check box control will only function with a property that is of the property type Boolean (yes/no value).")]
    public string propName;
    /// <summary>
    /// This and the next two fields form a trio that sets IsEditable = true with three different
    /// editor types: AQLEditor, SQLEditor and TextEditor. The range, rangeAsAQLQuery and
    /// rangeAsNativeQuery fields below repeat the same three editor types for a different purpose.
    /// </summary>
    [AlfaDMember("Base Object via Briritor Query", "BaseObjectAlfaSql_Design", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Description = "Specifies the Briritor query to change the base object for the interface control in the object cockpit.")]
    public string baseObjQuery;
    [AlfaDMember("Base Object via SQL Query", "BaseObjectNativeSql_Design", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "Specifies the native SQL query to change the base object for the interface control in the object cockpit.")]
    public string nativeObjQuery;
    [AlfaDMember("Base Object via Query as Text", "BaseObjectQuery", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specifies the Briritor query or native SQL query to change the base object for the interface control in the object cockpit.")]
    public string baseObjQueryAsText;
    /// <summary>
    /// This is one of several members given no Description argument. It is typed as AlfaValueType
    /// rather than string, so it holds whatever that type allows instead of free text.
    /// </summary>
    [AlfaDMember("Value Type", "ValueType", EditInExpand = ExpandEditModes.ReadOnly)]
    public AlfaValueType valueType;
    [AlfaDMember("Parameter", "Parameters", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "This attribute should not be edited.")]
    public string parameters;
    [AlfaDMember("XML Definition", "XmlDef", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Displays the XML definition for the selected object.")]
    public string xmlDef;
    /// <summary>
    /// The CheckObjectsDlg editor picks an ordered set of attributes, yet this field and sortProps
    /// below each store the result in a single string.
    /// </summary>
    [AlfaDMember("Image Properties", "ImageProperties", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg, Description = "Select the attributes to display for the values listed in, for example, a multi-select list box. Define the sequence of the attributes using the Up/Down button in the editor.")]
    public string imageProps;
    [AlfaDMember("Sort Properties", "SortProperties", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg, Description = "Select the attributes to sort the values listed in, for example, a multi-select list box. The result is first sorted based on the first criteria. All rows having an equal value are then sorted according to the second criteria, and so on. Define the sequence of the attributes using the Up/Down button in the editor.")]
    public string sortProps;

    /// <summary>
    /// objectSelector and selectedClass both combine HasConverter with the ReadOnly expand mode,
    /// the same combination used by subType and propName.
    /// </summary>
    [AlfaDMember("Object Selector", "ObjectSelector", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter the technical name of the object selector to implement for the EditSearch interface control. Please open a ticket in the Empower eService for the specification of the relevant selector.")]
    public string objectSelector;
    [AlfaDMember("Selected Class", "SelectedClass", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
    public string selectedClass;
    /// <summary>
    /// The Coordinates group holds plain int pixel values measured from the editor's upper-left
    /// corner. For example, left 10, top 20, width 100 and height 30 put the right edge at 110 and
    /// the bottom edge at 50. No check here stops a negative or zero size from being assigned.
    /// </summary>
    [AlfaDMember("Left", "Left", Group = "Coordinates", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter an integer to define the coordinates of placement and size for the interface control in pixel. The placement is determined from the left upper corner of the custom editor.")]
    public int left;
    [AlfaDMember("Top", "Top", Group = "Coordinates", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter an integer to define the coordinates of placement and size for the interface control in pixel. The placement is determined from the left upper corner of the custom editor.")]
    public int top;
    [AlfaDMember("Width", "Width", Group = "Coordinates", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter an integer to define the coordinates of placement and size for the interface control in pixel. The placement is determined from the left upper corner of the custom editor.")]
    public int width;
    [AlfaDMember("Height", "Height", Group = "Coordinates", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter an integer to define the coordinates of placement and size for the interface control in pixel. The placement is determined from the left upper corner of the custom editor.")]
    public int height;
    /// <summary>
    /// This field and the next share the Coordinates group with the four fields above. Unlike those
    /// four, they set neither a Description nor EditInExpand.
    /// </summary>
    [AlfaDMember("Item Min. Width", "MinItemWidth", Group = "Coordinates")]
    public int minItemHeight;
    [AlfaDMember("Item Max. Width", "MaxItemWidth", Group = "Coordinates")]
    public int maxItemHeight;
    /// <summary>
    /// tabIndex is only an int slot. Nothing in this class keeps tab indexes unique or contiguous
    /// across controls.
    /// </summary>
    [AlfaDMember("Tab Index", "TabIndex", EditInExpand = ExpandEditModes.ReadOnly, Description = "Displays the position in the sequence of the interface controls when the user uses TAB key to move through the custom editor. The order must be defined via the menu option Format > Define Tab Order.")]
    public int tabIndex;
    [AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex", EditInExpand = ExpandEditModes.ReadOnly, Description = "This attribute should not be edited.")]
    public string helpIndex;
    [AlfaDMember("Automated Assistant URL", "AutomatedHelpIndex", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter an external URL to configure the automated online Help for the object. For example http://urlname/main.html.")]
    public string automatedHelpIndex;
    /// <summary>
    /// This block of bool flags mostly uses EditInExpand = ExpandEditModes.ReadOnly.
    /// HasExportMenuBar, bMultiSelect and bWildCard instead set ShowInExpand, which is a different
    /// attribute option.
    /// </summary>
    [AlfaDMember("Default Button", "DefaultButton", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bDefBtn;
    [AlfaDMember("Collapsible", "Collapsable", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bCollapsable;
    [AlfaDMember("Expanded", "IsExpanded", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bExpanded;
    [AlfaDMember("Has Clear Button", "HasClearButton", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bClearButton;
    /// <summary>
    /// This field is one of the few that keep the PascalCase second string as the C# name.
    /// IsRichTextCapable above does the same, while the other bool flags here use a b prefix.
    /// </summary>
    [AlfaDMember("Has Export Menu Bar", "HasExportMenuBar", ShowInExpand = true)]
    public bool HasExportMenuBar;
    [AlfaDMember("Summary Relevant", "SummaryRelevant", EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines if the control is used when composing view summary.")]
    public bool bSummaryRelevant;
    [AlfaDMember("Enable LookAhead Typing", "EnableLookAheadTyping", EditInExpand = ExpandEditModes.ReadOnly, Description = "If set to False, lookahead typing cannot be used.")]
    public bool bEnableLookAheadTyping;

    [AlfaDMember("Allow Clear Value", "AllowClearValue", EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines if the control can be cleared if the user clicks 'Clear' button.")]
    public bool bAllowClearValue;

    [AlfaDMember("Read-Only", "ReadOnly", EditInExpand = ExpandEditModes.ReadOnly, Description = "Select True if the custom property should not be editable. The background color will be changed to grey and will override any other value defined for the Background Color attribute. Select False if the custom property should be editable.")]
    public bool bReadOnly;
    /// <summary>
    /// bMultiSelect and bDefaultSubmitButtonPosition are the members that set ShowInExpand = false.
    /// </summary>
    [AlfaDMember("Multi-Select", "MultiSelect", ShowInExpand = false)]
    public bool bMultiSelect;
    [AlfaDMember("Allow Wildcards", "AllowWildCard", ShowInExpand = true, Description ="If set to False, wildcards cannot be used.")]
    public bool bWildCard;
    /// <summary>
    /// masters is typed AlfaStrArray, not string, so it can hold several control names. The
    /// OnMasterPropertyValueChanged handler at the end of the class is the method whose description
    /// also concerns masters.
    /// </summary>
    [AlfaDMember("Master Controls", "MasterNames", DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg, Description ="Defines names of master controls.")]
    public AlfaStrArray masters;
    /// <summary>
    /// bSubmit, bRefereshOnSubmit and bTreeRescan are linked only through their descriptions, which
    /// refer to submitting. No code here ties them together.
    /// </summary>
    [AlfaDMember("Submit", "Submit", EditInExpand = ExpandEditModes.ReadOnly)]
    public bool bSubmit;
    /// <summary>
    /// This is the only member in the Subview group.
    /// </summary>
    [AlfaDMember("Set Default Position", "DefaultSubmitButtonPosition", ShowInExpand = false, Group = "Subview")]
    public bool bDefaultSubmitButtonPosition;
    [AlfaDMember("Refresh on Submit", "RefreshOnSubmit", EditInExpand = ExpandEditModes.ReadOnly, Description = "Set to True if the interface control should be refreshed when the value for any of the interface controls with Submit = True is changed.")]
    public bool bRefereshOnSubmit;
    /// <summary>
    /// bVisible and the visibility field further down are separate plain settings next to the
    /// rule-based VisibilityConditions and visibilityRules. This class holds all four and does not
    /// decide which one takes precedence.
    /// </summary>
    [AlfaDMember("Visible", "Visible", Description = "This attribute should not be edited.")]
    public bool bVisible;
    /// <summary>
    /// The Conditions group uses the ActionsUseEditor editor type. VisibilityConditions is an array
    /// type, while ReadOnlyCondition and PresenceCondition below each hold a single
    /// AlfaExecObjectUsage. Each has a plain counterpart elsewhere in the class: bVisible,
    /// bReadOnly and presence.
    /// </summary>
    [AlfaDMember("Visibility Conditions", "VisibilityConditions", Group = "Conditions", DesignEditorType = AlfaPropGridEditorTypes.ActionsUseEditor, Description = "")]
    public ExecutionObjectUseArray VisibilityConditions;
    [AlfaDMember("Read-Only Condition", "ReadOnlyCondition", Group = "Conditions", DesignEditorType = AlfaPropGridEditorTypes.ActionsUseEditor, Description = "")]
    public AlfaExecObjectUsage ReadOnlyCondition;
    [AlfaDMember("Presence Condition", "PresenceCondition", Group = "Conditions", DesignEditorType = AlfaPropGridEditorTypes.ActionsUseEditor, Description = "")]
    public AlfaExecObjectUsage PresenceCondition;
    /// <summary>
    /// source uses the AlfaObjRefEdit editor type, the only member that does. Its value is still
    /// stored as a plain string.
    /// </summary>
    [AlfaDMember("Source", "Source", DesignEditorType = AlfaPropGridEditorTypes.AlfaObjRefEdit, Description = "Defines source view, report or presentation object for the control.")]
    public string source;
    /// <summary>
    /// htmlSource stores its per-language sections and markup together in one string. Nothing in
    /// this class splits or parses it.
    /// </summary>
    [AlfaDMember("HTML Source", "HtmlSource", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter text and URL as HTML code to display formatted text or enter a fully-specified path to a document located in the Document Manager. If you require the HTML description in additional languages, each language text must be entered in the following tags: <1033>ENGLISH</1033> or <1031>DEUTSCH</1031>" )]
    public string htmlSource;

    [AlfaDMember("Inline Edit", "InlineEdit", Description = "This attribute should not be edited.")]
    public bool bInlineEdit;
    [AlfaDMember("Can Print", "CanPrint", Description = "This attribute should not be edited.")]
    public bool bCanPrint;
    [AlfaDMember("Use Height as Max. Height", "UseHeightAsMaxHeight", Description = "The height of the interface control should be its maximum height.  Only relevant for interface controls displaying properties of type Text as well as group boxes in cockpits. ")]
    public bool useHeightAsMaxHeight;
    [AlfaDMember("Ignore GUI Scheme Common Container Skin", "IgnoreGUISchemeCommonContainerSkin", Description = "Ignores the style of the flow panels and their interface controls defined in the GUI scheme")]
    public bool bIgnoreGUISchemeCommonContainerSkin;
    [AlfaDMember("Use Multi-Edit Search", "UseMultiEditSearch", Description = "Use multi-edit search instead of checked list-box")]
    public bool bUseMultiEditSearch;

    [AlfaDMember("Advanced Details Filter Panel", "AdvancedDetailsPanel", Description = "Collapsable advanced details filter panel")]
    public bool bAdvancedDetailsPanel;
    [AlfaDMember("Save to Bookmark", "SaveInBookmark", Description = "If set to True, the value of this control will be saved in a bookmark and restored when the bookmark is opened.")]
    public bool bSaveInBookmark;
    /// <summary>
    /// This field holds either query text or a comma-separated list, depending on the sub-type.
    /// That makes it the untyped counterpart of rangeAsAQLQuery and rangeAsNativeQuery, which
    /// follow it with their own editor types.
    /// </summary>
    [AlfaDMember("Range", "Range", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "If the property SubType of the interface control is set to SqlEnum and the interface control allows objects referenced by a property of the type Reference or Reference Array to be selected, define an Briritor query to refine the field content. If the property SubType of the interface control is set to StringEnum, enter a comma-separated list of selectable strings.")]
    public string range;
    [AlfaDMember("Range as Briritor Query", "RangeAsAQLQuery", DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Description = "Define an Briritor query for the field content.")]
    public string rangeAsAQLQuery;
    [AlfaDMember("Range as Native SQL Query", "RangeAsNativeQuery", DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "Define an native SQL query for the field content.")]
    public string rangeAsNativeQuery;
    /// <summary>
    /// presence combines HasConverter = true with IsEditable = false. The ReadOnly state comes from
    /// IsEditable here, not from EditInExpand.
    /// </summary>
    [AlfaDMember("Presence", "PresenceAsString", HasConverter = true, IsEditable = false, Description = "Select Always if a value is mandatory for the interface control. Select None if a value is not mandatory for the interface control.")]
    public string presence;
    /// <summary>
    /// rangeValuesTranslatable is described for the StringEnum lists entered in range. It only
    /// carries a bool and does nothing to the range text itself.
    /// </summary>
    [AlfaDMember("Range Values Translatable", "RangeValuesTranslatable", EditInExpand = ExpandEditModes.ReadOnly, Description = "Select False if the StringEnum range values defined are not translatable.")]
    public bool rangeValuesTranslatable;
    [AlfaDMember("Validator", "Validator", Group = "Validator Definition", Description = "This attribute should not be edited.")]
    public string formatString;
    /// <summary>
    /// operation is another converter-flagged string. Its second string ends in AsString, like
    /// PresenceAsString above, so both map a string field onto an identifier with that suffix.
    /// </summary>
    [AlfaDMember("Operation", "OperationAsString", HasConverter = true)]
    public string operation;
    /// <summary>
    /// The second string here, CheckBoxStyle, matches the field's declared type name, not its C#
    /// name cbxStyle.
    /// </summary>
    [AlfaDMember("Design Style", "CheckBoxStyle")]
    public CheckBoxStyle cbxStyle;
    /// <summary>
    /// These five bools share the Generic List Settings group and set no Description.
    /// </summary>
    [AlfaDMember("Toggle All", "CanToggleAllSelection", Group = "Generic List Settings")]
    public bool canToggleAllSelection;
    [AlfaDMember("Search", "CanSearch", Group = "Generic List Settings")]
    public bool canSearch;
    [AlfaDMember("Show Column Headers", "ShowColHeaders", Group = "Generic List Settings")]
    public bool showColHeaders;
    [AlfaDMember("Has Border", "HasBorder", Group = "Generic List Settings")]
    public bool hasBorder;
    [AlfaDMember("Reorder", "CanReorder", Group = "Generic List Settings")]
    public bool canReorder;
    [AlfaDMember("Has Filter", "HasFilter")]
    public bool bHasFilter;
    [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
    public AlfaAccessibility accessibility;
    [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
    public Visibility visibility;
    /// <summary>
    /// picture is the only member that sets HasPicture = true and EditStyle = "DropDown", together
    /// with the IconSelector editor type.
    /// </summary>
    [AlfaDMember("Icon", "Picture", Group = "Graphic", IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.IconSelector, Description = "This attribute should not be edited.")]
    public string picture;
    /// <summary>
    /// visibilityRules stores its selection from CheckObjectsDlg as one string, in the same way as
    /// imageProps and sortProps.
    /// </summary>
    [AlfaDMember("Visibility Rules", "VisibilityRules", Group = "Rules", DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg, Description = "Select the visibility rules that should be used to determine the visibility of this tabbed page in the editor.")]
    public string visibilityRules;
    [AlfaDMember("Java Script", "JavaScript", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
    public string javaScript;
    /// <summary>
    /// zoomFactor is a float with no range check, so 0, negative or very large values can be
    /// stored. It reads as a plain multiplier: 1.25 corresponds to 125 percent and 0.5 to 50
    /// percent.
    /// </summary>
    [AlfaDMember("Zoom Factor", "ZoomFactor", Description = "Enter a real number to define the factor to zoom the view. This is useful in the case of business graphics. For example, enter 0.9 to define a zoom factor of 90%.")]
    public float zoomFactor;
    [AlfaDMember("Has Caption Frame", "HasCaptionFrame", Description = "For internal use only")]
    public bool bHasCaptionFrame;

    /// <summary>
    /// customAttribute is free text typed into a TextEditor. Nothing here checks that the name it
    /// holds exists.
    /// </summary>
    [AlfaDMember("Custom Attribute", "CustomAttribute", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "For controls of the type combo-box or checked combo-box, the content of the combo-box may depend on another attribute. For example, if the release status definition of a project is dependent on the project stereotype definition, enter the name of the stereotype to fill the control with the available release status definitions. Or, if the lifecycle status definition is dependent on the object class configuration, enter the name of the object class to fill the control with the class’ configured lifecycle status definitions.")]
    public string customAttribute;
    /// <summary>
    /// The six Value Definition fields share the same first string and differ in their second
    /// string and their DesignTemplate. Each DesignTemplate is written in the .NET form
    /// "Namespace.Type,Assembly", pointing at a type in the ZendeLin assembly. These strings are
    /// not checked by the compiler, so renaming a template class or the assembly requires editing
    /// them by hand.
    /// </summary>
    [AlfaDMember("Value Definition", "ValueControlDefForProperty", DesignTemplate = "ZendeLin.AlfaValueControlPropertyTemplate,ZendeLin", Description = "Defines how to get value using property.")]
    public string valueControlDefProp;
    [AlfaDMember("Value Definition", "ValueControlDefForDynamicWebLink", DesignTemplate = "ZendeLin.AlfaValueControlDynamicWebLinkTemplate,ZendeLin", Description = "Specifies the web link to use if the Sub-Type attribute is set to DynamicWebLink.")]
    public string valueControlDefDynamicWebLink;
    [AlfaDMember("Value Definition", "ValueControlDefForQuery", DesignTemplate = "ZendeLin.AlfaValueControlQueryTemplate,ZendeLin", Description = "Defines how to get value using query.")]
    public string valueControlDefQuery;
    [AlfaDMember("Value Definition", "ValueControlDefForPersonanInfo", DesignTemplate = "ZendeLin.AlfaValueControlPersonanInfoTemplate,ZendeLin", Description = "Defines how to get value if the Sub-Type is PersonaInfo.")]
    public string valueControlDefPersonanInfo;
    [AlfaDMember("Value Definition", "ValueControlDefForIndicator", DesignTemplate = "ZendeLin.AlfaValueControlIndicatorTemplate,ZendeLin", Description = "Defines how to get value using indicator.")]
    public string valueControlDefIndicator;
    [AlfaDMember("Value Definition", "ValueControlDefForCheckEntry", DesignTemplate = "ZendeLin.AlfaValueControlCheckEntryTemplate,ZendeLin", Description = "Defines how to get value using check entry.")]
    public string valueControlDefCheckEntry;

    /// <summary>
    /// style and linksMouseHoverStyle below name the same ControlStyleTemplate. Both fields are
    /// stored as strings, and bUseStyle further down is a separate bool next to them.
    /// </summary>
    [AlfaDMember("Style", "Style", DesignTemplate = "ZendeLin.ControlStyleTemplate,ZendeLin", Description = "Define the control style.")]
    public string style;
    /// <summary>
    /// padding and roleType are the only members that set EditInExpand = ExpandEditModes.All.
    /// padding is an int but still names a PaddingTemplate design template.
    /// </summary>
    [AlfaDMember("Test Padding", "Padding", EditInExpand = ExpandEditModes.All, DesignTemplate = "ZendeLin.PaddingTemplate,ZendeLin")]
    public int padding;
    [AlfaDMember("Use Style", "UseStyle", Description = "Defines if the control style should be used.")]
    public bool bUseStyle;
    [AlfaDMember("Inline Navigation", "InlineNavigation", Description = "Allow navigation")]
    public bool bInlineNavigation;
    [AlfaDMember("Auto Size", "AutoSize", Description = "Define the Auto Size attribute.")]
    public bool bAutoSize;
    [AlfaDMember("Tree Rescan", "TreeRescan", Description = "Define if explorer should be refreshed on submit.")]
    public bool bTreeRescan;
    /// <summary>
    /// roleType combines IsEditable = true, HasConverter = true and the All expand mode on a single
    /// string.
    /// </summary>
    [AlfaDMember("Role Type", "RoleType", IsEditable = true, HasConverter = true, EditInExpand = ExpandEditModes.All, Description = "Select a Role Type for the Role Editor Control.")]
    public string roleType;
    /// <summary>
    /// The Guide View Relevant Attributes group spans seven members. linkDef, pictDef,
    /// backgroundPictDef and linksMouseHoverStyle are strings with design templates.
    /// bFloatingContent, clear and floatStyle are ints, and the meaning of their numeric values is
    /// not defined in this class.
    /// </summary>
    [AlfaDMember("Link Definition", "LinkDef", DesignTemplate = "ZendeLin.GuideViewLinkTemplate,ZendeLin", Description = "Define link attributes.", Group = "Guide View Relevant Attributes")]
    public string linkDef;
    [AlfaDMember("Picture Source Definition", "PictDef", DesignTemplate = "ZendeLin.PictureDefTemplate,ZendeLin", Description = "Define picture source.", Group = "Guide View Relevant Attributes")]
    public string pictDef;
    [AlfaDMember("Background Image Source Definition", "BackgroundPictDef", DesignTemplate = "ZendeLin.BackgroundPictureDefTemplate,ZendeLin", Description = "Define picture source.", Group = "Guide View Relevant Attributes")]
    public string backgroundPictDef;
    [AlfaDMember("Floating Content", "FloatingContent", Description = "Panel contains floating content.", Group = "Guide View Relevant Attributes")]
    public int bFloatingContent;
    [AlfaDMember("Clear Style", "Clear", Description = "Clear the text around the float element.", Group = "Guide View Relevant Attributes")]
    public int clear;
    [AlfaDMember("Float Style", "FloatStyle", Description = "Defines how the element floats relative to the text flowing around it.", Group = "Guide View Relevant Attributes")]
    public int floatStyle;
    [AlfaDMember("Link Mouse Hover Style", "LinksMouseHoverStyle", DesignTemplate = "ZendeLin.ControlStyleTemplate,ZendeLin", Description = "Mouse hover style of contained links of type Panel and Picture.", Group = "Guide View Relevant Attributes")]
    public string linksMouseHoverStyle;
    /// <summary>
    /// widgetPictDef names its own WidgetPictureDefTemplate and sets no group. It stays separate
    /// from pictDef even though both have the same first string.
    /// </summary>
    [AlfaDMember("Picture Source Definition", "WidgetPictureDef", DesignTemplate = "ZendeLin.WidgetPictureDefTemplate,ZendeLin", Description = "Define picture source.")]
    public string widgetPictDef;
    /// <summary>
    /// tableLayout holds the row-by-column size as a string. colSpan and rowSpan below are ints in
    /// the Table Item group, and nothing here checks them against that size.
    /// </summary>
    [AlfaDMember("Table Layout", "TableLayout", ShowInExpand = false, Group = "Table Layout", Description = "Define the number of rows and columns for your table layout. 2x3 will result in a table with 2 rows and 3 columns.")]
    public string tableLayout;
    [AlfaDMember("Column Span", "ColSpan", Group = "Table Item")]
    public int colSpan;
    [AlfaDMember("Row Span", "RowSpan", Group = "Table Item")]
    public int rowSpan;
    /// <summary>
    /// acceptFiles and bOldFilePicker form the File Selector group.
    /// </summary>
    [AlfaDMember("Accept Files", "AcceptFiles", Group = "File Selector", Description = "Enter comma-separated file extensions. For example: .gif,.png,.bmp.")]
    public int acceptFiles;
    [AlfaDMember("Old Mode", "OldFilePicker", Group = "File Selector", Description = "If true, used solely to pick the selected file's path.")]
    public bool bOldFilePicker;

    /// <summary>
    /// Each handler below is a public, parameterless void method with an empty body, so calling it
    /// directly does nothing. Its AlfaDMethod attribute passes ViewHandler first, a handler name
    /// second and Methods as the group third.
    /// </summary>
    [AlfaDMethod("ViewHandler", "OnGetControlData", "Methods", Description = "Event is fired to get control data.")]
    public void OnGetControlData() { }

    [AlfaDMethod("ViewHandler", "OnPutControlData", "Methods", Description = "Event is fired to put data into instance.")]
    public void OnPutControlData() { }

    [AlfaDMethod("ViewHandler", "OnButtonClick", "Methods", Description = "Occurs when control is clecked.")]
    public void OnButtonClick() { }

    [AlfaDMethod("ViewHandler", "OnGetPresentationData", "Methods", Description = "Event fired to get Presentation data.")]
    public void OnGetPresentationData() { }

    [AlfaDMethod("ViewHandler", "OnGetDetailsHtml", "Methods", Description = "To get details html for data set.")]
    public void OnGetDetailsHtml() { }

    /// <summary>
    /// Here the attribute's second string, OnGetExplorerNodes, differs from the C# method name, so
    /// anything matching by that string will not see the name OnGetExplorerData.
    /// </summary>
    [AlfaDMethod("ViewHandler", "OnGetExplorerNodes", "Methods", Description = "Event fired to get Explorer nodes.")]
    public void OnGetExplorerData() { }
    /// <summary>
    /// The explorer-related handlers, from OnGetExplorerMenu through OnNavigateToExplorerNode, are
    /// declared side by side. Nothing in this class orders or links their calls.
    /// </summary>
    [AlfaDMethod("ViewHandler", "OnGetExplorerMenu", "Methods", Description = "Event is fired to get explorer node menu.")]
    public void OnGetExplorerMenu() { }
    [AlfaDMethod("ViewHandler", "OnExecuteExplorerMenu", "Methods", Description = "Event is fired to execute explorer node menu.")]
    public void OnExecuteExplorerMenu() { }
    [AlfaDMethod("ViewHandler", "OnSelectExplorerNode", "Methods", Description = "Event is fired after explorer node has been selected.")]
    public void OnSelectExplorerNode() { }
    [AlfaDMethod("ViewHandler", "OnGetCommandPrompt", "Methods", Description = "Event is fired before execute explorer menu in Design Tree.")]
    public void OnGetCommandPrompt() { }
    [AlfaDMethod("ViewHandler", "OnNavigateToExplorerNode", "Methods", Description = "Event fired to navigate to the node in the explorer.")]
    public void OnNavigateToExplorerNode() { }

    /// <summary>
    /// The instance handlers (create, duplicate, add, delete, detach), together with OnGetSelector
    /// and OnExecuteAction, only declare names and descriptions. Their empty bodies make them inert
    /// here.
    /// </summary>
    [AlfaDMethod("ViewHandler", "OnCreateInstance", "Methods", Description = "Occurs when user creates instances.")]
    public void OnCreateInstance() { }
    [AlfaDMethod("ViewHandler", "OnDuplicateInstance", "Methods", Description = "Occurs when user creates instance from other instance.")]
    public void OnDuplicateInstance() {}
    [AlfaDMethod("ViewHandler", "OnAddInstance", "Methods", Description = "Occurs when user adds instance.")]
    public void OnAddInstance() { }
    [AlfaDMethod("ViewHandler", "OnDeleteInstance", "Methods", Description = "Occurs when user deletes instance.")]
    public void OnDeleteInstance() { }
    [AlfaDMethod("ViewHandler", "OnDetachInstance", "Methods", Description = "Occurs when user detaches instance.")]
    public void OnDetachInstance() { }
    [AlfaDMethod("ViewHandler", "OnGetSelector", "Methods", Description = "Event is fired to initialize select operations.")]
    public void OnGetSelector() { }
    [AlfaDMethod("ViewHandler", "OnExecuteAction", "Methods", Description = "Event is fired to activate action on drop operation.")]
    public void OnExecuteAction() { }

    /// <summary>
    /// OnBeforeEdit and OnAfterEdit are described as bracketing an edit, with the second one
    /// following the commit. The bodies here enforce no such order.
    /// </summary>
    [AlfaDMethod("ViewHandler", "OnBeforeEdit", "Methods", Description = "Event is fired before editor is shown.")]
    public void OnBeforeEdit() { }
    [AlfaDMethod("ViewHandler", "OnAfterEdit", "Methods", Description = "Event is fired after editor is closed and transaction commited.")]
    public void OnAfterEdit() { }

    /// <summary>
    /// OnBeforeShow and OnBeforeNavigate are separate entries, so each needs its own attribute if
    /// its description changes.
    /// </summary>
    [AlfaDMethod("ViewHandler", "OnBeforeShow", "Methods", Description = "Event is fired before viewer is shown.")]
    public void OnBeforeShow() { }
    [AlfaDMethod("ViewHandler", "OnBeforeNavigate", "Methods", Description = "Event is fired before navigator is shown.")]
    public void OnBeforeNavigate() { }

    [AlfaDMethod("ViewHandler", "OnClose", "Methods", Description = "Event is fired before dialog, where object is placed, is closed.")]
    public void OnClose() { }

    [AlfaDMethod("ViewHandler", "OnMoveItem", "Methods", Description = "Event is fired to move an item from one position to another one.")]
    public void OnMoveItem() { }

    /// <summary>
    /// OnClickHotSpot, OnOpenDiagram and OnGetPreviewDataSet follow the same pattern: an empty body
    /// and a ViewHandler attribute.
    /// </summary>
    [AlfaDMethod("ViewHandler", "OnClickHotSpot", "Methods", Description = "Event fired if cell is clicked.")]
    public void OnClickHotSpot() { }

    [AlfaDMethod("ViewHandler", "OnOpenDiagram", "Methods", Description = "Event fired if button of type 'OpenDiagram' is clicked.")]
    public void OnOpenDiagram() { }

    [AlfaDMethod("ViewHandler", "OnGetPreviewDataSet", "Methods", Description = "Event is fired to get preview information about object.")]
    public void OnGetPreviewDataSet() { }

    /// <summary>
    /// OnMasterPropertyValueChanged pairs by description with the masters field declared above.
    /// </summary>
    [AlfaDMethod("ViewHandler", "OnMasterPropertyValueChanged", "Methods", Description = "Event is fired whenever a value of a property, identified as a master, changed.")]
    public void OnMasterPropertyValueChanged() { }

    /// <summary>
    /// OnOpenPresentationDiagram has a description similar to OnOpenDiagram but its own handler
    /// name, so the two remain separate entries.
    /// </summary>
    [AlfaDMethod("ViewHandler", "OnOpenPresentationDiagram", "Methods", Description = "Event fired if toolbar button of type 'OpenDiagram' is clicked.")]
    public void OnOpenPresentationDiagram() { }
  }
}
