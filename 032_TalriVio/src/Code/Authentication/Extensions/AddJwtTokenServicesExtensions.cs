/*
 * Registers JWT bearer authentication at startup. It binds JwtSettings from the JsonWebTokenKeys
 * section and builds one TokenValidationParameters instance with a symmetric signing key; when an
 * AzureAd section exists, it also adds the tenant's published OpenID Connect keys and the client
 * id as an extra audience. That same parameters object is registered as a singleton, handed to
 * JwtHelpers and attached to the bearer handler, so every path validates tokens the same way. The
 * issuer validator reads a tenant id that registration stores in a static field, so
 * AddJwtTokenServices must run before any token is validated.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Identity.Web;

namespace TalriVio.Code.Authentication.Extensions;

public static class AddJwtTokenServicesExtensions
{
    /// <summary>
    /// Tenant id from the AzureAd section, written during registration and read by
    /// AlfaIssuerValidator; it stays null without an AzureAd section, which turns off the tenant
    /// branch there.
    /// </summary>
    private static string _adTenantId;

    public static void AddJwtTokenServices(this IServiceCollection services, IConfiguration configuration)
    {
        var jwtSettings = new JwtSettings();

        // Keys missing from the section leave the JwtSettings defaults in place, e.g.
        // ValidateIssuer and ValidateAudience stay true.
        configuration.Bind("JsonWebTokenKeys", jwtSettings);
        services.AddSingleton(jwtSettings);

        var signingKeys = new List<SecurityKey>();
        ConfigurationManager<OpenIdConnectConfiguration> configManager = null;

        // The symmetric key comes from the UTF-8 bytes of IssuerSigningKey, the same configured
        // secret JwtHelpers.GenTokenKey signs locally issued tokens with.
        signingKeys.Add(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtSettings.IssuerSigningKey))
        {
            KeyId = "Briritor"
        });

        // Locally issued tokens carry ValidAudience; the AzureAd client id is appended below, so
        // either audience passes.
        List<string> validAudiences = new() { jwtSettings.ValidAudience };

        var adConfiguration = configuration.GetSection("AzureAd");

        var hasAD = adConfiguration.Exists();

        if (hasAD)
        {
            var Instance = adConfiguration["Instance"];
            var TenantId = adConfiguration["TenantId"];
            var ClientId = adConfiguration["ClientId"];

            _adTenantId = TenantId;

            var authority = Instance + TenantId;

            configManager = new ConfigurationManager<OpenIdConnectConfiguration>(
                authority + "/.well-known/openid-configuration",
                new OpenIdConnectConfigurationRetriever());

            // Metadata is fetched synchronously during startup; if the endpoint cannot be reached,
            // the exception surfaces here and registration does not complete.
            var config = configManager.GetConfigurationAsync().Result;

            signingKeys.AddRange(config.SigningKeys);
            validAudiences.Add(ClientId);
        }

        // Lifetime checking is switched on by RequireExpirationTime and done by LifetimeValidator,
        // and issuer checking is done by AlfaIssuerValidator; only ValidIssuer, not ValidIssuers,
        // is filled here.
        var parameters = new TokenValidationParameters
        {
            ValidateIssuerSigningKey = true,
            ValidateIssuer = jwtSettings.ValidateIssuer,
            ValidIssuer = jwtSettings.ValidIssuer,
            ValidateAudience = jwtSettings.ValidateAudience,
            ValidAudiences = validAudiences,
            RequireExpirationTime = jwtSettings.RequireExpirationTime,
            ValidateLifetime = jwtSettings.RequireExpirationTime,
            LifetimeValidator = LifetimeValidator,
            ClockSkew = TimeSpan.FromDays(1),
            IssuerValidator = AlfaIssuerValidator,
            IssuerSigningKeys = signingKeys
        };

        if (configManager != null)
        {
            // With AzureAd configured, keys are resolved for each token: the symmetric key plus
            // whatever signing keys the configuration manager currently returns, so rotated tenant
            // keys are picked up after startup; the kid argument does not filter them.
            parameters.IssuerSigningKeyResolver = (token, securityToken, kid, validationParameters) =>
                signingKeys.OfType<SymmetricSecurityKey>()
                    .Concat(configManager.GetConfigurationAsync().Result.SigningKeys);
        }

        services.AddSingleton(parameters);
        // Gives JwtHelpers the same settings and parameters objects; without this call its static
        // fields stay null, so GenTokenKey throws and ReadJwtUserFromToken returns null.
        TalriVio.Code.Authentication.JwtHelpers.JwtHelpers.JwtHelpersConfigure(jwtSettings, parameters);

        // Both branches make the standard JwtBearer scheme the default for authenticate and
        // challenge; with AzureAd, a second bearer scheme named BearerAAD is added through
        // Microsoft.Identity.Web from the same AzureAd section.
        if (hasAD)
        {
            services.AddAuthentication(options =>
            {
                options.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
                options.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
            })
            .AddJwtBearer(options => ConfigureAddJwtBearerOptions(options, parameters))
            .AddMicrosoftIdentityWebApi(configuration, "AzureAd", "BearerAAD", true);
        }
        else
        { 
            services.AddAuthentication(options =>
            {
                options.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
                options.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
            })
             .AddJwtBearer(options => ConfigureAddJwtBearerOptions(options, parameters));
        }
    }

    /// <summary>
    /// Accepts a token only while its expiry is later than the current UTC time, with no clock-skew
    /// allowance and no not-before check; a token without an expiry is rejected. A false result
    /// makes validation throw SecurityTokenInvalidLifetimeException, which
    /// JwtHelpers.ReadJwtUserFromToken catches on its own.
    /// </summary>
    private static bool LifetimeValidator(DateTime? notBefore, DateTime? expires, SecurityToken token, TokenValidationParameters @params)
    {
        if (expires != null)
        {
            if (expires > DateTime.UtcNow)
                return true;
        }

        return false;
    }

    private static void ConfigureAddJwtBearerOptions(JwtBearerOptions options, TokenValidationParameters parameters)
    {
        options.RequireHttpsMetadata = true;
        // Keeps the raw bearer token in the authentication properties after a successful sign-in.
        options.SaveToken = true;

        options.Events = new JwtBearerEvents()
        {
            OnChallenge = context =>
            {
                // AuthenticateFailure is set when a token was sent but failed validation; that
                // case gets 403 with "No access", and HandleResponse stops the default 401
                // challenge. A request with no token leaves it null and gets the normal 401
                // challenge.
                if (context.AuthenticateFailure != null)
                {
                    context.HandleResponse();
                    context.Response.StatusCode = 403;
                    return context.Response.WriteAsync("No access");
                }

                return Task.CompletedTask;
            },
            OnAuthenticationFailed = context =>
            {
                // Validation exceptions are only written to standard output; the failure still
                // reaches OnChallenge when the endpoint requires authorization.
                Console.WriteLine(context.Exception);

                return Task.CompletedTask;
            },
            OnMessageReceived = _ =>
            {
                return Task.CompletedTask;
            },
            OnTokenValidated = _ =>
            {
                return Task.CompletedTask;
            }
        };

        options.TokenValidationParameters = parameters;
        // Uses the JwtSecurityTokenHandler-based validators, so AlfaIssuerValidator receives a
        // JwtSecurityToken; the newer handler would pass a JsonWebToken, and that method would
        // skip straight to its final throw.
        options.UseSecurityTokenValidators = true;
    }

    private static string AlfaIssuerValidator(string issuer, SecurityToken token, TokenValidationParameters parameters)
    {
        if (token is JwtSecurityToken jwtToken)
        {
            if (jwtToken.Payload.TryGetValue("tid", out var tenantIdObj) && tenantIdObj is string tenantId
                && !string.IsNullOrEmpty(_adTenantId)
                && string.Equals(tenantId, _adTenantId, StringComparison.OrdinalIgnoreCase))
            {
                // The list uses the tid value as written in the token, so the issuer comparison
                // below is case-sensitive even though the tenant comparison is not.
                var validMicrosoftIssuers = new[]
                {
                        $"https://sts.windows.net/{tenantId}/",
                        $"https://login.microsoftonline.com/{tenantId}/v2.0",
                        $"https://login.microsoftonline.com/{tenantId}/",
                        $"https://login.windows.net/{tenantId}/",
                        $"https://login.microsoft.com/{tenantId}/",
                    };

                if (validMicrosoftIssuers.Any(i => i == issuer))
                {
                    return issuer;
                }
            }

            if (jwtToken.Payload.TryGetValue("iss", out var issObj) && issObj is string issString)
            {
                // A null ValidIssuers counts as empty and ValidIssuer is appended, so one
                // configured issuer is enough; empty entries are dropped and never match.
                var validIssuers = (parameters.ValidIssuers ?? Enumerable.Empty<string>())
                    .Append(parameters.ValidIssuer)
                    .Where(i => !string.IsNullOrEmpty(i));

                // The payload's iss claim is compared, but the issuer argument is what gets
                // returned.
                if (validIssuers.Any(i => i == issString))
                {
                    return issuer;
                }

                var invalidIssuerMessage = FormattableString.Invariant($"IDX10205: Issuer validation failed. Issuer: '{issuer}'. Did not match: validationParameters.ValidIssuer: '{parameters.ValidIssuer}' or validationParameters.ValidIssuers: '{parameters.ValidIssuers}'.");

                throw new SecurityTokenInvalidIssuerException(invalidIssuerMessage)
                {
                    InvalidIssuer = issuer
                };
            }
        }

        // Builds readable text for the message: a missing ValidIssuer shows as "null", and
        // ValidIssuers shows as "null", "empty" or a comma-separated list.
        var validIssuerForMessage = parameters.ValidIssuer ?? "null";
        var validIssuersForMessage = parameters.ValidIssuers == null
            ? "null"
            : !parameters.ValidIssuers.Any()
                ? "empty"
                : string.Join(", ", parameters.ValidIssuers);

        var defaultInvalidIssuerMessage = FormattableString.Invariant($"IDX10205: Issuer validation failed. Issuer: '{issuer}'. Did not match: validationParameters.ValidIssuer: '{validIssuerForMessage}' or validationParameters.ValidIssuers: '{validIssuersForMessage}'.");

        throw new SecurityTokenInvalidIssuerException(defaultInvalidIssuerMessage)
        {
            InvalidIssuer = issuer
        };
    }
}
