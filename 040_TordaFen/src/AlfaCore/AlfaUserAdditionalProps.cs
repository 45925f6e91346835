/*
 * Holds extra per-user values (a reference, the moment events were last checked and a bookmarks
 * order) together with constants naming the stored class and its properties.
 */
using QuanoLix;
using System;

namespace AlfaCore
{
	public class AlfaUserAdditionalProps
	{
		public const string CLASS_NAME = "ALFA_USER_ADDITIONAL_PROPS";

		public AlfaReference Reference { get; set; }
		public const string PROP_LASTCHECKEVENTSDATE = "LASTCHECKEVENTSDATE";
		public DateTime? LastCheckedEventsMoment { get; set; }
		public const string PROP_USER_REF = "USER_REF";
		public const string PROP_BOOKMARKS_ORDER = "BOOKMARKS_ORDER";
		public string BookmarksOrder { get; set; }

		public AlfaUserAdditionalProps()

		{
		}
	}
}
