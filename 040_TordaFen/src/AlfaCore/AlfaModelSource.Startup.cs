/*
 * Manages the lifecycle of a model source: the Start overloads open a database connection, load
 * the meta-model, log a user in and initialize the managers, and Clear releases all of it and
 * resets the managers. Start with login info can also set process-wide static state, recorded in
 * bInitStaticEnv so that Clear undoes only what this instance set. Login methods set the current
 * user, profile and culture, then reinitialize the rights manager for that user. Most class
 * lookups and manager properties forward to the source manager, so they need Start or
 * InitMMStorageManager to have built it first.
 */
using QuanoLix;
using AlfaCore.Infrastructure;
using AlfaCore.Providers;
using AlfaCore.Providers.Bridge;
using MibeNor;
using MibeNor.ResourceProviders;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml;
using static QuanoLix.LogHelper;

namespace AlfaCore
{
	public partial class AlfaModelSource : AlfaCore.ModelSource.ModelSourceServices.IAlfaClassesService, AlfaCore.ModelSource.ModelSourceServices.IAlfaClassInstancesService, AlfaCore.ModelSource.ModelSourceServices.IAlfaTransactionsService, AlfaCore.ModelSource.ModelSourceServices.IAlfaDataSetService, AlfaCore.ModelSource.ModelSourceServices.IAlfaCultureService, AlfaCore.ModelSource.ModelSourceServices.IAlfaConditionExecutionService
	{
		/// <summary>
		/// Resets the instance to an unstarted state: it closes the connection and mutexes,
		/// replaces the instance tree, solution, rights and external source managers, and disposes
		/// or clears the others. Cleared is set first, before any release step runs.
		/// </summary>
		public virtual void Clear()
		{
			this.Cleared = true;
			if (this.IsDatabaseAttached)
			{
				this.DB.Close();
				this.DB = null;
			}
			// Runtime translation is static, so it is cleared only when this instance initialized
			// it in Start.
			if (this.bInitStaticEnv)
			{
				Tr.ClearRuntimeTranslation();
			}
			if (this.expandManager != null)
			{
				this.expandManager = null;
			}
			if (this.instanceMutex != null)
			{
				this.instanceMutex.Close();
			}
			if (this.lockMutex != null)
			{
				this.lockMutex.Close();
			}
			this.memTransaction = null;
			if (this._sourceManager != null)
			{
				this._sourceManager.Clear();
			}
			this.instanceTree = new AlfaInstTree();
			this.solution = new AlfaSolution(this);
			this.rightsManager.Dispose();
			this.rightsManager = new AlfaRightsManager(this);
			this.extSourceManager = new AlfaExternalSourceManager(this);
			this.docManager.Dispose();
			this.imageManager.Dispose();
			this.eventManager.Clear();
			this.reportManager.Clear();
			this.publicationManager.Clear();
			this.presUsageManager.Clear();
			// Temporary paths may be files or directories; delete failures are swallowed so that
			// one locked path does not stop cleanup of the rest.
			for (int i = 0; i < this.tmpFiles.Count; i++)
			{
				string text = this.tmpFiles[i];
				if (File.Exists(text))
				{
					try
					{
						File.Delete(text);
					}
					catch
					{
					}
				}
				else if (Directory.Exists(text))
				{
					try
					{
						Directory.Delete(text, true);
					}
					catch
					{
					}
				}
			}
			if (this.UploadDownloadStorageTokens.Any<string>())
			{
				// The provider comes from this instance's service provider, or from the source
				// manager's when that is null. GetRequiredService throws when a provider exists
				// but the service is not registered.
				IUploadDownloadFileStorageProvider uploadDownloadFileStorageProvider = this._serviceProvider?.GetRequiredService<IUploadDownloadFileStorageProvider>() ?? this._sourceManager?.ms?.ServiceProvider?.GetRequiredService<IUploadDownloadFileStorageProvider>();
				if (uploadDownloadFileStorageProvider != null)
				{
					foreach (string text2 in from t in this.UploadDownloadStorageTokens
					where !string.IsNullOrEmpty(t)
					select t)
					{
						// Only IOException is swallowed; any other removal failure propagates out
						// of Clear before the token list is cleared.
						try
						{
							uploadDownloadFileStorageProvider.RemoveFileAsync(text2).GetAwaiter().GetResult();
						}
						catch (IOException)
						{
						}
					}
				}
				this.UploadDownloadStorageTokens.Clear();
			}
		}

		internal AlfaIntArray GetUsedClassId
		{
			get
			{
				if (this._sourceManager != null)
				{
					return new AlfaIntArray(this._sourceManager.classHash.GetUsedClassId());
				}
				return new AlfaIntArray();
			}
		}

