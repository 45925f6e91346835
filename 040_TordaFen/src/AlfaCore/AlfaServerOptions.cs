/*
 * Holds the server's settings in memory, with defaults set by field initializers and the
 * constructor, so the server can run without a settings file. Most members are plain get/set
 * wrappers over private fields and add no checks. Only the password policy, plus the server
 * variables and the Azure and SMTP mail sections, go out to XML. ReadXmlUserPasswordSettings fills
 * the password fields from the attributes of the current element. WriteXml emits a
 * UserPasswordSettings element with those same attributes, then hands on to the server variables
 * and the Azure and SMTP writers, and WriteHtml shows the same password values as table rows. A
 * second class carries an application server's alias and flags, and counts as specified only when
 * the alias is not blank.
 */
using System;
using System.IO;
using QuanoLix;
using MibeNor;
using System.Xml;
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;

namespace AlfaCore
{
    /// <summary>
    /// Our way of avoiding configuration files for the server
    /// </summary>
    [Serializable]
    public class AlfaServerOptions
    {
        /// <summary>
        /// Starts at 0, while the per-area timeouts below start as null, so code that reads any of
        /// them must cope with null; nothing in this class reads them.
        /// </summary>
        public int? DefaultExecutionTimeout { get; set; } = 0;
        /// <summary>
        /// Per-area timeouts for the UI, REST, reports, ADIF and ExpandAdmin; each stays null until
        /// it is set.
        /// </summary>
        public int? UIExecutionTimeout { get; set;}
        public int? RESTExecutionTimeout { get; set; }
        public int? ReportExecutionTimeout { get; set;}
        public int? ADIFExecutionTimeout { get; set;}
        public int? ExpandAdminExecutionTimeout { get; set; }
        /// <summary>
        /// Default connection bounds are 1 and 1000; the setters accept any value, null included,
        /// and do not compare Min with Max.
        /// </summary>
        public int? DatabaseConMin { get; set; } = 1;
        public int? DatabaseConMax { get; set; } = 1000;
        /// <summary>
        /// Backing store for CursorReadSize, 1000 by default; only the property setter below writes
        /// to it.
        /// </summary>
        private int _cursorReadSize = 1000;
        /// <summary>
        /// Lower bound for the cursor read size, applied by both accessors of CursorReadSize.
        /// </summary>
        public const int MinCursorReadSize = 128;
        /// <summary>
        /// Clamps to at least MinCursorReadSize when set and again when read; setting 50 stores
        /// 128, while setting 500 stores 500 unchanged.
        /// </summary>
        public int CursorReadSize 
        {
            get
            {
                if (_cursorReadSize < MinCursorReadSize)
                {
                    return MinCursorReadSize;
                }
                else return _cursorReadSize;
            }
            set
            {
                if (value < MinCursorReadSize)
                {
                    _cursorReadSize = MinCursorReadSize;
                }
                else
                {
                    _cursorReadSize = value;
                }
            }
        }

        /// <summary>
        /// Exposed through IgnoreUserDomain; this class only stores the flag and does not act on
        /// it.
        /// </summary>
        private bool bIgnoreUserDomain = false;             // to ignore the user domain when validating user

        /// <summary>
        /// These three flags go out as the boolean attributes of UserPasswordSettings, and WriteXml
        /// writes them every time, even when false.
        /// </summary>
        private bool bEnforcePasswordCriteria = false;
        private bool bRandomPasswordPerBlock = false;
        private bool bEnableForgotPass = false;
        /// <summary>
        /// Written to XML and HTML only when it is above -1; so 0 is written and -1 is left out,
        /// and on reading, a missing PWDInterval attribute leaves the current value alone.
        /// </summary>
        private int pwdInterval = -1;                   // if -1 (server got passwordInterval from database, could be 0)
        /// <summary>
        /// Public field with no property wrapper, and it is not part of the XML that
        /// ReadXmlUserPasswordSettings reads or WriteXml writes.
        /// </summary>
        public int MaxFailedLogins = -1;
        /// <summary>
        /// These password minimums default to 0, and the writers skip any value that is not above
        /// 0; so a fresh instance reads back an omitted attribute as the same 0.
        /// </summary>
        private int minimumPasswordLength = 0;
        private int recentPasswordsNumber = 0;
        private int pwdMinLowerCaseLetters = 0;
        private int pwdMinUpperCaseLetters = 0;
        private int pwdMinDigits = 0;
        private int pwdMinSpecialCharacters = 0;
        /// <summary>
        /// Public field defaulting to 3; it is not read or written by the XML methods here.
        /// </summary>
        public int MaxPwdRegenerations = 3;

