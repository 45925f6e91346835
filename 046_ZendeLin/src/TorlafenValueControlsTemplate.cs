#region Using Directives

using System;
using System.Xml.Serialization;

using TorlafenCore;
using QuanoLix;

#endregion

namespace ZendeLin
{
    #region Torlafen Value Controls Template

    /// <summary>
    /// Design templates keep their field names and attribute keys stable, since the second
    /// attribute argument is the key stored for each member.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenValueControlPropertyTemplate
    {    
        /// <summary>
        /// Per its description, property is meant for the case where no query is given; showProps
        /// and sortProps apply to objects found by a query instead.
        /// </summary>
        [TorlafenDMemberAttribute("Property", "PropName", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Select the standard or custom property configured for the associated object class that you want to display in the Attributes section. This field should only be defined if the Query attribute is left blank.")]
        public string property;

        [TorlafenDMemberAttribute("Show Properties", "ShowProps", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Enter the properties of the objects found by the Briritor query defined in the Query attribute that should be displayed in the Attributes section.")]
        public string showProps;

        [TorlafenDMemberAttribute("Sort Properties", "SortProps", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Enter the sort order of the properties specified in the Show Properties attribute.")]
        public string sortProps;

        /// <summary>
        /// Variables sit in curly brackets, for example "{Name} Status={Status}" shows Name, then
        /// the literal text, then Status.
        /// </summary>
        [TorlafenDMemberAttribute("Format String", "FormatString", DesignEditorType = TorlafenPropGridEditorTypes.MultilineEdit,  EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Variables must be enclosed in curly brackets. For example: {Name} Status={Status}")]
        public string formatStr;

        [TorlafenDMemberAttribute("Filters", "Filters", DesignEditorType = TorlafenPropGridEditorTypes.MultilineEdit, EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Define value filters.")]
        public string filters;

        [TorlafenDMemberAttribute("Display Style", "DisplayStyle", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Define display type of value.")]
        public ValueDisplayStyle displayStyle;

        [TorlafenDMemberAttribute("Enable Data Translation", "TranslateMM", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Define translate or not.")]
        public bool bTranslateMM;
    }

    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenValueControlQueryTemplate
    {
        /// <summary>
        /// Accepts AQL or native SQL; the text must return a data set for the control to show.
        /// </summary>
        [TorlafenDMemberAttribute("Query", "Sql", EditInExpand = ExpandEditModes.ReadOnlyAllow, DesignEditorType = TorlafenPropGridEditorTypes.MultilineEdit, Description = "Enter AQL or Native SQL that returns data set.")]
        public string sql;

        /// <summary>
        /// The same "FormatString" key as in the property template, but here it holds a
        /// comma-separated attribute list, not a curly-bracket pattern.
        /// </summary>
        [TorlafenDMemberAttribute("Format String", "FormatString", DesignEditorType = TorlafenPropGridEditorTypes.MultilineEdit,  EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Enter a comma-separated list of the attributes that should be displayed for the property.")]
        public string formatStr;
    }

    /// <summary>
    /// Each flag turns one personal-information section on or off; the descriptions are left empty,
    /// so the grid shows no help text for them.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenValueControlPersonanInfoTemplate
    {
        [TorlafenDMemberAttribute("Assignments", "ShowAssignments", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "")]
        public bool bShowAssignments; 
        [TorlafenDMemberAttribute("Workflows", "ShowWorkflows", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "")]
        public bool bShowWorkflows;   
        [TorlafenDMemberAttribute("Wizard Validations", "ShowWizardValidations", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "")]
        public bool bShowWizardValidations;
        [TorlafenDMemberAttribute("Collaborations", "ShowCollaborations", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "")]
        public bool bShowCollaborations; 
        [TorlafenDMemberAttribute("MS Teams Meetings", "ShowTeamsMeetings", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "")]
        public bool bShowTeamsMeetings;
    }

    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenValueControlIndicatorTemplate
    {
        /// <summary>
        /// Two parts joined by '/', evaluation type first and indicator type second.
        /// </summary>
        [TorlafenDMemberAttribute("Indicator", "IndicatorType", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Enter Evaluation Type and Indicator Type separated by '/'.")]
        public string indicator;

        [TorlafenDMemberAttribute("Display Style", "DisplayStyle", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Define display type of value.")]
        public ValueDisplayStyle displayStyle;
    }

    /// <summary>
    /// Design template for a check entry: the query result, read against checkResultType, decides
    /// whether the condition counts as valid, and message and picture are what the control shows.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenValueControlCheckEntryTemplate
    {
        [TorlafenDMemberAttribute("Query", "Sql", EditInExpand = ExpandEditModes.ReadOnlyAllow, DesignEditorType = TorlafenPropGridEditorTypes.MultilineEdit, Description = "Enter AQL or native SQL to return a data set.")]
        public string sql;

        /// <summary>
        /// Message and checkResultType use ReadOnly while most members here use ReadOnlyAllow, so
        /// these two are edited differently in expand mode.
        /// </summary>
        [TorlafenDMemberAttribute("Message", "Message", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = TorlafenPropGridEditorTypes.MultilineEdit, Description = "Enter the text that should appear as the message in the control.")]
        public string message;

        /// <summary>
        /// Unlike the other members, the icon sets no EditInExpand and is picked from a drop-down
        /// of picture names.
        /// </summary>
        [TorlafenDMemberAttribute("Icon", "Picture", HasPicture = true, EditStyle = "DropDown", DesignEditorType = TorlafenPropGridEditorTypes.DropDown,  Description = "Defines the name of the icon (22x22).")]
        public string picture;

        /// <summary>
        /// Positive treats a value or at least one returned row as valid; Negative inverts this, so
        /// an empty result is valid. Swapping the two enum values flips every saved check.
        /// </summary>
        [TorlafenDMemberAttribute("Check Result Type", "CheckResultType", EditInExpand = ExpandEditModes.ReadOnly, Description = "Select either Positive or Negative to define what constitutes a valid condition. Positive means that the condition is valid if the selected property has a value or the query has delivered a result (at least one row.) Negative means that the condition is valid if the selected property has no value or the query doesn't deliver any results.")]
        public TorlafenRuleResultType checkResultType;

        [TorlafenDMemberAttribute("Display Style", "DisplayStyle", EditInExpand = ExpandEditModes.ReadOnlyAllow, Description = "Define display type of value.")]
        public ValueDisplayStyle displayStyle;
    }

    #endregion
}
