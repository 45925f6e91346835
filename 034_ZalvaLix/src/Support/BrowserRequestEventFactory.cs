/*
 * Builds BrowserRequestEvent objects for the current HTTP request. CreateEmptyEvent fills in
 * session and trace data from the request context. CreateRequestEvent and
 * CreateRequestEventFromUrl start from that event and add a JSON body. Client media info comes
 * from MediaInfoAccessor, which ClientMediaInfoMiddleware sets on each request.
 */
using System;
using TalleRia.Support;
using MibeNor.Model.Request;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using MibeNor.Factories;
using TalleRia.Authentication;

namespace ZalvaLix.Support
{
    public class BrowserRequestEventFactory
    {

        protected readonly MediaInfoAccessor _mediaInfoAccessor;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILogger _logger;

        public BrowserRequestEventFactory(IHttpContextAccessor httpContextAccessor, MediaInfoAccessor mediaInfoAccessor, IBriritorLoggerFactory loggerFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _mediaInfoAccessor = mediaInfoAccessor;
            _logger = loggerFactory.CreateLogger<BrowserRequestEventFactory>();
        }

        public BrowserRequestEvent CreateRequestEvent(JObject? aBody)
        {
            // With a null body, the event carries only session data, with no body, media or
            // browser ID.
            var ev = CreateEmptyEvent(false);
            if (aBody != null)
            {
                ev.RequestBody = aBody;
                ev.Media = _mediaInfoAccessor.Value;
                // A missing or null history key converts to false.
                ev.IsNavigationToHistory = ((bool?)aBody["history"]).GetValueOrDefault();

                FillBrowserSpecificID(ev);
            }
            return ev;
        }

        public BrowserRequestEvent CreateEmptyEvent(bool isCreatedFromURL = false)
        {
            string sessionId = string.Empty;
            bool isSessionIDDuplicated = false;
            // Without a current context or authentication feature, the session ID stays empty and
            // the duplicate flag stays false.
            var authenticationFeature = _httpContextAccessor.HttpContext?.Features.Get<AlfaAuthenticationFeature>();
            if (authenticationFeature != null)
            {
                sessionId = authenticationFeature.AlfaSessionId ?? string.Empty;
                isSessionIDDuplicated = authenticationFeature.SessionIdDuplicateRequested;
            }

            // The guard skips the log call and the boxing of its arguments unless trace logging is
            // on.
            if (_logger.IsEnabled(LogLevel.Trace))
            {
                _logger.LogTrace("{0}: session id {1} isDup {2}", nameof(CreateEmptyEvent), sessionId, isSessionIDDuplicated);
            }

            var ev = new BrowserRequestEvent
            {
                SessionId = sessionId,
                IsDuplicatedSessionId = isSessionIDDuplicated,
                IsCreatedFromURL = isCreatedFromURL,
                TraceIdentifier = _httpContextAccessor.HttpContext?.TraceIdentifier ?? String.Empty
            };
            return ev;
        }

        public BrowserRequestEvent CreateRequestEventFromUrl(string? requestUrl)
        {
            var ev = CreateEmptyEvent(true);
            // The body is always set, as an empty object when the URL is null or empty. Media and
            // browser ID are not filled in here.
            var body = new JObject();
            if (!string.IsNullOrEmpty(requestUrl))
            {
                body["url"] = requestUrl;
            }
            ev.RequestBody = body;

            return ev;
        }

        public void FillBrowserSpecificID(BrowserRequestEvent ev)
        {
            // Null when there is no current context or the request lacks this antiforgery cookie.
            ev.BrowserSpecificID = _httpContextAccessor.HttpContext?.Request.Cookies[".AspNetCore.Antiforgery.XCSRF"];
        }
    }
}