        /// <summary>
        /// Boolean settings kept only in memory; this class does not persist them to XML.
        /// </summary>
        public bool RebuildIndicesOnServerStart { get; set; } = false;
        private bool bSaveRecentObjects = false;
        private bool bPersistUsrCntx = true;

        /// <summary>
        /// Selects which of the AzureSettings or SMTPSettings elements WriteXml fills in; the
        /// default is SMTP, and it also drives SendMailViaMSGraphAPI.
        /// </summary>
        private EmailModes.EmailModesEnum emailMode = EmailModes.EmailModesEnum.SMTP;
        /// <summary>
        /// These three are created in the constructor, so they are non-null unless a setter later
        /// assigns null; WriteAzureSettingsXml and WriteSMTPSettingsXml call into them without a
        /// null check.
        /// </summary>
        private AlfaHttpProxy msGraphProxy;
        private AzureAppConfig azureApp;
        private SMTPConfig _smtpConfig; 
        public AzureAppConfig AzureApp
        {
            get { return azureApp; }
            set { azureApp = value; }
        }

        public SMTPConfig SMTPConfig
        {
            get { return _smtpConfig; }
            set { _smtpConfig = value; }
        }

        /// <summary>
        /// Read-only, worked out from EmailMode each time rather than stored, so it can never
        /// disagree with EmailMode.
        /// </summary>
        public bool SendMailViaMSGraphAPI
        {
            get
            {
                return emailMode == EmailModes.EmailModesEnum.MSGraphAPI;
            }
        }

        public EmailModes.EmailModesEnum EmailMode
        {
            get { return emailMode; }
            set { emailMode = value; }
        }

        public AlfaHttpProxy MSGraphProxy
        {
            get { return msGraphProxy; }
            set { msGraphProxy = value; }
        }

        /// <summary>
        /// Server addresses start as empty strings rather than null, so callers can test them with
        /// a length or IsNullOrEmpty check.
        /// </summary>
        private string helpServer = "";
        private string webServer = "";
        private string restServer = "";
        public string SuggestionUrl { get; set; }= "";

        /// <summary>
        /// Unlike the other nested settings objects, this one is not created in the constructor and
        /// stays null until the ExternalAccess setter assigns it.
        /// </summary>
        private ExternalAccess extAccess;
        private bool bAllowAnonymousUser = false;
        private bool bAllowRelogin = true;
        private bool bSendWebMsgDirect = false;
        private bool bAllowRuntimeFonts = false;
        /// <summary>
        /// A double with a default of 10; this class does not state its unit or range.
        /// </summary>
        private double transferBufferSize = 10;
        private AlfaGuiMode guiMode = AlfaGuiMode.Gui_30;
        private bool bUseRecipientsProfileForExpressViews = true;
        private bool bUserPOConfiguration = false;
        private bool bControlClientAliases = false;
        private bool bBroadcasting = false;
        /// <summary>
        /// Default tracking property name; the setter accepts any string, null included.
        /// </summary>
        private string userTrackingName = "USER_NAME";
        private DocStorageType docStorageType = DocStorageType.InternalStorage;
        private string docStoragePath = "";
        /// <summary>
        /// Public field that is also reachable through the ServerVars property; WriteXml calls its
        /// WriteXml directly, so it must not be null when WriteXml runs.
        /// </summary>
        public AlfaServerVars serverVars = new AlfaServerVars();
        private AlfaMSAliasWinAthorization authDef;
        /// <summary>
        /// Public field that also backs the BusinessGraphicMode property, so writes through either
        /// one are seen by both.
        /// </summary>
        public BusinessGraphicMode businessGraphicMode = BusinessGraphicMode.Default;
        private bool bAudit = false;
        private bool bAllowEditObjectColors = true;
        private bool bCollaboration = true;
        private bool bStackedWizards = false;
        private bool bTeamsWebhookNoAuth = false;
        private bool bShowErrorStack = true;
        private bool bSharePointAccess = false;

