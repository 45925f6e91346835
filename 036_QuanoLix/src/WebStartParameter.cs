/*
 * Defines the string keys of the web start parameters as constants, covering messages, access,
 * user type, profile, object, view and CID; the class holds no state.
 */
using System;

namespace QuanoLix
{
	/// <summary>
	/// Summary für WebStartParameter.
	/// </summary>
	public class WebStartParameter
	{
		public WebStartParameter() { }

		public const string WebMessage = "WebMessage";
		public const string WorkMessage = "WorkMessage";
		public const string ExternalAccess = "ExternalAccess";
		public const string AccessType = "AccessType";
		public const string Bookmark = "Bookmark";
		public const string UserType = "UserType";
		public const string Profile = "Profile";
		public const string Object = "Object";
		public const string View = "View";
		public const string CID = "CID";
	} 
}
