/*
 * Action result that always writes a 400 response whose JSON body AlfaJsonUtils serializes from
 * whatever object it was given.
 */
namespace TalriVio.Code.BriritorActionResults;

using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

public class BriritorBadRequestResult : IActionResult
{
    private readonly object _messageObject;

    public BriritorBadRequestResult(object messageObject)
    {
        _messageObject = messageObject;
    }

    /// <summary>
    /// Status and content type are set before the body is written, because headers can no longer
    /// change once the body starts streaming.
    /// </summary>
    public async Task ExecuteResultAsync(ActionContext context)
    {
        var response = context.HttpContext.Response;
        response.ContentType = "application/json";
        response.StatusCode = 400;
        var bodyJson = AlfaJsonUtils.SerializeObject(_messageObject, false, false);
        var resBodyBytes = System.Text.Encoding.UTF8.GetBytes(bodyJson);
        await response.Body.WriteAsync(resBodyBytes, 0, resBodyBytes.Length).ConfigureAwait(false);
    }
}
