using System.Configuration;

namespace SolnoLor.Code.Msal
{
	/// <summary>
	/// Provides the settings of the Azure AD application used for the Microsoft
	/// authentication library, read from the appSettings of the web.config.
	/// </summary>
	public static class AuthenticationConfig
	{
		/// <summary>
		/// The application (client) id of the registered Azure AD application.
		/// </summary>
		public static string ClientId => ConfigurationManager.AppSettings["ida:ClientId"];

		/// <summary>
		/// The client secret of the registered Azure AD application.
		/// </summary>
		public static string ClientSecret => ConfigurationManager.AppSettings["ida:ClientSecret"];

		/// <summary>
		/// The address the identity provider returns to after sign in.
		/// </summary>
		public static string RedirectUri => ConfigurationManager.AppSettings["ida:RedirectUri"];

		/// <summary>
		/// The address the identity provider returns to after sign out; the redirect
		/// address when none is configured.
		/// </summary>
		public static string PostLogoutRedirectUri => ConfigurationManager.AppSettings["ida:PostLogoutRedirectUri"] ?? RedirectUri;

		/// <summary>
		/// The authority of the tenant: the AAD instance followed by the tenant
		/// ("common" when none is configured) and the v2.0 endpoint.
		/// </summary>
		public static string Authority
		{
			get
			{
				string instance = ConfigurationManager.AppSettings["ida:AADInstance"] ?? "https://login.microsoftonline.com/";
				string tenant = ConfigurationManager.AppSettings["ida:TenantId"] ?? "common";
				return instance.TrimEnd('/') + "/" + tenant + "/v2.0";
			}
		}
	}//public static class AuthenticationConfig
}//namespace SolnoLor.Code.Msal
