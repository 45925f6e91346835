namespace AlfaCore
{
	/// <summary>
	/// Kind names of model definitions as the meta-model analyzer records them in its usage data set
	/// (the same strings as the DefTypes kinds; inferred from the string cases the analyzer
	/// switches on beside these constants).
	/// </summary>
	public static class DefTypeString
	{
		public const string Application = "Application";
		public const string Explorer = "Explorer";
		public const string Workspace = "Workspace";
		public const string View = "View";
		public const string InstanceEditor = "InstanceEditor";
		public const string CustomEditor = "CustomEditor";
		public const string ClassSettings = "ClassSettings";
		public const string PresentationObject = "PresentationObject";
		public const string BusinessFunction = "BusinessFunction";
		public const string ObjectView = "ObjectView";
		public const string ObjectCockpit = "ObjectCockpit";
		public const string TextTemplate = "TextTemplate";
		public const string Wizard = "Wizard";
		public const string ViewScheme = "ViewScheme";
		public const string Selector = "Selector";
		public const string WorkflowTemplate = "WorkflowTemplate";
		public const string Report = "Report";
		public const string PropertyGroup = "PropertyGroup";
		public const string DecisionTree = "DecisionTree";
		public const string UserProfile = "UserProfile";
		public const string ADIFScheme = "ADIFScheme";
		public const string Diagram = "Diagram";
		public const string Widget = "Widget";
		public const string EventTemplate = "EventTemplate";
		public const string Condition = "Condition";
		public const string DataWorkbench = "DataWorkbench";
	}
}
