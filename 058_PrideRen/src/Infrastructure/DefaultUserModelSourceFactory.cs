/*
 * Builds a separate per-user model source that reuses the shared source's alias and starts it
 * under a system administrator login. CreateUserModelSourceAsync fetches the shared model source
 * and creates a new AlfaWebModelSource tied to the shared accessor with its own cache flag set. It
 * then gives the new source a cloned alias and starts it, clearing it if the start fails.
 */
using System.Threading.Tasks;
using QuanoLix;
using QuanoLix.Logging;
using AlfaCore;
using AlfaCore.Infrastructure;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;


namespace PrideRen.Infrastructure
{
    internal class DefaultUserModelSourceFactory : IUserModelSourceFactory
    {
        private readonly ISharedModelSourceAccessor _sharedModelSourceAccessor;
        private readonly ILogger _logger;
        private readonly IBriritorLoggerFactory _loggerFactory;
        private readonly IOptions<BriritorRuntimeOptions> _runtimeOptions;

        public DefaultUserModelSourceFactory(
            IBriritorLoggerFactory loggerFactory,
            ISharedModelSourceAccessor sharedModelSourceAccessor,
            IOptions<BriritorRuntimeOptions> runtimeOptions)
        {
            _sharedModelSourceAccessor = sharedModelSourceAccessor;
            _loggerFactory = loggerFactory;
            _logger = _loggerFactory.CreateLogger<DefaultUserModelSourceFactory>(LogSubjects.Session);
            _runtimeOptions = runtimeOptions;
        }

        public async Task<AlfaWebModelSource> CreateUserModelSourceAsync()
        {
            var sharedMs = (await _sharedModelSourceAccessor.GetSharedModelSourceAsync(false)).ModelSource;
            sharedMs.Alias.Clone();

            var useSeparateCacheForUserMdsrc = true;
            var userMs = new AlfaWebModelSource(_sharedModelSourceAccessor, _loggerFactory, useSeparateCacheForUserMdsrc)
            {
                AlfaProduct = AlfaProducts.WebApplication,
                CheckDbCompatibility = false
            };

            // The user source gets the value returned by Clone() rather than the shared source's
            // Alias object itself, and the same clone also feeds the login info below.
            var cloneAlias = sharedMs.Alias.Clone();
            userMs.Alias = cloneAlias;

            var sso_info = AlfaLoginInfo.CreateSysAdminLoginInfo(cloneAlias);

            // If Start throws, the half-started source is cleared and the original exception is
            // rethrown, so callers get either a started source or the error.
            try
            {
                userMs.Start(sso_info, false, false, false);
                
                return userMs;
            }
            catch
            {
                userMs.Clear();
                throw;
            }
        }
    }   
}
