/*
 * Issues JWT access tokens from form-posted credentials. Login checks the user name and grant
 * type, looks the user up through the API executor, and compares the stored API hash with the
 * supplied password. It then builds a token whose lifetime is the user's own setting or a
 * 1440-minute default. Bad input gives bad-request results and a failed lookup or password gives
 * 401. An exception during lookup or token building becomes a forbid result carrying its message.
 * The protected helpers turn strings, objects and exceptions into OK or problem responses.
 */
using TalriVio.Code;
using TalriVio.Code.BriritorActionResults;
using TalriVio.Code.Authentication;
using TalriVio.Code.Authentication.JwtHelpers;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest;
using AlfaCore.Rest.v2;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace TalriVio.Controllers
{
    public class UserIds
    {
        public int PersonId;
        public int DetailId;
    }

    [Route("api/token")]
    [ApiController]
    public class TokenController : ControllerBase
    {
        private readonly ILogger<TokenController> _logger;
        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;
        private readonly AlfaApiExecutor _apiExecutor;

        public TokenController(ILogger<TokenController> logger, AlfaApiExecutor apiExecutor, Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor)
        {
            _logger = logger;
            _apiExecutor = apiExecutor;
            _httpContextAccessor = httpContextAccessor;

            // Init runs on every construction, which ASP.NET Core by default does once per
            // request.
            apiExecutor.Init();
        }

        /// <summary>
        /// Δημιουργεί το secure token για να χρησιμοποιηθεί στην ασύγχρονη εκτέλεση των διεργασιών
        /// </summary>
        /// <param name="userLogins"></param>
        /// <returns></returns>
        [HttpPost, Consumes("application/x-www-form-urlencoded")]
        public async Task<IActionResult> Login([FromForm] TalriVio.Code.Authentication.UserLogins userLogins)
        {
            // The reply names user name or password even though only the user name is checked
            // here, so it does not say which field was wrong.
            if (string.IsNullOrEmpty(userLogins.Username) || string.IsNullOrWhiteSpace(userLogins.Username))
            {
                LogHelper.WriteInfo(LogSubjects.REST, "User : " + userLogins.Username + " authentication error", "Login");
                return BriritorBadRequestResult("The user name or password is not correct.");
            }
            if (string.IsNullOrEmpty(userLogins.Grant_Type) || string.IsNullOrWhiteSpace(userLogins.Grant_Type))
            {
                LogHelper.WriteInfo(LogSubjects.REST, "Grant_Type = '" + userLogins.Grant_Type + "' authentication error", "Login");
                return BriritorBadRequestResult("Not correct request");
            }
            // Accepts only "password" or "client_credentials", in any letter case; both values
            // then take the same path.
            if (userLogins.Grant_Type.ToLowerInvariant() != "password" && userLogins.Grant_Type.ToLowerInvariant() != "client_credentials")
            {
                LogHelper.WriteInfo(LogSubjects.REST, "Grant_Type = '" + userLogins.Grant_Type + "' authentication error", "Login");
                return BriritorBadRequestResult("Not correct request");
            }
            try
            {
                AlfaUserAccounts aTempAccount = default;
                // An unknown or missing Account_Type leaves the enum default; Enum.TryParse also
                // accepts numeric strings, even ones matching no named member.
                if (Enum.TryParse(userLogins.Account_Type, true, out AlfaUserAccounts aAccount))
                {
                    aTempAccount = aAccount;
                }
                (AlfaUser aUser, _, _) = await _apiExecutor.ReadUserAsync(userLogins.Username, aTempAccount).ConfigureAwait(false);

                // A missing user and a wrong password give the same 401, so the caller cannot tell
                // them apart.
                if (aUser == null || ApiPasswordMatches(aUser.ApiHash, userLogins.Password) == false)
                {
                    LogHelper.WriteInfo(LogSubjects.REST, "User : " + userLogins.Username + " authentication error.", "Login");
                    return Unauthorized(AlfaError.REST_ERROR_UNAUTHORIZED.GetDescription());
                }
                // An unparsable Access_Type falls back to the API endpoint.
                if (!Enum.TryParse<RestEndPoints>(userLogins.Access_Type, true, out RestEndPoints aAccessType))
                {
                    aAccessType = RestEndPoints.API;
                }

                // Parses Account_Type again with the same input, giving the same value passed to
                // ReadUserAsync.
                if (!Enum.TryParse(userLogins.Account_Type, true, out AlfaUserAccounts aUtilityType))
                {
                    aUtilityType = default;
                }
                // Default lifetime is 1440 minutes, which is 86400 seconds. A positive
                // ApiTokenDuration such as 30 gives 1800 seconds; zero or negative keeps the
                // default.
                var aEpoch = TimeSpan.FromMinutes(1440);
                if (aUser.ApiTokenDuration > 0)
                {
                    aEpoch = TimeSpan.FromMinutes(aUser.ApiTokenDuration);
                }
                // GuidId is new for each token, Session ties the token to the executor's MmGuid,
                // and ExpireTime uses local time.
                UserToken aToken = JwtHelpers.GenTokenKey(new UserToken()
                {
                    GuidId = Guid.NewGuid(),
                    UserName = aUser.Name,
                    AccessType = aAccessType,
                    AccountType = aUtilityType,
                    DisplayName = aUser.PersonFullName,
                    Session = _apiExecutor.MmGuid,
                    ExpireTime = DateTime.Now.AddSeconds(aEpoch.TotalSeconds)
                });

                // ExpiresIn is in seconds and truncated to int, so the default lifetime reports
                // 86400.
                AuthJwtToken aRespone = new AuthJwtToken() { Token = aToken.Token, ExpiresIn = (int)aEpoch.TotalSeconds };
                // Success is logged only when a non-blank token came back, but the response is
                // returned either way.
                if (!string.IsNullOrWhiteSpace(aRespone?.Token))
                {
                    LogHelper.WriteInfo(LogSubjects.REST, "User : " + userLogins.Username + ", login access token created successfully.", "Login");
                }

                return Ok(aRespone);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.REST, ex.Message, ex, false, "Login");
                // The same exception message that was logged is sent back to the caller in the
                // forbid result.
                return BriritorForbidResult(ex.Message);
            }
        }

        /// <summary>
        /// Both strings are hashed to 32-byte SHA-256 digests so FixedTimeEquals always compares
        /// equal lengths. Its run time does not depend on where the bytes differ. The supplied
        /// password must match the stored ApiHash text exactly. A null stored value makes GetBytes
        /// throw, which Login's catch turns into a forbid result.
        /// </summary>
        private static bool ApiPasswordMatches(string storedValue, string suppliedValue)
        {
            if (suppliedValue == null)
            {
                return false;
            }
            byte[] aStored = SHA256.HashData(Encoding.UTF8.GetBytes(storedValue));
            byte[] aSupplied = SHA256.HashData(Encoding.UTF8.GetBytes(suppliedValue));
            return CryptographicOperations.FixedTimeEquals(aStored, aSupplied);
        }

        private IActionResult BriritorBadRequestResult(object obj)
        {
            return new BriritorBadRequestResult(obj);
        }

        private IActionResult BriritorForbidResult(string message)
        {
            return new BriritorForbidResult(message);
        }

        protected IActionResult ResponseOkResult(string json)
        {
            return Ok(json);
        }

        protected IActionResult ResponseOkResult(object aRespone)
        {
            // Returns the serialized JSON as a string body rather than letting MVC serialize the
            // object.
            string json = JsonUtils.SerializeObject(aRespone, false, false);
            return Ok(json);
        }

        protected IActionResult ResponseErrorResult(string json)
        {
            return Problem(json);
        }

        /// <summary>
        /// Maps exception kinds to problem responses. A RestException gives 403 with its own
        /// message and code, and an AlfaExceptionBaseException gives 500. Any other exception is
        /// unwrapped to its inner exception and gives 400.
        /// </summary>
        protected IActionResult ResponseErrorResult(Exception ex)
        {
            try
            {
                if (ex is RestException)
                {
                    RestErrorResult errorResult = new RestErrorResult() { ErrorMessage = ((RestException)ex).RestExceptionError.message, ErrorCode = ((RestException)ex).RestExceptionError.code };
                    return Problem(statusCode: 403, detail: JsonUtils.SerializeObject(errorResult, false, false));
                }
                else if (ex is AlfaExceptionBaseException alfEx)
                {
                    var aErrResul = new RestErrorResult() { ErrorMessage = alfEx.Message };
                    // The numeric code and its name are added only when an error is set and it is
                    // not INPROCESSMANAGER_CHAIN_INTERRUPTED; otherwise just the message is sent.
                    if (alfEx.HasError && alfEx.Error != AlfaError.INPROCESSMANAGER_CHAIN_INTERRUPTED)
                    {
                        aErrResul.ErrorCode = (int)alfEx.Error;
                        aErrResul.ErrorCodeIntelligible = alfEx.Error.ToString();
                        return Problem(statusCode: 500, detail: JsonUtils.SerializeObject(aErrResul, false, false));
                    }
                    else
                    {
                        return Problem(statusCode: 500, detail: JsonUtils.SerializeObject(aErrResul, false, false));
                    }
                }
                else
                {
                    ex = AlfaExceptionHelper.GetInnerException(ex);
                    RestErrorResult errorResult = new RestErrorResult() { ErrorMessage = ex.Message };
                    return Problem(statusCode: 400, detail: JsonUtils.SerializeObject(errorResult, false, false));
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e, false, "ResponseErrorResult");
                // If building the response itself fails, the caller gets 500 with only the
                // failure's message serialized as a JSON string.
                return Problem(statusCode: 500, detail: JsonUtils.SerializeObject(e.Message, false, false));
            }
        }
    }
}
