// Stand-in for Microsoft.Owin.Security.OpenIdConnect.OpenIdConnectAuthenticationNotifications (not
// served by NuGet): the handlers the OpenID Connect sign-in calls at each step.
using System;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.Owin.Security.Notifications;

namespace Microsoft.Owin.Security.OpenIdConnect
{
    /// <summary>
    /// Katana's class also has MessageReceived, absent here; these five default, as there, to a
    /// completed task.
    /// </summary>
    public class OpenIdConnectAuthenticationNotifications
    {
        public Func<AuthorizationCodeReceivedNotification, Task> AuthorizationCodeReceived { get; set; } = notification => Task.CompletedTask;

        public Func<AuthenticationFailedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>, Task> AuthenticationFailed { get; set; } = notification => Task.CompletedTask;

        public Func<RedirectToIdentityProviderNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>, Task> RedirectToIdentityProvider { get; set; } = notification => Task.CompletedTask;

        public Func<SecurityTokenReceivedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>, Task> SecurityTokenReceived { get; set; } = notification => Task.CompletedTask;

        public Func<SecurityTokenValidatedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>, Task> SecurityTokenValidated { get; set; } = notification => Task.CompletedTask;
    }
}
