namespace ZalraNo
{
    public partial class AlfaAdminAliasDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panel1 = new System.Windows.Forms.Panel();
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            loggingErrorProvider = new System.Windows.Forms.ErrorProvider(components);
            tabLicenseTop = new System.Windows.Forms.TabPage();
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            btn_ImportLicenseFile = new System.Windows.Forms.Button();
            btn_ClearLicense = new System.Windows.Forms.Button();
            licenseDataPanel = new System.Windows.Forms.Panel();
            licenseInvalidWarning = new System.Windows.Forms.TextBox();
            txt_InstTypeValue = new System.Windows.Forms.TextBox();
            label58 = new System.Windows.Forms.Label();
            txt_LicenseValidUntil = new System.Windows.Forms.TextBox();
            label57 = new System.Windows.Forms.Label();
            txtLicenseKey = new System.Windows.Forms.TextBox();
            groupBox4 = new System.Windows.Forms.GroupBox();
            tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            check_New_Design_Class = new System.Windows.Forms.CheckBox();
            check_New_Design_Report = new System.Windows.Forms.CheckBox();
            check_New_Design_Presentation = new System.Windows.Forms.CheckBox();
            check_New_Design_Icon = new System.Windows.Forms.CheckBox();
            check_New_Design_Publication = new System.Windows.Forms.CheckBox();
            check_New_Design_Workflow = new System.Windows.Forms.CheckBox();
            check_New_Design_Survey = new System.Windows.Forms.CheckBox();
            check_New_Design_Diagram = new System.Windows.Forms.CheckBox();
            check_New_Design_BusinessF = new System.Windows.Forms.CheckBox();
            check_New_Design_Adif = new System.Windows.Forms.CheckBox();
            check_New_Design_Admin = new System.Windows.Forms.CheckBox();
            check_New_Design_Util = new System.Windows.Forms.CheckBox();
            check_New_Design_ReusableElem = new System.Windows.Forms.CheckBox();
            check_New_Design_DataWork = new System.Windows.Forms.CheckBox();
            groupBox3 = new System.Windows.Forms.GroupBox();
            tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            radio_New_WorkSp_Fastlane = new System.Windows.Forms.RadioButton();
            radio_New_WorkSp_Accelerator = new System.Windows.Forms.RadioButton();
            check_New_WorkSp_EnterpriseArchitectire = new System.Windows.Forms.CheckBox();
            check_New_WorkSp_StrategicPortfolio = new System.Windows.Forms.CheckBox();
            check_New_WorkSp_ContractManagement = new System.Windows.Forms.CheckBox();
            check_New_WorkSp_TargetArchitecture = new System.Windows.Forms.CheckBox();
            check_New_WorkSp_LeanPortfolio = new System.Windows.Forms.CheckBox();
            check_New_WorkSp_RiskManagement = new System.Windows.Forms.CheckBox();
            txt_LicenseType = new System.Windows.Forms.TextBox();
            lbl_EnvironmentType = new System.Windows.Forms.Label();
            txt_EnvTypeValue = new System.Windows.Forms.TextBox();
            lbl_EnvironmentTypeLabel = new System.Windows.Forms.Label();
            txt_customerName = new System.Windows.Forms.TextBox();
            lbl_CustomerName = new System.Windows.Forms.Label();
            panel3 = new System.Windows.Forms.Panel();
            txt_LicensedVersion = new System.Windows.Forms.TextBox();
            label56 = new System.Windows.Forms.Label();
            check_Partner = new System.Windows.Forms.CheckBox();
            tabVars = new System.Windows.Forms.TabPage();
            btnVarImport = new System.Windows.Forms.Button();
            btnVarExport = new System.Windows.Forms.Button();
            listVars = new System.Windows.Forms.ListView();
            colVar = new System.Windows.Forms.ColumnHeader();
            colValue = new System.Windows.Forms.ColumnHeader();
            btnVarDelete = new System.Windows.Forms.Button();
            btnVarEdit = new System.Windows.Forms.Button();
            btnVarNew = new System.Windows.Forms.Button();
            tabDatabaseSettings = new System.Windows.Forms.TabPage();
            dbTab = new System.Windows.Forms.TabControl();
            dbGeneralPage = new System.Windows.Forms.TabPage();
            cbxRebuildIndicesOnServerStart = new System.Windows.Forms.CheckBox();
            cmbDbAccess = new System.Windows.Forms.ComboBox();
            edtDBSettingsUserName = new System.Windows.Forms.TextBox();
            label49 = new System.Windows.Forms.Label();
            labUserName = new System.Windows.Forms.Label();
            cbxDbEncryptConnection = new System.Windows.Forms.CheckBox();
            edtDBSettingsPassword = new System.Windows.Forms.TextBox();
            cbxDbCleanInvalidChars = new System.Windows.Forms.CheckBox();
            labPassword = new System.Windows.Forms.Label();
            edtDBSettingsDatabase = new System.Windows.Forms.TextBox();
            labDatabase = new System.Windows.Forms.Label();
            dbConnPage = new System.Windows.Forms.TabPage();
            label52 = new System.Windows.Forms.Label();
            txtRestExecTimeout = new System.Windows.Forms.TextBox();
            labelExpandAdminExecTimeout = new System.Windows.Forms.Label();
            txtExpandAdminExecTimeout = new System.Windows.Forms.TextBox();
            labelCursorReadSize = new System.Windows.Forms.Label();
            txtCursorReadSize = new System.Windows.Forms.TextBox();
            label51 = new System.Windows.Forms.Label();
            txtDefaultExecTimeout = new System.Windows.Forms.TextBox();
            label50 = new System.Windows.Forms.Label();
            txtAdifExecTimeout = new System.Windows.Forms.TextBox();
            label32 = new System.Windows.Forms.Label();
            txtUIExecTimeout = new System.Windows.Forms.TextBox();
            label39 = new System.Windows.Forms.Label();
            txtReportExecTimeout = new System.Windows.Forms.TextBox();
            cbxRequestBasedConn = new System.Windows.Forms.CheckBox();
            tabUserPasswordSettings = new System.Windows.Forms.TabPage();
            label44 = new System.Windows.Forms.Label();
            edtMaxRegeneratedPwd = new System.Windows.Forms.TextBox();
            edtUserPwdMinSpecialChars = new System.Windows.Forms.TextBox();
            edtUserPwdMinDigits = new System.Windows.Forms.TextBox();
            edtUserPwdMinUpperCaseLetters = new System.Windows.Forms.TextBox();
            edtUserPwdMinLowerCaseLetters = new System.Windows.Forms.TextBox();
            edtUserPwdRecentPwdNumber = new System.Windows.Forms.TextBox();
            edtUserPwdMinPwdLen = new System.Windows.Forms.TextBox();
            edtUserPwdInterval = new System.Windows.Forms.TextBox();
            cbxEnableForgotPass = new System.Windows.Forms.CheckBox();
            cbxUserPwdEnforcePwdCriteria = new System.Windows.Forms.CheckBox();
            labMinSpecialChars = new System.Windows.Forms.Label();
            cbxRandomPasswordPerBlock = new System.Windows.Forms.CheckBox();
            labMinDigits = new System.Windows.Forms.Label();
            labMinUpperCaseLetters = new System.Windows.Forms.Label();
            labMinLowerCaseLetters = new System.Windows.Forms.Label();
            labRecentPwdNumber = new System.Windows.Forms.Label();
            labMinPwdLength = new System.Windows.Forms.Label();
            labInterval = new System.Windows.Forms.Label();
            tabClientSettings = new System.Windows.Forms.TabPage();
            tabControl2 = new System.Windows.Forms.TabControl();
            tabPage1 = new System.Windows.Forms.TabPage();
            cbxClientSettingsSaveRecentObjects = new System.Windows.Forms.CheckBox();
            tabPage3 = new System.Windows.Forms.TabPage();
            label28 = new System.Windows.Forms.Label();
            edtRequestCredentialsUrl = new System.Windows.Forms.TextBox();
            certFormat = new System.Windows.Forms.ComboBox();
            label26 = new System.Windows.Forms.Label();
            authLogFile = new System.Windows.Forms.TextBox();
            label5 = new System.Windows.Forms.Label();
            certSuffix = new System.Windows.Forms.TextBox();
            authenticationModes = new System.Windows.Forms.ComboBox();
            label12 = new System.Windows.Forms.Label();
            label24 = new System.Windows.Forms.Label();
            certPrefix = new System.Windows.Forms.TextBox();
            httpVariable = new System.Windows.Forms.TextBox();
            label13 = new System.Windows.Forms.Label();
            certAttr = new System.Windows.Forms.TextBox();
            label23 = new System.Windows.Forms.Label();
            label14 = new System.Windows.Forms.Label();
            authenticationExtSrc = new System.Windows.Forms.TextBox();
            label16 = new System.Windows.Forms.Label();
            label17 = new System.Windows.Forms.Label();
            label19 = new System.Windows.Forms.Label();
            authenticationMethod = new System.Windows.Forms.TextBox();
            authenticationSiteServer = new System.Windows.Forms.RadioButton();
            authenticationSiteClient = new System.Windows.Forms.RadioButton();
            tabPage2 = new System.Windows.Forms.TabPage();
            actualizationModes = new System.Windows.Forms.ComboBox();
            label3 = new System.Windows.Forms.Label();
            label22 = new System.Windows.Forms.Label();
            actualizationExtSrc = new System.Windows.Forms.TextBox();
            label20 = new System.Windows.Forms.Label();
            actualizationSiteServer = new System.Windows.Forms.RadioButton();
            actualizationSiteClient = new System.Windows.Forms.RadioButton();
            label18 = new System.Windows.Forms.Label();
            compoundIDProp = new System.Windows.Forms.TextBox();
            label15 = new System.Windows.Forms.Label();
            actualizationMethod = new System.Windows.Forms.TextBox();
            tabPage4 = new System.Windows.Forms.TabPage();
            label4 = new System.Windows.Forms.Label();
            authorizationMethod = new System.Windows.Forms.TextBox();
            authorizationXmlObject = new System.Windows.Forms.TextBox();
            label21 = new System.Windows.Forms.Label();
            tabServerSettings = new System.Windows.Forms.TabPage();
            tabControl1 = new System.Windows.Forms.TabControl();
            tabGeneral = new System.Windows.Forms.TabPage();
            label43 = new System.Windows.Forms.Label();
            txtEventServerTime = new System.Windows.Forms.TextBox();
            txtAdifServerTime = new System.Windows.Forms.TextBox();
            label42 = new System.Windows.Forms.Label();
            cbxTeamsWebhookNoAuth = new System.Windows.Forms.CheckBox();
            edtDocStoragePath = new System.Windows.Forms.TextBox();
            cbxAllowRuntimeFonts = new System.Windows.Forms.CheckBox();
            cbxUseReadOnlyUserForReport = new System.Windows.Forms.CheckBox();
            cbxCollaboration = new System.Windows.Forms.CheckBox();
            cbxTrackUserLogin = new System.Windows.Forms.CheckBox();
            cbxBroadcasting = new System.Windows.Forms.CheckBox();
            cbxControlClientAliases = new System.Windows.Forms.CheckBox();
            cbxStackedWizards = new System.Windows.Forms.CheckBox();
            cbxServerSettingsAllowEditObjectColors = new System.Windows.Forms.CheckBox();
            cbxAudit = new System.Windows.Forms.CheckBox();
            cbxServerSettingsRecpProfileExpressViews = new System.Windows.Forms.CheckBox();
            btnBrowseDocStoragePath = new System.Windows.Forms.Button();
            labDocStorageType = new System.Windows.Forms.Label();
            labDocStoragePath = new System.Windows.Forms.Label();
            cmbDocStorageType = new System.Windows.Forms.ComboBox();
            lblHistoryUserName = new System.Windows.Forms.Label();
            cmbHistoryUserName = new System.Windows.Forms.ComboBox();
            cbxServerSettingsSendWebMessageDirect = new System.Windows.Forms.CheckBox();
            tabSecurity = new System.Windows.Forms.TabPage();
            cbxEnableToOwn = new System.Windows.Forms.CheckBox();
            cbxValidateSqlInjection = new System.Windows.Forms.CheckBox();
            btnSolCertPathFolderSelector = new System.Windows.Forms.Button();
            label35 = new System.Windows.Forms.Label();
            edtSolutionCertPath = new System.Windows.Forms.TextBox();
            edtMaxFailedLogins = new System.Windows.Forms.TextBox();
            label30 = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            cmbExternalAccess = new System.Windows.Forms.ComboBox();
            cbxServerSettingsAllowRelogin = new System.Windows.Forms.CheckBox();
            cbxServerSettingsIgnoreUserDomain = new System.Windows.Forms.CheckBox();
            cbxServerSettingsAllowAnonymousUsers = new System.Windows.Forms.CheckBox();
            tabLogging = new System.Windows.Forms.TabPage();
            grpWindowsEvents = new System.Windows.Forms.GroupBox();
            label34 = new System.Windows.Forms.Label();
            edtLoggingEventId = new System.Windows.Forms.NumericUpDown();
            label31 = new System.Windows.Forms.Label();
            edtLoggingSourceName = new System.Windows.Forms.TextBox();
            grpBoxFileLogging = new System.Windows.Forms.GroupBox();
            cmbLogSuffix = new System.Windows.Forms.ComboBox();
            edtLogMaxTime = new System.Windows.Forms.TextBox();
            label47 = new System.Windows.Forms.Label();
            label46 = new System.Windows.Forms.Label();
            edtLogMaxSize = new System.Windows.Forms.TextBox();
            label45 = new System.Windows.Forms.Label();
            lblLogFilePath = new System.Windows.Forms.Label();
            edtLogFile = new System.Windows.Forms.TextBox();
            btnTraceFileName = new System.Windows.Forms.Button();
            grpBoxSeqLogging = new System.Windows.Forms.GroupBox();
            lblExternalLogSelector = new System.Windows.Forms.Label();
            cmbExternalLogType = new System.Windows.Forms.ComboBox();
            label40 = new System.Windows.Forms.Label();
            cmbRunningEnv = new System.Windows.Forms.ComboBox();
            lblSeqServerUrl = new System.Windows.Forms.Label();
            edtSeqServerUrl = new System.Windows.Forms.TextBox();
            label41 = new System.Windows.Forms.Label();
            edtSeqAccessKey = new System.Windows.Forms.TextBox();
            cbxActivateLogging = new System.Windows.Forms.CheckBox();
            tabLoggingDetails = new System.Windows.Forms.TabPage();
            tabTracking = new System.Windows.Forms.TabPage();
            cbxPresTrackUserID = new System.Windows.Forms.CheckBox();
            cbxArchiveRestorePresUsage = new System.Windows.Forms.CheckBox();
            cmbPresUsageTrack = new System.Windows.Forms.ComboBox();
            label38 = new System.Windows.Forms.Label();
            txtTrackPresUsageConn = new System.Windows.Forms.TextBox();
            edtTrackUsageDir = new System.Windows.Forms.TextBox();
            label37 = new System.Windows.Forms.Label();
            btnTrackUsageDir = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            cbxTrackUsage = new System.Windows.Forms.CheckBox();
            tabPage5 = new System.Windows.Forms.TabPage();
            label36 = new System.Windows.Forms.Label();
            labAPIAccess = new System.Windows.Forms.CheckedListBox();
            chkRestApiV2Enabled = new System.Windows.Forms.CheckBox();
            tabEmailSettings = new System.Windows.Forms.TabPage();
            tabControl3 = new System.Windows.Forms.TabControl();
            tabPageSMTP = new System.Windows.Forms.TabPage();
            lblSMTPHost = new System.Windows.Forms.Label();
            chkEnableSMTPAuthentication = new System.Windows.Forms.CheckBox();
            labelSMTPPassword = new System.Windows.Forms.Label();
            edtSMTPPassword = new System.Windows.Forms.TextBox();
            labelSMTPUser = new System.Windows.Forms.Label();
            edtSMTPUser = new System.Windows.Forms.TextBox();
            cmbSSLMode = new System.Windows.Forms.ComboBox();
            labelSSLMode = new System.Windows.Forms.Label();
            labelSMTPPort = new System.Windows.Forms.Label();
            edtSMTPPort = new System.Windows.Forms.TextBox();
            edtOverviewSMTPServer = new System.Windows.Forms.TextBox();
            tabPageAzure = new System.Windows.Forms.TabPage();
            groupBoxAzureApp = new System.Windows.Forms.GroupBox();
            lblAzureClientSecret = new System.Windows.Forms.Label();
            edtAzureClientSecret = new System.Windows.Forms.TextBox();
            lblAzureClientID = new System.Windows.Forms.Label();
            edtAzureClientID = new System.Windows.Forms.TextBox();
            lblAzureTenantID = new System.Windows.Forms.Label();
            edtAzureTenantID = new System.Windows.Forms.TextBox();
            groupBoxProxy = new System.Windows.Forms.GroupBox();
            lblProxyUrl = new System.Windows.Forms.Label();
            edtProxyUrl = new System.Windows.Forms.TextBox();
            lblProxyDomain = new System.Windows.Forms.Label();
            edtProxyDomain = new System.Windows.Forms.TextBox();
            lblProxyPassword = new System.Windows.Forms.Label();
            edtProxyPassword = new System.Windows.Forms.TextBox();
            chkBypassOnLocal = new System.Windows.Forms.CheckBox();
            lblProxyUser = new System.Windows.Forms.Label();
            edtProxyUser = new System.Windows.Forms.TextBox();
            cmbEmailMode = new System.Windows.Forms.ComboBox();
            labelEmailMode = new System.Windows.Forms.Label();
            edtServerSettingsFailoverMailAccount = new System.Windows.Forms.TextBox();
            edtServerSettingsTestMailAccount = new System.Windows.Forms.TextBox();
            edtServerSettingsSystemMailAccount = new System.Windows.Forms.TextBox();
            label11 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            labSystemMailAccount = new System.Windows.Forms.Label();
            txtEmailServerTime = new System.Windows.Forms.TextBox();
            label53 = new System.Windows.Forms.Label();
            txtMailsPerMinute = new System.Windows.Forms.TextBox();
            edtOverviewSendEMailTimeout = new System.Windows.Forms.TextBox();
            label33 = new System.Windows.Forms.Label();
            label10 = new System.Windows.Forms.Label();
            tabMMDesign = new System.Windows.Forms.TabPage();
            chkGenerateAlfaMM = new System.Windows.Forms.CheckBox();
            chkScanUploadedFilesForMalware = new System.Windows.Forms.CheckBox();
            chkEnableMasterDatabaseConfig = new System.Windows.Forms.CheckBox();
            cbxMasterUpdateFileBasedPermitted = new System.Windows.Forms.CheckBox();
            label29 = new System.Windows.Forms.Label();
            cmbMasterUpdateMode = new System.Windows.Forms.ComboBox();
            cmbMasterAlias = new System.Windows.Forms.ComboBox();
            label27 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            txtTestWebServ = new System.Windows.Forms.TextBox();
            mmDesignTrackChangesPeriod = new System.Windows.Forms.TextBox();
            label25 = new System.Windows.Forms.Label();
            mmDesignTrackChanges = new System.Windows.Forms.CheckBox();
            tabControl = new System.Windows.Forms.TabControl();
            tabOverview = new System.Windows.Forms.TabPage();
            edtSupportUrl = new System.Windows.Forms.TextBox();
            label54 = new System.Windows.Forms.Label();
            edtSuggestionUrl = new System.Windows.Forms.TextBox();
            label6 = new System.Windows.Forms.Label();
            edtOverviewRestServer = new System.Windows.Forms.TextBox();
            edtOverviewSearchIndexDirectory = new System.Windows.Forms.TextBox();
            edtOverviewWebServer = new System.Windows.Forms.TextBox();
            edtOverviewHelpServer = new System.Windows.Forms.TextBox();
            edtOverviewName = new System.Windows.Forms.TextBox();
            edtCaption = new System.Windows.Forms.TextBox();
            label55 = new System.Windows.Forms.Label();
            label48 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            btnBrowseForDearchIndexDir = new System.Windows.Forms.Button();
            labSearchIndexDirectory = new System.Windows.Forms.Label();
            labWebServer = new System.Windows.Forms.Label();
            labHelpServer = new System.Windows.Forms.Label();
            labName = new System.Windows.Forms.Label();
            txtDbConMin = new System.Windows.Forms.TextBox();
            lblDbConMin = new System.Windows.Forms.Label();
            lblDbConMax = new System.Windows.Forms.Label();
            txtDbConMax = new System.Windows.Forms.TextBox();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)loggingErrorProvider).BeginInit();
            tabLicenseTop.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            licenseDataPanel.SuspendLayout();
            groupBox4.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            groupBox3.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            panel3.SuspendLayout();
            tabVars.SuspendLayout();
            tabDatabaseSettings.SuspendLayout();
            dbTab.SuspendLayout();
            dbGeneralPage.SuspendLayout();
            dbConnPage.SuspendLayout();
            tabUserPasswordSettings.SuspendLayout();
            tabClientSettings.SuspendLayout();
            tabControl2.SuspendLayout();
            tabPage1.SuspendLayout();
            tabPage3.SuspendLayout();
            tabPage2.SuspendLayout();
            tabPage4.SuspendLayout();
            tabServerSettings.SuspendLayout();
            tabControl1.SuspendLayout();
            tabGeneral.SuspendLayout();
            tabSecurity.SuspendLayout();
            tabLogging.SuspendLayout();
            grpWindowsEvents.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)edtLoggingEventId).BeginInit();
            grpBoxFileLogging.SuspendLayout();
            grpBoxSeqLogging.SuspendLayout();
            tabTracking.SuspendLayout();
            tabPage5.SuspendLayout();
            tabEmailSettings.SuspendLayout();
            tabControl3.SuspendLayout();
            tabPageSMTP.SuspendLayout();
            tabPageAzure.SuspendLayout();
            groupBoxAzureApp.SuspendLayout();
            groupBoxProxy.SuspendLayout();
            tabMMDesign.SuspendLayout();
            tabControl.SuspendLayout();
            tabOverview.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(btnOK);
            panel1.Controls.Add(btnCancel);
            panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(0, 782);
            panel1.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(1229, 88);
            panel1.TabIndex = 0;
            // 
            // btnOK
            // 
            btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnOK.Location = new System.Drawing.Point(943, 22);
            btnOK.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(126, 45);
            btnOK.TabIndex = 40;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnCancel.Location = new System.Drawing.Point(1077, 22);
            btnCancel.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(126, 45);
            btnCancel.TabIndex = 39;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // loggingErrorProvider
            // 
            loggingErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            loggingErrorProvider.ContainerControl = this;
            // 
            // tabLicenseTop
            // 
            tabLicenseTop.Controls.Add(tableLayoutPanel1);
            tabLicenseTop.Location = new System.Drawing.Point(4, 34);
            tabLicenseTop.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            tabLicenseTop.Name = "tabLicenseTop";
            tabLicenseTop.Padding = new System.Windows.Forms.Padding(6, 5, 6, 5);
            tabLicenseTop.Size = new System.Drawing.Size(1221, 744);
            tabLicenseTop.TabIndex = 79;
            tabLicenseTop.Text = "License";
            tabLicenseTop.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.002495F));
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 49.997505F));
            tableLayoutPanel1.Controls.Add(btn_ImportLicenseFile, 0, 0);
            tableLayoutPanel1.Controls.Add(btn_ClearLicense, 2, 0);
            tableLayoutPanel1.Controls.Add(licenseDataPanel, 0, 1);
            tableLayoutPanel1.Controls.Add(panel3, 1, 0);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(6, 5);
            tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            tableLayoutPanel1.Size = new System.Drawing.Size(1209, 734);
            tableLayoutPanel1.TabIndex = 1;
            // 
            // btn_ImportLicenseFile
            // 
            btn_ImportLicenseFile.Dock = System.Windows.Forms.DockStyle.Fill;
            btn_ImportLicenseFile.Location = new System.Drawing.Point(4, 5);
            btn_ImportLicenseFile.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            btn_ImportLicenseFile.Name = "btn_ImportLicenseFile";
            btn_ImportLicenseFile.Size = new System.Drawing.Size(254, 38);
            btn_ImportLicenseFile.TabIndex = 0;
            btn_ImportLicenseFile.Text = "Import License File";
            btn_ImportLicenseFile.UseVisualStyleBackColor = true;
            btn_ImportLicenseFile.Click += btn_ImportLicenseFileClick;
            // 
            // btn_ClearLicense
            // 
            btn_ClearLicense.Dock = System.Windows.Forms.DockStyle.Fill;
            btn_ClearLicense.Location = new System.Drawing.Point(950, 5);
            btn_ClearLicense.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            btn_ClearLicense.Name = "btn_ClearLicense";
            btn_ClearLicense.Size = new System.Drawing.Size(255, 38);
            btn_ClearLicense.TabIndex = 2;
            btn_ClearLicense.Text = "Clear License";
            btn_ClearLicense.UseVisualStyleBackColor = true;
            btn_ClearLicense.Click += btn_ClearLicense_Click;
            // 
            // licenseDataPanel
            // 
            tableLayoutPanel1.SetColumnSpan(licenseDataPanel, 3);
            licenseDataPanel.Controls.Add(licenseInvalidWarning);
            licenseDataPanel.Controls.Add(txt_InstTypeValue);
            licenseDataPanel.Controls.Add(label58);
            licenseDataPanel.Controls.Add(txt_LicenseValidUntil);
            licenseDataPanel.Controls.Add(label57);
            licenseDataPanel.Controls.Add(txtLicenseKey);
            licenseDataPanel.Controls.Add(groupBox4);
            licenseDataPanel.Controls.Add(groupBox3);
            licenseDataPanel.Controls.Add(txt_LicenseType);
            licenseDataPanel.Controls.Add(lbl_EnvironmentType);
            licenseDataPanel.Controls.Add(txt_EnvTypeValue);
            licenseDataPanel.Controls.Add(lbl_EnvironmentTypeLabel);
            licenseDataPanel.Controls.Add(txt_customerName);
            licenseDataPanel.Controls.Add(lbl_CustomerName);
            licenseDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            licenseDataPanel.Location = new System.Drawing.Point(4, 53);
            licenseDataPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            licenseDataPanel.Name = "licenseDataPanel";
            licenseDataPanel.Size = new System.Drawing.Size(1201, 676);
            licenseDataPanel.TabIndex = 1;
            // 
            // licenseInvalidWarning
            // 
            licenseInvalidWarning.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            licenseInvalidWarning.Enabled = false;
            licenseInvalidWarning.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
            licenseInvalidWarning.ForeColor = System.Drawing.Color.Red;
            licenseInvalidWarning.Location = new System.Drawing.Point(161, 313);
            licenseInvalidWarning.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            licenseInvalidWarning.MinimumSize = new System.Drawing.Size(898, 47);
            licenseInvalidWarning.Multiline = true;
            licenseInvalidWarning.Name = "licenseInvalidWarning";
            licenseInvalidWarning.ReadOnly = true;
            licenseInvalidWarning.Size = new System.Drawing.Size(902, 56);
            licenseInvalidWarning.TabIndex = 16;
            licenseInvalidWarning.Text = "Error: License is not valid.";
            licenseInvalidWarning.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            licenseInvalidWarning.Visible = false;
            // 
            // txt_InstTypeValue
            // 
            txt_InstTypeValue.Location = new System.Drawing.Point(593, 60);
            txt_InstTypeValue.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            txt_InstTypeValue.Name = "txt_InstTypeValue";
            txt_InstTypeValue.ReadOnly = true;
            txt_InstTypeValue.Size = new System.Drawing.Size(207, 31);
            txt_InstTypeValue.TabIndex = 15;
            // 
            // label58
            // 
            label58.AutoSize = true;
            label58.Location = new System.Drawing.Point(473, 65);
            label58.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            label58.Name = "label58";
            label58.Size = new System.Drawing.Size(119, 25);
            label58.TabIndex = 14;
            label58.Text = "Instance Type";
            // 
            // txt_LicenseValidUntil
            // 
            txt_LicenseValidUntil.Location = new System.Drawing.Point(906, 62);
            txt_LicenseValidUntil.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            txt_LicenseValidUntil.Name = "txt_LicenseValidUntil";
            txt_LicenseValidUntil.ReadOnly = true;
            txt_LicenseValidUntil.Size = new System.Drawing.Size(280, 31);
            txt_LicenseValidUntil.TabIndex = 12;
            // 
            // label57
            // 
            label57.AutoSize = true;
            label57.Location = new System.Drawing.Point(811, 67);
            label57.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            label57.Name = "label57";
            label57.Size = new System.Drawing.Size(91, 25);
            label57.TabIndex = 11;
            label57.Text = "Valid Until";
            // 
            // txtLicenseKey
            // 
            txtLicenseKey.Location = new System.Drawing.Point(927, 137);
            txtLicenseKey.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            txtLicenseKey.Multiline = true;
            txtLicenseKey.Name = "txtLicenseKey";
            txtLicenseKey.ReadOnly = true;
            txtLicenseKey.Size = new System.Drawing.Size(258, 509);
            txtLicenseKey.TabIndex = 8;
            txtLicenseKey.Visible = false;
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(tableLayoutPanel3);
            groupBox4.Enabled = false;
            groupBox4.Location = new System.Drawing.Point(10, 330);
            groupBox4.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            groupBox4.Name = "groupBox4";
            groupBox4.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            groupBox4.Size = new System.Drawing.Size(903, 323);
            groupBox4.TabIndex = 7;
            groupBox4.TabStop = false;
            groupBox4.Text = "Include Designers";
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.ColumnCount = 2;
            tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel3.Controls.Add(check_New_Design_Class, 0, 0);
            tableLayoutPanel3.Controls.Add(check_New_Design_Report, 1, 0);
            tableLayoutPanel3.Controls.Add(check_New_Design_Presentation, 0, 1);
            tableLayoutPanel3.Controls.Add(check_New_Design_Icon, 1, 1);
            tableLayoutPanel3.Controls.Add(check_New_Design_Publication, 0, 2);
            tableLayoutPanel3.Controls.Add(check_New_Design_Workflow, 1, 2);
            tableLayoutPanel3.Controls.Add(check_New_Design_Survey, 0, 3);
            tableLayoutPanel3.Controls.Add(check_New_Design_Diagram, 1, 3);
            tableLayoutPanel3.Controls.Add(check_New_Design_BusinessF, 0, 4);
            tableLayoutPanel3.Controls.Add(check_New_Design_Adif, 1, 4);
            tableLayoutPanel3.Controls.Add(check_New_Design_Admin, 0, 5);
            tableLayoutPanel3.Controls.Add(check_New_Design_Util, 1, 6);
            tableLayoutPanel3.Controls.Add(check_New_Design_ReusableElem, 0, 6);
            tableLayoutPanel3.Controls.Add(check_New_Design_DataWork, 1, 5);
            tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel3.Location = new System.Drawing.Point(4, 29);
            tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 7;
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 14.285714F));
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 14.285714F));
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 14.285714F));
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 14.285714F));
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 14.285714F));
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 14.285714F));
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 14.285714F));
            tableLayoutPanel3.Size = new System.Drawing.Size(895, 289);
            tableLayoutPanel3.TabIndex = 0;
            // 
            // check_New_Design_Class
            // 
            check_New_Design_Class.AutoSize = true;
            check_New_Design_Class.Location = new System.Drawing.Point(4, 5);
            check_New_Design_Class.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Class.Name = "check_New_Design_Class";
            check_New_Design_Class.Size = new System.Drawing.Size(78, 29);
            check_New_Design_Class.TabIndex = 0;
            check_New_Design_Class.Text = "Class";
            check_New_Design_Class.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_Report
            // 
            check_New_Design_Report.AutoSize = true;
            check_New_Design_Report.Location = new System.Drawing.Point(451, 5);
            check_New_Design_Report.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Report.Name = "check_New_Design_Report";
            check_New_Design_Report.Size = new System.Drawing.Size(91, 29);
            check_New_Design_Report.TabIndex = 1;
            check_New_Design_Report.Text = "Report";
            check_New_Design_Report.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_Presentation
            // 
            check_New_Design_Presentation.AutoSize = true;
            check_New_Design_Presentation.Location = new System.Drawing.Point(4, 46);
            check_New_Design_Presentation.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Presentation.Name = "check_New_Design_Presentation";
            check_New_Design_Presentation.Size = new System.Drawing.Size(192, 29);
            check_New_Design_Presentation.TabIndex = 2;
            check_New_Design_Presentation.Text = "Presentation Model";
            check_New_Design_Presentation.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_Icon
            // 
            check_New_Design_Icon.AutoSize = true;
            check_New_Design_Icon.Location = new System.Drawing.Point(451, 46);
            check_New_Design_Icon.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Icon.Name = "check_New_Design_Icon";
            check_New_Design_Icon.Size = new System.Drawing.Size(72, 29);
            check_New_Design_Icon.TabIndex = 3;
            check_New_Design_Icon.Text = "Icon";
            check_New_Design_Icon.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_Publication
            // 
            check_New_Design_Publication.AutoSize = true;
            check_New_Design_Publication.Location = new System.Drawing.Point(4, 87);
            check_New_Design_Publication.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Publication.Name = "check_New_Design_Publication";
            check_New_Design_Publication.Size = new System.Drawing.Size(125, 29);
            check_New_Design_Publication.TabIndex = 4;
            check_New_Design_Publication.Text = "Publication";
            check_New_Design_Publication.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_Workflow
            // 
            check_New_Design_Workflow.AutoSize = true;
            check_New_Design_Workflow.Location = new System.Drawing.Point(451, 87);
            check_New_Design_Workflow.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Workflow.Name = "check_New_Design_Workflow";
            check_New_Design_Workflow.Size = new System.Drawing.Size(114, 29);
            check_New_Design_Workflow.TabIndex = 5;
            check_New_Design_Workflow.Text = "Workflow";
            check_New_Design_Workflow.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_Survey
            // 
            check_New_Design_Survey.AutoSize = true;
            check_New_Design_Survey.Location = new System.Drawing.Point(4, 128);
            check_New_Design_Survey.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Survey.Name = "check_New_Design_Survey";
            check_New_Design_Survey.Size = new System.Drawing.Size(91, 29);
            check_New_Design_Survey.TabIndex = 6;
            check_New_Design_Survey.Text = "Survey";
            check_New_Design_Survey.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_Diagram
            // 
            check_New_Design_Diagram.AutoSize = true;
            check_New_Design_Diagram.Location = new System.Drawing.Point(451, 128);
            check_New_Design_Diagram.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Diagram.Name = "check_New_Design_Diagram";
            check_New_Design_Diagram.Size = new System.Drawing.Size(162, 29);
            check_New_Design_Diagram.TabIndex = 7;
            check_New_Design_Diagram.Text = "Diagram Model";
            check_New_Design_Diagram.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_BusinessF
            // 
            check_New_Design_BusinessF.AutoSize = true;
            check_New_Design_BusinessF.Location = new System.Drawing.Point(4, 169);
            check_New_Design_BusinessF.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_BusinessF.Name = "check_New_Design_BusinessF";
            check_New_Design_BusinessF.Size = new System.Drawing.Size(178, 29);
            check_New_Design_BusinessF.TabIndex = 8;
            check_New_Design_BusinessF.Text = "Business Function";
            check_New_Design_BusinessF.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_Adif
            // 
            check_New_Design_Adif.AutoSize = true;
            check_New_Design_Adif.Location = new System.Drawing.Point(451, 169);
            check_New_Design_Adif.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Adif.Name = "check_New_Design_Adif";
            check_New_Design_Adif.Size = new System.Drawing.Size(77, 29);
            check_New_Design_Adif.TabIndex = 9;
            check_New_Design_Adif.Text = "ADIF";
            check_New_Design_Adif.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_Admin
            // 
            check_New_Design_Admin.AutoSize = true;
            check_New_Design_Admin.Location = new System.Drawing.Point(4, 210);
            check_New_Design_Admin.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Admin.Name = "check_New_Design_Admin";
            check_New_Design_Admin.Size = new System.Drawing.Size(147, 29);
            check_New_Design_Admin.TabIndex = 10;
            check_New_Design_Admin.Text = "Administrator";
            check_New_Design_Admin.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_Util
            // 
            check_New_Design_Util.AutoSize = true;
            check_New_Design_Util.Enabled = false;
            check_New_Design_Util.Location = new System.Drawing.Point(451, 251);
            check_New_Design_Util.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_Util.Name = "check_New_Design_Util";
            check_New_Design_Util.Size = new System.Drawing.Size(95, 29);
            check_New_Design_Util.TabIndex = 11;
            check_New_Design_Util.Text = "Utilities";
            check_New_Design_Util.UseVisualStyleBackColor = true;
            check_New_Design_Util.Visible = false;
            // 
            // check_New_Design_ReusableElem
            // 
            check_New_Design_ReusableElem.AutoSize = true;
            check_New_Design_ReusableElem.Location = new System.Drawing.Point(4, 251);
            check_New_Design_ReusableElem.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_ReusableElem.Name = "check_New_Design_ReusableElem";
            check_New_Design_ReusableElem.Size = new System.Drawing.Size(184, 29);
            check_New_Design_ReusableElem.TabIndex = 12;
            check_New_Design_ReusableElem.Text = "Reusable Elements";
            check_New_Design_ReusableElem.UseVisualStyleBackColor = true;
            // 
            // check_New_Design_DataWork
            // 
            check_New_Design_DataWork.AutoSize = true;
            check_New_Design_DataWork.Location = new System.Drawing.Point(451, 210);
            check_New_Design_DataWork.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_Design_DataWork.Name = "check_New_Design_DataWork";
            check_New_Design_DataWork.Size = new System.Drawing.Size(170, 29);
            check_New_Design_DataWork.TabIndex = 13;
            check_New_Design_DataWork.Text = "Data Workbench";
            check_New_Design_DataWork.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(tableLayoutPanel2);
            groupBox3.Enabled = false;
            groupBox3.Location = new System.Drawing.Point(10, 105);
            groupBox3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            groupBox3.Name = "groupBox3";
            groupBox3.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            groupBox3.Size = new System.Drawing.Size(904, 220);
            groupBox3.TabIndex = 6;
            groupBox3.TabStop = false;
            groupBox3.Text = "Supported Workspaces";
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel2.Controls.Add(radio_New_WorkSp_Fastlane, 0, 0);
            tableLayoutPanel2.Controls.Add(radio_New_WorkSp_Accelerator, 1, 0);
            tableLayoutPanel2.Controls.Add(check_New_WorkSp_EnterpriseArchitectire, 0, 1);
            tableLayoutPanel2.Controls.Add(check_New_WorkSp_StrategicPortfolio, 0, 2);
            tableLayoutPanel2.Controls.Add(check_New_WorkSp_ContractManagement, 0, 3);
            tableLayoutPanel2.Controls.Add(check_New_WorkSp_TargetArchitecture, 1, 1);
            tableLayoutPanel2.Controls.Add(check_New_WorkSp_LeanPortfolio, 1, 2);
            tableLayoutPanel2.Controls.Add(check_New_WorkSp_RiskManagement, 1, 3);
            tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel2.Location = new System.Drawing.Point(4, 29);
            tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 4;
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableLayoutPanel2.Size = new System.Drawing.Size(896, 186);
            tableLayoutPanel2.TabIndex = 0;
            // 
            // radio_New_WorkSp_Fastlane
            // 
            radio_New_WorkSp_Fastlane.AutoSize = true;
            radio_New_WorkSp_Fastlane.Location = new System.Drawing.Point(4, 5);
            radio_New_WorkSp_Fastlane.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            radio_New_WorkSp_Fastlane.Name = "radio_New_WorkSp_Fastlane";
            radio_New_WorkSp_Fastlane.Size = new System.Drawing.Size(381, 29);
            radio_New_WorkSp_Fastlane.TabIndex = 0;
            radio_New_WorkSp_Fastlane.TabStop = true;
            radio_New_WorkSp_Fastlane.Text = "AFLXX - IT Transformation Server - FastLane";
            radio_New_WorkSp_Fastlane.UseVisualStyleBackColor = true;
            // 
            // radio_New_WorkSp_Accelerator
            // 
            radio_New_WorkSp_Accelerator.AutoSize = true;
            radio_New_WorkSp_Accelerator.Location = new System.Drawing.Point(452, 5);
            radio_New_WorkSp_Accelerator.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            radio_New_WorkSp_Accelerator.Name = "radio_New_WorkSp_Accelerator";
            radio_New_WorkSp_Accelerator.Size = new System.Drawing.Size(395, 29);
            radio_New_WorkSp_Accelerator.TabIndex = 1;
            radio_New_WorkSp_Accelerator.TabStop = true;
            radio_New_WorkSp_Accelerator.Text = "DBPX4 - IT Transformation Server - Enterprise";
            radio_New_WorkSp_Accelerator.UseVisualStyleBackColor = true;
            // 
            // check_New_WorkSp_EnterpriseArchitectire
            // 
            check_New_WorkSp_EnterpriseArchitectire.AutoSize = true;
            check_New_WorkSp_EnterpriseArchitectire.Enabled = false;
            check_New_WorkSp_EnterpriseArchitectire.Location = new System.Drawing.Point(4, 51);
            check_New_WorkSp_EnterpriseArchitectire.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_WorkSp_EnterpriseArchitectire.Name = "check_New_WorkSp_EnterpriseArchitectire";
            check_New_WorkSp_EnterpriseArchitectire.Size = new System.Drawing.Size(392, 29);
            check_New_WorkSp_EnterpriseArchitectire.TabIndex = 2;
            check_New_WorkSp_EnterpriseArchitectire.Text = "ABTEX - Enterprise Architecture Management";
            check_New_WorkSp_EnterpriseArchitectire.UseVisualStyleBackColor = true;
            // 
            // check_New_WorkSp_StrategicPortfolio
            // 
            check_New_WorkSp_StrategicPortfolio.AutoSize = true;
            check_New_WorkSp_StrategicPortfolio.Enabled = false;
            check_New_WorkSp_StrategicPortfolio.Location = new System.Drawing.Point(4, 97);
            check_New_WorkSp_StrategicPortfolio.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_WorkSp_StrategicPortfolio.Name = "check_New_WorkSp_StrategicPortfolio";
            check_New_WorkSp_StrategicPortfolio.Size = new System.Drawing.Size(357, 29);
            check_New_WorkSp_StrategicPortfolio.TabIndex = 4;
            check_New_WorkSp_StrategicPortfolio.Text = "ABTSX - Strategic Portfolio Management";
            check_New_WorkSp_StrategicPortfolio.UseVisualStyleBackColor = true;
            // 
            // check_New_WorkSp_ContractManagement
            // 
            check_New_WorkSp_ContractManagement.AutoSize = true;
            check_New_WorkSp_ContractManagement.Enabled = false;
            check_New_WorkSp_ContractManagement.Location = new System.Drawing.Point(4, 143);
            check_New_WorkSp_ContractManagement.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            check_New_WorkSp_ContractManagement.Name = "check_New_WorkSp_ContractManagement";
            check_New_WorkSp_ContractManagement.Size = new System.Drawing.Size(283, 29);
            check_New_WorkSp_ContractManagement.TabIndex = 6;
            check_New_WorkSp_ContractManagement.Text = "ABTCX - Contract Management";
            check_New_WorkSp_ContractManagement.UseVisualStyleBackColor = true;
            InitializeComponentPart2();
            InitializeComponentPart3();
            InitializeComponentPart4();
            InitializeComponentPart5();
        }

        #endregion
    }
}
