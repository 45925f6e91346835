/*
 * Action filter that rejects POST, PUT and PATCH requests whose body type is not allowed,
 * answering 415 with a translated message before the action runs. The constructor supplies the
 * allowed media types and whether multipart bodies are accepted. The parameterless form allows
 * application/json and no multipart.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Net;
using System.Net.Http.Headers;
using AlfaCore;
using QuanoLix;

namespace SolnoLor.Controllers
{
    public class ValidateRequestContentTypeActionFilterAttribute : ActionFilterAttribute
    {
        AlfaStrArray _contentTypesAllowed = new AlfaStrArray("application/json");
        bool _allowMimeMultipartContent = false;
        AlfaStrArray _methodsToCheck = new AlfaStrArray("POST,PUT,PATCH", ",");
        public ValidateRequestContentTypeActionFilterAttribute() { }
        /// <summary>
        /// contentTypes is a comma-separated list that is lowered before splitting, and null is
        /// treated as an empty list.
        /// </summary>
        public ValidateRequestContentTypeActionFilterAttribute(string contentTypes, bool bAllowMime)
        {
            if (contentTypes == null)
                contentTypes = "";
            _contentTypesAllowed = new AlfaStrArray(contentTypes.ToLower(), ",");
            _allowMimeMultipartContent = bAllowMime;
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Setting actionContext.Response here short-circuits Web API, so the action method is
            // not invoked.
            if (!IsRequestContentTypeValid(actionContext.Request))
            {
                LogHelper.WriteError(LogSubjects.Presentation, string.Format(Tr.Translate("Unsupported Media Type for endpoint '{0}'."), actionContext.Request.RequestUri.AbsolutePath));
                var response = actionContext.Request.CreateErrorResponse(HttpStatusCode.UnsupportedMediaType, Tr.Translate("Unsupported Media Type."));
                actionContext.Response = response;
            }
        }

        /// <summary>
        /// Here result means invalid while it stays true, and the method returns its negation, so
        /// each accepting branch sets it to false. For example, with the default constructor a POST
        /// with Content-Type application/json sets result to false and the method returns true.
        /// </summary>
        private bool IsRequestContentTypeValid(HttpRequestMessage aRequest)
        {
            bool result = true;
            try
            {
                if (!_methodsToCheck.Contains(aRequest.Method.Method.ToUpperInvariant()))
                {
                    result = false;
                    return result; // either GET or DELETE so no content so nothing to check
                }

                if (aRequest.Content != null)
                {
                    if (_allowMimeMultipartContent && aRequest.Content.IsMimeMultipartContent())
                    {
                        result = false;
                    }
                    else
                    {
                        MediaTypeHeaderValue requestContentType = aRequest.Content.Headers.ContentType;
                        if (requestContentType != null && _contentTypesAllowed.Contains(requestContentType.MediaType))
                        {
                            result = false;
                        }
                    }
                }
                else // if no content
                {
                    // A request without content passes only when multipart is not allowed and the
                    // allowed list is empty.
                    if (!_allowMimeMultipartContent && _contentTypesAllowed.Count == 0)
                        result = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the check is logged and the request is then accepted.
                LogHelper.WriteError(LogSubjects.Presentation, ex.Message);
                result = false;
            }
            return !result;
        }
    }
}
