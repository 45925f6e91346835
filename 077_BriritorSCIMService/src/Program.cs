/*
 * Builds and runs the web host. CreateApp registers two SQLite contexts, with Identity stored in
 * one of them. It also registers the synchronisation and mapping settings, read once from
 * configuration as singletons, and writable options for the user and group mappings. It then
 * creates both databases if they are missing and sets up routing, authentication and authorization
 * in that order. CreateApp returns the app without starting it; Main is what runs it.
 */
using Briritor.SCIM.Service.Code.Helpers;
using Briritor.SCIM.Service.Code.HostedServices.ScimSynchronisationService;
using Briritor.SCIM.Service.Data;
using Briritor.SCIM.Service.Data.Identity;
using Briritor.SCIM.Service.Models.SCIM;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SolnoLor.Code.SCIM;

namespace Briritor.SCIM.Service
{
    /// <summary>
    /// The SCIM service's management site: its administrators (Identity, with an authenticator),
    /// its data and its administrators in SQLite files (ConnectionStrings:ScimData, ScimIdentity) and the settings the management page
    /// shows and writes back to appsettings.json (BriritorSyncConfiguration, UserNameMigration,
    /// BriritorMappings, ScimMappingGroups).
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
            var configuration = builder.Configuration;

            // Without a connection string, SQLite uses a file named scim.db, found relative to the
            // working directory.
            string connectionString = configuration.GetConnectionString("ScimData") ?? "Data Source=scim.db";
            // Code that asks for ScimDataDbContext receives the SQLite implementation.
            services.AddDbContext<ScimDataDbContext, SqLiteScimDataDbContext>(options => options.UseSqlite(connectionString));
            string identityConnectionString = configuration.GetConnectionString("ScimIdentity") ?? "Data Source=scim-identity.db";
            services.AddDbContext<ScimIdentityDbContext>(options => options.UseSqlite(identityConnectionString));
            // The default token providers include the authenticator provider whose codes
            // AccountController verifies.
            services.AddIdentity<ScimIdentityUser, IdentityRole>().AddEntityFrameworkStores<ScimIdentityDbContext>().AddDefaultTokenProviders();

            // These settings are read once at startup. A missing section gives a default instance,
            // and later edits to appsettings.json do not reach these singletons.
            services.AddSingleton(configuration.GetSection(nameof(BriritorSyncConfiguration)).Get<BriritorSyncConfiguration>() ?? new BriritorSyncConfiguration());
            services.AddSingleton(configuration.GetSection(nameof(UserNameMigration)).Get<UserNameMigration>() ?? new UserNameMigration());
            services.AddSingleton(sp =>
            {
                // Defaults are set first and BriritorMappings is bound over them. Keys present in
                // the file override the defaults, and absent keys keep their default value.
                var mapping = new ScimMappingUser();
                mapping.ScimMappingInitDefault();
                configuration.GetSection("BriritorMappings").Bind(mapping.Mapping);
                return mapping;
            });
            services.AddSingleton(configuration.GetSection(nameof(ScimMappingGroups)).Get<ScimMappingGroups>() ?? new ScimMappingGroups());
            // the mappings the page saves start from the mapping above (defaults with BriritorMappings over them)
            services.AddOptions<Dictionary<string, PropertyConfig>>().Configure<ScimMappingUser>((options, mapping) =>
            {
                // This runs when the options are first built. It copies every key of the
                // singleton's mapping into the options dictionary.
                foreach (var pair in mapping.Mapping)
                    options[pair.Key] = pair.Value;
            });
            // Because this is bound to the configuration section, the options monitor rebuilds
            // ScimMappingGroups after the configuration reloads.
            services.Configure<ScimMappingGroups>(configuration.GetSection(nameof(ScimMappingGroups)));
            // A new wrapper is made for every resolve. WebApplicationBuilder's
            // ConfigurationManager implements IConfigurationRoot, so the cast holds. Both wrappers
            // rewrite appsettings.json, the file the configuration reads, so Reload picks up their
            // changes.
            services.AddTransient<IWritableOptions<Dictionary<string, PropertyConfig>>>(sp => new WritableOptions<Dictionary<string, PropertyConfig>>(
                sp.GetRequiredService<IHostEnvironment>(), sp.GetRequiredService<IOptionsMonitor<Dictionary<string, PropertyConfig>>>(), (IConfigurationRoot)configuration, "BriritorMappings", "appsettings.json"));
            services.AddTransient<IWritableOptions<ScimMappingGroups>>(sp => new WritableOptions<ScimMappingGroups>(
                sp.GetRequiredService<IHostEnvironment>(), sp.GetRequiredService<IOptionsMonitor<ScimMappingGroups>>(), (IConfigurationRoot)configuration, nameof(ScimMappingGroups), "appsettings.json"));

            services.AddHttpContextAccessor();
            // Controllers and views are looked up in this assembly even when another assembly
            // starts the host.
            services.AddControllersWithViews().AddApplicationPart(typeof(Program).Assembly);

            var app = builder.Build();
            using (var scope = app.Services.CreateScope())
            {
                // EnsureCreated builds the schema only when the database does not exist. An
                // existing database is left as it is.
                scope.ServiceProvider.GetRequiredService<ScimDataDbContext>().Database.EnsureCreated();
                scope.ServiceProvider.GetRequiredService<ScimIdentityDbContext>().Database.EnsureCreated();
            }

            app.UseRouting();
            // Authentication runs after routing and before authorization, so the [Authorize]
            // actions see the signed-in administrator.
            app.UseAuthentication();
            app.UseAuthorization();
            // With no path, the request goes to Management/Index.
            app.MapControllerRoute(name: "default", pattern: "{controller=Management}/{action=Index}/{id?}");
            return app;
        }
    }
}
