namespace AlfaCore
{
	/// <summary>
	/// Names of the members through which a definition uses another one, as the meta-model analyzer
	/// records them (the member names of the using objects, like the "EditView" or "Items" literals
	/// passed beside them).
	/// </summary>
	public static class DefDescrString
	{
		public const string Function = "Function";
		public const string ObjectSelector = "ObjectSelector";
		public const string ObjectView = "ObjectView";
		public const string Report = "Report";
		public const string ShapeTemplate = "ShapeTemplate";
		public const string VisibilityCondition = "VisibilityCondition";
		public const string VisibilityConditions = "VisibilityConditions";
	}
}
