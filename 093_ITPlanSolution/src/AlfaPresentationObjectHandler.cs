using System;

namespace ITPlanSolution
{
	/// <summary>
	/// Names under which the methods of the presentation object handlers are registered: the
	/// handler class name and the event methods the presentation objects call.
	/// </summary>
	public static class AlfaPresentationObjectHandler
	{
		public const string SClassName = "PresentationObjectHandler";

		public const string MOnGetData = "OnGetData";
		public const string MOnExecuteAction = "OnExecuteAction";
		public const string MOnDetachInstance = "OnDetachInstance";
		public const string MOnDuplicateInstance = "OnDuplicateInstance";
	}
}
