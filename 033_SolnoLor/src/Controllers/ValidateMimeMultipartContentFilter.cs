/*
 * Declares an action filter whose two overrides are empty, so applying it leaves requests and
 * responses unchanged.
 */
namespace SolnoLor.Controllers
{
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Web.Http;
  using System.Web.Http.Controllers;
  using System.Web.Http.Filters;

  public class ValidateMimeMultipartContentFilter : ActionFilterAttribute
  {
    public override void OnActionExecuting(HttpActionContext actionContext) { }
    public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext) { }
  }
}