		/// <summary>
		/// Returns the lowest positive id not in use, scanning upward from 1. For example, used ids
		/// {1, 2, 4} give 3. Returns 0 only if every positive int is taken.
		/// </summary>
		internal int GetFreeClassId()
		{
			AlfaIntArray alfaIntArray = this.GetUsedClassId;
			for (int i = 1; i < 2147483647; i++)
			{
				if (!alfaIntArray.Contains(i))
				{
					alfaIntArray.Add((double)i);
					return i;
				}
			}
			return 0;
		}

		public AlfaStrArray GetAllClassNames()
		{
			return this.GetAllClassNames(false);
		}

		public AlfaStrArray GetAllClassNames(bool bStereotypes)
		{
			return this.GetAllClassNames(bStereotypes, false);
		}

		public AlfaStrArray GetAllPublicClassNames(bool bStereotypes)
		{
			return this.GetAllClassNames(bStereotypes, false, false, true);
		}

		public AlfaStrArray GetAllClassNames(bool bStereotypes, bool bOnlyVisible)
		{
			return this.GetAllClassNames(bStereotypes, bOnlyVisible, false, false);
		}

		/// <summary>
		/// Filters are combined with AND: a class is listed only if it passes every enabled flag.
		/// With bStereotypes, each stereotype adds an extra "Class:Stereotype" entry after the
		/// class name; for example, class Order with stereotype Draft gives "Order" and
		/// "Order:Draft". The initial capacity is the class count and grows if stereotypes are
		/// added.
		/// </summary>
		public AlfaStrArray GetAllClassNames(bool bStereotypes, bool bOnlyVisible, bool bOnlyHasTable, bool bOnlyPublic = false)
		{
			AlfaStrArray alfaStrArray = new AlfaStrArray(this.SourceManager.classes.Count);
			for (int i = 0; i < this.SourceManager.classes.Count; i++)
			{
				AlfaClass alfaClass = this.SourceManager.classes[i];
				if (!bOnlyHasTable || alfaClass.HasTable)
				{
					if (!bOnlyVisible || alfaClass.Visibility == Visibility.Visible)
					{
						if (!bOnlyPublic || alfaClass.Accessibility == AlfaAccessibility.Public)
						{
							alfaStrArray.Add(alfaClass.Name);
							if (bStereotypes)
							{
								for (int j = 0; j < alfaClass.Stereotypes.Count; j++)
								{
									alfaStrArray.Add(alfaClass.Name + ":" + alfaClass.Stereotypes[j].Name);
								}
							}
						}
					}
				}
			}
			return alfaStrArray;
		}

		public AlfaStrArray GetAllSubClassesNames(string aClassName)
		{
			return this.GetAllSubClassesNames(aClassName, false);
		}

		public AlfaStrArray GetAllSubClassesNames(string aClassName, bool bStereotype)
		{
			// A null name means every class, and in that case bStereotype is ignored.
			if (aClassName == null)
			{
				return this.GetAllClassNames();
			}
			AlfaClass alfaClass = this.FindClassByName(aClassName);
			// An unknown class name gives an empty array, not null.
			if (alfaClass == null)
			{
				return new AlfaStrArray();
			}
			AlfaClassArray alfaClassArray = new AlfaClassArray();
			alfaClass.GetAllChildren(alfaClassArray);
			AlfaStrArray alfaStrArray = new AlfaStrArray(alfaClassArray.Count);
			for (int i = 0; i < alfaClassArray.Count; i++)
			{
				alfaClass = alfaClassArray[i];
				alfaStrArray.Add(alfaClass.Name);
				if (bStereotype)
				{
					for (int j = 0; j < alfaClass.Stereotypes.Count; j++)
					{
						alfaStrArray.Add(alfaClass.Name + ":" + alfaClass.Stereotypes[j].Name);
					}
				}
			}
			return alfaStrArray;
		}

		/// <summary>
		/// Each name is resolved without stereotypes, and the results are merged with Adjoin. A
		/// null entry contributes every class name.
		/// </summary>
		public AlfaStrArray GetAllSubClassesNames(AlfaStrArray aClassNames)
		{
			AlfaStrArray alfaStrArray = new AlfaStrArray();
			for (int i = 0; i < aClassNames.Count; i++)
			{
				AlfaStrArray allSubClassesNames = this.GetAllSubClassesNames(aClassNames[i]);
				alfaStrArray.Adjoin(allSubClassesNames);
			}
			return alfaStrArray;
		}

		/// <summary>
		/// The properties below forward to the source manager, to AlfaRunTimeEnv, or to fields set
		/// up by this class, so the ones that use SourceManager need it to be initialized first.
		/// </summary>
		public Hashtable FullRelationHash
		{
			get
			{
				return this.SourceManager.FullRelationHash;
			}
		}

		public AlfaClassArray Classes
		{
			get
			{
				return this.SourceManager.classes;
			}
		}

		public AlfaClassArray RootClasses
		{
			get
			{
				return this.SourceManager.rootClasses;
			}
		}

