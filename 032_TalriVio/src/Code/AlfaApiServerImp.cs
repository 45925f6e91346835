/*
 * Hosts one main model source for a web server process: it opens the configured database, builds
 * the model source and its translations, views and extensions, sets them as the global runtime
 * environment, then closes the database but keeps the model source in memory.
 * InitBriritorApplicationAsync runs that startup on a thread-pool task, records any failure in
 * InitError instead of throwing, and flips the ready flag. RereadMainModelSource later rebuilds
 * the source when the stored model GUID differs from a given one. MainMs, MmGuid, the ready flag
 * and the rebuild share one static lock, so readers wait while a rebuild runs.
 */
using Microsoft.AspNetCore.Builder;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using AlfaCore;
using PrideRen;
using QuanoLix;
using TalriVio;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using AlfaCore.Extensions;
using System.Timers;

using Timer = System.Timers.Timer;
using MibeNor.Model.Configuration;
using AlfaCore.DataWorkbench;
using AlfaCore.DataQualityRules;
using TimeSpan = System.TimeSpan;
using AlfaCore.Infrastructure;


namespace TalriVio.Code
{
    public class AlfaApiServerImp
    {
        /// <summary>
        /// Static, so the lock is shared by every instance in the process, not only this one.
        /// </summary>
        private static readonly Object LockObject = new Object();
        private int _defaultCulture = AlfaMultiCultureManager.Invariant;
        private string _mmGuid = "";
        private static string _productInfo = "";
        private AlfaMSAlias _alias;
        private AlfaModelSource _mainMs;
        private bool _bReady;
        private bool _bLoadDllFromDB = true;
        /// <summary>
        /// Generated once per process and passed to every database object this class creates.
        /// </summary>
        private static string _appID = AlfaGuid.New();
        private string _solutionTitle = "BRIRITOR";
        private readonly ILogger<AlfaApiServerImp> _logger;
        private readonly IRuntimePathManager _runtimePathManager;
        private readonly IServiceProvider _serviceProvider;

        public string SolutionTitle => _solutionTitle;

        public bool ScanMalware => true;
        public DateTime StartTime { get; set; } = DateTime.MinValue;

        public string BinPath { get; set; } = string.Empty;
        /// <summary>
        /// Locked so a caller never reads the reference halfway through a rebuild in
        /// RereadMainModelSource.
        /// </summary>
        public AlfaModelSource MainMs
        {
            get
            {
                lock (LockObject)
                {
                    return _mainMs;
                }
            }
        }

        /// <summary>
        /// Stays empty until CloseMainDb or RereadMainModelSource stores the GUID read from an
        /// attached database.
        /// </summary>
        public string MmGuid
        {
            get
            {
                lock (LockObject)
                {
                    return _mmGuid;
                }
            }
        }

        private bool CheckProductVersion { get; } = true;

        public AlfaMSAlias Alias
        {
            get
            {
                return _alias;
            }
            set { _alias = value; }

        }

        public AlfaWebAppMode AppMode { get; set; } = AlfaWebAppMode.Service;

        public void SetReadyState(bool aState)
        {
            lock (LockObject)
            {
                _bReady = aState;
            }
        }

        public bool GetReadyState()
        {
            lock (LockObject)
            {
                return _bReady;
            }
        }

        /// <summary>
        /// Set only by InitBriritorApplicationAsync; null after a successful start, so callers
        /// check this and GetReadyState rather than expecting an exception.
        /// </summary>
        public Exception InitError { get; set; } = null;

        public string ProductInfo
        {
            get { return _productInfo; }
        }

