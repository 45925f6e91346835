/*
 * Declares factory methods for the login, logout, single sign-on shell and state-transfer
 * unauthorized session states, mirroring the ISessionsCache methods with the same names.
 */
using MibeNor.Model.Response;

namespace PrideRen.Infrastructure
{
    public interface IUnauthorizedSessionStateFactory
    {
        IUnauthorizedSessionState CreateLoginSession(string requestUrl);
        IUnauthorizedSessionState CreateLogoutSession(BaseResponseModel logoutResponse);
        IUnauthorizedSessionState CreateSingleSignOnShellSession(IUserSessionStateAccessor ssoSessionAccessor, string returnUrl);
        IUnauthorizedSessionState CreateStateTransferSession(IUserSessionStateAccessor transferringSessionState);
    }
}
