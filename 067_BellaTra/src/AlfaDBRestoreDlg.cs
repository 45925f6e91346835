/*
 * Runs a database restore from an archive file chosen by the user, on a background worker, while
 * the dialog shows progress and elapsed time. OnRestore checks the path, copies the file and audit
 * options into the restore manager, starts a one-second timer and then starts the worker. On the
 * worker thread, ExecuteRestore calls the manager's Run, and each progress report it gets back
 * passes through ShowProgress and ReportProgress to ProgressChanged on the UI thread. The flag
 * bSuccess and the field errorException are shared by OnRestore, OnAbort, ExecuteRestore and
 * ShowProgress, and RunWorkerCompleted reads them to pick the closing message.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using QuanoLix;

namespace BellaTra
{
    public partial class AlfaDBRestoreDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtFile;
		private System.Windows.Forms.Label databaseLbl;
		private System.Windows.Forms.Button chooseFileBtn;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label messageLb;
		private System.Windows.Forms.Label fileChooserCaption;
		private System.Windows.Forms.PictureBox dbImage;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button btnAbort;
		/// <summary>
		/// Set true only after mngr.Run returns without throwing; callers read it through
		/// RestartMSRequired.
		/// </summary>
		private bool bRestartMS = false;
		/// <summary>
		/// A new worker is created for each restore and disposed and cleared in RunWorkerCompleted.
		/// </summary>
		private BackgroundWorker worker;
        private AlfaCore.AlfaDBRestoreManager    mngr;
		/// <summary>
		/// The exception caught on the worker thread, kept so RunWorkerCompleted can show it on the
		/// UI thread.
		/// </summary>
		private System.Exception errorException = null;
        private System.Windows.Forms.CheckBox cbxAudit;
        private System.Windows.Forms.Label labTime;
		/// <summary>
		/// Set when a restore starts; both the ticking label and the final message measure from it.
		/// </summary>
		private DateTime startTime = DateTime.MinValue;
		/// <summary>
		/// Created per restore in OnRestore and disposed in RunWorkerCompleted, so it is null while
		/// no restore runs.
		/// </summary>
		private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Label labValue2;
		private System.Windows.Forms.CheckBox cbxSqueezeAudit;
		private System.Windows.Forms.Label adbVersionLabel;
		/// <summary>
		/// Reset to true by each OnRestore; set false by a confirmed abort or by an exception from
		/// the restore.
		/// </summary>
		private bool bSuccess = true;
		public string AdbVersion = "";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        //=====================================================================
		public AlfaDBRestoreDlg( AlfaCore.AlfaDBRestoreManager aMngr ) 
		{
            mngr = aMngr;
			// The controls exist only after InitializeComponent, so the image change and the
			// translation must come after it.
			InitializeComponent();
			dbImage.Image = AlfaImageUtils.CreateTransparentBitmap(dbImage.Image);
			FormsTr.TranslateControl(this);
		}

        //=====================================================================
		public bool RestartMSRequired
		{
			get {return bRestartMS;}
		}

		public bool Success
		{
			get {return bSuccess;}
		}
		
        //=====================================================================
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

        //=====================================================================
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BellaTra.AlfaDBRestoreDlg));
			this.btnOk = new System.Windows.Forms.Button();
			this.fileChooserCaption = new System.Windows.Forms.Label();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.databaseLbl = new System.Windows.Forms.Label();
			this.chooseFileBtn = new System.Windows.Forms.Button();
			this.dbImage = new System.Windows.Forms.PictureBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.btnAbort = new System.Windows.Forms.Button();
			this.messageLb = new System.Windows.Forms.Label();
			this.cbxAudit = new System.Windows.Forms.CheckBox();
			this.labTime = new System.Windows.Forms.Label();
			this.labValue2 = new System.Windows.Forms.Label();
			this.cbxSqueezeAudit = new System.Windows.Forms.CheckBox();
			this.adbVersionLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.dbImage)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.AutoSize = true;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOk.Location = new System.Drawing.Point(404, 201);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(91, 32);
			this.btnOk.TabIndex = 6;
			this.btnOk.Text = "Restore";
			this.btnOk.Click += new System.EventHandler(this.OnRestore);
			// 
			// fileChooserCaption
			// 
			this.fileChooserCaption.Location = new System.Drawing.Point(19, 65);
			this.fileChooserCaption.Name = "fileChooserCaption";
			this.fileChooserCaption.Size = new System.Drawing.Size(547, 27);
			this.fileChooserCaption.TabIndex = 1;
			this.fileChooserCaption.Text = "Select the file from which you want to restore the Briritor database:";
			// 
			// txtFile
			// 
			this.txtFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtFile.Location = new System.Drawing.Point(19, 96);
			this.txtFile.Name = "txtFile";
			this.txtFile.ReadOnly = true;
			this.txtFile.Size = new System.Drawing.Size(546, 22);
			this.txtFile.TabIndex = 2;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(509, 204);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(92, 27);
			this.btnCancel.TabIndex = 15;
			this.btnCancel.Text = "Close";
			// 
			// databaseLbl
			// 
			this.databaseLbl.Location = new System.Drawing.Point(58, 18);
			this.databaseLbl.Name = "databaseLbl";
			this.databaseLbl.Size = new System.Drawing.Size(250, 19);
			this.databaseLbl.TabIndex = 0;
			this.databaseLbl.Text = "[Unknown]";
			// 
			// chooseFileBtn
			// 
			this.chooseFileBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chooseFileBtn.Location = new System.Drawing.Point(572, 92);
			this.chooseFileBtn.Name = "chooseFileBtn";
			this.chooseFileBtn.Size = new System.Drawing.Size(29, 27);
			this.chooseFileBtn.TabIndex = 3;
			this.chooseFileBtn.Text = "...";
			this.chooseFileBtn.Click += new System.EventHandler(this.OnSelectFile);
			// 
			// dbImage
			// 
			this.dbImage.Image = ((System.Drawing.Image)(resources.GetObject("dbImage.Image")));
			this.dbImage.Location = new System.Drawing.Point(19, 18);
			this.dbImage.Name = "dbImage";
			this.dbImage.Size = new System.Drawing.Size(19, 19);
			this.dbImage.TabIndex = 20;
			this.dbImage.TabStop = false;
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(19, 306);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(582, 28);
			this.progressBar.TabIndex = 9;
			// 
			// btnAbort
			// 
			this.btnAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAbort.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnAbort.Location = new System.Drawing.Point(509, 206);
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.Size = new System.Drawing.Size(92, 27);
			this.btnAbort.TabIndex = 7;
			this.btnAbort.Text = "Cancel";
			this.btnAbort.Click += new System.EventHandler(this.OnAbort);
			// 
			// messageLb
			// 
			this.messageLb.Location = new System.Drawing.Point(18, 258);
			this.messageLb.Name = "messageLb";
			this.messageLb.Size = new System.Drawing.Size(547, 27);
			this.messageLb.TabIndex = 8;
			this.messageLb.Text = "On Start...";
			this.messageLb.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbxAudit
			// 
			this.cbxAudit.Checked = true;
			this.cbxAudit.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbxAudit.Location = new System.Drawing.Point(19, 174);
			this.cbxAudit.Name = "cbxAudit";
			this.cbxAudit.Size = new System.Drawing.Size(297, 28);
			this.cbxAudit.TabIndex = 5;
			this.cbxAudit.Text = "Include Audit";
			this.cbxAudit.CheckedChanged += new System.EventHandler(this.OnIncludeAuditChanged);
			// 
			// labTime
			// 
			this.labTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labTime.AutoSize = true;
			this.labTime.ForeColor = System.Drawing.Color.DarkSlateGray;
			this.labTime.Location = new System.Drawing.Point(541, 18);
			this.labTime.Name = "labTime";
			this.labTime.Size = new System.Drawing.Size(55, 16);
			this.labTime.TabIndex = 21;
			this.labTime.Text = "00:00:00";
			// 
			// labValue2
			// 
			this.labValue2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labValue2.ForeColor = System.Drawing.Color.Black;
			this.labValue2.Location = new System.Drawing.Point(471, 258);
			this.labValue2.Name = "labValue2";
			this.labValue2.Size = new System.Drawing.Size(130, 27);
			this.labValue2.TabIndex = 22;
			this.labValue2.Text = "0";
			this.labValue2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbxSqueezeAudit
			// 
			this.cbxSqueezeAudit.Checked = true;
			this.cbxSqueezeAudit.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbxSqueezeAudit.Location = new System.Drawing.Point(19, 126);
			this.cbxSqueezeAudit.Name = "cbxSqueezeAudit";
			this.cbxSqueezeAudit.Size = new System.Drawing.Size(465, 27);
			this.cbxSqueezeAudit.TabIndex = 23;
			this.cbxSqueezeAudit.Text = "Squeeze Audit Tables";
			// 
			// adbVersionLabel
			// 
			this.adbVersionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.adbVersionLabel.AutoSize = true;
			this.adbVersionLabel.Location = new System.Drawing.Point(242, 18);
			this.adbVersionLabel.Name = "adbVersionLabel";
			this.adbVersionLabel.Size = new System.Drawing.Size(0, 16);
			this.adbVersionLabel.TabIndex = 24;
			// 
			// AlfaDBRestoreDlg
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(615, 349);
			this.ControlBox = false;
			this.Controls.Add(this.adbVersionLabel);
			this.Controls.Add(this.cbxSqueezeAudit);
			this.Controls.Add(this.labValue2);
			this.Controls.Add(this.labTime);
			this.Controls.Add(this.cbxAudit);
			this.Controls.Add(this.messageLb);
			this.Controls.Add(this.btnAbort);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.dbImage);
			this.Controls.Add(this.chooseFileBtn);
			this.Controls.Add(this.databaseLbl);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.txtFile);
			this.Controls.Add(this.fileChooserCaption);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "AlfaDBRestoreDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Briritor Restore Manager";
			this.Load += new System.EventHandler(OnLoad);
			((System.ComponentModel.ISupportInitialize)(this.dbImage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		
        //=====================================================================
		private void OnLoad(object sender, System.EventArgs e)
		{
			btnAbort.Visible = false;
			// Shows "Name : SolutionCaption", or only the name when the caption is null or empty.
			string db = (string.IsNullOrEmpty(mngr.Database.Alias.SolutionCaption)) 
				? mngr.Database.Alias.Name : mngr.Database.Alias.Name + " : " + mngr.Database.Alias.SolutionCaption;
			databaseLbl.Text = db;
            // Both audit boxes start from the model's audit state, and squeezing cannot be changed
            // when audit is off.
            cbxAudit.Checked = mngr.ModelSource.IsAuditActive;
			cbxSqueezeAudit.Checked = mngr.ModelSource.IsAuditActive;
			cbxSqueezeAudit.Enabled = mngr.ModelSource.IsAuditActive;
		}

		//=====================================================================
		private void OnSelectFile(object sender, System.EventArgs e)
		{
			System.Windows.Forms.FileDialog dlg = null;
			dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.CheckFileExists = true;
			dlg.Title="Choose database archive file";
			dlg.RestoreDirectory = true;
            // Offers three archive extensions as separate filter entries, with *.adbz listed
            // first.
            dlg.Filter = "BRIRITOR ARCHIVE (*.adbz)|*.adbz|BRIRITOR ARCHIVE (*.adb7)|*.adb7|BRIRITOR ARCHIVE (*.adb)|*.adb";
			
			DialogResult result = dlg.ShowDialog();
			dlg.Dispose();
			// Cancelling the file dialog leaves the previous path in the read-only text box.
			if (result != DialogResult.OK) return;

			txtFile.Text = dlg.FileName;
		}
		
		private void OnIncludeAuditChanged(object sender, EventArgs e)
		{
			// The squeeze box is only disabled, not cleared, so its checked value still reaches
			// mngr.SqueezeAudit.
			cbxSqueezeAudit.Enabled = cbxAudit.Checked;
		}

        //=====================================================================
		private void OnRestore(object sender, System.EventArgs e)
		{
			bSuccess = true;
			string filePath = txtFile.Text;
			// The text box is read-only, so it is empty until a file has been picked in
			// OnSelectFile.
			if ( filePath == "" ) 
			{
				AlfaGui.ShowError(AlfaCore.Tr.Translate("The file has not been defined."));
				return;
			}
			
            // While the restore runs, Restore and Close are hidden and only the abort button is
            // shown; RunWorkerCompleted reverses this.
            btnOk.Visible = false;
            btnCancel.Visible = false;
            btnAbort.Visible = true;
            chooseFileBtn.Enabled = false;

			// The manager is configured before the worker starts, since ExecuteRestore reads it on
			// the other thread.
			mngr.FileName = filePath;
            mngr.Audit = cbxAudit.Checked;
			mngr.SqueezeAudit = cbxSqueezeAudit.Checked;
			mngr.IgnoreCaseSensitivity = false;

			startTime = System.DateTime.Now;
			timer = new System.Windows.Forms.Timer();
			timer.Interval = 1000;
			timer.Tick += new EventHandler(OnTimerTick);
			timer.Start();
			// Starts the worker last, after the buttons, manager and timer are ready.
			InitializeBackgoundWorker();
		}

        private void OnAbort (object sender, System.EventArgs e)
		{
			// The restore continues unless the user confirms the warning.
			if (AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Cancelling the restore meta model interaction will render the database useless for further operation with Briritor. You will have to restore a database archive before you can proceed using this database with the Briritor application. Do you want to proceed?")))
			{
				bSuccess = false;
				// ExecuteRestore never reads CancellationPending, so the abort reaches the manager
				// only as the false that ShowProgress returns from its next hook call.
				worker.CancelAsync();
			}
			
		}
		private void InitializeBackgoundWorker() 
		{
			worker = new BackgroundWorker();
			// Progress reporting must be on, or the ReportProgress call in ShowProgress would
			// throw.
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += new DoWorkEventHandler(ExecuteRestore);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
			worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);

			worker.RunWorkerAsync();
		}
		/// <summary>
		/// Runs on the UI thread when the restore has ended: the buttons come back, and the result
		/// is reported as the archive dialog reports its own.
		/// </summary>
		private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			timer.Stop();
			timer.Dispose();
			timer = null;

			// The worker is disposed and set to null here, and a later OnRestore creates a fresh
			// one.
			worker.Dispose();
			worker = null;

			btnOk.Visible = true;
			btnCancel.Visible = true;
			btnAbort.Visible = false;
			chooseFileBtn.Enabled = true;

			// Only the Hours, Minutes and Seconds parts are formatted; a span of 1 h 2 min 3 s
			// shows as 01:02:03.
			TimeSpan span = DateTime.Now.Subtract(startTime);
			string sWork = String.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);

			// An abort leaves errorException null, so only the warning appears; an exception shows
			// the error and then the same warning.
			if (!bSuccess)
			{
				if (errorException != null)
				{
					Exception ex = new Exception(AlfaCore.Tr.Translate("Exception has been thrown by Backup/Restore manager:") + "\r\n" + errorException.Message, errorException);
					AlfaGui.ShowError(this, ex);
				}
				AlfaGui.ShowWarning(AlfaCore.Tr.Translate("The restore process was stopped.") + "\r\n" + AlfaCore.Tr.Translate("You will have to restore a database archive before you can proceed using this database with the Briritor application."));
			}
			else
			{
				AlfaGui.ShowInfo(string.Format(AlfaCore.Tr.Translate("The restore process is complete. Elapsed time {0}."), sWork));
			}
			// The dialog closes after success and after failure alike.
			Close();
		}

		private void OnTimerTick(object sender, EventArgs args)
		{
			// Runs on the UI thread once a second and shows the same hh:mm:ss format as the final
			// message.
			TimeSpan span = DateTime.Now.Subtract(startTime);
			string timeText = String.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
			labTime.Text = timeText;
			labTime.Invalidate(true);
		}

		protected void ExecuteRestore(object sender, DoWorkEventArgs e) 
		{
			try
			{
                // The thread culture is switched to the model's MMCulture only when a model source
                // and a culture manager both exist and at least one culture is listed.
                if (mngr.Database.ModelSource != null &&
                    mngr.Database.ModelSource.MultiCultureManager != null &&
                    mngr.Database.ModelSource.MultiCultureManager.MMCultures.Count > 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(mngr.Database.ModelSource.MMCulture);
                }
                // The hook is attached before Run so that progress from the start of the restore
                // reaches the dialog.
                mngr.ProgressHook += new ProgressHook(ShowProgress);
				mngr.Run(txtFile.Text);
				bRestartMS = true;
                DialogResult = System.Windows.Forms.DialogResult.OK;
			}
			catch (Exception ex)
			{
				// Catching here keeps the worker from ending with e.Error, and RunWorkerCompleted
				// uses bSuccess and errorException instead.
				bSuccess = false;
				errorException = ex;
			}
		} // end ExecuteRestore
		private void ProgressChanged(object sender, ProgressChangedEventArgs e) 
		{
			// A status with a Tag only updates the version label; any other status updates the
			// message, the counter and the bar.
			ProgressStatus status = e.UserState as ProgressStatus;
			if (status != null)
			{
				if (status.Tag != null)
				{
					adbVersionLabel.Text = status.Message  + ": " + status.Tag.ToString();
					adbVersionLabel.Invalidate(true);
				}
				else
				{
					// The version label is filled from mngr.ADBVersionMsg only if no tagged status
					// has set it yet.
					if (string.IsNullOrWhiteSpace(adbVersionLabel.Text))
						adbVersionLabel.Text = mngr.ADBVersionMsg;
					messageLb.Text = status.Message;
					if( status.Value2 != -1)
						labValue2.Text = status.Value2.ToString();
					else
						labValue2.Text = "";
					// A percentage outside the bar's range resets the bar to 0; with the default
					// range 0 to 100, a value of 150 gives 0.
					if( e.ProgressPercentage == 0 )
						progressBar.Value = 0;
					else if( e.ProgressPercentage < progressBar.Minimum || e.ProgressPercentage > progressBar.Maximum )
						progressBar.Value = 0;
					else
						progressBar.Value = e.ProgressPercentage;
				}
			}
		} // end ProgressChanged

		protected bool ShowProgress( ProgressStatus aStatus )
		{
			// ReportProgress marshals to the UI thread, where ProgressChanged reads the status
			// passed along with that report.
			worker.ReportProgress( aStatus.Value1, aStatus );
			// Returns false once an abort has been confirmed or the restore has failed, which is
			// the only stop signal the manager gets.
			return bSuccess;
		} // end ShowProgress
	}  // end class AlfaDBRestoreDlg
}
