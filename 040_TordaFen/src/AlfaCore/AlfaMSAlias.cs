/*
 * Holds one alias's server configuration and moves it between memory, XML and an HTML report. The
 * configuration covers identity, server options, database connection, usage tracking,
 * master-update and REST settings. ReadXml takes a reader positioned on the alias element and
 * walks its subtree with ReadSubTreeXml. That walk sends the alias element's attributes to
 * ReadAttrXml, sends each known child element to its own reader, and afterwards ReadXml derives
 * the display text. WriteXml emits the same attribute names and child elements inside one element,
 * and Clone relies on that by writing to a memory stream and reading a fresh instance back. Many
 * public properties forward to the single serverOptions object, so reading, writing,
 * SetBestPracticeConfiguration and the properties all change that one instance.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Concurrent;
using QuanoLix;

using QuanoLix.Cryptography;

using AlfaCore.Rest;
using AlfaCore.Authentication;
using MibeNor.Model.Configuration;

namespace AlfaCore
{
	/// <summary>
	/// Summary description for AlfaMSAlias.
	/// </summary>
	public partial class AlfaMSAlias : IAlfaXmlSerializable
	{
		/// <summary>
		/// Element name that WriteXml opens and that ReadSubTreeXml and Clone search for;
		/// XmlElementTag returns it too, so written files and the readers must agree on this value.
		/// </summary>
		public const string XMLTAG = "AlfaMSAlias";
		public const int MAX_SERVERNAME_LEN = 24;

		/// <summary>
		/// IsDevMasterDB tests whether the full database name starts with this server name followed
		/// by a backslash, and whether the bare database name ends with the suffix below.
		/// </summary>
		public const string MASTER_DB_SERVER_NAME = "db-primary.example";
		public const string MASTER_DB_NAME_SUFIX = "-master";

		private string solutionCaption="";
		private string name = "briritor";
		private string displayText = "";
		private string protocol = "tcp";
		private bool bEnsureSecurity = true;
		private bool bCacheInstances;
		private bool bDebugMode;
		private int favoriteMenuMaxCount = 20;
		
		private AlfaServerOptions serverOptions;

		private string dbName = "briritor";
		private string dbPath = "";
		private string dbFullName = "briritor";
		private string dbUserName = "";
		private string dbUserPassword = "";
		private string dbHost = "";
		private string dbPort = "1521";
		private string dbSID = "";
		private string dbService = "";
		private AlfaDbDriverSubType dbDriverSubtype = AlfaDbDriverSubType.Unspecified;

		private string searchIndexDir = "";

		/// <summary>
		/// ExecuteJobAsEvent is derived from this value, and SetBestPracticeConfiguration sets it
		/// back to EventBus.
		/// </summary>
		public JobsQueueTypes JobsQueue = JobsQueueTypes.EventBus;

		private AlfaApplicationServerConfig applicationServer;
		private AlfaCore.Authentication.AuthConfiguration authConfig;

		/// <summary>
		/// Built while the instance is constructed, so AlfaRunTimeEnv.IsWebService at that moment
		/// picks which of the two source names is used; SetBestPracticeConfiguration and the
		/// LoggingSourceName attribute later overwrite LogSourceName.
		/// </summary>
		public LogConfig LogConfig = new LogConfig(AlfaRunTimeEnv.IsWebService ? "Briritor Web Application" : "Briritor");

		private AlfaDbDriverType dbDriver;
		private bool dbCleanInvalidChars;
        private bool dbEncryptConnection;

        public DatabaseAccessMode DatabaseAccess;

		/// <summary>
		/// Default of 100 rows; the MaxDataSetSize attribute replaces it, and a value
		/// XmlConvert.ToInt32 rejects is passed to LogHelper.WriteDebug while the current value
		/// stays.
		/// </summary>
		private int maxDataSetSize = 100;

		private bool bTrackUsage;
		private string trackUsageDir = "";
		public PresentationUsageManager.StorageTypes TrackPresentationUsage = PresentationUsageManager.StorageTypes.None;
		public string TrackPresentationUsageConnection = "";
		public bool TrackPresentaitonUsageUserID = true;
		public bool ArchiveRestorePresentationUsage = false;
		private bool bTrackUserLogin = false;

		private bool bTrackMMChanges = false;
		private int trackMMChangesPeriod = 1;

		/// <summary>
		/// ReadAttrXml parses this with a case-sensitive Enum.TryParse and falls back to
		/// CompleteUpdates on any unknown name; WriteXml stores the enum member name.
		/// </summary>
		public MasterUpdateModes MasterUpdateMode = MasterUpdateModes.CompleteUpdates;
		/// <summary>
		/// Solution Master Alias
		/// </summary>
		public string MasterAlias { get; set; } = "";
		/// <summary>
		/// Permit to load a solution from an AMSA/manifest file
		/// </summary>
		public bool MasterUpdateFileBasedPermitted = true;
		/// <summary>
		/// Permit to load a solution as MS Online database update (MasterUpdate)
		/// </summary>
		public bool MasterDatabasePermitted = false;
		public bool bConnectedToDB = false;

		public bool ScanUploadedFilesForMalware = true;

		public bool GenerateMMInfo = true;
		public bool Enable_REST_API_v2 = false;
		public AlfaCore.Rest.RestPermissions RestAPIPermissions = new AlfaCore.Rest.RestPermissions();

		/// <summary>
		/// When ReadDatabaseSettingsXml meets an IDocChunk attribute, -1 is left alone and any
		/// other value is held within 1..10: 0 or 15 become 10, while 4 stays 4.
		/// </summary>
		private int idocChunkSize = 4;
		private bool bTestEmdeddedWebServer = true;
		private string testWebServer = "";
		private string sqlServerAdminAccessMode = "DMO";

		private string licenseKey = "";

		public string XmlElementTag
		{
			get { return XMLTAG; }
		}

		public int MaxDataSetSize
		{
			get{ return maxDataSetSize; }
			set{ maxDataSetSize = value; }
		}

		public bool TestEmdeddedWebServer
		{
			get { return bTestEmdeddedWebServer; }
			set { bTestEmdeddedWebServer = value; }
		}

		/// <summary>
		/// ReadXml sets this from ReadSubTreeXml. It is false when the alias element has no
		/// attributes or carries IsRemote=true, and true otherwise.
		/// </summary>
		internal bool IsValid = true;

		/// <summary>
		/// The three owned sub-objects are created before anything else can run. Forwarding
		/// properties such as Audit, GuiMode and DocStoragePath dereference serverOptions, and
		/// ReadSubTreeXml hands child elements straight to these instances, so both depend on them
		/// existing.
		/// </summary>
		public AlfaMSAlias()
		{
			applicationServer = new AlfaApplicationServerConfig();
			serverOptions = new AlfaServerOptions();
			authConfig = new AuthConfiguration();
		}

		/// <summary>
		/// Overwrites a fixed set of options with recommended values and leaves every other
		/// setting, including all database settings, as it was. The log source name is copied from
		/// name when this runs, so Name should be set first.
		/// </summary>
		public void SetBestPracticeConfiguration()
        {
			// Jobs Queue
			JobsQueue = JobsQueueTypes.EventBus;

			// Server Options
			serverOptions.AllowEditObjectColors = false;
			serverOptions.AllowRuntimeFonts = true;
			serverOptions.Broadcasting = true;
			serverOptions.StackedWizards = true;

			// Audit
			serverOptions.Audit = true;
			bTrackUserLogin = true;
			serverOptions.Collaboration = false;
			serverOptions.ADIFQueueManagerSleepTime = 5000;
			serverOptions.EventQueueManagerSleepTime = 5000;
			serverOptions.DocStorageType = DocStorageType.DefaultIDocFolder;
			serverOptions.DocStoragePath = "AttachmentFileStorage";
			serverOptions.IgnoreUserDomain = false;
			serverOptions.AllowAnonymousUser = false;
			serverOptions.AllowRelogin = true;
			serverOptions.ExternalAccess = ExternalAccess.AllowedAsAuthenticatedUser;
			serverOptions.MaxFailedLogins = 3;
			serverOptions.ValidateADIFParametersForSQLInjection = true;
			serverOptions.EnableChangesToOwnAuthorization = false;

			LogConfig.Active = true;
			LogConfig.LogSourceName = name;
			LogConfig.LogMaxSize = 50;
			LogConfig.LogSuffix = "Timestamp";
			// LogMaxTime receives MAX_SERVERNAME_LEN, so it is set to 24.
			LogConfig.LogMaxTime = MAX_SERVERNAME_LEN;
			LogConfig.LogEventId = 50000;

			// Log Subjects
			foreach (LogSubjects logSubject in Enum.GetValues(typeof(LogSubjects)))
			{
				// Every member of LogSubjects is visited, and the item GetItemOrDefault returns
				// for it is set to Error depth with file output turned on.
				LogItem item = LogConfig.GetItemOrDefault(logSubject);
				item.Level = LogLevelDepth.Error;
				item.File = true;
			}

			// Tracking
			bTrackUsage = false;
			TrackPresentationUsage = PresentationUsageManager.StorageTypes.None;

			// API v2
			Enable_REST_API_v2 = false;
			// All endpoints are switched off first so that only the explicit grant below stays
			// open; if the order were reversed, this loop would switch MonitoringAPI off again.
			foreach (RestEndPointMethods rastApi in Enum.GetValues(typeof(RestEndPointMethods)))
            {
				RestAPIPermissions.SetAccess(rastApi, false);
            }
			RestAPIPermissions.SetAccess(RestEndPointMethods.MonitoringAPI, true);

			serverOptions.SaveRecentObjects = false;

			// Authentication
			AuthConfiguration.AuthenticationMode = AuthenticationModes.Windows;
			// These assignments go through the AuthConfiguration property and so change whatever
			// object authConfig currently refers to; a replaced AuthConfiguration receives them,
			// not the one built in the constructor.
			AuthConfiguration.ActualizationMode = ActualizationModes.None;
			AuthConfiguration.AuthorizationMethod = "";
			AuthConfiguration.AuthorizationXmlObject = "";

			// Passwords
			serverOptions.PasswordInterval = -1;
			serverOptions.EnforcePasswordCriteria = false;
			serverOptions.EnableForgotPass = false;
			serverOptions.MinimumPasswordLength = 8;
			serverOptions.RecentPasswordsNumber = 5;
			serverOptions.PWDMinLowerCaseLetters = 2;
			serverOptions.PWDMinUpperCaseLetters = 2;
			serverOptions.PWDMinDigits = 2;
			serverOptions.PWDMinSpecialCharacters = 2;
			serverOptions.MaxPwdRegenerations = 3;

			serverOptions.RebuildIndicesOnServerStart = false;

			// Server Client Timeouts
			serverOptions.DefaultExecutionTimeout = 60;
			// By the note on ExpandAdminExecutionTimeout (600 = 10 minutes) these values are in
			// seconds: 60 for default and report runs, 3600 for ADIF and 10 for REST. ReadAttrXml
			// later turns a negative value from XML into null.
			serverOptions.ReportExecutionTimeout = 60;
			serverOptions.ADIFExecutionTimeout = 3600;
			serverOptions.RESTExecutionTimeout = 10;
			serverOptions.ExpandAdminExecutionTimeout = 600;         // 10 minutes

			// Large Database Tables cursor reading
			serverOptions.CursorReadSize = 1000;         // load data read page size
		}

		/// <summary>
		/// ToString, GetAlfaServerUniqueID, the display text built in ReadXml and the HTML caption
		/// all use this name, and SetBestPracticeConfiguration copies it into the log source name.
		/// </summary>
		public string Name
		{
			get {return name; }
			set {name = value; }
		}

		public string SolutionCaption
		{
			get { return solutionCaption; }
			set { solutionCaption = value; }
		}

		public string DisplayText
		{
			get { return displayText; }
			set { displayText = value; }
		}

		public bool EnsureSecurity
		{
			get { return bEnsureSecurity; }
			set { bEnsureSecurity = value; }
		}

		public string Protocol
		{
			get { return protocol; }
			set { protocol = value; }
		}
        /// <summary>
        /// Forwarders like this one read and write serverOptions directly, so after ServerOptions
        /// is replaced they report the new object's values.
        /// </summary>
        public bool Audit
        {
            get { return serverOptions.Audit; }
            set { serverOptions.Audit = value; }
        }
        public bool Collaboration
        {
            get { return serverOptions.Collaboration; }
            set { serverOptions.Collaboration = value; }
        }

		public bool TeamsWebhookNoAuth
		{
			get { return serverOptions.TeamsWebhookNoAuth; }
			set { serverOptions.TeamsWebhookNoAuth = value; }
		}

		public bool DebugMode
		{
			get { return bDebugMode; }
			set { bDebugMode = value; }
		}

		public bool CacheInstances
		{
			get { return bCacheInstances; }
			set { bCacheInstances = value; }
		}

		public bool SingleSignOn
		{
			// There is no setter; the value comes from whatever authConfig reports, and the
			// AuthConfiguration child element is what changes it during reading.
			get { return authConfig.IsSingleSignOn; }
		}

		public string SqlServerAdminAccessMode
		{
			get { return sqlServerAdminAccessMode; }
			set { sqlServerAdminAccessMode = value; }
		}

		/// <summary>
		/// Joins the machine, process name, alias name and process id with underscores. On machine
		/// M, process svc with id 42 and alias A, it returns "M_svc_A_42".
		/// </summary>
		public string GetAlfaServerUniqueID()
        {
			string machineName = Environment.MachineName;
			Process currentProcess = Process.GetCurrentProcess();
			return $"{machineName}_{currentProcess.ProcessName}_{this.Name}_{currentProcess.Id}";
        }

		public int FavoriteMenuMaxCount
		{
			get { return favoriteMenuMaxCount; }
			set{ favoriteMenuMaxCount = value; }
		}

		public AlfaApplicationServerConfig ApplicationServer
        {
			get { return applicationServer; }
        }

		public bool ExecuteJobAsEvent
        {
			// True only when JobsQueue is EventBus; any other queue type gives false.
			get { return JobsQueue == JobsQueueTypes.EventBus; }
        }

		public bool FullTextSearchOnAppServer
        {
			// False whenever the application server is not specified, even if its FullTextSearch
			// flag is set.
			get { return applicationServer.IsSpecified() && applicationServer.FullTextSearch; }
        }

		public AlfaServerOptions ServerOptions
		{
			get { return serverOptions; }
			set { serverOptions= value; }
		}

		public AlfaCore.Authentication.AuthConfiguration AuthConfiguration
		{
			get { return authConfig; }
			set { authConfig = value; }
		}

		public AlfaGuiMode GuiMode
		{
			get {return serverOptions.GuiMode; }
			set { serverOptions.GuiMode= value; }
		}

		public DocStorageType DocStorageType
		{
			get { return serverOptions.DocStorageType; }
			set { serverOptions.DocStorageType = value; }
		}

		public string DocStoragePath
		{
			get { return serverOptions.DocStoragePath; }
			set { serverOptions.DocStoragePath = value; }
		}

		public string DatabaseHost
		{
			get { return dbHost; }
			set { dbHost = value; }
		}

		public string DatabasePort
		{
			get { return dbPort; }
			set { dbPort = value; }
		}

		public string DatabaseSID
		{
			get { return dbSID; }
			set { dbSID = value; }
		}

		public bool EncryptConnection
		{
			get { return dbEncryptConnection; }
			set { dbEncryptConnection = value; }
		}

		public string DatabaseService
		{
			get { return dbService; }
			set { dbService = value; }
		}

		public string DatabaseName
		{
			get { return dbName; }
			set { dbName = value; }
		}

		public string DatabasePath
		{
			get { return dbPath; }
			set { dbPath = value; }
		}

		/// <summary>
		/// The setter splits the value at the last backslash. "HOST\DB" gives dbPath "HOST" and
		/// dbName "DB". "HOST\" changes only dbPath, because nothing follows the backslash. "DB"
		/// with no backslash sets dbName and keeps the previous dbPath.
		/// </summary>
		public string DatabaseFullName
		{
			get { return dbFullName; }
			set
			{
				dbFullName = value;
				int index = (dbFullName.LastIndexOf("\\", StringComparison.Ordinal));
				if ( index != -1 )
				{
					dbPath = dbFullName.Substring(0, index);
					if ( index < dbFullName.Length - 1 )
						dbName = dbFullName.Substring(index+1);
				}
				else
					dbName = value;
			}
		}

		public string DatabaseUserName
		{
			get { return dbUserName; }
			set { dbUserName = value; }
		}

		public string DatabaseUserPassword
		{
			get { return dbUserPassword; }
			set { dbUserPassword = value; }
		}

		public AlfaDbDriverType DatabaseDriver
		{
			get { return dbDriver; }
			set { dbDriver = value; }
		}

        public bool UseRequestBasedConnection { get; set; }

        /// <summary>
        /// MSSQLClient, ODP, or Npgsql
        /// </summary>
        public AlfaDbDriverSubType DatabaseDriverSubtype
		{
			// There is no setter; only the DriverSubtype attribute of a DatabaseSettings element
			// changes this, and it falls back to Unspecified when the attribute does not parse.
			get { return dbDriverSubtype; }
		}

        public bool DBCleanInvalidChars
		{
			get { return dbCleanInvalidChars; }
			set { dbCleanInvalidChars = value; }
		}

		public int IDocChunk
		{
			// The setter stores any value; the 1..10 limit is applied only while a
			// DatabaseSettings element is being read.
			get { return idocChunkSize; }
			set { idocChunkSize = value; }
		}

		public string SearchIndexDir
		{
			get { return searchIndexDir; }
			set { searchIndexDir = value; }
		}

		public string StemmingFilesDir
		{
			get
			{
				// When searchIndexDir is "C:\idx", this gives "C:\idx\Languages\Stemming" on
				// Windows; a null or empty index directory yields null rather than a relative
				// path.
				if ( !string.IsNullOrEmpty(searchIndexDir) )
				{
					return Path.Combine(searchIndexDir, Path.Combine("Languages", "Stemming"));
				}
				return null;
			}
		}

		public string NoiseFilesDir
		{
			get
			{
				// Follows the same rule as StemmingFilesDir but ends in Languages\Stop, and it
				// also returns null when no index directory is set.
				if ( !string.IsNullOrEmpty(searchIndexDir) )
				{
					return Path.Combine(searchIndexDir, Path.Combine("Languages", "Stop"));
				}
				return null;
			}
		}

		/// <summary>
		/// Allow for Visitor
		/// </summary>
		public bool AllowAnonymousUser
		{
			// There is no setter here; while reading, both the AllowAnonymousUser and
			// AllowAnonymousLogin attributes write this flag, and whichever comes later in the
			// element wins.
			get { return serverOptions.AllowAnonymousUser; }
		}

		public ExternalAccess ExternalAccess
        {
			// Reading sets this from either the ExternalAccess attribute or the
			// AllowExternalWebAccess attribute, and whichever of the two appears later in the
			// element decides the result.
			get { return serverOptions.ExternalAccess; }
        }

		public bool UserPOConfiguration
        {
			get { return serverOptions.UserPOConfiguration; }
        }

		public bool ControlClientAliases
        {
			get { return serverOptions.ControlClientAliases; }
        }

		public BusinessGraphicMode BusinessGraphicMode
		{
			get { return serverOptions.BusinessGraphicMode; }
			set { serverOptions.BusinessGraphicMode = value; }
		}

		public CustomLogoLocation CustomLogoLocation
		{
			get { return serverOptions.CustomLogoLocation; }
			set { serverOptions.CustomLogoLocation = value; }
		}

		public bool UseRecipientsProfileForExpressViews
        {
			get { return serverOptions.UseRecipientsProfileForExpressViews; }
        }

		public bool Broadcasting
		{
			get { return serverOptions.Broadcasting; }
			set { serverOptions.Broadcasting = value; }
		}

		public bool EnableUserActivityTracking
		{
			// Backed by bTrackUsage, which the TrackUsage attribute sets; WriteHtml shows the
			// usage directory only while this is true.
			get { return bTrackUsage; }
			set { bTrackUsage = value; }
		}

		public string TrackUsageDir
		{
			get { return trackUsageDir; }
			set { trackUsageDir = value; }
		}

		public bool TrackUserLogin
		{
			get { return bTrackUserLogin; }
			set { bTrackUserLogin = value; }
		}

		public string UserTrackingName
		{
			get { return serverOptions.UserTrackingName; }
			set { serverOptions.UserTrackingName = value; }
		}

		public bool TrackMMChanges
		{
			get { return bTrackMMChanges; }
			set { bTrackMMChanges = value; }
		}

		public int TrackMMChangesPeriod
		{
			get { return trackMMChangesPeriod; }
			set { trackMMChangesPeriod = value; }
		}

		public string TestWebServer
		{
			get { return testWebServer; }
			set { testWebServer = value; }
		}

		public string LicenseKey
		{
			get { return licenseKey; }
			set { licenseKey = value; }
		}

		/// <summary>
		/// Builds the full name from its parts, the reverse of the DatabaseFullName setter:
		/// ("HOST", "DB") gives "HOST\DB", and an empty path gives just "DB".
		/// </summary>
		public void SetDatabaseSettings(string aDbPath, string aDbName)
		{
			dbName = aDbName;
			dbPath = aDbPath;
			dbFullName = dbName;
			if ( dbPath != "" )
				dbFullName = dbPath+"\\"+dbFullName;
		}

		//***************************************************************************
		// Used in GetAliasSettings to unmarchall this class from an xml file
		//***************************************************************************
		protected bool ReadAttrXml(XmlReader reader)
		{
			// An alias element without attributes counts as invalid: the false result makes
			// ReadSubTreeXml stop and ReadXml set IsValid to false.
			if ( !reader.HasAttributes )
				return false;

			int i;
			bool bIsRemote;

			// Attributes are applied in document order, and names the switch does not list are
			// ignored. Each case writes straight into this object or serverOptions, so a value
			// read earlier is overwritten by a later attribute that feeds the same setting.
			for ( i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute(i);

				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "Audit":
						// Booleans parsed with XmlConvert.ToBoolean accept true, false, 1 and 0. A
						// rejected value is passed to LogHelper.WriteDebug and the setting keeps
						// its current value; the later try/catch cases follow the same pattern.
						try
						{
							serverOptions.Audit = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "IsRemote":
						// A remote alias ends attribute processing at once. Attributes after this
						// one are not applied, SuggestionUrl and SupportUrl are not read, and the
						// false result marks the alias invalid.
						try
						{
							bIsRemote = XmlConvert.ToBoolean(reader.Value);
							IsRemote = bIsRemote;
							if ( bIsRemote )
								return false;
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "Protocol":
						protocol = reader.Value;
						break;
					case "SolutionCaption":
						solutionCaption = reader.Value;
						break;
					case "TestMailAccount":
						serverOptions.TestMailAccount = reader.Value;
						break;
					case "MaxFailedLogins":
						// Text that does not parse as an integer gives 3, the same number
						// SetBestPracticeConfiguration uses; any integer, including 0 or a
						// negative one, is stored as is.
						serverOptions.MaxFailedLogins = int.TryParse(reader.Value, out int iFailedLogins) ? iFailedLogins : 3;
						break;
					case "Collaboration":
						try
						{
							serverOptions.Collaboration = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "TrackUsageDir":
						trackUsageDir = reader.Value;
						break;
					case "TestWebServer":
						testWebServer = reader.Value;
						break;
					case "CustomLogoUrl":
						serverOptions.CustomLogoUrl = reader.Value;
						break;
					case "TeamsWebhookNoAuth":
						try
						{
							serverOptions.TeamsWebhookNoAuth = XmlConvert.ToBoolean(reader.Value);
						}
						catch (Exception e)
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "UIExecutionTimeout":
						// A negative timeout becomes null, while 0 and positive values are kept:
						// -5 gives null and 30 stays 30. The same rule applies to the ADIF, REST,
						// default, report and expand-admin timeouts below.
						serverOptions.UIExecutionTimeout = XmlSerializableUtils.GetNullableInteger(reader, "UIExecutionTimeout");
						if (serverOptions.UIExecutionTimeout.HasValue && serverOptions.UIExecutionTimeout < 0)
                        {
							serverOptions.UIExecutionTimeout = null;
						}
						break;
					case "TransferBufferSize":
						try
						{
							// Parsed with en-US culture so the decimal separator is a dot whatever
							// the machine locale, which matches the F2 en-US format WriteXml uses.
							// Only values in (0, 32] are stored: 1.5 is kept, while 0 or 40 leave
							// the previous size.
							double transferBufferSize = double.Parse(reader.Value, new CultureInfo("en-US"));
							if ( transferBufferSize > 0 && transferBufferSize <= 32 )
								serverOptions.TransferBufferSize = transferBufferSize;
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "AllowAnonymousUser":
						try
						{
							serverOptions.AllowAnonymousUser = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "CustomLogoLocation":
						try
						{
							// Enum.Parse with ignoreCase set matches member names in any letter
							// case; an unknown name throws, and the catch logs it and leaves the
							// location unchanged. DocStorageType and BusinessGraphicMode are read
							// the same way.
							serverOptions.CustomLogoLocation = (CustomLogoLocation)Enum.Parse(typeof(CustomLogoLocation), reader.Value, true);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "Enable_REST_API_v2":
						// bool.TryParse accepts True or False in any case but rejects 1 and 0, and
						// unparsable text yields false instead of keeping the old value.
						// EnableEventLogging, GenerateMMInfo, the two master-permission flags,
						// ScanUploadedFilesForMalware and AllowEditObjectColors use the same
						// pattern.
						Enable_REST_API_v2 = bool.TryParse(reader.Value, out bool bEnable_REST_API_v2) && bEnable_REST_API_v2;
						break;
					case "EnableEventLogging":
						LogConfig.Active = (bool.TryParse(reader.Value, out bool bLogEnabled) && bLogEnabled);
						break;
					case "ProductLogoToolTip":
						serverOptions.ProductLogoToolTip = reader.Value;
						break;
					case "StackedWizards":
						// This case has no try/catch, so a value XmlConvert.ToBoolean rejects
						// throws FormatException out of ReadAttrXml and ReadXml.
						// EnableChangesToOwnAuthorization, UseReadOnlyUserForReportExecution and
						// ValidateADIFParametersForSQLInjection behave the same way.
						serverOptions.StackedWizards = XmlConvert.ToBoolean(reader.Value);
						break;
					case "EnsureSecurity":
						try
						{
							bEnsureSecurity = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "CacheInstances":
						try
						{
							bCacheInstances = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "CursorReadSize":
						// A negative read size goes back to 1000, the best-practice page size,
						// while 0 is kept.
						serverOptions.CursorReadSize = XmlSerializableUtils.GetInt(reader, "CursorReadSize");
						if (serverOptions.CursorReadSize < 0)
						{
							serverOptions.CursorReadSize = 1000;
						}
						break;
					case "SearchIndexDir":
						searchIndexDir = reader.Value;
						break;
					case "ShowErrorStack":
						try
						{
							serverOptions.ShowErrorStatck = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "TrackUserLogin":
						try
						{
							bTrackUserLogin = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "ExternalAccess":
						// Enum.TryParse here is case-sensitive and also accepts numeric text; a
						// name it cannot match sets AllowedAsVisitor rather than keeping the
						// previous mode.
						if (!Enum.TryParse(reader.Value, out ExternalAccess externalAccess))
                        {
							serverOptions.ExternalAccess = ExternalAccess.AllowedAsVisitor;
						}
						else
                        {
							serverOptions.ExternalAccess = externalAccess;
						}
						break;
					case "TrackMMChanges":
						try
						{
							bTrackMMChanges = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "MaxDataSetSize":
						try
						{
							maxDataSetSize = XmlConvert.ToInt32(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "DocStorageType":
						try
						{
							serverOptions.DocStorageType = (DocStorageType)Enum.Parse(typeof(DocStorageType), reader.Value, true);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "DocStoragePath":
						serverOptions.DocStoragePath = reader.Value;
						break;
					case "GenerateMMInfo":
						GenerateMMInfo = bool.TryParse(reader.Value, out bool bGenerateMMInfo) && bGenerateMMInfo;
						break;
					case "ProductLogoUrl":
						serverOptions.ProductLogoUrl = reader.Value;
						break;
					case "DatabaseConMin":
						serverOptions.DatabaseConMin = XmlSerializableUtils.GetNullableInteger(reader, "DatabaseConMin");
						// The minimum also rejects zero, so DatabaseConMin 0 becomes null;
						// DatabaseConMax below turns only negative values into null and keeps 0.
						if ( serverOptions.DatabaseConMin.HasValue && serverOptions.DatabaseConMin <= 0 )
						{
							serverOptions.DatabaseConMin = null;
						}
						break;
					case "DatabaseConMax":
						serverOptions.DatabaseConMax = XmlSerializableUtils.GetNullableInteger(reader, "DatabaseConMax");
						if ( serverOptions.DatabaseConMax.HasValue && serverOptions.DatabaseConMax < 0 )
						{
							serverOptions.DatabaseConMax = null;
						}
						break;
					case "IgnoreUserDomain":
						try
						{
							ServerOptions.IgnoreUserDomain = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "UserTrackingName":
						try
						{
							ServerOptions.UserTrackingName = reader.Value;
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "RebuildIndicesOnServerStart":
						serverOptions.RebuildIndicesOnServerStart = XmlSerializableUtils.GetBoolean(reader, "RebuildIndicesOnServerStart", false);
						break;
					case "SendEMailTimeout":
						try
						{
							// On a parse failure the timeout is set to 100000 instead of keeping
							// the previous value.
							serverOptions.SendEMailTimeout = XmlConvert.ToInt32(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
							serverOptions.SendEMailTimeout = 100000;
						}
						break;
					case "AdminMailAccount":
						serverOptions.AdminMailAccount = reader.Value;
						break;
					case "MasterAlias":
						MasterAlias = reader.Value;
						break;
					case "MasterUpdateMode":
						// Enum.TryParse writes the field even when it fails, so the fallback
						// assignment puts CompleteUpdates back in place.
						if (!Enum.TryParse(reader.Value, out MasterUpdateMode))
						{
							MasterUpdateMode = MasterUpdateModes.CompleteUpdates;
						}
						break;
					case "MasterUpdateFileBasedPermitted":
						MasterUpdateFileBasedPermitted = bool.TryParse(reader.Value, out bool value1) && value1;
						break;
					case "SolutionCertPath":
						serverOptions.SolutionCertPath = reader.Value;
						break;
					case "DebugMode":
						try
						{
							bDebugMode = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "WebServer":
						serverOptions.WebServer = reader.Value;
						break;
					case "EmailMode":
						// An email mode name that does not parse gives SMTP.
						EmailModes.EmailModesEnum emailMode = EmailModes.EmailModesEnum.SMTP;
						if (!Enum.TryParse(reader.Value, out emailMode))
							emailMode = EmailModes.EmailModesEnum.SMTP;
						serverOptions.EmailMode = emailMode;
						break;
					case "FavoriteMenuMaxCount":
						try
						{
							favoriteMenuMaxCount = XmlConvert.ToInt32(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "ADIFExecutionTimeout":
						serverOptions.ADIFExecutionTimeout = XmlSerializableUtils.GetNullableInteger(reader, "ADIFExecutionTimeout");
						if (serverOptions.ADIFExecutionTimeout.HasValue && serverOptions.ADIFExecutionTimeout < 0)
						{
							serverOptions.ADIFExecutionTimeout = null;
						}
						break;
					case "RESTExecutionTimeout":
						serverOptions.RESTExecutionTimeout = XmlSerializableUtils.GetNullableInteger(reader, "RESTExecutionTimeout");
						if ( serverOptions.RESTExecutionTimeout.HasValue && serverOptions.RESTExecutionTimeout < 0 )
						{
							serverOptions.RESTExecutionTimeout = null;
						}
						break;
					case "SendWebMessageDirect":
						try
						{
							serverOptions.SendWebMessageDirect = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "ControlClientAliases":
						try
						{
							serverOptions.ControlClientAliases = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "TrackMMChangesPeriod":
						try
						{
							// On a parse failure the period becomes 0, not the field's default of
							// 1.
							trackMMChangesPeriod = XmlConvert.ToInt32(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
							trackMMChangesPeriod = 0;
						}
						break;
					case "SaveRecentObjects":
						try
						{
							serverOptions.SaveRecentObjects = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "SystemMailAccount":
						serverOptions.SystemMailAccount = reader.Value;
						break;
					case "AllowRuntimeFonts":
						try
						{
							serverOptions.AllowRuntimeFonts = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "AllowRelogin":
						try
						{
							serverOptions.AllowRelogin = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "LoggingSourceName":
						LogConfig.LogSourceName = reader.Value;
						break;
					case "CustomLogoToolTip":
						serverOptions.CustomLogoToolTip = reader.Value;
						break;
					case "PersistentUserContext":
						try
						{
							serverOptions.PersistentUserContext = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "RequestCredentialsUrl":
						serverOptions.RequestCredentialsUrl = reader.Value;
						break;
					case "SendEMailMaxPerMinute":
						try
						{
							// On a parse failure the limit is set to 30 emails per minute.
							serverOptions.SendEMailMaxPerMinute = XmlConvert.ToInt32(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
							serverOptions.SendEMailMaxPerMinute = 30;
						}
						break;
					case "AllowEditObjectColors":
						serverOptions.AllowEditObjectColors = bool.TryParse(reader.Value, out bool value) && value;
						break;
					case "HelpServer":
						serverOptions.HelpServer = reader.Value;
						break;
					case "RestServer":
						serverOptions.RestServer = reader.Value;
						break;
					case "SMTPServer":
						serverOptions.SMTPConfig.Host = reader.Value;
						break;
					case "TrackUsage":
						try
						{
							bTrackUsage = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "LicenseKey":
						licenseKey = reader.Value;
						break;
					case "DefaultExecutionTimeout":
						serverOptions.DefaultExecutionTimeout = XmlSerializableUtils.GetNullableInteger(reader, "DefaultExecutionTimeout");
						if (serverOptions.DefaultExecutionTimeout.HasValue && serverOptions.DefaultExecutionTimeout < 0)
						{
							serverOptions.DefaultExecutionTimeout = null;
						}
						break;
					case "MasterDatabasePermitted":
						MasterDatabasePermitted = bool.TryParse(reader.Value, out bool value2) && value2;
						break;
					case "ExpandAdminExecutionTimeout":
						serverOptions.ExpandAdminExecutionTimeout = XmlSerializableUtils.GetNullableInteger(reader, "ExpandAdminExecutionTimeout");
						if (serverOptions.ExpandAdminExecutionTimeout.HasValue && serverOptions.ExpandAdminExecutionTimeout < 0)
						{
							serverOptions.ExpandAdminExecutionTimeout = null;
						}
						break;
					case "ReportExecutionTimeout":
						serverOptions.ReportExecutionTimeout = XmlSerializableUtils.GetNullableInteger(reader, "ReportExecutionTimeout");
						if (serverOptions.ReportExecutionTimeout.HasValue && serverOptions.ReportExecutionTimeout < 0)
						{
							serverOptions.ReportExecutionTimeout = null;
						}
						break;
					case "ScanUploadedFilesForMalware":
						ScanUploadedFilesForMalware = bool.TryParse(reader.Value, out bool value3) && value3;
						break;
					case "AllowExternalWebAccess":
						try
						{
							bool value4 = XmlConvert.ToBoolean(reader.Value);
							// This boolean attribute maps true to AllowedAsVisitor and false to
							// NotAllowed; it can never produce AllowedAsAuthenticatedUser.
							serverOptions.ExternalAccess = value4 ? ExternalAccess.AllowedAsVisitor : ExternalAccess.NotAllowed;
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "UseRecipientsProfileForExpressViews":
						try
						{
							serverOptions.UseRecipientsProfileForExpressViews = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "TrackPresentationUsage":
						// If GetEnumValue reports failure, usage tracking is set to None.
						if (!XmlSerializableUtils.GetEnumValue(reader, "TrackPresentationUsage", out TrackPresentationUsage))
						{
							TrackPresentationUsage = PresentationUsageManager.StorageTypes.None;
						}
						break;
					case "FailoverMailAccount":
						serverOptions.FailoverMailAccount = reader.Value;
						break;
					case "AllowAnonymousLogin":
						try
						{
							serverOptions.AllowAnonymousUser = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "BusinessGraphicMode":
						try
						{
							serverOptions.BusinessGraphicMode = (BusinessGraphicMode)Enum.Parse(typeof(BusinessGraphicMode), reader.Value, true);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "MaxPwdRegenerations":
						serverOptions.MaxPwdRegenerations = int.TryParse(reader.Value, out int iPwdRegenerations) ? iPwdRegenerations : 3;
						break;
					case "Broadcasting":
						try
						{
							serverOptions.Broadcasting = XmlConvert.ToBoolean(reader.Value);
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
						break;
					case "EnableChangesToOwnAuthorization":
						serverOptions.EnableChangesToOwnAuthorization = XmlConvert.ToBoolean(reader.Value);
						break;
					case "ArchiveRestorePresentationUsage":
						ArchiveRestorePresentationUsage = XmlSerializableUtils.GetBoolValue(reader, "ArchiveRestorePresentationUsage");
						break;
					case "UseReadOnlyUserForReportExecution":
						serverOptions.UseReadOnlyUserForReportExecution = XmlConvert.ToBoolean(reader.Value);
						break;
					case "ValidateADIFParametersForSQLInjection":
						serverOptions.ValidateADIFParametersForSQLInjection = XmlConvert.ToBoolean(reader.Value);
						break;
					case "TrackPresentationUsageConnection":
						TrackPresentationUsageConnection = reader.Value;
						break;
					case "TrackPresentaitonUsageUserID":
						TrackPresentaitonUsageUserID = XmlSerializableUtils.GetBoolean(reader, "TrackPresentaitonUsageUserID", false);
						break;
					case "ADIFQueueManagerSleepTime":
						// Unparsable text gives 500 for both queue managers, while
						// SetBestPracticeConfiguration uses 5000.
						serverOptions.ADIFQueueManagerSleepTime = int.TryParse(reader.Value, out int sleepTime) ? sleepTime : 500;
						break;
					case "EventQueueManagerSleepTime":
						serverOptions.EventQueueManagerSleepTime = int.TryParse(reader.Value, out int sleepTime2) ? sleepTime2 : 500;
						break;
				}
			}
			// These two are fetched by name after the loop rather than in the switch, so attribute
			// order does not matter for them; this line is reached only when no IsRemote=true
			// attribute returned early.
			serverOptions.SuggestionUrl = XmlSerializableUtils.GetString(reader, "SuggestionUrl");
			serverOptions.SupportUrl = XmlSerializableUtils.GetString(reader, "SupportUrl");
			// Puts the reader back on the element node after the last attribute visited, so the
			// caller's Read loop continues from the element.
			reader.MoveToElement();

			return true;
		}


		//***************************************************************************
		// Used in GetAliasSettings to unmarchall this class
		//***************************************************************************
		public void ReadXml(XmlReader reader)
		{
			// ReadSubtree confines the walk to this alias element and its descendants, so the Read
			// loop in ReadSubTreeXml cannot run on into sibling elements.
			XmlReader subTreeReader = reader.ReadSubtree();
			IsValid = ReadSubTreeXml(subTreeReader);

			// Computed even when IsValid is false. Name "Prod" with caption "Sales" gives "Prod :
			// Sales", and an empty caption gives just "Prod".
			displayText = string.IsNullOrEmpty(solutionCaption) ? name : name + " : " + solutionCaption;
		}

		/// <summary>
		/// Dispatch is by element name, not by depth, so an element with one of these names
		/// anywhere in the subtree goes to its handler, and other names are skipped. Only
		/// ReadAttrXml can end the walk early with false; otherwise the whole subtree is read and
		/// the method returns true.
		/// </summary>
		protected bool ReadSubTreeXml(XmlReader reader)
		{
			while ( reader.Read () )
			{
				if ( reader.NodeType == XmlNodeType.Element )
				{
					if ( reader.Name == XMLTAG )
					{
						if ( !ReadAttrXml(reader) )
							return false;
					}
					else if ( reader.Name == "RestPermissions" )
					{
						RestAPIPermissions.ReadXml(reader);
					}
					else if ( reader.Name == "Authorization" )
					{
						serverOptions.AuthorizationDef.ReadXml(reader);
					}
					else if ( reader.Name == "DatabaseSettings" )
					{
						ReadDatabaseSettingsXml(reader);
					}
					else if ( reader.Name == "UserPasswordSettings" )
					{
						serverOptions.ReadXmlUserPasswordSettings(reader);
					}
					else if ( reader.Name == "ServerVars" )
					{
						serverOptions.ServerVars.ReadXml(reader);
					}
					else if ( reader.Name == "SharePoint" )
					{
						ReadSharePointConfiguration(reader);
					}
					else if ( reader.Name == "AzureSettings" )
					{
						ReadAzureSettings(reader);
					}
					else if ( reader.Name == "SMTPSettings" )
					{
						ReadSMTPSettings(reader);
					}
					else if ( reader.Name == "AuthConfiguration" )
					{
						authConfig.ReadXml(reader);
					}
					else if ( reader.Name == "ApplicationServer" )
					{
						applicationServer.ReadXml(reader);
					}
					else if (reader.Name == "LOGCONFIG")
					{
						LogConfig.ReadXml(reader);
					}
				}
			}
			return true;
		}

		#region Xml Read
		/// <summary>
		/// Node children are collected only when the SharePointAccess attribute set the access
		/// flag; otherwise they stay unread here and the outer loop skips them, because
		/// ReadSubTreeXml has no branch named Node. Each Node adds one alias/site/list triple, and
		/// the loop ends at the closing SharePoint tag.
		/// </summary>
		private void ReadSharePointConfiguration(XmlReader reader)
		{
			for ( int i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute(i);

				if ( reader.Name == "SharePointAccess" )
					serverOptions.HasSharePointAccess = XmlConvert.ToBoolean(reader.Value);
			}
			if ( serverOptions.HasSharePointAccess )
			{
				while ( reader.Read() )
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if ( reader.Name == "Node" )
							{
								String alias = reader.GetAttribute("Alias");
								String site = reader.GetAttribute("Site");
								String list = reader.GetAttribute("List");

								serverOptions.SharePointSites.Add(alias, site, list);
								reader.Read();
							}
							break;
						case XmlNodeType.EndElement:
							if ( reader.Name == "SharePoint" )
								return;
							break;
					}
				}
			}
		}

		private void ReadAzureSettings(XmlReader reader)
		{
			// MoveToElement matters because IsEmptyElement reports false while the reader sits on
			// an attribute; checking it on the element keeps an empty AzureSettings tag from
			// making the loop read past its end.
			reader.MoveToElement();
			if ( !reader.IsEmptyElement )
			{
				while ( reader.Read() )
				{
					// The scan stops at the first end tag it meets or at any element other than
					// AzureAppConfig or Proxy. Each element it recognises replaces the matching
					// serverOptions object with a newly read one.
					if ( reader.NodeType == XmlNodeType.EndElement )
						break;

					if ( reader.NodeType == XmlNodeType.Element )
					{
						if ( reader.Name == "AzureAppConfig" )
						{
							AzureAppConfig graphConfig = new AzureAppConfig();
							graphConfig.ReadXml(reader, true);
							serverOptions.AzureApp = graphConfig;
						}
						else if ( reader.Name == "Proxy" )
						{
							AlfaHttpProxy graphProxy = AlfaMSGraphHttpProxy.ReadXml(reader, true);
							serverOptions.MSGraphProxy = graphProxy;
						}
						else
							break;
					}
				}
			}
		}

		/// <summary>
		/// The alias element's attributes are read before its children, so an SMTPSettings child
		/// replaces the SMTPConfig whose Host the SMTPServer attribute set earlier. The loop stops
		/// at the first end tag or at any element that is not SMTPConfig.
		/// </summary>
		private void ReadSMTPSettings(XmlReader reader)
		{
			reader.MoveToElement();
			if ( !reader.IsEmptyElement )
			{
				while ( reader.Read() )
				{
					if ( reader.NodeType == XmlNodeType.EndElement )
						break;

					if ( reader.NodeType == XmlNodeType.Element )
					{
						if ( reader.Name == "SMTPConfig" )
						{
							SMTPConfig smtpConfig = new SMTPConfig();
							smtpConfig.ReadXml(reader, true);
							serverOptions.SMTPConfig = smtpConfig;
						}
						else
							break;
					}
				}
			}
		}

		/// <summary>
		/// Applies each attribute of the DatabaseSettings element to the database fields; an
		/// attribute missing from the element leaves its field at the current value, for example
		/// dbPort keeps "1521".
		/// </summary>
		public void ReadDatabaseSettingsXml(XmlReader reader)
		{
			for ( int i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute(i);
				if ( reader.Name == "Driver" )
				{
					dbDriver = AlfaDatabase.GetDatabaseDriver(reader.Value);
				}
				else if ( reader.Name == "UserName" )
				{
					dbUserName = reader.Value;
				}
				else if ( reader.Name == "UserNameEnc" )
				{

					try
					{
						// When decryption fails, the call is logged and dbUserName keeps its
						// earlier value. If both UserName and UserNameEnc are present, the later
						// one in the element wins; the password attributes follow the same rule.
						dbUserName = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(reader.Value);
					}
					catch ( Exception e )
					{
						LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
					}
				}
				else if ( reader.Name == "Password" )
				{
					dbUserPassword = reader.Value;
				}
				else if ( reader.Name == "PasswordEnc" )
				{
					try
					{
						dbUserPassword = AlfaSymmetricCryptographyManager.DecryptDataFromString(reader.Value);
					}
					catch ( Exception e )
					{
						LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
					}
				}
				else if ( reader.Name == "Host" )
				{
					dbHost = reader.Value;
				}
				else if ( reader.Name == "Port" )
				{
					dbPort = reader.Value;
				}
				else if ( reader.Name == "SID" )
				{
					dbSID = reader.Value;
				}
				else if ( reader.Name == "DBSERVICE" )
				{
					dbService = reader.Value;
				}
				else if ( reader.Name == "DriverSubtype" )
				{
					// GetEnum is given Unspecified as its fallback, the same value the field
					// starts with.
					dbDriverSubtype = XmlSerializableUtils.GetEnum(reader, "DriverSubtype", AlfaDbDriverSubType.Unspecified);
				}
				else if (reader.Name == "UseRequestBasedConnection")
				{
					UseRequestBasedConnection = XmlSerializableUtils.GetBoolean(reader, "UseRequestBasedConnection", false);
				}
				else if ( reader.Name == "CleanInvalidChars" )
				{
					try
					{
						dbCleanInvalidChars = XmlConvert.ToBoolean(reader.Value);
					}
					catch ( Exception e )
					{
						LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
					}
				}
				else if ( reader.Name == "EncryptConnection" )
				{
					try
					{
						dbEncryptConnection = XmlConvert.ToBoolean(reader.Value);
					}
					catch ( Exception e )
					{
						LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
					}
				}
				else if ( reader.Name == "DatabaseAccess" )
				{
					// WriteCompetitive is the fallback GetEnum is given for this attribute.
					DatabaseAccess = XmlSerializableUtils.GetEnum(reader, "DatabaseAccess", DatabaseAccessMode.WriteCompetitive);
				}
				else
				{
					// The driver is only what the Driver attribute says (SqlServer when absent):
					// the writer puts Database after Driver, so an attribute not matched above
					// must not reset the driver or its subtype.
					if ( reader.Name == "Database" )
					{
						// Splits the value exactly like the DatabaseFullName setter: "HOST\DB"
						// gives dbPath "HOST" and dbName "DB", while a name with no backslash sets
						// only dbName.
						dbFullName = reader.Value;
						int index = (dbFullName.LastIndexOf(@"\", StringComparison.Ordinal));
						if ( index != -1 )
						{
							dbPath = dbFullName.Substring(0, index);
							if ( index < dbFullName.Length - 1 )
								dbName = dbFullName.Substring(index + 1);
						}
						else
							dbName = dbFullName;
					}
					else if ( reader.Name == "IDocChunk" )
					{
						try
						{
							// Clamps the value already held in idocChunkSize: -1 passes through,
							// and anything outside 1..10 becomes 10.
							if ( idocChunkSize != -1 )
							{
								int maxChunkSize = 10;
								if ( idocChunkSize <= 0 || idocChunkSize > maxChunkSize )
									idocChunkSize = maxChunkSize;
							}
						}
						catch ( Exception e )
						{
							LogHelper.WriteDebug(LogSubjects.Audit, e.Message, e);
						}
					}
				}
			}
			// Puts the reader back on the DatabaseSettings element so the caller's Read loop
			// continues from there.
			reader.MoveToElement();
		}
		#endregion

		#region Xml Write
		//***************************************************************************
		// Used in GetAliasSettings to marchall this class
		//***************************************************************************
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// Attribute names written here must match the cases in ReadAttrXml, or the value is
			// lost when the element is read back. The alias attributes come first, then the child
			// elements.
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("SolutionCaption", solutionCaption);
			xmlWriter.WriteAttributeString("Protocol", protocol);
			xmlWriter.WriteAttributeString("EnsureSecurity", XmlConvert.ToString(bEnsureSecurity));
			xmlWriter.WriteAttributeString("FavoriteMenuMaxCount", XmlConvert.ToString(favoriteMenuMaxCount));
			xmlWriter.WriteAttributeString("MaxDataSetSize", XmlConvert.ToString(maxDataSetSize));
			xmlWriter.WriteAttributeString("IDocChunk", XmlConvert.ToString(idocChunkSize));
			// DebugMode and CacheInstances are written only when true; when they are absent, a
			// fresh instance keeps its false defaults.
			if ( bDebugMode )
				xmlWriter.WriteAttributeString("DebugMode", XmlConvert.ToString(bDebugMode));
			if ( bCacheInstances )
				xmlWriter.WriteAttributeString("CacheInstances", XmlConvert.ToString(bCacheInstances));
			xmlWriter.WriteAttributeString("IgnoreUserDomain", XmlConvert.ToString(ServerOptions.IgnoreUserDomain));
			xmlWriter.WriteAttributeString("UserTrackingName", serverOptions.UserTrackingName);
			xmlWriter.WriteAttributeString("Audit", XmlConvert.ToString(serverOptions.Audit));
			xmlWriter.WriteAttributeString("Collaboration", XmlConvert.ToString(serverOptions.Collaboration));
			xmlWriter.WriteAttributeString("TeamsWebhookNoAuth", XmlConvert.ToString(serverOptions.TeamsWebhookNoAuth));
			xmlWriter.WriteAttributeString("StackedWizards", XmlConvert.ToString(serverOptions.StackedWizards));
			if ( serverOptions.SaveRecentObjects )
				xmlWriter.WriteAttributeString("SaveRecentObjects", XmlConvert.ToString(serverOptions.SaveRecentObjects));
			// PersistentUserContext is written only when false, and ShowErrorStack is handled the
			// same way further down. When either is absent, reading leaves serverOptions' own
			// value in place.
			if ( !serverOptions.PersistentUserContext )
				xmlWriter.WriteAttributeString("PersistentUserContext", XmlConvert.ToString(serverOptions.PersistentUserContext));
			//Help
			if ( serverOptions.HelpServer != "" )
				xmlWriter.WriteAttributeString("HelpServer", serverOptions.HelpServer);
			//Web
			if ( serverOptions.WebServer != "" )
				xmlWriter.WriteAttributeString("WebServer", serverOptions.WebServer);
			//API
			if ( serverOptions.RestServer != "" )
				xmlWriter.WriteAttributeString("RestServer", serverOptions.RestServer);
			if ( serverOptions.RequestCredentialsUrl != "" )
				xmlWriter.WriteAttributeString("RequestCredentialsUrl", serverOptions.RequestCredentialsUrl);
			// These go through the WriteString helper rather than WriteAttributeString, and
			// ReadAttrXml reads them back after its attribute loop.
			xmlWriter.WriteString("SuggestionUrl", serverOptions.SuggestionUrl, false);
			xmlWriter.WriteString("SupportUrl", serverOptions.SupportUrl, false);

			xmlWriter.WriteAttributeString("EmailMode", serverOptions.EmailMode.ToString());

			xmlWriter.WriteNullableInt("DefaultExecutionTimeout", ServerOptions.DefaultExecutionTimeout);
			xmlWriter.WriteNullableInt("ReportExecutionTimeout", ServerOptions.ReportExecutionTimeout);
			xmlWriter.WriteNullableInt("UIExecutionTimeout", ServerOptions.UIExecutionTimeout);
			xmlWriter.WriteNullableInt("ADIFExecutionTimeout", ServerOptions.ADIFExecutionTimeout);
			xmlWriter.WriteNullableInt("RESTExecutionTimeout", ServerOptions.RESTExecutionTimeout);
			xmlWriter.WriteNullableInt("ExpandAdminExecutionTimeout", ServerOptions.ExpandAdminExecutionTimeout);
			xmlWriter.WriteNullableInt("CursorReadSize", ServerOptions.CursorReadSize);
			xmlWriter.WriteNullableInt("DatabaseConMin", ServerOptions.DatabaseConMin);
			xmlWriter.WriteNullableInt("DatabaseConMax", ServerOptions.DatabaseConMax);
			xmlWriter.WriteBoolean("RebuildIndicesOnServerStart", ServerOptions.RebuildIndicesOnServerStart);

			xmlWriter.WriteAttributeString("SendEMailTimeout", XmlConvert.ToString(serverOptions.SendEMailTimeout));
			xmlWriter.WriteAttributeString("SendEMailMaxPerMinute", XmlConvert.ToString(serverOptions.SendEMailMaxPerMinute));
			xmlWriter.WriteAttributeString("ADIFQueueManagerSleepTime", XmlConvert.ToString(serverOptions.ADIFQueueManagerSleepTime));
			xmlWriter.WriteAttributeString("EventQueueManagerSleepTime", XmlConvert.ToString(serverOptions.EventQueueManagerSleepTime));
			if ( searchIndexDir != "" )
				xmlWriter.WriteAttributeString("SearchIndexDir", searchIndexDir);
			if ( serverOptions.AdminMailAccount != "" )
				xmlWriter.WriteAttributeString("AdminMailAccount", serverOptions.AdminMailAccount);
			if ( serverOptions.FailoverMailAccount != "" )
				xmlWriter.WriteAttributeString("FailoverMailAccount", serverOptions.FailoverMailAccount);
			if ( serverOptions.SystemMailAccount != "" )
				xmlWriter.WriteAttributeString("SystemMailAccount", serverOptions.SystemMailAccount);
			if ( serverOptions.TestMailAccount != "" )
				xmlWriter.WriteAttributeString("TestMailAccount", serverOptions.TestMailAccount);
			xmlWriter.WriteAttributeString("MaxFailedLogins", XmlConvert.ToString(serverOptions.MaxFailedLogins));
			xmlWriter.WriteAttributeString("MaxPwdRegenerations", XmlConvert.ToString(serverOptions.MaxPwdRegenerations));

			xmlWriter.WriteAttributeString("SolutionCertPath", serverOptions.SolutionCertPath);

			xmlWriter.WriteAttributeString("SendWebMessageDirect", XmlConvert.ToString(serverOptions.SendWebMessageDirect));
			xmlWriter.WriteAttributeString("AllowRuntimeFonts", XmlConvert.ToString(serverOptions.AllowRuntimeFonts));
			xmlWriter.WriteAttributeString("AllowRelogin", XmlConvert.ToString(serverOptions.AllowRelogin));
			// Stored as the enum name, which ReadAttrXml parses case-sensitively; the legacy
			// AllowExternalWebAccess attribute is never written.
			xmlWriter.WriteAttributeString("ExternalAccess", Enum.GetName(typeof(ExternalAccess), this.ExternalAccess));
			xmlWriter.WriteAttributeString("AllowAnonymousUser", XmlConvert.ToString(serverOptions.AllowAnonymousUser));
			xmlWriter.WriteAttributeString("UseRecipientsProfileForExpressViews", XmlConvert.ToString(serverOptions.UseRecipientsProfileForExpressViews));
			xmlWriter.WriteAttributeString("ControlClientAliases", XmlConvert.ToString(serverOptions.ControlClientAliases));
			// F2 keeps two decimals, so 1.5 is written "1.50" and 1.234 is written "1.23";
			// ReadAttrXml reads these back with the same en-US culture.
			xmlWriter.WriteAttributeString("TransferBufferSize", serverOptions.TransferBufferSize.ToString("F2", new CultureInfo("en-US")));
			xmlWriter.WriteAttributeString("GuiMode", Enum.GetName(typeof(AlfaGuiMode), serverOptions.GuiMode));

			xmlWriter.WriteAttributeString("TrackUsage", XmlConvert.ToString(bTrackUsage));
			xmlWriter.WriteAttributeString("TrackUsageDir", trackUsageDir);
			xmlWriter.WriteAttributeString("TrackPresentationUsage", TrackPresentationUsage.ToString());
			xmlWriter.WriteAttributeString("TrackPresentationUsageConnection", TrackPresentationUsageConnection);
			xmlWriter.WriteAttributeString("TrackPresentaitonUsageUserID", XmlConvert.ToString(TrackPresentaitonUsageUserID));
			xmlWriter.WriteAttributeString("ArchiveRestorePresentationUsage", XmlConvert.ToString(ArchiveRestorePresentationUsage));

			xmlWriter.WriteAttributeString("TrackMMChanges", XmlConvert.ToString(bTrackMMChanges));
			xmlWriter.WriteAttributeString("TrackMMChangesPeriod", XmlConvert.ToString(trackMMChangesPeriod));
			xmlWriter.WriteAttributeString("TrackUserLogin", XmlConvert.ToString(bTrackUserLogin));

			xmlWriter.WriteAttributeString("MasterAlias", MasterAlias);
			xmlWriter.WriteAttributeString("MasterUpdateMode", MasterUpdateMode.ToString());
			xmlWriter.WriteAttributeString("MasterUpdateFileBasedPermitted", XmlConvert.ToString(MasterUpdateFileBasedPermitted));
			xmlWriter.WriteAttributeString("MasterDatabasePermitted", XmlConvert.ToString(MasterDatabasePermitted));

			xmlWriter.WriteAttributeString("ScanUploadedFilesForMalware", XmlConvert.ToString(ScanUploadedFilesForMalware));
			xmlWriter.WriteAttributeString("GenerateMMInfo", XmlConvert.ToString(GenerateMMInfo));

			xmlWriter.WriteAttributeString("Enable_REST_API_v2", XmlConvert.ToString(Enable_REST_API_v2));
			xmlWriter.WriteAttributeString("TestEmbeddedWebServer", XmlConvert.ToString(bTestEmdeddedWebServer));
			xmlWriter.WriteAttributeString("TestWebServer", testWebServer);

			xmlWriter.WriteAttributeString("Broadcasting", XmlConvert.ToString(serverOptions.Broadcasting));

			// When the storage type is Unspecified, both the type and the path are left out, and
			// reading keeps serverOptions' existing values.
			if ( serverOptions.DocStorageType != DocStorageType.Unspecified )
			{
				xmlWriter.WriteAttributeString("DocStorageType", Enum.GetName(typeof(DocStorageType), serverOptions.DocStorageType));
				xmlWriter.WriteAttributeString("DocStoragePath", serverOptions.DocStoragePath);
			}
			
			xmlWriter.WriteAttributeString("CustomLogoLocation", serverOptions.CustomLogoLocation.ToString());

			xmlWriter.WriteAttributeString("ProductLogoUrl", serverOptions.ProductLogoUrl);
			xmlWriter.WriteAttributeString("CustomLogoUrl", serverOptions.CustomLogoUrl);
			xmlWriter.WriteAttributeString("ProductLogoToolTip", serverOptions.ProductLogoToolTip);
			xmlWriter.WriteAttributeString("CustomLogoToolTip", serverOptions.CustomLogoToolTip);

			xmlWriter.WriteAttributeString("UseReadOnlyUserForReportExecution", XmlConvert.ToString(serverOptions.UseReadOnlyUserForReportExecution));
			xmlWriter.WriteAttributeString("ValidateADIFParametersForSQLInjection", XmlConvert.ToString(serverOptions.ValidateADIFParametersForSQLInjection));
			xmlWriter.WriteAttributeString("EnableChangesToOwnAuthorization", XmlConvert.ToString(serverOptions.EnableChangesToOwnAuthorization));
			xmlWriter.WriteAttributeString("AllowEditObjectColors", XmlConvert.ToString(serverOptions.AllowEditObjectColors));

			if ( !serverOptions.ShowErrorStatck )
				xmlWriter.WriteAttributeString("ShowErrorStack", XmlConvert.ToString(serverOptions.ShowErrorStatck));

			xmlWriter.WriteAttributeString("LicenseKey", licenseKey);

			// ReadSubTreeXml dispatches child elements by name, so the order in which they are
			// written here does not change how they are read back.
			RestAPIPermissions.WriteXml(xmlWriter);

			serverOptions.WriteXml(xmlWriter);

			applicationServer.WriteXml(xmlWriter);

			authConfig.WriteXml(xmlWriter);

			LogConfig.WriteXml(xmlWriter);

			// The Authorization element is written only when at least one domain exists;
			// ReadSubTreeXml passes an element of that name to AuthorizationDef.ReadXml.
			if ( ServerOptions.AuthorizationDef.Domains.Count > 0 )
			{
				xmlWriter.WriteStartElement("Authorization");
				xmlWriter.WriteAttributeString("AllowAll", XmlConvert.ToString(ServerOptions.AuthorizationDef.AllowAll));

				for ( int i = 0; i < ServerOptions.AuthorizationDef.Domains.Count; i++ )
				{
					AlfaMSAliasWinAthorization.WinDomain item = ServerOptions.AuthorizationDef.Domains[i];
					xmlWriter.WriteStartElement("Domain");
					xmlWriter.WriteAttributeString("Name", item.Name);
					xmlWriter.WriteAttributeString("AllowAll", XmlConvert.ToString(item.AllowAll));
					xmlWriter.WriteAttributeString("AllowUsers", item.AllowUsers.ToCommaString());
					xmlWriter.WriteAttributeString("DenyUsers", item.DenyUsers.ToCommaString());
					xmlWriter.WriteEndElement();
				}
				xmlWriter.WriteEndElement();
			}

			// Written last inside the alias element so the database settings close the element;
			// WriteDatabaseSettingsXml and ReadDatabaseSettingsXml must use the same attribute
			// names.
			WriteDatabaseSettingsXml(xmlWriter);

			xmlWriter.WriteEndElement();
		}
		#endregion

		/// <summary>
		/// SMTP rows appear only in SMTP mode and only when a host is set; the user name is shown
		/// only when authentication is on. Graph rows appear only in MSGraphAPI mode. Timeout, rate
		/// and account rows follow in both modes, and empty account names are left out.
		/// </summary>
		public void WriteEmailSettingsHtml(StreamWriter htmlWriter)
		{
			AlfaHtmlUtility.WriteHtmlTableCaptionRow(htmlWriter, Tr.Translate("Email Settings"));
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Email Mode"), EmailModes.GetTranslation(serverOptions.EmailMode));
			if (serverOptions.EmailMode == EmailModes.EmailModesEnum.SMTP)
			{
				if(null != serverOptions.SMTPConfig)
				{
					if(!string.IsNullOrEmpty(serverOptions.SMTPConfig.Host)) 
					{
						AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("SMTP Server"), serverOptions.SMTPConfig.Host);
						AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("SMTP Port"), serverOptions.SMTPConfig.Port.ToString());
						string strSSLEnabled = serverOptions.SMTPConfig.GetSSLMode().ToString();
						AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Encryption (SSL/TLS)"), strSSLEnabled);
						AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Enable Authentication"), serverOptions.SMTPConfig.EnableAuthentication.ToString());
						if(serverOptions.SMTPConfig.EnableAuthentication)
						{
							AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("User Name"), serverOptions.SMTPConfig.UserName);
						}
					}
				}
			}
			if(serverOptions.EmailMode == EmailModes.EmailModesEnum.MSGraphAPI)
			{
				if(null != serverOptions.AzureApp)
				{
					if(!string.IsNullOrEmpty(serverOptions.AzureApp.TenantID)) 
					{
						AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Azure Application Tenant ID"), serverOptions.AzureApp.TenantID);
					}
					if(!string.IsNullOrEmpty(serverOptions.AzureApp.ClientID))
					{
						AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Azure Application Client ID"), serverOptions.AzureApp.ClientID);
					}
				}
				if (null != serverOptions.MSGraphProxy)
				{
					// The proxy block is shown if any of user, password, domain or URL is set; the
					// password takes part only in this test and is never written as a row.
					if (!string.IsNullOrEmpty(serverOptions.MSGraphProxy.User) || 
						!string.IsNullOrEmpty(serverOptions.MSGraphProxy.Psw) ||
						!string.IsNullOrEmpty(serverOptions.MSGraphProxy.Domain) || 
						!string.IsNullOrEmpty(serverOptions.MSGraphProxy.Url))
					{
						if(!string.IsNullOrEmpty(serverOptions.MSGraphProxy.User))
						{
							AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Proxy User"), serverOptions.MSGraphProxy.User);
						}
						if (!string.IsNullOrEmpty(serverOptions.MSGraphProxy.Url))
						{
							AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Proxy URL"), serverOptions.MSGraphProxy.Url);
						}
						if (!string.IsNullOrEmpty(serverOptions.MSGraphProxy.Domain))
						{
							AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Proxy Domain"), serverOptions.MSGraphProxy.Domain);
						}
						AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Bypass Proxy on Local"), serverOptions.MSGraphProxy.Bypassonlocal.ToString());

					}
				}
			}
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Send Email Timeout (millisenconds)"), serverOptions.SendEMailTimeout.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Email Queue Sleep Time (millisenconds)"), serverOptions.EmailQueueManagerSleepTime.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Max. Emails per Minute"), serverOptions.SendEMailMaxPerMinute.ToString());

			if (serverOptions.AdminMailAccount != "")
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Administrative Email Account"), serverOptions.AdminMailAccount);
			if (serverOptions.FailoverMailAccount != "")
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Failover Email Account"), serverOptions.FailoverMailAccount);
			if (serverOptions.SystemMailAccount != "")
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("System Email Account"), serverOptions.SystemMailAccount);
			if (serverOptions.TestMailAccount != "")
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Test Email Account"), serverOptions.TestMailAccount);

			// Writes closing cell and row tags after the section, as the authorization section in
			// WriteHtml and WriteDatabaseSettingsHtml also do.
			htmlWriter.Write("</td>");
			htmlWriter.Write("</tr>");
		}

		/// <summary>
		/// Writes a full HTML page: general alias rows, then serverOptions, email, authentication,
		/// logging, domain authorization and database sections, and finally the closing table and
		/// body tags from WriteTableBodyHtmlEndTags.
		/// </summary>
		public void WriteHtml(StreamWriter htmlWriter)
		{
			htmlWriter.Write("<html>");

			AlfaHtmlUtility.WriteHtmlStyleHead(htmlWriter);

			htmlWriter.Write("<body>");
			AlfaHtmlUtility.WriteHtmlTableBeginTag(htmlWriter, 97);

			AlfaHtmlUtility.WriteHtmlTableCaptionRow(htmlWriter, name);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Solution Caption"), solutionCaption);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Protocol"), protocol);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Ensure Security"), bEnsureSecurity.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Favorite Menu Max. Count"), favoriteMenuMaxCount.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Max. Dataset Size"), maxDataSetSize.ToString());
			if ( bDebugMode )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Debug Mode"), bDebugMode.ToString());
			if ( bCacheInstances )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Cache Instances"), bCacheInstances.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Ignore User Domain"), ServerOptions.IgnoreUserDomain.ToString());
			if ( serverOptions.SaveRecentObjects )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Save Recent Objects"), serverOptions.SaveRecentObjects.ToString());
			if ( !serverOptions.PersistentUserContext )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Persistent User Context"), serverOptions.PersistentUserContext.ToString());
			//Help
			if ( serverOptions.HelpServer != "" )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Help Server"), serverOptions.HelpServer);
			//Web
			if ( serverOptions.WebServer != "" )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Web Server"), serverOptions.WebServer);
			//Rest
			if ( serverOptions.RestServer != "" )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("REST API Server"), serverOptions.RestServer);

			if ( serverOptions.RequestCredentialsUrl != "" )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Request Credentials URL"), serverOptions.RequestCredentialsUrl);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Report Execution Timeout"), serverOptions.ReportExecutionTimeout.ToString());
			if ( searchIndexDir != "" )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Search Index Directory"), searchIndexDir);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Document Storage Type"), serverOptions.DocStorageType.ToString());
			if ( serverOptions.DocStoragePath != "" )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Document Storage Path"), serverOptions.DocStoragePath);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Failed Login Attempts Amount"), serverOptions.MaxFailedLogins.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Password Regeneration Attempts Amount"), serverOptions.MaxPwdRegenerations.ToString());

			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Send Web Message Direct"), serverOptions.SendWebMessageDirect.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Allow Usage of Run-Time Fonts"), serverOptions.AllowRuntimeFonts.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Allow Re-Login"), serverOptions.AllowRelogin.ToString());

			string sExternalAccess = serverOptions.ExternalAccess.ToString();
			// Known access modes get translated labels; any other value keeps its enum name from
			// the assignment above.
			if (serverOptions.ExternalAccess == ExternalAccess.NotAllowed)
				sExternalAccess = Tr.Translate("Not Allowed");
			else if ( serverOptions.ExternalAccess == ExternalAccess.AllowedAsVisitor )
				sExternalAccess = Tr.Translate("Allowed as Visitor");
			else if ( serverOptions.ExternalAccess == ExternalAccess.AllowedAsAuthenticatedUser )
				sExternalAccess = Tr.Translate("Allowed as Authenticated User");
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("External Access"), sExternalAccess);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Allow Anonymous User"), serverOptions.AllowAnonymousUser.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Use Recipient's User Profile for Express Views"), serverOptions.UseRecipientsProfileForExpressViews.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Control Client Aliases"), serverOptions.ControlClientAliases.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Transfer Buffer Size"), serverOptions.TransferBufferSize.ToString("F2", new CultureInfo("en-US")));

			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Product Logo URL"), serverOptions.ProductLogoUrl);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Product Logo Tooltip"), serverOptions.ProductLogoToolTip);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Custom Logo URL"), serverOptions.CustomLogoUrl);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Custom Logo Tooltip"), serverOptions.CustomLogoToolTip);

			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Use ReadOnly User for Report Execution"), serverOptions.UseReadOnlyUserForReportExecution.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Update History User Name"), serverOptions.UserTrackingName);

			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Track Usage"), EnableUserActivityTracking.ToString());
			if ( EnableUserActivityTracking )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Track Usage Directory"), TrackUsageDir);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Business Graphic Mode"), BusinessGraphicMode.ToString());

			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Allow Edit Object Colors"), serverOptions.AllowEditObjectColors.ToString());
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Validate ADIF Parameters for SQL Injection"), XmlConvert.ToString(serverOptions.ValidateADIFParametersForSQLInjection));
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Enable Changes to Own Authorization"), XmlConvert.ToString(serverOptions.EnableChangesToOwnAuthorization));

			serverOptions.WriteHtml(htmlWriter);

			WriteEmailSettingsHtml(htmlWriter);

			// The null-conditional calls skip these sections when AuthConfiguration or LogConfig
			// has been set to null through their public members.
			authConfig?.WriteHtml(htmlWriter);

			LogConfig?.WriteHtml(htmlWriter);

			// The domain section is written only when at least one domain exists, matching the
			// same condition in WriteXml.
			if (ServerOptions.AuthorizationDef.Domains.Count > 0 )
			{
				AlfaHtmlUtility.WriteHtmlTableCaptionRow(htmlWriter, Tr.Translate("Authorization (Domain settings)"));

				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Allow All"), ServerOptions.AuthorizationDef.AllowAll.ToString());

				for ( int i = 0; i < ServerOptions.AuthorizationDef.Domains.Count; i++ )
				{
					AlfaMSAliasWinAthorization.WinDomain item = ServerOptions.AuthorizationDef.Domains[i];

					AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Name"), item.Name);
					AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Allow All"), item.AllowAll.ToString());
					AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Allow Users"), item.AllowUsers.ToCommaString());
					AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Deny Users"), item.DenyUsers.ToCommaString());
				}
				htmlWriter.Write("</td>");
				htmlWriter.Write("</tr>");
			}


			WriteDatabaseSettingsHtml(htmlWriter);

			AlfaHtmlUtility.WriteTableBodyHtmlEndTags(htmlWriter);

		}


		/// <summary>
		/// The element must use the attribute names ReadDatabaseSettingsXml matches; another name is
		/// ignored on read.
		/// </summary>
		public void WriteDatabaseSettingsXml(AlfaXmlWriter xmlWriter)
		{
			// Credentials are written only as the UserNameEnc and PasswordEnc pair, and only when
			// a user name is set; with an empty user name the password is not written at all.
			// Host, Port, SID and DBSERVICE are left out when empty.
			xmlWriter.WriteStartElement("DatabaseSettings");
			xmlWriter.WriteAttributeString("Driver", dbDriver.ToString());
			xmlWriter.WriteEnum("DriverSubtype", dbDriverSubtype);
			if ( dbHost != "" )
				xmlWriter.WriteAttributeString("Host", dbHost);
			if ( dbPort != "" )
				xmlWriter.WriteAttributeString("Port", dbPort);
			if ( dbSID != "" )
				xmlWriter.WriteAttributeString("SID", dbSID);
			if ( dbService != "" )
				xmlWriter.WriteAttributeString("DBSERVICE", dbService);
			xmlWriter.WriteAttributeString("EncryptConnection", XmlConvert.ToString(dbEncryptConnection));

			if ( DatabaseUserName != "" )
			{
				xmlWriter.WriteAttributeString("UserNameEnc", AlfaSymmetricCryptographyManager.EncryptDataToString(dbUserName));
				xmlWriter.WriteAttributeString("PasswordEnc", AlfaSymmetricCryptographyManager.EncryptDataToString(dbUserPassword));
			}

			// Only the full name is stored here; ReadDatabaseSettingsXml splits it back into
			// dbPath and dbName at the last backslash.
			xmlWriter.WriteAttributeString("Database", dbFullName);
			xmlWriter.WriteAttributeString("CleanInvalidChars", XmlConvert.ToString(dbCleanInvalidChars));
			xmlWriter.WriteEnum("DatabaseAccess", DatabaseAccess);
            xmlWriter.WriteBoolean("UseRequestBasedConnection", UseRequestBasedConnection);

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Shows the driver, the user name when one is set, and the full database name; the
		/// password is never shown.
		/// </summary>
		public void WriteDatabaseSettingsHtml(StreamWriter htmlWriter)
		{
			AlfaHtmlUtility.WriteHtmlTableCaptionRow(htmlWriter, Tr.Translate("Database Settings"));
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Driver"), dbDriver.ToString());
			if ( DatabaseUserName != "" )
				AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("User Name"), dbUserName);
			AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Database"), dbFullName);

			htmlWriter.Write("</td>");
			htmlWriter.Write("</tr>");
		}

		//******************************************************************
		// Clone
		//******************************************************************
		public AlfaMSAlias Clone()
		{
			// Copies the alias by serializing it with WriteXml into a UTF-8 memory stream and
			// reading a new instance back, so only what WriteXml writes and the readers understand
			// is carried into the copy. If writing throws, the exception goes to the console and
			// the method returns null.
			AlfaMSAlias Member = null;

			//To clone an object, it will be serialized into a memory stream.
			//	Then a object will be deserialized. This one will be a clone
			//	of the first one.
			MemoryStream mStream = new MemoryStream(1024);
			AlfaXmlWriter xmlWriter = null;

			// write settings file
			try
			{
				xmlWriter = new AlfaXmlWriter(mStream, Encoding.UTF8);
				this.WriteXml(xmlWriter);
				xmlWriter.Flush();
			}
			catch ( Exception e )
			{
				Console.WriteLine(e);
				xmlWriter?.Close();
				return Member;
			}

			// read settings file
			XmlTextReader xmlReader = null;

			try
			{
				// Rewinds the stream to its start so the reader begins at the first byte that
				// WriteXml produced.
				mStream.Seek(0, SeekOrigin.Begin);
				xmlReader = new XmlTextReader(mStream);
				while ( xmlReader.Read() )
				{
					if ( xmlReader.NodeType == XmlNodeType.Element )
					{
						// Each element named XMLTAG yields a new alias, so if several were present
						// the last one read would be returned.
						if ( xmlReader.Name == XMLTAG )
						{
							AlfaMSAlias alias = new AlfaMSAlias();
							alias.ReadXml(xmlReader);
							Member = alias;
						}
					}
				}
			}
			finally
			{
				xmlReader?.Close();
			}

			return Member;
		}
		
		public override string ToString()
        {
			return name;
		}

		/// <summary>
		/// Hands the string to the ServerVars held by ServerOptions, which performs the
		/// substitution; bForUI is passed through unchanged.
		/// </summary>
		public string ApplyServerVarsTo(string aString, bool bForUI = false)
		{
			return ServerOptions.ServerVars.ApplyTo(aString, bForUI);
		}
		
		/// <summary>
		/// True when the full name starts with MASTER_DB_SERVER_NAME and a backslash, and the bare
		/// name ends with "-master" and contains a dot. With that prefix, "crm.dev-master"
		/// qualifies, while "crm-master" fails for lack of a dot.
		/// </summary>
		public bool IsDevMasterDB()
        {
			return !string.IsNullOrEmpty(dbFullName) && dbFullName.StartsWith(MASTER_DB_SERVER_NAME + "\\" ) && dbName.EndsWith( MASTER_DB_NAME_SUFIX ) && dbName.Contains(".");
		}
		
	}
}