        public AlfaApiServerImp(ILogger<AlfaApiServerImp> logger, AlfaMSAlias anAlias, IRuntimePathManager runtimePathManager, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _alias = anAlias;
            _runtimePathManager = runtimePathManager;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// The runtime environment is initialised before the model source is built because the
        /// build reads the globals set here; StartTime is set only when the build succeeds.
        /// </summary>
        public async Task InitBriritorApplicationAsync()
        {
            try
            {
                AlfaRunTimeEnv.AlfaMode = AlfaMode.WebServer;
                AlfaRunTimeEnv.InitFromRuntimeConfiguration(_runtimePathManager, _serviceProvider);

                await CreateMainModelSource(_alias).ConfigureAwait(false);

                StartTime = DateTime.Now;
                _logger.LogDebug("Briritor Web Application is running");
            }
            catch (Exception e)
            {
                InitError = e;
                _logger.LogError(e, "Exception: {Message}", e.Message);
            }
        }

        /// <summary>
        /// Runs the whole synchronous startup on a thread-pool thread. The ready flag turns true
        /// before FenlaNex, the configuration resets and the extensions are set up, so a later
        /// failure in those steps sets it back to false in the catch.
        /// </summary>
        private async Task CreateMainModelSource(AlfaMSAlias anAlias)
        {
            await Task.Run(() =>
            {
                try
                {
                    LogHelper.WriteDebug(LogSubjects.Performance, "Open Main Model Source");
                    _mainMs = CreateLocalModelSource(anAlias);
                    AlfaRunTimeEnv.InitReportExecutionTimeout(anAlias);
                    LogHelper.WriteDebug(LogSubjects.Performance, "Initialize Translations");
                    Tr.InitRuntimeTranslation(_mainMs);
                    Tr.InitDesignTemplatesRuntimeTranslation(_mainMs);
                    _mainMs.SetDefaultCulture();
                    AlfaRunTimeEnv.AlfaMode = AlfaMode.WebServer;
                    AlfaRunTimeEnv.ModelSource = _mainMs;
                    AlfaRunTimeEnv.Alias = anAlias;
                    _mainMs.ViewManager.UseViewMap = true;
                    _mainMs.ViewManager.CreateGeneralViewMap();
                    _mainMs.ViewManager.EnumerateObjects();

                    bool withAppProperties = true;
                    _productInfo = _mainMs.EnvOptions.ProductInfo.GetProductFullVersionText(_mainMs, withAppProperties, true);

                    _mainMs.EventManager.CheckTerminatedEvents();
                    // The cyclic monitoring event is registered only when that log subject is on;
                    // a failure is logged and startup carries on.
                    if (anAlias.LogConfig.IsEnabled(LogSubjects.MonitoringEvents))
                    {
                        try
                        {
                            _mainMs.EventManager.RegisterEvent("MonitoringEventCyclic", AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty, null, "", new DateTime(), 0, false, AlfaCore.Events.EventTriggerTypes.JOB_SCHEDULER);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Performance, Tr.Translate("Register Monitoring Event"), ex);
                        }
                    }
                    _solutionTitle = _mainMs.GetSolutionCaption();
                    SetReadyState(true);
                   
                    _mainMs.AlfaProduct = AlfaProducts.REST_API; // for Init AlfaLicenceManager
                    LogHelper.WriteDebug(LogSubjects.Performance, "Initialize FenlaNex");
                    AlfaRunTimeEnv.InitFenlaNex(_mainMs);
                    SolutionOptionsManager.Reset();
                    GenericAttributeClassConfigurationManager.Reset();
                    DataQualityRulesConfiguration.Reset();
                    AlfaTranslationServicesManager.InitTranslationServicesConfig(_mainMs);
                    AlfaMSTeamsConfigurationManager.Reset();
                    InitExtensions();

                    // A failure to create the token cache table is only a warning and does not
                    // stop startup.
                    if (_alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SSO_AAD)
                    {
                        try
                        {
                            _mainMs.DB.CreateMsalCacheTable();
                        }
                        catch
                        {
                            LogHelper.WriteWarning(LogSubjects.Performance, "Unable to create AAD token cache db table");
                        }
                    }
                    // Closing the database last means every step above can still query it; the
                    // model source stays usable in memory afterwards.
                    CloseMainDb();
                }
                catch (Exception ex)
                {
                    // Failure clears any partly opened source and marks the server not ready; the
                    // rethrow reaches InitBriritorApplicationAsync, which stores it in InitError
                    // instead of letting it escape.
                    LogHelper.WriteError(LogSubjects.Performance, "Unable to create start model Source " + ex.Message);
                    _mainMs?.Clear();
                    SetReadyState(false);
                    throw;
                }
            });
        }

        /// <summary>
        /// Saves the GUID before closing so a later RereadMainModelSource can tell whether the
        /// model changed; if no database is attached, the GUID keeps its old value.
        /// </summary>
        private void CloseMainDb()
        {
            if (_mainMs.IsDatabaseAttached)
            {
                _mmGuid = _mainMs.DB.MMGuid;
                _mainMs.DB.Close();
                _mainMs.DB = null;
            }
        }

        /// <summary>
        /// Opens the connection with compatibility and lock checks on, starts a new model source on
        /// it and inits its mandates. The caller owns the returned source and its still-open
        /// database and must close it.
        /// </summary>
        public AlfaModelSource CreateLocalModelSource(AlfaMSAlias anAlias)
        {
            AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(anAlias, _appID);
            db.IsDatabaseCompatibilityCheckRequired = true;
            db.IsDatabaseLockCheckRequired = true;

            db.OpenBriritorConnection(false);

            var ms = new AlfaModelSource(true) { Alias = anAlias, CheckProductVersion = CheckProductVersion, ServiceProvider = _serviceProvider };
            ms.Start(db, true);
            ms.MandateManager.Init();
            return ms;
        }

