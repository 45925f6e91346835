// Stand-in for ComponentSpace.Saml2's registration extensions (not served by NuGet): AddSaml registers
// the refusing service provider, the metadata export and the certificate loader; UseSaml hands SAML
// errors of later middleware to SamlMiddlewareOptions.Events.OnError.
using System;
using ComponentSpace.Saml2.Certificates;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Metadata.Export;
using ComponentSpace.Saml2.Middleware;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace ComponentSpace.Saml2
{
    public static class SamlExtensions
    {
        public static IServiceCollection AddSaml(this IServiceCollection services, IConfigurationSection samlSection)
        {
            services.TryAddScoped<ISamlServiceProvider, SamlServiceProvider>();
            services.TryAddTransient<IConfigurationToMetadata>(_ => new ConfigurationToMetadata(samlSection));
            services.TryAddTransient<ICertificateLoader, CertificateLoader>();
            return services;
        }

        public static IServiceCollection AddSamlMiddleware(this IServiceCollection services, Action<SamlMiddlewareOptions> configure)
        {
            services.Configure(configure);
            return services;
        }

        public static IApplicationBuilder UseSaml(this IApplicationBuilder app)
        {
            return app.Use(async (HttpContext context, Func<System.Threading.Tasks.Task> next) =>
            {
                try
                {
                    await next();
                }
                catch (SamlException exception)
                {
                    var options = context.RequestServices.GetService<IOptions<SamlMiddlewareOptions>>()?.Value;
                    if (options?.Events.OnError == null || !options.Events.OnError(context, exception))
                    {
                        throw;
                    }
                    if (!context.Response.HasStarted)
                    {
                        context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                    }
                }
            });
        }
    }
}