        /// <summary>
        /// Logo URLs and tooltips are plain public fields that start as empty strings; only the
        /// logo location goes through a property.
        /// </summary>
        public string ProductLogoUrl = "";
        public string CustomLogoUrl = "";
        private CustomLogoLocation customLogoLocation = CustomLogoLocation.Top;
        public string ProductLogoToolTip = "";
        public string CustomLogoToolTip = "";
        public string SolutionCertPath = "";
        /// <summary>
        /// Created in the constructor and exposed through the get-only SharePointSites, so the
        /// instance cannot be replaced from outside, only changed.
        /// </summary>
        AlfaSharePointOptions sharePointSites;
        /// <summary>
        /// On by default; this class only carries the flag.
        /// </summary>
        public bool ValidateADIFParametersForSQLInjection = true;

        /// <summary>
        /// Idle intervals for the event, ADIF and email queue managers, each 3000 by default; the
        /// consumers are not in this class.
        /// </summary>
        public int EventQueueManagerSleepTime = 3000;
        public int ADIFQueueManagerSleepTime = 3000;
        public int EmailQueueManagerSleepTime = 3000;

        /// <summary>
        /// Both flags are off by default and are stored here only.
        /// </summary>
        public bool UseReadOnlyUserForReportExecution = false; //use read-only user for report execution - deep navigation and preview data
        public bool EnableChangesToOwnAuthorization = false; // use this option to enable changes to own user authorization

        string requestCredentialsUrl = "";
        #region Intervals

        /// <summary>
        /// Mail defaults: a timeout of 100000 and at most 30 messages per minute; the four account
        /// addresses start empty.
        /// </summary>
        int sendEMailTimeout = 100000;                  // send email messages timeout
        int sendEMailMaxPerMinute = 30;                 // max email per minute
        string systemMailAccount = "";                  // the email to use for sending system/internal messages
        string testMailAccount = "";                    // the email to send test messages
        string failoverMailAccount = "";                // failover account for when recipient's email account is missing
        string adminMailAccount = "";                   // aministration email account (ex.: attorney general email account)

        #endregion
        /// <summary>
        /// Wraps the public serverVars field; assigning null here would make the next WriteXml
        /// throw when it reaches the server variables.
        /// </summary>
        public AlfaServerVars ServerVars
        {
            get { return serverVars; }
            set { serverVars = value; }
        }

        public BusinessGraphicMode BusinessGraphicMode
        {
            get { return businessGraphicMode; }
            set { businessGraphicMode = value; }
        }

        public CustomLogoLocation CustomLogoLocation
        {
            get
            {
                return customLogoLocation;
            }
            set
            {
                customLogoLocation = value;
            }
        }
        /// <summary>
        /// Builds the nested settings objects so that AuthorizationDef, SharePointSites,
        /// MSGraphProxy, AzureApp and SMTPConfig are non-null from the start; extAccess is left
        /// null.
        /// </summary>
        public AlfaServerOptions()
        {
            authDef = new AlfaMSAliasWinAthorization();
            sharePointSites = new AlfaSharePointOptions();
            msGraphProxy = new AlfaHttpProxy();
            azureApp = new AzureAppConfig();
            _smtpConfig = new SMTPConfig();
        }
   
        public bool Audit
        {
            get
            {
                return bAudit;
            }
            set
            {
                bAudit = value;
            }
        }
        public bool Collaboration
        {
            get
            {
                return bCollaboration;
            }
            set
            {
                bCollaboration = value;
            }
        }

        
        /// <summary>
        /// Whether Teams's bots that call Alfa's REST API should be able to do so not using the bot password
        /// </summary>
        public bool TeamsWebhookNoAuth
        {
            get
            {
                return bTeamsWebhookNoAuth;
            }
            set
            {
                bTeamsWebhookNoAuth = value;
            }
        }
        public bool StackedWizards
        {
            get
            {
                return bStackedWizards;
            }
            set
            {
                bStackedWizards = value;
            }
        }
     

