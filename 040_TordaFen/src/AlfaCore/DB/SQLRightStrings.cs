namespace AlfaCore.DB
{
	/// <summary>
	/// The SQL keyword of a right, as GRANT, DENY and REVOKE take it and the permission lists name it
	/// (TAKE_OWNERSHIP is "TAKE OWNERSHIP").
	/// </summary>
	public static class SQLRightStrings
	{
		public static string ToFriendlyString(this SQLRight right)
		{
			switch (right)
			{
				case SQLRight.TAKE_OWNERSHIP:
					return "TAKE OWNERSHIP";
				case SQLRight.VIEW_CHANGE_TRACKING:
					return "VIEW CHANGE TRACKING";
				case SQLRight.VIEW_DEFINITION:
					return "VIEW DEFINITION";
				default:
					return right.ToString();
			}
		}
	}
}
