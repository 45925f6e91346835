/*
 * Lays out the property grid for a configured report. Each field's AlfaDMember attribute names the
 * caption, the report property the row is bound to, and how the row may be edited. Most rows
 * combine ExpandEditModes.ReadOnly with All, while ID and View use ReadOnly alone. Several rows
 * share a Group value, for example Offline Execution Settings or Data Workbench Settings. Tech
 * Info and Data Capture Settings point at nested templates by a type and assembly string.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	[AlfaClass("AlfaDesignTemplate", true)]
	public class AlfaReportDesignTemplate
	{
		/// <summary>
		/// Name and Caption bind different properties, Name and CaptionRealValue, so editing the
		/// caption never changes the name.
		/// </summary>
		[AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Enter a unique name for the report. The name should not contain special characters or white spaces. It is used to identify the report in technical processes, for example when merging report configurations.")]
		public string name;
		[AlfaDMember("Caption", "CaptionRealValue", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Specify a caption for the report. The caption of the report may exceed the conventional 64 character limit.")]
		public string caption;
		[AlfaDMember("Usage Guideline", "UsageGuideline", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specify a usage guideline for the report. ")]
		public string usageGuideline;
		[AlfaDMember("Technical Comment", "TechComment", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Specify a comment for the report.")]
		public string techComment;
		[AlfaDMember("Business Problem Statement", "BusinessComment", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specify a business problem statement for the report.")]
		public string bussComment;
		/// <summary>
		/// This is the only row that pairs IsEditable = false and IsReadOnly = true with
		/// EditInExpand set to ReadOnly alone. It is bound to InstanceId.
		/// </summary>
		[AlfaDMember("ID", "InstanceId", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly, IsReadOnly = true, Description = "The ID can not be changed. It is displayed for informational purpose only.")]
		public string id;
		[AlfaDMember("Description", "Description", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter a description about the external report.")]
		public string descr;
		[AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Specify the location of an external help file with the following syntax:  CUSTOM_HELP:<URL> For example: CUSTOM_HELP:http://helphost/report1.html.")]
		public string helpIndex;
		/// <summary>
		/// Briritor Query and Query as Text both bind to Query. They are two editors for one value,
		/// and a change in either one replaces the other.
		/// </summary>
		[AlfaDMember("Briritor Query", "Query", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Description = "Use the Briritor Query Builder to define an Briritor query for a configured report for which the Type attribute is set to Query.")]
		public string sql;
		/// <summary>
		/// Binds NativeSql instead of Query, so the native SQL text is kept apart from the value
		/// shared by Briritor Query and Query as Text. It also uses the SQLEditor rather than the
		/// AQLEditor.
		/// </summary>
		[AlfaDMember("Native SQL Query", "NativeSql", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "Define a native SQL query for a report of the Type NativeSQL using a text editor.")]
		public string nativeSql;
		[AlfaDMember("Query as Text", "Query", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Define a query for a report using a text editor.")]
		public string sqlAsText;
		/// <summary>
		/// The REST API and AlfaBot flags are plain editable bools with no EditInExpand setting,
		/// unlike most rows in this template.
		/// </summary>
		[AlfaDMember("Applicable for REST API", "ApplicableForApi", IsEditable = true)]
		public bool bApplyApi;
		[AlfaDMember("Applicable for AlfaBot", "ApplicableForAlfaBot", IsEditable = true)]
		public bool bApplyForAlfaBot;
		/// <summary>
		/// Base Object Query binds its own BaseRefQuery property, separate from Query, and is
		/// edited as plain text.
		/// </summary>
		[AlfaDMember("Base Object Query", "BaseRefQuery", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Define a query that returns 1 record with a base object for report.")]
		public string baseRefQuery;
		/// <summary>
		/// Going by the descriptions of the rows below, AlfaReport.Types decides which of them
		/// apply: URL for Extern, Category for Query, Object View Presentation Type for ObjectView,
		/// and Report Template for Custom.
		/// </summary>
		[AlfaDMember("Type", "Type", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Select Extern for a report that is created by external reporting tools and referenced via its URL, Query for an Briritor query-based report, NativeSQL for a report based on a native SQL query, ObjectView to define a report displaying an object profile or object cockpit, or Custom to define a graphic representation of a report or a data capture matrix. NOTE: Unknown is the technical value for an undefined value. You should not select Unknown because it will not allow you to specify a valid report.")]
		public AlfaReport.Types type;
		/// <summary>
		/// Read-only row with an empty Description and no EditInExpand setting.
		/// </summary>
		[AlfaDMember("User Activity Type", "UserActivityType", IsReadOnly = true, Description = "")]
		public FunctionUsageType uaType;
		[AlfaDMember("Object View Presentation Type", "ObjectViewMode", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "For reports of the Type ObjectView only: If you select ObjectView, the report displays the object profile selected with the property View. If you select Cockpit, the object cockpit assigned to the object profile is displayed by default.")]
		public ObjectViewMode presMode;
		/// <summary>
		/// Shows AlfaReport.States as read-only. MappingInfoArrayDescriptor compares the same enum
		/// against Active on an entry's top parent to lock that entry's mapping rows.
		/// </summary>
		[AlfaDMember("Report State", "State", IsEditable = false, IsReadOnly = true, Description = "The object state of the external report.")]
		public AlfaReport.States objectState;
		/// <summary>
		/// Bound to AlfaUIBehaviour and, like Report State, has both IsEditable = false and
		/// IsReadOnly = true.
		/// </summary>
		[AlfaDMember("Selector Behavior", "AlfaUIBehaviour", IsEditable = false, IsReadOnly = true, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "The visibility of the report in report selectors.")]
		public AlfaUIReportBehaviourTypes alfaUIBehaviour;
		/// <summary>
		/// View has EditInExpand set to ReadOnly without All and uses a text editor. Object View,
		/// on the next row, binds ObjectView through a converter instead.
		/// </summary>
		[AlfaDMember("View", "View", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string view;
		[AlfaDMember("Object View", "ObjectView", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All)]
		public string objectView;
		[AlfaDMember("Report Template", "Template", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "For reports of the Type Custom only: Select ITMAP_TableReport to create a matrix report to capture business supports or Relationships_TableReport to create a matrix report to capture object relationships. For graphic representations of report results, the Template field must be left empty.")]
		public string template;
		[AlfaDMember("Can Create Express View", "CanCreateExpressView", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All)]
		public bool bExpressView;
		[AlfaDMember("Execute on Enter", "ExecuteOnEnter", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All)]
		public bool bExecuteOnEnter;
		/// <summary>
		/// Execute Offline is outside the Offline Execution Settings group, which holds the three
		/// int rows that follow it.
		/// </summary>
		[AlfaDMember("Execute Offline", "ExecuteOffline", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Execute report on Briritor Server, while other activities may be performed in the application.")]
		public bool ExecuteOffline;
		/// <summary>
		/// The completion message, the retention time in hours and the estimated execution time in
		/// minutes are int rows in the same group.
		/// </summary>
		[AlfaDMember("Offline Completion Message", "OfflineExecutionCompletionMessage", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Group = "Offline Execution Settings", Description = "Message displayed to a user when offline execution is finished.")]
		public int OfflineExecutionCompletionMessage;
		[AlfaDMember("Offline Result Retention Time", "OfflineResultRetentionTime", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Group = "Offline Execution Settings", Description = "Time to keep offline execution results in hours.")]
		public int OfflineResultRetentionTime;
		[AlfaDMember("Estimated Execution Time", "EstimatedExecutionTime", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Group = "Offline Execution Settings", Description = "Estimated report execution time in minutes")]
		public int EstimatedExecutionTime;
		/// <summary>
		/// Base Classes pairs IsEditable = false with the AlfaStrArray editor type.
		/// </summary>
		[AlfaDMember("Base Classes", "BaseClasses", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Define the object classes that must be available to run the report.")]
		public AlfaStrArray baseClasses;
		/// <summary>
		/// Binds ApplyToClass through a converter. Its description asks for it to stay empty when
		/// the report serves data workbenches, which corresponds to choosing Access or NoAccess in
		/// Accessible for Data Workbenches below.
		/// </summary>
		[AlfaDMember("Apply to Class", "ApplyToClass", HasConverter = true, IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Select an object class to refer to a single object of the selected object class in the report. This parameter is mandatory for reports of the Type ObjectView. For reports of the Type Custom or Query, set this parameter when you plan to use the parameter :BASE, referring to the current object, in the Briritor query of the report. Do not define this attribute if this configured report is to be used in the context of data workbenches. In this case, the report must use the @BASES parameter to process the list of objects provided by the data workbench.")]
		public string applyToClasses;
		/// <summary>
		/// URL is the only row in the BI Report group.
		/// </summary>
		[AlfaDMember("URL", "Url", Group = "BI Report", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "For reports of the Type Extern only: Enter the URL targeting the location where the relevant external report is located.")]
		public string url;
		[AlfaDMember("Category", "Category", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, HasConverter = true, Description = "For reports of the Type Query only. Select one of the categories available in the drop-down field and configured in the XML object UseCaseCategories. Selecting a category determines for which use cases the report will be visible. Leave this attribute empty if this report is not intended for any of the use cases configured in the XMl object UseCaseCategories.")]
		public string category;
		/// <summary>
		/// Sets Accessibilities = All here. The report folder template leaves this unset, and its
		/// descriptor refuses Protected.
		/// </summary>
		[AlfaDMember("Accessibility", "Accessibility",  Accessibilities = Accessibilities.All, Description = "Select one of the predefined types.")]
		public AlfaAccessibility accessibility;
		[AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
		public Visibility visibility;
		/// <summary>
		/// Opens the nested template ZendeLin.IxviDexInfoTemplate, the same template the report
		/// folder rows use for Tech Info.
		/// </summary>
		[AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This attribute should not be edited.")]
		public int techInfo;
		/// <summary>
		/// Publications pairs AlfaObjIdListEdit with IsEditable = false, the same combination as
		/// the Mappings row of MappingInfoArrayTemplate.
		/// </summary>
		[AlfaDMember("Publications", "PublicationDefs", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.AlfaObjIdListEdit, Description = "Defines an ordered list of publications.")] public AlfaStrArray publications;
		[AlfaDMember("Parameter", "Parameters", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Used to store additional information to the report.")]
		public string parameters;
		[AlfaDMember("Analysis Mode", "AnalysisMode", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Define navigation to analysis mode.")]
		public AlfaReport.AnalysisModes eAnalysisMode;
		/// <summary>
		/// Chart Views Mode and Custom Chart View Base Class make up the Custom Chart View group.
		/// The base class is chosen through a converter and is not editable in place.
		/// </summary>
		[AlfaDMember("Chart Views Mode", "ChartViewMode", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Defines whether the SQL Report View should be created with the Chart Views. And if so, should it be menu ot tabs.", Group = "Custom Chart View")]
		public string chartViewsMode;
		[AlfaDMember("Custom Chart View Base Class", "CustomChartViewBaseClass", HasConverter = true,  IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Define the class of the main data-set objects.", Group = "Custom Chart View")]
		public string customChartViewBaseClass;
		/// <summary>
		/// Database Restricted User binds DbRestrictedUser through a converter, with IsEditable =
		/// false.
		/// </summary>
		[AlfaDMember("Database Restricted User", "DbRestrictedUser", HasConverter = true, IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Define the class of the main data-set objects.")]
		public string dbRestrictedUser;
		/// <summary>
		/// Data Capture Settings opens its own nested template, named by the type string given
		/// here.
		/// </summary>
		[AlfaDMember("Data Capture Settings", "DataCaptureInfo", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignTemplate = "ZendeLin.AlfaDataCaptureInfoDesignTemplaste,ZendeLin", Description = "Settings enabling the data capture functionalities.")]
		public int dataCaptureInfo;
		/// <summary>
		/// Accessible for Data Workbenches and Data Workbench Configured Report Group make up the
		/// Data Workbench Settings group. The group row has no EditInExpand setting and binds
		/// DataWorkbenchGroup through a converter.
		/// </summary>
		[AlfaDMember("Accessible for Data Workbenches", "DataWorkbenchAccessibility", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Group = "Data Workbench Settings", Description = "If the report shall be used in the context of data workbenches, select Access if the report shall generally be available for data workbenches except where access is explicitly revoked via class settings. Select NoAccess if the report shall generally not be available for data workbenches except where access is explicitly granted via class settings.  If Access or NoAccess is selected, do not define the Apply to Class attribute for this configured report. In this case, the report must use the @BASES parameter to process the list of objects provided by the data workbench. Select Undefined if this report is not relevant for data workbenches.")]
		public DataWorkbenchReportAccessRight dwAccessibility;
		[AlfaDMember("Data Workbench Configured Report Group", "DataWorkbenchGroup", HasConverter = true, IsEditable = false, Group = "Data Workbench Settings", Description = "Assign this configured report to a data workbench configured report group to make it eligible for use in data workbenches. If access permissions are defined for the user profile, then the report will be available in the data workbench in the Visualize menu below the data workbench configured group.")]
		public string dwGroup;
	}
}
