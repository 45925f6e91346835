/*
 * Context-menu handlers and factory helpers for the presentation-model design tree: adding entries
 * to guided data views, creating edit views, wizards, class settings and object views, and filling
 * a class settings' system content repository. Most handlers build a candidate list from the view
 * manager VM or the data workbench manager, let the user pick in a multi-select dialog, and turn
 * the picks into AlfaViewEntry objects. Those entries are written into the model, SetChanges
 * records the change, and tree nodes are rebuilt between BeginUpdate and EndUpdate. The repository
 * handlers expect the selected node's parent to carry an AlfaClassSettings, and they report any
 * exception through AlfaGui.ShowError instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using System.Windows.Forms;
using BellaTra;
using AlfaCore.DataWorkbench;
using System.Text.RegularExpressions;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        #region Presentation Model management

        /// <summary>
        /// Adds one graphic-view entry per view the user picks to the guided data view stored in
        /// the selected node's Tag, then rebuilds that node so the new entries show up.
        /// </summary>
        private void CmAddGraphicViewToGDV(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
                return;

            // The direct cast assumes this handler only runs on a node whose Tag is a
            // GuidedDataViewDef; any other Tag throws an InvalidCastException here.
            GuidedDataViewDef gdv = (GuidedDataViewDef)SelectedNode.Tag;
            AlfaViewManager viewManager = VM;
            AlfaViewDefArray views = new AlfaViewDefArray();

            // The views are copied into a new array, so filtering and sorting below leave
            // viewManager.Views untouched.
            views.AddRange(viewManager.Views);
            // In design-light mode views marked Visible are not offered; the loop runs backwards
            // so RemoveAt does not shift indexes it has yet to visit.
            if (IsDesignLightMode)
                for (int i = views.Count - 1; i >= 0; i--)
                    if (views[i].Visibility == Visibility.Visible)
                        views.RemoveAt(i);
            views.Sort();

            AlfaObjSelectComboDlg viewDlg = new AlfaObjSelectComboDlg();
            viewDlg.Text = Tr.Translate(AlfaUIControlTexts.SelectView);
            viewDlg.Items = views;
            viewDlg.SelectionMode = SelectionMode.MultiExtended;
            DialogResult result = viewDlg.ShowDialog();
            viewDlg.Dispose();
            // A cancelled dialog or an OK with nothing selected leaves the model and tree
            // unchanged.
            if (result != DialogResult.OK || viewDlg.SelectionCount == 0)
                return;

            AlfaViewEntryArray entries = new AlfaViewEntryArray();

            for (int i = 0; i < viewDlg.Selection.Count; i++)
            {
                AlfaViewDef view = (AlfaViewDef)viewDlg.Selection[i];
                entries.AddGraphicView(view.Name);
            }

            // Guards the entries[0] access further down, which needs at least one new entry.
            if (entries.Count == 0)
                return;

            // set width
            for (int i = 0; i < entries.Count; i++)
            {
                // Each new entry gets the fixed width 12 and takes over the guided data view's
                // accessibility, so every entry added in one pick is configured alike.
                entries[i].Width = 12;
                entries[i].Accessibility = gdv.Accessibility;
            }

            gdv.Entries.Adjoin(entries);
            // The model is marked changed before the tree is rebuilt, so the edit is recorded even
            // if the rebuild fails.
            SetChanges(gdv);

            BeginUpdate();
            // The node is rebuilt from the guided data view's updated entries, and the first newly
            // added entry is passed along with it.
            RescanGuidedDataViewNode(SelectedNode, entries[0]);
            EndUpdate();
            SelectedNode.Expand();
            SelectedNode.EnsureVisible();
        }

        /// <summary>
        /// Same flow as CmAddGraphicViewToGDV, but the candidates are all data workbenches from the
        /// manager with no design-light filtering, and each pick becomes a data-workbench entry.
        /// </summary>
        private void CmAddDataWorkbenchToGDV(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
                return;

            GuidedDataViewDef gdv = (GuidedDataViewDef)SelectedNode.Tag;

            AlfaCore.DataWorkbench.DataWorkbenchDefArray dws = new AlfaCore.DataWorkbench.DataWorkbenchDefArray();
            dws.AddRange(ms.DataWorkbenchManager.DataWorkbenches);
            dws.Sort();

            AlfaObjSelectComboDlg dwDlg = new AlfaObjSelectComboDlg();
            dwDlg.Text = Tr.Translate("Select Data Workbench");
            dwDlg.Items = dws;
            dwDlg.SelectionMode = SelectionMode.MultiExtended;
            DialogResult result = dwDlg.ShowDialog();
            dwDlg.Dispose();
            if (result != DialogResult.OK || dwDlg.SelectionCount == 0)
                return;

            AlfaViewEntryArray entries = new AlfaViewEntryArray();

            for (int i = 0; i < dwDlg.Selection.Count; i++)
            {
                AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = dwDlg.Selection[i] as AlfaCore.DataWorkbench.DataWorkbenchDef;
                entries.AddDataWorkbench(dwDef.Name);
            }

            if (entries.Count == 0)
                return;

            // As with graphic views, every added entry gets width 12 and the guided data view's
            // accessibility before it is adjoined.
            for (int i = 0; i < entries.Count; i++)
            {
                entries[i].Width = 12;
                entries[i].Accessibility = gdv.Accessibility;
            }

            gdv.Entries.Adjoin(entries);
            SetChanges(gdv);

            BeginUpdate();
            RescanGuidedDataViewNode(SelectedNode, entries[0]);
            EndUpdate();
            SelectedNode.Expand();
            SelectedNode.EnsureVisible();
        }

        /// <summary>
        /// Registers a new instance-editor view for a class. Example: class "Customer" yields the
        /// base name "CustomerDialog", and GetEditViewUniqueName returns the final name. Unlike the
        /// other creators below, it applies no design-light accessibility and makes no SetChanges
        /// call.
        /// </summary>
        public AlfaViewDef CreateEditView(string aClassName, string aGroup)
        {
            AlfaViewManager viewManager = VM;
            AlfaViewDef view = new AlfaViewDef();
            view.Type = AlfaViewDef.Types.InstanceEditor;
            view.ClassName = aClassName;
            view.Name = viewManager.GetEditViewUniqueName(aClassName + "Dialog");
            view.Group = aGroup;
            view.Guid = AlfaGuid.New();
            view.TechInfo.ChangeTechInfoAsCreated(false);
            // Sorting right after Add keeps EditViews ordered for code that lists them.
            viewManager.EditViews.Add(view);
            viewManager.EditViews.Sort();
            return view;
        }

        /// <summary>
        /// Creates a wizard for an existing class and registers it with the view manager. It throws
        /// a translated error when MS cannot find the class, so callers must be ready for an
        /// exception.
        /// </summary>
        public AlfaWizardDef CreateWizard(string aClassName, string aGroup)
        {
            AlfaViewManager viewManager = VM;
            AlfaClass alfaClass = MS.FindClassByName(aClassName);
            if (alfaClass == null)
                throw new Exception(String.Format(Tr.Translate("The class {0} has not been found."), aClassName));

            AlfaWizardDef wizard = new AlfaWizardDef();
            wizard.Guid = AlfaGuid.New();
            wizard.Group = aGroup;
            wizard.ClassName = aClassName;
            // The base name uses the class ID prefix when it has one. Example: prefix "ORD" gives
            // "ORD_Wizard", and an empty prefix gives plain "Wizard", before GetWizardUniqueName
            // turns it into the final name.
            if (alfaClass.IDPrefix != "")
                wizard.Name = viewManager.GetWizardUniqueName(alfaClass.IDPrefix + "_Wizard");
            else
                wizard.Name = viewManager.GetWizardUniqueName("Wizard");
            // In design-light mode new objects are made Private and Visible. The graphic-view
            // pickers in this file hide Visible views in that mode.
            if (IsDesignLightMode)
            {
                wizard.Accessibility = AlfaAccessibility.Private;
                wizard.Visibility = Visibility.Visible;
            }
            viewManager.Wizards.Add(wizard);
            viewManager.Wizards.Sort();
            return wizard;
        }

        /// <summary>
        /// Creates and registers class settings for a class name that may carry a stereotype. An
        /// empty name yields null and nothing is added.
        /// </summary>
        internal AlfaClassSettings CreateClassSettings(string aClassName)
        {
            if (aClassName == "")
                return null;

            String stereotype = "";
            // ParseClassName returns the bare class name and fills stereotype through the ref
            // parameter; stereotype starts empty, so it stays empty when ParseClassName leaves it
            // unset.
            aClassName = AlfaClass.ParseClassName(aClassName, ref stereotype);
                        
            AlfaClassSettings clsSet = new AlfaClassSettings();
            clsSet.ClassName = aClassName;
            clsSet.Stereotype = stereotype;
            // The base name is the class name, or class name plus "_" plus stereotype when one was
            // parsed. Example: class "Order" with stereotype "Archive" gives "Order_Archive",
            // which GetClassSettingsUniqueName then resolves to the final name.
            if (stereotype == "")
            {
                clsSet.Name = VM.GetClassSettingsUniqueName(aClassName);
            }
            else
            {
                clsSet.Name = VM.GetClassSettingsUniqueName(aClassName + "_" + stereotype);
            }

            // The first settings created for a given class and stereotype pair becomes the
            // default; later ones stay non-default while a default already exists.
            if (VM.ClassSettingsArray.FindDefaultByClass(aClassName, stereotype) == null)
                clsSet.IsDefault = true;
            clsSet.Guid = AlfaGuid.New();
            if (IsDesignLightMode)
            {
                clsSet.Accessibility = AlfaAccessibility.Private;
                clsSet.Visibility = Visibility.Visible;
            }

            VM.ClassSettingsArray.Add(clsSet);
            VM.ClassSettingsArray.Sort();

            // Only this creator calls SetChanges itself; the other creators here just add to and
            // sort their collections.
            SetChanges(clsSet);
            return clsSet;
        }

        /// <summary>
        /// Creates an object view (content area) and registers it. The class is looked up only to
        /// set ClassName and to choose a name prefix.
        /// </summary>
        public AlfaObjectViewDef CreateObjectView(String aClassName, string aGroup)
        {
            AlfaViewManager viewManager = VM;
            AlfaObjectViewDef objectView = new AlfaObjectViewDef();
            AlfaClass cls = MS.FindClassByName(aClassName);
            if (cls != null)
            {
                objectView.ClassName = aClassName;
                // A blank or whitespace-only ID prefix falls back to the class name. Example:
                // class "Invoice" with prefix "INV" gives "INV_ContentArea", and with no prefix
                // gives "Invoice_ContentArea".
                string prefix = String.IsNullOrWhiteSpace(cls.IDPrefix) ? cls.Name : cls.IDPrefix;
                objectView.Name = prefix + "_ContentArea";
            }
            else
                objectView.Name = "NC_ContentArea";
            // When the class was not found, ClassName stays unset and the base name is
            // "NC_ContentArea"; both cases go through GetObjectViewUniqueName for the final name.
            objectView.Name = viewManager.GetObjectViewUniqueName(objectView.Name);
            objectView.Group = aGroup;
            objectView.TechInfo.ChangeTechInfoAsCreated(false);
            if (IsDesignLightMode)
            {
                objectView.Accessibility = AlfaAccessibility.Private;
                objectView.Visibility = Visibility.Visible;
            }
            viewManager.ObjectViews.Add(objectView);
            viewManager.ObjectViews.Sort();
            return objectView;
        }
        #endregion

        #region Systém Content Reposittory for class settings node
        /// <summary>
        /// Adds picked data workbenches to the system content repository of the class settings that
        /// owns the selected node. Workbenches already in that repository are left out of the
        /// choices.
        /// </summary>
        private void CmAddSystemRepoDataWorkbench(AlfaUniEntry anEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                // The selected node is expected to be a child of a class settings node; if the
                // parent's Tag is something else, the handler does nothing.
                AlfaClassSettings CLSet = SelectedNode.Parent.Tag as AlfaClassSettings;
                if (CLSet == null)
                    return;

                AlfaCore.DataWorkbench.DataWorkbenchDefArray dws = new AlfaCore.DataWorkbench.DataWorkbenchDefArray();
                dws.AddRange(ms.DataWorkbenchManager.DataWorkbenches);
                dws.Sort();
                // Removes workbenches that already have a data-workbench entry of the same name in
                // the repository, walking backwards so removals do not skip items.
                for (int i = dws.Count - 1; i >= 0; i--)
                    if (CLSet.SystemContentRepoItems.Find(e => e.Name == dws[i].Name && e.Type == AlfaViewEntry.Types.DataWorkbench) != null)
                    {
                        dws.RemoveAt(i);
                    }

                AlfaObjSelectComboDlg dwDlg = new AlfaObjSelectComboDlg();
                dwDlg.Text = Tr.Translate("Select Data Workbench");
                dwDlg.Items = dws;
                dwDlg.SelectionMode = SelectionMode.MultiExtended;
                DialogResult result = dwDlg.ShowDialog();
                dwDlg.Dispose();
                if (result != DialogResult.OK || dwDlg.SelectionCount == 0)
                    return;

                AlfaViewEntryArray entries = new AlfaViewEntryArray();

                for (int i = 0; i < dwDlg.Selection.Count; i++)
                {
                    AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = dwDlg.Selection[i] as AlfaCore.DataWorkbench.DataWorkbenchDef;
                    entries.AddDataWorkbench(dwDef.Name);
                }

                if (entries.Count == 0 || CLSet == null)
                    return;

                // addedItems collects only the entries the repository did not already contain, so
                // tree nodes are created only for real additions.
                AlfaViewEntryArray addedItems = new AlfaViewEntryArray();
                for (int i = 0; i < entries.Count; i++)
                {
                    AlfaViewEntry entry = entries[i];
                    // Each entry takes the class settings' accessibility and is flagged as a
                    // system repository item before the Contains check.
                    entry.Accessibility = CLSet.Accessibility;
                    entry.IsSystemRepoItem = true;
                    if (!CLSet.SystemContentRepoItems.Contains(entry))
                    {
                        addedItems.Add(entry);
                        CLSet.SystemContentRepoItems.Add(entry);                        
                    }
                }

                // Both this tree manager and the expand manager are told about the change to the
                // class settings.
                SetChanges(CLSet);
                ms.ExpandManager.SetChanges(CLSet);

                // s keeps the originally selected node, so every new node is created under it.
                // SelectedNode is reassigned on each pass, which leaves the last added node
                // selected.
                TreeNode s = SelectedNode;
                BeginUpdate();  
                foreach (AlfaViewEntry item in addedItems)                    
                    SelectedNode = CreateClassSystemContentRepoItemsNode(s, item, item);
                EndUpdate();
            }
            catch (Exception ex)
            {
                // Any exception in the handler, including a selected node with no parent, is shown
                // to the user, and whatever changes were made before it stay in place.
                AlfaGui.ShowError(tree, ex);
            }
        }

        /// <summary>
        /// Lets the user pick property groups and adds each as a property-group entry to the class
        /// settings' system content repository. The entry's property list merges the class's own
        /// properties of that group with those listed in class settings.
        /// </summary>
        private void CmAddSystemContentRepoPropertyGroup(AlfaUniEntry aMenuEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                TreeNode s = SelectedNode;
                QuanoLix.AlfaClassSettings clsSet = s.Parent.Tag as QuanoLix.AlfaClassSettings;
                
                AlfaClass alfaClass = ms.FindClassByName(clsSet.ClassName);
                // The dialog receives the repository's current items along with the model service.
                PropGridGroupSelector grpSelDlg = new PropGridGroupSelector(MS, clsSet.SystemContentRepoItems);                
                DialogResult result = grpSelDlg.ShowDialog(tree);
                grpSelDlg.Dispose();
                if (result != DialogResult.OK)
                    return;

                AlfaCore.AlfaPropertyGroupArray newProps = grpSelDlg.SelectedGrps;
                AlfaViewEntryArray pgs = new AlfaViewEntryArray();
                // Inside this lambda, return skips the current group, the same as continue would
                // in a loop.
                newProps.ForEach(selPropGroup =>
                {
                    if (selPropGroup == null)
                        return;

                    // Add props from settings 
                    AlfaStrArray props = MS.Solution.GetPropertiesByGroupFromClassSettings(alfaClass.Name, selPropGroup.Name);

                    // Add refered props
                    AlfaStrArray referedProps = alfaClass != null ? alfaClass.GetPropertiesByGroup(selPropGroup.Name) : new AlfaStrArray();
                                        
                    // Example: if the class lists A and B for the group and the settings list B
                    // and C, the entry ends up with A, B and C after the duplicates are removed.
                    referedProps.AddRange(props);
                    referedProps.RemoveDuplications();
                    AlfaViewEntry pgEntry = new AlfaViewEntry(selPropGroup.Name, AlfaViewEntry.Types.PropertyGroup);
                    pgEntry.AddedGrpProperties = referedProps;

                    pgEntry.IsSystemRepoItem = true;
                    if (IsDesignLightMode)
                        pgEntry.Accessibility = AlfaAccessibility.Private;
                    // The class settings' accessibility is what the entry finally carries, since
                    // this assignment follows the design-light one.
                    pgEntry.Accessibility = clsSet.Accessibility;

                    // A group whose entry the repository already contains is skipped, with no tree
                    // node and no second copy.
                    if (clsSet.SystemContentRepoItems.Contains(pgEntry))
                        return;

                    pgs.Add(pgEntry);
                    clsSet.SystemContentRepoItems.Add(pgEntry);
                });

                SetChanges(clsSet);
                ms.ExpandManager.SetChanges(clsSet);

                BeginUpdate();
                // sa is the same node as s here, so new group nodes go under the originally
                // selected node, which is then expanded and reselected.
                TreeNode sa = SelectedNode;
                foreach (AlfaViewEntry item in pgs)
                    CreateClassSystemContentRepoItemsNode(sa, item, item);
                EndUpdate();

                s.Expand();
                SelectedNode = s;
                SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
        }

        /// <summary>
        /// Adds picked graphic views to the class settings' system content repository and creates
        /// tree nodes under the selected node for those that were new.
        /// </summary>
        private void CmAddSystemContentRepoGraphicView(AlfaUniEntry aMenuEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                TreeNode s = SelectedNode;
                
                AlfaViewManager viewManager = VM;
                AlfaViewDefArray views = new AlfaViewDefArray();
                QuanoLix.AlfaClassSettings clsSet = s.Parent.Tag as QuanoLix.AlfaClassSettings;

                views.AddRange(viewManager.Views);
                // Both filters sit inside the design-light check: in that mode Visible views and
                // views already in the repository are dropped, and outside it every view is
                // offered, with the Contains check below deciding what is actually added.
                if (IsDesignLightMode)
                    for (int i = views.Count - 1; i >= 0; i--)
                        if (views[i].Visibility == Visibility.Visible)
                            views.RemoveAt(i);
                        else if (clsSet.SystemContentRepoItems.Find(e => e.Name == views[i].Name && e.Type == AlfaViewEntry.Types.GraphicView) != null)
                        {
                            views.RemoveAt(i);
                        }
                views.Sort();

                AlfaObjSelectComboDlg viewDlg = new AlfaObjSelectComboDlg();
                viewDlg.Text = Tr.Translate(AlfaUIControlTexts.SelectView);
                viewDlg.Items = views;
                viewDlg.SelectionMode = SelectionMode.MultiExtended;
                DialogResult result = viewDlg.ShowDialog();
                viewDlg.Dispose();
                if (result != DialogResult.OK || viewDlg.SelectionCount == 0)
                    return;

                AlfaViewEntryArray entries = new AlfaViewEntryArray();

                for (int i = 0; i < viewDlg.Selection.Count; i++)
                {
                    // Picks that are not AlfaViewDef are skipped.
                    AlfaViewDef view = viewDlg.Selection[i] as AlfaViewDef;
                    if (view != null)
                    {
                        AlfaViewEntry entry = new AlfaViewEntry(view.Name, AlfaViewEntry.Types.GraphicView);
                        entry.IsSystemRepoItem = true;
                        if (IsDesignLightMode)
                            entry.Accessibility = AlfaAccessibility.Private;
                        entry.Accessibility = clsSet.Accessibility;

                        // Only entries the repository does not yet contain are added to it and get
                        // a tree node.
                        if (!clsSet.SystemContentRepoItems.Contains(entry))
                        {
                            entries.Add(entry);
                            clsSet.SystemContentRepoItems.Add(entry);
                        }
                    }
                }

                // The change is recorded even when every pick was already present and nothing was
                // added.
                SetChanges(clsSet);
                ms.ExpandManager.SetChanges(clsSet);

                BeginUpdate();
                TreeNode sa = SelectedNode;
                foreach (AlfaViewEntry item in entries)
                    CreateClassSystemContentRepoItemsNode(sa, item, item);
                EndUpdate();

                s.Expand();
                SelectedNode = s;
                SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
        }

        /// <summary>
        /// Adds picked categorized visual items to the class settings' system content repository,
        /// using the same pick, filter and add flow as the graphic-view handler.
        /// </summary>
        private void CmAddSystemContentRepoCategorizedVisualItem(AlfaUniEntry aMenuEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                TreeNode s = SelectedNode;

                AlfaViewManager viewManager = VM;
                QuanoLix.CategorizedVisualItemArray visualItems = new QuanoLix.CategorizedVisualItemArray();
                QuanoLix.AlfaClassSettings clsSet = s.Parent.Tag as QuanoLix.AlfaClassSettings;

                visualItems.AddRange(viewManager.CategorizedVisualItems);
                // Here the filters run in every mode: items marked Visible and items already in
                // the repository as categorized-visual-item entries are removed, going backwards
                // to keep indexes valid.
                for (int i = visualItems.Count - 1; i >= 0; i--)
                    if (visualItems[i].Visibility == Visibility.Visible)
                    {
                        visualItems.RemoveAt(i);
                        continue;
                    }
                    else if (clsSet.SystemContentRepoItems.Find(e => e.Name == visualItems[i].Name && e.Type == AlfaViewEntry.Types.CategorizedVisualItem) != null)
                    {
                        visualItems.RemoveAt(i);
                        continue;
                    }
                visualItems.Sort();

                AlfaObjSelectComboDlg viewDlg = new AlfaObjSelectComboDlg();
                viewDlg.Text = Tr.Translate(AlfaUIControlTexts.SelectCategorizedVisualItem);
                viewDlg.Items = visualItems;
                viewDlg.SelectionMode = SelectionMode.MultiExtended;
                DialogResult result = viewDlg.ShowDialog();
                viewDlg.Dispose();
                if (result != DialogResult.OK || viewDlg.SelectionCount == 0)
                    return;

                AlfaViewEntryArray entries = new AlfaViewEntryArray();

                for (int i = 0; i < viewDlg.Selection.Count; i++)
                {
                    // Picks that are not CategorizedVisualItem are ignored.
                    QuanoLix.CategorizedVisualItem view = viewDlg.Selection[i] as QuanoLix.CategorizedVisualItem;
                    if (view != null)
                    {
                        AlfaViewEntry entry = new AlfaViewEntry(view.Name, AlfaViewEntry.Types.CategorizedVisualItem);
                        entry.IsSystemRepoItem = true;
                        if (IsDesignLightMode)
                            entry.Accessibility = AlfaAccessibility.Private;
                        entry.Accessibility = clsSet.Accessibility;

                        // Duplicates already in the repository are neither added again nor given a
                        // node.
                        if (!clsSet.SystemContentRepoItems.Contains(entry))
                        {
                            entries.Add(entry);
                            clsSet.SystemContentRepoItems.Add(entry);
                        }
                    }
                }

                SetChanges(clsSet);
                ms.ExpandManager.SetChanges(clsSet);

                BeginUpdate();
                TreeNode sa = SelectedNode;
                foreach (AlfaViewEntry item in entries)
                    CreateClassSystemContentRepoItemsNode(sa, item, item);
                EndUpdate();

                // After the nodes are built, the original node is expanded, reselected and
                // scrolled into view.
                s.Expand();
                SelectedNode = s;
                SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
        }

        /// <summary>
        /// Adds reports chosen in SelectReportDlg to the class settings' system content repository,
        /// limited to the report types registered on the dialog.
        /// </summary>
        private void CmAddSystemContentRepoReport(AlfaUniEntry aMenuEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                // If the selected node's parent does not hold class settings, the handler returns
                // without showing the dialog.
                QuanoLix.AlfaClassSettings CLSet = SelectedNode.Parent.Tag as QuanoLix.AlfaClassSettings;
                if (CLSet == null)
                    return;

                // The dialog gets the model service, the class name and the current repository
                // items to build its report list.
                SelectReportDlg reportDlg = new SelectReportDlg(MS, CLSet.ClassName, CLSet.SystemContentRepoItems);
                reportDlg.ReportTypes.Add(AlfaReport.Types.Query.ToString());
                reportDlg.ReportTypes.Add(AlfaReport.Types.ObjectView.ToString());
                reportDlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());
                reportDlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());
                reportDlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());
                DialogResult result = reportDlg.ShowDialog(tree);
                reportDlg.Dispose();
                if (result != DialogResult.OK)
                    return;

                AlfaViewEntryArray entries = new AlfaViewEntryArray();

                // Only an OK result gets here; an OK with no selection adds nothing but still
                // records the change below.
                for (int i = 0; i < reportDlg.Selection.Count; i++)
                {
                    // The entry is named after the selected item's Image value and typed as a
                    // report.
                    AlfaViewEntry entry = new AlfaViewEntry(reportDlg.Selection[i].Image, AlfaViewEntry.Types.Report);
                    entry.IsSystemRepoItem = true;
                    if (IsDesignLightMode)
                        entry.Accessibility = AlfaAccessibility.Private;
                    entry.Accessibility = CLSet.Accessibility;

                    if (!CLSet.SystemContentRepoItems.Contains(entry))
                    {
                        entries.Add(entry);
                        CLSet.SystemContentRepoItems.Add(entry);
                    }
                }

                SetChanges(CLSet);
                ms.ExpandManager.SetChanges(CLSet);

                // New report nodes go under the selected node; unlike the other repository
                // handlers, this one does not expand or reselect it afterwards.
                TreeNode s = SelectedNode;
                BeginUpdate();
                foreach (AlfaViewEntry item in entries)
                {
                    CreateClassSystemContentRepoItemsNode(s, item, item);
                }
                EndUpdate();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
        }
        #endregion
    }
}
