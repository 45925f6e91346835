/*
 * Context-menu handlers for the presentation-model design tree that create view-model definitions,
 * toggle or migrate view settings, and export reports. The creation handlers share one pattern:
 * build a definition, add it to the matching collection on the view manager VM, sort that
 * collection, rebuild or add the tree node, then call SetChanges so the definition is recorded as
 * modified. The report and export handlers ask for a target file through a dialog, show a wait
 * cursor during the work, and pass any exception message to AlfaGui.ShowError instead of letting
 * it propagate. Several handlers return at once when no tree node is selected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BellaTra;
using QuanoLix;
using AlfaCore;
using System.Text;
using ZendeLin;
using PrideRen;
using AlfaWin;


namespace AlfaDesign
{

    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        #region Contextmenu calls

        /// <summary>
        /// Writes an HTML report of object views to a user-chosen file through ViewAnalyser;
        /// cancelling the save dialog ends the command with nothing written.
        /// </summary>
        private void CmObjectViewsReport(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            System.Windows.Forms.SaveFileDialog lSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            lSaveFileDialog.Filter = "HTML files (*.html)|*.html";
            lSaveFileDialog.RestoreDirectory = true;
            lSaveFileDialog.FileName = "ObjectViewsReport.html";
            System.Windows.Forms.DialogResult lFileResult = lSaveFileDialog.ShowDialog();
            lSaveFileDialog.Dispose();
            if (lFileResult != DialogResult.OK) return;
            string lOutputFileName = lSaveFileDialog.FileName;
            // The finally block resets the cursor to the default, even when the report throws.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                ViewAnalyser lViewAnalyser = new ViewAnalyser(ms, lSaveFileDialog.FileName);
                lViewAnalyser.CreateObjectViewsReport();
            }
            catch (Exception lEx)
            {
                AlfaGui.ShowError(lEx.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void CmGSStyleFlowPanelsON(AlfaUniEntry anEntry)
        {
            this.ToggleGSStyleFlowPanelsFlag(true);
        }

        private void CmGSStyleFlowPanelsOFF(AlfaUniEntry anEntry)
        {
            this.ToggleGSStyleFlowPanelsFlag(false);
        }

        /// <summary>
        /// Shared by the ON and OFF commands. VM.ToggleGSStyleFlowPanels returns the views it
        /// changed, and each of them is passed to SetChanges so that only those views are marked
        /// modified.
        /// </summary>
        private void ToggleGSStyleFlowPanelsFlag(bool bOn)
        {
            Cursor lCurrentCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor; // This operation may take some time.
            try
            {
                List<AlfaObjectViewDef> lChangedViewArray = VM.ToggleGSStyleFlowPanels(bOn);
                for (int i = 0; i < lChangedViewArray.Count; i++)
                {
                    AlfaObjectViewDef lView = lChangedViewArray[i];
                    this.SetChanges(lView);
                }
            }
            finally
            {
                // Restores whatever cursor was active before, rather than forcing the default
                // cursor.
                Cursor.Current = lCurrentCursor; // Restore the cursor.
            }
        }

        private void CmMigrateObjectViews_50_51(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The expand manager is flagged as changed only when the migration reports true; a
                // false result leaves that flag untouched.
                if (MS.ViewManager.MigrateObjectProfiles_50_51())
                {
                    MS.ExpandManager.Changed = true;
                }
            }
            catch (Exception lEx)
            {
                AlfaGui.ShowError(lEx.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Creates a state monitor for a class picked from a sorted list. The monitor takes its
        /// name from the class name, so a second monitor for the same class is rejected before
        /// anything is added.
        /// </summary>
        private void CmNewStateMonitor(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            AlfaModelSource lModel = MS;
            AlfaViewManager lVM = VM;

            AlfaObjSelectComboDlg lComboDlg = new AlfaObjSelectComboDlg();
            lComboDlg.Text = Tr.Translate("Select Class");
            AlfaStrArray lNames = new AlfaStrArray();
            // Light design mode offers only the public classes of the current model. Other modes
            // take every class name from AlfaRunTimeEnv.ModelSource.
            if (IsDesignLightMode)
            {
                for (int i = 0; i < lModel.Classes.Count; i++)
                {
                    AlfaClass lClass = lModel.Classes[i];
                    if (lClass.IsPublic)
                    {
                        lNames.Add(lClass.Name);
                    }
                }
            }
            else
            {
                lNames = AlfaRunTimeEnv.ModelSource.GetAllClassNames();
            }
            lNames.Sort();
            lComboDlg.Items = lNames;
            DialogResult lDialogResult = lComboDlg.ShowDialog();
            lComboDlg.Dispose();
            if ((lDialogResult != DialogResult.OK) || lComboDlg.SelectionCount == 0) return;
            string lKeyClass = (string)lComboDlg.Selection[0];

            // Monitors are looked up by name, and the name equals the class name, so this check
            // catches a duplicate class.
            if (lVM.Monitors.FindByName(lKeyClass) != null)
            {
                AlfaGui.ShowError("A monitor already exists for the selected class.");
                return;
            }

            AlfaStateMonitorDef lMonitor = new AlfaStateMonitorDef();
            lMonitor.Name = lKeyClass;
            lMonitor.ClassName = lKeyClass;
            // A monitor joins a group only when it is created from a group node, whose Tag is the
            // string "MonitorGroup" and whose Text is the group name.
            if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "MonitorGroup")
            {
                lMonitor.Group = SelectedNode.Text;
            }
            lMonitor.Guid = AlfaGuid.New();
            if (IsDesignLightMode)
            {
                lMonitor.Accessibility = AlfaAccessibility.Private;
            }
            // Adding and then sorting keeps the monitor list ordered. RescanMonitors receives the
            // new monitor, and SetChanges records it as modified.
            lVM.Monitors.Add(lMonitor);
            lVM.Monitors.Sort();

            RescanMonitors(lMonitor);
            SetChanges(lMonitor);
        }

        private void CmNewStateMonitorItem(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            TreeNode lSelectedNode = SelectedNode;
            // The selected node's Tag must be an AlfaStateMonitorDef, or this cast throws
            // InvalidCastException.
            AlfaStateMonitorDef lMonitor = (AlfaStateMonitorDef)lSelectedNode.Tag;
            AlfaStateMonitorItemDef lItem = new AlfaStateMonitorItemDef();
            lItem.Name = "NoName";
            lMonitor.Items.Add(lItem);
            // Only the selected monitor's node is rescanned, so the new "NoName" item appears
            // under it.
            RescanMonitorNode(lSelectedNode);
            SetChanges(lMonitor);
        }
        

        private void CmNewSolutionManager(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            AlfaViewManager lVM = VM;
            // GetSolutionManagerUniqueName turns the base name "SolutionManager" into one not yet
            // taken by another solution manager.
            string lName = lVM.GetSolutionManagerUniqueName("SolutionManager");
            AlfaSolutionManagerDef lSolutionManager = new AlfaSolutionManagerDef();
            lSolutionManager.Name = lName;
            if (IsDesignLightMode)
            {
                lSolutionManager.Accessibility = AlfaAccessibility.Private;
            }
            lVM.SolutionManagers.Add(lSolutionManager);
            lVM.SolutionManagers.Sort();
            // The rescan sits between BeginUpdate and EndUpdate, and these two calls must stay
            // paired.
            BeginUpdate();
            RescanSolutionManagers(lSolutionManager);
            EndUpdate();
            SetChanges(lSolutionManager);        
        }

        private void CmGenerateWebServices(AlfaUniEntry anEntry)
        {
        }

        /// <summary>
        /// Creates a guided data view for a chosen class, places the new node under the selected
        /// node and selects it.
        /// </summary>
        private void CmNewGuidedDataView(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            string lClassName = "";

            AlfaObjSelectComboDlg lComboDlg = new AlfaObjSelectComboDlg();
            lComboDlg.Text = Tr.Translate("Select Class");
            AlfaStrArray lNames = new AlfaStrArray();
            foreach (AlfaClass lClass in MS.Classes)
            {
                // In design mode every class is offered; otherwise only classes whose Visibility
                // is Visible are listed.
                if (IsDesignMode || lClass.Visibility == Visibility.Visible)
                {
                    lNames.Add(lClass.Name);
                }
            }
            lNames.Sort();
            lComboDlg.Items = lNames;
            DialogResult lDialogResult = lComboDlg.ShowDialog();
            lComboDlg.Dispose();
            if ((lDialogResult != DialogResult.OK) || lComboDlg.SelectionCount == 0) return;
            lClassName = (string)lComboDlg.Selection[0];
            if (!string.IsNullOrWhiteSpace(lClassName))
            {
                AlfaViewManager lVM = VM;
                string lGroup = "";
                // The group is taken from the selected node only when that node's Tag is the
                // string "GuidedDataViewGroup"; otherwise the group stays empty.
                if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "GuidedDataViewGroup")
                {
                    lGroup = SelectedNode.Text;
                }
                GuidedDataViewDef lView = new GuidedDataViewDef();
                AlfaClass lClass = MS.FindClassByName(lClassName);
                if (lClass != null)
                {
                    lView.ClassName = lClassName;
                    // A non-blank IDPrefix is preferred over the class name. For example, class
                    // "Order" with IDPrefix "ORD" gives "ORD_GuidedDataView", while a blank prefix
                    // gives "Order_GuidedDataView".
                    string lKeyPrefix = string.IsNullOrWhiteSpace(lClass.IDPrefix) ? lClass.Name : lClass.IDPrefix;
                    lView.Name = lKeyPrefix + "_GuidedDataView";
                }
                // The name is made unique among guided data views. If the class lookup returned
                // null, ClassName and the prefixed name were never set before this call.
                lView.Name = lVM.GetGuidedDataViewUniqueName(lView.Name);
                lView.Group = lGroup;
                lView.TechInfo.ChangeTechInfoAsCreated(false);
                if (IsDesignLightMode)
                {
                    lView.Accessibility = AlfaAccessibility.Private;
                    lView.Visibility = Visibility.Visible;
                }
                lVM.GuidedDataViews.Add(lView);
                lVM.GuidedDataViews.Sort();
                TreeNode lNewNode = CreateGuidedDataViewNode(SelectedNode, lView, lView);
                SelectedNode = lNewNode;
                SetChanges(lView);
            }
        }

        private void CmNewCategorizedVisualItem(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            AlfaViewManager lVM = VM;
            TreeNode lSelectedNode = SelectedNode;

            CategorizedVisualItem lCategorizedVisualItem = new CategorizedVisualItem();
            lCategorizedVisualItem.Name = lVM.GetCategorizedVisualItemUniqueName("CategorizedVisualItem");
            if (IsDesignLightMode)
            {
                lCategorizedVisualItem.Accessibility = AlfaAccessibility.Private;
                lCategorizedVisualItem.Visibility = Visibility.Visible;
            }
            lVM.CategorizedVisualItems.Add(lCategorizedVisualItem);
            lVM.CategorizedVisualItems.Sort();
            SetChanges(lCategorizedVisualItem);
            // The new node always goes under categorizedVisualItemRoot, whichever node is
            // selected, and then becomes the selected node.
            SelectedNode = CreateCategorizedVisualItemNode(categorizedVisualItemRoot, lCategorizedVisualItem, null);
        }


        /// <summary>
        /// Exports every view-model object changed after a user-entered date into one XML file.
        /// </summary>
        private void CmSaveChangesByDate(AlfaUniEntry anEntry)
        {
            #region Get date

            AlfaViewManager lVM = VM;
            string lDateString = DateTime.Today.ToShortDateString();
            // The prompt starts with today's date in short format. A false return from ShowText
            // ends the command.
            if (!AlfaGui.ShowText(Tr.Translate("Enter Date"), ref lDateString, true)) return;
            DateTime lDate;
            try
            {
                // DateTime.Parse reads the text using the current culture. Text it cannot parse
                // shows the exception message and ends the command.
                lDate = DateTime.Parse(lDateString);
            }
            catch (Exception lEx)
            {
                AlfaGui.ShowError(lEx.Message);
                return;
            }
            #endregion

            #region Createfile name
            IxviDexInfoFilter lFilter = new IxviDexInfoFilter();
            lFilter.UpdatedAfter = lDate;
            AlfaObjectArray lObs = lVM.GetChangedObjectsByFilter(lFilter);

            // When nothing has changed since the date, the user is told so and no save dialog
            // opens.
            if(lObs.Count == 0)
            {
                AlfaGui.ShowInfo(Tr.Translate("No changes have been found."));
                return;
            }
            // Day and month are padded to two digits. For example, day 5 and month 3 give "05_03_"
            // followed by the year, so the suggested file name is "AppModel_Changes_05_03_" plus
            // the year plus ".xml".
            string lOutputFileName = lDate.Day.ToString("D2") + "_" + lDate.Month.ToString("D2") + "_" +
                             lDate.Year.ToString(); //"D2" will add 0 if it's needed ( lit. format decimal 2 )

            System.Windows.Forms.SaveFileDialog lSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            lSaveFileDialog.Filter = Tr.Translate("XML files") + " (*.xml)|*.xml";
            lSaveFileDialog.RestoreDirectory = true;
            lSaveFileDialog.FileName = "AppModel_Changes_" + lOutputFileName + ".xml";
            System.Windows.Forms.DialogResult lFileResult = lSaveFileDialog.ShowDialog();
            lSaveFileDialog.Dispose();
            if (lFileResult != DialogResult.OK) return;
            #endregion
            
            string lHeaderText = DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
            AlfaXmlWriter lWriter = null;
            try
            {
                lWriter = new AlfaXmlWriter(lSaveFileDialog.FileName, Encoding.UTF8);
                lWriter.WriteStartDocument();
                // Every changed object writes its own XML inside one shared root element. The cast
                // to AlfaObjectDef throws for any other type, and that exception is caught below.
                lWriter.WriteStartElement("BriritorViewModel");
                for (int i = 0; i < lObs.Count; i++)
                {
                    ((AlfaObjectDef)lObs[i]).WriteXml(lWriter);
                }
                lWriter.WriteEndElement();
                lWriter.WriteEndDocument();
            }
            catch (Exception lEx)
            {
                AlfaGui.ShowError(lEx.Message);
            }
            finally
            {
                // The writer is closed only if its constructor succeeded, so a failure to open the
                // file does not cause a null call here.
                if (lWriter != null)
                    lWriter.Close();
            }
        }

        /// <summary>
        /// Runs a view analysis using the output file and search directories chosen in
        /// AlfaViewAnalyzerForm, with the tree as the dialog's owner.
        /// </summary>
        private void CmAnalyzeViews(AlfaUniEntry entry)
        {
            Cursor lCursor = Cursor.Current;
            try
            {
                AlfaViewAnalyzerForm lForm = new AlfaViewAnalyzerForm();
                if (lForm.ShowDialog(tree) == DialogResult.OK)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    lForm.Dispose();
                    // The output file name and directory list are read from the form after
                    // Dispose. The wait cursor is set only after the user confirms with OK.
                    string lFileName = lForm.OutputFileName;
                    AlfaStrArray lDirectoryArray = lForm.DirectoryArray;
                    ViewAnalyser lReport = new ViewAnalyser(MS, lFileName);
                    lReport.DirectoriesToSeek = lDirectoryArray;
                    lReport.Run();
                }

            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
            finally
            {
                // Restores the cursor that was active before the command, whether the analysis
                // finished, failed or was cancelled.
                Cursor.Current = lCursor;
            }
        }
        #endregion
    }
}
