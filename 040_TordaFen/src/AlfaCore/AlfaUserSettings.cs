/*
 * Holds one user's personal settings and moves them between four forms: a row of class
 * ALFA_USER_SETTINGS read through a model source, the same row written back inside an in-memory
 * transaction, a positional AlfaBuffer stream, and a single XML element named by XMLTAG. Defaults
 * come from an XML object definition kept by the model source's view manager. That definition is
 * parsed once into a process-wide instance guarded by LockObject, and ReadFromDatabase copies part
 * of it when the user has no row. The database methods do nothing until the object carries a
 * non-empty user reference, and the row reference it holds decides whether a save updates or
 * creates a row.
 */
using System;
using System.Data;

namespace AlfaCore
{
    // <summary>
    // Contains the user-specific settings in table ALFA_USER_SETTINGS.
    //
    // To save the personal settings into the database, 
    // the modelsource has to be in writing mode.
    // </summary>
    public class AlfaUserSettings
    {
        /// <summary>
        /// Element name that WriteXml emits and that ReadDefaultSettings looks for while scanning.
        /// It is also the key passed to GetXmlObjectDef to find the default settings definition.
        /// </summary>
        public const string XMLTAG = "UserPersonalSettings";
        /// <summary>
        /// Reference of the ALFA_USER_SETTINGS row, not of the user. It stays empty until
        /// ReadFromDatabase finds a row or SaveIntoDatabase creates one. When it is not empty,
        /// SaveIntoDatabase updates the row it points to.
        /// </summary>
        private QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;
        /// <summary>
        /// Owner of these settings and the value matched against the USER column. While it is
        /// empty, ReadFromDatabase returns false and SaveIntoDatabase writes nothing.
        /// </summary>
        private QuanoLix.AlfaReference userRef = QuanoLix.AlfaReference.Empty;
        /// <summary>
        /// Null until ReadFromDatabase parses a PERSONAL_PROFILE text or a caller sets it. While it
        /// is null, SaveIntoDatabase leaves that column as it is.
        /// </summary>
        private AlfaUserProfile personalProfile = null;
        private string defaultProfile = "";
        private string defaultTheme = "";
        /// <summary>
        /// Starts at AlfaMultiCultureManager.Invariant, and ReadFromDatabase resets it to that
        /// value before reading DEFAULT_CULTURE.
        /// </summary>
        private int defaultCulture = AlfaMultiCultureManager.Invariant;
        /// <summary>
        /// Details stays the layout until a database, XML or buffer value replaces it. An undefined
        /// BOOKMARK_DESKTOP_VIEW_TYPE column keeps whatever is already here.
        /// </summary>
        private BookmarkDesktopViewType bmDesktopViewType = BookmarkDesktopViewType.Details;
        private bool bShowActionButton = false;
        private bool bCollapseNavigationPanel = false;
        /// <summary>
        /// Retired objects are shown by default, and ReadFromDatabase keeps this value when
        /// SHOW_RETIRED_OBJECTS is undefined.
        /// </summary>
        private bool bShowRetiredObjects = true;
        private bool bShowEmptyProfileValues = false;
        private bool bShowDialogWhenPrintingDatasets = true;
        /// <summary>
        /// Process-wide cache filled on the first GetDefaultUserSettings call. Every access to it
        /// in this class happens while LockObject is held.
        /// </summary>
        private static AlfaUserSettings defaultSettings = null;

        /// <summary>
        /// Serializes the lazy creation of defaultSettings, so two threads calling
        /// GetDefaultUserSettings at the same time build and parse the definition only once.
        /// </summary>
        internal static readonly object LockObject = new object();

        /// <summary>
        /// These four enum fields have no initializer. Each starts at the zero value of its enum
        /// until it is read from the database, XML, a buffer or another instance.
        /// </summary>
        private ValidateObjectsByAccess validateObjectsByAccess;
        private QuanoLix.ObjectViewMode objectViewMode;
        private WFGuiVersion wfGui;
        private CollaborationMode collaboration;
        private bool bValidateIFlowDates = false;
        private bool bEnableSplashScreen = false;
        private bool bEnableAutoHelp = false;
        private bool bEnableCheckFeedbackSameObject = false;
        private bool bEnableHelpBot = false;
        private bool bEnableFeedbackBot = false;

        private bool bShowPreview = true;
        /// <summary>
        /// HighCharts is kept when the database holds no BUSINESS_GRAPHIC_MODE value or when the
        /// XML names SilverLight.
        /// </summary>
        private QuanoLix.BusinessGraphicMode businessGraphicMode = QuanoLix.BusinessGraphicMode.HighCharts;
        private IncludeFilterSummary includeFilterSummary = IncludeFilterSummary.No;
        /// <summary>
        /// An auto-property rather than a backing field. It is read from ANIMATED_VISUALIZATIONS
        /// and from XML, and it is copied by Set.
        /// </summary>
        public bool AnimatedVisualizations { get; set; } = true;
        /// <summary>
        /// -1 is the value ReadFromDatabase stores when MAX_DS_CELL_TXT_LENGTH is missing or not
        /// positive, so a stored 0 also becomes -1.
        /// </summary>
        private int maxTextLenDsCells = -1;
        /// <summary>
        /// Fallback for the countdown in seconds. ReadFromDatabase uses it whenever COUNTDOWN is
        /// missing, undefined or not above zero.
        /// </summary>
        public const int DefaultSessionExpCountdown = 60;
        private int sessExpCoundown = DefaultSessionExpCountdown;
        /// <summary>
        /// Polling starts enabled, unlike the bot and help flags above, which start disabled.
        /// </summary>
        private bool bUseWebUIPolling = true;

        /// <summary>
        /// WidescreenX4 is kept when PPT_EXPORT_FORMAT is undefined or when its conversion throws.
        /// </summary>
        private PowerPointExportFormat pptExportFormat = PowerPointExportFormat.WidescreenX4;
        private bool bCaptureTranslatableContentInCurrentUILanguage = false;

        //services scheduling parameters
        private const string _sMaxRecentObjects_ColNam = "MAX_RECENTVISITEDOBJECTS";
        /// <summary>
        /// The three history limits hold -1 when ReadFromDatabase finds no defined column value.
        /// Unlike the countdown, a stored 0 or negative number is kept as stored.
        /// </summary>
        private int anMaxRecentObjects = -1;

        private const string _sMaxRecentReports_ColNam = "MAX_RECENTVISITEDREPORTS";
        private int anMaxRecentReports = -1;
        /// <summary>
        /// Each column-name constant is also used as an XML attribute name by WriteXml and as an
        /// extra case label in ReadXml.
        /// </summary>
        private const string _sMaxBackDateDays_ColNam = "MAX_BACKDATEDAYSVISITTOREPORTS";
        private int anMaxBackDatedVisitReports = -1;

        //Workflow explorer settings
        private bool _WFS_Explorer_GroupByWFTCaption = false;
        private bool _WFS_MoveToNextOpenActivity = false;
        /// <summary>
        /// ByRemainDays is also the value ReadFromDatabase and ReadXml fall back to when the stored
        /// sort mode is absent or cannot be converted.
        /// </summary>
        private WFS_Explorer_SortModes _WFS_Explorer_SortMode = WFS_Explorer_SortModes.ByRemainDays;

        // <summary>
        // Initializes a new instance of the <c>AlfaUserSettings</c> object.
        // Use only when reading the user settings from the database via a model 
        // source, because a user reference is needed.
        // Use <c>AlfaSystemManager.GetUserSettings()</c> in all other cases.
        // </summary>
        internal AlfaUserSettings()
        {
        }

        // <summary>
        // Initializes a new instance of the <c>AlfaUserSettings</c> object with the 
        // specified settings.
        // </summary>
        // <param name="aSettings">The settings to clone from.</param>
        public AlfaUserSettings(AlfaUserSettings aSettings)
        {
            // Copies through Set, so the rules of Set apply here too, including the separate
            // profile object.
            Set(aSettings);
        }

