namespace ITPlanSolution
{
	/// <summary>
	/// Names of the information-flow classes and of the column that names the base object in the
	/// information-flow lists (as COM_SOL_InformationFlows names it); each constant holds the name it is called by.
	/// </summary>
	public static class TaggedClasses
	{
		public const string InformationFlow = "InformationFlow";
		public const string Object = "Object";
		public const string ProposedInformationFlow = "ProposedInformationFlow";
	}
}
