/*
 * Rejects POST, PUT and PATCH requests whose content type is not allowed, with a 415 response. The
 * response is set in OnActionExecuting, so the action never runs. The default constructor builds
 * its list from application/json. The other constructor takes a comma-separated list, lowercased,
 * and can also allow multipart content.
 */
namespace SolnoLor.Controllers
{
  using System;
  using System.Linq;
  using System.Net;
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Web.Http;
  using System.Web.Http.Controllers;
  using System.Web.Http.Filters;
  using QuanoLix;
  using AlfaCore;

  public class ValidateRequestContentTypeActionFilterAttribute : ActionFilterAttribute
  {
    private AlfaStrArray _contentTypesAllowed = new AlfaStrArray("application/json");
    private bool _allowMimeMultipartContent = false;
    private AlfaStrArray _methodsToCheck = new AlfaStrArray("POST,PUT,PATCH",",");

    public ValidateRequestContentTypeActionFilterAttribute() { }

    public ValidateRequestContentTypeActionFilterAttribute(string contentTypes, bool bAllowMime)
    {
      if (contentTypes == null) contentTypes = "";
      _contentTypesAllowed = new AlfaStrArray(contentTypes.ToLower(),",");
      _allowMimeMultipartContent = bAllowMime;
    }

    public override void OnActionExecuting(HttpActionContext actionContext)
    {
      if (!IsRequestContentTypeValid(actionContext.Request))
      {
        LogHelper.WriteError(LogSubjects.REST, string.Format(Tr.Translate("Unsupported Media Type for endpoint '{0}'."), actionContext.Request.RequestUri.AbsolutePath), null, false);
        var response = actionContext.Request.CreateErrorResponse(HttpStatusCode.UnsupportedMediaType, Tr.Translate("Unsupported Media Type."));
        actionContext.Response = response;
      }
    }

    /// <summary>
    /// Here result true means invalid, and the method returns its negation. Methods other than
    /// POST, PUT and PATCH pass at once. Multipart content passes when it is allowed; otherwise the
    /// media type must be in the list. A request with no content passes only when multipart is not
    /// allowed and the list is empty.
    /// </summary>
    private bool IsRequestContentTypeValid(HttpRequestMessage aRequest)
    {
      bool result = true;
      try
      {
        if (!_methodsToCheck.Contains(aRequest.Method.Method.ToUpperInvariant()))
        {
          result = false;
          return result;
        }

        if (aRequest.Content != null)
        {
          if (_allowMimeMultipartContent && aRequest.Content.IsMimeMultipartContent())
          {
            result = false;
          }
          else
          {
            MediaTypeHeaderValue contentType = aRequest.Content.Headers.ContentType;
            if (contentType != null)
            {
              // MediaType excludes parameters, so application/json; charset=utf-8 is checked as
              // application/json.
              if (_contentTypesAllowed.Contains(contentType.MediaType))
              {
                result = false;
              }
            }
          }
        }
        else if (!_allowMimeMultipartContent && _contentTypesAllowed.Count == 0)
        {
          result = false;
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteError(LogSubjects.REST, ex.Message);
        result = false;
      }
      return result == false;
    }
  }
}
