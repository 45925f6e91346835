/*
 * Gates every request on the startup state shared through StartupHealthCheck. Once startup has
 * completed, requests pass straight through. Before that, only health paths reach the rest of the
 * pipeline; other requests are answered and completed here without calling the next middleware.
 * With REST debug logging on, the request is logged first and the response after whichever branch
 * ran.
 */
using QuanoLix;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace TalriVio.Code.Health;

using Microsoft.AspNetCore.Http;

public class ApiExecuteHealthCheckMiddleware
{
    private readonly RequestDelegate _next;
    private readonly StartupHealthCheck _health;

    public ApiExecuteHealthCheckMiddleware(RequestDelegate next, StartupHealthCheck health)
    {
        Console.WriteLine("ApiExecuteHealthCheckMiddleware init");

        _next = next;
        _health = health;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        if (LogHelper.IsDebugLoggingEnabled(LogSubjects.REST))
        {
            // Debugging statement 
            await RESTAPIHelper.LogRequest(context);
        }

        if (_health.StartupCompleted)
        {
            await _next(context).ConfigureAwait(false);
        }
        else 
        {
            // A disabled API overrides every other state: each path gets 500 with a message,
            // except paths containing /api/versions in any case, which get 200 and an empty JSON
            // object.
            if (!_health.CanRunAPIServer)
            {
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                
                if (context.Request.Path.HasValue && 
                    (context.Request.Path.Value != null && context.Request.Path.Value.Contains("/api/versions", StringComparison.OrdinalIgnoreCase)))
                {
                    context.Response.StatusCode = StatusCodes.Status200OK;
                    await context.Response.WriteAsJsonAsync(new JObject()).ConfigureAwait(false);
                }
                else {
                    await context.Response.WriteAsJsonAsync( "REST API access is not enabled.").ConfigureAwait(false);
                }

                await context.Response.CompleteAsync().ConfigureAwait(false);
            }
            else if (context.Request.Path.HasValue && 
                     (context.Request.Path.Value != null && context.Request.Path.Value.Contains("/health")))
            {
                // Paths containing /health, matched case-sensitively, pass through while startup
                // is still running, so the health check can report its state.
                await _next(context).ConfigureAwait(false);
            }
            else if (_health.healthCheckError == HealthCheckError.InvalidAlias)
            {
                context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                await context.Response.WriteAsJsonAsync(_health.ErrorMessage).ConfigureAwait(false);
                await context.Response.CompleteAsync().ConfigureAwait(false);
            }
            else
            {
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                await context.Response.WriteAsJsonAsync("Server is not ready.").ConfigureAwait(false);
                await context.Response.CompleteAsync().ConfigureAwait(false);
            }
        }

        if (LogHelper.IsDebugLoggingEnabled(LogSubjects.REST))
        {
            // Debugging statement 
            await RESTAPIHelper.LogResponse(context);
        }
    }
}
