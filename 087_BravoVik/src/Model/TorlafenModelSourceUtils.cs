/*
 * Prepares the global runtime environment and builds the main model source that other services
 * read through ModelSource. InitBriritorApplication must complete first: it sets the web-service
 * mode, loads the runtime configuration, then builds the model source on a pool thread. That build
 * stores the instance in AlfaRunTimeEnv, sets up translations and the default culture, and
 * detaches the database. Any failure is logged and rethrown to the caller.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace BravoVik.Model
{
    public class AlfaModelSourceUtils
    {
        private readonly ILogger<AlfaModelSourceUtils> _logger;
        /// <summary>
        /// Stays null until CreateMainModelSource has assigned it, so ModelSource is null before
        /// initialization or if creation threw.
        /// </summary>
        private AlfaModelSource _modelSource = null;
        private AlfaMSAlias _alias;
        private IRuntimePathManager _runtimePathManager;
        private IServiceProvider _serviceProvider;

        public AlfaModelSourceUtils(ILogger<AlfaModelSourceUtils> logger, AlfaMSAlias alias,IRuntimePathManager runtimePathManager,IServiceProvider serviceProvider)
        {
            _logger = logger;
            _alias = alias;
            _runtimePathManager = runtimePathManager;
            _serviceProvider = serviceProvider;
        }

        public AlfaModelSource ModelSource => _modelSource;

        /// <summary>
        /// The mode is set before the configuration is loaded, and both happen before the model
        /// source is created.
        /// </summary>
        public async Task InitBriritorApplication()
        {
            try
            {
                /// Tells to TorlafenRunTimeEnv that runtime is running in the context of the resource service
                AlfaRunTimeEnv.AlfaMode = AlfaMode.WebService;

                // init conf files /////////
                AlfaRunTimeEnv.InitFromRuntimeConfiguration(_runtimePathManager, _serviceProvider);
                //////////////////
                await CreateMainModelSource(_alias); 


                _logger.LogDebug("Briritor Web Application is running");
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so the caller still sees the
                // initialization as failed.
                _logger.LogError(ex, "Exception: {Message}", ex.Message);
                throw;
            }
        }

        private async Task CreateMainModelSource(AlfaMSAlias anAlias)
        {
            // The creation work is synchronous, so it runs on a thread-pool thread to keep the
            // awaiting caller unblocked.
            await Task.Run(() =>
            {
                try
                {
                    LogHelper.WriteDebug(LogSubjects.REST, "Open Main Model Source");

                    // GetRequiredService throws if no IApplicationUniqueIDProvider is registered,
                    // which aborts initialization through the catch below.
                    string appId = _serviceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID;
                    _modelSource = CreateLocalModelSourceInstance(anAlias, appId);

                    AlfaRunTimeEnv.InitReportExecutionTimeout(anAlias);

                    /// Initializes runtime translations:
                    LogHelper.WriteDebug(LogSubjects.REST, "Initialize Translations");

                    // Both translation calls take the new model source, so they have to come after
                    // it is created.
                    Tr.InitRuntimeTranslation(_modelSource);

                    Tr.InitDesignTemplatesRuntimeTranslation(_modelSource);

                    _modelSource.SetDefaultCulture();

                    // The mode is set again together with the global model source and alias, so
                    // AlfaRunTimeEnv holds one consistent set of values.
                    AlfaRunTimeEnv.AlfaMode = AlfaMode.WebService;
                    AlfaRunTimeEnv.ModelSource = _modelSource;
                    AlfaRunTimeEnv.Alias = anAlias;
                    _modelSource.AlfaProduct = AlfaProducts.WebApplication;
                    AlfaTranslationServicesManager.InitTranslationServicesConfig(_modelSource);

                    // The database is detached only after every step that uses the model source
                    // has finished.
                    CloseMainDb();
                }
                catch
                {
                    // The null-conditional covers a failure before the instance was assigned;
                    // otherwise the partly built model source is cleared before rethrowing.
                    _modelSource?.Clear();
                    throw;
                }
            } );
        }

        /// <summary>
        /// Starts an AlfaResourceServiceModelSource for the alias and application ID and returns it
        /// without storing it in _modelSource.
        /// </summary>
        public AlfaModelSource CreateLocalModelSourceInstance(AlfaMSAlias anAlias, string applicationID)
        {
            AlfaCore.ModelSource.Services.AlfaResourceServiceModelSource ms = new AlfaCore.ModelSource.Services.AlfaResourceServiceModelSource();
            ms.StartService(anAlias, applicationID);
            return ms;
        }

        private void CloseMainDb()
        {
            // Acts only when IsDatabaseAttached is true; after closing, the reference is set to
            // null.
            if (_modelSource.IsDatabaseAttached)
            {
                _modelSource.DB.Close();
                _modelSource.DB = null;
            }
        }

    }
}
