namespace ITPlanSolution
{
	/// <summary>
	/// Names of the meta-model attributes used by the platform, project and catalog handlers; each constant holds the name it is called by.
	/// </summary>
	public static class AttributeName
	{
		public const string CatalogID = "CatalogID";
		public const string Comments = "Comments";
		public const string Date = "Date";
		public const string EndDate = "EndDate";
		public const string HiddenLayers = "HiddenLayers";
		public const string HiddenTiers = "HiddenTiers";
		public const string ICTObject = "ICTObject";
		public const string Icon = "Icon";
		public const string Layer = "Layer";
		public const string Layers = "Layers";
		public const string Name = "Name";
		public const string ObjectID = "ObjectID";
		public const string Owner = "Owner";
		public const string PlatformTemplate = "PlatformTemplate";
		public const string Position = "Position";
		public const string Project = "Project";
		public const string Requestor = "Requestor";
		public const string StartDate = "StartDate";
		public const string Status = "Status";
		public const string Tier = "Tier";
		public const string Tiers = "Tiers";
		public const string Value = "Value";
	}
}
