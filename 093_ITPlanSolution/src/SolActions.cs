namespace ITPlanSolution
{
	/// <summary>
	/// Names of the solution's view actions that handlers compare the action name with; each
	/// constant holds the name it is called by.
	/// </summary>
	public static class SolActions
	{
		public const string AddUserProfiles = "AddUserProfiles";
		public const string ClearUserProfiles = "ClearUserProfiles";
		public const string ToggleReadOnly = "ToggleReadOnly";
	}
}
