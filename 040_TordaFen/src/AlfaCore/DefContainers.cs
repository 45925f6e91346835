/*
 * Holds string constants naming the definition containers, one per kind of definition. The string
 * values, not the constant names, are what gets compared, and several differ from their names.
 * Being const, each value is compiled into every referencing assembly, so changing one requires
 * rebuilding those callers.
 */
using QuanoLix;


namespace AlfaCore
{
	public class DefContainers
	{
		/// <summary>
		/// The value is spelled "AppBookMarks", which differs from the constant name.
		/// </summary>
		public const string AppBokkmarks	= "AppBookMarks";
		public const string Applications	= "Applications";
		public const string Explorers		= "Explorers";
		public const string Workspaces		= "Workspaces";
		public const string Views			= "Views";
		/// <summary>
		/// The value is singular ("EditView") although the constant name is plural.
		/// </summary>
		public const string EditViews		= "EditView";
		public const string CustomEditors	= "CustomEditors";
		public const string ClassSettings	= "ClassSettings";
		public const string Presentations	= "Presentations";
		public const string Monitors		= "Monitors";
		public const string XmlObjects		= "XmlObjects";
		public const string BusinessFunctions = "BusinessFunctions";
		public const string ObjectViews		= "ObjectViews";
		public const string ContentAreas	= "ContentAreas";
		public const string TextTemplates	= "TextTemplates";

		public const string IconGroups	    = "IconGroups";
		public const string Icons	        = "Icons";
		public const string Wizards	        = "Wizards";
		public const string ViewSchemes	    = "ViewSchemes";
		public const string SolutionManagers = "SolutionManagers";
		public const string Styles = "Styles";
		public const string Selectors = "Selectors";
		public const string WorkflowTemplates = "WorkflowTemplates";
        public const string Reports = "Reports";
        public const string ReportFolders = "ReportFolders";
        public const string Publications = "Publications";
        public const string Classes = "Classes";
        public const string Enumerations = "Enumerations";
        public const string PropertyGroups = "PropertyGroups";
        public const string DataWorkbenchReportGroups = "DataWorkbenchReportGroups";

        public const string DecisionTrees = "DecisionTrees";
        public const string UserProfiles = "UserProfiles";
        public const string VisualizationItems = "VisualizationItems";
        public const string Actions = "Actions";
        public const string ADIFSchemes = "ADIFSchemes";
        public const string ReferenceDataObjects = "ReferenceDataObjects";
        public const string Assemblies = "Assemblies";
        public const string Surveys = "Surveys";
        /// <summary>
        /// The value is "GUISchemes" while the constant name is singular.
        /// </summary>
        public const string GuiScheme = "GUISchemes";
        /// <summary>
        /// The value is "DiagramItemTemplates"; it is not the same string as DiagramDefinitions
        /// below.
        /// </summary>
        public const string Diagrams = "DiagramItemTemplates";
        public const string DbViews = "DbViews";
        public const string Widgets = "Widgets";

        /// <summary>
        /// The value uses the uppercase prefix "APICultures".
        /// </summary>
        public const string ApiCultures = "APICultures"; 
        /// <summary>
        /// The value has no prefix and is just "EventTemplates".
        /// </summary>
        public const string AEMF_EventTemplates = "EventTemplates";

        public const string Conditions = "Conditions";
        public const string DiagramDefinitions = "DiagramDefinitions";

        public const string LicenseTemplates = "LicenseTemplates";

        public const string ResourceBundles = "ResourceBundles";


        public const string DataWorkbenches = "DataWorkbenches";
        public const string GlobalFilterParams = "GlobalFilterParams";

        public const string GuidedDataViews = "GuidedDataViews";

        public const string CategorizedVisualItems = "CategorizedVisualItems";

        public const string MultiWSConfigurations = "MultiWSConfigurations";
        public const string UIThemes = "UIThemes";
        public const string UIGroups = "UIGroups";
	}
}
