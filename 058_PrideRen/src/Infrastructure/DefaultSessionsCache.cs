using AlfaCore.Infrastructure;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace PrideRen.Infrastructure
{
	/// <summary>
	/// The default sessions cache of a single server: the same logic as DistributedSessionsCache,
	/// kept in an in-process memory cache instead of a shared distributed one.
	/// </summary>
	public class DefaultSessionsCache : DistributedSessionsCache
	{
		public DefaultSessionsCache(IOptions<BriritorPresentationSessionServiceOptions> presentationSessionServiceOptions, IUserSessionStateFactory aSessionStateFactory, IUnauthorizedSessionStateFactory anUnauthorizedStateFactory, IUserSessionStateAccessorFactory userSessionStateAccessorFactory, IBriritorLoggerFactory loggerFactory, ISharedModelSourceAccessor sharedModelSource)
			: base(new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions())), presentationSessionServiceOptions, aSessionStateFactory, anUnauthorizedStateFactory, userSessionStateAccessorFactory, loggerFactory, sharedModelSource)
		{
		}
	}
}
