namespace AlfaCore
{
	public partial class AlfaMSAlias
	{
		/// <summary>
		/// True for an alias of a remote model source (the alias file's IsRemote attribute); the web
		/// application opens local aliases only.
		/// </summary>
		public bool IsRemote { get; set; }

		/// <summary>
		/// The seconds the internal web browser may take to render a publication: the alias's report
		/// execution timeout, else (an alias without one) the runtime's report execution timeout.
		/// </summary>
		public int PublicationTimeoutSeconds => serverOptions.ReportExecutionTimeout ?? (int)AlfaRunTimeEnv.ReportExecutionTimeout.GetValueOrDefault().TotalSeconds;
	}
}
