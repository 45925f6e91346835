/*
 * Issues and reads application JWTs, using static state supplied once by JwtHelpersConfigure
 * during JWT service registration. GenTokenKey turns a UserToken request into a token signed with
 * HMAC-SHA256, with claims from GetClaims. ReadJwtUserFromToken validates a token against the
 * shared TokenValidationParameters and maps its claims into a JwtUser, telling locally issued
 * tokens and Microsoft tenant tokens apart by their claims.
 */
using System;
using System.Linq;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using AlfaCore.Rest;

namespace TalriVio.Code.Authentication.JwtHelpers;

public static class JwtHelpers
{
    private static JwtSettings _jwtSettings;
    private static TokenValidationParameters _tokenValidationParameters;

    public static void JwtHelpersConfigure(JwtSettings jwtSettings, TokenValidationParameters tokenValidationParameters)
    {
        _jwtSettings = jwtSettings;
        _tokenValidationParameters = tokenValidationParameters;
    }

    /// <summary>
    /// Builds the six claims put into locally issued tokens; ReadUserFromJwt reads Name,
    /// DisplayName, AccessType and AccountType back by these exact type names, and the enums are
    /// written with ToString so Enum.TryParse can restore them.
    /// </summary>
    public static IEnumerable<Claim> GetClaims(this UserToken userAccount, Guid id)
    {
        var claims = new Claim[] {
            new(ClaimTypes.Name, userAccount.UserName),
            new(ClaimTypes.NameIdentifier, id.ToString()),
            new(ClaimTypes.Expiration, userAccount.ExpireTime.ToString("MMM ddd dd yyyy HH:mm:ss tt")),
            new("DisplayName", userAccount.DisplayName),
            new("AccessType", userAccount.AccessType.ToString()),
            new("AccountType", userAccount.AccountType.ToString())
        };
        return claims;
    }

    /// <summary>
    /// Creates a fresh Guid on each call, so every issued token gets its own NameIdentifier claim,
    /// which is also returned to the caller.
    /// </summary>
    public static IEnumerable<Claim> GetClaims(this UserToken userAccount, out Guid Id)
    {
        Id = Guid.NewGuid();
        return GetClaims(userAccount, Id);
    }

    /// <summary>
    /// The returned object gets only Token, UserName, DisplayName, GuidId and Validaty; the model's
    /// ExpireTime becomes the token expiry, and its AccessType and AccountType appear only in the
    /// claims.
    /// </summary>
    public static UserToken GenTokenKey(UserToken model)
    {
        var ret = new UserToken();
        if (model == null) throw new ArgumentException(nameof(model));

        // Get secret key
        var key = Encoding.ASCII.GetBytes(_jwtSettings.IssuerSigningKey);

        var expireTime = model.ExpireTime;
        // Remaining lifetime counted from local time, e.g. an ExpireTime 30 minutes ahead gives
        // about 00:30:00; an ExpireTime in the past gives a negative span.
        ret.Validaty = expireTime - DateTime.Now;

        var jwtToken = new JwtSecurityToken(
            _jwtSettings.ValidIssuer,
            _jwtSettings.ValidAudience,
            GetClaims(model, out var UniqueId),
            DateTime.Now,
            expireTime,
            new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256));

        ret.Token = new JwtSecurityTokenHandler().WriteToken(jwtToken);
        ret.UserName = model.UserName;
        ret.DisplayName = model.DisplayName;
        ret.GuidId = UniqueId;

        return ret;
    }

    public static JwtUser ReadJwtUserFromToken(string token)
    {
        // Blank input returns null without any validation attempt.
        if (string.IsNullOrEmpty(token) || string.IsNullOrWhiteSpace(token))
            return null;

        var tokenHandler = new JwtSecurityTokenHandler();

        try
        {
            // Uses the same parameters as the bearer handler, so signature, audience,
            // LifetimeValidator and AlfaIssuerValidator all apply here as well.
            tokenHandler.ValidateToken(token, _tokenValidationParameters, out var securityToken);
            if (securityToken is JwtSecurityToken jwtToken)
            {
                var issuer = jwtToken.Issuer;
                var expire = jwtToken.ValidTo;
                var from = jwtToken.ValidFrom;

                return ReadUserFromJwt(jwtToken);
            }

            return null;
        } 
        catch (SecurityTokenInvalidLifetimeException e)
        {
            // An expired token comes back as a JwtUser carrying only the exception, so callers can
            // tell expiry apart from other failures, which return null.
            return new JwtUser { Exception = e };
        }
        catch
        {
            // Any other failure returns null, including the exception ReadUserFromJwt throws when
            // an expected claim is missing.
            return null;
        }
    }

    /// <summary>
    /// A tid claim marks a Microsoft tenant token: its name claims are mapped and fixed access and
    /// account types assigned. Other tokens are read by the claim names GetClaims writes.
    /// </summary>
    private static JwtUser ReadUserFromJwt(JwtSecurityToken jwtToken)
    {
        var ret = new JwtUser();
        bool isMsToken = false;

        try
        {
            var claims = jwtToken.Claims.ToArray();

            foreach (var claim in claims)
            {
                if (claim.Type == "tid")
                {
                    isMsToken = true;
                }
            }
        }
        catch
        {

        }

        if (isMsToken)
        {
            // First throws if preferred_username or name is absent; the caller turns that into a
            // null result.
            ret.Username = jwtToken.Claims.First(x => x.Type == "preferred_username").Value;
            ret.DisplayName = jwtToken.Claims.First(x => x.Type == "name").Value;
            ret.UserKey = ret.Username;
            ret.AccessType = RestEndPoints.API;
            ret.AccountType = AlfaCore.AlfaUserAccounts.Standard;
        }
        else
        {
            var username = jwtToken.Claims.First(x => x.Type == ClaimTypes.Name).Value;
            var displayname = jwtToken.Claims.First(x => x.Type == "DisplayName").Value;
            var acTypeString = jwtToken.Claims.First(x => x.Type == "AccessType").Value;
            var usTypeString = jwtToken.Claims.First(x => x.Type == "AccountType").Value;

            ret.DisplayName = displayname;
            ret.Username = username;
            ret.UserKey = username;

            // Values that do not parse fall back to defaults, e.g. an AccessType claim of "Foo"
            // gives RestEndPoints.API.
            if (!Enum.TryParse(acTypeString, out RestEndPoints con))
                con = RestEndPoints.API;

            ret.AccessType = con;

            if (!Enum.TryParse(usTypeString, out AlfaCore.AlfaUserAccounts usType))
                usType = AlfaCore.AlfaUserAccounts.Standard;

            ret.AccountType = usType;
        }

        return ret;
    }
}
