/*
 * Gives attribute names of meta-model classes as string constants, grouped in one nested static
 * class per class, so code can name an attribute by constant instead of repeating a literal.
 */
namespace ITPlanSolution
{
	/// <summary>
	/// Names of the attributes of the meta-model classes, one nested class per class; each constant holds the name it is called by.
	/// </summary>
	public static class MetaAtt
	{
		/// <summary>
		/// These are const fields, so their values are compiled into every calling assembly;
		/// changing a string here takes effect elsewhere only after those callers are rebuilt.
		/// </summary>
		public static class ContractDeliverable
		{
			public const string ArchitectureElement = "ArchitectureElement";
			public const string Contract = "Contract";
			public const string Name = "Name";
		}

		/// <summary>
		/// Nested classes and the constants inside each are kept in alphabetical order, and each
		/// value matches its identifier.
		/// </summary>
		public static class ContractItem
		{
			public const string EndDate = "EndDate";
			public const string Name = "Name";
			public const string StartDate = "StartDate";
		}

		public static class ITStrategy
		{
			public const string ITStrategyMaps = "ITStrategyMaps";
		}

		public static class ITStrategyMap
		{
			public const string Folder = "Folder";
			public const string ITStrategy = "ITStrategy";
			public const string Name = "Name";
		}

		public static class ITStrategyMapFolder
		{
			public const string ITStrategy = "ITStrategy";
		}

		public static class ITStrategyRule
		{
			public const string ITStrategy = "ITStrategy";
			public const string Name = "Name";
			public const string SourceObjects = "SourceObjects";
			public const string TargetObjects = "TargetObjects";
		}

		public static class ITUnit
		{
			public const string Description = "Description";
			public const string Name = "Name";
		}

		public static class ValueNode
		{
			public const string Name = "Name";
		}
	}
}
