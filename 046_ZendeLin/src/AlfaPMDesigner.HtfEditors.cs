/*
 * Command handlers for the presentation designer's tree work on the currently selected node and
 * report back through the shared state object: errors, info messages, a dataset to show, the node
 * to focus, and whether the tree must be redrawn. The three "new item" commands build a typed
 * visualization item with a unique name and pass it to NewVisualizationItem, which registers it,
 * records the change and refreshes the visualization tree. Other commands reset an XML object to
 * its template, generate HTF editors, and find or replace usages of the editor an HTF editor was
 * derived from. A static helper switches searchability on visible public class settings.
 */
#nullable disable

using System;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin.ExpandWeb_Old;


namespace ZendeLin
{
    public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
    {

        private void CmSetFromXmlTemplate(PresentationEvent ev)
        {
            // Clearing happens before the try block so that messages or errors from an earlier
            // command are not shown again with this one's result.
            state.Clear();
            try
            {
                // If nothing is selected, or the node is not an AlfaExplNode, the exception raised
                // here or on the next line is caught below and stored with state.SetError.
                AlfaExplNode selectedNode = (AlfaExplNode)SelectedNode;
                AlfaXmlObject aDef = SelectedNode.Tag as AlfaXmlObject;
                if (aDef == null)
                    return;

                // The current XmlDef is replaced wholesale by the template text.
                aDef.XmlDef = aDef.XmlTemplate;

                SetChanges(aDef);
    			// The tree update is prepared only after SetChanges has recorded the modified
    			// object.
    			PrepareTreeUpdate(selectedNode, aDef);
            }
            catch (System.Exception ex)
            {
                state.SetError(ex);
            }
        }

        private void CmNewHTMLTemplate(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaViewManager vm = this.ModelSource.ViewManager;

                QuanoLix.VisualizationItem item = new QuanoLix.VisualizationItem();
                item.Type = QuanoLix.VisualizationItem.Types.HtmlTemplate;
                // The name is requested from the view manager using the base text "HTMLTemplate"
                // together with the item type.
                item.Name = vm.GetVisualizationItemUniqueName("HTMLTemplate", item.Type);
                this.NewVisualizationItem(item);
            }
            catch (System.Exception ex)
            {
                state.SetError(ex);
            }
        }

