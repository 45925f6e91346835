namespace AlfaCore
{
	/// <summary>
	/// Kind of a view document. A customized view is stored under its base name with the suffix
	/// "_" + Customized (see AlfaViewManager, which names it "..._Customized").
	/// </summary>
	public enum AlfaDocumentType
	{
		Customized
	}
}
