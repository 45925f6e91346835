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
		/// state that has an id already keeps it. Returns the text written (null without an error
		/// state).
		/// </summary>
		public static string LogError(ErrorState anErrorState)
		{
			if (anErrorState == null)
				return null;
			if (string.IsNullOrEmpty(anErrorState.Guid))
				anErrorState.Guid = Guid.NewGuid().ToString();
			string message = "Error " + anErrorState.Guid + ": " + anErrorState.Message;
			LogHelper.WriteError(LogSubjects.Presentation, message, anErrorState.Exception);
			return message;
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
