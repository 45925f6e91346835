/*
 * Shows the job schedule admin data set in a panel, loaded through a job schedule manager created
 * from the model source, and adds one action button that saves the selected row's log to a file
 * the user picks.
 */
using System;
using System.Data;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
    public class JobScheduleDataSetPanel : AlfaDataSetPanel
    {
        Form mainForm;

        /// <summary>
        /// Set in GetDataSet; if creation throws, the error is shown and this stays null.
        /// </summary>
        IJobScheduleManager manager;
        public JobScheduleDataSetPanel(AlfaModelSource ms, Form mainForm)
          : base(true, true)
        {
            this.ms = ms;
            this.mainForm = mainForm;
            // Data is loaded before the panel's controls are translated.
            GetDataSet();

            FormsTr.TranslateControl(this);
        }


        private void GetDataSet()
        {
            try
            {
                manager = JobScheduleManager.CreateJobScheduleManager(ms);
                this.DataSet = manager.GetAdimDataSet();
            }
            catch (System.Exception e)
            {
                AlfaGui.ShowError(this, e);
            }
        }

        /// <summary>
        /// Adds the single Export button and wires it to OnExportLog.
        /// </summary>
        protected override void AddActionBarButtons()
        {
            ToolStripButton btn = AddButton(ButtonOperation.Export, Tr.Translate("Export Log"), false, false);
            btn.Click += OnExportLog;
        }

        /// <summary>
        /// Fetches the log for the first selected row; a blank or whitespace-only log raises an
        /// error before any dialog opens, and the catch block shows it.
        /// </summary>
        void OnExportLog(object sender, EventArgs e)
        {
            try
            {
                string log = manager.GetAdminJobScheduleLog(DataSet.GetFirstSelectedRow());
                if (string.IsNullOrWhiteSpace(log))
                {
                    throw new AlfaSystemException(Tr.Translate("Log is empty."));
                }

                SaveFileDialog sf = new SaveFileDialog();
                // Limits the dialog to .log files; OverwritePrompt asks before an existing file is
                // replaced.
                sf.Filter = "Log files (*.log)|*.log";
                sf.OverwritePrompt = true;
                sf.RestoreDirectory = true;
                if (sf.ShowDialog() != DialogResult.OK)
                {
                    sf.Dispose();
                    return;
                }

                // FileName is read after Dispose. The early return on cancel also disposes
                // that dialog.
                sf.Dispose();
                System.IO.File.WriteAllText(sf.FileName, log);

                AlfaGui.ShowInfo(Tr.Translate("Log has been saved."));
            }
            catch (System.Exception exc)
            {
                AlfaGui.ShowError(this, exc);
            }
        }
    }
}