		public AlfaViewManager ViewManager
		{
			get
			{
				return this.SourceManager.viewManager;
			}
		}

		public AlfaMultiCultureManager MultiCultureManager
		{
			get
			{
				return this.SourceManager.cultureManager;
			}
		}

		public AlfaMultiConfigManager MultiConfigManager
		{
			get
			{
				return this.SourceManager.multiConfigManager;
			}
		}

		public AlfaDiagramManager DiagramManager
		{
			get
			{
				return this.SourceManager.diagramManager;
			}
		}

		public AlfaAssemblyManager AssemblyManager
		{
			get
			{
				return AlfaRunTimeEnv.AssemblyManager;
			}
		}

		public AlfaEnumManager EnumManager
		{
			get
			{
				return this.SourceManager.enumManager;
			}
		}

		public AlfaClassModelManager ClassModelManager
		{
			get
			{
				return this.SourceManager.classModelManager;
			}
		}

		public AlfaUserManager UserManager
		{
			get
			{
				return this.userManager;
			}
		}

		public AlfaMandateManager MandateManager
		{
			get
			{
				return this.SourceManager.mandateManager;
			}
		}

		public AlfaIconManager IconManager
		{
			get
			{
				return this.SourceManager.iconManager;
			}
		}

		public AlfaDocMan DocManager
		{
			get
			{
				return this.docManager;
			}
		}

		public AlfaHelpContentManager HelpContentManager
		{
			get
			{
				return this.helpContentManager;
			}
		}

		public AlfaImageManager ImageManager
		{
			get
			{
				return this.imageManager;
			}
		}

		public virtual AlfaReleaseStatusManager ReleaseStatusManager
		{
			get
			{
				return this.solution.ReleaseStatusManager;
			}
		}

		public virtual AlfaCore.Events.EventManager EventManager
		{
			get
			{
				return this.eventManager;
			}
		}

		public virtual AlfaWorkflowManager WorkflowManager
		{
			get
			{
				return this.workflowManager;
			}
		}

		public virtual AlfaReportManager ReportManager
		{
			get
			{
				return this.reportManager;
			}
		}

		public virtual AlfaCore.DataWorkbench.DataWorkbenchManager DataWorkbenchManager
		{
			get
			{
				return this.SourceManager.dwbManager;
			}
		}

		public virtual AlfaCore.DataWorkbench.RuntimeDataWorkbenchManager RuntimeDataWorkbenchManager
		{
			get
			{
				return this.runtimeDataWorkbenchManager;
			}
		}

		public AlfaPublicationManager PublicationManager
		{
			get
			{
				return this.publicationManager;
			}
		}

		public GuidePagesManager GPManager
		{
			get
			{
				return this.SourceManager.gpManager;
			}
		}

		public AlfaDbExtManager DbExtensionManager
		{
			get
			{
				return this.SourceManager.dbExtManager;
			}
		}

		public PresentationUsageManager PresUsageManager
		{
			get
			{
				return this.presUsageManager;
			}
		}

		public DefMultipleConfigManager DefMultipleConfigManager
		{
			get
			{
				return this.SourceManager.defMultipleConfigManager;
			}
		}

		public virtual ObjectLifeCycleManager ObjectLifeCycleManager
		{
			get
			{
				// Returns null rather than throwing when no solution exists.
				if (this.solution != null)
				{
					return this.solution.ObjectLifeCycleManager;
				}
				return null;
			}
		}

		public virtual AlfaCore.Licensing.V3.AlfaLicenseTemplateManager anLicenseTemplateManager
		{
			get
			{
				return this.SourceManager.anLicTemplateManager;
			}
		}

		public AlfaCore.Voice.VoiceSupportManager VoiceSupportManager
		{
			get
			{
				return this.voiceSupportManager;
			}
		}

		public virtual AlfaResourceBundleManager ResourceBundleManager
		{
			get
			{
				return this.resBundleManger;
			}
		}

		public virtual AlfaGlobalFilterParamDefManager GlobalFilterManager_design
		{
			get
			{
				return this.globalFilterManager_design;
			}
		}

		public virtual UserGlobalFilterParamManager GlobalFilterManager
		{
			get
			{
				return this.globalFilterManager;
			}
		}

		/// <summary>
		/// Creates only the two mutexes, with no database, meta-model or user; Clear closes these
		/// mutexes.
		/// </summary>
		public void Start()
		{
			this.instanceMutex = new Mutex(false);
			this.lockMutex = new Mutex(false);
		}

		public void Start(AlfaLoginInfo anInfo, bool bReadMetaModel = true, bool bInitStaticEnv = true, bool bInitRTLicense = false)
		{
			// The connection pool identity comes from IApplicationUniqueIDProvider, which must be
			// registered in ServiceProvider, or GetRequiredService throws.
			Start(anInfo, bReadMetaModel, bInitStaticEnv, bInitRTLicense, this.ServiceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID);
		}

