/*
 * Command handlers for the presentation model designer that add style sheet and JavaScript
 * visualization items, generate HTF editors, show or replace usages of the editor an HTF editor
 * was built from, and set searchability on public class settings. Most handlers report back
 * through the shared state object, by setting an error, an info message, a report data set, or a
 * tree-changed flag with the node to show. Both item commands pass their new item to
 * NewVisualizationItem, which adds it and refreshes the tree. HTF editor work goes through
 * HTFEditorManager over the model source's view manager.
 */
using System.Collections.Generic;

namespace ZendeLin.Expand {
    public partial class PresentationModelDesigner : PrideRen.Expand.ExpandDesigner, IPresentationModelDesigner {

        /// <summary>
        /// State is cleared first so an earlier error or message does not carry over. Any exception
        /// from naming or adding the item is stored with state.SetError and does not propagate.
        /// </summary>
        private void CmNewStyleSheet(PrideRen.PresentationEvent ev) {
            state.Clear();
            try {
                AlfaCore.AlfaViewManager vmanager = ModelSource.ViewManager;
                PrideRen.AlfaExplNode sourceNode = SelectedNode;
                QuanoLix.VisualizationItem item = new();
                item.Type = QuanoLix.VisualizationItem.Types.StyleSheet;
                // The view manager builds a name that is unique among items of this type, starting
                // from the base "StyleSheet".
                item.Name = vmanager.GetVisualizationItemUniqueName("StyleSheet", item.Type);
                NewVisualizationItem(item);
            } catch (System.Exception ex) {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Works the same way as CmNewStyleSheet, with the JavaScript type and the "JavaScript"
        /// base name.
        /// </summary>
        private void CmNewJavaScript(PrideRen.PresentationEvent ev) {
            state.Clear();
            try {
                AlfaCore.AlfaViewManager vmanager = ModelSource.ViewManager;
                PrideRen.AlfaExplNode sourceNode = SelectedNode;
                QuanoLix.VisualizationItem item = new();
                item.Type = QuanoLix.VisualizationItem.Types.JavaScript;
                item.Name = vmanager.GetVisualizationItemUniqueName("JavaScript", item.Type);
                NewVisualizationItem(item);
            } catch (System.Exception ex) {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// With nothing selected, the item is dropped without adding it or reporting anything to
        /// the caller.
        /// </summary>
        private void NewVisualizationItem(QuanoLix.VisualizationItem item) {
            if (SelectedNode == null)
                return;
            // A group node is recognised by its Tag being the string "VisualizationItemGroup". The
            // item then takes that node's text as its group. Otherwise its Group is left
            // unchanged.
            if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "VisualizationItemGroup")
                item.Group = SelectedNode.Text;
            if (IsDesignLightMode) {
                item.Accessibility = QuanoLix.AlfaAccessibility.Public;
                item.Visibility = QuanoLix.Visibility.Visible;
            }
            // The steps run in this order: add the item to the collection, record the change,
            // build its tree nodes, then queue the update under visualizationRoot.
            ModelSource.ViewManager.VisualizationItems.Add(item);
            SetChanges(item);
            CreateVisualizationItemsTree(item);
            PrepareTreeUpdate(visualizationRoot, item);
        }

        /// <summary>
        /// Only presentation definitions get an owner: the graphic view of the selected node's
        /// parent. The parent is cast with "as", so a parent of another type is passed as null.
        /// Every other definition gets null.
        /// </summary>
        public override object GetEmbeddedObjectOwner(QuanoLix.IDefAttributes aDef) {
            if (aDef is QuanoLix.AlfaPresentationDef) {
                return GetGraphicView(SelectedNode.Parent as PrideRen.AlfaExplNode);
            }
            return null;
        }

        /// <summary>
        /// If the selected node is editViewRoot, instance editors are generated and the edit views
        /// are rescanned. Any other selection generates custom editors and refreshes under
        /// customEditorRoot.
        /// </summary>
        private void CmGenerateHTFEditors(PrideRen.PresentationEvent ev) {
            HTFEditorManager manager = new(ModelSource.ViewManager);
            if (SelectedNode == editViewRoot) {
                int count = manager.GenerateHTFEditors(QuanoLix.AlfaViewDef.Types.InstanceEditor, null, IsDesignLightMode);
                if (count > 0) {
                    RescanEditViews(SelectedNode.Tag);
                    state.TreeChanged = true;
                    state.Node = editViewRoot;
                    SelectedNode?.EnsureVisible();
                    // For example, a count of 3 produces "3 new HTF editors created", with the
                    // format string translated first.
                    state.InfoMessage = string.Format(AlfaCore.Tr.Translate("{0} new HTF editors created"), count);
                } else {
                    state.InfoMessage = AlfaCore.Tr.Translate("No available editors to create HTF editors");
                }
            } else {
                int count = manager.GenerateHTFEditors(QuanoLix.AlfaViewDef.Types.CustomEditor, null, IsDesignLightMode);
                if (count > 0) {
                    RescanCustomEditors(SelectedNode.Tag);
                    state.TreeChanged = true;
                    state.Node = customEditorRoot;
                    SelectedNode?.EnsureVisible();
                    state.InfoMessage = string.Format(AlfaCore.Tr.Translate("{0} new HTF editors created"), count);
                } else {
                    state.InfoMessage = AlfaCore.Tr.Translate("No available editors to create HTF editors");
                }

            }
        }

        /// <summary>
        /// The command does nothing unless the selected node's Tag is an AlfaViewDef that
        /// HTFEditorManager identifies as an HTF editor with an original.
        /// </summary>
        private void CmShowUsageForOriginalEditor(PrideRen.PresentationEvent ev) {
            if (SelectedNode == null || SelectedNode.Tag == null || !(SelectedNode.Tag is QuanoLix.AlfaViewDef))
                return;
            QuanoLix.AlfaViewDef sourceView = SelectedNode.Tag as QuanoLix.AlfaViewDef;
            if (!HTFEditorManager.IsHTFEditor(ms, sourceView))
                return;
            QuanoLix.AlfaViewDef originalView = HTFEditorManager.GetOriginalEditor(ms, sourceView);
            if (originalView != null) {
                List<QuanoLix.IDefAttributes> defList = new List<QuanoLix.IDefAttributes>();
                defList.Add(originalView);
                AlfaCore.AlfaMMAnalyzer maa = new AlfaCore.AlfaMMAnalyzer(ms);
                maa.GetObjectsUsage(string.Empty, defList);
                // Usages found are shown as a report data set; otherwise an info message says none
                // were found.
                if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(maa.UsageDataSet))
                    state.ReportDataSet = maa.UsageDataSet;
                else
                    state.InfoMessage = AlfaCore.Tr.Translate("No usage has been found");
            }
        }

        /// <summary>
        /// Uses the same guards as CmShowUsageForOriginalEditor. It passes the original's name, the
        /// HTF editor's name and its type to ReplaceAllUsages. The refresh always targets
        /// editViewRoot.
        /// </summary>
        private void CmReplaceAllUsagesForOriginalEditor(PrideRen.PresentationEvent ev) {
            if (SelectedNode == null || SelectedNode.Tag == null || !(SelectedNode.Tag is QuanoLix.AlfaViewDef))
                return;
            QuanoLix.AlfaViewDef sourceView = SelectedNode.Tag as QuanoLix.AlfaViewDef;
            if (!HTFEditorManager.IsHTFEditor(ms, sourceView))
                return;
            QuanoLix.AlfaViewDef originalView = HTFEditorManager.GetOriginalEditor(ms, sourceView);
            if (originalView != null) {
                HTFEditorManager manager = new(ms.ViewManager);
                int count = manager.ReplaceAllUsages(originalView.Name, sourceView.Name, sourceView.Type, IsDesignLightMode);
                if (count > 0) {
                    RescanEditViews(SelectedNode.Tag);
                    state.TreeChanged = true;
                    state.Node = editViewRoot;
                    SelectedNode?.EnsureVisible();
                    state.InfoMessage = string.Format(AlfaCore.Tr.Translate("{0} editor usages updated"), count);
                } else {
                    state.InfoMessage = AlfaCore.Tr.Translate("There is no editor usages to update");
                }
            }
        }

        /// <summary>
        /// Changes only settings that are visible, public, and not already at bSearchable, and
        /// reports each one through ChangeObject. ExpandManager.Changed is set only if at least one
        /// setting changed, so a second call with the same value marks nothing.
        /// </summary>
        public static void ChangePublicClassSettingsSearchable(AlfaCore.AlfaModelSource ms, bool bSearchable) {
            bool bChanges = false;
            foreach (QuanoLix.AlfaClassSettings cs in ms.ViewManager.ClassSettingsArray) {
                if (cs.Visibility == QuanoLix.Visibility.Visible && cs.IsPublic && cs.Searchable != bSearchable) {
                    cs.Searchable = bSearchable;
                    bChanges = true;
                    ms.ViewManager.ChangeObject(cs);
                }
            }
            if (bChanges)
                ms.ExpandManager.Changed = true;
        }

        #region IPresentationModelDesigner
        /// <summary>
        /// The explicit interface member returns the class's own VM.
        /// </summary>
        AlfaCore.AlfaViewManager IPresentationModelDesigner.VM => VM;
        #endregion
    }
}
