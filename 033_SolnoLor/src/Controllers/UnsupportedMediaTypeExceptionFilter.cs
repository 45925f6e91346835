/*
 * Turns an HttpResponseException carrying status 415 into a translated Unsupported Media Type
 * error response and logs the endpoint path; any other exception is left to the rest of the
 * pipeline.
 */
namespace SolnoLor.Controllers
{
  using System;
  using System.Net;
  using System.Net.Http;
  using System.Web.Http;
  using System.Web.Http.Filters;
  using QuanoLix;
  using AlfaCore;

  public class UnsupportedMediaTypeExceptionFilter : ExceptionFilterAttribute
  {
    public override void OnException(HttpActionExecutedContext actionExecutedContext)
    {
      var exception = actionExecutedContext.Exception as HttpResponseException;
      if (exception != null && exception.Response != null && exception.Response.StatusCode == HttpStatusCode.UnsupportedMediaType)
      {
        LogHelper.WriteError(LogSubjects.REST, string.Format(Tr.Translate("Unsupported Media Type for endpoint '{0}'."), actionExecutedContext.Request.RequestUri.AbsolutePath), null, false);
        var response = actionExecutedContext.Request.CreateErrorResponse(HttpStatusCode.UnsupportedMediaType, Tr.Translate("Unsupported Media Type."));
        // Assigning Response makes this error response, rather than the exception, what the client
        // receives.
        actionExecutedContext.Response = response;
      }
    }
  }
}
