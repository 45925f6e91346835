// Stand-in for Okta.AspNetCore's AddOktaMvc (not served by NuGet): registers the "OpenIdConnect" scheme
// with ASP.NET Core's OpenID Connect handler (authorization code flow against the Okta issuer); the
// sign-in itself is done by that handler and the Okta server, nothing is granted here.
using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Okta.AspNet.Abstractions;

namespace Okta.AspNetCore
{
    public static class OktaAuthenticationOptionsExtensions
    {
        public static AuthenticationBuilder AddOktaMvc(this AuthenticationBuilder builder, OktaMvcOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            // This stub rejects only a blank Okta domain, unlike Okta.AspNetCore, which also
            // rejects a domain that does not start with https.
            if (string.IsNullOrWhiteSpace(options.OktaDomain))
            {
                throw new ArgumentException("The Okta domain is not set.", nameof(options));
            }
            if (string.IsNullOrWhiteSpace(options.ClientId))
            {
                throw new ArgumentException("The Okta client id is not set.", nameof(options));
            }

            string issuer = GetIssuer(options);
            return builder.AddOpenIdConnect(OpenIdConnectDefaults.AuthenticationScheme, oidc =>
            {
                oidc.Authority = issuer;
                oidc.ClientId = options.ClientId;
                oidc.ClientSecret = options.ClientSecret;
                oidc.ResponseType = OpenIdConnectResponseType.Code;
                oidc.UsePkce = true;
                oidc.SaveTokens = true;
                oidc.GetClaimsFromUserInfoEndpoint = true;
                oidc.TokenValidationParameters.NameClaimType = "name";
                oidc.Scope.Clear();
                foreach (string scope in options.Scope ?? new[] { "openid" })
                {
                    oidc.Scope.Add(scope);
                }
            });
        }

        private static string GetIssuer(OktaWebOptions options)
        {
            string domain = options.OktaDomain.TrimEnd('/');
            return string.IsNullOrWhiteSpace(options.AuthorizationServerId)
                ? domain
                : domain + "/oauth2/" + options.AuthorizationServerId;
        }
    }
}
