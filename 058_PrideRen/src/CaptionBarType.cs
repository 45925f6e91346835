using System;

namespace PrideRen
{
	/// <summary>
	/// Severity of a caption bar message.
	/// </summary>
	public enum CaptionBarType
	{
		Info = 0,
		Warning = 1,
		Error = 2,
		Exception = 3,
		/// Names that the callers use for Info (a plain message or result count).
		Normal = Info, Message = Info, Information = Info, INFO = Info, eInfo = Info, Hint = Info, General = Info,
		Caption = Info, MessageCaption = Info, Standard = Info, Text = Info, cbtTextBar = Info,
		/// Names that the callers use for Warning (e.g. the list is cut to its first rows).
		WARNING = Warning, YELLOW = Warning, Flickering = Warning, CommunicationPopup = Warning, Comment = Warning,
		/// Names that the callers use for Error.
		ERROR = Error, eError = Error, CBT_Error = Error,
		/// No meaning readable from the callers: the default Info.
		VisibleNonEditable = Info, CollapsedState = Info
	}
}
