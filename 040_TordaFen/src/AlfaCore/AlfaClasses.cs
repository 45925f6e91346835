namespace AlfaCore
{
	/// <summary>
	/// Names of system classes of the meta-model (CntxExplorerRoot: the context class of a custom
	/// explorer, as AlfaPresentationApp writes it; the solution classes the extensions read and
	/// write) and the handler kinds that [AlfaClass] and [AlfaMethod] give as class type, by which
	/// the engine finds a handler (CreateCodeHandler, CreateSolutionManager: "SolutionManagerHandler").
	/// </summary>
	public static class AlfaClasses
	{
		public const string CntxExplorerRoot = "CntxExplorerRoot";

		public const string Organization = "Organization";
		public const string OrgaUnit = "OrgaUnit";
		public const string Person = "Person";
		public const string Project = "Project";
		public const string ProjectOrgaPool = "ProjectOrgaPool";
		public const string Skill = "Skill";
		public const string SkillRequest = "SkillRequest";
		public const string Task = "Task";

		public const string ADIF_ImportHandler = "ADIF_ImportHandler";
		public const string EditorHandler = "EditorHandler";
		public const string PresentationObjectHandler = "PresentationObjectHandler";
		public const string SolutionManagerHandler = "SolutionManagerHandler";
		public const string ViewHandler = "ViewHandler";
	}
}
