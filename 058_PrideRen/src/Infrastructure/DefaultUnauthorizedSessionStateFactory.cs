using MibeNor.Model.Response;


namespace PrideRen.Infrastructure
{
    /// <summary>
    /// Создатель состояния неавторизованной сессии
    /// </summary>
    public class DefaultUnauthorizedSessionStateFactory : IUnauthorizedSessionStateFactory
    {
        /// <summary>
        /// Создать состояние сессии для окна входа в систему
        /// </summary>
        /// <param name="returnUrl">URL перенаправления после успешного входа</param>
        /// <returns>Состояние неавторизованной сессии</returns>
        public IUnauthorizedSessionState CreateLoginSession(string returnUrl)
        {
            // Each call returns a new state object; nothing is cached or shared between login
            // windows, so every caller gets its own return URL.
            return new DefaultUnauthorizedSessionState(returnUrl);
        }

        /// <summary>
        /// Создать состояние неавторизованной сессии для окна выхода из Briritor
        /// </summary>
        /// <param name="logoutResponse">Предыдущий ответ сервера авторизации</param>
        /// <returns>Состояние неавторизованной сессии с истекшим сроком действия</returns>
        public IUnauthorizedSessionState CreateLogoutSession(BaseResponseModel logoutResponse)
        {
            // The previous authorization server response is kept in the state so the logout window
            // can show it; no return URL is carried here.
            return new DefaultUnauthorizedSessionState(logoutResponse);
        }

        /// <summary>
        /// Создать состояние неавторизованной сессии для окна входа в систему с одним входом
        /// </summary>
        /// <param name="ssoSessionAccessor">Контейнер состояния сессии одного входа</param>
        /// <param name="returnUrl">URL перенаправления после успешного входа</param>
        /// <returns>Состояние неавторизованной сессии</returns>
        public IUnauthorizedSessionState CreateSingleSignOnShellSession(
            IUserSessionStateAccessor ssoSessionAccessor,
            string returnUrl)
        {
            // The single sign-on accessor is passed along with the return URL so the shell window
            // can reach the existing session state after sign-in.
            return new DefaultUnauthorizedSessionState(ssoSessionAccessor, returnUrl);
        }

        /// <summary>
        /// Создать состояние неавторизованной сессии для передачи состояния сессии
        /// </summary>
        /// <param name="transferringSessionState">Состояние передаваемой сессии</param>
        /// <returns>Состояние неавторизованной сессии</returns>
        public IUnauthorizedSessionState CreateStateTransferSession(IUserSessionStateAccessor transferringSessionState)
        {
            // Transfer states come from a static helper rather than a constructor, keeping
            // transfer-only setup inside the state class.
            return DefaultUnauthorizedSessionState.CreateUnauthorizedSessionStateForSessionStateTransfer(transferringSessionState);
        }
    }
}
