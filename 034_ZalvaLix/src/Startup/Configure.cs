using System.Net;
using ZalvaLix.Support;
using TalleRia;
using TalleRia.Factories;
using TalleRia.Models;
using TalleRia.Models.ClientContentModels;
using TalleRia.PresentationResponseConverters;
using TalleRia.Startup;
using TalleRia.Support;
using MibeNor;
using MibeNor.Exceptions;
using MibeNor.Model.Configuration;
using MibeNor.ResourceProviders;
using MibeNor.ServiceProviders;
using PrideRen.RazorEngine;
using ComponentSpace.Saml2;
using ComponentSpace.Saml2.Certificates;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Middleware;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.DependencyCollector;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.SnapshotCollector;
using Microsoft.ApplicationInsights.WindowsServer;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging.ApplicationInsights;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog.Web;
using Okta.AspNet.Abstractions;
using Okta.AspNetCore;
using Microsoft.ApplicationInsights.AspNetCore;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.HttpsPolicy;

namespace ZalvaLix.Startup
{
    static class Configure
    {
        private static TelemetryClient _telemetryClient;

        internal static WebApplicationBuilder AddBriritor(this WebApplicationBuilder builder)
        {
            IServiceCollection services = builder.Services;
            var configurationManager = builder.Configuration;
            

            // Read eagerly because the session manager builder and the CDN choice must be known
            // now. A missing section falls back to DefaultOptions. The PostConfigure below does
            // not touch this local copy, only instances resolved through IOptions.
            var options = builder.Configuration.GetSection("BriritorWebConfig").Get<BriritorWebOptions>() ?? BriritorWebOptions.DefaultOptions;

            services.Configure<BriritorWebOptions>(builder.Configuration.GetSection("BriritorWebConfig"))
                .PostConfigure<BriritorWebOptions>(options =>
            {
                if (string.IsNullOrEmpty(options.start_view))
                {
                    options.start_view = BriritorWebOptions.DefaultOptions.start_view;
                }
            });

            // The section comes back even when it has no connection string; the logging callback
            // below checks the connection string again before using it.
            var appInsightsValues  = ConfigureAppInsights(builder, services);
            // Throws InvalidOperationException at startup if the builder type is not configured,
            // cannot be loaded, or does not implement the interface.
            var mgrBuilder = GetPresentationSessionManagerBuilder(options);

            // The callback is handed to the builder's Build, which decides when it runs; logging
            // providers are set up inside it.
            mgrBuilder.Build(services, configurationManager, () =>
            {
                // Configure logging after Builder's Start.
                if (appInsightsValues != null)
                {
                    var connectionString = appInsightsValues.GetValue<string>("ConnectionString");
                    if (!string.IsNullOrEmpty(connectionString)
                        || !string.IsNullOrWhiteSpace(connectionString))
                    {

                        // Application Insights logging is added only when a connection string is
                        // present. It includes scopes, sends logged exceptions as exception
                        // telemetry and flushes on dispose.
                        builder.Host.ConfigureLogging((context, logging) =>
                        {
                            logging.AddApplicationInsights(config =>
                                {
                                    config.ConnectionString = connectionString;
                                },
                                options =>
                                {
                                    options.IncludeScopes = true;
                                    options.TrackExceptionsAsExceptionTelemetry = true;
                                    options.FlushOnDispose = true;
                                });
                        });
                    }
                    else
                    {
                        // Without a connection string all default providers are removed, so NLog
                        // below becomes the only logging sink.
                        builder.Logging.ClearProviders();
                    }
                }
                else
                {
                    builder.Logging.ClearProviders();
                }

                // Debug is the floor for every provider; any further filtering is left to NLog
                // configuration.
                builder.Logging.SetMinimumLevel(LogLevel.Debug);
               
                builder.Host.UseNLog();
            });

             // Add services to the container.
             services.AddControllersWithViews().AddNewtonsoftJson(options =>
             {
                 options.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                 options.SerializerSettings.ContractResolver = new DefaultContractResolver
                     {
                         NamingStrategy = new CamelCaseNamingStrategy {OverrideSpecifiedNames = false}
                     };

             }).AddXmlSerializerFormatters();
             services.AddHttpContextAccessor();
             
             // TryAdd keeps any IActionContextAccessor registered earlier instead of adding a
             // second one.
             services.TryAddSingleton<IActionContextAccessor, ActionContextAccessor>();
             services.AddTransient<IAbsoluteUrlHelper, WebAbsoluteUrlHelper>();
             services.AddTransient<ContentResponseConverter>();
             services.AddSingleton<ControlViewNameFactory>();
             services.AddSingleton<ClientServerExchangeCommonModel>();

             services.AddSingleton<EditSearchFilterParser>();
             services.AddSingleton<BrowserRequestEventFactory>();



            // Each AddMvc call appends to the same MvcOptions, so both antiforgery filters end up
            // registered globally.
            services.AddMvc(options =>
            {
                options.Filters.Add(typeof(ResultFilterAntiforgeryValidationFailed));
            });

             services.AddMvc(options =>
             {
                 options.Filters.Add(typeof(ActionFilterAntiforgeryValidation));
             });

             // Only the literal "true", in any casing, disables the secure policy. A missing key
             // or any other value keeps Secure cookies.
             bool disableCookieSecurityPolicy =
                       builder.Configuration["DisableCookieSecurePolicy"] != null
                    && string.Equals(builder.Configuration["DisableCookieSecurePolicy"], bool.TrueString
                    , StringComparison.OrdinalIgnoreCase);

             var cookieSecurityPolicy = disableCookieSecurityPolicy ? Microsoft.AspNetCore.Http.CookieSecurePolicy.None
                                      : Microsoft.AspNetCore.Http.CookieSecurePolicy.Always;

             services.AddAntiforgery(options =>
             {
                 options.Cookie.Expiration = TimeSpan.FromDays(1); // Expire in 1 day.
                 options.Cookie.Name = ".AspNetCore.Antiforgery.XCSRF";
                 options.Cookie.SecurePolicy = cookieSecurityPolicy;
                 
                 
                 // Browsers reject SameSite=None cookies that are not Secure. None is therefore
                 // only paired with the Always secure policy, and Strict is used when Secure is
                 // off.
                 options.Cookie.SameSite = disableCookieSecurityPolicy ? SameSiteMode.Strict : SameSiteMode.None;
                 // The antiforgery system would otherwise emit X-Frame-Options: SAMEORIGIN on
                 // responses that generate tokens; this stops it.
                 options.SuppressXFrameOptionsHeader = true;
             });

             // This needs the eagerly read options, since the registrations differ on
             // cdnDomainUrl.
             ConfigureCdn(services, options);
             ConfigureConverters(services);

             // Establish the rate limitter
             ConfigureRateLimiter(services, configurationManager, builder);

             //Register Authentication stuff 
             RegisterAuthenticationServices(services, configurationManager, builder);

            // Register SAML Stuff
            RegisterSAMLServices(services, configurationManager, builder);

            services.AddTransient<ExceptionVisualizationHelper>();

            // Register additional static file providers for embedded javascript and css files.
            services.AddSingleton<IStaticFilesFileProviderAccessor>(
                new WebStaticFilesProviderAccessor());

            ConfigureRazorTemplatingCore(services);


            ConfigureHSTS(services);



            return builder;
        }

