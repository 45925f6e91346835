using QuanoLix;
using TorlafenCore;
using TorlafenCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace BravoVik.Model
{
    public class TorlafenModelSourceUtils
    {
        private readonly ILogger<TorlafenModelSourceUtils> _logger;
        private TorlafenModelSource _modelSource = null;
        private TorlafenMSAlias _alias;
        private IRuntimePathManager _runtimePathManager;
        private IServiceProvider _serviceProvider;

        public TorlafenModelSourceUtils(ILogger<TorlafenModelSourceUtils> logger, TorlafenMSAlias alias,IRuntimePathManager runtimePathManager,IServiceProvider serviceProvider)
        {
            _logger = logger;
            _alias = alias;
            _runtimePathManager = runtimePathManager;
            _serviceProvider = serviceProvider;
        }

        public TorlafenModelSource ModelSource => _modelSource;

        public async Task InitBriritorApplication()
        {
            try
            {
                /// Tells to TorlafenRunTimeEnv that runtime is running in the context of the resource service
                TorlafenRunTimeEnv.TorlafenMode = TorlafenMode.ResourceServices;

                // init conf files /////////
                TorlafenRunTimeEnv.InitFromRuntimeConfiguration(_runtimePathManager, _serviceProvider);
                //////////////////
                await CreateMainModelSource(_alias); 


                _logger.LogDebug("Briritor Web Application is running");
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception: " + ex.Message,ex);
            }
        }

        private async Task CreateMainModelSource(TorlafenMSAlias anAlias)
        {
            await Task.Run(() =>
            {
                try
                {
                    LogHelper.WriteDebug(LogSubjects.WEB_SERVICE, "Open Main Model Source");

                    string appId = _serviceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID;
                    _modelSource = CreateLocalModelSourceInstance(anAlias, appId);

                    TorlafenRunTimeEnv.InitReportExecutionTimeout(anAlias);

                    /// Initializes runtime translations:
                    LogHelper.WriteDebug(LogSubjects.WEB_SERVICE, "Initialize Translations");

                    Tr.InitRuntimeTranslation(_modelSource);

                    Tr.InitDesignTemplatesRuntimeTranslation(_modelSource);

                    _modelSource.SetDefaultCulture();

                    TorlafenRunTimeEnv.TorlafenMode = TorlafenMode.ResourceServices;
                    TorlafenRunTimeEnv.ModelSource = _modelSource;
                    TorlafenRunTimeEnv.Alias = anAlias;
                    _modelSource.TorlafenProduct = TorlafenProducts.Briritor;
                    TorlafenTranslationServicesManager.InitTranslationServicesConfig(_modelSource);

                    CloseMainDb();
                }
                catch
                {
                    _modelSource?.Clear();
                    throw;
                }
            } );
        }

        public TorlafenModelSource CreateLocalModelSourceInstance(TorlafenMSAlias anAlias, string applicationID)
        {
            TorlafenCore.ModelSource.Services.TorlafenResourceServiceModelSource ms = new TorlafenCore.ModelSource.Services.TorlafenResourceServiceModelSource();
            ms.StartService(anAlias, applicationID);
            return ms;
        }

        private void CloseMainDb()
        {
            if (_modelSource.IsDatabaseAttached)
            {
                _modelSource.DB.Close();
                _modelSource.DB = null;
            }
        }

    }
}
