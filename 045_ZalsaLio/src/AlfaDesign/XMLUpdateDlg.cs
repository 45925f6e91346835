/*
 * A modal form collects a meta-model XML file, an optional design-script assembly and optional
 * solution assemblies, then runs the update on a BackgroundWorker. OnUpdateMM checks the choices,
 * parses the XML into xmlMM on the UI thread, locks the inputs and starts the worker. DoWork runs
 * either the design script or the standard update, uploads assemblies, checks consistency and
 * stores any failure in error. RunWorkerCompleted reads bAborted, error and bOnlyUpdateSolAsm to
 * choose a message and the DialogResult.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlfaCore;
using ZendeLin;
using QuanoLix;
using BellaTra;

namespace AlfaDesign
{
	public class XMLUpdateDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label databaseLbl;
		private System.Windows.Forms.Label fileChooserCaption;
		private System.Windows.Forms.TextBox xmlMSFileTxt;
		private System.Windows.Forms.Button xmlFileChooseBtn;
		private System.Windows.Forms.CheckBox designScriptCheck;
		private System.Windows.Forms.TextBox designScriptAsmTxt;
		private System.Windows.Forms.Button designScriptAsmChooseBtn;
		private System.Windows.Forms.CheckBox solAsmCheck;
		private System.Windows.Forms.TextBox solAsmTxt;
		private System.Windows.Forms.Button solAsmChooseBtn;
		private System.Windows.Forms.PictureBox dbImage;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnAbort;
		private System.Windows.Forms.ProgressBar progressBar;
		private BackgroundWorker worker; 
		AlfaMMDesignManager manager;
		AlfaMetaModel xmlMM;
		/// <summary>
		/// Set by OnAbort and read by ShowProgress and RunWorkerCompleted.
		/// </summary>
		bool bAborted;
		/// <summary>
		/// True only when no XML file is given, no design script is checked and solution assemblies
		/// are checked.
		/// </summary>
		bool bOnlyUpdateSolAsm;
		/// <summary>
		/// Written on the worker thread and read in RunWorkerCompleted, which runs after DoWork has
		/// returned.
		/// </summary>
		Exception error;	
		/// <summary>
		/// ShowProgress stores the text here before calling ReportProgress, and ProgressChanged
		/// copies it to messageLb on the UI thread.
		/// </summary>
		string msg = "";
		private System.Windows.Forms.Label messageLb;
		/// <summary>
		/// Set as soon as the design script or standard update returns, before the upload and
		/// consistency check, so it can be true even when error is later set.
		/// </summary>
		bool bRestartMS;
		private System.ComponentModel.Container components;
		
		public XMLUpdateDlg()
		{
            InitializeComponent();
			// Swaps the designer image for a transparent copy of itself.
			this.dbImage.Image = AlfaImageUtils.CreateTransparentBitmap(this.dbImage.Image);

			FormsTr.TranslateControl(this);
		}

		public bool RestartMSRequired
		{
			get{ return bRestartMS; }
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
		    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XMLUpdateDlg));
            btnOk = new System.Windows.Forms.Button();
            fileChooserCaption = new System.Windows.Forms.Label();
            xmlMSFileTxt = new System.Windows.Forms.TextBox();
            btnCancel = new System.Windows.Forms.Button();
            databaseLbl = new System.Windows.Forms.Label();
            xmlFileChooseBtn = new System.Windows.Forms.Button();
            dbImage = new System.Windows.Forms.PictureBox();
            designScriptCheck = new System.Windows.Forms.CheckBox();
            solAsmCheck = new System.Windows.Forms.CheckBox();
            progressBar = new System.Windows.Forms.ProgressBar();
            btnAbort = new System.Windows.Forms.Button();
            designScriptAsmChooseBtn = new System.Windows.Forms.Button();
            designScriptAsmTxt = new System.Windows.Forms.TextBox();
            solAsmChooseBtn = new System.Windows.Forms.Button();
            solAsmTxt = new System.Windows.Forms.TextBox();
            messageLb = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(dbImage)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOk.Location = new System.Drawing.Point(359, 221);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 12;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.OnUpdateMM);
            // 
            // fileChooserCaption
            // 
            this.fileChooserCaption.Location = new System.Drawing.Point(16, 56);
            this.fileChooserCaption.Name = "fileChooserCaption";
            this.fileChooserCaption.Size = new System.Drawing.Size(456, 24);
            this.fileChooserCaption.TabIndex = 13;
            this.fileChooserCaption.Text = "Enter the path of the file required to update the Briritor meta-model:";
            // 
            // xmlMSFileTxt
            // 
            this.xmlMSFileTxt.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.xmlMSFileTxt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.xmlMSFileTxt.Location = new System.Drawing.Point(16, 83);
            this.xmlMSFileTxt.Name = "xmlMSFileTxt";
            this.xmlMSFileTxt.ReadOnly = true;
            this.xmlMSFileTxt.Size = new System.Drawing.Size(465, 20);
            this.xmlMSFileTxt.TabIndex = 14;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(440, 221);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "Close";
            // 
            // databaseLbl
            // 
            this.databaseLbl.Location = new System.Drawing.Point(48, 16);
            this.databaseLbl.Name = "databaseLbl";
            this.databaseLbl.Size = new System.Drawing.Size(137, 16);
            this.databaseLbl.TabIndex = 18;
            this.databaseLbl.Text = "[Unknown]";
            // 
            // xmlFileChooseBtn
            // 
            this.xmlFileChooseBtn.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
			this.xmlFileChooseBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.xmlFileChooseBtn.Location = new System.Drawing.Point(483, 80);
            this.xmlFileChooseBtn.Name = "xmlFileChooseBtn";
            this.xmlFileChooseBtn.Size = new System.Drawing.Size(32, 23);
            this.xmlFileChooseBtn.TabIndex = 19;
            this.xmlFileChooseBtn.Text = "...";
            this.xmlFileChooseBtn.Click += new System.EventHandler(this.OnChooseXmlMS);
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
            // designScriptCheck
            // 
            this.designScriptCheck.Location = new System.Drawing.Point(16, 109);
            this.designScriptCheck.Name = "designScriptCheck";
            this.designScriptCheck.Size = new System.Drawing.Size(461, 24);
            this.designScriptCheck.TabIndex = 21;
            this.designScriptCheck.Text = "Execute Briritor Design Script from Assembly";
            this.designScriptCheck.CheckedChanged += new System.EventHandler(this.OnDesignScriptCheckedChanged);
            // 
            // solAsmCheck
            // 
            this.solAsmCheck.Location = new System.Drawing.Point(16, 163);
            this.solAsmCheck.Name = "solAsmCheck";
            this.solAsmCheck.Size = new System.Drawing.Size(461, 24);
            this.solAsmCheck.TabIndex = 22;
            this.solAsmCheck.Text = "Update Solution Assemblies";
            this.solAsmCheck.CheckedChanged += new System.EventHandler(this.OnSolAsmCheckedChanged);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((AnchorStyles)(((AnchorStyles.Left | AnchorStyles.Right)
                        | AnchorStyles.Bottom)));
            this.progressBar.Location = new System.Drawing.Point(16, 275);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(499, 24);
            this.progressBar.TabIndex = 23;
            // 
            // btnAbort
            // 
            this.btnAbort.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.btnAbort.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnAbort.Location = new System.Drawing.Point(440, 221);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new System.Drawing.Size(75, 23);
            this.btnAbort.TabIndex = 24;
            this.btnAbort.Text = "Abort";
            this.btnAbort.Click += new System.EventHandler(this.OnAbort);
            // 
            // designScriptAsmChooseBtn
            // 
            this.designScriptAsmChooseBtn.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.designScriptAsmChooseBtn.Enabled = false;
			this.designScriptAsmChooseBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.designScriptAsmChooseBtn.Location = new System.Drawing.Point(483, 136);
            this.designScriptAsmChooseBtn.Name = "designScriptAsmChooseBtn";
            this.designScriptAsmChooseBtn.Size = new System.Drawing.Size(32, 23);
            this.designScriptAsmChooseBtn.TabIndex = 26;
            this.designScriptAsmChooseBtn.Text = "...";
            this.designScriptAsmChooseBtn.Click += new System.EventHandler(this.OnChooseDesignScriptAssembly);
            // 
            // designScriptAsmTxt
            // 
            this.designScriptAsmTxt.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.designScriptAsmTxt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.designScriptAsmTxt.Enabled = false;
            this.designScriptAsmTxt.Location = new System.Drawing.Point(16, 139);
            this.designScriptAsmTxt.Name = "designScriptAsmTxt";
            this.designScriptAsmTxt.ReadOnly = true;
            this.designScriptAsmTxt.Size = new System.Drawing.Size(465, 20);
            this.designScriptAsmTxt.TabIndex = 25;
            // 
            // solAsmChooseBtn
            // 
            this.solAsmChooseBtn.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.solAsmChooseBtn.Enabled = false;
			this.solAsmChooseBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.solAsmChooseBtn.Location = new System.Drawing.Point(483, 193);
            this.solAsmChooseBtn.Name = "solAsmChooseBtn";
            this.solAsmChooseBtn.Size = new System.Drawing.Size(32, 23);
            this.solAsmChooseBtn.TabIndex = 28;
            this.solAsmChooseBtn.Text = "...";
            this.solAsmChooseBtn.Click += new System.EventHandler(this.OnChooseSolutionAssembly);
            // 
            // solAsmTxt
            // 
            this.solAsmTxt.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.solAsmTxt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.solAsmTxt.Enabled = false;
            this.solAsmTxt.Location = new System.Drawing.Point(16, 193);
            this.solAsmTxt.Name = "solAsmTxt";
            this.solAsmTxt.ReadOnly = true;
            this.solAsmTxt.Size = new System.Drawing.Size(465, 20);
            this.solAsmTxt.TabIndex = 27;
            // 
            // messageLb
            // 
            this.messageLb.Location = new System.Drawing.Point(16, 248);
            this.messageLb.Name = "messageLb";
            this.messageLb.Size = new System.Drawing.Size(495, 24);
            this.messageLb.TabIndex = 29;
            // 
            // AlfaMMDesignUpdateDlg
            // 
            this.AcceptButton = this.btnCancel;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(523, 326);
            this.ControlBox = false;
            this.Controls.Add(this.messageLb);
            this.Controls.Add(this.solAsmChooseBtn);
            this.Controls.Add(this.solAsmTxt);
            this.Controls.Add(this.designScriptAsmChooseBtn);
            this.Controls.Add(this.designScriptAsmTxt);
            this.Controls.Add(this.btnAbort);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.solAsmCheck);
            this.Controls.Add(this.designScriptCheck);
            this.Controls.Add(this.dbImage);
            this.Controls.Add(this.xmlFileChooseBtn);
            this.Controls.Add(this.databaseLbl);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.xmlMSFileTxt);
            this.Controls.Add(this.fileChooserCaption);
            this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AlfaMMDesignUpdateDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Update Meta-Model";
            this.Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(dbImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#region Event Handlers
		
		private void OnLoad(object sender, System.EventArgs e)
		{
			AlfaModelSource source = AlfaRunTimeEnv.ModelSource;
		
			// Abort sits at the same location as Close (440,221), so only one of them is shown at
			// a time.
			this.btnAbort.Visible = false;
			this.databaseLbl.Text = source.Alias.Name;
			this.btnOk.Text = Tr.Translate("Update");
		}

		private void OnChooseXmlMS(object sender, System.EventArgs e)
		{
			FileDialog fileDlg = new OpenFileDialog();
			
			fileDlg.CheckFileExists = true;
			fileDlg.Title = Tr.Translate("Select the Briritor meta-model file.");
			fileDlg.RestoreDirectory = true;
			fileDlg.Filter = "XML Files (*.xml)|*.xml";
			DialogResult result = fileDlg.ShowDialog();
			fileDlg.Dispose();

			if (result != DialogResult.OK)
				return;
			
			this.xmlMSFileTxt.Text = fileDlg.FileName;
		}

		private void OnChooseDesignScriptAssembly(object sender, System.EventArgs e)
		{
			FileDialog fileDlg = new OpenFileDialog();
			
			fileDlg.CheckFileExists = true;
			fileDlg.Title = Tr.Translate("Choose Briritor Assembly");
			fileDlg.RestoreDirectory = true;
			fileDlg.Filter = ".NET Assemly (*.dll)|*.dll";
			DialogResult result = fileDlg.ShowDialog();
			fileDlg.Dispose();

			if (result != DialogResult.OK)
				return;
			
			this.designScriptAsmTxt.Text = fileDlg.FileName;
		}

		private void OnChooseSolutionAssembly(object sender, System.EventArgs e)
		{
			OpenFileDialog fileDlg = new OpenFileDialog();
			
			fileDlg.CheckFileExists = true;
			fileDlg.Title = Tr.Translate("Choose Briritor Solution Assemblies");
			fileDlg.RestoreDirectory = true;
			fileDlg.Filter = ".NET Assemly (*.dll)|*.dll";
			fileDlg.Multiselect = true;
			DialogResult result = fileDlg.ShowDialog();
			fileDlg.Dispose();

			if (result != DialogResult.OK)
				return;

			// The selected files are joined into one comma string, which DoWork later passes
			// unchanged to UploadMMAssemblies.
			AlfaStrArray files = new AlfaStrArray(fileDlg.FileNames);
			this.solAsmTxt.Text = files.ToCommaString();
		}

		private void OnUpdateMM(object sender, System.EventArgs e)
		{
			try
			{
				// Reset on every click, because an earlier run may have set it.
				bOnlyUpdateSolAsm = false;
				if (solAsmCheck.Checked && this.solAsmTxt.Text == "")
				{
					AlfaGui.ShowError(Tr.Translate("The solution assembly files are not defined."));
					return; 
				}

				string filename = this.xmlMSFileTxt.Text;

                // For example, an empty file box with only "Update Solution Assemblies" checked
                // skips the meta-model entirely.
                if (filename == "" && solAsmCheck.Checked && !designScriptCheck.Checked)
                {
                    bOnlyUpdateSolAsm = true;
                }

				// An XML file is required unless a design script runs or only the assemblies are
				// updated.
				if (!bOnlyUpdateSolAsm && !designScriptCheck.Checked && filename == "")
				{
					AlfaGui.ShowError(Tr.Translate("The meta-model file is not defined."));
                    
					return; 
				}

				if (designScriptCheck.Checked && this.designScriptAsmTxt.Text == "")
				{
				    
					AlfaGui.ShowError(Tr.Translate("Design Script assembly file is not defined."));
					return; 
				}

				Cursor.Current = Cursors.WaitCursor;
				// Parsing happens before the controls are locked, so a bad file is caught below
				// and the form stays editable.
				if (filename != "")
				{
					FileInfo finfo = new FileInfo(filename);
	
					// xmlMM is built on a new AlfaModelSource, not on the runtime source that the
					// update targets.
					AlfaModelSource source = new AlfaModelSource(true);
					xmlMM = new AlfaMetaModel(source);

					xmlMM.ReadXml(filename);
				}
				Cursor.Current = Cursors.Default;
					
				// DoWork reads these checkboxes and text boxes from the worker thread, so they are
				// disabled to keep their values fixed for the run.
				this.xmlFileChooseBtn.Enabled = false;
				this.xmlMSFileTxt.Enabled = false;
				this.designScriptCheck.Enabled = false;
				this.designScriptAsmTxt.Enabled = false;
				this.designScriptAsmChooseBtn.Enabled = false;
				this.solAsmCheck.Enabled = false;
				this.solAsmTxt.Enabled = false;
				this.solAsmChooseBtn.Enabled = false;
				this.btnOk.Visible = false;
				this.btnCancel.Visible = false;
				this.btnAbort.Visible = true;
				this.InitializeBackgoundWorker();
			}

			catch (Exception ex)
			{	
				AlfaGui.ShowError(ex.Message);
			}
		}

		private void OnDesignScriptCheckedChanged(object sender, System.EventArgs e)
		{
			this.designScriptAsmTxt.Enabled = designScriptCheck.Checked;
			this.designScriptAsmChooseBtn.Enabled = designScriptCheck.Checked;
		}
		
		private void OnSolAsmCheckedChanged(object sender, System.EventArgs e)
		{
			this.solAsmTxt.Enabled = solAsmCheck.Checked;
			this.solAsmChooseBtn.Enabled = solAsmCheck.Checked;
		}
		
		private void OnAbort(object sender, System.EventArgs e)
		{
			// CancelAsync only raises CancellationPending; the work stops only where running code
			// checks it or the return value of ShowProgress.
			bAborted = true;
			worker.CancelAsync();	
		}
		#endregion
		#region Work in Progress

		private void InitializeBackgoundWorker()
		{
			// A new worker is made for each run and disposed in RunWorkerCompleted.
			worker = new BackgroundWorker(); 
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += new DoWorkEventHandler(DoWork);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
			worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
			worker.RunWorkerAsync();
		}
		
		protected void DoWork(object sender, DoWorkEventArgs e)
		{
			error = null;
			// The thread's culture is switched to the model culture and restored in finally,
			// because worker threads come from the shared pool.
			CultureInfo previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			try	
			{							
				System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(AlfaRunTimeEnv.ModelSource.MMCulture);

				this.manager = new AlfaMMDesignManager(AlfaRunTimeEnv.ModelSource);
				manager.Tracer.Worker = worker; 

				if (designScriptCheck.Checked)
				{
					FileInfo file = new FileInfo(this.designScriptAsmTxt.Text);

					string assemblyName = file.Name;
					// For example, "Foo.Bar.dll" becomes "Foo.Bar", and the script class becomes
					// "Foo.Bar.AlfaDesignScript".
					if (assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) assemblyName = assemblyName.Substring(0, assemblyName.Length - 4);
					AlfaAssemblyEventArgs args = new AlfaAssemblyEventArgs(this.designScriptAsmTxt.Text);
					// The assembly is reloaded from the chosen path before it is looked up by
					// name.
					AlfaRunTimeEnv.ModelSource.AssemblyManager.OnAssemblyReload(this, args);
					Assembly assembly = AlfaRunTimeEnv.ModelSource.AssemblyManager.GetAssembly(assemblyName);

					AlfaScriptCodeHandler designScript = new AlfaScriptCodeHandler();

					designScript.AssemblyName = assemblyName;
					designScript.AssemblyClass = assemblyName + ".AlfaDesignScript";

					designScript.LoadMethods(assembly);
					designScript.InitCodeExecutor(AlfaRunTimeEnv.ModelSource.AssemblyManager);

					designScript.ExecuteDesignScript(manager, xmlMM);
					bRestartMS = true;
				}
				else if (xmlMM != null)
				{
					AlfaMMUpdateInfo info = new AlfaMMUpdateInfo(xmlMSFileTxt.Text);
					info.MetaModel = xmlMM;

					manager.UpdateMMStandard(info);							
					bRestartMS = true;
				}

				// This runs after either branch, and it is the only step besides the check when
				// bOnlyUpdateSolAsm is set.
				if (solAsmCheck.Checked && this.solAsmTxt.Text != "")
					manager.UploadMMAssemblies(this.solAsmTxt.Text);
				
				AlfaStrArray difflist = new AlfaStrArray();

				// The consistency check runs on every path, and any differences become the error
				// text, so the dialog reports a failure.
				manager.MMManger.CheckMetaModelToDatabaseConsistency(difflist);

				if (difflist.Count > 0)
					error = new Exception(difflist.ToText());
			}
			catch (Exception exp)
			{
				error = exp;	
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
			}
		}

		private void ProgressChanged(object sender, ProgressChangedEventArgs e)
		{ 
			messageLb.Text = this.msg;
			
			// Out-of-range values reset the bar instead of throwing; with the default maximum of
			// 100, a report of 150 shows 0.
			if (e.ProgressPercentage == 0)
			{
				this.progressBar.Value = 0;
				return;
			}
			if (e.ProgressPercentage < progressBar.Minimum || e.ProgressPercentage > progressBar.Maximum)
			{
				this.progressBar.Value = 0;
				return;
			}
			this.progressBar.Value = e.ProgressPercentage;

		}

		/// <summary>
		/// Checks go in this order: abort, error, assemblies only, design script, XML. If none of
		/// them match, DialogResult is left unchanged.
		/// </summary>
		private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			worker.Dispose(); 
			worker = null;

			btnOk.Visible = true;
			btnCancel.Visible = true;
			btnAbort.Visible = false;

			if (bAborted)
			{
				AlfaGui.ShowWarning(Tr.Translate("The update process has stopped.") + "\r\n" +
					Tr.Translate("The content of the database is corrupt or inconsistent."));
				// Setting DialogResult on the modal form closes it.
				this.DialogResult = DialogResult.Abort;
			
				return; 
			}

			if (error != null )
			{
				AlfaGui.ShowError(this, error);
				this.DialogResult = DialogResult.No;
                return;
			}				

			if (bOnlyUpdateSolAsm)
			{
                AlfaGui.ShowInfo(Tr.Translate("The Briritor Solution Assemblies have been updated."));

				// Returns No even on success, so callers can tell an assembly-only update from a
				// meta-model change.
				this.DialogResult = DialogResult.No;
				return;
			}
			 
			if (designScriptCheck.Checked)
			{
				AlfaGui.ShowInfo(Tr.Translate("Briritor DesignScript has been executed successfully."));

				this.DialogResult = DialogResult.OK; 
				return;
			}
				
			if (xmlMM != null)
			{
				AlfaGui.ShowInfo(Tr.Translate("The meta-model has been successfully updated."));

				this.DialogResult = DialogResult.OK; 
			}
		}

		/// <summary>
		/// The result turns false once Abort has been pressed, so a caller can stop its loop.
		/// </summary>
		protected bool ShowProgress(int aValue, string progressMessage)
		{
			msg = progressMessage;
            worker.ReportProgress(aValue);
			return !bAborted;
		}

		#endregion
	}
}
