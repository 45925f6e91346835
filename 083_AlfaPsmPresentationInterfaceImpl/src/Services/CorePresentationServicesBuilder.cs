/*
 * Registers the presentation options and shared services used by both session manager setups.
 * Session service settings come from the "BriritorPresentationSessionServiceConfig" section, with
 * defaults filled in afterwards. The event and parameter names are fixed in code. The media unit,
 * upload storage, model source and content type providers are added as singletons.
 */
using MibeNor.Configuration;
using MibeNor.Model.Common;
using MibeNor.Model.Configuration;
using MibeNor.ResourceProviders;
using AlfaPsmPresentationInterfaceImpl.Helpers;
using AlfaPsmPresentationInterfaceImpl.Services.Builder.Presentation;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace AlfaPsmPresentationInterfaceImpl.Services
{
    public static class CorePresentationServicesBuilder
    {
        public static void BuildPresentationServices(IServiceCollection services, IConfiguration configuration)
        {
            // PostConfigure runs after every Configure call for this options type, so these
            // defaults apply only where configuration left a value empty or null.
            services.Configure<BriritorPresentationSessionServiceOptions>(configuration.GetSection("BriritorPresentationSessionServiceConfig")).PostConfigure<BriritorPresentationSessionServiceOptions>(options =>
            {
                if (string.IsNullOrEmpty(options.runtimeFilesVirtualRoot))
                    options.runtimeFilesVirtualRoot = "Runtime";

                if (string.IsNullOrEmpty(options.runtimeFolderPhysicalPath))
                    options.runtimeFolderPhysicalPath = BriritorPresentationSessionServiceOptions.GetDefaultRuntimeFolderPath("BriritorWeb_11.8");

                if (!options.sessionTimeout.HasValue)
                    options.sessionTimeout = BriritorPresentationSessionServiceOptions.DefaultSessionTimeout;

                if (options.SolutionResetters == null)
                    options.SolutionResetters = BriritorPresentationSessionServiceOptions.DefaultSolutionResetters.ToArray();
            });

            // These names do not come from configuration. Each is fixed here.
            services.Configure<SharedPresentationServiceOptions>(options =>
            {
                options.ValidateFileViewerRequestEventName = "ValidateFileViewRequest";
                options.DataSetLoadEventName = "DS_ShapeData";
                options.DataSetUpdateEventName = "DS_UpdateData";
                options.SavingDataRequestObjectPropertyName = "data";
                options.DevExpressDashboardRequestEventName = "DevExpessDashboard_Request";
                options.NavigateAppLinkEventName = "NavigateAppLink";
                options.AlfaQueryParam = "alfa_param";
                options.ServerPollForEventsEventName = "WebPolling";
            });

            services.AddSingleton<IClientMediaUnitProvider, DefaultClientMediaUnitProvider>();
            // As a singleton, one storage provider holds one per-instance folder for the lifetime
            // of the container.
            services.AddSingleton<IUploadDownloadFileStorageProvider, FileSystemUploadDownloadFileStorageProvider>();
            services.AddSingleton<IBriritorModelSourceFileProvider, NativeBriritorModelSourceFileProvider>();
            // TryAdd keeps any IContentTypeProvider that was registered earlier.
            services.TryAddSingleton<IContentTypeProvider>(sp => new FileExtensionContentTypeProvider());
        }
    }
}