        /// <summary>
        /// Determines Anonymous user access
        /// </summary>
        public bool AllowAnonymousUser
        {
            get
            {
                return bAllowAnonymousUser;
            }
            set
            {
                bAllowAnonymousUser = value;
            }
        }

        /// <summary>
        /// Returns null unless a value has been assigned, because the constructor does not create
        /// one.
        /// </summary>
        public ExternalAccess ExternalAccess
        {
            get
            {
                return extAccess;
            }
            set
            {
                extAccess = value;
            }
        }

        public bool UserPOConfiguration
        {
            get
            {
                return bUserPOConfiguration;
            }
            set
            {
                bUserPOConfiguration = value;   
            }
        }

        /// <summary>
        /// determines if the server should control the client aliases.
        /// This is necessary when authentication is windows
        /// </summary>
        public bool ControlClientAliases
        {
            get
            {
                return bControlClientAliases;
            }
            set
            {
                bControlClientAliases = value;
            }
        }
        /// <summary>
        /// determines if the server should be broadcasting.
        /// </summary>
        public bool Broadcasting
        {
            get
            {
                return bBroadcasting;
            }
            set
            {
                bBroadcasting = value;
            }
        }
        
        /// <summary>
        /// determines whether to send express view's DataSet time profile or the server current time
        /// </summary>
        public bool UseRecipientsProfileForExpressViews
        {
          get
          {
            return bUseRecipientsProfileForExpressViews;
          }
          set
          {
            bUseRecipientsProfileForExpressViews = value;
          }
        }


        /// <summary>
        /// Define ligação ao AD
        /// </summary>
        public AlfaMSAliasWinAthorization AuthorizationDef
        {
            // Returns the instance built in the constructor unless the setter has replaced it; the
            // setter accepts null.
            get
            {
                return authDef;
            }
            set
            {
                authDef = value;
            }
        }

        /// <summary>
        /// ignore the user domain
        /// </summary>
        public bool IgnoreUserDomain
        {
            get
            {
                return bIgnoreUserDomain;
            }
            set
            {
               bIgnoreUserDomain = value;
            }
        }

        /// <summary>
        /// Proprieties to use as user tracking in the application
        /// </summary>
        public string UserTrackingName
        {
            get
            {
                return userTrackingName;
            }
            set
            {
                userTrackingName = value;
            }
        }

        /// <summary>
        /// Shares its field with the PWDInterval XML attribute, so a value set here is what
        /// WriteXml emits, provided it is above -1.
        /// </summary>
        public int PasswordInterval
        {
            get { return pwdInterval; }
            set { pwdInterval = value; }
        }
        public bool SaveRecentObjects
        {
            get
            {
                return bSaveRecentObjects;
            }
            set
            {
                bSaveRecentObjects = value;
            }
        }

        /// <summary>
        /// Persist user context in the server instance
        /// </summary>
        public bool PersistentUserContext
        {
            get
            {
                return bPersistUsrCntx;
            }
            set
            {
                bPersistUsrCntx = value;
            }
        }

        /// <summary>
        /// server for sending messages to the Help Desk from the browser
        /// </summary>
        public string HelpServer
        {
            get
            {
                return helpServer;
            }
            set
            {
                helpServer = value;
            }
        }

        public string SupportUrl { get; set; } = "";

        /// <summary>
        /// server for sending messages to/from the browser
        /// </summary>
        public string WebServer
        {
            get
            {
                return webServer;
            }
            set
            {
                webServer = value;
            }
        }

        /// <summary>
        /// Formerly known as Alfa web Services
        /// </summary>
        public string RestServer
        {
            get { return restServer; }
            set { restServer = value; }
        }

        /// <summary>
        /// timeout before considering email not sent
        /// </summary>
        public int SendEMailTimeout
        {
            get
            {
                return sendEMailTimeout;
            }
            set
            {
                sendEMailTimeout = value;
            }
        }

        /// <summary>
        /// maximum number of email messages per minute
        /// </summary>
        public int SendEMailMaxPerMinute
        {
            get
            {
                return sendEMailMaxPerMinute;
            }
            set
            {
                sendEMailMaxPerMinute = value;
            }
        }

        /// <summary>
        /// system account to send system mail
        /// </summary>
        public string SystemMailAccount
        {
            get
            {
                return systemMailAccount;
            }
            set
            {
                systemMailAccount = value;
            }
        }

