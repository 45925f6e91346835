namespace AlfaCore
{
	/// <summary>
	/// Names of system classes of the meta-model (CntxExplorerRoot: the context class of a custom
	/// explorer, as AlfaPresentationApp writes it).
	/// </summary>
	public static class AlfaClasses
	{
		public const string CntxExplorerRoot = "CntxExplorerRoot";
	}
}
