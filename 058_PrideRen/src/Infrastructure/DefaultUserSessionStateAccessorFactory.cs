/*
 * Creates session-state accessors. Dependencies shared by every session are injected once, and
 * each Create call combines them with a given session state and sessions cache into a new
 * DefaultUserSessionStateAccessor.
 */
using AlfaCore.Infrastructure;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Options;


namespace PrideRen.Infrastructure
{
    internal class DefaultUserSessionStateAccessorFactory : IUserSessionStateAccessorFactory
    {
        private readonly ISharedModelSourceAccessor _sharedModelSourceAccessor;
        private readonly IBriritorLoggerFactory _loggerFactory;
        private readonly IUserSessionStateFactory _userSessionStateFactory;
        private readonly IOptions<BriritorRuntimeOptions> _runtimeOptions;

        public DefaultUserSessionStateAccessorFactory(IBriritorLoggerFactory loggerFactory,
            ISharedModelSourceAccessor sharedModelSourceAccessor, IUserSessionStateFactory userSessionStateFactory,
            IOptions<BriritorRuntimeOptions> runtimeOptions)
        {
            _loggerFactory = loggerFactory;
            _sharedModelSourceAccessor = sharedModelSourceAccessor;
            _userSessionStateFactory = userSessionStateFactory;
            _runtimeOptions = runtimeOptions;
        }

        /// <summary>
        /// Returns a new accessor on each call; every accessor receives the same logger factory,
        /// shared model source accessor, session state factory and runtime options instances.
        /// </summary>
        public IUserSessionStateAccessor Create(IUserSessionState sessionState, ISessionsCache sessionCache)
        {
            return new DefaultUserSessionStateAccessor(_loggerFactory, sessionState, _sharedModelSourceAccessor, _userSessionStateFactory, sessionCache, _runtimeOptions);
        }
    }
}
