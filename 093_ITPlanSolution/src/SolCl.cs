namespace ITPlanSolution
{
	/// <summary>
	/// Names of the solution's meta-model classes that the code refers to; each constant holds the
	/// name it is called by.
	/// </summary>
	public static class SolCl
	{
		public const string ARIS_DBConnection = "ARIS_DBConnection";
		public const string Briritor_DBConnection = "Briritor_DBConnection";
		public const string BriritorLocalDatasetsConnection = "BriritorLocalDatasetsConnection";
		public const string CntxDummy = "CntxDummy";
		public const string GenericREST_DBConnection = "GenericREST_DBConnection";
		public const string NotificationMonitor = "NotificationMonitor";
	}
}
