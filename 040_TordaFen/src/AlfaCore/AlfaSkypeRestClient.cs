namespace AlfaCore
{
	/// <summary>
	/// Plain stand-in for the Skype for Business presence service (an outside sign-in and presence
	/// service that no part holds): no Skype configuration is kept, so the users' presence is not
	/// taken from Skype and the web pages do not load the Skype web SDK.
	/// </summary>
	public static class AlfaSkypeRestClient
	{
		public static AlfaUserPresence GetUserPresenceType(AlfaModelSource ms)
		{
			return AlfaUserPresence.None;
		}

		public static bool IsSkypeSDKUsed(AlfaModelSource ms)
		{
			return false;
		}
	}
}
