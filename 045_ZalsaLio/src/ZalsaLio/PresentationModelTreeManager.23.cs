using QuanoLix;
using QuanoLix.Widgets;
using TorlafenCore;
using ZendeLin;
using BellaTra;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZalsaLio
{
    public class PresentationModelTreeManager : DesignTreeManager
    {
        private TreeNode styleRoot;
        #region Fbs

        public TorlafenViewManager VM
        {
            get { return (TorlafenViewManager)VManagerBase; }
        }

        #endregion

        /// <summary>
        /// Merges every XML view definition named in files, or found in a named folder, into the
        /// current view manager. The tree is rescanned and marked changed only when at least one
        /// merge reports success.
        /// </summary>
        private void MergeFromFiles(TorlafenStrArray files)
        {
            TorlafenViewManager vm = this.VM;

            int num = 0;
            // files.Count is read on every pass, so paths that Adjoin appends for a folder are
            // handled later in this same loop. A subfolder inside a listed folder is not found,
            // because GetFiles only returns files.
            for (int i = 0; i < files.Count; i++)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(files[i]);
                    // A FileInfo is built for every entry, so a folder path is recognised by
                    // testing its full name with Directory.Exists rather than through the
                    // FileInfo.
                    if (Directory.Exists(fileInfo.FullName))
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(fileInfo.FullName);
                        // Only files matching *.XML are queued. Other files in the folder are
                        // ignored, as is any nested folder.
                        FileInfo[] array = directoryInfo.GetFiles("*.XML");
                        for (int j = 0; j < array.Length; j++)
                        {
                            files.Adjoin(array[j].FullName);
                        }
                    }
                    else if (fileInfo.Extension.ToUpperInvariant() == ".XML")
                    {
                        try
                        {
                            // Each file is read into its own fresh view manager so it can be
                            // compared with the live model before anything is changed.
                            TorlafenViewManager viewManager = new TorlafenViewManager(TorlafenRunTimeEnv.ModelSource);
                            viewManager.ReadXml(fileInfo.FullName);
                            string text = "";
                            // CompareContent fills text with the items that would be overwritten.
                            // If it reports a conflict and the user declines the dialog, this file
                            // is skipped. When there is no conflict, no dialog is shown.
                            if (vm.CompareContent(viewManager, ref text) && !TorlafenGui.ShowText(Tr.Translate("You are about to overload the following items from ") + fileInfo.Name, ref text, true))
                            {
                                continue;
                            }
                            // num counts only merges that report success. For example, three files
                            // where one is declined and one has nothing to merge give num = 1.
                            if (vm.MergeContent(viewManager))
                            {
                                num++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A read or merge failure is shown to the user, and the loop moves on
                            // to the next file instead of aborting the whole merge.
                            TorlafenGui.ShowError(ex.Message);
                            continue;
                        }

                    }
                }
                catch (Exception ex)
                {
                    // This outer catch covers failures in the path or folder handling. They are
                    // only written to the console, and the loop continues.
                    System.Console.WriteLine(ex.Message);
                }
            }
            if (num > 0)
            {
                // Rescanning rebuilds the nodes, so the first node is selected again afterwards to
                // give a defined selection.
                base.RescanTree(null);
                base.SelectedNode = this.Nodes[0];
                this.Nodes[0].EnsureVisible();
                TorlafenGui.ShowInfo(Tr.Translate("Merge has been executed from ") + num + Tr.Translate(" files."));
                // The model is marked changed only on the success path. The "not required" path
                // leaves the change state untouched.
                base.SetChanges(null);
                return;
            }
            TorlafenGui.ShowInfo(Tr.Translate("A merge is not required."));
        }

        /// <summary>
        /// Cut is enabled under exactly the same conditions as delete.
        /// </summary>
        internal void CeCut(TorlafenUniEntry entry)
        {
            this.CeDelete(entry);
        }

        /// <summary>
        /// Widget items and their mapped properties are internal parts of a widget. Copy, paste and
        /// delete are all refused for them.
        /// </summary>
        private bool IsfSelectedNodeIsWidgetInternals()
        {
            return this.SelectedNode.Tag is TorlafenWidgetItem || this.SelectedNode.Tag is TorlafenWidgetItemMappedProperty;
        }

        internal void CeCopy(TorlafenUniEntry entry)
        {
            // Copy starts disabled. It is enabled only for a selected node whose tag can be
            // serialised to XML, and never for group nodes whose tag is a string.
            entry.Enabled = false;
            TreeNode selectedNode = this.SelectedNode;
            if (selectedNode == null || selectedNode.Tag is string || this.IsfSelectedNodeIsWidgetInternals())
            {
                return;
            }
            if (selectedNode.Tag is ITorlafenXmlSerializable)
            {
                entry.Enabled = true;
            }
        }

        internal void CePaste(TorlafenUniEntry entry)
        {
            // Paste starts disabled, and a null selection or a widget-internal node keeps it that
            // way.
            entry.Enabled = false;
            TreeNode selectedNode = this.SelectedNode;
            if (selectedNode == null || this.IsfSelectedNodeIsWidgetInternals())
            {
                return;
            }
            try
            {
                // Paste needs text on the clipboard. Any exception while reading the clipboard is
                // caught below and only logged.
                if (System.Windows.Forms.Clipboard.GetDataObject().GetDataPresent(System.Windows.Forms.DataFormats.Text))
                {
                    // Paste is enabled as soon as text is present. For a developer it stays
                    // enabled for every node type. The checks below only narrow it for other
                    // users.
                    entry.Enabled = true;
                    // The checks run in a fixed order, and the first one that matches decides and
                    // returns. A node inside a content area therefore follows the content area's
                    // visibility before that of any guided data view or view definition.
                    if (!ms.ExpandManager.IsDeveloper)
                    {
                        TorlafenObjectViewDef contentArea = this.GetContentArea(selectedNode);
                        GuidedDataViewDef guidedDataView = this.GetGuidedDataView(selectedNode);
                        if (contentArea != null)
                        {
                            entry.Enabled = contentArea.IsPublic;
                            return;
                        }
                        else if (guidedDataView != null)
                        {
                            entry.Enabled = guidedDataView.IsPublic;
                            return;
                        }
                        else if (selectedNode.Tag is TorlafenViewDef)
                        {
                            entry.Enabled = ((TorlafenViewDef)selectedNode.Tag).IsPublic;
                            return;
                        }
                        else if (selectedNode.Parent != null)
                        {
                            // If a selector is found for this node, the code reads the parent's
                            // tag as the selector. This holds only where the selector sits
                            // directly above the node.
                            if (this.GetSelectorDefFromNode(selectedNode) != null)
                            {
                                entry.Enabled = ((TorlafenSelectorDef)selectedNode.Parent.Tag).IsPublic;
                                return;
                            }
                            else
                            {
                                TorlafenViewDef torlafenViewDef = this.GetViewDefFromNode(selectedNode);
                                if (torlafenViewDef != null)
                                {
                                    entry.Enabled = torlafenViewDef.IsPublic;
                                    return;
                                }
                            }
                        }
                        // This chain is reached only when none of the earlier checks returned. A
                        // node type not listed below keeps the enabled state set by the clipboard
                        // check.
                        if (this.SelectedNode.Tag is TorlafenPresentationDef)
                        {
                            TorlafenSelectorDef selectorDefFromNode = this.GetSelectorDefFromNode(this.SelectedNode);
                            entry.Enabled = (selectorDefFromNode != null && selectorDefFromNode.IsPublic);
                        }
                        else if (this.SelectedNode.Tag is TorlafenPresentationItemDef)
                        {
                            TorlafenSelectorDef selectorDefFromNode2 = this.GetSelectorDefFromNode(this.SelectedNode);
                            entry.Enabled = (selectorDefFromNode2 != null && selectorDefFromNode2.IsPublic);
                        }
                        else if (this.SelectedNode.Tag is TorlafenButton)
                        {
                            TorlafenSelectorDef selectorDefFromNode3 = this.GetSelectorDefFromNode(this.SelectedNode);
                            entry.Enabled = (selectorDefFromNode3 != null && selectorDefFromNode3.IsPublic);
                        }
                        else if (selectedNode.Tag is TorlafenGuiScheme || object.ReferenceEquals(selectedNode, this.styleRoot))
                        {
                            bool flag = true;
                            entry.Enabled = flag;
                        }
                        else if (selectedNode.Tag is IZalsaLioLightInfo)
                        {
                            // For nodes carrying light info, paste is allowed only into items
                            // marked Private.
                            entry.Enabled = ((IZalsaLioLightInfo)selectedNode.Tag).Accessibility == TorlafenAccessibility.Private;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged. Enabled keeps whatever value it had reached,
                // which can be true if the failure came after the clipboard check.
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
            }
        }

        /// <summary>
        /// The checks run in this order: hard refusals that apply in every mode, then full design
        /// mode, then the per-type rules for light mode. If neither design mode is active,
        /// entry.Enabled is left unchanged.
        /// </summary>
        internal void CeDelete(TorlafenUniEntry entry)
        {
            // A view definition placed directly under a selector class entry can never be deleted.
            // This check reads Parent without a null test, so it assumes the selected node has a
            // parent.
            if (this.SelectedNode.Tag is TorlafenViewDef && this.SelectedNode.Parent.Tag is TorlafenSelectorClassEntry)
            {
                entry.Enabled = false;
                return;
            }
            if (this.SelectedNode.Tag is DefConfigSet || this.SelectedNode.Tag is DefConfig)
            {
                entry.Enabled = false;
                return;
            }
            if (this.IsfSelectedNodeIsWidgetInternals())
            {
                entry.Enabled = false;
                return;
            }
            // Full design mode allows deleting everything except the refusals above.
            if (IsDesignMode)
            {
                entry.Enabled = true;
                return;
            }
            if (IsDesignLightMode)
            {
                // In light mode, delete starts disabled. Only the branches below can enable it,
                // and a node type that none of them covers stays disabled.
                entry.Enabled = false;
                if (this.SelectedNode != null && this.SelectedNode.Tag != null)
                {
                    // A visibility rule can always be deleted in light mode.
                    if (this.SelectedNode.Tag is TorlafenVisibilityRule)
                    {
                        entry.Enabled = true;

                        return;
                    }

                    // This test stands apart from the else-if chain that follows, so the chain is
                    // still evaluated afterwards for the same node.
                    if (this.SelectedNode.Tag is TorlafenTextTemplate)
                    {
                        TorlafenTextTemplate torlafenTextTemplate = (TorlafenTextTemplate)this.SelectedNode.Tag;
                        entry.Enabled = (torlafenTextTemplate.Accessibility == TorlafenAccessibility.Private);
                    }
                    if (this.SelectedNode.Tag is TorlafenLocaleTextTemplate)
                    {
                        TorlafenTextTemplate torlafenTextTemplate2 = (TorlafenTextTemplate)this.SelectedNode.Parent.Tag;
                        // The comparison relies on the declared order of TorlafenAccessibility. A
                        // child of a template is deletable only when the parent template ranks
                        // above Public.
                        entry.Enabled = (torlafenTextTemplate2.Accessibility > TorlafenAccessibility.Public);
                    }
                    else if (this.SelectedNode.Tag is TorlafenTextTemplateQuery)
                    {
                        TorlafenTextTemplate torlafenTextTemplate3 = (TorlafenTextTemplate)this.SelectedNode.Parent.Tag;
                        entry.Enabled = (torlafenTextTemplate3.Accessibility > TorlafenAccessibility.Public);
                    }
                    else if (this.SelectedNode.Tag is TorlafenObjectViewDef)
                    {
                        TorlafenObjectViewDef torlafenObjectViewDef = (TorlafenObjectViewDef)this.SelectedNode.Tag;
                        entry.Enabled = torlafenObjectViewDef.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is SecondaryViewDef)
                    {
                        // Secondary views take their rule from their owner: the object view above
                        // a cockpit, the wizard itself, or the wizard above a step. Public or
                        // protected owners allow delete.
                        if (this.SelectedNode.Parent.Tag is TorlafenObjectCockpitDef)
                        {
                            TorlafenObjectViewDef torlafenObjectViewDef2 = (this.SelectedNode.Parent.Parent.Tag as TorlafenObjectViewDef);
                            entry.Enabled = torlafenObjectViewDef2.IsPublic || torlafenObjectViewDef2.IsProtected;
                        }
                        else if (this.SelectedNode.Parent.Tag is TorlafenWizardDef)
                        {
                            TorlafenWizardDef torlafenWizardDef = (this.SelectedNode.Parent.Tag as TorlafenWizardDef);
                            entry.Enabled = torlafenWizardDef.IsPublic || torlafenWizardDef.IsProtected;
                        }
                        else if (this.SelectedNode.Parent.Tag is TorlafenWizardStep)
                        {
                            TorlafenWizardDef torlafenWizardDef = (this.SelectedNode.Parent.Parent.Tag as TorlafenWizardDef);
                            entry.Enabled = torlafenWizardDef.IsPublic || torlafenWizardDef.IsProtected;
                        }
                    }
                    else if (this.SelectedNode.Tag is TorlafenWorkSpaceDef || IsViewEntryWorkspace(this.SelectedNode))
                    {
                        TorlafenObjectViewDef torlafenObjectViewDef4 = this.GetContentArea(this.SelectedNode) as TorlafenObjectViewDef;
                        if (torlafenObjectViewDef4 != null)
                        {
                            entry.Enabled = torlafenObjectViewDef4.IsPublic || torlafenObjectViewDef4.IsProtected;
                        }
                        else
                        {
                            TorlafenWorkSpaceDef workspace = this.GetWorkspace(this.SelectedNode);
                            if (workspace != null)
                            {
                                entry.Enabled = workspace.IsPublic;
                            }
                        }
                    }
                    else if (this.SelectedNode.Tag is TorlafenViewDef || 
                        (IsViewEntryGraphicView(this.SelectedNode) && this.SelectedNode.Parent.Text != Tr.Translate(TorlafenUIControlTexts.Methods)))
                    {
                        TorlafenObjectViewDef contentArea = this.GetContentArea(this.SelectedNode);
                        TorlafenWorkSpaceDef workspace = this.GetWorkspace(this.SelectedNode.Parent);
                        GuidedDataViewDef guidedDataView = this.GetGuidedDataView(this.SelectedNode);
                        // The checks go from the workspace, to the content area, to the guided
                        // data view, to the graphic view, and the first one found decides. A
                        // workspace demands Public, while a content area or guided data view also
                        // accepts Protected.
                        if (workspace != null)
                        {
                            entry.Enabled = workspace.IsPublic;
                        }
                        else if (contentArea != null)
                        {
                            entry.Enabled = contentArea.IsPublic || contentArea.IsProtected;
                        }
                        else if (guidedDataView != null)
                        {
                            entry.Enabled = guidedDataView.IsPublic || guidedDataView.IsProtected;
                        }
                        else
                        {
                            TorlafenViewDef torlafenViewDef = this.GetGraphicView(this.SelectedNode);
                            if (torlafenViewDef != null)
                            {
                                entry.Enabled = torlafenViewDef.IsPublic;
                            }
                        }
                    }
                    else if (this.SelectedNode.Tag is TorlafenIconGroupDef)
                    {
                        TorlafenIconGroupDef torlafenIconGroupDef = (TorlafenIconGroupDef)this.SelectedNode.Tag;
                        entry.Enabled = (torlafenIconGroupDef.Accessibility == TorlafenAccessibility.Private);
                    }
                    else if (this.SelectedNode.Tag is TorlafenIconDef)
                    {
                        TorlafenIconDef torlafenIconDef = (TorlafenIconDef)this.SelectedNode.Tag;
                        entry.Enabled = (torlafenIconDef.Accessibility == TorlafenAccessibility.Private);
                    }
                    else if (this.SelectedNode.Tag is TorlafenWizardDef)
                    {
                        TorlafenWizardDef torlafenWizardDef2 = (TorlafenWizardDef)this.SelectedNode.Tag;
                        entry.Enabled = torlafenWizardDef2.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenWizardStep)
                    {
                        // Steps, checks, conditions and actions of a wizard can be deleted unless
                        // the enclosing wizard is Private.
                        TorlafenWizardDef torlafenWizardDef3 = (TorlafenWizardDef)this.GetWizardNode(this.SelectedNode).Tag;
                        entry.Enabled = (torlafenWizardDef3.IsPrivate == false);
                    }
                    else if (this.SelectedNode.Tag is TorlafenWizardCheck)
                    {
                        TorlafenWizardDef torlafenWizardDef4 = (TorlafenWizardDef)this.GetWizardNode(this.SelectedNode).Tag;
                        entry.Enabled = (torlafenWizardDef4.IsPrivate == false);
                    }
                    else if (this.SelectedNode.Tag is TorlafenWizardCondition)
                    {
                        TorlafenWizardDef torlafenWizardDef5 = (TorlafenWizardDef)this.GetWizardNode(this.SelectedNode).Tag;
                        entry.Enabled = (torlafenWizardDef5.IsPrivate == false);
                    }
                    else if (this.SelectedNode.Tag is TorlafenWizardAction)
                    {
                        TorlafenWizardDef torlafenWizardDef6 = (TorlafenWizardDef)this.GetWizardNode(this.SelectedNode).Tag;
                        entry.Enabled = (torlafenWizardDef6.IsPrivate == false);
                    }
                    else if (this.SelectedNode.Tag is TorlafenXmlObject)
                    {
                        TorlafenXmlObject torlafenXmlObject2 = (TorlafenXmlObject)this.SelectedNode.Tag;
                        entry.Enabled = torlafenXmlObject2.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenClassSettings)
                    {
                        TorlafenClassSettings torlafenClassSettings = (TorlafenClassSettings)this.SelectedNode.Tag;
                        entry.Enabled = torlafenClassSettings.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenClassPropSettings)
                    {
                        // Property settings, groups and external report settings sit two levels
                        // below their class settings. The class settings' Public flag decides for
                        // them.
                        TorlafenClassSettings torlafenClassSettings2 = (TorlafenClassSettings)this.SelectedNode.Parent.Parent.Tag;
                        entry.Enabled = torlafenClassSettings2.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenClassPropGroups)
                    {
                        TorlafenClassSettings torlafenClassSettings3 = (TorlafenClassSettings)this.SelectedNode.Parent.Parent.Tag;
                        entry.Enabled = torlafenClassSettings3.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenClassExtReportSettings)
                    {
                        TorlafenClassSettings torlafenClassSettings4 = (TorlafenClassSettings)this.SelectedNode.Parent.Parent.Tag;
                        entry.Enabled = torlafenClassSettings4.IsPublic;
                    }
                    else if (IsContentRepositoryEntry(this.SelectedNode))
                    {
                        TorlafenClassSettings torlafenClassSettings5 = (TorlafenClassSettings)this.SelectedNode.Parent.Parent.Tag;
                        entry.Enabled = torlafenClassSettings5.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenViewScheme)
                    {
                        TorlafenViewScheme torlafenViewScheme = (TorlafenViewScheme)this.SelectedNode.Tag;
                        entry.Enabled = torlafenViewScheme.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenSolutionManagerDef)
                    {
                        TorlafenSolutionManagerDef torlafenSolutionManagerDef = (TorlafenSolutionManagerDef)this.SelectedNode.Tag;
                        entry.Enabled = torlafenSolutionManagerDef.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenObjectCockpitDef)
                    {
                        TorlafenObjectViewDef torlafenObjectViewDef5 = (TorlafenObjectViewDef)this.SelectedNode.Parent.Tag;
                        entry.Enabled = torlafenObjectViewDef5.IsPublic || torlafenObjectViewDef5.IsProtected;
                    }
                    else if (this.IsContentRepositoryEntry(this.SelectedNode))
                    {
                        TorlafenClassSettings torlafenClassSettings = this.SelectedNode.Parent.Parent.Tag as TorlafenClassSettings;
                        if (torlafenClassSettings != null)
                        {
                            entry.Enabled = (torlafenClassSettings.IsPublic || torlafenClassSettings.IsProtected);
                        }
                    }
                    else if (this.SelectedNode.Tag is TorlafenViewEntry)
                    {
                        TorlafenObjectViewDef contentArea = this.GetContentArea(this.SelectedNode);
                        if (contentArea != null)
                        {
                            entry.Enabled = (contentArea.IsPublic || contentArea.IsProtected);
                        }
                        else
                        {
                            GuidedDataViewDef guidedDataView = this.GetGuidedDataView(this.SelectedNode);
                            if (guidedDataView != null)
                            {
                                entry.Enabled = (guidedDataView.IsPublic || guidedDataView.IsProtected);
                            }
                        }
                    }
                    else if (this.SelectedNode.Tag is TorlafenObjectCockpitViewEntry)
                    {
                        TorlafenObjectViewDef contentArea = this.GetContentArea(this.SelectedNode);
                        if (contentArea != null)
                        {
                            entry.Enabled = (contentArea.IsPublic || contentArea.IsProtected);
                        }
                    }
                    else if (this.SelectedNode.Tag is ProfilePropertyDef || this.SelectedNode.Tag is ProfileGroupDef)
                    {
                        TorlafenObjectViewDef torlafenObjectViewDef6 = (TorlafenObjectViewDef)this.GetContentAreaNode(this.SelectedNode).Tag;
                        entry.Enabled = (torlafenObjectViewDef6.IsPublic || torlafenObjectViewDef6.IsProtected);
                    }
                    else if (this.SelectedNode.Tag is TorlafenSelectorDef)
                    {
                        TorlafenSelectorDef torlafenSelectorDef = (TorlafenSelectorDef)this.SelectedNode.Tag;
                        entry.Enabled = torlafenSelectorDef.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenSelectorClassEntry)
                    {
                        TorlafenSelectorDef torlafenSelectorDef2 = (TorlafenSelectorDef)this.SelectedNode.Parent.Tag;
                        entry.Enabled = torlafenSelectorDef2.IsPublic;
                    }
                    else

                        if (this.SelectedNode.Tag is TorlafenPresentationDef || this.SelectedNode.Tag is TorlafenPresentationItemDef ||
                            this.SelectedNode.Tag is TorlafenButton)
                    {
                        // Presentation items inside a view follow CanEditView. Outside a view, a
                        // button needs a content area that is not Private, while other items need
                        // a Public content area.
                        var ndoeViewDef = this.GetViewNode(this.SelectedNode);
                        if (ndoeViewDef != null)
                        {
                            entry.Enabled = CanEditView(ndoeViewDef);
                        }
                        else
                        {
                            TorlafenObjectViewDef contentArea = this.GetContentArea(this.SelectedNode);
                            if (contentArea != null)
                            {
                                if (this.SelectedNode.Tag is TorlafenButton)
                                {
                                    entry.Enabled = !contentArea.IsPrivate;
                                }
                                else
                                {
                                    entry.Enabled = contentArea.IsPublic;
                                }
                            }
                        }

                    }
                    else if (this.SelectedNode.Tag is DecisionTreeDef)
                    {
                        entry.Enabled = ((DecisionTreeDef)this.SelectedNode.Tag).IsPublic;
                    }
                    else if (this.SelectedNode.Tag is DecisionTreeNodeDef || this.SelectedNode.Tag is DecisionTreeBranchDef)
                    {
                        DecisionTreeDef currentDecisionTree = this.GetCurrentDecisionTree(this.SelectedNode);
                        // Decision tree nodes and branches can be deleted unless their tree is
                        // Private. If no tree is found, delete stays disabled.
                        entry.Enabled = (currentDecisionTree != null && !currentDecisionTree.IsPrivate);
                    }
                    else if (this.SelectedNode.Tag is VisualizationItem)
                    {
                        entry.Enabled = ((VisualizationItem)this.SelectedNode.Tag).IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenGuiScheme)
                    {
                        // The default GUI scheme can never be deleted.
                        entry.Enabled = !((TorlafenGuiScheme)this.SelectedNode.Tag).Default;
                    }
                    else if (this.SelectedNode.Tag is TorlafenExecObjectDef)
                    {
                        var exObjDef = this.SelectedNode.Tag as TorlafenExecObjectDef;
                        entry.Enabled = exObjDef.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is ClassOperSettings && this.SelectedNode.Parent.Parent.Tag is TorlafenClassSettings)
                    {
                        entry.Enabled = ((TorlafenClassSettings)this.SelectedNode.Parent.Parent.Tag).IsPublic;
                    }
                    else if (this.SelectedNode.Tag is ClassPOSettings)
                    {
                        entry.Enabled = GetClassSettings(this.SelectedNode).IsPublic;
                    }
                    else if (this.SelectedNode.Tag is ClassButtonSettings)
                    {
                        entry.Enabled = GetClassSettings(this.SelectedNode).IsPublic;
                    }
                    else if (this.SelectedNode.Tag is ClassViewSettings)
                    {
                        entry.Enabled = GetClassSettings(this.SelectedNode).IsPublic;
                    }
                    else if (this.SelectedNode.Tag is ClassViewControlSettings)
                    {
                        entry.Enabled = GetClassSettings(this.SelectedNode).IsPublic;
                    }
                    else if (this.SelectedNode.Tag is TorlafenWidget)
                    {
                        // Widgets themselves are always deletable in light mode, unlike the widget
                        // internals that were refused earlier.
                        entry.Enabled = true;
                    }
                    else if (this.SelectedNode.Tag is ClassContentAreaSettings ||
                             this.SelectedNode.Tag is ClassContentPageSettings ||
                             this.SelectedNode.Tag is ClassContentItemSettings)
                    {
                        var classSetting = GetClassSettings(this.SelectedNode);
                        // When no class settings are found, delete stays disabled instead of
                        // failing.
                        entry.Enabled = classSetting != null && classSetting.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is GuidedDataViewDef)
                    {
                        var gdvd = this.SelectedNode.Tag as GuidedDataViewDef;
                        entry.Enabled = gdvd.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is CategorizedVisualItem)
                    {
                        var cvi = this.SelectedNode.Tag as CategorizedVisualItem;
                        entry.Enabled = cvi.IsPublic;
                    }
                }
                return;
            }
        }

        #region Drag drop

        /// <summary>
        /// A drag is started only for nodes with a real object tag. Group nodes tagged with
        /// strings, and the application definition, cannot be dragged. The return value tells the
        /// caller whether a drag began.
        /// </summary>
        public override bool OnItemDrag(TreeNode dragNode, object sender, ItemDragEventArgs e)
        {
            bool result = false;
            if (dragNode.Tag != null && 
                !(dragNode.Tag is string) &&
                !(dragNode.Tag is TorlafenAppDef)
                )
            {
                // Copy, move and link are all offered. The drop target decides which one applies.
                tree.DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
                result = true;
            }
            return result;
        }

        #endregion
    }
}
