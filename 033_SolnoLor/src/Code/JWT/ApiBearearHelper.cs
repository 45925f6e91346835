namespace SolnoLor.Code.JWT
{
  using System;
  using System.Collections.Generic;
  using System.IdentityModel.Tokens.Jwt;
  using System.Linq;
  using System.Net.Http;
  using System.Security.Claims;
  using AlfaCore;
  using AlfaCore.Rest;
  using Microsoft.IdentityModel.Tokens;
  using QuanoLix;

  /// <summary>
  /// The bearer tokens of the web application's REST API: issued by ApiBearearKeyHandler at
  /// api/token, signed with HS512 and the web.config key ApiJwtBase64Key (AlfaWebApplication),
  /// issued for the alias that Init names. Users are read from the main model source.
  /// </summary>
  public static class ApiBearearHelper
  {
    private const string ClaimAccessType = "AccessType";
    private const string ClaimAccountType = "AccountType";
    private const string ClaimDisplayName = "DisplayName";

    private static readonly object lockObject = new object();
    private static TokenValidationParameters validationParameters = null;
    private static SigningCredentials signingCredentials = null;
    private static string issuer = "";

    /// <summary>
    /// Sets up the token key for the alias; throws when the alias does not allow the REST API v2
    /// or the key is not defined (then no token is issued or accepted).
    /// </summary>
    public static void Init(AlfaMSAlias anAlias)
    {
      lock (lockObject)
      {
        validationParameters = null;
        signingCredentials = null;
        if (anAlias == null)
          throw new ArgumentNullException(nameof(anAlias));
        if (!anAlias.Enable_REST_API_v2)
          throw new AlfaException(Tr.Translate("The REST API is not enabled for the alias."));
        if (string.IsNullOrWhiteSpace(AlfaWebApplication.ApiJwtBase64Key))
          throw new AlfaException("ApiJwtBase64Key - wrong definition or empty");

        SymmetricSecurityKey key = new SymmetricSecurityKey(Convert.FromBase64String(AlfaWebApplication.ApiJwtBase64Key));
        issuer = anAlias.Name;
        signingCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha512);
        validationParameters = new TokenValidationParameters
        {
          ValidateIssuerSigningKey = true,
          IssuerSigningKey = key,
          ValidIssuer = issuer,
          ValidAudience = issuer,
          ValidateLifetime = true,
          RequireExpirationTime = true,
          ClockSkew = TimeSpan.Zero
        };
      }
    }

    public static bool IsInitialized => validationParameters != null;

    /// <summary>
    /// A signed token for the user, valid for the given time.
    /// </summary>
    public static string CreateToken(AlfaUser aUser, RestEndPoints anAccessType, AlfaUserAccounts anAccountType, TimeSpan aValidity)
    {
      if (!IsInitialized)
        throw new AlfaException(Tr.Translate("API interface is not initialized."));

      List<Claim> claims = new List<Claim>
      {
        new Claim(ClaimTypes.Name, aUser.Name),
        new Claim(ClaimDisplayName, aUser.PersonFullName ?? ""),
        new Claim(ClaimAccessType, anAccessType.ToString()),
        new Claim(ClaimAccountType, anAccountType.ToString())
      };
      DateTime now = DateTime.UtcNow;
      JwtSecurityToken token = new JwtSecurityToken(issuer, issuer, claims, now, now.Add(aValidity), signingCredentials);
      return new JwtSecurityTokenHandler().WriteToken(token);
    }

    /// <summary>
    /// The caller a valid token names; null when the token is not valid (signature, issuer,
    /// expiry) or the API is not initialised.
    /// </summary>
    public static JwtUser ReadTokenUser(string aToken)
    {
      if (string.IsNullOrWhiteSpace(aToken) || !IsInitialized)
        return null;
      try
      {
        ClaimsPrincipal principal = new JwtSecurityTokenHandler().ValidateToken(aToken, validationParameters, out SecurityToken _);
        JwtUser res = new JwtUser();
        res.Username = principal.FindFirst(ClaimTypes.Name)?.Value ?? "";
        res.DisplayName = principal.FindFirst(ClaimDisplayName)?.Value ?? "";
        if (Enum.TryParse(principal.FindFirst(ClaimAccessType)?.Value, out RestEndPoints accessType))
          res.AccessType = accessType;
        if (Enum.TryParse(principal.FindFirst(ClaimAccountType)?.Value, out AlfaUserAccounts accountType))
          res.AccountType = accountType;
        return res;
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.REST, "ReadTokenUser: " + ex.Message, ex);
        return null;
      }
    }

    /// <summary>
    /// The bearer token of the request's Authorization header, or null.
    /// </summary>
    public static string ReadBearerToken(HttpRequestMessage aRequest)
    {
      var auth = aRequest?.Headers?.Authorization;
      if (auth == null || !string.Equals(auth.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase))
        return null;
      return auth.Parameter;
    }

    /// <summary>
    /// The end point the request's bearer token was issued for; DEFAULT without a valid token.
    /// </summary>
    public static RestEndPoints ReadAccessType(HttpRequestMessage aRequest)
    {
      JwtUser user = ReadTokenUser(ReadBearerToken(aRequest));
      return user != null ? user.AccessType : RestEndPoints.API;
    }

    /// <summary>
    /// Reads the user (a Briritor user or a system user) and its restricted database user from
    /// the main model source; both null with the reason in error when the user is not found or
    /// may not use the API.
    /// </summary>
    public static (AlfaUser user, AlfaDbRestrictedUser restrictedUser) ReadUser(string aUserName, AlfaUserAccounts anAccountType, out string error)
    {
      error = "";
      AlfaModelSource ms = AlfaWebApplication.MainMS;
      if (ms == null)
      {
        error = Tr.Translate("API interface is not initialized.");
        return (null, null);
      }

      lock (AlfaWebApplication.LockObject)
      {
        bool opened = OpenMainDB(ms);
        try
        {
          AlfaUser user = null;
          if (anAccountType == AlfaUserAccounts.System)
          {
            AlfaSystemUser systemUser = ms.UserManager.ReadSystemUser(aUserName);
            if (systemUser != null)
              user = AlfaUser.CreateSystemUser(systemUser);
          }
          else
          {
            user = ms.UserManager.ReadUser(aUserName);
          }

          if (user == null)
          {
            error = Tr.Translate("The user does not exist.");
            return (null, null);
          }
          if (!user.HasApiAccess || user.DeletionRequested)
          {
            error = AlfaError.REST_ERROR_NOACCESS_USER_DENIED.ToString();
            return (null, null);
          }

          AlfaDbRestrictedUser dbUser = AlfaDbExtManager.GetDbUser(ms, user, AlfaDbRestrictedUserType.REST, null);
          return (user, dbUser);
        }
        finally
        {
          if (opened)
            CloseMainDB(ms);
        }
      }
    }

    /// <summary>
    /// Checks the password of a user read by ReadUser, as the login does.
    /// </summary>
    public static bool CheckPassword(AlfaUser aUser, AlfaUserAccounts anAccountType, string aPassword)
    {
      AlfaModelSource ms = AlfaWebApplication.MainMS;
      if (ms == null || aUser == null || aPassword == null)
        return false;
      lock (AlfaWebApplication.LockObject)
      {
        bool opened = OpenMainDB(ms);
        try
        {
          if (anAccountType == AlfaUserAccounts.System)
          {
            AlfaSystemUser systemUser = ms.UserManager.ReadSystemUser(aUser.Name);
            return systemUser != null && systemUser.CheckPassword(aPassword);
          }
          return ms.UserManager.CheckPassword(aUser, aPassword, out bool _);
        }
        finally
        {
          if (opened)
            CloseMainDB(ms);
        }
      }
    }

    /// <summary>
    /// Gives the main model source a database for a read: the web application closes its database
    /// once it has started (AlfaWebApplication.CloseMainDB). True when one was opened here; the caller
    /// holds AlfaWebApplication.LockObject, as the session reread does.
    /// </summary>
    private static bool OpenMainDB(AlfaModelSource ms)
    {
      if (ms.DB != null)
        return false;
      AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(ms.Alias, "");
      db.OpenBriritorConnection(false);
      ms.DB = db;
      return true;
    }

    private static void CloseMainDB(AlfaModelSource ms)
    {
      ms.DB.Close();
      ms.DB = null;
    }
  }
}
