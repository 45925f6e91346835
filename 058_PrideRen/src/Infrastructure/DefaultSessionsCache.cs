using System.Threading;
using System.Threading.Tasks;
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
	/// kept in an in-process memory cache instead of a shared distributed one. The states are kept
	/// as the live objects (a user session holds its model source and locks, which no JSON carries).
	/// </summary>
	public class DefaultSessionsCache : DistributedSessionsCache
	{
		public DefaultSessionsCache(IOptions<BriritorPresentationSessionServiceOptions> presentationSessionServiceOptions, IUserSessionStateFactory aSessionStateFactory, IUnauthorizedSessionStateFactory anUnauthorizedStateFactory, IUserSessionStateAccessorFactory userSessionStateAccessorFactory, IBriritorLoggerFactory loggerFactory, ISharedModelSourceAccessor sharedModelSource)
			: base(new InProcessObjectsCache(), presentationSessionServiceOptions, aSessionStateFactory, anUnauthorizedStateFactory, userSessionStateAccessorFactory, loggerFactory, sharedModelSource)
		{
		}
	}

	/// <summary>
	/// A distributed cache of one process that keeps the objects themselves: DistributedCacheExtensions
	/// stores and reads them as they are instead of as JSON.
	/// </summary>
	internal class InProcessObjectsCache : IDistributedCache
	{
		private readonly MemoryCache _cache = new MemoryCache(Options.Create(new MemoryCacheOptions()));

		public object GetObject(string key) => _cache.Get(key);

		public void SetObject(string key, object value, DistributedCacheEntryOptions options) =>
			_cache.Set(key, value, new MemoryCacheEntryOptions { AbsoluteExpiration = options.AbsoluteExpiration, AbsoluteExpirationRelativeToNow = options.AbsoluteExpirationRelativeToNow, SlidingExpiration = options.SlidingExpiration });

		public byte[] Get(string key) => GetObject(key) as byte[];

		public Task<byte[]> GetAsync(string key, CancellationToken token = default) => Task.FromResult(Get(key));

		public void Set(string key, byte[] value, DistributedCacheEntryOptions options) => SetObject(key, value, options);

		public Task SetAsync(string key, byte[] value, DistributedCacheEntryOptions options, CancellationToken token = default)
		{
			Set(key, value, options);
			return Task.CompletedTask;
		}

		public void Refresh(string key) => _cache.TryGetValue(key, out _);

		public Task RefreshAsync(string key, CancellationToken token = default)
		{
			Refresh(key);
			return Task.CompletedTask;
		}

		public void Remove(string key) => _cache.Remove(key);

		public Task RemoveAsync(string key, CancellationToken token = default)
		{
			Remove(key);
			return Task.CompletedTask;
		}
	}
}