		/// <summary>
		/// As above, on the connection pool named by connectionPoolIdentity (blank: the default pool),
		/// for hosts that give the pool themselves instead of an application ID service.
		/// </summary>
		public void Start(AlfaLoginInfo anInfo, bool bReadMetaModel, bool bInitStaticEnv, bool bInitRTLicense, string connectionPoolIdentity)
		{
			// Stored so that Clear knows whether to undo the runtime translation this call sets
			// up.
			this.bInitStaticEnv = bInitStaticEnv;
			anInfo.ModelSource = this;
			this.loginInfo = anInfo;
			this.alias = anInfo.Alias;
			this.guiMode = this.alias.GuiMode;
			if (bInitStaticEnv)
			{
				// These AlfaRunTimeEnv settings are static and affect every model source in the
				// process.
				AlfaRunTimeEnv.Alias = anInfo.Alias;
				AlfaRunTimeEnv.InitBriritorLogging(this.alias);
			}
			if (bInitRTLicense)
			{
				AlfaRunTimeEnv.InitFenlaNex(this);
			}
			LogHelper.WriteDebug(LogSubjects.Startup, "ModelSource.Start " + anInfo.Alias.Name, null, false, "Start", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 1820);
			this.instanceMutex = new Mutex(false);
			this.lockMutex = new Mutex(false);
			// The connection is opened here, before the meta-model is read, and tagged with the
			// login user name until a tracking name replaces it.
			this.DB = this.CreateDbConnection(connectionPoolIdentity);
			this.DB.UsageInfo = "InUse";
			this.DB.UserName = anInfo.Username;
			if (bReadMetaModel)
			{
				SolutionOptionsManager.Reset();
				// Temp directory and selector table creation failures are logged only, so startup
				// continues without them.
				try
				{
					if (bInitStaticEnv)
					{
						AlfaRunTimeEnv.CreateTmpDir();
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex, false, "Start", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 1837);
				}
				try
				{
					new ObjectSelectorContextManager(this).CreateTable();
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex, false, "Start", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 1845);
				}
				this._sourceManager.Init();
				// The version check runs after _sourceManager.Init and aborts Start with an
				// AlfaSystemException when the meta-model version fails AlfaProductVersion.Check.
				if (this.CheckProductVersion && !AlfaProductVersion.Check(this.EnvOptions.ProductVersion))
				{
					throw new AlfaSystemException(AlfaError.SDK_ModelVersionIncompatible, string.Format(Tr.Translate("The meta-model version {0} is incompatible with the current version of the system {1}. \r\nPlease update meta-model."), AlfaProductVersion.ParseVersionToDisplay(this.EnvOptions.ProductVersion), AlfaProductVersion.ParseVersionToDisplay("11.9.2")));
				}
				if (this.EnvOptions != null)
				{
					LogHelper.MetaModelVersion = this.EnvOptions.ProductVersion;
				}
				try
				{
					// In this branch the external sources are initialized once here; when the
					// meta-model is not read, they are initialized further down instead, so each
					// path calls Init once.
					this.extSourceManager.Init();
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex, false, "Start", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 1863);
				}
				if (bInitStaticEnv)
				{
					Tr.InitRuntimeTranslation(this);
					AlfaRunTimeEnv.InitCustomerFacedRoundingRule(this);
				}
				if (!anInfo.IsSysAdmin)
				{
					// Normal users log in through UserManager. If getting the tracking name fails,
					// DB.UserName keeps the plain login name set above.
					this.user = this.UserManager.LoginUser(anInfo);
					try
					{
						this.DB.UserName = this.GetUserTrackingName();
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex, false, "Start", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 1889);
					}
				}
				else
				{
					// A system administrator gets a built-in user without a UserManager login.
					this.user = AlfaUser.CreateSysAdmin();
				}
			}
			if (bInitStaticEnv)
			{
				AlfaTranslationServicesManager.InitTranslationServicesConfig(this);
			}
			// The default culture is applied before solution and manager initialization.
			this.SetDefaultCulture();
			// One try covers the whole chain, so the first exception skips every later step,
			// including creation of helpContentManager, and is only logged.
			try
			{
				if (this.solution != null)
				{
					this.solution.Init();
				}
				if (this.searchManager != null)
				{
					this.searchManager.Init(this, false);
				}
				if (this.rightsManager != null)
				{
					this.rightsManager.Init();
				}
				if (this.docManager != null)
				{
					this.docManager.Init();
				}
				if (this.extSourceManager != null && !bReadMetaModel)
				{
					this.extSourceManager.Init();
				}
				if (this.EnumManager != null)
				{
					this.EnumManager.Initialize(this);
				}
				if (this.IconManager != null)
				{
					this.IconManager.Initialize(this);
				}
				this.helpContentManager = new AlfaHelpContentManager(this);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex, false, "Start", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 1924);
			}
			// Guarded on its own, so presentation usage still initializes after a failure in the
			// block above.
			try
			{
				this.presUsageManager.Init();
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex, false, "Start", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 1931);
			}
		}

		/// <summary>
		/// Sets both the meta-model culture and the data culture to the base culture of the default
		/// culture. When no default culture exists, or setting it throws, the cultures stay as they
		/// were and the error is only logged.
		/// </summary>
		public void SetDefaultCulture()
		{
			try
			{
				if (this.MultiCultureManager.DefaultCulture != null)
				{
					this.SetMMCulture(this.MultiCultureManager.DefaultCulture.BaseCulture);
					this.SetDataCulture(this.MultiCultureManager.DefaultCulture.BaseCulture);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex, false, "SetDefaultCulture", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 1953);
			}
		}

		/// <summary>
		/// Switches both cultures to culture 1033 when the culture manager defines it. Returns
		/// false if that culture is missing or the switch throws.
		/// </summary>
		public bool SetNativeCulture()
		{
			try
			{
				AlfaMMCulture culture = this.MultiCultureManager.GetCulture(1033);
				if (culture != null)
				{
					this.SetMMCulture(culture.BaseCulture);
					this.SetDataCulture(culture.BaseCulture);
					return true;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex, false, "SetNativeCulture", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 1971);
			}
			return false;
		}

		/// <summary>
		/// Starts on a database the caller supplies instead of opening one from login info. It does
		/// not log a user in, and apart from presentation usage, errors from initialization
		/// propagate to the caller.
		/// </summary>
		public void Start(AlfaDatabase aDb, bool bInitStaticEnv)
		{
			this.bInitStaticEnv = bInitStaticEnv;
			this.instanceMutex = new Mutex(false);
			this.lockMutex = new Mutex(false);
			aDb.IsDatabaseCompatibilityCheckRequired = this.bCheckDbCompatibility;
			aDb.IsDatabaseLockCheckRequired = this.bCheckDbAccess;
			// Takes a connection from the pool only when the supplied database is not already
			// open.
			if (!aDb.IsOpen())
			{
				aDb.GetConnectionFromPool();
			}
			this.DB = aDb;
			aDb.ModelSource = this;
			// A memory database loads the meta-model through InitMemoryDatabase; otherwise it uses
			// the normal Init.
			if (this._bMemoryDatabase)
			{
				this._sourceManager.InitMemoryDatabase();
			}
			else
			{
				this._sourceManager.Init();
			}
			if (this.CheckProductVersion && !AlfaProductVersion.Check(this.EnvOptions.ProductVersion))
			{
				throw new AlfaSystemException(AlfaError.SDK_ModelVersionIncompatible, string.Format(Tr.Translate("The meta-model version {0} is incompatible with the current version of the system {1}. \r\nPlease update meta-model."), AlfaProductVersion.ParseVersionToDisplay(this.EnvOptions.ProductVersion), AlfaProductVersion.ParseVersionToDisplay("11.9.2")));
			}
			this.extSourceManager.Init();
			this.solution.Init();
			if (bInitStaticEnv)
			{
				AlfaRunTimeEnv.InitBriritorLogging(this.alias);
				AlfaRunTimeEnv.InitCustomerFacedRoundingRule(this);
			}
			try
			{
				this.presUsageManager.Init();
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex, false, "Start", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 2060);
			}
		}

		/// <summary>
		/// Only the memory-database mode builds a storage manager, from the IProviderMM service. If
		/// a source manager exists, the storage manager is attached to it; otherwise a new source
		/// manager is created. In the other mode the exception thrown below is caught by this
		/// method's own handler and logged, so the method returns without creating anything.
		/// </summary>
		public void InitMMStorageManager()
		{
			try
			{
				if (this._bMemoryDatabase)
				{
					IProviderMM requiredService = this.ServiceProvider.GetRequiredService<IProviderMM>();
					this._mmStorageManager = new AlfaMMStorageManagerBridge(this, requiredService);
					if (this._sourceManager != null)
					{
						this._sourceManager.mmStorageManager = this._mmStorageManager;
					}
					else
					{
						this._sourceManager = new AlfaModelSourceManager(this);
					}
				}
				else
				{
					throw new Exception("Please start Redis..");
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex, false, "InitMMStorageManager", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 2083);
			}
		}

		/// <summary>
		/// A passed-in user is reused only when its name matches the login name; otherwise
		/// UserManager performs the login, and a failed login returns null. DB.UserName changes
		/// only after a successful fresh login.
		/// </summary>
		public AlfaUser LoginNamedUser(AlfaLoginInfo anInfo, AlfaUser aUser = null)
		{
			if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Authentication))
			{
				LogHelper.WriteDebug(LogSubjects.Authentication, string.Format("LoginNamedUser started, LoginInfo: {0}, AlfaUser: {1}", anInfo.SerializeToString(true), (aUser != null) ? aUser.Name : "(null)"), null, false, "LoginNamedUser", "C:\\a\\1\\s\\Core\\AlfaCore\\ModelSource\\AlfaModelSource.cs", 2096);
			}
			this.guiMode = this.alias.GuiMode;
			anInfo.IsVisitor = false;
			anInfo.Alias = this.alias;
			anInfo.ModelSource = this;
			if (aUser == null || aUser.Name != anInfo.Username)
			{
				aUser = this.UserManager.LoginUser(anInfo);
				if (aUser != null)
				{
					this.DB.UserName = anInfo.Username;
				}
			}
			if (aUser == null)
			{
				return null;
			}
			// A user who must change password becomes current but returns here, before profile
			// checks, culture selection, the session id and rights initialization.
			if (aUser.ChangePassword)
			{
				this.user = aUser;
				return aUser;
			}
			this.user = aUser;
			// The requested profile must be among the user's executable profiles, and the current
			// profile changes only when it differs. A blank request lets UserManager choose the
			// current profile.
			if (anInfo.CheckProfiles)
			{
				if (aUser.ExecutableProfiles.Count == 0)
				{
					throw new AlfaLoginException(AlfaError.UM_NoProfileAllowedToBeUsed);
				}
				if (!string.IsNullOrWhiteSpace(anInfo.Profile))
				{
					if (!aUser.ExecutableProfiles.Contains(anInfo.Profile))
					{
						throw new AlfaLoginException(AlfaError.UM_NotValidProfile);
					}
					if (aUser.CurrentProfile == null || aUser.CurrentProfile.Name != anInfo.Profile)
					{
						this.UserManager.SetUserCurrentProfile(aUser, anInfo.Profile);
					}
				}
				else
				{
					this.UserManager.SetUserCurrentProfile(aUser);
				}
				if (aUser.CurrentProfile != null)
				{
					this.userActivityTracking.RegisterProfile(aUser.CurrentProfile, aUser, DateTime.Today);
				}
				anInfo.Profiles.Set(aUser.ExecutableProfiles.GetNames());
				anInfo.ProfileRefs = new AlfaRefArray(aUser.ExecutableProfiles.Select(p => p.Reference).ToArray());
			}
			// The last culture is restored only when it is not invariant and is still defined
			// among the meta-model cultures; otherwise the default culture applies. The expand
			// mode keeps its own last culture, separate from the normal one.
			if (this.expandManager != null && this.expandManager.IsExpand)
			{
				if (aUser.LastExpandLoginCulture != AlfaMultiCultureManager.Invariant && this.MultiCultureManager.MMCultures.Find(aUser.LastExpandLoginCulture) != null)
				{
					this.ChangeCulture(aUser.LastExpandLoginCulture);
				}
				else
				{
					this.SetUserExpandDefaultCulture();
				}
			}
			else if (aUser.LastLoginCulture != AlfaMultiCultureManager.Invariant && this.MultiCultureManager.MMCultures.Find(aUser.LastLoginCulture) != null)
			{
				this.ChangeCulture(aUser.LastLoginCulture);
			}
			else
			{
				this.SetUserDefaultCulture();
			}
			// The session id and rights are set after the culture, because ChangeCulture replaces
			// the solution.
			this.iSession = this.user.SessionId;
			this.rightsManager.Init();
			return aUser;
		}

		/// <summary>
		/// Logs in without profile checks or culture selection, then copies the resolved user name
		/// back into anInfo, since it may differ from the name that was passed in.
		/// </summary>
		public AlfaUser LoginExpressViewUser(AlfaLoginInfo anInfo)
		{
			anInfo.Alias = this.alias;
			AlfaUser alfaUser = this.UserManager.LoginUser(anInfo);
			if (alfaUser != null)
			{
				anInfo.Username = alfaUser.Name;
				this.DB.UserName = anInfo.Username;
			}
			if (alfaUser == null)
			{
				return null;
			}
			this.user = alfaUser;
			this.iSession = this.user.SessionId;
			this.rightsManager.Init();
			return alfaUser;
		}

		/// <summary>
		/// A user with no current profile is tracked with empty profile name and type.
		/// </summary>
		public void WriteUserLoginTracking(AlfaUser anUser)
		{
			string name = anUser.Name;
			string text = "";
			string profile_Type = "";
			if (anUser.CurrentProfile != null)
			{
				text = anUser.CurrentProfile.Name;
				profile_Type = anUser.CurrentProfile.UserActivityType.ToString();
			}
			this.DB.WriteUserLoginTracking(name, text, profile_Type);
		}

		/// <summary>
		/// The argument is passed to CreateDatabaseObject as the application id; Start gives it the
		/// connection pool identity. Options are set before the connection opens so they apply from
		/// the start.
		/// </summary>
		protected AlfaDatabase CreateDbConnection(string applicationID)
		{
			AlfaDatabase alfaDatabase = AlfaDatabase.CreateDatabaseObject(this.alias, applicationID);
			this.DatabaseDriver = this.alias.DatabaseDriver;
			alfaDatabase.ModelSource = this;
			this.SetDbOptions(alfaDatabase);
			alfaDatabase.OpenBriritorConnection(false);
			return alfaDatabase;
		}

		/// <summary>
		/// Expand admin timeout takes precedence, and ExpandWeb qualifies for both rules. For
		/// example, ExpandWeb with no admin timeout and a UI timeout of 30 gets 30, while Developer
		/// with only a UI timeout keeps the database default.
		/// </summary>
		protected virtual void SetDbOptions(AlfaDatabase db)
		{
			db.IsDatabaseCompatibilityCheckRequired = this.bCheckDbCompatibility;
			db.IsDatabaseLockCheckRequired = this.bCheckDbAccess;
			if ((this.AlfaProduct == AlfaProducts.ExpandWeb || this.AlfaProduct == AlfaProducts.ExpandWindows || this.AlfaProduct == AlfaProducts.Developer || this.AlfaProduct == AlfaProducts.Admin) && this.alias.ServerOptions.ExpandAdminExecutionTimeout != null)
			{
				db.CommandTimeout = new int?(this.alias.ServerOptions.ExpandAdminExecutionTimeout.Value);
				return;
			}
			if ((this.AlfaProduct == AlfaProducts.WebApplication || this.AlfaProduct == AlfaProducts.ExpandWeb) && this.alias.ServerOptions.UIExecutionTimeout != null)
			{
				db.CommandTimeout = new int?(this.alias.ServerOptions.UIExecutionTimeout.Value);
			}
		}

		/// <summary>
		/// Building the CultureInfo first means an unsupported id throws before any state changes.
		/// The instance tree and solution are then replaced, so existing instances and solution
		/// state are discarded before the solution is reinitialized in the new culture.
		/// </summary>
		public void ChangeCulture(int iCulture)
		{
			CultureInfo cultureInfo = new CultureInfo(iCulture);
			this.instanceTree = new AlfaInstTree();
			this.solution = new AlfaSolution(this);
			this.SetMMCulture(cultureInfo.LCID);
			this.SetDataCulture(cultureInfo.LCID);
			this.solution.Init();
		}

		/// <summary>
		/// If a restricted database user applies, a separate model source is started under that
		/// user and returned. Otherwise this instance's command timeout is changed in place and
		/// this instance is returned, so callers must call ClearSpecificDBAccess to restore the
		/// timeout. An explicit timeout takes priority over the report timeout.
		/// </summary>
		public AlfaModelSource GetMSForSpecificDbAccess(AlfaDbRestrictedUserType restObjtype, IAlfaDbRestrictedObject restObject = null, TimeSpan? aCommandTimeout = null)
		{
			AlfaDbRestrictedUser dbUser = AlfaDbExtManager.GetDbUser(this, this.user, restObjtype, restObject);
			if (dbUser != null)
			{
				AlfaDbRestrictedModelSource alfaDbRestrictedModelSource = new AlfaDbRestrictedModelSource(this);
				if (aCommandTimeout != null)
				{
					alfaDbRestrictedModelSource.Start(dbUser, aCommandTimeout);
				}
				else if (restObjtype == AlfaDbRestrictedUserType.Report && AlfaRunTimeEnv.ReportExecutionTimeout != null)
				{
					alfaDbRestrictedModelSource.Start(dbUser, AlfaRunTimeEnv.ReportExecutionTimeout);
				}
				else
				{
					alfaDbRestrictedModelSource.Start(dbUser, null);
				}
				return alfaDbRestrictedModelSource;
			}
			if (aCommandTimeout != null)
			{
				this.DB.ReplaceCommandTimeout(aCommandTimeout.Value);
			}
			else if (restObjtype == AlfaDbRestrictedUserType.Report && AlfaRunTimeEnv.ReportExecutionTimeout != null)
			{
				this.DB.ReplaceCommandTimeout(AlfaRunTimeEnv.ReportExecutionTimeout.Value);
			}
			return this;
		}

		/// <summary>
		/// Restores the command timeout that GetMSForSpecificDbAccess may have replaced on this
		/// instance's database.
		/// </summary>
		public virtual void ClearSpecificDBAccess(AlfaDataSet ds)
		{
			if (this.DB != null)
			{
				this.DB.RestoreCommandTimeout();
			}
		}

		/// <summary>
		/// Copies through an in-memory UTF-8 XML round trip that carries environment options,
		/// cultures and the class model. The target is cleared before the try, so a failure leaves
		/// it empty or partly read, and the error is rethrown as AlfaCoreException with only the
		/// original message.
		/// </summary>
		public void DeepCopy(AlfaModelSource toModelSource)
		{
			toModelSource.SourceManager.Clear();
			AlfaXmlWriter alfaXmlWriter = null;
			XmlTextReader xmlTextReader = null;
			try
			{
				MemoryStream memoryStream = new MemoryStream(1024);
				alfaXmlWriter = new AlfaXmlWriter(memoryStream, Encoding.UTF8);
				AlfaMetaModelInfo alfaMetaModelInfo3 = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.Standard);
				alfaMetaModelInfo3.ContainsEnvOptions = true;
				alfaMetaModelInfo3.ContainsMultiCultures = true;
				alfaMetaModelInfo3.ContainsClassModel = true;
				AlfaMetaModel alfaMetaModel = new AlfaMetaModel(this);
				alfaMetaModel.WriteStartDocument(alfaXmlWriter);
				alfaMetaModel.WriteXml(alfaXmlWriter, alfaMetaModelInfo3, "");
				alfaMetaModel.WriteEndDocument(alfaXmlWriter);
				alfaXmlWriter.Flush();
				// The stream must be rewound, or the reader would start at the end of the written
				// XML.
				memoryStream.Position = 0L;
				xmlTextReader = new XmlTextReader(memoryStream);
				new AlfaMetaModel(toModelSource).ReadXml(xmlTextReader);
			}
			catch (Exception ex)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot copy the model source: ") + ex.Message);
			}
			finally
			{
				if (alfaXmlWriter != null)
				{
					alfaXmlWriter.Close();
				}
				if (xmlTextReader != null)
				{
					xmlTextReader.Close();
				}
			}
		}

		/// <summary>
		/// An unknown class gives an empty array rather than null.
		/// </summary>
		public AlfaPropertyArray GetClassProperties(string aClassName)
		{
			AlfaClass alfaClass = this.FindClassByName(aClassName);
			if (alfaClass == null)
			{
				return new AlfaPropertyArray();
			}
			return alfaClass.GlobalProperties;
		}

		public AlfaStrArray GetClassPropertiesForSql(string aClassName)
		{
			AlfaStrArray alfaStrArray = new AlfaStrArray();
			AlfaClass alfaClass = this.FindClassByName(aClassName);
			if (alfaClass == null)
			{
				return alfaStrArray;
			}
			foreach (AlfaProperty alfaProperty in alfaClass.GlobalProperties)
			{
				// Only persistent, non-static properties are kept. References are excluded when
				// they have reference support, and binary data when it is a shadow.
				if (alfaProperty.IsPersistent && !alfaProperty.IsStatic && (alfaProperty.Type != AlfaValueType.Reference || !alfaProperty.HasRefSupport) && (alfaProperty.Type != AlfaValueType.Bindata || !alfaProperty.IsShadow))
				{
					alfaStrArray.Add(alfaProperty.Name);
				}
			}
			return alfaStrArray;
		}

		/// <summary>
		/// Returns null when either the class or the property is not found.
		/// </summary>
		public AlfaValue GetPropertyDefaultValue(string aClassName, string aPropName)
		{
			AlfaClass alfaClass = this.FindClassByName(aClassName);
			if (alfaClass == null)
			{
				return null;
			}
			AlfaProperty property = alfaClass.GetProperty(aPropName);
			if (property != null)
			{
				return property.DefaultValue;
			}
			return null;
		}

		public AlfaProperty FindPropertyByName(string aClassName, string aPropName)
		{
			AlfaClass alfaClass = this.FindClassByName(aClassName);
			if (alfaClass == null)
			{
				return null;
			}
			return alfaClass.GetProperty(aPropName);
		}

		public AlfaClass FindClassByName(string aName)
		{
			return this.SourceManager.classHash.FindByName(aName);
		}

		public AlfaClass FindClassByTechName(string aName)
		{
			return this.SourceManager.classHash.FindByTechName(aName);
		}

		public AlfaClass FindClassById(int anId)
		{
			return this.SourceManager.classHash.FindById(anId);
		}

		public AlfaClass FindClassByGuid(string aClassGuid)
		{
			return this.SourceManager.classHash.FindByGuid(aClassGuid);
		}

		/// <summary>
		/// Checks only each parent's own Properties, not inherited ones, and returns the first
		/// class in the list from GetAllParents that declares the name. Returns null when none
		/// does.
		/// </summary>
		public AlfaClass FindPropertyOwner(AlfaClass aClass, string aPropName)
		{
			AlfaClassArray alfaClassArray = new AlfaClassArray();
			aClass.GetAllParents(alfaClassArray);
			foreach (AlfaClass alfaClass in alfaClassArray)
			{
				if (alfaClass.Properties.Find(aPropName) != null)
				{
					return alfaClass;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns an empty string when no class has the reference's class id.
		/// </summary>
		public string GetClassName(AlfaReference aRef)
		{
			AlfaClass alfaClass = this.FindClassById(aRef.ClassId);
			if (alfaClass != null)
			{
				return alfaClass.Name;
			}
			return "";
		}
	}
}