        private static IConfigurationSection ConfigureAppInsights(WebApplicationBuilder builder, IServiceCollection services)
        {
            var section = builder.Configuration
                .GetSection("AppInsights");
            var connectionString = section.GetValue<string>("ConnectionString");
            var collectSqlCommands = section.GetValue<bool>("CollectSqlCommands");
            var collectSnapshots = section.GetValue<bool>("CollectSnapshots");
            var isDeveloperMode = section.GetValue<bool>("DeveloperMode");

            if (!string.IsNullOrEmpty(connectionString)
                || !string.IsNullOrWhiteSpace(connectionString))
            {

                #region AppInsights setup
                services.AddApplicationInsightsTelemetry(options =>
                {
                    options.ConnectionString = connectionString;
                    options.EnableAdaptiveSampling = true;
                    options.EnableQuickPulseMetricStream = true; //Used to generate live metrics
                    options.DeveloperMode = isDeveloperMode;
                    
                    #region modules
                    // Default module class ApplicationInsightsServiceOptions where you can override any of the default options.
                    // We are turning on or off a few as to lessen our cost.
                    options.EnableAppServicesHeartbeatTelemetryModule = false; // Don't care about heart of appservices health.
                    options.EnableDebugLogger = true; // Show AI debug messages in console log.
                    options.EnableAppServicesHeartbeatTelemetryModule = false; // Collects data about the availability of the app on an App Service instance for a period of time.
                    options.EnableAzureInstanceMetadataTelemetryModule = true; // Collect information about metadata about the Azure Instance.
                    options.EnableDependencyTrackingTelemetryModule = true; // Adds right dependencies between application components: web services, databases, or third-party APIs
                    options.EnableHeartbeat = false; // Don't care a lot about heart beats.
                    options.EnablePerformanceCounterCollectionModule = true;
                    options.EnableRequestTrackingTelemetryModule = true; // Tracks the incoming request
                    options.EnableDiagnosticsTelemetryModule = true;
                    options.EnableEventCounterCollectionModule = true;
                    #endregion
                    
                });
                services.AddServiceProfiler();
                #endregion

                #region Modules Configuration

                // Default module class https://docs.microsoft.com/en-us/dotnet/api/microsoft.applicationinsights.aspnetcore.extensions.applicationinsightsserviceoptions?view=azure-dotnet-preview to see what commands are supported.
                services.ConfigureTelemetryModule<DependencyTrackingTelemetryModule>((module, o) =>
                    {
                        // SQL command text is only captured when AppInsights:CollectSqlCommands is
                        // true; a missing key reads as false.
                        module.EnableSqlCommandTextInstrumentation = collectSqlCommands; // Collect dependencies from SqlClient. Dependencies are collecte via a DiagnosticSource. As such only one of the telemetry initializers will be active.https://docs.microsoft.com/en-us/azure/azure-monitor/app/asp-net-core#set-up-dependency-tracking-for-sql-postgresql-mysql-and-other-db-calls
                        module.EnableRequestIdHeaderInjectionInW3CMode = true; // Correlation behaviors off by default in ASP.NET Core. This behavior is controlled by DependencyTrackingTelemetryModule.EnableW3CHeadersInjection and enabled via module configuration in ConfigureServices. https://docs.microsoft.com/en-us/azure/azure-monitor/app/asp-net-core#telemetry-correlation-for-azure-sqlnpmsqlite-and-other-db-calls
                    }
                );
                services.ConfigureTelemetryModule<RequestTrackingTelemetryModule>((module, o) =>
                {
                    module.CollectionOptions.TrackExceptions = true;
                });
                services.ConfigureTelemetryModule<UnobservedExceptionTelemetryModule>((module, o) =>
                {
                });
                #endregion

                services.Configure<AppInsightsSettings>(section);
                // The snapshot collector binds its own settings from the
                // SnapshotCollectorConfiguration section, not from AppInsights.
                if (collectSnapshots)
                {
                    // Snapshot help - https://docs.microsoft.com/en-us/azure/azure-monitor/app/snapshot-debugger?tabs=net

                    services.AddSnapshotCollector
                    (configuration => builder.Configuration.Bind("SnapshotCollectorConfiguration", configuration));
                }

                // This separate client is built outside dependency injection, so the settings
                // applied through AddApplicationInsightsTelemetry above do not reach it.
                var configuration = new TelemetryConfiguration();
                configuration.ConnectionString = connectionString;

                _telemetryClient = new TelemetryClient(configuration);
                // FirstChanceException fires for every thrown exception, including ones later
                // caught, and each one sends an exception plus a warning trace. An exception
                // thrown inside this handler would raise the event again.
                AppDomain.CurrentDomain.FirstChanceException += (sender, e) =>
                {
                    _telemetryClient.TrackException(e.Exception);
                    _telemetryClient.TrackTrace(e.Exception.Message, SeverityLevel.Warning);
                };
                
            }

            return section;
        }
        private static IPresentationSessionManagerBuilder GetPresentationSessionManagerBuilder(BriritorWebOptions briritorWebOptions)
        {
            var managerBuilderClassName = briritorWebOptions?.presentationSessionManagerBuilder;
            if (string.IsNullOrEmpty(managerBuilderClassName))
            {
                throw new InvalidOperationException("Presentation Manager Builder implementation is not defined in Briritor Web configuration.");
            }

            // Type.GetType needs an assembly-qualified name unless the type lives in the calling
            // assembly or the core library; otherwise it returns null.
            var type = Type.GetType(managerBuilderClassName);
            if (type == null)
            {
                throw new InvalidOperationException("Could not load Presentation Manager Builder implementation from " + managerBuilderClassName + ".");
            }

            // Activator needs a public parameterless constructor. A type that loads but does not
            // implement IPresentationSessionManagerBuilder ends up here.
            if (!(Activator.CreateInstance(type) is IPresentationSessionManagerBuilder builder))
            {
                throw new InvalidOperationException($"Could not instantiate Presentation Manager Builder implementation {type}.");

            }

            return builder;
        }

