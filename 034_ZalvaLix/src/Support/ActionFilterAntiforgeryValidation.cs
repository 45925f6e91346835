/*
 * Action filter that issues antiforgery tokens and copies the request token into an XSRF-TOKEN
 * cookie that page script can read and send back.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;

namespace ZalvaLix.Support
{
    public class ActionFilterAntiforgeryValidation : ActionFilterAttribute
    {
        IAntiforgery _antiforgery;
        public const string Cookie = "XSRF-TOKEN";

        public ActionFilterAntiforgeryValidation(IAntiforgery antiforgery)
        {
            _antiforgery = antiforgery;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var tokenSet = _antiforgery.GetAndStoreTokens(context.HttpContext);
            // Falls back to an empty cookie value when no token set is returned or the request
            // token is blank.
            var sToken = tokenSet != null && !string.IsNullOrWhiteSpace(tokenSet.RequestToken) ? tokenSet.RequestToken : string.Empty;

            // Over HTTPS the cookie is Secure and allowed in cross-site requests; over plain HTTP
            // the default cookie options are used.
            var cookieOptionsAntiforgery=  context.HttpContext.Request.IsHttps ? new CookieOptions()
            {
                SameSite = SameSiteMode.None,
                Secure = true,
                HttpOnly = false  //otherwise javascript cannont read it
            } : new CookieOptions();

            // Appended when the headers are about to be sent, because cookies cannot be added once
            // the response has started.
            context.HttpContext.Response.OnStarting(() =>
            {
                context.HttpContext.Response.Cookies.Append(Cookie, sToken, cookieOptionsAntiforgery);
                return Task.CompletedTask;
            });
        }

        public override void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
