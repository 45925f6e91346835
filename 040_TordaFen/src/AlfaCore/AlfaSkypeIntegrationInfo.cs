namespace AlfaCore
{
	/// <summary>
	/// The Skype for Business service account and endpoint the presence is read with (see the plain
	/// stand-in AlfaSkypeRestClient, which keeps none).
	/// </summary>
	public class AlfaSkypeIntegrationInfo
	{
		public string SkypeDomain { get; set; } = "";
		public string Proxy { get; set; } = "";
		public string AutoDiscoveryEndpointPrefix { get; set; } = "";
		public string SkypeUserId { get; set; } = "";
		public string SkypeUserPwd { get; set; } = "";
	}
}
