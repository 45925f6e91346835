namespace AlfaCore.RightsManagement
{
	/// <summary>
	/// A user defined function created for the batch execution of a local rights rule: its name
	/// (used to drop it again) and the names of its parameters, in their declared order.
	/// </summary>
	public record LocalRightUdfInfo(string FunctionName, string[] ParameterNames);
}
