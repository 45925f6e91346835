namespace ITPlanSolution
{
	/// <summary>
	/// Names of the architecture classes that information flows start or end at; each constant
	/// holds the name it is called by.
	/// </summary>
	public static class ArchitectureConstants
	{
		public const string Application = "Application";
		public const string Component = "Component";
		public const string SolutionApplication = "SolutionApplication";
		public const string SolutionComponent = "SolutionComponent";
	}
}
