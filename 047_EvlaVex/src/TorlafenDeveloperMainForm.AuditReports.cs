/*
 * Adds developer-menu handlers to the main form for usage-tracking files, culture text menus,
 * audit setup and model reports. Most handlers follow one pattern: gather input through a dialog,
 * call a service on the shared model source MS, then report the outcome through AlfaGui. The usage
 * and report handlers first build an AlfaDataSet in memory and then write it to an Excel or HTML
 * file. Failures are caught inside each handler and shown to the user, so no exception leaves an
 * event handler. The cursor is switched to a wait cursor for the slower database operations.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;

using Microsoft.Extensions.Logging;


using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using PrideRen;
using BellaTra;
using AlfaDesign;
using ZendeLin;

namespace EvlaVex
{
    /// <summary>
    /// Summary description for TorlafenDeveloperMainForm.
    /// </summary>
    public partial class AlfaDeveloperMainForm : Form
    {
        /// <summary>
        /// Turns one usage-tracking .dat file into an .xls file placed next to it. The output has
        /// one row per day from the file header, followed by one row per entry read for that day.
        /// </summary>
        private void OnReadUsageTracking(object sender, EventArgs e)
        {
            BinaryReader reader = null;
            // Collects temporary files made during decompression so the finally block can delete
            // them, whether the export succeeds or fails.
            AlfaStrArray tempStreams = new AlfaStrArray();

            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "dat files (*.dat)|*.dat";
                dlg.CheckFileExists = true;
                dlg.RestoreDirectory = true;
                dlg.Multiselect = false;

                if (dlg.ShowDialog() != DialogResult.OK)
                    return;

                string fileName = dlg.FileName;

                // The five columns fill the grid in the workbook. Day rows use only ObjectName,
                // and entry rows fill all five columns.
                AlfaDataSet result = MS.Context.CreateDataSet("", "");

                result.IsTree = true;
                result.AddColumn("ObjectType", AlfaValueType.String, false);
                result.AddColumn("ObjectName", AlfaValueType.String, false);
                result.AddColumn("ActivityType", AlfaValueType.String, false);
                result.AddColumn("UserID", AlfaValueType.String, false);
                result.AddColumn("Date", AlfaValueType.DateTime, false);
                result.CreateDefaultInfo();

                string tempFile = "";

                // When the file can be decompressed, reading switches to the temporary copy, which
                // is queued for deletion. Otherwise the selected file is read as it is.
                if(UAT.Manager.GetDecompressedFile(fileName, ref tempFile))
                {
                    tempStreams.Add(tempFile);
                }
                else
                {
                    tempFile = fileName;
                }
                

                FileInfo fi = new FileInfo(tempFile);
                reader = new BinaryReader(fi.OpenRead());

                UAT.FileHeader uatFileHeader = new UAT.FileHeader();
                // The header must be read first: it leaves the stream at the first entry and
                // supplies the year, the month and the per-day offsets that the loop below relies
                // on.
                uatFileHeader.ReadFromStream(reader);

                int day = 1;

                long lastOffset = 0;
                long currOffset = 0;

                // The outer loop advances one day per pass. The days come from the header's year
                // and month, with day starting at 1. If the stream still has data after the last
                // valid day, the DateTime constructor throws, and the catch block shows the error.
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    DateTime d = new DateTime(uatFileHeader.Year, uatFileHeader.Month, day);

                    // A day's stored offset only tells whether the day has entries (non-zero) and
                    // appears in the day row's label, for example "3/1/2024 [64]".
                    lastOffset = uatFileHeader[day];

                    string s = d.ToShortDateString() + " [" + lastOffset.ToString() + "]";

                    result.AddEmptyRow().Values[result.GetColIndex("ObjectName")].Set(s);

                    day++;

                    // A zero offset means the day has no entries, so only its label row is added
                    // and reading does not advance.
                    if (lastOffset != 0)
                    {
                        currOffset = 0;

                        // The end bound for this day is the next day's offset, looked up only
                        // while day stays within Offsets.Length. If there is no next day, or its
                        // offset is zero, reading runs to the end of the stream. Example: offsets
                        // 64 and 512 read entries until position 512, while 64 followed by 0 reads
                        // every remaining entry under day 1.
                        if (day <= uatFileHeader.Offsets.Length)
                        {
                            currOffset = uatFileHeader[day];
                        }

                        if (currOffset == 0)
                        {
                            currOffset = reader.BaseStream.Length;
                        }


                        // Entries are read one after another from the current stream position
                        // until the end bound is reached. Each entry must consume exactly its own
                        // bytes for the bound to line up.
                        while (reader.BaseStream.Position < currOffset)
                        {
                            UAT.Entry uatEntry = new UAT.Entry();
                            uatEntry.ReadFromStream(reader);

                            AlfaDataSetRow activityRow = result.AddEmptyRow();
                            activityRow.Values[result.GetColIndex("ObjectName")].Set(uatEntry.ObjectName);
                            activityRow.Values[result.GetColIndex("ObjectType")].Set(uatEntry.ObjectType.ToString());

                            activityRow.Values[result.GetColIndex("UserID")].Set(uatEntry.UserID);
                            activityRow.Values[result.GetColIndex("Date")].Set(uatEntry.Date);
                            activityRow.Values[result.GetColIndex("ActivityType")].Set(uatEntry.Type.ToString());

                        }
                    }
                }


                // The output path is the input path with every ".dat" replaced by ".xls". It
                // always uses the originally selected name, never the temporary file.
                string xls = fileName.Replace(".dat", ".xls");

                PORenderSettings renderSettings = new PORenderSettings();

                AlfaDataSetExcelWriter dataSetExcelWriter = new AlfaDataSetExcelWriter(MS, renderSettings);
                // The caption records the source file and the header's own text form, so the
                // workbook shows which file and which month it came from.
                dataSetExcelWriter.Caption = Tr.Translate("File: ") + fileName + Tr.Translate(" User Activity Type Header:") + uatFileHeader.ToString();

                dataSetExcelWriter.WriteXls(xls, result, null);

                AlfaGui.ShowInfo(string.Format(Tr.Translate("File {0} has been successfully created."), xls));

                return;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                return;
            }
            finally
            {
                // The reader is closed before the temp files are deleted, because the file cannot
                // be deleted while it is still open.
                if (reader != null)
                    reader.Close();

                for (int i = 0; i < tempStreams.Count; i++)
                {
                    try
                    {
                        // A failed delete is only logged, so the rest of the temp files are still
                        // tried and the user sees no second error.
                        File.Delete(tempStreams[i]);
                    }
                    catch (Exception ex)
                    { 
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Merges several selected usage-tracking .dat files into one output file chosen by the
        /// user. The merging itself is done by MS.UserActivityTracking.MergeToFiles.
        /// </summary>
        private void OnMergeUsageTracking(object sender, EventArgs e)
        {
            BinaryReader reader = null;
            BinaryWriter writer = null;
            AlfaStrArray tempStreams = new AlfaStrArray();

            try
            {
                OpenFileDialog dlgOpen = new OpenFileDialog();
                dlgOpen.Filter = "dat files (*.dat)|*.dat";
                dlgOpen.RestoreDirectory = true;
                dlgOpen.Multiselect = true;

                // Cancelling either dialog ends the handler before any merge is attempted.
                if (dlgOpen.ShowDialog() != DialogResult.OK)
                    return;

                SaveFileDialog dlgSave = new SaveFileDialog();
                dlgSave.Filter = "dat files (*.dat)|*.dat";
                // CheckFileExists is false so the user can type a new target file name.
                dlgSave.CheckFileExists = false;
                dlgSave.RestoreDirectory = true;

                if (dlgSave.ShowDialog() != DialogResult.OK)
                    return;

                MS.UserActivityTracking.MergeToFiles(dlgOpen.FileNames, dlgSave.FileName);

                AlfaGui.ShowInfo(string.Format("File {0} has been successfully merged.",dlgSave.FileName));

                return;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                return;
            }
            finally
            {
                if (reader != null)
                    reader.Close();

                if (writer != null)
                    writer.Close();

                for (int i = 0; i < tempStreams.Count; i++)
                {
                    try
                    {
                        File.Delete(tempStreams[i]);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                }
            }
        }

        

        /// <summary>
        /// Rebuilds a culture submenu under the given item. The submenu gets one entry per culture,
        /// each holding three update commands for workflow, publication and report config texts.
        /// </summary>
        private void LoadMigrationConfigurationTextMenuItems(ToolStripItem anItem)
        {
            AlfaDesignMenuItem ownerItem = anItem as AlfaDesignMenuItem;

            if(ownerItem == null)
                return;

            // The old entries are cleared before the MS check, so without a model source the menu
            // ends up empty rather than stale.
            ownerItem.DropDownItems.Clear();

            if(MS == null)
                return;

            var cultureList = new List<AlfaMMCulture>();
            // The default culture always comes first. After it come installed-translation cultures
            // whose BaseCulture differs from the default's ConfigCulture.
            cultureList.Add(MS.MultiCultureManager.DefaultCulture);

            for (int i = 0; i < MS.MultiCultureManager.MMCultures.Count; i++)
            {
                AlfaMMCulture culture = MS.MultiCultureManager.MMCultures[i];

                if(culture.IsInstTrans && culture.BaseCulture != MS.MultiCultureManager.DefaultCulture.ConfigCulture)
                {
                    cultureList.Add(culture);
                }
            }

            

            // The index i is added to every item name, which keeps names unique across culture
            // entries; "alfaupdatewfconfigtexts0" belongs to the first culture.
            for (int i = 0; i < cultureList.Count; i++)
            {
                AlfaMMCulture culture = cultureList[i];

                AlfaDesignMenuItem cultureItem = new AlfaDesignMenuItem();
                cultureItem.BriritorDevelopmentOnly = false;
                cultureItem.DesignWindow = null;

                AlfaDesignMenuItem workflowItem = new AlfaDesignMenuItem();
                AlfaDesignMenuItem publicationsItem = new AlfaDesignMenuItem();
                AlfaDesignMenuItem miDesignPermission = new AlfaDesignMenuItem();
                workflowItem.BriritorDevelopmentOnly = true;
                workflowItem.DesignWindow = null;
                
                workflowItem.Name = "alfaupdatewfconfigtexts" + i.ToString();
                workflowItem.Size = new System.Drawing.Size(363, 22);
                workflowItem.Text = "Update Workflow Config Texts...";
                // Each command carries its culture in Tag, so the shared click handlers can tell
                // which culture to update.
                workflowItem.Tag = culture;
                workflowItem.Enabler += new DesignToolStripItemEnabler(EnGlobalMenu);
                workflowItem.Click += new System.EventHandler(this.OnUpdateWorkflowConfigTexts);
                publicationsItem.BriritorDevelopmentOnly = true;
                publicationsItem.DesignWindow = null;
                
                publicationsItem.Name = "alfaupdatepublicationconfigtexts" + i.ToString();
                publicationsItem.Size = new System.Drawing.Size(363, 22);
                publicationsItem.Text = "Update Publication Config Texts...";
                publicationsItem.Tag = culture;
                publicationsItem.Enabler += new DesignToolStripItemEnabler(EnGlobalMenu);
                publicationsItem.Click += new System.EventHandler(this.OnUpdatePublicationConfigTexts);
                //
                //miDesignPermission
                //
                miDesignPermission.BriritorDevelopmentOnly = true;
                miDesignPermission.DesignWindow = null;
                
                miDesignPermission.Name = "alfaupdatereportconfigtexts" + i.ToString();
                miDesignPermission.Size = new System.Drawing.Size(363, 22);
                miDesignPermission.Text = "Update Report Config Texts...";
                miDesignPermission.Enabler += new DesignToolStripItemEnabler(EnGlobalMenu);
                miDesignPermission.Click += new System.EventHandler(this.OnUpdateReportConfigTexts);
                miDesignPermission.Tag = culture;

                // Report, workflow and publication is the order in which the commands appear under
                // each culture.
                cultureItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                miDesignPermission, workflowItem, publicationsItem});

                cultureItem.Name = "mialfainstandxmlconfigCulture_item" + i.ToString();
                cultureItem.Size = new System.Drawing.Size(303, 22);

                string captionText = culture.DisplayName;

                // The culture sharing the default culture's BaseCulture is marked as primary in
                // its caption.
                if (culture.BaseCulture == MS.MultiCultureManager.DefaultCulture.BaseCulture)
                {
                    captionText = captionText + " - " + Tr.Translate("(Primary Culture)");
                }

                cultureItem.Text = captionText;

                cultureItem.Tag = culture;
                ownerItem.DropDownItems.Add(cultureItem);
            }
        }

        /// <summary>
        /// Removes the "GUIDEPAGES" translations from the vocabulary of every culture, then from
        /// the database originals.
        /// </summary>
        private void OnDeleteGPTranslation(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                AlfaTranslationManager sourceTM = new AlfaTranslationManager(MS);

                for (int i = 0; i < MS.MultiCultureManager.MMCultures.Count; i++)
                {
                    sourceTM.DeleteFromVocabulary(MS.MultiCultureManager.MMCultures[i].BaseCulture, "GUIDEPAGES");
                }

                // The database step has its own try block: a failure there is only logged, and the
                // success message is still shown.
                try
                {
                    var sourceDBTransMan = new AlfaDBTranslationManager(MS);

                    sourceDBTransMan.DeleteContentsFromOriginals("GUIDEPAGES", false);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message,ex);
                }

                this.Cursor = Cursors.Default;
                string s = Tr.Translate("All translated strings for all guide page vocabularies have been deleted.");
                AlfaGui.ShowInfo(s);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this,ex);
            }
        }

        /// <summary>
        /// Keeps a single query analyzer document: an open one is brought to the front, and
        /// otherwise a new one is created and added.
        /// </summary>
        void OnCheckAllQueries(object sender, EventArgs e)
        {
            try
            {
                for(int i = 0;i<designManager.Documents.Count;i++)
                {
                    Control doc = (Control)designManager.Documents[i];
                    
                    // Only the first QueryAnalyzerView found is selected, and the method returns
                    // before a second one can be made.
                    if ((doc as QueryAnalyzerView) != null)
                    {
                        designManager.SelectDocument(doc);
                        return;
                    }
                }

                QueryAnalyzerView qa = new QueryAnalyzerView(this.designManager, this.designTreeContainer);
                // The view gets an empty-named DesignObjectInfo typed to itself, and its caption
                // becomes its document name.
                qa.BaseObject = new DesignObjectInfo("", typeof(QueryAnalyzerView));
                qa.Name = qa.GetDocumentCaption();
                designManager.AddDocument(qa);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this,ex);
            }
        }

        /// <summary>
        /// Consolidates the audit tables through the audit manager. The cursor is reset on both the
        /// success path and the failure path.
        /// </summary>
        private void OnConsolidateAuditTables(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                MS.AuditManager.ConsolidateAuditTables(150000);
                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                // Errors here show the message together with the stack trace as plain text, unlike
                // most handlers in this form.
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Re-initialises the rights manager and lists any errors it collected.
        /// </summary>
        private void CmInitRightsManager(object sender, EventArgs e)
        {
            if (MS == null)
                return;

            try
            {
                MS.RightsManager.Init();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }

            // The error list is checked even after an exception from Init, so errors recorded
            // before the failure are still shown.
            if (MS.RightsManager.Errros.Count > 0)
            {
                string errors = MS.RightsManager.Errros.ToText();

                AlfaGui.ShowText(Tr.Translate("Rights Manager"), ref errors, true);
            }
        }

        /// <summary>
        /// Menu enabler: the item is on only when a database is set, an ExpandManager exists and it
        /// reports no pending changes.
        /// </summary>
        void EnInitRightsManager(ToolStripItem anItem)
        {
            anItem.Enabled = MS.DB != null && MS.ExpandManager != null && !MS.ExpandManager.Changed;
        }

        /// <summary>
        /// Shows the database log dialog modally and disposes it once the dialog closes.
        /// </summary>
        private void OnOpenDbLogFile(object sender, EventArgs e)
        {
            DBLogDialog dlg = new DBLogDialog();
            dlg.ShowDialog();
            dlg.Dispose();
        }

        /// <summary>
        /// Copies one person's e-mail address to every row of the Person table.
        /// </summary>
        private void OnSetSameEMailToAllPersons(object sender, EventArgs e)
        {
            try
            {
                AlfaSql sql = new AlfaSql("Person", "USER_NAME,Name,FirstName,EMail", "USER_NAME");

                AlfaDataSet dsUsers = MS.GetDataSet(sql);

                AlfaDataSetBrowser selector = new AlfaDataSetBrowser(MS);

                AlfaSelectorInfo selectorInfo = new AlfaSelectorInfo();
                // The browser allows several rows to be picked, but only the first selected
                // reference is used as the address source.
                selectorInfo.MultiSelect = true;
                selectorInfo.DataSet = dsUsers;

                selector.Init(selectorInfo);

                selector.StartPosition = FormStartPosition.CenterParent;
                selector.ShowDialog(this);
                selector.Dispose();

                AlfaRefArray selectedrefs = selector.Selection;

                if (selectedrefs.Count == 0)
                    return;

                AlfaDataSetRow uR = dsUsers.Rows.FindRowByReference(selectedrefs[0]);

                if (uR == null)
                    return;

                // The address is read from the EMail column of the chosen row.
                string eMail = uR.GetString(dsUsers.GetColIndex("EMail"),true);

                AlfaUpdateSql usql = new AlfaUpdateSql("Person");

                // Single quotes are doubled so the address fits inside the SQL string literal, and
                // a null address becomes an empty string. No condition is set, so the update
                // applies to every Person row; for example, picking a row holding o'neil@x writes
                // 'o''neil@x' to all of them.
                usql.Update = "Email = '" + (eMail ?? "").Replace("'", "''") + "'";

                MS.ExecuteCommandSqlDirect(usql);

                string msg = string.Format(Tr.Translate("Email <{0}> set to all persons"), eMail);

                AlfaGui.ShowInfo(msg);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Opens the performance-test configuration dialog modally.
        /// </summary>
        private void OnCreateConfigurationForPerformanceTests(object sender, EventArgs e)
        {
            PerformanceTestConfig testConfig = new PerformanceTestConfig();
            testConfig.ShowDialog();
        }


        /// <summary>
        /// Runs the meta-model update dialog with system-admin login info, then closes the model
        /// source and reopens it only if it was open before.
        /// </summary>
        private void OnUpdateMetaModel(object sender, EventArgs e)
        {
            try
            {
                designContainer.Clear();

                // saVer records whether a model source with an open database existed at entry.
                // Only then is it reopened after the update.
                bool saVer = true;

                AlfaLoginInfo loginInfo = null;

                AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

                // Without an open model source, the user picks a standalone alias, and that alias
                // must allow file-based master updates.
                if (ms == null || ms.DB == null || !ms.DB.IsOpen())
                {
                    AlfaMSAliasManager aliasManager = new AlfaMSAliasManager();
                    aliasManager.ReadXml();

                    saVer = false;
                    AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
                    dlg.Items = aliasManager.Aliases.GetStandaloneOnly();
                    dlg.MultiSelect = false;
                    dlg.Text = "Select alias";
                    dlg.ShowDialog(this);
                    dlg.Dispose();

                    if (dlg.DialogResult != DialogResult.OK || dlg.Selection.Count == 0)
                        return;

                    AlfaMSAlias alias = dlg.Selection[0] as AlfaMSAlias;

                    if (alias == null)
                        return;

                    if (!alias.MasterUpdateFileBasedPermitted)
                        throw new AlfaException(Tr.Translate("File-based updates are not permitted."));

                    ms.Alias = alias;

                    // When there is no ExpandManager or it is in expand mode, database credentials
                    // are asked for and written onto a clone, which leaves the stored alias
                    // unchanged.
                    if (MS.ExpandManager == null || MS.ExpandManager.IsExpand)
                    {
                        AlfaLoginInfo info = GetUserLoginInfo(alias);

                        if (info == null)
                            return;

                        alias = alias.Clone();
                        alias.DatabaseUserName = info.Username;
                        alias.DatabaseUserPassword = info.Password;
                    }

                    loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(alias);
                }
                else
                {
                    loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(ms.Alias);
                }


                // The dialog's result and RestartMSRequired are read after Dispose, and the model
                // source is closed whatever the dialog returned.
                MMUpdateDlg dlgU = new MMUpdateDlg(MS, loginInfo);
                dlgU.ShowDialog(this);
                dlgU.Dispose();

                CloseModelSource();

                if (saVer)
                {
                    // Reopening needs both a required restart and an OK result. Otherwise the
                    // model source stays closed after the update.
                    if (dlgU.RestartMSRequired && dlgU.DialogResult == DialogResult.OK)
                    {
                        AlfaLoginInfo info = null;

                        // In developer mode with a signed-in user, the same user name and the
                        // form's stored password are reused. Otherwise a system-admin login is
                        // built from MS.Alias.
                        if (devMode == DeveloperMode.Developer && AlfaRunTimeEnv.ModelSource.User != null)
                        {
                            info = new AlfaLoginInfo(MS.Alias, AlfaRunTimeEnv.ModelSource.User.Name, password);
                        }
                        else
                        {
                            info = AlfaLoginInfo.CreateSysAdminLoginInfo(MS.Alias);
                        }

                        // Password checking is turned off for the reopen, so the user is not asked
                        // again.
                        info.IsCheckPassword = false;

                        OpenModelSource(info);
                    }
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this,ex);
            }
        }

        /// <summary>
        /// Turns audit triggers on through the model source and puts back the cursor saved on
        /// entry, on both success and failure.
        /// </summary>
        private void OnActivateAudit(object sender, EventArgs e)
        {
            Cursor oldCursor = this.Cursor;

            try
            {
                this.Cursor = Cursors.WaitCursor;

                MS.EnableAudit(true);

                this.Cursor = oldCursor;

                AlfaGui.ShowInfo(Tr.Translate("Audit triggers have been activated."));
            }
            catch (Exception ex)
            {
                this.Cursor = oldCursor;
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Turns audit triggers off. Cursor handling matches the activate handler.
        /// </summary>
        private void OnDeactivateAudit(object sender, EventArgs e)
        {
            Cursor oldCursor = this.Cursor;

            try
            {
                this.Cursor = Cursors.WaitCursor;

                MS.EnableAudit(false);

                this.Cursor = oldCursor;

                AlfaGui.ShowInfo(Tr.Translate("Audit triggers have been deactivated."));
            }
            catch (Exception ex)
            {
                this.Cursor = oldCursor;
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Creates the relation audit table and then its trigger. The table is made first, so the
        /// trigger is created after it.
        /// </summary>
        private void OnCreateRelationsAudit(object sender, EventArgs e)
        {
            Cursor oldCursor = this.Cursor;

            try
            {
                this.Cursor = Cursors.WaitCursor;

                MS.DB.AuditManager.CreateRelationAuditTable(true);
                MS.DB.AuditManager.CreateRelationAuditTrigger(); 

                this.Cursor = oldCursor;

                AlfaGui.ShowInfo(Tr.Translate("Relations audit has been created."));
            }
            catch (Exception ex)
            {
                this.Cursor = oldCursor;
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Builds a report of each class's relations info, saves it as HTML and opens it with the
        /// shell's default program.
        /// </summary>
        private void OnRelationsInfoReport(object sender, EventArgs e)
        {
            AlfaDataSet ds = null;

            this.Cursor = Cursors.WaitCursor;

            try
            {
                ds = new AlfaDataSet();

                ds.AddColumn("Class", AlfaValueType.String, false);
                ds.AddColumn("Relations Info", AlfaValueType.String, false);

                // Sorting MS.Classes changes the model's own list order, not a copy, and the
                // report rows follow that order.
                MS.Classes.Sort();

                for (int i = 0; i < MS.Classes.Count; i++)
                {
                    AlfaClass ci = MS.Classes[i];

                    // Only classes that have a table and at least one relations entry appear in
                    // the report.
                    if (!ci.HasTable)
                        continue;

                    if (ci.RelationsInfo.Count == 0)
                        continue;

                    // Each class adds a row holding only its name, followed by one row per
                    // relations entry with Class left blank. A class with two relations therefore
                    // yields three rows.
                    ds.AddEmptyRow();
                    ds.PutValue(ds.Count - 1, "Class", ci.Name);

                    for (int k = 0; k < ci.RelationsInfo.Count; k++)
                    {
                        ds.AddEmptyRow();
                        ds.PutValue(ds.Count - 1, "Relations Info", ci.RelationsInfo[k].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the handler returns before the save dialog, so no file is written.
                this.Cursor = Cursors.Default;
                AlfaGui.ShowError(this, ex);
                return;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }

            //try to export to file
            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.Filter = "HTML files (*.html)|*.html";
            dlgSave.FileName = "ModelRelationsReport.html";
            dlgSave.RestoreDirectory = true;
            DialogResult dr = dlgSave.ShowDialog();
            dlgSave.Dispose();

            if (dr != DialogResult.OK)
                return;

            try
            {
                PORenderSettings renderSettings = new PORenderSettings();

                AlfaDataSetHtmlWriter dataSetHtmlWriter = new AlfaDataSetHtmlWriter(AlfaRunTimeEnv.ModelSource, renderSettings);

                dataSetHtmlWriter.WriteHtml(dlgSave.FileName, ds);

                // UseShellExecute lets the shell open the .html file with whatever program is
                // registered for it.
                Process p = new Process();
                p.StartInfo.RedirectStandardOutput = false;
                p.StartInfo.FileName = dlgSave.FileName;
                p.StartInfo.UseShellExecute = true;
                p.Start();
                p.Dispose();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Builds one row per table class listing the paths to its integrity findings, saves the
        /// rows as HTML and opens the file.
        /// </summary>
        private void OnModelIntegrityReport(object sender, EventArgs e)
        {
            AlfaDataSet ds = null;

            this.Cursor = Cursors.WaitCursor;

            try
            {
                ds = new AlfaDataSet();

                ds.AddColumn("Class", AlfaValueType.String, false);
                ds.AddColumn("Integrity Info", AlfaValueType.String, false);

                MS.Classes.Sort();

                for (int i = 0; i < MS.Classes.Count; i++)
                {
                    AlfaClass ci = MS.Classes[i];

                    if (!ci.HasTable)
                        continue;

                    // The class is pushed onto the path stack before CheckIntegrity and popped
                    // afterwards, so the stack is balanced again for the next class.
                    Stack path = new Stack();
                    ClassIntegrityNode node = new ClassIntegrityNode(ci.Name, "", "");

                    path.Push(ci);
                    ci.CheckIntegrity(MS, node, path);
                    path.Pop();

                    ArrayList children = new ArrayList();

                    // Only end (leaf) nodes are collected, and each one adds its full path as one
                    // line of the class's text.
                    node.GetAllEndChildren(children);

                    StringBuilder strB = new StringBuilder();

                    for (int k = 0; k < children.Count; k++)
                    {
                        string pathS = "";
                        ((ClassIntegrityNode)children[k]).GetPath(ref pathS);
                        strB.AppendLine(pathS);
                    }

                    // A row is added for every table class, even when it has no findings; in that
                    // case its Integrity Info is empty.
                    ds.AddEmptyRow();
                    ds.PutValue(ds.Count - 1, "Class", ci.Name);
                    ds.PutValue(ds.Count - 1, "Integrity Info", strB.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                AlfaGui.ShowError(this, ex);
                return;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }

            //try to export to file
            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.Filter = "HTML files (*.html)|*.html";
            dlgSave.FileName = "ModelIntegrityReport.html";
            dlgSave.RestoreDirectory = true;
            DialogResult dr = dlgSave.ShowDialog();
            dlgSave.Dispose();

            if (dr != DialogResult.OK)
                return;

            try
            {
                PORenderSettings renderSettings = new PORenderSettings();

                AlfaDataSetHtmlWriter dataSetHtmlWriter = new AlfaDataSetHtmlWriter(AlfaRunTimeEnv.ModelSource, renderSettings);

                dataSetHtmlWriter.WriteHtml(dlgSave.FileName, ds);

                Process p = new Process();
                p.StartInfo.RedirectStandardOutput = false;
                p.StartInfo.FileName = dlgSave.FileName;
                p.StartInfo.UseShellExecute = true;
                p.Start();
                p.Dispose();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Lists every table class whose TechName, with or without an "_AU" suffix, is longer than
        /// 30 characters.
        /// </summary>
        private void OnCheckTableNames(object sender, EventArgs e)
        {
            var names = new AlfaStrArray();

            for (int i = 0; i < MS.Classes.Count; i++)
            {
                AlfaClass ci = MS.Classes[i];
                
                if (!ci.HasTable)
                    continue;

                string name = ci.TechName;

                // The plain name and the suffixed name are checked apart. A 28-character name
                // passes alone but fails at 31 with the suffix, giving one entry, while a
                // 31-character name gives two entries.
                if (name.Length > 30)
                {
                    names.Add(ci.Name + " " + name + Tr.Translate(" is invalid"));
                }
                
                name = name + "_AU";

                if (name.Length > 30)
                {
                    names.Add(ci.Name + " " + name + Tr.Translate(" is invalid"));
                }
            }

            // The full list is shown in a text window, and the info message appears only when no
            // name was too long.
            if (names.Count > 0)
            {
                string errors = names.ToText();

                AlfaGui.ShowText(Tr.Translate("Invalid class names"), ref errors, true);
                return;
            }
            else
            {
                AlfaGui.ShowInfo(Tr.Translate("No errors have been found."));
            }
        }
    }
}
