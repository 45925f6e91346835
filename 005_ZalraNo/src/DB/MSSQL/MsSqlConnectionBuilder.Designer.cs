namespace ZalraNo.DB.MSSQL
{
    partial class MsSqlConnectionBuilder
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MsSqlConnectionBuilder));
            this.gb_Connection = new System.Windows.Forms.GroupBox();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_Ok = new System.Windows.Forms.Button();
            this.cmb_InitialDatabase = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.text_Password = new System.Windows.Forms.TextBox();
            this.text_UserName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.radio_UseUser = new System.Windows.Forms.RadioButton();
            this.radio_UseIntegratedSecurity = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.cmb_ServerName = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.gb_Connection.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_Connection
            // 
            this.gb_Connection.Controls.Add(this.btn_Cancel);
            this.gb_Connection.Controls.Add(this.btn_Ok);
            this.gb_Connection.Controls.Add(this.cmb_InitialDatabase);
            this.gb_Connection.Controls.Add(this.label5);
            this.gb_Connection.Controls.Add(this.groupBox1);
            this.gb_Connection.Controls.Add(this.label2);
            this.gb_Connection.Controls.Add(this.cmb_ServerName);
            this.gb_Connection.Controls.Add(this.label1);
            this.gb_Connection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gb_Connection.Location = new System.Drawing.Point(0, 0);
            this.gb_Connection.Name = "gb_Connection";
            this.gb_Connection.Size = new System.Drawing.Size(349, 335);
            this.gb_Connection.TabIndex = 0;
            this.gb_Connection.TabStop = false;
            this.gb_Connection.Text = "Connection Builder";
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(265, 300);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 7;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_Ok
            // 
            this.btn_Ok.Location = new System.Drawing.Point(179, 300);
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.Size = new System.Drawing.Size(75, 23);
            this.btn_Ok.TabIndex = 6;
            this.btn_Ok.Text = "OK";
            this.btn_Ok.UseVisualStyleBackColor = true;
            this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
            // 
            // cmb_InitialDatabase
            // 
            this.cmb_InitialDatabase.FormattingEnabled = true;
            this.cmb_InitialDatabase.Location = new System.Drawing.Point(16, 270);
            this.cmb_InitialDatabase.Name = "cmb_InitialDatabase";
            this.cmb_InitialDatabase.Size = new System.Drawing.Size(328, 21);
            this.cmb_InitialDatabase.TabIndex = 5;
            this.cmb_InitialDatabase.DropDown += new System.EventHandler(this.cmb_InitialDatabase_DropDown);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(15, 244);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(105, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Select the database:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.text_Password);
            this.groupBox1.Controls.Add(this.text_UserName);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.radio_UseUser);
            this.groupBox1.Controls.Add(this.radio_UseIntegratedSecurity);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(19, 102);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(325, 133);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            // 
            // text_Password
            // 
            this.text_Password.Location = new System.Drawing.Point(110, 97);
            this.text_Password.Name = "text_Password";
            this.text_Password.Size = new System.Drawing.Size(200, 20);
            this.text_Password.TabIndex = 5;
            // 
            // text_UserName
            // 
            this.text_UserName.Location = new System.Drawing.Point(110, 70);
            this.text_UserName.Name = "text_UserName";
            this.text_UserName.Size = new System.Drawing.Size(200, 20);
            this.text_UserName.TabIndex = 4;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(45, 96);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Password:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(42, 70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(61, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "User name:";
            // 
            // radio_UseUser
            // 
            this.radio_UseUser.AutoSize = true;
            this.radio_UseUser.Checked = true;
            this.radio_UseUser.Location = new System.Drawing.Point(7, 45);
            this.radio_UseUser.Name = "radio_UseUser";
            this.radio_UseUser.Size = new System.Drawing.Size(216, 17);
            this.radio_UseUser.TabIndex = 1;
            this.radio_UseUser.TabStop = true;
            this.radio_UseUser.Text = "Use a specific user name and password:";
            this.radio_UseUser.UseVisualStyleBackColor = true;
            this.radio_UseUser.CheckedChanged += new System.EventHandler(this.radio_UseUser_CheckedChanged);
            // 
            // radio_UseIntegratedSecurity
            // 
            this.radio_UseIntegratedSecurity.AutoSize = true;
            this.radio_UseIntegratedSecurity.Location = new System.Drawing.Point(7, 20);
            this.radio_UseIntegratedSecurity.Name = "radio_UseIntegratedSecurity";
            this.radio_UseIntegratedSecurity.Size = new System.Drawing.Size(168, 17);
            this.radio_UseIntegratedSecurity.TabIndex = 0;
            this.radio_UseIntegratedSecurity.Text = "Use System-Integrated Security";
            this.radio_UseIntegratedSecurity.UseVisualStyleBackColor = true;
            this.radio_UseIntegratedSecurity.CheckedChanged += new System.EventHandler(this.radio_UseIntegratedSecurity_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 86);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(257, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Enter the following information to log on to the server:";
            // 
            // cmb_ServerName
            // 
            this.cmb_ServerName.FormattingEnabled = true;
            this.cmb_ServerName.Location = new System.Drawing.Point(16, 47);
            this.cmb_ServerName.Name = "cmb_ServerName";
            this.cmb_ServerName.Size = new System.Drawing.Size(328, 21);
            this.cmb_ServerName.TabIndex = 1;
            this.cmb_ServerName.DropDown += new System.EventHandler(this.cmb_ServerName_DropDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(149, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select or enter a server name:";
            // 
            // MsSqlConnectionBuilder
            // 
            this.AcceptButton = this.btn_Ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(349, 335);
            this.Controls.Add(this.gb_Connection);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MsSqlConnectionBuilder";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MS SQL Connection Builder";
            this.gb_Connection.ResumeLayout(false);
            this.gb_Connection.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gb_Connection;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_Ok;
        private System.Windows.Forms.ComboBox cmb_InitialDatabase;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox text_Password;
        private System.Windows.Forms.TextBox text_UserName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton radio_UseUser;
        private System.Windows.Forms.RadioButton radio_UseIntegratedSecurity;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmb_ServerName;
        private System.Windows.Forms.Label label1;
    }
}
