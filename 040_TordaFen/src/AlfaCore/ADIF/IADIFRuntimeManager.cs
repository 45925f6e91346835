namespace AlfaCore.ADIF
{
	using QuanoLix;

	/// <summary>
	/// Runtime side of the ADIF scheme manager: finds a scheme and runs import and export
	/// schemes for buttons, batch utilities and the REST API (the design side is
	/// IADIFDesignManager).
	/// </summary>
	public interface IADIFRuntimeManager
	{
		ADIF_Scheme ReadScheme(string aName);
		void RunExport(ADIF_Button adifBtn, ADIF_Arguments args, AlfaStrArray tmpFiles);
		string RunImportWithoutFile(ADIF_Button adifBtn, ADIF_Arguments args);
		string RunImport(ADIF_Button adifBtn, ADIF_Arguments args);
		void RunImport_BatchUtility(ADIF_Arguments args);
		ErrorState RunImport_REST(ADIF_ImportScheme aScheme, ADIF_Arguments args);
		ErrorState RunExport_REST(ADIF_ExportScheme exportScheme, ADIF_Arguments args, string exportDir, ref string zipExportFile);
	}
}
