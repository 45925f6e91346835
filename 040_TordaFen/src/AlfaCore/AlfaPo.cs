/*
 * Holds, as string constants, the name of the presentation object handler type and of the eight
 * methods that can be dispatched to it: getting data, adding, creating, deleting or duplicating an
 * instance, executing an action, and the before-edit and before-navigate steps.
 */
namespace AlfaCore
{
	/// <summary>
	/// The presentation-object handler type and the method types the engine dispatches to it.
	/// </summary>
	public static class AlfaPo
	{
		public const string PresentationObjectHandler = "PresentationObjectHandler";
		public const string PresentationObjectHandler_OnGetData = "OnGetData";
		public const string PresentationObjectHandler_OnAddInstance = "OnAddInstance";
		public const string PresentationObjectHandler_OnCreateInstance = "OnCreateInstance";
		public const string PresentationObjectHandler_OnDeleteInstance = "OnDeleteInstance";
		public const string PresentationObjectHandler_OnDuplicateInstance = "OnDuplicateInstance";
		public const string PresentationObjectHandler_OnExecuteAction = "OnExecuteAction";
		public const string PresentationObjectHandler_OnBeforeEdit = "OnBeforeEdit";
		public const string PresentationObjectHandler_OnBeforeNavigate = "OnBeforeNavigate";
	}
}
