/*
 * Builds the web host without opening any model source: the alias is read while the services are
 * set up, and the API server is started only once the host is running. Services get the bound
 * settings, one shared API server, one executor per request scope, the health check and the token
 * services. StartupHealthCheck is the state shared between build time and the start callback.
 * ReadAlias writes to it on failure, and the start callback writes to it once the server's
 * initialization has finished.
 */
using AlfaCore;
using AlfaCore.Infrastructure;
using MibeNor.Model.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TalriVio.Code;
using TalriVio.Code.Authentication.Extensions;
using TalriVio.Code.Health;

namespace TalriVio
{
    /// <summary>
    /// The REST and SCIM web API host: the bearer tokens, the main model source of the alias
    /// named in BriritorPresentationSessionServiceConfig (alias in the alias file msfile), opened
    /// once after the start, and the health gate that holds the API until that start succeeded.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateApp(args).Run();
        }

        public static WebApplication CreateApp(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var services = builder.Services;

            services.Configure<BriritorPresentationSessionServiceOptions>(builder.Configuration.GetSection(BriritorPresentationSessionServiceOptions.DefaultConfigurationSectionName));
            services.Configure<BriritorRuntimeOptions>(builder.Configuration.GetSection(BriritorRuntimeOptions.DefaultConfigurationSectionName));
            services.AddSingleton<IRuntimePathManager, DefaultRuntimePathManager>();
            services.AddSingleton<IApplicationUniqueIDProvider, DefaultApplicationUniqueIDProvider>();

            // These settings are bound by hand because the alias has to be known before the
            // service provider exists.
            var sessionOptions = new BriritorPresentationSessionServiceOptions();
            builder.Configuration.GetSection(BriritorPresentationSessionServiceOptions.DefaultConfigurationSectionName).Bind(sessionOptions);
            var health = new StartupHealthCheck();
            // ReadAlias gives null and fills in the health state when the settings or the alias
            // file are wrong.
            AlfaMSAlias alias = ReadAlias(sessionOptions, health);
            // The instance is registered so that the health check and the start callback below
            // share the same object.
            services.AddSingleton(health);
            services.AddSingleton(sp => new AlfaApiServerImp(sp.GetRequiredService<ILogger<AlfaApiServerImp>>(), alias, sp.GetRequiredService<IRuntimePathManager>(), sp));
            // Scoped, so each request gets its own executor; ApiControllerBase calls Init on it in
            // its constructor.
            services.AddScoped(sp => new AlfaApiExecutor(alias, sp.GetRequiredService<AlfaApiServerImp>()));
            services.AddHealthChecks().AddCheck<StartupHealthCheck>("startup");
            services.AddHttpContextAccessor();
            services.AddControllers().AddApplicationPart(typeof(Program).Assembly).AddNewtonsoftJson();
            services.AddJwtTokenServices(builder.Configuration);

            var app = builder.Build();
            // Routing comes before authentication and authorization, and the health middleware
            // comes after them, so it runs before any controller.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseMiddleware<ApiExecuteHealthCheckMiddleware>();
            app.MapHealthChecks("/health");
            app.MapControllers();

            // With no alias, the server is never initialized, StartupCompleted stays false, and
            // the InvalidAlias error from ReadAlias remains.
            if (alias != null)
            {
                // Task.Run keeps the long initialization off the start callback, so the host
                // finishes starting and /health can answer meanwhile.
                app.Lifetime.ApplicationStarted.Register(() => Task.Run(async () =>
                {
                    var serverImp = app.Services.GetRequiredService<AlfaApiServerImp>();
                    await serverImp.InitBriritorApplicationAsync().ConfigureAwait(false);
                    if (serverImp.InitError == null)
                    {
                        health.StartupCompleted = true;
                    }
                    else
                    {
                        health.ErrorMessage = serverImp.InitError.Message;
                        // A licence exception gives IsLicenseValid false and NoValidLicense; any
                        // other init error gives InvalidAlias.
                        health.IsLicenseValid = !(serverImp.InitError is AlfaLicenseException);
                        health.healthCheckError = health.IsLicenseValid ? HealthCheckError.InvalidAlias : HealthCheckError.NoValidLicense;
                    }
                }));
            }
            return app;
        }

        /// <summary>
        /// The alias named in the settings, read from the alias file; when it is missing the health
        /// check says why (InvalidAlias) and the API answers 503 with that text.
        /// </summary>
        private static AlfaMSAlias ReadAlias(BriritorPresentationSessionServiceOptions options, StartupHealthCheck health)
        {
            try
            {
                // A setting that is empty or only whitespace is thrown here and ends up in the
                // catch below, like the other failures.
                if (string.IsNullOrWhiteSpace(options.msfile) || string.IsNullOrWhiteSpace(options.alias))
                    throw new Exception("The alias file (msfile) and the alias name (alias) of " + BriritorPresentationSessionServiceOptions.DefaultConfigurationSectionName + " are not set.");
                var aliasManager = new AlfaMSAliasManager();
                aliasManager.ReadXml(options.msfile);
                var alias = aliasManager.Aliases.FindByName(options.alias);
                if (alias == null)
                    throw new Exception("The alias " + options.alias + " is not in " + options.msfile + ".");
                return alias;
            }
            catch (Exception ex)
            {
                // Every failure here becomes InvalidAlias with the exception text, and returning
                // null means startup initialization is skipped.
                health.healthCheckError = HealthCheckError.InvalidAlias;
                health.ErrorMessage = ex.Message;
                return null;
            }
        }
    }
}
