/*
 * Shows a modal dialog that applies a meta-model update file (.amm) to the database of the given
 * model source and reports the outcome. The update comes either from a preloaded update info
 * passed to the second constructor, which disables the file chooser, or from a file the user
 * picks, which SetFile reads to fill in the name, description, summary and a default log path.
 * Pressing Update calls Start, which swaps the buttons, starts an elapsed-time timer and runs
 * UpdateMM on a BackgroundWorker held by the tracer. ProgressChanged and RunWorkerCompleted run
 * back on the UI thread. The error, bAborted and bRestartMS fields are written during the run and
 * read when it completes to pick the DialogResult.
 */
namespace AlfaDesign;

using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using AlfaCore;
using QuanoLix;
using BellaTra;
using ZendeLin;

public class MMUpdateDlg : System.Windows.Forms.Form
		{
			private System.Windows.Forms.Label databaseLbl;
			private System.Windows.Forms.Label fileChooserCaption;
			private System.Windows.Forms.TextBox updateFileTextBox;
			private System.Windows.Forms.Button updateFileChooseBtn;
			private System.Windows.Forms.PictureBox dbImage;
			private System.Windows.Forms.Button btnOk;
			private System.Windows.Forms.Button btnCancel;
			private System.Windows.Forms.Button btnAbort;
			private System.Windows.Forms.ProgressBar progressBar;
			/// <summary>
			/// Created fresh for each run in InitializeBackgoundWorker and set back to null in
			/// RunWorkerCompleted, so it is non-null only while an update is running.
			/// </summary>
			private AlfaMMUpdateTracer tracer;
			private AlfaLoginInfo loginInfo;
			/// <summary>
			/// Set only after the user confirms the warning in OnAbort; RunWorkerCompleted checks
			/// it before any error.
			/// </summary>
			private bool bAborted = false;
			/// <summary>
			/// Written by UpdateMM when the update throws and read by RunWorkerCompleted; it is
			/// reset to null at the start of each run.
			/// </summary>
			private System.Exception error;
			private Label messageLb;
			/// <summary>
			/// Becomes true only when ExecuteUpdate returns without throwing.
			/// </summary>
			private bool bRestartMS = false;
			private TextBox nameTextBox;
			private TextBox descrTextBox;
			private Label label1;
			private Label label2;
			private Label label6;
			private Button btnSelectLogFile;
			private TextBox txtBoxLogFile;
			private Button btnShowDetails;
			private RadioButton radioButtonReplaceConfig;
			private RadioButton radioButtonMergeConfig;
			private AlfaCore.AlfaModelSource ms;
			private ZendeLin.AlfaMMUpdateInfo updateInfo;
			private CheckBox cbxExecuteConfigurationMigrationScripts;
			private CheckBox cbxIgnoreConfigCulure;
			private Label labTime;
			private System.Windows.Forms.Timer timer1;
			private System.DateTime startTime = DateTime.MinValue;
			/// <summary>
			/// Filled from the update info's GetMMSummary and shown by OnShowDetails.
			/// </summary>
			private string summary = "";
			private System.ComponentModel.Container components = null;

			public MMUpdateDlg(AlfaCore.AlfaModelSource aMS, AlfaCore.AlfaLoginInfo aLoginInfo)
			{
				InitializeComponent();
                loginInfo = aLoginInfo;
                ms = aMS;
				dbImage.Image = AlfaImageUtils.CreateTransparentBitmap(dbImage.Image);
				FormsTr.TranslateControl(this);
			}
						
			public MMUpdateDlg(AlfaCore.AlfaModelSource aMS, ZendeLin.AlfaMMUpdateInfo anUpdateInfo, string aName, string aDescr, AlfaCore.AlfaLoginInfo aLoginInfo = null, string aLogFileName = "")
			{
				InitializeComponent();
				
				ms = aMS;
				updateInfo = anUpdateInfo;
				loginInfo = aLoginInfo;
				dbImage.Image = AlfaImageUtils.CreateTransparentBitmap(dbImage.Image);
				FormsTr.TranslateControl(this);
				// The radio buttons are disabled in the designer, so they only display the
				// RemoveConfig choice of the update.
				radioButtonMergeConfig.Checked = !updateInfo.RemoveConfig;
				radioButtonReplaceConfig.Checked = updateInfo.RemoveConfig;
				updateFileTextBox.Enabled = false;
				updateFileChooseBtn.Enabled = false;
				nameTextBox.Text = aName;
				descrTextBox.Text = aDescr;
				txtBoxLogFile.Text = aLogFileName;
				summary = updateInfo.GetMMSummary();
				// The log path is a temporary file named by a new GUID plus ".log", and the box is
				// then locked.
				txtBoxLogFile.Text = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".log");
				txtBoxLogFile.Enabled = false;
			}
						
			/// <summary>
			/// Lets the caller learn after ShowDialog whether ExecuteUpdate completed.
			/// </summary>
			public bool RestartMSRequired
			{				
				get {return bRestartMS;}
			}
			
			/// <summary>
			/// Returns whatever path is in the log box, whether or not a log was written.
			/// </summary>
			public string Logfile
			{				
				get {return txtBoxLogFile.Text;}
			}						
				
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
			
							
			private void InitializeComponent()
			{
				ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDesign.MMUpdateDlg));
				this.btnOk = new System.Windows.Forms.Button();
				this.fileChooserCaption = new System.Windows.Forms.Label();
				this.updateFileTextBox = new System.Windows.Forms.TextBox();
				this.btnCancel = new System.Windows.Forms.Button();
				this.databaseLbl = new System.Windows.Forms.Label();
				this.updateFileChooseBtn = new System.Windows.Forms.Button();
				this.dbImage = new System.Windows.Forms.PictureBox();
				this.progressBar = new System.Windows.Forms.ProgressBar();
				this.btnAbort = new System.Windows.Forms.Button();
				this.messageLb = new System.Windows.Forms.Label();
				this.nameTextBox = new System.Windows.Forms.TextBox();
				this.descrTextBox = new System.Windows.Forms.TextBox();
				this.label1 = new System.Windows.Forms.Label();
				this.label2 = new System.Windows.Forms.Label();
				this.label6 = new System.Windows.Forms.Label();
				this.btnSelectLogFile = new System.Windows.Forms.Button();
				this.txtBoxLogFile = new System.Windows.Forms.TextBox();
				this.btnShowDetails = new System.Windows.Forms.Button();
				this.radioButtonReplaceConfig = new System.Windows.Forms.RadioButton();
				this.radioButtonMergeConfig = new System.Windows.Forms.RadioButton();
				this.cbxExecuteConfigurationMigrationScripts = new System.Windows.Forms.CheckBox();
				this.cbxIgnoreConfigCulure = new System.Windows.Forms.CheckBox();
				this.labTime = new System.Windows.Forms.Label();
				this.timer1 = new System.Windows.Forms.Timer();
				((System.ComponentModel.ISupportInitialize)(this.dbImage)).BeginInit();
				this.SuspendLayout();
				this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
				this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this.btnOk.Location = new System.Drawing.Point(213, 429);
				this.btnOk.Name = "btnOk";
				this.btnOk.Size = new System.Drawing.Size(144, 23);
				this.btnOk.TabIndex = 12;
				this.btnOk.Text = "OK";
				this.btnOk.Click += new EventHandler(OnUpdateMM);
				this.fileChooserCaption.Location = new System.Drawing.Point(16, 56);
				this.fileChooserCaption.Name = "fileChooserCaption";
				this.fileChooserCaption.Size = new System.Drawing.Size(456, 24);
				this.fileChooserCaption.TabIndex = 13;
				this.fileChooserCaption.Text = "Enter the path of the file required to update the Briritor meta-model:";
				this.updateFileTextBox.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
				this.updateFileTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
				this.updateFileTextBox.Location = new System.Drawing.Point(16, 83);
				this.updateFileTextBox.Name = "updateFileTextBox";
				this.updateFileTextBox.ReadOnly = true;
				this.updateFileTextBox.Size = new System.Drawing.Size(454, 20);
				this.updateFileTextBox.TabIndex = 14;
				this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
				this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this.btnCancel.Location = new System.Drawing.Point(406, 428);
				this.btnCancel.Name = "btnCancel";
				this.btnCancel.Size = new System.Drawing.Size(106, 23);
				this.btnCancel.TabIndex = 15;
				this.btnCancel.Text = "Close";
				this.databaseLbl.Location = new System.Drawing.Point(48, 16);
				this.databaseLbl.Name = "databaseLbl";
				this.databaseLbl.Size = new System.Drawing.Size(250, 16);
				this.databaseLbl.TabIndex = 18;
				this.databaseLbl.Text = "[Unknown]";
				this.updateFileChooseBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
				this.updateFileChooseBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this.updateFileChooseBtn.Location = new System.Drawing.Point(476, 83);
				this.updateFileChooseBtn.Name = "updateFileChooseBtn";
				this.updateFileChooseBtn.Size = new System.Drawing.Size(26, 23);
				this.updateFileChooseBtn.TabIndex = 19;
				this.updateFileChooseBtn.Text = "...";
				this.updateFileChooseBtn.Click += new EventHandler(OnOpenUpdateFile);
				this.dbImage.Image = ((System.Drawing.Image)(resources.GetObject("dbImage.Image")));
				this.dbImage.Location = new System.Drawing.Point(16, 16);
				this.dbImage.Name = "dbImage";
				this.dbImage.Size = new System.Drawing.Size(16, 16);
				this.dbImage.TabIndex = 20;
				this.dbImage.TabStop = false;
				this.progressBar.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
				this.progressBar.Location = new System.Drawing.Point(13, 390);
				this.progressBar.Name = "progressBar";
				this.progressBar.Size = new System.Drawing.Size(500, 24);
				this.progressBar.TabIndex = 23;
				this.btnAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
				this.btnAbort.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this.btnAbort.Location = new System.Drawing.Point(369, 429);
				this.btnAbort.Name = "btnAbort";
				this.btnAbort.Size = new System.Drawing.Size(144, 23);
				this.btnAbort.TabIndex = 24;
				this.btnAbort.Text = "Cancel";
				this.btnAbort.Click += new EventHandler(OnAbort);
				this.messageLb.Location = new System.Drawing.Point(15, 359);
				this.messageLb.Name = "messageLb";
				this.messageLb.Size = new System.Drawing.Size(495, 24);
				this.messageLb.TabIndex = 29;
				this.nameTextBox.BackColor = System.Drawing.Color.White;
				this.nameTextBox.Location = new System.Drawing.Point(16, 171);
				this.nameTextBox.Name = "nameTextBox";
				this.nameTextBox.ReadOnly = true;
				this.nameTextBox.Size = new System.Drawing.Size(492, 20);
				this.nameTextBox.TabIndex = 52;
				this.descrTextBox.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
				this.descrTextBox.BackColor = System.Drawing.Color.White;
				this.descrTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
				this.descrTextBox.Location = new System.Drawing.Point(16, 217);
				this.descrTextBox.Multiline = true;
				this.descrTextBox.Name = "descrTextBox";
				this.descrTextBox.ReadOnly = true;
				this.descrTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
				this.descrTextBox.Size = new System.Drawing.Size(492, 61);
				this.descrTextBox.TabIndex = 51;
				this.label1.AutoSize = true;
				this.label1.Location = new System.Drawing.Point(16, 156);
				this.label1.Name = "label1";
				this.label1.Size = new System.Drawing.Size(35, 13);
				this.label1.TabIndex = 53;
				this.label1.Text = "Name";
				this.label2.AutoSize = true;
				this.label2.Location = new System.Drawing.Point(16, 201);
				this.label2.Name = "label2";
				this.label2.Size = new System.Drawing.Size(60, 13);
				this.label2.TabIndex = 54;
				this.label2.Text = "Description";
				this.label6.AutoSize = true;
				this.label6.Location = new System.Drawing.Point(16, 115);
				this.label6.Name = "label6";
				this.label6.Size = new System.Drawing.Size(44, 13);
				this.label6.TabIndex = 57;
				this.label6.Text = "Log File";
				this.btnSelectLogFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
				this.btnSelectLogFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this.btnSelectLogFile.Location = new System.Drawing.Point(476, 128);
				this.btnSelectLogFile.Name = "btnSelectLogFile";
				this.btnSelectLogFile.Size = new System.Drawing.Size(26, 23);
				this.btnSelectLogFile.TabIndex = 56;
				this.btnSelectLogFile.Text = "...";
				this.btnSelectLogFile.UseVisualStyleBackColor = true;
				this.btnSelectLogFile.Click += new EventHandler(OnSelectLogFile);
				this.txtBoxLogFile.Location = new System.Drawing.Point(16, 131);
				this.txtBoxLogFile.Name = "txtBoxLogFile";
				this.txtBoxLogFile.Size = new System.Drawing.Size(454, 20);
				this.txtBoxLogFile.TabIndex = 55;
				this.btnShowDetails.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this.btnShowDetails.Location = new System.Drawing.Point(14, 429);
				this.btnShowDetails.Name = "btnShowDetails";
				this.btnShowDetails.Size = new System.Drawing.Size(144, 23);
				this.btnShowDetails.TabIndex = 58;
				this.btnShowDetails.Text = "View Content Summary...";
				this.btnShowDetails.Click += new EventHandler(OnShowDetails);
				this.radioButtonReplaceConfig.AutoSize = true;
				this.radioButtonReplaceConfig.Enabled = false;
				this.radioButtonReplaceConfig.Location = new System.Drawing.Point(18, 289);
				this.radioButtonReplaceConfig.Name = "radioButtonReplaceConfig";
				this.radioButtonReplaceConfig.Size = new System.Drawing.Size(169, 17);
				this.radioButtonReplaceConfig.TabIndex = 59;
				this.radioButtonReplaceConfig.TabStop = true;
				this.radioButtonReplaceConfig.Text = "Replace Existing Configuration";
				this.radioButtonReplaceConfig.UseVisualStyleBackColor = true;
				this.radioButtonMergeConfig.AutoSize = true;
				this.radioButtonMergeConfig.Enabled = false;
				this.radioButtonMergeConfig.Location = new System.Drawing.Point(261, 289);
				this.radioButtonMergeConfig.Name = "radioButtonMergeConfig";
				this.radioButtonMergeConfig.Size = new System.Drawing.Size(159, 17);
				this.radioButtonMergeConfig.TabIndex = 60;
				this.radioButtonMergeConfig.TabStop = true;
				this.radioButtonMergeConfig.Text = "Merge Existing Configuration";
				this.radioButtonMergeConfig.UseVisualStyleBackColor = true;
				this.cbxExecuteConfigurationMigrationScripts.AutoSize = true;
				this.cbxExecuteConfigurationMigrationScripts.Location = new System.Drawing.Point(18, 332);
				this.cbxExecuteConfigurationMigrationScripts.Name = "cbxExecuteConfigurationMigrationScripts";
				this.cbxExecuteConfigurationMigrationScripts.Size = new System.Drawing.Size(178, 17);
				this.cbxExecuteConfigurationMigrationScripts.TabIndex = 61;
				this.cbxExecuteConfigurationMigrationScripts.Text = "Execute configuration migration scripts";
				this.cbxExecuteConfigurationMigrationScripts.UseVisualStyleBackColor = true;
				this.cbxExecuteConfigurationMigrationScripts.Visible = false;
				this.cbxIgnoreConfigCulure.AutoSize = true;
				this.cbxIgnoreConfigCulure.Location = new System.Drawing.Point(18, 312);
				this.cbxIgnoreConfigCulure.Name = "cbxIgnoreConfigCulure";
				this.cbxIgnoreConfigCulure.Size = new System.Drawing.Size(178, 17);
				this.cbxIgnoreConfigCulure.TabIndex = 61;
				this.cbxIgnoreConfigCulure.Text = "Ignore configuration culture validation";
				this.cbxIgnoreConfigCulure.UseVisualStyleBackColor = true;
				this.labTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
				this.labTime.AutoSize = true;
				this.labTime.ForeColor = System.Drawing.Color.DarkSlateGray;
				this.labTime.Location = new System.Drawing.Point(453, 16);
				this.labTime.Name = "labTime";
				this.labTime.Size = new System.Drawing.Size(49, 13);
				this.labTime.TabIndex = 62;
				this.labTime.Text = "00:00:00";
				this.AcceptButton = this.btnCancel;
				this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
				this.CancelButton = this.btnCancel;
				this.ClientSize = new System.Drawing.Size(524, 471);
				this.ControlBox = false;
				this.Controls.Add(this.labTime);
				this.Controls.Add(this.cbxExecuteConfigurationMigrationScripts);
				this.Controls.Add(this.cbxIgnoreConfigCulure);
				this.Controls.Add(this.radioButtonMergeConfig);
				this.Controls.Add(this.radioButtonReplaceConfig);
				this.Controls.Add(this.btnShowDetails);
				this.Controls.Add(this.label6);
				this.Controls.Add(this.btnSelectLogFile);
				this.Controls.Add(this.txtBoxLogFile);
				this.Controls.Add(this.label2);
				this.Controls.Add(this.label1);
				this.Controls.Add(this.nameTextBox);
				this.Controls.Add(this.descrTextBox);
				this.Controls.Add(this.messageLb);
				this.Controls.Add(this.btnAbort);
				this.Controls.Add(this.progressBar);
				this.Controls.Add(this.dbImage);
				this.Controls.Add(this.updateFileChooseBtn);
				this.Controls.Add(this.databaseLbl);
				this.Controls.Add(this.btnCancel);
				this.Controls.Add(this.updateFileTextBox);
				this.Controls.Add(this.fileChooserCaption);
				this.Controls.Add(this.btnOk);
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
				this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
				this.Name = "MMUpdateDlg";
				this.ShowIcon = false;
				this.ShowInTaskbar = false;
				this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				this.Text = "Update Meta-Model";
				this.Load += new EventHandler(OnLoad);
				((System.ComponentModel.ISupportInitialize)(this.dbImage)).EndInit();
				this.ResumeLayout(false);
				this.PerformLayout();
			}
						
			
