// Stand-in for StackExchange.Redis.Extensions.AspNetCore's AddStackExchangeRedisExtensions (not
// served by NuGet): only the members this product calls; the Redis clients are those of
// StackExchange.Redis.Extensions.Core.
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using StackExchange.Redis.Extensions.Core;
using StackExchange.Redis.Extensions.Core.Abstractions;
using StackExchange.Redis.Extensions.Core.Configuration;
using StackExchange.Redis.Extensions.Core.Implementations;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class RedisExtensionsServiceCollectionExtensions
    {
        /// <summary>
        /// Registers, as single instances, the serializer T, a client factory for the
        /// configuration, and its default client and database.
        /// </summary>
        public static IServiceCollection AddStackExchangeRedisExtensions<T>(this IServiceCollection services, RedisConfiguration redisConfiguration)
            where T : class, ISerializer
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }
            if (redisConfiguration == null)
            {
                throw new ArgumentNullException(nameof(redisConfiguration));
            }

            services.AddSingleton<ISerializer, T>();
            services.AddSingleton<IRedisClientFactory>(provider => new RedisClientFactory(
                new[] { redisConfiguration },
                provider.GetService<ILoggerFactory>() ?? NullLoggerFactory.Instance,
                provider.GetRequiredService<ISerializer>()));
            services.AddSingleton(provider => provider.GetRequiredService<IRedisClientFactory>().GetDefaultRedisClient());
            services.AddSingleton(provider => provider.GetRequiredService<IRedisClientFactory>().GetDefaultRedisDatabase());
            return services;
        }
    }
}