        /// <summary>
        /// This sets up the appropriate resource URL provider for resources. The default, is that resources will be provided from the same host as the main application.
        /// But the use of a CDN to provide resources means that the URL provider will include CDN Urls and return MVC controller actions that are used to serve the contents
        /// of the request in order to provide a cross origin request.
        /// </summary>
        /// <param name="services"></param>
        /// <param name="briritorWebOptions"></param>
        private static void ConfigureCdn(IServiceCollection services, BriritorWebOptions briritorWebOptions)
        {
            // Built from the current ActionContext, which is null outside an MVC action, so
            // resolve IUrlHelper only while an action runs.
            services.AddScoped<IUrlHelper>(sp =>
                sp.GetRequiredService<IUrlHelperFactory>()
                    .GetUrlHelper(sp.GetRequiredService<IActionContextAccessor>()
                        .ActionContext));

            if (string.IsNullOrEmpty(briritorWebOptions.cdnDomainUrl))
            {
                // We should serve icons and other static images from the same host using naked URLs
                services.AddScoped<IIconSourceUrlProvider, SameHostIconSourceUrlProvider>();
            }
            else
            {
                // We should serve icons and other static images from the CDN host used for resources
                services.AddScoped<IIconSourceUrlProvider, CdnResourceUrlProvider>();
                // This is a separate scoped registration, so within one scope
                // IIconSourceUrlProvider and ICdnResourceUrlProvider resolve to two different
                // CdnResourceUrlProvider instances. ICdnResourceUrlProvider exists only when a CDN
                // domain is set.
                services.AddScoped<ICdnResourceUrlProvider, CdnResourceUrlProvider>();
            }

            services.AddScoped<IDomainManagingHelper, DomainManagingHelper>();
        }