        private void CmNewStyleSheet(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaViewManager vm = this.ModelSource.ViewManager;

                QuanoLix.VisualizationItem item = new VisualizationItem();
                item.Type = VisualizationItem.Types.StyleSheet;
                item.Name = vm.GetVisualizationItemUniqueName("StyleSheet", item.Type);
                this.NewVisualizationItem(item);
            }
            catch (System.Exception ex)
            {
                state.SetError(ex);
            }
        }
        private void CmNewJavaScript(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaViewManager vm = this.ModelSource.ViewManager;

                QuanoLix.VisualizationItem item = new QuanoLix.VisualizationItem();
                item.Type = QuanoLix.VisualizationItem.Types.JavaScript;
                item.Name = vm.GetVisualizationItemUniqueName("JavaScript", item.Type);
                this.NewVisualizationItem(item);
            }
            catch (System.Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// If no node is selected, the item is dropped without any message.
        /// </summary>
        private void NewVisualizationItem(QuanoLix.VisualizationItem item)
        {
            if (this.SelectedNode == null)
                return;

            // Only when the selected node is a group node, marked by the tag string
            // "VisualizationItemGroup", does the item take that node's text as its group name;
            // otherwise its Group is left unset.
            if (this.SelectedNode.Tag is string && (string)this.SelectedNode.Tag == "VisualizationItemGroup")
                item.Group = this.SelectedNode.Text;

            // In light design mode, new items are forced to local accessibility and made visible.
            if (this.IsDesignLightMode)
            {
                item.Accessibility = AlfaAccessibility.Local;
                item.Visibility = QuanoLix.Visibility.Visible;
            }

            // The item is added to the model before SetChanges and the tree rebuild, so both steps
            // see it as part of the view manager's collection.
            this.ModelSource.ViewManager.VisualizationItems.Add(item);

            SetChanges(item);
            CreateVisualizationItemsTree(item);

            PrepareTreeUpdate(this.visualizationRoot, item);
        }

        /// <summary>
        /// Only presentation definitions get an owner: the graphic view of the selected node's
        /// parent. Every other definition yields null.
        /// </summary>
        public override object GetEmbeddedObjectOwner(IDefAttributes aDef)
        {
            if (aDef is AlfaPresentationDef)
                return GetGraphicView(this.SelectedNode.Parent as AlfaExplNode);
            else
                return null;
        }

        private void CmGenerateHTFEditors(PresentationEvent ev)
        {
            HTFEditorManager editorManager = new HTFEditorManager(this.ModelSource.ViewManager);

            int createCount = 0;
            // With the edit view root selected, instance editors are generated; with any other
            // node selected, custom editors are generated and the custom editor root is focused.
            if (this.SelectedNode == this.editViewRoot)
            {
                createCount = editorManager.GenerateHTFEditors(AlfaViewDef.Types.InstanceEditor, null, this.IsDesignLightMode);

                if (createCount > 0)
                {
                    this.RescanEditViews(this.SelectedNode.Tag);
                    state.TreeChanged = true;

                    state.Node = this.editViewRoot;
                    // This re-check follows the rescan, which may have rebuilt the tree nodes.
                    if (this.SelectedNode != null)
                        this.SelectedNode.EnsureVisible();

                    state.InfoMessage = string.Format(Tr.Translate("{0} new HTF editors created"), createCount);
                }
                else
                    state.InfoMessage = Tr.Translate("No available editors to create HTF editors");
            }
            else
            {
                createCount = editorManager.GenerateHTFEditors(AlfaViewDef.Types.CustomEditor, null, this.IsDesignLightMode);

                if (createCount > 0)
                {
                    this.RescanCustomEditors(this.SelectedNode.Tag);
                    state.TreeChanged = true;

                    state.Node = this.customEditorRoot;
                    if (this.SelectedNode != null)
                        this.SelectedNode.EnsureVisible();

                    state.InfoMessage = string.Format(Tr.Translate("{0} new HTF editors created"), createCount);
                }
                else
                    state.InfoMessage = Tr.Translate("No available editors to create HTF editors");
            }
        }

        /// <summary>
        /// The command returns silently unless the selected node holds an AlfaViewDef that is an
        /// HTF editor with an original editor that can be found.
        /// </summary>
        private void CmShowUsageForOriginalEditor(PresentationEvent ev)
        {
            if (this.SelectedNode == null || this.SelectedNode.Tag == null || !(this.SelectedNode.Tag is AlfaViewDef))
                return;

            AlfaViewDef currentEditor = this.SelectedNode.Tag as AlfaViewDef;

            if (!HTFEditorManager.IsHTFEditor(this.ms, currentEditor))
                return;

            AlfaViewDef originalEditor = HTFEditorManager.GetOriginalEditor(this.ms, currentEditor);
            if (originalEditor != null)
            {
                List<IDefAttributes> usageSourceList = new List<IDefAttributes>();
                usageSourceList.Add(originalEditor);

                AlfaMMAnalyzer analyzer = new AlfaMMAnalyzer(this.ms);
                // Usage is searched for the single original editor only, and the empty string is
                // passed as the first argument.
                analyzer.GetObjectsUsage("", usageSourceList);
                // An empty or null usage dataset results in an info message rather than an empty
                // report.
                if (!AlfaDataSet.IsNullOrEmpty(analyzer.UsageDataSet))
                    state.ReportDataSet = analyzer.UsageDataSet;
                else
                    state.InfoMessage = Tr.Translate("No usage has been found");
            }
        }

        private void CmReplaceAllUsagesForOriginalEditor(PresentationEvent ev)
        {
            if (this.SelectedNode == null || this.SelectedNode.Tag == null || !(this.SelectedNode.Tag is AlfaViewDef))
                return;

            AlfaViewDef currentEditor = this.SelectedNode.Tag as AlfaViewDef;

            if (!HTFEditorManager.IsHTFEditor(this.ms, currentEditor))
                return;

            AlfaViewDef originalEditor = HTFEditorManager.GetOriginalEditor(this.ms, currentEditor);
            if (originalEditor != null)
            {
                HTFEditorManager editorManager = new HTFEditorManager(this.ms.ViewManager);
                // References to the original editor's name are redirected to the HTF editor's name
                // and type. The returned count is the number of updated usages and drives the
                // message shown below.
                int createCount = editorManager.ReplaceAllUsages(originalEditor.Name, currentEditor.Name, currentEditor.Type, this.IsDesignLightMode);

                if (createCount > 0)
                {
                    this.RescanEditViews(this.SelectedNode.Tag);
                    state.TreeChanged = true;

                    state.Node = this.editViewRoot;
                    if (this.SelectedNode != null)
                        this.SelectedNode.EnsureVisible();

                    state.InfoMessage = string.Format(Tr.Translate("{0} editor usages updated"), createCount);
                }
                else
                    state.InfoMessage = Tr.Translate("There is no editor usages to update");
            }
        }

        /// <summary>
        /// Only visible public settings whose Searchable value differs are updated, and each one is
        /// passed to ChangeObject. For example, given a hidden setting, a visible public one
        /// already true and a visible public one false, calling with true changes only the last
        /// one.
        /// </summary>
        public static void ChangePublicClassSettingsSearchable(AlfaModelSource ms, bool bSearchable)
        {
            bool bChanged = false;
            foreach (AlfaClassSettings classSettings in ms.ViewManager.ClassSettingsArray)
            {
                if (classSettings.Visibility == Visibility.Visible && classSettings.IsPublic && classSettings.Searchable != bSearchable)
                {
                    classSettings.Searchable = bSearchable;
                    bChanged = true;
                    ms.ViewManager.ChangeObject(classSettings);
                }
            }

            // The expand manager is flagged once, and only when at least one setting changed.
            if (bChanged)
                ms.ExpandManager.Changed = true;
        }
    }
}
