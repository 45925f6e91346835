/*
 * Handles each Web API request in one of three ways: a POST to the token end point is answered
 * here, a request with a bearer token has its caller set up and is passed on, and any other
 * request is passed on unchanged. Checking the token, reading the user and checking the password
 * are all done by ApiBearearHelper, so tokens are only issued or accepted once
 * ApiBearearHelper.Init has succeeded.
 */
namespace SolnoLor.Code.JWT
{
  using System;
  using System.Net;
  using System.Net.Http;
  using System.Security.Claims;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Web;
  using System.Web.Http;
  using AlfaCore;
  using AlfaCore.Rest;
  using Newtonsoft.Json;
  using QuanoLix;
  using SolnoLor.Common;

  /// <summary>
  /// The bearer-token step of the Web API pipeline (WebApiConfig): a POST to api/token with the
  /// form fields grant_type (password or client_credentials), username, password and optionally
  /// access_type and account_type gets an AlfaBearerResponse with a signed token; a request with
  /// "Authorization: Bearer token" runs as the user the token names, and one with a token that is
  /// not valid is refused with 401. Other requests pass on unchanged.
  /// </summary>
  public class ApiBearearKeyHandler : DelegatingHandler
  {
    /// <summary>
    /// The answer of the token end point.
    /// </summary>
    public class AlfaBearerResponse
    {
      public string access_token { get; set; }
      public string token_type { get; set; }
      public int expires_in { get; set; }
      public string userName { get; set; }
    }

    /// <summary>
    /// The token end point is checked before the Authorization header, so a POST to api/token is
    /// always answered here and never reaches a controller, even when it also carries a bearer
    /// token.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      if (request.Method == HttpMethod.Post && IsTokenEndPoint(request))
      {
        return await CreateTokenResponse(request).ConfigureAwait(false);
      }

      string token = ApiBearearHelper.ReadBearerToken(request);
      if (token != null)
      {
        JwtUser user = ApiBearearHelper.ReadTokenUser(token);
        if (user == null)
        {
          // A token that is present but fails validation ends the request with 401 here; it is not
          // passed on as an anonymous request.
          return request.CreateErrorResponse(HttpStatusCode.Unauthorized, AlfaError.REST_ERROR_UNAUTHORIZED.ToString());
        }
        // Only the user name becomes a claim of the principal; the access type and account type
        // stay in JwtUser.
        ClaimsIdentity identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user.Username) }, "Bearer");
        ClaimsPrincipal principal = new ClaimsPrincipal(identity);
        // The same principal is set on the thread, on HttpContext and on the request context, so
        // code reading any of them sees the same caller.
        Thread.CurrentPrincipal = principal;
        if (HttpContext.Current != null)
        {
          HttpContext.Current.User = principal;
          // the caller as ApiControllerBase.CreateModelSource reads it (HttpContextExtensions)
          var read = ApiBearearHelper.ReadUser(user.Username, user.AccountType, out string _);
          HttpContext.Current.SetUser(read.user);
          HttpContext.Current.SetDbRestrictedUserr(read.restrictedUser);
        }
        request.GetRequestContext().Principal = principal;
      }

      return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }

    private static bool IsTokenEndPoint(HttpRequestMessage request)
    {
      // For example, a VirtualPathRoot of "/" gives "//api/token", which becomes "/api/token"; a
      // root of "/app" gives "/app/api/token".
      string virtualPathRoot = request.GetRequestContext()?.VirtualPathRoot ?? "/";
      string tokenEndPoint = (virtualPathRoot + "/api/token").Replace("//", "/");
      return request.RequestUri.AbsolutePath.Equals(tokenEndPoint, StringComparison.OrdinalIgnoreCase);
    }

    private static async Task<HttpResponseMessage> CreateTokenResponse(HttpRequestMessage request)
    {
      // A body that is not form data gives an empty collection, so grant_type is empty and the
      // request gets 400.
      var form = request.Content != null && request.Content.IsFormData()
          ? await request.Content.ReadAsFormDataAsync().ConfigureAwait(false)
          : new System.Collections.Specialized.NameValueCollection();

      string grantType = (form["grant_type"] ?? "").ToLowerInvariant();
      // client_id and client_secret are read when username and password are missing; both grant
      // types are then checked in the same way.
      string userName = form["username"] ?? form["client_id"];
      string password = form["password"] ?? form["client_secret"];
      if ((grantType != "password" && grantType != "client_credentials") || string.IsNullOrWhiteSpace(userName))
      {
        return request.CreateErrorResponse(HttpStatusCode.BadRequest, "unsupported_grant_type");
      }
      if (!ApiBearearHelper.IsInitialized)
      {
        return request.CreateErrorResponse(HttpStatusCode.ServiceUnavailable, Tr.Translate("API interface is not initialized."));
      }

      // Both fields are parsed ignoring case, and a missing or unknown value falls back to
      // Standard or API.
      if (!Enum.TryParse(form["account_type"], true, out AlfaUserAccounts accountType))
        accountType = AlfaUserAccounts.Standard;
      if (!Enum.TryParse(form["access_type"], true, out RestEndPoints accessType))
        accessType = RestEndPoints.API;

      var read = ApiBearearHelper.ReadUser(userName, accountType, out string error);
      // An unknown user, a denied user and a wrong password all get the same 401, and the reason
      // only goes to the log.
      if (read.user == null || !ApiBearearHelper.CheckPassword(read.user, accountType, password))
      {
        LogHelper.WriteInfo(LogSubjects.REST, "User : " + userName + " authentication error. " + error);
        return request.CreateErrorResponse(HttpStatusCode.Unauthorized, AlfaError.REST_ERROR_UNAUTHORIZED.ToString());
      }

      // ApiTokenDuration counts in minutes; a value of 0 or less gives 20 minutes, so expires_in
      // is 1200.
      TimeSpan validity = TimeSpan.FromMinutes(read.user.ApiTokenDuration > 0 ? read.user.ApiTokenDuration : 20);
      AlfaBearerResponse res = new AlfaBearerResponse
      {
        access_token = ApiBearearHelper.CreateToken(read.user, accessType, accountType, validity),
        token_type = "bearer",
        expires_in = (int)validity.TotalSeconds,
        userName = read.user.Name
      };
      return new HttpResponseMessage(HttpStatusCode.OK)
      {
        Content = new StringContent(JsonConvert.SerializeObject(res), Encoding.UTF8, "application/json")
      };
    }
  }
}
