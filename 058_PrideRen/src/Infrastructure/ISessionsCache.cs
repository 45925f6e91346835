/*
 * Declares the store that creates, looks up, expires and deletes sessions by ID. Logged-in
 * sessions are built from login info and handed out as IUserSessionStateAccessor objects. Login,
 * logout, single sign-on shell and state-transfer steps get lighter IUnauthorizedSessionState
 * entries instead. The store also maps browser IDs to user sessions and groups sessions by user
 * ID, so that related sessions can be cleared together. It also offers password reset and session
 * validation against a browser-specific ID.
 */
using System.Threading.Tasks;
using AlfaCore;
using QuanoLix;
using MibeNor.Model.Response;


namespace PrideRen.Infrastructure
{
    public interface ISessionsCache
    {
        Task<IUserSessionStateAccessor> GetUserSessionAsync(string aSessionId);
        Task<IUserSessionStateAccessor> CreateUserSessionAsync(AlfaLoginInfo loginInfo);
        IUnauthorizedSessionState CreateLoginSession(string returnUrl);
        IUnauthorizedSessionState CreateLogoutSession(BaseResponseModel logoutResponse);
        IUnauthorizedSessionState GetUnauthorizedSession(string aSessionId);
        void ResetSessionExpirationTime(string aSessionId, bool bUnlimited);
        void DeleteSession(string aSessionId);
        IUnauthorizedSessionState CreateSingleSignOnShellSession(IUserSessionStateAccessor ssoSession, string returnUrl);
        IUnauthorizedSessionState CreateStateTransferSession(IUserSessionStateAccessor userSessionAccessor);
        string CurrentStateTransferParameterName { get; }
        /// <summary>
        /// Combines lookup and deletion in one call, so a caller that uses up an unauthorized entry
        /// this way needs no separate DeleteSession.
        /// </summary>
        Task<IUnauthorizedSessionState> GetAndDeleteUnauthorizedSession(string aSessionId);
        Task CreateGroupedSessions(IUserSessionStateAccessor userStateAccessorCur, IUserSessionStateAccessor userStateAccessorNew);
        Task DeleteSessionFromCacheAndMarkForDisposal(string sSessionId);
        Task<(bool bSuccess, string sMessage)> ResetUserPasswordAsync(string aSessionId, string sUserName);
        void CreateBrowserSessionInfo(string aBrowserID, string sUserSessionID);

        string GetBrowserSessionInfo(string aBrowserID);

        void CreateUserGroupedSessionInfo(string UserID, string aBrowserID, string sSessionID);

        void ClearUserIDBasedSessions(string UserID, string aBrowserID);


        void ResetContentAreaDefinitionInSharedModelSource(AlfaObjectViewDef aDef);
        void ClearDetachedProfileBasedSessions(AlfaReference profileRef, string UserID, string aBrowserID);
        Task ValidateUserSessionAsync(IUserSessionStateAccessor userSession, string browserSpecificID);
    }
}
