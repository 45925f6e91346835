using QuanoLix;
using AlfaCore;
using AlfaCore.Rest;
using AlfaCore.Rest.v2;
using CyriZa.Rest;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace TalriVio.Code
{
    /// <summary>
    /// Base of the REST controllers: the calling user, read from the bearer token of the request,
    /// and the model source of one call opened for that user; the OK and error answers.
    /// </summary>
    public abstract class ApiControllerBase : ControllerBase
    {
        protected ILogger Logger { get; }
        protected AlfaApiExecutor ApiExecutor { get; }
        protected IHttpContextAccessor HttpContextAccessor { get; }

        private AlfaUser _user;
        private AlfaDbRestrictedUser _dbUser;

        protected ApiControllerBase(ILogger logger, AlfaApiExecutor apiExecutor, IHttpContextAccessor httpContextAccessor)
        {
            Logger = logger;
            ApiExecutor = apiExecutor;
            HttpContextAccessor = httpContextAccessor;
            apiExecutor.Init();
        }

        /// <summary>
        /// Reads the user of the request's token and checks it against the product licence
        /// (ZenviRex, the product manager that calls the SCIM end points).
        /// </summary>
        protected async Task RegisterZenviRexUser()
        {
            await ReadRequestUserAsync().ConfigureAwait(false);
            ApiExecutor.PerformLicenseValidation(_user);
            ApiExecutor.UpdateUserLastAccess(_user);
        }

        private async Task ReadRequestUserAsync()
        {
            if (_user != null)
                return;
            var jwtUser = ApiExecutor.ReadTokenUser(Request);
            if (jwtUser == null || jwtUser.Exception != null)
                throw new RestException(AlfaError.REST_ERROR_UNAUTHORIZED);
            (_user, _dbUser, _) = await ApiExecutor.ReadUserAsync(jwtUser.Username, jwtUser.AccountType).ConfigureAwait(false);
            if (_user == null)
                throw new RestException(AlfaError.REST_ERROR_USER_NOT_FOUND, "", jwtUser.Username);
        }

        protected RestModelSource CreateModelSource(RestEndPoints anAccessType, RestRequestBase request = null)
        {
            ReadRequestUserAsync().GetAwaiter().GetResult();

            string userName = User.Identity?.Name;
            string requestUserName = userName;
            // A script calling the API may name another user; the meta-model's security is then
            // checked for that user.
            if (request != null && !string.IsNullOrWhiteSpace(request.CurrentUser))
                requestUserName = request.CurrentUser;

            string currentProfile = (request != null) ? request.CurrentProfile : "";
            string currentMandate = (request != null) ? request.CurrentMandate : "";
            int currentCulture = (request != null) ? request.CurrentCulture : 127;

            var ms = RestModelSource.CreateModelSource(ApiExecutor.MainModelSource, anAccessType, userName, requestUserName, currentProfile, currentMandate, _user, _dbUser, currentCulture);
            if (ms.DB.MMGuid != ApiExecutor.MmGuid)
            {
                ms.Clear();
                throw new Exception(Tr.Translate("Meta-model has been changed. WEB Server must be restarted."));
            }
            return ms;
        }

        protected IActionResult ResponseOkResult(string json)
        {
            return Ok(json);
        }

        /// <summary>
        /// As the token controller answers: a REST error 403, a product error 500, another 400,
        /// each with the error as JSON.
        /// </summary>
        protected IActionResult ResponseErrorResult(Exception ex)
        {
            if (ex is RestException restEx)
            {
                var errorResult = new RestErrorResult() { ErrorMessage = restEx.RestExceptionError.message, ErrorCode = restEx.RestExceptionError.code };
                return Problem(statusCode: 403, detail: JsonUtils.SerializeObject(errorResult, false, false));
            }
            if (ex is AlfaExceptionBaseException alfEx)
            {
                var errorResult = new RestErrorResult() { ErrorMessage = alfEx.Message };
                if (alfEx.HasError)
                {
                    errorResult.ErrorCode = (int)alfEx.Error;
                    errorResult.ErrorCodeIntelligible = alfEx.Error.ToString();
                }
                return Problem(statusCode: 500, detail: JsonUtils.SerializeObject(errorResult, false, false));
            }
            ex = AlfaExceptionHelper.GetInnerException(ex);
            return Problem(statusCode: 400, detail: JsonUtils.SerializeObject(new RestErrorResult() { ErrorMessage = ex.Message }, false, false));
        }
    }
}
