namespace PrideRen
{
	/// <summary>
	/// Actions a diagram engine can be asked to run, numbered from 1.
	/// </summary>
	public enum DiagramEngineActionType
	{
		Rescan = 1,
		ActualizeGroup = 2,
		SubstituteNode = 3,
		GenerateNet = 4,
		GenerateDefaultObjects = 5,
		/// Actions of their own that the diagram handlers switch on (new values).
		DACCopyToClipboard = 6, DACGenerateModelDocument = 7, DACPrint = 8,
	}
}
