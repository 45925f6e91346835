/*
 * Context-menu handlers for a design tree that add reports, business functions, graphic views,
 * data workbenches and content areas under the selected node. Each handler collects candidates,
 * filters them, and lets the user pick in a modal dialog. It turns the picks into view entries and
 * appends them to the model object held in the selected node's Tag, which may be a content area,
 * cockpit, workspace or page. It then records the change with SetChanges and rebuilds the affected
 * tree nodes between BeginUpdate and EndUpdate. The tree node and its Tag must agree, because the
 * Tag decides which model list is changed and which rescan method runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using BellaTra;
using AlfaCore;
using AlfaWin;
using PrideRen;
using AlfaCore.DataWorkbench;
using AlfaCore.ContentAreaRepository;

using ZendeLin;
using ADIF_Debugger;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Adds report entries to the content area, cockpit, workspace or page behind the selected
        /// node. Any exception, including one thrown partway through the loop, is shown as an error
        /// over the tree, and entries already added stay in the model.
        /// </summary>
        private void CmAddReport(AlfaUniEntry aMenuEntry)
        {
            try
            {
                if (SelectedNode == null) return;

                TreeNode tn = SelectedNode;
                // The node must lie inside a content area; otherwise the command does nothing,
                // because that content area supplies the class name for the report dialog.
                TreeNode caNode = GetContentAreaNode(tn);
                if (caNode == null) return;

                AlfaObjectViewDef caView = (AlfaObjectViewDef)caNode.Tag;
                AlfaViewEntryArray currentEntries = new AlfaViewEntryArray();
                AlfaViewEntry entry = tn.Tag as AlfaViewEntry;
                // Only a register node passes its existing sub-entries to the dialog. Every other
                // node passes an empty array.
                if (entry != null && entry.Type == AlfaViewEntry.Types.ViewEntryRegister)
                    currentEntries = entry.SubEntries;


                SelectReportDlg dlg = new SelectReportDlg(MS, caView.ClassName, currentEntries);
                dlg.ReportTypes.Add(AlfaReport.Types.Query.ToString());
                dlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());
                dlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());
                dlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());
                dlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());


                DialogResult result = dlg.ShowDialog(tree);
                dlg.Dispose();
                // Cancel, closing the dialog or any other non-OK result leaves the model and the
                // tree unchanged.
                if (result != DialogResult.OK)
                {
                    return;
                }

                for (int i = 0; i < dlg.Selection.Count; i++)
                {
                    // Each selected item becomes its own Report entry, named from the item's Image
                    // value, and is routed through the same target checks.
                    AlfaViewEntry rvdEntry = new AlfaViewEntry(dlg.Selection[i].Image, AlfaViewEntry.Types.Report);
                    if(IsDesignLightMode)
                    {
                        // In light mode the entry starts as Public. The content-area branch below
                        // overwrites this with the content area's own accessibility, so Public
                        // survives only for cockpit, workspace and page targets.
                        rvdEntry.Accessibility = AlfaAccessibility.Public;
                    }                        
                    if (tn.Tag is AlfaObjectViewDef) //adding report(rvd) to contentArea
                    {
                        AlfaObjectViewDef caDef = tn.Tag as AlfaObjectViewDef;
                        rvdEntry.Accessibility = caDef.Accessibility;
                        caDef.Entries.Add(rvdEntry);
                        SetChanges(caDef);
                        BeginUpdate();
                        RescanContentAreaNode(tn, rvdEntry);
                        EndUpdate();
                    }
                    else if (tn.Tag is AlfaObjectCockpitDef) //adding report(rvd) to blindCockpit
                    {
                        AlfaObjectCockpitDef cockpitDef = tn.Tag as AlfaObjectCockpitDef;
                        cockpitDef.Entries.Add(rvdEntry);
                        // A cockpit has no change record of its own here, so the change is
                        // recorded on the content area found earlier through GetContentAreaNode.
                        SetChanges(caView);
                        BeginUpdate();
                        // The last element of the cockpit's entries is the entry appended just
                        // above, so the rescan focuses on it.
                        RescanObjectCockpitNode(tn, cockpitDef.Entries[cockpitDef.Entries.Count - 1]);
                        EndUpdate();
                    }
                    else if (IsViewEntryWorkspace(tn)) //adding report(rvd) to workspace
                    {
                        AlfaWorkSpaceDef wsDef = GetWorkspace(tn);
                        wsDef.Entries.Add(rvdEntry);
                        SetChanges(wsDef);
                        BeginUpdate();
                        RescanWorkSpaceNode(tn, rvdEntry);
                        EndUpdate();
                    }
                    else if (tn.Tag is AlfaViewEntry entry1 && entry1.IsPage) //page
                    {
                        // A page change is recorded on its enclosing content area, not on the page
                        // entry.
                        AlfaObjectViewDef contentArea = GetContentArea(tn);                        
                        entry1.SubEntries.Add(rvdEntry);
                        // The content area, page and new entry go to the layout customization
                        // manager before the change is recorded, so the layout includes the new
                        // entry when it is saved.
                        ContentAreaRepository.CA_ExpandCustomizationManager.AdaptCaLayout(contentArea, entry1, rvdEntry, true);

                        SetChanges(contentArea);
                        BeginUpdate();
                        CreateViewEntryNode(tn, rvdEntry, rvdEntry);
                        EndUpdate();
                    }
                }

            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
        }

        /// <summary>
        /// Adds business-function entries chosen from the view manager's list. Unlike the report
        /// command, it has no exception handler.
        /// </summary>
        private void CmAddBusinessFunctionItem(AlfaUniEntry anEntry)
        {
            if(SelectedNode == null)
            {
                return;
            }
            TreeNode tn = SelectedNode;
            AlfaViewManager avm = VM;
            AlfaBFunctionArray funcs = new AlfaBFunctionArray();
            // The content area is looked up before the dialog opens. Both the content-area and
            // cockpit branches take their accessibility from it.
            AlfaObjectViewDef caDef = GetContentArea(tn);
            funcs.AddRange(avm.BusinessFunctions);
            if(IsDesignLightMode)
            {
                // The loop walks backwards so that RemoveAt does not shift items that have not
                // been checked yet. In light mode only functions whose Visibility is not Visible
                // remain. For example, with A visible, and B and C not visible, where a register
                // already holds an unconfigured B, only C is offered.
                for (int i = funcs.Count - 1; i >= 0; i--)
                {
                    if (funcs[i].Visibility == Visibility.Visible)
                    {
                      funcs.RemoveAt(i);
                      continue;
                    }
                    AlfaViewEntry entry1 = SelectedNode.Tag as AlfaViewEntry;
                    if(entry1 != null && entry1.Type == AlfaViewEntry.Types.ViewEntryRegister)
                    {
                        // A function counts as already present only if a sub-entry has the same
                        // name, the business-function type and an empty or null ConfigName.
                        // Configured copies do not hide it.
                        if(entry1.SubEntries.Find((AlfaViewEntry s) =>  s.Name == funcs[i].Name && s.Type == AlfaViewEntry.Types.AlfaEntryBf && string.IsNullOrEmpty(s.ConfigName)) != null)
                        {
                            funcs.RemoveAt(i);
                            continue;
                        }
                    }

                }
            }
            
            funcs.Sort();

            AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
            dlg.Text = Tr.Translate(AlfaUIControlTexts.SelectBusinessFunction);
            dlg.Items = funcs;
            dlg.SelectionMode = SelectionMode.MultiExtended;
            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();
            // An OK result with nothing selected is treated like Cancel.
            if (result != DialogResult.OK || dlg.SelectionCount == 0)
            {
                return;
            }

            AlfaViewEntryArray entries = new AlfaViewEntryArray();
            for (int i = 0; i < dlg.Selection.Count; i++)
            {
                AlfaBFunction bf = (AlfaBFunction)dlg.Selection[i];
                entries.AddBusinessFunction(bf.Name);
            }

            // The command stops if no entry was produced from the selection, because the branches
            // below read entries[0].
            if (entries.Count == 0) return;

            // The workspace test comes first, so a workspace node or an entry inside a workspace
            // wins over every other target.
            if (tn.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(tn))
            {
                AlfaWorkSpaceDef wDef = GetWorkspace(tn);
                for (int i = 0; i < entries.Count; i++)
                {
                    entries[i].Accessibility = wDef.Accessibility;
                }
                wDef.Entries.Adjoin(entries);
                SetChanges(wDef);
                BeginUpdate();
                // The workspace is rescanned with the first new entry as the reference.
                RescanWorkSpaceNode(tn, entries[0]);
                EndUpdate();
            }
            else if (SelectedNode.Tag is AlfaObjectViewDef)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    entries[i].Accessibility = caDef.Accessibility;
                }
                caDef.Entries.Adjoin(entries);
                SetChanges(caDef);
                BeginUpdate();
                RescanContentAreaNode(tn, entries[0]);
                EndUpdate();
            }
            else if (SelectedNode.Tag is AlfaObjectCockpitDef)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    // Cockpit entries take the accessibility of the enclosing content area, since
                    // the cockpit itself supplies none here.
                    entries[i].Accessibility = caDef.Accessibility;
                }
                ((AlfaObjectCockpitDef)tn.Tag).Entries.Adjoin(entries);
                // The change is recorded on the parent node's Tag. This cast throws unless the
                // cockpit node sits directly under a content-area node.
                SetChanges((AlfaObjectViewDef)tn.Parent.Tag);
                BeginUpdate();
                RescanObjectCockpitNode(tn, entries[0]);
                EndUpdate();
            }
            else if (SelectedNode.Tag is AlfaViewEntry entry && entry.IsPage)
            {
                // Page entries keep their default accessibility. Each one gets its own tree node
                // created under the page, and the menu entry is passed as the third argument.
                entry.SubEntries.Adjoin(entries);
                SetChanges(caDef);
                BeginUpdate();
                for (int i = 0; i < entries.Count; i++)
                    CreateViewEntryNode(SelectedNode, entries[i], anEntry);
                EndUpdate();
            }
            // Expanding and reselecting happen even when no branch matched, so an unsupported node
            // is only expanded.
            tn.Expand();

            SelectedNode = tn;
            SelectedNode.EnsureVisible();
            
        }
      
        /// <summary>
        /// Adds graphic-view entries. It follows the same steps as the business-function command,
        /// but its candidates come from the view manager's Views.
        /// </summary>
        private void  CmAddGraphicView(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            TreeNode tn = SelectedNode;
            AlfaViewManager avm = VM;
            AlfaViewDefArray views = new AlfaViewDefArray();
            AlfaObjectViewDef caDef = GetContentArea(tn);
            
            views.AddRange(avm.Views);
            if(IsDesignLightMode)
            {
                // Filtering runs backwards for the same reason as in the business-function
                // command. Non-visible views stay only in light mode, and unconfigured graphic
                // entries already on a register are dropped.
                for (int i = views.Count - 1; i >= 0; i--)
                {
                    if(views[i].Visibility == Visibility.Visible)
                    {
                        views.RemoveAt(i);
                        continue;
                    }

                    AlfaViewEntry entry1 = SelectedNode.Tag as AlfaViewEntry;
                    if(entry1 != null && entry1.Type == AlfaViewEntry.Types.ViewEntryRegister)
                    {
                        // A match needs the same name, an empty ConfigName and the graphic type.
                        // An object view with the same name does not hide a graphic view.
                        if(entry1.SubEntries.Find((AlfaViewEntry e) => e.Name == views[i].Name && string.IsNullOrEmpty(e.ConfigName) && e.Type == AlfaViewEntry.Types.ViewEntryGraphic) != null)
                        {
                            views.RemoveAt(i);
                        }
                    }
                }
            }

            views.Sort();

            AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
            dlg.Text = Tr.Translate(AlfaUIControlTexts.SelectView);
            dlg.Items = views;
            dlg.SelectionMode = SelectionMode.MultiExtended;
            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();
            if (result != DialogResult.OK || dlg.SelectionCount == 0)
            {
                return;
            }
            
            AlfaViewEntryArray entries = new AlfaViewEntryArray();
            for (int i = 0; i < dlg.Selection.Count; i++)
            {
                AlfaViewDef view = (AlfaViewDef)dlg.Selection[i];
                entries.AddGraphicView(view.Name);
            }

            if (entries.Count == 0) return;

            // Workspace targets are checked first. Content areas, cockpits and pages are handled
            // as in the business-function command.
            if (tn.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(tn))
            {
                AlfaWorkSpaceDef wDef = GetWorkspace(tn);
                for (int i = 0; i < entries.Count; i++)
                {
                    entries[i].Accessibility = wDef.Accessibility;
                }
                wDef.Entries.Adjoin(entries);
                SetChanges(wDef);
                BeginUpdate();
                RescanWorkSpaceNode(tn, entries[0]);
                EndUpdate();
            }
            else if (SelectedNode.Tag is AlfaObjectViewDef)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    entries[i].Accessibility = caDef.Accessibility;
                }
                caDef.Entries.Adjoin(entries);
                SetChanges(caDef);
                BeginUpdate();
                RescanContentAreaNode(tn, entries[0]);
                EndUpdate();
            }
            else if (SelectedNode.Tag is AlfaObjectCockpitDef)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    entries[i].Accessibility = caDef.Accessibility;
                }
                ((AlfaObjectCockpitDef)tn.Tag).Entries.Adjoin(entries);
                // As with business functions, the cockpit's change is recorded on its parent
                // content area. A parent node of any other type makes this cast throw.
                SetChanges((AlfaObjectViewDef)tn.Parent.Tag);
                BeginUpdate();
                RescanObjectCockpitNode(tn, entries[0]);
                EndUpdate();
            }
            else if (SelectedNode.Tag is AlfaViewEntry e1 && e1.IsPage)
            {
                e1.SubEntries.Adjoin(entries);
                SetChanges(caDef);
                BeginUpdate();
                for (int i = 0; i < entries.Count; i++)
                    CreateViewEntryNode(SelectedNode, entries[i], anEntry);
                EndUpdate();
            }
            tn.Expand();

            SelectedNode = tn;
            SelectedNode.EnsureVisible();
        }
        /// <summary>
        /// Adds data-workbench entries, taken from the data workbench manager with no light-mode
        /// filtering. Only workspace and page targets change the model.
        /// </summary>
        private void CmAddDataWorkbench(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            TreeNode tn = SelectedNode;
            DataWorkbenchDefArray objs = new DataWorkbenchDefArray();
            
            objs.AddRange(ms.DataWorkbenchManager.DataWorkbenches);

            objs.Sort();
            
            AlfaViewEntry e = SelectedNode.Tag as AlfaViewEntry;

            // Whatever the mode, a register node hides every workbench it already holds as an
            // unconfigured DataWorkbench sub-entry.
            if (e != null && e.Type == AlfaViewEntry.Types.ViewEntryRegister)
            {
                for (int i = objs.Count - 1; i >= 0; i--)
                { 
                    if (e.SubEntries.Find((AlfaViewEntry s) => s.Name == objs[i].Name && s.Type == AlfaViewEntry.Types.DataWorkbench && string.IsNullOrEmpty(s.ConfigName)) != null)
                    {
                        objs.RemoveAt(i);
                    }
                }
            }


            AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
            // The dialog title is translated from a literal text, not from a control-text
            // constant.
            dlg.Text = Tr.Translate("Select Data Workbench");
            dlg.Items = objs;
            dlg.SelectionMode = SelectionMode.MultiExtended;
            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();
            if (result != DialogResult.OK || dlg.SelectionCount == 0)
            {
                return;
            }

            AlfaViewEntryArray entries = new AlfaViewEntryArray();
            for (int i = 0; i < dlg.Selection.Count; i++)
            {
                // The selection is read with an as-cast, so any item that is not a
                // DataWorkbenchDef would fail at the Name access.
                DataWorkbenchDef obj = dlg.Selection[i] as DataWorkbenchDef;
                entries.AddDataWorkbench(obj.Name);
            }

            if (entries.Count == 0) return;
            // The content area is looked up only after the user confirms the dialog. It is needed
            // only for the page branch.
            AlfaObjectViewDef caDef = GetContentArea(tn);
            if (tn.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(tn))
            {
                AlfaWorkSpaceDef wDef = GetWorkspace(tn);
                for (int i = 0; i < entries.Count; i++)
                {
                    entries[i].Accessibility = wDef.Accessibility;
                }
                wDef.Entries.Adjoin(entries);
                SetChanges(wDef);
                BeginUpdate();
                RescanWorkSpaceNode(tn, entries[0]);
                EndUpdate();
            }           
            else if (tn.Tag is AlfaViewEntry entry && entry.IsPage)
            {
                // Each workbench is added to the page, has the layout adapted and gets a tree
                // node, one at a time. The change is recorded once, after the tree update ends.
                BeginUpdate();
                foreach (AlfaViewEntry item in entries)
                {
                    entry.SubEntries.Add(item);
                    ContentAreaRepository.CA_ExpandCustomizationManager.AdaptCaLayout(caDef, entry, item, true);
                    CreateViewEntryNode(tn, item, item);
                }
                EndUpdate();

                SetChanges(caDef);
            }
            // For any target other than a workspace or page, the node is only expanded and
            // reselected.
            tn.Expand();

            SelectedNode = tn;
            SelectedNode.EnsureVisible();
        }
    
        /// <summary>
        /// Adds entries for content areas that have no class name, and only a page node takes them.
        /// On any other node the dialog still opens, but nothing is added.
        /// </summary>
        private void CmAddContentAreaItem(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            TreeNode tn = SelectedNode;
            AlfaObjectViewDefArray objs = new AlfaObjectViewDefArray();
            // Only object views whose ClassName is null or empty count as standalone content areas
            // and are offered.
            objs.AddRange(ms.ViewManager.ObjectViews.Where<AlfaObjectViewDef>(o => string.IsNullOrEmpty(o.ClassName)).ToList());

            objs.Sort();

            AlfaViewEntry e = SelectedNode.Tag as AlfaViewEntry;


            // On a register node, any content area it already holds as an unconfigured ObjectView
            // sub-entry is dropped from the choices.
            if (e != null && e.Type == AlfaViewEntry.Types.ViewEntryRegister)
            {
                for (int i = objs.Count - 1; i >= 0; i--)
                {
                    if (e.SubEntries.Find((AlfaViewEntry s) => s.Name == objs[i].Name && s.Type == AlfaViewEntry.Types.ObjectView && string.IsNullOrEmpty(s.ConfigName)) != null)
                    {
                        objs.RemoveAt(i);
                    }
                }
            }


            AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
            dlg.Text = Tr.Translate("Select Content Area");
            dlg.Items = objs;
            dlg.SelectionMode = SelectionMode.MultiExtended;
            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();
            if (result != DialogResult.OK || dlg.SelectionCount == 0)
            {
                return;
            }
   
            AlfaViewEntryArray entries = new AlfaViewEntryArray();
            for (int i = 0; i < dlg.Selection.Count; i++)
            {
                // Each pick becomes an ObjectView entry that refers to the content area by name.
                AlfaObjectViewDef obj = dlg.Selection[i] as AlfaObjectViewDef;
                entries.AddObjectView(obj.Name);
            }

            if (entries.Count == 0) return;
            AlfaObjectViewDef caDef = GetContentArea(tn);
            // Pages are the only handled target. Each new entry is added, layout-adapted and given
            // a node, then the enclosing content area is marked as changed.
            if (tn.Tag is AlfaViewEntry entry && entry.IsPage)
            {
                BeginUpdate();
                foreach (AlfaViewEntry item in entries)
                {
                    entry.SubEntries.Add(item);
                    ContentAreaRepository.CA_ExpandCustomizationManager.AdaptCaLayout(caDef, entry, item, true);
                    CreateViewEntryNode(tn, item, item);
                }
                EndUpdate();

                SetChanges(caDef);
            }
            // The node is expanded and reselected even if no entry was added.
            tn.Expand();

            SelectedNode = tn;
            SelectedNode.EnsureVisible();
        }      
    }
}
