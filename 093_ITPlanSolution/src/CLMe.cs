namespace ITPlanSolution
{
	/// <summary>
	/// Names of the class handler methods that the solution binds with AlfaMethod; each constant
	/// holds the method name it is called by.
	/// </summary>
	public static class CLMe
	{
		public const string OnChangeMandates = "OnChangeMandates";
		public const string OnGetInstanceRights = "OnGetInstanceRights";
	}
}
