/*
 * Handles the main menu. Opening a database stops help threads, unloads the current model, reloads
 * assemblies either always or on request, loads the database, and then AfterDBLoaded rebuilds the
 * trees, panels and toolbars. Most other commands open an AlfaProgressWindow and chain their work
 * as a continuation on the UI thread's scheduler. These cover help-topic export and import in XML
 * or CSV, FAQ export and import, translation tables, design templates, date shifting, and changes
 * of data culture.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaDesign;
using ZentaTro;
using FenriDor;
using PrideRen;
using AlfaRest;
using BellaTra;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace EvlaVex
{
    partial class AlfaDeveloperMainForm
    {
        /// <summary>
        /// Plain open: assemblies are always reloaded, and the load runs after a background task.
        /// </summary>
        private void miOpenDB_Click(object sender, EventArgs e)
        {
            OpenDB(false);
        }

        /// <summary>
        /// Extended open: the user may be asked about reloading assemblies, and the load runs on
        /// the calling thread.
        /// </summary>
        private void miOpenDbEx_Click(object sender, EventArgs e)
        {
            OpenDB(true);
        }

        /// <summary>
        /// The order matters. Help receiver threads are stopped, applications cleared and the model
        /// unloaded before any assembly reload or database load, and AfterDBLoaded always runs
        /// after DBLoaded has been set.
        /// </summary>
        private void OpenDB(bool aExtended)
        {
            // The log line is written only when this is the LKS process and logging is on.
            if (AlfaRunTimeEnv.IsLKSProcess && AlfaRunTimeEnv.LogEnabled)
            {
                string line = "User: " + AlfaRunTimeEnv.Instance.UserName + " opens a new DB AlfaMode: " + AlfaRunTimeEnv.AlfaMode.ToString() + " DebugMode: " + AlfaRunTimeEnv.DebugMode;
                AlfaRunTimeEnv.SaveInLKSDebugFile(line);
            }

            designHelpManager.BreakReceiverThreads();
            ClearApplications();
            ModelChange(ModelChangeAction.UnloadModel);
            // A plain open always reloads. An extended open reloads without asking only in
            // developer debug mode; otherwise a No answer keeps the loaded assemblies.
            if (!aExtended || AlfaRunTimeEnv.DebugMode == DebugMode.DeveloperMode)
            {
                ClearAndReReadAssemblies();
            }
            else
            {
                DialogResult dlgRes = AlfaGui.AlfaGui.ShowQuestion(AlfaTr.T("[MainMenu Texts]Reload product assemblies?"), "");
                if (dlgRes == DialogResult.Yes)
                {
                    ClearAndReReadAssemblies();
                }
            }

            if (!aExtended)
            {
                // The UI synchronization context is captured here, on the calling thread, so the
                // later continuations run on it rather than on the pool thread.
                TaskScheduler ts = TaskScheduler.FromCurrentSynchronizationContext();

                Task t5 = Task.Factory.StartNew(delegate() //execute in a different thread for other process to be able to get lock on data
                {
                    QuanoLix.AlfaRunTimeEnv.LKS_AcquireProcessLock("App initialization", "");//lock must be acquired and released in the same thread because of named mutex

                    AlfaCore.AlfaRunTimeEnv.UpdateMetamodel = false;

                    AlfaCore.AlfaRunTimeEnv.UpdateMetamodel = true;
                });
                // Continuations created with plain ContinueWith run after the first task whether
                // it finished, faulted or was cancelled. The database load and AfterDBLoaded
                // therefore still run on the UI thread if acquiring the lock failed.
                Task t6 = t5.ContinueWith(delegate { designManager.DBLoaded = OpenDBRunInContext(); }, ts);
                Task t7 = t6.ContinueWith(delegate { AfterDBLoaded(); }, ts);
            }
            else
            {
                // The extended path loads synchronously and takes no process lock before doing so.
                designManager.DBLoaded = OpenDBRunInContext();
                AfterDBLoaded();
            }
        }

        /// <summary>
        /// Does nothing unless the load succeeded. On success it rebuilds the trees, help,
        /// settings, instance panel, status bar and toolbar for the new model.
        /// </summary>
        private void AfterDBLoaded()
        {
            if (designManager.DBLoaded)
            {
                // Button visibility is updated only when the model has a design application.
                if(AlfaCore.AlfaRunTimeEnv.ModelSource.DesignApplication != null)
                {
                    UpdateButtonVisibility();
                }

                ClsTreeLoad();
                designManager.ReInitHelpAfterDBLoaded();
                AlfaDesignManager.MainForm = this;
                // The opened model source is saved as the last one used, and the settings are
                // written to disk at once.
                EvlaVexSettings.Default.LastOpenedModelSource = designManager.designOptions.AlfaModelSource.ToString();
                EvlaVexSettings.Default.Save();
                InitHintsTree();
                designManager.adminDesignTree.ReloadAll();

                // Expanding the tree, refilling the recent-file menu and selecting the root
                // metamodel all need a loaded class tree, so they are skipped without one.
                if (clsTree.AlfaClassTreeLoaded)
                {
                    clsTree.Expand();

                    recentFileMenu.menuImageList = classTreeImageList;
                    recentFileMenu.Clear();
                    recentFileMenu.AddMenuItems(clsTree.RootNode);

                    clsTree.SelectedObject = AlfaCore.AlfaRunTimeEnv.Instance.Metamodel;
                }
                
                ApplyTablesFlyOut();

                // Recalculating at metamodel level comes before InitInstPanel, the same order used
                // after the other metamodel reloads here.
                designManager.InstPanelRecalculate(RecalculateLevel.Metamodel);
                designManager.InitInstPanel();
                HandleExcludedTables();
                UpdateStatusBarWithText();
                designManager.RefreshDesignTrees();                

                designManager.RefreshScriptEditorIntellisense();
                designManager.AfterDBLoaded();

                AddAdditionalToolbarButtons();
            }
        }
       
        /// <summary>
        /// A cancelled or empty folder choice does nothing. Otherwise the metamodel is fully
        /// cleared, and the tree and exclude list reset, before the folder is read, so nothing from
        /// the old model survives.
        /// </summary>
        private void miReadFullMetaModelFromMultipleFiles_Click(object sender, EventArgs e)
        {
            var readFromFullModelPath = AlfaGui.AlfaGui.OpenFolderDialog("Path to full metamodel files",
                AlfaRunTimeEnv.DataInfo.LastUsedPathForModelFile, "");

            if (!string.IsNullOrEmpty(readFromFullModelPath))
            {
                AlfaCore.AlfaRunTimeEnv.ModelSource.MM.ClearCompletely();
                AlfaCore.AlfaRunTimeEnv.Instance.ResetSuspendedMMComp();
                ClsTreeLoad();
                ExcludeListItems.ClearList();

                designManager.CurrentAlfaRunTime.ModelSource.SourceInfo.ReadSourceFromXMLFolder(readFromFullModelPath, true);

                designManager.InstPanelRecalculate(RecalculateLevel.Metamodel);
                designManager.InitInstPanel();

                designManager.RefreshDesignTrees();
            }
        }

        private void miShiftObjectsDate_Click(object sender, EventArgs e)
        {
             DateFormulaForm form = new DateFormulaForm() ;
             var result = form.ShowDialog();

            // Nothing happens unless the dialog returns OK with a formula set.
            if (result == DialogResult.OK && form.DateFormula != null)
            {
                var task = AlfaProgressWindow.OpenWndWithNoAbort($"Recalculation", 100, 1);

                // The formula runs as a continuation on the UI thread's scheduler after the
                // progress window task.
                task.ContinueWith(delegate
                {
                    DateFormulaProcessor.ProcessDateFormula(form.DateFormula);

                }, new CancellationTokenSource().Token, TaskContinuationOptions.None,
                TaskScheduler.FromCurrentSynchronizationContext());
                
                // Receives the progress window task, not the continuation created above.
                CommonShowDialogOnTaskResult(task);
            }
        }

        /// <summary>
        /// Rebuilds the culture drop-down from scratch, with one item per entry in the local set.
        /// </summary>
        private void miCultures_ReinitCulturesMenu()
        {
            miCultures.DropDownItems.Clear();
            foreach (var l in designManager?.adminDesignTree.DesignHelper.LocalSet)
            {
                // Each foreach iteration has its own l, so each item's click handler uses its own
                // culture for the help export and the message.
                ToolStripMenuItem item = new ToolStripMenuItem(l.SystemCulture, null, (_, _) =>
                {
                    HelpTopicsLanguageTool.ChangeHelpLanguage(l.SystemCulture, FileFormat.XML);

                    // Register and Unregister bracket the one MessageBox.Show call so that
                    // whatever they set applies only to that box.
                    MessageBoxManager.Register();

                    MessageBox.Show(
                        $"Help topics are exported in {l.SystemCulture} Please contact the object owners for texts translation",
                        $"Export for {l.Culture} is complete");

                    MessageBoxManager.Unregister();
                });
                miCultures.DropDownItems.Add(item);
            }

        }

        /// <summary>
        /// Topics are collected before the progress window opens, and their count becomes the
        /// window's maximum; 40 topics give a maximum of 40.
        /// </summary>
        private void exportObjectsHelpsXmlToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var form = new ExportObjectsHelpForm(AlfaType.None);
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                var helpExport = new ExportHelpTopic();
                var helpTopics = helpExport.GetExportHelpTopics(form.AlfaType);
                var alfaType = form.AlfaType;
                Task t2 = AlfaProgressWindow.OpenWndWithNoAbort("Export Object Help", helpTopics.Count, 0);

                t2.ContinueWith(delegate
                {
                    var total = 0;
                    // The export writes its count into total, which is a local and is then
                    // discarded.
                    helpExport.Export(FileFormat.XML, alfaType, ref total, helpTopics,  true);
                }, new CancellationTokenSource().Token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
        
        /// <summary>
        /// A cancelled or empty file choice does nothing. Otherwise the import runs as a UI-thread
        /// continuation and shows how many entries were imported out of the total.
        /// </summary>
        private void importObjectsHelpsXmlToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var fileName = AlfaGui.AlfaGui.OpenFileDialog("Read Topics", "", "xml", ObjectHelpImporter.XmlPattern);
            if (!string.IsNullOrEmpty(fileName))
            {
                Task t3;
                Task t2 = AlfaProgressWindow.OpenWndWithNoAbort(AlfaTr.T("Import"), 100, 1, out t3);

                t2?.ContinueWith(delegate
                {
                    var importHelp = new ImportHelpTopic();
                    var (imported, total) = importHelp.ObjectsHelp.Import(FileFormat.XML, fileName, true);
                    ParsingJsonViewForm.ShowMessageView(importHelp.MessageView, $"Import completed {imported} from {total}");

                    // The progress window is found through the task returned in the out parameter.
                    // When it exists, its value display is hidden and it is marked finished so it
                    // can close.
                    if (t3 != null)
                    {
                        AlfaProgressWindow progress = AlfaProgressWindow.GetWindow(t3);

                        if (progress != null)
                        {
                            progress.SetProgressValueVisible = false;
                            progress.finished = true;
                        }
                    }
                }, new CancellationTokenSource().Token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
            }

        }

        /// <summary>
        /// Same flow as the XML export, but writes CSV.
        /// </summary>
        private void exportObjectsHelpsCsvToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var form = new ExportObjectsHelpForm(AlfaType.None);
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                var helpExport = new ExportHelpTopic();
                var helpTopics = helpExport.GetExportHelpTopics(form.AlfaType);
                var alfaType = form.AlfaType;
                Task t2 = AlfaProgressWindow.OpenWndWithNoAbort("Export Object Help", helpTopics.Count, 0);

                t2.ContinueWith(delegate
                {
                    var total = 0;
                    helpExport.Export(FileFormat.CSV, alfaType, ref total, helpTopics, true);
                }, new CancellationTokenSource().Token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
        
        /// <summary>
        /// Same flow as the XML import, but reads CSV, with the same progress-window shutdown.
        /// </summary>
        private void importObjectsHelpsCsvToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var fileName = AlfaGui.AlfaGui.OpenFileDialog("Read Topics", "", "csv", ObjectHelpImporter.CsvPattern);
            if (!string.IsNullOrEmpty(fileName))
            {
                Task t3;
                Task t2 = AlfaProgressWindow.OpenWndWithNoAbort(AlfaTr.T("Import"), 100, 1, out t3);

                t2?.ContinueWith(delegate
                {
                    var importHelp = new ImportHelpTopic();
                    var (imported, total) = importHelp.ObjectsHelp.Import(FileFormat.CSV, fileName, true);
                    ParsingJsonViewForm.ShowMessageView(importHelp.MessageView, $"Import completed {imported} from {total}");
                    if (t3 != null)
                    {
                        AlfaProgressWindow progress = AlfaProgressWindow.GetWindow(t3);

                        if (progress != null)
                        {
                            progress.SetProgressValueVisible = false;
                            progress.finished = true;
                        }
                    }
                }, new CancellationTokenSource().Token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void miExportFAQ_Click(object sender, EventArgs e)
        {
            // One progress step per root folder plus one; a root with 4 folders gives a maximum of
            // 5.
            var foldersCount = clsTree.RootNode.Nodes.Folder.Count + 1;

            Task t2 = AlfaProgressWindow.OpenWndWithNoAbort("Export FAQ", foldersCount, 1);

            t2.ContinueWith(delegate
                {
                    try
                    {
                        // The model is saved before the export, so the exported FAQ matches the
                        // saved state.
                        designManager.SaveFileEx();

                        // The default export runs only when ExportOption returns false, and only
                        // if an FAQ folder node exists.
                        if (!new ExportFAQ().ExportOption())
                        {
                            var reader = new FAQTreeReader(AlfaRunTimeEnv.ModelSource);
                            var faqFolderNode = reader.GetFAQNode();
                            if (faqFolderNode != null)
                            {
                                var fileName = FAQPath.PathToFAQFolder + FAQPath.FAQCleanDataFlags;
                                (long, long) exported = faqFolderNode.Export(FileFormat.JSON, true, 0, -1, fileName);
                                ParsingJsonViewForm.ShowMessageView(faqFolderNode.MessageView, $"Export completed {exported.Item1} from {exported.Item2}");

                                fileName = FAQPath.PathToFAQFolder + FAQPath.FAQCleanDataTopics;
                                exported = faqFolderNode.Export(FileFormat.JSON, false, 0, -1, fileName);
                                ParsingJsonViewForm.ShowMessageView(faqFolderNode.MessageView, $"Export completed {exported.Item1} from {exported.Item2}");
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        // Any failure is logged, not shown, and the progress continuation ends
                        // normally.
                        AlfaRunTimeEnv.LogMessenger.LogError(error);
                    }
                }, new CancellationTokenSource().Token, TaskContinuationOptions.None,
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void miImportFAQ_Click(object sender, EventArgs e)
        {
            Task t3;
            Task t2 = AlfaProgressWindow.OpenWndWithNoAbort(AlfaTr.T("Import"), 100, 1, out t3);

            t2?.ContinueWith(delegate
            {

                designManager.SaveFileEx();
                (var imported, var total) = new ImportFAQ().ImportOption();
                // A total of -1 means nothing was imported, so the instance panel is left as it
                // is.
                if (total != -1)
                {
                    designManager.InstPanelRecalculate(RecalculateLevel.Metamodel);
                    designManager.InitInstPanel();
                }

                if (t3 != null)
                {
                    AlfaProgressWindow progress = AlfaProgressWindow.GetWindow(t3);

                    if (progress != null)
                    {
                        progress.SetProgressValueVisible = false;
                        progress.finished = true;
                    }
                }
            }, new CancellationTokenSource().Token, TaskContinuationOptions.None,
            TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void miScanForTranslatable_Click(object sender, EventArgs e)
        {
            // Trees are refreshed after the scan, and the button-hint migration item becomes
            // visible.
            AlfaWin.Tests.ScanForTranslatableStrings.StartFindAllTranslatableStrings(designManager);
            designManager.RefreshDesignTrees();
            miMigrateButtonHints.Visible = true; //show after migrating
        }

        private void miScanForRuntimeTranslatable_Click(object sender, EventArgs e)
        {
            AlfaWin.Tests.ScanForTranslatableStrings.StartFindAllRuntimeTranslatableStrings(designManager);
            designManager.RefreshDesignTrees();
        }

        private void miExportTranslationTable_Click(object sender, EventArgs e)
        {
            TranslationExportFormat formatDlg = new TranslationExportFormat();
            if(formatDlg.ShowDialog(this) == DialogResult.OK)
            {
                // The chosen format is set on LocalTranslator before the export task runs, so the
                // continuation uses it.
                LocalTranslator.SetFormatType(formatDlg.FormatType);
                Task t2 = AlfaProgressWindow.OpenWndWithNoAbort("Export", 1, 0);

                t2.ContinueWith(delegate
                    { LocalTranslator.HandleExportCultureItems(formatDlg.SystemCulture); }, new CancellationTokenSource().Token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void miImportTranslationTable_Click(object sender, EventArgs e)
        {
            TranslationImportFormat formatDlg = new TranslationImportFormat();
            if (formatDlg.ShowDialog(this) == DialogResult.OK)
            {
                Task t2 = AlfaProgressWindow.OpenWndWithNoAbort("Import", 1, 0);

                t2.ContinueWith(delegate
                    { LocalTranslator.HandleImportCultureItems(formatDlg.FileName, formatDlg.FormatType, formatDlg.Overwrite); }, new CancellationTokenSource().Token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// This first export runs synchronously and before the template path is checked, so it
        /// happens even when the template file is missing.
        /// </summary>
        private void miExportDesignTemplate_Click(object sender, EventArgs e)
        {
            //First export instances table with all new strings
            LocalTranslator.HandleExportCultureItems();

            //Second export design template.
            string designTemplatePath = "";
            string localesFolderPath = Path.Combine(AlfaRunTimeEnv.ModelSource.Setup.RuntimePath, "..\\Locales");

            // With no design application, the template is RuntimePath\Locales\ plus the framework
            // vocabulary name and the English culture suffix. With one, it is
            // RuntimePath\..\Locales\ plus the backup file name without extension and the same
            // suffix, so a backup named Sales.bak gives Sales_ followed by the English suffix and
            // .csv.
            if (AlfaCore.AlfaRunTimeEnv.ModelSource.DesignApplication == null)
            {
                designTemplatePath = Path.Combine(AlfaRunTimeEnv.ModelSource.Setup.RuntimePath, "Locales\\" + Const.alfaFrameworkVocs + "_" + Const.cultures_en + ".csv");
            }
            else
            {
                string fileName = Path.GetFileNameWithoutExtension(AlfaRunTimeEnv.ModelSource.DesignApplication.BackUpFileName) + "_" + Const.cultures_en + ".csv";
                designTemplatePath = localesFolderPath + "\\" + fileName;
            }

            if (File.Exists(designTemplatePath))
            {
                Task t2 = AlfaProgressWindow.OpenWndWithNoAbort("Export", 1, 0);
                t2.ContinueWith(delegate
                {
                    LocalTranslator.HandleExportTemplateCultureItems(designTemplatePath);
                }, new CancellationTokenSource().Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

            }
            else
            {
                AlfaGui.AlfaGui.ShowWarning("Export to " + designTemplatePath + " is not availible because no such file exist there.");
            }

        }

        /// <summary>
        /// Importing a template requires clearing the metamodel first. Declining returns before
        /// anything is touched.
        /// </summary>
        private void miImportDesignTemplate_Click(object sender, EventArgs e)
        {
            //As design template is always only one together with import always clear metamodel
            if(AlfaGui.AlfaGui.ShowInfoWithCancel(AlfaTr.T("Clear current metamodel?")) == DialogResult.OK)
            {
                // The metamodel is cleared before the template file is checked, so a missing file
                // leaves an empty metamodel and a warning.
                AlfaRunTimeEnv.ModelSource.MM.ClearCompletely();
                AlfaRunTimeEnv.Instance.ResetSuspendedMMComp();
            }
            else
            {
                return;
            }
            
            string designTemplatePath = "";
            string localesFolderPath = Path.Combine(AlfaRunTimeEnv.ModelSource.Setup.RuntimePath, "..\\Locales");

            // The template path is built the same way as in miExportDesignTemplate_Click.
            if (AlfaCore.AlfaRunTimeEnv.ModelSource.DesignApplication == null)
            {
                designTemplatePath = Path.Combine(AlfaRunTimeEnv.ModelSource.Setup.RuntimePath, "Locales\\" + Const.alfaFrameworkVocs + "_" + Const.cultures_en + ".csv");
            }
            else
            {
                string fileName = Path.GetFileNameWithoutExtension(AlfaRunTimeEnv.ModelSource.DesignApplication.BackUpFileName) + "_" + Const.cultures_en + ".csv";

                designTemplatePath = localesFolderPath + "\\" + fileName;

            }

            if (File.Exists(designTemplatePath))
            {
                Task t3;
                Task t2 = AlfaProgressWindow.OpenWndWithNoAbort("Import", 1, 0, out t3);
                t2.ContinueWith(delegate
                {
                    LocalTranslator.HandleImportTemplateCultureItems(Path.Combine(localesFolderPath, designTemplatePath));
                }, new CancellationTokenSource().Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                AlfaGui.AlfaGui.ShowWarning("Import from " + designTemplatePath + " is not availible because no such file exist there.");
            }

        }

        private void miShowCurrentCulture_Click(object sender, EventArgs e)
        {
            // The second placeholder is filled with a fixed literal text, not a culture value.
            AlfaGui.AlfaGui.ShowInfo(string.Format("Cultures for DevelopTools: {0}, {1}, {2} \nMetaData text language and current design subject culture: {3}",
                AlfaRunTimeEnv.ModelSource.Setup.DevelopTools_CurrentSystemCulture, "InstTexts less", Entities.CurrentDataCulture,
                AlfaRunTimeEnv.ModelSource.Setup.DevelopTools_CurrentDesignCulture));
        }

        private void miChangeDataCulture_Click(object sender, EventArgs e)
        {
            // A count of -1 means no design culture has been chosen yet, so the dialog is never
            // shown.
            int maxStrCount = AlfaCore.AlfaRunTimeEnv.ModelSource.InstTexts.TotalLangsCount;

            if (maxStrCount == -1)
            {
                AlfaGui.AlfaGui.ShowInfo("Select design culture before!");
                return;
            }

            SetCurrentCultureForm cultureDlg = new SetCurrentCultureForm();

            if (cultureDlg.ShowDialog(this) == DialogResult.OK)
            {
                int id = Array.IndexOf(AlfaCore.AlfaRunTimeEnv.ModelSource.InstTexts.cultures, cultureDlg.Culture);

                // The chosen culture must sit at an index below the language count. With cultures
                // en, de, fr and a count of 2, fr at index 2 is rejected.
                if (id >= 0 && id < maxStrCount)
                {
                    Entities.CurrentDataCulture = cultureDlg.Culture;
                    UpdateCurrentCultureDataTools();
                    // A full reinit clears the current application, rereads and reopens the
                    // applications, drops the current editor and refreshes every design tree.
                    if (cultureDlg.ReinitAllTrees)
                    {
                        designManager.CurrentAlfaRunTime.Application = null;
                        ClearAndReReadAndOpenApplications(MyAlfaProgressWindow.LoadOperationStr);
                        designManager.CurrentEditor = null;
                        designManager.RefreshDesignTrees();
                    }
                }
                else
                {
                    AlfaGui.AlfaGui.ShowInfo("Change not possible! The translation Table does not contain this culture.");
                }
            }
        }
    }
}
