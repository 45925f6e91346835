using System.Security.Claims;
using Microsoft.Identity.Client;

namespace SolnoLor.Code.Msal
{
	/// <summary>
	/// Builds the confidential client of the Microsoft authentication library from the Azure AD
	/// settings of the web.config (AuthenticationConfig), and names the library's account of a
	/// signed-in user.
	/// </summary>
	public static class MsalAppBuilder
	{
		public static IConfidentialClientApplication BuildConfidentialClientApplication()
		{
			return ConfidentialClientApplicationBuilder.Create(AuthenticationConfig.ClientId)
				.WithClientSecret(AuthenticationConfig.ClientSecret)
				.WithRedirectUri(AuthenticationConfig.RedirectUri)
				.WithAuthority(AuthenticationConfig.Authority)
				.Build();
		}

		/// <summary>
		/// The library's account id of the user: object id and tenant id of the sign-in's claims,
		/// "oid.tid"; null when the user carries no object id.
		/// </summary>
		public static string GetAccountId(ClaimsPrincipal aPrincipal)
		{
			string oid = aPrincipal?.FindFirst("http://schemas.microsoft.com/identity/claims/objectidentifier")?.Value ?? aPrincipal?.FindFirst("oid")?.Value;
			string tid = aPrincipal?.FindFirst("http://schemas.microsoft.com/identity/claims/tenantid")?.Value ?? aPrincipal?.FindFirst("tid")?.Value;
			if (string.IsNullOrEmpty(oid))
				return null;
			return oid + "." + tid;
		}
	}
}
