/*
 * Runs the tree's context-menu actions for import/export schemes, and opens class viewers and
 * class documentation for meta-model nodes. Most scheme actions first let dtm settle pending
 * meta-model changes. They then take the scheme from SelectedNode.Tag and refresh or rebuild it
 * through ADIF_SchemeManager. After that they either call Init on it and pass it to
 * ADIF_DebuggerForm, or send it by name to the REST client. The state they share is the schemes
 * list, the selected node, ms/ModelSource, designManager's open documents and two cached XSD
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Linq;
using System.Reflection;


using BellaTra;
using BellaTra.Properties;
using AlfaCore;
using QuanoLix;

using AlfaCore.Rest.v2;

using FlexCel.Core;
using FlexCel.XlsAdapter;
using ADIF_Debugger;

namespace AlfaDesign
{
    public partial class ADIF_Tree : AlfaDesignExplorer
    {
        #region ADIF import/export

        #region Debugger
        /// <summary>
        /// Opens the interactive debugger for the selected scheme. It settles meta-model changes,
        /// swaps in a fresher database copy when there is one, and calls Init on the scheme. Only
        /// when all of that succeeds does it show the debugger.
        /// </summary>
        private void StartDebugger()
        {
            // MM luuda, kui valim Debugger'i
            try
            {
                // A false result from the save check, or any exception it throws, ends the method
                // before the scheme is touched. The exception is shown to the user.
                if (dtm != null && !dtm.CheckAndSaveMMChanges())
                    return;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                return;
            }

            // The node's Tag holds the scheme object that this node displays.
            ADIF_Scheme adifScheme = this.SelectedNode.Tag as ADIF_Scheme;

            // SchemeManager verifies if the scheme exists in the database and returns a new version if so, null otherwise
            ADIF_Scheme newScheme = ADIF_SchemeManager.CheckRereadObject(ms.Context, adifScheme);

            // A non-null result is the newer database copy. It replaces the old object in schemes,
            // and the node's subtree is rebuilt from it so the tree and the debugger work on the
            // same object.
            if (newScheme != null) 
            {
                schemes.Remove(adifScheme);
                schemes.Add(newScheme);

                adifScheme = newScheme;

                this.Cursor = Cursors.WaitCursor;

                // BeginUpdate/EndUpdate keep the tree from repainting while BuildSchemeNode
                // replaces the node's children.
                this.BeginUpdate();
                BuildSchemeNode(SelectedNode, adifScheme, adifScheme);
                this.EndUpdate();

                this.Cursor = Cursors.Default;
            }

            try
            {
                // Init binds the scheme to the model source. Any failure is shown in a large text
                // dialog with the exception message, and the debugger is not opened.
                adifScheme.Init(ModelSource);
            }
            catch (Exception ex)
            {
                AlfaTextDlg res = new AlfaTextDlg();
                res.Text = Tr.Translate(@"Cannot start debugger. Scheme contains invalid elements.");
                res.Width = 1000;
                res.Height = 800;
                res.Content = ex.Message;
                res.ShowDialog();
                res.Dispose();
                return;
            }

            // The form is modal and is disposed as soon as the user closes it.
            ADIF_DebuggerForm df = new ADIF_DebuggerForm(this.ModelSource, adifScheme);
            df.ShowDialog();
            df.Dispose();
        }

        /// <summary>
        /// Import and export menu entries share one flow; the selected node decides which scheme is
        /// used, not anEntry.
        /// </summary>
        private void CmStartImportDebugger(AlfaUniEntry anEntry)
        {
            StartDebugger();
        }

        private void CmStartExportDebugger(AlfaUniEntry anEntry)
        {
            StartDebugger();
        }
        #endregion

        #region Run
        /// <summary>
        /// Prepares the scheme the same way as StartDebugger, then runs it without showing the
        /// debugger form. Afterwards it shows the run log and final status in a text dialog.
        /// </summary>
        private void RunDebugger()
        {
            // MM luuda, kui valim Debugger'i
            try
            {
                if (dtm != null && !dtm.CheckAndSaveMMChanges())
                    return;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                return;
            }

            ADIF_Scheme adifScheme = this.SelectedNode.Tag as ADIF_Scheme;

            // SchemeManager verifies if the scheme exists in the database and returns a new version if so, null otherwise
            ADIF_Scheme newScheme = ADIF_SchemeManager.CheckRereadObject(ms.Context, adifScheme);

            // The wait cursor is set before the reread and stays on through the whole run. Each
            // exit path resets it: the Init failure, a canceled run and the normal end.
            this.Cursor = Cursors.WaitCursor;

            if (newScheme != null)
            {
                schemes.Remove(adifScheme);
                schemes.Add(newScheme);

                adifScheme = newScheme;

                this.BeginUpdate();
                BuildSchemeNode(SelectedNode, adifScheme, adifScheme);
                this.EndUpdate();
            }

            try
            {
                adifScheme.Init(ModelSource);
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;

                AlfaTextDlg res = new AlfaTextDlg();
                res.Text = Tr.Translate(@"Cannot run debugger. Scheme contains invalid elements.");
                res.Width = 1000;
                res.Height = 800;
                res.Content = ex.Message;
                res.ShowDialog();
                res.Dispose();
                return;
            }

            ADIF_DebuggerForm df;
            // The form is built with an extra "WIN" argument and is never shown here. It only
            // builds the run tree, runs, and supplies Log and RunStatus.
            df = new ADIF_DebuggerForm(this.ModelSource, adifScheme, 
                "WIN");
            string log = "";
            string runstatus = "";
            try
            {
                // The run tree is built before Run. Log and RunStatus are read after Run returns
                // and before the form is disposed.
                df.CreateSchemeTreeRun();
                df.Run();
                log = df.Log;
                runstatus = df.RunStatus;
                // A canceled run disposes the form, resets the cursor and returns without the
                // result dialog.
                if (df.RunCanceled)
                {
                    df.Dispose();
                    this.Cursor = Cursors.Default;
                    return;
                }
                df.Dispose();

            }
            catch (Exception ex)
            {
                // On an exception the message becomes the dialog content. runstatus stays empty,
                // so the title gets no status suffix.
                log = ex.Message;
                df.Dispose();
            }

            this.Cursor = Cursors.Default;

            AlfaTextDlg dlg = new AlfaTextDlg();
            dlg.Text = Tr.Translate(@"Execute the results. ");
            // The status suffix is added only when the run reported one. For a status "Done", the
            // title is the first translated text followed by "Session finished with state: Done".
            if (!string.IsNullOrEmpty(runstatus))
                dlg.Text += Tr.Translate($"Session finished with state: {runstatus}");
            dlg.Width = 1000;
            dlg.Height = 800;
            dlg.Content = log;
            dlg.ShowDialog();
            dlg.Dispose();
        }

        private void CmRunExportDebugger(AlfaUniEntry anEntry)
        {
            RunDebugger();
        }

        private void CmRunImportDebugger(AlfaUniEntry anEntry)
        {
            RunDebugger();
        }
        #endregion

        #region Generic export

        /// <summary>
        /// Asks for a folder and generates a data template for the selected export scheme, using
        /// the class of its first entry. The template file is moved into that folder and unzipped
        /// there.
        /// </summary>
        private void CmGenerateGenericExport(AlfaUniEntry anEntry)
        {
            try
            {
                string dir = GetSourceDirectory();
                // An empty string means the folder dialog was canceled, so nothing is generated.
                if (dir == "")
                    return;

                this.Cursor = Cursors.WaitCursor;

                ADIF_ExportScheme es = (ADIF_ExportScheme)this.SelectedNode.Tag;

                // GenerateDataTemplate returns a file path. The class name of the first entry from
                // GetAllEntries chooses the template content, so an empty entry list throws here
                // and the catch reports it.
                FileInfo tmpFile = new FileInfo(ADIF_SchemeManager.GenerateDataTemplate(ms, es.Reference,
                        es.GetAllEntries()[0].ClassName));

                // The file keeps its generated name in the chosen folder. An existing file of that
                // name is deleted first, because FileInfo.MoveTo throws when the target exists.
                FileInfo newFile = new FileInfo(Path.Combine(dir, tmpFile.Name));
                if (newFile.Exists)
                    newFile.Delete();
                tmpFile.MoveTo(newFile.FullName);

                // The archive is extracted next to itself, into the chosen folder.
                ZipUtils.ExtractZipFile(newFile.FullName, newFile.DirectoryName, true, "");

                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                // Any failure in the steps above resets the cursor and shows the exception message
                // in a text dialog.
                this.Cursor = Cursors.Default;
                AlfaTextDlg res = new AlfaTextDlg();
                res.Text = Tr.Translate(@"Cannot start debugger. Scheme contains invalid elements.");
                res.Width = 1000;
                res.Height = 800;
                res.Content = ex.Message;
                res.ShowDialog();
                res.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds the standard export scheme for the selected node. It derives a generic import
        /// scheme from that export scheme's water sign and opens the debugger on the import scheme.
        /// </summary>
        private void CmStartGenericImportDebugger(AlfaUniEntry anEntry)
        {
            try
            {
                // MM luuda, kui valim Debugger'i
                if (dtm != null && !dtm.CheckAndSaveMMChanges())
                    return;

                // The cast throws if the node is not an export scheme; the outer catch reports it.
                ADIF_ExportScheme es = (ADIF_ExportScheme)this.SelectedNode.Tag;
                // es is replaced by the updated scheme, found by reference and first-entry class.
                // All later steps read the updated scheme's WaterSign.
                es = ADIF_SchemeManager.UpdateStandardExportScheme(ms, es.Reference,
                    es.GetAllEntries()[0].ClassName);

                // The water sign is parsed from the export scheme's WaterSign. The new import
                // scheme's WaterSign is then set to the XML of that sign's root element.
                ADIF_WaterSign newSign = new ADIF_WaterSign(es.WaterSign);

                ADIF_ImportScheme scheme = ADIF_SchemeManager.CreateGenericImportScheme(ms, "", newSign);
                scheme.WaterSign = newSign.Root.OuterXml;

                try
                {
                    // An Init failure is reported in a text dialog and stops the method before the
                    // debugger opens.
                    scheme.Init(ms);
                }
                catch(Exception ex)
                {
                    AlfaTextDlg res = new AlfaTextDlg();
                    res.Text = Tr.Translate(@"Cannot start debugger. Scheme contains invalid elements.");
                    res.Width = 1000;
                    res.Height = 800;
                    res.Content = ex.Message;
                    res.ShowDialog();
                    res.Dispose();
                    return;
                }

                ADIF_DebuggerForm df = new ADIF_DebuggerForm(this.ModelSource, scheme);
                df.ShowDialog();
                df.Dispose();
            }
            catch (Exception ex)
            {
                // This outer catch covers the save check, the scheme rebuild, creating the import
                // scheme and the debugger form.
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// A generic import scheme is built as in CmStartGenericImportDebugger, but the import
        /// request names the export scheme es, and the file goes to the REST service.
        /// TorlafenReference.Empty is passed as the connection target.
        /// </summary>
        private void CmStartGenericImportViaRest(AlfaUniEntry anEntry)
        {
            try
            {
                // MM luuda, kui valim Debugger'i
                if (dtm != null && !dtm.CheckAndSaveMMChanges())
                    return;

                ADIF_ExportScheme es = (ADIF_ExportScheme)this.SelectedNode.Tag;
                es = ADIF_SchemeManager.UpdateStandardExportScheme(ms, es.Reference,
                    es.GetAllEntries()[0].ClassName);

                ADIF_WaterSign newSign = new ADIF_WaterSign(es.WaterSign);

                ADIF_ImportScheme scheme = ADIF_SchemeManager.CreateGenericImportScheme(ms, "", newSign);
                scheme.WaterSign = newSign.Root.OuterXml;
                
                // Only .zip and .xlsx files are offered for upload.
                OpenFileDialog fileDlg = new OpenFileDialog();
                fileDlg.Filter = "zip files (*.zip)|*.zip|Excel files from version 2007 (*.xlsx)|*.xlsx";
                fileDlg.RestoreDirectory = true;

                DialogResult dlgResult = fileDlg.ShowDialog(this);
                fileDlg.Dispose();

                // A canceled dialog returns before any REST client is created.
                if (dlgResult != DialogResult.OK)
                    return;

                string fileName = fileDlg.FileName;
                // Init is called on the client before any request is built or sent.
                AlfaRestClient restClient = new AlfaRestClient(ms);
                restClient.Init();
                RestAdifImportRequest restRequest = new RestAdifImportRequest();
                // The request names the export scheme es by its Name, asks for verbose output,
                // uploads the one chosen file and carries the current user's data from ms.
                restRequest.Scheme = es.Name;
                restRequest.Verbose = true;
                restRequest.UploadFiles.Add(fileName);
                restRequest.SetCurrentUserData(ms);

                restClient.CallAdifImport(AlfaReference.Empty, restRequest, true);
            }
            catch (Exception ex)
            {
                // A WebException's own message is shown as is. For other exceptions the inner
                // exception's message is preferred when there is one; for example, a wrapper
                // around "file not found" shows "file not found".
                string messageStr = "";
                if (ex is WebException webException)
                {
                    messageStr = ex.Message;
                }
                else if (ex.InnerException != null)
                    messageStr = ex.InnerException.Message;
                else
                    messageStr = ex.Message;

                AlfaGui.ShowError(messageStr);
            }
        }

        /// <summary>
        /// Sends an import of a user-chosen file for the selected import scheme. The user first
        /// picks a target connection from the REST client's list.
        /// </summary>
        private void CmStartImportViaRest(AlfaUniEntry anEntry)
        {
            
            try
            {
                // MM luuda, kui valim Debugger'i
                if (dtm != null && !dtm.CheckAndSaveMMChanges())
                    return;

                ADIF_ImportScheme scheme = (ADIF_ImportScheme)this.SelectedNode.Tag;

                OpenFileDialog fileDlg = new OpenFileDialog();
                fileDlg.Filter = "zip files (*.zip)|*.zip|Excel files from version 2007 (*.xlsx)|*.xlsx";
                fileDlg.RestoreDirectory = true;

                DialogResult dlgResult = fileDlg.ShowDialog(this);
                fileDlg.Dispose();

                if (dlgResult != DialogResult.OK)
                    return;

                string fileName = fileDlg.FileName;

                AlfaRestClient restClient = new AlfaRestClient(ms);
                restClient.Init();

                AlfaSql alfaConnections = new AlfaSql("Briritor_DBConnection", "Name", "Name");
                ms.GetDataSet(alfaConnections);

                // "Local Database" is inserted at index 0, so it is always the first choice ahead
                // of the names the client returns.
                AlfaStrArray connecitonList = restClient.GetConnectionNames();
                connecitonList.Insert(0, "Local Database");

                // Choosing "Local Database" creates a self-reflective connection through the
                // client. Any other choice is looked up by name, and a failed lookup ends the
                // method silently.
                string selectedObject = AlfaGui.SelectObject(connecitonList) as string;
                AlfaRestConnectionInfo selectedConnection = null;
                if (selectedObject != "Local Database")
                {
                    selectedConnection = restClient.FindConnectionByName(selectedObject) as AlfaRestConnectionInfo;
                    if (selectedConnection == null)
                    {
                        // No connection was selected
                        return;
                    }
                }
                else
                {
                    selectedConnection = restClient.CreateSelfReflectiveConnection();
                }

                RestAdifImportRequest restRequest = new RestAdifImportRequest();
                restRequest.Scheme = scheme.Name;
                restRequest.Verbose = true;
                restRequest.UploadFiles.Add(fileName);
                restRequest.SetCurrentUserData(ms);

                // The chosen connection is the target here, while the generic import and the
                // export paths pass AlfaReference.Empty.
                restClient.CallAdifImport(selectedConnection, restRequest, true);
            }
            catch (Exception ex)
            {
                // Same message choice as the generic import: the WebException text, otherwise the
                // inner message first.
                string messageStr = "";
                if (ex is WebException webException)
                {
                    messageStr = ex.Message;
                }
                else if (ex.InnerException != null)
                    messageStr = ex.InnerException.Message;
                else
                    messageStr = ex.Message;

                AlfaGui.ShowError(messageStr);
            }
        }

        /// <summary>
        /// Sends an export request for the selected export scheme by name. Any returned bytes are
        /// written to a temporary file named after the scheme with a ".zip" suffix.
        /// </summary>
        private void CmStartExportViaRest(AlfaUniEntry anEntry)
        {
            try
            {
                // MM luuda, kui valim Debugger'i
                if (dtm != null && !dtm.CheckAndSaveMMChanges())
                    return;

                ADIF_ExportScheme scheme = (ADIF_ExportScheme)this.SelectedNode.Tag;

                AlfaRestClient restClient = new AlfaRestClient(ms);
                restClient.Init();

                RestAdifExportRequest restRequest = new RestAdifExportRequest();
                restRequest.Scheme = scheme.Name;
                restRequest.Verbose = true;
                restRequest.SetCurrentUserData(ms);

                RestAdifExportResponse exportResponse = restClient.CallAdifExport(AlfaReference.Empty, restRequest, true);

                // When the response carries no data, nothing is written and no message is shown.
                if(exportResponse.ResultData != null)
                {
                    // File.Create overwrites an earlier file of the same name, and the using block
                    // closes the stream after the single Write.
                    using (FileStream fs = File.Create(AlfaRunTimeEnv.GetTmpPhysFileName(scheme.Name + ".zip")))
                    {
                        fs.Write(exportResponse.ResultData, 0, exportResponse.ResultData.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                string messageStr = "";
                if (ex is WebException webException)
                {
                    messageStr = ex.Message;
                }
                else if (ex.InnerException != null)
                    messageStr = ex.InnerException.Message;
                else
                    messageStr = ex.Message;

                AlfaGui.ShowError(messageStr);
            }
        }
        #endregion

        #region common


        /// <summary>
        /// Shows an open-file dialog whose filter depends on fileType and returns the chosen path,
        /// or "" on cancel. CheckFileExists means only existing files can be confirmed. A type not
        /// listed in the switch leaves the filter unset.
        /// </summary>
        string GetSourceFile(ImportFileType fileType)
        {
            string ret = "";

            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.CheckFileExists = true;
            switch (fileType)
            {
                case ImportFileType.XML:
                    fileDlg.Filter = "xml files (*.xml)|*.xml|xsd files (*.xsd)|*.xsd";
                    break;
                case ImportFileType.BPMN:
                    fileDlg.Filter = "bpmn files (*.bpmn)|*.bpmn";
                    break;
                case ImportFileType.JSON:
                    fileDlg.Filter = "JSON Files (*.json)|*.json";
                    break;
                case ImportFileType.TXT:
                    // The TXT type offers csv, xls, xlsx, xlsm and txt. The CSV type below offers
                    // two *.csv entries that differ only in the delimiter named in their labels.
                    fileDlg.Filter = "Comma Separated Value Files (*.csv)|*.csv|MS Excel Files (*.xls)|*.xls|MS Excel Files (*.xlsx)|*.xlsx|MS Excel Files (*.xlsm)|*.xlsm|Text Files (*.txt)|*.txt";
                    break;
                case ImportFileType.CSV:
                    fileDlg.Filter = "Comma Separated Value Files Delimiter ',' (*.csv)|*.csv|Comma Separated Value Files Delimiter ';' (*.csv)|*.csv";
                    break;
                case ImportFileType.ZIP:
                    fileDlg.Filter = "zip files (*.zip)|*.zip";
                    break;
                
                case ImportFileType.Excel:
                    fileDlg.Filter = "Excel file (*.xlsx)|*.xlsx";
                    break;
            }

            if (ret != "")
                fileDlg.InitialDirectory = ret;

            DialogResult dlgResult = fileDlg.ShowDialog();
            fileDlg.Dispose();
            if (dlgResult == DialogResult.OK)
                return fileDlg.FileName;
            return "";
        }
        
        /// <summary>
        /// Returns the chosen CSV path together with the delimiter implied by the filter entry the
        /// user had active. Cancel returns an empty path with COMMA, so callers must check the path
        /// rather than the delimiter.
        /// </summary>
        private (string, CsvDelimiter) GetCsvSourceFile()
        {
            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.CheckFileExists = true;
            fileDlg.Filter = "CSV Files with ',' delimiter (*.csv)|*.csv|CSV Files with ';' delimiter (*.csv)|*.csv";
            DialogResult dlgResult = fileDlg.ShowDialog();
            fileDlg.Dispose();
            if (dlgResult != DialogResult.OK)
                return ("", CsvDelimiter.COMMA);

            CsvDelimiter delimiter = CsvDelimiter.COMMA;
            // FilterIndex counts from 1, so 2 is the second filter entry, the ';' one. Any other
            // index falls back to COMMA.
            if (fileDlg.FilterIndex == 2)
                delimiter = CsvDelimiter.SEMICOLON;

            return (fileDlg.FileName, delimiter);
        }

        /// <summary>
        /// Lets the user pick an existing folder only, since the new-folder button is hidden. It
        /// returns the path, or "" on cancel.
        /// </summary>
        private string GetSourceDirectory()
        {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            fd.ShowNewFolderButton = false;
            fd.Description = Tr.Translate("Select Existing Folder");
            DialogResult dlgResult = fd.ShowDialog(this);
            fd.Dispose();
            if (dlgResult == DialogResult.OK)
                return fd.SelectedPath;

            return "";
        }

        /// <summary>
        /// Merges or replaces schemes from meta-model XML files. bReplace allows a single file and
        /// replace wording; otherwise several files may be chosen and the wording says merge. The
        /// tree is rescanned only if at least one file held schemes.
        /// </summary>
        private void MergeFromFile(bool bReplace)
        {
            try
            {
                OpenFileDialog fileDlg = new OpenFileDialog();
                fileDlg.Filter = Tr.Translate("XML Files") + " (*.xml)|*.xml";
                fileDlg.RestoreDirectory = true;
                fileDlg.Multiselect = !bReplace;

                DialogResult dlgResult = fileDlg.ShowDialog();
                fileDlg.Dispose();
                if (dlgResult != DialogResult.OK)
                    return;

                if (fileDlg.FileNames.Length == 0)
                    return;

                // One confirmation is asked after the files are chosen and covers all of them.
                string warning = Tr.Translate(@"Are you sure that you want to replace the ADIF schemes?");
                if (!bReplace)
                    warning = Tr.Translate(@"Are you sure that you want to merge the ADIF schemes?");
                if (!AlfaGui.ShowWarningYesNo(warning))
                    return;
                int successCount = 0;
                for (int i = 0; i < fileDlg.FileNames.Length; i++)
                {
                    // Each file is read into its own meta model. Files with a null or empty scheme
                    // list are skipped and not counted.
                    AlfaMetaModel mm = new AlfaMetaModel();
                    mm.ReadXml(fileDlg.FileNames[i]);
                    if (mm.ADIFSchemes != null && mm.ADIFSchemes.Count > 0)
                    {
                        //merge scheme
                        this.ms.ExpandManager.ADIFManager.MergeSchemesInDatabase(mm.ADIFSchemes, bReplace);

                        successCount++;
                    }
                }
                // An exception in any file ends the loop. Files merged before it stay merged,
                // because each merge is written to the database immediately.
                if (successCount > 0)
                {
                    this.BeginUpdate();
                    // schemes is set to null and RescanTree(null) runs inside one
                    // BeginUpdate/EndUpdate pair. Afterwards the scheme root is selected, expanded
                    // and scrolled into view.
                    schemes = null;
                    RescanTree(null);
                    this.EndUpdate();

                    this.SelectedNode = adifRoot;
                    this.SelectedNode.Expand();
                    this.SelectedNode.EnsureVisible();
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Stamps technical info and writes the scheme to the database. An empty Reference marks it
        /// as created; otherwise it is marked as changed. Changed is set to true before the write
        /// in both cases.
        /// </summary>
        private void Save(ADIF_Scheme aScheme)
        {
            if (aScheme.Reference.IsEmpty)
            {
                aScheme.TechInfo.ChangeTechInfoAsCreated(false);
            }
            else
            {
                aScheme.TechInfo.ChangeTechInfo();
            }
            aScheme.Changed = true;

            ADIF_SchemeManager.SaveIntoDatabase(this.ModelSource, aScheme, true);
        }

        /// <summary>
        /// Builds a new import scheme with backward-compatibility mode off. In expand mode it is
        /// made public and visible. It is saved to the database before being returned.
        /// </summary>
        private ADIF_ImportScheme CreateNewImportScheme(string aName, string aGroup)
        {
            ADIF_ImportScheme scheme = new ADIF_ImportScheme();
            scheme.Name = aName;
            scheme.Group = aGroup;
            scheme.ParamBackwardCompatibilityMode = false;
            if (ms.ExpandManager.IsExpand)
            {
                scheme.Accessibility = AlfaAccessibility.Public;
                scheme.Visibility = Visibility.Visible;
            }


            Save(scheme);

            return scheme;
        }

        /// <summary>
        /// Same steps as CreateNewImportScheme, for an export scheme.
        /// </summary>
        private ADIF_ExportScheme CreateNewExportScheme(string aName, string aGroup)
        {
            ADIF_ExportScheme scheme = new ADIF_ExportScheme();
            scheme.Name = aName;
            scheme.Group = aGroup;
            scheme.ParamBackwardCompatibilityMode = false;

            if (ms.ExpandManager.IsExpand)
            {
                scheme.Accessibility = AlfaAccessibility.Public;
                scheme.Visibility = Visibility.Visible;
            }

            Save(scheme);

            return scheme;
        }

        private string GetImportSchemeXSD()
        {
            // The XSD text is loaded once from the embedded resource of the assembly that defines
            // TorlafenClass and then cached. An empty string counts as not yet loaded.
            if (importSchemeXSD == "")
            {
                // An AlfaClass instance is created only to reach its assembly through
                // GetType().Assembly.
                AlfaClass cls = new AlfaClass();
                importSchemeXSD = AlfaEmbeddedResources.GetEmbeddedResourceAsText(
                    cls.GetType().Assembly, "AlfaCore.CommonResources.xsd.ADIF_ImportScheme.xsd");
            }
            return importSchemeXSD;
        }

        /// <summary>
        /// Same lazy load as the import XSD, from the ADIF_ExportScheme.xsd resource; an empty
        /// field means not loaded yet.
        /// </summary>
        private string GetExportSchemeXSD()
        {
            if (exportSchemeXSD == "")
            {
                AlfaClass cls = new AlfaClass();
                exportSchemeXSD = AlfaEmbeddedResources.GetEmbeddedResourceAsText(
                    cls.GetType().Assembly, "AlfaCore.CommonResources.xsd.ADIF_ExportScheme.xsd");
            }
            return exportSchemeXSD;
        }
        #endregion common
        #endregion ADIF import/export

        #region Meta model viewer

        /// <summary>
        /// Acts only on import-entry nodes. It resolves the entry's class by name and searches the
        /// meta-model tree from mmRoot. An unknown name gives a null class, which the search never
        /// matches, so nothing is selected.
        /// </summary>
        private void CmNavigateToClass(AlfaUniEntry aMenuItem)
        {
            if (SelectedNode == null)
                return;
            if (SelectedNode.Tag is ADIF_ImportEntry)
            {
                ADIF_ImportEntry entry = (ADIF_ImportEntry)SelectedNode.Tag;
                AlfaClass cls = ModelSource.FindClassByName(entry.ClassName);
                FindClassNode(this.mmRoot, cls);
            }
        }

        /// <summary>
        /// Searches the tree depth-first, checking each node before its children. The first node
        /// whose Tag is the same class (compared with ==) is scrolled into view and selected. The
        /// true result then stops the search at every level above it.
        /// </summary>
        private bool FindClassNode(TreeNode aNode, AlfaClass aClass)
        {
            AlfaClass entryCls = aNode.Tag as AlfaClass;
            if (entryCls != null && entryCls == aClass)
            {
                aNode.EnsureVisible();
                this.SelectedNode = aNode;
                return true;
            }

            for (int i = 0; i < aNode.Nodes.Count; i++)
            {
                if (FindClassNode(aNode.Nodes[i], aClass))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A class node opens its viewer directly. An import entry first resolves its class name,
        /// and an unknown name does nothing.
        /// </summary>
        private void CmShowClassNavigator(AlfaUniEntry aMenuItem)
        {
            if (SelectedNode == null)
                return;
            if (SelectedNode.Tag is AlfaClass)
            {
                OpenClassNavigator((AlfaClass)SelectedNode.Tag);
            }
            else if (SelectedNode.Tag is ADIF_ImportEntry)
            {
                ADIF_ImportEntry entry = (ADIF_ImportEntry)SelectedNode.Tag;
                AlfaClass cls = ModelSource.FindClassByName(entry.ClassName);
                if (cls != null)
                {
                    OpenClassNavigator(cls);
                }
            }
        }

        /// <summary>
        /// Reuses an open ClassViewerControl whose Tag is this class; otherwise it creates,
        /// configures and adds a new viewer. Setting Tag to the class is what lets later calls find
        /// and reuse it. Creation failures are only written to the debug log.
        /// </summary>
        public void OpenClassNavigator(AlfaClass aClass)
        {
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control ctrl = (Control)designManager.Documents[i];
                if (ctrl is ClassViewerControl)
                {
                    AlfaClass cls = ctrl.Tag as AlfaClass;
                    if (cls != null && cls == aClass)
                    {
                        designManager.SelectDocument(ctrl);
                        return;
                    }
                }
            }
            try
            {
                ClassViewerControl viewer = new ClassViewerControl(ModelSource);
                viewer.BaseObject = new DesignObjectInfo(aClass);
                viewer.ExternalNavigation = true;

                viewer.CurrentClass = aClass.Name;
                viewer.Tag = aClass;
                // With ExternalNavigation on, navigation inside the viewer raises
                // ExternalNavigating. OnClassNavigate then opens the target class as a separate
                // document or reuses an existing one.
                viewer.ExternalNavigating += new ClassViewerEventHandler(OnClassNavigate);

                designManager.AddDocument(viewer);

            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }
        }

        /// <summary>
        /// Resolves the class named by the viewer event; names with no matching class are ignored.
        /// </summary>
        void OnClassNavigate(object sender, ClassViewerEventArgs e)
        {
            AlfaClass cls = this.ModelSource.FindClassByName(e.NavigationClass);
            if (cls != null)
            {
                OpenClassNavigator(cls);
            }
        }
        #endregion Meta model viewer

        #region Class documents

        /// <summary>
        /// Builds a documentation URL from the class name of a class node or an import-entry node
        /// and opens it. Other node types do nothing.
        /// </summary>
        private void CmShowClassDocumentation(AlfaUniEntry aMenuItem)
        {
            if (SelectedNode == null)
                return;
            if (SelectedNode.Tag is AlfaClass)
            {
                string url = ClassHtmlDocumentWindow.GetUrlFromClassName(((AlfaClass)SelectedNode.Tag).Name);
                OpenClassDocWindow(url);
            }
            else if (SelectedNode.Tag is ADIF_ImportEntry)
            {
                string url = ClassHtmlDocumentWindow.GetUrlFromClassName(((ADIF_ImportEntry)SelectedNode.Tag).ClassName);
                OpenClassDocWindow(url);
            }
        }

        /// <summary>
        /// Matches an open documentation window by comparing its Caption with the class name parsed
        /// from the URL. A match is selected and pointed at the new URL; otherwise a new window is
        /// created for that class.
        /// </summary>
        public void OpenClassDocWindow(string anUrl)
        {
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control ctrl = (Control)designManager.Documents[i];
                if (ctrl is ClassHtmlDocumentWindow)
                {
                    ClassHtmlDocumentWindow wnd = (ClassHtmlDocumentWindow)ctrl;
                    // The class name comes from the URL alone, so every loop pass computes the
                    // same value.
                    string className = ClassHtmlDocumentWindow.GetClassNameFromUrl(anUrl);
                    if (wnd.Caption.Equals(className))
                    {
                        designManager.SelectDocument(wnd);
                        wnd.Url = anUrl;
                        return;
                    }
                }
            }
            try
            {
                string className = ClassHtmlDocumentWindow.GetClassNameFromUrl(anUrl);
                ClassHtmlDocumentWindow wnd = new ClassHtmlDocumentWindow();
                wnd.BaseObject = new DesignObjectInfo(className, typeof(AlfaClass));
                wnd.Url = anUrl;

                // The OnNavigate handler is attached after AddDocument. A failure before that
                // point is caught and only written to the debug log.
                designManager.AddDocument(wnd);
                wnd.OnNavigate += new ClassGtmlDocumentHandler(OnNavigateToClassDocument);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }
        }
        #endregion Class documents
    }
}
