namespace AlfaCore
{
	/// <summary>
	/// Names of the model methods that a custom explorer is given (the name and type that
	/// AlfaPresentationApp writes as literals for the same explorer method), and the method types
	/// that [AlfaMethod] gives beside the handler kind (AlfaClasses), by which the engine calls a
	/// handler's method.
	/// </summary>
	public static class AlfaMethodNames
	{
		public const string GetExplorerNodes = "GetExplorerNodes";
		public const string OnGetSubNodes = "OnGetSubNodes";
		// the method types the engine dispatches to a presentation-object handler
		public const string ON_GET_DATA = "OnGetData";
		public const string ON_ADD_INSTANCE = "OnAddInstance";
		public const string ON_CREATE_INSTANCE = "OnCreateInstance";
		public const string ON_DELETE_INSTANCE = "OnDeleteInstance";
		public const string ON_DUPLICATE_INSTANCE = "OnDuplicateInstance";
		public const string ON_EXECUTE_ACTION = "OnExecuteAction";
		public const string ON_BEFOREEDIT = "OnBeforeEdit";
		public const string ON_BEFORENAVIGATE = "OnBeforeNavigate";
		public const string OnButtonClick = "OnButtonClick";
		public const string OnDetachInstance = "OnDetachInstance";
		public const string OnEnterView = "OnEnterView";
		public const string OnExitView = "OnExitView";
		public const string OnGetControlData = "OnGetControlData";
		public const string OnGetPresentationData = "OnGetPresentationData";
		public const string OnProcess = "OnProcess";
		public const string OnMasterPropertyValueChanged = "OnMasterPropertyValueChanged";
	}
}