        /// <summary>
        /// test account acount - send email test
        /// </summary>
        public string TestMailAccount
        {
            get
            {
                return testMailAccount;
            }
            set
            {
                testMailAccount = value;
            }
        }

        /// <summary>
        /// failover account - to use when recipient email is invalid
        /// </summary>
        public string FailoverMailAccount
        {
            get
            {
                return failoverMailAccount;
            }
            set
            {
                failoverMailAccount = value;
            }
        }

        /// <summary>
        /// administrative email account - ex.: Attorney general email account
        /// to use in sensible situations
        /// </summary>
        public string AdminMailAccount
        {
            get
            {
                return adminMailAccount;
            }
            set
            {
                adminMailAccount = value;
            }
        }
        /// <summary>
        /// The password properties from here to PWDMinSpecialCharacters read and write the same
        /// fields that ReadXmlUserPasswordSettings fills and WriteXml emits; the setters apply no
        /// range checks.
        /// </summary>
        public bool EnableForgotPass
        {
            get
            {
                return bEnableForgotPass;
            }
            set
            {
                bEnableForgotPass = value;
            }
        }
        public bool RandomPasswordPerBlock
        {
            get
            {
                return bRandomPasswordPerBlock;
            }
            set
            {
                bRandomPasswordPerBlock = value;
            }
        }
        public bool EnforcePasswordCriteria
        {
            get
            {
                return bEnforcePasswordCriteria;
            }
            set
            {
                bEnforcePasswordCriteria = value;
            }
        }
        /// <summary>
        /// A value of 0 or below makes WriteXml and WriteHtml leave this setting out entirely.
        /// </summary>
        public int MinimumPasswordLength
        {
            get
            {
                return minimumPasswordLength;
            }
            set
            {
                minimumPasswordLength = value;
            }
        }
        public int RecentPasswordsNumber
        {
            get
            {
                return recentPasswordsNumber;
            }
            set
            {
                recentPasswordsNumber = value;
            }
        }
        public int PWDMinLowerCaseLetters
        {
            get
            {
                return pwdMinLowerCaseLetters;
            }
            set
            {
                pwdMinLowerCaseLetters = value;
            }
        }
        public int PWDMinUpperCaseLetters
        {
            get
            {
                return pwdMinUpperCaseLetters;
            }
            set
            {
                pwdMinUpperCaseLetters = value;
            }
        }
        public int PWDMinDigits
        {
            get
            {
                return pwdMinDigits;
            }
            set
            {
                pwdMinDigits = value;
            }
        }
        public int PWDMinSpecialCharacters
        {
            get
            {
                return pwdMinSpecialCharacters;
            }
            set
            {
                pwdMinSpecialCharacters = value;
            }
        }


        /// <summary>
        /// determines direct or page-related web message sending
        /// </summary>
        public bool SendWebMessageDirect
        {
            get
            {
                return bSendWebMsgDirect;
            }
            set
            {
                bSendWebMsgDirect = value;
            }
        }

        /// <summary>
        /// If GDI runtime fonts are accepted. See FlexCelCalcEngine:GetRuntimeFontRemoveUnusedTables for parameter use. 
        /// </summary>
        public bool AllowRuntimeFonts
        {
            get
            {
                return bAllowRuntimeFonts;
            }
            set
            {
                bAllowRuntimeFonts = value;
            }
        }


        /// <summary>
        /// size of in bytes before blocking read of dynamic data
        /// </summary>
        public double TransferBufferSize
        {
            get
            {
                return transferBufferSize;
            }
            set
            {
                transferBufferSize = value;
            }
        }


        /// <summary>
        /// show error stack
        /// </summary>
        public bool ShowErrorStatck
        {
            get
            {
                return bShowErrorStack;
            }
            set
            {
                bShowErrorStack = value;
            }
        }


        /// <summary>
        /// controls server to allow client to not sea login page when re-logins
        /// </summary>
        public bool AllowRelogin
        {
            get
            {
                return bAllowRelogin;
            }
            set
            {
                bAllowRelogin = value;
            }
        }