        // <summary>
        // Simple copy.
        // </summary>
        // <param name="aSettings">The settings to clone from.</param>
        public void Set(AlfaUserSettings aSettings)
        {
            // Assigns each field below from aSettings, which must not be null because its fields
            // are read without a check. Both references are copied as well, so saving a copy
            // updates the source's row instead of creating a new one.
            reference = aSettings.reference;
            userRef = aSettings.userRef;
            bShowActionButton = aSettings.bShowActionButton;
            bCollapseNavigationPanel = aSettings.bCollapseNavigationPanel;
            defaultProfile = aSettings.defaultProfile;
            defaultTheme = aSettings.defaultTheme;
            defaultCulture = aSettings.defaultCulture;
            bmDesktopViewType = aSettings.bmDesktopViewType;
            bShowRetiredObjects = aSettings.bShowRetiredObjects;
            bShowEmptyProfileValues = aSettings.bShowEmptyProfileValues;
            bShowDialogWhenPrintingDatasets = aSettings.bShowDialogWhenPrintingDatasets;
            maxTextLenDsCells = aSettings.maxTextLenDsCells;
            sessExpCoundown = aSettings.sessExpCoundown;
            validateObjectsByAccess = aSettings.ValidateObjectsByAccess;
            bShowPreview = aSettings.bShowPreview;
            objectViewMode = aSettings.objectViewMode;
            businessGraphicMode = aSettings.businessGraphicMode;
            includeFilterSummary = aSettings.includeFilterSummary;
            wfGui = aSettings.wfGui;
            collaboration = aSettings.collaboration;
            // When the source has no profile, this object's current profile is left as it was
            // rather than cleared. Otherwise this object gets its own AlfaUserProfile built from
            // the source's profile, not the same instance.
            if (aSettings.personalProfile != null)
            {
                personalProfile = new AlfaUserProfile(aSettings.personalProfile);
            }
            bValidateIFlowDates = aSettings.bValidateIFlowDates;
            bEnableSplashScreen = aSettings.bEnableSplashScreen;
            bEnableAutoHelp = aSettings.bEnableAutoHelp;
            bEnableCheckFeedbackSameObject = aSettings.bEnableCheckFeedbackSameObject;
            bEnableHelpBot = aSettings.bEnableHelpBot;
            bEnableFeedbackBot = aSettings.bEnableFeedbackBot;
            bUseWebUIPolling = aSettings.bUseWebUIPolling;
            pptExportFormat = aSettings.pptExportFormat;
            bCaptureTranslatableContentInCurrentUILanguage = aSettings.bCaptureTranslatableContentInCurrentUILanguage;

            anMaxRecentObjects = aSettings.anMaxRecentObjects;
            anMaxRecentReports = aSettings.anMaxRecentReports;
            anMaxBackDatedVisitReports = aSettings.anMaxBackDatedVisitReports;
            AnimatedVisualizations = aSettings.AnimatedVisualizations;

            // The workflow explorer values go through the public properties, whose accessors only
            // read and write the backing fields.
            WFS_Explorer_SortMode = aSettings.WFS_Explorer_SortMode;
            WFS_Explorer_GroupByWFTCaption = aSettings.WFS_Explorer_GroupByWFTCaption;
            WFS_MoveToNextOpenActivity = aSettings.WFS_MoveToNextOpenActivity;

        }

        // <summary>
        // Gets a settings object containing the default settings.
        // </summary>
        // <returns>A settings object containing the default settings.</returns>
        public static AlfaUserSettings GetDefaultUserSettings(AlfaModelSource aMS)
        {
            // The null check and the creation both run inside the lock, so only one thread builds
            // the instance. Only the first call's model source is used, and later calls return the
            // cached object whatever aMS they pass. If the definition is missing or fails to
            // parse, the object keeps its field defaults and is cached anyway.
            lock (LockObject)
            {
                if (AlfaUserSettings.defaultSettings == null)
                {
                    AlfaUserSettings.defaultSettings = new AlfaUserSettings();
                    AlfaUserSettings.defaultSettings.ReadDefaultSettings(aMS);
                }
                // Every caller receives the same shared instance, so changing it changes the
                // defaults for the whole process. Use the copy constructor to get an independent
                // object.
                return AlfaUserSettings.defaultSettings;
            }
        }

        // <summary>
        // Initializes a new instance of the <c>AlfaUserSettings</c> object with the
        // specified user reference.
        // </summary>
        // <param name="aUserRef">The reference to the user.</param>
        public AlfaUserSettings(QuanoLix.AlfaReference aUserRef)
        {
            // Only the user reference is set and reference stays empty. A later SaveIntoDatabase
            // therefore creates a new row, unless ReadFromDatabase finds an existing one first.
            userRef = aUserRef;
        }

        /*Setter, getter*/

        public bool WFS_Explorer_GroupByWFTCaption
        {
            get { return _WFS_Explorer_GroupByWFTCaption; }
            set { _WFS_Explorer_GroupByWFTCaption = value; }
        }

        public bool WFS_MoveToNextOpenActivity
        {
            get { return _WFS_MoveToNextOpenActivity; }
            set { _WFS_MoveToNextOpenActivity = value; }
        }

        public WFS_Explorer_SortModes WFS_Explorer_SortMode
        {
            get { return _WFS_Explorer_SortMode; }
            set { _WFS_Explorer_SortMode = value; }
        }

        // <summary>
        // Gets/sets the personal profile of the user.
        // </summary>
        public AlfaUserProfile PersonalProfile
        {
            // Returns the held object itself, so changes made to it show up here and are stored as
            // menu XML by the next SaveIntoDatabase.
            get { return this.personalProfile; }
            set { this.personalProfile = value; }
        }

        // <summary>
        // Gets/sets the reference to the object that has the user settings.
        // Note that this is a reference to the settings, not to the user.
        // </summary>
        public QuanoLix.AlfaReference Reference
        {
            // Setting a non-empty reference makes SaveIntoDatabase update that instance. Setting
            // it to empty makes the next save create a new row.
            get { return this.reference; }
            set { this.reference = value; }
        }

        // <summary>
        // Gets/sets the reference to the user that owns these personal settings.
        // </summary>
        public QuanoLix.AlfaReference UserRef
        {
            // Must be non-empty for ReadFromDatabase and SaveIntoDatabase to do anything. Its
            // string form is matched against the USER column.
            get { return this.userRef; }
            set { this.userRef = value; }
        }

        // <summary>
        // Gets/sets whether the personal settings show the action button.
        // </summary>
        public bool ShowActionButton
        {
            // Filled from SHOW_ACTION_BUTTON or the ShowActionButton attribute. It is not copied
            // from the defaults when the user has no row.
            get { return this.bShowActionButton; }
            set { this.bShowActionButton = value; }
        }

        // <summary>
        // Gets/sets whether the navigation panel should be initially collapsed or expanded.
        // </summary>
        public bool CollapseNavigationPanel
        {
            // Not taken from the defaults in ReadFromDatabase's no-row branch, so a fresh object
            // keeps false there.
            get { return this.bCollapseNavigationPanel; }
            set { this.bCollapseNavigationPanel = value; }
        }

        // <summary>
        // Gets/sets the end-user value of the default profile.
        // </summary>
        public string DefaultProfile
        {
            // Not taken from the defaults when the user has no row. An existing row without
            // DEFAULT_PROFILE gives an empty string.
            get { return this.defaultProfile; }
            set { this.defaultProfile = value; }
        }

        // <summary>
        // Gets/sets the end-user value of the default theme.
        // </summary>
        public string DefaultTheme
        {
            // Cleared to an empty string before DEFAULT_THEME is read. It is the last value in the
            // buffer format.
            get { return this.defaultTheme; }
            set { this.defaultTheme = value; }
        }

        // <summary>
        // Gets/sets the language in which Alfa should work for this user.
        // </summary>
        public int DefaultCulture
        {
            // An integer value. ReadFromDatabase falls back to AlfaMultiCultureManager.Invariant
            // when DEFAULT_CULTURE is undefined.
            get { return this.defaultCulture; }
            set { this.defaultCulture = value; }
        }

        // <summary>
        // Gets/sets the desktop layout used to show the objects from the customizable 
        // access ways of Alfa.
        // </summary>
        public BookmarkDesktopViewType BookmarkDesktopViewType
        {
            get { return this.bmDesktopViewType; }
            set { this.bmDesktopViewType = value; }
        }

