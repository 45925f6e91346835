/*
 * Action filter whose two hooks have empty bodies, so applying it changes neither the request nor
 * the response.
 */
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using QuanoLix;

namespace SolnoLor.Controllers
{
    public class ValidateMimeMultipartContentFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
        }
    }
}
