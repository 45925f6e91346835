using QuanoLix;
using AlfaCore;
using SolnoLor.Code.Msal;
using Microsoft.Identity.Client;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.Notifications;
using Microsoft.Owin.Security.OpenIdConnect;
using Owin;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace SolnoLor
{
	/// <summary>
	/// Provides a class that pertains to the setup of Microsoft authentication 
	/// library.
	/// </summary>
	public class Startup
	{
		/// <summary>
		/// If forms authentication is enabled, this filter sets the filter to stop 
		/// recurring OWIN initializations.
		/// </summary>
		private static readonly bool IsFormsEnabled = System.Web.Security.FormsAuthentication.IsEnabled;

		/// <summary>
		/// Initiates the sign in call.
		/// </summary>
		/// <param name="app">An IApp Builder instance.</param>
		public void ConfigureAuth(IAppBuilder app)
		{
			//No hay modelo, todavía. El cookie authentication es común para todos los modos, evidentemente.
			if(AlfaCore.AlfaRunTimeEnv.ModelSource == null)
			{
				//No hay acceso al modelo
				LogHelper.WriteError(LogSubjects.Error, "Configure Authentication for AAD not possible, System is not initialized");
			}
			else if(Startup.IsFormsEnabled && AlfaCore.AlfaRunTimeEnv.Alias.AuthConfiguration.AuthenticationMode == Authentication.AuthenticationModes.SSO_AAD)
			{ // it is external OAthentications
				app.SetDefaultSignInAsAuthenticationType(CookieAuthenticationDefaults.AuthenticationType);
				app.UseCookieAuthentication(new CookieAuthenticationOptions { });

				app.UseOAuth2CodeRedeemer(
					new OAuth2CodeRedeemerOptions
					{
						ClientId = Code.Msal.AuthenticationConfig.ClientId,
						ClientSecret = Code.Msal.AuthenticationConfig.ClientSecret,
						RedirectUri = Code.Msal.AuthenticationConfig.RedirectUri
					});
				app.UseOpenIdConnectAuthentication(
						new OpenIdConnectAuthenticationOptions
						{
							Authority = Code.Msal.AuthenticationConfig.Authority,
							ClientId = Code.Msal.AuthenticationConfig.ClientId,
							RedirectUri = Code.Msal.AuthenticationConfig.RedirectUri,
							PostLogoutRedirectUri = Code.Msal.AuthenticationConfig.PostLogoutRedirectUri,
							Scope = "openid profile offline_access",

							TokenValidationParameters = new TokenValidationParameters()
							{
								ValidateIssuer = false
							},

							Notifications = new OpenIdConnectAuthenticationNotifications()
							{
								AuthorizationCodeReceived = OnAuthorizationCodeReceived,
								AuthenticationFailed = OnAuthenticationFailed,
								RedirectToIdentityProvider = OnRedirectToIdentityProvider,
								SecurityTokenReceived = SecurityTokenReceived,
								SecurityTokenValidated = SecurityTokenValidated,
							},
							CookieManager = new Code.Msal.SameSiteCookieManager(new Microsoft.Owin.Host.SystemWeb.SystemWebCookieManager())
						});
			}
		}

		private Task SecurityTokenValidated(
			SecurityTokenValidatedNotification<Microsoft.IdentityModel.Protocols.OpenIdConnect.OpenIdConnectMessage, OpenIdConnectAuthenticationOptions> arg)
		{
			return Task.CompletedTask;
		}

		private Task SecurityTokenReceived(
			SecurityTokenReceivedNotification<Microsoft.IdentityModel.Protocols.OpenIdConnect.OpenIdConnectMessage, OpenIdConnectAuthenticationOptions> arg)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Adds a parameter to the message sent to the identity provider.
		/// </summary>
		/// <param name="arg">The notification.</param>
		/// <returns></returns>
		private Task OnRedirectToIdentityProvider(RedirectToIdentityProviderNotification<Microsoft.IdentityModel.Protocols.OpenIdConnect.OpenIdConnectMessage, OpenIdConnectAuthenticationOptions> arg)
		{
			arg.ProtocolMessage.SetParameter("myNewParameter", "its Value");
			return Task.CompletedTask;
		}//OnRedirectToIdentityProvider

		/// <summary>
		/// Redeems the authorization code and signs the user in with forms authentication.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <returns></returns>
		private async Task OnAuthorizationCodeReceived(AuthorizationCodeReceivedNotification context)
		{
			var clientApp = Code.Msal.MsalAppBuilder.BuildConfidentialClientApplication();
			var result = await clientApp.AcquireTokenByAuthorizationCode(new string[] { }, context.Code).ExecuteAsync();

			// assumes system would use tenant ID as a unique user identifier.
			HttpContext.Current.Items["ParentOid"] = result.Account.HomeAccountId.ObjectId;
			HttpContext.Current.Items["ParentTid"] = result.Account.HomeAccountId.TenantId;

			//mandatory to properly authorize user as we use System.Web.Authorize attribute
			string userName = result.Account.Username;
			System.Web.Security.FormsAuthentication.SetAuthCookie(userName, false);
		}//OnAuthorizationCodeReceived

		/// <summary>
		/// If errors occur in authentication, this signals a redirect to the main page.
		/// </summary>
		/// <param name="notification">Provides an argument context.</param>
		/// <returns>Returns a complete task.</returns>
		/// <remarks>
		/// Handle failed authentication requests by redirecting the user to the home page 
		/// with an error in the query string.
		/// </remarks>
		private Task OnAuthenticationFailed(AuthenticationFailedNotification<Microsoft.IdentityModel.Protocols.OpenIdConnect.OpenIdConnectMessage, OpenIdConnectAuthenticationOptions> notification)
		{
			notification.HandleResponse();
			notification.Response.Redirect("/SystemError.aspx");
			return Task.FromResult(0);
		}//OnAuthenticationFailed

		public void Configuration(IAppBuilder app)
		{
			ConfigureAuth(app);
		}
	}//public class Startup
}//namespace SolnoLor
