/*
 * Base class for Web API controllers that builds a per-request RestModelSource for the calling
 * user and turns results and exceptions into HTTP responses. CreateModelSource takes the user
 * objects from HttpContext.Items, which the HttpContextExtensions setters fill. When no
 * HttpContext exists, it reads them from the bearer token in the Authorization header instead,
 * then checks that the new source's meta-model matches the one the application holds.
 * ResponseOkResult writes JSON bodies, and ResponseErrorResult maps RestException codes to 403 or
 * 400 and other exceptions to 500.
 */
using SolnoLor.Controllers;
using SolnoLor.Code.JWT;
using SolnoLor.Common;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using AlfaCore;
using System.Web;
using System.Net;
using System.Web.Http;
using AlfaCore.Rest;
using AlfaCore.Rest.v2;
using QuanoLix;
using CyriZa.Rest;

namespace SolnoLor.Code
{
    public abstract class ApiControllerBase : ApiController
    {
        /// <summary>
        /// anAccessType is handed straight to RestModelSource.CreateModelSource. When request is
        /// null, profile and mandate become empty strings, culture becomes 127, and no user-name
        /// override applies.
        /// </summary>
        protected RestModelSource CreateModelSource(RestEndPoints anAccessType, RestRequestBase request = null)
        {
            AlfaUser theAlfaUser = null;
            AlfaDbRestrictedUser theRestrictedUser = null;

            // Under classic ASP.NET the user objects come from HttpContext.Items, so they are only
            // present if something stored them earlier in the same request.
            if (HttpContext.Current != null)
            {
                theAlfaUser = HttpContext.Current.GetUser();
                theRestrictedUser = HttpContext.Current.GetDbRestrictedUser();
            }
            else
            {
                // With no HttpContext and no Authorization header, both user objects stay null and
                // the model source is created without them.
                if (this.Request.Headers.Contains("Authorization"))
                {
                    string authhorizationValue = this.Request.Headers.GetValues("Authorization").First();
                    char[] tokenDelimiter = { ' ' };
                    // The header is split on single spaces and the second piece is taken as the
                    // token, so "Bearer abc" yields "abc". A value with no space at all gives 401.
                    string[] tokenHeader = authhorizationValue.Split(tokenDelimiter);
                    if (tokenHeader.Length < 2)
                        throw new HttpResponseException(HttpStatusCode.Unauthorized);
                    var user = ApiBearearHelper.ReadTokenUser(tokenHeader[1]);
                    // The token yields only a username and account type, and ReadUser loads both
                    // the full user and the restricted user from those two values.
                    var help = ApiBearearHelper.ReadUser(user.Username, user.AccountType, out string error);
                    theAlfaUser = help.user;
                    theRestrictedUser = help.restrictedUser;
                }
            }

            string UserName = "";
            string RequestUserName = "";
            if (HttpContext.Current != null)
            {
                UserName = HttpContext.Current.User.Identity.Name; // this user name is from .Net IIdentity
                RequestUserName = HttpContext.Current.User.Identity.Name;
            }
            else
            {
                // Outside HttpContext the controller's own User principal supplies the identity
                // name.
                UserName = User.Identity.Name; // this user name is from .Net IIdentity
                RequestUserName = User.Identity.Name;
            }

            // Allow to override the username. Useful for Low-Code scripts calling the API, security is managed by the Meta-Model
            if (request != null && !string.IsNullOrWhiteSpace(request.CurrentUser))
            {
                RequestUserName = request.CurrentUser;
            }

            string currentProfile = (request != null) ? request.CurrentProfile : "";
            string currentMandate = (request != null) ? request.CurrentMandate : "";
            int currentCulture = (request != null) ? request.CurrentCulture : 127;

            // UserName always stays the identity name, while RequestUserName may carry the
            // override, so both are passed separately.
            var ms = RestModelSource.CreateModelSource(AlfaWebApplication.MainMS, anAccessType, UserName, RequestUserName, currentProfile, currentMandate, theAlfaUser, theRestrictedUser, currentCulture);
            // The new source's meta-model GUID must equal the one AlfaWebApplication holds. On
            // mismatch the source is not returned and the caller gets an exception.
            if (ms.DB.MMGuid != AlfaWebApplication.MMGuid)
                throw new Exception(Tr.Translate("Meta-model has been changed. WEB Server must be restarted."));

            return ms;
        }

