/*
 * Runs a data anonymization of a model source on a background thread and reports how it ended. The
 * constructor creates an AlfaAnonymizationManager and fills in a temporary log path. The Anonymize
 * button swaps the visible buttons and starts a BackgroundWorker, whose DoWork handler calls
 * ExecuteAnonymization. Progress travels from the manager's ProgressHook through ShowProgress and
 * ReportProgress to ProgressChanged on the UI thread. The shared fields bSuccess, bAborted and
 * error are written by the worker and by the Cancel button, and RunWorkerCompleted reads them to
 * pick the message and the DialogResult that closes the dialog.
 */
using System;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using QuanoLix;
using BellaTra;
using AlfaCore;
using AlfaWin;

namespace AlfaDesign
{
    /// <summary>
    /// Summary description for MMAnonymizeDlg.
    /// </summary>
    public class MMAnonymizeDlg : Form
	{
        private Label databaseLbl;
        private PictureBox dbImage;
        private Button btnOk;
        private Button btnCancel;
        private Button btnAbort;
        private ProgressBar progressBar;
        BackgroundWorker worker;
        AlfaLogWriter logWriter;
        AlfaLoginInfo loginInfo;
        /// <summary>
        /// Set only by OnAbort. RunWorkerCompleted checks it first, so an abort outranks both a
        /// caught exception and the manager's result.
        /// </summary>
        bool bAborted = false;
        public bool Aborted
        {
            get
            {
                return this.bAborted;
            }
        }

        /// <summary>
        /// Written by AnonymizeMM on the worker thread and read by RunWorkerCompleted after the
        /// worker finishes. It is cleared at the start of each run.
        /// </summary>
        private Exception error = null;

        private Label messageLb;
        /// <summary>
        /// Becomes true once ExecuteAnonymization returns without throwing, whether it returned
        /// true or false.
        /// </summary>
        bool bRestartMS;

        /// <summary>
        /// Called by the anonymization manager to post progress
        /// </summary>
		protected bool ShowProgress(ProgressStatus aStatus)
		{
            // ReportProgress requires WorkerReportsProgress, which InitializeBackgoundWorker sets.
            // ProgressChanged then reads the status passed with that report on the UI thread.
            worker.ReportProgress(aStatus.Value1, aStatus);
            // Once OnAbort has run or an earlier step has failed, this is false, so the manager's
            // progress hook gets false back.
            return bSuccess;
		}

        string summary = "";
        /// <summary>
        /// Starts true. It is replaced by ExecuteAnonymization's return value, and it is set to
        /// false by OnAbort or by a caught exception.
        /// </summary>
        private bool bSuccess = true;
        private Label label6;
        private Button btnSelectLogFile;
        private TextBox txtBoxLogFile;
        private Button btnShowDetails;
        AlfaModelSource ms;
        private Label label3;
        AlfaAnonymizationManager anonMgr;
        private System.ComponentModel.Container components = null;
        
        public MMAnonymizeDlg(AlfaModelSource aMS, AlfaLoginInfo aLoginInfo)
		{
			// The summary is built only when the source has an ExpandManager, which is also the
			// only case where the details button stays enabled. The log path gets a new GUID-based
			// name in the runtime temp location, and the text box is disabled so that only
			// OnSelectLogFile can change the path.
			InitializeComponent();
            this.loginInfo = aLoginInfo;
            this.ms = aMS;
            anonMgr = new AlfaAnonymizationManager(this.ms);
            anonMgr.Init(null);
            if (ms.ExpandManager == null)
            { 
                this.btnShowDetails.Enabled = false;
            }
            this.dbImage.Image = AlfaImageUtils.CreateTransparentBitmap(this.dbImage.Image);
            FormsTr.TranslateControl(this);
            if(ms.ExpandManager!=null)
                summary = anonMgr.GetAnonymizeMMSummary();
            
            this.txtBoxLogFile.Text = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New()+".log");
            this.txtBoxLogFile.Enabled = false;
		}

        public bool RestartMSRequired
        { 
            get 
            { 
                return bRestartMS; 
            }
        }

        public string Logfile
        {
            get
            {
                return this.txtBoxLogFile.Text;
            }
        }


        protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
                if(components!=null)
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
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MMAnonymizeDlg));
            btnOk = new Button();
            btnCancel = new Button();
            databaseLbl = new Label();
            dbImage = new PictureBox();
            progressBar = new ProgressBar();
            btnAbort = new Button();
            messageLb = new Label();
            label6 = new Label();
            btnSelectLogFile = new Button();
            txtBoxLogFile = new TextBox();
            btnShowDetails = new Button();
            label3 = new Label();
            ((System.ComponentModel.ISupportInitialize)(dbImage)).BeginInit();
            SuspendLayout();
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOk.FlatStyle = FlatStyle.Flat;
            btnOk.Location = new System.Drawing.Point(212, 189);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(144, 23);
            btnOk.TabIndex = 12;
            btnOk.Text = "OK";
            btnOk.Click += new EventHandler(OnAnonymizeMM);
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.Location = new System.Drawing.Point(405, 189);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(106, 23);
            btnCancel.TabIndex = 15;
            btnCancel.Text = "Close";
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // 
            // databaseLbl
            // 
            databaseLbl.Location = new System.Drawing.Point(48, 16);
            databaseLbl.Name = "databaseLbl";
            databaseLbl.Size = new System.Drawing.Size(250, 16);
            databaseLbl.TabIndex = 18;
            databaseLbl.Text = "[Unknown]";
            // 
            // dbImage
            // 
            dbImage.Image = ((System.Drawing.Image)(resources.GetObject("dbImage.Image")));
            dbImage.Location = new System.Drawing.Point(16, 16);
            dbImage.Name = "dbImage";
            dbImage.Size = new System.Drawing.Size(16, 16);
            dbImage.TabIndex = 20;
            dbImage.TabStop = false;
            // 
            // progressBar
            // 
            progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Location = new System.Drawing.Point(12, 117);
            progressBar.Name = "progressBar";
            progressBar.Size = new System.Drawing.Size(500, 24);
            progressBar.TabIndex = 23;
            // 
            // btnAbort
            // 
            btnAbort.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnAbort.FlatStyle = FlatStyle.Flat;
            btnAbort.Location = new System.Drawing.Point(367, 189);
            btnAbort.Name = "btnAbort";
            btnAbort.Size = new System.Drawing.Size(144, 23);
            btnAbort.TabIndex = 24;
            btnAbort.Text = "Cancel";
            btnAbort.Click += new EventHandler(OnAbort);
            // 
            // messageLb
            // 
            messageLb.Location = new System.Drawing.Point(14, 215);
            messageLb.Name = "messageLb";
            messageLb.Size = new System.Drawing.Size(495, 31);
            messageLb.TabIndex = 29;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(12, 57);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(44, 13);
            label6.TabIndex = 57;
            label6.Text = "Log File";
            // 
            // btnSelectLogFile
            // 
            btnSelectLogFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSelectLogFile.FlatStyle = FlatStyle.Flat;
            btnSelectLogFile.Location = new System.Drawing.Point(472, 70);
            btnSelectLogFile.Name = "btnSelectLogFile";
            btnSelectLogFile.Size = new System.Drawing.Size(26, 23);
            btnSelectLogFile.TabIndex = 56;
            btnSelectLogFile.Text = "...";
            btnSelectLogFile.UseVisualStyleBackColor = true;
            btnSelectLogFile.Click += new EventHandler(OnSelectLogFile);
            // 
            // txtBoxLogFile
            // 
            txtBoxLogFile.Location = new System.Drawing.Point(12, 73);
            txtBoxLogFile.Name = "txtBoxLogFile";
            txtBoxLogFile.Size = new System.Drawing.Size(454, 20);
            txtBoxLogFile.TabIndex = 55;
            // 
            // btnShowDetails
            // 
            btnShowDetails.FlatStyle = FlatStyle.Flat;
            btnShowDetails.Location = new System.Drawing.Point(13, 189);
            btnShowDetails.Name = "btnShowDetails";
            btnShowDetails.Size = new System.Drawing.Size(144, 23);
            btnShowDetails.TabIndex = 58;
            btnShowDetails.Text = "View Content Summary...";
            btnShowDetails.Click += new EventHandler(OnShowDetails);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.ForeColor = System.Drawing.Color.Red;
            label3.Location = new System.Drawing.Point(12, 151);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(213, 13);
            label3.TabIndex = 59;
            label3.Text = "Data anonymization is an irreversible action.";
            // 
            // MMAnonymizeDlg
            // 
            this.AcceptButton = btnCancel;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = btnCancel;
            this.ClientSize = new System.Drawing.Size(524, 248);
            this.ControlBox = false;
            this.Controls.Add(label3);
            this.Controls.Add(btnShowDetails);
            this.Controls.Add(label6);
            this.Controls.Add(btnSelectLogFile);
            this.Controls.Add(txtBoxLogFile);
            this.Controls.Add(messageLb);
            this.Controls.Add(btnAbort);
            this.Controls.Add(progressBar);
            this.Controls.Add(dbImage);
            this.Controls.Add(databaseLbl);
            this.Controls.Add(btnCancel);
            this.Controls.Add(btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MMAnonymizeDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Anonymize Data";
            this.Load += new EventHandler(OnLoad);
            ((System.ComponentModel.ISupportInitialize)(dbImage)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
		#endregion

		private void OnLoad(object sender, EventArgs e)
		{  
            // Abort stays hidden until Start shows it for a running worker.
            this.btnAbort.Visible = false;
            this.databaseLbl.Text = ms.Alias.DisplayText;
            this.btnOk.Text=Tr.Translate("Anonymize");
        }
        #region Logfile operations

        private void OnSelectLogFile(object sender, EventArgs e)
        {
            try
            {
                SaveFileDialog lSaveFile = new SaveFileDialog();
                lSaveFile.Filter = Tr.Translate("Log Files") + " (*.log)|*.log";
                lSaveFile.RestoreDirectory = true;
                // If the save dialog is dismissed, the path already in the text box is kept.
                if (lSaveFile.ShowDialog(this) != DialogResult.OK)
                {
                    lSaveFile.Dispose();
                    return;
                }
                this.txtBoxLogFile.Text = lSaveFile.FileName;
                lSaveFile.Dispose();
            }
            catch (System.Exception ex)
            {
                Cursor.Current = Cursors.Default;
                AlfaGui.ShowError(this, ex);
            }
        }
        #endregion

        #region Anonymization operations
        /// <summary>
        /// Called  anonymize operation
        /// </summary>
        private void OnAnonymizeMM(System.Object sender, System.EventArgs e)
        {
            Start();
        }
        private void Start()
        {
            try
            {
                this.btnOk.Visible = false;
                this.btnCancel.Visible = false;
                this.btnAbort.Visible = true;
                InitializeBackgoundWorker();
            }
            catch (Exception ex)
            {
                // If the worker cannot be started, the buttons go back to their idle state so the
                // user can try again or close.
                AlfaGui.ShowError(ex.Message);
                if (worker != null)
                {
                    worker.Dispose();
                    worker = null;
                }
                this.btnOk.Visible = true;
                this.btnCancel.Visible = true;
                this.btnAbort.Visible = false;
            }
        }

        /// <summary>
        /// [Abort]
        /// </summary>
        private void OnAbort(System.Object sender, System.EventArgs e)
        {
            this.bAborted = true;
            if (worker != null)
            {
                // With a worker running, this only asks for cancellation, and the dialog stays
                // open until RunWorkerCompleted. Without a worker, setting DialogResult closes the
                // modal dialog at once.
                worker.CancelAsync();
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
            }
            this.bSuccess = false;
        }

        /// <summary>
        /// [BackgoundWorker event handle ON]
        /// </summary>
        private void InitializeBackgoundWorker()
        {
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(AnonymizeMM);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// [Anonymize]
        /// </summary>
        protected void AnonymizeMM(object sender, DoWorkEventArgs e)
		{
            // Cleared so that an exception from an earlier run cannot decide this run's outcome.
            error = null;
            AlfaReference logRef = null;
            string logFile = this.txtBoxLogFile.Text;
			try
			{
                // This handler runs on the worker thread, so the culture set here applies only to
                // the anonymization work.
                if (ms != null) Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(ms.MMCulture);
                // An empty path skips opening a log, and no writer is created for this run.
                if (logFile != "")
                {
                    logWriter = new AlfaLogWriter();
                    logWriter.Open(logFile);
                }
                Cursor.Current = Cursors.WaitCursor;
                anonMgr.ProgressHook += ShowProgress;
                anonMgr.LogWriter = this.logWriter;
                // Gives the manager the same BackgroundWorker that OnAbort cancels and that
                // carries the progress reports.
                anonMgr.Worker = this.worker;
				// logRef is filled through the out parameter. The finally block uses it even when
				// this call throws, as long as the manager assigned it first.
				bSuccess = anonMgr.ExecuteAnonymization(this.loginInfo, out logRef);
                Cursor.Current = Cursors.Default;
                this.DialogResult = DialogResult.OK;
                bRestartMS = true;
            }
			catch (Exception ex)
			{
                error = ex;
                bSuccess = false;
			}
            finally
            {
                if (logWriter != null && logWriter.IsOpen)
                {
                    logWriter.Close();
                }
                // A history entry is written only when the manager produced a reference. It is
                // marked "Error" when an exception was caught and "Finished" otherwise.
                if (logRef != null)
                {
                    if (error != null)
                        AlfaAnonymizationManager.UpdateConfigHistory(this.ms, logRef, "Error", logFile, error);
                    else 
                        AlfaAnonymizationManager.UpdateConfigHistory(this.ms, logRef, "Finished", logFile, null);
                }
            }
		}

        /// <summary>
        /// [ProgressChanged: report MM anonymize progress]
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports whose state is not a ProgressStatus are ignored.
            ProgressStatus status = e.UserState as ProgressStatus;
            if (status == null) return;
            this.messageLb.Text = status.Message;
            if (e.ProgressPercentage == 0)
                this.progressBar.Value = 0;
            else if (e.ProgressPercentage < this.progressBar.Minimum || e.ProgressPercentage > this.progressBar.Maximum)
                this.progressBar.Value = 0;
            else
                this.progressBar.Value = e.ProgressPercentage;
        }

        private void RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // Holds the inverse of bSuccess, so it is true when the manager returned false. That
            // selects the message that points the user to the log file.
            bool lbSuccess = !bSuccess;
            if (worker != null)
            {
                // The worker is released here, so OnAbort afterwards takes its no-worker branch
                // and closes the dialog.
                worker.Dispose();
                worker = null;
            }
            this.btnOk.Visible = true;
            this.btnCancel.Visible = true;
            this.btnAbort.Visible = false;

            AlfaCore.Tr.InitRuntimeTranslationFromFile();
            // The checks run in order of priority: abort first, then a caught exception, then
            // normal completion. Each branch sets its own DialogResult, which closes the modal
            // dialog.
            if (bAborted)
            {
                AlfaGui.ShowWarning(Tr.Translate("Data anonymization process has stopped.") + "\r\n" + Tr.Translate("The content of the database is corrupt or inconsistent."));
                this.DialogResult = DialogResult.Abort;
            }
            
            else if (error != null)
            {
                AlfaGui.ShowError(this, error);
                this.DialogResult = DialogResult.No;
            }
           
            else
            {
                if (lbSuccess)
                    AlfaGui.ShowInfo(Tr.Translate("Data has been anonymized. Please check the log file for details about issues that may need to be addressed in the solution configuration."));
                else
                    AlfaGui.ShowInfo(Tr.Translate("Data has been successfully anonymized."));

                this.DialogResult = DialogResult.OK;
            }
        }
        #endregion
        private void OnShowDetails(object sender, EventArgs e)
        {
            // The summary is passed by ref, so anything ShowText writes back is kept and shown the
            // next time.
            AlfaGui.ShowText(this, Tr.Translate("Content Summary"), ref summary, false);
        }

        /// <summary>
        /// Closing is done by the button's DialogResult of Cancel, set in InitializeComponent, and
        /// this handler adds nothing to it.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {

        }
    }
}
