/*
 * Guards access to an IUserSessionState. Callers acquire it asynchronously, optionally resetting
 * the inactivity timeout, and release it when done, so the acquire and release calls are meant to
 * come in pairs. The factory builds an accessor from a state and the ISessionsCache.
 */
using System;
using System.Threading.Tasks;
using AlfaCore;

namespace PrideRen.Infrastructure
{
    public interface IUserSessionStateAccessor : IDisposable
    {
        bool IsMarkedForDisposal { get; set; }
        Task<IUserSessionState> AcquireUserSessionStateAsync(bool resetInactivityTimeout);

        Task<IUserSessionState> ResetAndAcquireSessionStateAsync();

        Task ReleaseUserSessionStateAsync();

        string SessionID { get; }

        AlfaLoginInfo LoginInfo { get; }

        AlfaUser User { get; }
    }
    public interface IUserSessionStateAccessorFactory
    {
        IUserSessionStateAccessor Create(IUserSessionState sessionState, ISessionsCache sessionCache);
    }
}
