/*
 * Menu handlers for the main developer form that move meta-model content between the open model
 * source MS and files. They import view descriptions from Excel, build help search indexes, export
 * help and documentation tables, merge or replace the configuration from XML, compare models,
 * write model and class reports, and save or read meta-model XML. Most handlers follow the same
 * path: pick a file in a dialog, confirm where the change is destructive, do the work under a wait
 * cursor, then write an HTML or Excel result and open it through the shell. Shared state is MS,
 * devMode and the form's cursor. Handlers that edit the model set MS.ExpandManager.Changed.
 * Handlers that switch ExpandManager.Mode to Developer restore it to devMode in a finally block.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using QuanoLix;
using AlfaCore;
using AlfaCore.Design;

using BellaTra;

using AlfaDesign;
using ZendeLin;
using PrideRen.Excel;
using PrideRen;

using System.Collections;
using System.Diagnostics;

namespace EvlaVex
{
    public partial class AlfaDeveloperMainForm : Form
    {
        /// <summary>
        /// Applies view comments and usage types from a spreadsheet to matching views in MS. Each
        /// change, and each name that matches no view, becomes a row in a log table, which is then
        /// written as HTML next to the source file and opened.
        /// </summary>
        private void OnImportViewDescriptions(object sender, EventArgs ev)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();
            // The filter offers two entries, one for .xls and one for .xlsx workbooks;
            // CheckFileExists makes the dialog refuse names of files that do not exist.
            fileDlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
            fileDlg.CheckFileExists = true;

            fileDlg.RestoreDirectory = true;
            DialogResult result = fileDlg.ShowDialog();
            fileDlg.Dispose();

            if (result != DialogResult.OK) return;

            // The confirmation comes after the file is chosen and before anything is read;
            // answering no leaves every view untouched.
            if (AlfaGui.ShowWarningYesNo("Would you like to update all view descriptions entries?") == false)
                return;

            string targetFileName = fileDlg.FileName;

            // The log table collects one row per applied change or missing view, so an empty table
            // after the loop means the spreadsheet matched the model exactly.
            AlfaDataSet errList = new AlfaDataSet();
            errList.ModelSource = MS;
            errList.AddColumn("View", AlfaValueType.String, false);
            errList.AddColumn("Action", AlfaValueType.String, false);

            this.Cursor = Cursors.WaitCursor;

            try
            {
                // The whole workbook is read into a data set up front; the loop below expects it
                // to have the columns "View", "Description" and "UsageType".
                AlfaDataSet ds = new AlfaExcelImport().ReadDataSet(targetFileName);

                for (int curr = 0; curr < ds.Count; curr++)
                {
                    string viewName = ds.GetString(curr, "View");
                    // Views are looked up by name only; an unknown name gets a salmon-coloured log
                    // row and skips both updates for that spreadsheet row.
                    AlfaViewDef view = MS.ViewManager.Views.FindByName(viewName);
                    if (view == null)
                    {
                        errList.AddEmptyRow();
                        errList.PutValue(errList.Rows.Count-1, "View", viewName);
                        errList.PutValue(errList.Rows.Count-1, "Action", "View does not exists in target model");
                        errList.Rows[errList.Rows.Count-1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
                        continue;
                    }

                    string newComment = ds.GetString(curr, "Description");
                    // The comment is written only when it differs, so unchanged rows produce no
                    // log entry and do not call ChangeObject. ChangeObject registers the edited
                    // view with the view manager, and Changed marks the model as modified.
                    if (newComment != view.Comment)
                    {
                        view.Comment = newComment;
                        MS.ViewManager.ChangeObject((AlfaObjectDef)view);
                        MS.ExpandManager.Changed = true;
                        errList.AddEmptyRow();
                        errList.PutValue(errList.Rows.Count - 1, "View", viewName);
                        errList.PutValue(errList.Rows.Count-1, "Action", "Description has been changed");
                    }

                    // A blank UsageType cell leaves the view's usage type as it is; only non-empty
                    // text is parsed.
                    newComment = ds.GetString(curr, "UsageType").Trim();
                    if (!string.IsNullOrEmpty(newComment))
                    {
                        try
                        {
                            // Enum.Parse is called with ignoreCase true, so the cell text matches
                            // an enum member's name regardless of letter case. Text that matches
                            // no member throws, and the exception is logged at debug level. A
                            // description change already applied to the same view stays in place.
                            FunctionUsageType action = (QuanoLix.FunctionUsageType)Enum.Parse(typeof(QuanoLix.FunctionUsageType), newComment, true);
                            if (action != view.UsageType)
                            {
                                view.UsageType = action;
                                MS.ViewManager.ChangeObject(view);
                                MS.ExpandManager.Changed = true;
                                errList.AddEmptyRow();
                                errList.PutValue(errList.Rows.Count - 1, "View", viewName);
                                errList.PutValue(errList.Rows.Count - 1, "Action", "Usage type has been changed");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false);
                        }
                    }

                }

                // The cursor is reset before any message box, on the normal path as well as in the
                // outer catch.
                this.Cursor = Cursors.Default;
                if (errList.Count == 0)
                {
                    // ds.Count is the number of spreadsheet rows read, not the number of views;
                    // for a sheet of 40 rows with no differences the message reports 40 records.
                    AlfaGui.ShowInfo(string.Format(Tr.Translate("{0} records have been read. No differences have been found."), ds.Count));
                    return;
                }

                // The log file takes the source file's name with its extension swapped, for
                // example C:\data\views.xlsx becomes C:\data\views.html.
                FileInfo targetFileInfo = new FileInfo(targetFileName);
                targetFileName = targetFileName.Replace(targetFileInfo.Extension, ".html");

                // This inner try only covers writing and opening the log; if it fails, the view
                // changes made above remain applied in MS.
                try
                {
                    PORenderSettings dispInfo = new PORenderSettings();
                    new AlfaDataSetHtmlWriter(MS, dispInfo).WriteHtml(targetFileName, errList);

                    // With UseShellExecute the file name is handed to the shell, which opens the
                    // HTML log in the program associated with .html files.
                    Process excelProcess = new Process();
                    excelProcess.StartInfo.RedirectStandardOutput = false;
                    excelProcess.StartInfo.FileName = targetFileName;
                    excelProcess.StartInfo.UseShellExecute = true;
                    excelProcess.Start();
                    excelProcess.Dispose();

                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(ex.Message);
                }


            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }

        }

        private static string HtmlToPlainText(string html)
        {
            return html;
        }

        /// <summary>
        /// Builds a search index over help files in a directory chosen in a dialog, for the
        /// language picked there.
        /// </summary>
        private void OnCreateHelpSearchIndex(object sender, EventArgs ev)
        {
            AlfaHelpSearchIndexCreationDlg dlg = new AlfaHelpSearchIndexCreationDlg();
            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                dlg.Dispose();
                return;
            }

            AlfaHelpManager helpMan = new AlfaHelpManager(MS);

            // The dialog's language text is matched exactly: "German" gives locale id 1031, the
            // string "Russsian" gives 0, and any other value falls back to 1033.
            switch (dlg.Language)
            {
                case "German": helpMan.Language = 1031; break;
                case "Russsian": helpMan.Language = 0; break;
                default: helpMan.Language = 1033; break;
            }

            helpMan.IndexDirectory = dlg.HelpDirectory;
            // The sub-folder choice is copied out before the dialog is disposed, because it is
            // needed after Dispose.
            bool lIncludeSubFolders = dlg.IncludeSubFolders;
            dlg.Dispose();

            this.Cursor = Cursors.WaitCursor;
            try
            {
                // CreateHelpIndex returns the number of help files indexed, and that count is
                // shown to the user.
                int total = helpMan.CreateHelpIndex(helpMan.IndexDirectory, lIncludeSubFolders);
                AlfaGui.ShowInfo(string.Format(Tr.Translate("The search index for Help files (In total {0}), has been successfully created."), total));
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }

            // The cursor is reset after the try block because the catch swallows the exception, so
            // this line runs on both success and failure.
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// The handler is async void, so the UI thread stays free while the web crawl runs; the
        /// message appears only after the awaited count comes back.
        /// </summary>
        private async void onCreateHelpIndexFromWebPage(object sender, EventArgs ev)
        {
            int totalUrls = await new AlfaHelpManager(MS).CreateHelpIndexFromWeb();
            AlfaGui.ShowInfo($"Web crawling on the URL stored in alias done, found {totalUrls} URLs" +
                $". Processing on the same - 'Work in Progress' with future releases of Briritor.");
        }

        /// <summary>
        /// Writes the class template documentation table to an Excel file chosen by the user, then
        /// opens that file through the shell.
        /// </summary>
        private void OnCreateClassTemplateDocInfo(object sender, EventArgs ev)
        {
            SaveFileDialog fileDlg = new SaveFileDialog();
            fileDlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";

            fileDlg.RestoreDirectory = true;
            var result = fileDlg.ShowDialog();
            fileDlg.Dispose();

            if (result != DialogResult.OK) return;

            string targetFN = fileDlg.FileName;
            try
            {
                AlfaDataSet ds = AlfaDesignHelpManager.GenerateClassTemplateDocInfo();

                PORenderSettings printInfo = new PORenderSettings();
                // ExportType is set to Export before the writer is created, so the settings
                // already carry it when the workbook is written.
                printInfo.ExportType = AlfaExportType.Export;
                new AlfaDataSetExcelWriter(MS, printInfo).WriteXls(targetFN, ds);

                Process excelProcess = new Process();
                excelProcess.StartInfo.RedirectStandardOutput = false;
                excelProcess.StartInfo.FileName = targetFN;
                excelProcess.StartInfo.UseShellExecute = true;
                excelProcess.Start();
                excelProcess.Dispose();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }

        }

        /// <summary>
        /// Builds one Excel list of help file names: entries gathered from every explorer tree,
        /// then the class template helps, then six fixed designer pages.
        /// </summary>
        private void OnCreateExpandHelpTable(object sender, EventArgs ev)
        {
            SaveFileDialog fileDlg = new SaveFileDialog();
            fileDlg.Filter = "Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx";

            fileDlg.RestoreDirectory = true;
            var result = fileDlg.ShowDialog();
            fileDlg.Dispose();

            if (result != DialogResult.OK) return;

            string targetFN = fileDlg.FileName;
            try
            {
                // A single table is passed to all eleven explorer trees in turn, so every tree
                // adds its help images into the same collection. Rows are later built from the
                // table's values.
                Hashtable uniqueHashTable = new Hashtable();
                clsTree.GetExplorerNodeHelpImages(uniqueHashTable);
                adminTree.GetExplorerNodeHelpImages(uniqueHashTable);
                pmTree.GetExplorerNodeHelpImages(uniqueHashTable);
                appTree.GetExplorerNodeHelpImages(uniqueHashTable);
                wfTree.GetExplorerNodeHelpImages(uniqueHashTable);
                reportTree.GetExplorerNodeHelpImages(uniqueHashTable);
                pubTree.GetExplorerNodeHelpImages(uniqueHashTable);
                dgrmTree.GetExplorerNodeHelpImages(uniqueHashTable);
                qsolTree.GetExplorerNodeHelpImages(uniqueHashTable);
                adifTree.GetExplorerNodeHelpImages(uniqueHashTable);
                eventTree.GetExplorerNodeHelpImages(uniqueHashTable);

                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("ExpandHelpFiles", AlfaValueType.String, true);

                // Hashtable enumeration order is not defined, so the rows come out in arbitrary
                // order until the Sort call below.
                IDictionaryEnumerator hashEnume = uniqueHashTable.GetEnumerator();
                while (hashEnume.MoveNext())
                {
                    ds.AddEmptyRow();
                    ds.PutValue(ds.Count - 1, "ExpandHelpFiles", (string)hashEnume.Value);
                }
                // The sort runs before the template helps and fixed pages are appended, so only
                // the tree entries are ordered and the appended rows keep their insertion order at
                // the end.
                ds.Sort();

                // Add the template doc files...
                AlfaDataSet addDs = AlfaDesignHelpManager.GenerateClassTemplateHelps();
                ds.AddDataSet(addDs, false);

                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "ExpandHelpFiles", "AlfaViewDesigner.html");
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "ExpandHelpFiles", "AlfaXmlEditor.html");
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "ExpandHelpFiles", "AlfaIconDesigner.html");
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "ExpandHelpFiles", "AlfaUserDesigner.html");
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "ExpandHelpFiles", "AlfaDesignDiagramPanel.html");
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "ExpandHelpFiles", "AlfaPatchDesigner.html");

                // Create the default (remaining) DataSetInfo key/value pairs
                ds.CreateDefaultInfo();
                PORenderSettings printInfo = new PORenderSettings();
                printInfo.ExportType = AlfaExportType.Export;
                new AlfaDataSetExcelWriter(MS, printInfo).WriteXls(targetFN, ds);

                Process excelProcess = new Process();
                excelProcess.StartInfo.RedirectStandardOutput = false;
                excelProcess.StartInfo.FileName = targetFN;
                excelProcess.StartInfo.UseShellExecute = true;
                excelProcess.Start();
                excelProcess.Dispose();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Opens the XML update dialog with the model in developer mode, and reopens the model
        /// source afterwards if the dialog asks for a restart.
        /// </summary>
        private void OnUpdateMetaModelFromXml(object sender, EventArgs ev)
        {
            bool bKill = false;
            AlfaModelSource modelSource = MS;
            try
            {
                // The mode is forced to Developer for the dialog's duration; the finally block
                // puts devMode back even when an exception occurs.
                MS.ExpandManager.Mode = AlfaCore.Design.DeveloperMode.Developer;

                AlfaLoginInfo li = null;
                // Login details are prepared before the dialog is shown. A developer session with
                // a signed-in user reconnects under that user's name and the stored password;
                // otherwise a system administrator login for the same alias is used.
                if (devMode == DeveloperMode.Developer && modelSource.User != null)
                {
                    li = new AlfaLoginInfo(MS.Alias, MS.User.Name, password);
                }
                else
                {
                    li = AlfaLoginInfo.CreateSysAdminLoginInfo(MS.Alias);
                }

                XMLUpdateDlg dlg = new XMLUpdateDlg();
                dlg.ShowDialog(this);
                dlg.Dispose();

                // When a restart is required, the model source is closed and reopened with the
                // login prepared above, so the updated meta-model is loaded fresh.
                if (dlg.RestartMSRequired)
                {
                    CloseModelSource();
                    OpenModelSource(li);
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
            finally
            {
                MS.ExpandManager.Mode = devMode;
                if (bKill)
                {
                    Cursor.Current = Cursors.Default;
                    RescanTrees();
                    Cursor.Current = Cursors.WaitCursor;
                }
            }
        }

        private void OnMergeConfiguration(object sender, EventArgs ev)
        {
            MergeConfiguration(false);
        }

        private void OnReplaceConfiguration(object sender, EventArgs ev)
        {
            MergeConfiguration(true);
        }

        /// <summary>
        /// Reads a meta-model XML file and applies its configuration to the running model source.
        /// bRemoveConfiguration true, as passed by the replace handler, asks for a replace; false
        /// asks for a merge.
        /// </summary>
        private void MergeConfiguration(bool bRemoveConfiguration)
        {
            bool bKill = false;
            try
            {
                MS.ExpandManager.Mode = DeveloperMode.Developer;

                Cursor.Current = Cursors.Default;
                // Open design documents are cleared before the file dialog appears, so they are
                // closed even if the user later cancels.
                designManager.ClearDocumentContainer();
                designManager.Documents.Clear();

                OpenFileDialog fileDlg = new OpenFileDialog();
                fileDlg.Filter = "XML Files (*.xml)|*.xml";
                DialogResult result = fileDlg.ShowDialog(this);
                fileDlg.Dispose();

                if (result != DialogResult.OK)
                    return;

                string msg = "";

                // Everything relevant to the meta-model will be relaced based on the meta-model file, incl. 
                if (bRemoveConfiguration)
                    msg = Tr.Translate("All customer-specific configurations of the meta-model will be removed from the database.") + "\r\n" +
                       Tr.Translate("Any data associated with custom properties will irrevocably be deleted.") + "\r\n" +
                       Tr.Translate("Are you sure that you want to change the meta-model?");
                // For a merge, only the meta-model configurations that are contained in the xml file will be updated or 
                // amended, any data will not be impacted...
                else
                    msg = Tr.Translate("All relevant customer-specific configurations of the meta-model will be updated or amended.") + "\r\n" +
                          Tr.Translate("Data associated with custom properties will not be impacted.") + "\r\n" +
                          Tr.Translate("Are you sure that you want to change the meta-model?");

                // The warning text depends on the mode, and answering no returns before the file
                // is read.
                if (!AlfaGui.ShowWarningYesNo(msg))
                        return;

                Cursor.Current = Cursors.WaitCursor;

                // read the file
                var modelSource = new AlfaModelSource(true);

                // With devMode equal to Developer the product is EvlaVex_WebApplication; with any
                // other mode it is Developer.
                modelSource.AlfaProduct = (AlfaCore.Design.DeveloperMode.Developer == devMode) ? AlfaCore.AlfaProducts.EvlaVex_WebApplication :
                    AlfaCore.Design.DeveloperMode.Developer == devMode ? AlfaCore.AlfaProducts.Developer :
                    AlfaCore.AlfaProducts.Developer;

                // The XML file is read into a separate, newly created model source, so the running
                // model is not affected until the update below.
                AlfaMetaModel mmul = new AlfaMetaModel(modelSource);
                mmul.ReadXml(fileDlg.FileName);

                // The design manager and runtime translation work on AlfaRunTimeEnv.ModelSource,
                // the running model that receives the update.
                AlfaMMDesignManager desMan = new AlfaMMDesignManager(AlfaRunTimeEnv.ModelSource);

                Tr.InitRuntimeTranslation(AlfaRunTimeEnv.ModelSource);

                // The update info wraps the meta-model read from the file. Its flags include every
                // content area except environment options, so options held by the running model
                // are not taken from the file.
                AlfaMMUpdateInfo updateInfo = new AlfaMMUpdateInfo(mmul);
                updateInfo.RemoveConfig = bRemoveConfiguration;
                updateInfo.MetaModelInfo.Type = AlfaMetaModelInfo.Types.Config;
                updateInfo.MetaModelInfo.ContainsEnvOptions = false;
                updateInfo.MetaModelInfo.ContainsMultiCultures = true;
                updateInfo.MetaModelInfo.ContainsClassModel = true;
                updateInfo.MetaModelInfo.ContainsPresentationModel = true;
                updateInfo.MetaModelInfo.ContainsIcons = true;

                updateInfo.MetaModelInfo.ContainsADIFSchemes = true;
                updateInfo.MetaModelInfo.ContainsReports = true;
                updateInfo.MetaModelInfo.ContainsPublications = true;
                updateInfo.MetaModelInfo.ContainsWorkflows = true;
                updateInfo.MetaModelInfo.ContainsVocabularies = true;

                // The consistency check runs after the update, against the model just changed.
                desMan.UpdateMMConfiguration(updateInfo);

                AlfaStrArray sErrs = new AlfaStrArray();
                // CheckMetaModelToDatabaseConsistency appends one message per problem to sErrs; an
                // empty list means nothing is shown.
                desMan.MMManger.CheckMetaModelToDatabaseConsistency(sErrs);
                if (sErrs.Count > 0)
                {
                    msg = Tr.Translate("The following error(s) have been found:") + "\r\n\r\n" + sErrs.ToText()
                        + "\r\n\r\n" + Tr.Translate("Please contact Briritor Service and Support.");
                    AlfaGui.ShowText(Tr.Translate("Meta-Model to Database Consistency"), ref msg, false);
                }

                
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                // Failures are shown as a warning, after the cursor is reset; parts applied before
                // the failure are not rolled back here.
                AlfaGui.ShowWarning(ex.Message);
            }
            finally
            {
                MS.ExpandManager.Mode = devMode;
                if (bKill)
                {
                    Cursor.Current = Cursors.Default;
                    RescanTrees();
                    Cursor.Current = Cursors.WaitCursor;
                }
            }
        }

        /// <summary>
        /// Writes an HTML table of record counts for every class of MS that has a table, followed
        /// by a total row, and opens it.
        /// </summary>
        private void OnModelReport(object sender, EventArgs ev)
        {
            SaveFileDialog fileDlg = new SaveFileDialog();
            fileDlg.Filter = "HTML files (*.html)|*.html";
            fileDlg.FileName = "ModelReport.html";

            fileDlg.RestoreDirectory = true;
            var result = fileDlg.ShowDialog();
            fileDlg.Dispose();

            if (result != DialogResult.OK) return;
            
            AlfaStrArray classNames = MS.GetAllClassNames();
            // Names are sorted first, so the report lists classes alphabetically.
            classNames.Sort();

            AlfaDataSet ds = new AlfaDataSet("", "");
            ds.ModelSource = MS;
            ds.AddColumn("ClassName", AlfaValueType.String, false);
            ds.AddColumn("InstanceCount", AlfaValueType.String, false);

            int totalInstances = 0;

            for (int curr = 0; curr < classNames.Count; curr++)
            {
                AlfaClass cl = MS.FindClassByName(classNames[curr]);
                // Classes without a table have no records and are left out of both the rows and
                // the total.
                if (cl.HasTable)
                {
                    int count = MS.GetRecordsCount(cl.Id);
                    totalInstances += count;
                    ds.AddEmptyRow();
                    ds.PutValue(ds.Count - 1, "ClassName", cl.Name);
                    ds.PutValue(ds.Count - 1, "InstanceCount", count.ToString());
                }
            }
            // The last row has an empty class name and the sum of all counts; for classes with 3
            // and 5 records it reads 8. Counts are stored as strings because the columns are
            // string-typed.
            ds.AddEmptyRow();
            ds.PutValue(ds.Count - 1, "ClassName", "");
            ds.PutValue(ds.Count - 1, "InstanceCount", totalInstances.ToString());

            try
            {
                PORenderSettings printInfo = new PORenderSettings();
                new AlfaDataSetHtmlWriter(AlfaCore.AlfaRunTimeEnv.ModelSource, printInfo).WriteHtml(fileDlg.FileName, ds);

                Process excelProcess = new Process();
                excelProcess.StartInfo.RedirectStandardOutput = false;
                excelProcess.StartInfo.FileName = fileDlg.FileName;
                excelProcess.StartInfo.UseShellExecute = true;
                excelProcess.Start();
                excelProcess.Dispose();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Writes HTML documentation for classes picked in a selection dialog, listed in name
        /// order.
        /// </summary>
        private void OnClassesReport(object sender, EventArgs ev)
        {
            ClassesSelectDlg dlg = new ClassesSelectDlg(MS);
            var result = dlg.ShowDialog(this);
            dlg.Dispose();

            if (result != DialogResult.OK) return;

            AlfaClassArray classes = dlg.Selection;
            // An empty selection ends the handler before the save dialog is shown.
            if (classes.Count <= 0) return;

            SaveFileDialog fileDlg = new SaveFileDialog();
            fileDlg.Filter = "HTML files (*.html)|*.html";
            result = fileDlg.ShowDialog(this);
            fileDlg.Dispose();

            if (result != DialogResult.OK) return;

            string outFileName = fileDlg.FileName;

            AlfaCore.ClassModelDefs.AlfaClassModelDesignManager cdManager = new AlfaCore.ClassModelDefs.AlfaClassModelDesignManager();
            cdManager.ModelSource = MS;

            try
            {
                AlfaStrArray clsNames = new AlfaStrArray();
                // Only class names are passed on; sorting them sets the order of the generated
                // documentation.
                for (int curr = 0; curr < classes.Count; curr++)
                {
                    clsNames.Add(classes[curr].Name);
                }
                clsNames.Sort();

                AlfaDataSet ds = cdManager.CreateClassDocumentation(clsNames);

                PORenderSettings printInfo = new PORenderSettings();
                new AlfaDataSetHtmlWriter(MS, printInfo).WriteHtml(outFileName, ds);

                Process excelProcess = new Process();
                excelProcess.StartInfo.RedirectStandardOutput = false;
                excelProcess.StartInfo.FileName = outFileName;
                excelProcess.StartInfo.UseShellExecute = true;
                excelProcess.Start();
                excelProcess.Dispose();
            }
            catch (Exception err)
            {
                AlfaGui.ShowError(err.Message);
            }
        }

        /// <summary>
        /// Lets the user merge selected meta-model objects from an XML file into MS through the
        /// merge dialog.
        /// </summary>
        private void OnMergeMMObjectsFromXML(object sender, EventArgs ev)
        {
            try
            {
                OpenFileDialog fileDlg = new OpenFileDialog();
                fileDlg.Filter = "XML Files (*.xml)|*.xml";

                var result = fileDlg.ShowDialog();
                fileDlg.Dispose();

                if (result != DialogResult.OK) return;

                // Trees are rescanned and the model marked changed only when the merge dialog ends
                // with OK.
                if (AlfaDesign.MergeMMObjectsDlg.ShowMergeObjectsDialog(this, MS, fileDlg.FileName) == DialogResult.OK)
                {
                    RescanTrees();
                    MS.ExpandManager.Changed = true;
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Compares MS with a meta-model loaded from an .amm or .xml file and writes the comparison
        /// as an Excel file next to the chosen file.
        /// </summary>
        private void OnCompareMM(object sender, EventArgs args)
        {
            try
            {
                OpenFileDialog fileDlg = new OpenFileDialog();
                fileDlg.Filter = "AMM Files (*.amm)|*.amm|XML Files (*.xml)|*.xml";

                fileDlg.RestoreDirectory = true;
                fileDlg.Multiselect = false;
                var result = fileDlg.ShowDialog(this);
                fileDlg.Dispose();
                if (result != DialogResult.OK)
                    return;

                Cursor = Cursors.WaitCursor;

                // read the file
                AlfaModelSource modelSource = new AlfaModelSource(true);
                modelSource.AlfaProduct = (AlfaCore.Design.DeveloperMode.Developer == devMode) ? AlfaCore.AlfaProducts.EvlaVex_WebApplication :
                  AlfaCore.Design.DeveloperMode.Developer == devMode ? AlfaCore.AlfaProducts.Developer :
                  AlfaCore.AlfaProducts.Developer;

                // read the XML
                FileInfo fileInfo = new FileInfo(fileDlg.FileName);
                // The extension is upper-cased before the test, so .xml in any case takes the XML
                // path; every other extension, .amm included, is read as an update file.
                if (fileInfo.Extension.ToUpper().Equals(".XML"))
                {
                    AlfaMetaModel mmul = new AlfaMetaModel(modelSource);
                    // ReadXml goes through an AlfaMetaModel built on modelSource, and modelSource
                    // is what the comparison below uses.
                    mmul.ReadXml(fileDlg.FileName);
                }
                else
                {
                    // For update files, the model source created above is replaced by the one
                    // carried in the update file.
                    modelSource = AlfaMMUpdateManager.ReadUpdateFile(fileInfo.FullName).MetaModel.ModelSource;
                }

                // The result name is built from the input name, for example model.amm in D:\mm
                // gives D:\mm\Comparison_model.xls.
                string targetFN = "Comparison_" + fileInfo.Name.Replace(fileInfo.Extension, ".xls");
                targetFN = Path.Combine(fileInfo.DirectoryName, targetFN);

                AlfaMMChangesComparison mmComparer = new AlfaMMChangesComparison(MS, modelSource);
                // CompareCommonMMObjects writes its result to the given path; the success message
                // names that path.
                mmComparer.CompareCommonMMObjects(targetFN);

                this.Cursor = Cursors.Default;
                AlfaGui.ShowInfo(string.Format(Tr.Translate("{0} file successfully generated"), targetFN));
            }
            catch (Exception e)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowWarning(e.Message);
            }
        }
        
        /// <summary>
        /// Shows the XML save dialog with the arguments (true, false). Success is reported only
        /// when the dialog ends with OK.
        /// </summary>
        private void OnSaveMMStandard(object sender, EventArgs ev)
        {
            try
            {
                XMLSaveDlg dlg = new XMLSaveDlg(true, false);
                dlg.ShowDialog(this);
                dlg.Dispose();

                if (dlg.DialogResult == DialogResult.OK)
                {
                    AlfaGui.ShowInfo(Tr.Translate("The meta-model has been successfully saved."));
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                AlfaGui.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Same as the handler above, except the save dialog gets (true, true).
        /// </summary>
        private void OnSaveMMStandardInMultipleFiles(object sender, EventArgs e)
        {
            try
            {
                XMLSaveDlg dlg = new XMLSaveDlg(true, true);
                dlg.ShowDialog(this);
                dlg.Dispose();

                if (dlg.DialogResult == DialogResult.OK)
                {
                    AlfaGui.ShowInfo(Tr.Translate("The meta-model has been successfully saved."));
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Reads reports from every file in a chosen folder into the report manager of MS.
        /// </summary>
        private void OnReadMMFromMultipleFiles(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog
            {
                Description = "Select Folder with MetaModel xml Files",
                ShowNewFolderButton = false
            })
            {
                DialogResult result = fbd.ShowDialog(this);
                // Both OK and Yes count as acceptance. The folder is checked for existence before
                // reading, and the using block disposes the dialog on every path.
                if (result == DialogResult.OK || result == DialogResult.Yes)
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(fbd.SelectedPath);
                    if (directoryInfo.Exists)
                    {
                        MS.ReportManager.ReadReportsFromFolder(directoryInfo.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the other save handlers, with the dialog given (false, false). Errors
        /// show a message without touching the cursor.
        /// </summary>
        private void OnSaveMMConfig(object sender, EventArgs ev)
        {
            try
            {
                XMLSaveDlg dlg = new XMLSaveDlg(false, false);
                dlg.ShowDialog(this);
                dlg.Dispose();

                if (dlg.DialogResult == DialogResult.OK)
                {
                    AlfaGui.ShowInfo(Tr.Translate("The meta-model has been successfully saved."));
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }
    }


}
