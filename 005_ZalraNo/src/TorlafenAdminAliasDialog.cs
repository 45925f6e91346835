/*
 * A Windows Forms window that declares the controls of a settings form split across many tab
 * pages, and whose constructor prepares it for one AlfaMSAlias and its AlfaMSAliasManager. The
 * constructor works in a fixed order. It first runs InitializeComponent. It then builds a small
 * in-memory table of log levels and docks a grid into the logging-details page. It fills two
 * control lists, stores the alias and manager, translates the form and calls GetFromAlias. It sets
 * the window title last, so no earlier step can leave its own caption behind.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using BellaTra;
using AlfaCore;
using QuanoLix;
using System.Collections.Generic;
using PrideRen;
using MibeNor;
using System.Security.Principal;


namespace ZalraNo
{
  public partial class AlfaAdminAliasDialog : System.Windows.Forms.Form
  {
    /// <summary>
    /// Created in code by the constructor, not declared alongside the other control fields. It is
    /// docked with DockStyle.Fill inside tabLoggingDetails, so it grows and shrinks with that page.
    /// Only the constructor assigns it, although the field is not readonly.
    /// </summary>
    private AlfaGrid _logConfigGrid;
    /// <summary>
    /// Assigned only in the constructor, as readonly requires. It holds a single text column and
    /// one row per log level. Each row's text is the enum member's ToString and its Tag is the
    /// member itself, so the Debug row shows "Debug" and carries LogLevelDepth.Debug.
    /// </summary>
    private readonly AlfaDataSet _levelRange;
    /// <summary>
    /// Public and never assigned by the constructor, so it stays null unless a caller sets it after
    /// construction.
    /// </summary>
    public AdminHook AdminHook;
    /// <summary>
    /// Set from the msAlias argument only after msAlias has already been dereferenced to build the
    /// title. A null argument therefore throws before this field is ever written.
    /// </summary>
    private AlfaMSAlias alias;
    /// <summary>
    /// Stored exactly as passed in. Nothing in the constructor checks it for null or reads it.
    /// </summary>
    private AlfaMSAliasManager manager;
    /// <summary>
    /// Field initializers run before the constructor body, so this list already exists, empty, when
    /// GetRemoteDisabledControls is called from the constructor.
    /// </summary>
    private List<Control> remoteDisabledControls = new List<Control>();
    /// <summary>
    /// Also created empty at declaration, which gives it a list object before
    /// GetEnforceSecDisabledControls runs.
    /// </summary>
    private List<Control> enforceSecDisabledControls = new List<Control>();
    // The designer variable components is declared in AlfaAdminAliasDialog.Designer.cs, the piece
    // that creates it; this piece declared it a second time.
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Button btnCancel;
    /// <summary>
    /// An ErrorProvider marks a control with an error icon and message only for controls it is told
    /// about through SetError. Declaring it alone shows nothing.
    /// </summary>
    private System.Windows.Forms.ErrorProvider loggingErrorProvider;
    /// <summary>
    /// The form declares several TabControl fields: tabControl, tabControl1, tabControl2,
    /// tabControl3, dbTab and tabLicense. Their pages are separate TabPage fields, and which
    /// control owns which page depends on how each page is added to a TabControl's TabPages.
    /// </summary>
    private System.Windows.Forms.TabControl tabControl;
    private System.Windows.Forms.TabPage tabMMDesign;
    private System.Windows.Forms.CheckBox chkScanUploadedFilesForMalware;
    private System.Windows.Forms.CheckBox chkEnableMasterDatabaseConfig;
    private System.Windows.Forms.CheckBox cbxMasterUpdateFileBasedPermitted;
    private System.Windows.Forms.Label label29;
    private System.Windows.Forms.ComboBox cmbMasterUpdateMode;
    private System.Windows.Forms.ComboBox cmbMasterAlias;
    private System.Windows.Forms.Label label27;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.TextBox txtTestWebServ;
    private System.Windows.Forms.TextBox mmDesignTrackChangesPeriod;
    private System.Windows.Forms.Label label25;
    private System.Windows.Forms.CheckBox mmDesignTrackChanges;
    private System.Windows.Forms.TabPage tabServerSettings;
    private System.Windows.Forms.TabControl tabControl1;
    private System.Windows.Forms.TabPage tabGeneral;
    private System.Windows.Forms.CheckBox cbxTeamsWebhookNoAuth;
    private System.Windows.Forms.TextBox edtDocStoragePath;
    private System.Windows.Forms.CheckBox cbxAllowRuntimeFonts;
    private System.Windows.Forms.CheckBox cbxUseReadOnlyUserForReport;
    private System.Windows.Forms.CheckBox cbxCollaboration;
    private System.Windows.Forms.CheckBox cbxTrackUserLogin;
    private System.Windows.Forms.CheckBox cbxBroadcasting;
    private System.Windows.Forms.CheckBox cbxControlClientAliases;
    private System.Windows.Forms.CheckBox cbxStackedWizards;
    private System.Windows.Forms.CheckBox cbxServerSettingsAllowEditObjectColors;
    private System.Windows.Forms.CheckBox cbxAudit;
    private System.Windows.Forms.CheckBox cbxServerSettingsRecpProfileExpressViews;
    private System.Windows.Forms.Button btnBrowseDocStoragePath;
    private System.Windows.Forms.Label labDocStorageType;
    private System.Windows.Forms.Label labDocStoragePath;
    private System.Windows.Forms.ComboBox cmbDocStorageType;
    private System.Windows.Forms.Label lblHistoryUserName;
    private System.Windows.Forms.ComboBox cmbHistoryUserName;
    private System.Windows.Forms.CheckBox cbxServerSettingsSendWebMessageDirect;
    private System.Windows.Forms.TabPage tabSecurity;
    private System.Windows.Forms.CheckBox cbxEnableToOwn;
    private System.Windows.Forms.CheckBox cbxValidateSqlInjection;
    private System.Windows.Forms.Button btnSolCertPathFolderSelector;
    private System.Windows.Forms.Label label35;
    private System.Windows.Forms.TextBox edtSolutionCertPath;
    private System.Windows.Forms.TextBox edtMaxFailedLogins;
    private System.Windows.Forms.Label label30;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.ComboBox cmbExternalAccess;
    private System.Windows.Forms.CheckBox cbxServerSettingsAllowRelogin;
    private System.Windows.Forms.CheckBox cbxServerSettingsIgnoreUserDomain;
    private System.Windows.Forms.CheckBox cbxServerSettingsAllowAnonymousUsers;
    private System.Windows.Forms.TabPage tabLogging;
    private System.Windows.Forms.GroupBox grpWindowsEvents;
    private System.Windows.Forms.Label label31;
    private System.Windows.Forms.TextBox edtLoggingSourceName;
    private System.Windows.Forms.GroupBox grpBoxFileLogging;
    private System.Windows.Forms.ComboBox cmbLogSuffix;
    private System.Windows.Forms.TextBox edtLogMaxTime;
    private System.Windows.Forms.Label label47;
    private System.Windows.Forms.Label label46;
    private System.Windows.Forms.TextBox edtLogMaxSize;
    private System.Windows.Forms.Label label45;
    private System.Windows.Forms.Label lblLogFilePath;
    private System.Windows.Forms.TextBox edtLogFile;
    private System.Windows.Forms.Button btnTraceFileName;
    private System.Windows.Forms.GroupBox grpBoxSeqLogging;
    private System.Windows.Forms.Label lblExternalLogSelector;
    private System.Windows.Forms.ComboBox cmbExternalLogType;
    private System.Windows.Forms.Label label40;
    private System.Windows.Forms.ComboBox cmbRunningEnv;
    private System.Windows.Forms.Label lblSeqServerUrl;
    private System.Windows.Forms.TextBox edtSeqServerUrl;
    private System.Windows.Forms.Label label41;
    private System.Windows.Forms.TextBox edtSeqAccessKey;
    private System.Windows.Forms.CheckBox cbxActivateLogging;
    /// <summary>
    /// The constructor adds _logConfigGrid to this page's Controls right after InitializeComponent.
    /// This field must therefore be non-null by then, or construction fails with a
    /// NullReferenceException.
    /// </summary>
    private System.Windows.Forms.TabPage tabLoggingDetails;
    private System.Windows.Forms.TabPage tabTracking;
    private System.Windows.Forms.CheckBox cbxPresTrackUserID;
    private System.Windows.Forms.CheckBox cbxArchiveRestorePresUsage;
    private System.Windows.Forms.ComboBox cmbPresUsageTrack;
    private System.Windows.Forms.Label label38;
    private System.Windows.Forms.TextBox txtTrackPresUsageConn;
    private System.Windows.Forms.TextBox edtTrackUsageDir;
    private System.Windows.Forms.Label label37;
    private System.Windows.Forms.Button btnTrackUsageDir;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.CheckBox cbxTrackUsage;
    private System.Windows.Forms.TabPage tabPage5;
    private System.Windows.Forms.Label label36;
    /// <summary>
    /// A CheckedListBox keeps a separate checked state for each item, so reading it gives a set of
    /// checked entries rather than one value.
    /// </summary>
    private System.Windows.Forms.CheckedListBox labAPIAccess;
    private System.Windows.Forms.CheckBox chkRestApiV2Enabled;
    private System.Windows.Forms.TabPage tabClientSettings;
    private System.Windows.Forms.TabControl tabControl2;
    private System.Windows.Forms.TabPage tabPage1;
    private System.Windows.Forms.CheckBox cbxClientSettingsSaveRecentObjects;
    private System.Windows.Forms.TabPage tabPage3;
    private System.Windows.Forms.Label label28;
    private System.Windows.Forms.TextBox edtRequestCredentialsUrl;
    private System.Windows.Forms.ComboBox certFormat;
    private System.Windows.Forms.Label label26;
    private System.Windows.Forms.TextBox authLogFile;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox certSuffix;
    private System.Windows.Forms.ComboBox authenticationModes;
    private System.Windows.Forms.Label label12;
    private System.Windows.Forms.Label label24;
    private System.Windows.Forms.TextBox certPrefix;
    private System.Windows.Forms.TextBox httpVariable;
    private System.Windows.Forms.Label label13;
    private System.Windows.Forms.TextBox certAttr;
    private System.Windows.Forms.Label label23;
    private System.Windows.Forms.Label label14;
    private System.Windows.Forms.TextBox authenticationExtSrc;
    private System.Windows.Forms.Label label16;
    private System.Windows.Forms.Label label17;
    private System.Windows.Forms.Label label19;
    private System.Windows.Forms.TextBox authenticationMethod;
    /// <summary>
    /// RadioButtons exclude each other only within the same parent container. Whether this pair
    /// acts as an either-or choice depends on both sharing one parent.
    /// </summary>
    private System.Windows.Forms.RadioButton authenticationSiteServer;
    private System.Windows.Forms.RadioButton authenticationSiteClient;
    private System.Windows.Forms.TabPage tabPage2;
    private System.Windows.Forms.ComboBox actualizationModes;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label22;
    private System.Windows.Forms.TextBox actualizationExtSrc;
    private System.Windows.Forms.Label label20;
    private System.Windows.Forms.RadioButton actualizationSiteServer;
    private System.Windows.Forms.RadioButton actualizationSiteClient;
    private System.Windows.Forms.Label label18;
    private System.Windows.Forms.TextBox compoundIDProp;
    private System.Windows.Forms.Label label15;
    private System.Windows.Forms.TextBox actualizationMethod;
    private System.Windows.Forms.TabPage tabPage4;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TextBox authorizationMethod;
    private System.Windows.Forms.TextBox authorizationXmlObject;
    private System.Windows.Forms.Label label21;
    private System.Windows.Forms.TabPage tabUserPasswordSettings;
    private System.Windows.Forms.Label label44;
    private System.Windows.Forms.TextBox edtMaxRegeneratedPwd;
    private System.Windows.Forms.TextBox edtUserPwdMinSpecialChars;
    private System.Windows.Forms.TextBox edtUserPwdMinDigits;
    private System.Windows.Forms.TextBox edtUserPwdMinUpperCaseLetters;
    private System.Windows.Forms.TextBox edtUserPwdMinLowerCaseLetters;
    private System.Windows.Forms.TextBox edtUserPwdRecentPwdNumber;
    private System.Windows.Forms.TextBox edtUserPwdMinPwdLen;
    private System.Windows.Forms.TextBox edtUserPwdInterval;
    private System.Windows.Forms.CheckBox cbxEnableForgotPass;
    private System.Windows.Forms.CheckBox cbxUserPwdEnforcePwdCriteria;
    private System.Windows.Forms.Label labMinSpecialChars;
    private System.Windows.Forms.CheckBox cbxRandomPasswordPerBlock;
    private System.Windows.Forms.Label labMinDigits;
    private System.Windows.Forms.Label labMinUpperCaseLetters;
    private System.Windows.Forms.Label labMinLowerCaseLetters;
    private System.Windows.Forms.Label labRecentPwdNumber;
    private System.Windows.Forms.Label labMinPwdLength;
    private System.Windows.Forms.Label labInterval;
    private System.Windows.Forms.TabPage tabDatabaseSettings;
    private System.Windows.Forms.TabControl dbTab;
    private System.Windows.Forms.TabPage dbGeneralPage;
    private System.Windows.Forms.ComboBox cmbDbAccess;
    private System.Windows.Forms.TextBox edtDBSettingsUserName;
    private System.Windows.Forms.Label label49;
    private System.Windows.Forms.Label labUserName;
    private System.Windows.Forms.TextBox edtDBSettingsPassword;
    private System.Windows.Forms.CheckBox cbxDbCleanInvalidChars;
    private System.Windows.Forms.Label labPassword;
    private System.Windows.Forms.TextBox edtDBSettingsDatabase;
    private System.Windows.Forms.Label labDatabase;
    private System.Windows.Forms.TabPage dbConnPage;
    private System.Windows.Forms.Label label52;
    /// <summary>
    /// The timeout, cursor-size and connection-count values on this part of the form are held in
    /// TextBoxes, so their contents are free text until something parses them.
    /// </summary>
    private System.Windows.Forms.TextBox txtRestExecTimeout;
    private System.Windows.Forms.Label labelExpandAdminExecTimeout;
    private System.Windows.Forms.TextBox txtExpandAdminExecTimeout;
    private System.Windows.Forms.Label labelCursorReadSize;
    private System.Windows.Forms.TextBox txtCursorReadSize;
    private System.Windows.Forms.Label label51;
    private System.Windows.Forms.TextBox txtDefaultExecTimeout;
    private System.Windows.Forms.Label label50;
    private System.Windows.Forms.TextBox txtAdifExecTimeout;
    private System.Windows.Forms.Label label32;
    private System.Windows.Forms.TextBox txtUIExecTimeout;
    private System.Windows.Forms.Label label39;
    private System.Windows.Forms.TextBox txtReportExecTimeout;
    private System.Windows.Forms.CheckBox cbxRequestBasedConn;
    private System.Windows.Forms.TabPage tabVars;
    /// <summary>
    /// The ListView has two declared columns, colVar and colValue. The _vars list at the end of the
    /// fields is a separate collection, and nothing in the constructor links the two.
    /// </summary>
    private System.Windows.Forms.ListView listVars;
    private System.Windows.Forms.ColumnHeader colVar;
    private System.Windows.Forms.ColumnHeader colValue;
    private System.Windows.Forms.Button btnVarDelete;
    private System.Windows.Forms.Button btnVarEdit;
    private System.Windows.Forms.Button btnVarNew;
    private System.Windows.Forms.TabPage tabLicenseTop;
    private System.Windows.Forms.TabControl tabLicense;
    private System.Windows.Forms.TabPage tabPageLicenseKey;
    private System.Windows.Forms.TabPage tabPageLicenseDetails;
    private System.Windows.Forms.TextBox txtLicenseDetails;
    private System.Windows.Forms.Label label43;
    private System.Windows.Forms.TextBox txtEventServerTime;
    private System.Windows.Forms.TextBox txtAdifServerTime;
    private System.Windows.Forms.Label label42;
    private System.Windows.Forms.Button btnVarImport;
    private System.Windows.Forms.Button btnVarExport;
    private System.Windows.Forms.CheckBox cbxRebuildIndicesOnServerStart;
    private System.Windows.Forms.Label label34;
    /// <summary>
    /// This is the only NumericUpDown among the fields. It constrains its value to a numeric range,
    /// unlike the TextBoxes used for other numbers on the form.
    /// </summary>
    private System.Windows.Forms.NumericUpDown edtLoggingEventId;
    private System.Windows.Forms.TabPage tabEmailSettings;
    private System.Windows.Forms.ComboBox cmbEmailMode;
    private System.Windows.Forms.Label labelEmailMode;
    private System.Windows.Forms.TextBox edtServerSettingsFailoverMailAccount;
    private System.Windows.Forms.TextBox edtServerSettingsTestMailAccount;
    private System.Windows.Forms.TextBox edtServerSettingsSystemMailAccount;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label labSystemMailAccount;
    private System.Windows.Forms.TextBox txtEmailServerTime;
    private System.Windows.Forms.Label label53;
    private System.Windows.Forms.TextBox txtMailsPerMinute;
    private System.Windows.Forms.TextBox edtOverviewSendEMailTimeout;
    private System.Windows.Forms.Label label33;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.CheckBox chkGenerateAlfaMM;
    private System.Windows.Forms.TabControl tabControl3;
    private System.Windows.Forms.TabPage tabPageSMTP;
    private System.Windows.Forms.TabPage tabPageAzure;
    private System.Windows.Forms.GroupBox groupBoxAzureApp;
    private System.Windows.Forms.Label lblAzureClientSecret;
    private System.Windows.Forms.TextBox edtAzureClientSecret;
    private System.Windows.Forms.Label lblAzureClientID;
    private System.Windows.Forms.TextBox edtAzureClientID;
    private System.Windows.Forms.Label lblAzureTenantID;
    private System.Windows.Forms.TextBox edtAzureTenantID;
    private System.Windows.Forms.GroupBox groupBoxProxy;
    private System.Windows.Forms.Label lblProxyUrl;
    private System.Windows.Forms.TextBox edtProxyUrl;
    private System.Windows.Forms.Label lblProxyDomain;
    private System.Windows.Forms.TextBox edtProxyDomain;
    private System.Windows.Forms.Label lblProxyPassword;
    private System.Windows.Forms.TextBox edtProxyPassword;
    private System.Windows.Forms.CheckBox chkBypassOnLocal;
    private System.Windows.Forms.Label lblProxyUser;
    private System.Windows.Forms.TextBox edtProxyUser;
    private System.Windows.Forms.Label lblSMTPHost;
    private System.Windows.Forms.CheckBox chkEnableSMTPAuthentication;
    private System.Windows.Forms.Label labelSMTPPassword;
    private System.Windows.Forms.TextBox edtSMTPPassword;
    private System.Windows.Forms.Label labelSMTPUser;
    private System.Windows.Forms.TextBox edtSMTPUser;
    private System.Windows.Forms.ComboBox cmbSSLMode;
    private System.Windows.Forms.Label labelSSLMode;
    private System.Windows.Forms.Label labelSMTPPort;
    private System.Windows.Forms.TextBox edtSMTPPort;
    private System.Windows.Forms.TextBox edtOverviewSMTPServer;
    private System.Windows.Forms.TabPage tabOverview;
    private System.Windows.Forms.TextBox edtOverviewRestServer;
    private System.Windows.Forms.TextBox edtOverviewSearchIndexDirectory;
    private System.Windows.Forms.TextBox edtOverviewWebServer;
    private System.Windows.Forms.TextBox edtOverviewHelpServer;
    private System.Windows.Forms.TextBox edtOverviewName;
    private System.Windows.Forms.Label label48;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.Button btnBrowseForDearchIndexDir;
    private System.Windows.Forms.Label labSearchIndexDirectory;
    private System.Windows.Forms.Label labWebServer;
    private System.Windows.Forms.Label labHelpServer;
    private System.Windows.Forms.Label labName;
    private System.Windows.Forms.TextBox edtSupportUrl;
    private System.Windows.Forms.Label label54;
    private System.Windows.Forms.TextBox edtSuggestionUrl;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.CheckBox cbxDbEncryptConnection;
    private System.Windows.Forms.TextBox edtCaption;
    private System.Windows.Forms.Label label55;
    private TableLayoutPanel tableLayoutPanel1;
    private Button btn_ImportLicenseFile;
    private Panel licenseDataPanel;
    private TextBox txt_EnvTypeValue;
    private Label lbl_EnvironmentTypeLabel;
    private TextBox txt_customerName;
    private Label lbl_CustomerName;
    private TextBox txt_LicenseType;
    private Label lbl_EnvironmentType;
    private Button btn_ClearLicense;
    private GroupBox groupBox4;
    private TableLayoutPanel tableLayoutPanel3;
    private CheckBox check_New_Design_Class;
    private CheckBox check_New_Design_Report;
    private CheckBox check_New_Design_Presentation;
    private CheckBox check_New_Design_Icon;
    private CheckBox check_New_Design_Publication;
    private CheckBox check_New_Design_Workflow;
    private CheckBox check_New_Design_Survey;
    private CheckBox check_New_Design_Diagram;
    private CheckBox check_New_Design_BusinessF;
    private CheckBox check_New_Design_Adif;
    private CheckBox check_New_Design_Admin;
    private CheckBox check_New_Design_Util;
    private CheckBox check_New_Design_ReusableElem;
    private CheckBox check_New_Design_DataWork;
    private GroupBox groupBox3;
    private TableLayoutPanel tableLayoutPanel2;
    /// <summary>
    /// These two RadioButtons sit next to checkboxes for the same area. Only the radio pair is
    /// mutually exclusive, and only if both share a parent, while each checkbox toggles on its own.
    /// </summary>
    private RadioButton radio_New_WorkSp_Fastlane;
    private RadioButton radio_New_WorkSp_Accelerator;
    private CheckBox check_New_WorkSp_EnterpriseArchitectire;
    private CheckBox check_New_WorkSp_StrategicPortfolio;
    private CheckBox check_New_WorkSp_ContractManagement;
    private CheckBox check_New_WorkSp_TargetArchitecture;
    private CheckBox check_New_WorkSp_LeanPortfolio;
    private CheckBox check_New_WorkSp_RiskManagement;
    private TextBox txtLicenseKey;
    private TextBox txt_LicenseValidUntil;
    private Label label57;
    private TextBox txt_LicensedVersion;
    private Label label56;
    private CheckBox check_Partner;
    private TextBox txt_InstTypeValue;
    private Label label58;
    private Panel panel3;
    private TextBox licenseInvalidWarning;
    private Label lblDbConMin;
    private TextBox txtDbConMin;
    private Label lblDbConMax;
    private TextBox txtDbConMax;
    /// <summary>
    /// The target-typed new() creates an empty List&lt;AlfaServerVar&gt; before the constructor
    /// body runs, so code reading it never sees null unless something reassigns it.
    /// </summary>
    private List<AlfaServerVar> _vars = new(); 

    /// <summary>
    /// msAlias must be non-null, because its SolutionCaption and Name are read to build the title.
    /// manager is only stored. The steps depend on their order: controls first, then the data set
    /// and grid, then the control lists, then stored state, translation, loading and the title.
    /// </summary>
    public AlfaAdminAliasDialog(AlfaMSAlias msAlias, AlfaMSAliasManager manager)
    {
      // Runs first because the next steps use control fields such as tabLoggingDetails, and
      // nothing else in the constructor assigns them.
      InitializeComponent();
      // The column is added and CreateDefaultInfo is called before any row is added, so each
      // AddRow call works against a data set that already has its single Name column. The level
      // rows are built only here, so the range is fixed for the life of the form.
      _levelRange = new AlfaDataSet();
      _levelRange.AddColumn("Name", AlfaValueType.Text, false);
      _levelRange.CreateDefaultInfo();
      // The rows are added in this sequence: Debug, Error, Warning, Information, None. Each AddRow
      // call returns the new row, whose Tag is set in the same statement, so no row is ever left
      // without its enum value.
      _levelRange.AddRow(LogLevelDepth.Debug.ToString()).Tag = LogLevelDepth.Debug;
      _levelRange.AddRow(LogLevelDepth.Error.ToString()).Tag = LogLevelDepth.Error;
      _levelRange.AddRow(LogLevelDepth.Warning.ToString()).Tag = LogLevelDepth.Warning;
      _levelRange.AddRow(LogLevelDepth.Information.ToString()).Tag = LogLevelDepth.Information;
      _levelRange.AddRow(LogLevelDepth.None.ToString()).Tag = LogLevelDepth.None;
      // The grid is created and docked before it is added to the page, so it takes the page's full
      // client area as soon as it becomes a child of tabLoggingDetails.
      _logConfigGrid = new AlfaGrid();
      _logConfigGrid.Dock = DockStyle.Fill;
      tabLoggingDetails.Controls.Add(_logConfigGrid);

      // Both calls run before alias and manager are stored, so during these calls those two fields
      // are still null. Any use of the alias inside them would find nothing yet.
      GetRemoteDisabledControls();
      GetEnforceSecDisabledControls();
      // With Name "Prod" and SolutionCaption "Sales" the title becomes "Prod : Sales". With a null
      // or empty SolutionCaption it is just "Prod". The value is only computed here and applied at
      // the end of the constructor.
      string head = String.IsNullOrEmpty(msAlias.SolutionCaption) ? msAlias.Name : $"{msAlias.Name} : {msAlias.SolutionCaption}";

      // Both fields are stored before GetFromAlias runs, so that call sees them set rather than
      // null.
      this.alias = msAlias;
      this.manager = manager;
      // By this point _logConfigGrid is already a child of tabLoggingDetails, so the grid is part
      // of the form's control tree when the form is passed in.
      FormsTr.TranslateControl(this);

      // Runs after translation and after the fields are stored, so anything it writes into the
      // controls comes after TranslateControl has already run.
      GetFromAlias();

      // Assigned last, so this caption replaces any Text that InitializeComponent,
      // TranslateControl or GetFromAlias set on the form earlier.
      Text = head;

    }
  }

}
