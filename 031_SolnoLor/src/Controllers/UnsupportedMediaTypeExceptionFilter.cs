/*
 * Exception filter that reacts only to an HttpResponseException carrying a 415 response. It logs
 * the endpoint path and replaces the response with a 415 error response holding a translated
 * message. Any other exception is left to the rest of Web API's error handling.
 */
using System;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Filters;
using AlfaCore;
using QuanoLix;

namespace SolnoLor.Controllers
{
    public class UnsupportedMediaTypeExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            HttpResponseException httpResponseException = actionExecutedContext.Exception as HttpResponseException;

            if (httpResponseException != null && httpResponseException.Response != null && httpResponseException.Response.StatusCode == HttpStatusCode.UnsupportedMediaType)
            {
                LogHelper.WriteError(LogSubjects.Presentation, string.Format(Tr.Translate("Unsupported Media Type for endpoint '{0}'."), actionExecutedContext.Request.RequestUri.AbsolutePath));
                var response = actionExecutedContext.Request.CreateErrorResponse(HttpStatusCode.UnsupportedMediaType, Tr.Translate("Unsupported Media Type."));
                actionExecutedContext.Response = response;
            }
        }
    }
}