        /// <summary>
        /// Converters are used to create a set of domain models that can be returned to the client js. They're bits of code that take a incoming set of data
        /// from the presentation layer and format it appropriately to be returned to the client. 
        /// </summary>
        /// <param name="services"></param>
        private static void ConfigureConverters(IServiceCollection services)
        {
            services.AddSingleton<IControllersAndActionsNamesProvider, ZalvaLixControllersAndActionsNamesProvider>();
            // TryAdd leaves any ICertificateLoader registered earlier in place.
            services.TryAddTransient<ICertificateLoader, CustomSAMLCertificateLoader>();
            TalleRia.Startup.Configure.ConfigureViews(services);
        }

        /// <summary>
        /// Registers SAML Service and also setups the SAML Middleware
        /// </summary>
        /// <param name="services"></param>
        /// <param name="configRoot"></param>
        /// <param name="builder"></param>
        private static void RegisterSAMLServices(IServiceCollection services, IConfiguration configRoot, WebApplicationBuilder builder)
        {
            var samlSettings = configRoot.GetSection("SAML");
            // SAML configuration is always registered; only the middleware depends on PartnerName.
            services.AddSaml(samlSettings);

            string partnerName = builder.Configuration["PartnerName"];
            if (string.IsNullOrWhiteSpace(partnerName))
            {
                // Without PartnerName no SAML middleware options are registered.
                return;
            }

            services.AddSamlMiddleware(option =>
            {
                // Every request maps to the same single partner.
                option.PartnerName = (context) => partnerName;
                // When Invoked processes any unhandled exceptions.
                option.Events.OnError = (httpContext, exception) =>
                {
                    var serviceProvider = httpContext.RequestServices;

                    // Ensure exceptions are reported correctly so that they appear in performance telemetry, e.g. Number of Failed Requests.
                    var handler = serviceProvider.GetRequiredService<ExceptionVisualizationHelper>();

                    if (exception is SamlException)
                    {
                        // ComponentSpace SamlException is wrapped in AlfaSamlException. Any other
                        // exception is reported as thrown.
                        handler.ReportException(httpContext, new AlfaSamlException(exception.Message, exception));
                    }
                    else
                    {
                        handler.ReportException(httpContext, exception);
                    }
                    // Returning true marks the error as handled by this handler.
                    return true;
                };


            });
        }


