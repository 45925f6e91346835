/*
 * Gives derived controllers logging, the presentation session manager, view composition state and
 * request-event helpers that forward to a shared factory. A derived action wraps its presentation
 * call in HandlePresentationCallAsync. That method awaits the call, then copies the response's
 * session id and idle timeout onto the authentication feature of the current HTTP context, if one
 * is registered.
 */
using MibeNor.Model.Response;
using MibeNor.Model.Request;
using TalleRia.Authentication;
using TalleRia.Support;
using MibeNor;
using ZalvaLix.Support;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace ZalvaLix.Controllers
{
    /// <summary>
    /// Base class for MVC controllers containing shared features
    /// </summary>
    public class BaseController : Controller
    {
        protected readonly IPresentationSessionManager _presentationSessionManager;
        protected readonly ViewCompositionState _compositionState;
        protected readonly ILogger _logger;
        protected readonly bool _TraceEnabled;
        private readonly BrowserRequestEventFactory _browserRequestEventFactory;

        /// <summary>
        /// Base constructor
        /// </summary>
        public BaseController(
            ILogger logger,
            IPresentationSessionManager presentationSessionManager,
            ViewCompositionState compositionState,
            BrowserRequestEventFactory browserRequestEventFactory)
        {
            _presentationSessionManager = presentationSessionManager;
            _compositionState = compositionState;

            _logger = logger;
            // Trace state is sampled once per controller instance. UpdateClientSession checks the
            // logger directly instead.
            _TraceEnabled = _logger.IsEnabled(LogLevel.Trace);
            _browserRequestEventFactory = browserRequestEventFactory;
        }

        protected BrowserRequestEvent CreateRequestEventFromUrl(string requestUrl) =>
            _browserRequestEventFactory.CreateRequestEventFromUrl(requestUrl);

        protected BrowserRequestEvent CreateRequestEvent(JObject aBody) =>
            _browserRequestEventFactory.CreateRequestEvent(aBody);

        protected void FillBrowserSpecificID(BrowserRequestEvent ev) =>
            _browserRequestEventFactory.FillBrowserSpecificID(ev);

        protected async Task<BaseResponseModel> HandlePresentationCallAsync(Func<Task<BaseResponseModel>> func)
        {
            // The session is updated only after the call completes. If func throws, the exception
            // propagates and the authentication feature is left unchanged.
            var result = await func();
            UpdateClientSession(result);
            return result;
        }

        private void UpdateClientSession(BaseResponseModel resp)
        {
            var sessionId = resp.SessionId;
            if (_logger.IsEnabled(LogLevel.Trace))
            {
                _logger.LogTrace("{0}: session id {1}", nameof(UpdateClientSession), sessionId);
            }

            // Update AlfaAuthenticationFeature with new session idle timeout values.
            var authFeature = _authFeature;
            if (authFeature != null)
            {
                // A null session id is stored as an empty string, so the feature does not receive
                // null from this method.
                authFeature.AlfaSessionId = sessionId ?? string.Empty;
                authFeature.SessionIdleTimeout = resp.SessionIdleTimeout;
            }
        }

        /// <summary>
        /// Read from HttpContext on each access, so it is only usable during a request. It is null
        /// when no such feature was added to the request's features.
        /// </summary>
        private AlfaAuthenticationFeature _authFeature => this.HttpContext.Features.Get<AlfaAuthenticationFeature>();
    }
}
