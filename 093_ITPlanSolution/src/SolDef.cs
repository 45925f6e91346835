namespace ITPlanSolution
{
	/// <summary>
	/// Names of the meta-model classes, properties and data set columns that the cost centre code
	/// reads and writes; each constant holds the name it is called by.
	/// </summary>
	public static class SolDef
	{
		public const string Allocation = "Allocation";
		public const string CCA = "CCA";
		public const string CostCentre = "CostCentre";
		public const string CostCentreAllocation = "CostCentreAllocation";
		public const string CostCentreType = "CostCentreType";
		public const string CostTypes = "CostTypes";
		public const string DBAllocation = "DBAllocation";
		public const string Deployment = "Deployment";
		public const string ERPCostCentreID = "ERPCostCentreID";
		public const string ERPInstanceID = "ERPInstanceID";
		public const string EndDate = "EndDate";
		public const string EqualAllocation = "EqualAllocation";
		public const string Name = "Name";
		public const string Network = "Network";
		public const string Object = "Object";
		public const string Project = "Project";
		public const string StartDate = "StartDate";
		public const string Stereotype = "Stereotype";
		public const string Type = "Type";
		public const string Version = "Version";
	}
}
