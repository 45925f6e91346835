/*
 * On each request, registers a response-start callback and then passes control on. The callback
 * adds X-Content-Type-Options: nosniff and Referrer-Policy: no-referrer just before the response
 * headers are sent.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Primitives;

namespace ZalvaLix.Support
{
    public class AlfaAntiForgeryMiddleware
    {
        private readonly RequestDelegate _next;

        private const string XFrameOptions = @"X-Frame-Options";
        private const string XContentTypeOptions = "X-Content-Type-Options";
        private const string ReferrerPolicy = "Referrer-Policy";

        public AlfaAntiForgeryMiddleware(RequestDelegate next)
        {
            this._next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            CrossSiteOptionsHeaderSetter? securityPolicyHeaderSetter = null;


            // Only the constructor's side effect matters here. It registers the callback with the
            // setter itself as state, which keeps the instance alive until the headers are sent.
            securityPolicyHeaderSetter = new CrossSiteOptionsHeaderSetter(context);

            await _next.Invoke(context);

        }

        private class CrossSiteOptionsHeaderSetter
        {
            private readonly HttpContext _context;

            internal CrossSiteOptionsHeaderSetter(HttpContext context)
            {
                _context = context;
                context.Response.OnStarting(OnStartingCallBack, this);
            }

            private void SetHeader()
            {
                // TryAdd keeps any value that later middleware or the endpoint has already set for
                // these headers.
                _context.Response.Headers.TryAdd(XContentTypeOptions, "nosniff");
                _context.Response.Headers.TryAdd(ReferrerPolicy, "no-referrer");
            }

            static Task OnStartingCallBack(object state)
            {
                var _this = (CrossSiteOptionsHeaderSetter)state;
                _this.SetHeader();
                return Task.CompletedTask;
            }
        }
    }
}