        /// <summary>
        /// This method is used to register individual Authentication mechanisms ie. Windows, OKTA, SAML etc.
        /// </summary>
        /// <param name="services"></param>
        /// <param name="configRoot"></param>
        /// <param name="builder"></param>
        private static void RegisterAuthenticationServices(IServiceCollection services, IConfiguration configRoot, WebApplicationBuilder builder)
        {
            string authenticationMode = builder.Configuration["BriritorRuntimeConfig:AuthenticationMode"];
            
            // A blank mode registers no authentication scheme at all.
            if (string.IsNullOrWhiteSpace(authenticationMode))
            {
                return;
            }
            
            // The mode is compared case-insensitively with the enum names. A value matching
            // neither WINDOWS nor OAUTH registers nothing.
            if (authenticationMode.Equals(AuthenticationModes.Windows.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                services.AddAuthentication(option =>
                {
                    option.DefaultAuthenticateScheme = NegotiateDefaults.AuthenticationScheme;
                }).AddNegotiate();

                services.AddAuthorization(options =>
                {
                    // By default, all incoming requests will be authorized according to the default policy.
                    // Sets the default policy that is used to authorize all requests that are not otherwise authorized.
                    options.FallbackPolicy = options.DefaultPolicy;
                });
                return; // Pull out of method bc of processing.
            }

            if (authenticationMode.Equals(AuthenticationModes.OAuthSSO.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                RegisterOAUTHServices(services, configRoot, builder);
                return;
            }
        }

        /// <summary>
        /// Registers all OAUTH required Service components to include the OKTA web framework.
        /// </summary>
        /// <param name="services"></param>
        /// <param name="configRoot"></param>
        /// <param name="builder"></param>
        private static void RegisterOAUTHServices(IServiceCollection services, IConfiguration configRoot, WebApplicationBuilder builder)
        {
            var tokenIssuer = builder.Configuration["Token:TokenIssuer"];
            var domain = builder.Configuration["Token:OAuth:Domain"];
            if (string.IsNullOrWhiteSpace(tokenIssuer))
            {
                // OAuth is only wired up when Token:TokenIssuer is set.
                return;
            }

            //https://developer.okta.com/blog/2020/10/30/authenticate-aspnet-core-mvc
            builder.Services.AddAuthentication(options =>
                {
                    options.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;
                    // Unauthenticated requests are challenged through the OpenIdConnect scheme
                    // that AddOktaMvc registers, and the result is kept in the cookie scheme.
                    options.DefaultChallengeScheme = "OpenIdConnect";
                })
                .AddCookie()
                .AddOktaMvc(new OktaMvcOptions
                {
                    OktaDomain = builder.Configuration.GetValue<string>("Token:OAuth:Domain"),
                    AuthorizationServerId = builder.Configuration.GetValue<string>("Token:OAuth:AuthorizationServerId"),
                    ClientId = builder.Configuration.GetValue<string>("Token:OAuth:ClientId"),
                    ClientSecret = builder.Configuration.GetValue<string>("Token:OAuth:ClientSecret"),
                    Scope = new List<string> { "openid", "profile", "email" }
                });
        }

        private static void ConfigureRateLimiter(IServiceCollection services, IConfiguration configRoot, WebApplicationBuilder builder)
        {
            var rlOptions = new BriritorRateLimitOptions();
            builder.Configuration.GetSection("BriritorRateLimitConfig").Bind(rlOptions);

            // If rate limiting is disabled drop into Default behavior.
            if (!rlOptions.EnableRateLimiting || string.IsNullOrEmpty(rlOptions.Policy.Trim()))
            {
                builder.Services.AddRateLimiter(e =>
                    {
                        e.RejectionStatusCode = 429; //the default is actually 503
                        // Every request maps to the single partition "anon", so all clients share
                        // one budget in every policy below.
                        e.GlobalLimiter = System.Threading.RateLimiting.PartitionedRateLimiter.Create<HttpContext, string>(httpContext =>
                            System.Threading.RateLimiting.RateLimitPartition.GetNoLimiter("anon"));
                    });

                return;
            }

            // The match is exact and case-sensitive on the untrimmed value. An unknown name falls
            // to default, which calls AddRateLimiter not at all.
            switch (rlOptions.Policy)
            {
                case "SlidingWindow":
                    builder.Services.AddRateLimiter(e =>
                    {
                        e.RejectionStatusCode = 429;
                        e.GlobalLimiter = System.Threading.RateLimiting.PartitionedRateLimiter.Create<HttpContext, string>(httpContext =>
                            System.Threading.RateLimiting.RateLimitPartition.GetSlidingWindowLimiter("anon",
                        _ => new System.Threading.RateLimiting.SlidingWindowRateLimiterOptions
                                {
                                    PermitLimit = rlOptions.SlidingWindowOptions.PermitLimit,
                                    Window = TimeSpan.FromSeconds(rlOptions.SlidingWindowOptions.Window),
                                    SegmentsPerWindow = rlOptions.SlidingWindowOptions.SegmentsPerWindow,
                                    QueueLimit = rlOptions.SlidingWindowOptions.QueueLimit,
                                    QueueProcessingOrder = System.Threading.RateLimiting.QueueProcessingOrder.OldestFirst
                                }));
                    
                        /*
                          Note they may have a race condition that occurs when two requests try to get the balance exactly at the midpoint between segments. 
                          You should proceed with caution when considering using SlidingWindowRateLimiter and set SegmentsPerWindow to a reasonable value. 
                          Having more segments leads to the increasing size of SlidingWindowRateLimiterOptions. 
                         */
                    });

                    break;
                case "Concurrency":
                    builder.Services.AddRateLimiter(e =>
                    {
                        e.RejectionStatusCode = 429;
                        e.GlobalLimiter = System.Threading.RateLimiting.PartitionedRateLimiter.Create<HttpContext, string>(httpContext =>
                            System.Threading.RateLimiting.RateLimitPartition.GetConcurrencyLimiter("anon",
                                _ => new System.Threading.RateLimiting.ConcurrencyLimiterOptions
                                {
                                    PermitLimit = rlOptions.ConcurrencyOptions.PermitLimit,
                                    QueueLimit = rlOptions.ConcurrencyOptions.QueueLimit,
                                    QueueProcessingOrder = System.Threading.RateLimiting.QueueProcessingOrder.OldestFirst
                                }));
                    });

                    break;
                case "TokenBucket":
                    builder.Services.AddRateLimiter(e =>
                    {
                        e.RejectionStatusCode = 429;
                        e.GlobalLimiter = System.Threading.RateLimiting.PartitionedRateLimiter.Create<HttpContext, string>(httpContext =>
                            System.Threading.RateLimiting.RateLimitPartition.GetTokenBucketLimiter("anon",
                                _ => new System.Threading.RateLimiting.TokenBucketRateLimiterOptions
                                {
                                    TokenLimit = rlOptions.TokenBucketOptions.TokenLimit,
                                    QueueLimit = rlOptions.TokenBucketOptions.QueueLimit,
                                    QueueProcessingOrder = System.Threading.RateLimiting.QueueProcessingOrder.OldestFirst,
                                    ReplenishmentPeriod = TimeSpan.FromSeconds(rlOptions.TokenBucketOptions.ReplenishmentPeriod),
                                    TokensPerPeriod = rlOptions.TokenBucketOptions.TokensPerPeriod,
                                    AutoReplenishment = true
                                }));
                    });

                    break;
                default:
                    // no acceptable Rate limiting policy type, so no rate limiting will be performed.
                    break;
            }
        }

        // This prepares Razor Templating to load correctly from a Assembly reference.
        private static void ConfigureRazorTemplatingCore(IServiceCollection services)
        {
            // The Razor templating services must be registered for the engine below to render.
            services.AddRazorTemplating();
            services.AddTransient<IAlfaInternalRazorEngine, AlfaInternalRazorEngine>();
        }


        private static void ConfigureHSTS(IServiceCollection services)
        {
            services.AddHsts(Options =>
            {
                // IncludeSubDomains extends the header to every subdomain. The 365-day max-age
                // means browsers keep insisting on HTTPS for a year after their last visit.
                Options.IncludeSubDomains = true;
                Options.MaxAge = TimeSpan.FromDays(365);
            });
        }



    }
}
