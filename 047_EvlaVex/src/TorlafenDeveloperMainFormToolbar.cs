/*
 * Wires the developer main form's toolbar and model lifecycle to its design explorers. Two toolbar
 * handlers start external parser test programs, passing the database connection string. CanClose
 * decides whether the open model may close, optionally saving first, and delegates teardown to
 * CloseModelSource. InitDesigners fills designTreeContainer with one explorer tab per licensed
 * expand module. The remaining methods loop over those tabs to rescan, save, mark changes or
 * locate a presentation object, all relying on the shared MS model source and designManager.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaDesign;
using PrideRen;
using BellaTra;
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace EvlaVex
{
    public partial class AlfaDeveloperMainForm : Form
    {
        /// <summary>
        /// Builds the path Parser\New\NewParser.exe under the application base directory. If the
        /// file is missing it shows a translated error and stops. Otherwise it starts the program
        /// in a normal window without waiting for it to exit.
        /// </summary>
        private void TsBtnNewParser_Click(object sender, EventArgs e)
        {
            String strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Parser\New");
            strPath = Path.Combine(strPath, "NewParser.exe");

            FileInfo info = new FileInfo(strPath);

            // Checking first means a missing program produces a readable message instead of an
            // exception from Process.Start.
            if (info.Exists == false)
            {
                AlfaGui.ShowError(AlfaCore.Tr.Translate("New parser test programm not found."));
                return;
            }

            // The connection string is wrapped in double quotes so that any spaces inside it still
            // reach the started program as a single command-line argument.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(strPath)
            {
                WindowStyle = ProcessWindowStyle.Normal,
                Arguments = "\"" + ParserTests.ParserTestHelper.GetConnectionString() + "\""
            };
            System.Diagnostics.Process.Start(processStartInfo);
        }

        /// <summary>
        /// Follows the same pattern as the new-parser button but starts
        /// Parser\AlfaCompareSql\AlfaCompareSql.exe. A missing file gets its own error text, and
        /// the same quoted connection string is passed as the only argument.
        /// </summary>
        private void TsBtnParserCompare_Click(object sender, EventArgs e)
        {
            String strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Parser\AlfaCompareSql");
            strPath = Path.Combine(strPath, "AlfaCompareSql.exe");

            FileInfo info = new FileInfo(strPath);

            if (info.Exists == false)
            {
                AlfaGui.ShowError(AlfaCore.Tr.Translate("Compare parser generated sqls test programm not found."));
                return;
            }

            ProcessStartInfo processStartInfo = new ProcessStartInfo(strPath)
            {
                WindowStyle = ProcessWindowStyle.Normal,
                Arguments = "\"" + ParserTests.ParserTestHelper.GetConnectionString() + "\""
            };
            System.Diagnostics.Process.Start(processStartInfo);
        }

        /// <summary>
        /// Returns true when the form may drop the current model and false to keep it open. The
        /// parser test toolbar is hidden before anything else, so it stays hidden even if the user
        /// cancels. With no model source there is nothing to close. Any exception from the prompt,
        /// the save or the teardown is shown to the user and turns into false, which keeps the
        /// model open.
        /// </summary>
        private Boolean CanClose()
        {
            toolStripParserTest.Visible = false;
            try
            {
                if (MS == null)
                    return true;

                // No is the default, so a model with no pending changes skips the prompt and goes
                // straight to the close-without-saving branch.
                DialogResult result = DialogResult.No;
                
                if ((MS.ExpandManager != null) && (MS.ExpandManager.Changed == true))
                {
                    result = AlfaGui.ShowWarningYesNoCancel(AlfaCore.Tr.Translate("Would you like to save your changes?"));
                }

                switch (result)
                {
                    case DialogResult.Yes:
                        {
                            // Saving runs before CloseModelSource. That teardown resets
                            // ExpandManager.Changed, detaches the repository and may clear MS,
                            // after which there would be nothing left to save.
                            designManager.SaveChanges();
                            CloseModelSource();
                            IxviDexInfo.CurrentTag = "";
                            // After the model is closed, the thread culture is set to the fixed
                            // culture id 1033 and the main menu is retranslated so its texts match
                            // that culture.
                            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(1033);
                            FormsTr.TranslateControl(mainMenu);

                            return true;
                        }
                    case DialogResult.No:
                        {
                            CloseModelSource();
                            IxviDexInfo.CurrentTag = "";
                            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(1033);
                            FormsTr.TranslateControl(mainMenu);

                            return true;
                        }
                    case DialogResult.Cancel:
                        return false;
                }

                // Only result values other than Yes, No and Cancel fall through to this point, and
                // they allow the close.
                return true;
            }
            catch (System.Exception ex)
            {
                AlfaGui.ShowError(ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Releases everything tied to the open model, in order. Focus moves to the standard
        /// toolbar before the property grid is emptied and the designer is closed. The web app
        /// manager is disposed, and culture menu items are removed.
        /// </summary>
        private void CloseModelSource()
        {

            standardToolBar.Focus();

            if (propertyGrid != null)
                propertyGrid.SelectedObject = null;

            // Auditing is switched back on only when a database connection is still present and
            // auditing is currently off.
            if (MS.DB != null && MS.IsAuditActive == false)
                MS.EnableAudit(true);

            if (webAppManager != null)
            {
                webAppManager.Dispose();
                webAppManager = null;
            }

            MS.PresentationApp = null;
            miCultures.Visible = false;
            miCultures.DropDownItems.Clear();

            // Clearing Changed prevents a later CanClose from prompting for this model again. The
            // repository goes offline before its reference is dropped.
            if (MS.ExpandManager != null)
            {
                MS.ExpandManager.Changed = false;
                if (MS.ExpandManager.RepositoryManager != null)
                    MS.ExpandManager.RepositoryManager.GoOffline();

                MS.ExpandManager.RepositoryManager = null;
            }

            statusBar.SetStandardText1("No current database.");
            CloseDesigner();
            mainPanel.Visible = false;

            // The changes tracker and the tray notify icon are torn down together, so the icon is
            // hidden only when a tracker existed.
            if (mmChangesTracker != null)
            {
                mmChangesTracker.Stop();
                mmChangesTracker = null;
                notifyIcon.Visible = false;
            }

            // Only non-expert users have the model source cleared and the runtime translations
            // dropped. For expert users MS keeps its content after closing.
            if (MS.User.IsExpert == false)
            {
                MS.Clear();
                AlfaCore.Tr.ClearRuntimeTranslation();
            }

            IxviDexInfo.CurrentUser = "Briritor";
            statusBar.ClearDBInfo();

            // The environment translation is unregistered only in Expand developer mode.
            if (devMode == DeveloperMode.Expand)
                AlfaCore.Tr.UnregisterEnvTranslation();

            // These static managers are reset so the next model starts without settings left over
            // from this one. The server alias and assembly manager are cleared for the same
            // reason.
            SolutionOptionsManager.Reset();
            AlfaMSTeamsConfigurationManager.Reset();
            AlfaCore.AlfaTranslationServicesManager.Reset();

            MS.ServerAlias = null;
            AlfaRunTimeEnv.ClearAssemblyManager();
        }

        /// <summary>
        /// Creates the design explorer tabs under suspended layout. Each tab is gated on its expand
        /// module and, for most, on the user not being an expert. The index advances only when a
        /// page is actually inserted, so tabs stay contiguous in the order of these blocks. Each
        /// block has its own try, so a failing explorer is logged and the rest still load.
        /// </summary>
        private void InitDesigners()
        {
            designTreeContainer.SuspendLayout();

            Int32 index = 0;

            if (MS.User.IsExpert == false)
            {
                try
                {
                    // The meta-model, admin, presentation and function tabs sit inside the
                    // non-expert branch, so expert users never see them.
                    if (MS.ExpandManager.HasExpandModule(ExpandModule.Types.ClassDesigner, true))
                    {
                        clsTree = new AlfaClassTree(designManager);
                        clsTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                        clsTree.TreeContainer = designTreeContainer;

                        clsTree.Dock = DockStyle.Fill;
                        clsTree.RescanTree(null);
                        clsTree.Name = "Meta-Model";
                        // The translated text is discarded here. Name and Caption keep the
                        // literal, and RescanDesignExplorers later sets Name to the translation of
                        // Caption.
                        AlfaCore.Tr.Translate("Meta-Model");
                        clsTree.Caption = "Meta-Model";
                        designTreeContainer.InsertPage(index++, clsTree);
                    }
                }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }

                try
                {
                    if (MS.ExpandManager.HasExpandModule(ExpandModule.Types.AdminDesigner, true))
                    {
                        adminTree = new AlfaAdminTree(designManager);
                        adminTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                        adminTree.TreeContainer = designTreeContainer;

                        adminTree.RescanTree(null);
                        adminTree.Name = "Admin";
                        AlfaCore.Tr.Translate("Admin");
                        adminTree.Caption = "Admin";
                        designTreeContainer.InsertPage(index++, adminTree);
                    }
                }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }

                try
                {
                    if (MS.ExpandManager.HasExpandModule(ExpandModule.Types.PMDesigner, true))
                    {
                        pmTree = new PresentationModelTree(designManager);
                        pmTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                        pmTree.TreeContainer = designTreeContainer;

                        pmTree.RescanTree(null);
                        pmTree.Name = "Presentation";
                        AlfaCore.Tr.Translate("Presentation");
                        pmTree.Caption = "Presentation";
                        designTreeContainer.InsertPage(index++, pmTree);
                    }
                }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }

                try
                {
                    if (MS.ExpandManager.HasExpandModule(ExpandModule.Types.FunctionDesinger, true))
                    {
                        appTree = new AlfaApplicationTree(designManager);
                        appTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                        appTree.TreeContainer = designTreeContainer;

                        appTree.RescanTree(null);
                        appTree.Name = "Functions";
                        AlfaCore.Tr.Translate("Functions");
                        appTree.Caption = "Functions";
                        designTreeContainer.InsertPage(index++, appTree);
                    }
                }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }
            }

            try
            {
                if (MS.ExpandManager.HasExpandModule(ExpandModule.Types.ReportDesigner, true))
                {
                    // The report tree is told whether the publication designer module is also
                    // available. The survey tree below receives the same flag.
                    reportTree = new AlfaReportDesignTree(designManager, MS.ExpandManager.HasExpandModule(ExpandModule.Types.PublicationDesigner, true));
                    reportTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                    reportTree.TreeContainer = designTreeContainer;

                    reportTree.RescanTree(null);
                    reportTree.Name = "Reports";
                    AlfaCore.Tr.Translate("Reports");
                    reportTree.Caption = "Reports";
                    designTreeContainer.InsertPage(index++, reportTree);
                }
            }
            catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }

            try
            {
                if (MS.ExpandManager.HasExpandModule(ExpandModule.Types.PublicationDesigner, true))
                {
                    pubTree = new AlfaPublicationDesignTree(designManager);
                    pubTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                    pubTree.TreeContainer = designTreeContainer;

                    pubTree.RescanTree(null);
                    pubTree.Name = "Publications";
                    AlfaCore.Tr.Translate("Publications");
                    pubTree.Caption = "Publications";
                    designTreeContainer.InsertPage(index++, pubTree);
                }
            }
            catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }

            // This tab is also restricted to non-expert users, and the class lookup runs only
            // after both earlier conditions pass.
            try
            {
                // Besides the module, the Data Workbench tab needs the TORLAFEN_DATAWORKBENCH
                // class to exist in the loaded model.
                if (MS.User.IsExpert == false && MS.ExpandManager.HasExpandModule(ExpandModule.Types.DataWorkbenchDesigner, true) && MS.FindClassByName("ALFA_DATAWORKBENCH") != null)
                {
                    dataWorkbenchTree = new DataWorkbench_DesignTree(designManager);
                    dataWorkbenchTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                    dataWorkbenchTree.TreeContainer = designTreeContainer;

                    dataWorkbenchTree.RescanTree(null);
                    dataWorkbenchTree.Name = "Data Workbenches";
                    AlfaCore.Tr.Translate("Data Workbenches");
                    dataWorkbenchTree.Caption = "Data Workbenches";
                    designTreeContainer.InsertPage(index++, dataWorkbenchTree);
                }
            }
            catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }

            // The workflow tab keeps the name "Workflow", but its caption is "Workflows".
            // RescanDesignExplorers translates from the caption.
            if (MS.User.IsExpert == false)
            {
                try
                {
                    if (MS.ExpandManager.HasExpandModule(ExpandModule.Types.WFDesigner, true))
                    {
                        wfTree = new AlfaWorkflowTree(designManager);
                        wfTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                        wfTree.TreeContainer = designTreeContainer;

                        wfTree.RescanTree(null);
                        wfTree.Name = "Workflow";
                        AlfaCore.Tr.Translate("Workflow");
                        wfTree.Caption = "Workflows";
                        designTreeContainer.InsertPage(index++, wfTree);
                    }
                }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }
            }

            try
            {
                if (MS.User.IsExpert == false && MS.ExpandManager.HasExpandModule(ExpandModule.Types.DiagramDesigner, true))
                {
                    // The diagram document receives the form's print document before the diagram
                    // tree that uses it is created.
                    var diagramDocument = new AlfaDiagramRTE(designManager);
                    diagramDocument.PrintDoc = printDoc;
                    dgrmTree = new AlfaDesignDiagramToolTree(designManager, diagramDocument);
                    dgrmTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                    dgrmTree.TreeContainer = designTreeContainer;

                    // Here Name and Caption are assigned before RescanTree, the reverse of the
                    // order used for the earlier tabs.
                    dgrmTree.Name = "Diagrams";
                    AlfaCore.Tr.Translate("Diagrams");
                    dgrmTree.Caption = "Diagrams";

                    dgrmTree.RescanTree(null);
                    designTreeContainer.InsertPage(index++, dgrmTree);
                }
            }
            catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }

            try
            {
                if (MS.User.IsExpert == false && MS.ExpandManager.HasExpandModule(ExpandModule.Types.AlfaWeb, true))
                {
                    adifTree = new ADIF_Tree(designManager);
                    adifTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                    adifTree.TreeContainer = designTreeContainer;

                    adifTree.Name = "ADIF";
                    AlfaCore.Tr.Translate("ADIF");
                    adifTree.Caption = "ADIF";
                    adifTree.RescanTree(null);
                    designTreeContainer.InsertPage(index++, adifTree);
                }
            }
            catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }

            try
            {
                if (MS.User.IsExpert == false && MS.ExpandManager.HasExpandModule(ExpandModule.Types.EventManager, true))
                {
                    eventTree = new AEMF_DesignTree(designManager);
                    eventTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                    eventTree.TreeContainer = designTreeContainer;

                    // Name and Caption both come from the value's Datum rather than from a literal
                    // as in the other tabs.
                    var tabName = new AlfaStrValue("Reusable Elements", AlfaCore.Tr.Translate("Reusable Elements"));

                    eventTree.Name = tabName.Datum;
                    eventTree.Caption = tabName.Datum;
                    eventTree.RescanTree(null);
                    designTreeContainer.InsertPage(index++, eventTree);
                }
            }
            catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }

            try
            {
                if (MS.User.IsExpert == false && MS.ExpandManager.HasExpandModule(ExpandModule.Types.SRVDesigner, true))
                {
                    qsolTree = new SurveyTree(designManager, MS.ExpandManager.HasExpandModule(ExpandModule.Types.PublicationDesigner, true));
                    qsolTree.HelpRequested += new HelpEventHandler(ShowDesignExplorerHelp);
                    qsolTree.TreeContainer = designTreeContainer;

                    qsolTree.Name = "Surveys";
                    AlfaCore.Tr.Translate("Surveys");
                    qsolTree.Caption = "Surveys";
                    qsolTree.RescanTree(null);
                    designTreeContainer.InsertPage(index++, qsolTree);
                }
            }
            catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex); }

            // The first tab is selected only when at least one was inserted. With no licensed
            // modules the container stays empty.
            if (designTreeContainer.Items.Count > 0)
                designTreeContainer.SelectPage(0);

            designTreeContainer.ResumeLayout(true);
        }

        /// <summary>
        /// Refreshes every explorer tab inside BeginUpdate/EndUpdate. Each tab's Name becomes the
        /// translation of its Caption, which lets tab names follow a culture change, and its tree
        /// is rebuilt. Items that are not AlfaDesignExplorer are skipped, and the outer design
        /// container is redrawn once at the end.
        /// </summary>
        private void RescanDesignExplorers()
        {
            for (Int32 index = 0; index < designTreeContainer.Items.Count; index++)
            {
                if (designTreeContainer.Items[index] is AlfaDesignExplorer == true)
                {
                    AlfaDesignExplorer explorer = (AlfaDesignExplorer)designTreeContainer.Items[index];
                    explorer.BeginUpdate();

                    explorer.Name = AlfaCore.Tr.Translate(explorer.Caption);
                    explorer.RescanTree(null);

                    explorer.ResumeLayout();
                    explorer.EndUpdate();
                }
            }
            designContainer.Update();
        }

        /// <summary>
        /// Called after the meta-model is synchronized. Each explorer tab rescans and restores its
        /// tree state, and tabs of other types are ignored.
        /// </summary>
        private void MetamodelSynchronized()
        {
            for (Int32 index = 0; index < designTreeContainer.Items.Count; index++)
            {
                if (designTreeContainer.Items[index] is AlfaDesignExplorer == true)
                {
                    AlfaDesignExplorer explorer = (AlfaDesignExplorer)designTreeContainer.Items[index];

                    explorer.RescanAndRestoreTree();
                }
            }
        }

        /// <summary>
        /// Each explorer tab saves its own part of the meta-model, and non-explorer items are
        /// skipped through the null-conditional call. The GP manager and the changes-tracker
        /// information are then written once, after the loop.
        /// </summary>
        private void SaveChanges()
        {
            for (Int32 index = 0; index < designTreeContainer.Items.Count; index++)
            {
                (designTreeContainer.Items[index] as AlfaDesignExplorer)?.SaveMetaModel();
            }
            // When MM then always update GP
            MS.GPManager.SaveIntoDatabase();
            // When MM then always update MM changes tracker info in database
            AlfaMMChangesTracker.SaveMMChangesTracking();
        }

        /// <summary>
        /// Propagates the meta-model changed flag to every explorer tab, skipping any item that is
        /// not an AlfaDesignExplorer.
        /// </summary>
        private void SetMetaModelChanged()
        {
            for (Int32 index = 0; index < designTreeContainer.Items.Count; index++)
            {
                (designTreeContainer.Items[index] as AlfaDesignExplorer)?.SetMetaModelChanged();
            }
        }

        /// <summary>
        /// Selects the first PresentationModelTree tab and asks it to locate the object, then
        /// returns, so later tabs are never searched. If no presentation tab exists, the call does
        /// nothing.
        /// </summary>
        private void FindDesignObject(IPresentationObject anObjectToFind)
        {
            for (Int32 index = 0; index < designTreeContainer.Items.Count; index++)
            {
                if (designTreeContainer.Items[index] is AlfaDesignExplorer == true)
                {
                    AlfaDesignExplorer explorer = (AlfaDesignExplorer)designTreeContainer.Items[index];
                    if (explorer is PresentationModelTree)
                    {
                        designTreeContainer.SelectPage(explorer);

                        ((PresentationModelTree)explorer).FindPresentationObject(anObjectToFind);
                        return;
                    }
                }
            }
        }
    }
}
