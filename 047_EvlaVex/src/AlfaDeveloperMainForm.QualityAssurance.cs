/*
 * Developer and QA tools of the main form, all driven by menu, tray icon or model-change events.
 * Several handlers read the open model source MS and export or import model data through
 * AlfaDataSet with Excel files, while others build throwaway QA tables and an ADIF import scheme
 * through MS.DB, or update the database scheme for an alias the user picks. The lock handlers and
 * their enabler pair switch on the database's IsDBLocker state. The tray icon tells the user about
 * meta-model changes and leads to one shared change-tracker document. Most handlers show a wait
 * cursor and, on an exception, reset the cursor and show the error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using ZendeLin;
using AlfaDesign;
using AlfaDesign.MMMerge;

using PrideRen;
using PrideRen.Excel;
using ZentaTro;
using BellaTra;
using AlfaWin;
using System.Reflection.Emit;

using AlfaRest;
using System.Diagnostics;
using static StackExchange.Redis.Role;
using StackExchange.Redis;

namespace EvlaVex
{
    public partial class AlfaDeveloperMainForm : Form
    {
        /// <summary>
        /// Writes one spreadsheet row for each button of each presentation object, covering both
        /// the manager's own presentations and those inside each view. A button that has a Parent
        /// is written as a sub-button: the parent's fields fill the Button columns and the button's
        /// own fields fill the Sub-Button columns. A button without a Parent fills only the Button
        /// columns and leaves the Sub-Button columns empty.
        /// </summary>
        private void OnExportTooltipButtons(object sender, System.EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter =
                "Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx";
            System.Windows.Forms.DialogResult dialogResult = saveFileDialog.ShowDialog();
            saveFileDialog.Dispose();
            // Cancel or close leaves the handler before the cursor or any data is touched.
            if (dialogResult != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            this.Refresh();
            string path = saveFileDialog.FileName;

            // Change cursor
            Cursor = Cursors.WaitCursor;

            try
            {
                // Column names serve both as keys for PutValue and as header text, so a renamed
                // column must be renamed in each PutValue call and in the header row below.
                AlfaDataSet ds = new AlfaDataSet();
                ds.ModelSource = MS;
                ds.AddColumn("Presentation Object Name", AlfaValueType.String, true);
                ds.AddColumn("Parent View Name", AlfaValueType.String, true);
                ds.AddColumn("Button Name", AlfaValueType.String, false);
                ds.AddColumn("Button Caption", AlfaValueType.String, false);
                ds.AddColumn("Button Hint", AlfaValueType.String, false);
                ds.AddColumn("Button Confirmation Message", AlfaValueType.String, false);
                ds.AddColumn("Button Operation Caption", AlfaValueType.String, false);
                ds.AddColumn("Sub-Button Name", AlfaValueType.String, false);
                ds.AddColumn("Sub-Button Caption", AlfaValueType.String, false);
                ds.AddColumn("Sub-Button Hint", AlfaValueType.String, false);
                ds.AddColumn("Sub-Button Confirmation Message", AlfaValueType.String, false);
                ds.AddColumn("Sub-Button Operation Caption", AlfaValueType.String, false);
                // Presentations held directly by the view manager have no owning view, so their
                // Parent View Name is the empty string.
                for (int p = 0; p < MS.ViewManager.Presentations.Count; p++)
                {
                    AlfaPresentationDef presentation = MS.ViewManager.Presentations[p];

                    AlfaButtonArray lstButtons = presentation.GetAllButtons();
                    for (int i = 0; i < lstButtons.Count; i++)
                    {
                        AlfaButton btn = lstButtons[i];
                        // Each button appends a row, and every PutValue targets the last row
                        // through ds.Count - 1. For example, with 3 rows already written,
                        // AddEmptyRow makes the count 4 and the values go to row 3.
                        ds.AddEmptyRow();
                        ds.PutValue(ds.Count - 1, "Presentation Object Name", presentation.Name);
                        ds.PutValue(ds.Count - 1, "Parent View Name", "");
                        if (btn.Parent != null)
                        {
                            ds.PutValue(ds.Count - 1, "Button Name", btn.Parent.Name);
                            ds.PutValue(ds.Count - 1, "Button Caption", btn.Parent.Caption);
                            ds.PutValue(ds.Count - 1, "Button Hint", btn.Parent.Hint);
                            ds.PutValue(ds.Count - 1, "Button Confirmation Message", btn.Parent.ConfirmMessage);
                            ds.PutValue(ds.Count - 1, "Button Operation Caption", btn.Parent.OperationCaption);

                            ds.PutValue(ds.Count - 1, "Sub-Button Name", btn.Name);
                            ds.PutValue(ds.Count - 1, "Sub-Button Caption", btn.Caption);
                            ds.PutValue(ds.Count - 1, "Sub-Button Hint", btn.Hint);
                            ds.PutValue(ds.Count - 1, "Sub-Button Confirmation Message", btn.ConfirmMessage);
                            ds.PutValue(ds.Count - 1, "Sub-Button Operation Caption", btn.OperationCaption);
                        }
                        else
                        {
                            ds.PutValue(ds.Count - 1, "Button Name", btn.Name);
                            ds.PutValue(ds.Count - 1, "Button Caption", btn.Caption);
                            ds.PutValue(ds.Count - 1, "Button Hint", btn.Hint);
                            ds.PutValue(ds.Count - 1, "Button Confirmation Message", btn.ConfirmMessage);
                            ds.PutValue(ds.Count - 1, "Button Operation Caption", btn.OperationCaption);
                        }
                    }
                }
                // Presentations nested in views go through the same row layout, but Parent View
                // Name carries the view's name.
                for (int i = 0; i < MS.ViewManager.Views.Count; i++)
                {
                    AlfaViewDef view = MS.ViewManager.Views[i];
                    for (int p = 0; p < view.PresentationObjects.Count; p++)
                    {
                        AlfaPresentationDef presentation = view.PresentationObjects[p];

                        AlfaButtonArray lstButtons = presentation.GetAllButtons();
                        for (int j = 0; j < lstButtons.Count; j++)
                        {
                            AlfaButton btn = lstButtons[j];
                            ds.AddEmptyRow();
                            ds.PutValue(ds.Count - 1, "Presentation Object Name", presentation.Name);
                            ds.PutValue(ds.Count - 1, "Parent View Name", view.Name);
                            if (btn.Parent != null)
                            {
                                ds.PutValue(ds.Count - 1, "Button Name", btn.Parent.Name);
                                ds.PutValue(ds.Count - 1, "Button Caption", btn.Parent.Caption);
                                ds.PutValue(ds.Count - 1, "Button Hint", btn.Parent.Hint);
                                ds.PutValue(ds.Count - 1, "Button Confirmation Message", btn.Parent.ConfirmMessage);
                                ds.PutValue(ds.Count - 1, "Button Operation Caption", btn.Parent.OperationCaption);

                                ds.PutValue(ds.Count - 1, "Sub-Button Name", btn.Name);
                                ds.PutValue(ds.Count - 1, "Sub-Button Caption", btn.Caption);
                                ds.PutValue(ds.Count - 1, "Sub-Button Hint", btn.Hint);
                                ds.PutValue(ds.Count - 1, "Sub-Button Confirmation Message", btn.ConfirmMessage);
                                ds.PutValue(ds.Count - 1, "Sub-Button Operation Caption", btn.OperationCaption);
                            }
                            else
                            {
                                ds.PutValue(ds.Count - 1, "Button Name", btn.Name);
                                ds.PutValue(ds.Count - 1, "Button Caption", btn.Caption);
                                ds.PutValue(ds.Count - 1, "Button Hint", btn.Hint);
                                ds.PutValue(ds.Count - 1, "Button Confirmation Message", btn.ConfirmMessage);
                                ds.PutValue(ds.Count - 1, "Button Operation Caption", btn.OperationCaption);
                            }
                        }
                    }
                }

                // The rows are sorted before the header is added, so the header row cannot be
                // sorted in among the data.
                ds.Sort();

                // The header is a normal data row at index 0 that holds each column's own name. It
                // is added after Sort so that it stays the first row of the exported sheet.
                ds.InsertRow(0);
                ds.PutValue(0, "Presentation Object Name", "Presentation Object Name");
                ds.PutValue(0, "Parent View Name", "Parent View Name");
                ds.PutValue(0, "Button Name", "Button Name");
                ds.PutValue(0, "Button Caption", "Button Caption");
                ds.PutValue(0, "Button Hint", "Button Hint");
                ds.PutValue(0, "Button Confirmation Message", "Button Confirmation Message");
                ds.PutValue(0, "Button Operation Caption", "Button Operation Caption");
                ds.PutValue(0, "Sub-Button Name", "Sub-Button Name");
                ds.PutValue(0, "Sub-Button Caption", "Sub-Button Caption");
                ds.PutValue(0, "Sub-Button Hint", "Sub-Button Hint");
                ds.PutValue(0, "Sub-Button Confirmation Message", "Sub-Button Confirmation Message");
                ds.PutValue(0, "Sub-Button Operation Caption", "Sub-Button Operation Caption");

                AlfaExcelExport excelExport = new AlfaExcelExport();
                excelExport.Export(path, ds, false);

                // The cursor is reset before the message box, because the box blocks until the
                // user closes it.
                Cursor = Cursors.Default;
                AlfaGui.ShowInfo(string.Format("File {0} has been created.", path));
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Sets each view's base classes from a spreadsheet in which each row has a View name and a
        /// comma-separated BaseClasses list. Rows whose view name is not found are skipped without
        /// any message. No message is shown when the import succeeds either.
        /// </summary>
        private void OnImportViewBaseClasses(object sender, System.EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter =
                AlfaCore.Tr.Translate("Excel files") + " (*.xls)|*.xls|" +
                AlfaCore.Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
            openFileDialog.CheckFileExists = true;
            openFileDialog.RestoreDirectory = true;
            System.Windows.Forms.DialogResult dialogResult = openFileDialog.ShowDialog();
            openFileDialog.Dispose();
            if (dialogResult != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The user must confirm a second time, because matching views get their whole
            // base-class list replaced, not merged.
            if (!AlfaGui.ShowWarningYesNo("Would you like to update base classes for all views?"))
            {
                return;
            }

            string path = openFileDialog.FileName;

            // Change cursor
            Cursor = Cursors.WaitCursor;

            try
            {
                AlfaDataSet ds = new AlfaExcelImport().ReadDataSet(path);
                for (int i = 0; i < ds.Count; i++)
                {
                    // The column names View and BaseClasses must match the sheet's header exactly
                    // for GetString to find the values.
                    string viewName = ds.GetString(i, "View");
                    AlfaViewDef view = MS.ViewManager.Views.FindByName(viewName);
                    string baseClasses = ds.GetString(i, "BaseClasses");
                    if (view != null)
                    {
                        // The string is split on commas into a new array that replaces the old
                        // list. For example, "A,B" gives the two entries A and B.
                        view.BaseClasses = new AlfaStrArray(baseClasses, ',');
                        // The view is reported as changed to the view manager, and the expand
                        // manager is flagged, so the edit counts as a model change and is not just
                        // held in memory.
                        MS.ViewManager.ChangeObject(view);
                        MS.ExpandManager.Changed = true;
                    }
                }

                Cursor = Cursors.Default;

            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the meta-model merge dialog modally over this form and disposes of it once it
        /// closes.
        /// </summary>
        private void OnCompareConfiguration(object sender, EventArgs e)
        {
            try
            {
                MMMergeDlg dlg = new MMMergeDlg();
                dlg.ShowDialog(this);
                dlg.Dispose();
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// The menu text names the action the next click will take. If advanced mode is on, the
        /// label becomes "Activate" just before the flag is turned off, and the reverse when it is
        /// off.
        /// </summary>
        private void OnActivateAdvancedMode(object sender, EventArgs e)
        {
            try
            {
                if (AlfaRunTimeEnv.IsAdvancedMode)
                {
                    miAdvancedMode.Text = AlfaCore.Tr.Translate("Activate Advanced Mode");
                }
                else
                {
                    miAdvancedMode.Text = AlfaCore.Tr.Translate("Deactivate Advanced Mode");
                }
                AlfaRunTimeEnv.IsAdvancedMode = !AlfaRunTimeEnv.IsAdvancedMode;
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens its own model source on the current alias and connects a server bridge. It then
        /// calls TestServerThreads on the server every 100 ms. The while loop has no exit, so the
        /// method returns only when a call throws. That exception is written to the debug log
        /// rather than shown to the user.
        /// </summary>
        private void TestServerThreads()
        {
            try
            {
                AlfaModelSource ms = new AlfaModelSource(false);
                ms.AlfaProduct = (devMode == DeveloperMode.Developer) ? AlfaProducts.Developer : AlfaProducts.Developer;
                ms.Alias = AlfaRunTimeEnv.ModelSource.Alias;
                AlfaServerBridge threadClient = new AlfaServerBridge(ms);
                // The bridge uses a separate model source object, so its connection is apart from
                // the form's MS.
                threadClient.Connect(ms.Alias, false);

                while (true)
                {
                    threadClient.TestServerThreads();
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
            }
        }

        #region AlfaQA methods

        /// <summary>
        /// Builds QA data for an ADIF person import. It first loads the embedded XML into the
        /// scheme QA_Person_Import and saves that scheme to the database. It then recreates two
        /// external tables and fills them, and finally tells the user which manual steps still
        /// remain.
        /// </summary>
        private void CmQA_PersonImport(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                Stream stream = null;
                try
                {
                    // If the resource name is not found, ReadFromResource returns null. The
                    // StreamReader constructor then throws ArgumentNullException, which the outer
                    // catch reports.
                    stream = ReadFromResource("EvlaVex.Resources.QA_Tests.QA_ImportPersons.xml");

                    // An existing scheme with this name is reused and overwritten from the XML,
                    // and a new import scheme is made only when none exists.
                    ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(MS.Context, "QA_Person_Import");
                    if (scheme == null)
                    {
                        scheme = new ADIF_ImportScheme();
                    }
                    string xmlStr = new StreamReader(stream).ReadToEnd();
                    ((ADIF_ImportScheme)scheme).ReadFromXml(xmlStr);
                    ADIF_SchemeManager.SaveIntoDatabase(MS, scheme, true);
                }
                finally
                {
                    // The finally block closes the resource stream even when reading or saving the
                    // scheme fails.
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }

                AlfaDatabase db = MS.DB;

                string extTableName = "QA_EXT_PERSON";
                // The table is dropped first, so running the handler again starts from an empty
                // table rather than adding duplicate users.
                db.DeleteTableIfExists(extTableName);

                string sql = "CREATE TABLE " + extTableName + "(\r\n" +
                    "ID_USER " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 128, true) + "\r\n";
                sql += ")";
                db.ExecuteSql(sql);

                // All 1000 person rows, from USER0 to USER999, go in one transaction. success
                // stays false unless the loop finishes, and that value is what
                // EndTransactionInternal receives.
                int RECORDS_COUNT = 1000;
                db.StartTransactionInternal();
                bool success = false;
                try
                {
                    for (int i = 0; i < RECORDS_COUNT; i++)
                    {
                        string idUser = "USER" + i.ToString();
                        string insertSql = string.Format(
                            "INSERT INTO {0} (ID_USER) VALUES( '{1}')",
                            extTableName, idUser);
                        db.ExecuteSql(insertSql);
                    }
                    success = true;
                }
                finally
                {
                    db.EndTransactionInternal(success);
                }

                extTableName = "QA_EXT_PERSON_DETAILS";
                db.DeleteTableIfExists(extTableName);

                sql = "CREATE TABLE " + extTableName + "(\r\n" +
                    "ID_USER " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 128, true) + ", \r\n" +
                    "NAME " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 256, true) + ", \r\n" +
                    "FIRSTNAME " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 256, true) + ", \r\n" +
                    "EMAIL " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 128, true) + ", \r\n" +
                    "LOCATION " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 128, true);
                sql += ")";
                db.ExecuteSql(sql);

                // The details table gets 4 batches of 10000 rows, each batch in its own
                // transaction, so 40000 rows in all. Only the first 1000 ids also appear in
                // QA_EXT_PERSON.
                int cnt = 0;
                for (int j = 0; j < 4; j++)
                {
                    db.StartTransactionInternal();
                    success = false;
                    try
                    {
                        // Ids continue across batches. For example, j = 2 and i = 5 give minValue
                        // 20000 and the id USER20005, whose other columns become N_USER20005,
                        // FN_USER20005, MAIL_USER20005 and LOC_USER20005.
                        int minValue = j * 10000;
                        for (int i = 0; i < 10000; i++)
                        {
                            string idUser = "USER" + (minValue + i).ToString();
                            string insertSql = string.Format(
                                "INSERT INTO {0} (ID_USER , NAME, FIRSTNAME, EMAIL, LOCATION) " +
                                "VALUES( '{1}', 'N_{1}', 'FN_{1}', 'MAIL_{1}', 'LOC_{1}' )",
                                extTableName, idUser);
                            db.ExecuteSql(insertSql);
                            // cnt counts the rows actually inserted and is shown in the summary.
                            // It reaches 40000 only if every batch completes.
                            cnt++;
                        }
                        success = true;
                    }
                    finally
                    {
                        db.EndTransactionInternal(success);
                    }
                }

                Cursor = Cursors.Default;
                // The summary lists the steps still needed by hand: rescan the ADIF tree and
                // adjust the connection string for the driver type.
                AlfaGui.ShowInfo(
                    string.Format(Tr.Translate("External table 'QA_EXT_PERSON' has been created with {0} records.\r\n" +
                        "External table 'QA_EXT_PERSON_DETAILS' has been created with {1} records.\r\n" +
                        "ADIF Import Scheme 'QA_Person_Import' has been created."), RECORDS_COUNT, cnt) + "\r\n" +
                    Tr.Translate("Go to the ADIF tab and rescan tree.") + "\r\n" +
                    Tr.Translate("Change the connection string to the database according to the driver type.") + "\r\n" +
                    Tr.Translate("Examples of connection strings for MS SQL Server and DevArt are provided in the Comment field of the Db Import node.")
                );
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Recreates the table QA_TEST_CURSOR and inserts 10000 rows one at a time. Each row uses
        /// its own transaction and its own insert writer, with a 10 ms sleep before each one. The
        /// loop runs inside the event handler, so the form waits at least 100 seconds for the
        /// sleeps alone before Done appears.
        /// </summary>
        private void CmAQ_WriteCursorTest(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                string extTableName = "QA_TEST_CURSOR";

                AlfaDatabase db = MS.DB;

                db.DeleteTableIfExists(extTableName);

                // The column order RECID, TIME, JOBSTATUS, MESSAGE matters, because the writer
                // below fills the fields by index from 0 to 3.
                string sql = "CREATE TABLE " + extTableName + "(\r\n" +
                    "RECID " + db.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ", \r\n" +
                    "TIME " + db.GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, true) + ", \r\n" +
                    "JOBSTATUS " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ", \r\n" +
                    "MESSAGE " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 1902, true);
                sql += ")";
                db.ExecuteSql(sql);

                for (int i = 0; i < 10000; i++)
                {
                    System.Threading.Thread.Sleep(10);
                    AlfaDbWriter writer = null;
                    db.StartTransactionInternal();
                    bool success = false;
                    try
                    {
                        writer = db.CreateWriter(DbWriteOperation.Insert);
                        writer.Open(extTableName);
                        writer.AddRecord();
                        // RECID takes the loop counter, so the table ends with ids from 0 to 9999
                        // if no insert fails.
                        writer.PutIntField(0, i);
                        // The timestamp is stored in UTC.
                        writer.PutDateTimeField(1, DateTime.Now.ToUniversalTime());
                        writer.PutStringField(2, "INFO");
                        writer.PutStringField(3, "MESSAGE");
                        writer.ApplyChanges();
                        success = true;
                    }
                    finally
                    {
                        // The writer is closed before the transaction ends, and this happens even
                        // when an insert throws. success then stays false for
                        // EndTransactionInternal.
                        if (writer != null)
                        {
                            writer.Close();
                        }
                        db.EndTransactionInternal(success);
                    }
                }
                Cursor = Cursors.Default;
                AlfaGui.ShowInfo(Tr.Translate("Done"));
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks for a manifest resource in the assembly that holds this form's type, comparing the
        /// full name exactly and case-sensitively. It returns the first matching stream, or null
        /// when no name matches. The caller owns the stream and must close it.
        /// </summary>
        private Stream ReadFromResource(string aFullResourceName)
        {
            System.Reflection.Assembly assembly = this.GetType().Module.Assembly;
            string[] resNames = assembly.GetManifestResourceNames();
            Stream result = null;
            for (int i = 0; i < resNames.Length; i++)
            {
                string name = resNames[i];
                if (name == aFullResourceName)
                {
                    result = assembly.GetManifestResourceStream(name);
                    break;
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Asks the model source to generate the meta-model info tables and reports success. Errors
        /// go through the ShowError overload that takes the form and the exception.
        /// </summary>
        private void CmGenerateMMInfo(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                MS.GenerateMMInfo();
                Cursor = Cursors.Default;
                AlfaGui.ShowInfo(Tr.Translate("Meta-model tables have been created."));
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Updates the database scheme of an alias the user picks, using system-admin login info.
        /// It then starts the current runtime model source with version checks turned off, rewrites
        /// the stored database version if it differs, and clears the model source again.
        /// </summary>
        private void OnUpdateDBScheme(object sender, System.EventArgs e)
        {
            try
            {
                AlfaLoginInfo loginInfo = null;
                AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

                AlfaMSAliasManager msm = new AlfaMSAliasManager();
                msm.ReadXml();
                // The aliases are copied into a plain IList because the select dialog's Items
                // takes that list. The dialog shows them for a single choice.
                IList aliases = new List<AlfaMSAlias>();
                for (int i = 0; i < msm.Aliases.Count; i++)
                {
                    aliases.Add(msm.Aliases[i]);
                }

                AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
                dlg.Items = aliases;
                dlg.MultiSelect = false;
                dlg.Text = "Select alias";
                dlg.ShowDialog(this);
                dlg.Dispose();
                // Nothing runs unless the dialog returned OK with at least one alias selected.
                if (dlg.DialogResult != System.Windows.Forms.DialogResult.OK || dlg.Selection.Count == 0)
                {
                    return;
                }
                Cursor = Cursors.WaitCursor;

                loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo((AlfaMSAlias)dlg.Selection[0]);

                AlfaMMUpdateManager updateManager = new AlfaMMUpdateManager(ms);
                updateManager.UpdateDBScheme(loginInfo);

                // Both checks are turned off before Start. The database may still carry an older
                // version, and that must not block the connection needed to fix it.
                ms.CheckDbCompatibility = false;
                ms.CheckProductVersion = false;
                ms.Start(loginInfo, true, true, false);


                // When the stored version text differs from the current AlfaDBVersion, the
                // ALFADBSYS table is dropped and DbInfo creates and writes its table again with
                // the new version.
                if (!ms.DB.DbInfo.DbVersion.Equals(AlfaDBVersion.Version.ToString()))
                {
                    ms.DB.DbInfo.DbVersion = AlfaDBVersion.Version.ToString();
                    ms.DB.DeleteTableIfExists("ALFADBSYS");
                    ms.DB.DbInfo.CreateTable();
                    ms.DB.DbInfo.Write();
                }

                // The model source is cleared after the upgrade, so this handler does not leave it
                // started.
                ms.Clear();

                Cursor = Cursors.Default;
                AlfaGui.ShowInfo(AlfaCore.Tr.Translate("The database scheme has been successfully updated to version ") + AlfaRunTimeEnv.AdbVersion.ToString());

            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Enables the set-lock item only when a database is open and this session does not already
        /// hold the lock. The release item below uses the opposite test, so at most one of the two
        /// is enabled.
        /// </summary>
        private void EnSetExclusiveLock(ToolStripItem anItem)
        {
            anItem.Enabled = (MS.DB != null) && !MS.DB.IsDBLocker;
        }

        private void EnReleaseExclusiveLock(ToolStripItem anItem)
        {
            anItem.Enabled = (MS.DB != null) && MS.DB.IsDBLocker;
        }

        /// <summary>
        /// Takes the exclusive lock in a fixed order: switch to the admin connection, then enter
        /// restricted mode, then set the lock. A message box and a tray balloon tell the user.
        /// </summary>
        private void OnTestSetExclusiveLock(object sender, System.EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                MS.DB.UseAsAdmin();
                MS.DB.SetRestrictedMode();
                MS.DB.SetDBLock();
                Cursor = Cursors.Default;
                AlfaGui.ShowInfo(AlfaCore.Tr.Translate("Database Lock has been set."));
                notifyIcon.ShowBalloonTip(10000, 
                    AlfaCore.Tr.Translate("Database lock has been set."),
                    AlfaCore.Tr.Translate("Tooltip Text"),
                    ToolTipIcon.Warning);
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Undoes the exclusive lock in the reverse order of setting it: release the lock, leave
        /// restricted mode, then go back to the user connection.
        /// </summary>
        private void OnTestReleaseExclusiveLock(object sender, System.EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                MS.DB.ReleaseDBLock("");
                MS.DB.ReleaseRestrictedMode();
                MS.DB.UseAsUser();
                Cursor = Cursors.Default;
                AlfaGui.ShowInfo(AlfaCore.Tr.Translate("Database lock has been released."));
                notifyIcon.ShowBalloonTip(10000, 
                    AlfaCore.Tr.Translate("Database lock has been released."), 
                    AlfaCore.Tr.Translate("Tooltip Text"),
                    ToolTipIcon.Info);
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(this, ex);
            }
        }

        private void OnResize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only MM_CHANGED events raise the tray balloon, and other event types are ignored. The
        /// balloon asks for 10000 ms, and clicking it opens the change view through
        /// OnNotifyIcon_BalloonTipClicked.
        /// </summary>
        private void OnMMChanged(Object sender, AlfaMMChangesEventArgs args)
        {
            if (args.Type == AlfaMMChangesEventTypes.MM_CHANGED)
            {
                notifyIcon.ShowBalloonTip(10000, AlfaCore.Tr.Translate("Meta-model has been changed"), 
                    AlfaCore.Tr.Translate("Click to view Meta-Model Changes"), 
                    ToolTipIcon.Warning);
            }
        }

        /// <summary>
        /// Restores the form from the tray, showing it and taking it out of the minimized state.
        /// </summary>
        private void OnNotifyIconDoubleClick(Object sender, System.EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// The tray menu is rebuilt each time it opens. Clearing it first means the two items and
        /// their Click handlers are never added twice. The locks on the icon and on the menu keep
        /// the rebuild from overlapping other code that locks the same objects.
        /// </summary>
        private void OnNotifyIcon_ContextMenuOpening(object sender, CancelEventArgs e)
        {
            lock (notifyIcon)
            {
                lock (notifyIconCntxMenu)
                {
                    notifyIconCntxMenu.Items.Clear();
                    notifyIconCntxMenu.Items.Add(AlfaCore.Tr.Translate("Reload Meta-Model")).Click += OnNotifyIcon_ReloadMM;
                    notifyIconCntxMenu.Items.Add(AlfaCore.Tr.Translate("Show Meta-Model Changes")).Click += OnNotifyIcon_ShowMMChanges;
                }
            }
        }

        /// <summary>
        /// Reloads the meta-model for the same user and alias. The login name is read before
        /// CanClose, and the reopen skips the password check, so it passes an empty password. If
        /// CanClose returns false, nothing is reloaded.
        /// </summary>
        private void OnNotifyIcon_ReloadMM(object sender, EventArgs e)
        {
            try
            {
                string login = MS.User.Name;
                if (CanClose())
                {
                    AlfaLoginInfo loginInfo = new AlfaLoginInfo(login, "");
                    loginInfo.Alias = MS.Alias;
                    loginInfo.IsCheckPassword = false;
                    OpenModelSource(loginInfo);
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// The menu item and the balloon click both open the change view from the tracker's
        /// StartTime, so both show the same range of changes.
        /// </summary>
        private void OnNotifyIcon_ShowMMChanges(object sender, EventArgs e)
        {
            OpenMMChangesView(mmChangesTracker.StartTime);
        }

        private void OnNotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            OpenMMChangesView(mmChangesTracker.StartTime);
        }

        /// <summary>
        /// Keeps at most one change-tracker document open. An open one is rescanned from the given
        /// time and brought to the front, and a new one is created only if none is found.
        /// </summary>
        private void OpenMMChangesView(DateTime aDateTime)
        {
            try
            {
                // Check if MMChangeTrackerView is already opened
                for (int i = 0; i < designManager.Documents.Count; i++)
                {
                    Control doc = (Control)designManager.Documents[i];
                    if (doc is AlfaMMChangeTrackerView)
                    {
                        ((AlfaMMChangeTrackerView)doc).Rescan(aDateTime);
                        designManager.SelectDocument(doc);
                        return;
                    }
                }

                // A new view is given its base object and rescanned before it is added to the
                // design manager, so it already holds data when it first appears.
                AlfaMMChangeTrackerView docView = new AlfaMMChangeTrackerView(designManager);
                docView.BaseObject = new DesignObjectInfo("", typeof(AlfaMMChangesTracker));
                docView.Rescan(aDateTime);
                designManager.AddDocument(docView);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Deletes everything below the given folder, depth first. For each subdirectory it clears
        /// the ReadOnly and Archive attributes, deletes its files, recurses into it, and then
        /// deletes the subdirectory. Files that sit directly in the given folder, and the folder
        /// itself, are left in place.
        /// </summary>
        private static void RemoveReadonlyFileAttribute(string folderToDelete)
        {
            DirectoryInfo topDirectory = new DirectoryInfo(folderToDelete);
            foreach (DirectoryInfo d in topDirectory.GetDirectories())
            {
                // The ReadOnly flag is cleared before each delete, because File.Delete and
                // Directory.Delete fail on read-only entries.
                File.SetAttributes(d.FullName, File.GetAttributes(d.FullName) & ~(FileAttributes.ReadOnly | FileAttributes.Archive));
                foreach (FileInfo f in d.GetFiles())
                {
                    File.SetAttributes(f.FullName, File.GetAttributes(f.FullName) & ~(FileAttributes.ReadOnly | FileAttributes.Archive));
                    // A file that cannot be deleted is logged and skipped, so one locked file does
                    // not stop the rest.
                    try
                    {
                        File.Delete(f.FullName);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                    }
                }
                // The recursion empties the subdirectory's own subfolders before it is deleted.
                RemoveReadonlyFileAttribute(d.FullName);

                try
                {
                    File.SetAttributes(d.FullName, File.GetAttributes(d.FullName) & ~(FileAttributes.ReadOnly | FileAttributes.Archive));
                    // A recursive delete removes anything the earlier steps left, and a failure
                    // here is only logged.
                    Directory.Delete(d.FullName, true);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Imports an XML file picked by the user through ARIS_Integrator. It clears the model,
        /// reads the file, and then creates classes, instances and diagrams in that order.
        /// </summary>
        private void CmArisIntegration(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "XML Files (*.xml)|*.xml";
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            ARIS_Integrator artool = new ARIS_Integrator(MS);
            try
            {
                DateTime end;
                DateTime begin = DateTime.Now;

                artool.ClearModel();

                end = DateTime.Now;
                // This span covers only ClearModel, measured from begin until just after the
                // clear.
                TimeSpan makeClearSpan = end.Subtract(begin);

                artool.ReadFromFile(openFileDialog.FileName);

                artool.CreateClasses();
                artool.CreateInstances();
                artool.CreateDiagrams();

                end = DateTime.Now;
                // The total runs from before ClearModel to after the diagrams. Both spans are cut
                // to whole seconds by the int cast, so 2.9 s shows as 2.
                TimeSpan dif = end.Subtract(begin);
                AlfaGui.ShowInfo(String.Format(Tr.Translate("Success in {0} seconds. XML file read time {1}."),
                    (int)dif.TotalSeconds, (int)makeClearSpan.TotalSeconds));

            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Opens the REST service dialog modally and disposes of it after it closes.
        /// </summary>
        private void OnTestRestService(object sender, EventArgs e)
        {
            RestServiceDlg dlg = new RestServiceDlg();
            dlg.ShowDialog();
            dlg.Dispose();
        }
    }
}
