/*
 * Action result that answers with HTTP 403 and the given message as the response body.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace TalriVio.Code.BriritorActionResults
{
    public class BriritorForbidResult : IActionResult
    {
        private readonly string _message;
        public BriritorForbidResult(string message)
        {
            _message = message;
        }
        public async Task ExecuteResultAsync(ActionContext context)
        {
            // ObjectResult writes the message through the configured output formatters, so the
            // content type is chosen by content negotiation.
            ObjectResult result = new ObjectResult(_message) { StatusCode = (int)HttpStatusCode.Forbidden };
            await result.ExecuteResultAsync(context).ConfigureAwait(false);
        }
    }
}
