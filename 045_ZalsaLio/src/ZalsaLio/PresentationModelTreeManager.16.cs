using System;
using System.Collections.Generic;
using TorlafenCore;
using QuanoLix;
using System.Windows.Forms;
using BellaTra;
using TorlafenCore.DataWorkbench;
using System.Text.RegularExpressions;

namespace ZalsaLio
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        #region Presentation Model management

        private void CmAddGraphicViewToGDV(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
                return;

            // The node's Tag must be a GuidedDataViewDef. This command is only valid on a guided
            // data view node, and the cast throws on any other tag.
            GuidedDataViewDef gdv = (GuidedDataViewDef)SelectedNode.Tag;
            TorlafenViewManager viewManager = VM;
            TorlafenViewDefArray views = new TorlafenViewDefArray();

            // Copy the manager's views into a local array so that filtering and sorting never
            // reorder or shrink viewManager.Views itself.
            views.AddRange(viewManager.Views);
            // In design light mode, locked views are not offered. The loop runs backwards so that
            // RemoveAt(i) does not shift indices that are still to be visited.
            if (IsDesignLightMode)
                for (int i = views.Count - 1; i >= 0; i--)
                    if (views[i].Visibility == Visibility.Lock)
                        views.RemoveAt(i);
            views.Sort();

            TorlafenObjSelectComboDlg viewDlg = new TorlafenObjSelectComboDlg();
            viewDlg.Text = Tr.Translate(TorlafenUIControlTexts.SELECT_VIEW_CAPTION);
            viewDlg.Items = views;
            viewDlg.SelectionMode = SelectionMode.MultiExtended;
            DialogResult result = viewDlg.ShowDialog();
            viewDlg.Dispose();
            // The selection is read from the dialog after Dispose. Cancel, or OK with nothing
            // picked, leaves the guided data view unchanged.
            if (result != DialogResult.OK || viewDlg.SelectionCount == 0)
                return;

            TorlafenViewEntryArray entries = new TorlafenViewEntryArray();

            for (int i = 0; i < viewDlg.Selection.Count; i++)
            {
                TorlafenViewDef view = (TorlafenViewDef)viewDlg.Selection[i];
                entries.AddGraphicView(view.Name);
            }

            // This guard guarantees that entries[0] exists for the rescan below.
            if (entries.Count == 0)
                return;

            // set width
            for (int i = 0; i < entries.Count; i++)
            {
                // Every entry added here gets the same fixed width. It also takes the
                // accessibility of the owning guided data view, so new entries match their
                // container.
                entries[i].Width = 12;
                entries[i].Accessibility = gdv.Accessibility;
            }

            // Record the change only after all entries have been appended, so SetChanges sees the
            // complete list.
            gdv.Entries.Adjoin(entries);
            SetChanges(gdv);

            // Tree redraw is suspended while the node is rebuilt. The first new entry is passed so
            // the rescan can target it.
            BeginUpdate();
            RescanGuidedDataViewNode(SelectedNode, entries[0]);
            EndUpdate();
            SelectedNode.Expand();
            SelectedNode.EnsureVisible();
        }

        private void CmAddDataWorkbenchToGDV(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
                return;

            // Same node contract as for graphic views: the Tag must be a GuidedDataViewDef.
            GuidedDataViewDef gdv = (GuidedDataViewDef)SelectedNode.Tag;

            // All data workbenches are offered here, including ones the guided data view already
            // contains. No existing-entry filter is applied.
            TorlafenCore.DataWorkbench.DataWorkbenchDefArray dws = new TorlafenCore.DataWorkbench.DataWorkbenchDefArray();
            dws.AddRange(ms.DataWorkbenchManager.DataWorkbenches);
            dws.Sort();

            TorlafenObjSelectComboDlg dwDlg = new TorlafenObjSelectComboDlg();
            dwDlg.Text = Tr.Translate("Select Data Workbench");
            dwDlg.Items = dws;
            dwDlg.SelectionMode = SelectionMode.MultiExtended;
            DialogResult result = dwDlg.ShowDialog();
            dwDlg.Dispose();
            if (result != DialogResult.OK || dwDlg.SelectionCount == 0)
                return;

            TorlafenViewEntryArray entries = new TorlafenViewEntryArray();

            for (int i = 0; i < dwDlg.Selection.Count; i++)
            {
                TorlafenCore.DataWorkbench.DataWorkbenchDef dwDef = dwDlg.Selection[i] as TorlafenCore.DataWorkbench.DataWorkbenchDef;
                entries.AddDataWorkbench(dwDef.Name);
            }

            if (entries.Count == 0)
                return;

            // Same width and inherited accessibility as graphic view entries, so both kinds of
            // entry look alike in the guided data view.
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

        public TorlafenViewDef CreateEditView(string aClassName, string aGroup)
        {
            TorlafenViewManager viewManager = VM;
            TorlafenViewDef view = new TorlafenViewDef();
            view.Type = TorlafenViewDef.Types.EditView;
            view.ClassName = aClassName;
            // The name is derived from the class, for example "Order" gives "OrderDialog". The
            // manager may change it if that name is already taken.
            view.Name = viewManager.GetEditViewUniqueName(aClassName + "Dialog");
            view.Group = aGroup;
            view.Guid = TorlafenGuid.New();
            // Marks the technical info as freshly created before the view joins the manager's
            // list.
            view.TechInfo.ChangeTechInfoAsCreated(false);
            viewManager.EditViews.Add(view);
            // Re-sort after every add so EditViews stays ordered for the tree and lookups.
            viewManager.EditViews.Sort();
            return view;
        }

        public TorlafenWizardDef CreateWizard(string aClassName, string aGroup)
        {
            TorlafenViewManager viewManager = VM;
            TorlafenClass torlafenClass = MS.FindClassByName(aClassName);
            // The wizard's name and owner depend on the class, so an unknown class name is
            // reported as an exception instead of creating an orphan wizard.
            if (torlafenClass == null)
                throw new Exception(String.Format(Tr.Translate("The class {0} has not been found."), aClassName));

            TorlafenWizardDef wizard = new TorlafenWizardDef();
            wizard.Guid = TorlafenGuid.New();
            wizard.Group = aGroup;
            wizard.ClassName = aClassName;
            // A class with prefix "ORD" yields "ORD_Wizard". Without a prefix the base name is
            // just "Wizard". Either way the manager makes it unique.
            if (torlafenClass.IDPrefix != "")
                wizard.Name = viewManager.GetWizardUniqueName(torlafenClass.IDPrefix + "_Wizard");
            else
                wizard.Name = viewManager.GetWizardUniqueName("Wizard");
            // In design light mode new wizards are technical and visible.
            if (IsDesignLightMode)
            {
                wizard.Accessibility = TorlafenAccessibility.Technical;
                wizard.Visibility = Visibility.Visible;
            }
            viewManager.Wizards.Add(wizard);
            viewManager.Wizards.Sort();
            return wizard;
        }

        internal TorlafenClassSettings CreateClassSettings(string aClassName)
        {
            // An empty class name creates nothing, and callers receive null.
            if (aClassName == "")
                return null;

            String stereotype = "";
            // ParseClassName strips an optional stereotype out of the given name and returns it
            // through the ref parameter. From here on aClassName holds only the class part.
            aClassName = TorlafenClass.ParseClassName(aClassName, ref stereotype);
                        
            TorlafenClassSettings clsSet = new TorlafenClassSettings();
            clsSet.ClassName = aClassName;
            clsSet.Stereotype = stereotype;
            // Settings with a stereotype are named "Class_Stereotype", so settings for the same
            // class with different stereotypes do not compete for one base name.
            if (stereotype == "")
            {
                clsSet.Name = VM.GetClassSettingsUniqueName(aClassName);
            }
            else
            {
                clsSet.Name = VM.GetClassSettingsUniqueName(aClassName + "_" + stereotype);
            }

            // Only the first settings created for a given class and stereotype pair become the
            // default. Later ones stay non-default.
            if (VM.ClassSettingsArray.FindDefaultByClass(aClassName, stereotype) == null)
                clsSet.IsDefault = true;
            clsSet.Guid = TorlafenGuid.New();
            if (IsDesignLightMode)
            {
                clsSet.Accessibility = TorlafenAccessibility.Technical;
                clsSet.Visibility = Visibility.Visible;
            }

            VM.ClassSettingsArray.Add(clsSet);
            VM.ClassSettingsArray.Sort();

            // Unlike the view factories above, this method registers the change itself.
            SetChanges(clsSet);
            return clsSet;
        }

        public TorlafenObjectViewDef CreateObjectView(String aClassName, string aGroup)
        {
            TorlafenViewManager viewManager = VM;
            TorlafenObjectViewDef objectView = new TorlafenObjectViewDef();
            TorlafenClass cls = MS.FindClassByName(aClassName);
            if (cls != null)
            {
                objectView.ClassName = aClassName;
                // A blank or whitespace-only ID prefix falls back to the class name, for example
                // "Customer_ContentArea".
                string prefix = String.IsNullOrWhiteSpace(cls.IDPrefix) ? cls.Name : cls.IDPrefix;
                objectView.Name = prefix + "_ContentArea";
            }
            else
                objectView.Name = "NC_ContentArea";
            // Uniqueness is applied last, to whichever base name was chosen.
            objectView.Name = viewManager.GetObjectViewUniqueName(objectView.Name);
            objectView.Group = aGroup;
            objectView.TechInfo.ChangeTechInfoAsCreated(false);
            if (IsDesignLightMode)
            {
                objectView.Accessibility = TorlafenAccessibility.Technical;
                objectView.Visibility = Visibility.Visible;
            }
            viewManager.ObjectViews.Add(objectView);
            viewManager.ObjectViews.Sort();
            return objectView;
        }
        #endregion

        #region Systém Content Reposittory for class settings node
        private void CmAddSystemRepoDataWorkbench(TorlafenUniEntry anEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                // The selected node is the repository folder under a class settings node, so the
                // settings come from the parent's Tag. Any other parent ends the command silently.
                TorlafenClassSettings CLSet = SelectedNode.Parent.Tag as TorlafenClassSettings;
                if (CLSet == null)
                    return;

                TorlafenCore.DataWorkbench.DataWorkbenchDefArray dws = new TorlafenCore.DataWorkbench.DataWorkbenchDefArray();
                dws.AddRange(ms.DataWorkbenchManager.DataWorkbenches);
                dws.Sort();
                // Workbenches already present in the repository as data workbench entries are
                // removed from the offer, so they cannot be picked twice.
                for (int i = dws.Count - 1; i >= 0; i--)
                    if (CLSet.SystemContentRepoItems.Find(e => e.Name == dws[i].Name && e.Type == TorlafenViewEntry.Types.DataWorkbench) != null)
                    {
                        dws.RemoveAt(i);
                    }

                TorlafenObjSelectComboDlg dwDlg = new TorlafenObjSelectComboDlg();
                dwDlg.Text = Tr.Translate("Select Data Workbench");
                dwDlg.Items = dws;
                dwDlg.SelectionMode = SelectionMode.MultiExtended;
                DialogResult result = dwDlg.ShowDialog();
                dwDlg.Dispose();
                if (result != DialogResult.OK || dwDlg.SelectionCount == 0)
                    return;

                TorlafenViewEntryArray entries = new TorlafenViewEntryArray();

                for (int i = 0; i < dwDlg.Selection.Count; i++)
                {
                    TorlafenCore.DataWorkbench.DataWorkbenchDef dwDef = dwDlg.Selection[i] as TorlafenCore.DataWorkbench.DataWorkbenchDef;
                    entries.AddDataWorkbench(dwDef.Name);
                }

                if (entries.Count == 0 || CLSet == null)
                    return;

                TorlafenViewEntryArray addedItems = new TorlafenViewEntryArray();
                for (int i = 0; i < entries.Count; i++)
                {
                    TorlafenViewEntry entry = entries[i];
                    entry.Accessibility = CLSet.Accessibility;
                    entry.IsSystemRepoItem = true;
                    // A second guard skips entries the repository already contains. Only entries
                    // that were really added get tree nodes below.
                    if (!CLSet.SystemContentRepoItems.Contains(entry))
                    {
                        addedItems.Add(entry);
                        CLSet.SystemContentRepoItems.Add(entry);                        
                    }
                }

                // Both the tree's change tracking and the expand manager are told about the
                // modified settings.
                SetChanges(CLSet);
                ms.ExpandManager.SetChanges(CLSet);

                TreeNode s = SelectedNode;
                BeginUpdate();  
                foreach (TorlafenViewEntry item in addedItems)                    
                    SelectedNode = CreateClassSystemContentRepoItemsNode(s, item, item);
                EndUpdate();
            }
            catch (Exception ex)
            {
                // Any failure in this command is shown to the user over the tree instead of
                // propagating out of the menu handler.
                TorlafenGui.ShowError(tree, ex);
            }
        }

        private void CmAddSystemContentRepoPropertyGroup(TorlafenUniEntry aMenuEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                TreeNode s = SelectedNode;
                QuanoLix.TorlafenClassSettings clsSet = s.Parent.Tag as QuanoLix.TorlafenClassSettings;
                
                TorlafenClass torlafenClass = ms.FindClassByName(clsSet.ClassName);
                // The selector receives the current repository items so it can account for groups
                // already present.
                PropGridGroupSelector grpSelDlg = new PropGridGroupSelector(MS, clsSet.SystemContentRepoItems);                
                DialogResult result = grpSelDlg.ShowDialog(tree);
                grpSelDlg.Dispose();
                if (result != DialogResult.OK)
                    return;

                TorlafenCore.TorlafenPropertyGroupArray newProps = grpSelDlg.SelectedGrps;
                TorlafenViewEntryArray pgs = new TorlafenViewEntryArray();
                newProps.ForEach(selPropGroup =>
                {
                    if (selPropGroup == null)
                        return;

                    // Add props from settings 
                    TorlafenStrArray props = MS.Solution.GetPropertiesByGroupFromClassSettings(torlafenClass.Name, selPropGroup.Name);

                    // Add refered props
                    TorlafenStrArray referedProps = torlafenClass != null ? torlafenClass.GetPropertiesByGroup(selPropGroup.Name) : new TorlafenStrArray();
                                        
                    // The union can repeat names, so duplicates are removed before the list is
                    // attached.
                    referedProps.AddRange(props);
                    referedProps.RemoveDuplications();
                    TorlafenViewEntry pgEntry = new TorlafenViewEntry(selPropGroup.Name, TorlafenViewEntry.Types.PropertyGroup);
                    pgEntry.AddedGrpProperties = referedProps;

                    pgEntry.IsSystemRepoItem = true;
                    if (IsDesignLightMode)
                        pgEntry.Accessibility = TorlafenAccessibility.Technical;
                    // The final accessibility always comes from the class settings.
                    pgEntry.Accessibility = clsSet.Accessibility;

                    // An entry already in the repository is skipped, and it gets no new tree node.
                    if (clsSet.SystemContentRepoItems.Contains(pgEntry))
                        return;

                    pgs.Add(pgEntry);
                    clsSet.SystemContentRepoItems.Add(pgEntry);
                });

                SetChanges(clsSet);
                ms.ExpandManager.SetChanges(clsSet);

                BeginUpdate();
                // The tree is not changed before this point, so this is the same folder node as s.
                TreeNode sa = SelectedNode;
                foreach (TorlafenViewEntry item in pgs)
                    CreateClassSystemContentRepoItemsNode(sa, item, item);
                EndUpdate();

                // The folder is expanded and reselected so the new children are visible.
                s.Expand();
                SelectedNode = s;
                SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                TorlafenGui.ShowError(tree, ex);
            }
        }

        private void CmAddSystemContentRepoGraphicView(TorlafenUniEntry aMenuEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                TreeNode s = SelectedNode;
                
                TorlafenViewManager viewManager = VM;
                TorlafenViewDefArray views = new TorlafenViewDefArray();
                QuanoLix.TorlafenClassSettings clsSet = s.Parent.Tag as QuanoLix.TorlafenClassSettings;

                views.AddRange(viewManager.Views);
                // The locked-view filter and the skip of graphic views already in the repository
                // both run only in design light mode. The Contains check further down still keeps
                // duplicates out in every mode.
                if (IsDesignLightMode)
                    for (int i = views.Count - 1; i >= 0; i--)
                        if (views[i].Visibility == Visibility.Lock)
                            views.RemoveAt(i);
                        else if (clsSet.SystemContentRepoItems.Find(e => e.Name == views[i].Name && e.Type == TorlafenViewEntry.Types.GraphicView) != null)
                        {
                            views.RemoveAt(i);
                        }
                views.Sort();

                TorlafenObjSelectComboDlg viewDlg = new TorlafenObjSelectComboDlg();
                viewDlg.Text = Tr.Translate(TorlafenUIControlTexts.SELECT_VIEW_CAPTION);
                viewDlg.Items = views;
                viewDlg.SelectionMode = SelectionMode.MultiExtended;
                DialogResult result = viewDlg.ShowDialog();
                viewDlg.Dispose();
                if (result != DialogResult.OK || viewDlg.SelectionCount == 0)
                    return;

                TorlafenViewEntryArray entries = new TorlafenViewEntryArray();

                for (int i = 0; i < viewDlg.Selection.Count; i++)
                {
                    TorlafenViewDef view = viewDlg.Selection[i] as TorlafenViewDef;
                    // Selections that are not view definitions are ignored.
                    if (view != null)
                    {
                        TorlafenViewEntry entry = new TorlafenViewEntry(view.Name, TorlafenViewEntry.Types.GraphicView);
                        entry.IsSystemRepoItem = true;
                        if (IsDesignLightMode)
                            entry.Accessibility = TorlafenAccessibility.Technical;
                        // Accessibility is finally taken from the class settings, whatever the
                        // mode.
                        entry.Accessibility = clsSet.Accessibility;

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
                foreach (TorlafenViewEntry item in entries)
                    CreateClassSystemContentRepoItemsNode(sa, item, item);
                EndUpdate();

                s.Expand();
                SelectedNode = s;
                SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                TorlafenGui.ShowError(tree, ex);
            }
        }

        private void CmAddSystemContentRepoCategorizedVisualItem(TorlafenUniEntry aMenuEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                TreeNode s = SelectedNode;

                TorlafenViewManager viewManager = VM;
                QuanoLix.CategorizedVisualItemArray visualItems = new QuanoLix.CategorizedVisualItemArray();
                QuanoLix.TorlafenClassSettings clsSet = s.Parent.Tag as QuanoLix.TorlafenClassSettings;

                visualItems.AddRange(viewManager.CategorizedVisualItems);
                // Here locked items are always filtered out, in every mode, as are visual items
                // already held in the repository.
                for (int i = visualItems.Count - 1; i >= 0; i--)
                    if (visualItems[i].Visibility == Visibility.Lock)
                    {
                        visualItems.RemoveAt(i);
                        continue;
                    }
                    else if (clsSet.SystemContentRepoItems.Find(e => e.Name == visualItems[i].Name && e.Type == TorlafenViewEntry.Types.CategorizedVisualItem) != null)
                    {
                        visualItems.RemoveAt(i);
                        continue;
                    }
                visualItems.Sort();

                TorlafenObjSelectComboDlg viewDlg = new TorlafenObjSelectComboDlg();
                viewDlg.Text = Tr.Translate(TorlafenUIControlTexts.SELECT_VISUAL_ITEM_CAPTION);
                viewDlg.Items = visualItems;
                viewDlg.SelectionMode = SelectionMode.MultiExtended;
                DialogResult result = viewDlg.ShowDialog();
                viewDlg.Dispose();
                if (result != DialogResult.OK || viewDlg.SelectionCount == 0)
                    return;

                TorlafenViewEntryArray entries = new TorlafenViewEntryArray();

                for (int i = 0; i < viewDlg.Selection.Count; i++)
                {
                    QuanoLix.CategorizedVisualItem view = viewDlg.Selection[i] as QuanoLix.CategorizedVisualItem;
                    if (view != null)
                    {
                        TorlafenViewEntry entry = new TorlafenViewEntry(view.Name, TorlafenViewEntry.Types.CategorizedVisualItem);
                        entry.IsSystemRepoItem = true;
                        if (IsDesignLightMode)
                            entry.Accessibility = TorlafenAccessibility.Technical;
                        entry.Accessibility = clsSet.Accessibility;

                        // Only new entries are added to both the repository and the list used to
                        // build nodes.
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
                foreach (TorlafenViewEntry item in entries)
                    CreateClassSystemContentRepoItemsNode(sa, item, item);
                EndUpdate();

                s.Expand();
                SelectedNode = s;
                SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                TorlafenGui.ShowError(tree, ex);
            }
        }

        private void CmAddSystemContentRepoReport(TorlafenUniEntry aMenuEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                QuanoLix.TorlafenClassSettings CLSet = SelectedNode.Parent.Tag as QuanoLix.TorlafenClassSettings;
                if (CLSet == null)
                    return;

                // The dialog is scoped to the class and gets the existing repository items.
                SelectReportDlg reportDlg = new SelectReportDlg(MS, CLSet.ClassName, CLSet.SystemContentRepoItems);
                // Only these report types are offered for selection.
                reportDlg.ReportTypes.Add(TorlafenReport.Types.ReportDefinition.ToString());
                reportDlg.ReportTypes.Add(TorlafenReport.Types.InstanceReport.ToString());
                reportDlg.ReportTypes.Add(TorlafenReport.Types.FormletteReport.ToString());
                reportDlg.ReportTypes.Add(TorlafenReport.Types.TemplateReport.ToString());
                reportDlg.ReportTypes.Add(TorlafenReport.Types.RTF.ToString());
                DialogResult result = reportDlg.ShowDialog(tree);
                reportDlg.Dispose();
                if (result != DialogResult.OK)
                    return;

                TorlafenViewEntryArray entries = new TorlafenViewEntryArray();

                for (int i = 0; i < reportDlg.Selection.Count; i++)
                {
                    // Each report entry is named after the selected item's Image value.
                    TorlafenViewEntry entry = new TorlafenViewEntry(reportDlg.Selection[i].Image, TorlafenViewEntry.Types.Report);
                    entry.IsSystemRepoItem = true;
                    if (IsDesignLightMode)
                        entry.Accessibility = TorlafenAccessibility.Technical;
                    entry.Accessibility = CLSet.Accessibility;

                    // Reports already in the repository are neither added again nor given a second
                    // node.
                    if (!CLSet.SystemContentRepoItems.Contains(entry))
                    {
                        entries.Add(entry);
                        CLSet.SystemContentRepoItems.Add(entry);
                    }
                }

                SetChanges(CLSet);
                ms.ExpandManager.SetChanges(CLSet);

                TreeNode s = SelectedNode;
                BeginUpdate();
                foreach (TorlafenViewEntry item in entries)
                {
                    CreateClassSystemContentRepoItemsNode(s, item, item);
                }
                EndUpdate();
            }
            catch (Exception ex)
            {
                TorlafenGui.ShowError(tree, ex);
            }
        }
        #endregion
    }
}
