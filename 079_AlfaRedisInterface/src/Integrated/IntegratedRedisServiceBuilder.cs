/*
 * Binds the "Redis" configuration section, registers the StackExchange.Redis extensions with
 * Newtonsoft serialization, then wraps the resolved database in a storage object and an
 * IProviderMM provider. It also runs a one-time connection probe. Each object it creates is built
 * eagerly during Build and registered as a singleton instance.
 */
using AlfaCore;
using AlfaCore.Providers.Redis;
using AlfaRedisInterface.Configuration;
using AlfaRedisInterface.Health;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis.Extensions.Core.Abstractions;
using StackExchange.Redis.Extensions.Core.Configuration;
using StackExchange.Redis.Extensions.Newtonsoft;

namespace AlfaRedisInterface.Integrated
{
    public class IntegratedRedisServiceBuilder : IRedisServiceBuilder
    {
        private const string REDIS_NAME = "Briritor-WEB";

        public void Build(IServiceCollection services, IConfiguration configuration)
        {
            RedisConfiguration redisConfiguration = configuration.GetSection("Redis").Get<RedisConfiguration>();
            redisConfiguration.Name = REDIS_NAME;

            services.AddStackExchangeRedisExtensions<NewtonsoftSerializer>(redisConfiguration);
            // BuildServiceProvider resolves IRedisDatabase from the registrations made so far, so
            // the extensions call above must come first.
            AlfaRedisMMStorage alfaRedisMMStorage = new(services.BuildServiceProvider().GetService<IRedisDatabase>());

            services.AddSingleton(alfaRedisMMStorage);
            AlfaRedisProviderMM alfaRedisProviderMM = new(alfaRedisMMStorage);
            services.AddSingleton<IProviderMM>(alfaRedisProviderMM);

            // The probe connects synchronously inside Build, so registration waits on Redis.
            RedisStartupCheck redisStartupCheck = new RedisStartupCheck(redisConfiguration);
            services.AddSingleton(redisStartupCheck);
            services.AddSingleton(redisConfiguration);

        }
    }
}
