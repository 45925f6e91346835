namespace ITPlanSolution
{
	/// <summary>
	/// Names of the standard buttons of the solution's presentation objects, as FindButtonByName and
	/// the action infos name them.
	/// </summary>
	public static class SolBt
	{
		public const string Create = "Create";
		public const string CreateAsCopy = "CreateAsCopy";
		public const string Edit = "Edit";
	}
}
