/*
 * Declares the contract for signing browser users in and out. It covers preparing the login page,
 * handling form, visitor and designer logins, finding a session from a request event, and
 * processing SAML, Windows and OAuth single sign-on and sign-off requests. Login calls return a
 * session accessor, while the single sign-on calls return a string. Logout works on an
 * IUserSessionState together with the browser session ID, and a separate call builds the content
 * shown after logout.
 */
using System;
using System.Threading.Tasks;

using MibeNor.Model.Authentication;
using MibeNor.Model.Request;
using MibeNor.Model.Response;

namespace PrideRen.Infrastructure
{
    public interface ILoginLogoutProcessor
    {
        Task<BaseResponseModel> PrepareForLogin(BrowserRequestEvent anEvent, string errorMessage = null, bool info = false);

        Task<IUserSessionStateAccessor> ProcessDuplicatedSession(IUserSessionStateAccessor userSession, string sQueryParamProfile = null);

        Task<BaseResponseModel> ProcessUnauthorizedState(BrowserRequestEvent anEvent);

        Task<BaseResponseModel> LogoutUserAsync(IUserSessionState session, string sBrowserSessionID);

        Task<BaseResponseModel> GetLogoutContentResponseAsync(BrowserRequestEvent anEvent);

        /// <summary>
        /// Returns the session accessor paired with a string in a tuple, so one call can hand back
        /// both results.
        /// </summary>
        Task<Tuple<IUserSessionStateAccessor, string>> HandleLoginEventAsync(BrowserRequestEvent anEvent);
        Task<IUserSessionStateAccessor> LoginVisitorAsync(BrowserRequestEvent anEvent);
        Task<IUserSessionStateAccessor> LoginExpandDesignerAsync(BrowserRequestEvent ev, string userName, string profileName);

        Task<string> HandleSingleSignOnLoginEventAsync(SAMLAssertionRequestModel ssoRequestModel);
        Task<string> HandleSingleSignOnLogoutEventAsync(SAMLAssertionRequestModel ssoRequestModel);

        Task<Tuple<IUserSessionStateAccessor, BrowserRequestEvent>> TryGetSessionStateFromEvent(BrowserRequestEvent ev);

        Task<string> PassAuthorization(string aSessionID, string queryString);

        /// <summary>
        /// Reports the outcome as a named tuple, so callers branch on bSuccess and can show
        /// sMessage.
        /// </summary>
        Task<(bool bSuccess, string sMessage)> HandleResetPasswordEventAsync(BrowserRequestEvent anEvent);

        Task<string> HandleWindowsSignOnLoginEventAsync(WindowsSSORequestModel WinSSORequestModel);

        Task<string> HandleWindowsSignOnLogoutEventAsync(WindowsSSORequestModel WinSSORequestModel);
        Task<string> HandleOAuthSignOnLoginEventAsync(OAuthSSORequestModel oAuthSSORequestModel);
        Task<string> HandleOAuthSignOnLogoutEventAsync(OAuthSSORequestModel oAuthSSORequestModel);
    }
}
