/*
 * Event handlers of the main designer form for meta-model maintenance. They reload the model
 * source, refresh configuration texts and translations, export explorer images, apply
 * master-database updates, build extension update files, and choose workspaces, tags and the
 * design culture. Most handlers work on the form's MS model source and the design tree container,
 * show a wait cursor during the work, and pass any exception to AlfaGui.ShowError. A culture
 * change goes from the menu items built in InitCultures through SetCurrentCulture(ToolStripItem)
 * to SetCurrentCulture(int), which switches MS and then refreshes every view. The master update
 * runs in two stages linked by a history entry: the entry is created as Started, and after the
 * update dialog it is marked Finished or Error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

using AlfaCore;
using PrideRen;
using BellaTra;
using AlfaDesign;
using ZendeLin;
using QuanoLix;
using System.Collections;
using AlfaCore.Design;
using System.IO;
using System.Linq;
using ZentaTro;

namespace EvlaVex
{
    public partial class AlfaDeveloperMainForm : System.Windows.Forms.Form
    {
        #region Utils
        private void OnGenerateUserHash(object sender, System.EventArgs e)
        {
            // The dialog is modal, so Dispose runs only after the user has closed it.
            GenerateUserHashForm dlg = new GenerateUserHashForm(MS);
            dlg.ShowDialog();
            dlg.Dispose();
        }
        private void OnTestHttpClient(object sender, System.EventArgs e)
        {
            AlfaHttpClientDlg dlg = new AlfaHttpClientDlg();
            dlg.ShowDialog();
            dlg.Dispose();
        }

        /// <summary>
        /// Reloads the meta-model by closing the model source and reopening it with a new login
        /// info, once the user confirms.
        /// </summary>
        private void OnRereadMM(object sender, System.EventArgs e)
        {
            try
            {
                if (!AlfaGui.ShowInfoYesNo(Tr.Translate("Are you sure that you want to reload the meta-model?"), Tr.Translate("Meta-Model")))
                    return;

                AlfaLoginInfo aLoginInfo = null;

                // In Expand mode with a logged-in user, the reopen uses that user's name and the
                // form's password field. In every other case it uses a system-admin login for the
                // same alias.
                if (devMode == DeveloperMode.Expand && AlfaRunTimeEnv.ModelSource.User != null)
                    aLoginInfo = new AlfaLoginInfo(MS.Alias, AlfaRunTimeEnv.ModelSource.User.Name, password);
                else
                    aLoginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(MS.Alias);

                // The login info is built before the close, so it takes the user name from the
                // source that is still open.
                CloseModelSource();
                // Set after either branch, so both the user login and the system-admin login
                // reopen without a password check.
                aLoginInfo.IsCheckPassword = false;
                OpenModelSource(aLoginInfo);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// After its own confirmation prompt, this handler runs the same close-and-reopen sequence
        /// as OnRereadMM.
        /// </summary>
        private void OnClearMMChanges(object sender, System.EventArgs e)
        {
            try
            {
                if (!AlfaGui.ShowInfoYesNo(Tr.Translate("Are you sure that you want to clear the meta-model changes?"), Tr.Translate("Meta-Model")))
                    return;

                AlfaLoginInfo aLoginInfo = null;

                if (devMode == DeveloperMode.Expand && AlfaRunTimeEnv.ModelSource.User != null)
                    aLoginInfo = new AlfaLoginInfo(MS.Alias, AlfaRunTimeEnv.ModelSource.User.Name, password);
                else
                    aLoginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(MS.Alias);

                CloseModelSource();
                aLoginInfo.IsCheckPassword = false;
                OpenModelSource(aLoginInfo);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        #endregion
        private void OnTestRest(object sender, System.EventArgs e)
        {
        }

        #region Translations

        /// <summary>
        /// Refreshes report configuration texts for one culture. The culture comes from the clicked
        /// menu item's Tag.
        /// </summary>
        public void OnUpdateReportConfigTexts(object sender, System.EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                AlfaMMCulture aCulture = null;

                // If the sender is not an AlfaDesignMenuItem, or its Tag is not an AlfaMMCulture,
                // aCulture stays null and null is passed to the manager.
                if (sender is AlfaDesignMenuItem)
                    aCulture = ((AlfaDesignMenuItem)sender).Tag as AlfaMMCulture;
                // The manager reports problems by returning text, not by throwing. A null or empty
                // string counts as success, and any other text is shown as an error.
                string anErrorString = MS.ReportManager.UpdateConfigTexts(aCulture);

                if (string.IsNullOrEmpty(anErrorString))
                    AlfaGui.ShowInfo(Tr.Translate("Report configuration texts updated."));
                else
                    AlfaGui.ShowError(anErrorString);
            }
            catch (Exception aException)
            {
                AlfaGui.ShowError(this, aException);
            }
            finally
            {
                // In the finally block, so the cursor is reset even when the manager throws.
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Works like OnUpdateReportConfigTexts, but goes through the publication manager.
        /// </summary>
        public void OnUpdatePublicationConfigTexts(object sender, System.EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                AlfaMMCulture aMMCulture = null;

                if (sender is AlfaDesignMenuItem)
                    aMMCulture = ((AlfaDesignMenuItem)sender).Tag as AlfaMMCulture;
                string aMsg = MS.PublicationManager.UpdateConfigTexts(aMMCulture);

                if (string.IsNullOrEmpty(aMsg))
                    AlfaGui.ShowInfo(Tr.Translate("Publication configuration texts updated."));
                else
                    AlfaGui.ShowError(aMsg);
            }
            catch (Exception aException)
            {
                AlfaGui.ShowError(this, aException);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Works like OnUpdateReportConfigTexts, but goes through the workflow manager.
        /// </summary>
        public void OnUpdateWorkflowConfigTexts(object sender, System.EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                AlfaMMCulture aCulture = null;

                if (sender is AlfaDesignMenuItem)
                    aCulture = ((AlfaDesignMenuItem)sender).Tag as AlfaMMCulture;

                string aMsg = MS.WorkflowManager.UpdateConfigTexts(aCulture);

                if (string.IsNullOrEmpty(aMsg))
                    AlfaGui.ShowInfo(Tr.Translate("Workflow configuration texts updated."));
                else
                    AlfaGui.ShowError(aMsg);
            }
            catch (Exception aException)
            {
                AlfaGui.ShowError(this, aException);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Always passes a null culture. The menu-driven handlers pass the same value when the
        /// sender carries no culture.
        /// </summary>
        public void OnUpdateReportXmlConfigTexts(object sender, System.EventArgs e) {
            try {
                Cursor = Cursors.WaitCursor;

                // The returned string follows the same rule: empty means success, and anything
                // else is the error text.
                string aMsg = MS.ReportManager.UpdateConfigTexts(null);

                if (string.IsNullOrEmpty(aMsg))
                    AlfaGui.ShowInfo(Tr.Translate("Report configuration texts updated in xml definition."));
                else
                    AlfaGui.ShowError(aMsg);
            } catch (Exception aException) {
                AlfaGui.ShowError(this, aException);
            } finally {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same as OnUpdateReportXmlConfigTexts, for publications.
        /// </summary>
        public void OnUpdatePublicationXmlConfigTexts(object sender, System.EventArgs e) {
            try {
                Cursor = Cursors.WaitCursor;

                string aMsg = MS.PublicationManager.UpdateConfigTexts(null);

                if (string.IsNullOrEmpty(aMsg))
                    AlfaGui.ShowInfo(Tr.Translate("Publication configuration texts updated in xml definition."));
                else
                    AlfaGui.ShowError(aMsg);
            } catch (Exception aException) {
                AlfaGui.ShowError(this, aException);
            } finally {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same as OnUpdateReportXmlConfigTexts, for workflows.
        /// </summary>
        public void OnUpdateWorkflowXmlConfigTexts(object sender, System.EventArgs e) {
            try {
                Cursor = Cursors.WaitCursor;

                string aMsg = MS.WorkflowManager.UpdateConfigTexts(null);

                if (string.IsNullOrEmpty(aMsg))
                    AlfaGui.ShowInfo(Tr.Translate("Workflow configuration texts updated in xml definition."));
                else
                    AlfaGui.ShowError(aMsg);
            } catch (Exception aException) {
                AlfaGui.ShowError(this, aException);
            } finally {
                Cursor = Cursors.Default;
            }
        }

        private void OnUpdateWorkflowtranslations(object sender, System.EventArgs e)
        {
            try
            {
                // The two updates run in this order. If the first one throws, the second is
                // skipped and only the error is shown.
                MS.WorkflowManager.UpdateTranslation();
                MS.WorkflowManager.UpdateWorkflowTranslation();
                AlfaGui.ShowInfo(Tr.Translate("The translated strings available for workflow templates, workflow steps, workflow step actions, and pre- and post-conditions have been updated for all workflow templates."));
            }
            catch (Exception aException)
            {
                AlfaGui.ShowError(this, aException);
            }
        }
        #endregion
        /// <summary>
        /// Writes the image list of each AlfaDesignExplorer in the design tree into a subfolder of
        /// a folder the user picks.
        /// </summary>
        private void OnExportDesginerTreeImages(object sender, System.EventArgs e)
        {
            try
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                dialog.ShowNewFolderButton = true;

                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                Cursor = Cursors.WaitCursor;

                string exportDirPath = dialog.SelectedPath; 
                
                // Items that are not AlfaDesignExplorer instances are skipped.
                for (int i = 0; i < designTreeContainer.Items.Count; i++)
                {
                    if (designTreeContainer.Items[i] is AlfaDesign.AlfaDesignExplorer)
                    {
                        AlfaDesign.AlfaDesignExplorer aExplorer = (AlfaDesign.AlfaDesignExplorer)designTreeContainer.Items[i];

                        // Each folder is named after the explorer's runtime type. For example, an
                        // explorer of type FooExplorer writes into <selected>\FooExplorer, and two
                        // explorers of the same type share one folder.
                        string tDir = aExplorer.GetType().Name;
                        string subDir = System.IO.Path.Combine(exportDirPath, tDir);

                        // Directory.CreateDirectory does nothing if the folder already exists, so
                        // running the export again reuses existing folders.
                        System.IO.Directory.CreateDirectory(subDir);

                        ExportImageList(aExplorer.ImageList.Images, subDir);
                    }
                }

                // There is no finally block, so the cursor is reset both here and in the catch
                // block.
                Cursor = Cursors.Default;
                AlfaGui.ShowInfo(Tr.Translate("Done."));
            }
            catch (Exception aException)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(this, aException);
            }
        }

        /// <summary>
        /// Applies an update from the master database in two stages. The first builds an update
        /// file from the master and records a Started history entry; the second reads that entry
        /// back, runs the update dialog and closes the history entry.
        /// </summary>
        private void OnUpdateConfigFromMaster(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The dependency file path uses a new GUID as its file name, so each run writes a
                // distinct file under the runtime path.
                string aDependenceFile = Path.Combine(AlfaRunTimeEnv.RuntimePhysicalPath, AlfaGuid.New() + ".amm");
                AlfaMSAliasManager aManager = new AlfaMSAliasManager();
                aManager.ReadXml();
                // The master alias is looked up by name among the aliases read from XML. If it is
                // missing, the AlfaException goes to the outer catch and nothing is opened.
                AlfaMSAlias aMasterAlias = aManager.Aliases.FindByName(MS.Alias.MasterAlias);

                if (aMasterAlias == null)
                {
                    throw new AlfaException(string.Format(Tr.Translate("Alias for the master database '{0}' not found."), MS.Alias.MasterAlias));
                }

                AlfaModelSource aMasterMS = AlfaCore.AlfaModelSource.OpenMasterDatabase(aMasterAlias, serviceProvider);
                // This stays Empty until a history entry is created. The second stage reads the
                // history by this reference.
                AlfaReference aMMUpdateParent = AlfaReference.Empty;

                try
                {
                    Cursor.Current = Cursors.Default;
                    MMUpdateFileCreator updateFileCreator = new MMUpdateFileCreator(aMasterMS, MS.Alias.MasterUpdateMode, aDependenceFile);

                    updateFileCreator.ShowDialog(this);
                    updateFileCreator.Dispose();

                    // A cancelled dialog or a missing UpdateInfo ends the method. The finally
                    // block below still clears the master model source.
                    if (updateFileCreator.DialogResult != DialogResult.OK)
                        return;

                    Cursor.Current = Cursors.WaitCursor;

                    if (updateFileCreator.UpdateInfo == null)
                        return;

                    // The returned reference identifies the Started history entry that the second
                    // stage reads and later marks Finished or Error.
                    aMMUpdateParent = AlfaMMUpdateManager.CreateUpdateConfigHistoryEntry(MS, updateFileCreator.UpdateInfo, AlfaMMUpdateHistoryInfo.State.Started);
                }
                catch (Exception updateException)
                {
                    Cursor = Cursors.Default;
                    AlfaGui.ShowError(this, updateException);
                }
                finally
                {
                    // Clears the master model source on every exit from the first stage, including
                    // the early returns and the error path.
                    if (aMasterMS != null)
                    {
                        aMasterMS.Clear();
                    }
                }

                Cursor.Current = Cursors.Default;

                // The log path starts empty, so the history update and the final cleanup have a
                // value even if the update dialog never ran.
                string tmpLogfile = "";
                Exception ee = null;
                try
                {
                    AlfaMMUpdateHistoryInfo updateInfo = new AlfaMMUpdateHistoryInfo();
                    // Reads back the history entry created above. It supplies the update file
                    // path, name and description for the dialog.
                    updateInfo.ReadFromDatabase(MS, aMMUpdateParent, false, true);

                    var updateFileInfo = AlfaMMUpdateManager.ReadUpdateFile(updateInfo.UpdateFile);

                    MMUpdateDlg updateDlg = new MMUpdateDlg(MS, updateFileInfo, updateInfo.Name, updateInfo.Description, null, "");

                    updateDlg.ShowDialog(this);
                    updateDlg.Dispose();

                    tmpLogfile = updateDlg.Logfile;

                    // The update file is deleted once the dialog has finished with it.
                    if (File.Exists(updateInfo.UpdateFile))
                    {
                        File.Delete(updateInfo.UpdateFile);
                    }

                    // OK with RestartMSRequired reopens the database, and Abort closes the model
                    // source. Any other result leaves the source open as it is.
                    if (updateDlg.RestartMSRequired && updateDlg.DialogResult == DialogResult.OK)
                        ReopenDatabase();
                    else if (updateDlg.DialogResult == DialogResult.Abort)
                        CloseModelSource();
                }
                catch (Exception e1)
                {
                    // The exception is kept so the finally block can record the Error state. It is
                    // then rethrown to the outer catch, which shows it.
                    ee = e1;
                    throw e1;
                }
                finally
                {
                    // A failure while writing the history is only logged, so it cannot replace an
                    // update exception that is already on its way out.
                    try
                    {
                        if (ee != null)
                            AlfaMMUpdateManager.UpdateConfigHistory(MS, aMMUpdateParent, AlfaMMUpdateHistoryInfo.State.Error, tmpLogfile, ee);
                        else
                            AlfaMMUpdateManager.UpdateConfigHistory(MS, aMMUpdateParent, AlfaMMUpdateHistoryInfo.State.Finished, tmpLogfile, null);
                    }
                    catch (Exception e1)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, e1.Message, e1);
                    }
                }

                // The log file is removed only after UpdateConfigHistory has been given its path.
                if (File.Exists(tmpLogfile))
                    File.Delete(tmpLogfile);
            }
            catch (Exception aException)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(this, aException);
            }
        }

        /// <summary>
        /// Writes an update file for the current extension or tag to a location the user chooses.
        /// </summary>
        private void OnCreateUpdateFileByTagOrExtension(object sender, System.EventArgs e)
        {
            try
            {
                // The suggested file name uses the extension name when one is set and the tag
                // otherwise. For example, with Extension None and Tag "T1", the name is built from
                // "T1" plus a time stamp.
                var nameProp = MS.ExpandManager.Extension != AlfaExtensions.None ? MS.ExpandManager.Extension.ToString() : MS.ExpandManager.Tag;

                SaveFileDialog aDlg = new SaveFileDialog();
                aDlg.Filter = "Briritor Meta-Model Update Files (*.amm)|*.amm";
                aDlg.FileName = QuanoLix.Utils.CreateFileNameWithTime(nameProp, "amm");
                aDlg.RestoreDirectory = true;

                var res = aDlg.ShowDialog(this);
                aDlg.Dispose();

                if (res != DialogResult.OK)
                    return;

                Cursor = Cursors.WaitCursor;

                string updateFile = aDlg.FileName;
                // Both the extension name and the tag are passed, whichever one was used for the
                // file name.
                AlfaMMUpdateManager.CreateExtensionsUpdateFile(MS, MS.ExpandManager.Extension.ToString(), MS.ExpandManager.Tag, updateFile);

                Cursor = Cursors.Default;
                AlfaGui.ShowInfo(Tr.Translate("File created successfully"));
            }
            catch (Exception aException)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(this, aException);
            }
        }

        #region Workspace
        /// <summary>
        /// Pre-fills the selector with the current workspaces. Its checked set is applied whatever
        /// dialog result is returned, and is then copied to
        /// IxviDexInfo.CurrentWorkspaces_DesignTime.
        /// </summary>
        private void SelectCurrentWorkspace()
        {
            MMWorkspaceSelector aWorkspaceSelector = new MMWorkspaceSelector(MS);
            aWorkspaceSelector.EditValue = MS.ExpandManager.CurrentWorkspaces;
            aWorkspaceSelector.ShowDialog(this);
            aWorkspaceSelector.Dispose();
            MS.ExpandManager.CurrentWorkspaces.Set(aWorkspaceSelector.Checked);
            IxviDexInfo.CurrentWorkspaces_DesignTime = MS.ExpandManager.CurrentWorkspaces;
        }

        private void OnSetCurrentWorkspace(object sender, System.EventArgs e)
        {
            try
            {
                SelectCurrentWorkspace();
                SetDBInfoStatus();
            }
            catch (Exception aException)
            {
                AlfaGui.ShowError(this, aException);
            }
        }

        /// <summary>
        /// Removes every workspace from every meta-model object after confirmation.
        /// </summary>
        private void OnClearAllWorkspaces(object sender, System.EventArgs e)
        {
            try
            {
                if (!AlfaGui.ShowInfoYesNo(Tr.Translate("Are you sure that you want to clear all Workspaces on all Objects?"), Tr.Translate("Meta-Model")))
                    return;
                Cursor = Cursors.WaitCursor;

                AlfaMMDesignManager.ClearAllWorkspacesOnAllObjects(MS);

                // Every AlfaDesignExplorer is marked as changed. The tree itself is not rescanned
                // here, which is why the message suggests a rescan.
                for (int i = 0; i < designTreeContainer.Items.Count; i++)
                {
                    var item = designTreeContainer.Items[i] as AlfaDesignExplorer;
                    if (item != null)
                    {
                        item.SetMetaModelChanged();
                    }
                }
                AlfaGui.ShowInfo(@"All Workspaces have been successfully removed from all configuration items. Perform Rescan tree if needed.");
                // Marks the expand manager as changed so the change is treated as unsaved.
                MS.ExpandManager.Changed = true;
            }
            catch (Exception aException)
            {
                AlfaGui.ShowError(this, aException);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void OnAddCurrentWorkspaces(object sender, System.EventArgs e)
        {
            try
            {
                if (!AlfaGui.ShowInfoYesNo(Tr.Translate("Are you sure that you want to add current Workspace to all Objects?"), Tr.Translate("Meta-Model")))
                    return;
                // Paranoia check
                if (MS.ExpandManager.CurrentWorkspaces.Count == 0)
                {
                    throw new AlfaException("Current Workspace not set.");
                }
                Cursor = Cursors.WaitCursor;

                // Each current workspace is added to all objects in its own call, in list order.
                MS.ExpandManager.CurrentWorkspaces.ForEach(ws => {
                    AlfaMMDesignManager.AddWorkspaceToAllObjects(MS, ws);
                });

                for (int i = 0; i < designTreeContainer.Items.Count; i++)
                {
                    var item = designTreeContainer.Items[i] as AlfaDesignExplorer;
                    if (item != null)
                    {
                        item.SetMetaModelChanged();
                    }
                }
                // The message lists the workspaces as a comma-separated string.
                AlfaGui.ShowInfo("Workspaces " + MS.ExpandManager.CurrentWorkspaces.ToCommaString() + " has been successfully added to all configuration items. Perform Rescan tree if needed.");
                MS.ExpandManager.Changed = true;
            }
            catch (Exception aException)
            {
                AlfaGui.ShowError(this, aException);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
        #endregion Workspace

        /// <summary>
        /// Rebuilds the list of known tags, lets the user pick one, and stores the choice as the
        /// expand manager's tag and in IxviDexInfo.CurrentTag.
        /// </summary>
        private void SelectCurrentTag()
        {
            Cursor = Cursors.WaitCursor;
            ArrayList arrayList = null;
            try
            {
                string aTag = MS.ExpandManager.Tag;
                // The tag list is cleared and filled again from a rescan of the model source.
                MS.ExpandManager.MetaModelTags.Clear();
                AlfaMMDesignManager.RescanTags(AlfaRunTimeEnv.ModelSource, MS.ExpandManager.MetaModelTags);
                // The current tag is kept even if no object carries it any more. For example, if
                // the current tag is "T1" and the rescan finds only "T2", the list becomes
                // "T1","T2", so "T1" can still be preselected.
                if (!string.IsNullOrEmpty(aTag) && !MS.ExpandManager.MetaModelTags.Contains(aTag))
                    MS.ExpandManager.MetaModelTags.Add(aTag);
                MS.ExpandManager.MetaModelTags.Sort();
                arrayList = new ArrayList();
                // "None" is offered as an extra choice alongside the tags.
                arrayList.Add(Tr.Translate("None"));
            }
            finally
            {
                // The wait cursor is reset before the selection dialog opens.
                Cursor = Cursors.Default;
            }
            IList allObjects = null;
            object ret = AlfaGui.SelectObject(MS.ExpandManager.MetaModelTags, true, arrayList, MS.ExpandManager.Tag, out allObjects);
            // Any entries the selector returns in allObjects are added to the tag list.
            if (allObjects != null)
                ((IList)MS.ExpandManager.MetaModelTags).AddRange(allObjects);
            // A blank result, or the translated "None", clears the tag to an empty string. Any
            // other result becomes the tag through ToString.
            if (string.IsNullOrWhiteSpace(ret as string) || (ret as string) == Tr.Translate("None"))
                MS.ExpandManager.Tag = "";
            else
                MS.ExpandManager.Tag = ret.ToString();
            IxviDexInfo.CurrentTag = MS.ExpandManager.Tag.ToString();
        }
        private void OnSetCurrentTag(object sender, System.EventArgs e)
        {
            try
            {
                SelectCurrentTag();
                SetDBInfoStatus();
            }
            catch (Exception aException)
            {
                AlfaGui.ShowError(this, aException);
            }
        }

        #region Culture

        /// <summary>
        /// Adds one menu item per meta-model culture and activates the item whose base culture
        /// equals selCul.
        /// </summary>
        private void InitCultures(int selCul)
        {
            miCultures.Visible = true;
            ToolStripItem miMatchCulture = null;

            for (int i = 0; i < MS.MultiCultureManager.MMCultures.Count; i++)
            {
                AlfaMMCulture aMMCulture = ((AlfaMMCulture)MS.MultiCultureManager.MMCultures[i]);
                CultureInfo aCultureInfo = new CultureInfo(aMMCulture.BaseCulture);
                // The caption is the culture's native name in title case. For example, base
                // culture 1031 gives CultureInfo(1031).NativeName "Deutsch", which stays
                // "Deutsch".
                string aCaption = aCultureInfo.TextInfo.ToTitleCase(aCultureInfo.NativeName);
                ToolStripItem aSubMenu = miCultures.DropDownItems.Add(aCaption, null, new System.EventHandler(this.OnCultureChange));
                aSubMenu.Tag = aMMCulture;
                // If several cultures match, the last one wins. If none match, no culture is
                // applied here.
                if (selCul == aMMCulture.BaseCulture)
                    miMatchCulture = aSubMenu;
            }

            if (miMatchCulture != null)
                SetCurrentCulture(miMatchCulture);
        }

        private void OnCultureChange(object sender, System.EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            SetCurrentCulture(sender as ToolStripItem);
            // Captions are rescanned here a second time, after the full refresh inside
            // SetCurrentCulture.
            designTreeContainer.RescanCaptions();
            Cursor = Cursors.Default;
        }

        private void SetCurrentCulture(ToolStripItem anItem)
        {
            // The active culture's item is disabled and all others are enabled, so the current
            // culture cannot be chosen again. The item must not be null, and its Tag must be a
            // TorlafenMMCulture.
            anItem.Enabled = false;
            for (int i = 0; i < miCultures.DropDownItems.Count; i++)
            {
                if (!object.ReferenceEquals(miCultures.DropDownItems[i], anItem))
                    miCultures.DropDownItems[i].Enabled = true;
            }

            // The int overload does the actual switch. Afterwards the user's last-access record is
            // updated through the user manager.
            SetCurrentCulture(((AlfaMMCulture)anItem.Tag).BaseCulture);

            //Last User Login DateTime
            MS.UserManager.UpdateUserLoginDetail_LassAccess(MS.User);
        }

        /// <summary>
        /// Switches MS to the given culture and then refreshes every translated view.
        /// </summary>
        private void SetCurrentCulture(int id)
        {
            // new CultureInfo throws for an id it does not recognise, before MS is changed.
            CultureInfo csInfo = new CultureInfo(id);
            // MS changes culture before the rescans, so explorers, documents, captions and the
            // property grid read their texts in the new culture.
            MS.ChangeCulture(csInfo.LCID);
            designManager.RescanDesignExplorers();
            designManager.RescanDocuments();
            designTreeContainer.RescanCaptions();
            propertyGrid.RescanTranslation();
            string aCaption = csInfo.TextInfo.ToTitleCase(csInfo.NativeName);
            miCultures.Text = aCaption;
            // The form and the main menu are retranslated after the model-side refresh.
            FormsTr.TranslateControl(this);
            FormsTr.TranslateControl(mainMenu);
            // Environment translations are registered only in Expand mode.
            if (devMode == DeveloperMode.Expand)
                Tr.RegisterEnvTranslation();
            SetStatusBar(MS.Alias);
        }
        #endregion Culture

        private void OnTest(object sender, System.EventArgs e)
        {
            try
            {
                // Loads a data set through MS from an AlfaSql on Application and writes it to an
                // Excel file the user chooses.
                AlfaSql aSql = new AlfaSql("Application", "ID,Name,Version", "Name");
                // The data is read before the save dialog opens, so cancelling discards it.
                AlfaDataSet aSet = MS.GetDataSet(aSql);
                aSet.CreateDefaultInfo();
                SaveFileDialog aDialog = new SaveFileDialog();
                aDialog.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
                DialogResult aResult = aDialog.ShowDialog();
                aDialog.Dispose();
                if (aResult != DialogResult.OK)
                    return;
                AlfaDataSetExcelWriter writer = new AlfaDataSetExcelWriter(MS, new PORenderSettings());
                writer.WriteXls(aDialog.FileName, aSet);
            }
            catch (Exception aException)
            {
                AlfaGui.ShowError(aException.Message);
            }
        }

        private void OnTestLicensing(object sende, System.EventArgs e)
        {
            // Does nothing when there is no model source or database.
            if (MS == null || MS.DB == null)
                return;

            AlfaTextDlg anInputDlg = new AlfaTextDlg();
            // The input is a comma-separated list of name:value pairs, pre-filled with a sample.
            anInputDlg.Content = "@LoginUserREF:421-8-0,@AlfaLicPolicyName:PlcOccationalBusinessUsers,@AlfaLoginProfileName:Admin,@STARTDATE:2019-MM-DD,@ENDDATE:2019-MM-DD";
            DialogResult aResult = anInputDlg.ShowDialog();
            anInputDlg.Dispose();
            string anInputStr = anInputDlg.Content;
            // A cancelled dialog or an empty input ends the handler without a database call.
            if (aResult != DialogResult.OK || anInputStr == "")
                return;

            List<IDbDataParameter> aParams = new List<IDbDataParameter>(); IDbDataParameter aParam = null;
            // Each comma-separated item is split on ':'. Items that do not split into exactly two
            // parts are skipped; for example "a:b:c" gives three parts and is dropped.
            anInputDlg.Content.ToString().Split(',').ToList().ForEach(item => {
                List<string> pair = item.Split(':').ToList();
                if (pair.Count != 2)
                    return;
                aParam = MS.DB.CreateParameterObject(); aParam.ParameterName = pair[0]; aParam.Value = pair[1]; aParam.Direction = ParameterDirection.Input;
                aParam.DbType = DbType.String;
                // A name containing "DATE" makes the parameter DateTime, so "@ENDDATE:x" becomes a
                // DateTime parameter named "@ENDDATE" with value "x". Every other parameter is a
                // String.
                if (pair[0].Contains("DATE"))
                    aParam.DbType = DbType.DateTime;
                aParams.Add(aParam);
            });            
            // The collected parameters are passed to the stored procedure in input order.
            MS.DB.ExecuteStoredProcedure("spInsertAlfaUserLoginDetailAU", aParams);

        }

        #region Translations
        private void OnGenerateDummyVocsForOriginalsWithNoTranslations(object sender, System.EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                AlfaTranslationManager translationManager = new AlfaTranslationManager(MS);
                // Returns the number of placeholder translations created, which the message shows.
                int translationsCreated = translationManager.CreateDummyTranslationsForOriginalsWithoutTranslation();

                AlfaGui.ShowInfo(string.Format("{0} XXX translations have been created.", translationsCreated));
            }
            catch (Exception aException)
            {
                // The error message includes the stack trace.
                AlfaGui.ShowError(aException.Message + "\r\n" + aException.StackTrace);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
        
        private void OnClearDummyVocsForOriginalsWithNoTranslations(object sender, System.EventArgs e)
        {
            try
            {
                // Automatically updated translations, MetaModel, Public. Also PLATFORM 
                string paramValueToRemove = "XXX";
                // Marks translations built as this prefix followed by the original text.
                string paramValuePrefixToRemove = "XXX_";

                //Logic:
                // If NEW automated translation not yet uploaded (customer has not translated yet)
                // => used the Vocabulary value in quotes (which could possibly be an already translated string)
                // If NEW automated translation _is_ uploaded (customer HAS translated) and is also needed AND again uploaded:
                // => use the Vocabulary value in the Translation field. Any XXX, if any, will automatically be translated to the Vocabulary value.
                // If NEW automated translation _is_ uploaded (customer HAS translated) and is NOT needed anymore:
                // => remove the uploaded translation. It will be used in quotes automatically from now on.

                string sql = "DELETE FROM ALFA_VOCABULARIES ";
                // Deletes automated rows that have no customer translation and whose translation
                // is exactly "XXX" or begins with "XXX_" followed by the original. For example,
                // ORIGINAL 'Save' matches TRANSLATION 'XXX_Save'.
                sql += " WHERE ( ( SOURCE = 'METAMODEL' AND ACCESSIBILITY IN ('Protected','Public')) OR SOURCE IN ('ITPlan','PLATFORM') ) ";
                sql += " AND ORIG_CULTURE = 1033 ";
                sql += " AND CUSTOMER_TRANSLATION IS NULL AND AUTOMATED_TRANSLATION = 1 ";
                sql += " AND ( \r\n";
                sql += " TRANSLATION = '" + paramValueToRemove + "' OR ";
                sql += " TRANSLATION LIKE CONCAT('" + paramValuePrefixToRemove + "', CONCAT(ORIGINAL,'%')) \r\n";
                sql += " ) ";
                // Runs as native SQL, so the statement text is sent to the database as written.
                MS.ExecuteNativeSqlDirect(sql);

                // For rows that do have a customer translation, the placeholder is cleared to NULL
                // rather than the row being deleted.
                string sql2 = "UPDATE ALFA_VOCABULARIES SET TRANSLATION = NULL ";
                sql2 += " WHERE ( ( SOURCE = 'METAMODEL' AND ACCESSIBILITY IN ('Protected','Public')) OR SOURCE IN ('ITPlan','PLATFORM') ) ";
                sql2 += " AND ORIG_CULTURE = 1033 ";
                // CUSTOMER_TRANSLATION IS NOT NULL here, against IS NULL in the delete, so the two
                // statements touch disjoint rows.
                sql2 += " AND CUSTOMER_TRANSLATION IS NOT NULL AND AUTOMATED_TRANSLATION = 1 ";
                sql2 += " AND ( \r\n";
                sql2 += " TRANSLATION = '" + paramValueToRemove + "' OR \r\n";
                sql2 += " TRANSLATION LIKE CONCAT('" + paramValuePrefixToRemove + "', CONCAT(ORIGINAL, '%')) \r\n";
                sql2 += " ) ";
                MS.ExecuteNativeSqlDirect(sql2);

                AlfaGui.ShowInfo("XXX translations have been removed from the vocabularies.");
            }
            catch (Exception aException)
            {
                // The cursor is reset here and again in the finally block.
                Cursor = Cursors.Default;
                AlfaGui.ShowError(aException.Message + "\r\n" + aException.StackTrace);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }

        }
        
        #endregion
    }
}
