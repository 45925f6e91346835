/*
 * Builds one process-wide model source and hands it out through a single task. The constructor
 * switches the runtime environment to web-service mode, empties the temp folder and starts the
 * build without awaiting it. Synchronous readers block on the task, and async readers await it. A
 * rebuild opens a fresh database and compares its MMGuid with the caller's; on a mismatch it
 * clears the old model source and swaps in a new build task. Both rebuild methods hold a one-slot
 * semaphore, while readers take the current task without it. Each build disposes its database
 * before it completes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Extensions.Options;
using MibeNor.Model.Configuration;
using MibeNor.Factories;
using QuanoLix;
using QuanoLix.Logging;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace AlfaCore.Infrastructure
{
	public class DefaultSharedModelSourceAccessor : ISharedModelSourceAccessor
	{
		/// <summary>
		/// Every reader of a faulted build receives that build's exception.
		/// </summary>
		private Task<SharedModelSource> _modelSourceInitTask;

		private readonly SemaphoreSlim _msTaskLock = new SemaphoreSlim(1, 1);

		private readonly ILogger _logger;

		private readonly BriritorPresentationSessionServiceOptions _presentationSessionServiceOptions;
		private readonly bool _bUseResourceService;
		private readonly IAlfaMSAliasProvider _aliasProvider;
		private readonly IOptions<BriritorRuntimeOptions> _runtimeOptions;
		private readonly IServiceProvider _serviceProvider;
		private readonly IRuntimePathManager _runtimePathManager;
		private readonly IRuntimeFilesDownloadService _runtimeFilesDownloadService;
		private readonly IApplicationUniqueIDProvider _applicationUniqueIDProvider;

		public DefaultSharedModelSourceAccessor(IAlfaMSAliasProvider aliasProvider, IOptions<BriritorPresentationSessionServiceOptions> presentationSessionServiceOptions, IOptions<BriritorWebOptions> briritorWebOptions, IRuntimePathManager runtimePathManager, IServiceProvider serviceProvider, IBriritorLoggerFactory loggerFactory, IOptions<BriritorRuntimeOptions> runtimeOptions, IRuntimeFilesDownloadService runtimeFilesDownloadService, IApplicationUniqueIDProvider applicationUniqueIDProvider)
		{
			_aliasProvider = aliasProvider;
			_presentationSessionServiceOptions = presentationSessionServiceOptions.Value;
			_logger = loggerFactory.CreateLogger<DefaultSharedModelSourceAccessor>(LogSubjects.Database);
			_runtimeOptions = runtimeOptions;
			_serviceProvider = serviceProvider;
			// A non-empty CDN domain turns on the resource service for every model source built
			// here.
			_bUseResourceService = !string.IsNullOrEmpty(briritorWebOptions.Value.cdnDomainUrl);
			_runtimePathManager = runtimePathManager;
			_runtimeFilesDownloadService = runtimeFilesDownloadService;
			_applicationUniqueIDProvider = applicationUniqueIDProvider;

			AlfaRunTimeEnv.AlfaMode = AlfaMode.WebService;
			AlfaRunTimeEnv.InitFromRuntimeConfiguration(runtimePathManager, serviceProvider);
			// Temp files are removed before the build starts, so nothing from an earlier run
			// survives into this one.
			ClearTempFiles();
			// Not awaited: the build runs on this thread until its first incomplete await, then
			// continues in the background. Failures surface only when the task is read.
			_modelSourceInitTask = InitializeSharedModelSource();
		}

		public SharedModelSource GetSharedModelSource(bool bSetDefaultCulture)
		{
			// A failed build rethrows here wrapped in AggregateException, while the async getter
			// rethrows the original exception.
			SharedModelSource sms = _modelSourceInitTask.Result; // will wait if not complete

			if (bSetDefaultCulture)
			{
				// this behavior is tricky: it will affect the current yet-unknown session!
				sms.ModelSource.SetDefaultCulture();
			}

			return sms;

		}

		public async Task<SharedModelSource> GetSharedModelSourceAsync(bool bSetDefaultCulture)
		{
			if(bSetDefaultCulture)
			{
				// unlike non-async counterpart, changing thread culture here (synchronously, on our continuation thread)
				// has no effect, as the awaiting thread already resumed
				throw new InvalidOperationException("Changing culture asynchronously has no effect on the calling thread. Throwing the exception to prevent bugs.");
			}

			return await _modelSourceInitTask;
		}

		public async Task ReinitializeModelSource(string actualMMGuid)
		{
			AlfaMSAlias alias = await _aliasProvider.GetAliasAsync();
			bool needToDispose;
			// Request-based connections go back to the pool before the database is disposed, as at
			// the end of CreateSharedModelSourceAsync.
			needToDispose = alias.UseRequestBasedConnection;

			AlfaDatabase db = null;
			await _msTaskLock.WaitAsync();
			try
			{
				// A connection is opened and access is checked even when nothing has changed.
				db = CreateAlfaDatabase(alias);

				db.CheckDatabaseAccess();
				// Any difference from the caller's MMGuid triggers a rebuild, including a null
				// argument.
				if (actualMMGuid != db.MMGuid)
				{
					// need to recreate Shared Model Source
					AlfaModelSource alfaMs = (await _modelSourceInitTask).ModelSource;
					if (_logger.IsEnabled(LogLevel.Trace))
					{
						_logger.LogTrace("GetSharedModelSourceAsync database is not consistent, recreating");
					}
					// The old model source is cleared before the new build starts, so readers
					// still holding it see it emptied.
					alfaMs.Clear();
					// The open database passes to the new build, which disposes it. Because the
					// build runs synchronously until the runtime-file download, the steps before
					// that download run while the lock is held.
					_modelSourceInitTask = CreateSharedModelSourceAsync(alias, db);
				}
				else
				{
					if (needToDispose)
					{
						db.ReleaseConnectionToPool();
					}
					db.Dispose();
				}

			}
			catch
			{
				// This disposes a database not yet handed over, for example after a failed access
				// check or a faulted earlier build.
				db?.Dispose();
				throw;
			}
			finally
			{
				_msTaskLock.Release();
			}
		}

		public async Task ReinitializeModelSourceObjectDefinition(AlfaObjectViewDef aDef)
		{
			await _aliasProvider.GetAliasAsync();

			await _msTaskLock.WaitAsync();
			try
			{
				// Awaiting first makes the swap land on the model source of the build in progress
				// rather than an earlier one.
				AlfaModelSource alfaMs = (await _modelSourceInitTask).ModelSource;
				alfaMs.ViewManager.ObjectViews.Remove(aDef);
				alfaMs.ViewManager.ObjectViews.Add(aDef);
			}
			finally
			{
				_msTaskLock.Release();
			}
		}

		private async Task<SharedModelSource> InitializeSharedModelSource()
		{
			AlfaMSAlias alias = await _aliasProvider.GetAliasAsync();
			//timeout must be read from database
			AlfaRunTimeEnv.InitReportExecutionTimeout(alias);
			AlfaDatabase db = CreateAlfaDatabase(alias);
			db.CheckDatabaseAccess();
			// The database opened here is disposed by the build itself before the task completes.
			return await CreateSharedModelSourceAsync(alias, db);
		}

		private AlfaDatabase CreateAlfaDatabase(AlfaMSAlias alias)
		{
			AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(alias, _applicationUniqueIDProvider.ApplicationUniqueID);
			db.IsDatabaseCompatibilityCheckRequired = true;
			db.IsDatabaseLockCheckRequired = true;

			db.OpenBriritorConnection(false);

			return db;
		}

		private async Task<SharedModelSource> CreateSharedModelSourceAsync(AlfaMSAlias alias, AlfaDatabase alfaDb)
		{
			if (_runtimeOptions.Value.IsDevelopmentSolutionAssembliesSearchStrategy)
			{
				// This relative path is set only under the development assembly search strategy;
				// otherwise the assembly path is left unchanged.
				AlfaAssemblyManager.SolutionAssemblyPath = "..\\platform\\solutions";
			}
			AlfaModelSource alfaMs = new AlfaModelSource(true) { Alias = alias, ServiceProvider = _serviceProvider };
			alfaMs.CheckProductVersion = true;
			alfaMs.UseResourceService = _bUseResourceService;
			alfaMs.Start(alfaDb, true);
			Tr.InitRuntimeTranslation(alfaMs);
			Tr.InitDesignTemplatesRuntimeTranslation(alfaMs);
			alfaMs.SetDefaultCulture();
			// From here on, the static runtime environment points at the new model source, even
			// though the build is not yet finished.
			AlfaRunTimeEnv.ModelSource = alfaMs;
			AlfaRunTimeEnv.Alias = alias;
			alfaMs.AlfaProduct = AlfaProducts.WebApplication;
			AlfaRunTimeEnv.InitFenlaNex(alfaMs);

			alfaMs.ViewManager.UseViewMap = true;
			alfaMs.ViewManager.CreateGeneralViewMap();
			alfaMs.ViewManager.EnumerateObjects();

			// This is the build's first await: everything above it runs synchronously on the
			// caller's thread.
			await _runtimeFilesDownloadService.DownloadRuntimeFilesAsync(alfaMs);

			alfaMs.GPManager.ReadMainRuntimeProjectFromDatabase();

			EvaluationManager.Reset(_serviceProvider); 

			SolutionResettersCollection resetters = new SolutionResettersCollection(_presentationSessionServiceOptions.SolutionResetters);
			// Resetters are chosen from the configured list against the new assembly manager.
			foreach (IMetaModelDependentServiceResetter resetter in resetters.GetResetters(alfaMs.AssemblyManager))
			{
				resetter.Reset();
			}

			SolutionOptionsManager.Reset();
			DataWorkbench.GenericAttributeClassConfigurationManager.Reset();
			DataQualityRules.DataQualityRulesConfiguration.Reset();
			AlfaTranslationServicesManager.InitTranslationServicesConfig(alfaMs);
			AlfaMSTeamsConfigurationManager.Reset();
			AlfaDatabase db = alfaMs.DB;
			// The MMGuid is captured while the database is still open, so it can be returned with
			// the model source.
			string mmGuid = db.MMGuid;

			if (alias.UseRequestBasedConnection)
			{
				db.ReleaseConnectionToPool();
			}

			// The database is detached, so the shared model source keeps no connection after the
			// build.
			alfaMs.DB = null;
			db.Dispose();
			_logger.LogDebug("Shared Model Source has been initialized.");

			// A fresh instance ID on every build tells builds apart even when their MMGuid is the
			// same.
			return new SharedModelSource { ModelSource = alfaMs, DatabaseMMGuid = mmGuid, ModelSourceInstanceID = AlfaGuid.New() };
		}

		/// <summary>
		/// Each path is looked up first in the application base directory, then in
		/// "..\solution\BIN" relative to it. Missing files are skipped, and a load error is logged
		/// without stopping the loop.
		/// </summary>
		private static void LoadDlls(string[] dllPaths, AlfaModelSource alfaMs)
		{
			AppDomain domain = AppDomain.CurrentDomain;
			string solutionBinDll = (new FileInfo(Path.Combine(domain.BaseDirectory, "..\\solution\\BIN"))).FullName;
			string platformBinDll = domain.BaseDirectory;
			foreach (string dllPath in dllPaths)
			{
				try
				{
					FileInfo fi = new FileInfo(Path.Combine(platformBinDll, dllPath));
					if (!fi.Exists)
					{
						fi = new FileInfo(Path.Combine(solutionBinDll, dllPath));
						if (!fi.Exists)
						{
							continue;
						}
					}

					byte[] rawAssembly = LoadFile(fi.FullName);
					if (rawAssembly != null)
					{
						// Loading from bytes means the assembly file is not held open once it has
						// been read.
						Assembly module = domain.Load(rawAssembly);
						if (module != null)
						{
							alfaMs.AssemblyManager.AddAssembly(module);
						}
					}
				}
				catch (Exception exc)
				{
					LogHelper.WriteError(LogSubjects.Database, "Exception: " + exc.Message, exc);
				}
			}
		}

		private static byte[] LoadFile(string filename)
		{
			byte[] buffer = null;
			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				buffer = new byte[(int)fs.Length];
				_ = fs.Read(buffer, 0, buffer.Length);
				fs.Close();
			}
			return buffer;
		}

		/// <summary>
		/// Deletes the temp folder with all its contents and recreates it empty. A missing folder
		/// is left missing.
		/// </summary>
		private void ClearTempFiles()
		{
			DirectoryInfo tmpFolder = new DirectoryInfo(_runtimePathManager.GetTempFolderPhysicalPath());
			if (!tmpFolder.Exists)
			{
				return;
			}
			tmpFolder.Delete(true);
			tmpFolder.Create();
		}
	}
}
