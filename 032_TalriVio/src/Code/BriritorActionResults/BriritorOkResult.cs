/*
 * Action result that answers with HTTP 200 and the given message as the response body.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace TalriVio.Code.BriritorActionResults
{
    public class BriritorOkResult : IActionResult
    {
        private readonly string _message;
        public BriritorOkResult(string message)
        {
            _message = message;
        }
        public Task ExecuteResultAsync(ActionContext context)
        {
            ObjectResult result = new ObjectResult(_message) { StatusCode = (int)HttpStatusCode.OK };
            // The task is returned rather than awaited because no work follows it.
            return result.ExecuteResultAsync(context);
        }
    }
}