        /// <summary>
        /// Sends an already serialized JSON string as a 200 response with UTF-8 application/json
        /// content. A string argument binds to this overload, so it is not serialized a second
        /// time.
        /// </summary>
        protected IHttpActionResult ResponseOkResult(string json)
        {
            var response = new HttpResponseMessage
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            return new System.Web.Http.Results.ResponseMessageResult(response);
        }

        /// <summary>
        /// Serializes any other object with JsonUtils, then sends it exactly as the string overload
        /// does.
        /// </summary>
        protected IHttpActionResult ResponseOkResult(object aRespone)
        {
            string json = JsonUtils.SerializeObject(aRespone, false);
            var response = new HttpResponseMessage
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            return new System.Web.Http.Results.ResponseMessageResult(response);
        }

        /// <summary>
        /// Maps an exception to an error response whose body is a serialized RestErrorResult. These
        /// bodies use StringContent's default text/plain type, unlike ResponseOkResult.
        /// </summary>
        protected IHttpActionResult ResponseErrorResult(Exception ex)
        {
            try
            {
                if(ex is RestException restEx)
                {
                    // The REST code is converted to AlfaError's underlying type so Enum.IsDefined
                    // can test it. A code that cannot be converted makes ChangeType throw, and the
                    // outer catch then answers with a bare 500.
                    var codeErrorEnumValue = System.Convert.ChangeType(restEx.RestExceptionError.code, Enum.GetUnderlyingType(typeof(AlfaError)));

                    // Only defined codes listed in _errorCodesForForbiddenStatus become 403. Every
                    // other RestException, including undefined codes, becomes 400 with the same
                    // kind of body.
                    if (Enum.IsDefined(typeof(AlfaError), codeErrorEnumValue) && _errorCodesForForbiddenStatus.Contains((AlfaError)codeErrorEnumValue))
                    {
                        var response = new HttpResponseMessage(System.Net.HttpStatusCode.Forbidden);

                        var error = new RestErrorResult()
                        {
                            ErrorMessage = restEx.RestExceptionError.message,
                            ErrorCode = restEx.RestExceptionError.code
                        };
                        response.Content = new StringContent(QuanoLix.JsonUtils.SerializeObject(error, false));
                        return ResponseMessage(response);
                    }
                    else
                    {
                        var response = new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest);

                        var error = new RestErrorResult()
                        {
                            ErrorMessage = restEx.RestExceptionError.message,
                            ErrorCode = restEx.RestExceptionError.code
                        };
                        response.Content = new StringContent(QuanoLix.JsonUtils.SerializeObject(error, false));
                        return ResponseMessage(response);
                    }
                }

                // AlfaExceptionBaseException always gives 500 with its message. The numeric code
                // and its enum name are added only when an error other than NO_ERROR is set.
                if (ex is AlfaExceptionBaseException)
                {
                    var theEx = ex as AlfaExceptionBaseException;
                    var response = new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
                    var error = new RestErrorResult()
                    {
                        ErrorMessage = theEx.Message
                    };
                    if (theEx.HasError && theEx.Error != AlfaError.NO_ERROR)
                    {
                        error.ErrorCode = (int)theEx.Error;
                        error.ErrorCodeIntelligible = theEx.Error.ToString();
                    }
                    response.Content = new StringContent(QuanoLix.JsonUtils.SerializeObject(error, false));
                    return ResponseMessage(response);
                }
                else
                {
                    // Any other exception is first passed through
                    // AlfaExceptionHelper.GetInnerException, and the message of the exception it
                    // returns is sent with status 500.
                    ex = AlfaExceptionHelper.GetInnerException(ex);
                    var response = new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
                    var error = new RestErrorResult()
                    {
                        ErrorMessage = ex.Message
                    };
                    response.Content = new StringContent(QuanoLix.JsonUtils.SerializeObject(error, false));
                    return ResponseMessage(response);
                }
            }
            catch (Exception exx)
            {
                // If building the error response itself throws, that exception is logged at debug
                // level and returned through Web API's InternalServerError result.
                LogHelper.WriteDebug(LogSubjects.All, exx.Message, exx);
                return InternalServerError(exx);
            }
        }

        /// <summary>
        /// These two timer codes are answered with 403 Forbidden instead of 400 by
        /// ResponseErrorResult.
        /// </summary>
        private static readonly AlfaError[] _errorCodesForForbiddenStatus = new AlfaError[] {
            AlfaError.TIMETRACK_TIMER_ALREADY_RUNNING,
            AlfaError.TIMETRACK_TIMER_ALREADY_STARTED_ON_ANOTHER_ENTRY
        };
    }
}
