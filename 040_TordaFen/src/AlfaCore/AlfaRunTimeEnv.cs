/*
 * Holds process-wide runtime state in static members: the mode (Standalone, Server or WebService),
 * session and profile ids, the current model source and alias, the license and assembly managers,
 * and timeouts. Nearly all folder and file paths are delegated to an IRuntimePathManager, which
 * InitFromRuntimeConfiguration supplies, so that call has to come before any path member,
 * temp-folder helper or InitBriritorLogging is used. The mode changes how CombinePath joins paths
 * and how TmpDirManager treats released folders. TmpDirManager hands out GUID-named subfolders
 * under TmpPhysicalPath and, in web service mode, keeps released ones for reuse. LockObject and a
 * few private locks guard the shared state. WebDeviceContext carries default screen and window
 * sizes and a pixel ratio.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using AlfaCore.Infrastructure;
using AlfaCore.Licensing;
using QuanoLix;
using ObdaLix;
using Microsoft.Extensions.Options;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace AlfaCore
{
	public partial class AlfaRunTimeEnv
	{
		/// <summary>
		/// verification that the database scheme is correct
		/// </summary>
		public static int version = 70;
		/// <summary>
		/// Plain statics with no locking, unlike indicatorModelVersion, so concurrent writers to
		/// SessionID or UserProfileID are not coordinated.
		/// </summary>
		private static int sessionID = 0;
		private static int profileID = 0;
		/// <summary>
		/// IsStandalone, IsServerMode and IsWebService compare against this value, and CombinePath
		/// and TmpDirManager branch on it.
		/// </summary>
		private static AlfaMode alfaMode = AlfaMode.Standalone;
		private static bool bAdvancedMode = false;
      private static string logFile = "log.txt";

      public const string SmallIconDirName		= @"SmallIcons\";
      public const string LargeIconDirName		= @"LargeIcons\";
      public const string FreeIconDirName			= @"FreeIcons\";
      public const string OriginalImageDirName	= @"OriginalImages\";
      public const string HelpContentImageDirName	= @"HelpContentImages\";

		/// <summary>
		/// Advanced through Interlocked in GetCounterAsInt, so concurrent callers each get a
		/// distinct value.
		/// </summary>
		private static int _counter = 0;
      private static string imagesDirName = @"images\";
      private static string runtimeDirName = @"Runtime\";
      private static string solutionGuideDir = "SOLUTION_GUIDE";
       public const string GPPicturesDirName = @"GPIcons\";

		private const string systemImagesFolderName = @"img";

		/// <summary>
		/// Assigned by InitFromRuntimeConfiguration; any member that reads it before then fails
		/// with a NullReferenceException.
		/// </summary>
		private static IRuntimePathManager _pathManager;

  		private static string webRootDir = "";
		private static string webRuntimePhysDir = "";
		private static AlfaMSAlias alias = null;
		private static object designerTag = null;
		
		/// <summary>
		/// Path like RuntimePath + alias name + '/'
		/// </summary>
		private static string aliasString = "";

      /// <summary>
      /// Customer-facing rounding function. 
      /// Signature: (double aVal, int decimals) => double rounded value
      /// Implemented in EvmeVik
      /// </summary>
      public static Func<double, int, double> CustomerFacedNumberRoundingMethod { get; private set; } = (double aVal, int aDecimals) => Math.Round(aVal, aDecimals, MidpointRounding.AwayFromZero);

      /// <summary>
      /// The platform-dependent implemenation of runtime services.
      /// Implementation differs between for ex. .NET Framework and .NET 6
      /// </summary>
      public static IRuntimePlatformService RuntimePlatformService { get; } = new EvmeVik.PlatformServiceNetCore();

		/// <summary>
		/// One instance is shared by GetTmpSubDir, ReleaseTmpSubDir and DeleteAllTmpSubDirs, so all
		/// callers draw from the same pool of temp subfolders.
		/// </summary>
		private static TmpDirManager tdm = new TmpDirManager();

      private static int indicatorModelVersion = 0;
      /// <summary>
      /// Shared lock for indicatorModelVersion, for replacing or clearing LicenseManager, and for
      /// creating or clearing _asmManager.
      /// </summary>
      public static readonly object LockObject = new object();
      private static AlfaUserPresence userPresence = AlfaUserPresence.None;

      private static AlfaLogger.Mode logMode = AlfaLogger.Mode.ALL;
      /// <summary>
      /// The list is also its own lock object in AddDirToDelete and DeleteDirsToDelete.
      /// </summary>
      private static List<string> dirsToDelete = new List<string>();
      private static AlfaModelSource ms = null;
      private static Dictionary<string, string> originalImageFileExtensions = new Dictionary<string, string>();
      public static TeamsUserStatusCache TeamsUserCache = new TeamsUserStatusCache();
      /// <summary>
      /// Serialises WriteDebugFile so that entries from different threads do not interleave in the
      /// file.
      /// </summary>
      private static object debugWriteSemaphore = new object();

      public static AlfaMSTeamsSharedConfiguration GetMSTeamsConfiguration()
		{
         // Uses whatever ModelSource holds at call time.
         return AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(ModelSource);
		}

      /// <summary>
      /// Replaced by InitFenlaNex and set to null by ClearFenlaNex; License falls back to an
      /// EmptyLicense while it is null.
      /// </summary>
      public static AlfaLicenseManager LicenseManager = null;
      public static bool DebugMode = false;
      public static int HTTPRequestExecutionTimeout = 110; // seconds
      /// <summary>
      /// Starts at 30 seconds; InitReportExecutionTimeout overwrites it only when the alias carries
      /// a value.
      /// </summary>
      public static TimeSpan? ReportExecutionTimeout = TimeSpan.FromSeconds(30);
      public static void InitCustomerFacedRoundingRule(AlfaModelSource aMs) 
      {
          // The solution options of the model source's context choose the midpoint rule, and the
          // platform service turns that rule into the function that replaces the default
          // away-from-zero rounding.
          var opts = SolutionOptionsManager.GetOptions(aMs.Context);
          
          CustomerFacedNumberRoundingMethod = RuntimePlatformService.GetCustomerFacedNumberRoundingMethod(opts.MidPointRoundingRule);
      }

      public static void InitReportExecutionTimeout(AlfaMSAlias msAlias)
      {
         // A null alias or null server options yield null here, so the previous timeout stays; a
         // configured value of 120 becomes a two-minute TimeSpan.
         var timeout = msAlias?.ServerOptions?.ReportExecutionTimeout;
         if (timeout.HasValue)
         {
            ReportExecutionTimeout = TimeSpan.FromSeconds(timeout.Value);
         }
      }

      

      #region Properties

      public static int Version
      {
         get
         {
            return version;
         }
      }

      public static string LogFile
      {
         get
         {
            return logFile;
         }
         set
         {
            logFile = value;
         }
      }

      public static AlfaUserPresence UserPresence
      {
         get
         {
            return userPresence;
         }
         set
         {
            userPresence = value;
         }
      }

      /// <summary>
      /// AlfaSG indicator model version to detect model change (new rows, new indicators, new highlighting, ..)
      /// </summary>
      public static int IndicatorModelVersion
      {
         get
         {
            // Both the getter and the setter take LockObject, so a reader on another thread sees
            // the latest version number that was written.
            lock (LockObject)
            {
               return indicatorModelVersion;
            }
         }
         set
         {
            lock (LockObject)
            {
               indicatorModelVersion = value;
            }
         }
      }

      public static IAlfaLicense License
      {
         get
         {
            // When there is no manager or no current license, a new EmptyLicense is built on each
            // call, so callers get a non-null object.
            if (LicenseManager != null && LicenseManager.CurrentLicense != null)
               return LicenseManager.CurrentLicense;
            return new EmptyLicense();
         }
      }

      private static QuanoLix.AlfaAssemblyManager _asmManager = null;

      public static QuanoLix.AlfaAssemblyManager AssemblyManager
      {
         get
         {
            return _asmManager;
         }
      }


		public static AlfaLogger.Mode LogMode
		{
			get
			{
				return logMode;
			}
		}

		public static int AdbVersion
		{
			get
			{
				// The value lives in QuanoLix.AlfaDBVersion and is not stored in this class.
				return QuanoLix.AlfaDBVersion.Version;
			}
			set
			{
				QuanoLix.AlfaDBVersion.Version = value;
			}
		}

      /// <summary>
      /// Directory path for user-specific data
      /// </summary>
		public static string UserAppDataPath
		{
			get
			{
            // CHANGE: For easier web deployment store user datafiles persistently in roaming folder
				string result = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
				// Starts as the roaming application data folder and is returned unchanged when
				// Assembly.GetEntryAssembly returns null.
				string resultTarget = result;

            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
					// These defaults apply whenever the entry assembly lacks the matching company,
					// product or informational version attribute.
					string company	= "ExampleVendor";
					string product	= "BRIRITOR";
					string version	= "1";
					object[] attrs = entryAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
					if (attrs != null && attrs.Length >0 )
						company = ((AssemblyCompanyAttribute) attrs[0]).Company;
					attrs = entryAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
					if (attrs != null && attrs.Length >0 )
						product = ((AssemblyProductAttribute) attrs[0]).Product;
					attrs = entryAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
					if (attrs != null && attrs.Length >0 )
						version = ((AssemblyInformationalVersionAttribute) attrs[0]).InformationalVersion;

					// The folder is built by joining the parts with backslashes. For example, a
					// root of C:\Roaming, company A, product B and version 2.1 give
					// C:\Roaming\A\B\2.1.
					string mask = @"{0}\{1}\{2}\{3}";
					resultTarget = string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						mask,
						result, company, product, version
					);
					// The getter creates the folder on first read, and CreateDirectory also
					// creates any missing parent folders.
					if (! Directory.Exists(resultTarget) )
						Directory.CreateDirectory(resultTarget);
				}

				return resultTarget;
			}
		}

        #region SolutionGuide


      public static string SolutionGuideDir
      {
         get
         {
            // Solution guide locations come from the path manager and need
            // InitFromRuntimeConfiguration to have run.
            return _pathManager.GetSolutionGuideVirtualPath();
         }
      }

      public static string PhysicalSolutionGuideDir
      {
         get
         {
            return _pathManager.GetSolutionGuidePhysicalFolderPath();
         }
      }

        #endregion SolutionGuide

      public static int UserProfileID
      {
         get
         {
            return profileID;
         }
         set
         {
            profileID = value;
         }
      }

      public static int SessionID
      {
         get
         {
            return sessionID;
         }
         set
         {
            sessionID = value;
         }
      }

      public static AlfaModelSource ModelSource
      {
         get
         {
            return ms;
         }
         set
         {
            ms = value;
         }
      }


      public static string CoreResourcesPath
      {
         get
         {
            return "AlfaCore.CommonResources.";
         }
      }

      public static string InstanceViewResourcePathCss
      {
         get
         {
            return CoreResourcesPath + "css.InstanceView.css";
         }
      }

      public static string InstanceViewResourcePathJs
      {
         get
         {
            return CoreResourcesPath + "js.InstanceView.js";
         }
      }

      public static string SolutionReportResourcePathCss
      {
         get
         {
            return CoreResourcesPath + "css.SolutionReport.css";
         }
      }

      public static string SolutionReportResourcePathJs
      {
         get
         {
            return CoreResourcesPath + "js.SolutionReport.js";
         }
      }

      public static AlfaMode AlfaMode
		{
			get
			{
				return alfaMode;
			}
			set
			{
				alfaMode = value;
			}
		}

		public static bool IsStandalone
		{
			get
			{
				return (alfaMode == AlfaMode.Standalone);
			}
		}
      public static bool IsAdvancedMode
      {
         get
         {
            return bAdvancedMode;
         }
         set
         {
            bAdvancedMode = value;
         }
      }

      public static bool IsServerMode
		{
			get
			{
				return (alfaMode == AlfaMode.Server);
			}
		}
		public static bool IsWebService
		{
			get
			{
				return (alfaMode == AlfaMode.WebService);
			}
		}

		#endregion Properties

		public static int GetCounterAsInt()
		{
			// The first call returns 1. Interlocked.Increment wraps past int.MaxValue to
			// int.MinValue instead of throwing.
			return System.Threading.Interlocked.Increment(ref _counter);
		}

		public static string GetCounterAsString()
		{
			// Formats the next counter value as uppercase hex without padding, so 26 becomes "1A".
			return GetCounterAsInt().ToString("X");
		}

		public static string GetRunTimeBasePath()
		{
			return _pathManager.GetRuntimeFolderVirtualPath();
		}

		public static string RuntimeRelativePath
		{
			get
			{
				return _pathManager.GetRuntimeFolderVirtualPath();
			}
		}

		public static string TmpRelativePath
		{
			get
			{
				return _pathManager.GetTempFolderVirtualPath();
			}
		}

		public static string RuntimePhysicalPath
		{
			get
			{
				return _pathManager.GetRuntimeFolderPhysicalPath();
			}
		}

		public static string TmpPhysicalPath
		{
			get
			{
				return _pathManager.GetTempFolderPhysicalPath();
			}
		}

		public static string LogPhysicalPath
		{
			get
			{
				// Plain concatenation, so the result is a valid folder path only if the runtime
				// physical path ends with a separator.
				return RuntimePhysicalPath + @"Logs\";
			}
		}

		public static string CoreScriptsPath
		{
			get
			{
				// Builds on the same runtime virtual path as RuntimeRelativePath and also relies
				// on its trailing separator.
				return GetRunTimeBasePath() + @"js\";
			}
		}

		public static string CoreCssPath
		{
			get
			{
				return GetRunTimeBasePath() + @"css\";
			}
		}

		public static string WebRootDir
		{
			get
			{
				return webRootDir;
			}
		}

		public static string WebRuntimePhysDir
		{
			get
			{
				return _pathManager.GetRuntimeFolderPhysicalPath();
			}
			// Assigned values are discarded; the getter reads from the path manager each time.
			set
			{
			}
		}

		public static string ImagePath
		{
			get
			{
				// ImagePath and SysImagePath both return the path manager's system images folder.
				return _pathManager.GetSystemImagesVirtualFolderPath();
			}
		}

		public static string SmallIconsPath
		{
			get
			{
				return _pathManager.GetSmallIconsVirtualFolderPath();
			}
		}

		public static string LargeIconsPath
		{
			get
			{
				return _pathManager.GetLargeIconsVirtualFolderPath();
			}
		}

		public static string FreeIconsPath
		{
			get
			{
				return _pathManager.GetFreeIconsVirtualFolderPath();
			}
		}

		public static string OriginalImagePath
		{
			get
			{
				return _pathManager.GetOriginalImagesVirtualFolderPath();
			}
		}

		public static string SysImagePath
		{
			get
			{
				return _pathManager.GetSystemImagesVirtualFolderPath();
			}
		}

		public static string GetGalleryIconFullPath(string anIconName, AlfaIconType aType)
		{
         return _pathManager.GetGalleryIconVirtualPath(anIconName, aType);
		}

      public static string GetGalleryIconPhysPath(string anIconName, AlfaIconType aType)
      {
         return _pathManager.GetGalleryIconPhysicalPath(anIconName, aType);
      }

      public static string GetSystemIconFullPath(string aFileName)
		{
         return _pathManager.GetSystemIconVirtualPath(aFileName);
		}
      public static string GPPicturesPath
      {
         get
         {
            return _pathManager.GetGPPicturesVirtualFolderPath();
         }
      }

      #region physical paths 
      public static string SmallIconsPhysPath
		{
			get
			{
            return _pathManager.GetSmallIconsPhysicalFolderPath();
			}
		}

		public static string LargeIconsPhysPath
		{
			get
			{
            return _pathManager.GetLargeIconsPhysicalFolderPath();
			}
		}

		public static string FreeIconsPhysPath
		{
			get
			{
            return _pathManager.GetFreeIconsPhysicalFolderPath();
			}
		}

		public static string OriginalImagesPhysPath
		{
			get
			{
            return _pathManager.GetOriginalImagesPhysicalFolderPath();
			}
		}

      public static string SvgImagesPhysPath
		{
			get
			{
            return _pathManager.GetSVGImagesPhysicalFolderPath();
			}
		}
      

      public static string GPPicturesPhysPath
      {
         get
         {
            return _pathManager.GetGPPicturesPhysicalFolderPath();
         }
      }
      #endregion physical paths

      public static string CombinePath(string path1, string path2)
		{
			string result = System.IO.Path.Combine(path1, path2);
			// In web service mode the result is turned into a URL-style path, so on Windows
			// Combine("a", "b") gives "a\b" and then "a/b". Path.Combine drops the earlier parts
			// when a later part is rooted.
			if (AlfaMode == AlfaMode.WebService)
			{
				result = result.Replace('\\', '/');
			}
			return result;
		}

		public static string CombinePath(string path1, string path2, string path3)
		{
			string result = System.IO.Path.Combine(path1, path2, path3);
			if (AlfaMode == AlfaMode.WebService)
			{
				result = result.Replace('\\', '/');
			}
			return result;
		}

		public static string CombinePath(string path1, string path2, string path3, string path4)
		{
			string result = System.IO.Path.Combine(path1, path2, path3, path4);
			if (AlfaMode == AlfaMode.WebService)
			{
				result = result.Replace('\\', '/');
			}
			return result;
		}
		/// <summary>
		/// For two to four arguments the fixed-arity overloads above are chosen; this one handles
		/// longer or array-based calls with the same separator rule.
		/// </summary>
		public static string CombinePath(params string[] paths)
		{
			string result = System.IO.Path.Combine(paths);
			if (AlfaMode == AlfaMode.WebService)
			{
				result = result.Replace('\\', '/');
			}
			return result;
		}

      /// <summary>
      /// Must run before any path member or InitBriritorLogging is used. Both values replace
      /// whatever was set before.
      /// </summary>
      public static void InitFromRuntimeConfiguration(IRuntimePathManager pathManager, IServiceProvider serviceProvider)
      {
        // Both values overwrite any earlier ones, so calling this again switches every path member
        // to the new manager.
        _pathManager = pathManager;
        HostServiceProvider = serviceProvider;
      }

      public static IServiceProvider HostServiceProvider { get; set; }

      public static void ClearOriginalImagesFileExtentionsHash()
      {
         _pathManager.ClearOriginalImagesFileExtentionsHash();
      }

      public static void AddToOriginalImagesFileExtentionsHash(string aName, string anExtention)
      {
         _pathManager.AddToOriginalImagesFileExtentionsHash(aName, anExtention);
      }

      private static string GetOriginalImageFileExtentions(string aName)
      {
         return _pathManager.GetOriginalImageFileExtentions(aName);
      }

      public static AlfaMSAlias Alias
      {
         get
         {
            return alias;
         }
         set
         {
            alias = value;
            if (alias != null)
            {
               // Only a non-null alias refreshes aliasString; assigning null keeps the previous
               // string. A null Name makes NormalizeAliasName throw a NullReferenceException.
               aliasString = NormalizeAliasName(alias.Name);
            }
         }
      }

      public static string NormalizeAliasName(string aFileName)
      {
         // Each listed character becomes an underscore, so "My Alias.v2" turns into "My_Alias_v2";
         // a null argument throws a NullReferenceException.
         aFileName = aFileName.Replace("/", "_");
         aFileName = aFileName.Replace(@"\", "_"); 
         aFileName = aFileName.Replace(":", "_");
         aFileName = aFileName.Replace("*", "_");
         aFileName = aFileName.Replace("?", "_");
         aFileName = aFileName.Replace("\"", "_");
         aFileName = aFileName.Replace("<", "_");
         aFileName = aFileName.Replace(">", "_");
         aFileName = aFileName.Replace("|", "_");
         aFileName = aFileName.Replace(" ", "_");
         aFileName = aFileName.Replace(".", "_");
         aFileName = aFileName.Replace("'", "_");
         return aFileName;
      }

      #region Paths

      public const string ALFAWEB_HOME_PAGE = "Home.aspx";
      public const string ALFAWEB_DESIGNTEST_PAGE = "DesignTest.aspx";

      

		public static string GetRuntimePhysFileName(string fName)
		{
			// Plain concatenation, so fName must not start with a separator, and the runtime
			// folder path must end with one.
			return _pathManager.GetRuntimeFolderPhysicalPath() + fName;
		}

		public static string GetRuntimeRelFilePath(string fName)
		{
         // Backslashes become forward slashes in every mode, unlike CombinePath, which converts
         // them only for web service mode.
         return (_pathManager.GetRuntimeFolderVirtualPath() + fName).Replace('\\', '/');
		}

		public static string GetTmpPhysFileName(string fName)
		{
         return _pathManager.GetTempFilePhysicalPath(fName);
		}

		public static string GetTmpRelFilePath(string fName)
		{
         return _pathManager.GetTempFileVirtualPath(fName);
		}
		#endregion

		public static void CreateTmpDir()
		{
			// DirectoryInfo.Create also creates any missing parent folders of the temp path.
			DirectoryInfo di = new DirectoryInfo(TmpPhysicalPath);
			if (!di.Exists)
				di.Create();
		}

		public static string GetTmpSubDir()
		{
			// Returns a subfolder name relative to TmpPhysicalPath with a trailing backslash; pass
			// the same name to ReleaseTmpSubDir.
			return tdm.GetDir();
		}

		public static void ReleaseTmpSubDir(string aDir)
		{
			tdm.ReleaseDir(aDir);
		}

		public static void DeleteAllTmpSubDirs()
		{
			tdm.DeleteAllDirs();
		}

		public static string GetCommandLineUser()
		{
			string result = "";
			string[] args = System.Environment.GetCommandLineArgs();
			// Only the first real argument is examined, since args[0] is the program itself. It
			// must look like USERNAME=value, with the key compared case-insensitively, so
			// "username=abc" gives "abc".
			if (args.Length > 1)
			{
				AlfaStrArray parts = new AlfaStrArray(args[1], '=');
				if (parts.Count == 2 && parts[0].ToUpperInvariant() == "USERNAME")
					result = parts[1];
			}
			return result;
		}

		public static void AddDirToDelete(string aPath)
		{
			lock (dirsToDelete)
			{
				dirsToDelete.Add(aPath);
			}
		}

		public static void DeleteDirsToDelete()
		{
			lock (dirsToDelete)
			{
				// Walks backwards so that RemoveAt does not shift entries not yet visited. If
				// Directory.Delete throws, that entry and the ones before it stay in the list.
				for (int i = dirsToDelete.Count - 1; i >= 0; i--)
				{
					string dir = dirsToDelete[i];
					if (Directory.Exists(dir))
						Directory.Delete(dir, true);
					dirsToDelete.RemoveAt(i);
				}
			}
		}

		public static void WriteDebugFile(string toWrite)
		{
			lock (debugWriteSemaphore)
			{
				try
				{
					// Appends to ll.txt in the temp folder; any failure, such as a missing folder
					// or a locked file, is swallowed, so a debug write does not break the caller.
					StreamWriter writer = new StreamWriter(File.Open(Path.Combine(TmpPhysicalPath, "ll.txt"), FileMode.Append));
					DateTime now = DateTime.Now;
					// The timestamp has no hour or padding, so 5 minutes, 7 seconds and 42 ms are
					// written as "5:7:42".
					writer.WriteLine(now.Minute.ToString() + ":" + now.Second.ToString() + ":" + now.Millisecond.ToString()
						+ System.Environment.NewLine + toWrite + System.Environment.NewLine + System.Environment.NewLine);
					writer.Close();
				}
				catch
				{
				}
			}
		}

      /// <summary>
      /// Initializes runtime scramble license for the problems encountered by
      /// the assemblies (AlfaSG etc ) which have no access to the CurrentLic object.
      /// </summary>
      /// <param name="aMS"></param>
      public static void InitFenlaNex(AlfaModelSource aMS)
      {
          lock (LockObject)
          {
              // The swap, read and validation all happen under LockObject, so other code that
              // takes this lock does not see a half-initialised manager.
              LicenseManager = new AlfaLicenseManager(aMS);
              LicenseManager.ReadRunTimeLicense();
              LicenseManager.ValidateRunTimeLicense();
          }
      }

      /// <summary>
      /// Clears the license for periodically revalidation
      /// </summary>
      public static void ClearFenlaNex()
      {
          lock (LockObject)
          {
              // Until InitFenlaNex runs again, License returns an EmptyLicense.
              LicenseManager = null;
          }
      }

      /// <summary>
      /// Initializes the run time assembly manager to overcome runtime problems when calling Assembly.Load()
      /// </summary>
      public static void InitAssemblyManager()
      {
          lock (LockObject)
          {
              // Repeated calls keep the existing instance, so only the first call creates one.
              if (_asmManager == null)
              {
                  _asmManager = new AlfaAssemblyManager();
              }
          }
      }

      /// <summary>
      /// Clears the assembly manager.
      /// </summary>
      public static void ClearAssemblyManager()
      {
          lock (LockObject)
          {
              if (_asmManager != null)
              {
                  // Clears the manager before dropping it, so a later InitAssemblyManager builds a
                  // fresh one.
                  _asmManager.Clear();
                  _asmManager = null;
              }
          }
      }
      public static bool ScanPublicationTemplatesForMalwareWhenPublishing { get; set; } = false;
      
      public static ConcurrentDictionary<string, AlfaWebExportContextData> ExportContextData = new ConcurrentDictionary<string, AlfaWebExportContextData>();

		public static void InitBriritorLogging(AlfaMSAlias msAlias)
		{
			// Enforces the call order: InitFromRuntimeConfiguration has to supply the service
			// provider first.
			if (HostServiceProvider == null)
				throw new InvalidOperationException("Unable to initalize logging before runtime environment.");

			// should the log system be initializd?
      	if (  
				HostServiceProvider.GetRequiredService<IOptions<BriritorLoggingOptions>>()
				.Value.InitFromRuntimeEnvironment == false)
				return;

			msAlias.LogConfig.ApplicationName = (IsWebService ? "Briritor Web Application" : "Briritor");
			// Server variables are expanded in the configured trace directory. The resulting path,
			// the alias log configuration and the alias name go to LogHelper.Init, and a missing
			// useNLog setting counts as false.
			string traceDir = msAlias.ServerOptions.ServerVars.ApplyTo(msAlias.LogConfig.TraceDirectory);

			// Init
			LogHelper.Init
			(
				HostServiceProvider.GetRequiredService<IOptions<BriritorPresentationSessionServiceOptions>>()
				.Value.useNLog.GetValueOrDefault(),
		
				msAlias.LogConfig, traceDir, msAlias.Name
			);
		}
      
      public static bool ShowOSInfo()
      {
         try
         {
				// Any failure, including a null HostServiceProvider or unregistered options, and a
				// null EnableVersionHeader all give false.
				return HostServiceProvider.GetRequiredService<IOptions<BriritorRuntimeOptions>>().Value.EnableVersionHeader ?? false;
         }
         catch (Exception)
         {}
			return false;
		}

		public static RuntimeMode AppRuntimeMode
		{
			get
			{
				// WorkStation is used when the option is unset or when the options cannot be
				// resolved, for example before a service provider exists.
				RuntimeMode result = RuntimeMode.WorkStation;
				try
				{
					var val = HostServiceProvider.GetRequiredService<IOptions<BriritorRuntimeOptions>>()
					.Value.ApplicationRuntimeMode.GetValueOrDefault(result);
					result = val;
				}
				
				catch (Exception)
				{}

				return result;
			}
		}
	}   //  class AlfaRunTimeEnv

	/// <summary>
	/// Pools temp subfolder names relative to TmpPhysicalPath: usedDirs holds folders that are
	/// handed out and tracked, and freeDirs holds emptied folders that are ready for reuse.
	/// </summary>
	public class TmpDirManager
	{
		private AlfaStrArray freeDirs	= new AlfaStrArray();
		private AlfaStrArray usedDirs	= new AlfaStrArray();

		private readonly object lockObject = new object();

		public string GetDir()
		{
			lock (lockObject)
			{
				string result	= "";
				// With nothing to reuse, a new GUID-named folder is created; it is tracked in
				// usedDirs only in web service mode, and in other modes ReleaseDir deletes it
				// outright.
				if (freeDirs.Count == 0)
				{
					DirectoryInfo di = new DirectoryInfo(AlfaRunTimeEnv.TmpPhysicalPath);
					if (!di.Exists)
						throw new AlfaCoreException(Tr.Translate("The root path of the temporary files does not exist."));
					// The trailing backslash lets callers append file names directly, as
					// TmpPhysicalPath + name does in ReleaseDir and DeleteDir.
					result	= AlfaGuid.New() + @"\";
					di.CreateSubdirectory(result);
					if (AlfaRunTimeEnv.AlfaMode == AlfaMode.WebService)
						usedDirs.Add(result);
				}
				else
				{
					// Reuses the most recently freed folder first.
					int n	= freeDirs.Count - 1;
					result	= freeDirs[n];
					freeDirs.RemoveAt(n);
					usedDirs.Add(result);
				}

				return result;
			}
		}

		public void ReleaseDir(string aDir)
		{
			lock (lockObject)
			{
				// Outside web service mode there is no pooling: the folder and everything in it
				// are deleted immediately, whether or not it was tracked.
				if (AlfaRunTimeEnv.AlfaMode != AlfaMode.WebService)
				{
					DirectoryInfo di	= new DirectoryInfo(AlfaRunTimeEnv.TmpPhysicalPath + aDir);
					if (di.Exists)
						di.Delete(true);
					return;
				}

				bool toClear = true;

				// In web service mode a name that is not in usedDirs is ignored, and its folder is
				// left on disk.
				int k = usedDirs.IndexOf(aDir);
				if (k == -1)
					return;

				// Only the contents are removed; the folder itself stays so that GetDir can hand
				// it out again.
				if (toClear)
					DeleteDirContent(aDir);

				usedDirs.RemoveAt(k);
				freeDirs.Add(aDir);
			}
		}

		public void DeleteDirContent(string aDir)
		{
			DirectoryInfo di	= new DirectoryInfo(AlfaRunTimeEnv.TmpPhysicalPath + aDir);
			if (!di.Exists)
				return;
			DeleteDirContent(di);
		}

		private void DeleteDirContent(DirectoryInfo di)
		{
			// Recurses into subfolders and deletes their files, but the emptied subfolders
			// themselves remain on disk.
			DirectoryInfo[] dis = di.GetDirectories();

			foreach(DirectoryInfo d in dis)
				DeleteDirContent(d);

			FileInfo[] fis = di.GetFiles();

			foreach(FileInfo f in fis)
				f.Delete();
		}

		public void DeleteAllDirs()
		{
			lock (lockObject)
			{
				// Deletes the folders in both lists from disk, skipping any that are missing, and
				// then empties the lists. If a delete throws, the lists are left uncleared.
				for (int i = 0; i < freeDirs.Count; i++)
					DeleteDir(freeDirs[i]);
				freeDirs.Clear();

				for (int i = 0; i < usedDirs.Count; i++)
					DeleteDir(usedDirs[i]);
				usedDirs.Clear();
			}
		}

		private void DeleteDir(string aDir)
		{
			DirectoryInfo di	= new DirectoryInfo(AlfaRunTimeEnv.TmpPhysicalPath + aDir);
			if (!di.Exists)
				return;
			di.Delete(true);
		}
	}

   /// <summary>
   /// Defaults describe a 1920x1080 screen and window at a pixel ratio of 1.0.
   /// </summary>
   public class WebDeviceContext
   {
      /// <summary>
      /// Screen dimensions to use - for example to determine image size
      /// </summary>
      public Size ScreenSize { get; set; } = new Size(1920, 1080);

      /// <summary>
      /// Screen dimensions to use - for example to determine image size 
      /// </summary>
      public Size Windowsize { get; set; } = new Size(1920, 1080);

      /// <summary>
      /// Device dimensions are always scaled by this factor.
      /// Scales dimensions such as image size and space between diagram elements
      /// </summary>
      public float DevicePixelRatio { get; set; } = 1.0f;
   }
}
