namespace ITPlanSolution
{
	/// <summary>
	/// Names of the properties tagged on information flows and their owners; each constant holds the name it is called by.
	/// </summary>
	public static class TaggedProperty
	{
		public const string AssignedComponents = "AssignedComponents";
		public const string EndDate = "EndDate";
		public const string From = "From";
		public const string FromOwner = "FromOwner";
		public const string ID = "ID";
		public const string ObjectState = "ObjectState";
		public const string Proposed = "Proposed";
		public const string StartDate = "StartDate";
		public const string To = "To";
		public const string ToOwner = "ToOwner";
	}
}
