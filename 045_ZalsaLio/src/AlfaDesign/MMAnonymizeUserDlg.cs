/*
 * Lets an operator pick users in an embedded user panel and anonymize their data on a background
 * thread, with a log file and a progress display. Clicking OK checks the selection: it must be
 * non-empty, the Person class must be marked for anonymization, and at least one user must not be
 * excluded. Start then swaps the buttons and launches a BackgroundWorker that runs AnonymizeMM,
 * which asks for confirmation, drives AlfaAnonymizationManager with ShowProgress as its progress
 * hook and records the outcome in the configuration history. ProgressChanged and
 * RunWorkerCompleted update the UI on the form's thread. The fields bSuccess, bAborted, bCanceled,
 * error and bRestartMS carry the outcome between the worker, the abort handler and the completion
 * handler; when meta-model objects change, DialogResult closes the dialog so the caller can read
 * RestartMSRequired.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;

using AlfaCore;
using QuanoLix;
using BellaTra;
using AlfaWin;

namespace AlfaDesign
{
    /// <summary>
    /// Dialog that anonymizes the data of selected users.
    /// </summary>
	public class MMAnonymizeUserDlg : Form
	{
        #region Members
        /// <summary>
        /// User selection panel docked into panelResult by the constructor. Its selection becomes
        /// personRefs on each OK click, and it stays disabled while a run is in progress.
        /// </summary>
        protected   AlfaUserDataSetPanel    desPanel;
        
        /// <summary>
        /// Created fresh for each run and disposed and set to null in RunWorkerCompleted, so a
        /// non-null value means a run is in progress; OnAbort relies on this.
        /// </summary>
        BackgroundWorker worker;

        /// <summary>
        /// Opened in AnonymizeMM only when a log path is set, handed to the manager, and closed in
        /// AnonymizeMM's finally block.
        /// </summary>
        AlfaLogWriter           logWriter;
        private AlfaLoginInfo loginInfo;
        bool            bAborted;                       // User aborted transaction
        /// <summary>
        /// Exception caught on the worker thread. RunWorkerCompleted shows it, and it selects the
        /// "Error" entry written to the configuration history.
        /// </summary>
        Exception       error;
        /// <summary>
        /// Cleared by OnAbort (so ShowProgress returns false), by a declined confirmation, by an
        /// exception, or by ExecuteAnonymization returning false.
        /// </summary>
        bool            bSuccess = true;

        /// <summary>
        /// Starts true and is set false only after the user confirms in AnonymizeMM. While it is
        /// true, RunWorkerCompleted shows no completion message.
        /// </summary>
        bool bCanceled = true;
        /// <summary>
        /// Set from ChangeExpandMM only once the user confirms. When true, the run's outcome is
        /// also reported through DialogResult.
        /// </summary>
        bool            bRestartMS;
        AlfaModelSource ms;
        /// <summary>
        /// Created per run in AnonymizeMM and disposed in its finally block.
        /// </summary>
        AlfaAnonymizationManager anonMgr;
        /// <summary>
        /// Replaced by the panel's selection on every OK click before validation.
        /// </summary>
        private AlfaRefArray personRefs = new AlfaRefArray();

        private System.Windows.Forms.Panel panelResult;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnSelectLogFile;
        private System.Windows.Forms.TextBox txtBoxLogFile;
        private System.Windows.Forms.Label messageLb;
        private System.Windows.Forms.Button btnAbort;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.ComponentModel.Container components = null;
        #endregion Members

        #region Properties
        // Exposed properties
        public bool Aborted
        {
            get { return bAborted; }
        }
        #endregion Properties
        
		#region Constructor and Dispose
		/// <summary>
		/// aMS is kept in ms for the anonymization run, while the user panel is built from
		/// AlfaRunTimeEnv.ModelSource.
		/// </summary>
		public MMAnonymizeUserDlg(AlfaModelSource aMS, AlfaLoginInfo aLoginInfo)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Runtime generic translation
            loginInfo = aLoginInfo;
            ms = aMS;
            FormsTr.TranslateControl(this);

            // Set default log file name
            txtBoxLogFile.Text = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".log");
            // The text box is disabled, so the path can only change through the file dialog. The
            // default is a temporary file named after a new GUID.
            txtBoxLogFile.Enabled = false;

            desPanel = new AlfaUserDataSetPanel(AlfaRunTimeEnv.ModelSource, AlfaRunTimeEnv.ModelSource.Alias, null, 300, false, this);
            desPanel.Dock = DockStyle.Fill;

            SuspendLayout();
            // The host panel is looked up by its designer name among direct children only. If it
            // is not found, the user panel is never shown.
            Control[] cs = Controls.Find("panelResult", false);
            if (cs != null && cs.Length > 0) cs[0].Controls.Add(desPanel);
            ResumeLayout(true);
        }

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
        #endregion Constructor and Dispose

        #region Overriden Properties
        /// <summary>
        /// True once a confirmed run also changes meta-model objects. The caller reads it after the
        /// dialog closes to learn that the database connection must be restarted.
        /// </summary>
        public bool RestartMSRequired
        {
            get { return bRestartMS; }
        }

        public string Logfile
        {
            get { return txtBoxLogFile.Text; }
        }
        #endregion Overriden Properties

        #region Overwritten methods
        /// <summary>
        /// The full status goes with the report as its user state for ProgressChanged to read
        /// its message. Returns false once OnAbort has cleared bSuccess.
        /// </summary>
        protected bool ShowProgress(ProgressStatus aStatus)
        {
            // Value1 becomes the percentage that ProgressChanged maps onto the progress bar.
            worker.ReportProgress(aStatus.Value1, aStatus);
            return bSuccess;
        }
        #endregion Overwritten methods
        
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MMAnonymizeUserDlg));
            this.panelResult = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnSelectLogFile = new System.Windows.Forms.Button();
            this.txtBoxLogFile = new System.Windows.Forms.TextBox();
            this.messageLb = new System.Windows.Forms.Label();
            this.btnAbort = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // panelResult
            // 
            this.panelResult.Location = new System.Drawing.Point(8, 8);
            this.panelResult.Name = "panelResult";
            this.panelResult.Size = new System.Drawing.Size(1096, 386);
            this.panelResult.TabIndex = 60;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Red;
            this.label3.Location = new System.Drawing.Point(14, 476);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(213, 13);
            this.label3.TabIndex = 77;
            this.label3.Text = "Data anonymization is an irreversible action.";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(15, 407);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(44, 13);
            this.label6.TabIndex = 76;
            this.label6.Text = "Log File";
            // 
            // btnSelectLogFile
            // 
            this.btnSelectLogFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectLogFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSelectLogFile.Location = new System.Drawing.Point(475, 421);
            this.btnSelectLogFile.Name = "btnSelectLogFile";
            this.btnSelectLogFile.Size = new System.Drawing.Size(26, 23);
            this.btnSelectLogFile.TabIndex = 75;
            this.btnSelectLogFile.Text = "...";
            this.btnSelectLogFile.UseVisualStyleBackColor = true;
            this.btnSelectLogFile.Click += new System.EventHandler(this.btnSelectLogFile_Click);
            // 
            // txtBoxLogFile
            // 
            this.txtBoxLogFile.Location = new System.Drawing.Point(15, 423);
            this.txtBoxLogFile.Name = "txtBoxLogFile";
            this.txtBoxLogFile.Size = new System.Drawing.Size(454, 20);
            this.txtBoxLogFile.TabIndex = 74;
            // 
            // messageLb
            // 
            this.messageLb.Location = new System.Drawing.Point(14, 498);
            this.messageLb.Name = "messageLb";
            this.messageLb.Size = new System.Drawing.Size(767, 31);
            this.messageLb.TabIndex = 73;
            // 
            // btnAbort
            // 
            this.btnAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAbort.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAbort.Location = new System.Drawing.Point(957, 504);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new System.Drawing.Size(147, 25);
            this.btnAbort.TabIndex = 72;
            this.btnAbort.Text = "Cancel";
            this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(15, 449);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(1089, 24);
            this.progressBar.TabIndex = 71;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Location = new System.Drawing.Point(995, 506);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(106, 23);
            this.btnCancel.TabIndex = 70;
            this.btnCancel.Text = "Close";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.AutoSize = true;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Location = new System.Drawing.Point(807, 504);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(144, 25);
            this.btnOk.TabIndex = 78;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // MMAnonymizeUserDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(1113, 541);
            this.ControlBox = false;
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnSelectLogFile);
            this.Controls.Add(this.txtBoxLogFile);
            this.Controls.Add(this.messageLb);
            this.Controls.Add(this.btnAbort);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.panelResult);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MMAnonymizeUserDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Anonymize User Data";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Windows Form Designer generated code
        
        #region Event Handlers
        private void OnLoad(object sender, EventArgs e)
        {
            // Abort stays hidden until Start shows it in place of the OK and Close buttons.
            btnAbort.Visible = false;
            btnOk.Text = Tr.Translate("Anonymize");
        }
        
        private void OnSelectLogFile(object sender, EventArgs e)
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = Tr.Translate("Log Files") + " (*.log)|*.log";
                dialog.RestoreDirectory = true;
                DialogResult result = dialog.ShowDialog(this);
                dialog.Dispose();
                // A cancelled dialog keeps the previous path.
                if (result != DialogResult.OK) return;
                txtBoxLogFile.Text = dialog.FileName;
            }
            catch (Exception exception)
            {
                // Restores the normal cursor before the error box appears.
                Cursor.Current = Cursors.Default;
                AlfaGui.ShowError(this, exception);
            }
        }
        
        private void OnAnonymizeMM(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Resets the outcome flags so an earlier run in the same dialog does not leak into this
        /// one. If the worker cannot be created or started, the buttons and the panel are put back
        /// to their idle state.
        /// </summary>
        void Start()
        {
            try
            {
                btnOk.Visible = false;
                btnCancel.Visible = false;
                btnAbort.Visible = true;
                bSuccess = true;
                bAborted = false;
                InitializeBackgoundWorker();
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
                if (worker != null)
                {
                    worker.Dispose();
                    worker = null;
                }
                btnOk.Visible = true;
                btnCancel.Visible = true;
                btnAbort.Visible = false;
                desPanel.Enabled = true;
            }
        }
        
        /// <summary>
        /// During a run, this requests cancellation and clears bSuccess so the next ShowProgress
        /// call returns false to the manager. With no worker and a recorded meta-model change, it
        /// closes the dialog with Cancel instead.
        /// </summary>
        private void OnAbort(object sender, EventArgs e)
        {
            bAborted = true;
            if (worker != null)
            {
                worker.CancelAsync();
            }
            else if (bRestartMS)
            {
                DialogResult = DialogResult.Cancel;
            }
            bSuccess = false;
        }
        
        #endregion Event Handlers

        #region Background Worker
        /// <summary>
        /// Handlers are attached before RunWorkerAsync. DoWork runs AnonymizeMM on a pool thread,
        /// while ProgressChanged and RunWorkerCompleted are raised on the UI thread that started
        /// the worker.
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
        /// Runs on the worker thread. Each exit path, including the declined confirmation, passes
        /// through the finally block that closes the log, updates the history and disposes the
        /// manager.
        /// </summary>
        protected void AnonymizeMM(object sender, DoWorkEventArgs e)
        {
            error = null;
            string logfile = txtBoxLogFile.Text;
            AlfaReference confHistoryRef = null;

            try
            {
                // The exception lands in the catch below and is shown by RunWorkerCompleted.
                if (personRefs == null || personRefs.Count == 0)
                {
                    throw new Exception(Tr.Translate("Select a user"));
                }

                if (ms != null)
                {
                    // Sets the worker thread's culture to the model source's culture, so
                    // formatting during the run follows it.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(ms.MMCulture);
                }
                // An empty path skips opening a log.
                if (logfile != "")
                {
                    logWriter = new AlfaLogWriter();
                    logWriter.Open(logfile);
                }

                Cursor.Current = Cursors.WaitCursor;

                anonMgr = new AlfaAnonymizationManager(ms);
                anonMgr.Init(personRefs);
                // ChangeExpandMM(false) reports whether meta-model objects would also change. That
                // result decides the warning text, the instance selector and whether the dialog
                // closes afterwards.
                bool bChangeExpand = anonMgr.ChangeExpandMM(false);
                string warningMsg = Tr.Translate("This operation will anonymize the user's information. Would you like to proceed?");
                if (bChangeExpand)
                {
                warningMsg = Tr.Translate("This operation will anonymize the user's information. "
                        + "It will also change meta-model objects to anonymize any technical information "
                        + "associated with the user. Changing the technical information associated with "
                        + "that user will result in a database disconnection and will require a restart "
                        + "of the database connection upon completion of the anonymization action. "
                        + "Would you like to proceed?");
                }

                // Declining ends the run here. Because bCanceled stays true, RunWorkerCompleted
                // shows no message, and no restart is required because bRestartMS is not set.
                if (!AlfaGui.ShowInfoYesNo(warningMsg, Tr.Translate("User Data Anonymization")))
                {
                    bSuccess = false;
                    bCanceled = true;
                    return;
                }
                bCanceled = false;

                bRestartMS = bChangeExpand;
                // ShowProgress both forwards progress to the UI and tells the manager, through its
                // return value, whether to go on.
                anonMgr.ProgressHook += new ProgressHook(ShowProgress);
                anonMgr.LogWriter = logWriter;
                anonMgr.Worker = worker;

                // Only configuration data is covered by default; all instance data is covered when
                // meta-model objects change too.
                AlfaAnonymizationManager.UserInMMClasses selector =
                                AlfaAnonymizationManager.UserInMMClasses.ConfigurationDataOnly;
                if (bChangeExpand)
                {
                    selector = AlfaAnonymizationManager.UserInMMClasses.AllInstancesData;
                }
               
                // The manager fills confHistoryRef, which the finally block uses to record
                // "Finished" or "Error".
                bSuccess = anonMgr.ExecuteAnonymization(loginInfo, out confHistoryRef, true, selector, false);
                Cursor.Current = Cursors.Default;
                // Closes the dialog with OK when meta-model objects changed; otherwise the dialog
                // stays open for further runs.
                if (bChangeExpand)
                {
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    return;
                }
            }
            catch (Exception err)
            {
                error = err;
                bSuccess = false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                if (logWriter != null && logWriter.IsOpen)
                {
                    logWriter.Close();
                }

                // The history is updated only when a history entry was returned; the entry is
                // marked "Error" if an exception was caught.
                if (confHistoryRef != null)
                {
                    if (error != null)
                    {
                        AlfaAnonymizationManager.UpdateConfigHistory(ms, confHistoryRef, 
                                                            "Error", logfile, error);
                    }
                    else
                    {
                        AlfaAnonymizationManager.UpdateConfigHistory(ms, confHistoryRef, 
                                                            "Finished", logfile, null);
                    }
                }
                if (anonMgr != null)
                {
                    anonMgr.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, and reports without a ProgressStatus are ignored. A percentage
        /// outside the bar's range resets it to 0 instead of throwing. With the default range of 0
        /// to 100, 40 shows 40 and 150 shows 0.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressStatus status = e.UserState as ProgressStatus;
            if (status != null)
            {
                messageLb.Text = status.Message;
                if (e.ProgressPercentage == 0)
                {
                    progressBar.Value = 0;
                }
                else if (e.ProgressPercentage < progressBar.Minimum || e.ProgressPercentage > progressBar.Maximum)
                {
                    progressBar.Value = 0;
                }
                else
                {
                    progressBar.Value = e.ProgressPercentage;
                }
            }
        }

        /// <summary>
        /// bWarning is taken from bSuccess first. The outcome is reported in priority order: abort,
        /// then error, then a confirmed run. With a meta-model change, DialogResult closes the
        /// dialog with Abort, No or OK respectively.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool bWarning = !bSuccess;
            if (worker != null)
            {
                // Failures while resetting the label and the panel are ignored, so the worker is
                // still disposed.
                try
                {
                    messageLb.Text = "";
                    desPanel.Enabled = true;
                }
                catch (Exception)
                {

                }
                worker.Dispose();
                worker = null;
            }
            btnOk.Visible = true;
            btnCancel.Visible = true;
            btnAbort.Visible = false;

            Tr.InitRuntimeTranslationFromFile();

            if (bAborted)
            {
                AlfaGui.ShowWarning(Tr.Translate("User data anonymization process has stopped.") + "\r\n"
                    + Tr.Translate("The content of the database is corrupt or inconsistent."));
                if (bRestartMS)
                {
                    DialogResult = DialogResult.Abort;
                }
            }
            else if (error != null)
            {
                AlfaGui.ShowError(this, error);
                if (bRestartMS)
                {
                    DialogResult = DialogResult.No;
                }
            }
            else if((!bCanceled))
            {
                // Without abort, error or a declined confirmation, a false bSuccess means
                // ExecuteAnonymization returned false, so the user is pointed to the log file.
                if (bWarning)
                {
                    AlfaGui.ShowInfo(Tr.Translate("User data has been anonymized. Please check the log file for details about issues that may need to be addressed in the solution configuration."));
                }
                else
                {
                    AlfaGui.ShowInfo(Tr.Translate("User data has been successfully anonymized."));
                }

                if (bRestartMS)
                {
                    DialogResult = DialogResult.OK;
                }
            }
        }
        #endregion Background Worker

        /// <summary>
        /// Validates everything before any work starts, so none of the refusals here changes the UI
        /// state.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            this.personRefs = desPanel.GetSelectedUserRefs();

            if (personRefs == null || personRefs.Count == 0)
            {
                AlfaGui.ShowError(Tr.Translate("Select the users to anonymize"));
                return;
            }

            AlfaClass personPclass = ms.FindClassByName("Person");

            // Anonymization is refused when the Person class is not marked for it.
            if (!personPclass.ShouldBeAnonymized)
            {
                AlfaGui.ShowError(Tr.Translate("Person class is not configured to anonymize data"));
                return;
            }

            bool oneAnonymized = false;

            // Stops at the first selected user who is not excluded. An undefined or unparsable
            // ExcludedFromAnonymization counts as not excluded, since TryParse yields false.
            // Example: users flagged True, True, False pass, while users all flagged True are
            // refused.
            for (int i = 0; i < personRefs.Count; i++)
            {
                AlfaInstance pInst = ms.GetInstance(personRefs[i]);
                bool excluded = false;

                AlfaValue val = pInst.GetValue("ExcludedFromAnonymization");
                if (val != null && val.Defined())
                {
                    bool.TryParse(val.ToString(), out excluded);
                }

                if (!excluded)
                {
                    oneAnonymized = true;
                    break;
                }
            }

            //check that at least one person should be anonymized
            if (!oneAnonymized)
            {
                AlfaGui.ShowError(Tr.Translate("Users are configured to be excluded from anonymization"));
                return;
            }

            // The panel stays disabled until RunWorkerCompleted, or the error path in Start,
            // re-enables it.
            desPanel.Enabled = false;
            OnAnonymizeMM(sender, e);
        }

        private void btnAbort_Click(object sender, EventArgs e)
        {
            OnAbort(sender, e);
        }

        /// <summary>
        /// The button's DialogResult of Cancel already closes the modal dialog. With the control
        /// box hidden, this button is the way to close the dialog when no run is active.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
        }

        private void btnSelectLogFile_Click(object sender, EventArgs e)
        {
            OnSelectLogFile(sender, e);
        }

        /// <summary>
        /// Wired to btnOk's Click event in the designer and forwards to btnOk_Click.
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            btnOk_Click(sender, e);
        }
	}
}
