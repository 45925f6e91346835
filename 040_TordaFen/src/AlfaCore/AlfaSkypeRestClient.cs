namespace AlfaCore
{
	/// <summary>
	/// Plain stand-in for the Skype for Business presence service (an outside sign-in and presence
	/// service that no part holds): no Skype configuration is kept, so the users' presence is not
	/// taken from Skype and the web pages do not load the Skype web SDK.
	/// </summary>
	public class AlfaSkypeRestClient
	{
		public AlfaSkypeRestClient(string aSkypeDomain, string aProxy, string anAutoDiscoveryEndpointPrefix)
		{
		}

		public static AlfaUserPresence GetUserPresenceType(AlfaModelSource ms)
		{
			return AlfaUserPresence.None;
		}

		public static bool IsSkypeSDKUsed(AlfaModelSource ms)
		{
			return false;
		}

		/// <summary>
		/// No Skype administrator account is configured: false, no integration info, no SDK, and the
		/// presence refresh interval of 60 seconds.
		/// </summary>
		public static bool SkypeAdminDefined(AlfaModelSource ms, out AlfaSkypeIntegrationInfo info, out bool useSDK, out int refreshPresenceSeconds)
		{
			info = null;
			useSDK = false;
			refreshPresenceSeconds = 60;
			return false;
		}

		/// <summary>
		/// No presence: an empty status.
		/// </summary>
		public string GetUserStatus(string aServiceUserId, string aServiceUserPassword, string aSkypeId, string aSelectedUser)
		{
			return "";
		}
	}
}
