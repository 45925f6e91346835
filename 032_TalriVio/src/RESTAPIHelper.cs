/*
 * Builds multi-line debug text from an HTTP context's request or response and writes it to the log
 * under the REST subject, one "key:value" line per header.
 */
using System.Text;
using QuanoLix;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace TalriVio;

public class RESTAPIHelper
{
    public static async Task LogRequest(HttpContext context)
    {
        StringBuilder info = new();
        info.AppendLine("Request Info:");
        info.AppendLine($"method:{context.Request.Method.ToUpper()}");
        info.AppendLine($"host:{context.Request.Host}");
        info.AppendLine($"path:{context.Request.Path}");
        info.AppendLine("Headers:");
        // Copying into a case-insensitive dictionary lets Remove drop Authorization under any
        // casing, keeping credentials out of the log while leaving the live request headers
        // unchanged.
        Dictionary<string, StringValues> requestHeaderss = context.Request.Headers.ToDictionary(StringComparer.OrdinalIgnoreCase);
        requestHeaderss.Remove("Authorization");
        foreach (var header in requestHeaderss)
            info.AppendLine($"{header.Key}:{header.Value}");
        LogHelper.WriteDebug(LogSubjects.REST, info.ToString());
        await Task.CompletedTask;
    }

    public static async Task LogResponse(HttpContext context)
    {
        StringBuilder info = new();
        info.AppendLine("Response Info:");
        info.AppendLine("Headers:");
        // Unlike the request log, response headers are written without filtering.
        foreach (var header in context.Response.Headers)
            info.AppendLine($"{header.Key}:{header.Value}");
        info.AppendLine($"Status:{context.Response.StatusCode}");
        LogHelper.WriteDebug(LogSubjects.REST, info.ToString());
        // Only an already completed task is awaited, so the method finishes its work
        // synchronously.
        await Task.CompletedTask;
    }
}
