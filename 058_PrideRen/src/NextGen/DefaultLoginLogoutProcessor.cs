/*
 * Turns browser request events into user sessions and builds login and logout responses. All
 * session state lives in a shared session cache, a single-sign-on directory and a URL manager that
 * encrypts query strings. TryGetSessionStateFromEvent resolves a session in a fixed order: a live
 * cached session by ID, then an SSO hand-off carried in the encrypted return URL, then a
 * state-transfer parameter in the query string, then a session recorded for the browser's ID. The
 * SAML, Windows and OAuth login handlers create the user session and a shell session, and return
 * an encrypted query string whose "_sso_session_" value the redirected request later redeems. Form
 * login and password reset read credentials through the encryption data of the unauthorized login
 * session that PrepareForLogin created, and delete that session afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using QuanoLix;
using QuanoLix.Logging;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Factories;
using MibeNor.Model;
using MibeNor.Model.Configuration;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using static Microsoft.AspNetCore.Http.Extensions.UriHelper;
using MibeNor.Model.Authentication;
using System.Security.Claims;

namespace PrideRen.NextGen
{
	/// <summary>
	/// Implements ILoginLogoutProcessor. Every field is a readonly injected collaborator, so the
	/// class keeps no per-request state of its own; sessions, browser entries and SSO mappings all
	/// live in the cache and the directory.
	/// </summary>
	public class DefaultLoginLogoutProcessor : ILoginLogoutProcessor
	{
		/// <summary>
		/// Only stores the collaborators; the logger is created under the Server log subject.
		/// </summary>
		public DefaultLoginLogoutProcessor(ISharedModelSourceAccessor modelSourceAccessor, ISessionsCache sessionCache,
			ISingleSingonDirectory singleSignonDirectory, IOptions<BriritorPresentationSessionServiceOptions> presentationSessionServiceOptions, LoginPageModelFactory loginPageModelFactory,
			LocaleConfigurationModelFactory localeConfigurationModelFactory, IBriritorLoggerFactory loggerFactory, AlfaUrlManager urlMan)
		{
			_sharedModelSourceAccessor = modelSourceAccessor;
			_sessionCache = sessionCache;
			_singleSignonDirectory = singleSignonDirectory;
			_presentationSessionServiceOptions = presentationSessionServiceOptions;
			_loginPageModelFactory = loginPageModelFactory;
			_localeConfigurationModelFactory = localeConfigurationModelFactory;
			_logger = loggerFactory.CreateLogger<DefaultLoginLogoutProcessor>(LogSubjects.Server);
			_urlMan = urlMan;
		}

		/// <summary>
		/// Returns the resolved session, or null, paired with the same event object, which may have
		/// been changed on the way. RequestBody can gain "url" and "urlQuery", the event type can
		/// become "SingleSignOnLogin", and IsStateTransferredFromOtherSession can be set. A live
		/// cached session wins over every hand-off check, so a pending SSO or transfer link is not
		/// consumed while the event's own session is still valid.
		/// </summary>
		public async Task<Tuple<IUserSessionStateAccessor, BrowserRequestEvent>> TryGetSessionStateFromEvent(BrowserRequestEvent ev)
		{
			var sessionId = ev.SessionId;
			if (!string.IsNullOrEmpty(sessionId))
			{
				// A cached session that is marked for disposal counts as absent, so the hand-off
				// checks below still run for it.
				var userSession = await _sessionCache.GetUserSessionAsync(sessionId);
				//If user session was marked for disposal in cache, do not return session.
				if (userSession != null && !userSession.IsMarkedForDisposal)
				{
					return Tuple.Create(userSession, ev);
				}
			}

			// Built before the hand-off checks so the not-found result still carries the event,
			// which callers keep using.
			var notFoundUserSessionTuple = Tuple.Create<IUserSessionStateAccessor, BrowserRequestEvent>(null, ev);

			//Get the session from the SSO login event.
			Tuple<IUserSessionStateAccessor, string> sessionTuple = await TryGetUserSessionFromSSOLoginAsync(ev.ReturnUrl, ev.BrowserSpecificID);
			// On success the SSO lookup deletes the shell session it redeemed, so the same
			// encrypted return URL resolves only once.
			IUserSessionStateAccessor userSessionFromSSO = sessionTuple.Item1;
			string returnUrlFromSSO = sessionTuple.Item2;

			// 1) check case of single sign on request
			if (userSessionFromSSO != null)
			{

				// The SSO redirect can arrive with no body, and one is needed to hold the url
				// fields set below.
				if (ev.RequestBody == null)
				{
					ev.RequestBody = new JObject();
				}
				Uri returnUri;
				// The URL is split at "?" into its path and query. For example,
				// "/app/page?Profile=P1" gives url "/app/page" and urlQuery "Profile=P1". When
				// there is no "?", an absolute URL keeps its Uri.Query, and a relative one gets an
				// empty urlQuery.
				if (!string.IsNullOrEmpty(returnUrlFromSSO) && Uri.TryCreate(returnUrlFromSSO, UriKind.RelativeOrAbsolute, out returnUri) && returnUri != null)
				{
					ev.RequestBody["url"] = returnUrlFromSSO;
					ev.RequestBody["urlQuery"] = returnUri.IsAbsoluteUri ? returnUri.Query : string.Empty;
					var parts = returnUrlFromSSO.Split("?").ToList();
					if (parts.Count > 1)
					{
						ev.RequestBody["url"] = parts.FirstOrDefault();
						ev.RequestBody["urlQuery"] = parts.LastOrDefault();
					}
				}
				else
				{
					// When the return URL is empty or unparseable, both keys are still written as
					// empty strings, so code reading the body finds them on every SSO login.
					ev.RequestBody["url"] = string.Empty;
					ev.RequestBody["urlQuery"] = string.Empty;
				}

				// Retags the event so it is dispatched as an SSO login and not as the event the
				// browser sent.
				ev.SetEventType("SingleSignOnLogin");

				return Tuple.Create(userSessionFromSSO, ev);
			}

			// check query string
			if (!string.IsNullOrEmpty(ev.QueryString))
			{
				// Item1 is a new session duplicated from the one the transfer link points to.
				// Item2 is the re-encrypted query with the transfer parameter removed, and it
				// replaces urlQuery below.
				Tuple<IUserSessionStateAccessor, string> newUserWithSessionTuple = await TryReceiveAuthorization(ev.QueryString);
				IUserSessionStateAccessor userSessionFromQueryString = newUserWithSessionTuple.Item1;
				string strippedQueryString = newUserWithSessionTuple.Item2;
				// 2) check case of the session state transferred using the query parameter
				if (userSessionFromQueryString != null)
				{
					// Marks the resolved session as a copy created from another session, not the
					// event's own session.
					ev.IsStateTransferredFromOtherSession = true;
					if (_logger.IsEnabled(LogLevel.Trace))
						_logger.LogTrace("TryGetSessionStateFromEvent created session from transferred by the query string: {0}", userSessionFromQueryString.SessionID);

					(ev.RequestBody ??= new JObject())["urlQuery"] = strippedQueryString;

					return Tuple.Create(userSessionFromQueryString, ev);
				}
			}

			// 3) Check case of authorization transferred using session store
			var userSessionFromStore = await TryReceiveAuthorizationUsingSessionStore(ev);
			// Fallback that uses the session last recorded for this browser ID. On success it
			// returns a new duplicated session, not the recorded one.
			if (userSessionFromStore != null)
			{
				// Set for the same reason as on the query-string path: the session was duplicated
				// from an earlier one.
				ev.IsStateTransferredFromOtherSession = true;
				if (_logger.IsEnabled(LogLevel.Trace))
					_logger.LogTrace("TryGetSessionStateFromEvent created session from transferred by the browser session : {0}", userSessionFromStore.SessionID);

				// RequestBody may be null on this path, so it is created here when missing.
				(ev.RequestBody ??= new JObject())["urlQuery"] = ev.QueryString;

				return Tuple.Create(userSessionFromStore, ev);

			}

			// No case matched; the caller gets a null session and normally goes on to the
			// unauthorized or login handling.
			return notFoundUserSessionTuple;
		}

		/// <summary>
		/// Creates a new unauthorized login session that remembers the event's return URL on every
		/// call. In the WinForms, SAML and OAuth SSO modes, the response navigates to that mode's
		/// SSO init route. Otherwise it is the login page bound to the new session. errorMessage
		/// and bInfo reach only the native login page.
		/// </summary>
		public async Task<BaseResponseModel> PrepareForLogin(BrowserRequestEvent anEvent, string errorMessage = null, bool bInfo = false)
		{
			var url = anEvent.ReturnUrl;
			var preliminarySession = _sessionCache.CreateLoginSession(url);
			if (_logger.IsEnabled(LogLevel.Trace))
				_logger.LogTrace("PrepareForLogin unauthorized preliminary session {0} with LoginResponse", preliminarySession.SessionID);

			BaseResponseModel response = null;
			// The three SSO modes are checked here against the configured mode; any other mode,
			// including native login, gets the login page.
			if (_presentationSessionServiceOptions.Value.authenticationModes == AuthenticationModes.WinFormsSSO ||
				_presentationSessionServiceOptions.Value.authenticationModes == AuthenticationModes.SamlSSO ||
				_presentationSessionServiceOptions.Value.authenticationModes == AuthenticationModes.OAuthSSO)
			{
				response = CreateSSOLoginResponseAsync(_presentationSessionServiceOptions.Value.authenticationModes, url, preliminarySession.SessionID);
			}
			else
			{
				response = await CreateLoginResponseAsync(preliminarySession, errorMessage, bInfo);
			}

			return response;
		}

		/// <summary>
		/// Clones the login info of an existing session into a new user session with the password
		/// check turned off. A non-blank sQueryParamProfile overrides the session's current profile
		/// name. The new session must exist before CreateGroupedSessions links it with the old one.
		/// </summary>
		public async Task<IUserSessionStateAccessor> ProcessDuplicatedSession(IUserSessionStateAccessor userSessionAccessor, string sQueryParamProfile = null)
		{
			var loginInfo = new AlfaLoginInfo(userSessionAccessor.LoginInfo)
			{
				Profile = !string.IsNullOrWhiteSpace(sQueryParamProfile) ? sQueryParamProfile : userSessionAccessor.User.CurrentProfile.Name,
				IsCheckPassword = false
			};
			var newUserSessionAccessor = await _sessionCache.CreateUserSessionAsync(loginInfo);
			await _sessionCache.CreateGroupedSessions(userSessionAccessor, newUserSessionAccessor);
			if (_logger.IsEnabled(LogLevel.Trace))
				_logger.LogTrace("ProcessDuplicatedSession duplicated user session detected, creating new user session {0}", newUserSessionAccessor.SessionID);
			return newUserSessionAccessor;
		}

		/// <summary>
		/// Chooses a response for an event with no usable user session. With no session ID, it
		/// starts a fresh login. With a known unauthorized session, the cases below apply. With an
		/// unknown ID, for example one that was already deleted, it also starts a fresh login.
		/// </summary>
		public async Task<BaseResponseModel> ProcessUnauthorizedState(BrowserRequestEvent anEvent)
		{
			var sessionId = anEvent.SessionId;
			// create a new login session in case there was not any session state associated to the user
			if (string.IsNullOrEmpty(sessionId))
			{
				return await PrepareForLogin(anEvent, null, false);
			}

			// Looks the ID up only among unauthorized sessions (login, shell, transfer or
			// after-logout).
			var preliminarySession = _sessionCache.GetUnauthorizedSession(sessionId);

			if (preliminarySession != null)
			{
				if (_logger.IsEnabled(LogLevel.Trace))
					_logger.LogTrace("ProcessUnauthorizedState unauthorized session exists");

				// An event flagged with a duplicated session ID gets a new login session instead
				// of sharing the existing one, and this is checked before the after-logout case.
				if (anEvent.IsDuplicatedSessionId)
				{
					var url = anEvent.ReturnUrl;
					preliminarySession = _sessionCache.CreateLoginSession(url);
					if (_logger.IsEnabled(LogLevel.Trace))
						_logger.LogTrace("ProcessUnauthorizedState unauthorized prelim session detected, creating new unauthorized session {0}", preliminarySession.SessionID);
				}
				else if (preliminarySession.Kind == UnauthorizedSessionStateKind.AfterLogout)
				{
					// After a logout, the stored logout response is replayed instead of showing a
					// login page.
					return preliminarySession.LogoutResponse;
				}

				// ... if preliminarySession exists the user has already sent
				//     at least one event
				if (_presentationSessionServiceOptions.Value.authenticationModes == AuthenticationModes.SamlSSO)
				{
					return await PrepareForLogin(anEvent, null, false);
				}

				return await CreateLoginResponseAsync(preliminarySession, null, false);
			}

			// Nothing is stored under this ID, so a new login session and response are created;
			// its ID is logged together with the stale one.
			var unauthorizedResponse = await PrepareForLogin(anEvent, null, false);

			if (_logger.IsEnabled(LogLevel.Trace))
				_logger.LogTrace("ProcessUnauthorizedState" + " session not found: " + sessionId +
								 ", new unauthorized session created: " + unauthorizedResponse.SessionId);

			return unauthorizedResponse;
		}

		/// <summary>
		/// Builds the logout response and then removes the session. In the three SSO modes, the
		/// response is a GuiUpdate for the user's session that sends the same window to that mode's
		/// logout route under /SAML. In native mode, it is a Logout response, with an empty session
		/// ID, that carries a logout result built from the user's model source.
		/// </summary>
		public async Task<BaseResponseModel> LogoutUserAsync(IUserSessionState userSession, string sBrowserSessionID)
		{
			// Default used by native logout; each SSO case replaces it.
			BaseResponseModel resp = new BaseResponseModel(string.Empty, _presentationSessionServiceOptions.Value.sessionTimeout.Value, PresentationResponseTypes.Logout);

			switch (_presentationSessionServiceOptions.Value.authenticationModes)
			{
				//SAML SSO logout
				case AuthenticationModes.SamlSSO:
					resp = new BaseResponseModel(userSession.SessionID, _presentationSessionServiceOptions.Value.sessionTimeout.Value, PresentationResponseTypes.GuiUpdate);
					resp.Parts.Add(NavigateUrlModelFactory.Create(null, NavigationTargetOptions.SameWindow, "/SAML/InitSLO", NavigateUrlModel.NavigationUrlNature.Normal));
					break;
				// WinForms SSO logout
				case AuthenticationModes.WinFormsSSO:
					resp = new BaseResponseModel(userSession.SessionID, _presentationSessionServiceOptions.Value.sessionTimeout.Value, PresentationResponseTypes.GuiUpdate);
					resp.Parts.Add(NavigateUrlModelFactory.Create(null, NavigationTargetOptions.SameWindow, "/SAML/InitWinSLO", NavigateUrlModel.NavigationUrlNature.Normal));
					break;
				// OAuth SSO Logout
				case AuthenticationModes.OAuthSSO:
					resp = new BaseResponseModel(userSession.SessionID, _presentationSessionServiceOptions.Value.sessionTimeout.Value, PresentationResponseTypes.GuiUpdate);
					resp.Parts.Add(NavigateUrlModelFactory.Create(null, NavigationTargetOptions.SameWindow, "/SAML/InitOAuthSLO", NavigateUrlModel.NavigationUrlNature.Normal));
					break;
				//Native logout
				default:
					var AlfaModelSource = userSession.UserModelSource;
					resp.Parts.Add(LogoutResultModelFactory.Create(AlfaModelSource));
					break;
			}

			// The culture is reset before the locale model is created, so the reported server
			// locale is taken after the reset.
			userSession.UserModelSource.SetDefaultCulture();
			resp.ServerLocale = _localeConfigurationModelFactory.Create();

			// Mark session for dispose and remove from session
			await _sessionCache.DeleteSessionFromCacheAndMarkForDisposal(userSession.SessionID);
			// The browser session ID is a different key from the user session ID, so it is deleted
			// separately after the user session is dropped and marked for disposal.
			_sessionCache.DeleteSession(sBrowserSessionID);

			return resp;
		}

		/// <summary>
		/// Replays the stored logout response when an unauthorized session exists under the event's
		/// ID, for example after LogoutUserAsync. Otherwise it builds a generic logout result from
		/// the shared model source.
		/// </summary>
		public async Task<BaseResponseModel> GetLogoutContentResponseAsync(BrowserRequestEvent anEvent)
		{
			var preliminarySession = _sessionCache.GetUnauthorizedSession(anEvent.SessionId);
			if (preliminarySession != null)
			{
				return preliminarySession.LogoutResponse;
			}

			var sharedModel = await _sharedModelSourceAccessor.GetSharedModelSourceAsync(false);
			var response = new BaseResponseModel(string.Empty, _presentationSessionServiceOptions.Value.sessionTimeout.Value, PresentationResponseTypes.Logout);
			response.Parts.Add(LogoutResultModelFactory.Create(sharedModel.ModelSource));

			return response;
		}

		/// <summary>
		/// Handles a SAML login assertion. It needs a user name and the provider's session ID, and
		/// throws before doing any work if either is missing. It creates an SSO user session whose
		/// Tag holds the SAML attributes and whose profile comes from an optional "Profile" query
		/// parameter. It then records session, provider session and user in the directory, and
		/// creates a shell session holding the return URL. The encrypted query string it returns is
		/// redeemed later by TryGetUserSessionFromSSOLoginAsync.
		/// </summary>
		public async Task<string> HandleSingleSignOnLoginEventAsync(SAMLAssertionRequestModel ssoRequestModel)
		{
			if (string.IsNullOrWhiteSpace(ssoRequestModel.UserName))
			{
				throw new InvalidOperationException("SAML response does not have userID details.");
			}

			if (string.IsNullOrEmpty(ssoRequestModel.SessionIdSSO))
			{
				throw new InvalidOperationException("SAML response does not provide the provider's session ID.");
			}

			try
			{
				var userName = ssoRequestModel.UserName;
				var loginInfo = new AlfaLoginInfo(userName, string.Empty);
				// No password is checked for SSO users; the identity comes from the assertion, so
				// the password is passed as an empty string.
				loginInfo.IsSSOUser = true;
				loginInfo.Tag = ssoRequestModel.SamlAttributes;

				if (ssoRequestModel.dtQueryParams != null && ssoRequestModel.dtQueryParams.ContainsKey("Profile"))
				{
					loginInfo.Profile = ssoRequestModel.dtQueryParams["Profile"];
				}

				var session = await _sessionCache.CreateUserSessionAsync(loginInfo);
				_logger.LogInformation("HandleSingleSignOnLoginEventAsync created user session " + session.SessionID + " in SAML login.");

				// Update the single signon directory table with userID and provider session mappings
				_singleSignonDirectory.AddEntry(session.SessionID, ssoRequestModel.SessionIdSSO, userName);

				// Add entry for grouped session.
				// create session for the "logout" proceeding
				var unauthorizedSession = _sessionCache.CreateSingleSignOnShellSession(session, ssoRequestModel.ReturnUrl);

				// Return an (encoded) url to continue with the redirect to the application (the redirect will forward to the application with a Browser-based request because the SAML request is a POST, rendering a temporary html page).
				// for any deeplink, the HTTP_REFERER will designate the URL of the SSO provider.
				// here we can set a specific url with a navigation target cmd to continue the redirecting of the master page to the application
				Dictionary<string, string> dtParams = new Dictionary<string, string>();
				// The shell session ID goes first and any forwarded parameters follow. For
				// example, shell ID "abc" with Profile "P1" gives "?_sso_session_=abc&Profile=P1"
				// before encryption.
				dtParams.Add(SSOSessionQueryParameterName, unauthorizedSession.SessionID);
				if (ssoRequestModel.dtQueryParams != null && ssoRequestModel.dtQueryParams.Any())
				{
					dtParams.Add(ssoRequestModel.dtQueryParams);
				}

				var sParams = QueryString.Create(dtParams).ToString();
				// The query is encrypted so the browser carries the shell session ID only in
				// encrypted form through the redirect.
				sParams = _urlMan.EncryptUrlDataString(sParams);
				return await Task.FromResult(sParams);

			}
			catch (Exception e)
			{
				// Any failure after validation is logged, then rethrown as an
				// InvalidOperationException that carries only the message.
				_logger.LogError(e, e.Message + " - HandleSingleSignOnLoginEventAsync");
				throw new InvalidOperationException(e.Message);
			}
		}

		/// <summary>
		/// Handles SAML single logout in two modes. While a sign-out is in progress, the directory
		/// entry is moved from the SSO session ID to the SLO session ID, and the user is registered
		/// against that SLO session. Otherwise, all directory entries are removed for the given
		/// user name and for the user found through the SLO session. The guards at the top throw to
		/// the caller; errors inside the try are only logged, and an empty string is returned.
		/// </summary>
		public async Task<string> HandleSingleSignOnLogoutEventAsync(SAMLAssertionRequestModel ssoRequestModel)
		{
			if (string.IsNullOrWhiteSpace(ssoRequestModel.SessionIdSLO))
			{
				throw new InvalidOperationException("SAML response does not have userID details.");
			}

			if (string.IsNullOrEmpty(ssoRequestModel.SessionIdSLO))
			{
				throw new InvalidOperationException("SAML response does not provide the provider's session ID.");
			}

			try
			{
				var userName = ssoRequestModel.UserName;
				// SignOutInProgress chooses between re-keying the directory for the coming logout
				// and removing the user's entries.
				if (ssoRequestModel.SignOutInProgress)
				{
					// Update signon directory table with the SessionID value that should handle SLO (typically sessionID matched during SSO.
					_singleSignonDirectory.Update(ssoRequestModel.SessionIdSSO, ssoRequestModel.SessionIdSLO, userName);
					_singleSignonDirectory.AddUserNameIdSession(userName, ssoRequestModel.SessionIdSLO);
				}
				else
				{
					if (string.IsNullOrWhiteSpace(ssoRequestModel.UserName) && string.IsNullOrWhiteSpace(ssoRequestModel.SessionIdSLO))
					{
						throw new InvalidOperationException("SAML response does not provide userID or SLO SessionID.");
					}

					if (!string.IsNullOrWhiteSpace(ssoRequestModel.UserName))
					{
						_singleSignonDirectory.RemoveEntriesByUserIdentity(ssoRequestModel.UserName);
					}
					if (!string.IsNullOrWhiteSpace(ssoRequestModel.SessionIdSLO))
					{
						// The user name is looked up from the provider session, so entries can be
						// removed even when the request carries no user name.
						var end_UserName = _singleSignonDirectory.FindUserIDFromProviderSession(ssoRequestModel.SessionIdSLO);
						_singleSignonDirectory.RemoveEntriesByUserIdentity(end_UserName);
					}
				}

				//Let SAML component call back the /SAML/SLO url
				return await Task.FromResult(string.Empty);
			}
			catch (Exception e)
			{
				// Errors are logged and swallowed so the SAML component can still continue its
				// logout callback.
				_logger.LogError(e, e.Message + " - HandleSingleSignOnLogoutEventAsync");
			}

			//Let SAML component call back the /SAML/SLO url
			return string.Empty;
		}

		/// <summary>
		/// Same flow as the SAML login, except that the browser's unique ID stands in for the
		/// provider session in the directory and no attributes are stored in Tag.
		/// </summary>
		public async Task<string> HandleWindowsSignOnLoginEventAsync(WindowsSSORequestModel WinSSORequestModel)
		{
			if (string.IsNullOrWhiteSpace(WinSSORequestModel.UserName))
			{
				throw new InvalidOperationException("WinSSO model does not have userID details.");
			}

			try
			{
				var userName = WinSSORequestModel.UserName;
				var loginInfo = new AlfaLoginInfo(userName, string.Empty);
				loginInfo.IsSSOUser = true;

				// The user session is created before the directory entry and the shell session,
				// because both of those need its SessionID.
				var session = await _sessionCache.CreateUserSessionAsync(loginInfo);
				_logger.LogInformation("HandleSingleSignOnLoginEventAsync created user session " + session.SessionID + " in WinSSO login.");

				// Update the single signon directory table with userID and provider session mappings
				this._singleSignonDirectory.AddEntry(session.SessionID, WinSSORequestModel.UniqueBrowserID, userName);

				// Add entry for grouped session.
				// create session for the "logout" proceeding
				var unauthorizedSession = _sessionCache.CreateSingleSignOnShellSession(session, WinSSORequestModel.ReturnUrl);

				// Return an (encoded) url to continue with the redirect to the application (the redirect will forward to the application with a Browser-based request because the WinSSO request is a POST, rendering a temporary html page).
				// for any deeplink, the HTTP_REFERER will designate the URL of the SSO provider.
				// here we can set a specific url with a navigation target cmd to continue the redirecting of the master page to the application
				Dictionary<string, string> dtParams = new Dictionary<string, string>();
				// Shell session ID first, then the forwarded query parameters, encrypted below as
				// in the SAML login.
				dtParams.Add(SSOSessionQueryParameterName, unauthorizedSession.SessionID);
				if (WinSSORequestModel.dtQueryParams != null && WinSSORequestModel.dtQueryParams.Any())
				{
					dtParams.Add(WinSSORequestModel.dtQueryParams);
				}

				var sParams = QueryString.Create(dtParams).ToString();
				sParams = _urlMan.EncryptUrlDataString(sParams);
				return await Task.FromResult(sParams);

			}
			catch (Exception e)
			{
				// Logged with the SAML handler's name, then rethrown as an
				// InvalidOperationException that carries only the message.
				_logger.LogError(e, e.Message + " - HandleSingleSignOnLoginEventAsync");
				throw new InvalidOperationException(e.Message);
			}
		}

		/// <summary>
		/// Windows logout, with no guard before the try. The browser's unique ID is used both as
		/// the old and the new key of the directory update, and as the provider session for lookup
		/// and removal. Any error is logged and an empty string is returned.
		/// </summary>
		public async Task<string> HandleWindowsSignOnLogoutEventAsync(WindowsSSORequestModel WinSSORequestModel)
		{
			try
			{
				var userName = WinSSORequestModel.UserName;
				// Same two branches as the SAML logout: re-key while a sign-out is in progress,
				// otherwise remove the user's entries.
				if (WinSSORequestModel.SignOutInProgress)
				{
					// Update signon directory table with the UniqueBrowserID value that should handle SLO (typically sessionID matched during SSO.
					this._singleSignonDirectory.Update(WinSSORequestModel.UniqueBrowserID, WinSSORequestModel.UniqueBrowserID, userName);
					this._singleSignonDirectory.AddUserNameIdSession(userName, WinSSORequestModel.UniqueBrowserID);
				}
				else
				{
					// Throws only when both identifiers are blank; the catch below logs it, and
					// the method still returns an empty string.
					if (string.IsNullOrWhiteSpace(WinSSORequestModel.UserName) && string.IsNullOrWhiteSpace(WinSSORequestModel.UniqueBrowserID))
					{
						throw new InvalidOperationException("Window SSO response does not provide userID or SLO SessionID.");
					}

					if (!string.IsNullOrWhiteSpace(WinSSORequestModel.UserName))
					{
						this._singleSignonDirectory.RemoveEntriesByUserIdentity(WinSSORequestModel.UserName);
					}
					if (!string.IsNullOrWhiteSpace(WinSSORequestModel.UniqueBrowserID))
					{
						// Finds the user recorded for this browser ID, so entries are removed even
						// without a user name.
						var end_UserName = this._singleSignonDirectory.FindUserIDFromProviderSession(WinSSORequestModel.UniqueBrowserID);
						this._singleSignonDirectory.RemoveEntriesByUserIdentity(end_UserName);
					}
				}

				//Let WinSSO component call back the SSO/WindowsLogout url
				return await Task.FromResult(string.Empty);
			}
			catch (Exception e)
			{
				_logger.LogError(e, e.Message + " - HandleSingleSignOnLogoutEventAsync");
			}

			//Let WinSSO component call back the SSO/WindowsLogout url
			return string.Empty;
		}


		/// <summary>
		/// OAuth login, following the same steps as the SAML login. The OAuth attributes go into
		/// Tag, and the browser's unique ID is recorded as the provider session.
		/// </summary>
		public async Task<string> HandleOAuthSignOnLoginEventAsync(OAuthSSORequestModel oAuthSSORequestModel)
		{
			if (string.IsNullOrWhiteSpace(oAuthSSORequestModel.UserName))
			{
				throw new InvalidOperationException("OAuthSSO model does not have userID details.");
			}

			try
			{
				var userName = oAuthSSORequestModel.UserName;
				var loginInfo = new AlfaLoginInfo(userName, string.Empty);
				loginInfo.IsSSOUser = true;
				loginInfo.Tag = oAuthSSORequestModel.OAUTHAttributes;
				// Created first, because the directory entry and the shell session below both need
				// its SessionID.
				var session = await _sessionCache.CreateUserSessionAsync(loginInfo);
				_logger.LogInformation("HandleOAuthSignOnLoginEventAsync created user session " + session.SessionID + " in OAuthSSO login.");

				// Update the single signon directory table with userID and provider session mappings
				this._singleSignonDirectory.AddEntry(session.SessionID, oAuthSSORequestModel.UniqueBrowserID, userName);

				// Add entry for grouped session.
				// create session for the "logout" proceeding
				var unauthorizedSession = _sessionCache.CreateSingleSignOnShellSession(session, oAuthSSORequestModel.ReturnUrl);

				// Return an (encoded) url to continue with the redirect to the application (the redirect will forward to the application with a Browser-based request because the oAuthSSO request is a POST, rendering a temporary html page).
				// for any deeplink, the HTTP_REFERER will designate the URL of the SSO provider.
				// here we can set a specific url with a navigation target cmd to continue the redirecting of the master page to the application
				Dictionary<string, string> dtParams = new Dictionary<string, string>();
				// Shell session ID first, then any forwarded query parameters; the result is
				// encrypted before it is returned.
				dtParams.Add(SSOSessionQueryParameterName, unauthorizedSession.SessionID);
				if (oAuthSSORequestModel.dtQueryParams != null && oAuthSSORequestModel.dtQueryParams.Any())
				{
					dtParams.Add(oAuthSSORequestModel.dtQueryParams);
				}

				var sParams = QueryString.Create(dtParams).ToString();
				sParams = _urlMan.EncryptUrlDataString(sParams);
				return await Task.FromResult(sParams);

			}
			catch (Exception e)
			{
				_logger.LogError(e, e.Message + " - HandleOAuthSignOnLoginEventAsync");
				// Rethrown as an InvalidOperationException carrying only the message; the full
				// exception goes to the log above.
				throw new InvalidOperationException(e.Message);
			}
		}

		/// <summary>
		/// OAuth logout, mirroring the Windows logout and keyed by the browser's unique ID. Errors
		/// are logged, and an empty string is returned in every case.
		/// </summary>
		public async Task<string> HandleOAuthSignOnLogoutEventAsync(OAuthSSORequestModel oAuthSSORequestModel)
		{
			try
			{
				var userName = oAuthSSORequestModel.UserName;
				// While a sign-out is in progress the directory is re-keyed; otherwise the user's
				// entries are removed.
				if (oAuthSSORequestModel.SignOutInProgress)
				{
					// Update signon directory table with the SessionID value that should handle SLO (typically sessionID matched during SSO.
					this._singleSignonDirectory.Update(oAuthSSORequestModel.UniqueBrowserID, oAuthSSORequestModel.UniqueBrowserID, userName);
					this._singleSignonDirectory.AddUserNameIdSession(userName, oAuthSSORequestModel.UniqueBrowserID);
				}
				else
				{
					if (string.IsNullOrWhiteSpace(oAuthSSORequestModel.UserName) && string.IsNullOrWhiteSpace(oAuthSSORequestModel.UniqueBrowserID))
					{
						throw new InvalidOperationException("OAuth SSO response does not provide userID or SLO SessionID.");
					}

					if (!string.IsNullOrWhiteSpace(oAuthSSORequestModel.UserName))
					{
						this._singleSignonDirectory.RemoveEntriesByUserIdentity(oAuthSSORequestModel.UserName);
					}
					if (!string.IsNullOrWhiteSpace(oAuthSSORequestModel.UniqueBrowserID))
					{
						// Resolves the user from the browser ID so entries can be removed when the
						// request carries no user name.
						var end_UserName = this._singleSignonDirectory.FindUserIDFromProviderSession(oAuthSSORequestModel.UniqueBrowserID);
						this._singleSignonDirectory.RemoveEntriesByUserIdentity(end_UserName);
					}
				}

				//Let oAuthSSO component call back the SSO/OAuthLogout url
				return await Task.FromResult(string.Empty);
			}
			catch (Exception e)
			{
				_logger.LogError(e, e.Message + " - HandleOAuthSignOnLogoutEventAsync");
			}

			//Let oAuthSSO component call back the SSO/OAuthLogout url
			return string.Empty;
		}


		/// <summary>
		/// Redeems an SSO hand-off from the event's return URL. It takes the URL's query, decrypts
		/// it, finds "_sso_session_", loads that shell session, and reads the linked user session
		/// ID and stored return URL from it. It rebuilds the return URL with every other parameter,
		/// then deletes the shell session. Finally it binds the browser ID to the user session and
		/// records the browser and group entries. Every failure, including exceptions, yields the
		/// (null, null) tuple.
		/// </summary>
		private async Task<Tuple<IUserSessionStateAccessor,string>> TryGetUserSessionFromSSOLoginAsync(string? anEventUrl, string sBrowserUniqueId)
		{
			var NoSuccess = new Tuple<IUserSessionStateAccessor, string>(null, null);
			try
			{
				var url = anEventUrl;
				if (string.IsNullOrEmpty(url))
				{
					return NoSuccess;
				}

				Uri urlRes;
				if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out urlRes))
				{
					return NoSuccess;
				}

				// Uri.Query throws for a relative URI. The catch below turns that into NoSuccess,
				// so only an absolute return URL can carry a hand-off.
				var sQueryString = urlRes.Query;
				if (string.IsNullOrEmpty(sQueryString))
				{
					return NoSuccess;
				}

				sQueryString = _urlMan.DecryptUrlDataString(sQueryString);

				// An empty result after decryption means there is nothing to parse.
				if (string.IsNullOrEmpty(sQueryString))
				{
					return NoSuccess;
				}

				var querystringCollection = HttpUtility.ParseQueryString(sQueryString);
				if (querystringCollection.ContainsKey(SSOSessionQueryParameterName))
				{
					var unauthorizedSessionID = querystringCollection[SSOSessionQueryParameterName];
					if (!string.IsNullOrEmpty(unauthorizedSessionID))
					{
						// A shell session that has already been redeemed or removed is not found
						// here, so the hand-off fails.
						var unauthorizedSession = _sessionCache.GetUnauthorizedSession(unauthorizedSessionID);
						if (unauthorizedSession == null)
						{
							return NoSuccess;
						}

						var userSessionID = unauthorizedSession.SingleSignOnSessionID;
						var returnUrl = unauthorizedSession.ReturnUrl;
						Dictionary<string, string> dtParams = new Dictionary<string, string>();
						// Flattens multi-valued keys into key/value pairs. For example, "a=1&b=2"
						// gives (a,1) and (b,2).
						var Items = querystringCollection.AllKeys.SelectMany(querystringCollection.GetValues, (k, v) => new { key = k, value = v });
						Items?.ToList().DoForEach(itm =>
						{
							// The shell session parameter is dropped so it does not reappear in
							// the rebuilt return URL.
							if(itm.key == SSOSessionQueryParameterName)
							{
								return;
							}
							dtParams.Add(itm.key, itm.value);
						});
						// For example, a stored return URL "/app/page" with remaining Profile=P1
						// becomes "/app/page?Profile=P1". With no remaining parameters, the URL is
						// left unchanged.
						returnUrl = returnUrl + QueryString.Create(dtParams).ToString();
						// Deleting the shell session before the user lookup makes the hand-off
						// single-use, even when the user session turns out to be missing.
						_sessionCache.DeleteSession(unauthorizedSessionID);
						var userSession = await _sessionCache.GetUserSessionAsync(userSessionID);
						// When the user session is gone, Item1 below is null, and the caller
						// treats the event as having no SSO hand-off.
						if (userSession != null)
							userSession.LoginInfo.UniqueBrowserID = sBrowserUniqueId;
						//check group session and add
						_sessionCache.CreateBrowserSessionInfo(sBrowserUniqueId, userSession?.SessionID);
						_sessionCache.CreateUserGroupedSessionInfo(userSession?.User.Name, sBrowserUniqueId, userSession?.SessionID);
						return new Tuple<IUserSessionStateAccessor,string> (userSession, returnUrl);
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged under the SAML login handler's name, and the method falls
				// through to NoSuccess.
				_logger.LogError(e, e.Message + " - HandleSingleSignOnLoginEventAsync");
			}

			return NoSuccess;
		}

		/// <summary>
		/// Handles a native login form post. An unauthorized login session must exist under the
		/// event's session ID. If none exists but a user session does, it throws. If neither
		/// exists, it returns (null, null). The user name is required; the password defaults to the
		/// decryption of an empty string. A browser that already has an active session is refused.
		/// On success it returns the new session with the login session's return URL.
		/// </summary>
		public async Task<Tuple<IUserSessionStateAccessor, string>> HandleLoginEventAsync(BrowserRequestEvent anEvent)
		{
			if (_logger.IsEnabled(LogLevel.Trace))
				_logger.LogTrace("HandleLoginEventAsync executing");

			var sessionId = anEvent.SessionId;
			var unauthorizedSessionState = _sessionCache.GetUnauthorizedSession(sessionId);
			if (unauthorizedSessionState == null)
			{
				//We should not even got this far, without being prompted to multi-sign on,
				if (await _sessionCache.GetUserSessionAsync(sessionId) != null)
				{
					var s = "User Session ID is detected in Login event";
					_logger.LogError(s);
					throw new InvalidOperationException(s);
				}

				if (_logger.IsEnabled(LogLevel.Trace))
					_logger.LogTrace("HandleLoginEventAsync no preliminary state");
				return Tuple.Create<IUserSessionStateAccessor, string>(null,null);
			}

			if (anEvent.RequestBody == null)
			{
				string s = "Login event without request body detected.";
				_logger.LogError(s);
				throw new InvalidOperationException(s);
			}

			var loginEncryptionData = unauthorizedSessionState.UserLoginEncryptionData;
			// The attribute names come from the login session's encryption data, which was sent to
			// the page in CreateLoginResponseAsync, so only a form rendered for this login session
			// supplies the credentials.
			var userName = EncryptedLoginData.DecryptString(anEvent.GetEventAttribute(loginEncryptionData.UserAttr));
			if (string.IsNullOrEmpty(userName))
			{
				// An empty user name is reported as a failed login, with the LOGINFAILED
				// description as the message.
				var errorMessage = AlfaError.LOGINFAILED.GetDescription();
				_logger.LogError(errorMessage);
				throw new InvalidOperationException(errorMessage);
			}

			var password = EncryptedLoginData.DecryptString(anEvent.GetEventAttribute(loginEncryptionData.PwdAttr) ?? string.Empty);



			// GetBrowserSessionInfo returns the session ID recorded for a browser. A non-blank
			// value means a session was already created there, through
			// CreateSessionStateAccessorAsync or an SSO hand-off.
			if (!string.IsNullOrWhiteSpace(_sessionCache.GetBrowserSessionInfo(anEvent?.BrowserSpecificID)))
			{
				string message = "There's already an active Briritor session in this browser. Please close this tab and open it again or try with a different browser.";
				_logger.LogError(message);
				throw new InvalidOperationException(message);
			}


			var loginInfo = new AlfaLoginInfo(userName, password);
			try
			{
				// The return URL was stored on the login session when PrepareForLogin created it.
				return Tuple.Create(await CreateSessionStateAccessorAsync(anEvent, loginInfo), unauthorizedSessionState.ReturnUrl);
			}
			finally
			{
				// overwrite the password with a random value
				loginInfo.Password = AlfaGuid.New();
				// Once the checks above pass, the login session is deleted whether or not session
				// creation succeeds. A repeat post with the same ID then ends in the (null, null)
				// result.
				_sessionCache.DeleteSession(sessionId);
			}

		}

		/// <summary>
		/// Shared by form, visitor and designer logins. It stamps the browser ID on the login info
		/// before the session is created. It then records browser to session, and user name to
		/// browser and session, so later requests from the same browser can be resolved through
		/// TryReceiveAuthorizationUsingSessionStore. A null event gives a null browser ID.
		/// </summary>
		private async Task<IUserSessionStateAccessor> CreateSessionStateAccessorAsync(BrowserRequestEvent ev, AlfaLoginInfo loginInfo)
		{
			var uniqueBrowserID = ev?.BrowserSpecificID;
			loginInfo.UniqueBrowserID = uniqueBrowserID;

			var session = await _sessionCache.CreateUserSessionAsync(loginInfo);
			if (_logger.IsEnabled(LogLevel.Trace))
				_logger.LogTrace("CreateSessionStateAccessorAsync created user session {0} after login", session.SessionID);

			_sessionCache.CreateBrowserSessionInfo(uniqueBrowserID, session.SessionID);
			_sessionCache.CreateUserGroupedSessionInfo(session.User.Name, uniqueBrowserID, session.SessionID);
			return session;
		}

		public async Task<IUserSessionStateAccessor> LoginVisitorAsync(BrowserRequestEvent ev)
		{
			// A visitor login uses empty credentials and is marked only by IsVisitor.
			return await CreateSessionStateAccessorAsync(ev, new AlfaLoginInfo(string.Empty, string.Empty)
			{
				IsVisitor = true
			});
		}

		/// <summary>
		/// Returns null for a blank user name. Otherwise it builds login info with the two flag
		/// arguments and IsDesignTest, overrides the profile only when a name is given, and creates
		/// the session through the shared path.
		/// </summary>
		public async Task<IUserSessionStateAccessor> LoginExpandDesignerAsync(BrowserRequestEvent ev, string userName, string profileName)
		{
			if (string.IsNullOrWhiteSpace(userName))
			{
				return null;
			}

			var loginInfo = new AlfaLoginInfo(userName, false, true)
			{
				IsDesignTest = true
			};

			if (!string.IsNullOrEmpty(profileName))
				loginInfo.Profile = profileName;

			return await CreateSessionStateAccessorAsync(ev, loginInfo);
		}


		/// <summary>
		/// Returns (false, null) when no login session exists under the event's ID. Otherwise it
		/// applies the same body and user-name checks as the login, and returns the cache's result
		/// and message for the reset.
		/// </summary>
		public async Task<(bool, string)> HandleResetPasswordEventAsync(BrowserRequestEvent anEvent)
		{
			if (_logger.IsEnabled(LogLevel.Trace))
				_logger.LogTrace("HandleResetPasswordEventAsync executing");

			var sessionId = anEvent.SessionId;

			var unauthorizedSessionState = _sessionCache.GetUnauthorizedSession(sessionId);
			if (unauthorizedSessionState == null)
			{
				return (false, null);
			}

			if (anEvent.RequestBody == null)
			{
				var errorMessage = "ResetPassword event without request body detected.";
				_logger.LogError(errorMessage);
				throw new InvalidOperationException(errorMessage);
			}

			// The user name is read through the login session's encryption data, the same way as
			// in HandleLoginEventAsync.
			var loginEncryptionData = unauthorizedSessionState.UserLoginEncryptionData;
			var userName = EncryptedLoginData.DecryptString(anEvent.GetEventAttribute(loginEncryptionData.UserAttr));
			if (string.IsNullOrEmpty(userName))
			{
				// Here a missing user name produces the translated invalid-user message instead of
				// the login failure text.
				var s = AlfaCore.Tr.Translate(AlfaError.PASSWORD_RETRIEVAL_INVALID_USER);
				_logger.LogError(s);
				throw new InvalidOperationException(s);
			}

			try
			{
				(bool result, string message) = await _sessionCache.ResetUserPasswordAsync(sessionId, userName);
				if (_logger.IsEnabled(LogLevel.Trace))
					_logger.LogTrace("HandleResetPasswordEventAsync created user session {0} after login", sessionId);
				return (result, message);
			}
			finally
			{
				// Runs even when the reset throws. It removes the login session, then clears the
				// sessions tied to this user name and browser.
				_sessionCache.DeleteSession(sessionId);
				_sessionCache.ClearUserIDBasedSessions(userName, anEvent.BrowserSpecificID);
			}
		}

		/// <summary>
		/// Sending side of a query-string state transfer. It requires a live user session, decrypts
		/// the given query, creates a transfer session that points at the user session, adds its ID
		/// under the cache's current parameter name, and encrypts the result. For example, "?x=1"
		/// with transfer ID "t9" becomes the encrypted form of "?x=1&amp;P=t9", where P is the
		/// current parameter name. TryReceiveAuthorization redeems it.
		/// </summary>
		public async Task<string> PassAuthorization(string aSessionID, string queryString)
		{
			var userSessionAccessor = await _sessionCache.GetUserSessionAsync(aSessionID);
			if (userSessionAccessor == null)
			{
				//we got no valid user session ID and thus no user session
				throw new InvalidOperationException("An attempt to pass the session state for unknown user session.");
			}

			//decrypt query string and append the parameter to pass
			var queryStringParsed = QueryString.FromUriComponent(_urlMan.DecryptUrlDataString(queryString));
			var preSession = _sessionCache.CreateStateTransferSession(userSessionAccessor);
			queryStringParsed =
				queryStringParsed.Add(_sessionCache.CurrentStateTransferParameterName, preSession.SessionID);

			return _urlMan.EncryptUrlDataString(queryStringParsed.ToUriComponent());
		}


		/// <summary>
		/// Receiving side of PassAuthorization. GetAndDeleteUnauthorizedSession consumes the
		/// transfer session, so each link works once. The method follows TransferringSessionID to
		/// the old user session and duplicates it into a new grouped session. It returns the new
		/// session with the query re-encrypted without the transfer parameter. Any missing step
		/// gives (null, null).
		/// </summary>
		private async Task<Tuple<IUserSessionStateAccessor, string>> TryReceiveAuthorization(string queryString)
		{
			var parsedQuery = _urlMan.DecryptAndParseQueryString(queryString);
			var paramName = _sessionCache.CurrentStateTransferParameterName;
			// A query that does not decrypt or parse gives null here, which counts the same as a
			// missing parameter.
			if (!(parsedQuery?.TryGetValue(paramName, out var vPreSessionIDs) ?? false))
			{
				return new Tuple<IUserSessionStateAccessor, string>(null, null);
			}

			// Only the first value is used when the parameter repeats.
			var vPreSessionID = vPreSessionIDs.First();
			var oldSessionID = (await _sessionCache.GetAndDeleteUnauthorizedSession(vPreSessionID))?.TransferringSessionID;
			if (oldSessionID == null)
			{
				return new Tuple<IUserSessionStateAccessor, string>(null, null);
			}
			var oldSession = await _sessionCache.GetUserSessionAsync(oldSessionID);
			if (oldSession == null)
			{
				return new Tuple<IUserSessionStateAccessor, string>(null, null);
			}

			var newUserSession = await ProcessDuplicatedSession(oldSession);
			// The transfer parameter is removed so the query handed back to the page no longer
			// carries the consumed transfer ID.
			parsedQuery.Remove(paramName);
			var queryStringNew = QueryString.Create(parsedQuery);
			var queryStringNewEncrypted = _urlMan.EncryptUrlDataString(queryStringNew.ToUriComponent());
			return Tuple.Create( newUserSession, queryStringNewEncrypted);
			

		}

		/// <summary>
		/// The Login response is bound to the login session's ID. The page model carries the
		/// session's encryption data as a string; these are the attribute names that
		/// HandleLoginEventAsync and HandleResetPasswordEventAsync later read. A PartialReplace
		/// navigation with an empty URL follows it.
		/// </summary>
		private async Task<BaseResponseModel> CreateLoginResponseAsync(IUnauthorizedSessionState aPreliminarySession, string errorMessage = null, bool Info = false)
		{
			var response = new BaseResponseModel(aPreliminarySession.SessionID, _presentationSessionServiceOptions.Value.sessionTimeout.Value, PresentationResponseTypes.Login);
			var sharedModelSource = await _sharedModelSourceAccessor.GetSharedModelSourceAsync(false);
			// The culture is reset before the locale model is created, as in LogoutUserAsync.
			sharedModelSource.ModelSource.SetDefaultCulture();
			response.ServerLocale = _localeConfigurationModelFactory.Create();
			response.Parts.Add(_loginPageModelFactory.Create(sharedModelSource.ModelSource, errorMessage, aPreliminarySession.UserLoginEncryptionData.ToString(), Info));
			response.Parts.Add(NavigateUrlModelFactory.Create(string.Empty, NavigationTargetOptions.PartialReplace, string.Empty, NavigateUrlModel.NavigationUrlNature.Normal));
			return response;
		}

		/// <summary>
		/// Looks up the session ID last recorded for the event's browser. If that user session is
		/// still live, it creates a new duplicated session, using an optional "Profile" from the
		/// event's query string read without decryption. Returns null when no live session is
		/// found.
		/// </summary>
		private async Task<IUserSessionStateAccessor> TryReceiveAuthorizationUsingSessionStore(BrowserRequestEvent ev)
		{
			var userSessionInfo = _sessionCache.GetBrowserSessionInfo(ev.BrowserSpecificID);
			var userSession = await _sessionCache.GetUserSessionAsync(userSessionInfo);
			if (userSession != null)
			{
				var queryProfileParam = string.Empty;
				var queryStringCollection = HttpUtility.ParseQueryString(ev.QueryString);
				if (queryStringCollection != null && queryStringCollection.ContainsKey("Profile"))
				{
					queryProfileParam = queryStringCollection["Profile"];
				}

				//we got a previous user session so procees it
				var session = await ProcessDuplicatedSession(userSession, queryProfileParam);
				return session;
			}

			return null;
		}

		private BaseResponseModel CreateSSOLoginResponseAsync(AuthenticationModes anAuthMode, string returnUrl, string sessionID)
		{
			var response = new BaseResponseModel(sessionID, _presentationSessionServiceOptions.Value.sessionTimeout.Value, PresentationResponseTypes.GuiUpdate);
			string sourceUrl;
			HostString hostString;
			PathString pathString;
			QueryString queryString;
			FragmentString fragment;
			FromAbsolute(returnUrl, out sourceUrl, out hostString, out pathString, out queryString, out fragment);
			var targetUrl = string.Empty;
			var anParam = string.Empty;
			if (queryString.HasValue)
			{
				var querystringCollection = HttpUtility.ParseQueryString(queryString.Value);
				var Items = querystringCollection.AllKeys.SelectMany(querystringCollection.GetValues, (k, v) => new { key = k, value = v });
				// Each value is re-escaped with Uri.EscapeDataString and appended after "&"; the
				// leading "&" is trimmed below. Keys are appended as they are.
				Items?.ToList().DoForEach(itm => anParam = anParam + "&" + itm.key + "=" + Uri.EscapeDataString(itm.value));

				anParam = anParam.TrimStart('&');
			}

			switch (_presentationSessionServiceOptions.Value.authenticationModes)
			{
				case AuthenticationModes.WinFormsSSO:

					targetUrl = !queryString.HasValue ?
						$"{pathString}/SAML/InitWindowsSSO" :
						"/SAML/InitWindowsSSO/" + pathString.ToString().TrimStart('/') + "/?" + anParam;
					break;

				case AuthenticationModes.SamlSSO:

					targetUrl = !queryString.HasValue ?
						$"{pathString}/SAML/InitSSO" :
						"/SAML/InitSSO/" + pathString.ToString().TrimStart('/') + "/?" + anParam;
					break;
				case AuthenticationModes.OAuthSSO:

					targetUrl = !queryString.HasValue ?
						$"{pathString}/SAML/InitOAuthSSO" :
						"/SAML/InitOAuthSSO/" + pathString.ToString().TrimStart('/') + "/?" + anParam;
					break;

			}

			// Collapses doubled slashes. For example, the root path "/" without a query yields
			// "//SAML/InitSSO", which becomes "/SAML/InitSSO".
			targetUrl = targetUrl.Replace("//", "/");
			response.Parts.Add(NavigateUrlModelFactory.Create(null, NavigationTargetOptions.SameWindow, targetUrl, NavigateUrlModel.NavigationUrlNature.Normal));
			return response;
		}

		/// <summary>
		/// Query parameter carrying the shell session ID from the SSO login handlers to
		/// TryGetUserSessionFromSSOLoginAsync.
		/// </summary>
		const string SSOSessionQueryParameterName = "_sso_session_";
		private readonly ISharedModelSourceAccessor _sharedModelSourceAccessor;
		/// <summary>
		/// Holds user sessions, every unauthorized session kind (login, shell, transfer, after
		/// logout), the browser-to-session entries and the user groupings used above.
		/// </summary>
		private readonly ISessionsCache _sessionCache;
		/// <summary>
		/// Maps application sessions to provider sessions or browser IDs and user names, for SSO
		/// logout.
		/// </summary>
		private readonly ISingleSingonDirectory _singleSignonDirectory;
		private readonly IOptions<BriritorPresentationSessionServiceOptions> _presentationSessionServiceOptions;
		private readonly LoginPageModelFactory _loginPageModelFactory;
		private readonly LocaleConfigurationModelFactory _localeConfigurationModelFactory;
		private readonly ILogger _logger;
		/// <summary>
		/// Encrypts and decrypts every query string exchanged with the browser during SSO hand-offs
		/// and state transfers.
		/// </summary>
		private readonly AlfaUrlManager _urlMan;
	}

}