#region Event Handling			
			
			private void OnLoad(object sender, System.EventArgs e)
			{			
				try
                {
					// The migration checkbox is shown only when migration to V11000 is needed for
					// this login. Any exception from that check hides it.
					if (loginInfo != null && ms != null)
                    {
						cbxExecuteConfigurationMigrationScripts.Visible = AlfaMMUpdateManager.MigrationTo11Needed(loginInfo, AlfaProductVersions.V11000);
                    }
                }
                catch (Exception ex)
                {
					LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
					cbxExecuteConfigurationMigrationScripts.Visible = false;
				}
				btnAbort.Visible  = false;
				databaseLbl.Text = ms.Alias.DisplayText;
				btnOk.Text = Tr.Translate("Update");	
			}

			
			/// <summary>
			/// Lets the user pick a single .amm file and loads it through SetFile; any failure
			/// resets the cursor and is shown as an error.
			/// </summary>
			private void OnOpenUpdateFile(object sender, System.EventArgs e)
			{
				try
				{
					OpenFileDialog fileDlg = new OpenFileDialog();
					fileDlg.Filter   = Tr.Translate("Briritor Meta-Model Update File") + " (*.amm)|*.amm";
					fileDlg.Multiselect = false;
					fileDlg.RestoreDirectory = true;
					System.Windows.Forms.DialogResult res = fileDlg.ShowDialog(this);
					fileDlg.Dispose();
					if(res != System.Windows.Forms.DialogResult.OK)
						return;

					SetFile(fileDlg.FileName);					
    
				}
				catch(System.Exception exc)
				{				
					this.Cursor = Cursors.Default;
					AlfaGui.ShowError(this, exc);
				}

			}


			private void SetFile(string aFileName)
			{
				// Clears the previous file's values first, so a failed read does not leave stale
				// name or description text behind.
				nameTextBox.Text = "";
				descrTextBox.Text = "";
				updateFileTextBox.Text = "";
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
				updateFileTextBox.Text = aFileName;
				// This local hides the updateInfo field, so the field stays null and UpdateMM
				// later reads the file again from updateFileTextBox.
				AlfaMMUpdateInfo updateInfo = AlfaMMUpdateManager.ReadUpdateFile(aFileName);
				if (updateInfo != null)
				{
					nameTextBox.Text = updateInfo.Name;
					descrTextBox.Text = updateInfo.Description;
					summary = updateInfo.GetMMSummary();
					// Runs only when OnLoad left the checkbox hidden, and then bases the check on
					// the product version recorded in the update file.
					if (!cbxExecuteConfigurationMigrationScripts.Visible)
                    {
                        AlfaProductVersions updVersion = AlfaProductVersion.GetProductVersion(updateInfo.MetaModel.ModelSource.EnvOptions.ProductVersion);
                        cbxExecuteConfigurationMigrationScripts.Visible = AlfaMMUpdateManager.MigrationTo11Needed(loginInfo, updVersion);
                    }	
				}
					
				FileInfo fileInfo = new FileInfo(aFileName);
				aFileName = fileInfo.Name.Replace(".amm", "");
				aFileName = QuanoLix.Utils.CreateFileNameWithTime(aFileName, "log");
                aFileName = Path.Combine(fileInfo.DirectoryName, aFileName);
                txtBoxLogFile.Text = aFileName;

                radioButtonMergeConfig.Checked = !updateInfo.RemoveConfig;
                radioButtonReplaceConfig.Checked = updateInfo.RemoveConfig;				
				// Temp files from this read are deleted because UpdateMM rereads the file when the
				// update runs.
				AlfaMMUpdateManager.DeleteTempFiles(updateInfo.TempDir);
                this.Cursor = Cursors.Default;
			}
			
			
			private void OnSelectLogFile(object sender, System.EventArgs e)
			{
				try
				{		
					SaveFileDialog SaveFileDlg = new SaveFileDialog();
					SaveFileDlg.Filter   = Tr.Translate("Log Files") + " (*.log)|*.log";
					SaveFileDlg.RestoreDirectory = true;
					DialogResult res= SaveFileDlg.ShowDialog(this);
					SaveFileDlg.Dispose();
					if(res != System.Windows.Forms.DialogResult.OK)
						return;

					// The chosen path is used as is; UpdateMM opens the log there.
					txtBoxLogFile.Text = SaveFileDlg.FileName;
    
				}
				catch(System.Exception exc)
				{				
					System.Windows.Forms.Cursor.Current = Cursors.Default;
					AlfaGui.ShowError(this, exc);
				}
			}
			
			
			private void OnUpdateMM(object sender, System.EventArgs e)
			{
				Start();
			}

			/// <summary>
			/// Switches the dialog to running mode: the file chooser and OK/Close are hidden or
			/// disabled and only Cancel (abort) stays.
			/// </summary>
			private void Start()
			{
				try
				{
					updateFileChooseBtn.Enabled		= false;
					updateFileTextBox.Enabled			= false;
					btnOk.Visible					= false;
					btnCancel.Visible					= false;
					btnAbort.Visible					= true;

					startTime = DateTime.Now;
					// A new one-second timer is created for each run and disposed in
					// RunWorkerCompleted.
					timer1 = new Timer() { Interval = 1000 };
					timer1.Tick += OnTimerTick;
					timer1.Start();

					InitializeBackgoundWorker();
				}
				catch(Exception exc)
				{
					// If setup fails, the worker is disposed if it exists and the buttons are
					// restored so the user can try again.
					AlfaGui.ShowError(exc.Message);
					if (tracer != null && tracer.Worker != null)
					{
						tracer.Worker.Dispose();
						tracer.Worker = null;
						tracer = null;
					}

					btnOk.Visible				= true;
					btnCancel.Visible				= true;
					btnAbort.Visible				= false;
				}
			}

			private void OnAbort(object sender, System.EventArgs e)
			{
				if (AlfaGui.ShowWarningYesNo(Tr.Translate("Cancelling the update meta model interaction will render the database useless for further operation with Briritor. You will have to restore a database archive before you can proceed using this database with the Briritor application. Do you want to proceed?")))
				{
					bAborted = true;
					if (tracer != null && tracer.Worker != null)
						tracer.Worker.CancelAsync();
					else
						DialogResult = System.Windows.Forms.DialogResult.Cancel;
				}
			}


			
