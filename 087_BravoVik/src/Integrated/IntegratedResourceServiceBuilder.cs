/*
 * Registers the file provider, the logger factory, the shared model-source accessor and the
 * runtime path manager as singletons. It then hands the same collection and configuration to
 * ResourceServiceBuilder.Build. The order matters where later registrations resolve these
 * services.
 */
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using PrideRen.Infrastructure.ResourceService;
using MibeNor;
using MibeNor.Factories;
using BravoVik.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BravoVik.Integrated
{ 
    public class IntegratedResourceServiceBuilder : IResourceServiceBuilder
    {

        public void Build(IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton<IModelSourceFileProvider, StaticFileProvider>();

            // The concrete factory is registered once and the interface resolves to that same
            // instance, so both types share one logger factory rather than getting two singletons.
            services.AddSingleton<LogHelperLoggerFactoryImpl>();
            services.AddSingleton<IBriritorLoggerFactory>(svc => svc.GetRequiredService<LogHelperLoggerFactoryImpl>());

            services.AddSingleton<ISharedModelSourceAccessor, DefaultSharedModelSourceAccessor>();

            
            services.AddSingleton<IRuntimePathManager, DefaultRuntimePathManager>();

            ResourceServiceBuilder.Build(services, configuration);
        }
    }
}