        /// <summary>
        /// Standard GUI
        /// </summary>
        public AlfaGuiMode GuiMode
        {
            get
            {
                return guiMode;
            }
            set
            {
                guiMode = value;
            }
        }

        /// <summary>
        /// determines the server doc file storage - attachment files
        /// </summary>
        public DocStorageType DocStorageType
        {
            get
            {
                return docStorageType;
            }
            set
            {
                docStorageType = value;
            }
        }

        /// <summary>
        /// determines the server doc folder
        /// </summary>
        public string DocStoragePath
        {
            get
            {
                return docStoragePath;
            }
            set
            {
                docStoragePath = value;
            }
        }

        /// <summary>
        /// determines whether the server allows editing object colors
        /// </summary>
        public bool AllowEditObjectColors
        {
            get
            {
                return bAllowEditObjectColors;
            }
            set
            {
                bAllowEditObjectColors = value;
            }
        }

        /// <summary>
        /// has SharePoint sites
        /// </summary>
        public bool HasSharePointAccess
        {
            get
            {
                return bSharePointAccess;
            }
            set
            {
                bSharePointAccess = value;
            }
        }
        /// <summary>
        /// Get-only: callers change the sites object returned here but cannot swap in another one.
        /// </summary>
        public AlfaSharePointOptions SharePointSites
        {
            get
            {
                return sharePointSites;
            }
        }

        /// <summary>
        /// URL for the credentials request form
        /// </summary>
        public string RequestCredentialsUrl
        {
            get
            {
                return requestCredentialsUrl;
            }
            set
            {
                requestCredentialsUrl = value;
            }
        }

        /// <summary>
        /// Leitura das Propriedades Principais de Utilizadores do Servidor XML 
        /// </summary>
        /// <param name="reader">XML reader</param>
        public void ReadXmlUserPasswordSettings(XmlReader reader)
        {
                // With no attributes the reader is never moved, so returning here leaves it on the
                // element without needing MoveToElement.
                if (!reader.HasAttributes)
                {
                    return;
                }

                // Walks the attributes by index; each MoveToAttribute puts the reader on that
                // attribute, so reader.Name and reader.Value below refer to it.
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);

