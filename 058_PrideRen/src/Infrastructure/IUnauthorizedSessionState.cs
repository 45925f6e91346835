/*
 * Lists the kinds of pre-login and post-logout session state and the data such a state carries:
 * login encryption data, a logout response, a return URL, and single sign-on or transfer session
 * IDs.
 */
using MibeNor.Model.Authentication;
using MibeNor.Model.Response;

namespace PrideRen.Infrastructure
{
    public enum UnauthorizedSessionStateKind
    {
        /// <summary>
        /// Zero value, so a default-initialized kind reads as None.
        /// </summary>
        None = 0,
        PreparedForLogin = 1,
        AfterLogout = 2,
        SingleSignOnLogin = 3,
        AuthorityTransfer = 4
    }

    public interface IUnauthorizedSessionState : ISessionStateBase
    {
        UnauthorizedSessionStateKind Kind { get; }
        EncryptedLoginData UserLoginEncryptionData { get; }
        BaseResponseModel LogoutResponse { get; }
        string ReturnUrl { get; }
        string SingleSignOnSessionID { get; }
        string TransferringSessionID { get;  }
    }
}