        // <summary>
        // Gets/sets the initial object  view mode.
        // </summary>
        public QuanoLix.ObjectViewMode ObjectViewMode
        {
            // ReadFromDatabase sets Normal when OBJECTVIEW_MODE is undefined. In XML, the text
            // Normal is matched exactly before a case-insensitive parse is tried.
            get { return this.objectViewMode; }
            set { this.objectViewMode = value; }
        }

        // <summary>
        // Gets/sets the mode for the business graphics.
        // </summary>
        public QuanoLix.BusinessGraphicMode BusinessGraphicMode
        {
            get { return this.businessGraphicMode; }
            // Stored as the enum's integer in the database and the buffer, and as its member name
            // in XML.
            set { this.businessGraphicMode = value; }
        }

        // <summary>
        // Gets/sets the mode for the workflow GUI.
        // </summary>
        public WFGuiVersion WFGuiVersion
        {
            // Holds the enum's zero value until loaded, because the field has no initializer. It
            // is not filled from the defaults when the user has no row.
            get { return this.wfGui; }
            set { this.wfGui = value; }
        }

        // <summary>
        // Gets/sets the mode for the collaboration GUI.
        // </summary>
        public CollaborationMode Collaboration
        {
            // Unlike the workflow GUI mode, this one is taken from the defaults when the user has
            // no row.
            get { return this.collaboration; }
            set { this.collaboration = value; }
        }

        // <summary>
        // Gets/sets whether it is taken in account the end element dates 
        // to show or to not the retired objects.
        // </summary>
        public bool ShowRetiredObjects
        {
            get { return this.bShowRetiredObjects; }
            set { this.bShowRetiredObjects = value; }
        }

        // <summary>
        // Gets/sets whether objects show by the system can be validated using the 
        // access of other objects and the lifespan (if the optiom has been selected at global level).
        // </summary>
        public ValidateObjectsByAccess ValidateObjectsByAccess
        {
            // Holds the enum's zero value until loaded, and it is not copied from the defaults
            // when the user has no row.
            get { return this.validateObjectsByAccess; }
            set { this.validateObjectsByAccess = value; }
        }

        // <summary>
        // Gets/sets whether the object preview is shown inside the current tab page.
        // </summary>
        public bool ShowPreview
        {
            // Starts true. The XML attribute for it is named ShowObjectPreview, not ShowPreview.
            get { return this.bShowPreview; }
            set { this.bShowPreview = value; }
        }

        // <summary>
        // Gets/sets whether profile objects with empty values are shown in the 
        // user interface, or not.
        // </summary>
        public bool ShowEmptyProfileValues
        {
            get { return this.bShowEmptyProfileValues; }
            set { this.bShowEmptyProfileValues = value; }
        }

        // <summary>
        // Gets/sets whether it is shown the Dialog inviting  the user 
        // to  show  the dataset header/truncated cells.
        // </summary>
        public bool ShowDialogWhenPrintingDatasets
        {
            // Stored in the column SHOW_DIALOG_WHEN_PRINT_DATASET, whose name is shorter than the
            // property name.
            get { return this.bShowDialogWhenPrintingDatasets; }
            set { this.bShowDialogWhenPrintingDatasets = value; }
        }

        // <summary>
        // Gets/sets whether the Filter Summary are shown/hidden in Density View and/or Long Text in Dataset.
        // </summary>
        public IncludeFilterSummary IncludeFilterSummary
        {
            get { return this.includeFilterSummary; }
            set { this.includeFilterSummary = value; }
        }

        // <summary>
        // Gets/sets the maximum length of the text that the user can view in a dataset cell.
        // </summary>
        public int MaxTextLenDsCells
        {
            // Becomes -1 after ReadFromDatabase whenever no positive length is stored. The XML
            // form writes this value under two attribute names.
            get { return this.maxTextLenDsCells; }
            set { this.maxTextLenDsCells = value; }
        }

        // <summary>
        // Gets/sets the session expiration countdown in secs.
        // </summary>
        public int SessExpCoundown
        {
            // Seconds. ReadFromDatabase replaces a missing or non-positive COUNTDOWN with
            // DefaultSessionExpCountdown: 0 becomes 60 and 90 stays 90.
            get { return this.sessExpCoundown; }
            set { this.sessExpCoundown = value; }
        }

        // <summary>
        // Gets/sets whether the workflow date validation is active.
        // </summary>
        public bool ValidateIFlowDates
        {
            get { return this.bValidateIFlowDates; }
            set { this.bValidateIFlowDates = value; }
        }

        // <summary>
        // Gets/sets whether the splash screen is shown or not.
        // </summary>
        public bool EnableSplashScreen
        {
            get { return this.bEnableSplashScreen; }
            set { this.bEnableSplashScreen = value; }
        }

        // <summary>
        // Gets/sets whether automated help is enabled or not.
        // </summary>
        public bool EnableAutoHelp
        {
            get { return this.bEnableAutoHelp; }
            set { this.bEnableAutoHelp = value; }
        }

        // <summary>
        // Gets/sets whether feedback bot for the same object is enabled or not.
        // </summary>
        public bool EnableCheckFeedbackSameObject
        {
            get { return this.bEnableCheckFeedbackSameObject; }
            set { this.bEnableCheckFeedbackSameObject = value; }
        }

        // <summary>
        // Gets/sets whether help bot is enabled or not.
        // </summary>
        public bool EnableHelpBot
        {
            get { return this.bEnableHelpBot; }
            set { this.bEnableHelpBot = value; }
        }

        // <summary>
        // Gets/sets whether feedback bot is enabled or not.
        // </summary>
        public bool EnableFeedbackBot
        {
            get { return this.bEnableFeedbackBot; }
            set { this.bEnableFeedbackBot = value; }
        }

        // <summary>
        // Gets/sets  whether the webui polling is active.
        // </summary>
        public bool UseWebUIPolling
        {
            // Starts true and is saved, buffered and written to XML like the other flags.
            get { return this.bUseWebUIPolling; }
            set { this.bUseWebUIPolling = value; }
        }

        // <summary>
        // Gets/sets whether to capture translatable content in current UI language or actual content language
        // </summary>
        public bool CaptureTranslatableContentInCurrentUILanguage
        {
            get { return this.bCaptureTranslatableContentInCurrentUILanguage; }
            set { this.bCaptureTranslatableContentInCurrentUILanguage = value; }
        }

        // <summary>
        // Gets/sets the PowerPoint Export Format
        // </summary>
        public PowerPointExportFormat PowerPointExportFormat
        {
            get { return this.pptExportFormat; }
            set { this.pptExportFormat = value; }
        }

        // <summary>
        // Gets/sets  scheduling parameter for recent ojects history.
        // </summary>
        public int MaxRecentObjects
        {
            // Holds -1 when it is loaded from a row without a defined value. It travels as an int
            // in the database, the buffer and XML.
            get { return this.anMaxRecentObjects; }
            set { this.anMaxRecentObjects = value; }
        }

        // <summary>
        // Gets/sets  scheduling parameter for recent Reports history.
        // </summary>
        public int MaxRecentReports
        {
            get { return this.anMaxRecentReports; }
            set { this.anMaxRecentReports = value; }
        }

        // <summary>
        // Gets/sets  scheduling parameter for recent number of days passes since the last history visit  (consider exclusively paramer above).
        // </summary>
        public int MaxBackDatedVisitReports
        {
            // Same -1 rule as the other two history limits. Its XML attribute can be named either
            // DefaultHistoryDatedDays or MAX_BACKDATEDAYSVISITTOREPORTS.
            get { return this.anMaxBackDatedVisitReports; }
            set { this.anMaxBackDatedVisitReports = value; }
        }

