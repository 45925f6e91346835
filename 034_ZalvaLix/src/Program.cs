/*
 * Boots the web host. It layers JSON configuration files, registers services and response
 * compression, then builds the pipeline: HSTS, HTTPS redirection, security-header,
 * antiforgery-header and client-media middleware, URL rewriting, caching, compression, static
 * files, routing, rate limiting, error handling, authentication, optional SAML, a no-store cache
 * header and conventional controller routes. ConfigureCompression must run before Build because it
 * registers services. ConfigureStaticFiles works on the built app and hands its composite file
 * provider to the static-files accessor service. Startup failures are logged and rethrown, and
 * NLog is shut down on exit when it is enabled.
 */
using System;
using ComponentSpace.Saml2.Certificates;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Net.Http.Headers;
using NLog.Web;
using System.IO.Compression;
using NLog;
using MibeNor.Model.Configuration;
using ZalvaLix.Startup;
using Microsoft.Extensions.FileProviders;
using ZalvaLix.Support;
using Microsoft.AspNetCore.StaticFiles;
using MibeNor.ResourceProviders;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.Extensions.Options;
using ZalvaLix.Authentication;
using TalleRia.Authentication;
using Microsoft.AspNetCore.Http.Features.Authentication;

namespace ZalvaLix
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // NLog setup
            var logger = NLog.LogManager.Setup().LoadConfigurationFromAppSettings().GetCurrentClassLogger();
            logger.Info("Starting up the application");

            var builder = WebApplication.CreateBuilder(args);
            var isDevelopment = builder.Environment.IsDevelopment();
            // Starts as true so the finally block still shuts NLog down when startup fails before
            // the runtime options are read.
            bool useNLog = true;
            try
            {
                // Sources added later override keys from earlier ones, so the config folder files
                // win over the environment file. All of them are optional and reload when they
                // change on disk.
                builder.Configuration.AddJsonFile($"appsettings.{builder.Environment.EnvironmentName}.json", optional: true, reloadOnChange: true);
                builder.Configuration.AddJsonFile("config/alfasettings.json", optional: true, reloadOnChange: true);
                builder.Configuration.AddJsonFile("config/saml.json", optional: true, reloadOnChange: true);
                builder.Configuration.AddJsonFile("config/AzureAD.json", optional: true, reloadOnChange: true);
                builder.Configuration.AddJsonFile("config/OAuth.json", optional: true, reloadOnChange: true);

                builder.AddBriritor();
                ConfigureCompression(builder);

                var app = builder.Build();

                // HSTS is used only outside Development; in Development no
                // Strict-Transport-Security header is added.
                if (!isDevelopment)
                {
                    app.UseHsts();
                }

                app.UseHttpsRedirection();
                // These three run before rewriting and static files, so their response callbacks
                // and media info also apply to static file responses.
                app.UseMiddleware<AlfaContentSecurityPolicyMiddleware>();
                app.UseMiddleware<AlfaAntiForgeryMiddleware>();
                app.UseMiddleware<ClientMediaInfoMiddleware>();

                var webOptionsAccessor = app.Services.GetRequiredService<IOptions<BriritorWebOptions>>();
                var rtOptionsAccessor = app.Services.GetRequiredService<IOptions<BriritorRuntimeOptions>>();
                useNLog = rtOptionsAccessor.Value.UseNLog;

                // briritor in briritor mode rewrite  url 
                RewriteOptions rewriteOptions = new RewriteOptions().AddRewrite(rtOptionsAccessor.Value.BriritorRootMarker + @"/[^/]+/(.+)", "$1", skipRemainingRules: true);
                app.UseRewriter(rewriteOptions);

                app.UseResponseCaching();
                app.UseResponseCompression();

                // Static files are served before routing, rate limiting and authentication, so a
                // matching file request ends here with the long-lived cache header.
                ConfigureStaticFiles(app);

                // Create routing support
                app.UseRouting();
                app.UseRateLimiter();
                var alfaControllerName = StringControllerNameExtension.RoutingControllerName(AlfaControllerNames.BriritorController);
                // The handler catches exceptions only from middleware registered after it, and
                // re-executes the request at /<controller>/Error.
                app.UseExceptionHandler($"/{alfaControllerName}/Error");

                //adds authentication service
                app.UseAlfaAuthenticationMiddleware();
                app.UseAuthentication();
                app.UseAuthorization();

                // Set up SAML if required.
                var partnerName = builder.Configuration["PartnerName"];
                // SAML middleware is added only when a PartnerName setting is present and not
                // blank.
                if (!string.IsNullOrWhiteSpace(partnerName))
                {
                    app.UseSaml();
                }

                // defines file viewer route
                string fileviewerControllerName = StringControllerNameExtension.RoutingControllerName(AlfaControllerNames.DataServiceController);
                string fileviewerAction = AlfaControllerActionNames.ViewFile;
                // Joins the controller name, the ViewFile action and three required segments, so a
                // URL missing sessionId, fileToken or targetFileName does not match this route.
                string fileviewerRoute = string.Join('/',
                     fileviewerControllerName, fileviewerAction,
                    "{sessionId:required}",
                    "{fileToken:required}",
                    "{targetFileName:required}"
                );
                app.MapControllerRoute(
                   name: "fileviewer",
                   pattern: fileviewerRoute,
                   defaults: new { controller = fileviewerControllerName, action = fileviewerAction });

                // default registered controller
                string defaultControllerName = StringControllerNameExtension.RoutingControllerName(AlfaControllerNames.BriritorController);

                // Doubled braces emit literal braces, giving {controller=X}/{action=Index} with X
                // the default controller, so the site root maps to its Index action.
                string defaultControllerRoute = $"{{controller={defaultControllerName}}}/{{action=Index}}";
                app.MapControllerRoute(
                   name: "default",
                   pattern: defaultControllerRoute);

                // Runs after routing and authentication but before the endpoint, so each response
                // reaching this point gets no-store and no-cache. Static files have already
                // answered earlier with their own header.
                app.Use(async (context, next) =>
                {
                    var typedHeader = context.Response.GetTypedHeaders();
                    typedHeader.CacheControl = new CacheControlHeaderValue
                    {
                        MaxAge = TimeSpan.FromSeconds(0),
                        MustRevalidate = true,
                        NoStore = true,
                        NoCache = true
                    };
                    await next.Invoke(context);
                });

                var authenticationMode = builder.Configuration["BriritorRuntimeConfig:AuthenticationMode"];
                // When AuthenticationMode is missing, or anything other than Standard compared
                // ignoring case, attribute-routed controllers are mapped with anonymous access
                // allowed.
                if (string.IsNullOrWhiteSpace(authenticationMode) || !authenticationMode.Equals(AuthenticationModes.Standard.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    app.UseEndpoints(endpoints =>
                    {
                        endpoints.MapControllers().AllowAnonymous();
                    });
                }

                app.Run();
            }
        catch (Exception exception)
            {
                 // NLog: catch setup errors
                logger.Error(exception, "Stopped program because of exception");
                // Rethrown after logging so the process still fails.
                throw;
            }
            finally
            {
                // Ensure to flush and stop internal timers/threads before application-exit (Avoid segmentation fault on Linux)
                if (useNLog)
                {
                    LogManager.Shutdown();
                }
            }
        }

        /// <summary>
        /// When the client accepts both encodings at equal quality, the provider added first,
        /// Brotli, is chosen over gzip. SVG and PNG are added to the default compressible MIME
        /// types. Brotli is tuned for speed and gzip for size.
        /// </summary>
        private static void ConfigureCompression(WebApplicationBuilder builder)
        {
            builder.Services.AddResponseCompression(options =>
            {
                options.EnableForHttps = true;
                options.Providers.Add<BrotliCompressionProvider>();
                options.Providers.Add<GzipCompressionProvider>();
                options.MimeTypes = ResponseCompressionDefaults.MimeTypes.Concat(new[] { "image/svg+xml", "image/png" });
            });

            builder.Services.Configure<BrotliCompressionProviderOptions>(options =>
            {
                options.Level = CompressionLevel.Fastest;
            });

            builder.Services.Configure<GzipCompressionProviderOptions>(options =>
            {
                options.Level = CompressionLevel.SmallestSize;
            });
        }

        /// <summary>
        /// Builds one provider over the model source files and wwwroot, with model files taking
        /// precedence for the same path. It serves that provider with long-lived caching, exposes
        /// node_modules under /lib when present, and shares the composite provider through the
        /// accessor service.
        /// </summary>
        private static void ConfigureStaticFiles(WebApplication app)
        {
            var briritorModelFileProvider = app.Services.GetRequiredService<IBriritorModelSourceFileProvider>();
            var provider = new CompositeFileProvider(briritorModelFileProvider, app.Environment.WebRootFileProvider);

            // The default of 31557600 seconds is 365.25 days. It is a captured local, so a
            // configured CacheDurationInSeconds replaces it for this response and every later one.
            int duration = 31557600; // One year
            app.UseStaticFiles(new StaticFileOptions()
            {
                FileProvider = provider,
                OnPrepareResponse = (ctx) =>
                {
                    try
                    {
                        // Options are resolved on each response. Any failure is swallowed and the
                        // current duration is kept.
                        var optionsAccessor = app.Services.GetRequiredService<IOptions<BriritorPresentationSessionServiceOptions>>();
                        var serverOptions = optionsAccessor.Value;
                        if (serverOptions.CacheDurationInSeconds != null)
                        {
                            duration = serverOptions.CacheDurationInSeconds.Value;
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    // immutable tells browsers not to revalidate while max-age lasts.
                    ctx.Context.Response.Headers[HeaderNames.CacheControl] = $"public, max-age={duration}, immutable";
                }
            });

            // The page's client widgets, the npm packages of package.json (DevExtreme's prebuilt
            // client and jQuery) that the build restores into node_modules: /lib/<package>/...
            var clientPackages = Path.Combine(app.Environment.ContentRootPath, "node_modules");
            // Checked once at startup; if the folder is missing, /lib is not served.
            if (Directory.Exists(clientPackages))
            {
                app.UseStaticFiles(new StaticFileOptions()
                {
                    FileProvider = new PhysicalFileProvider(clientPackages),
                    RequestPath = "/lib"
                });
            }

            // The as cast yields null for any other accessor implementation, and in that case the
            // provider is not shared.
            var staticFileAccessor = app.Services.GetRequiredService<IStaticFilesFileProviderAccessor>() as WebStaticFilesProviderAccessor;
            staticFileAccessor?.SetValue(provider);
        }
    }
}
