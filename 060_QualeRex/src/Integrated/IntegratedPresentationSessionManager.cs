/*
 * Routes browser requests to per-user session state and turns the results into response models.
 * HandleEventAsync sends sign-on and sign-off events straight to the login/logout processor. For
 * session-bound events it looks up and validates the session in the cache, acquires its state,
 * builds a presentation event and runs it through HandlePresentationEventAsync, then releases the
 * state in a finally block. CreateContentAsync serves page content in this order: logout content,
 * design access, external bookmarks, then login fallbacks, before it acquires a session the same
 * way. Cancellation is detected from OperationCanceledException, from the contents of an
 * AggregateException, or from the session's cancel token. It produces a cancel-request response,
 * or an empty one for web polling, and finally blocks skip the widespread-changes examination when
 * processing is flagged as canceled.
 */
using QuanoLix;
using QuanoLix.Logging;
using QuanoLix.Logging.NLogBasedLogging;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen;
using PrideRen.DesignSupport;
using PrideRen.Helpers;
using PrideRen.Infrastructure;
using PrideRen.NextGen;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor;
using MibeNor.Factories;
using MibeNor.Model;
using MibeNor.Model.Authentication;
using MibeNor.Model.Configuration;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace QualeRex.Integrated
{
    internal class IntegratedPresentationSessionManager : IPresentationSessionManager
    {
        /// <summary>
        /// Maps session IDs to user session accessors. It is also used to validate a session
        /// against the browser ID and to clear every session of a user name.
        /// </summary>
        private readonly ISessionsCache _sessionCache;
        private readonly ILogger _logger;
        private readonly IExceptionInterpreter _exceptionInterpreter;
        private readonly ILoginLogoutProcessor _loginLogoutProcessor;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IOptions<BriritorPresentationSessionServiceOptions> _presentationServiceOptions;
        private readonly IOptions<BriritorRuntimeOptions> _briritorRuntimeOptions;
        private readonly ISharedModelSourceAccessor _sharedModelSourceAccessor;
        private readonly LocaleConfigurationModelFactory _localeConfigurationModelFactory;

        private readonly UIThemeContentModelFactory _themeContentModelFactory;

        private readonly IWidespreadChangesMonitor _widespreadChangesMonitor;

        private readonly IAlfaMSAliasProvider _aliasProvider;
        private readonly AlfaUrlManager _urlMan;

        private readonly IDesignProviderService _designProviderService;
        /// <summary>
        /// Computed once in the constructor, so trace logging follows the level that was enabled at
        /// construction time. Each trace call checks this flag before it builds its interpolated
        /// message.
        /// </summary>
        private readonly bool _traceEnabled;
        private readonly LogLevel _traceLogLevel;
        /// <summary>
        /// Static, so every instance of the manager shares one sequence. It is only used to tag the
        /// entering, exiting and canceled trace lines of a request.
        /// </summary>
        private static long _requestCounter = 0;

        public IntegratedPresentationSessionManager(
            ISessionsCache sessionCache,
            IExceptionInterpreter exceptionInterpreter,
            ILoginLogoutProcessor loginLogoutProcessor,
            IServiceScopeFactory serviceScopeFactory,
            IOptions<BriritorPresentationSessionServiceOptions> presentationServiceOptions,
            IOptions<BriritorRuntimeOptions> briritorRuntimeOptions,
            ISharedModelSourceAccessor sharedModelSourceAccessor,
            LocaleConfigurationModelFactory localeConfigurationModelFactory,
            UIThemeContentModelFactory themeContentModelFactory,
            IWidespreadChangesMonitor widespreadChangesMonitor,
            IAlfaMSAliasProvider aliasProvider,
            IDesignProviderService designProviderService,
            IBriritorLoggerFactory loggerFactory,

            AlfaUrlManager urlMan
            )
        {
            _sessionCache = sessionCache;
            _exceptionInterpreter = exceptionInterpreter;
            _loginLogoutProcessor = loginLogoutProcessor;
            _serviceScopeFactory = serviceScopeFactory;
            _presentationServiceOptions = presentationServiceOptions;
            _briritorRuntimeOptions = briritorRuntimeOptions;
            _localeConfigurationModelFactory = localeConfigurationModelFactory;
            _themeContentModelFactory = themeContentModelFactory;
            _sharedModelSourceAccessor = sharedModelSourceAccessor;
            _widespreadChangesMonitor = widespreadChangesMonitor;
            _aliasProvider = aliasProvider;
            _designProviderService = designProviderService;
            // The logger is created under the Server log subject. Every log call below, including
            // errors, goes through it.
            _logger = loggerFactory.CreateLogger<IntegratedPresentationSessionManager>(LogSubjects.Server);
            // Trace messages are written at Debug level. Nothing else changes this value after
            // construction.
            _traceLogLevel = LogLevel.Debug;
            _traceEnabled = _logger.IsEnabled(_traceLogLevel);

            _urlMan = urlMan;
        }

        private long GetRequestNumber()
        {
            // Atomic increment, so concurrent requests never get the same number. For example, the
            // first call after start-up moves the counter from 0 to 1 and returns 1.
            return Interlocked.Increment(ref _requestCounter);
        }

        /// <summary>
        /// Best-effort culture setup for requests that have no user session, such as wallpaper data
        /// and exception details. It re-applies the shared model source's own MM culture. Any
        /// failure, including a missing source, is swallowed so these callers never fail here.
        /// </summary>
        private async Task TrySettingDefaultCultureAsync()
        {
            try
            {
                // The null-conditional operators skip the culture call when the accessor returns
                // no shared source.
                AlfaModelSource? s = (await _sharedModelSourceAccessor.GetSharedModelSourceAsync(false))?.ModelSource;
                s?.SetMMCulture(s.MMCulture);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Entry point for browser events. Sign-on and sign-off events are dispatched with no
        /// session check. Login and reset-password events only need a session ID. Every other event
        /// requires a cached, validated session whose state is held only for the duration of the
        /// request.
        /// </summary>
        async Task<BaseResponseModel> IPresentationSessionManager.HandleEventAsync(BrowserRequestEvent anEvent)
        {
            // The scope attaches the request's trace identifier to every log entry written until
            // the method returns.
            using var _ = CreateLoggerScope(anEvent);
            // Unlike TrySettingDefaultCultureAsync, there is no null handling here. A failure in
            // these lines escapes before the outer try, so the outer finally and its change
            // examination do not run.
            AlfaModelSource m = (await _sharedModelSourceAccessor.GetSharedModelSourceAsync(false)).ModelSource;
            m.SetMMCulture(m.MMCulture);
            PresentationEventType eventType = anEvent.GetPresentationEventType();
            // Set only on paths that treat the request as canceled or as a swallowed polling
            // failure. It stops the outer finally from calling ExamineChanges.
            bool skipPostProcessing = false;
            // Taken before dispatch so the entering, canceled and exiting trace lines of one
            // request carry the same number.
            long requestNumber = GetRequestNumber();
            try
            {
                switch (eventType)
                {
                    // Each sign-on or sign-off handler reads its own typed model from
                    // RequestSpecificData, so these cases do not need a session ID.
                    case PresentationEventType.SingleSignOnLogin:
                        return await HandleSingleSignOnEventAsync(anEvent);
                    case PresentationEventType.SingleSignOnLogout:
                        return await HandleSingleSignOutEventAsync(anEvent);
                    case PresentationEventType.WindowsSignOnLogin:
                        return await HandleWindowsSignOnEventAsync(anEvent);
                    case PresentationEventType.WindowsSignOnLogout:
                        return await HandleWindowsSignOutEventAsync(anEvent);
                    case PresentationEventType.OAuthSignOnLogin:
                        return await HandleOAuthSignOnEventAsync(anEvent);
                    case PresentationEventType.OAuthSignOnLogout:
                        return await HandleOAuthSignOutEventAsync(anEvent);
                    default:
                        {
                            // Every remaining event type must carry a session ID. An empty one is
                            // logged and raised as InvalidOperationException.
                            if (string.IsNullOrEmpty(anEvent.SessionId))
                            {
                                var msg = $"Session ID is null while handling event, event type={eventType.ToString()}";
                                _logger.LogError(msg);
                                throw new InvalidOperationException(msg);
                            }
                            else if (PresentationEventType.Login == eventType)
                            {
                                return await HandleLoginEventAsync(anEvent);
                            }
                            else if (PresentationEventType.ResetForgotPassword == eventType)
                            {
                                return await HandleResetForgotPasswordEventAsync(anEvent);
                            }

                            // A null accessor means the cache holds no session for this ID. The
                            // browser is then told the web session has expired.
                            IUserSessionStateAccessor? usAccessor = await _sessionCache.GetUserSessionAsync(anEvent.SessionId);
                            if (usAccessor == null)
                                throw new AlfaException(AlfaError.WEB_SESSION_EXPIRED);

                            // The session is validated against the browser-specific ID before its
                            // state is acquired.
                            await _sessionCache.ValidateUserSessionAsync(usAccessor, anEvent.BrowserSpecificID);

                            if (_traceEnabled)
                            {
                                _logger.Log(_traceLogLevel, "Entering HandleEvent request {0}", requestNumber);
                            }

                            // Only web polling passes false, so a poll does not wait for a busy
                            // session state. Every other event waits for the state to be acquired.
                            bool waitForAquireCompleted = PresentationEventType.WebPolling != eventType;

                            IUserSessionState? us = null;
                            // Only Navigate events force navigation, and only when
                            // EnableNavigationEnforcement is set. Forced navigation resets the
                            // session state before acquiring it instead of queuing behind the
                            // current holder.
                            var isForcedNavigation = PresentationEventType.Navigate == eventType && _briritorRuntimeOptions.Value.EnableNavigationEnforcement;
                            // The factory is deferred, so an empty response is built only on a
                            // polling failure path. It uses the browser event's session ID, or an
                            // empty string when there is none.
                            var responseModelFactory = () => new BaseResponseModel(anEvent.SessionId ?? string.Empty, _presentationServiceOptions!.Value.sessionTimeout!.Value, PresentationResponseTypes.GuiUpdate);
                            var isAsyncWebPollingEvent = eventType == PresentationEventType.WebPolling;
                            try
                            {
                                if (isForcedNavigation)
                                {
                                    us = await usAccessor.ResetAndAcquireSessionStateAsync();
                                }
                                else
                                {
                                    us = await usAccessor
                                        .AcquireUserSessionStateAsync(
                                            waitForAquireCompleted);
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                if (_traceEnabled)
                                {
                                    _logger.Log(_traceLogLevel, $"HandleEvent request {requestNumber} canceled (OperationCanceledException) while acquiring a user session, navigation is forced: {isForcedNavigation}");
                                }
                                if (isAsyncWebPollingEvent)
                                {
                                    return MakeEmptyResult(responseModelFactory);
                                }
                                else
                                {
                                    return MakeRequestCanceledResult(anEvent);
                                }
                            }
                            catch (AggregateException ae)
                            {
                                if (_traceEnabled)
                                {
                                    _logger.Log(_traceLogLevel, $"HandleEvent request {requestNumber} canceled (AggregateException) while acquiring a user session, navigation is forced: {isForcedNavigation}");
                                }
                                if (isAsyncWebPollingEvent)
                                {
                                    return MakeEmptyResult(responseModelFactory);
                                }

                                // At this point us is still null, so only the exception contents
                                // decide the outcome. With the throw flag set, the flattened
                                // exception is rethrown unless it contains an
                                // OperationCanceledException. The return value is therefore not
                                // needed.
                                CheckIfAsyncHasCanceled(ae, us, true);
                                return MakeRequestCanceledResult(anEvent);
                            }
                            catch (Exception ex)
                            {
                                // Any other acquisition failure is logged. Polling turns it into
                                // an empty response, and every other event rethrows it.
                                _logger.LogError(ex, "Exception of type " + ex.GetType().Name);

                                if (isAsyncWebPollingEvent)
                                {
                                    return MakeEmptyResult(responseModelFactory);
                                }
                                throw;
                            }

                            // Acquisition succeeded, so from here on the finally block releases
                            // the state on every return or throw.
                            try
                            {
                                // SetUserCultureForThread returns the session state that is used
                                // from this point on.
                                us = us.SetUserCultureForThread();
                                // If the session was already canceled, the handler below is
                                // reached before any presentation event is created.
                                us.CancelTokenSource.Token.ThrowIfCancellationRequested();

                                var pm = us.PresentationManager;
                                string sessionId = anEvent.SessionId;
                                // The session's presentation manager converts the browser event
                                // into a presentation event bound to this session ID.
                                var presentationEvent = pm.CreatePresentationEvent(anEvent, sessionId);

                                return await HandlePresentationEventAsync(pm, presentationEvent, us);
                            }
                            catch (OperationCanceledException)
                            {
                                // Cancellation during processing always suppresses the
                                // widespread-changes examination, for polling and for other events
                                // alike.
                                skipPostProcessing = true;
                                if (isAsyncWebPollingEvent)
                                {
                                    return MakeEmptyResult(responseModelFactory);
                                }

                                if (_traceEnabled)
                                {
                                    _logger.Log(_traceLogLevel, $"HandleEvent request {requestNumber} canceled (OperationCanceledException) while processing a request");
                                }
                                return MakeRequestCanceledResult(anEvent);
                            }
                            catch (AggregateException ae)
                            {
                                if (isAsyncWebPollingEvent)
                                {
                                    skipPostProcessing = true;
                                    return MakeEmptyResult(responseModelFactory);
                                }

                                // Because the throw flag is true, CheckIfAsyncHasCanceled either
                                // returns true or rethrows. Whenever this line completes,
                                // skipPostProcessing is therefore true.
                                skipPostProcessing = CheckIfAsyncHasCanceled(ae, us, true);

                                if (_traceEnabled)
                                {
                                    _logger.Log(_traceLogLevel, $"HandleEvent request {requestNumber} canceled (AggregateException) while processing a request");
                                }
                                return MakeRequestCanceledResult(anEvent);
                            }
                            catch (Exception ex)
                            {
                                // A polling failure is swallowed and skips post-processing. Other
                                // events rethrow, and ExamineChanges still runs in the outer
                                // finally.
                                _logger.LogError(ex, "Exception of type " + ex.GetType().Name);
                                if (isAsyncWebPollingEvent)
                                {
                                    skipPostProcessing = true;
                                    return MakeEmptyResult(responseModelFactory);
                                }
                                throw;
                            }
                            finally
                            {
                                // The release must run after every outcome, or the session state
                                // would stay held and later requests that wait on it could block.
                                await usAccessor.ReleaseUserSessionStateAsync();
                            }
                        }
                }
            }
            finally
            {
                // This outer finally also covers the sign-on, login and password-reset branches,
                // so ExamineChanges runs after those too.
                if (_traceEnabled)
                {
                    _logger.Log(_traceLogLevel, "Exiting HandleEvent request {0}", requestNumber);
                }
                if (!skipPostProcessing)
                {
                    _widespreadChangesMonitor.ExamineChanges();
                }
            }
        }

        /// <summary>
        /// A non-visitor bookmark yields only a login-preparation response. A visitor bookmark logs
        /// in a visitor and yields only its session accessor. The caller treats the case where both
        /// results are null as an error.
        /// </summary>
        private async Task<(IUserSessionStateAccessor? Accessor, BaseResponseModel? Response)> HandleExternalAccessAttemptAsync(BrowserRequestEvent ev, AppBookMark extAccBm)
        {
            if (!extAccBm.IsVisitor())
            {
                return (null, await _loginLogoutProcessor.PrepareForLogin(ev));
            }
            else
            {
                var accessor = await _loginLogoutProcessor.LoginVisitorAsync(ev);
                return (accessor, null);
            }
        }

        /// <summary>
        /// Returns null when the design provider does not claim the request. Otherwise it waits to
        /// acquire the session the provider supplies, runs a design presentation event in the same
        /// window with that session's ID, and releases the state.
        /// </summary>
        private async Task<BaseResponseModel?> TryHandleDesignRequestAsync(BrowserRequestEvent ev)
        {
            IUserSessionStateAccessor? userSessionAccessor = await _designProviderService.TryHandleDesignAccessAsync(ev);
            if (userSessionAccessor == null)
                return null;

            BaseResponseModel? response = null;
            // Acquisition happens outside the try, so the release in the finally runs only once a
            // state was actually obtained.
            var userSession = (await userSessionAccessor.AcquireUserSessionStateAsync(true))
                .SetUserCultureForThread();

            try
            {
                var pm = userSession.PresentationManager;
                PresentationEvent presentationEvent = _designProviderService
                    .CreateDesignPresentationEvent(ev, pm);
                string sessionId = userSession.SessionID;
                presentationEvent.SubSession = sessionId;
                presentationEvent.NavigationTarget = NavigationTargetOptions.SameWindow;
                response = await HandlePresentationEventAsync(pm, presentationEvent, userSession);
            }
            finally
            {
                await userSessionAccessor.ReleaseUserSessionStateAsync();
            }

            return response;
        }

        /// <summary>
        /// Produces the content for a page load. The logout and design checks come before any
        /// session lookup. When there is no session, an external bookmark or a login or
        /// unauthorized response is used. Otherwise the session is acquired, and the event is
        /// rewritten for external access or an initial login before it is handled.
        /// </summary>
        async Task<BaseResponseModel> IPresentationSessionManager.CreateContentAsync(BrowserRequestEvent anEvent)
        {
            using var _ = CreateLoggerScope(anEvent);
            if (_traceEnabled)
            {
                _logger.Log(_traceLogLevel, "CreateContentAsync executing");
            }
            AlfaModelSource m;
            IUserSessionStateAccessor? userSessionAccessor;
            bool requestCanceled = false;
            {
                m = (await _sharedModelSourceAccessor.GetSharedModelSourceAsync(false)).ModelSource;

                m.SetMMCulture(m.MMCulture);

                // A logout content request returns the processor's logout content before any
                // design or session work starts.
                if (anEvent.GetEventType() == "logout")
                {
                    return await _loginLogoutProcessor.GetLogoutContentResponseAsync(anEvent);
                }

                {
                    // The request number is used only in this method's trace lines.
                    long requestNumber = GetRequestNumber();
                    // Design access takes priority. A non-null response ends the request without
                    // touching the regular session lookup.
                    BaseResponseModel? designResponse = await TryHandleDesignRequestAsync(anEvent);

                    if (designResponse != null)
                    {
                        return designResponse;
                    }

                    {
                        (userSessionAccessor, BrowserRequestEvent ev) =
                            await _loginLogoutProcessor.TryGetSessionStateFromEvent(anEvent);

                        AlfaMSAlias? j_AlfaMSAlias = await _aliasProvider.GetAliasAsync();
                        // The query string can encode an external-access bookmark, which is
                        // resolved against the configured alias.
                        AppBookMark? extBookmark = BookmarksHelper.TryCreatingExternalBookmarkFromUrlQuery(ev.QueryString, j_AlfaMSAlias);

                        // A bookmark is used to obtain a session only when the event did not
                        // already identify one.
                        if (extBookmark != null && userSessionAccessor == null)
                        {
                            (userSessionAccessor, var response) = await HandleExternalAccessAttemptAsync(ev, extBookmark);
                            if (response != null)
                            {
                                return response;
                            }

                            if (userSessionAccessor == null)
                            {
                                throw new InvalidOperationException($"Both IUserSessionStateAccessor and BaseResponseModel are null after {nameof(HandleExternalAccessAttemptAsync)}.");
                            }
                        }

                        // There is still no session. A request with no session ID gets the login
                        // page, and one with a session ID gets the processor's unauthorized-state
                        // response.
                        if (userSessionAccessor == null)
                        {
                            if (string.IsNullOrEmpty(ev.SessionId))
                                return await _loginLogoutProcessor.PrepareForLogin(ev);

                            return await _loginLogoutProcessor.ProcessUnauthorizedState(ev);
                        }

                        if (_traceEnabled)
                        {
                            _logger.Log(_traceLogLevel, "CreateContentAsync user session exists");
                        }

                        // When the event is flagged as carrying a duplicated session ID, the
                        // processor supplies the accessor to continue with.
                        if (ev.IsDuplicatedSessionId)
                        {
                            if (_traceEnabled)
                            {
                                _logger.Log(_traceLogLevel, "CreateContentAsync user session is duplicated");
                            }

                            userSessionAccessor = await _loginLogoutProcessor.ProcessDuplicatedSession(userSessionAccessor);
                        }

                        IUserSessionState? userSession = null;
                        // Unlike HandleEventAsync, the enforcement option here forces a reset for
                        // every content request, whatever the event type.
                        var isForcedNavigation = _briritorRuntimeOptions.Value.EnableNavigationEnforcement;
                        try
                        {
                            if (isForcedNavigation == true)
                            {
                                userSession = await userSessionAccessor.ResetAndAcquireSessionStateAsync();
                            }
                            else
                            {
                                userSession = await userSessionAccessor.AcquireUserSessionStateAsync(true);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            if (_traceEnabled)
                            {
                                _logger.Log(_traceLogLevel, $"CreateContent request {requestNumber} canceled (OperationCanceledException) while acquiring a user session, navigation is forced: {isForcedNavigation}");
                            }
                            return MakeRequestCanceledResult(anEvent);
                        }
                        catch (AggregateException ae)
                        {
                            // userSession is still null here, so the decision depends only on
                            // whether the flattened exception holds an OperationCanceledException.
                            // Otherwise the exception is rethrown.
                            CheckIfAsyncHasCanceled(ae, userSession, true);
                            if (_traceEnabled)
                            {
                                _logger.Log(_traceLogLevel, $"CreateContent request {requestNumber} canceled (AggregateException) while acquiring a user session, navigation is forced: {isForcedNavigation}");
                            }
                            return MakeRequestCanceledResult(ev);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Exception of type " + ex.GetType().Name);
                            throw;
                        }

                        // The outer try exists for its finally block, which runs ExamineChanges
                        // unless the inner handlers flagged the request as canceled.
                        try
                        {
                            userSession = userSession.SetUserCultureForThread();
                            // This checks the user model source's cancel token before any content
                            // is built.
                            userSession.UserModelSource.CancelToken.ThrowIfCancellationRequested();

                            // A user who must change password has all sessions under the user name
                            // cleared, then receives the login page again.
                            if (userSession.UserModelSource.User.ChangePassword)
                            {
                                _sessionCache.ClearUserIDBasedSessions(userSession.LoginInfo.Username, string.Empty);
                                return await _loginLogoutProcessor.PrepareForLogin(ev);
                            }

                            try
                            {
                                var pm = userSession.PresentationManager;
                                string sessionId = userSession.SessionID;

                                // An external bookmark turns the request into startup navigation,
                                // with the bookmark passed as request-specific data. An event with
                                // no type becomes Empty.
                                if (extBookmark != null)
                                {
                                    ev.SetEventType(PresentationEventType.StartupNavigationForExternalAccess.ToString());
                                    ev.RequestSpecificData = extBookmark;
                                }
                                else if (string.IsNullOrEmpty(ev.GetEventType()))
                                {
                                    ev.SetEventType(PresentationEventType.Empty.ToString());
                                }

                                PresentationEvent presentationEvent = pm.CreatePresentationEvent(ev, sessionId);
                                // Content requests always ask for the presentation state to be
                                // cleared.
                                presentationEvent.ClearPresentationState = true;
                                // Single sign-on logins and Empty events are replaced by a new
                                // InitialLoginWithNoUrl event. HandlePresentationEventAsync then
                                // swaps that event for the default navigation, keeping only its
                                // navigation target.
                                if (presentationEvent.Type == PresentationEventType.SingleSignOnLogin || presentationEvent.Type == PresentationEventType.Empty)
                                {
                                    presentationEvent = new PresentationEvent
                                    {
                                        Type = PresentationEventType.InitialLoginWithNoUrl
                                    };
                                }
                                presentationEvent.NavigationTarget = NavigationTargetOptions.SameWindow;
                                BaseResponseModel response = await HandlePresentationEventAsync(pm, presentationEvent, userSession);

                                // For navigation to history, every NavigateUrlModel part is
                                // removed from the response and the remaining parts keep their
                                // order.
                                if (ev.IsNavigationToHistory)
                                {
                                    ResponseModelPart[] parts = response.Parts
                                            .Where(part => part is not NavigateUrlModel)
                                            .ToArray();
                                    response.Parts.Clear();
                                    response.Parts.AddRange(parts);
                                }

                                // Full-page content carries the server locale and the user's
                                // theme, which event updates in HandleEventAsync do not add.
                                response.ServerLocale = _localeConfigurationModelFactory.Create();
                                response.ThemeContent = _themeContentModelFactory.Create(userSession.UserModelSource);

                                return response;
                            }
                            catch (OperationCanceledException)
                            {
                                // A cancellation while processing content suppresses
                                // ExamineChanges in the outer finally.
                                requestCanceled = true;
                                if (_traceEnabled)
                                {
                                    _logger.Log(_traceLogLevel, $"CreateContent request {requestNumber} canceled (OperationCanceledException) while processing a request");
                                }
                                return MakeRequestCanceledResult(anEvent);
                            }
                            catch (AggregateException ae)
                            {
                                // With the throw flag set, this call returns true or rethrows, so
                                // requestCanceled is true whenever the next line runs.
                                requestCanceled = CheckIfAsyncHasCanceled(ae, userSession, true);
                                if (_traceEnabled)
                                {
                                    _logger.Log(_traceLogLevel, $"CreateContent request {requestNumber} canceled (AggregateException) while processing a request");
                                }
                                return MakeRequestCanceledResult(ev);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Exception of type " + ex.GetType().Name);
                                throw;
                            }
                            finally
                            {
                                // This release pairs with the acquisition above for every outcome
                                // of content processing.
                                await userSessionAccessor.ReleaseUserSessionStateAsync();
                            }
                        }
                        finally
                        {
                            // A cancellation skips the examination, but a rethrown non-cancel
                            // exception still runs it.
                            if (!requestCanceled)
                            {
                                _widespreadChangesMonitor.ExamineChanges();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a GUI update response with a single cancel-request part. A missing session ID
        /// becomes an empty string.
        /// </summary>
        private BaseResponseModel MakeRequestCanceledResult(BrowserRequestEvent anEvent)
        {
            BaseResponseModel result = new BaseResponseModel(
                    anEvent.SessionId ?? string.Empty,
                    _presentationServiceOptions.Value.sessionTimeout.Value,
                    PresentationResponseTypes.GuiUpdate);
            result.Parts.Add(CancelRequestResponseModel.Default);
            return result;
        }

        /// <summary>
        /// The caller's factory decides which session ID the response carries: the browser event's
        /// SessionId or the presentation event's SubSession. Exactly one empty part is then
        /// appended.
        /// </summary>
        private BaseResponseModel MakeEmptyResult(Func<BaseResponseModel> responseModelFactory)
        {
            BaseResponseModel result = responseModelFactory();
            result.Parts.Add(EmptyResponseModel.Default);
            return result;
        }

        /// <summary>
        /// Every public entry point opens this scope first, so its log entries can be correlated
        /// through the trace identifier property.
        /// </summary>
        private IDisposable? CreateLoggerScope(BrowserRequestEvent anEvent)
        {
            return _logger.BeginScope(new KeyValuePair<string, object?>[]
            {
                new(NLogLoggerHelper.LoggerAlfaTraceIdPropName, anEvent.TraceIdentifier),
            });
        }

        /// <summary>
        /// Needs no user session. The default culture is set on a best-effort basis, and the
        /// response holds one wallpaper part. Awaiting Task.FromResult completes immediately.
        /// </summary>
        async Task<BaseResponseModel> IPresentationSessionManager.GetWallpaperDataAsync(BrowserRequestEvent anEvent)
        {
            using var _ = CreateLoggerScope(anEvent);
            await TrySettingDefaultCultureAsync();

            BaseResponseModel responseModel = new BaseResponseModel(
               anEvent.SessionId ?? string.Empty,
               _presentationServiceOptions.Value.sessionTimeout.Value,
               PresentationResponseTypes.GuiUpdate);
            responseModel.Parts.Add(WallpaperResponseModelFactory.Create());
            return await Task.FromResult(responseModel);
        }

        /// <summary>
        /// Blocks on the culture setup. Exceptions are swallowed inside that method, so the wait
        /// itself does not fail because of them.
        /// </summary>
        ErrorExplanationModel IPresentationSessionManager.GetExceptionDetails(Exception anException, string userSessionID)
        {
            TrySettingDefaultCultureAsync().Wait();
            return _exceptionInterpreter.InterpretError(anException, userSessionID);
        }

        /// <summary>
        /// A logout part in the handled event replaces the normal response with the processor's
        /// logout response, and the other response parts are not returned.
        /// </summary>
        async Task<BaseResponseModel> GetPresentationEventsResponseModelAsync(
            PresentationEvent anEvent,
            IUserSessionState session,
            string? aSkinViewVersion
        )
        {
            if (anEvent.ResponseParts.OfType<LogoutResponseModelPart>().Any())
            {
                return await _loginLogoutProcessor.LogoutUserAsync(session, anEvent.BrowserSpecificID);
            }
            else
            {
                return CreatePresentationEventsResponseModel(anEvent, aSkinViewVersion);
            }
        }

        /// <summary>
        /// Copies every response part of the handled event into a GUI update keyed by the event's
        /// sub-session. A null skin version becomes an empty string.
        /// </summary>
        private BaseResponseModel CreatePresentationEventsResponseModel(PresentationEvent anEvent, string? aSkinViewVersion)
        {
            var bm = new BaseResponseModel(
                    anEvent.SubSession,
                    _presentationServiceOptions.Value.sessionTimeout.Value,
                    PresentationResponseTypes.GuiUpdate)
            {
                ServerViewSkinVersion = aSkinViewVersion ?? string.Empty
            };
            bm.Parts.AddRange(anEvent.ResponseParts);
            return bm;
        }

        /// <summary>
        /// Performs the login through the processor. A failed or missing login shows the login page
        /// with an error. A successful login acquires the new session and navigates to the return
        /// URL, the external bookmark, the change-password view or the default view.
        /// </summary>
        private async Task<BaseResponseModel> HandleLoginEventAsync(BrowserRequestEvent anEvent)
        {
            IUserSessionStateAccessor? newUserSessionAccessor = null;
            string? returnUrl = null;
            string? errorMessage = null;
            try
            {
                var (ac, rUrl) = await _loginLogoutProcessor.HandleLoginEventAsync(anEvent);
                newUserSessionAccessor = ac;
                returnUrl = rUrl;
            }
            catch (Exception ex)
            {
                if (ex is AggregateException aex)
                {
                    errorMessage =
                        string.Join(Environment.NewLine,
                        aex.Flatten().InnerExceptions
                            .Select(ex => ex.Message)
                            .Where(m => !string.IsNullOrEmpty(m)));
                }
                else
                {
                    errorMessage = ex.Message;
                }
            }

            // A null accessor shows the login page again. errorMessage is null when the processor
            // returned no session without throwing.
            if (newUserSessionAccessor == null)
            {
                return await _loginLogoutProcessor.PrepareForLogin(anEvent, errorMessage);
            }

            IUserSessionState newUserSession = (await newUserSessionAccessor.AcquireUserSessionStateAsync(true))
                .SetUserCultureForThread();
            BaseResponseModel response;
            try
            {
                var pm = newUserSession.PresentationManager;
                var j_AlfaMSAlias = await _aliasProvider.GetAliasAsync();
                // If the return URL names an external-access bookmark, the event is built from
                // that bookmark. Otherwise it is built from the URL itself.
                var externalBm = BookmarksHelper.TryCreatingExternalBookmarkFromUrl(returnUrl, alias: j_AlfaMSAlias);
                var pe = externalBm == null ? pm.CreatePresentationEventFromUrl(returnUrl) : pm.CreatePresentationEventFromExternalAccessBookmark(externalBm);

                // The change-password flag overrides whatever type the return URL produced.
                if (newUserSession.UserModelSource.User.ChangePassword)
                {
                    pe.Type = PresentationEventType.ChangePassword;
                }

                // An Empty event is turned into an initial login, which
                // HandlePresentationEventAsync resolves to the default navigation.
                if (pe.Type == PresentationEventType.Empty)
                {
                    pe.Type = PresentationEventType.InitialLoginWithNoUrl;
                }

                string sessionId = newUserSession.SessionID;
                pe.SubSession = sessionId;
                pe.NavigationTarget = NavigationTargetOptions.SameWindow;
                response = await HandlePresentationEventAsync(pm, pe, newUserSession);
                response.ServerLocale = _localeConfigurationModelFactory.Create();
                response.ThemeContent = _themeContentModelFactory.Create(newUserSession.UserModelSource);
            }
            finally
            {
                await newUserSessionAccessor.ReleaseUserSessionStateAsync();
            }

            return response;
        }

        /// <summary>
        /// Reads the SAML model from RequestSpecificData. The explicit cast throws if the data is
        /// of another type, and a null model raises InvalidOperationException. The redirect is the
        /// request's ReturnUrl with the processor's string appended, so "base" and "/next" give
        /// "base/next".
        /// </summary>
        private async Task<BaseResponseModel> HandleSingleSignOnEventAsync(BrowserRequestEvent anEvent)
        {
            SAMLAssertionRequestModel? requestModel =
                (SAMLAssertionRequestModel?)anEvent.RequestSpecificData
                ;

            if (requestModel == null)
            {
                throw new InvalidOperationException($"{nameof(SAMLAssertionRequestModel)} is null while handling Single Sign On Event");
            }

            string returnUrl = await _loginLogoutProcessor.HandleSingleSignOnLoginEventAsync(requestModel);
            var response = new SAMLAssertionResponseModel
            {
                RedirectURL = requestModel.ReturnUrl + returnUrl
            };
            // Login responses carry the server locale, and the matching logout responses do not.
            response.ServerLocale = _localeConfigurationModelFactory.Create();
            return response;
        }

        /// <summary>
        /// SAML logout mirrors the login handler. It builds the redirect from the request's
        /// ReturnUrl plus the processor's logout string, and adds no locale.
        /// </summary>
        private async Task<BaseResponseModel> HandleSingleSignOutEventAsync(BrowserRequestEvent anEvent)
        {
            SAMLAssertionRequestModel? requestModel =
                (SAMLAssertionRequestModel?)anEvent.RequestSpecificData
                ;

            if (requestModel == null)
            {
                throw new InvalidOperationException($"{nameof(SAMLAssertionRequestModel)} is null while handling Single Sign On Event");
            }

            string returnUrl = await _loginLogoutProcessor.HandleSingleSignOnLogoutEventAsync(requestModel);
            var response = new SAMLAssertionResponseModel
            {
                RedirectURL = requestModel.ReturnUrl + returnUrl
            };
            return response;
        }

        /// <summary>
        /// Windows sign-on follows the same cast, null check and concatenated redirect as the SAML
        /// handler, and it also attaches the server locale.
        /// </summary>
        private async Task<BaseResponseModel> HandleWindowsSignOnEventAsync(BrowserRequestEvent anEvent)
        {
            WindowsSSORequestModel? requestModel =
                (WindowsSSORequestModel?)anEvent.RequestSpecificData
                ;

            if (requestModel == null)
            {
                throw new InvalidOperationException($"{nameof(WindowsSSORequestModel)} is null while handling Single Sign On Event");
            }

            string returnUrl = await _loginLogoutProcessor.HandleWindowsSignOnLoginEventAsync(requestModel);
            var response = new WindowsSSOResponseModel
            {
                RedirectURL = requestModel.ReturnUrl + returnUrl
            };
            response.ServerLocale = _localeConfigurationModelFactory.Create();
            return response;
        }

        /// <summary>
        /// Windows sign-off builds its redirect the same way and returns it without a locale.
        /// </summary>
        private async Task<BaseResponseModel> HandleWindowsSignOutEventAsync(BrowserRequestEvent anEvent)
        {
            WindowsSSORequestModel? requestModel =
                (WindowsSSORequestModel?)anEvent.RequestSpecificData
                ;

            if (requestModel == null)
            {
                throw new InvalidOperationException($"{nameof(WindowsSSORequestModel)} is null while handling Windows Sign On Event");
            }

            string returnUrl = await _loginLogoutProcessor.HandleWindowsSignOnLogoutEventAsync(requestModel);
            var response = new WindowsSSOResponseModel
            {
                RedirectURL = requestModel.ReturnUrl + returnUrl
            };
            return response;
        }

        /// <summary>
        /// OAuth sign-on follows the same pattern as the other sign-on handlers, with the redirect
        /// built by concatenation and the server locale attached.
        /// </summary>
        private async Task<BaseResponseModel> HandleOAuthSignOnEventAsync(BrowserRequestEvent anEvent)
        {
            OAuthSSORequestModel? requestModel =
                (OAuthSSORequestModel?)anEvent.RequestSpecificData
                ;

            if (requestModel == null)
            {
                throw new InvalidOperationException($"{nameof(OAuthSSORequestModel)} is null while handling Single Sign On Event");
            }

            string returnUrl = await _loginLogoutProcessor.HandleOAuthSignOnLoginEventAsync(requestModel);
            var response = new OAuthSSOResponseModel
            {
                RedirectURL = requestModel.ReturnUrl + returnUrl
            };
            response.ServerLocale = _localeConfigurationModelFactory.Create();
            return response;
        }

        /// <summary>
        /// OAuth sign-off returns only the concatenated redirect, without a locale.
        /// </summary>
        private async Task<BaseResponseModel> HandleOAuthSignOutEventAsync(BrowserRequestEvent anEvent)
        {
            OAuthSSORequestModel? requestModel =
                (OAuthSSORequestModel?)anEvent.RequestSpecificData
                ;

            if (requestModel == null)
            {
                throw new InvalidOperationException($"{nameof(OAuthSSORequestModel)} is null while handling Windows Sign On Event");
            }

            string returnUrl = await _loginLogoutProcessor.HandleOAuthSignOnLogoutEventAsync(requestModel);
            var response = new OAuthSSOResponseModel
            {
                RedirectURL = requestModel.ReturnUrl + returnUrl
            };
            return response;
        }

        /// <summary>
        /// Runs one presentation event through the session's presentation manager, adds any queued
        /// popups, and builds the response. For non-polling events, failures that count as canceled
        /// are rethrown for the callers' cancel handling. Other failures become an error dialog
        /// response instead of an exception.
        /// </summary>
        private async Task<BaseResponseModel> HandlePresentationEventAsync(
            AlfaPresentationManager aPm,
            PresentationEvent anEvent,
            IUserSessionState session)
        {
            IServiceProvider scopedSP = session.SessionServiceProvider;
            var isAsyncPollingEvent = anEvent.Type == PresentationEventType.WebPolling;
            var responseModelFactory = () => new BaseResponseModel(anEvent.SubSession,
                    _presentationServiceOptions!.Value.sessionTimeout!.Value,
                    PresentationResponseTypes.GuiUpdate);
            try
            {
                // An initial login with no URL is replaced by the manager's default navigation
                // event. Only the navigation target is carried over, and the sub-session is set to
                // this session's ID.
                if (anEvent.Type == PresentationEventType.InitialLoginWithNoUrl)
                {
                    NavigationTargetOptions navigationTarget = anEvent.NavigationTarget;
                    anEvent = aPm.CreateDefaultNavigationEvent();
                    anEvent.SubSession = session.SessionID;
                    anEvent.NavigationTarget = navigationTarget;
                }

                var responseEvent = aPm.HandleEvent(anEvent);

                // Popups queued in the session's service scope are flushed and appended after the
                // event's own parts. GetRequiredService throws if the queue is not registered.
                responseEvent.ResponseParts
                    .AddRange(scopedSP.GetRequiredService<IPopupMessagesQueue>()
                    .FlushQueuedPopups()
                    );

                return await GetPresentationEventsResponseModelAsync(responseEvent, session, aPm.ServerViewSkinVersion);
            }
            catch (OperationCanceledException)
            {
                // A canceled poll yields an empty response. Any other event rethrows so that the
                // caller produces its cancel-request result.
                if (isAsyncPollingEvent)
                {
                    return MakeEmptyResult(responseModelFactory);
                }
                throw;
            }
            catch (AggregateException ae)
            {
                if (isAsyncPollingEvent)
                {
                    return MakeEmptyResult(responseModelFactory);
                }

                // With the throw flag false, this call returns true for a cancellation, in which
                // case the original exception is rethrown. It returns false for anything else,
                // which becomes an error dialog.
                if (CheckIfAsyncHasCanceled(ae, session, false))
                {
                    throw;
                }

                var factory = scopedSP.GetService<MessageDialogFactory>();
                return CreateResponseOnExceptionThrown(ae, anEvent, factory);
            }
            catch (Exception ex)
            {
                if (isAsyncPollingEvent)
                {
                    return MakeEmptyResult(responseModelFactory);
                }

                // A non-aggregate exception counts as a cancellation only when the session's token
                // was signaled. It is then re-raised as an OperationCanceledException, so the
                // caller's cancel handler builds the response.
                if (CheckIfHasCanceled(session, false, string.Empty, ex))
                {
                    if (_traceEnabled)
                    {
                        _logger.Log(_traceLogLevel, "Request has been cancelled during the execution.");
                    }
                    throw new OperationCanceledException("Request has been cancelled during the execution.");
                }

                var factory = scopedSP.GetService<MessageDialogFactory>();
                return CreateResponseOnExceptionThrown(ex, anEvent, factory);
            }
        }

        /// <summary>
        /// Logs the exception and returns a GUI update holding one dialog part for
        /// ExceptionMessage_Show, built from an EventMessage that wraps the exception. The factory
        /// comes from GetService, so a missing registration is raised here as
        /// ArgumentNullException.
        /// </summary>
        private BaseResponseModel CreateResponseOnExceptionThrown(Exception ex, PresentationEvent anEvent, MessageDialogFactory? factory)
        {
            _logger.LogError(ex, ex.Message);

            ArgumentNullException.ThrowIfNull(factory, nameof(factory));
            EventMessage _new = new(ex);
            var bm = new BaseResponseModel(
                anEvent.SubSession,
                _presentationServiceOptions!.Value.sessionTimeout!.Value,
                PresentationResponseTypes.GuiUpdate);

            bm.Parts.Add(factory.Create(_new.ToEnumerable(), PresentationEventType.ExceptionMessage_Show, null, true));

            return bm;
        }

        /// <summary>
        /// Always ends on the login page. The processor's result decides whether the message is
        /// shown as information. When an exception occurs, isInfo stays false and the exception
        /// text becomes the message, using the same newline-joined aggregate format as login.
        /// </summary>
        private async Task<BaseResponseModel> HandleResetForgotPasswordEventAsync(BrowserRequestEvent anEvent)
        {
            string errorMessage = string.Empty;
            bool isInfo = false;
            try
            {
                (isInfo, errorMessage) = await _loginLogoutProcessor.HandleResetPasswordEventAsync(anEvent);
            }
            catch (Exception ex)
            {
                if (ex is AggregateException aex)
                {
                    errorMessage =
                        string.Join(Environment.NewLine,
                        aex.Flatten().InnerExceptions
                            .Select(ex => ex.Message)
                            .Where(m => !string.IsNullOrEmpty(m)));
                }
                else
                {
                    errorMessage = ex.Message;
                }
            }
            return await _loginLogoutProcessor.PrepareForLogin(anEvent, errorMessage, isInfo);
        }
        /// <summary>
        /// Verifies exceptions during GetSessionState, designated as AggregateException
        /// </summary>
        /// <exception cref="AggregateException"></exception>
        private bool CheckIfAsyncHasCanceled(
            AggregateException ae,
            IUserSessionState? sessionState,
            bool bThrowIfNotCanceled)
        {
            // Flattening brings nested aggregates to one level, so a deeply wrapped
            // OperationCanceledException is still found.
            AggregateException ex = ae.Flatten();
            if (ex.InnerExceptions.OfType<OperationCanceledException>().Any())
            {
                return true;
            }
            else if (sessionState != null && sessionState.CancelTokenSource.IsCancellationRequested == true)
            {
                return true;
            }
            else
            {
                // The inner exception type names, joined by commas, are built only when trace
                // logging is on. They are used only in the log line written before a rethrow.
                var exceptionDetailsForLogging = _traceEnabled ?
                    string.Join(",", ex.InnerExceptions.Select(ex => ex.GetType().Name))
                    : string.Empty;
                // The flattened exception, not the original one, is what gets rethrown when the
                // throw flag is set.
                return CheckIfHasCanceled(sessionState, bThrowIfNotCanceled, exceptionDetailsForLogging, ex);
            }
        }

        /// <summary>
        /// Has three outcomes. It returns true when the session's token was signaled. It throws the
        /// given exception when the flag is true. Otherwise it returns false. For example, with a
        /// null session and the flag false, the result is false.
        /// </summary>
        private bool CheckIfHasCanceled(IUserSessionState? sessionState,
            bool bThrowIfNotCanceled,
            string exceptionDetailsForLogging,
            Exception ex)
        {
            if (sessionState != null && sessionState.CancelTokenSource.IsCancellationRequested == true)
            {
                return true;
            }
            else if (bThrowIfNotCanceled == true)
            {
                if (_traceEnabled)
                {
                    _logger.Log(_traceLogLevel, "Exception(s) encountered: " + exceptionDetailsForLogging);
                }
                // The passed exception is thrown as is. On the aggregate path that is the
                // flattened AggregateException.
                throw ex;
            }
            else
            {
                return false;
            }
        }
    }
}
