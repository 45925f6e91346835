/*
 * Merges view definitions from XML files into the current view manager, decides which edit
 * commands (cut, copy, paste, delete) are enabled for the node selected in the presentation model
 * design tree, and starts drags from tree nodes. Each Ce method takes a command entry and sets its
 * Enabled flag. That flag depends on the selected node's Tag type, the node's place among its
 * ancestors, the design mode and the accessibility of the definition that owns the node. Cut
 * reuses the delete rules, and copy, paste and delete all share the widget-internals exclusion.
 * The merge loads each XML file into its own view manager and asks before overwriting overlapping
 * content. It rebuilds the tree once, at the end, when at least one merge succeeded.
 */
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using ZendeLin;
using BellaTra;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Merges view content from each path in files into this.VM. A path naming a directory
        /// contributes its *.XML files. Other paths are read only when their extension is .xml in
        /// any letter case, and anything else is skipped silently. The tree is rebuilt once after
        /// all files, not once per file.
        /// </summary>
        private void MergeFromFiles(AlfaStrArray files)
        {
            AlfaViewManager vm = this.VM;

            // Counts the files whose MergeContent returned true. It decides between the rescan
            // path and the "not required" message at the end.
            int num = 0;
            // files.Count is read again on every pass, so XML paths that Adjoin adds for a
            // directory are handled by later passes of this same loop. For example, ["dir"] with
            // dir holding a.xml and b.xml becomes a three-pass walk if both paths are added.
            for (int i = 0; i < files.Count; i++)
            {
                // This outer try catches failures outside the XML read, such as an invalid path
                // given to the FileInfo constructor or a directory that can't be listed. Those
                // failures only reach the console, and the loop moves on to the next path.
                try
                {
                    FileInfo fileInfo = new FileInfo(files[i]);
                    // FileInfo is built first even for directories, because its FullName supplies
                    // the absolute path used by both checks.
                    if (Directory.Exists(fileInfo.FullName))
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(fileInfo.FullName);
                        // Only files directly inside the directory are listed; subdirectories are
                        // not descended into.
                        FileInfo[] array = directoryInfo.GetFiles("*.XML");
                        for (int j = 0; j < array.Length; j++)
                        {
                            files.Adjoin(array[j].FullName);
                        }
                    }
                    else if (fileInfo.Extension.ToUpperInvariant() == ".XML")
                    {
                        // A read or merge error for one file is shown to the user and skips only
                        // that file, so the remaining paths are still processed.
                        try
                        {
                            // Each file is read into its own new view manager on the model source.
                            // Reading therefore happens apart from this.VM, and only MergeContent
                            // carries the content over.
                            AlfaViewManager viewManager = new AlfaViewManager(AlfaRunTimeEnv.ModelSource);
                            viewManager.ReadXml(fileInfo.FullName);
                            string text = "";
                            // ShowText runs only when CompareContent returns true, having filled
                            // text with the items that would be overwritten. The user sees that
                            // list, and declining skips this file. When CompareContent returns
                            // false there is no prompt and the merge goes ahead directly.
                            if (vm.CompareContent(viewManager, ref text) && !AlfaGui.ShowText(Tr.Translate("You are about to overload the following items from ") + fileInfo.Name, ref text, true))
                            {
                                continue;
                            }
                            // Only a true result counts the file as merged; a false result is
                            // neither counted nor reported.
                            if (vm.MergeContent(viewManager))
                            {
                                num++;
                            }
                        }
                        catch (Exception ex)
                        {
                            AlfaGui.ShowError(ex.Message);
                            continue;
                        }

                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            // For example, three XML files where two merges return true give num 2 and the message
            // "Merge has been executed from 2 files."
            if (num > 0)
            {
                // The selection is set after RescanTree so that it refers to a node of the rebuilt
                // tree. Nodes[0] assumes the rescan leaves at least one root node.
                base.RescanTree(null);
                base.SelectedNode = this.Nodes[0];
                this.Nodes[0].EnsureVisible();
                AlfaGui.ShowInfo(Tr.Translate("Merge has been executed from ") + num + Tr.Translate(" files."));
                // SetChanges is called only after a successful merge. The return keeps the "not
                // required" message from also appearing.
                base.SetChanges(null);
                return;
            }
            AlfaGui.ShowInfo(Tr.Translate("A merge is not required."));
        }

        /// <summary>
        /// Cut enablement follows exactly the delete rules, since the entry is handed straight to
        /// CeDelete.
        /// </summary>
        internal void CeCut(AlfaUniEntry entry)
        {
            this.CeDelete(entry);
        }

        /// <summary>
        /// True when the selected node's tag is a widget item or a mapped property of one; copy,
        /// paste and delete disable their entry for such nodes. It needs a non-null SelectedNode,
        /// and CeCopy and CePaste test for that before calling it.
        /// </summary>
        private bool IsfSelectedNodeIsWidgetInternals()
        {
            return this.SelectedNode.Tag is AlfaWidgetItem || this.SelectedNode.Tag is AlfaWidgetItemMappedProperty;
        }

        /// <summary>
        /// Starts from false, so copy is enabled only when a node is selected and its tag
        /// implements IAlfaXmlSerializable. The tag must also not be a string or a widget internal.
        /// A null tag fails the final type test and leaves copy disabled.
        /// </summary>
        internal void CeCopy(AlfaUniEntry entry)
        {
            entry.Enabled = false;
            TreeNode selectedNode = this.SelectedNode;
            if (selectedNode == null || selectedNode.Tag is string || this.IsfSelectedNodeIsWidgetInternals())
            {
                return;
            }
            if (selectedNode.Tag is IAlfaXmlSerializable)
            {
                entry.Enabled = true;
            }
        }

        /// <summary>
        /// Enables paste when a node is selected, it is not a widget internal, and the clipboard
        /// holds text. Developers stop there. Other users get a further check against the
        /// accessibility of the definition the node belongs to.
        /// </summary>
        internal void CePaste(AlfaUniEntry entry)
        {
            entry.Enabled = false;
            TreeNode selectedNode = this.SelectedNode;
            if (selectedNode == null || this.IsfSelectedNodeIsWidgetInternals())
            {
                return;
            }
            // Clipboard access can throw, for example while another process holds the clipboard.
            // The exception is logged at debug level, and the entry keeps whatever value was last
            // assigned to it.
            try
            {
                if (System.Windows.Forms.Clipboard.GetDataObject().GetDataPresent(System.Windows.Forms.DataFormats.Text))
                {
                    entry.Enabled = true;
                    // For non-developers the checks run in a fixed order and the first match
                    // decides. The order is: owning content area, then guided data view, then a
                    // view definition tag, then a selector or view found through the ancestors,
                    // and only then the tag-type cases further down.
                    if (!ms.ExpandManager.IsDeveloper)
                    {
                        AlfaObjectViewDef contentArea = this.GetContentArea(selectedNode);
                        GuidedDataViewDef guidedDataView = this.GetGuidedDataView(selectedNode);
                        // A content area found for the node decides alone through its public flag,
                        // even when the node's own tag is a view definition.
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
                        else if (selectedNode.Tag is AlfaViewDef)
                        {
                            entry.Enabled = ((AlfaViewDef)selectedNode.Tag).IsPublic;
                            return;
                        }
                        else if (selectedNode.Parent != null)
                        {
                            // When a selector is found, the parent node's tag is cast to
                            // AlfaSelectorDef and its public flag is used. The value returned by
                            // the lookup is only tested for null.
                            if (this.GetSelectorDefFromNode(selectedNode) != null)
                            {
                                entry.Enabled = ((AlfaSelectorDef)selectedNode.Parent.Tag).IsPublic;
                                return;
                            }
                            else
                            {
                                AlfaViewDef alfaViewDef = this.GetViewDefFromNode(selectedNode);
                                if (alfaViewDef != null)
                                {
                                    entry.Enabled = alfaViewDef.IsPublic;
                                    return;
                                }
                            }
                        }
                        // Reached only when none of the owner lookups above returned. Presentation
                        // definitions, items and buttons are pastable only under a public
                        // selector, and a missing selector keeps paste disabled.
                        if (this.SelectedNode.Tag is AlfaPresentationDef)
                        {
                            AlfaSelectorDef selectorDefFromNode = this.GetSelectorDefFromNode(this.SelectedNode);
                            entry.Enabled = (selectorDefFromNode != null && selectorDefFromNode.IsPublic);
                        }
                        else if (this.SelectedNode.Tag is AlfaPresentationItemDef)
                        {
                            AlfaSelectorDef selectorDefFromNode2 = this.GetSelectorDefFromNode(this.SelectedNode);
                            entry.Enabled = (selectorDefFromNode2 != null && selectorDefFromNode2.IsPublic);
                        }
                        else if (this.SelectedNode.Tag is AlfaButton)
                        {
                            AlfaSelectorDef selectorDefFromNode3 = this.GetSelectorDefFromNode(this.SelectedNode);
                            entry.Enabled = (selectorDefFromNode3 != null && selectorDefFromNode3.IsPublic);
                        }
                        else if (selectedNode.Tag is AlfaGuiScheme || object.ReferenceEquals(selectedNode, this.styleRoot))
                        {
                            // Scheme nodes and the style root node accept paste regardless of
                            // accessibility.
                            bool flag = true;
                            entry.Enabled = flag;
                        }
                        else if (selectedNode.Tag is IAlfaDesignLightInfo)
                        {
                            // Here only items whose accessibility is Private accept paste.
                            entry.Enabled = ((IAlfaDesignLightInfo)selectedNode.Tag).Accessibility == AlfaAccessibility.Private;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
            }
        }

        /// <summary>
        /// Sets delete enablement in a fixed order. Hard exclusions come first, then design mode
        /// enables everything left, then design-light mode decides per tag type. In any other mode
        /// entry.Enabled is left as the caller set it.
        /// </summary>
        internal void CeDelete(AlfaUniEntry entry)
        {
            // A view definition placed directly under a selector class entry is never deletable.
            if (this.SelectedNode.Tag is AlfaViewDef && this.SelectedNode.Parent.Tag is AlfaSelectorClassEntry)
            {
                entry.Enabled = false;
                return;
            }
            // Configuration sets and single configurations are never deletable, whatever the mode.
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
            // Design mode lifts all remaining limits once the exclusions above have passed.
            if (IsDesignMode)
            {
                entry.Enabled = true;
                return;
            }
            if (IsDesignLightMode)
            {
                // Design-light mode starts from disabled. A tag type not matched below, or a null
                // node or tag, keeps delete disabled.
                entry.Enabled = false;
                if (this.SelectedNode != null && this.SelectedNode.Tag != null)
                {
                    // Visibility rules are always deletable in this mode and end the checks at
                    // once.
                    if (this.SelectedNode.Tag is AlfaVisibilityRule)
                    {
                        entry.Enabled = true;

                        return;
                    }

                    // A text template is deletable only when its own accessibility is Private.
                    // This is a separate if rather than part of the chain, so evaluation continues
                    // into the chain below.
                    if (this.SelectedNode.Tag is AlfaTextTemplate)
                    {
                        AlfaTextTemplate alfaTextTemplate = (AlfaTextTemplate)this.SelectedNode.Tag;
                        entry.Enabled = (alfaTextTemplate.Accessibility == AlfaAccessibility.Private);
                    }
                    if (this.SelectedNode.Tag is AlfaLocaleTextTemplate)
                    {
                        // Locale variants sit directly under their template node, so the parent's
                        // tag is read as the template.
                        AlfaTextTemplate alfaTextTemplate2 = (AlfaTextTemplate)this.SelectedNode.Parent.Tag;
                        // The comparison relies on the declared order of TorlafenAccessibility. A
                        // child of a template is deletable only when the parent template ranks
                        // above Public.
                        entry.Enabled = (alfaTextTemplate2.Accessibility > AlfaAccessibility.Public);
                    }
                    else if (this.SelectedNode.Tag is AlfaTextTemplateQuery)
                    {
                        // Queries follow the same parent rule as locale variants: delete is
                        // allowed when the parent template ranks above Public.
                        AlfaTextTemplate alfaTextTemplate3 = (AlfaTextTemplate)this.SelectedNode.Parent.Tag;
                        entry.Enabled = (alfaTextTemplate3.Accessibility > AlfaAccessibility.Public);
                    }
                    else if (this.SelectedNode.Tag is AlfaObjectViewDef)
                    {
                        AlfaObjectViewDef alfaObjectViewDef = (AlfaObjectViewDef)this.SelectedNode.Tag;
                        entry.Enabled = alfaObjectViewDef.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is SecondaryViewDef)
                    {
                        // Where a secondary view's owner sits depends on its parent. Under a
                        // cockpit the view definition is two levels up, under a wizard it is the
                        // parent, and under a wizard step the wizard is the grandparent. In each
                        // case an owner that is public or protected allows delete.
                        if (this.SelectedNode.Parent.Tag is AlfaObjectCockpitDef)
                        {
                            AlfaObjectViewDef alfaObjectViewDef2 = (this.SelectedNode.Parent.Parent.Tag as AlfaObjectViewDef);
                            entry.Enabled = alfaObjectViewDef2.IsPublic || alfaObjectViewDef2.IsProtected;
                        }
                        else if (this.SelectedNode.Parent.Tag is AlfaWizardDef)
                        {
                            AlfaWizardDef alfaWizardDef = (this.SelectedNode.Parent.Tag as AlfaWizardDef);
                            entry.Enabled = alfaWizardDef.IsPublic || alfaWizardDef.IsProtected;
                        }
                        else if (this.SelectedNode.Parent.Tag is AlfaWizardStep)
                        {
                            AlfaWizardDef alfaWizardDef = (this.SelectedNode.Parent.Parent.Tag as AlfaWizardDef);
                            entry.Enabled = alfaWizardDef.IsPublic || alfaWizardDef.IsProtected;
                        }
                    }
                    else if (this.SelectedNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(this.SelectedNode))
                    {
                        AlfaObjectViewDef alfaObjectViewDef4 = this.GetContentArea(this.SelectedNode) as AlfaObjectViewDef;
                        if (alfaObjectViewDef4 != null)
                        {
                            entry.Enabled = alfaObjectViewDef4.IsPublic || alfaObjectViewDef4.IsProtected;
                        }
                        else
                        {
                            AlfaWorkSpaceDef workspace = this.GetWorkspace(this.SelectedNode);
                            if (workspace != null)
                            {
                                entry.Enabled = workspace.IsPublic;
                            }
                        }
                    }
                    else if (this.SelectedNode.Tag is AlfaViewDef || 
                        (IsViewEntryGraphicView(this.SelectedNode) && this.SelectedNode.Parent.Text != Tr.Translate(AlfaUIControlTexts.ClassOperations)))
                    {
                        AlfaObjectViewDef contentArea = this.GetContentArea(this.SelectedNode);
                        AlfaWorkSpaceDef workspace = this.GetWorkspace(this.SelectedNode.Parent);
                        GuidedDataViewDef guidedDataView = this.GetGuidedDataView(this.SelectedNode);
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
                            AlfaViewDef alfaViewDef = this.GetGraphicView(this.SelectedNode);
                            if (alfaViewDef != null)
                            {
                                entry.Enabled = alfaViewDef.IsPublic;
                            }
                        }
                    }
                    else if (this.SelectedNode.Tag is AlfaIconGroupDef)
                    {
                        // Icon groups and icons, like text templates, are deletable only when
                        // their accessibility is Private.
                        AlfaIconGroupDef alfaIconGroupDef = (AlfaIconGroupDef)this.SelectedNode.Tag;
                        entry.Enabled = (alfaIconGroupDef.Accessibility == AlfaAccessibility.Private);
                    }
                    else if (this.SelectedNode.Tag is AlfaIconDef)
                    {
                        AlfaIconDef alfaIconDef = (AlfaIconDef)this.SelectedNode.Tag;
                        entry.Enabled = (alfaIconDef.Accessibility == AlfaAccessibility.Private);
                    }
                    else if (this.SelectedNode.Tag is AlfaWizardDef)
                    {
                        AlfaWizardDef alfaWizardDef2 = (AlfaWizardDef)this.SelectedNode.Tag;
                        entry.Enabled = alfaWizardDef2.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is AlfaWizardStep)
                    {
                        // Wizard steps, checks, conditions and actions are deletable whenever the
                        // owning wizard is not private, so protected wizards allow delete too.
                        // GetWizardNode finds the owning wizard.
                        AlfaWizardDef alfaWizardDef3 = (AlfaWizardDef)this.GetWizardNode(this.SelectedNode).Tag;
                        entry.Enabled = (alfaWizardDef3.IsPrivate == false);
                    }
                    else if (this.SelectedNode.Tag is AlfaWizardCheck)
                    {
                        AlfaWizardDef alfaWizardDef4 = (AlfaWizardDef)this.GetWizardNode(this.SelectedNode).Tag;
                        entry.Enabled = (alfaWizardDef4.IsPrivate == false);
                    }
                    else if (this.SelectedNode.Tag is AlfaWizardCondition)
                    {
                        AlfaWizardDef alfaWizardDef5 = (AlfaWizardDef)this.GetWizardNode(this.SelectedNode).Tag;
                        entry.Enabled = (alfaWizardDef5.IsPrivate == false);
                    }
                    else if (this.SelectedNode.Tag is AlfaWizardAction)
                    {
                        AlfaWizardDef alfaWizardDef6 = (AlfaWizardDef)this.GetWizardNode(this.SelectedNode).Tag;
                        entry.Enabled = (alfaWizardDef6.IsPrivate == false);
                    }
                    else if (this.SelectedNode.Tag is AlfaXmlObject)
                    {
                        AlfaXmlObject alfaXmlObject2 = (AlfaXmlObject)this.SelectedNode.Tag;
                        entry.Enabled = alfaXmlObject2.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is AlfaClassSettings)
                    {
                        AlfaClassSettings alfaClassSettings = (AlfaClassSettings)this.SelectedNode.Tag;
                        entry.Enabled = alfaClassSettings.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is AlfaClassPropSettings)
                    {
                        // Property settings, property groups, external report settings and content
                        // repository entries read the class settings from the grandparent node,
                        // which must be public. The direct cast expects exactly that tree shape.
                        AlfaClassSettings alfaClassSettings2 = (AlfaClassSettings)this.SelectedNode.Parent.Parent.Tag;
                        entry.Enabled = alfaClassSettings2.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is AlfaClassPropGroups)
                    {
                        AlfaClassSettings alfaClassSettings3 = (AlfaClassSettings)this.SelectedNode.Parent.Parent.Tag;
                        entry.Enabled = alfaClassSettings3.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is AlfaClassExtReportSettings)
                    {
                        AlfaClassSettings alfaClassSettings4 = (AlfaClassSettings)this.SelectedNode.Parent.Parent.Tag;
                        entry.Enabled = alfaClassSettings4.IsPublic;
                    }
                    else if (IsContentRepositoryEntry(this.SelectedNode))
                    {
                        AlfaClassSettings alfaClassSettings5 = (AlfaClassSettings)this.SelectedNode.Parent.Parent.Tag;
                        entry.Enabled = alfaClassSettings5.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is AlfaViewScheme)
                    {
                        AlfaViewScheme alfaViewScheme = (AlfaViewScheme)this.SelectedNode.Tag;
                        entry.Enabled = alfaViewScheme.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is AlfaSolutionManagerDef)
                    {
                        AlfaSolutionManagerDef alfaSolutionManagerDef = (AlfaSolutionManagerDef)this.SelectedNode.Tag;
                        entry.Enabled = alfaSolutionManagerDef.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is AlfaObjectCockpitDef)
                    {
                        // A cockpit's parent node holds its view definition; public or protected
                        // allows delete.
                        AlfaObjectViewDef alfaObjectViewDef5 = (AlfaObjectViewDef)this.SelectedNode.Parent.Tag;
                        entry.Enabled = alfaObjectViewDef5.IsPublic || alfaObjectViewDef5.IsProtected;
                    }
                    else if (this.IsContentRepositoryEntry(this.SelectedNode))
                    {
                        AlfaClassSettings alfaClassSettings = this.SelectedNode.Parent.Parent.Tag as AlfaClassSettings;
                        if (alfaClassSettings != null)
                        {
                            entry.Enabled = (alfaClassSettings.IsPublic || alfaClassSettings.IsProtected);
                        }
                    }
                    else if (this.SelectedNode.Tag is AlfaViewEntry)
                    {
                        // A view entry uses its content area when there is one, otherwise its
                        // guided data view. With neither, delete stays disabled.
                        AlfaObjectViewDef contentArea = this.GetContentArea(this.SelectedNode);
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
                    else if (this.SelectedNode.Tag is AlfaObjectCockpitViewEntry)
                    {
                        AlfaObjectViewDef contentArea = this.GetContentArea(this.SelectedNode);
                        if (contentArea != null)
                        {
                            entry.Enabled = (contentArea.IsPublic || contentArea.IsProtected);
                        }
                    }
                    else if (this.SelectedNode.Tag is ProfilePropertyDef || this.SelectedNode.Tag is ProfileGroupDef)
                    {
                        // Profile properties and groups take the view definition from the tag of
                        // the content area node, accepting public or protected.
                        AlfaObjectViewDef alfaObjectViewDef6 = (AlfaObjectViewDef)this.GetContentAreaNode(this.SelectedNode).Tag;
                        entry.Enabled = (alfaObjectViewDef6.IsPublic || alfaObjectViewDef6.IsProtected);
                    }
                    else if (this.SelectedNode.Tag is AlfaSelectorDef)
                    {
                        AlfaSelectorDef alfaSelectorDef = (AlfaSelectorDef)this.SelectedNode.Tag;
                        entry.Enabled = alfaSelectorDef.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is AlfaSelectorClassEntry)
                    {
                        // A selector class entry sits directly under its selector, whose public
                        // flag decides.
                        AlfaSelectorDef alfaSelectorDef2 = (AlfaSelectorDef)this.SelectedNode.Parent.Tag;
                        entry.Enabled = alfaSelectorDef2.IsPublic;
                    }
                    else

                        if (this.SelectedNode.Tag is AlfaPresentationDef || this.SelectedNode.Tag is AlfaPresentationItemDef ||
                            this.SelectedNode.Tag is AlfaButton)
                    {
                        // Presentation definitions, items and buttons defer to CanEditView when an
                        // enclosing view node exists. Otherwise, inside a content area, a button
                        // only needs the area to be not private, while the other two need it to be
                        // public.
                        var ndoeViewDef = this.GetViewNode(this.SelectedNode);
                        if (ndoeViewDef != null)
                        {
                            entry.Enabled = CanEditView(ndoeViewDef);
                        }
                        else
                        {
                            AlfaObjectViewDef contentArea = this.GetContentArea(this.SelectedNode);
                            if (contentArea != null)
                            {
                                if (this.SelectedNode.Tag is AlfaButton)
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
                        // Decision tree nodes and branches need the enclosing tree to be found and
                        // not private.
                        DecisionTreeDef currentDecisionTree = this.GetCurrentDecisionTree(this.SelectedNode);
                        entry.Enabled = (currentDecisionTree != null && !currentDecisionTree.IsPrivate);
                    }
                    else if (this.SelectedNode.Tag is VisualizationItem)
                    {
                        entry.Enabled = ((VisualizationItem)this.SelectedNode.Tag).IsPublic;
                    }
                    else if (this.SelectedNode.Tag is AlfaGuiScheme)
                    {
                        // The default GUI scheme can't be deleted; any other scheme can.
                        entry.Enabled = !((AlfaGuiScheme)this.SelectedNode.Tag).Default;
                    }
                    else if (this.SelectedNode.Tag is AlfaExecObjectDef)
                    {
                        var exObjDef = this.SelectedNode.Tag as AlfaExecObjectDef;
                        entry.Enabled = exObjDef.IsPublic;
                    }
                    else if (this.SelectedNode.Tag is ClassOperSettings && this.SelectedNode.Parent.Parent.Tag is AlfaClassSettings)
                    {
                        entry.Enabled = ((AlfaClassSettings)this.SelectedNode.Parent.Parent.Tag).IsPublic;
                    }
                    else if (this.SelectedNode.Tag is ClassPOSettings)
                    {
                        // GetClassSettings finds the owning class settings for PO, button, view
                        // and view-control settings, and those settings must be public.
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
                    else if (this.SelectedNode.Tag is AlfaWidget)
                    {
                        // Widgets are always deletable in this mode.
                        entry.Enabled = true;
                    }
                    else if (this.SelectedNode.Tag is ClassContentAreaSettings ||
                             this.SelectedNode.Tag is ClassContentPageSettings ||
                             this.SelectedNode.Tag is ClassContentItemSettings)
                    {
                        // Content area, page and item settings null-check the lookup, so missing
                        // class settings keep delete disabled.
                        var classSetting = GetClassSettings(this.SelectedNode);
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
        /// Starts a drag for any node whose tag is set and is neither a string nor the application
        /// definition, offering copy, move and link. Returns true when a drag was started. WinForms
        /// DoDragDrop returns only after the drop ends, so the result is set afterwards.
        /// </summary>
        public override bool OnItemDrag(TreeNode dragNode, object sender, ItemDragEventArgs e)
        {
            bool result = false;
            if (dragNode.Tag != null && 
                !(dragNode.Tag is string) &&
                !(dragNode.Tag is AlfaAppDef)
                )
            {
                tree.DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
                result = true;
            }
            return result;
        }

        #endregion
    }
}
