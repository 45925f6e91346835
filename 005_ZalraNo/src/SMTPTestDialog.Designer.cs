namespace ZalraNo
{
    partial class SMTPTestDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SMTPTestDialog));
            this.label1 = new System.Windows.Forms.Label();
            this.edtSystemMailAccount = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.edtToAddress = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.edtCC = new System.Windows.Forms.TextBox();
            this.edtBCC = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.edtSubject = new System.Windows.Forms.TextBox();
            this.edtBody = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.btnSend = new System.Windows.Forms.Button();
            this.edtResult = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.edtSmtpServer = new System.Windows.Forms.TextBox();
            this.labelSMTPPort = new System.Windows.Forms.Label();
            this.edtSMTPPort = new System.Windows.Forms.TextBox();
            this.cmbSSLMode = new System.Windows.Forms.ComboBox();
            this.labelSSLMode = new System.Windows.Forms.Label();
            this.chkUseEmailBus = new System.Windows.Forms.CheckBox();
            this.labelSMTPPassword = new System.Windows.Forms.Label();
            this.edtSMTPPassword = new System.Windows.Forms.TextBox();
            this.labelSMTPUser = new System.Windows.Forms.Label();
            this.edtSMTPUser = new System.Windows.Forms.TextBox();
            this.chkEnableSMTPAuthentication = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 125);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(211, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "System Email Account (from BriritorMS.xml)";
            // 
            // edtSystemMailAccount
            // 
            this.edtSystemMailAccount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtSystemMailAccount.Location = new System.Drawing.Point(14, 141);
            this.edtSystemMailAccount.Name = "edtSystemMailAccount";
            this.edtSystemMailAccount.Size = new System.Drawing.Size(283, 20);
            this.edtSystemMailAccount.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(312, 125);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Send to Email";
            // 
            // edtToAddress
            // 
            this.edtToAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtToAddress.Location = new System.Drawing.Point(313, 141);
            this.edtToAddress.Name = "edtToAddress";
            this.edtToAddress.Size = new System.Drawing.Size(269, 20);
            this.edtToAddress.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 165);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(21, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "CC";
            // 
            // edtCC
            // 
            this.edtCC.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtCC.Location = new System.Drawing.Point(15, 181);
            this.edtCC.Multiline = true;
            this.edtCC.Name = "edtCC";
            this.edtCC.Size = new System.Drawing.Size(568, 53);
            this.edtCC.TabIndex = 7;
            // 
            // edtBCC
            // 
            this.edtBCC.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtBCC.Location = new System.Drawing.Point(14, 257);
            this.edtBCC.Multiline = true;
            this.edtBCC.Name = "edtBCC";
            this.edtBCC.Size = new System.Drawing.Size(568, 58);
            this.edtBCC.TabIndex = 9;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 241);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(28, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "BCC";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(14, 317);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(43, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Subject";
            // 
            // edtSubject
            // 
            this.edtSubject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtSubject.Location = new System.Drawing.Point(14, 333);
            this.edtSubject.Multiline = true;
            this.edtSubject.Name = "edtSubject";
            this.edtSubject.Size = new System.Drawing.Size(568, 59);
            this.edtSubject.TabIndex = 11;
            // 
            // edtBody
            // 
            this.edtBody.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtBody.Location = new System.Drawing.Point(14, 418);
            this.edtBody.Multiline = true;
            this.edtBody.Name = "edtBody";
            this.edtBody.Size = new System.Drawing.Size(568, 66);
            this.edtBody.TabIndex = 13;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(14, 402);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(31, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "Body";
            // 
            // btnSend
            // 
            this.btnSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSend.Location = new System.Drawing.Point(512, 492);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(69, 20);
            this.btnSend.TabIndex = 14;
            this.btnSend.Text = "Send";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.OnSend);
            // 
            // edtResult
            // 
            this.edtResult.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtResult.Location = new System.Drawing.Point(14, 530);
            this.edtResult.Multiline = true;
            this.edtResult.Name = "edtResult";
            this.edtResult.Size = new System.Drawing.Size(568, 101);
            this.edtResult.TabIndex = 16;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(14, 514);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(37, 13);
            this.label7.TabIndex = 15;
            this.label7.Text = "Result";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(12, 29);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(71, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "SMTP Server";
            // 
            // edtSmtpServer
            // 
            this.edtSmtpServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtSmtpServer.Location = new System.Drawing.Point(14, 45);
            this.edtSmtpServer.Name = "edtSmtpServer";
            this.edtSmtpServer.Size = new System.Drawing.Size(284, 20);
            this.edtSmtpServer.TabIndex = 1;
            // 
            // labelSMTPPort
            // 
            this.labelSMTPPort.AutoSize = true;
            this.labelSMTPPort.Location = new System.Drawing.Point(316, 29);
            this.labelSMTPPort.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelSMTPPort.Name = "labelSMTPPort";
            this.labelSMTPPort.Size = new System.Drawing.Size(26, 13);
            this.labelSMTPPort.TabIndex = 159;
            this.labelSMTPPort.Text = "Port";
            // 
            // edtSMTPPort
            // 
            this.edtSMTPPort.Location = new System.Drawing.Point(314, 45);
            this.edtSMTPPort.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.edtSMTPPort.Name = "edtSMTPPort";
            this.edtSMTPPort.Size = new System.Drawing.Size(70, 20);
            this.edtSMTPPort.TabIndex = 158;
            // 
            // cmbSSLMode
            // 
            this.cmbSSLMode.AutoSize = true;
            this.cmbSSLMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSSLMode.FormattingEnabled = true;
            this.cmbSSLMode.Location = new System.Drawing.Point(400, 45);
            this.cmbSSLMode.Margin = new System.Windows.Forms.Padding(7, 9, 7, 9);
            this.cmbSSLMode.Name = "cmbSSLMode";
            this.cmbSSLMode.Size = new System.Drawing.Size(60, 18);
            this.cmbSSLMode.TabIndex = 169;
            // 
            // labelSSLMode
            // 
            this.labelSSLMode.AutoSize = true;
            this.labelSSLMode.Location = new System.Drawing.Point(400, 29);
            this.labelSSLMode.Margin = new System.Windows.Forms.Padding(7, 0, 7, 0);
            this.labelSSLMode.Name = "labelSSLMode";
            this.labelSSLMode.Size = new System.Drawing.Size(70, 15);
            this.labelSSLMode.TabIndex = 168;
            this.labelSSLMode.Text = "Encryption (SSL/TLS)";
            // 
            // chkUseEmailBus
            // 
            this.chkUseEmailBus.AutoSize = true;
            this.chkUseEmailBus.Location = new System.Drawing.Point(470, 5);
            this.chkUseEmailBus.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.chkUseEmailBus.Name = "chkUseEmailBus";
            this.chkUseEmailBus.Size = new System.Drawing.Size(68, 17);
            this.chkUseEmailBus.TabIndex = 170;
            this.chkUseEmailBus.Checked = true;
            this.chkUseEmailBus.Text = "Execute via AlfaServer";
            this.chkUseEmailBus.UseVisualStyleBackColor = true;
            this.chkUseEmailBus.CheckedChanged += this.OnChangeUseEmailBus;
            // 
            // labelSMTPPassword
            // 
            this.labelSMTPPassword.AutoSize = true;
            this.labelSMTPPassword.Location = new System.Drawing.Point(313, 73);
            this.labelSMTPPassword.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelSMTPPassword.Name = "labelSMTPPassword";
            this.labelSMTPPassword.Size = new System.Drawing.Size(53, 13);
            this.labelSMTPPassword.TabIndex = 167;
            this.labelSMTPPassword.Text = "Password";
            // 
            // edtSMTPPassword
            // 
            this.edtSMTPPassword.Location = new System.Drawing.Point(314, 91);
            this.edtSMTPPassword.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.edtSMTPPassword.Name = "edtSMTPPassword";
            this.edtSMTPPassword.PasswordChar = '*';
            this.edtSMTPPassword.Size = new System.Drawing.Size(269, 20);
            this.edtSMTPPassword.TabIndex = 166;
            // 
            // labelSMTPUser
            // 
            this.labelSMTPUser.AutoSize = true;
            this.labelSMTPUser.Location = new System.Drawing.Point(12, 73);
            this.labelSMTPUser.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelSMTPUser.Name = "labelSMTPUser";
            this.labelSMTPUser.Size = new System.Drawing.Size(29, 13);
            this.labelSMTPUser.TabIndex = 165;
            this.labelSMTPUser.Text = "User";
            // 
            // edtSMTPUser
            // 
            this.edtSMTPUser.Location = new System.Drawing.Point(15, 91);
            this.edtSMTPUser.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.edtSMTPUser.Name = "edtSMTPUser";
            this.edtSMTPUser.Size = new System.Drawing.Size(283, 20);
            this.edtSMTPUser.TabIndex = 164;
            // 
            // chkEnableSMTPAuthentication
            // 
            this.chkEnableSMTPAuthentication.AutoSize = true;
            this.chkEnableSMTPAuthentication.Location = new System.Drawing.Point(470, 49);
            this.chkEnableSMTPAuthentication.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.chkEnableSMTPAuthentication.Name = "chkEnableSMTPAuthentication";
            this.chkEnableSMTPAuthentication.Size = new System.Drawing.Size(130, 17);
            this.chkEnableSMTPAuthentication.TabIndex = 169;
            this.chkEnableSMTPAuthentication.Text = "Enable Authentication";
            this.chkEnableSMTPAuthentication.UseVisualStyleBackColor = true;
            this.chkEnableSMTPAuthentication.CheckedChanged += this.OnChangeEnableSMTPAuthentication;
            // 
            // SMTPTestDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(611, 661);
            this.Controls.Add(this.chkEnableSMTPAuthentication);
            this.Controls.Add(this.labelSMTPPassword);
            this.Controls.Add(this.edtSMTPPassword);
            this.Controls.Add(this.labelSMTPUser);
            this.Controls.Add(this.edtSMTPUser);
            this.Controls.Add(this.cmbSSLMode);
            this.Controls.Add(this.labelSSLMode);
            this.Controls.Add(this.chkUseEmailBus);
            this.Controls.Add(this.labelSMTPPort);
            this.Controls.Add(this.edtSMTPPort);
            this.Controls.Add(this.edtSmtpServer);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.edtResult);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.edtBody);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.edtSubject);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.edtBCC);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.edtCC);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.edtToAddress);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.edtSystemMailAccount);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SMTPTestDialog";
            this.Text = "SMTP Test Dialog";
            this.Load += this.OnLoad;
            this.ResumeLayout(false);
            this.PerformLayout();        }

        #endregion

        private Label label1;
        private TextBox edtSystemMailAccount;
        private Label label2;
        private TextBox edtToAddress;
        private Label label3;
        private TextBox edtCC;
        private TextBox edtBCC;
        private Label label4;
        private Label label5;
        private TextBox edtSubject;
        private TextBox edtBody;
        private Label label6;
        private Button btnSend;
        private TextBox edtResult;
        private Label label7;
        private Label label8;
        private TextBox edtSmtpServer;
        private Label labelSMTPPort;
        private TextBox edtSMTPPort;
        private ComboBox cmbSSLMode;
        private Label labelSSLMode;
        private CheckBox chkUseEmailBus;
        private Label labelSMTPPassword;
        private TextBox edtSMTPPassword;
        private Label labelSMTPUser;
        private TextBox edtSMTPUser;
        private CheckBox chkEnableSMTPAuthentication;
    }
}
