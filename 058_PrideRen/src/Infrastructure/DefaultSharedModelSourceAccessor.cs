/*
 * Builds one process-wide model source from the configured alias and hands it out through a cached
 * task. The constructor sets the global runtime mode and paths, then starts
 * InitializeSharedModelSource without awaiting it, so initialization failures surface only when a
 * caller reads the task. InitializeSharedModelSource and ReinitializeModelSource both open a
 * database through CreateAlfaDatabase and pass it to CreateSharedModelSourceAsync. That method
 * starts the model source, resets static services, releases the connection, and wraps the result
 * with its model GUID and GUI scheme model. ReinitializeModelSource swaps the cached task under
 * _msTaskLock when the database GUID no longer matches the caller's.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using QuanoLix;
using QuanoLix.Logging;
using AlfaCore;
using AlfaCore.DataQualityRules;
using AlfaCore.DataWorkbench;
using AlfaCore.Exceptions;
using AlfaCore.Infrastructure;
using PrideRen.NextGen.ModelFactories;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Reflection;

namespace PrideRen.Infrastructure
{
    public class DefaultSharedModelSourceAccessor : ISharedModelSourceAccessor
    {
        /// <summary>
        /// Holds the current build and is replaced by ReinitializeModelSource. Both getters read it
        /// without the lock, so a reader gets whichever task the field holds at that moment.
        /// </summary>
        private Task<SharedModelSource> _modelSourceInitTask;
        /// <summary>
        /// Admits one ReinitializeModelSource at a time, so two callers cannot both dispose and
        /// rebuild the same model source.
        /// </summary>
        private readonly SemaphoreSlim _msTaskLock = new SemaphoreSlim(1, 1);
        private readonly ILogger _logger;
        private readonly BriritorPresentationSessionServiceOptions _presentationSessionServiceOptions;
        private readonly bool _bUseResourceService;
        private readonly GuiSchemeModelFactory _guiModelFactory;
        private readonly IAlfaMSAliasProvider _aliasProvider;
        private readonly IOptions<BriritorRuntimeOptions> _runtimeOptions;
        private readonly IServiceProvider _serviceProvider;

        public DefaultSharedModelSourceAccessor(
            IAlfaMSAliasProvider aliasProvider,
            IOptions<BriritorPresentationSessionServiceOptions> presentationSessionServiceOptions,
            IOptions<BriritorWebOptions> briritorWebOptions,
            IRuntimePathManager runtimePathManager,
            GuiSchemeModelFactory guiModelFactory,
            IServiceProvider serviceProvider,
            IBriritorLoggerFactory loggerFactory,
            IOptions<BriritorRuntimeOptions> runtimeOptions)
        {
            _aliasProvider = aliasProvider;
            _presentationSessionServiceOptions = presentationSessionServiceOptions.Value;
            _logger = loggerFactory.CreateLogger<DefaultSharedModelSourceAccessor>();
            _guiModelFactory = guiModelFactory;
            _runtimeOptions = runtimeOptions;
            _serviceProvider = serviceProvider;

            // Resources come from the resource service only when a CDN domain is configured; a
            // null or empty cdnDomainUrl gives false.
            _bUseResourceService = !string.IsNullOrEmpty(briritorWebOptions.Value.cdnDomainUrl);
            AlfaRunTimeEnv.AlfaMode = AlfaMode.WebService;
            AlfaRunTimeEnv.InitFromRuntimeConfiguration(runtimePathManager, serviceProvider);

            // Not awaited here: the task runs on its own, and callers observe its result or
            // exception through the getters.
            _modelSourceInitTask = InitializeSharedModelSource();
        }
        public SharedModelSource GetSharedModelSource(bool bSetDefaultCulture)
        {
            // Blocks until the current build finishes; a failed build rethrows here wrapped in an
            // AggregateException.
            var sharedModelSource = _modelSourceInitTask.Result;
            if (bSetDefaultCulture)
            {
                // Runs on the caller's thread after the wait, so the culture applies to the code
                // that follows the call.
                sharedModelSource.ModelSource.SetDefaultCulture();
            }
            return sharedModelSource;
        }

        public async Task<SharedModelSource> GetSharedModelSourceAsync(bool bSetDefaultCulture)
        {
            if (bSetDefaultCulture)
            {
                throw new InvalidOperationException("Changing culture asynchronously has no effect on the calling thread. Throwing the exception to prevent bugs.");
            }
            // Every caller awaits the same task, so concurrent callers share one build and see the
            // same instance.
            return await _modelSourceInitTask;
        }

        public async Task ReinitializeModelSource(string actualMMGuid)
        {
            // The alias is resolved before _msTaskLock is taken.
            var alias = await _aliasProvider.GetAliasAsync();
            AlfaDatabase db = null;
            await _msTaskLock.WaitAsync();
            try
            {
                db = CreateAlfaDatabase(alias);
                db.CheckDatabaseAccess();
                // A matching GUID means the cached model source is current, so the freshly opened
                // database is only needed for the check and is disposed below.
                if (actualMMGuid != db.MMGuid)
                {
                    // Awaiting the old task first means its model source is disposed only after
                    // that build has finished. If that build failed, the await throws, the catch
                    // disposes db, and the faulted task stays cached.
                    var modelSource = (await _modelSourceInitTask).ModelSource;

                    if (_logger.IsEnabled(LogLevel.Trace))
                    {
                        _logger.LogTrace("GetSharedModelSourceAsync database is not consistent, recreating");
                    }

                    modelSource.Dispose();
                    // Ownership of db passes to the new build, which releases its connection when
                    // done; the new task is stored without being awaited inside the lock.
                    _modelSourceInitTask = CreateSharedModelSourceAsync(alias, db);
                }
                else
                {
                    db.Dispose();
                }
            }
            catch
            {
                // db is null here when CreateAlfaDatabase itself threw.
                db?.Dispose();
                throw;
            }
            finally
            {
                _msTaskLock.Release();
            }
        }

        /// <summary>
        /// Runs once from the constructor, and it also sets the report execution timeout for the
        /// alias, which ReinitializeModelSource does not repeat.
        /// </summary>
        private async Task<SharedModelSource> InitializeSharedModelSource()
        {
            var alias = await _aliasProvider.GetAliasAsync();
            AlfaRunTimeEnv.InitReportExecutionTimeout(alias);
            var db = CreateAlfaDatabase(alias);
            db.CheckDatabaseAccess();
            return await CreateSharedModelSourceAsync(alias, db);
        }

        /// <summary>
        /// Opens a connection with compatibility and lock checks enabled. Any failure is logged by
        /// message and replaced by an AlfaException with DatabaseError.CommunicationProblem, so
        /// callers see only that error.
        /// </summary>
        private AlfaDatabase CreateAlfaDatabase(AlfaMSAlias alias)
        {
            try
            {
                var db = AlfaDatabase.CreateDatabaseObject(alias);
                db.IsDatabaseCompatibilityCheckRequired = true;
                db.IsDatabaseLockCheckRequired = true;
                db.OpenBriritorConnection(false);
                return db;
            }
            catch (Exception ex)
            {
                _logger.LogError("CreateAlfaDatabase " + ex.Message + ".");
                throw new AlfaException(DatabaseError.CommunicationProblem);
            }
        }

        /// <summary>
        /// Starts a new model source on alfaDb and publishes it as AlfaRunTimeEnv.ModelSource and
        /// Alias. Only after that does it download resources and read the main runtime project. It
        /// then resets process-wide services and finally gives the connection back, so the shared
        /// model source holds none.
        /// </summary>
        private async Task<SharedModelSource> CreateSharedModelSourceAsync(AlfaMSAlias alias, AlfaDatabase alfaDb)
        {
            if (_runtimeOptions.Value.IsDevelopmentSolutionAssembliesSearchStrategy)
            {
                // Only in development search mode is the solution assembly path pointed at a
                // relative folder.
                AlfaAssemblyManager.SolutionAssemblyPath = @"..\platform\solutions";
            }

            var alfaMs = new AlfaModelSource(true)
            {
                Alias = alias,
                ServiceProvider = _serviceProvider
            };

            alfaMs.CheckProductVersion = true;
            alfaMs.UseResourceService = _bUseResourceService;

            alfaMs.Start(alfaDb, true);

            Tr.InitRuntimeTranslation(alfaMs);
            Tr.InitDesignTemplatesRuntimeTranslation(alfaMs);
            alfaMs.SetDefaultCulture();
            alfaMs.ServiceProvider = _serviceProvider;
            // Process-wide globals now point at this instance; a rebuild overwrites them with the
            // next one.
            AlfaRunTimeEnv.ModelSource = alfaMs;
            AlfaRunTimeEnv.Alias = alias;
            alfaMs.AlfaProduct = AlfaProducts.WebApplication;
            AlfaRunTimeEnv.InitFenlaNex(alfaMs);
            alfaMs.ViewManager.UseViewMap = true;
            alfaMs.ViewManager.CreateGeneralViewMap();
            alfaMs.ViewManager.EnumerateObjects();

            await AlfaPresentationManager.DownloadResourcesAsync(alfaMs);

            alfaMs.GPManager.ReadMainRuntimeProjectFromDatabase();

            EvaluationManager.Reset(_serviceProvider);
            // Resetters are chosen from the configured list against this model source's assembly
            // manager, and each one returned is run once.
            SolutionResettersCollection resetters = new SolutionResettersCollection(_presentationSessionServiceOptions.SolutionResetters);
            foreach (IMetaModelDependentServiceResetter resetter in resetters.GetResetters(alfaMs.AssemblyManager))
            {
                resetter.Reset();
            }
            SolutionOptionsManager.Reset();

            GenericAttributeClassConfigurationManager.Reset();

            DataQualityRulesConfiguration.Reset();

            AlfaTranslationServicesManager.InitTranslationServicesConfig(alfaMs);

            AlfaMSTeamsConfigurationManager.Reset();

            //Get the database object
            AlfaDatabase db = alfaMs.DB;

            // Captured before the connection is released and becomes the ModelSourceID of the
            // result.
            string mmGuid = db.MMGuid;
            // Pooled connections go back to the pool and others are closed, so the long-lived
            // model source does not keep a connection open.
            if (db.UseConnectionPool)
            {
                db.ReleaseConnectionToPool();
            }
            else
            {
                db.Close();
            }

            // Cleared so later users of the shared model source cannot reach the released
            // connection through it.
            alfaMs.DB = null;

            _logger.LogDebug("Shared Model Source has been initialized.");
            // The GUI scheme model is built for whatever scheme is current when this build runs.
            return new SharedModelSource()
            {
                ModelSource = alfaMs,
                ModelSourceID = mmGuid,
                SharedGuiSchemeModel = _guiModelFactory.Create(AlfaGuiScheme.CurrentScheme, alfaMs)
            };
        }

        private static void LoadDlls(string[] dllPaths, AlfaModelSource alfaMs)
        {
            AppDomain domain = AppDomain.CurrentDomain;

            DirectoryInfo solutionBinDir = new DirectoryInfo(Path.Combine(domain.BaseDirectory, @"..\solution\BIN"));
            string solutionBinDirAbsolutePath = solutionBinDir.FullName;
            string thisBinDirAbsolutePath = domain.BaseDirectory;

            foreach (string dllPath in dllPaths)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(Path.Combine(thisBinDirAbsolutePath, dllPath));
                    if (!fileInfo.Exists)
                    {
                        fileInfo = new FileInfo(Path.Combine(solutionBinDirAbsolutePath, dllPath));
                        if (!fileInfo.Exists)
                            continue;
                    }
                    byte[] buffer = LoadFile(fileInfo.FullName);
                    if (buffer != null)
                    {
                        Assembly assembly = domain.Load(buffer);
                        if (assembly != null)
                        {
                            alfaMs.AssemblyManager.AddAssembly(assembly);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.Presentation, $"Exception: {ex.Message}", ex, false);
                }
            }
        }

        // This function loads a file into a byte array
        private static byte[] LoadFile(string filename)
        {
            byte[] buffer = null;
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read,
                FileShare.Read))
            {
                buffer = new byte[(int)fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                fs.Close();
            }
            return buffer;
        }
    }
}
