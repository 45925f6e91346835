/*
 * Holds everything one logged-in user session owns: its ID, login info, model source, presentation
 * app, presentation manager and a dedicated DI scope. The constructor creates the scope from the
 * root provider, resolves three accessors from it, and stores the model source, the app and a
 * newly built presentation manager in them. The public properties read back through those
 * accessors. Dispose tears down the manager, app, model source, scope and cancellation source in
 * that order.
 */
using System;
using AlfaCore;
using AlfaCore.Infrastructure;
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor.Factories;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading;


namespace PrideRen.Infrastructure
{
    internal class DefaultUserSessionState : IUserSessionState
    {
        private readonly AlfaCore.AlfaLoginInfo _loginInfo;
        private readonly IRuntimePathManager _runtimePathManager;
        private readonly IServiceScope _sessionServiceScope;
        private readonly IBriritorLoggerFactory _briritorLoggerFactory;
        private readonly IUserSessionModelSourceAccessor _userModelSourceAccessor;
        private readonly IUserPresentationApplicationAccessor _appAccessor;
        private readonly IAlfaPresentationManagerAccessor _pmAccessor;
        private readonly string _sessionID;

        public DefaultUserSessionState(
            string sessionID, 
            AlfaPresentationApp app, 
            AlfaCore.AlfaModelSource webMS, 
            AlfaLoginInfo loginInfo,
            IRuntimePathManager runtimePathManager,
            IServiceProvider rootServiceProvider,
            IBriritorLoggerFactory briritorLoggerFactory)
        {
            _sessionID = sessionID;
            _loginInfo = loginInfo;
            _runtimePathManager = runtimePathManager;
            _briritorLoggerFactory = briritorLoggerFactory;

            // Each session gets its own scope, so scoped services resolved from
            // SessionServiceProvider belong to this session and are disposed together with the
            // scope in Dispose.
            _sessionServiceScope = rootServiceProvider.CreateScope();
            var sessionServiceProvider = _sessionServiceScope.ServiceProvider;

            _userModelSourceAccessor = sessionServiceProvider.GetRequiredService<IUserSessionModelSourceAccessor>();
            _userModelSourceAccessor.UserModelSource = webMS;
            _userModelSourceAccessor.UserModelSource.ServiceProvider = sessionServiceProvider; // необходимо для работы System.Web на UNIX-подобных OC

            _appAccessor = sessionServiceProvider.GetRequiredService<IUserPresentationApplicationAccessor>();
            _appAccessor.PresentationApp = app;
            
            _pmAccessor = sessionServiceProvider.GetRequiredService<IAlfaPresentationManagerAccessor>();
            // The presentation manager has to be created last, because CreatePresentationManager
            // reads the model source and app from the accessors and they must already be assigned.
            _pmAccessor.PresentationManager = CreatePresentationManager();
        }

        /// <inheritdoc />
        public string SessionID => _sessionID;

        /// <summary>
        /// These properties read through the accessors rather than cached fields, so whatever is
        /// later assigned to an accessor is what they return.
        /// </summary>
        public AlfaModelSource UserModelSource => _userModelSourceAccessor.UserModelSource;

        public AlfaPresentationApp App => _appAccessor.PresentationApp;

        public AlfaPresentationManager PresentationManager => _pmAccessor.PresentationManager;

        public IServiceProvider SessionServiceProvider => _sessionServiceScope.ServiceProvider;

        public AlfaLoginInfo LoginInfo => _loginInfo;

        public CancellationTokenSource CancelTokenSource { get; set; }

        /// <summary>
        /// Re-applies the model source's own MMCulture through SetMMCulture and returns this same
        /// instance so the call can be chained.
        /// </summary>
        public IUserSessionState SetUserCultureForThread()
        {
            UserModelSource.SetMMCulture(UserModelSource.MMCulture);
            return this;
        }

        /// <summary>
        /// Disposes the manager before the app and model source it was built from, and only then
        /// the session scope the accessors were resolved from; App alone is null-checked.
        /// </summary>
        public void Dispose()
        {
            _pmAccessor.PresentationManager.Dispose();
            _appAccessor.PresentationApp?.Dispose();
            _userModelSourceAccessor.UserModelSource.Clear();

            _sessionServiceScope.Dispose();
            CancelTokenSource.Dispose();
        }

        private AlfaPresentationManager CreatePresentationManager()
        {
            var pm = new AlfaPresentationManager(_userModelSourceAccessor.UserModelSource, _appAccessor.PresentationApp, _runtimePathManager, _briritorLoggerFactory);
            return pm;
        }
    }

}
