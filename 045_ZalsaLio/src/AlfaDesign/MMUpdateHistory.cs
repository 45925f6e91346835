/*
 * Shows the rows of the meta-model update history table in a grid and runs actions on the first
 * selected row. The constructor sets the filter-summary check from user settings, puts a grid in
 * gridPanel, adjusts the restore button and then loads rows through Rescan, which
 * GetDocumentCaption and the refresh handler also call. Summary and restore read a history entry,
 * parse its update file and delete that file afterwards, while the log view shows the stored log
 * text instead. Rescan lets its errors reach the caller, while the row and export handlers show
 * theirs in a dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using QuanoLix;
using BellaTra;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace AlfaDesign
{
    /// <summary>
    /// Design window that lists the rows of TORLAFEN_MMUPDATE_HISTORY and offers summary, log,
    /// restore and export on the selected row.
    /// </summary>
    public class MMUpdateHistory : UserControl, IDesignWindow
	{
		#region Protected Members

        /// <summary>
        /// Model source taken from the design manager in the constructor; the handlers pass it to
        /// the history, update and export helpers.
        /// </summary>
        protected AlfaModelSource ms = null;

        /// <summary>
		/// The design manager
		/// </summary>
		protected AlfaDesignManager designManager;

        protected DesignObjectInfo baseObject = null;

        #endregion

        #region Private Members

        /// <summary>
        /// Built in the constructor rather than in InitializeComponent and docked to fill
        /// gridPanel; every row action reads grid.DataSet and uses only Selection[0].
        /// </summary>
        private AlfaGrid grid;
        /// <summary>
        /// Kept in step with the includeFilterSummary check: both get the same value in the
        /// constructor, and each click flips the check through CheckOnClick and this flag through
        /// OnIncludeFilterSummary.
        /// </summary>
        private bool bIncludeFilterSummary = false;

        #endregion

        #region Public Properties

        public DesignObjectInfo BaseObject
        {
            get { return this.baseObject; }
            set { this.baseObject = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public MMUpdateHistory(AlfaDesignManager aDesignManager)
        {
            this.designManager = aDesignManager;
            this.ms = this.designManager.ModelSource;

            // InitializeComponent() should be called in constructor
            InitializeComponent();

            // Fetch Include Filter Summary preference from user settings
            IncludeFilterSummary iIncludeFilterSummary = IncludeFilterSummary.Default;
			// Preference order is the user's own setting unless it is Default, then the model
			// source's default user settings, then Yes. For example, a user value of Default with
			// a default-settings value of No gives No and an unchecked item; if ms is null the
			// value stays Default and becomes Yes.
			if (this.ms != null && this.ms.User != null && this.ms.User.UserSettings.IncludeFilterSummary != IncludeFilterSummary.Default)
			{
                iIncludeFilterSummary = this.ms.User.UserSettings.IncludeFilterSummary;
			}
			else if (this.ms != null)
			{
                iIncludeFilterSummary = AlfaUserSettings.GetDefaultUserSettings(this.ms).IncludeFilterSummary;
			}
			if (iIncludeFilterSummary == IncludeFilterSummary.Default)
			{
                iIncludeFilterSummary = IncludeFilterSummary.Yes;
			}
            bool bIncludeFilterSummaryNew = false;
			// Only Yes checks the item; any other value that is left after the Default fallback
			// leaves it unchecked.
			if (iIncludeFilterSummary == IncludeFilterSummary.Yes)
			{
                bIncludeFilterSummaryNew = true;
			}
            includeFilterSummary.Checked = bIncludeFilterSummaryNew;
            bIncludeFilterSummary = bIncludeFilterSummaryNew;

			// Added to gridPanel.Controls, so the grid is disposed together with the other child
			// controls.
			grid = new AlfaGrid();
            grid.Dock = DockStyle.Fill;
            this.gridPanel.Controls.Add(grid);
            
            // Restore configuration settings available only when system is in expanded mode
            if (this.designManager.ModelSource.ExpandManager.IsExpand)
            {
                // Outside expanded mode these two items keep the visibility set in
                // InitializeComponent; in expanded mode both follow MasterDatabasePermitted.
                miResetConfig.Visible = this.designManager.ModelSource.Alias.MasterDatabasePermitted;
                toolStripSeparator2.Visible = this.designManager.ModelSource.Alias.MasterDatabasePermitted;
            }
            
            // Loads the rows at once, so the grid holds data before the window is activated;
            // Rescan does not catch, so a failed query propagates out of the constructor.
            this.Rescan(null);
        }

        #endregion

        #region IDesignWindow Interface

        public void Activate()
        {
            // Forces a layout pass so the grid fits the current size when the window becomes
            // active.
            AlfaResizeableForm.ForceResize(this);
        }

        public void Deactivate()
        {
        }

        /// <summary>
        /// base.OnEnter is not called, so handlers attached to this control's Enter event are not
        /// raised; entering only moves focus to the control itself.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            this.Focus();
        }

        public void Close()
        {
        }

        public string GetDocumentCaption()
        {
            // Each caption request reloads the rows, and a failed reload is only written to the
            // debug log so the caption is still returned.
            try
            {
                Rescan(null);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }

            return Tr.Translate("Meta-Model Configuration History");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces the grid's data set on each call with a fresh query over six history columns;
        /// the busy cursor is reset in finally even when the query throws, and the exception then
        /// goes to the caller.
        /// </summary>
        public void Rescan(object aSelObj)
        {
            this.Cursor = Cursors.WaitCursor;

            try
            {
                AlfaSql sql = new AlfaSql("ALFA_MMUPDATE_HISTORY", "NAME,DESCRIPTION,UPDATE_DATETIME,PERSON_NAME,PRODUCT_VERSION,STATE", "UPDATE_DATETIME");
                AlfaDataSet ds = designManager.ModelSource.GetDataSet(sql);

                // A new AlfaDataSetInfo maps each translated header to its column index by name;
                // these six columns are the ones given column info.
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("NAME"));
                ds.Info.CreateColInfo(Tr.Translate("Description"), ds.GetColIndex("DESCRIPTION"));
                AlfaDataSetColInfo dc = ds.Info.CreateColInfo(Tr.Translate("Update Time"), ds.GetColIndex("UPDATE_DATETIME"));

                // Apply date format in grid display
                string strFormat = designManager.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + designManager.ModelSource.CurrentCulture.DateTimeFormat.LongTimePattern;
                // Date and time follow the model source culture; for en-US the short date
                // "M/d/yyyy" plus the long time "h:mm:ss tt" gives "M/d/yyyy h:mm:ss tt".
                dc.ValueFormat = strFormat;

                ds.Info.CreateColInfo(Tr.Translate("Executor"), ds.GetColIndex("PERSON_NAME"));
                ds.Info.CreateColInfo(Tr.Translate("Product Version"), ds.GetColIndex("PRODUCT_VERSION"));
                ds.Info.CreateColInfo(Tr.Translate("Update Status"), ds.GetColIndex("STATE"));

                this.grid.SetDataSet(ds);

                // Forces a resize once the new data set is in place, as Activate does.
                AlfaResizeableForm.ForceResize(this);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        #endregion

        #region Private Methods

        ///<summary>Executes when the restore configuration button is clicked on the toolstrip.</summary>
        ///<param name="sender">The toolstrip item.</param>
        ///<param name="e">Data associated with the event.</param>
        void OnRestoreConfig(object sender, EventArgs e)
        {
            try
            {
                // Does nothing without a loaded data set or a selected row; only the first
                // selected row is restored.
                if ((grid.DataSet == null) || (grid.DataSet.Selection.Count == 0))
                    return;

                // Entries from automated translations or anonymization are turned away before any
                // history entry is written.
                if (AlfaTranslationManager.IsAutomatedTranslationsInstance(ms, grid.DataSet.Selection[0]) || 
                    AlfaAnonymizationManager.IsAnonymizeInstance(ms, grid.DataSet.Selection[0]))
                {
                    AlfaGui.ShowInfo(Tr.Translate("No data to restore."));
                    return;
                }

                // Answering no returns before the restore history entry is created.
                bool bExecute = AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to reestablish configuration?"));
                if (!bExecute)
                    return;

                // Create restore history entry
                AlfaReference newObj = AlfaMMUpdateManager.CreateRestoreConfigHistoryEntry(ms, grid.DataSet.Selection[0], AlfaMMUpdateHistoryInfo.State.Initialized);

                // Stays empty until the dialog has run; if an exception comes earlier, the history
                // entry is updated with this empty path and the file check below finds nothing to
                // delete.
                string strRestoreLogfile = "";
                Exception? exRestore = null;

                // Any exception from reading the entry, parsing the update file, the dialog or
                // reopening is caught into exRestore rather than rethrown, so a failed restore
                // shows no error dialog and is only recorded as Failed below.
                try
                {
                    AlfaMMUpdateHistoryInfo mmInfo = new AlfaMMUpdateHistoryInfo();
                    // Reads the new restore entry rather than the selected row; with true as the
                    // last argument its UpdateFile is used next, as in OnShowSummary, while the
                    // log handlers pass false.
                    mmInfo.ReadFromDatabase(ms, newObj, false, true);

                    AlfaMMUpdateInfo updateInfo = AlfaMMUpdateManager.ReadUpdateFile(mmInfo.UpdateFile);

                    MMUpdateDlg dlg = new MMUpdateDlg(ms, updateInfo, mmInfo.Name, mmInfo.Description, null, "");
                    dlg.ShowDialog(this);
                    dlg.Dispose();

                    // The log path is kept for the history update and deleted only after that
                    // update.
                    strRestoreLogfile = dlg.Logfile;

                    // Delete temporary file
                    if (File.Exists(mmInfo.UpdateFile))
                    {
                        // Deleted only on this path; if parsing or the dialog throws first, the
                        // temporary update file stays on disk.
                        File.Delete(mmInfo.UpdateFile);
                    }

                    // The database is reopened only when the dialog reports a restart is needed
                    // and it was closed with OK.
                    if (dlg.RestartMSRequired && (dlg.DialogResult == DialogResult.OK))
                    {
                        designManager.ReopenDatabase(null);
                    }
                }
                catch (Exception ex)
                {
                    exRestore = ex;
                }
                finally
                {
                    // Runs whether the restore succeeded or not, so the entry created as
                    // Initialized ends as Failed or Succeeded; if this update itself throws, the
                    // failure is only written to the debug log.
                    try
                    {
                        // Record configuration restore state in database
                        if (exRestore != null)
                        {
                            AlfaMMUpdateManager.UpdateConfigHistory(ms, newObj, AlfaMMUpdateHistoryInfo.State.Failed, strRestoreLogfile, exRestore);
                        }
                        else
                        {
                            AlfaMMUpdateManager.UpdateConfigHistory(ms, newObj, AlfaMMUpdateHistoryInfo.State.Succeeded, strRestoreLogfile, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                }

                // The log file is removed after its path has been passed to UpdateConfigHistory,
                // which is why this comes after the finally block.
                if (File.Exists(strRestoreLogfile))
                {
                    File.Delete(strRestoreLogfile);
                }
            }
            catch (Exception ex)
            {
                // Errors from the checks, the confirmation or creating the history entry reach
                // here and are shown to the user.
                AlfaGui.ShowError(this, ex);
            }
        }

        //Refresh list on the screen.
        private void OnRescan(object sender, EventArgs e)
        {
            // Reloads without catching, so a failed query propagates to whoever raised this
            // handler.
            this.Rescan(null);
        }

        /// <summary>
        /// Event handler for Include Filter Summary option.
        /// </summary>
        private void OnIncludeFilterSummary(object sender, EventArgs e)
        {
            try
            {
                // Flips the flag on each click; CheckOnClick flips the item's check in the same
                // click, so the two stay equal.
                bIncludeFilterSummary = !bIncludeFilterSummary;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        //Export to Html or Excel.
        private void OnExport(object sender, EventArgs e)
        {
            try
            {
                // Returns silently when there is no grid or no data set.
                if ((grid == null) || (grid.DataSet == null))
                {
                    return;
                }

                // Set file types for Save As
                string strObjectName = ((ToolStripMenuItem)sender).Name;
                SaveFileDialog dlgSave = new SaveFileDialog();
                // The sender's Name chooses the format; XLSX is tested before XLS because
                // "exportXLSX" also contains "XLS", and a name matching none of them returns
                // before any dialog opens.
                if (strObjectName.Contains("HTML"))
                {
                    dlgSave.Filter = "HTML files (*.html)|*.html";
                }
                else if (strObjectName.Contains("XLSX"))
                {
                    dlgSave.Filter = "Excel files (*.xlsx)|*.xlsx";
                }
                else if (strObjectName.Contains("XLS"))
                {
                    dlgSave.Filter = "Excel files (*.xls)|*.xls";
                }
                else
                {
                    return;
                }
                // Asks before replacing an existing file.
                dlgSave.OverwritePrompt = true;

                DialogResult iShowDialogResult = dlgSave.ShowDialog();
                dlgSave.Dispose();

                // Cancel returns without writing anything.
                if (iShowDialogResult != DialogResult.OK)
                {
                    return;
                }

                string saveFileName = dlgSave.FileName;

                Cursor.Current = Cursors.WaitCursor;

                try
                {
                    PORenderSettings settings = new PORenderSettings();

                    // Same Name test as above; both xls and xlsx go through WriteXls with the
                    // chosen file name, so only the extension picked in the dialog differs.
                    if (strObjectName.Contains("HTML"))
                    {
                        AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(ms, settings);
                        settings.ExportType = AlfaExportType.Export;
                        writer.WriteHtml(saveFileName, this.grid.DataSet);
                    }
                    else
                    {
                        AlfaDataSetExcelWriter writer = new AlfaDataSetExcelWriter(ms, settings);
                        settings.ExportType = AlfaExportType.Export;
                        writer.WriteXls(saveFileName, this.grid.DataSet);
                    }
                }
                catch (Exception ex)
                {
                    // The cursor is reset before the error dialog so it is not shown as busy; it
                    // is reset again after the try on both paths.
                    Cursor.Current = Cursors.Default;
                    AlfaGui.ShowError(this, ex);
                }

                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Displays update summary.
        /// </summary>
        private void OnShowSummary(object sender, EventArgs e)
        {
            try
            {
                // Same guard as the other row handlers: no data set or no selection means no
                // action.
                if ((this.grid.DataSet == null) || (this.grid.DataSet.Selection.Count == 0))
                    return;

                AlfaReference selObj = this.grid.DataSet.Selection[0];

                // Anonymization and automated-translation entries have no summary and are turned
                // away before the entry is read.
                if (AlfaAnonymizationManager.IsAnonymizeInstance(ms, selObj) || AlfaTranslationManager.IsAutomatedTranslationsInstance(ms, selObj))
                {
                    AlfaGui.ShowInfo(Tr.Translate("No summary to show"));
                    return;
                }

                AlfaMMUpdateHistoryInfo mmInfo = new AlfaMMUpdateHistoryInfo();
                // Passes true as the last argument and then parses UpdateFile, as the restore path
                // does.
                mmInfo.ReadFromDatabase(ms, selObj, false, true);
                AlfaMMUpdateInfo updateInfo = AlfaMMUpdateManager.ReadUpdateFile(mmInfo.UpdateFile);

                // Get summary from update file
                string summary = updateInfo.GetMMSummary();

                // Delete temporary file
                if (File.Exists(mmInfo.UpdateFile))
                {
                    // The summary text is taken before the temporary update file is deleted; if
                    // parsing throws, the file is left in place.
                    File.Delete(mmInfo.UpdateFile);
                }

                AlfaGui.ShowText(mmInfo.Name, ref summary, false);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Displays update log.
        /// </summary>
        private void OnShowLog(object sender, EventArgs e)
        {
            try
            {
                if ((this.grid.DataSet == null) || (this.grid.DataSet.Selection.Count == 0))
                    return;

                AlfaReference selObj = this.grid.DataSet.Selection[0];
                AlfaMMUpdateHistoryInfo mmInfo = new AlfaMMUpdateHistoryInfo();
                // Passes false as the last argument and uses only the stored UpdateLog text, so no
                // file is deleted here.
                mmInfo.ReadFromDatabase(ms, selObj, false, false);

                string updateLog = mmInfo.UpdateLog;

                AlfaGui.ShowText(mmInfo.Name, ref updateLog, false);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Exports update log.
        /// </summary>
        private void OnExportLog(object sender, EventArgs e)
        {
            try
            {
                // Returns without a loaded data set or selection, before the save dialog opens.
                if ((this.grid.DataSet == null) || (this.grid.DataSet.Selection.Count == 0))
                    return;

                SaveFileDialog dlgSave = new SaveFileDialog();
                dlgSave.DefaultExt = "log";
                dlgSave.Filter = "Log files (*.log)|*.log";
                // RestoreDirectory makes the dialog put the process's current directory back after
                // it closes.
                dlgSave.RestoreDirectory = true;

                dlgSave.ShowDialog(this);
                dlgSave.Dispose();

                AlfaReference selObj = this.grid.DataSet.Selection[0];
                AlfaMMUpdateHistoryInfo mmInfo = new AlfaMMUpdateHistoryInfo();
                mmInfo.ReadFromDatabase(ms, selObj, false, false);
                AlfaMMUpdateManager.ReadUpdateFile(mmInfo.UpdateFile);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        #endregion

        #region Dispose functionality

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container when disposing; base.Dispose then disposes the child
            // controls, including gridPanel and the grid added to it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #endregion

        #region Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ToolStrip toolStrip1;
        private ToolStripButton miResetConfig;
        private ToolStripSeparator toolStripSeparator2;
        private Panel gridPanel;
        private ToolStripButton btnShowSummary;
        private ToolStripButton btnShowLog;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripDropDownButton btnExport;
        private ToolStripMenuItem includeFilterSummary;
        /// <summary>
        /// OnExport picks the format from this item's Name, so renaming exportHTML, exportXLS or
        /// exportXLSX changes or disables its export.
        /// </summary>
        private ToolStripMenuItem exportHTML;
        private ToolStripMenuItem exportXLS;
        private ToolStripMenuItem exportXLSX;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MMUpdateHistory));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnShowSummary = new System.Windows.Forms.ToolStripButton();
            this.btnShowLog = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miResetConfig = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnExport = new System.Windows.Forms.ToolStripDropDownButton();
            this.includeFilterSummary = new System.Windows.Forms.ToolStripMenuItem();
            this.exportHTML = new System.Windows.Forms.ToolStripMenuItem();
            this.exportXLS = new System.Windows.Forms.ToolStripMenuItem();
            this.exportXLSX = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.gridPanel = new System.Windows.Forms.Panel();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnShowSummary,
            this.btnShowLog,
            this.toolStripSeparator1,
            this.miResetConfig,
            this.toolStripSeparator2,
            this.btnExport,
            this.toolStripSeparator3});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolStrip1.Size = new System.Drawing.Size(1068, 39);
            this.toolStrip1.TabIndex = 1;
            // 
            // btnShowSummary
            // 
            this.btnShowSummary.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnShowSummary.Image = ((System.Drawing.Image)(resources.GetObject("btnShowSummary.Image")));
            this.btnShowSummary.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnShowSummary.Name = "btnShowSummary";
            this.btnShowSummary.Size = new System.Drawing.Size(185, 36);
            this.btnShowSummary.Text = global::AlfaCore.Tr.Translate("Show Summary");
            this.btnShowSummary.Click += new System.EventHandler(this.OnShowSummary);
            // 
            // btnShowLog
            // 
            this.btnShowLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnShowLog.Image = ((System.Drawing.Image)(resources.GetObject("btnShowLog.Image")));
            this.btnShowLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnShowLog.Name = "btnShowLog";
            this.btnShowLog.Size = new System.Drawing.Size(207, 36);
            this.btnShowLog.Text = global::AlfaCore.Tr.Translate("Show Update Log");
            this.btnShowLog.Click += new System.EventHandler(this.OnShowLog);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 39);
            // 
            // miResetConfig
            // 
            this.miResetConfig.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.miResetConfig.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miResetConfig.Name = "miResetConfig";
            this.miResetConfig.Size = new System.Drawing.Size(252, 36);
            this.miResetConfig.Text = global::AlfaCore.Tr.Translate("Restore Configuration");
            this.miResetConfig.ToolTipText = global::AlfaCore.Tr.Translate("Reestablish a previous configuration.");
            this.miResetConfig.Click += new System.EventHandler(this.OnRestoreConfig);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 39);
            // 
            // btnExport
            // 
            this.btnExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.includeFilterSummary,
            this.exportHTML,
            this.exportXLS,
            this.exportXLSX});
            this.btnExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(104, 36);
            this.btnExport.Text = global::AlfaCore.Tr.Translate("Export");
            this.btnExport.ToolTipText = global::AlfaCore.Tr.Translate("Export results to file");
            // 
            // includeFilterSummary
            // 
            this.includeFilterSummary.CheckOnClick = true;
            this.includeFilterSummary.Name = "includeFilterSummary";
            this.includeFilterSummary.Size = new System.Drawing.Size(360, 38);
            this.includeFilterSummary.Text = global::AlfaCore.Tr.Translate("Include Filter Summary");
            this.includeFilterSummary.Click += new System.EventHandler(this.OnIncludeFilterSummary);
            // 
            // exportHTML
            // 
            this.exportHTML.Name = "exportHTML";
            this.exportHTML.Size = new System.Drawing.Size(360, 38);
            this.exportHTML.Text = global::AlfaCore.Tr.Translate("HTML file");
            this.exportHTML.Click += new System.EventHandler(this.OnExport);
            // 
            // exportXLS
            // 
            this.exportXLS.Name = "exportXLS";
            this.exportXLS.Size = new System.Drawing.Size(360, 38);
            this.exportXLS.Text = global::AlfaCore.Tr.Translate("MS Excel File (xls)");
            this.exportXLS.Click += new System.EventHandler(this.OnExport);
            // 
            // exportXLSX
            // 
            this.exportXLSX.Name = "exportXLSX";
            this.exportXLSX.Size = new System.Drawing.Size(360, 38);
            this.exportXLSX.Text = global::AlfaCore.Tr.Translate("MS Excel File (xlsx)");
            this.exportXLSX.Click += new System.EventHandler(this.OnExport);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 39);
            // 
            // gridPanel
            // 
            this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanel.Location = new System.Drawing.Point(0, 39);
            this.gridPanel.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.gridPanel.Name = "gridPanel";
            this.gridPanel.Size = new System.Drawing.Size(1068, 948);
            this.gridPanel.TabIndex = 2;
            // 
            // MMUpdateHistory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gridPanel);
            this.Controls.Add(this.toolStrip1);
            this.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.Name = "MMUpdateHistory";
            this.Size = new System.Drawing.Size(1068, 987);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
