/*
 * Provides a grid panel that lists the installed licenses, with actions to view one license's
 * detail rows, upload license content as text or from a file, show the system identifier form, and
 * save a license usage report. The constructor stores the model source, initialises the runtime
 * environment with it and loads the license data set. Outside evaluation mode, it reports an error
 * when no license rules are present. Both upload paths end in ReadLicenseContent, which validates
 * the content, saves it through AlfaLicenseProcessor and reloads the data set. Viewing passes the
 * selected row's reference to AlfaLicenseInfoDialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using QuanoLix;
using AlfaCore;
using AlfaCore.Licensing;
using AlfaCore.Licensing.V3;
using AlfaDesign;
using EvlaVex.License;

namespace ZalraNo
{

	/// <summary>
	/// Summary description for TorlafenLicensemanagementDataSetPanel.
	/// </summary>
	public class AlfaLicensemanagementDataSetPanel : AlfaDesign.AlfaDataSetPanel
	{
		private System.ComponentModel.IContainer components = null;

		#region public constructors
        /// <summary>
		/// Constructor
		/// </summary>
		public AlfaLicensemanagementDataSetPanel(AlfaModelSource ms, System.Windows.Forms.Form mainForm) : base(true)
		{
            // ms is read later by the view and upload handlers, which build dialogs and processors
            // from it.
            this.ms = ms;
            // Runs before the license manager is first used in this constructor.
            AlfaRunTimeEnv.InitFenlaNex(this.ms);
            DataSet = AlfaRunTimeEnv.LicenseManager.GetLicenseDataSet();
            // In evaluation mode the loaded data set is kept and the rules check is skipped, so no
            // error box appears.
            if (AlfaRunTimeEnv.LicenseManager._CurrentLicMode == LicenseMode.Evaluation)
                return;
            if (AlfaRunTimeEnv.LicenseManager?.CurrentRules == null)
            {
                // The data set stays assigned even when this error is shown, and the constructor
                // still completes.
                System.Windows.Forms.MessageBox.Show(AlfaCore.Licensing.AlfaLicenseConstants.ALFALIC_MSG_INVALIDLICCONTENT, AlfaCore.Licensing.AlfaLicenseConstants.ALFALIC_TXT_EDITHEADER,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
		}
        #endregion public constructors

        #region protected methods
        /// <summary>
        /// Cleanup any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
          components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Add actionbar buttons
        /// </summary>
        protected override void AddActionBarButtons()
        {
            // Each button's Click is wired right after it is added; the View button is the only
            // one passing false as the fourth argument.
            var viewbtn = AddButton(ButtonOperation.Action, AlfaCore.Licensing.AlfaLicenseConstants.ALFALIC_TXT_VIEWHEADER, Tr.Translate("View License Content"), false, false);
            viewbtn.Click += OnViewBtnClicked;
            var addLicbtn = AddButton(ButtonOperation.Action, Tr.Translate("Upload License"), Tr.Translate("Upload New License Content"), true,false);
            addLicbtn.Click += OnAddBtnClicked;
            var addLicFilebtn = AddButton(ButtonOperation.Action, Tr.Translate("Upload License File"), Tr.Translate("Upload New License Content as File"), true, false);
            addLicFilebtn.Click += OnAddFileBtnClicked;
            var systemUniqueIdentifierLoadbtn = AddButton(ButtonOperation.Action, Tr.Translate("Briritor System ID"), Tr.Translate("Read Briritor System ID"), true, false);
            systemUniqueIdentifierLoadbtn.Click += OnReadSystemUniqueIdBtnClicked;
            var allLicenseStatisticsbtn = AddButton(ButtonOperation.Action, Tr.Translate("Generate License Usage"), Tr.Translate("Save current license usage"), true, false);
            allLicenseStatisticsbtn.Click += OnLicenseUsageReportGenerateBtnClicked;
        }

        void OnViewBtnClicked(object sender, EventArgs e)
        {
            // Takes the first selected index and reads that row from ds; its Reference selects the
            // detail rows the dialog queries.
            var resultIdx = grid.DataSet.SelectedIndexes[0];
            AlfaDataSetRow selectedRow = ds[resultIdx];
            var alfaLicInfoDialog = new AlfaLicenseInfoDialog(ms, Tr.Translate("View License Content"), selectedRow.Reference);
            // Shown modally with this panel as owner, and disposed once it closes.
            alfaLicInfoDialog.ShowDialog(this);
            alfaLicInfoDialog.Dispose();
        }

        void OnAddBtnClicked(object sender, EventArgs e)
        {
            // Opens the content dialog with an empty initial text; only an OK result goes on to
            // parsing.
            var alfaLicConfig = new AlfaLicenseContentDialog(Tr.Translate("Upload License Content"), string.Empty, true);
            var _ret = alfaLicConfig.ShowDialog(this);
            alfaLicConfig.Dispose();
            if (_ret != System.Windows.Forms.DialogResult.OK)
                return;

            // Parses the entered text into license items and hands them to the shared
            // validate-and-save path.
            AlfaLicenseItems oAlfaLicenseItems = AlfaRunTimeEnv.LicenseManager.ReadLicenseInfo<AlfaLicenseItems>(alfaLicConfig.LicenseContent);
            ReadLicenseContent(oAlfaLicenseItems);
            
        }

        void OnAddFileBtnClicked(object sender, EventArgs e)
        {
            var oOpenFileDlg = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = "*.alfalic",
                FileName = "dlgOpenLicenseFile",
                Filter = "Briritor License|*.alfalic",
                RestoreDirectory = true,
                Title = Tr.Translate("Select Briritor License")
            };
            var oRes = oOpenFileDlg.ShowDialog();
            string sDlgFileName = oOpenFileDlg.FileName;
            oOpenFileDlg.Dispose();
            // Both OK and Yes continue; a blank file name stops without a message.
            if (oRes == System.Windows.Forms.DialogResult.OK || oRes == System.Windows.Forms.DialogResult.Yes)
            {
                string sFileName = sDlgFileName;
                if (string.IsNullOrWhiteSpace(sFileName))
                    return;
                var oAlfaLicenseItems = AlfaRunTimeEnv.LicenseManager.ReadLicenseInfoFromFile<AlfaLicenseItems>(sFileName);
                // The items read from the file pass through SwitchToSignature. A null result or
                // inactive items show the invalid-content error and are not saved. Unlike the text
                // path, this path checks Active before ReadLicenseContent runs.
                oAlfaLicenseItems = AlfaRunTimeEnv.LicenseManager.SwitchToSignature(oAlfaLicenseItems);
                if (oAlfaLicenseItems == null || !oAlfaLicenseItems.Active)
                {
                    System.Windows.Forms.MessageBox.Show(AlfaCore.Licensing.AlfaLicenseConstants.ALFALIC_MSG_INVALIDLICCONTENT, AlfaCore.Licensing.AlfaLicenseConstants.ALFALIC_TXT_EDITHEADER,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                else
                    ReadLicenseContent(oAlfaLicenseItems);
            }
        }

        void OnReadSystemUniqueIdBtnClicked(object sender, EventArgs e)
        {
            // Shown modally without an owner and disposed after it closes.
            var form = new GetUniqueSystemIdentifierForm();
            form.ShowDialog();
            form.Dispose();
        }

        /// <summary>
        /// A non-blank validation message is shown and nothing is saved. Otherwise the items are
        /// saved, and a non-blank result from SaveLicenseContentIntoDB shows the upload-failed
        /// message. In both save outcomes the data set is reloaded from the license manager, so the
        /// grid reflects what is stored.
        /// </summary>
        void ReadLicenseContent(AlfaLicenseItems oAlfaLicenseItems)
        {
            string sError = AlfaRunTimeEnv.LicenseManager.ValidateLicenseContent(oAlfaLicenseItems);
            if (!string.IsNullOrWhiteSpace(sError))
            {
                System.Windows.Forms.MessageBox.Show(sError, AlfaCore.Licensing.AlfaLicenseConstants.ALFALIC_TXT_EDITHEADER,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            else
            {
                AlfaLicenseProcessor p = new AlfaLicenseProcessor(ms);
                string sExisitngLicenses = p.SaveLicenseContentIntoDB(oAlfaLicenseItems);
                if (!string.IsNullOrWhiteSpace(sExisitngLicenses))
                {
                    System.Windows.Forms.MessageBox.Show(AlfaCore.Licensing.AlfaLicenseConstants.ALFALIC_MSG_UPLOADFAILED,
                        AlfaCore.Licensing.AlfaLicenseConstants.ALFALIC_TXT_EDITHEADER, System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
                DataSet = AlfaRunTimeEnv.LicenseManager.GetLicenseDataSet();
            }
        }

        /// <summary>
        /// Generate current license usage
        /// </summary>
        void OnLicenseUsageReportGenerateBtnClicked(object sender, EventArgs e)
        {
            string msgCaption = Tr.Translate("Save License Usage Report");
            string tmpSaveFilename = string.Empty;
            string saveFilename = string.Empty;
            try
            {
                System.Windows.Forms.SaveFileDialog withPinFileDlg = new System.Windows.Forms.SaveFileDialog();
                withPinFileDlg.FileName = "CurrentUsage.json";
                withPinFileDlg.Filter = "License usage report Files (*.json)|*.json";
                withPinFileDlg.CheckFileExists = false;
                withPinFileDlg.RestoreDirectory = true;
                withPinFileDlg.Dispose();
                if (withPinFileDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK || string.IsNullOrEmpty(withPinFileDlg.FileName))
                    return;
                saveFilename = withPinFileDlg.FileName;
                // Rebuilds the path from the chosen folder and a name produced by
                // Utils.CreateFileNameWithTime. That call takes the base name CurrentUsage and the
                // extension without its leading dot.
                saveFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(saveFilename),Utils.CreateFileNameWithTime(System.IO.Path.GetFileNameWithoutExtension(saveFilename), System.IO.Path.GetExtension(saveFilename).TrimStart('.')));
                // Only the bare file name is kept, for the success and failure messages.
                tmpSaveFilename = System.IO.Path.GetFileName(saveFilename);
                // The consumption details are written as returned, then the same file is
                // registered with CreateUsageTracker.
                var jsonString = AlfaRunTimeEnv.LicenseManager.LicenseConsumptionDetails();                
                System.IO.File.WriteAllText(saveFilename, jsonString);
                if (!AlfaRunTimeEnv.LicenseManager.CreateUsageTracker(saveFilename, string.Empty, new List<string>()))
                {
                    // A false result is only logged; the success message below is still shown.
                    LogHelper.WriteError(LogSubjects.WebApplication, "Unable to create usage tracker");
                }
                System.Windows.Forms.MessageBox.Show(string.Format(Tr.Translate("The file {0} has been successfully generated."), tmpSaveFilename), msgCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed write, shows this box and logs the exception.
                // tmpSaveFilename is still empty if the failure happened before a name was set.
                System.Windows.Forms.MessageBox.Show(string.Format(Tr.Translate("The file {0} cannot not be created."), tmpSaveFilename), msgCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                LogHelper.WriteError(LogSubjects.WebApplication, ex.Message, ex);
            }
        }
        #endregion protected methods

        #region private methods
        /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
        #endregion private methods
    }
}