        public void DisposeBriritorApplication()
        {
            _mainMs.Clear();
        }

        /// <summary>
        /// Holding the lock for the whole rebuild blocks MainMs and MmGuid readers until the new
        /// source is in place. It does more than startup: it also downloads presentation resources,
        /// reads the main runtime project and resets the evaluation and value managers.
        /// </summary>
        public void RereadMainModelSource(string aGuid)
        {
            lock (LockObject)
            {
                // MmGuid takes the same lock again, which works because Monitor locks are
                // reentrant for the owning thread. An equal GUID means the model is unchanged, so
                // nothing is rebuilt.
                if (aGuid == MmGuid) return;
                AlfaModelSource ms = null;
                try
                {
                    // The old source is cleared before the new one is built, so if the build fails
                    // _mainMs is left cleared rather than restored.
                    _mainMs.Clear();
                    AlfaMSAlias anAlias = this.Alias;
                    ms = CreateLocalModelSource(anAlias);
                    Tr.InitRuntimeTranslation(ms);
                    Tr.InitDesignTemplatesRuntimeTranslation(ms);
                    _mainMs.AlfaProduct = AlfaProducts.REST_API; // for Init AlfaLicenceManage
                    AlfaRunTimeEnv.InitFenlaNex(ms);
                    ms.SetDefaultCulture();
                    AlfaRunTimeEnv.ModelSource = ms;
                    AlfaRunTimeEnv.Alias = anAlias;
                    ms.ViewManager.UseViewMap = true;
                    ms.ViewManager.CreateGeneralViewMap();
                    ms.ViewManager.EnumerateObjects();
                    AlfaPresentationManager.DownloadResources(ms);
                    ms.GPManager.ReadMainRuntimeProjectFromDatabase();
                    EvaluationManager.Reset(_serviceProvider);
                    ITPlanSolution.ValueManager.Reset();
                    SolutionOptionsManager.Reset();
                    GenericAttributeClassConfigurationManager.Reset();
                    DataQualityRulesConfiguration.Reset();
                    AlfaTranslationServicesManager.InitTranslationServicesConfig(ms);
                    AlfaMSTeamsConfigurationManager.Reset();
                    InitExtensions();

                    // The new source replaces _mainMs only after its database is closed and its
                    // GUID saved, so readers never get a source that is half built.
                    _mmGuid = ms.DB.MMGuid;
                    ms.DB.Close();
                    ms.DB = null;
                    _mainMs = ms;

                }
                catch
                {
                    // Clears the half-built source so it is not left around, then rethrows to the
                    // caller.
                    ms?.Clear();
                    throw;
                }

            }
        }

        /// <summary>
        /// Walks the InnerException chain and stops at the first SQL Server exception or at the
        /// innermost one. For example, an AggregateException wrapping an InvalidOperationException
        /// wrapping a SqlException returns the SqlException.
        /// </summary>
        public Exception GetException(Exception ex)
        {
            Exception innerEx = ex;
            while ((innerEx.InnerException != null) && (!(innerEx is Microsoft.Data.SqlClient.SqlException)))
                innerEx = innerEx.InnerException;
            return innerEx;
        }

        /// <summary>
        /// Reads the extension list and, for each extension, creates and runs its web-init handler
        /// against the current main source; failures are logged at debug level and never stop
        /// startup or a rebuild.
        /// </summary>
        public void InitExtensions()
        {
            AlfaExtensionManager extMan;
            try
            {
                extMan = new AlfaExtensionManager(this._mainMs);
                extMan.ReadXml();
                extMan.Extensions.ForEach(ext =>
                    {
                        AlfaWebApplicationHandler handler = null;
                        try
                        {
                            // An extension with no usable handler is skipped without logging,
                            // since handler stays null.
                            handler = extMan.CreateCodeHandler<AlfaWebApplicationHandler>(ext, "ScriptHandler", "WebInit");
                        }
                        catch { }
                        // One extension failing to initialise does not stop the others in the
                        // loop.
                        try
                        {
                            handler?.InitWebApplication(_mainMs);
                        }
                        catch (Exception ex1)
                        {
                            _logger.LogDebug(ex1.Message, ex1);
                        }
                    });
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex.Message, ex);
            }
        }
    }
}
