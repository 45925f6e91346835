/*
 * Adds context-menu handlers that create override settings under a class-settings node of the
 * design tree, plus the helpers that build the matching tree nodes. Each handler follows the same
 * path. It collects candidates from the model (MS, VM) and drops those already in the class
 * settings. It then takes the first remaining one or lets the user pick one in a single-select
 * AlfaObjectSelectDlg. The new settings object is added to the class settings, which are flagged
 * through SetChanges and MS.ExpandManager.SetChanges, and a node is added inside
 * BeginUpdate/EndUpdate. Nodes carry their settings object in Tag, which later handlers read back
 * through SelectedNode.Tag or SelectedNode.Parent.Tag, and exceptions end up in AlfaGui.ShowError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using BellaTra;
using System.Collections;
using ZendeLin;
using System.ComponentModel.Design;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        #region PO node creation

        /// <summary>
        /// Adds a page node labelled "Name [AccessRight]" under the content-area node, then one
        /// child per entry of the page's Items, in list order. The node is never selected here.
        /// </summary>
        private void CreateContentPageSettingsNode(TreeNode caSetNode, ClassContentPageSettings paSet)
        {
            TreeNode paNode = caSetNode.Nodes.Add(string.Format("{0} [{1}]", paSet.Name, paSet.AccessRight));
            paNode.Tag = paSet;
            paSet.Items.ForEach(itSet => CreateContentItemSettingsNode(paNode, itSet));
        }

        /// <summary>
        /// Leaf node for a single content item, with no children and no selection change; its Tag
        /// lets later handlers reach the item settings.
        /// </summary>
        private void CreateContentItemSettingsNode(TreeNode pageNode, ClassContentItemSettings itSet)
        {
            TreeNode ctrlNode = pageNode.Nodes.Add(string.Format("{0} [{1}]", itSet.Name, itSet.AccessRight));
            ctrlNode.Tag = itSet;
        }

        /// <summary>
        /// Leaf node for button settings; aSelObj is ignored, so this node never becomes the
        /// selected node.
        /// </summary>
        private void CreateClassButtonSettingsNode(TreeNode aParent, ClassButtonSettings operButSet, object aSelObj)
        {
            TreeNode aNode = aParent.Nodes.Add(string.Format("{0} [{1}]", operButSet.OperName, operButSet.AccessRight));
            aNode.Tag = operButSet;
        }

        /// <summary>
        /// Same as the button node above, but the label is the bare operation name without the
        /// access right in brackets.
        /// </summary>
        private void CreateContentAreaClassButtonSettingsNode(TreeNode aParent, ClassButtonSettings operButSet, object aSelObj)
        {
            TreeNode aNode = aParent.Nodes.Add(operButSet.OperName);
            aNode.Tag = operButSet;
        }

        /// <summary>
        /// Returns the view node so callers can keep working with it; control children are built
        /// only for a view whose access right is NoAccess.
        /// </summary>
        private TreeNode CreateViewSettingsNode(TreeNode aParent, ClassViewSettings viewSet, object aSelObj)
        {
            TreeNode viewNode = aParent.Nodes.Add(string.Format("{0} [{1}]", viewSet.Name, viewSet.AccessRight));
            viewNode.Tag = viewSet;
            // With any access right other than NoAccess, the view node is left without control
            // children.
            if (viewSet.AccessRight == ViewAccessRight.NoAccess)
            {
                foreach (ClassViewControlSettings ctrlSet in viewSet.Controls)
                {
                    TreeNode ctrlNode = viewNode.Nodes.Add(string.Format("{0} [{1}]", ctrlSet.Name, ctrlSet.AccessRight));
                    ctrlNode.Tag = ctrlSet;
                }
            }
            // One operand is typed object, so this compares references. The node is selected and
            // scrolled into view only when the caller passed this very settings instance.
            if (viewSet == aSelObj)
            {
                SelectedNode = viewNode;
                viewNode.EnsureVisible();
            }
            return viewNode;
        }

        /// <summary>
        /// The label shows AccessRight_Design rather than AccessRight, e.g. "Save [X]" where X is
        /// whatever AccessRight_Design yields.
        /// </summary>
        private TreeNode CreateClassPOSettingsNode(TreeNode aParent, ClassOperSettings operSet, object aSelObj)
        {
            TreeNode aNode = aParent.Nodes.Add(operSet.OperName + " [" + operSet.AccessRight_Design + "]");
            aNode.Tag = operSet;
            if (operSet == aSelObj)
            {
                SelectedNode = aNode;
                aNode.EnsureVisible();
            }
            return aNode;
        }

        // properties
        private void CmCreateClassCalculatetPropSettings(AlfaUniEntry entry)
        {
            // Passing true limits the candidates to calculated global properties.
            CmCreateClassPropSettingsImpl(entry, true);
        }

        private void CmCreateClassPropSettings(AlfaUniEntry entry)
        {
            // Passing false limits the candidates to non-calculated global properties.
            CmCreateClassPropSettingsImpl(entry, false);
        }

        /// <summary>
        /// Creates at most one property override per call, the first eligible global property, with
        /// NoAccess. The selected node's parent must carry the AlfaClassSettings; any exception on
        /// the way is shown as a message.
        /// </summary>
        private void CmCreateClassPropSettingsImpl(AlfaUniEntry entry, bool isCalculatedPropertyNode)
        {
            try
            {
                AlfaClassSettings clsSet = SelectedNode.Parent.Tag as AlfaClassSettings;
                AlfaClass aClass = MS.FindClassByName(clsSet.ClassName);
                AlfaClassPropSettings newSet = null;
                // The Where clause keeps only properties whose IsCalculated equals the flag, so
                // the calculated and plain menu entries never offer the same property.
                foreach (AlfaProperty cp in aClass.GlobalProperties.Where(prp => prp.IsCalculated == isCalculatedPropertyNode)) 
                {
                    // In design light mode, properties with Visible visibility are passed over.
                    if (IsDesignLightMode && cp.Visibility == QuanoLix.Visibility.Visible)
                        continue;
                    // A property that already has an override in these class settings is skipped,
                    // which keeps names unique within clsSet.Properties.
                    if (clsSet.Properties.HasProperty(cp.Name))
                        continue;
                    newSet = new AlfaClassPropSettings { PropName = cp.Name, AccessRight = PropAccessRight.NoAccess, ClassName = clsSet.ClassName };
                    clsSet.Properties.Add(newSet);
                    // Stops at the first property that gets an override, so the user picks nothing
                    // here.
                    break;
                }
                // newSet stays null when every candidate was filtered out; the thrown exception
                // lands in the catch below and is shown as a translated message.
                if (newSet == null)
                {
                    throw new Exception(Tr.Translate("No properties found to override"));
                }
                SetChanges(clsSet);
                MS.ExpandManager.SetChanges(clsSet);
                BeginUpdate();
                // The new node goes under the selected grouping node and becomes the new
                // selection.
                SelectedNode = CreateClassPropSettingsNode(SelectedNode, newSet, newSet);
                EndUpdate();
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// The user picks property groups in a dialog. Each chosen group that is not null and not
        /// yet present gets an AlfaClassPropGroups entry listing the class's properties of that
        /// group plus the overridden properties tagged with the group name.
        /// </summary>
        private void CmCreateClassPropGroup(AlfaUniEntry entry)
        {
            try
            {
                AlfaClassSettings clsSet = SelectedNode.Parent.Tag as AlfaClassSettings;
                AlfaClass aClass = MS.FindClassByName(clsSet.ClassName);
                using (PropGridGroupSelector dlg = new PropGridGroupSelector(MS))
                {
                    // Cancelling the dialog leaves the class settings untouched.
                    if (dlg.ShowDialog(tree) != DialogResult.OK)
                        return;
                    AlfaPropertyGroupArray selGroups = dlg.SelectedGrps;
                    SetChanges(clsSet);
                    MS.ExpandManager.SetChanges(clsSet);
                    BeginUpdate();
                    // The originally selected node is kept in grpNode so every new group node is
                    // attached to it, even though SelectedNode moves to each new group inside the
                    // loop.
                    TreeNode grpNode = SelectedNode;
                    selGroups.ForEach(selPropGroup =>
                    {
                        if (selPropGroup == null) return;

                        // Existing groups are matched by Caption, not by Name, so a selected group
                        // whose caption is already used is skipped.
                        AlfaClassPropGroups newPropGrp = clsSet.PropertyGroups.Find(c => c.Caption == selPropGroup.Caption);
                        if (newPropGrp != null) return;

                        newPropGrp = new AlfaClassPropGroups();
                        newPropGrp.Caption = selPropGroup.Caption;
                        newPropGrp.Name = selPropGroup.Name;
                        AlfaStrArray grpProperties = new AlfaStrArray();
                        // Collects override entries whose Group list contains the group's Name.
                        // For group "G1", if the class returns X, Y and overrides tagged G1 are Y,
                        // Z, the combined list is X, Y, Y, Z before RemoveDuplications.
                        clsSet.Properties.ForEach(item => { if (item.Group != null && item.Group.Any() && item.Group.Contains(selPropGroup.Name)) grpProperties.Add(item.PropName); });
                        // When the class is not found in the model, only the override-tagged
                        // properties make up the list.
                        AlfaStrArray addedGroups = aClass != null ? aClass.GetPropertiesByGroup(selPropGroup.Name) : new AlfaStrArray();
                        addedGroups.AddRange(grpProperties);
                        addedGroups.RemoveDuplications();
                        newPropGrp.AddedGrpProperties = addedGroups;
                        clsSet.PropertyGroups.Add(newPropGrp);
                        SelectedNode = CreateClassPropGroupNode(grpNode, newPropGrp, newPropGrp);
                        // EndUpdate is called inside the lambda, once for every group that is
                        // actually added.
                        EndUpdate();
                    }
                    );
                }
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Adds an override for the first report that is reachable from the data workbench, passes
        /// the light-mode filter and is not yet listed. Its access right is copied from the
        /// report's DataWorkbenchAccessibility.
        /// </summary>
        private void CmCreateClassExtReportSettings(AlfaUniEntry entry)
        {
            try
            {
                AlfaClassSettings clsSet = SelectedNode.Parent.Tag as AlfaClassSettings;
                AlfaClass aClass = MS.FindClassByName(clsSet.ClassName);
                AlfaClassExtReportSettings newSet = null;
                foreach (AlfaReport ep in MS.ReportManager.Reports)
                {
                    // Reports with NoAccess from the data workbench are never offered.
                    if (ep.DataWorkbenchAccessibility == DataWorkbenchReportAccessRight.NoAccess)
                        continue;
                    // Here light mode keeps only visible, accessible reports, the reverse of the
                    // property and operation filters, which skip Visible items.
                    if (IsDesignLightMode && (ep.Visibility != QuanoLix.Visibility.Visible || ep.Accessibility == AlfaAccessibility.NotAccessible))
                        continue;
                    if (clsSet.ExtensionReports.HasReport(ep.Name))
                        continue;
                    newSet = new AlfaClassExtReportSettings { ReportName = ep.Name, AccessRight = ep.DataWorkbenchAccessibility };
                    clsSet.ExtensionReports.Add(newSet);
                    break;
                }
                if (newSet == null)
                {
                    // The message comes from the description of an AlfaError value, translated
                    // before display.
                    throw new Exception(Tr.Translate(AlfaError.UI_NOREPORTSTOOVERRIDE.GetDescription()));
                }
                SetChanges(clsSet);
                MS.ExpandManager.SetChanges(clsSet);
                BeginUpdate();
                SelectedNode = CreateClassExtReportSettingsNode(SelectedNode, newSet, newSet);
                EndUpdate();
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Builds a name-keyed list of operations not yet configured, lets the user pick one, and
        /// adds a ClassOperSettings copied from that operation.
        /// </summary>
        private void CmCreateClassOperSettings(AlfaUniEntry entry)
        {
            try
            {
                AlfaClassSettings clsSet = SelectedNode.Parent.Tag as AlfaClassSettings;
                AlfaClass aClass = MS.FindClassByName(clsSet.ClassName);
                Dictionary<string, ClassOperation>  dictOfPOs = new Dictionary<string, ClassOperation>();

                foreach (ClassOperation aOper in aClass.Operations)
                {
                    // if Design Light Mode then skip developer operation
                    if (IsDesignLightMode && aOper.Visibility == QuanoLix.Visibility.Visible)
                        continue;
                    // Operations already configured are recognised by OperName matching the
                    // operation's Name.
                    if (clsSet.Operations.Any(b => b.OperName == aOper.Name))
                        continue;
                    // The key shown to the user is "Caption:Name", or just Name when the caption
                    // is blank. Caption "Print" and name "PrintDoc" give "Print:PrintDoc". An
                    // equal key later in the loop overwrites the earlier entry.
                    string aOperKey = string.IsNullOrWhiteSpace(aOper.Caption) ? aOper.Name : (aOper.Caption + ":" + aOper.Name);
                    dictOfPOs[aOperKey] = aOper;
                }
                // An empty candidate set is reported as information, not as an error, and nothing
                // changes.
                if (dictOfPOs.Count == 0)
                {
                    AlfaGui.ShowInfo(Tr.Translate("No buttons found"));
                    return;
                }

                // The dialog lists the keys in the dictionary's enumeration order.
                var buttonKeys = dictOfPOs.Select(kvp => kvp.Key).ToList();

                using AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
                dlg.Items = buttonKeys;
                dlg.MultiSelect = false;
                // Cancel or an empty selection ends the handler before anything is changed.
                if (dlg.ShowDialog() != DialogResult.OK || dlg.Selection.Count == 0)
                    return;

                var selected = dlg.Selection[0]?.ToString();

                // The chosen key is mapped back to its ClassOperation; a key not in the dictionary
                // adds nothing.
                if (dictOfPOs.TryGetValue(selected, out ClassOperation selectedOperation))
                {
                    ClassOperSettings operSet = null;
                    // Name, access right, caption and picture are copied from the model operation;
                    // location is always set to Both.
                    operSet = new ClassOperSettings
                    {
                        OperName = selectedOperation.Name,
                        AccessRight = selectedOperation.Access,
                        Caption = selectedOperation.Caption,
                        Location = ButtonLocation.Both,
                        Picture = selectedOperation.Picture
                    };
                    clsSet.Operations.Add(operSet);

                    SetChanges(clsSet);
                    MS.ExpandManager.SetChanges(clsSet);
                    BeginUpdate();
                    
                    // The returned node is not assigned to SelectedNode here, so the selection
                    // stays on the parent node.
                    CreateClassOperSettingsNode(SelectedNode, operSet, operSet);

                    EndUpdate();
                }
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Adds a blank ClassOperSettings with default values, without any dialog, and selects its
        /// new node.
        /// </summary>
        private void CmCreateButtonOperSettings(AlfaUniEntry entry)
        {
            try
            {
                AlfaClassSettings clsSet = SelectedNode.Parent.Tag as AlfaClassSettings;
                ClassOperSettings operSet;
                clsSet.Operations.Add(operSet = new ClassOperSettings { });
                SetChanges(clsSet);
                MS.ExpandManager.SetChanges(clsSet);
                BeginUpdate();
                SelectedNode = CreateClassOperSettingsNode(SelectedNode, operSet, operSet);
                EndUpdate();
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

        private void CmCreatePOSettings(AlfaUniEntry entry)
        {
            // Unlike the handlers above, the class settings are resolved through GetClassSettings
            // instead of the parent node's Tag.
            AlfaClassSettings classSettings = GetClassSettings(SelectedNode);
            AlfaStrArray availablePOs = new AlfaStrArray();

            try
            {
                // Only visible presentations not already named in POSettings are offered.
                foreach (AlfaPresentationDef poDef in MS.ViewManager.Presentations)
                    if (poDef.Visibility  == QuanoLix.Visibility.Visible && !classSettings.POSettings.Exists(caSet => caSet.Name == poDef.Name))
                        availablePOs.Add(poDef.Name);

                using AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
                dlg.Items = availablePOs;
                dlg.MultiSelect = false;

                if (dlg.ShowDialog() != DialogResult.OK)
                    return;

                IList sel = dlg.Selection;
                if (sel.Count == 0)
                    return;

                // The selection is read with "as string", so a non-string item would give a null
                // Name.
                ClassPOSettings po = new ClassPOSettings { Name = sel[0] as string };
                classSettings.POSettings.Add(po);
                SetChanges(classSettings);
                MS.ExpandManager.SetChanges(classSettings);
                BeginUpdate();
                CreateClassPOSettingsNode(SelectedNode, po, po);
                EndUpdate();
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

        private void CmCreateViewSettings(AlfaUniEntry entry)
        {
            // Follows the presentation handler, with candidates taken from the view definitions.
            AlfaClassSettings classSettings = GetClassSettings(SelectedNode);
            AlfaStrArray availableViews = new AlfaStrArray();
            try
            {
                // Offers visible views whose name is not already in classSettings.Views.
                foreach (AlfaViewDef viewDef in MS.ViewManager.Views)
                    if (viewDef.Visibility == QuanoLix.Visibility.Visible && !classSettings.Views.Exists(aSet => aSet.Name == viewDef.Name))
                        availableViews.Add(viewDef.Name);
                using AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
                dlg.Items = availableViews;
                dlg.MultiSelect = false;
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                IList sel = dlg.Selection;
                if (sel.Count == 0)
                    return;

                ClassViewSettings view = new ClassViewSettings { Name = sel[0] as string };
                classSettings.Views.Add(view);
                SetChanges(classSettings);
                MS.ExpandManager.SetChanges(classSettings);
                BeginUpdate();
                // The same node builder serves views, editors, custom editors and reports; passing
                // the new object as both settings and selection object selects the new node.
                CreateClassViewSettingsNode(SelectedNode, view, view);
                EndUpdate();
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Editors have no visibility filter: every edit view not yet listed by name is offered.
        /// </summary>
        private void CmCreateEditorSettings(AlfaUniEntry entry)
        {
            AlfaClassSettings classSettings = GetClassSettings(SelectedNode);
            AlfaStrArray availableEditors = new AlfaStrArray();
            try
            {
                foreach (AlfaViewDef editorDef in MS.ViewManager.EditViews)
                    if (!classSettings.Editors.Exists(aSet => aSet.Name == editorDef.Name))
                        availableEditors.Add(editorDef.Name);
                using AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
                dlg.Items = availableEditors;
                dlg.MultiSelect = false;
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                IList sel = dlg.Selection;
                if (sel.Count == 0)
                    return;

                ClassEditorSettings editor = new ClassEditorSettings { Name = sel[0] as string };
                classSettings.Editors.Add(editor);
                SetChanges(classSettings);
                MS.ExpandManager.SetChanges(classSettings);
                BeginUpdate();
                CreateClassViewSettingsNode(SelectedNode, editor, editor);
                EndUpdate();
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

        private void CmCreateCustomEditorSettings(AlfaUniEntry entry)
        {
            AlfaClassSettings classSettings = GetClassSettings(SelectedNode);
            AlfaStrArray availableEditors = new AlfaStrArray();

            try
            {
                // Custom editors must be Visible and not yet present in
                // classSettings.CustomEditors.
                foreach (AlfaViewDef editorDef in MS.ViewManager.CustomEditors)
                    if (editorDef.Visibility == QuanoLix.Visibility.Visible && !classSettings.CustomEditors.Exists(aSet => aSet.Name == editorDef.Name))
                        availableEditors.Add(editorDef.Name);

                using AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();

                dlg.Items = availableEditors;
                dlg.MultiSelect = false;

                if (dlg.ShowDialog() != DialogResult.OK)
                    return;

                IList sel = dlg.Selection;
                if (sel.Count == 0)
                    return;

                ClassCustomEditorSettings editor = new ClassCustomEditorSettings { Name = sel[0] as string };

                classSettings.CustomEditors.Add(editor);
                SetChanges(classSettings);
                MS.ExpandManager.SetChanges(classSettings);
                BeginUpdate();
                CreateClassViewSettingsNode(SelectedNode, editor, editor);
                EndUpdate();
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Report settings are independent of the extension-report overrides above, and candidates
        /// here only need Visible visibility.
        /// </summary>
        private void CmCreateReportSettings(AlfaUniEntry entry)
        {
            AlfaClassSettings classSettings = GetClassSettings(SelectedNode);
            AlfaStrArray availableReports = new AlfaStrArray();

            try
            {
                foreach (AlfaReport reportDef in MS.ReportManager.Reports)
                    if (reportDef.Visibility == QuanoLix.Visibility.Visible && !classSettings.Reports.Exists(aSet => aSet.Name == reportDef.Name))
                        availableReports.Add(reportDef.Name);

                using AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
                dlg.Items = availableReports;
                dlg.MultiSelect = false;
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;

                IList sel = dlg.Selection;
                if (sel.Count == 0)
                    return;

                ClassReportSettings report = new ClassReportSettings { Name = sel[0] as string };

                classSettings.Reports.Add(report);
                SetChanges(classSettings);
                MS.ExpandManager.SetChanges(classSettings);
                BeginUpdate();
                CreateClassViewSettingsNode(SelectedNode, report, report);
                EndUpdate();
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }

		/// <summary>
		/// Offers object views that fit this class settings node and are not yet configured as
		/// content areas, and adds the chosen one by name.
		/// </summary>
		private void CmCreateContentAreaSettings(AlfaUniEntry entry)
		{
		    try
		    {
		        AlfaClassSettings classSettings = GetClassSettings(SelectedNode);

		        AlfaStrArray availableContentAreas = new AlfaStrArray();
		        foreach (AlfaObjectViewDef caDef in VM.ObjectViews)
		        {
		            // A view with no ClassName fits only global class settings. A view with a
		            // ClassName must match classSettings.ClassName and must not be version V100.
		            // View "Detail" for class "Order" at V100 is therefore never offered.
		            if ((string.IsNullOrEmpty(caDef.ClassName) && classSettings.IsGlobal)
		                || (!string.IsNullOrEmpty(caDef.ClassName) && caDef.ClassName == classSettings.ClassName && caDef.Version != AlfaObjectViewDef.Versions.V100))
		            {
		                // A content area already configured under the same name is left out.
		                if (classSettings.ContentAreas.Find(caSet => caSet.Name == caDef.Name) == null)
		                    availableContentAreas.Add(caDef.Name);
		            }
		        }
		        using AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
		        dlg.Items = availableContentAreas;
		        dlg.MultiSelect = false;
		        if (dlg.ShowDialog() != DialogResult.OK)
		            return;
		        IList sel = dlg.Selection;
		        if (sel.Count == 0)
		            return;
		        ClassContentAreaSettings caSet = new ClassContentAreaSettings { Name = sel[0] as string };
		        classSettings.ContentAreas.Add(caSet);
		        SetChanges(classSettings);
		        MS.ExpandManager.SetChanges(classSettings);
		        BeginUpdate();
		        CreateContentAreaSettingsNode(SelectedNode, caSet, caSet);
		        EndUpdate();
		    }
		    catch (Exception exc)
		    {
		        AlfaGui.ShowError(exc.Message);
		    }
		}

		/// <summary>
		/// The selected node must carry a ClassContentAreaSettings in its Tag; its pages are
		/// offered from the object view definition of the same name.
		/// </summary>
		private void CmCreateContentPageSettings(AlfaUniEntry entry)
		{
		    try
		    {
		        AlfaClassSettings classSettings = GetClassSettings(SelectedNode);
		        ClassContentAreaSettings caSet = SelectedNode.Tag as ClassContentAreaSettings;
		        AlfaObjectViewDef ov = VM.GetObjectViewDef(caSet.Name);
		        // If no object view definition exists for the area's name, the handler returns
		        // silently without any message.
		        if (ov == null)
		            return;
		        AlfaStrArray availableContentPages = new AlfaStrArray();
		        // Only entries marked IsPage and not yet present in caSet.Pages by name are
		        // offered.
		        foreach (AlfaViewEntry pageEntry in ov.Entries)
		            if (pageEntry.IsPage && caSet.Pages.Find(cpSet => cpSet.Name == pageEntry.Name) == null)
		                availableContentPages.Add(pageEntry.Name);
		        using AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
		        dlg.Items = availableContentPages;
		        dlg.MultiSelect = false;
		        if (dlg.ShowDialog() != DialogResult.OK)
		            return;
		        IList sel = dlg.Selection;
		        if (sel.Count == 0)
		            return;
		        ClassContentPageSettings cpSet = new ClassContentPageSettings { Name = sel[0] as string };
		        // The page is added to the content area, but the change is flagged on the
		        // enclosing class settings.
		        caSet.Pages.Add(cpSet);
		        SetChanges(classSettings);
		        MS.ExpandManager.SetChanges(classSettings);
		        BeginUpdate();
		        // The new page node is added under the content-area node without being selected.
		        CreateContentPageSettingsNode(SelectedNode, cpSet);
		        EndUpdate();
		    }
		    catch (Exception exc)
		    {
		        AlfaGui.ShowError(exc.Message);
		    }
		}
		#endregion
    }
}