        // <summary>
        // Fills this user settings with the personal values
        // for this user.
        // </summary>
        // <param name="ms">The model source from where to search for 
        // these values.</param>
        // <returns>True if there are personal settings defined for this user,
        // false otherwise.</returns>
        public bool ReadFromDatabase(AlfaModelSource ms)
        {
            // Without an owner there is nothing to match against the USER column, so no query runs
            // and the object is left unchanged.
            if (userRef.IsEmpty)
                return false;
            // A model without the ALFA_USER_SETTINGS class also leaves the object unchanged and
            // reports false.
            if (ms.FindClassByName("ALFA_USER_SETTINGS") == null)
                return false;
            AlfaSql sql = new AlfaSql("ALFA_USER_SETTINGS", "");
            // Single quotes inside the reference text are doubled so the value stays one SQL
            // string literal; for example, a'b becomes 'a''b'.
            sql.Where = "USER = '" + userRef.ToString().Replace("'", "''") + "'"; //$NON-NLS-1$ //$NON-NLS-2$
            AlfaDataSet ds = ms.GetDataSet(sql);
            AlfaBoolValue bv;
            AlfaStrValue sv;
            AlfaIntValue iv;
            AlfaInstance inst;
            // A null or empty result means there is no settings row for this user.
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                // No personal settings: use defaults for those that are not 
                // defaulted, such as the profile (which should not go in the database)
                AlfaUserSettings defaultSettings =
                    AlfaUserSettings.GetDefaultUserSettings(ms);
                // Only part of the defaults is taken. Profile name, theme, action button,
                // navigation panel, graphic mode, workflow GUI, object validation, preview, print
                // dialog, object view mode and personal profile keep their current values. The
                // method still returns false here, which tells the caller that no personal row
                // exists even though some fields changed.
                if (defaultSettings != null)
                {
                    BookmarkDesktopViewType = defaultSettings.BookmarkDesktopViewType;
                    // The culture here is whatever the XML definition named, or the invariant
                    // value if the definition did not name one.
                    DefaultCulture = defaultSettings.DefaultCulture;
                    ShowEmptyProfileValues = defaultSettings.ShowEmptyProfileValues;
                    ShowRetiredObjects = defaultSettings.ShowRetiredObjects;
                    this.IncludeFilterSummary = defaultSettings.IncludeFilterSummary;
                    Collaboration = defaultSettings.Collaboration;
                    this.maxTextLenDsCells = defaultSettings.maxTextLenDsCells;
                    this.sessExpCoundown = defaultSettings.sessExpCoundown;
                    this.bValidateIFlowDates = defaultSettings.bValidateIFlowDates;
                    this.bEnableSplashScreen = defaultSettings.bEnableSplashScreen;
                    this.bEnableAutoHelp = defaultSettings.bEnableAutoHelp;
                    this.bEnableCheckFeedbackSameObject = defaultSettings.bEnableCheckFeedbackSameObject;
                    this.bEnableHelpBot = defaultSettings.bEnableHelpBot; 
                    this.bEnableFeedbackBot = defaultSettings.bEnableFeedbackBot;
                    this.bUseWebUIPolling = defaultSettings.bUseWebUIPolling;
                    this.pptExportFormat = defaultSettings.pptExportFormat;
                    this.bCaptureTranslatableContentInCurrentUILanguage = defaultSettings.bCaptureTranslatableContentInCurrentUILanguage;
                    // History limits and workflow explorer values are taken from the defaults as
                    // they are, including -1 or ByRemainDays when the definition does not name
                    // them.
                    this.MaxRecentObjects =defaultSettings.MaxRecentObjects;
                    this.MaxRecentReports = defaultSettings.MaxRecentReports;
                    this.MaxBackDatedVisitReports = defaultSettings.MaxBackDatedVisitReports;
                    this.AnimatedVisualizations = defaultSettings.AnimatedVisualizations;
                    this._WFS_Explorer_GroupByWFTCaption = defaultSettings._WFS_Explorer_GroupByWFTCaption;
                    this._WFS_Explorer_SortMode = defaultSettings._WFS_Explorer_SortMode;
                    this._WFS_MoveToNextOpenActivity = defaultSettings._WFS_MoveToNextOpenActivity;
                }
                return false;
            }
            // Only the first row is used, and any further rows for the same user are ignored. The
            // reference is stored before the instance lookup, so a later save targets this row
            // even if the lookup below fails.
            reference = ds[0].Reference;
            inst = ms.GetActualInstance(reference);
            // If the instance cannot be loaded, the method returns false with reference already
            // set and every other field unchanged.
            if (inst == null)
                return false;
            // Pattern for the boolean columns: a missing or undefined value keeps the field's
            // current value. On a fresh object that is the field initializer; on a reused object
            // it is whatever an earlier load left.
            bv = inst.GetBoolValue("SHOW_ACTION_BUTTON");
            if (bv != null && bv.Defined())
                bShowActionButton = bv.Datum;
            bv = inst.GetBoolValue("COLLAPSE_NAVIGATION_PANEL");
            if (bv != null && bv.Defined())
                bCollapseNavigationPanel = bv.Datum;
            sv = inst.GetStrValue("DEFAULT_PROFILE");
            // Profile name and theme are cleared first, so a row without them gives empty strings
            // instead of keeping a previous value.
            defaultProfile = "";
            if (sv != null)
                defaultProfile = sv.Datum;
            sv = inst.GetStrValue("DEFAULT_THEME");
            defaultTheme = "";
            if (sv != null)
                defaultTheme = sv.Datum;
            iv = inst.GetIntValue("DEFAULT_CULTURE");
            // The culture is reset to invariant first, so an undefined column never leaves an
            // earlier culture in place.
            defaultCulture = AlfaMultiCultureManager.Invariant;
            if (iv != null && iv.Defined())
                defaultCulture = (int)iv.Datum;
            iv = inst.GetIntValue("BOOKMARK_DESKTOP_VIEW_TYPE");
            if (iv != null && iv.Defined())
                bmDesktopViewType = (BookmarkDesktopViewType)iv.Datum;
            // From here on, enum columns are cast inside try blocks. If the cast throws, the
            // message goes to the Core debug log and the field keeps its earlier value.
            iv = inst.GetIntValue("BUSINESS_GRAPHIC_MODE");
            if (iv != null && iv.Defined())
            {
                try
                {
                    this.businessGraphicMode = (QuanoLix.BusinessGraphicMode)iv.Datum;
                }
                catch (System.Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                }
            }
            // WFGUI_VERSION and COLLABORATION use the same guarded cast, and a failure keeps the
            // value from before this call.
            iv = inst.GetIntValue("WFGUI_VERSION");
            if (iv != null && iv.Defined())
            {
                try
                {
                    this.wfGui = (WFGuiVersion)iv.Datum;
                }
                catch (System.Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                }
            }
            iv = inst.GetIntValue("COLLABORATION");
            if (iv != null && iv.Defined())
            {
                try
                {
                    this.collaboration = (CollaborationMode)iv.Datum;
                }
                catch (System.Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                }
            }
            bv = inst.GetBoolValue("SHOW_RETIRED_OBJECTS");
            if (bv != null && bv.Defined())
                bShowRetiredObjects = bv.Datum;
            bv = inst.GetBoolValue("SHOW_EMPTY_PROFILE_VALUES");
            if (bv != null && bv.Defined())
                bShowEmptyProfileValues = bv.Datum;
            bv = inst.GetBoolValue("SHOW_DIALOG_WHEN_PRINT_DATASET");
            if (bv != null && bv.Defined())
                bShowDialogWhenPrintingDatasets = bv.Datum;
            iv = inst.GetIntValue("MAX_DS_CELL_TXT_LENGTH");
            // The field is reset to -1 first and overwritten only by a defined value above zero. A
            // stored 0 or -5 both end as -1, and 250 stays 250.
            maxTextLenDsCells = -1;
            if (iv != null && iv.Defined() && iv.Datum > 0)
                maxTextLenDsCells = (int)iv.Datum;
            iv = inst.GetIntValue("COUNTDOWN");
            // Same scheme with 60 as the fallback: COUNTDOWN 0 gives 60, and 120 gives 120.
            sessExpCoundown = DefaultSessionExpCountdown;
            if (iv != null && iv.Defined() && iv.Datum > 0)
                sessExpCoundown = (int)iv.Datum;
            // OBJECT_VALIDATION fills ValidateObjectsByAccess. Because that field has no
            // initializer, a fresh object with no value here keeps the enum's zero value.
            iv = inst.GetIntValue("OBJECT_VALIDATION");
            if (iv != null && iv.Defined())
            {
                try
                {
                    validateObjectsByAccess = (ValidateObjectsByAccess)iv.Datum;
                }
                catch (System.Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                }
            }
            bv = inst.GetBoolValue("SHOW_PREVIEW");
            if (bv != null && bv.Defined())
                bShowPreview = bv.Datum;
            iv = inst.GetIntValue("OBJECTVIEW_MODE");
            // Normal is the fallback, so an undefined column replaces any previous view mode.
            objectViewMode = QuanoLix.ObjectViewMode.Normal;
            if (iv != null && iv.Defined())
                objectViewMode = (QuanoLix.ObjectViewMode)((int)iv.Datum);
            try
            {
                // The profile is parsed into a new object and assigned only after ReadMenuXml
                // returns. If parsing throws, the error is logged and the earlier profile,
                // possibly null, is kept.
                AlfaTextValue tv = inst.GetTextValue("PERSONAL_PROFILE");
                if (tv != null && tv.Defined())
                {
                    AlfaUserProfile userProfile = new AlfaUserProfile();
                    userProfile.ReadMenuXml(tv.Datum);
                    personalProfile = userProfile;
                }
            }
            catch (Exception ex2)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex2.Message, ex2);
            }
            
            iv = inst.GetIntValue("INCLUDE_FILTER_SUMMARY");
            if (iv != null && iv.Defined())
            {
                try
                {
                    this.includeFilterSummary = (IncludeFilterSummary)iv.Datum;
                }
                catch (System.Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                }
            }
            
            bv = inst.GetBoolValue("VALIDATE_IFLOW_DATES");
            if (bv != null && bv.Defined())
                bValidateIFlowDates = bv.Datum;
            // The splash screen flag is stored under the column ENABLE_SS.
            bv = inst.GetBoolValue("ENABLE_SS");
            if (bv != null && bv.Defined())
                bEnableSplashScreen = bv.Datum;
            bv = inst.GetBoolValue("AUTOMATED_HELP_ENABLED");
            if (bv != null && bv.Defined())
                bEnableAutoHelp = bv.Datum;
            
            // Enable check feedback for the same object
            bv = inst.GetBoolValue("CHECKFEEDBACK_ENABLED");
            if (bv != null && bv.Defined())
                bEnableCheckFeedbackSameObject = bv.Datum;

            //faq bot
            bv = inst.GetBoolValue("FAQBOT_ENABLED");
            // The help bot flag is stored under the column FAQBOT_ENABLED.
            if (bv != null && bv.Defined())
                bEnableHelpBot = bv.Datum;
            
            //feedback bot
            bv = inst.GetBoolValue("FEEDBACKBOT_ENABLED");
            if (bv != null && bv.Defined())
                bEnableFeedbackBot = bv.Datum;
            
            //webui polling
            bv = inst.GetBoolValue("WEBUIPOLLING_ENABLED");
            if (bv != null && bv.Defined())
                bUseWebUIPolling= bv.Datum;

            // Capture Translatable Content in Current UI Language
            bv = inst.GetBoolValue("CAPTURE_TRANS_CONTENT_UILANG");
            if (bv != null && bv.Defined())
                bCaptureTranslatableContentInCurrentUILanguage = bv.Datum;

            //PPT Export Format
            iv = inst.GetIntValue("PPT_EXPORT_FORMAT");
            if (iv != null && iv.Defined())
            {
                try
                {
                    this.pptExportFormat = (AlfaCore.PowerPointExportFormat)iv.Datum;
                }
                catch (System.Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                }
            }

            //Recent Objects parameters

            iv = inst.GetIntValue(_sMaxRecentObjects_ColNam);
            // The three history limits are reset to -1 before each read, so a row that lacks them
            // does not keep values from an earlier load. Any defined number, including 0 or a
            // negative one, is taken as stored.
            anMaxRecentObjects = -1;
            if (iv != null && iv.Defined())
                anMaxRecentObjects = (int)iv.Datum;


            //Recent Reports parameters

            iv = inst.GetIntValue(_sMaxRecentReports_ColNam);
            anMaxRecentReports = -1;
            if (iv != null && iv.Defined())
                anMaxRecentReports = (int)iv.Datum;


            //Backdated days Reports parameters

            iv = inst.GetIntValue(_sMaxBackDateDays_ColNam);
            anMaxBackDatedVisitReports = -1;
            if (iv != null && iv.Defined())
                anMaxBackDatedVisitReports = (int)iv.Datum;


            //Animation
            bv = inst.GetBoolValue("ANIMATED_VISUALIZATIONS");
            if (bv != null && bv.Defined())
                AnimatedVisualizations = bv.Datum;

            //Workflow explorer settings
            bv = inst.GetBoolValue("WFS_EXPLORER_GROUPBYWFTCAPTION");
            // WFS_EXPLORER_MOVETONEXTOPEN is the column for WFS_MoveToNextOpenActivity. Both
            // explorer flags keep their current values when undefined.
            if (bv != null && bv.Defined())
                _WFS_Explorer_GroupByWFTCaption = bv.Datum;

            bv = inst.GetBoolValue("WFS_EXPLORER_MOVETONEXTOPEN");
            if (bv != null && bv.Defined())
                _WFS_MoveToNextOpenActivity = bv.Datum;

            // The sort mode falls back to ByRemainDays both when the column is undefined and when
            // the conversion throws. After a row loads, this field is therefore always set and
            // never keeps a previous value.
            iv = inst.GetIntValue("WFS_EXPLORER_SORTMODE");
            if (iv != null && iv.Defined())
            {
                try
                {
                    _WFS_Explorer_SortMode = (WFS_Explorer_SortModes)iv.Datum;
                }
                catch (System.Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                    _WFS_Explorer_SortMode = WFS_Explorer_SortModes.ByRemainDays;
                }
            }
            else
                _WFS_Explorer_SortMode = WFS_Explorer_SortModes.ByRemainDays;

            // Reached only when a row was found and its instance loaded. Every field has then been
            // refreshed from the row or kept according to the rules above.
            return true;
        }

        // <summary>
        // Saves this user settings into the database. A model source is needed for
        // this operation, which should not be relied or downloaded into the user
        // interface components of a user session.
        // The model source should be in writing mode.
        // </summary>
        // <param name="ms">The model source to write into.</param>
        public void SaveIntoDatabase(AlfaModelSource ms)
        {
            // Does nothing when there is no owner or the model has no ALFA_USER_SETTINGS class,
            // and the caller gets no signal in either case.
            if (userRef.IsEmpty)
                return;
            AlfaClass cls = ms.FindClassByName("ALFA_USER_SETTINGS");
            if (cls == null)
                return;
            // All writes are grouped in one in-memory transaction. The finally block always ends
            // it, and it commits only if every PutValue below ran.
            ms.StartInMemoryTransaction(true);
            // Stays false until the last value is put. An exception from any PutValue, or a null
            // instance, ends the transaction with false, and the exception still propagates to the
            // caller.
            bool bCommit = false;
            try
            {
                AlfaInstance inst = null;
                // An existing row is fetched for update. Otherwise a new instance is created and
                // its reference is stored at once, so later saves of this object update that same
                // row.
                if (!reference.IsEmpty)
                    inst = ms.GetInstanceForUpdate(reference);
                else
                {
                    inst = ms.CreateInstance(cls);
                    reference = inst.Reference;
                }
                // When no instance comes back, nothing is written and bCommit stays false.
                if (inst != null)
                {
                    inst.PutValue("USER", userRef);
                    inst.PutValue("SHOW_ACTION_BUTTON", bShowActionButton);
                    inst.PutValue("COLLAPSE_NAVIGATION_PANEL", bCollapseNavigationPanel);
                    inst.PutValue("DEFAULT_PROFILE", defaultProfile);
                    inst.PutValue("DEFAULT_THEME", defaultTheme);
                    inst.PutValue("DEFAULT_CULTURE", defaultCulture);
                    // Enums are stored as integers, which ReadFromDatabase casts back. Renumbering
                    // an enum therefore changes what already saved rows mean.
                    inst.PutValue("BOOKMARK_DESKTOP_VIEW_TYPE", (int)bmDesktopViewType);
                    inst.PutValue("BUSINESS_GRAPHIC_MODE", (int)businessGraphicMode);
                    inst.PutValue("SHOW_RETIRED_OBJECTS", bShowRetiredObjects);
                    inst.PutValue("SHOW_EMPTY_PROFILE_VALUES", bShowEmptyProfileValues);
                    inst.PutValue("SHOW_DIALOG_WHEN_PRINT_DATASET", bShowDialogWhenPrintingDatasets);
                    inst.PutValue("MAX_DS_CELL_TXT_LENGTH", maxTextLenDsCells);
                    inst.PutValue("COUNTDOWN", sessExpCoundown);
                    inst.PutValue("OBJECT_VALIDATION", (int)validateObjectsByAccess);
                    inst.PutValue("SHOW_PREVIEW", bShowPreview);
                    inst.PutValue("OBJECTVIEW_MODE", (int)objectViewMode);
                    inst.PutValue("WFGUI_VERSION", (int)wfGui);
                    inst.PutValue("COLLABORATION", (int)collaboration);
                    inst.PutValue("INCLUDE_FILTER_SUMMARY", (int)includeFilterSummary);
                    inst.PutValue("VALIDATE_IFLOW_DATES", bValidateIFlowDates);
                    inst.PutValue("ENABLE_SS", bEnableSplashScreen);
                    inst.PutValue("AUTOMATED_HELP_ENABLED", bEnableAutoHelp);
                    inst.PutValue("CHECKFEEDBACK_ENABLED", bEnableCheckFeedbackSameObject);
                    inst.PutValue("FAQBOT_ENABLED", bEnableHelpBot);
                    inst.PutValue("FEEDBACKBOT_ENABLED", bEnableFeedbackBot);
                    inst.PutValue("WEBUIPOLLING_ENABLED", bUseWebUIPolling);
                    inst.PutValue("CAPTURE_TRANS_CONTENT_UILANG", bCaptureTranslatableContentInCurrentUILanguage);
                    inst.PutValue("PPT_EXPORT_FORMAT", (int)pptExportFormat);
                    inst.PutValue("ANIMATED_VISUALIZATIONS", AnimatedVisualizations);
                    // A null profile skips this column, so a profile stored earlier remains in the
                    // row.
                    if (personalProfile != null)
                    {
                        string qry = personalProfile.GetMenuXmlString();
                        inst.PutValue("PERSONAL_PROFILE", qry);
                    }
                    inst.PutValue(_sMaxRecentObjects_ColNam, anMaxRecentObjects);
                    inst.PutValue(_sMaxRecentReports_ColNam, anMaxRecentReports);
                    inst.PutValue(_sMaxBackDateDays_ColNam, anMaxBackDatedVisitReports);
                    
                    //Workflow explorer settings
                    inst.PutValue("WFS_EXPLORER_GROUPBYWFTCAPTION", _WFS_Explorer_GroupByWFTCaption);
                    inst.PutValue("WFS_EXPLORER_MOVETONEXTOPEN", _WFS_MoveToNextOpenActivity);
                    inst.PutValue("WFS_EXPLORER_SORTMODE", (int)WFS_Explorer_SortMode);

                    bCommit = true;
                }
            }
            finally
            {
                ms.EndInMemoryTransaction(bCommit);
            }
        }

        // <summary>
        // Puts this user settings into the buffer.
        // </summary>
        // <param name="aBuffer">The buffer to write to.</param>
        public void PutIntoBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            // Writes a fixed sequence with no field names, and GetFromBuffer must read the same
            // types in exactly the same order. A new field has to be added at the same position in
            // both methods, and enums are written as ints. Only the values written here cross the
            // buffer, and the reading object keeps its own values for the rest.
            reference.PutIntoBuffer(aBuffer);
            userRef.PutIntoBuffer(aBuffer);
            aBuffer.Put(bShowActionButton);
            aBuffer.Put(bCollapseNavigationPanel);
            aBuffer.Put(defaultProfile);
            aBuffer.Put(defaultCulture);
            aBuffer.Put((int)bmDesktopViewType);
            aBuffer.Put((int)businessGraphicMode);
            aBuffer.Put(bShowRetiredObjects);
            aBuffer.Put(bShowEmptyProfileValues);
            aBuffer.Put(bShowDialogWhenPrintingDatasets);
            aBuffer.Put(maxTextLenDsCells);
            aBuffer.Put(sessExpCoundown);
            aBuffer.Put((int)validateObjectsByAccess);
            aBuffer.Put(bShowPreview);
            aBuffer.Put((int)objectViewMode);
            aBuffer.Put((int)wfGui);
            aBuffer.Put((int)includeFilterSummary);
            aBuffer.Put((int)collaboration);
            aBuffer.Put(bValidateIFlowDates);
            aBuffer.Put(bEnableSplashScreen);
            aBuffer.Put(bEnableAutoHelp);
            aBuffer.Put((int)pptExportFormat);
            aBuffer.Put(bCaptureTranslatableContentInCurrentUILanguage);
            aBuffer.Put(bEnableHelpBot);
            aBuffer.Put(bEnableFeedbackBot);
            aBuffer.Put(bUseWebUIPolling);
            aBuffer.Put(bEnableCheckFeedbackSameObject);
            aBuffer.Put(anMaxRecentObjects);
            aBuffer.Put(anMaxRecentReports);
            aBuffer.Put(anMaxBackDatedVisitReports);

            //Workflow explorer settings
            aBuffer.Put(_WFS_Explorer_GroupByWFTCaption);
            aBuffer.Put((int)_WFS_Explorer_SortMode);
            aBuffer.Put(_WFS_MoveToNextOpenActivity);

            // The theme is written last, so GetFromBuffer reads it after the workflow explorer
            // values.
            aBuffer.Put(this.defaultTheme);
        }

        // <summary>
        // Reads this user settings from the buffer.
        // </summary>
        // <param name="aBuffer">The buffer to read from.</param>
        public void GetFromBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            // Mirror of PutIntoBuffer. Each Get consumes the next value, so one wrong type or a
            // wrong order misreads every later field. Both references are read through their own
            // GetFromBuffer.
            reference.GetFromBuffer(aBuffer);
            userRef.GetFromBuffer(aBuffer);
            bShowActionButton = aBuffer.GetBoolean();
            bCollapseNavigationPanel = aBuffer.GetBoolean();
            defaultProfile = aBuffer.GetString();
            defaultCulture = aBuffer.GetInt();
            bmDesktopViewType = (BookmarkDesktopViewType)aBuffer.GetInt();
            businessGraphicMode = (QuanoLix.BusinessGraphicMode)aBuffer.GetInt();
            bShowRetiredObjects = aBuffer.GetBoolean();
            bShowEmptyProfileValues = aBuffer.GetBoolean();
            bShowDialogWhenPrintingDatasets = aBuffer.GetBoolean();
            maxTextLenDsCells = aBuffer.GetInt();
            sessExpCoundown = aBuffer.GetInt();
            validateObjectsByAccess = (ValidateObjectsByAccess)aBuffer.GetInt();
            bShowPreview = aBuffer.GetBoolean();
            objectViewMode = (QuanoLix.ObjectViewMode)aBuffer.GetInt();
            wfGui = (WFGuiVersion)aBuffer.GetInt();
            includeFilterSummary = (IncludeFilterSummary)aBuffer.GetInt();
            collaboration = (CollaborationMode)aBuffer.GetInt();
            bValidateIFlowDates = aBuffer.GetBoolean();
            bEnableSplashScreen = aBuffer.GetBoolean();
            bEnableAutoHelp = aBuffer.GetBoolean();
            pptExportFormat = (PowerPointExportFormat)aBuffer.GetInt();
            bCaptureTranslatableContentInCurrentUILanguage = aBuffer.GetBoolean();
            bEnableHelpBot = aBuffer.GetBoolean();
            bEnableFeedbackBot = aBuffer.GetBoolean();
            bUseWebUIPolling = aBuffer.GetBoolean();
            bEnableCheckFeedbackSameObject = aBuffer.GetBoolean();
            anMaxRecentObjects = aBuffer.GetInt();
            anMaxRecentReports = aBuffer.GetInt();
            anMaxBackDatedVisitReports = aBuffer.GetInt();

            //Workflow explorer settings
            _WFS_Explorer_GroupByWFTCaption = aBuffer.GetBoolean();
            _WFS_Explorer_SortMode = (WFS_Explorer_SortModes)aBuffer.GetInt();
            _WFS_MoveToNextOpenActivity = aBuffer.GetBoolean();

            // Read last, matching the position PutIntoBuffer gives it.
            this.defaultTheme = aBuffer.GetString();
        }

        // <summary>
        // Reads the default settings object in the model source.
        // </summary>
        // <param name="aMS">The model source with the default settings object.</param>
        public void ReadDefaultSettings(AlfaModelSource aMS)
        {
            // Gets the XML text stored under XMLTAG from the view manager, parses it, and applies
            // ReadXml to each element with that name. A missing or blank definition leaves this
            // object unchanged.
            System.IO.MemoryStream ms = null;
            try
            {
                QuanoLix.AlfaXmlObject xml = aMS.ViewManager.GetXmlObjectDef(XMLTAG);
                if (xml == null)
                    return;
                // Trim makes a definition that holds only whitespace count as blank.
                string sXml = xml.XmlDef.Trim();
                if (sXml == "")
                    return;
                // The text goes through a StreamWriter into a memory stream. Position is then
                // reset to 0 so the XmlTextReader starts at the first character instead of at the
                // end of what was written.
                ms = new System.IO.MemoryStream();
                System.IO.StreamWriter sw = new System.IO.StreamWriter(ms);
                sw.Write(sXml);
                sw.Flush();
                ms.Position = 0;
                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(ms);
                // ReadXml leaves the reader on the element's end tag, so this loop resumes after
                // it. If several matching elements appear, later ones overwrite the attributes of
                // earlier ones.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            if (reader.Name == AlfaUserSettings.XMLTAG)
                            {
                                this.ReadXml(reader);
                            }
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any parse or conversion error is logged here and stops reading, including an
                // error thrown by an unguarded case in ReadXml. Attributes already applied stay
                // applied.
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
            }
            finally
            {
                // The memory stream is closed whether or not parsing succeeded.
                if (ms != null)
                    ms.Close();
            }
        }

        // <summary>
        // Fills in the values of this object using the XML definition.
        // </summary>
        // <param name="reader">The reader to read from.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads each attribute of the current element by index, so the reader must be on the
            // element when this is called. Unknown names are ignored, and each known name
            // overwrites only its own field.
            for (Int32 i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                string name = reader.Name;
                string attrValue = reader.Value;

                switch (name)
                {
                    case "ShowActionButton":
                        // Cases without their own try, like this one, throw on bad text, which
                        // stops the remaining attributes. XmlConvert.ToBoolean accepts true,
                        // false, 1 or 0.
                        bShowActionButton = System.Xml.XmlConvert.ToBoolean(attrValue);
                        break;
                    case "DefaultProfile":
                        this.defaultProfile = attrValue;
                        break;
                    case "DefaultTheme":
                        this.defaultTheme = attrValue;
                        break;
                    case "DefaultCulture":
                        this.defaultCulture = System.Xml.XmlConvert.ToInt32(attrValue);
                        break;
                    case "BookmarkLayout":
                        // The name is parsed ignoring case, so details matches Details. An unknown
                        // name throws, and because this case has no try, the attribute loop stops.
                        bmDesktopViewType = (BookmarkDesktopViewType)Enum.Parse(
                            typeof(BookmarkDesktopViewType), attrValue, true);
                        break;
                    case "ShowRetiredObjects":
                        bShowRetiredObjects = System.Xml.XmlConvert.ToBoolean(attrValue);
                        break;
                    case "ShowEmptyProfileValues":
                        bShowEmptyProfileValues = System.Xml.XmlConvert.ToBoolean(attrValue);
                        break;
                    case "ShowDialogWhenPrintingDatasets":
                        bShowDialogWhenPrintingDatasets = System.Xml.XmlConvert.ToBoolean(attrValue);
                        break;
                    // MaxTextLenDsCells and MaxDatasetCellTextLength both set the same field.
                    // WriteXml writes both with one value, and if they differ, the one later in
                    // the element wins.
                    case "MaxTextLenDsCells":
                        maxTextLenDsCells = System.Xml.XmlConvert.ToInt32(attrValue);
                        break;
                    case "SessExpCoundown":
                        sessExpCoundown = System.Xml.XmlConvert.ToInt32(attrValue);
                        break;
                    case "ValidateObjectsByAccess":
                        try
                        {
                            // A name that does not parse is logged, and the previous value is
                            // kept.
                            validateObjectsByAccess = (ValidateObjectsByAccess)Enum.Parse(
                                typeof(ValidateObjectsByAccess), attrValue, true);
                        }
                        catch (Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "ShowObjectPreview":
                        bShowPreview = System.Xml.XmlConvert.ToBoolean(attrValue);
                        break;
                    case "ObjectViewMode":
                        // The literal Normal is handled first by an exact, case-sensitive check.
                        // Any other text goes to a case-insensitive parse, whose failure is
                        // logged.
                        if (attrValue.Equals("Normal"))
                        {
                            objectViewMode = QuanoLix.ObjectViewMode.Normal;
                        }
                        else
                        {
                            try
                            {
                                objectViewMode = (QuanoLix.ObjectViewMode)System.Enum.Parse(
                                    typeof(QuanoLix.ObjectViewMode), attrValue, true);
                            }
                            catch (Exception ex)
                            {
                                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                            }
                        }
                        break;
                    case "BusinessGraphicMode":
                        try
                        {
                            // The text SilverLight is skipped, which leaves the current graphic
                            // mode in place (HighCharts on a fresh object). Other names are parsed
                            // ignoring case.
                            if (!attrValue.Equals("SilverLight"))
                            {
                                this.businessGraphicMode = (QuanoLix.BusinessGraphicMode)System.Enum.Parse(
                                typeof(QuanoLix.BusinessGraphicMode), attrValue, true);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "WFGuiVersion":
                        try
                        {
                            this.wfGui = (WFGuiVersion)System.Enum.Parse(
                                typeof(WFGuiVersion), attrValue, true);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "IncludeFilterSummary":
                        try
                        {
                            this.includeFilterSummary = (IncludeFilterSummary)System.Enum.Parse(
                                typeof(IncludeFilterSummary), attrValue, true);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "Collaboration":
                        try
                        {
                            this.collaboration = (CollaborationMode)System.Enum.Parse(
                                typeof(CollaborationMode), attrValue, true);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    // This case has its own try, so a bad number here is logged instead of
                    // stopping the loop as a bad MaxTextLenDsCells would.
                    case "MaxDatasetCellTextLength":
                        try
                        {
                            this.maxTextLenDsCells = System.Xml.XmlConvert.ToInt32(attrValue);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "ValidateIFlowDates":
                        try
                        {
                            this.bValidateIFlowDates = System.Xml.XmlConvert.ToBoolean(attrValue);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "EnableSplashScreen":
                        try
                        {
                            this.bEnableSplashScreen = System.Xml.XmlConvert.ToBoolean(attrValue);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "EnableAutoHelp":
                        try
                        {
                            this.bEnableAutoHelp = System.Xml.XmlConvert.ToBoolean(attrValue);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "EnableCheckFeedbackSameObject":
                        try
                        {
                            this.bEnableCheckFeedbackSameObject = System.Xml.XmlConvert.ToBoolean(attrValue);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "EnableHelpBot":
                        try
                        {
                            this.bEnableHelpBot = System.Xml.XmlConvert.ToBoolean(attrValue);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "EnableFeedbackBot":
                        try
                        {
                            this.bEnableFeedbackBot = System.Xml.XmlConvert.ToBoolean(attrValue);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "UseWebUIPolling":
                        try
                        {
                            this.bUseWebUIPolling = System.Xml.XmlConvert.ToBoolean(attrValue);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "CaptureTranslatableContentInCurrentUILanguage":
                        try
                        {
                            this.bCaptureTranslatableContentInCurrentUILanguage = System.Xml.XmlConvert.ToBoolean(attrValue);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "PowerPointExportFormat":
                        try
                        {
                            this.pptExportFormat = (PowerPointExportFormat)Enum.Parse(typeof(PowerPointExportFormat), attrValue, true);
                        }
                        catch (Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    // Two attribute names reach each history limit: the Default form and the
                    // column-name form that WriteXml writes. There is no try here, so non-numeric
                    // text throws.
                    case "DefaultMaxRecentObjects":
                    case _sMaxRecentObjects_ColNam:
                        anMaxRecentObjects = System.Xml.XmlConvert.ToInt32(attrValue);
                        break;
                    case "DefaultMaxRecentReports":
                    case _sMaxRecentReports_ColNam:
                        anMaxRecentReports = System.Xml.XmlConvert.ToInt32(attrValue);
                        break;
                    case "DefaultHistoryDatedDays":
                    case _sMaxBackDateDays_ColNam:
                        anMaxBackDatedVisitReports = System.Xml.XmlConvert.ToInt32(attrValue);
                        break;
                    case "AnimatedVisualizations":
                        try
                        {
                            // Reads reader.Value, which at this point is the same attribute's
                            // value as attrValue.
                            this.AnimatedVisualizations = System.Xml.XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;

                    //Workflow explorer settings
                    case "WFS_Explorer_GroupByWFTCaption":
                        try
                        {
                            this._WFS_Explorer_GroupByWFTCaption = System.Xml.XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "WFS_MoveToNextOpenActivity":
                        try
                        {
                            this._WFS_MoveToNextOpenActivity = System.Xml.XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                        }
                        break;
                    case "WFS_Explorer_SortMode":
                        try
                        {
                            // On an unknown name, the sort mode is reset to ByRemainDays rather
                            // than left as it was, the same fallback ReadFromDatabase uses.
                            this._WFS_Explorer_SortMode = (WFS_Explorer_SortModes)System.Enum.Parse(
                                    typeof(WFS_Explorer_SortModes), attrValue, true);
                        }
                        catch (System.Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                            _WFS_Explorer_SortMode = WFS_Explorer_SortModes.ByRemainDays;
                        }
                        break;



                }
            }
            // Moves back from the last attribute to the element node, so IsEmptyElement refers to
            // the element.
            reader.MoveToElement();

            // A self-closing element has no end tag, so the reader is already at the end of the
            // settings.
            if (reader.IsEmptyElement)
                return;
            // Otherwise the reader skips forward and returns at the first end tag it meets. For an
            // element without child elements, that is its own closing tag, and any content inside
            // is not interpreted.
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                    return;
            }
        }

        // <summary>
        // Writes the XML representation of this object using the specified writer.
        // </summary>
        // <param name="writer">The writer to write to.</param>
        public void WriteXml(QuanoLix.AlfaXmlWriter writer)
        {
            // Writes one XMLTAG element with each value as an attribute and no children, the shape
            // ReadXml and ReadDefaultSettings expect. Neither reference nor the personal profile
            // is written.
            writer.WriteStartElement(XMLTAG);
            // Booleans go through XmlConvert and come out as true or false, which
            // XmlConvert.ToBoolean reads back.
            writer.WriteAttributeString("ShowActionButton", System.Xml.XmlConvert.ToString(bShowActionButton));
            writer.WriteAttributeString("DefaultProfile", defaultProfile);
            writer.WriteAttributeString("DefaultTheme", defaultTheme);
            writer.WriteAttributeString("DefaultCulture", System.Xml.XmlConvert.ToString(defaultCulture));
            // Enums are written by member name, and ReadXml parses that name back ignoring case.
            writer.WriteAttributeString("BookmarkLayout", Enum.GetName(typeof(BookmarkDesktopViewType), bmDesktopViewType));
            writer.WriteAttributeString("ShowRetiredObjects", System.Xml.XmlConvert.ToString(bShowRetiredObjects));
            writer.WriteAttributeString("ShowEmptyProfileValues", System.Xml.XmlConvert.ToString(bShowEmptyProfileValues));
            writer.WriteAttributeString("ShowDialogWhenPrintingDatasets", System.Xml.XmlConvert.ToString(bShowDialogWhenPrintingDatasets));
            // The dataset cell limit is written here and again below under
            // MaxDatasetCellTextLength.
            writer.WriteAttributeString("MaxTextLenDsCells", System.Xml.XmlConvert.ToString(maxTextLenDsCells));
            writer.WriteAttributeString("SessExpCoundown", System.Xml.XmlConvert.ToString(sessExpCoundown));
            writer.WriteAttributeString("ValidateObjectsByAccess", Enum.GetName(typeof(ValidateObjectsByAccess),
                validateObjectsByAccess));
            writer.WriteAttributeString("ShowObjectPreview", System.Xml.XmlConvert.ToString(bShowPreview));
            writer.WriteAttributeString("ObjectViewMode", Enum.GetName(typeof(QuanoLix.ObjectViewMode),
                objectViewMode));
            writer.WriteAttributeString("BusinessGraphicMode", Enum.GetName(typeof(QuanoLix.BusinessGraphicMode),
                businessGraphicMode));
            writer.WriteAttributeString("WFGuiVersion", Enum.GetName(typeof(WFGuiVersion),
                wfGui));
            writer.WriteAttributeString("Collaboration", Enum.GetName(typeof(AlfaCore.CollaborationMode),
                collaboration));
            // Uses the invariant culture so the number gets no culture-specific formatting,
            // matching the XmlConvert calls around it.
            writer.WriteAttributeString("MaxDatasetCellTextLength", this.maxTextLenDsCells.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // ToString on the enum gives its member name, which is the form the case-insensitive
            // Enum.Parse in ReadXml reads back.
            writer.WriteAttributeString("IncludeFilterSummary", this.includeFilterSummary.ToString());
            writer.WriteAttributeString("ValidateIFlowDates", System.Xml.XmlConvert.ToString(bValidateIFlowDates));
            writer.WriteAttributeString("EnableSplashScreen", System.Xml.XmlConvert.ToString(bEnableSplashScreen));
            writer.WriteAttributeString("EnableAutoHelp", System.Xml.XmlConvert.ToString(bEnableAutoHelp));
            writer.WriteAttributeString("EnableCheckFeedbackSameObject", System.Xml.XmlConvert.ToString(bEnableCheckFeedbackSameObject));
            writer.WriteAttributeString("EnableHelpBot", System.Xml.XmlConvert.ToString(bEnableHelpBot));
            writer.WriteAttributeString("EnableFeedbackBot", System.Xml.XmlConvert.ToString(bEnableFeedbackBot));
            writer.WriteAttributeString("UseWebUIPolling", System.Xml.XmlConvert.ToString(bUseWebUIPolling));
            writer.WriteAttributeString("PowerPointExportFormat", pptExportFormat.ToString());
            writer.WriteAttributeString("CaptureTranslatableContentInCurrentUILanguage", System.Xml.XmlConvert.ToString(bCaptureTranslatableContentInCurrentUILanguage));
            // These attributes are named after the database columns. ReadXml reads the history
            // limits from these names as well as from the Default... attribute names.
            writer.WriteAttributeString(_sMaxRecentObjects_ColNam, System.Xml.XmlConvert.ToString(anMaxRecentObjects));
            writer.WriteAttributeString(_sMaxRecentReports_ColNam, System.Xml.XmlConvert.ToString(anMaxRecentReports));
            writer.WriteAttributeString(_sMaxBackDateDays_ColNam, System.Xml.XmlConvert.ToString(anMaxBackDatedVisitReports));
            writer.WriteAttributeString("AnimatedVisualizations", System.Xml.XmlConvert.ToString(this.AnimatedVisualizations));
            // Attribute order does not matter to ReadXml, which dispatches on names, except that
            // the later of the two cell-length names wins.
            writer.WriteAttributeString("WFS_Explorer_SortMode", Enum.GetName(typeof(WFS_Explorer_SortModes), this._WFS_Explorer_SortMode));
            writer.WriteAttributeString("WFS_Explorer_GroupByWFTCaption", System.Xml.XmlConvert.ToString(this._WFS_Explorer_GroupByWFTCaption));
            writer.WriteAttributeString("WFS_MoveToNextOpenActivity", System.Xml.XmlConvert.ToString(this._WFS_MoveToNextOpenActivity));


            writer.WriteEndElement();
        }
    }
}
