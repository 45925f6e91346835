namespace ITPlanSolution
{
	/// <summary>
	/// Names of the meta-model; ClassName holds the class names, each constant the name it is
	/// called by.
	/// </summary>
	public static class ModelDefinitions
	{
		public static class ClassName
		{
			public const string Person = "Person";
			public const string Workflow = "Workflow";
			public const string WorkflowStep = "WorkflowStep";
			public const string WorkflowTemplate = "WorkflowTemplate";
		}
	}
}
