/*
 * Developer form handlers for database maintenance: restoring a database, rescanning the relation
 * table and stored documents, checking the database scheme against a class model read from XML,
 * and recreating, rescanning, archiving or restoring object and context user settings. They also
 * cover building and updating help links, exporting editor control hints to Excel, and merging
 * property hints into property comments. Most handlers follow the same pattern: ask for
 * confirmation or a file, set a wait cursor, call one manager on the current model source MS, and
 * show any exception as an error box instead of letting it leave the handler.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaDesign;
using PrideRen;
using PrideRen.Excel;
using BellaTra;
using AlfaWin;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace EvlaVex
{
    public partial class AlfaDeveloperMainForm : Form
    {
        #region Handlers

        /// <summary>
        /// Takes one of two paths. If a model source is open (MS.DB set), it restores that database
        /// and then closes or reopens the model. Otherwise it lets the user pick a standalone
        /// alias, builds a temporary model source for it, restores, and clears that temporary
        /// source.
        /// </summary>
        private void OnRestoreDB(object sender, EventArgs ev)
        {
            try
            {
                // With an open database, BeforeRestoreDatabase runs before the restore dialog is
                // created, and it runs whether or not the admin switch below succeeds.
                if (MS.DB != null)
                {
                    // msCopy holds the reference MS has at this point; the user and connection
                    // checks after the dialog read through it.
                    MS.DB.BeforeRestoreDatabase();
                    //
                    AlfaModelSource msCopy = MS;

                    // A failed switch to the admin user is only written to the debug log, so the
                    // restore dialog is still shown under the current connection.
                    try { MS.DB.UseAsAdmin(); }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex); }  // необходимо использовать родительскую модель пользователем с правами администратора 
                    // lainfo is used only to reopen the model when the restore dialog reports
                    // RestartMSRequired.
                    AlfaLoginInfo  lainfo = null;
                    // In Developer mode with a logged-in user, the model is reopened as that user
                    // with the form's password; in every other case it is reopened with the
                    // system-administrator login info for the same alias.
                    if (devMode == DeveloperMode.Developer && msCopy.User != null)
                        lainfo = new AlfaLoginInfo(MS.Alias, MS.User.Name, password);
                    else
                        lainfo = AlfaLoginInfo.CreateSysAdminLoginInfo(MS.Alias);

                    //
                    using (AlfaDBRestoreDlg dlg = new AlfaDBRestoreDlg(new AlfaDBRestoreManager(MS.DB, devMode)))
                    {
                        // The dialog result is read only through dlg.Success and
                        // dlg.RestartMSRequired, not through the DialogResult returned here.
                        dlg.ShowDialog();

                        //закрывается модель, только если восстановление не выполнено и при этом пользовательское соединение не открытое
                        if (!dlg.Success && msCopy.DB.Connection.State != ConnectionState.Open)
                        {
                            // The return skips the restart branch, so a model closed here is not
                            // reopened.
                            this.CloseModelSource();
                            return;
                        }
                        if (dlg.RestartMSRequired) //если требуется обновить модель
                        {
                            // The model is closed before it is reopened with lainfo, so the old
                            // model source is released before the new one opens.
                            this.CloseModelSource();
                            this.OpenModelSource(lainfo);
                        }
                    }
                }
                else
                {
                    // No model is open, so the target database is chosen from the aliases read
                    // from the alias manager's XML.
                    AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
                    AlfaMSAliasManager  am  = new AlfaMSAliasManager();
                    am.ReadXml();
                    // Only standalone aliases are offered for selection.
                    dlg.Items = am.Aliases.GetStandaloneOnly();
                    dlg.ShowDialog(this);
                    dlg.Dispose();
                    //
                    IList list = dlg.Selection;
                    // Nothing happens when the dialog is cancelled or nothing is selected; only
                    // the first selected alias is used below.
                    if (dlg.DialogResult != DialogResult.OK || list.Count == 0) return;

                    // list[0] is the first selected alias; any further selections are ignored.
                    AlfaMSAlias al = (AlfaMSAlias)list[0];

                    // Outside Developer mode the user must enter database credentials; cancelling
                    // that dialog returns null and the restore is abandoned.
                    if (devMode != DeveloperMode.Developer)
                    {
                        AlfaLoginInfo info = GetUserLoginInfo(al);
                        if (info == null) return;
                   
                        // The credentials are written to a clone, not to the alias object that
                        // came from the selection list.
                        al                          = (AlfaMSAlias)al.Clone();
                        al.DatabaseUserName         = info.Username;
                        al.DatabaseUserPassword     = info.Password;
                    }

                    
                    // A temporary model source is built just for this restore; it is never
                    // assigned to MS.
                    AlfaModelSource ams = new AlfaModelSource(true);
                    ams.AlfaProduct         = devMode == DeveloperMode.Developer ? AlfaProducts.Developer : AlfaProducts.Developer;
                    // Database-compatibility and product-version checks are switched off on the
                    // temporary source, and the database's compatibility and lock checks are
                    // switched off below, all before the connection is opened.
                    ams.CheckDbCompatibility = false;
                    ams.CheckProductVersion  = false;
                    ams.Alias               = al;
                    ams.ServiceProvider     = serviceProvider;                    
                    // GetRequiredService throws if no IApplicationUniqueIDProvider is registered;
                    // the outer catch then shows that message.
                    String _appId = serviceProvider.GetRequiredService<AlfaCore.Infrastructure.IApplicationUniqueIDProvider>().ApplicationUniqueID;
                    AlfaDatabase adb        = AlfaDatabase.CreateDatabaseObject(al, _appId);
                    //
                    adb.IsDatabaseCompatibilityCheckRequired    = false;
                    adb.IsDatabaseLockCheckRequired             = false;
                    // The database and the temporary model source are linked both ways before the
                    // connection is opened.
                    ams.DB                  = adb;  
                    adb.ModelSource         = ams;
                    adb.OpenBriritorConnection(true); //нужно залогиниться, чтобы работала проверка на предмет блокировки (Check EC manager locking - пользователь предварительно должен быть под другим логином)
                    // The finally block clears the temporary model source even if
                    // BeforeRestoreDatabase or the dialog throws; the exception then reaches the
                    // outer catch.
                    try
                    {
                        adb.BeforeRestoreDatabase();
                        using (AlfaDBRestoreDlg dlg = new AlfaDBRestoreDlg(new AlfaDBRestoreManager(ams.DB, devMode)))
                            dlg.ShowDialog();
                    }
                    finally { ams.Clear(); }
                }
            }
            catch (Exception e)
            {
                // Any failure in either branch ends as an error box with the exception message;
                // nothing is rethrown.
                AlfaGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Shows a login dialog for database credentials only, with the alias selector hidden, an
        /// empty user name allowed and user-name case kept. Returns the same info object the dialog
        /// was given when the user presses OK, or null otherwise.
        /// </summary>
        private AlfaLoginInfo GetUserLoginInfo(AlfaMSAlias anAlias)
        {
            AlfaLoginInfo info = new AlfaLoginInfo();
            AlfaLoginDlg dlg = new AlfaLoginDlg(info, devMode);
            dlg.ShowAliasSelector = false;
            dlg.EnableEmptyUserName = true;
            dlg.FillUserNameOnShow = false;
            // The user-name field is captioned as a database user name, because these credentials
            // are written to the alias's DatabaseUserName and DatabaseUserPassword.
            dlg.UserNameControlCaption = Tr.Translate("Database User Name");
            dlg.CaseSensitiveUserName = true;
            DialogResult diar = dlg.ShowDialog(this);
            dlg.Dispose();

            // Any result other than OK, including closing the window, counts as a cancel.
            if (diar != DialogResult.OK) return null;
            else return info;
        }

        ///<summary> Виконує переіндексацію таблиці ідентифікаторів зв'язків. </summary>
        private void OnRescanRelationTable(object sender, EventArgs ev)
        {
            // Answering No returns before any transaction is started.
            if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to rescan relation table?\r\nDepending on the size of the table, this may take some time.")))
                return;

            AlfaRelationManager relman = MS.DB.CreateRelationManager();

            // The rescan runs inside a transaction that the finally block always ends; it commits
            // only if RescanRelations returned and the info box was shown.
            MS.DB.StartTransaction();

            // commit stays false on any exception, so EndTransaction(false) is called for a failed
            // rescan.
            Boolean commit = false;
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // RescanRelations returns the number of relations it deleted; that number is shown
                // to the user.
                Int32 deletedRelationCount = relman.RescanRelations();
                AlfaGui.ShowInfo(String.Format("Relations table is rescaned. {0} relations have been deleted", deletedRelationCount));

                commit = true;
            }
            catch (Exception e)
            {
                // The cursor is reset before the error box so the box is not shown under the wait
                // cursor; the finally block resets it again.
                Cursor.Current = System.Windows.Forms.Cursors.Default;
                AlfaGui.ShowError(e.Message);
            }
            finally
            {
                MS.DB.EndTransaction(commit);
                Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Rescans stored documents through MS.DocManager after confirmation and reports how many
        /// BINDATA records were deleted.
        /// </summary>
        private void OnRescanIDocuments(object sender, EventArgs ev)
        {
            if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to rescan the documents?\r\n Depending on the number of documents, this may take some time.")))
                return;
            // deletedCount starts at 0, so the closing message still has a value after
            // RescanDocuments throws; in that case the error box comes first and the info box then
            // reports 0.
            Int32 deletedCount = 0;
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                deletedCount = MS.DocManager.RescanDocuments();
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
            Cursor.Current = System.Windows.Forms.Cursors.Default;
            AlfaGui.ShowInfo(String.Format(Tr.Translate("{0} BINDATA records have been deleted"), deletedCount));

        }

        ///<summary>Обработчик события нажатия кнопки <b>Assembly scheme from XML document</b>.</summary>
        private void OnCheckSchemeFromXml(object sender, EventArgs ev)
        {
            // The class model is read from the chosen XML file and the database scheme is then
            // checked against it.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "XML Files (*.xml)|*.xml";
            if (dlg.ShowDialog() != DialogResult.OK) return;

            // A separate model source is built around the current database so that the XML class
            // model does not replace the classes in MS.
            AlfaModelSource ms = new AlfaModelSource(true);
            ms.AlfaProduct = devMode == DeveloperMode.Developer ? AlfaProducts.Developer : AlfaProducts.Developer;
            ms.DB = MS.DB;
            // The database's own ModelSource is swapped to the new source for the check and
            // restored in finally; the early return after a read error also goes through finally.
            var prevModelSource = ms.DB.ModelSource;
            ms.DB.ModelSource = ms;
            try
            {
                AlfaMetaModel mm = new AlfaMetaModel(ms);
                try { mm.ReadXml(dlg.FileName); }
                catch (Exception ex) { AlfaGui.ShowError(ex.Message); return; }

                // The class count shown is taken from ms.Classes after the XML has been read.
                AlfaGui.ShowInfo(String.Format(Tr.Translate("{0} classes in class model"), ms.Classes.Count));

                CheckDbScheme(ms);
            }
            finally { MS.DB.ModelSource = prevModelSource; }

        }

        /// <summary>
        /// Compares a model source's class model with the database through DBSchemeManager, writes
        /// the result to an HTML file the user picks, and opens that file. Cancelling the save
        /// dialog discards the result.
        /// </summary>
        private void CheckDbScheme(AlfaModelSource aMS)
        {
            // Refresh repaints the form before the check starts.
            this.Refresh();
            try
            {
                // The wait cursor is set on the form and is reset both after the check and in the
                // catch block.
                this.Cursor = Cursors.WaitCursor;
                AlfaDataSet ds = new DBSchemeManager(aMS).CheckClassModel();
                this.Cursor = Cursors.Default;

                SaveFileDialog fileDlg = new SaveFileDialog();
                fileDlg.Filter = "HTML files (*.html)|*.html";
                DialogResult diar = fileDlg.ShowDialog(this);
                fileDlg.Dispose();
                if (diar != DialogResult.OK) return;

                String fileName = fileDlg.FileName;

                PORenderSettings rs = new PORenderSettings();
                // The HTML writer is given MS, not the model source passed in, even when the check
                // ran against a model source built from XML.
                AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(MS, rs);
                writer.WriteHtml(fileName, ds);

                // With UseShellExecute set, starting a process on the HTML file opens it in the
                // program registered for that file type.
                Process pr = new Process();
                pr.StartInfo.RedirectStandardOutput = false;
                pr.StartInfo.FileName = fileName;
                pr.StartInfo.UseShellExecute = true;
                pr.Start();
                pr.Dispose();
            }
            catch (Exception e)
            {
                this.Cursor = Cursors.Default;
                AlfaGui.ShowError(e.Message);
            }
        }

        ///<summary>Обработчик события нажатия кнопки <b>Recreate</b>.</summary>
        private void OnObjCnfRecreate(object sender, System.EventArgs ev)
        {
            // Asks for confirmation first, because Recreate removes every stored user object
            // setting.
            if (AlfaGui.ShowWarningYesNo(Tr.Translate("All user object settings will be removed. Would you like to proceed?")))
            {
                try
                {
                    ((AlfaConfigurationManager)new AlfaCore.AlfaPOConfigurationManager(MS)).Recreate();
                    AlfaGui.ShowInfo(Tr.Translate("The creation action is complete."));
                }
                catch (Exception e)
                {
                    Cursor.Current = Cursors.Default;
                    AlfaGui.ShowError(e.Message);
                }
            }
        }

        ///<summary>Обработчик события нажатия кнопки <b>Rescan</b>.</summary>
        private void OnObjCnfRescan(object sender, System.EventArgs ev)
        {
            // Rescan returns the number of entries it deleted; that count is shown to the user.
            try
            {
                Int32 deleted = ((AlfaConfigurationManager)new AlfaCore.AlfaPOConfigurationManager(MS)).Rescan();
                AlfaGui.ShowInfo(String.Format(Tr.Translate("Rescan completed. {0} entries have been deleted."), deleted));
            }
            catch (Exception e)
            {
                Cursor.Current = Cursors.Default;
                AlfaGui.ShowError(e.Message);
            }
        }

        ///<summary>Обработчик события нажатия кнопки <b>Archive to XML document</b>.</summary>
        private void OnObjCnfArchive(object sender, System.EventArgs ev)
        {
            // Writes the object user settings stored in the database to an XML file the user
            // chooses.
            try
            {
                using SaveFileDialog dialog = new()
                {
                    Filter = "XML Files |*.xml",
                    InitialDirectory = Directory.GetCurrentDirectory()
                };
                // A cancelled dialog returns inside the try, and the using declaration still
                // disposes the dialog.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                ((AlfaConfigurationManager)new AlfaCore.AlfaPOConfigurationManager(MS)).ReadFromDBToXml(dialog.FileName);
                AlfaGui.ShowInfo(Tr.Translate("Archive is complete."));
            }
            catch (Exception e)
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;
                AlfaGui.ShowError(e.Message);
            }
        }

        ///<summary>Обработчик события нажатия кнопки <b>Restore from XML document</b>.</summary>
        private void OnObjCnfRestore(object sender, System.EventArgs ev)
        {
            // Loads object user settings from an XML file back into the database.
            try
            {
                using OpenFileDialog dialog = new()
                {
                    Filter = "XML Files |*.xml",
                    InitialDirectory = Directory.GetCurrentDirectory()
                };
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // WriteToDBFromXml returns false when the file does not hold valid object user
                // settings; that case is reported as an error without an exception.
                if (((AlfaConfigurationManager)new AlfaCore.AlfaPOConfigurationManager(MS)).WriteToDBFromXml(dialog.FileName))
                    AlfaGui.ShowInfo(Tr.Translate("The database has been successfully restored."));
                else
                    AlfaGui.ShowError(Tr.Translate("The file does not contain valid object user settings data. No action has been performed."));
            }
            catch (Exception e)
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;
                AlfaGui.ShowError(e.Message);
            }
        }

        ///<summary>Обработчик события нажатия кнопки <b>Recreate</b>.</summary>
        private void OnCntxSettingsRecreate(object sender, System.EventArgs ev)
        {
            // Same as the object-settings Recreate, but through AlfaContextInstancesManager, so it
            // removes user context settings.
            if (AlfaGui.ShowWarningYesNo(Tr.Translate("All user context settings will be removed. Would you like to proceed?")))
            {
                try
                {
                    ((AlfaConfigurationManager)new AlfaContextInstancesManager(MS)).Recreate();
                    AlfaGui.ShowInfo(Tr.Translate("The creation action is complete."));
                }
                catch (Exception e)
                {
                    Cursor.Current = Cursors.Default;
                    AlfaGui.ShowError(e.Message);
                }
            }
        }

        ///<summary>Обработчик события нажатия кнопки <b>Rescan</b>.</summary>
        private void OnCntxSettingsRescan(object sender, System.EventArgs ev)
        {
            try
            {
                // Rescan returns the number of context-setting entries it deleted.
                Int32 deleted = ((AlfaConfigurationManager)new AlfaContextInstancesManager(MS)).Rescan();
                AlfaGui.ShowInfo(String.Format(Tr.Translate("Rescan completed. {0} entries have been deleted."), deleted));
            }
            catch (Exception e)
            {
                Cursor.Current = Cursors.Default;
                AlfaGui.ShowError(e.Message);
            }
        }

        ///<summary>Обработчик события нажатия кнопки <b>Archive to XML document</b>.</summary>
        private void OnCntxSettingsArchive(object sender, System.EventArgs ev)
        {
            // Writes user context settings to XML; the filter text is translated here, unlike the
            // object-settings archive.
            try
            {
                using SaveFileDialog dialog = new()
                {
                    Filter = Tr.Translate("XML Files") + " |*.xml",
                    InitialDirectory = Directory.GetCurrentDirectory()
                };
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                ((AlfaConfigurationManager)new AlfaCore.AlfaContextInstancesManager(MS)).ReadFromDBToXml(dialog.FileName);
                AlfaGui.ShowInfo(Tr.Translate("Archive is complete."));
            }
            catch (Exception e)
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;
                AlfaGui.ShowError(e.Message);
            }
        }

        ///<summary>Обработчик события нажатия кнопки <b>Restore from XML document</b>.</summary>
        private void OnCntxSettingsRestore(object sender, System.EventArgs ev)
        {
            try
            {
                using OpenFileDialog dialog = new()
                {
                    Filter = Tr.Translate("XML Files") + " |*.xml",
                    InitialDirectory = Directory.GetCurrentDirectory()
                };
                // A cancelled dialog returns before any manager is created.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // A false result means the file does not hold valid user context settings, and
                // nothing is written.
                if (((AlfaConfigurationManager)new AlfaCore.AlfaContextInstancesManager(MS)).WriteToDBFromXml(dialog.FileName))
                    AlfaGui.ShowInfo(Tr.Translate("The database has been successfully restored."));
                else
                    AlfaGui.ShowError(Tr.Translate("The file does not contain valid user context settings data. No action has been performed."));
            }
            catch (Exception e)
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;
                AlfaGui.ShowError(e.Message);
            }
        }

        ///<summary>Обработчик события нажатия кнопки <b>Create XML Document</b> ('Create help XML document').</summary>
        private void OnCreateHelpXmlDoc(object sender, System.EventArgs ev)
        {
            try
            {
                // The file name is copied before the dialog is disposed and is then passed to the
                // help manager.
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "XML Files (*.xml)|*.xml";
                if (dlg.ShowDialog() != DialogResult.OK) return;

                String fileName = dlg.FileName;
                dlg.Dispose();

                // The help manager works over both trees, appTree and pmTree, and writes one help
                // XML document from them.
                AlfaHelpFilesManager manager = new AlfaHelpFilesManager(appTree, pmTree);
                manager.CreateXmlHelpDocument(fileName);
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }

        ///<summary>Обработчик события нажатия кнопки <b>Get help content directory</b> ('Update help links from help content path').</summary>
        private void OnUpdateHelpLinksFromHelpContentPath(object sender, System.EventArgs ev)
        {
            try
            {
                // The folder dialog is disposed on both the cancel path and the OK path.
                FolderBrowserDialog folderDlg = new FolderBrowserDialog();

                if (folderDlg.ShowDialog() != DialogResult.OK)
                {
                    folderDlg.Dispose();
                    return;
                }
                String folder = folderDlg.SelectedPath;
                folderDlg.Dispose();

                Cursor.Current = Cursors.WaitCursor;
                AlfaHelpFilesManager man = new AlfaHelpFilesManager(appTree, pmTree);
                // UpdateHtmlHelpLinks takes the chosen help-content folder; both trees are then
                // rescanned so they show the updated links.
                man.UpdateHtmlHelpLinks(folder);

                pmTree.RescanTree(null);
                appTree.RescanTree("");
                // MS.ExpandManager is flagged as changed after the links are updated.
                MS.ExpandManager.Changed = true;
                Cursor.Current = Cursors.Default;
                AlfaGui.ShowInfo(Tr.Translate("The help links have been successfully updated"));
            }
            catch (Exception e)
            {
                this.Cursor = Cursors.Default;
                AlfaGui.ShowError(e.Message);
            }
        }


        /// <summary>
        /// Appends the hint of each Protected property to its comment after confirmation, through
        /// MergeCommentAndHint.
        /// </summary>
        private void OnMergePropertyCommentsAndHintProtected(object sender, EventArgs ev)
        {
            try
            {
                if (!AlfaGui.ShowWarningYesNo("Are you sure you want to merge the comment and hint of Protected properties?"))
                {
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;

                this.MergeCommentAndHint(AlfaAccessibility.Protected);

                AlfaGui.ShowInfo("Operation finished.");
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
            finally
            {
                // The finally block resets the form's Cursor property, while the try block set
                // Cursor.Current.
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same as the Protected merge, but for Public properties.
        /// </summary>
        private void OnMergePropertyCommentsAndHintPublic(object sender, EventArgs ev)
        {
            try
            {
                if (!AlfaGui.ShowWarningYesNo("Are you sure you want to merge the comment and hint of Public properties?"))
                {
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;

                this.MergeCommentAndHint(AlfaAccessibility.Public);

                AlfaGui.ShowInfo("Operation finished.");
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Asks for an .xls or .xlsx file name and exports the hints of Private editor controls to
        /// it.
        /// </summary>
        private void OnExportPrivateEditorHints(object sender, EventArgs ev)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                SaveFileDialog fileDlg = new SaveFileDialog();

                fileDlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" +
                                 Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
                DialogResult diar = fileDlg.ShowDialog();
                fileDlg.Dispose();
                // A cancelled dialog returns through finally, which resets the cursor.
                if (diar != DialogResult.OK) return;

                Refresh();
                String fileName = fileDlg.FileName;

                // ExportEditorHints catches its own errors and shows them with a stack trace, so
                // the catch below only sees errors from the dialog.
                ExportEditorHints(AlfaAccessibility.Private, fileName);
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same as the Private export, but for Public editor controls.
        /// </summary>
        private void OnExportPublicEditorHints(object sender, EventArgs ev)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                SaveFileDialog fileDlg = new SaveFileDialog();

                fileDlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" +
                                 Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
                DialogResult diar = fileDlg.ShowDialog();
                fileDlg.Dispose();
                if (diar != DialogResult.OK) return;

                Refresh();
                String fileName = fileDlg.FileName;

                ExportEditorHints(AlfaAccessibility.Public, fileName);
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void OnOpenClearPublicEditorHints(object sender, EventArgs ev)
        {
            try
            {
                // The clearing itself is done by ClearEditorHintsDlg, which is given MS and the
                // Public accessibility.
                using (var dlg = new ClearEditorHintsDlg(MS, AlfaAccessibility.Public))
                    dlg.ShowDialog(this);
            }
            catch (Exception e)
            {
                // This overload takes the form and the exception itself rather than only the
                // message.
                AlfaGui.ShowError(this, e);
            }
        }

        private void OnOpenClearPrivateEditorHints(object sender, EventArgs ev)
        {
            try
            {
                // Same dialog as above, limited to Private editor controls.
                using (var dlg = new ClearEditorHintsDlg(MS, AlfaAccessibility.Private))
                    dlg.ShowDialog(this);
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(this, e);
            }
        }

        /// <summary>
        /// Same as the Protected merge, but for Private properties.
        /// </summary>
        private void OnMergePropertyCommentsAndHintPrivate(object sender, EventArgs ev)
        {
            try
            {
                if (!AlfaGui.ShowWarningYesNo("Are you sure you want to merge the comment and hint of Private properties?"))
                {
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;

                this.MergeCommentAndHint(AlfaAccessibility.Private);

                AlfaGui.ShowInfo("Operation finished.");
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        #endregion

        /// <summary>
        /// Builds a table with one row for each edit-view control that has the given accessibility,
        /// is bound to a property and is not of a presentation subtype. It then sorts the rows,
        /// puts a header row on top and exports the table to Excel.
        /// </summary>
        private void ExportEditorHints(AlfaAccessibility acc, String fileName)
        {
            try
            {
                AlfaDataSet ds = new AlfaDataSet();
                ds.ModelSource = MS;
                ds.AddColumn("EditorName", AlfaValueType.String, true);
                ds.AddColumn("EditorCaption", AlfaValueType.String);
                ds.AddColumn("ControlName", AlfaValueType.String, true);
                ds.AddColumn("ControlCaption", AlfaValueType.String);
                ds.AddColumn("ClassName", AlfaValueType.String);
                ds.AddColumn("Property", AlfaValueType.String);
                ds.AddColumn("ControlHint", AlfaValueType.String);

                // presentations lists the control subtypes that are left out of the export.
                AlfaStrArray presentations = AlfaViewDef.PresentationSubTypes();
                for (Int32 I = 0; I < MS.ViewManager.EditViews.Count; I++)
                {
                    AlfaViewDef           ed       = MS.ViewManager.EditViews[I];
                    AlfaControlDefArray   controls = ed.GetAllControls();

                    // Example: an edit view with three Private controls—one bound to a property,
                    // one of a presentation subtype, one with no property name—gives one row for
                    // acc Private and none for acc Public.
                    for (Int32 J = 0; J < controls.Count; J++)
                        if (controls[J].Accessibility == acc)
                        {
                            if (String.IsNullOrEmpty(controls[J].SubType) || !presentations.Contains(controls[J].SubType))
                            {
                                if (!String.IsNullOrEmpty(controls[J].PropertyName))
                                {
                                    // Each new row is appended at the end, so ds.Count - 1
                                    // addresses it.
                                    ds.AddEmptyRow();
                                    ds.PutValue(ds.Count - 1, "EditorName", ed.Name);
                                    ds.PutValue(ds.Count - 1, "EditorCaption", ed.Caption);
                                    ds.PutValue(ds.Count - 1, "ControlName", controls[J].Name);
                                    ds.PutValue(ds.Count - 1, "ControlCaption", controls[J].Caption);
                                    ds.PutValue(ds.Count - 1, "ClassName", ed.ClassName);
                                    ds.PutValue(ds.Count - 1, "Property", controls[J].PropertyName);
                                    ds.PutValue(ds.Count - 1, "ControlHint", controls[J].Hint);
                                }
                            }
                        }
                }

                // The sort runs before the header row is inserted, so the header stays first
                // instead of being sorted among the data.
                ds.Sort();
                // Row 0 is filled with the column names themselves, giving the exported sheet a
                // header line.
                ds.InsertRow(0);
                ds.PutValue(0, "EditorName", "EditorName");
                ds.PutValue(0, "EditorCaption", "EditorCaption");
                ds.PutValue(0, "ControlName", "ControlName");
                ds.PutValue(0, "ControlCaption", "ControlCaption");
                ds.PutValue(0, "ClassName", "ClassName");
                ds.PutValue(0, "Property", "Property");
                ds.PutValue(0, "ControlHint", "ControlHint");

                AlfaExcelExport export = new AlfaExcelExport();
                export.Export(fileName, ds, false);

                AlfaGui.ShowInfo(String.Format(Tr.Translate("File {0} has been created."), fileName));
            }
            catch (Exception e)
            {
                // Errors are shown with the stack trace as well as the message, and are not
                // rethrown to the calling handler.
                AlfaGui.ShowError(e.Message + "\r\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// For each global property of every class with the given accessibility and a non-empty
        /// hint, appends the hint to the comment. The changes are saved once at the end.
        /// </summary>
        private void MergeCommentAndHint(AlfaAccessibility acc)
        {
            // MS.Classes is walked directly, so properties are changed in the live class model.
            foreach (AlfaClass cls in MS.Classes)
            {
                foreach (AlfaProperty prop in cls.GlobalProperties)
                {
                    if (prop.Accessibility == acc)
                    {
                        if (!String.IsNullOrEmpty(prop.Hint))
                        {
                            // An empty or null comment skips the punctuation step, and the +=
                            // below then makes the comment equal to the hint.
                            if (!String.IsNullOrEmpty(prop.Comment))
                            {
                                // A comment that already appears inside the hint is left alone, so
                                // comment "Name" with hint "Name of the item" is skipped. A comment
                                // that already contains the hint is left alone too, so running the
                                // merge again does not append the hint a second time.
                                if (prop.Hint.Contains(prop.Comment) || prop.Comment.Contains(prop.Hint))
                                {
                                    // The skipped property leaves its class unmarked, so a pass
                                    // where every property is skipped changes nothing.
                                    continue;
                                }
                                else
                                {
                                    // Example: comment "Customer id " becomes "Customer id" and
                                    // then "Customer id."; comment "Total. " already ends with a
                                    // period after TrimEnd and keeps its trailing space.
                                    if (!prop.Comment.TrimEnd().EndsWith("."))
                                    {
                                        if (prop.Comment.EndsWith(" "))
                                            prop.Comment = prop.Comment.TrimEnd();
                                        prop.Comment += ".";
                                    }

                                    // A single space separates the comment from the hint, so
                                    // "Customer id." plus hint "Links to client" gives "Customer
                                    // id. Links to client".
                                    if (!prop.Comment.EndsWith(" "))
                                        prop.Comment += " ";
                                }
                            }

                            prop.Comment += prop.Hint;
                            
                            // Both the class and the class-model manager are flagged so the save
                            // below writes the change.
                            cls.Changed = true;
                            MS.ExpandManager.ClassModelManager.ClassChanged = true;
                        }
                    }
                }
            }

            // SaveChanges runs whenever the ClassChanged flag is set, including when it was
            // already set before this pass.
            if (MS.ExpandManager.ClassModelManager.ClassChanged)
                MS.ExpandManager.SaveChanges(null);
        }
    }
}
