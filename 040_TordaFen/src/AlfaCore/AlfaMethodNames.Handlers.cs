namespace AlfaCore
{
	public static partial class AlfaMethodNames
	{
		// the method types the engine dispatches to a presentation-object handler, as the solution's handlers name them
		public const string ON_GET_DATA = "OnGetData";
		public const string ON_ADD_INSTANCE = "OnAddInstance";
		public const string ON_CREATE_INSTANCE = "OnCreateInstance";
		public const string ON_DELETE_INSTANCE = "OnDeleteInstance";
		public const string ON_DUPLICATE_INSTANCE = "OnDuplicateInstance";
		public const string ON_EXECUTE_ACTION = "OnExecuteAction";
		public const string ON_BEFOREEDIT = "OnBeforeEdit";
		public const string ON_BEFORENAVIGATE = "OnBeforeNavigate";
	}
}
