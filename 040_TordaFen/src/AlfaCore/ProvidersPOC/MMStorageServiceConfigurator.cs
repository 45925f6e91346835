/*
 * Registers a scoped IReportStorage in the dependency injection container. The implementation is
 * picked from the ReportStorageTypes configuration value, and ReportStorage_Database, defined
 * alongside, is used in every other case.
 */
using AlfaCore.Providers;
using AlfaApplicationServerInterface.MMStorageServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace AlfaCore.ProvidersPOC
{
    public class MMStorageServiceConfigurator
    {
        public void Build(IServiceCollection services, IConfiguration configuration)
        {
            // A missing key yields null, and any value other than Resource, including null, falls
            // through to database storage. The registration is scoped, so each scope gets its own
            // instance.
            ReportStorageTypes? repoType = (ReportStorageTypes?)configuration.GetValue(typeof(ReportStorageTypes), "ReportStorageTypes");
            if (repoType == ReportStorageTypes.Resource)
            {
                services.AddScoped<IReportStorage, ReportStorage_ResourceFile>();
            }
            else
            {
                services.AddScoped<IReportStorage, ReportStorage_Database>();
            }
        }
    }

    public class ReportStorage_Database: IReportStorage
    {
        public void ReadAll()
        {
            
        }
    }
}
