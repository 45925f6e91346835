namespace AlfaCore
{
	/// <summary>
	/// Definition kind names compared with the analyzer's object types and used in string switches
	/// (constants, so they can stand in case labels); ExplorerDef is the XML tag of an explorer
	/// definition. Inferred from the callers in the meta-model analyzer.
	/// </summary>
	public static class AlfaDefType
	{
		public const string BusinessFunction = "BusinessFunction";
		public const string Condition = "Condition";
		public const string ContentArea = "ContentArea";
		public const string DataWorkbench = "DataWorkbench";
		public const string DataWorkbenchReportGroup = "DataWorkbenchReportGroup";
		public const string ExplorerDef = "ExplorerDef";
		public const string ObjectView = "ObjectView";
		public const string PropertyGroup = "PropertyGroup";
		public const string Report = "Report";
	}
}