                    // Names must match exactly and are case-sensitive; any attribute not listed
                    // here is skipped without a message.
                    switch (reader.Name)
                    {
                    // Each case parses on its own: a bad value throws inside XmlConvert, the
                    // exception is logged at debug level, the field keeps its earlier value, and
                    // the loop goes on to the next attribute.
                    case "PWDInterval":
                        try
                        {
                            pwdInterval = XmlConvert.ToInt32(reader.Value);
                        }    // Dias de validade da PWD, -1 Infinitos, 0 Forçado expirar à entrada
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                        }
                        break;
                    // XmlConvert.ToBoolean accepts only true, false, 1 or 0 (surrounding
                    // whitespace allowed); so "True" or "yes" throws and is logged, and the flag
                    // keeps its earlier value.
                    case "EnforcePasswordCriteria":
                        try
                        {
                            bEnforcePasswordCriteria = XmlConvert.ToBoolean(reader.Value);
                        }    //Força critério para a Password 
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                        }
                        break;
                    // This name has to match the attribute WriteXml writes for the same flag,
                    // spelling included, or the value will not survive a round trip.
                    case "RandonPasswordPerBlock":
                        try
                        {
                            bRandomPasswordPerBlock = XmlConvert.ToBoolean(reader.Value);
                        }    //Permitir que o Admin reutilize a senha aleatória
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                        }
                        break;
                    case "EnableForgotPass":
                        try
                        {
                            bEnableForgotPass = XmlConvert.ToBoolean(reader.Value);
                        }    //Permitir que o Admin recupere a senha, 
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                        }
                        break;
                    // XmlConvert.ToInt32 throws on text that is not a number and on values outside
                    // the Int32 range; in both cases minimumPasswordLength stays as it was.
                    case "MinimumPasswordLength":
                        try
                        {
                            minimumPasswordLength = XmlConvert.ToInt32(reader.Value);
                        }    //Comprimento minímo da senha
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                        }
                        break;
                    case "RecentPasswordsNumber":
                        try
                        {
                            recentPasswordsNumber = XmlConvert.ToInt32(reader.Value);
                        }    //Número de tentativas anteriores de senhas salvas
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                        }
                        break;
                    case "PWDMinLowerCaseLetters":
                        try
                        {
                            pwdMinLowerCaseLetters = XmlConvert.ToInt32(reader.Value);
                        }    //comprimento minímo Minúsculas
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                        }
                        break;
                    case "PWDMinUpperCaseLetters":
                        try
                        {
                            pwdMinUpperCaseLetters = XmlConvert.ToInt32(reader.Value);
                        }    //comprimento minímo Maiúsculas
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                        }
                        break;
                    case "PWDMinDigits":
                        try
                        {
                            pwdMinDigits = XmlConvert.ToInt32(reader.Value);
                        }    //comprimento minímo Dígitos
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                        }
                        break;

                    // Last recognized attribute; an attribute that appears twice is parsed twice,
                    // and the later value wins.
                    case "PWDMinSpecialCharacters":
                        try
                        {
                            pwdMinSpecialCharacters = XmlConvert.ToInt32(reader.Value);
                        }    //comprimento minímo Caracteres Especiais
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                        }
                        break;
                    }
                }

                // Puts the reader back on the element that owns the attributes, so the caller can
                // go on to its content or its siblings.
                reader.MoveToElement();
        }

        /// <summary>
        /// Escrita das Propriedades Principais das Opções do Servidor para XML
        /// </summary>
        /// <param name="xmlWriter">writer xml</param>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {

                // The three boolean attributes are always written; the numeric ones only when
                // above 0; PWDInterval only when above -1. For example, a minimum length of 0 is
                // omitted and reads back as the default 0.
                xmlWriter.WriteStartElement("UserPasswordSettings");
                xmlWriter.WriteAttributeString("EnforcePasswordCriteria", XmlConvert.ToString(bEnforcePasswordCriteria));
                xmlWriter.WriteAttributeString("RandonPasswordPerBlock", XmlConvert.ToString(bRandomPasswordPerBlock));
                xmlWriter.WriteAttributeString("EnableForgotPass", XmlConvert.ToString(bEnableForgotPass));
                if (minimumPasswordLength > 0)
                    xmlWriter.WriteAttributeString("MinimumPasswordLength", XmlConvert.ToString(minimumPasswordLength));
                if (recentPasswordsNumber > 0)
                    xmlWriter.WriteAttributeString("RecentPasswordsNumber", XmlConvert.ToString(recentPasswordsNumber));
                if (pwdMinLowerCaseLetters > 0)
                    xmlWriter.WriteAttributeString("PWDMinLowerCaseLetters", XmlConvert.ToString(pwdMinLowerCaseLetters));
                if (pwdMinUpperCaseLetters > 0)
                    xmlWriter.WriteAttributeString("PWDMinUpperCaseLetters", XmlConvert.ToString(pwdMinUpperCaseLetters));
                if (pwdMinDigits > 0)
                    xmlWriter.WriteAttributeString("PWDMinDigits", XmlConvert.ToString(pwdMinDigits));
                if (pwdMinSpecialCharacters > 0)
                    xmlWriter.WriteAttributeString("PWDMinSpecialCharacters", XmlConvert.ToString(pwdMinSpecialCharacters));
                // An interval of 0 passes this test and is written, while the -1 default is left
                // out.
                if (pwdInterval > -1)
                    xmlWriter.WriteAttributeString("PWDInterval", XmlConvert.ToString(pwdInterval));
                xmlWriter.WriteEndElement();

                // Writes the server variables, AzureSettings and SMTPSettings after
                // UserPasswordSettings has been closed, so they come out as its siblings, in that
                // order.
                serverVars.WriteXml(xmlWriter);
                WriteAzureSettingsXml(xmlWriter);
                WriteSMTPSettingsXml(xmlWriter);
        }
 
        /// <summary>
        /// Always writes an AzureSettings element, but it holds content only when EmailMode is
        /// MSGraphAPI; otherwise the element is empty.
        /// </summary>
        public void WriteAzureSettingsXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("AzureSettings");
            if (EmailMode == EmailModes.EmailModesEnum.MSGraphAPI)
            {
                // Passes true to both writers; the Graph proxy goes through a static helper on
                // AlfaMSGraphHttpProxy rather than a method of the proxy itself.
                AzureApp.WriteXml(xmlWriter, true);
                AlfaMSGraphHttpProxy.WriteXml(xmlWriter, MSGraphProxy, true);
            }
            xmlWriter.WriteEndElement();
        }


        /// <summary>
        /// Always writes an SMTPSettings element, filled only in SMTP mode; since EmailMode holds a
        /// single value, at most one of the Azure and SMTP elements has content.
        /// </summary>
        public void WriteSMTPSettingsXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("SMTPSettings");
            if (EmailMode == EmailModes.EmailModesEnum.SMTP)
            {
                SMTPConfig.WriteXml(xmlWriter, true);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// escreve o servidor em html
        /// </summary>
        /// <param name="htmlWriter"></param>
        public void WriteHtml(StreamWriter htmlWriter)
        {                  
            // Writes a translated caption, then one row per password setting, using the same tests
            // as WriteXml so the two outputs list the same settings.
            AlfaHtmlUtility.WriteHtmlTableCaptionRow(htmlWriter, Tr.Translate("User Password Settings"));

            // Booleans are shown with bool.ToString, which gives "True" or "False", unlike the
            // lowercase "true" or "false" that XmlConvert writes in WriteXml.
            AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Enforce Password Criteria"), bEnforcePasswordCriteria.ToString());
            AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Permit reuse of random default password"), bRandomPasswordPerBlock.ToString());
            AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Enable Forgot Password"), bEnableForgotPass.ToString());
            if (minimumPasswordLength > 0)
                AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Minimum Password Length"), minimumPasswordLength.ToString());
            if (recentPasswordsNumber > 0)
                AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Recent Passwords Number"), recentPasswordsNumber.ToString());
            if (pwdMinLowerCaseLetters > 0)
                AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Password Minimum Lowercase Letters"), pwdMinLowerCaseLetters.ToString());
            if (pwdMinUpperCaseLetters > 0)
                AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Password Minimum Uppercase Letters"), pwdMinUpperCaseLetters.ToString());
            if (pwdMinDigits > 0)
                AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Password Minimum Digits"), pwdMinDigits.ToString());
            if (pwdMinSpecialCharacters > 0)
                AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Password Minimum Special Characters"), pwdMinSpecialCharacters.ToString());
            // As in WriteXml, the interval is shown when it is 0 or more and hidden when it is -1.
            if (pwdInterval > -1)
                AlfaHtmlUtility.WriteHtmlTableRow(htmlWriter, Tr.Translate("Password Interval"), pwdInterval.ToString());


            // Writes a closing cell tag and a closing row tag straight to the stream, not through
            // AlfaHtmlUtility.
            htmlWriter.Write("</td>");
            htmlWriter.Write("</tr>");
        }
    }

    /// <summary>
    /// Settings for one application server, named by its alias, with flags for full text search,
    /// running ADIF and updating WFT.
    /// </summary>
    [Serializable]
    public class AlfaApplicationServerConfig : IAlfaXmlSerializable
    {
        /// <summary>
        /// Defaults: an empty alias, FullTextSearch and RunAdif off, UpdateWFT on.
        /// </summary>
        public string ServerAlias { get; set; } = "";
        public bool FullTextSearch { get; set; } = false;
        public bool RunAdif { get; set; } = false;
        public bool UpdateWFT { get; set; } = true;
        /// <summary>
        /// Element tag for this type; XmlElementTag returns this constant.
        /// </summary>
        public const string XMLTAG = "ApplicationServer";
        public string XmlElementTag => XMLTAG;
        /// <summary>
        /// Communication types for an application server, with None as 0.
        /// </summary>
        public enum AppServerCommTypes
        {
            None = 0,
            Server = 1,
            Database = 2
        }
        public AlfaApplicationServerConfig()
        {

        }

        /// <summary>
        /// True only when ServerAlias is non-null and has at least one character that is not
        /// whitespace; for example, "  " gives false and "APP1" gives true.
        /// </summary>
        public bool IsSpecified()
        {
            return !string.IsNullOrWhiteSpace(ServerAlias);
        }

        public void ReadXml(XmlReader xmlReader)
        {
           
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
           
        }
    }


}
