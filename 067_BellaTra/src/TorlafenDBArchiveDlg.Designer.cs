using QuanoLix;

namespace BellaTra
{
	partial class AlfaDBArchiveDlg
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDBArchiveDlg));
            this.btnOk = new System.Windows.Forms.Button();
            this.fileChooserCaption = new System.Windows.Forms.Label();
            this.txtFile = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.databaseLbl = new System.Windows.Forms.Label();
            this.chooseFileBtn = new System.Windows.Forms.Button();
            this.dbImage = new System.Windows.Forms.PictureBox();
            this.cbxUserSettings = new System.Windows.Forms.CheckBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnAbort = new System.Windows.Forms.Button();
            this.messageLb = new System.Windows.Forms.Label();
            this.cbxAudit = new System.Windows.Forms.CheckBox();
            this.labTime = new System.Windows.Forms.Label();
            this.labValue2 = new System.Windows.Forms.Label();
            this.cbxSqueezeAudit = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.dbImage)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.AutoSize = true;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Location = new System.Drawing.Point(440, 172);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 25);
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "Archive";
            this.btnOk.Click += new System.EventHandler(this.OnArchive);
            // 
            // fileChooserCaption
            // 
            this.fileChooserCaption.Location = new System.Drawing.Point(16, 56);
            this.fileChooserCaption.Name = "fileChooserCaption";
            this.fileChooserCaption.Size = new System.Drawing.Size(456, 24);
            this.fileChooserCaption.TabIndex = 1;
            this.fileChooserCaption.Text = "The file in which you want to archive the Briritor database:";
            // 
            // txtFile
            // 
            this.txtFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFile.Location = new System.Drawing.Point(16, 83);
            this.txtFile.Name = "txtFile";
            this.txtFile.ReadOnly = true;
            this.txtFile.Size = new System.Drawing.Size(557, 20);
            this.txtFile.TabIndex = 2;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Location = new System.Drawing.Point(528, 174);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "Close";
            // 
            // databaseLbl
            // 
            this.databaseLbl.Location = new System.Drawing.Point(48, 16);
            this.databaseLbl.Name = "databaseLbl";
            this.databaseLbl.Size = new System.Drawing.Size(250, 16);
            this.databaseLbl.TabIndex = 0;
            this.databaseLbl.Text = "[Unknown]";
            // 
            // chooseFileBtn
            // 
            this.chooseFileBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chooseFileBtn.Location = new System.Drawing.Point(579, 80);
            this.chooseFileBtn.Name = "chooseFileBtn";
            this.chooseFileBtn.Size = new System.Drawing.Size(24, 23);
            this.chooseFileBtn.TabIndex = 3;
            this.chooseFileBtn.Text = "...";
            this.chooseFileBtn.Click += new System.EventHandler(this.OnSelectFile);
            // 
            // dbImage
            // 
            this.dbImage.Image = ((System.Drawing.Image)(resources.GetObject("dbImage.Image")));
            this.dbImage.Location = new System.Drawing.Point(16, 16);
            this.dbImage.Name = "dbImage";
            this.dbImage.Size = new System.Drawing.Size(16, 16);
            this.dbImage.TabIndex = 20;
            this.dbImage.TabStop = false;
            // 
            // cbxUserSettings
            // 
            this.cbxUserSettings.Checked = true;
            this.cbxUserSettings.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxUserSettings.Location = new System.Drawing.Point(16, 109);
            this.cbxUserSettings.Name = "cbxUserSettings";
            this.cbxUserSettings.Size = new System.Drawing.Size(456, 24);
            this.cbxUserSettings.TabIndex = 4;
            this.cbxUserSettings.Text = "Include User Settings";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(16, 238);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(587, 24);
            this.progressBar.TabIndex = 9;
            // 
            // btnAbort
            // 
            this.btnAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAbort.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAbort.Location = new System.Drawing.Point(528, 174);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new System.Drawing.Size(75, 23);
            this.btnAbort.TabIndex = 7;
            this.btnAbort.Text = "Cancel";
            this.btnAbort.Click += new System.EventHandler(this.OnAbort);
            // 
            // messageLb
            // 
            this.messageLb.Location = new System.Drawing.Point(16, 211);
            this.messageLb.Name = "messageLb";
            this.messageLb.Size = new System.Drawing.Size(456, 24);
            this.messageLb.TabIndex = 8;
            this.messageLb.Text = "On Start...";
            this.messageLb.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cbxAudit
            // 
            this.cbxAudit.Checked = true;
            this.cbxAudit.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxAudit.Location = new System.Drawing.Point(16, 138);
            this.cbxAudit.Name = "cbxAudit";
            this.cbxAudit.Size = new System.Drawing.Size(456, 24);
            this.cbxAudit.TabIndex = 5;
            this.cbxAudit.Text = "Include Audit";
            this.cbxAudit.CheckedChanged += new System.EventHandler(this.OnIncludeAuditChanged);
            // 
            // labTime
            // 
            this.labTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labTime.AutoSize = true;
            this.labTime.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.labTime.Location = new System.Drawing.Point(554, 16);
            this.labTime.Name = "labTime";
            this.labTime.Size = new System.Drawing.Size(49, 13);
            this.labTime.TabIndex = 21;
            this.labTime.Text = "00:00:00";
            // 
            // labValue2
            // 
            this.labValue2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labValue2.ForeColor = System.Drawing.Color.Black;
            this.labValue2.Location = new System.Drawing.Point(496, 211);
            this.labValue2.Name = "labValue2";
            this.labValue2.Size = new System.Drawing.Size(107, 24);
            this.labValue2.TabIndex = 22;
            this.labValue2.Text = "0";
            this.labValue2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbxSqueezeAudit
            // 
            this.cbxSqueezeAudit.Checked = true;
            this.cbxSqueezeAudit.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxSqueezeAudit.Location = new System.Drawing.Point(16, 168);
            this.cbxSqueezeAudit.Name = "cbxSqueezeAudit";
            this.cbxSqueezeAudit.Size = new System.Drawing.Size(387, 24);
            this.cbxSqueezeAudit.TabIndex = 23;
            this.cbxSqueezeAudit.Text = "Squeeze Audit Tables";
            // 
            // TorlafenDBArchiveDlg
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(615, 264);
            this.ControlBox = false;
            this.Controls.Add(this.cbxSqueezeAudit);
            this.Controls.Add(this.labValue2);
            this.Controls.Add(this.labTime);
            this.Controls.Add(this.cbxAudit);
            this.Controls.Add(this.messageLb);
            this.Controls.Add(this.btnAbort);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.cbxUserSettings);
            this.Controls.Add(this.dbImage);
            this.Controls.Add(this.chooseFileBtn);
            this.Controls.Add(this.databaseLbl);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtFile);
            this.Controls.Add(this.fileChooserCaption);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AlfaDBArchiveDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Briritor Archive Manager";
            this.Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this.dbImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private System.Windows.Forms.TextBox txtFile;
		private System.Windows.Forms.Label databaseLbl;
		private System.Windows.Forms.Button chooseFileBtn;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label messageLb;
		private System.Windows.Forms.Label fileChooserCaption;
		private System.Windows.Forms.PictureBox dbImage;
		private System.Windows.Forms.CheckBox cbxUserSettings;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button btnAbort;
		private System.ComponentModel.BackgroundWorker worker;
		private AlfaCore.AlfaDBArchiveManager mngr;
		private System.Exception errorException;
		private System.DateTime startTime = System.DateTime.MinValue;
		private System.Windows.Forms.CheckBox cbxAudit;
		private System.Windows.Forms.Label labTime;
		private System.Windows.Forms.Timer timer;
		private System.Windows.Forms.Label labValue2;
		private System.Windows.Forms.CheckBox cbxSqueezeAudit;
		private bool bAnonymize = false;
		private bool bSuccess = true;
	}
}
