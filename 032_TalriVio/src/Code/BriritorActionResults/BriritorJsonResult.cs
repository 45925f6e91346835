/*
 * Action result that writes the given string as a JSON body with HTTP 200, without any
 * serialization step.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace TalriVio.Code.BriritorActionResults
{
    public class BriritorJsonResult : IActionResult
    {
        private readonly string _message;
        public BriritorJsonResult(string message)
        {
            _message = message;
        }
        public async Task ExecuteResultAsync(ActionContext context)
        {
            var result = context.HttpContext.Response;
            result.ContentType = "application/json"; 
            result.StatusCode = (int)HttpStatusCode.OK;
            // The bytes are written raw, so the message must already be JSON text;
            // Encoding.GetBytes throws on a null message.
            byte[] buffer = Encoding.UTF8.GetBytes(_message);
            await result.Body.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
        }
    }
}
