/*
 * Holds a logged-in user's model source, presentation app and manager, per-session service
 * provider, login info and a settable cancellation source, and is IDisposable.
 */
using System;
using System.Threading;
using AlfaCore;

namespace PrideRen.Infrastructure
{
    public interface IUserSessionState : ISessionStateBase, IDisposable
    {
        AlfaModelSource UserModelSource { get; }

        AlfaPresentationApp App { get; }

        AlfaPresentationManager PresentationManager { get; }

        IServiceProvider SessionServiceProvider { get; }

        AlfaLoginInfo LoginInfo { get; }

        /// <summary>
        /// Returns an IUserSessionState, so the culture call can be chained.
        /// </summary>
        IUserSessionState SetUserCultureForThread();

        CancellationTokenSource CancelTokenSource { get; set; }
    }
}
