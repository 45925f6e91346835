using QuanoLix;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BellaTra
{
    public partial class AlfaSamlConfigurationDialog
    {
        #region Initialize Components

        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private IContainer components = null;

        private TableLayoutPanel tableLayoutPanel1;
        private TabControl tabControl1;
        private TabPage tabFileBased;
        private TabPage tabOnline;
        private TableLayoutPanel tableLayoutPanel2;
        private Label label1;
        private TextBox txtWebAppPath;
        private Button btnSelectWebFolder;
        private TableLayoutPanel tableLayoutFileBased;
        private Label label2;
        private Label label3;
        private Label label4;
        private TextBox txtSelectMetaFile;
        private TextBox txtSelectCertFile;
        private Button btnSelectMetaFile;
        private Button btnSelectCertFile;
        private Button btnGenerateFileBased;
        private TextBox txtURL;
        private Label label5;
        private TableLayoutPanel tableLayoutPanel3;
        private TextBox txtWebAppUrl;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label label9;
        private TextBox txtIdpMetaUrl;
        private TextBox txtSPCertificate;
        private Button btnSelectSPCert;
        private Button btnGenerateUrlBased;
        private SplitContainer splitContainer1;
        private Label label10;
        private TextBox txtWebUrl;
        private ErrorProvider errorPopOver;
        private ErrorProvider okProvider;
        private TabPage tabSAMLConfiguration;
        private Button btnGenerateSAMLConfig;
        private GroupBox grpBxIdpMeta;
        private RadioButton rdbIdpMetadataUrl;
        private RadioButton rdbIdpMetadataFile;
        private TextBox txtMetadataSource;
        private GroupBox grpBxSpCertificate;
        private RadioButton rdbSpCertficateFile;
        private TextBox txtSPCFileLocation;
        private GroupBox groupBox1;
        private GroupBox grpSPCStoreValue;
        private RadioButton rdbSPCStoreValSubName;
        private RadioButton rdbSPCStoreValThumbprint;
        private RadioButton rdbSPCStoreValSerialNum;
        private TextBox txtSPCStoreValue;
        private Label rdbSpCertficateFilePassword;
        private TextBox txtSPCFileLocationPassword;
        private GroupBox grpBxIdpCertificate;
        private RadioButton rdbIdpCertficateStore;
        private RadioButton rdbIdpCertficateFile;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaSamlConfigurationDialog));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabFileBased = new System.Windows.Forms.TabPage();
            this.tableLayoutFileBased = new System.Windows.Forms.TableLayoutPanel();
            this.txtURL = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtSelectMetaFile = new System.Windows.Forms.TextBox();
            this.txtSelectCertFile = new System.Windows.Forms.TextBox();
            this.btnSelectMetaFile = new System.Windows.Forms.Button();
            this.btnSelectCertFile = new System.Windows.Forms.Button();
            this.btnGenerateFileBased = new System.Windows.Forms.Button();
            this.tabOnline = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.txtWebAppUrl = new TextBox();
            this.label6 = new Label();
            this.label7 = new Label();
            this.label8 = new Label();
            this.label9 = new Label();
            this.txtIdpMetaUrl = new TextBox();
            this.txtSPCertificate = new TextBox();
            this.btnSelectSPCert = new Button();
            this.btnGenerateUrlBased = new Button();
            this.tabSAMLConfiguration = new System.Windows.Forms.TabPage();
            grpBxIdpCertificate = new System.Windows.Forms.GroupBox();
            this.rdbIdpCertficateStore = new System.Windows.Forms.RadioButton();
            this.rdbIdpCertficateFile = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.grpBxSpCertificate = new System.Windows.Forms.GroupBox();
            this.rdbSpCertficateFilePassword = new System.Windows.Forms.Label();
            this.txtSPCFileLocationPassword = new System.Windows.Forms.TextBox();
            this.grpSPCStoreValue = new System.Windows.Forms.GroupBox();
            this.txtSPCStoreValue = new System.Windows.Forms.TextBox();
            this.rdbSPCStoreValSubName = new System.Windows.Forms.RadioButton();
            this.rdbSPCStoreValThumbprint = new System.Windows.Forms.RadioButton();
            this.rdbSPCStoreValSerialNum = new System.Windows.Forms.RadioButton();
            this.txtSPCFileLocation = new System.Windows.Forms.TextBox();
            this.rdbSpCertficateFile = new System.Windows.Forms.RadioButton();
            this.grpBxIdpMeta = new System.Windows.Forms.GroupBox();
            this.txtMetadataSource = new System.Windows.Forms.TextBox();
            this.rdbIdpMetadataUrl = new System.Windows.Forms.RadioButton();
            this.rdbIdpMetadataFile = new System.Windows.Forms.RadioButton();
            this.btnGenerateSAMLConfig = new System.Windows.Forms.Button();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.btnSelectWebFolder = new System.Windows.Forms.Button();
            this.txtWebAppPath = new System.Windows.Forms.TextBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.label10 = new System.Windows.Forms.Label();
            this.txtWebUrl = new System.Windows.Forms.TextBox();
            this.errorPopOver = new System.Windows.Forms.ErrorProvider(this.components);
            this.okProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabFileBased.SuspendLayout();
            this.tableLayoutFileBased.SuspendLayout();
            this.tabOnline.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tabSAMLConfiguration.SuspendLayout();
            grpBxIdpCertificate.SuspendLayout();
            this.grpBxSpCertificate.SuspendLayout();
            this.grpSPCStoreValue.SuspendLayout();
            this.grpBxIdpMeta.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorPopOver)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.okProvider)).BeginInit();
            this.SuspendLayout();
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.tabControl1, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 1, 3);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(800, 540);
            this.tableLayoutPanel1.TabIndex = 0;
            //
            // tabControl1
            //
            this.tabControl1.Controls.Add(this.tabSAMLConfiguration);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(20, 114);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(760, 406);
            this.tabControl1.TabIndex = 0;
            //
            // tabFileBased
            //
            this.tabFileBased.Controls.Add(this.tableLayoutFileBased);
            this.tabFileBased.Location = new System.Drawing.Point(4, 22);
            this.tabFileBased.Name = "tabFileBased";
            this.tabFileBased.Padding = new System.Windows.Forms.Padding(3);
            this.tabFileBased.Size = new System.Drawing.Size(752, 420);
            this.tabFileBased.TabIndex = 0;
            this.tabFileBased.Text = "File-Based configuration";
            this.tabFileBased.UseVisualStyleBackColor = true;
            //
            // tableLayoutFileBased
            //
            this.tableLayoutFileBased.ColumnCount = 3;
            this.tableLayoutFileBased.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 28.83156F));
            this.tableLayoutFileBased.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 71.16843F));
            this.tableLayoutFileBased.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 96F));
            this.tableLayoutFileBased.Controls.Add(this.txtURL, 0, 7);
            this.tableLayoutFileBased.Controls.Add(this.label5, 0, 7);
            this.tableLayoutFileBased.Controls.Add(this.label2, 0, 1);
            this.tableLayoutFileBased.Controls.Add(this.label3, 0, 3);
            this.tableLayoutFileBased.Controls.Add(this.label4, 0, 5);
            this.tableLayoutFileBased.Controls.Add(this.txtSelectMetaFile, 1, 1);
            this.tableLayoutFileBased.Controls.Add(this.txtSelectCertFile, 1, 3);
            this.tableLayoutFileBased.Controls.Add(this.btnSelectMetaFile, 2, 1);
            this.tableLayoutFileBased.Controls.Add(this.btnSelectCertFile, 2, 3);
            this.tableLayoutFileBased.Controls.Add(this.btnGenerateFileBased, 2, 9);
            this.tableLayoutFileBased.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutFileBased.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutFileBased.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutFileBased.Name = "tableLayoutFileBased";
            this.tableLayoutFileBased.RowCount = 10;
            this.tableLayoutFileBased.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66666F));
            this.tableLayoutFileBased.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.tableLayoutFileBased.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutFileBased.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.tableLayoutFileBased.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutFileBased.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.tableLayoutFileBased.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutFileBased.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.tableLayoutFileBased.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutFileBased.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutFileBased.Size = new System.Drawing.Size(746, 414);
            this.tableLayoutFileBased.TabIndex = 0;
            //
            // txtURL
            //
            this.txtURL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.txtURL.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtURL.Location = new System.Drawing.Point(188, 283);
            this.txtURL.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.txtURL.MinimumSize = new System.Drawing.Size(467, 20);
            this.txtURL.Name = "txtURL";
            this.txtURL.Size = new System.Drawing.Size(467, 20);
            this.txtURL.TabIndex = 10;
            this.txtURL.Visible = false;
            this.txtURL.WordWrap = false;
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.Location = new System.Drawing.Point(1, 283);
            this.label5.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(185, 19);
            this.label5.TabIndex = 9;
            this.label5.Text = "Briritor Web Instance URL";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label5.Visible = false;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(1, 55);
            this.label2.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(185, 19);
            this.label2.TabIndex = 0;
            this.label2.Text = "Identity Provider Metadata File";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(1, 131);
            this.label3.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(185, 19);
            this.label3.TabIndex = 1;
            this.label3.Text = "Service Provider Certificate File";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Location = new System.Drawing.Point(1, 207);
            this.label4.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(185, 19);
            this.label4.TabIndex = 2;
            this.label4.Text = "Service Provider Certificate Password";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // txtSelectMetaFile
            //
            this.txtSelectMetaFile.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.errorPopOver.SetError(this.txtSelectMetaFile, "Please provide valid path");
            this.txtSelectMetaFile.Location = new System.Drawing.Point(188, 55);
            this.txtSelectMetaFile.Margin = new System.Windows.Forms.Padding(1, 1, 10, 1);
            this.txtSelectMetaFile.MinimumSize = new System.Drawing.Size(455, 4);
            this.txtSelectMetaFile.Name = "txtSelectMetaFile";
            this.txtSelectMetaFile.ReadOnly = true;
            this.txtSelectMetaFile.Size = new System.Drawing.Size(455, 20);
            this.txtSelectMetaFile.TabIndex = 3;
            this.txtSelectMetaFile.Validating += new System.ComponentModel.CancelEventHandler(this.txtSelectMetaFile_Validating);
            //
            // txtSelectCertFile
            //
            this.txtSelectCertFile.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.errorPopOver.SetError(this.txtSelectCertFile, "Please provide valid path");
            this.txtSelectCertFile.Location = new System.Drawing.Point(188, 131);
            this.txtSelectCertFile.Margin = new System.Windows.Forms.Padding(1, 1, 10, 1);
            this.txtSelectCertFile.MinimumSize = new System.Drawing.Size(455, 4);
            this.txtSelectCertFile.Name = "txtSelectCertFile";
            this.txtSelectCertFile.ReadOnly = true;
            this.txtSelectCertFile.Size = new System.Drawing.Size(455, 20);
            this.txtSelectCertFile.TabIndex = 4;
            this.txtSelectCertFile.Validating += new System.ComponentModel.CancelEventHandler(this.SPCertificate_Validating);
            //
            // btnSelectMetaFile
            //
            this.btnSelectMetaFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.btnSelectMetaFile.Location = new System.Drawing.Point(660, 54);
            this.btnSelectMetaFile.Margin = new System.Windows.Forms.Padding(0);
            this.btnSelectMetaFile.Name = "btnSelectMetaFile";
            this.btnSelectMetaFile.Size = new System.Drawing.Size(75, 21);
            this.btnSelectMetaFile.TabIndex = 6;
            this.btnSelectMetaFile.Text = "Select";
            this.btnSelectMetaFile.UseVisualStyleBackColor = true;
            this.btnSelectMetaFile.Click += new System.EventHandler(this.btnSelectMetaFile_Click);
            //
            // btnSelectCertFile
            //
            this.btnSelectCertFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.btnSelectCertFile.Location = new System.Drawing.Point(660, 130);
            this.btnSelectCertFile.Margin = new System.Windows.Forms.Padding(0);
            this.btnSelectCertFile.Name = "btnSelectCertFile";
            this.btnSelectCertFile.Size = new System.Drawing.Size(75, 21);
            this.btnSelectCertFile.TabIndex = 7;
            this.btnSelectCertFile.Text = "Select";
            this.btnSelectCertFile.UseVisualStyleBackColor = true;
            this.btnSelectCertFile.Click += new System.EventHandler(this.btnSelectCertFile_Click);
            //
            // btnGenerateFileBased
            //
            this.btnGenerateFileBased.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.btnGenerateFileBased.Enabled = false;
            this.btnGenerateFileBased.Location = new System.Drawing.Point(660, 361);
            this.btnGenerateFileBased.Name = "btnGenerateFileBased";
            this.btnGenerateFileBased.Size = new System.Drawing.Size(75, 50);
            this.btnGenerateFileBased.TabIndex = 8;
            this.btnGenerateFileBased.Text = "Generate";
            this.btnGenerateFileBased.UseVisualStyleBackColor = true;
            this.btnGenerateFileBased.Click += new System.EventHandler(this.btnGenerateFileBased_Click);
            //
            // tabOnline
            //
            this.tabOnline.Controls.Add(this.tableLayoutPanel3);
            this.tabOnline.Location = new System.Drawing.Point(4, 22);
            this.tabOnline.Name = "tabOnline";
            this.tabOnline.Padding = new System.Windows.Forms.Padding(3);
            this.tabOnline.Size = new System.Drawing.Size(752, 420);
            this.tabOnline.TabIndex = 1;
            this.tabOnline.Text = "Online Configuration";
            this.tabOnline.UseVisualStyleBackColor = true;
            //
            // tableLayoutPanel3
            //
            this.tableLayoutPanel3.ColumnCount = 3;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 28.83156F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 71.16843F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 96F));
            this.tableLayoutPanel3.Controls.Add(this.txtWebAppUrl, 0, 7);
            this.tableLayoutPanel3.Controls.Add(this.label6, 0, 7);
            this.tableLayoutPanel3.Controls.Add(this.label7, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.label8, 0, 3);
            this.tableLayoutPanel3.Controls.Add(this.label9, 0, 5);
            this.tableLayoutPanel3.Controls.Add(this.txtIdpMetaUrl, 1, 1);
            this.tableLayoutPanel3.Controls.Add(this.txtSPCertificate, 1, 3);
            this.tableLayoutPanel3.Controls.Add(this.btnSelectSPCert, 2, 3);
            this.tableLayoutPanel3.Controls.Add(this.btnGenerateUrlBased, 2, 9);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 10;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66666F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(746, 414);
            this.tableLayoutPanel3.TabIndex = 1;
            //
            // txtWebAppUrl
            //
            this.txtWebAppUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.txtWebAppUrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtWebAppUrl.Location = new System.Drawing.Point(188, 283);
            this.txtWebAppUrl.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.txtWebAppUrl.MinimumSize = new System.Drawing.Size(467, 20);
            this.txtWebAppUrl.Name = "txtWebAppUrl";
            this.txtWebAppUrl.Size = new System.Drawing.Size(467, 20);
            this.txtWebAppUrl.TabIndex = 10;
            this.txtWebAppUrl.Visible = false;
            this.txtWebAppUrl.WordWrap = false;
            //
            // label6
            //
            this.label6.AutoSize = true;
            this.label6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label6.Location = new System.Drawing.Point(1, 283);
            this.label6.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(185, 19);
            this.label6.TabIndex = 9;
            this.label6.Text = "Briritor Web Instance URL";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label6.Visible = false;
            //
            // label7
            //
            this.label7.AutoSize = true;
            this.label7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label7.Location = new System.Drawing.Point(1, 55);
            this.label7.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(185, 19);
            this.label7.TabIndex = 0;
            this.label7.Text = "Identity Provider metadata URL";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // label8
            //
            this.label8.AutoSize = true;
            this.label8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label8.Location = new System.Drawing.Point(1, 131);
            this.label8.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(185, 19);
            this.label8.TabIndex = 1;
            this.label8.Text = "Service Provider certificate file";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // label9
            //
            this.label9.AutoSize = true;
            this.label9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label9.Location = new System.Drawing.Point(1, 207);
            this.label9.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(185, 19);
            this.label9.TabIndex = 2;
            this.label9.Text = "Service Provider certificate password";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // txtIdpMetaUrl
            //
            this.txtIdpMetaUrl.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.errorPopOver.SetError(this.txtIdpMetaUrl, "Please provide https URL");
            this.txtIdpMetaUrl.Location = new System.Drawing.Point(188, 55);
            this.txtIdpMetaUrl.Margin = new System.Windows.Forms.Padding(1, 1, 10, 1);
            this.txtIdpMetaUrl.MinimumSize = new System.Drawing.Size(455, 4);
            this.txtIdpMetaUrl.Name = "txtIdpMetaUrl";
            this.txtIdpMetaUrl.Size = new System.Drawing.Size(455, 20);
            this.txtIdpMetaUrl.TabIndex = 3;
            this.txtIdpMetaUrl.Validating += new System.ComponentModel.CancelEventHandler(this.txtIdpMetaUrl_Validating);
            //
            // txtSPCertificate
            //
            this.txtSPCertificate.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.errorPopOver.SetError(this.txtSPCertificate, "Please provide valid path");
            this.txtSPCertificate.Location = new System.Drawing.Point(188, 131);
            this.txtSPCertificate.Margin = new System.Windows.Forms.Padding(1, 1, 10, 1);
            this.txtSPCertificate.MinimumSize = new System.Drawing.Size(455, 4);
            this.txtSPCertificate.Name = "txtSPCertificate";
            this.txtSPCertificate.ReadOnly = true;
            this.txtSPCertificate.Size = new System.Drawing.Size(455, 20);
            this.txtSPCertificate.TabIndex = 4;
            this.txtSPCertificate.Validating += new System.ComponentModel.CancelEventHandler(this.SPCertificate_Validating);
            //
            // btnSelectSPCert
            //
            this.btnSelectSPCert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.btnSelectSPCert.Location = new System.Drawing.Point(660, 130);
            this.btnSelectSPCert.Margin = new System.Windows.Forms.Padding(0);
            this.btnSelectSPCert.Name = "btnSelectSPCert";
            this.btnSelectSPCert.Size = new System.Drawing.Size(75, 21);
            this.btnSelectSPCert.TabIndex = 7;
            this.btnSelectSPCert.Text = "Select";
            this.btnSelectSPCert.UseVisualStyleBackColor = true;
            this.btnSelectSPCert.Click += new System.EventHandler(this.btnSelectSPCert_Click);
            //
            // btnGenerateUrlBased
            //
            this.btnGenerateUrlBased.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.btnGenerateUrlBased.Enabled = false;
            this.btnGenerateUrlBased.Location = new System.Drawing.Point(660, 361);
            this.btnGenerateUrlBased.Name = "btnGenerateUrlBased";
            this.btnGenerateUrlBased.Size = new System.Drawing.Size(75, 50);
            this.btnGenerateUrlBased.TabIndex = 8;
            this.btnGenerateUrlBased.Text = "Generate";
            this.btnGenerateUrlBased.UseVisualStyleBackColor = true;
            this.btnGenerateUrlBased.Click += new System.EventHandler(this.btnGenerateUrlBased_Click);
            //
            // tabSAMLConfiguration
            //
            this.tabSAMLConfiguration.Controls.Add(this.groupBox1);
            this.tabSAMLConfiguration.Controls.Add(this.grpBxSpCertificate);
            this.tabSAMLConfiguration.Controls.Add(this.grpBxIdpMeta);
            this.tabSAMLConfiguration.Controls.Add(this.btnGenerateSAMLConfig);
            this.tabSAMLConfiguration.Location = new System.Drawing.Point(4, 22);
            this.tabSAMLConfiguration.Name = "tabSAMLConfiguration";
            this.tabSAMLConfiguration.Padding = new System.Windows.Forms.Padding(3);
            this.tabSAMLConfiguration.Size = new System.Drawing.Size(752, 380);
            this.tabSAMLConfiguration.TabIndex = 2;
            this.tabSAMLConfiguration.Text = "SAML Configuration";
            this.tabSAMLConfiguration.UseVisualStyleBackColor = true;
            //
            // grpBxIdpCertificate
            //
            grpBxIdpCertificate.Controls.Add(this.rdbIdpCertficateStore);
            grpBxIdpCertificate.Controls.Add(this.rdbIdpCertficateFile);
            grpBxIdpCertificate.Location = new System.Drawing.Point(6, 68);
            grpBxIdpCertificate.Name = "grpBxIdpCertificate";
            grpBxIdpCertificate.Size = new System.Drawing.Size(588, 64);
            grpBxIdpCertificate.TabIndex = 9;
            grpBxIdpCertificate.TabStop = false;
            grpBxIdpCertificate.Text = "Store Identity Provider certificate into";
            //
            // rdbIdpCertficateStore
            //
            this.rdbIdpCertficateStore.AutoSize = true;
            this.rdbIdpCertficateStore.Location = new System.Drawing.Point(113, 33);
            this.rdbIdpCertficateStore.Name = "rdbIdpCertficateStore";
            this.rdbIdpCertficateStore.Size = new System.Drawing.Size(98, 17);
            this.rdbIdpCertficateStore.TabIndex = 1;
            this.rdbIdpCertficateStore.TabStop = true;
            this.rdbIdpCertficateStore.Text = "Certificate store";
            this.rdbIdpCertficateStore.UseVisualStyleBackColor = true;
            this.rdbIdpCertficateStore.CheckedChanged += new System.EventHandler(this.rdbIdpCertficateStore_CheckedChanged);
            //
            // rdbIdpCertficateFile
            //
            this.rdbIdpCertficateFile.AutoSize = true;
            this.rdbIdpCertficateFile.Location = new System.Drawing.Point(8, 33);
            this.rdbIdpCertficateFile.Name = "rdbIdpCertficateFile";
            this.rdbIdpCertficateFile.Size = new System.Drawing.Size(41, 17);
            this.rdbIdpCertficateFile.TabIndex = 0;
            this.rdbIdpCertficateFile.TabStop = true;
            this.rdbIdpCertficateFile.Text = "File";
            this.rdbIdpCertficateFile.UseVisualStyleBackColor = true;
            this.rdbIdpCertficateFile.CheckedChanged += new System.EventHandler(this.rdbIdpCertficateFile_CheckedChanged);
            //
            // groupBox1
            //
            this.groupBox1.Location = new System.Drawing.Point(733, 143);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(8, 8);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            //
            // grpBxSpCertificate
            //
            this.grpBxSpCertificate.Controls.Add(this.rdbSpCertficateFilePassword);
            this.grpBxSpCertificate.Controls.Add(this.txtSPCFileLocationPassword);
            this.grpBxSpCertificate.Controls.Add(this.grpSPCStoreValue);
            this.grpBxSpCertificate.Controls.Add(this.txtSPCFileLocation);
            this.grpBxSpCertificate.Controls.Add(this.rdbSpCertficateFile);
            this.grpBxSpCertificate.Location = new System.Drawing.Point(22, 169);
            this.grpBxSpCertificate.Name = "grpBxSpCertificate";
            this.grpBxSpCertificate.Size = new System.Drawing.Size(627, 196);
            this.grpBxSpCertificate.TabIndex = 3;
            this.grpBxSpCertificate.TabStop = false;
            this.grpBxSpCertificate.Text = "Service Provider certificate";
            //
            // rdbSpCertficateFilePassword
            //
            this.rdbSpCertficateFilePassword.AutoSize = true;
            this.rdbSpCertficateFilePassword.Location = new System.Drawing.Point(42, 79);
            this.rdbSpCertficateFilePassword.Name = "rdbSpCertficateFilePassword";
            this.rdbSpCertficateFilePassword.Size = new System.Drawing.Size(53, 13);
            this.rdbSpCertficateFilePassword.TabIndex = 8;
            this.rdbSpCertficateFilePassword.Text = "Password";
            //
            // txtSPCFileLocationPassword
            //
            this.txtSPCFileLocationPassword.Location = new System.Drawing.Point(113, 72);
            this.txtSPCFileLocationPassword.Name = "txtSPCFileLocationPassword";
            this.txtSPCFileLocationPassword.Size = new System.Drawing.Size(363, 20);
            this.txtSPCFileLocationPassword.TabIndex = 7;
            this.txtSPCFileLocationPassword.UseSystemPasswordChar = true;
            //
            // grpSPCStoreValue
            //
            this.grpSPCStoreValue.Controls.Add(this.txtSPCStoreValue);
            this.grpSPCStoreValue.Controls.Add(this.rdbSPCStoreValSubName);
            this.grpSPCStoreValue.Controls.Add(this.rdbSPCStoreValThumbprint);
            this.grpSPCStoreValue.Controls.Add(this.rdbSPCStoreValSerialNum);
            this.grpSPCStoreValue.Location = new System.Drawing.Point(8, 114);
            this.grpSPCStoreValue.Name = "grpSPCStoreValue";
            this.grpSPCStoreValue.Size = new System.Drawing.Size(588, 69);
            this.grpSPCStoreValue.TabIndex = 5;
            this.grpSPCStoreValue.TabStop = false;
            this.grpSPCStoreValue.Text = "Read from certificate store";
            //
            // txtSPCStoreValue
            //
            this.txtSPCStoreValue.Location = new System.Drawing.Point(296, 31);
            this.txtSPCStoreValue.Name = "txtSPCStoreValue";
            this.txtSPCStoreValue.Size = new System.Drawing.Size(265, 20);
            this.txtSPCStoreValue.TabIndex = 5;
            //
            // rdbSPCStoreValSubName
            //
            this.rdbSPCStoreValSubName.AutoSize = true;
            this.rdbSPCStoreValSubName.Location = new System.Drawing.Point(192, 32);
            this.rdbSPCStoreValSubName.Name = "rdbSPCStoreValSubName";
            this.rdbSPCStoreValSubName.Size = new System.Drawing.Size(90, 17);
            this.rdbSPCStoreValSubName.TabIndex = 2;
            this.rdbSPCStoreValSubName.TabStop = true;
            this.rdbSPCStoreValSubName.Text = "Subject name";
            this.rdbSPCStoreValSubName.UseVisualStyleBackColor = true;
            this.rdbSPCStoreValSubName.CheckedChanged += new System.EventHandler(this.rdbSPCStoreValSubName_CheckedChanged);
            //
            // rdbSPCStoreValThumbprint
            //
            this.rdbSPCStoreValThumbprint.AutoSize = true;
            this.rdbSPCStoreValThumbprint.Location = new System.Drawing.Point(103, 32);
            this.rdbSPCStoreValThumbprint.Name = "rdbSPCStoreValThumbprint";
            this.rdbSPCStoreValThumbprint.Size = new System.Drawing.Size(78, 17);
            this.rdbSPCStoreValThumbprint.TabIndex = 1;
            this.rdbSPCStoreValThumbprint.TabStop = true;
            this.rdbSPCStoreValThumbprint.Text = "Thumbprint";
            this.rdbSPCStoreValThumbprint.UseVisualStyleBackColor = true;
            this.rdbSPCStoreValThumbprint.CheckedChanged += new System.EventHandler(this.rdbSPCStoreValThumbprint_CheckedChanged);
            //
            // rdbSPCStoreValSerialNum
            //
            this.rdbSPCStoreValSerialNum.AutoSize = true;
            this.rdbSPCStoreValSerialNum.Location = new System.Drawing.Point(6, 32);
            this.rdbSPCStoreValSerialNum.Name = "rdbSPCStoreValSerialNum";
            this.rdbSPCStoreValSerialNum.Size = new System.Drawing.Size(89, 17);
            this.rdbSPCStoreValSerialNum.TabIndex = 0;
            this.rdbSPCStoreValSerialNum.TabStop = true;
            this.rdbSPCStoreValSerialNum.Text = "Serial number";
            this.rdbSPCStoreValSerialNum.UseVisualStyleBackColor = true;
            this.rdbSPCStoreValSerialNum.CheckedChanged += new System.EventHandler(this.rdbSPCStoreValSerialNum_CheckedChanged);
            //
            // txtSPCFileLocation
            //
            this.txtSPCFileLocation.Location = new System.Drawing.Point(113, 31);
            this.txtSPCFileLocation.Name = "txtSPCFileLocation";
            this.txtSPCFileLocation.Size = new System.Drawing.Size(363, 20);
            this.txtSPCFileLocation.TabIndex = 4;
            //
            // rdbSpCertficateFile
            //
            this.rdbSpCertficateFile.AutoSize = true;
            this.rdbSpCertficateFile.Location = new System.Drawing.Point(8, 31);
            this.rdbSpCertficateFile.Name = "rdbSpCertficateFile";
            this.rdbSpCertficateFile.Size = new System.Drawing.Size(90, 17);
            this.rdbSpCertficateFile.TabIndex = 0;
            this.rdbSpCertficateFile.TabStop = true;
            this.rdbSpCertficateFile.Text = "Read from file";
            this.rdbSpCertficateFile.UseVisualStyleBackColor = true;
            this.rdbSpCertficateFile.CheckedChanged += new System.EventHandler(this.rdbSpCertficateFile_CheckedChanged);
            //
            // grpBxIdpMeta
            //
            this.grpBxIdpMeta.Controls.Add(grpBxIdpCertificate);
            this.grpBxIdpMeta.Controls.Add(this.txtMetadataSource);
            this.grpBxIdpMeta.Controls.Add(this.rdbIdpMetadataUrl);
            this.grpBxIdpMeta.Controls.Add(this.rdbIdpMetadataFile);
            this.grpBxIdpMeta.Location = new System.Drawing.Point(22, 19);
            this.grpBxIdpMeta.Name = "grpBxIdpMeta";
            this.grpBxIdpMeta.Size = new System.Drawing.Size(625, 144);
            this.grpBxIdpMeta.TabIndex = 2;
            this.grpBxIdpMeta.TabStop = false;
            this.grpBxIdpMeta.Text = "Identity Provider metadata";
            //
            // txtMetadataSource
            //
            this.txtMetadataSource.Location = new System.Drawing.Point(229, 24);
            this.txtMetadataSource.Name = "txtMetadataSource";
            this.txtMetadataSource.Size = new System.Drawing.Size(363, 20);
            this.txtMetadataSource.TabIndex = 3;
            //
            // rdbIdpMetadataUrl
            //
            this.rdbIdpMetadataUrl.AutoSize = true;
            this.rdbIdpMetadataUrl.Location = new System.Drawing.Point(114, 27);
            this.rdbIdpMetadataUrl.Name = "rdbIdpMetadataUrl";
            this.rdbIdpMetadataUrl.Size = new System.Drawing.Size(99, 17);
            this.rdbIdpMetadataUrl.TabIndex = 2;
            this.rdbIdpMetadataUrl.TabStop = true;
            this.rdbIdpMetadataUrl.Text = "Read from URL";
            this.rdbIdpMetadataUrl.UseVisualStyleBackColor = true;
            this.rdbIdpMetadataUrl.CheckedChanged += new System.EventHandler(this.rdbIdpMetadataUrl_CheckedChanged);
            //
            // rdbIdpMetadataFile
            //
            this.rdbIdpMetadataFile.AutoSize = true;
            this.rdbIdpMetadataFile.Location = new System.Drawing.Point(6, 27);
            this.rdbIdpMetadataFile.Name = "rdbIdpMetadataFile";
            this.rdbIdpMetadataFile.Size = new System.Drawing.Size(90, 17);
            this.rdbIdpMetadataFile.TabIndex = 1;
            this.rdbIdpMetadataFile.TabStop = true;
            this.rdbIdpMetadataFile.Text = "Read from file";
            this.rdbIdpMetadataFile.UseVisualStyleBackColor = true;
            this.rdbIdpMetadataFile.CheckedChanged += new System.EventHandler(this.rdbIdpMetadataFile_CheckedChanged);
            //
            // btnGenerateSAMLConfig
            //
            this.btnGenerateSAMLConfig.Location = new System.Drawing.Point(666, 334);
            this.btnGenerateSAMLConfig.Name = "btnGenerateSAMLConfig";
            this.btnGenerateSAMLConfig.Size = new System.Drawing.Size(75, 30);
            this.btnGenerateSAMLConfig.TabIndex = 0;
            this.btnGenerateSAMLConfig.Text = "Generate";
            this.btnGenerateSAMLConfig.UseVisualStyleBackColor = true;
            this.btnGenerateSAMLConfig.Click += new System.EventHandler(this.btnGenerateSAMLConfig_Click);
            //
            // tableLayoutPanel2
            //
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 160F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnSelectWebFolder, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.txtWebAppPath, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(23, 23);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(754, 24);
            this.tableLayoutPanel2.TabIndex = 2;
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(160, 24);
            this.label1.TabIndex = 1;
            this.label1.Text = "Path to Web Application Folder";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // btnSelectWebFolder
            //
            this.btnSelectWebFolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnSelectWebFolder.Location = new System.Drawing.Point(674, 0);
            this.btnSelectWebFolder.Margin = new System.Windows.Forms.Padding(0);
            this.btnSelectWebFolder.Name = "btnSelectWebFolder";
            this.btnSelectWebFolder.Size = new System.Drawing.Size(80, 24);
            this.btnSelectWebFolder.TabIndex = 3;
            this.btnSelectWebFolder.Text = "...";
            this.btnSelectWebFolder.UseVisualStyleBackColor = true;
            this.btnSelectWebFolder.Click += new System.EventHandler(this.btnSelectWebFolder_Click);
            //
            // txtWebAppPath
            //
            this.txtWebAppPath.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.errorPopOver.SetError(this.txtWebAppPath, "Please select path");
            this.txtWebAppPath.Location = new System.Drawing.Point(163, 3);
            this.txtWebAppPath.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            this.txtWebAppPath.Name = "txtWebAppPath";
            this.txtWebAppPath.ReadOnly = true;
            this.txtWebAppPath.ShortcutsEnabled = false;
            this.txtWebAppPath.Size = new System.Drawing.Size(484, 20);
            this.txtWebAppPath.TabIndex = 2;
            this.txtWebAppPath.WordWrap = false;
            //
            // splitContainer1
            //
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(20, 70);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            //
            // splitContainer1.Panel1
            //
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel1.Controls.Add(this.label10);
            this.errorPopOver.SetIconAlignment(this.splitContainer1.Panel1, System.Windows.Forms.ErrorIconAlignment.TopLeft);
            //
            // splitContainer1.Panel2
            //
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel2.Controls.Add(this.txtWebUrl);
            this.splitContainer1.Size = new System.Drawing.Size(760, 24);
            this.splitContainer1.SplitterDistance = 184;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 3;
            //
            // label10
            //
            this.label10.BackColor = System.Drawing.SystemColors.Control;
            this.label10.Location = new System.Drawing.Point(3, 0);
            this.label10.Margin = new System.Windows.Forms.Padding(0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(146, 24);
            this.label10.TabIndex = 0;
            this.label10.Text = "Briritor Web Application URL";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // txtWebUrl
            //
            this.txtWebUrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtWebUrl.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
            this.errorPopOver.SetError(this.txtWebUrl, "Example: https://test.com");
            this.okProvider.SetIconPadding(this.txtWebUrl, 1);
            this.errorPopOver.SetIconPadding(this.txtWebUrl, 1);
            this.txtWebUrl.Location = new System.Drawing.Point(5, 0);
            this.txtWebUrl.Margin = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.txtWebUrl.MinimumSize = new System.Drawing.Size(2, 22);
            this.txtWebUrl.Name = "txtWebUrl";
            this.txtWebUrl.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txtWebUrl.Size = new System.Drawing.Size(484, 20);
            this.txtWebUrl.TabIndex = 0;
            this.txtWebUrl.WordWrap = false;
            this.txtWebUrl.Validating += new System.ComponentModel.CancelEventHandler(this.txtWebUrl_Validating);
            //
            // errorPopOver
            //
            this.errorPopOver.BlinkRate = 0;
            this.errorPopOver.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorPopOver.ContainerControl = this;
            this.errorPopOver.Icon = ((System.Drawing.Icon)(resources.GetObject("errorPopOver.Icon")));
            //
            // okProvider
            //
            this.okProvider.BlinkRate = 0;
            this.okProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.okProvider.ContainerControl = this;
            this.okProvider.Icon = ((System.Drawing.Icon)(resources.GetObject("okProvider.Icon")));
            //
            // AlfaSamlConfigurationDialog
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 541);
            this.Controls.Add(this.tableLayoutPanel1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "AlfaSamlConfigurationDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Briritor SAML Configuration";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabFileBased.ResumeLayout(false);
            this.tableLayoutFileBased.ResumeLayout(false);
            this.tableLayoutFileBased.PerformLayout();
            this.tabOnline.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tabSAMLConfiguration.ResumeLayout(false);
            grpBxIdpCertificate.ResumeLayout(false);
            grpBxIdpCertificate.PerformLayout();
            this.grpBxSpCertificate.ResumeLayout(false);
            this.grpBxSpCertificate.PerformLayout();
            this.grpSPCStoreValue.ResumeLayout(false);
            this.grpSPCStoreValue.PerformLayout();
            this.grpBxIdpMeta.ResumeLayout(false);
            this.grpBxIdpMeta.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorPopOver)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.okProvider)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
