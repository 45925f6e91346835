/*
 * Builds per-user web sessions and one-off password-reset sessions on top of model sources.
 * CreateAsync makes a fresh user model source and logs the user in as a visitor or a named user.
 * It may switch on the expand manager, wraps the source in an AlfaPresentationApp, and returns a
 * DefaultUserSessionState whose cancellation token is shared with the model source.
 * CreateResetPasswordAsync instead starts a system-administrator model source on a clone of the
 * shared alias, runs the reset and then clears that source. Create is a blocking wrapper over
 * CreateAsync, and both paths read the runtime mode and debug flag from the runtime options the
 * same way.
 */
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.Infrastructure;
using QuanoLix;
using QuanoLix.Logging;
using MibeNor.Factories;
using QuanoLix.Cryptography;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace PrideRen.Infrastructure
{
    internal class DefaultUserSessionStateFactory : IUserSessionStateFactory
    {
        private readonly ISharedModelSourceAccessor _sharedModelSourceAccessor;
        private readonly IBriritorLoggerFactory _loggerFactory;
        private readonly ILogger _logger;

        readonly IOptions<BriritorPresentationSessionServiceOptions> _presentationSessionServiceOptions;
        readonly IOptions<BriritorRuntimeOptions> _runtimeOptions;
        readonly IRuntimePathManager _pathManager;
        readonly IUserModelSourceFactory _userModelSourceFactory;
        readonly IServiceProvider _rootServiceProvider;

        public DefaultUserSessionStateFactory(IBriritorLoggerFactory loggerFactory, ISharedModelSourceAccessor sharedModelSourceAccessor, IRuntimePathManager pathManager,
            IUserModelSourceFactory userModelSourceFactory, IOptions<BriritorPresentationSessionServiceOptions> presentationSessionServiceOptions, IOptions<BriritorRuntimeOptions> runtimeOptions,
            IServiceProvider rootServiceProvider)
        {
            _sharedModelSourceAccessor = sharedModelSourceAccessor;
            _presentationSessionServiceOptions = presentationSessionServiceOptions;
            _runtimeOptions = runtimeOptions;
            _pathManager = pathManager;
            _userModelSourceFactory = userModelSourceFactory;
            _rootServiceProvider = rootServiceProvider;
            // The logger factory is kept so it can be handed to each DefaultUserSessionState and
            // to the temporary model source of a password reset.
            _loggerFactory = loggerFactory;
            _logger = loggerFactory.CreateLogger<DefaultUserSessionStateFactory>(LogSubjects.Debug);
        }

        public IUserSessionState Create(AlfaLoginInfo loginInfo)
        {
            // Blocks the calling thread until CreateAsync finishes; as with any Task.Result, an
            // exception thrown there arrives wrapped in an AggregateException.
            return this.CreateAsync(loginInfo).Result;
        }

        public async Task<IUserSessionState> CreateAsync(AlfaLoginInfo loginInfo)
        {
            // The same base-36 GUID becomes the model source's WebSessionID and the state's
            // session ID, so the two always match.
            String sWebSessionID = Base36Utility.CreateBase36Guid();
            AlfaModelSource sharedModelSource = (await _sharedModelSourceAccessor.GetSharedModelSourceAsync(false)).ModelSource;
            AlfaWebModelSource uModelSource = await _userModelSourceFactory.CreateUserModelSourceAsync();
            try
            {
                // Visitors go through the express-view login and everyone else through the
                // named-user login; the returned AlfaUser is later bound to the app with the
                // setter that matches the login kind.
                AlfaUser alfaUser = loginInfo.IsVisitor ? uModelSource.LoginExpressViewUser(loginInfo) :
                    uModelSource.LoginNamedUser(loginInfo);
                // Expand mode is switched on for design tests and for users whose current profile
                // is expanded or has expand capabilities; it sets IsExpand on the model source's
                // own LoginInfo.
                if (loginInfo.IsDesignTest || alfaUser.CurrentProfile.IsExpand || alfaUser.CurrentProfile.HasExpandCapabilities())
                {
                    uModelSource.CreateExpandManager(DeveloperMode.WebApplication);
                    uModelSource.LoginInfo.IsExpand = true;
                }
                uModelSource.WebSessionID = sWebSessionID;

                // An unset or unrecognised runtime mode falls back to View instead of failing
                // the login.
                if (!Enum.TryParse(_runtimeOptions.Value?.ApplicationRuntimeMode?.ToString(), out AlfaWebAppMode mode))
                {
                    mode = AlfaWebAppMode.View;
                }

                var appInstance = new AlfaPresentationApp(uModelSource)
                {
                    AppClientType = AppClientType.Standard,
                    UrlSecurityMode = UrlSecurityMode.Pretty,
                    WebAppMode = mode,
                    DebugMode = _runtimeOptions.Value?.Debug ?? false
                };

                appInstance.CreateVisibleResponseBot();
                // Visitor is checked first, so a visitor login is set as an express-view user even
                // when IsExpand is also true.
                if (loginInfo.IsVisitor)
                {
                    appInstance.SetExpressViewUser(alfaUser);
                }
                else if (loginInfo.IsExpand)
                {
                    appInstance.SetExpandUser(alfaUser);
                }
                else
                {
                    appInstance.SetUser(alfaUser);
                }
                appInstance.CreateUserButtonPicture();

                // With a request-based connection, the session request used during login and setup
                // is ended before the state is returned.
                if (uModelSource.Alias.UseRequestBasedConnection)
                {
                    uModelSource.ExitSessionRequest();
                }
                
                IUserSessionState state = new DefaultUserSessionState(sWebSessionID, appInstance, uModelSource, loginInfo, _pathManager, _rootServiceProvider, _loggerFactory);
                // Each state gets its own CancellationTokenSource, and its token is given to the
                // model source, so cancelling the state's source also signals the model source.
                state.CancelTokenSource = new CancellationTokenSource();
                uModelSource.CancelToken = state.CancelTokenSource.Token;
                return state;
            }
            catch (Exception)
            {
                // On any failure during setup the partly built model source is cleared before the
                // exception is rethrown, and the caller gets no state.
                uModelSource.Clear();
                throw;
            }
        }

        public async Task<(Boolean bSucceed, String errorMessage)> CreateResetPasswordAsync(String sUserName)
        {
            Tr.Translate("The attempt to change the password has failed.");

            // A fresh session ID is generated for the reset's temporary model source, just as for
            // a normal session.
            String sWebSessionID = Base36Utility.CreateBase36Guid();
            SharedModelSource sharedModelSource = await _sharedModelSourceAccessor.GetSharedModelSourceAsync(false);
            AlfaModelSource sUserModelSource = sharedModelSource.ModelSource;
            AlfaWebModelSource modelSource = new AlfaWebModelSource(_sharedModelSourceAccessor, _loggerFactory);
            try
            {
                modelSource.AlfaProduct = AlfaProducts.WebApplication;
                // Compatibility checking is switched off for this password-reset session.
                modelSource.CheckDbCompatibility = false;

                // The alias is cloned, so the temporary source is given its own alias object
                // instead of the shared model source's instance.
                AlfaMSAlias alfaMSAlias = sUserModelSource.Alias.Clone();
                modelSource.Alias = alfaMSAlias;

                // The reset runs under a system-administrator login built for the cloned alias
                // rather than under the user whose password is reset.
                AlfaLoginInfo alfaLoginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(alfaMSAlias);
                modelSource.Start(alfaLoginInfo);
                modelSource.WebSessionID = sWebSessionID;

                if (!Enum.TryParse(_runtimeOptions.Value?.ApplicationRuntimeMode?.ToString(), out AlfaWebAppMode mode))
                {
                    mode = AlfaWebAppMode.View;
                }

                var appInstance = new AlfaPresentationApp(modelSource)
                {
                    AppClientType = AppClientType.Standard,
                    UrlSecurityMode = UrlSecurityMode.Pretty,
                    WebAppMode = mode,
                    DebugMode = _runtimeOptions.Value?.Debug ?? false
                };

                (Boolean bSucceed, String errorMessage) = appInstance.ResetPasswordUser(sUserName);
                // The reset's outcome is passed back unchanged; a failure comes back as false with
                // a message, while exceptions still propagate after the finally block.
                return (bSucceed, errorMessage);
            }
            finally
            {
                // Runs on success and on exceptions alike, so the temporary model source is
                // cleared once the reset attempt ends.
                modelSource.Clear();
            }
        }
    }
}
