/*
 * Adds the configured Content-Security-Policy header to responses unless the web options disable
 * it. Like the other header middleware, it uses a deferred response-start callback.
 */
using System.Threading.Tasks;
using TalleRia.Support;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using MibeNor.Model.Configuration;

namespace ZalvaLix.Support
{
    public class AlfaContentSecurityPolicyMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ContentSecurityPolicyOptions _options;
        private readonly BriritorWebOptions _webOptions;
        const string CSPHeaderName = @"Content-Security-Policy";

        /// <summary>
        /// Both option values are read once here and then apply for the middleware's whole
        /// lifetime.
        /// </summary>
        public AlfaContentSecurityPolicyMiddleware(RequestDelegate next, IOptions<ContentSecurityPolicyOptions> options, IOptions<BriritorWebOptions> webOptions)
        {
            this._next = next;
            _options = options.Value;
            _webOptions = webOptions.Value;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            SecurityPolicyHeaderSetter? securityPolicyHeaderSetter = null;

            // A null disable flag counts as false, so the header is sent by default whenever
            // content is configured.
            var disableCsp = _webOptions.disableContentSecurityPolicyHeader.GetValueOrDefault();
            var headerContent = _options.HeaderContent;
            // No callback is registered when the header is disabled or the configured content is
            // null or empty.
            if (!disableCsp && !string.IsNullOrEmpty(headerContent))
            {
                securityPolicyHeaderSetter = new SecurityPolicyHeaderSetter(context, headerContent);
            }

            await _next.Invoke(context);

        }

        private class SecurityPolicyHeaderSetter
        {
            private readonly HttpContext _context;
            private readonly string _headerContent;

            internal SecurityPolicyHeaderSetter(HttpContext context, string headerContent)
            {
                _context = context;
                _headerContent = headerContent;
                context.Response.OnStarting(OnStartingCallBack, this);
            }

            private void SetHeader()
            {
                // TryAdd leaves in place any Content-Security-Policy header that downstream code
                // already set.
                _context.Response.Headers.TryAdd(CSPHeaderName, _headerContent);
            }

            /// <summary>
            /// Receives the setter instance as its state argument and writes the header through it.
            /// </summary>
            static Task OnStartingCallBack(object state)
            {
                var _this = (SecurityPolicyHeaderSetter)state;
                _this.SetHeader();
                return Task.CompletedTask;
            }
        }
    }
}
