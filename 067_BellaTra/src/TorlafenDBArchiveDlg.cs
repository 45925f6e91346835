/*
 * Lets the user choose an archive file and options, then runs the archive manager on a
 * BackgroundWorker while a one-second timer shows the elapsed time. OnArchive copies the checkbox
 * choices into the manager, swaps OK and Close for the abort button, and starts the timer and the
 * worker. The manager reports through ShowProgress, which forwards each status to ProgressChanged
 * on the UI thread. The bSuccess flag is shared by OnAbort, ExecuteArchive and ShowProgress, and
 * RunWorkerCompleted reads it to pick a completion message or a warning before the dialog closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace BellaTra
{
	public partial class AlfaDBArchiveDlg : System.Windows.Forms.Form
	{

		/// <summary>
		/// The manager is stored before InitializeComponent because OnLoad, OnSelectFile and the
		/// worker all read it.
		/// </summary>
		public AlfaDBArchiveDlg( AlfaDBArchiveManager aMngr )
		{
			mngr=aMngr;
			InitializeComponent();
			dbImage.Image = AlfaImageUtils.CreateTransparentBitmap(dbImage.Image);

			FormsTr.TranslateControl(this);
		}

		/// <summary>
		/// Set this before the user picks a file or archives, since both read the flag. Setting
		/// false only clears the flag and leaves the title as it is.
		/// </summary>
		public bool Anonymize
		{
			set
			{
				bAnonymize = value;
				if (bAnonymize)
				{
					this.Text = "Briritor Archive Manager (Anonymized Data)";
					FormsTr.TranslateControl(this);
				}
			}
		}

		public bool Success
		{
			get  { return bSuccess; }
		}

		/// <summary>
		/// The abort button sits where Close does, so only one of the two is shown at a time. When
		/// audit is off in the model source, the squeeze option starts unchecked and disabled.
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			this.btnAbort.Visible=false;
			this.databaseLbl.Text = mngr.Database.Alias.DisplayText;
			cbxAudit.Checked = mngr.ModelSource.IsAuditActive;
			cbxSqueezeAudit.Checked = mngr.ModelSource.IsAuditActive;
			cbxSqueezeAudit.Enabled = mngr.ModelSource.IsAuditActive;
		}
		/// <summary>
		/// The file box is read-only, so this dialog is the only way to fill it. The suggested name
		/// depends on the anonymize flag.
		/// </summary>
		private void OnSelectFile(object sender, System.EventArgs e)
		{
			FileDialog dlg = null;
			dlg = new SaveFileDialog();
			if (bAnonymize)
				dlg.FileName = mngr.GetBackupFileAnonDefaultName();
			else
				dlg.FileName = mngr.GetBackupFileDefaultName();

			dlg.CheckFileExists=false;
			dlg.Title="Choose database archive file";
			dlg.RestoreDirectory=true;	
			dlg.Filter ="BRIRITOR ARCHIVE (*.adbz)|*.adbz|BRIRITOR ARCHIVE (*.adb7)|*.adb7|BRIRITOR ARCHIVE (*.adb)|*.adb";

			System.Windows.Forms.DialogResult res = dlg.ShowDialog();
			dlg.Dispose();
			// A cancelled dialog leaves any earlier path in place.
			if (res!=DialogResult.OK)
				return;

			txtFile.Text=dlg.FileName;
		}

		private void OnIncludeAuditChanged(object sender, System.EventArgs e)
		{
			cbxSqueezeAudit.Enabled = cbxAudit.Checked;
		}
		/// <summary>
		/// bSuccess is reset here so a new run does not inherit the result of an earlier one.
		/// </summary>
		private void OnArchive(object sender, System.EventArgs e)
		{
			bSuccess = true;
			string filename = this.txtFile.Text;
			if(filename=="")
			{
				AlfaGui.ShowError(Tr.Translate("The file has not been defined."));
				return;
			}

			this.btnOk.Visible=false;
			this.btnCancel.Visible=false;
			this.btnAbort.Visible=true;
			this.chooseFileBtn.Enabled=false;

			mngr.FileName=filename;
			mngr.UserSettings = cbxUserSettings.Checked;
			mngr.Audit = cbxAudit.Checked;
			mngr.SqueezeAudit = cbxSqueezeAudit.Checked;
			// Internal documents are always included, whatever the checkboxes say.
			mngr.InternalDocuments = true;

			startTime = System.DateTime.Now;
			timer = new System.Windows.Forms.Timer();
			timer.Interval = 1000; // 1000 ms = un secondo
			timer.Tick += new EventHandler(OnTimerTick);
			timer.Start();

			InitializeBackgoundWorker();
		}
		/// <summary>
		/// CancelAsync only raises the worker's cancellation flag, and ExecuteArchive never reads
		/// that flag. The run stops once ShowProgress returns the cleared bSuccess to the manager.
		/// </summary>
		private void OnAbort(object sender, System.EventArgs e)
		{
			bSuccess = false;
			worker.CancelAsync();
			
		}
		private void InitializeBackgoundWorker()
		{
			worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += new DoWorkEventHandler(ExecuteArchive);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( RunWorkerCompleted );
			worker.ProgressChanged +=new ProgressChangedEventHandler(ProgressChanged);
			worker.RunWorkerAsync();
		}
		/// <summary>
		/// The display uses only the hours, minutes and seconds of the span. For example, 3725
		/// seconds shows as 01:02:05.
		/// </summary>
		private void OnTimerTick(object sender, System.EventArgs args)
		{
			TimeSpan dateDiff = System.DateTime.Now.Subtract(startTime);
			string sWork = string.Format("{0}:{1}:{2}", dateDiff.Hours.ToString("D2"), dateDiff.Minutes.ToString("D2"), dateDiff.Seconds.ToString("D2"));

			labTime.Text = sWork;
			labTime.Invalidate(true);
		}
		/// <summary>
		/// Runs on the worker thread, so the model's culture is set here explicitly. Exceptions are
		/// kept for RunWorkerCompleted instead of being rethrown.
		/// </summary>
		protected void ExecuteArchive(object sender, DoWorkEventArgs e)
		{
			try
			{
				// per non perdere le impostazioni di cultura quando si passa da un componente all'altro
				if(this.mngr.Database.ModelSource != null)
					Thread.CurrentThread.CurrentCulture = new CultureInfo(this.mngr.Database.ModelSource.MMCulture);

				mngr.ProgressHook+=new ProgressHook(ShowProgress);
				if (!bAnonymize)
					mngr.Run(this.txtFile.Text); 
				else 
					mngr.Run(this.txtFile.Text, bAnonymize);

				this.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				bSuccess = false;
				errorException = ex;
			}
		}
		private void ProgressChanged( object sender, ProgressChangedEventArgs e )
		{
			ProgressStatus status = e.UserState as ProgressStatus;
			if (status == null)
				return;

			messageLb.Text = status.Message;

			// A Value2 of -1 means there is no secondary value, so the label is blanked.
			if (status.Value2 != -1)
				labValue2.Text = status.Value2.ToString();
			else
				labValue2.Text = "";


			if(e.ProgressPercentage == 0)
			{
				progressBar.Value=0;
				return;
			}
			// Out-of-range values reset the bar instead of throwing. For example, 150 against a
			// 0–100 bar shows 0.
			if(e.ProgressPercentage < progressBar.Minimum || e.ProgressPercentage > progressBar.Maximum)
			{
				progressBar.Value=0;
				return;
			}
			
			progressBar.Value=e.ProgressPercentage;
		}
		private void RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
		{
			this.timer.Stop();
			this.timer.Dispose();
			this.timer = null;

			this.worker.Dispose();
			this.worker = null;

			this.btnOk.Visible=true;
			this.btnCancel.Visible=true;
			this.btnAbort.Visible=false;

			TimeSpan dateDiff = System.DateTime.Now.Subtract(startTime);
			string sWork = string.Format("{0}:{1}:{2}", dateDiff.Hours.ToString("D2"), dateDiff.Minutes.ToString("D2"), dateDiff.Seconds.ToString("D2"));

			// After an abort with no exception, the user sees only the warning.
			if(bSuccess==false)
			{
				if(errorException!=null)
				{
					Exception ex = new Exception( Tr.Translate("Exception has been thrown by Backup/Restore manager:")+"\r\n" + errorException.Message, errorException);
					AlfaGui.ShowError(this.Parent, ex);
				}
				AlfaGui.ShowWarning(Tr.Translate("The archiving process was stopped.")+"\r\n"+Tr.Translate("The content of the file may be corrupted or inconsistent.") );
				this.Close();
			}
			else
			{
				AlfaGui.ShowInfo(string.Format(Tr.Translate("The archive process is complete. Elapsed time {0}."),sWork ));
				this.Close();
			}

		}

		/// <summary>
		/// Runs on the worker thread through ProgressHook. The status goes with the report for
		/// ProgressChanged to read on the UI thread. The return value tells the manager whether to
		/// go on, so it turns false once OnAbort or a failure clears bSuccess.
		/// </summary>
		protected bool ShowProgress( ProgressStatus aStatus )
		{
			worker.ReportProgress( aStatus.Value1, aStatus );

			return bSuccess;
		}
	}
}
