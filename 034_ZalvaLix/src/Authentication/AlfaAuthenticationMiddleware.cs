using TalleRia.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ZalvaLix.Authentication
{
    /// <summary>
    /// Middleware which wraps an incoming request and plumbs in any Briritor session information.
    /// </summary>
    public class AlfaAuthenticationMiddleware
    {
        private readonly RequestDelegate _next;

        public AlfaAuthenticationMiddleware(RequestDelegate aNext)
        {
            _next = aNext;
        }

        /// <summary>
        /// The feature is set before the header check, so later code always finds one during the
        /// request, even when no session id was sent.
        /// </summary>
        public async Task InvokeAsync(HttpContext context)
        {

            // Create a new alfa session feature, populate it with the required session id, and stash it
            // into the request for all subsequent consumption.
            AlfaAuthenticationFeature alfaAuthenticationFeature = new AlfaAuthenticationFeature();
            context.Features.Set<AlfaAuthenticationFeature>(alfaAuthenticationFeature);

            // Populate the AlfaSessionId on the AlfaAuthenticationFeature, from the request headers.
            var headers = context.Request.Headers;

            // The session id is taken only when the header's first value is non-empty; any further
            // values are ignored.
            if (headers.TryGetValue("X-briritor-sessionid", out var AlfaSessionId))
            {
                if (AlfaSessionId != StringValues.Empty)
                {
                    string alfaSessionId = AlfaSessionId.First();

                    if (!string.IsNullOrEmpty(alfaSessionId))
                    {
                        // Only the presence of the duplicate header counts; its value is never
                        // read.
                        var duplicate = headers.ContainsKey("X-briritor-duplicate-session");

                        alfaAuthenticationFeature.AlfaSessionId = alfaSessionId;
                        alfaAuthenticationFeature.SessionIdDuplicateRequested = duplicate;
                    }
                }
            }

            // Construction registers the response-starting callback, so it must happen before the
            // next delegate can begin writing the response.
            SessionEstablisher sessionEstablisher = new SessionEstablisher(context);

            // Regardless of whether we've changed the context feature or not, call the next filter in the chain.
            try
            {
                await _next(context);
            }
            finally
            {
                // The feature is cleared once the response has completed, so the response-starting
                // callback can still write session headers when the response starts after this point.
                context.Response.OnCompleted(() =>
                {
                    context.Features.Set<AlfaAuthenticationFeature>(null);
                    return Task.CompletedTask;
                });
            }
        }

        /// <summary>
        /// Handles the establishment of the alfa session.
        /// </summary>
        private class SessionEstablisher
        {
            private readonly HttpContext _context;

            internal SessionEstablisher(HttpContext context)
            {
                _context = context;
                context.Response.OnStarting(OnStartingCallBack, this);
            }

            /// <summary>
            /// Runs just before headers are sent, so it sees any session id or timeout set by later
            /// code.
            /// </summary>
            private static Task OnStartingCallBack(object state)
            {
                SessionEstablisher sessionEstablisher = (SessionEstablisher)state;
                var alfaSessionFeature = sessionEstablisher._context.Features.Get<AlfaAuthenticationFeature>();

                if (alfaSessionFeature != null)
                {
                    string alfaSessionId = alfaSessionFeature.AlfaSessionId;

                    if (!string.IsNullOrEmpty(alfaSessionId))
                    {
                        sessionEstablisher._context.Response.Headers["X-briritor-sessionid"] = alfaSessionId;
                    }

                    if (alfaSessionFeature.SessionIdleTimeout != null)
                    {
                        // Duration() makes a negative timeout positive, so a timeout of -90
                        // seconds is sent as "90000".
                        long millis = (long)alfaSessionFeature.SessionIdleTimeout.Value.Duration().TotalMilliseconds;
                        sessionEstablisher._context.Response.Headers["X-briritor-session-timeout"] = millis.ToString(CultureInfo.InvariantCulture);
                    }
                }
                return Task.CompletedTask;
            }
        }
    }
}
