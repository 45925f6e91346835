namespace AlfaCore
{
	/// <summary>
	/// The states a job run by the application server writes into the STATE property of its
	/// history entry (e.g. ALFA_MMUPDATE_HISTORY): the same texts the other jobs write there.
	/// </summary>
	public static class AlfaAppServerInterfaceManager
	{
		public const string EXECSTATE_RUNNING = "Running";
		public const string EXECSTATE_FINISHED = "Finished";
		public const string EXECSTATE_ERR = "Error";
	}
}
