/*
 * Registers the AlfaCore services from configuration, then adds singleton implementations of the
 * shared model source accessor and the alias provider, so each is created once and shared for the
 * container's lifetime.
 */
using AlfaCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.Infrastructure.ResourceService
{
    public class ResourceServiceBuilder
    {
        public static void Build(IServiceCollection services, IConfiguration configuration)
        {
            new AlfaCoreConfigurator().Build(services, configuration);
            
            services.AddSingleton<ISharedModelSourceAccessor, DefaultSharedModelSourceAccessor>();
            services.AddSingleton<IAlfaMSAliasProvider, FileStorageAlfaMSAliasProvider>();
        }
    }
}
