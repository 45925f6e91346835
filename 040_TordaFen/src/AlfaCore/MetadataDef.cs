namespace AlfaCore
{
	/// <summary>
	/// The method types of a presentation-object handler, as the object-model metadata names them.
	/// </summary>
	public static class MetadataDef
	{
		public const string OMOnGetData = "OnGetData";
		public const string OMOnAddInstance = "OnAddInstance";
		public const string OMOnCreateInstance = "OnCreateInstance";
		public const string OMOnExecuteAction = "OnExecuteAction";
		public const string OMOnGetSelector = "OnGetSelector";
		public const string OMOnAfterEdit = "OnAfterEdit";
		public const string OMOnOpenPresentationDiagram = "OnOpenPresentationDiagram";
	}
}
