/*
 * Design templates that declare, through AlfaDMember attributes on fields, which rows the property
 * grid shows for a report group, a data workbench and a sub-entry definition. The second argument
 * of each attribute is the member name that the descriptors compare against, such as "Name",
 * "ApplyToClass", "ClassStereotypeName" and "Property", so those strings must stay in step with
 * the descriptor code. Descriptors find a template by an assembly-qualified type string like
 * "ZendeLin.DataWorkbenchSubEntryDefTemplate,ZendeLin", so renaming a class or the namespace
 * breaks that lookup. HasConverter is set on each row for which a descriptor supplies a drop-down
 * list.
 */
using System;
using System.ComponentModel;

using QuanoLix;   // Superglobal stuff
using AlfaCore;     // Globals
using AlfaCore.DataWorkbench;
using PrideRen; // Classes to descent and implement from


namespace ZendeLin
{
    /// <summary>
    ///  Report Group Definition
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class DataWorkbenchReportGroupDefTemplate
    {
        /// <summary>
        /// The first argument of each TorlafenDMember is the label shown in the grid and the second
        /// is the member of the edited object it binds to. The parentheses in "(Name)" follow the
        /// property-grid convention that keeps the name at the top of an alphabetical list.
        /// </summary>
        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.All, Description = "Edit the technical name of the group.")]
        public string name;

        /// <summary>
        /// Caption binds to the Caption member; the report group descriptor's uniqueness check
        /// applies to "Name" only, so captions may repeat.
        /// </summary>
        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.All, Description = "Edit the caption of the group.")]
        public string caption;

        /// <summary>
        /// Accessibility and Visibility set no EditInExpand mode, unlike most neighbouring rows, so
        /// they take the attribute's default.
        /// </summary>
        [AlfaDMember("Accessibility", "Accessibility", Accessibilities = Accessibilities.All, Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        [AlfaDMember("Icon", "Icon", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog, Description = "Select an icon for the data workbench configured group in the Visualize menu in data workbenches.")]
        public string icon;

        /// <summary>
        /// The drop-down for this row comes from
        /// DataWorkbenchReportGroupDefDescriptor.GetMemberCollection: all class names, sorted, with
        /// a blank first entry, and nothing else because the descriptor marks that list exclusive.
        /// </summary>
        [AlfaDMember("Automatically Apply to Data Workbenches of Same Class", "ApplyToClass", EditInExpand = ExpandEditModes.All, HasConverter = true, Description = "(Optional) Select the class that the data workbench configured report group is eligible for. The data workbench configured report group will be automatically available in the user interface for data workbenches of the same class. The data workbench and data workbench configured report group must have the same class specified in the Class Name attribute.")]
        public string applyToClass;

        /// <summary>
        /// DesignTemplate points this row at a separate template, named by an assembly-qualified
        /// type string in the same form the descriptors use.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains information about the implementation.")]
        public int techInfo;
    }

    /// <summary>
    ///  Declaration of the TorlafenDesignerTemplate for the Data Workbench Definition object
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class DataWorkbenchDefTemplate
    {
        #region Declarations
        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.All, Description = "Edit the technical name of the data workbench.")]
        public string name;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.All, Description = "Edit the caption of the data workbench.")]
        public string caption;

        [AlfaDMember("Description", "Description", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Edit the description of the data workbench.")]
        public string description;

        [AlfaDMember("Data Workbench Group", "Group", EditInExpand = ExpandEditModes.All, HasConverter = true, Description = "Defines the data workbench group folder that the data workbench is assigned to.")]
        public string group;

        [AlfaDMember("Class / Stereotype Name", "ClassName", EditInExpand = ExpandEditModes.All, HasConverter = true, Description = "(Mandatory) Select the object class of the data workbench. The data workbench enables editing and visualization for the objects of this object class.")]
        public string className;

        /// <summary>
        /// This row and "AQL Query" both bind to AQLQuery_Design, so one member appears as two rows
        /// with different labels; the two SQL rows do the same with SQLQuery_Design.
        /// </summary>
        [AlfaDMember("AQL Query as Text", "AQLQuery_Design", Group = "Query Definition", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter an Briritor query for the data workbench.")]
        public string aqlQueryAsText;

        [AlfaDMember("AQL Query", "AQLQuery_Design", Group = "Query Definition", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Define an Briritor query for the data workbench using the Briritor Query Builder.")]
        public string aqlQuery;

        [AlfaDMember("SQL Query", "SQLQuery_Design", Group = "Query Definition", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Description = "Define a native SQL query for the data workbench using the native SQL Editor.")]
        public string sqlQuery;

        [AlfaDMember("SQL Query as Text", "SQLQuery_Design", Group = "Query Definition", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter the native SQL for the data workbench.")]
        public string sqlQueryAsText;

        /// <summary>
        /// Like all the rows in the "Query Definition" group, Query Type is read-only in the expand
        /// view.
        /// </summary>
        [AlfaDMember("Query Type", "QueryType", Group = "Query Definition", EditInExpand = ExpandEditModes.ReadOnly, Description = "Specifies the query type of the data workbench: AQL or Native SQL.")]
        public DataWorkbenchDef.QueryTypes queryType;

        /// <summary>
        /// The default 0 shows every record found, while a value such as 50 caps the displayed
        /// records at 50.
        /// </summary>
        [AlfaDMember("Max. Records", "MaxCount_Design", EditInExpand = ExpandEditModes.All, Description = "Specify the maximum number of records found by the query that shall be displayed in the data workbench. The default '0' indicates that all records found by the query shall be displayed.")]
        public string maxCount;

        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains information about the implementation.")]
        public int techInfo;

        [AlfaDMember("Accessibility", "Accessibility", Accessibilities = Accessibilities.All, Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        /// <summary>
        /// EditInExpand = ReadOnly keeps this help index read-only in the expand view. It is still
        /// shown there because ShowInExpand is true.
        /// </summary>
        [AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex", HasConverter = true, ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.ReadOnly)]
        public string helpIndex;

        /// <summary>
        /// All four help rows share the "Custom Help" group and ShowInExpand = true, so each
        /// appears in the expand view but only as read-only.
        /// </summary>
        [AlfaDMember("Custom Context-Sensitive Help URL", "CustomHelpIndex", ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.ReadOnly)]
        public string customHelpIndex;

        [AlfaDMember("Standard Context-Sensitive Help Visible", "StandardHelpVisible", ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool standardHelpVisible;

        [AlfaDMember("Automated Assistant URL", "AutomatedHelpIndex", ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter an external URL to configure the automated online Help for the object. For example http://urlname/main.html.")]
        public string automatedHelpIndex;

        /// <summary>
        /// Entries are edited as a string array; because the report group descriptor rejects
        /// duplicate group names, each name here can match at most one group.
        /// </summary>
        [AlfaDMember("Data Workbench Configured Report Groups", "ExtReportGroups", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "(Optional) Select one or more data workbench configured report groups that can be used for this data workbench. Please note that if the attribute Apply to Data Workbenches of Same Class is defined for a data workbench configured report group based on the same class, those data workbench configured report groups will also be available automatically in the user interface for this data workbench.")]
        public AlfaStrArray extGroups;

        /// <summary>
        /// The empty Description leaves this row with no help text in the grid.
        /// </summary>
        [AlfaDMember("Enable Class Operations", "EnableClassOperations", EditInExpand = ExpandEditModes.All, Description = "")]
        public bool bEnableClassOperations;

        #endregion Declarations
    }

    /// <summary>
    ///  Declaration of the TorlafenDesignerTemplate for the Data Workbench Tab Definition object
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class DataWorkbenchSubEntryDefTemplate
    {
        #region Declarations
        /// <summary>
        /// Choices come from DataWorkbenchSubEntryDefDescriptor.GetMemberCollection and depend on
        /// the connection type and the parent class; changing this value clears Property.
        /// </summary>
        [AlfaDMember("Class / Stereotype Name", "ClassStereotypeName", EditInExpand = ExpandEditModes.All, HasConverter = true, Description = "")]
        public string className;

        /// <summary>
        /// Changing the connection type clears both the class and Property, since the descriptor
        /// builds both lists in opposite directions for FromUpToDown and for the other value.
        /// </summary>
        [AlfaDMember("Type of Relational Connection", "RelationalConnectionType", Group = "Query Definition", EditInExpand = ExpandEditModes.ReadOnly, Description = "Specifies the query type of the data workbench: AQL or Native SQL.")]
        public DataWorkbenchSubEntryDef.RelationalConnectionTypes relationType;

        [AlfaDMember("Accessibility", "Accessibility", Accessibilities = Accessibilities.All, Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        /// <summary>
        /// The list for this row holds only properties that link the parent and the chosen class,
        /// which is why choosing a new class clears it.
        /// </summary>
        [AlfaDMember("Property", "Property", EditInExpand = ExpandEditModes.All, HasConverter = true, Description = "")]
        public string property;

        [AlfaDMember("Visualize", "Visualize", ShowInExpand = true, Group = "Custom Help", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bVisualize;

        #endregion Declarations
    }
}
