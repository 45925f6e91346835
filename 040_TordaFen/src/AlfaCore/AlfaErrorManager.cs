using System;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Logs the errors that the web client shows to its user: each logged error gets an id (the
	/// error state's Guid) under which the log keeps its message and stack, and the user is shown
	/// that id instead of the details.
	/// </summary>
	public static class AlfaErrorManager
	{
		/// <summary>
		/// Writes the error to the log under a new id, which it puts into the error state; an error
		/// state that has an id already keeps it.
		/// </summary>
		public static void LogError(ErrorState anErrorState)
		{
			if (anErrorState == null)
				return;
			if (string.IsNullOrEmpty(anErrorState.Guid))
				anErrorState.Guid = Guid.NewGuid().ToString();
			LogHelper.WriteError(LogSubjects.Presentation, "Error " + anErrorState.Guid + ": " + anErrorState.Message, anErrorState.Exception);
		}

		/// <summary>
		/// The text shown to the user for a logged error: where to find it, by its id.
		/// </summary>
		public static string GetErrorText(ErrorState anErrorState)
		{
			return string.Format(Tr.Translate("An error occurred. The administrator finds it in the log under the id {0}."), anErrorState.Guid);
		}
	}
}
