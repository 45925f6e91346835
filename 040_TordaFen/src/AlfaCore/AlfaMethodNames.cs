namespace AlfaCore
{
	/// <summary>
	/// Names of the model methods that a custom explorer is given (the name and type that
	/// AlfaPresentationApp writes as literals for the same explorer method).
	/// </summary>
	public static partial class AlfaMethodNames
	{
		public const string GetExplorerNodes = "GetExplorerNodes";
		public const string OnGetSubNodes = "OnGetSubNodes";
	}
}