#endregion
	
	    /// <summary>
	    /// Handlers are attached before RunWorkerAsync so that no progress or completion events are
	    /// missed.
	    /// </summary>
	    private void  InitializeBackgoundWorker()
		{
			tracer = new AlfaMMUpdateTracer(ms);
			tracer.Worker                                              = new BackgroundWorker();
			tracer.Worker.WorkerReportsProgress      = true;
			tracer.Worker.WorkerSupportsCancellation = true;
			tracer.WorkerExtenedMode								= false;
			tracer.Worker.DoWork                          +=         new DoWorkEventHandler(UpdateMM);
			tracer.Worker.RunWorkerCompleted    += 		new RunWorkerCompletedEventHandler(RunWorkerCompleted);
			tracer.Worker.ProgressChanged        +=     	new ProgressChangedEventHandler(ProgressChanged);
			tracer.Worker.RunWorkerAsync();
		} // BackgroundWorker
		
 
        /// <summary>
        /// Runs on the worker thread through DoWork. Exceptions are caught here and stored in error
        /// instead of going to the RunWorkerCompleted event args.
        /// </summary>
        protected void UpdateMM(object sender,  DoWorkEventArgs e)
        {			
            error = null;   
            string logfile = txtBoxLogFile.Text;
            AlfaMMUpdateInfo anUpdateInfo = null; 
            try
            {                
                // An empty log path means no log writer is attached to the tracer.
                if (logfile != "")
                {
                    tracer.LogWriter = new AlfaLogWriter();
                    ((AlfaLogWriter) tracer.LogWriter).Open(logfile);
                }
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;                       
                if (updateInfo != null)
                {
                    anUpdateInfo = updateInfo;
                }
                else
                {
                    anUpdateInfo = AlfaMMUpdateManager.ReadUpdateFile(updateFileTextBox.Text);
                }
                anUpdateInfo.IgnoreCaseSensitivity = false;
                anUpdateInfo.IgnoreConfigCulure = cbxIgnoreConfigCulure.Checked;
				// The default is None, used while the checkbox is hidden. A visible checkbox gives
				// MigratonRequested when checked and NoMigratonRequested when unchecked.
				anUpdateInfo.Migration10To11Selection = AlfaMMUpdateInfo.Alfa10To11MigrationValues.None;
				if (cbxExecuteConfigurationMigrationScripts.Visible)
                {
					if (cbxExecuteConfigurationMigrationScripts.Checked)
					{
						anUpdateInfo.Migration10To11Selection = AlfaMMUpdateInfo.Alfa10To11MigrationValues.MigratonRequested;
					}
					else
                    {
						anUpdateInfo.Migration10To11Selection = AlfaMMUpdateInfo.Alfa10To11MigrationValues.NoMigratonRequested;
					}
                }
                // The finally removes the update's temp files even when ExecuteUpdate throws,
                // before the outer catch records the error.
                try
                {                    
                    AlfaMMUpdateManager.ExecuteUpdate(ms, anUpdateInfo, tracer, loginInfo);
                }
                finally
                {
                    AlfaMMUpdateManager.DeleteTempFiles(anUpdateInfo.TempDir);
                } 

                System.Windows.Forms.Cursor.Current = Cursors.Default;
                bRestartMS = true;
            }
            catch(System.Exception exc)
            {
                // Unwraps one level of InnerException, so the inner exception is what gets shown
                // to the user.
                if (exc.InnerException != null)
                {
                    error = exc.InnerException;
                }               
                else
                {
                    error = exc;
                } // else
            }            
            finally
            {
                // Closes the log only if it was opened, then clears the meta-model loaded for this
                // run.
                if (tracer.LogWriter != null && ((AlfaLogWriter) tracer.LogWriter).IsOpen)
                {
                    ((AlfaLogWriter) tracer.LogWriter).Close();
                }
                if (anUpdateInfo != null)
                {
                    anUpdateInfo.MetaModel.Clear();
                }
                anUpdateInfo = null;
            } // finally
        }
				
		
		/// <summary>
		/// Shows the tracer's status text and progress. A percentage outside the bar's range resets
		/// the bar; with the default range of 0 to 100, a value of 150 shows 0.
		/// </summary>
		private void ProgressChanged(System.Object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{			
			messageLb.Text = e.UserState.ToString();
			if (e.ProgressPercentage == 0)
			{
				progressBar.Value = 0;
			}
			else
			{
				if (e.ProgressPercentage < progressBar.Minimum || e.ProgressPercentage > progressBar.Maximum)
				{
					progressBar.Value = 0;
				}
				else 
				{
					progressBar.Value = e.ProgressPercentage;
				}
			}
		}

		private void RunWorkerCompleted(System.Object sender,  System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// ErrorOccurred is read before the tracer is released, because the tracer is nulled
			// just below.
			bool hasConfigurationErrors = tracer != null && tracer.ErrorOccurred;
			if (tracer != null && tracer.Worker != null)
			{
				tracer.Worker.Dispose();
				tracer.Worker = null;
				tracer = null;
			}

			btnOk.Visible				= true;
			btnCancel.Visible				= true;
			btnAbort.Visible				= false;
			timer1.Stop();
			timer1.Dispose();
			timer1 = null;
			
			// Reloads runtime translations from file before the result messages below are
			// translated.
			Tr.InitRuntimeTranslationFromFile();
							
			// An abort takes precedence over an error, and an error over configuration issues. The
			// results are Abort, No and OK, and setting DialogResult closes the modal dialog.
			if (bAborted)
			{
				AlfaGui.ShowWarning(Tr.Translate("The meta-model update process has stopped.") + "\r\n" + Tr.Translate("The content of the database is corrupt or inconsistent."));
				DialogResult = System.Windows.Forms.DialogResult.Abort;
				return;
			}
			
			if (error != null)
			{
				if (error is AlfaModelSourceException)
				{
					AlfaGui.ShowError(error.Message);						
				}
				else
				{
					AlfaGui.ShowError(this, error);
				}
				DialogResult = System.Windows.Forms.DialogResult.No;
				return;
			}
				
			if (hasConfigurationErrors)
			{
				AlfaGui.ShowInfo(Tr.Translate("The meta-model has been updated. Please check the log file for details about issues that may need to be addressed in the solution configuration."));
			}
			else
				AlfaGui.ShowInfo(Tr.Translate("The meta-model has been successfully updated."));
				
			DialogResult = System.Windows.Forms.DialogResult.OK;
		        } // RunWorkerCompleted
		
		
		
		private void OnShowDetails(object sender, System.EventArgs e)
		{			
			// summary is passed by ref, so ShowText may change the text stored in the field.
			AlfaGui.ShowText(this, Tr.Translate("Content Summary"), ref summary, false);						
		}

		private void OnTimerTick(System.Object sender, System.EventArgs args)
        {
			// Only the Hours component is shown, so it wraps after a day. For example, 3725
			// seconds elapsed displays as 01:02:05.
			TimeSpan span = DateTime.Now.Subtract(startTime);
			string text = string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
			labTime.Text = text;
			labTime.Invalidate(true);
        }

        
        } // class MMUpdateDlg
