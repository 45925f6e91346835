namespace ITPlanSolution
{
	/// <summary>
	/// Definitions of the meta-model classes, one nested class per class: Class holds the class name, the other constants the names of its attributes and associations.
	/// </summary>
	public static class MetaDef
	{
		public static class ContractItem
		{
			public const string Cost = "Cost";
			public const string Currency = "Currency";
			public const string MonthlyCost = "MonthlyCost";
		}

		public static class ITStrategyMap
		{
			public const string ITStrategy = "ITStrategy";
		}

		public static class ITStrategyMapFolder
		{
			public const string Class = "ITStrategyMapFolder";
			public const string ITStrategy = "ITStrategy";
		}

		public static class ITStrategyRule
		{
			public const string Name = "Name";
			public const string SourceObjects = "SourceObjects";
			public const string TargetObjects = "TargetObjects";
		}

		public static class ITUnit
		{
			public const string BelongsTo = "BelongsTo";
			public const string Class = "ITUnit";
			public const string ConsistsOf = "ConsistsOf";
			public const string Name = "Name";
		}

		public static class ValueNode
		{
			public const string Name = "Name";
		}
	}
}
