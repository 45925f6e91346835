/*
 * Holds the web application's process-wide state in static fields and builds it once at start-up.
 * InitBriritorApplication reads the alfaGroup/alfaSection settings, resolves the main, server and
 * master aliases, and parses the options into fields that read-only properties expose. It then
 * prepares the runtime directories and builds the main model source. CreateMainModelSource opens
 * the database and sets up translations, views, resources, timeouts, events and extensions, then
 * closes the connection but keeps its MM GUID; RereadMainModelSource replaces the model source
 * when a different GUID is passed. LockObject guards the ready flag, the main model source, the
 * GUID and log writes. Start-up failures are stored in InitError rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Xml;
using QuanoLix;
using QuanoLix.Browser;
using AlfaCore;
using AlfaCore.Authentication;
using AlfaCore.DataWorkbench;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Events;
using MibeNor.Model.Configuration;
using SolnoLor.Code;
using SolnoLor.Code.JWT;
using SolnoLor.Common;
using TelbeVo;
using TelbeVo.AjaxReflection;
using PrideRen;
using PrideRen.Infrastructure;
using AlfaCore.Infrastructure.WidspreadChanges;
using Microsoft.Extensions.DependencyInjection;

namespace SolnoLor
{
    public static class AlfaWebApplication
    {
        /// <summary>
        /// Set from debug_mode during initialisation, which also copies it into
        /// AlfaRunTimeEnv.DebugMode; assigning DebugMode later changes only this field.
        /// </summary>
        private static bool _debugMode = false;
        public static string SAMLConfigBasePath => _samlConfigBasePath;

        public static string SAMLSelfSignedCertPath => _samlSelfSignedCertPath;

        public static bool SAMLConfigAllowed => _samlConfigAllowed;

        public static string SolutionTitle => _solutionTitle;

        /// <summary>
        /// Starts true, but initialisation overwrites it with Boolean.TryParse of use_nc_url_param,
        /// so a missing or non-boolean value turns it false.
        /// </summary>
        private static bool _useNcUrlParam = true;
        public static bool ExpectCtHeaderEnable => _enableExpectCtHeader;

        public static bool ScanMalware => _scanMalware;

        public static int ExpectCtMaxAge => _expectCtMaxAge;

        public static string ExpectCtReportUri => _expectCtReportUri;

        public static bool ExpectCtEnforcePolicy => _expectCtEnforcePolicy;
        public static int MaxApiRequestsPerSecond => _maxApiRequestsPerSecond;

        /// <summary>
        /// Fallback JWT key used when the config has no ApiJwtBase64Key; whichever value is chosen
        /// must decode from Base64 to at least 16 bytes, or REST API v2 is switched off on the
        /// alias.
        /// </summary>
        private static string _jwtBase64Key = "BASE64_JWT_KEY_PLACEHOLDER";

        /// <summary>
        /// The single "main" model source that is used to read the master data of the processed database.
        /// Includes the complete information.
        /// </summary>
        private static AlfaModelSource _mainMS = null;
        /// <summary>
        /// Scope created during initialisation, with the widespread-changes collection registered
        /// as a singleton.
        /// </summary>
        private static IServiceScope _serviceScope = null;

        /// <summary>
        /// Returns the single "main" model source that is used to read the master data of the processed database.
        /// Includes the complete information.
        /// </summary>
        public static AlfaModelSource MainMS
        {
            // Reads under LockObject so callers see either the old or the new instance while
            // RereadMainModelSource swaps it; null before initialisation and after
            // CreateMainModelSource fails, because its catch nulls the field.
            get
            {
                lock (LockObject)
                {
                    return _mainMS;
                }
            }
        }

        /// <summary>
        /// Returns the MM GUID of the currently used database.
        /// </summary>
        public static string MMGuid
        {
            // Empty until CloseMainDB or RereadMainModelSource stores the GUID read from an open
            // database; RereadMainModelSource returns early when the GUID it is given equals this
            // value.
            get
            {
                lock (LockObject)
                {
                    return _mmGUID;
                }
            }
        }

        /// <summary>
        /// The alias that is used to access the briritor database.
        /// </summary>
        private static AlfaMSAlias _alias = null;

        /// <summary>
        /// Sets and returns the alias that is used to access the briritor database.
        /// </summary>
        public static AlfaMSAlias Alias
        {
            // Not locked; initialisation sets it from the alias named in web.config, and
            // RereadMainModelSource reads it to build the replacement model source.
            get
            {
                return _alias;
            }
            set
            {
                _alias = value;
            }
        }

        /// <summary>
        /// Resolved only when the main alias names an application server alias; initialisation
        /// throws if that name is not in the alias file, and CreateLocalModelSource gives each
        /// model source its own clone.
        /// </summary>
        private static AlfaMSAlias _serverAlias = null;

        /// <summary>
        /// Returns the alias that is used to connect to the server the application is running.
        /// </summary>
        public static AlfaMSAlias ServerAlias
        {
            get
            {
                return _serverAlias;
            }
        }

        /// <summary>
        /// Resolved only when the main alias's MasterAlias is not blank; an unknown name aborts
        /// initialisation, otherwise each new model source receives a clone.
        /// </summary>
        private static AlfaMSAlias _masterAlias = null;

        /// <summary>
        /// Returns the optional briritorms.xml alias that is used to connect to the master database if this database is the detail database 
        /// in a task copy network
        /// </summary>
        public static AlfaMSAlias MasterAlias
        {
            get
            {
                return _masterAlias;
            }
        }


        /// <summary>
        /// Reopened in append mode and closed again on every Log(string) call, under LockObject, so
        /// no file handle stays open between writes.
        /// </summary>
        private static StreamWriter _log = null;
        private static int _defaultCulture = AlfaMultiCultureManager.Invariant;

        /// <summary>
        /// Becomes true at the end of the main part of CreateMainModelSource and is reset to false
        /// if any later step there throws.
        /// </summary>
        private static bool _bReady = false;
        /// <summary>
        /// Boolean.TryParse leaves this false when the embedded key is missing or not a boolean.
        /// </summary>
        private static bool _bEmbWebServer = false;

        /// <summary>
        /// Keeps View only when the app mode string in web.config cannot be parsed as an
        /// AlfaWebAppMode; an empty setting becomes Full.
        /// </summary>
        private static AlfaWebAppMode _appMode = AlfaWebAppMode.View;

        /// <summary>
        /// Base folder for the loadDLLs entries; it must be set before InitBriritorApplication so
        /// that each entry is joined to it.
        /// </summary>
        private static string _binPath = string.Empty;

        /// <summary>
        /// Receives any exception that escapes the initialisation steps; InitBriritorApplication
        /// does not rethrow, so callers check this value instead.
        /// </summary>
        private static Exception _initError = null;

        /// <summary>
        /// Set after the main model source has been created and extension DLLs loaded, so it marks
        /// when start-up reached that point.
        /// </summary>
        private static DateTime _startTime = DateTime.MinValue;

        /// <summary>
        /// Public so other classes, and RestartApplication, can serialise against the main model
        /// source swap and the ready flag.
        /// </summary>
        public static readonly object LockObject = new object();

        private static string _mmGUID = "";

        /// <summary>
        /// Changed under a lock on the list itself; duplicates are kept, and Remove drops only the
        /// first match, so a GUID added twice needs two removals.
        /// </summary>
        private static List<string> _designGuids = new List<string>();

        private static string _easyIn = "";

        public static bool IsEmbeddedWebServer
        {
            get
            {
                return _bEmbWebServer;
            }
        }

        /// <summary>
        /// Taken under LockObject so the flag changes together with the main model source that
        /// CreateMainModelSource publishes.
        /// </summary>
        public static void SetReadyState(bool aState)
        {
            lock (LockObject)
            {
                _bReady = aState;
            }
        }

        public static bool GetReadyState()
        {
            lock (LockObject)
            {
                return _bReady;
            }
        }

        /// <summary>
        /// Returns whether browser of client should be checked.
        /// </summary>
        public static bool BrowserCheck
        {
            // Stays true unless browsercheck is non-empty; XmlConvert.ToBoolean accepts true,
            // false, 1 or 0, and any other value throws, is logged and leaves true.
            get
            {
                return _bBrowserCheck;
            }
        }

        /// <summary>
        /// Returns the position of the current session info in the Canvas.
        /// </summary>
        public static string CurrentSessionInfoPosition
        {
            // Stays main_menu unless cur_session_info_position is non-empty in web.config.
            get
            {
                return _curSessionInfoPos;
            }
        }

        /// <summary>
        /// Returns the REST RO token for verification.
        /// </summary>
        public static string RestTokenRO
        {
            // Taken from rest_token_ro; NameValueCollection returns null for a missing key, so
            // this can be null after initialisation.
            get
            {
                return _restTokenRO;
            }
            set
            {
                _restTokenRO = value;
            }
        }

        /// <summary>
        /// Returns the REST RW token for verification.
        /// </summary>
        public static string RestTokenRW
        {
            // Taken from rest_token_rw, so, like the read-only token, it is null when the key is
            // absent.
            get
            {
                return _restTokenRW;
            }
            set
            {
                _restTokenRW = value;
            }
        }

        /// <summary>
        /// The identity provider in use. If null or empty => Agent
        /// </summary>
        public static string IDPType
        {
            // The setter turns null into an empty string, so a missing idp_type leaves "" rather
            // than the initial "agent".
            get
            {
                return _idpType;
            }
            set
            {
                _idpType = value ?? "";
            }
        }

        public static DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
            }
        }

        /// <summary>
        /// Maps a generated GUID string to the exception and the last URL; guarded by
        /// AlfaRunTimeEnv.LockObject rather than this class's LockObject.
        /// </summary>
        static Hashtable sysErrors = new Hashtable();

        /// <summary>
        /// Stores the exception under a fresh GUID and returns that id so a later request can fetch
        /// the details with GetSysError.
        /// </summary>
        public static string SetSystemError( Exception ex, string lastUrl = "" )
        {
            lock ( AlfaRunTimeEnv.LockObject )
            {
                string error = AlfaGuid.New();

                sysErrors[error] = new Tuple<Exception, string>( ex, lastUrl );
                return error;
            }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public static Tuple<Exception, string> GetSysError( string anId )
        {
            lock ( AlfaRunTimeEnv.LockObject )
            {
                Tuple<Exception, string> tuple = null;

                if ( sysErrors.ContainsKey( anId ) )
                {
                    tuple = (Tuple<Exception, string>) sysErrors[anId];
                }
                return tuple;
            }
        }

        public static void AddDesignGuid( string aGuid )
        {
            lock ( _designGuids )
            {
                _designGuids.Add( aGuid );
            }
        }

        public static void RemoveDesignGuide( string aGuid )
        {
            lock ( _designGuids )
            {
                _designGuids.Remove( aGuid );
            }
        }

        /// <summary>
        /// True while the GUID has been added more times than it has been removed.
        /// </summary>
        public static bool IsDesignGuidRegistered( string aGuid )
        {
            return _designGuids.Contains( aGuid );
        }

        public static bool DebugMode
        {
            get
            {
                return _debugMode;
            }
            set
            {
                _debugMode = value;
            }
        }

        /// <summary>
        /// True when show_back_to_app_link_on_logout is blank; a non-boolean value also leaves the
        /// initial true in place.
        /// </summary>
        public static bool ShowBackToAppLinkOnLogout
        {
            get
            {
                return _showBackToAppLinkOnLogout;
            }
        }

        public static bool UseNcUrlParam
        {
            get { return _useNcUrlParam; }
            set
            { _useNcUrlParam = value; }
        }

        /// <summary>
        /// After initialisation this holds the configured key only when it passed the Base64 and
        /// length checks.
        /// </summary>
        public static string ApiJwtBase64Key
        {
            get => _jwtBase64Key;
            set => _jwtBase64Key = value;
        }

        /// <summary>
        /// Parsed with XmlConvert.ToBoolean; an invalid value is logged and forces true.
        /// </summary>
        public static bool ValidateSessionContext
        {
            get => _validateSessionContext;
            set => _validateSessionContext = value;
        }

        public static string BinPath
        {
            get
            {
                return _binPath;
            }
            set
            {
                _binPath = value;
            }
        }

        public static string EasyIn
        {
            get
            {
                return _easyIn;
            }
            set
            {
                _easyIn = value;
            }
        }

        public static Exception InitError
        {
            get
            {
                return _initError;
            }
            set
            {
                _initError = value;
            }
        }

        public static AlfaWebAppMode AppMode
        {
            get
            {
                return _appMode;
            }
            set
            {
                _appMode = value;
            }
        }

        /// <summary>
        /// Built in CreateMainModelSource from the product info, with the version shown only if the
        /// httpRuntime version header is enabled.
        /// </summary>
        public static string ProductInfo
        {
            get
            {
                return _productInfo;
            }
        }

        /// <summary>
        /// Created at the very start of initialisation, so it is null until then; GetSysMenuLogo
        /// depends on it.
        /// </summary>
        public static SerialNumberManager SerNumberManager
        {
            get
            {
                return serNumberManager;
            }
        }

        /// <summary>
        /// Builds a timestamp line, then appends the message and stack trace of the exception and
        /// of each inner exception, outermost first; a wrapper holding one inner exception yields
        /// two message and stack pairs in a single log entry.
        /// </summary>
        public static void Log(Exception ex)
        {
            DateTime now = System.DateTime.Now;
            string logmsg = now.ToShortDateString() + " " + now.ToShortTimeString();
            for (; ; )
            {
                logmsg = logmsg + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace;
                if (ex.InnerException == null)
                {
                    break;
                }
                ex = ex.InnerException;
            }
            Log(logmsg);
        }


        /// <summary>
        /// Each call makes sure the log directory and file exist, appends the line, closes the file
        /// and also writes it as debug output; on any I/O error it logs through LogHelper and
        /// returns false instead of throwing.
        /// </summary>
        public static bool Log(string aLine)
        {
            bool res = true;
            lock (LockObject)
            {
                try
                {
                    if (!Directory.Exists(WebDirectory.LogPath))
                    {
                        Directory.CreateDirectory(WebDirectory.LogPath);
                    }

                    string filename = Path.Combine(WebDirectory.LogPath, "AlfaWebApplication.log");

                    if (!File.Exists(filename))
                    {
                        // File.Create returns an open stream; closing it at once releases the file
                        // for the AppendText call that follows.
                        File.Create(filename).Close();
                    }

                    _log = File.AppendText(filename);
                    _log.WriteLine(aLine);
                    _log.Close();

                    LogHelper.WriteDebug(LogSubjects.WebApplication, aLine);
                }
                catch (Exception ex)
                {
                    res = false;
                    LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
                }
            }
            return res;
        }

        /// <summary>
        /// Runs the start-up steps in a fixed order: the required alias settings first, then the
        /// optional options, directories, browser, main model source, extension DLLs and JWT key. A
        /// failure in a step that is not wrapped in its own try skips every later step, and the
        /// outer catch records it in InitError.
        /// </summary>
        public static void InitBriritorApplication(Global anApplication)
        {
            try
            {
                DateTime now = System.DateTime.Now;
                string logmsg = now.ToShortDateString() + " " + now.ToShortTimeString() +
                    Environment.NewLine + "Application started." + Environment.NewLine + Environment.NewLine;
                Log(logmsg);

                serNumberManager = new SerialNumberManager();

                // The section is read as a NameValueCollection, so every option below is a plain
                // string that is null when its key is missing.
                NameValueCollection nameValues = (NameValueCollection)ConfigurationManager.GetSection("alfaGroup/alfaSection");
                if (nameValues == null)
                    throw new Exception(Tr.Translate("No XML elements <alfaGroup> or <alfaSection> found in the web.config file."));

                String msAliasFile = nameValues["msfile"];
                String aliasName = nameValues["alias"];
                string appMode = nameValues["appmode"];

                string expandSessionsLimit = nameValues["expandwebsessionlimit"];
                // Only a valid integer replaces the -1 default; "5" limits Expand sessions to
                // five, while "abc" or a value of 0 or less leaves them unlimited in
                // CanCreateNewExpandSubSession.
                if ( !String.IsNullOrEmpty( expandSessionsLimit ) )
                {
                    int res = -1;
                    if ( Int32.TryParse( expandSessionsLimit, out res ) )
                        _expandSessionsLimit = res;
                }

                string embedded = nameValues["embedded"];
                Boolean.TryParse(embedded, out _bEmbWebServer);

                // The optional keys read here are assigned before msfile and alias are checked, so
                // they are set even when those required checks throw.
                EasyIn = nameValues["easyin"];

                RestTokenRO = nameValues["rest_token_ro"];
                RestTokenRW = nameValues["rest_token_rw"];

                IDPType = nameValues["idp_type"];

                if (string.IsNullOrEmpty(msAliasFile))
                    throw new Exception(Tr.Translate("No reference to briritorms.xml found in the alfaSection in web.config."));

                if (string.IsNullOrEmpty(aliasName))
                    throw new Exception(Tr.Translate("No reference to the Briritor alias was found in the XML element alfaSection in the web.config file."));

                // The msfile value is the path of the alias XML file, and the alias value names
                // the entry in it that the application uses.
                AlfaMSAliasManager aliasManager = new AlfaMSAliasManager();
                aliasManager.ReadXml(msAliasFile);
                _alias = aliasManager.Aliases.FindByName(aliasName);
                if (_alias == null)
                    throw new Exception(string.Format(Tr.Translate("The alias {0} for the Briritor web application has not been found.{1}" +
                        "Please validate your configuration."), aliasName, Environment.NewLine));

                // An empty server alias name is allowed and leaves ServerAlias null; a name that
                // is not found aborts initialisation.
                if (!string.IsNullOrEmpty(_alias.ApplicationServer.ServerAlias))
                {
                    _serverAlias = aliasManager.Aliases.FindByName(_alias.ApplicationServer.ServerAlias);
                    if (_serverAlias == null)
                        throw new Exception(string.Format(Tr.Translate("Application Server Alias '{0}' has not been found in briritorms.xml"), _alias.ApplicationServer.ServerAlias));
                }
                // Logging is initialised from the alias before the master alias lookup, so later
                // errors go to the alias log configuration.
                // The runtime's services, as the other net48 programs take them; the classic content
                // providers read the widespread changes from their own store, so it is the one the
                // user manager adds to.
                _serviceScope = PresentationServicesBuilder.CreateStandaloneAppScope("SolnoLor",
                    (context, services) => services.AddSingleton<IWidespreadChangesCollection, WidespreadChangesCollection>(), null);
                AlfaRunTimeEnv.InitBriritorLogging(_alias);
                // IsNullOrWhiteSpace is used here, so a master alias name of only spaces is
                // treated as none.
                if (!string.IsNullOrWhiteSpace(_alias.MasterAlias))
                {
                    _masterAlias = aliasManager.Aliases.FindByName(_alias.MasterAlias);
                    if (_masterAlias == null)
                        throw new Exception(string.Format(Tr.Translate("Application Master Alias '{0}' has not been found in briritorms.xml"), _alias.MasterAlias));
                }

                string samlBasePath = nameValues["saml_config_base_path"];
                // When no SAML base path is configured, the application root from MapPath is used.
                if (string.IsNullOrWhiteSpace(samlBasePath))
                {
                    _samlConfigBasePath = anApplication.Server.MapPath("~/");
                }
                else
                {
                    DirectoryInfo ccBasePath = new DirectoryInfo(nameValues["saml_config_base_path"]);
                    // A missing configured folder is created; if that fails, SAML configuration is
                    // switched off, but the path is still stored as the folder's full name.
                    if (!ccBasePath.Exists)
                    {
                        try
                        {
                            ccBasePath.Create();
                        }
                        catch ( Exception eX )
                        {
                            LogHelper.WriteError( LogSubjects.System, Tr.Translate( "SAML Configuration Path exception" ), eX );
                            _samlConfigAllowed = false;
                        }
                    }
                    _samlConfigBasePath = ccBasePath.FullName;
                }

                string samlSelfSignedCertPath = nameValues["saml_config_selfsigned_cert_path"];
                // The certificate path is kept only if it names an existing directory; otherwise
                // it stays empty.
                if (!string.IsNullOrWhiteSpace(samlSelfSignedCertPath))
                {
                    DirectoryInfo ccBasePath = new DirectoryInfo(samlSelfSignedCertPath);
                    if (ccBasePath.Exists)
                    {
                        _samlSelfSignedCertPath = samlSelfSignedCertPath;
                    }
                }

                //Parse expect_ct_enable tag
                string boolValue = "";
                boolValue = nameValues["expect_ct_enable"];
                // A blank value disables the Expect-CT header, and so does any non-boolean value,
                // because TryParse writes false on failure.
                if (string.IsNullOrWhiteSpace(boolValue))
                {
                    _enableExpectCtHeader = false;
                }
                else
                {
                    Boolean.TryParse(boolValue, out _enableExpectCtHeader);
                }

                string expectCtMaxAgeValue = nameValues["expect_ct_max_age"];
                // Blank or non-integer values give 0; any integer, including a negative one, is
                // stored as parsed.
                if (string.IsNullOrWhiteSpace(expectCtMaxAgeValue))
                {
                    _expectCtMaxAge = 0;
                }
                else
                {
                    if (!int.TryParse(expectCtMaxAgeValue, out _expectCtMaxAge))
                    {
                        _expectCtMaxAge = 0;
                    }
                }

                string expectCtReportUri = nameValues["expect_ct_report_url"];
                // A blank report URL is stored as an empty string rather than null.
                _expectCtReportUri = string.IsNullOrWhiteSpace(expectCtReportUri) ? "" : expectCtReportUri;

                string expectCtEnforcePolicy = nameValues["expect_ct_enforce_policy"];
                if (string.IsNullOrWhiteSpace(expectCtEnforcePolicy))
                {
                    _expectCtEnforcePolicy = false;
                }
                else
                {
                    Boolean.TryParse(expectCtEnforcePolicy, out _expectCtEnforcePolicy);
                }

                //Parse MaxApiRequestPerSecond tag
                string maxApiRequestPerSecondValue = nameValues["max_api_requests_per_second"];
                // A blank or non-integer value gives 300, so once this step has run the field's
                // initial 30 applies only if initialisation stopped earlier.
                if (string.IsNullOrWhiteSpace(maxApiRequestPerSecondValue))
                {
                    _maxApiRequestsPerSecond = 300;
                }
                else
                {
                    if (!int.TryParse(maxApiRequestPerSecondValue, out _maxApiRequestsPerSecond))
                    {
                        _maxApiRequestsPerSecond = 300;
                    }
                }

                // A missing or invalid debug_mode gives false.
                Boolean.TryParse(nameValues["debug_mode"], out _debugMode);

                // we also need this info available in the runtime environment!
                AlfaRunTimeEnv.DebugMode = _debugMode;

                // Parse backtoApplication type tag
                boolValue = nameValues["show_back_to_app_link_on_logout"];
                // A blank value gives true, a valid boolean is used as given, and an invalid one
                // leaves the current value.
                if (string.IsNullOrWhiteSpace(boolValue))
                    _showBackToAppLinkOnLogout = true;
                else
                    if (bool.TryParse(boolValue, out var show))
                    _showBackToAppLinkOnLogout = show;
                
                Boolean.TryParse(nameValues["use_nc_url_param"], out _useNcUrlParam);

                // Each optional setting below sits in its own try, so a bad value is only logged
                // and does not stop initialisation.
                try
                {
                    string browserCheck = nameValues["browsercheck"];
                    if ( ! string.IsNullOrEmpty( browserCheck ) )
                        _bBrowserCheck = XmlConvert.ToBoolean( browserCheck );
                }
                catch ( Exception eX )
                {
                    LogHelper.WriteError( LogSubjects.System, "Exception: " + eX.Message, eX );
                }

                try
                {
                    string scanMalware = nameValues["scan_malware"];
                    // A missing or invalid scan_malware gives false, overriding the field's
                    // initial true.
                    if ( !Boolean.TryParse( scanMalware, out _scanMalware ) ) 
                        _scanMalware = false;
                }
                catch ( Exception eX )
                {
                    LogHelper.WriteError( LogSubjects.System, "Exception: " + eX.Message, eX );
                }
                try
                {
                    string scanPubTemplates = nameValues["scan_templates_for_malware_when_publishing"];
                    // The runtime flag is changed only when the value parses; otherwise its
                    // existing value stays.
                    if (Boolean.TryParse(scanPubTemplates, out var scanPubTemplatesB))
                        AlfaRunTimeEnv.ScanPublicationTemplatesForMalwareWhenPublishing = scanPubTemplatesB;
                }
                catch (Exception eX)
                {
                    LogHelper.WriteError(LogSubjects.System, "Exception: " + eX.Message, eX);
                }

                try
                {
                    string pos = nameValues[ "cur_session_info_position" ];
                    if ( ! string.IsNullOrEmpty( pos ) )
                        _curSessionInfoPos = pos;
                }
                catch ( Exception eX )
                {
                    LogHelper.WriteError( LogSubjects.System, "Exception: " + eX.Message, eX );
                }

                try
                {
                    string dllPaths = nameValues[ "loadDLLs" ];
                    // A non-empty loadDLLs list turns off reading assemblies from the database for
                    // CreateLocalModelSource, even if none of the listed files can be loaded.
                    if ( ! string.IsNullOrEmpty( dllPaths ) )
                    {
                        _bLoadDllFromDB = false;
                        LoadDlls( dllPaths );
                    }
                }
                catch ( Exception eX )
                {
                    LogHelper.WriteError( LogSubjects.System, "Exception: " + eX.Message, eX );
                }
                try
                {
                    string boolString = nameValues["ValidateSessionContext"];
                    // Only a non-empty value is parsed; on an invalid one the catch sets true
                    // before logging.
                    if (!string.IsNullOrEmpty(boolString))
                    {
                         _validateSessionContext = XmlConvert.ToBoolean(boolString);
                    }
                }
                catch (Exception eX)
                {
                    _validateSessionContext = true;
                    LogHelper.WriteError(LogSubjects.System, "Exception: " + eX.Message, eX);
                }

                // An empty setting gives Full, Developer in any case gives Design with product
                // version checks off, and Expand gives Full. Other values are parsed
                // case-insensitively, and one that does not parse is logged and leaves the mode at
                // View.
                if (string.IsNullOrEmpty(appMode))
                    appMode=AlfaWebAppMode.Full.ToString();
                else 
                // override appmode = developer with control panel in design mode and no product checks
                if (appMode.Equals("Developer", StringComparison.InvariantCultureIgnoreCase))
                {
                    appMode = AlfaWebAppMode.Design.ToString();
                    // This flag is passed to every model source built later by
                    // CreateLocalModelSource.
                    CheckProductVersion = false;
                }
                else
                // override appmode = expand with frontend in normal runtime mode
                if (appMode.Equals("Expand", StringComparison.InvariantCultureIgnoreCase))
                {
                    appMode = AlfaWebAppMode.Full.ToString();
                }

                try
                {
                    //Try to parse the application mode specified in the web.config
                    AppMode = (AlfaWebAppMode)System.Enum.Parse(typeof(AlfaWebAppMode), appMode, true);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
                }

                AjaxReflectionMap.Init(typeof(SolnoLor.Common.ContentProvider));

                // Sets the web mode and runtime directory in AlfaRunTimeEnv before the directories
                // are checked and the browser is initialised.
                InitPlatformEnvironement();
                // check directory structure
                CheckDirectoryStructure();

                // initialize browser to validate installation
                AlfaInternalWebBrowser.Initialize(WebDirectory.RuntimeDirectoryPhysicalPath, _alias.PublicationTimeoutSeconds);

                // Must come before the extension DLLs are loaded, because that step goes through
                // MainMS.AssemblyManager; if it throws, initialisation stops here and the error is
                // stored.
                CreateMainModelSource(_alias);
                try
                {
                    // The extension path is set statically before loading, and a failure here is
                    // only logged.
                    AlfaAssemblyManager.ExtensionAsmPath = nameValues["extDLLsPath"];
                    MainMS.AssemblyManager.LoadExtensionsDlls();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
                }

                _startTime = DateTime.Now;

                #region Load JWT base64 encoded key

                // The web.config key wins; otherwise the current ApiJwtBase64Key value is checked.
                // Twenty Base64 characters without padding decode to 15 bytes and disable the API,
                // while 22 characters plus "==" decode to 16 bytes, meet the 128-bit minimum and
                // are accepted.
                var base64KeyStr = nameValues["ApiJwtBase64Key"];
                if (string.IsNullOrWhiteSpace(base64KeyStr))
                {
                    base64KeyStr = ApiJwtBase64Key;
                }

                if (string.IsNullOrWhiteSpace(base64KeyStr))
                {
                    LogHelper.WriteError(LogSubjects.REST, "ApiJwtBase64Key - wrong definition or empty" + Environment.NewLine + "API access disabled");
                    Alias.Enable_REST_API_v2=false;
                }
                else
                {
                    try
                    {
                        LogHelper.WriteDebug(LogSubjects.REST, "ApiJwtBase64Key : (defined)");
                        // FromBase64String throws on malformed input; the catch below then
                        // disables REST API v2.
                        var jwtKeyByteArray = Convert.FromBase64String(base64KeyStr);

                        if (jwtKeyByteArray.Length == 0)
                        {
                            LogHelper.WriteError(LogSubjects.REST, "ApiJwtBase64Key - wrong definition or empty" + Environment.NewLine + "API access disabled");
                            Alias.Enable_REST_API_v2 = false;
                        }
                        else
                        {
                            const int rfc7518HmacShaMinKeySizeInBits = 128;
                            // Sixteen bytes equal the 128 bits named in the constant above.
                            if (jwtKeyByteArray.Length < 16)
                            {
                                LogHelper.WriteError(LogSubjects.REST,
                                    $"ApiJwtBase64Key - wrong definition. The encryption algorithm 'HS512' " +
                                    $"requires a key size of at least '{rfc7518HmacShaMinKeySizeInBits}' bits. " +
                                    Environment.NewLine + "API access disabled");
                                Alias.Enable_REST_API_v2=false;
                            }
                            else
                                ApiJwtBase64Key = base64KeyStr;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteError(LogSubjects.REST, $"ApiJwtBase64Key Exception: {ex.Message} " +
                                                                                   "(Wrong encoding)" + Environment.NewLine +"API access disabled", ex);
                        Alias.Enable_REST_API_v2 = false;
                    }
                }
                #endregion

                LogHelper.WriteDebug(LogSubjects.WebApplication, "Briritor Web Application is running");
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; it is stored for InitError, written to the file
                // log with every inner exception, and sent to LogHelper.
                _initError = ex;
                Log(ex);
                LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
            }
        }

        #region Load Dlls from physical path

        /// <summary>
        /// Sizes the buffer to the file length and fills it with a single Read call.
        /// </summary>
        private static byte[] LoadFile(string filename)
        {
            byte[] buffer = null;

            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                fs.Close();
            }

            return buffer;
        }

        /// <summary>
        /// Splits the list on semicolons and joins each entry to _binPath with a backslash. Entries
        /// that do not name an existing file, such as the empty one after a trailing semicolon, are
        /// skipped, and each load error is logged separately so the other entries still load from
        /// their bytes.
        /// </summary>
        private static void LoadDlls(string dllPaths)
        {
            System.AppDomain currentDomain = System.AppDomain.CurrentDomain;

            string[] paths = dllPaths.Split(new char[] { ';' });
            foreach (var item in paths)
            {
                try
                {
                    string dllPath = _binPath + "\\" + item;
                    FileInfo info = new FileInfo(dllPath);
                    if (info.Exists)
                    {
                        byte[] buffer = LoadFile(info.FullName);

                        if (buffer != null)
                        {
                            currentDomain.Load(buffer);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds, configures and publishes the main model source, then closes its database
        /// connection. A remote alias is rejected. On any failure the partly built instance is
        /// cleared and nulled, the ready flag is reset and the exception is rethrown to
        /// InitBriritorApplication.
        /// </summary>
        private static void CreateMainModelSource(AlfaMSAlias anAlias)
        {
            try
            {
                if (anAlias.IsRemote)
                    throw new AlfaSystemException(AlfaError.INVALID_PARAM_VALUE_ERROR);

                LogHelper.WriteDebug(LogSubjects.WebApplication, "Open Main Model Source");
                _mainMS = CreateLocalModelSource(anAlias);
                // The runtime receives this assembly manager before translations and views are set
                // up.
                AlfaRunTimeEnv.SetAssemblyManager( _mainMS.AssemblyManager );
                LogHelper.WriteDebug(LogSubjects.WebApplication, "Initialize Translations");
                Tr.InitRuntimeTranslation(_mainMS);
                Tr.InitDesignTemplatesRuntimeTranslation(_mainMS);
                _mainMS.SetDefaultCulture();
                AlfaRunTimeEnv.AlfaMode = AlfaMode.Web;
                AlfaRunTimeEnv.ModelSource = _mainMS;
                AlfaRunTimeEnv.Alias = anAlias;
                _mainMS.ViewManager.UseViewMap = true;
                _mainMS.ViewManager.CreateGeneralViewMap();
                _mainMS.ViewManager.EnumerateObjects();
                LogHelper.WriteDebug(LogSubjects.WebApplication, "Download Resources");
                AlfaPresentationManager.DownloadResources(_mainMS);

                bool bShowProductVersion = true;
                // Without an httpRuntime section, the version stays visible and neither timeout is
                // set in AlfaRunTimeEnv.
                HttpRuntimeSection httpRuntimeSection = ConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
                if (httpRuntimeSection != null)
                {
                    bShowProductVersion = httpRuntimeSection.EnableVersionHeader;
                    AlfaRunTimeEnv.HTTPRequestExecutionTimeout = (int)httpRuntimeSection.ExecutionTimeout.TotalSeconds;
                    // The longest running time of a report is the detail report for the bubble matrix (wave report), which can take up to 100 seconds 
                    // -> XMLHTTP request execution timeout of 110 seconds (100 + 10 seconds as buffer). The web.config ExecutionTimeout (request timeout) 
                    // should be longer (120 seconds if not defined otherwise), so the request is not stopped but we can stop the report execution earlier. 
                    // If a report runs longer than the XMLHTTP request execution timeout, we won't receive a response at the client and thus won't be able 
                    // to show an error message.
                    var maxExecutionTimeout = TimeSpan.FromSeconds(10);
                    // The cap is the request timeout minus 10 s, but never below 10 s. A 120 s
                    // request timeout gives a 110 s cap, so a configured 200 s becomes 110 s. A 5
                    // s request timeout gives a 10 s cap, and with no configured value the result
                    // stays TimeSpan.Zero.
                    var reportExecutionTimeout = httpRuntimeSection.ExecutionTimeout > maxExecutionTimeout
                        ? httpRuntimeSection.ExecutionTimeout - maxExecutionTimeout
                        : maxExecutionTimeout;
                    var configRepExecTimeout = TimeSpan.Zero;
                    if (anAlias.ServerOptions.ReportExecutionTimeout.HasValue)
                        configRepExecTimeout = TimeSpan.FromSeconds(anAlias.ServerOptions.ReportExecutionTimeout.Value);
                    if (reportExecutionTimeout < configRepExecTimeout)
                        configRepExecTimeout = reportExecutionTimeout;
                    AlfaRunTimeEnv.ReportExecutionTimeout = configRepExecTimeout;
                }
                _productInfo = _mainMS.EnvOptions.ProductInfo.GetProductFullVersionText(_mainMS, bShowProductVersion, true);

                _mainMS.EventManager.CheckTerminatedEvents();
                // The cyclic monitoring event is registered only when the ResetPassword log
                // subject is enabled; a registration failure is logged and start-up continues.
                if (anAlias.LogConfig.IsEnabled(LogSubjects.ResetPassword))
                {
                    try
                    {
                        _mainMS.EventManager.RegisterEvent("MonitoringEventCyclic", AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty,
                            null, "", new DateTime(), 0, false, EventTriggerTypes.BRIRITOR, "", "", null);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteError(LogSubjects.Event, Tr.Translate("Register Monitoring Event"), ex);
                    }
                }

                LogHelper.WriteDebug(LogSubjects.WebApplication, "Read Guide Pages");
                _mainMS.GPManager.ReadMainRuntimeProjectFromDatabase();

                _solutionTitle = anAlias.SolutionCaption;

                // The ready flag is raised before FenlaNex, translation services and extensions
                // are initialised; if one of them throws, the catch below lowers it again.
                SetReadyState(true);
                _mainMS.AlfaProduct = AlfaProducts.WebApplication;
                LogHelper.WriteDebug(LogSubjects.WebApplication, "Initialize FenlaNex");


                AlfaRunTimeEnv.InitFenlaNex(_mainMS);
                SolutionOptionsManager.Reset();

                AlfaTranslationServicesManager.InitTranslationServicesConfig(_mainMS);

                AlfaMSTeamsConfigurationManager.Reset();

                InitExtensions();

                // The cache table is only needed for Azure AD single sign-on.
                if (_alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SSO_AAD)
                {
                    try
                    {
                        _mainMS.DB.CreateMsalCacheTable();
                    }
                    catch
                    {
                        LogHelper.WriteWarning(LogSubjects.WebApplication, "Unable to create AAD token cache db table");
                        //catches if cache table already exist is irrelevant
                    }
                }

                // For a local model source the connection is closed here, and its MM GUID is kept
                // for later reread checks.
                if (!_mainMS.IsRemote()) CloseMainDB();
            }
            catch
            {
                if (_mainMS != null)
                {
                    _mainMS.Clear();
                    _mainMS = null;
                }
                SetReadyState(false);
                throw;
            }
        }

        /// <summary>
        /// The GUID is read before closing because it comes from the open database object; nulling
        /// DB lets later rereads attach a fresh connection.
        /// </summary>
        private static void CloseMainDB()
        {
            if (_mainMS.DB != null)
            {
                _mmGUID = _mainMS.DB.MMGuid;
                _mainMS.DB.Close();
                _mainMS.DB = null;
            }
        }

        #region Check directory structure

        /// <summary>
        /// First proves the runtime directory is writable by creating and deleting a one-byte file,
        /// and aborts initialisation if that fails. It then empties the runtime directory and makes
        /// sure each working folder exists. The log and image folders keep their contents, while
        /// the temp, download and preview folders are emptied.
        /// </summary>
        private static void CheckDirectoryStructure()
        {
            // write to Runtime directory for testing
            try
            {
                string tmpPath = System.IO.Path.Combine(WebDirectory.RuntimeDirectoryPhysicalPath, "tt.txt");
                FileStream fs = File.Create(tmpPath);
                fs.WriteByte(0);
                fs.Flush();
                fs.Close();
                File.Delete(tmpPath);
            }
            catch (Exception)
            {
                throw new Exception(Tr.Translate("Unable to write to Runtime directory."));
            }

            ClearRuntimeDir();

            CheckRuntimeDir(WebDirectory.LogPath, false);

            CheckRuntimeDir(WebDirectory.RuntimeImagesPhysicalPath, false);

            CheckRuntimeDir(WebDirectory.TmpDirectoryPhysicalPath, true);

            CheckRuntimeDir(WebDirectory.DownloadDirectoryPhysicalPath, true);

            CheckRuntimeDir(WebDirectory.PreviewDirectoryPhysicalPath, true);
        }

        /// <summary>
        /// Deletes every file and, recursively, every subdirectory of the runtime directory; each
        /// failure is logged and nothing is thrown.
        /// </summary>
        private static void ClearRuntimeDir()
        {
            try
            {
                var info = System.IO.Directory.GetFiles(WebDirectory.RuntimeDirectoryPhysicalPath);
                foreach (var item in info)
                {
                    try
                    {
                        System.IO.File.Delete(item);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
                    }
                }

                var dirs = System.IO.Directory.GetDirectories(WebDirectory.RuntimeDirectoryPhysicalPath);
                foreach (var item in dirs)
                {
                    try
                    {
                        System.IO.Directory.Delete(item, true);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates the folder when missing; an existing folder is emptied of files and
        /// subdirectories only when bDeleteFiles is true. Failures to delete an item are logged,
        /// but a failure to create the folder propagates.
        /// </summary>
        private static void CheckRuntimeDir(string path, bool bDeleteFiles)
        {
            DirectoryInfo info = new DirectoryInfo(path);
            if (!info.Exists)
                info.Create();
            else
                if (bDeleteFiles)
            {
                var files = System.IO.Directory.GetFiles(path);
                foreach (var item in files)
                {
                    try
                    {
                        System.IO.File.Delete(item);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
                    }
                }
                var dirs = System.IO.Directory.GetDirectories(path);
                foreach (var item in dirs)
                {
                    try
                    {
                        System.IO.Directory.Delete(item, true);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
                    }
                }
            }
        }

        #endregion

        private static void InitPlatformEnvironement()
        {
            AlfaRunTimeEnv.AlfaMode = AlfaMode.Web;
            // The trailing backslash is part of the stored path.
            AlfaRunTimeEnv.WebRuntimePhysDir = WebDirectory.RuntimeDirectoryPhysicalPath + "\\";
        }

        /// <summary>
        /// Opens a database connection with compatibility and lock checks, then starts a model
        /// source on it with the host service provider. Clones of the server and master aliases are
        /// attached, so each model source owns its own copies. The user presence type is also set
        /// in the runtime, together with the Skype SDK flag when presence is Skype. The caller is
        /// responsible for closing the returned source's database.
        /// </summary>
        public static AlfaModelSource CreateLocalModelSource(AlfaMSAlias anAlias)
        {
            AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(anAlias, "");
            db.IsDatabaseCompatibilityCheckRequired = true;
            db.IsDatabaseLockCheckRequired = true;
            db.OpenBriritorConnection(false);

            AlfaModelSource ms = new AlfaModelSource(true) { ServiceProvider = AlfaRunTimeEnv.HostServiceProvider };
            ms.Alias = anAlias;
            if (ServerAlias != null)
            {
                ms.ServerAlias = _serverAlias.Clone();
            }
            if (MasterAlias != null)
            {
                ms.MasterAlias = _masterAlias.Clone();
            }
            ms.ReadAssembliesFromDatabase = _bLoadDllFromDB;
            ms.CheckProductVersion = CheckProductVersion;
            ms.Start(db, true, true);

            AlfaRunTimeEnv.UserPresence = AlfaSkypeRestClient.GetUserPresenceType( ms );
            if (AlfaRunTimeEnv.UserPresence == AlfaUserPresence.Skype)
                AlfaRunTimeEnv.UseSkypeSDK = AlfaSkypeRestClient.IsSkypeSDKUsed(ms);
            return ms;
        }


        /// <summary>
        /// Does nothing when no main model source was created.
        /// </summary>
        public static void DisposeBriritorApplication(Global anApplication)
        {
            _mainMS?.Clear();
        }

        /// <summary>
        /// Runs under LockObject and returns early when the GUID matches or the main source is
        /// remote. The current source is cleared first, a complete replacement is built, and
        /// _mainMS and _mmGUID change only after all steps succeed. If building fails, the new
        /// source is cleared, the exception is rethrown and _mainMS still refers to the instance
        /// cleared at the start.
        /// </summary>
        public static void RereadMainModelSource(string aGuid)
        {
            lock (LockObject)
            {
                // no reread required
                if (aGuid == MMGuid) return;

                if (_mainMS.IsRemote()) return;

                AlfaModelSource newMS = null;

                try
                {
                    _mainMS.Clear();
                    AlfaMSAlias myAlias = Alias;

                    newMS = CreateLocalModelSource(myAlias);
                    Tr.InitRuntimeTranslation(newMS);
                    Tr.InitDesignTemplatesRuntimeTranslation(newMS);
                    _mainMS.AlfaProduct = AlfaProducts.WebApplication;
                    AlfaRunTimeEnv.InitFenlaNex(newMS);
                    newMS.SetDefaultCulture();
                    AlfaRunTimeEnv.ModelSource = newMS;
                    AlfaRunTimeEnv.Alias = myAlias;
                    newMS.ViewManager.UseViewMap = true;
                    newMS.ViewManager.CreateGeneralViewMap();
                    newMS.ViewManager.EnumerateObjects();
                    AlfaPresentationManager.DownloadResources(newMS);
                    newMS.GPManager.ReadMainRuntimeProjectFromDatabase();
                    EvaluationManager.Reset(newMS.Context);
                    ITPlanSolution.ValueManager.Reset();
                    SolutionOptionsManager.Reset();
                    GenericAttributeClassConfigurationManager.Reset();
                    AlfaTranslationServicesManager.InitTranslationServicesConfig(newMS);
                    AlfaMSTeamsConfigurationManager.Reset();
                    InitExtensions();

                    // The parameter is overwritten with the GUID of the database just read, and
                    // that value is stored once the swap is done.
                    aGuid = newMS.DB.MMGuid;
                    newMS.DB.Close();
                    newMS.DB = null;
                    _mainMS = newMS;
                    _mmGUID = aGuid;

                }
                catch
                {
                    newMS?.Clear();
                    throw;
                }
                try
                {
                    // Runs only after a successful swap; a failure is logged and leaves the new
                    // model source in place.
                    ApiBearearHelper.Init(AlfaRunTimeEnv.Alias);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfo(LogSubjects.System, "ApiBearearHelper.Init failed, no api usage possible");
                    LogHelper.WriteDebug(LogSubjects.System, "ApiBearearHelper.Init " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Under LockObject it records the session's culture, rereads the session's model source
        /// and briefly attaches a new connection to the main model source to refresh translations
        /// and guide pages, then restores the culture. The finally block always closes and detaches
        /// that connection, even when a step throws.
        /// </summary>
        public static void RereadSessionModelSouce(SubSession aSession)
        {
            lock (LockObject)
            {
                if (_mainMS.IsRemote())   return;
                
                try
                {
                    int langId = aSession.ModelSource.MMCulture;
                    aSession.RereadModelSource();
                    AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(_mainMS.Alias, "");
                    db.IsDatabaseCompatibilityCheckRequired = true;
                    db.IsDatabaseLockCheckRequired = true;
                    db.OpenBriritorConnection(false);
                    _mainMS.DB = db;

                    Tr.InitRuntimeTranslation(_mainMS);
                    Tr.InitDesignTemplatesRuntimeTranslation(_mainMS);
                    aSession.SetCulture(langId);

                    _mainMS.GPManager.ReadMainRuntimeProjectFromDatabase();

                    EvaluationManager.Reset(_mainMS.Context);
                    GenericAttributeClassConfigurationManager.Reset();
                }
                finally
                {
                    _mainMS.DB?.Close();
                    _mainMS.DB = null;
                }
            }
        }

        /// <summary>
        /// Unloading the AppDomain restarts the application on its next request; errors from the
        /// call are only logged.
        /// </summary>
        public static void RestartApplication()
        {
            lock (SolnoLor.AlfaWebApplication.LockObject)
            {
                try
                {
                    System.Web.HttpRuntime.UnloadAppDomain();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
                }
            }
        }


        /// <summary>
        /// Follows inner exceptions down to the innermost one, but stops at the first SqlException;
        /// an exception that wraps a SqlException which itself wraps another yields the
        /// SqlException.
        /// </summary>
        public static Exception GetException(Exception ex)
        {
            for (; ; )
            {
                if (ex.InnerException == null || ex is SqlException)
                {
                    break;
                }
                ex = ex.InnerException;
            }
            return ex;
        }

        public static string GetSysMenuLogo( AlfaGuiScheme gs )
        {
            // Partner serial numbers always get the partner logo; SerNumberManager must already
            // exist, which only initialisation ensures.
            if ( serNumberManager.IsPartner )
                return AlfaRunTimeEnv.GetSystemIconFullPath( "sysmenu-co-logo_notforsale.svg" );

            return AlfaRunTimeEnv.GetSystemIconFullPath(GetSysMenuLogoImage(gs));
        }

        /// <summary>
        /// Returns the same file name whatever scheme is passed.
        /// </summary>
        public static string GetSysMenuLogoImage(AlfaGuiScheme gs)
        {
            string res = "briritor-sysmenu-co-logo.SVG";

            return res;
        }

        /// <summary>
        /// Returns false for every scheme.
        /// </summary>
        public static bool IsSysMenuLogoImageBriritorBySAG(AlfaGuiScheme gs)
        {
            bool res = false;

            return res;
        }

        /// <summary>
        /// Reads the extension definitions for the current main model source and, for each one,
        /// tries to create a WebInit handler and call InitWebApplication. Creation failures are
        /// swallowed, and initialisation failures are logged at debug level, so one faulty
        /// extension does not stop the others.
        /// </summary>
        public static void InitExtensions()
        {
            try
            {
                var extMan = new AlfaExtensionManager(_mainMS);
                extMan.ReadXml();
                extMan.Extensions.ForEach(ext =>
                {
                    AlfaWebApplicationHandler extension = null;
                    try
                    {
                        extension = extMan.CreateCodeHandler<AlfaWebApplicationHandler>(ext, "ScriptHandler","WebInit");
                    }
                    // ReSharper disable once EmptyGeneralCatchClause
                    catch
                    {
                        // possible exception because of 'Abtract Class'
                    }
                    try
                    {
                        extension?.InitWebApplication(_mainMS);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
            }
        }
        /// <summary>
        /// Passed to each new model source as ReadAssembliesFromDatabase; a non-empty loadDLLs
        /// setting turns it off.
        /// </summary>
        private static bool _bLoadDllFromDB = true;

        /// <summary>
        /// The current State of BrowserCkeck from web.config
        /// </summary>
        private static bool _bBrowserCheck = true;
        private static bool _validateSessionContext = true;

        /// <summary>
        /// With a limit of 0 or less it always returns true. Otherwise, under the web session
        /// list's lock, it counts sub-sessions that are not design tests and whose model source is
        /// ExpandWindows across all user sessions. With a limit of 3 and three such sub-sessions it
        /// returns false.
        /// </summary>
        public static bool CanCreateNewExpandSubSession()
        {
            var res = true;
            if ( _expandSessionsLimit > 0 )
            {
                lock ( SolnoLor.Global.WebUserSessions.LockObject )
                {
                    var count = 0;
                    foreach ( AlfaWebUserSession s in SolnoLor.Global.WebUserSessions )
                    {
                        IAlfaSessionState alfaSession = s.Session;
                        SubSessionManager manager = SubSessionManager.GetFromSession( alfaSession );
                        if ( manager != null )
                        {
                            IDictionaryEnumerator enumerator = manager.SubSessions.GetEnumerator();
                            while ( enumerator.MoveNext() )
                            {
                                var subSession = (SubSession)enumerator.Value;
                                if ( !subSession.DesignTest && subSession.ModelSource?.AlfaProduct == AlfaProducts.ExpandWindows )
                                    count++;
                            }
                        }
                    }
                    res = count < _expandSessionsLimit;
                }
            }

            return res;
        }

        private static string _restTokenRO = "";
        private static string _restTokenRW = "";

        /// <summary>
        /// Replaced with the alias's SolutionCaption once the main model source has been created.
        /// </summary>
        private static string _solutionTitle = "BRIRITOR";
        /// <summary>
        /// Initialisation always assigns IDPType, so this initial value is replaced, with an empty
        /// string when idp_type is missing.
        /// </summary>
        private static string _idpType = "agent";


        /// <summary>
        /// The Information panel position. Default will be 'main_menu'.
        /// "none"  -  info panel is completely disabled
        /// "main_menu"  -  Position in the top menu block
        /// "right_pane"  -  Position in the right pane
        /// </summary>
        private static string _curSessionInfoPos = "main_menu";

        private static SerialNumberManager serNumberManager = null;

        /// <summary>
        /// Cleared only when the Developer app mode is configured.
        /// </summary>
        private static bool CheckProductVersion = true;

        private static string _samlConfigBasePath = "";

        private static string _samlSelfSignedCertPath = "";

        private static bool _enableExpectCtHeader = false;

        /// <summary>
        /// Initialisation replaces it with the parsed scan_malware value, or false.
        /// </summary>
        private static bool _scanMalware = true;

        private static int _expectCtMaxAge = 0;

        private static string _expectCtReportUri = "";

        private static bool _expectCtEnforcePolicy = false;

        /// <summary>
        /// Used only when initialisation stops before the max_api_requests_per_second step, which
        /// otherwise sets it.
        /// </summary>
        private static int _maxApiRequestsPerSecond = 30;
        /// <summary>
        /// Values of 0 or less mean no limit on Expand sub-sessions.
        /// </summary>
        private static int _expandSessionsLimit = -1;
        private static bool _showBackToAppLinkOnLogout = true;

        /// <summary>
        /// Cleared only when a configured SAML base folder cannot be created.
        /// </summary>
        private static bool _samlConfigAllowed = true;

        private static string _productInfo = "";

    }
}
