/*
 * Declares five design-template classes that hold only public fields and no methods. Each class
 * carries the same class attribute, and each field carries a member attribute that pairs a display
 * label with a key string, editor options and a help description. Several key strings repeat
 * across classes, such as Sql, FormatString and DisplayStyle, so the same setting name can appear
 * in different templates. These fields have no defaults beyond the language's own: null strings,
 * false booleans and the zero value of each enum.
 */
#region Using Directives

using System;
using System.Xml.Serialization;

using AlfaCore;
using QuanoLix;

#endregion

namespace ZendeLin
{
    #region Torlafen Value Controls Template

    /// <summary>
    /// Property-based template. Its descriptions refer to a Query attribute that is not a field of
    /// this class, so property and showProps describe two separate ways to pick what is displayed.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaValueControlPropertyTemplate
    {    
        /// <summary>
        /// This is the only member in the file with HasConverter set. Its description says to fill
        /// it only when the query is left blank, but nothing here enforces that.
        /// </summary>
        [AlfaDMemberAttribute("Property", "PropName", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "Select the standard or custom property configured for the associated object class that you want to display in the Attributes section. This field should only be defined if the Query attribute is left blank.")]
        public string property;

        [AlfaDMemberAttribute("Show Properties", "ShowProps", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter the properties of the objects found by the Briritor query defined in the Query attribute that should be displayed in the Attributes section.")]
        public string showProps;

        /// <summary>
        /// The description ties the order in sortProps to the entries in showProps, so changing one
        /// list without the other can leave them inconsistent.
        /// </summary>
        [AlfaDMemberAttribute("Sort Properties", "SortProps", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter the sort order of the properties specified in the Show Properties attribute.")]
        public string sortProps;

        /// <summary>
        /// The description says placeholders go in curly brackets, as in {Name} Status={Status},
        /// where each name in braces stands for a variable.
        /// </summary>
        [AlfaDMemberAttribute("Format String", "FormatString", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,  EditInExpand = ExpandEditModes.ReadOnly, Description = "Variables must be enclosed in curly brackets. For example: {Name} Status={Status}")]
        public string formatStr;

        [AlfaDMemberAttribute("Filters", "Filters", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.ReadOnly, Description = "Define value filters.")]
        public string filters;

        [AlfaDMemberAttribute("Display Style", "DisplayStyle", EditInExpand = ExpandEditModes.ReadOnly, Description = "Define display type of value.")]
        public ValueDisplayStyle displayStyle;

        [AlfaDMemberAttribute("Enable Data Translation", "TranslateMM", EditInExpand = ExpandEditModes.ReadOnly, Description = "Define translate or not.")]
        public bool bTranslateMM;
    }

    /// <summary>
    /// The FormatString key here is the same as in the property template, but its description asks
    /// for a comma-separated attribute list rather than brace placeholders.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaValueControlQueryTemplate
    {
        [AlfaDMemberAttribute("Query", "Sql", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter AQL or Native SQL that returns data set.")]
        public string sql;

        [AlfaDMemberAttribute("Format String", "FormatString", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,  EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a comma-separated list of the attributes that should be displayed for the property.")]
        public string formatStr;
    }

    /// <summary>
    /// Five independent flags, one for each kind of item. Their descriptions are empty, so the
    /// label string is the only hint shown for each.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaValueControlPersonanInfoTemplate
    {
        [AlfaDMemberAttribute("Assignments", "ShowAssignments", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bShowAssignments; 
        [AlfaDMemberAttribute("Workflows", "ShowWorkflows", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bShowWorkflows;   
        [AlfaDMemberAttribute("Wizard Validations", "ShowWizardValidations", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bShowWizardValidations;
        [AlfaDMemberAttribute("Collaborations", "ShowCollaborations", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bShowCollaborations; 
        [AlfaDMemberAttribute("MS Teams Meetings", "ShowTeamsMeetings", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bShowTeamsMeetings;
    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaValueControlIndicatorTemplate
    {
        /// <summary>
        /// A single string with two parts joined by '/', evaluation type first and indicator type
        /// second.
        /// </summary>
        [AlfaDMemberAttribute("Indicator", "IndicatorType", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter Evaluation Type and Indicator Type separated by '/'.")]
        public string indicator;

        [AlfaDMemberAttribute("Display Style", "DisplayStyle", EditInExpand = ExpandEditModes.ReadOnly, Description = "Define display type of value.")]
        public ValueDisplayStyle displayStyle;
    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaValueControlCheckEntryTemplate
    {
        [AlfaDMemberAttribute("Query", "Sql", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter AQL or native SQL to return a data set.")]
        public string sql;

        [AlfaDMemberAttribute("Message", "Message", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter the text that should appear as the message in the control.")]
        public string message;

        /// <summary>
        /// This is the only member in the file without EditInExpand. It is set up as a drop-down
        /// picture picker, and its description gives a 22x22 icon size.
        /// </summary>
        [AlfaDMemberAttribute("Icon", "Picture", HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.etDropDownList,  Description = "Defines the name of the icon (22x22).")]
        public string picture;

        /// <summary>
        /// Example of the two results: a query that returns zero rows makes the condition valid
        /// under Negative and invalid under Positive, and one or more rows gives the opposite
        /// outcome.
        /// </summary>
        [AlfaDMemberAttribute("Check Result Type", "CheckResultType", EditInExpand = ExpandEditModes.ReadOnly, Description = "Select either Positive or Negative to define what constitutes a valid condition. Positive means that the condition is valid if the selected property has a value or the query has delivered a result (at least one row.) Negative means that the condition is valid if the selected property has no value or the query doesn't deliver any results.")]
        public AlfaRuleResultType checkResultType;

        [AlfaDMemberAttribute("Display Style", "DisplayStyle", EditInExpand = ExpandEditModes.ReadOnly, Description = "Define display type of value.")]
        public ValueDisplayStyle displayStyle;
    }

    #endregion
}
