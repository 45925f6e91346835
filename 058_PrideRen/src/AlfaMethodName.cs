namespace PrideRen
{
	/// <summary>
	/// Method types the engine dispatches to a presentation-object handler.
	/// </summary>
	public static class AlfaMethodName
	{
		public const string OnGetData = "OnGetData";
		public const string OnDeleteInstance = "OnDeleteInstance";
		public const string OnDuplicateInstance = "OnDuplicateInstance";
		public const string OnExecuteAction = "OnExecuteAction";
		public const string OnMoveItem = "OnMoveItem";
		public const string OnCanDropItem = "OnCanDropItem";
	}
}
