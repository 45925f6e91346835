/*
 * Exports parts of the design model to HTML files and handles where-used and bulk-delete commands
 * from the design tree. Every handler takes an AlfaUniEntry that it never reads, and reads the
 * view manager once through VM to work on its collections. The export handlers ask for a file
 * name, write an HTML shell with an inlined stylesheet, and let each definition write its own
 * fragment into the shared writer. The usage handlers scan those collections for name matches and
 * show the hits in a message or text window. The delete handlers let the user pick names in a
 * multi-select dialog, remove the matches, then refresh the tree.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections;

using QuanoLix;
using BellaTra;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace AlfaDesign
{
	public partial class PresentationModelTreeManager : DesignTreeManager
	{
        #region Html Documentation

        /// <summary>
        /// Writes every graphic view definition into one HTML page, in the order they sit in
        /// vm.Views; with no views the page still has its head and an empty body.
        /// </summary>
        public void CmGraphicViewHtmlDoc(AlfaUniEntry anEntry)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // Only one filter and no default file name, so the user types or picks the target; any
            // answer but OK, including Cancel, leaves the disk untouched.
            saveFileDialog.Filter = "HTML files (*.html)|*.html";
            saveFileDialog.RestoreDirectory = true;
            DialogResult aResult = saveFileDialog.ShowDialog();
            saveFileDialog.Dispose();

            if (aResult != DialogResult.OK)
            {
                return;
            }
            AlfaViewManager vm = VM;

            try
            {                
                FileInfo file = new FileInfo(saveFileDialog.FileName);
                // FileInfo.Create makes the file or truncates an existing one, so choosing an old
                // report replaces its contents rather than appending to it.
                using (StreamWriter sw = new StreamWriter(file.Create(), Encoding.Unicode))
                {
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>briritor Graphic Views</title>");
                sw.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");
                sw.WriteLine("<style>");
                // The stylesheet is read from a resource on every export and written inline inside
                // the style element, so the page needs no separate CSS file next to it.
                String css = new QuanoLixResources().GetResourceAsText(AlfaRunTimeEnv.InstanceViewResourcePathCss);
                sw.Write(css);
                sw.WriteLine("</style>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");

                // Each view appends its own markup to the same writer, so anything a view writes
                // must fit between the body tags already written.
                for (int i = 0; i < vm.Views.Count; i++)
                    vm.Views[i].WriteHtmlDoc(sw);

                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                sw.Flush();
                sw.Close();
                }
            }
            catch (Exception e)
            {
                // Any failure, from creating the file to a view's own writer, is reported by its
                // message in an error box and the command ends normally.
                AlfaGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Same export as the graphic view page, but walks vm.Presentations and titles the page for
        /// presentation objects.
        /// </summary>
        public void CmPresentationHtmlDoc(AlfaUniEntry anEntry)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "HTML files (*.html)|*.html";
            saveFileDialog.RestoreDirectory = true;
            DialogResult aResult = saveFileDialog.ShowDialog();
            saveFileDialog.Dispose();

            if (aResult != DialogResult.OK)
            {
                return;
            }
            AlfaViewManager vm = VM;

            try
            {                
                FileInfo file = new FileInfo(saveFileDialog.FileName);
                using (StreamWriter sw = new StreamWriter(file.Create(), Encoding.Unicode))
                {
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>briritor Presentation Objects</title>");
                sw.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");
                sw.WriteLine("<style>");
                String css = new QuanoLixResources().GetResourceAsText(AlfaRunTimeEnv.InstanceViewResourcePathCss);
                sw.Write(css);
                sw.WriteLine("</style>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");

                for (int i = 0; i < vm.Presentations.Count; i++)
                    vm.Presentations[i].WriteHtmlDoc(sw);

                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                sw.Flush();
                sw.Close();
                }
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Same export pattern, walking vm.Monitors; the shared stylesheet is reused, so monitor
        /// fragments rely on the same CSS classes as views.
        /// </summary>
        public void CmStateMonitorsHtmlDoc(AlfaUniEntry anEntry)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "HTML files (*.html)|*.html";
            saveFileDialog.RestoreDirectory = true;
            DialogResult aResult = saveFileDialog.ShowDialog();
            saveFileDialog.Dispose();

            if (aResult != DialogResult.OK)
            {
                return;
            }
            AlfaViewManager vm = VM;

            try
            {
                FileInfo file = new FileInfo(saveFileDialog.FileName);
                using (StreamWriter sw = new StreamWriter(file.Create(), Encoding.Unicode))
                {
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>briritor Monitors</title>");
                sw.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");
                sw.WriteLine("<style>");
                String css = new QuanoLixResources().GetResourceAsText(AlfaRunTimeEnv.InstanceViewResourcePathCss);
                sw.Write(css);
                sw.WriteLine("</style>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");

                for (int i = 0; i < vm.Monitors.Count; i++)
                    vm.Monitors[i].WriteHtmlDoc(sw);

                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                sw.Flush();
                sw.Close();
                }
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Builds a two-column table of which graphic views bind which presentation objects or data
        /// sets, then renders it with the data-set HTML writer instead of hand-written tags.
        /// </summary>
        public void CmDocumentShowView(AlfaUniEntry anEntry)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "HTML files (*.html)|*.html";
            // Unlike the other exports this one proposes a file name, so pressing OK straight away
            // writes ViewsReport.html in the dialog's starting folder.
            saveFileDialog.FileName = "ViewsReport.html";
            saveFileDialog.RestoreDirectory = true;
            DialogResult aResult = saveFileDialog.ShowDialog();
            saveFileDialog.Dispose();

            if (aResult != DialogResult.OK)
            {
                return;
            }
            AlfaViewManager vm = VM;

            // The table is filled before the try block, so only rendering and writing are covered
            // by the error box below.
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("View", AlfaValueType.String, true);
            ds.AddColumn("PresentationObject", AlfaValueType.String, true);

            for (int i = 0; i < vm.Views.Count; i++)
            {
                AlfaViewDef aView = vm.Views[i];
                AlfaControlDefArray aArray = aView.GetAllControls();
                for (int j = 0; j < aArray.Count; j++)
                {
                    AlfaControlDef aControl = aArray[j];
                    // A control counts only when it has a non-empty Source and its Type is exactly
                    // PresentationObject or DataSet; other control types are skipped even when
                    // they have a Source.
                    if (aControl.Source != "" && (aControl.Type == "PresentationObject" || aControl.Type == "DataSet"))
                    {
                        ds.AddEmptyRow();
                        // ds.Count - 1 addresses the row just added by AddEmptyRow; for a view
                        // with Caption Orders and Name OrdersView bound to OrderPO the row reads
                        // Orders (OrdersView) and OrderPO, and a view with two such controls gives
                        // two rows.
                        ds.PutValue(ds.Count - 1, "View", aView.Caption + " (" + aView.Name + ")");
                        ds.PutValue(ds.Count - 1, "PresentationObject", aControl.Source);
                    }
                }
            }
            try
            {
                PORenderSettings settings = new PORenderSettings();
                // The writer gets the model source and default render settings, and it opens and
                // writes the chosen file itself by name.
                AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(AlfaRunTimeEnv.ModelSource, settings);
                writer.WriteHtml(saveFileDialog.FileName, ds);
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }
        #endregion

        #region Explorer
        /// <summary>
        /// Same export pattern, walking vm.Explorers and titling the page Explorers.
        /// </summary>
        public void CmExplorerHtmlDoc(AlfaUniEntry anEntry)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "HTML files (*.html)|*.html";
            saveFileDialog.RestoreDirectory = true;
            DialogResult aResult = saveFileDialog.ShowDialog();
            saveFileDialog.Dispose();

            if (aResult != DialogResult.OK)
            {
                return;
            }
            AlfaViewManager vm = VM;

            try
            {
                FileInfo file = new FileInfo(saveFileDialog.FileName);
                using (StreamWriter sw = new StreamWriter(file.Create(), Encoding.Unicode))
                {
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>briritor Explorers</title>");
                sw.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");
                sw.WriteLine("<style>");
                String css = new QuanoLixResources().GetResourceAsText(AlfaRunTimeEnv.InstanceViewResourcePathCss);
                sw.Write(css);
                sw.WriteLine("</style>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");

                for (int i = 0; i < vm.Explorers.Count; i++)
                    vm.Explorers[i].WriteHtmlDoc(sw);

                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                sw.Flush();
                sw.Close();
                }
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }
        #endregion

        #region Presentation Handler
        /// <summary>
        /// Lists every graphic view and editor that has a control whose Source equals the selected
        /// presentation object's name, and shows the list or a translated not-used message.
        /// </summary>
        void CmPresentationUsageHandler(AlfaUniEntry anEntry)
        {
            AlfaViewManager vm = VM;
            // The selected node's tag must be a TorlafenPresentationDef; any other tag makes this
            // cast throw.
            string name = ((AlfaPresentationDef)SelectedNode.Tag).Name;
            // One entry is added per matching control, not per view, so a view binding the same
            // object in two controls is listed twice.
            AlfaStrArray list = new AlfaStrArray();

            // Views
            for (int i = 0; i < vm.Views.Count; i++)
            {
                AlfaViewDef aView = vm.Views[i];
                AlfaControlDefArray aArray = aView.GetAllControls();
                for (int j = 0; j < aArray.Count; j++)
                {
                    AlfaControlDef aControl = aArray[j];
                    // Equals is an exact, case-sensitive comparison, so a Source that differs only
                    // in case is not counted as a use.
                    if (aControl.Source.Equals(name))
                    {
                        list.Add(aView.Caption + " (" + aView.Name + ") GraphicView");
                    }
                }
            }

            // Editors get the same scan as graphic views; the suffix on each entry tells the user
            // which collection the hit came from.
            for (int i = 0; i < vm.EditViews.Count; i++)
            {
                AlfaViewDef aView = vm.EditViews[i];
                AlfaControlDefArray aArray = aView.GetAllControls();
                for (int j = 0; j < aArray.Count; j++)
                {
                    AlfaControlDef aControl = aArray[j];
                    if (aControl.Source.Equals(name))
                    {
                        list.Add(aView.Caption + " (" + aView.Name + ") Editor");
                    }
                }
            }

            if (list.Count == 0)
            {
                AlfaGui.ShowInfo(Tr.Translate("Presentation object is not used in meta-model."));
            }
            else
            {
                AlfaGui.ShowInfo(list.ToText());
            }
        }

        #region View Usage -------------------------------------------------------
        /// <summary>
        /// Finds the places that refer to the selected view by name; which places are searched
        /// depends on the view's type, and presentation buttons and items are searched for every
        /// type.
        /// </summary>
        void CmViewUsageHandler(AlfaUniEntry anEntry)
        {
            AlfaViewManager vm = VM;
            AlfaViewDef view = null;

            // The view is taken straight from a definition tag, or looked up by name as a graphic
            // view from an entry tag; content-repository entries and any other tag end the command
            // silently.
            if (SelectedNode.Tag is AlfaViewDef)
            {
                view = (AlfaViewDef)SelectedNode.Tag;
            }
            else
            {
                if (IsContentRepositoryEntry(SelectedNode))
                    return;
                if (SelectedNode.Tag is AlfaViewEntry)
                {
                    AlfaViewEntry entry = (AlfaViewEntry)SelectedNode.Tag;
                    view = vm.GetGraphicViewDef(entry.Name);
                }
                else
                    return;
            }
            string name = view.Name;
            StringBuilder sb = new StringBuilder();

            // Types with no case here skip straight to the presentation-object search.
            switch (view.Type)
            {
                case AlfaViewDef.Types.GRAPHIC:
                    for (int i = 0; i < vm.ObjectViews.Count; i++)
                    {
                        AlfaObjectViewDef ov = vm.ObjectViews[i];
                        if (ov.Entries.Contains(AlfaViewEntry.Types.VIEW, name))
                        {
                            sb.AppendLine(String.Format("ObjectView {0}", ov.Name));
                        }
                    }

                    // Workspaces
                    for (int i = 0; i < vm.WorkSpaces.Count; i++)
                    {
                        AlfaWorkSpaceDef ws = vm.WorkSpaces[i];
                        for (int j = 0; j < ws.Entries.Count; j++)
                        {
                            // A workspace entry counts only if its name resolves to an existing
                            // graphic view with this name, and a workspace that lists the view
                            // twice appears twice.
                            AlfaViewDef av = vm.Views.FindByName(ws.Entries[j].Name);
                            if (av != null && av.Name == name)
                            {
                                sb.AppendLine(String.Format("Workspace {0}", ws.Name));
                            }
                        }
                    }
                    break;
                // Edit views are referenced by class settings through EditView, custom editors
                // through CustomEditor; each matching class setting adds one line.
                case AlfaViewDef.Types.EDIT:
                    // Classsettings
                    foreach (AlfaClassSettings cs in vm.ClassSettingsArray)
                    {
                        if (cs.EditView.Equals(name))
                        {
                            sb.AppendLine(String.Format("ClassSettings {0}", cs.Name));
                        }
                    }
                    break;
                case AlfaViewDef.Types.CUSTOM:
                    // Classsettings
                    foreach (AlfaClassSettings cs in vm.ClassSettingsArray)
                    {
                        if (cs.CustomEditor.Equals(name))
                        {
                            sb.AppendLine(String.Format("ClassSettings {0}", cs.Name));
                        }
                    }
                    break;

            }
            // Presentation Objects
            foreach (AlfaPresentationDef po in vm.Presentations)
            {
                foreach (AlfaButton btn in po.Buttons)
                {
                    AlfaButtonArray list = new AlfaButtonArray();
                    // The button array is filled with the button's children before the loop, so
                    // the buttons checked are the ones GetAllChildren returns for each top-level
                    // button.
                    btn.GetAllChildren(list);
                    foreach (AlfaButton item in list)
                    {
                        if (item.View == name)
                        {
                            sb.AppendLine(String.Format("Presentation {0} Button {1}", po.Name, item.Name));
                        }
                    }
                }

                foreach (AlfaPresentationItemDef item in po.Items)
                {
                    // An item matches when its EditView equals the name or its NavigatorView
                    // contains it, so the navigator check uses Contains where the editor check
                    // uses equality.
                    if (item.EditView == name || item.NavigatorView.Contains(name))
                    {
                        sb.AppendLine(String.Format("Presentation {0} Item {1}", po.Name, item.ClassName));
                    }
                }
            }

            string text = sb.ToString();
            // An empty result still opens the window, with a title such as Usage of GRAPHIC
            // 'OrdersView' and no text, unlike the presentation usage message.
            AlfaGui.ShowText(tree, String.Format("Usage of {0} '{1}'", view.Type, name), ref text, false);
        }

        /// <summary>
        /// Lets the user pick explorers by name and removes each one picked, then rescans the view
        /// manager so the tree shows the new contents.
        /// </summary>
        void CmDeleteExplorers(AlfaUniEntry anEntry)
        {
            AlfaViewManager vm = VM;
            AlfaStrArray list = new AlfaStrArray();
            for (int i = 0; i < vm.Explorers.Count; i++)
                list.Add(vm.Explorers[i].Name);
            // The list is sorted only for display; removal below looks each picked name up again
            // in vm.Explorers.
            list.Sort();
            AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
            dlg.Items = list;
            dlg.MultiSelect = true;
            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();

            if (result != DialogResult.OK)
            {
                return;
            }

            // An OK with nothing picked returns before any removal or rescan.
            IList selection = dlg.Selection;
            if (selection.Count == 0)
                return;
            for (int i = 0; i < selection.Count; i++)
            {
                AlfaExplorerDef view = vm.Explorers.FindByName((string)selection[i]);
                vm.Explorers.RemoveObject(view);
            }
            // One rescan after all removals, not one per removed item.
            vm.Rescan();
        }

        /// <summary>
        /// Same pick-and-remove pattern for workspaces, ending in one rescan.
        /// </summary>
        void CmDeleteWorkSpaces(AlfaUniEntry anEntry)
        {
            AlfaViewManager vm = VM;
            AlfaStrArray list = new AlfaStrArray();
            for (int i = 0; i < vm.WorkSpaces.Count; i++)
                list.Add(vm.WorkSpaces[i].Name);
            list.Sort();
            AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
            dlg.Items = list;
            dlg.MultiSelect = true;
            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();

            if (result != DialogResult.OK)
            {
                return;
            }

            IList selection = dlg.Selection;
            if (selection.Count == 0)
                return;
            for (int i = 0; i < selection.Count; i++)
            {
                AlfaWorkSpaceDef view = vm.WorkSpaces.FindByName((string)selection[i]);
                vm.WorkSpaces.RemoveObject(view);
            }
            vm.Rescan();
        }

        /// <summary>
        /// Same pick-and-remove pattern for graphic views; workspaces and object views that name a
        /// removed view are not changed here.
        /// </summary>
        void CmDeleteViews(AlfaUniEntry anEntry)
        {
            AlfaViewManager vm = VM;
            AlfaStrArray list = new AlfaStrArray();
            for (int i = 0; i < vm.Views.Count; i++)
                list.Add(vm.Views[i].Name);
            list.Sort();
            AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
            dlg.Items = list;
            dlg.MultiSelect = true;
            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();

            if (result != DialogResult.OK)
            {
                return;
            }

            IList selection = dlg.Selection;
            if (selection.Count == 0)
                return;
            for (int i = 0; i < selection.Count; i++)
            {
                AlfaViewDef view = vm.Views.FindByName((string)selection[i]);
                vm.Views.RemoveObject(view);
            }
            vm.Rescan();
        }
        /// <summary>
        /// Same pick-and-remove pattern for edit views, working on vm.EditViews.
        /// </summary>
        void CmDeleteEditors(AlfaUniEntry anEntry)
        {
            AlfaViewManager vm = VM;
            AlfaStrArray list = new AlfaStrArray();
            for (int i = 0; i < vm.EditViews.Count; i++)
                list.Add(vm.EditViews[i].Name);
            list.Sort();
            AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
            dlg.Items = list;
            dlg.MultiSelect = true;
            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();

            if (result != DialogResult.OK)
            {
                return;
            }

            IList selection = dlg.Selection;
            if (selection.Count == 0)
                return;
            for (int i = 0; i < selection.Count; i++)
            {
                AlfaViewDef view = vm.EditViews.FindByName((string)selection[i]);
                vm.EditViews.RemoveObject(view);
            }
            vm.Rescan();
        }

        /// <summary>
        /// Sets each edit view's AddCustomEditor flag from the accessibility of its model class,
        /// limited to one group when a group node is selected.
        /// </summary>
        void CmSetAddCustomEditorToEditors(AlfaUniEntry anEntry)
        {
            try
            {
                AlfaViewManager vm = VM;
                string Package = "";
                // A group node is recognised by the string tag GROUP, and its visible Text is the
                // group name edit views are compared against; on any other node Package stays
                // empty and all edit views are processed.
                if (SelectedNode.Tag is string && SelectedNode.Tag.ToString() == "GROUP")
                    Package = SelectedNode.Text;
                for (int i = 0; i < vm.EditViews.Count; i++)
                {
                    AlfaViewDef obj = vm.EditViews[i];
                    if (Package != "" && obj.Group != Package)
                        continue; // Other group

                    // Get Class Definition
                    AlfaClass c = vm.ModelSource.FindClassByName(obj.ClassName);
                    // An edit view whose class is not found in the model keeps its current flag
                    // and is not reported as changed.
                    if (c == null)
                        continue;
                    // The flag is set both ways: true for Protected classes and false for all
                    // others, so rerunning the command on an unchanged model gives the same
                    // result.
                    if (c.Accessibility == AlfaAccessibility.Protected)
                    {
                        obj.AddCustomEditor = true;
                    }
                    else
                    {
                        obj.AddCustomEditor = false;
                    }
                    // Each view is passed to ChangeObject as it is updated, then the expand
                    // manager is marked changed once after the loop.
                    vm.ChangeObject(obj);
                }
                ms.ExpandManager.Changed = true;
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Removes the picked custom editors and rebuilds only the custom-editor branch of the tree
        /// instead of rescanning everything.
        /// </summary>
        void CmDeleteCustomEditors(AlfaUniEntry anEntry)
        {
            try
            {
                AlfaViewManager vm = VM;
                AlfaStrArray list = new AlfaStrArray();
                for (int i = 0; i < vm.CustomEditors.Count; i++)
                    list.Add(vm.CustomEditors[i].Name);
                list.Sort();
                AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
                dlg.Items = list;
                dlg.MultiSelect = true;
                DialogResult result = dlg.ShowDialog();
                dlg.Dispose();

                if (result != DialogResult.OK)
                {
                    return;
                }

                IList selection = dlg.Selection;
                if (selection.Count == 0)
                    return;
                // The wait cursor is set only after the early returns, so those paths need no
                // reset; both the normal end and the error path below restore it.
                Cursor = Cursors.WaitCursor;
                for (int i = 0; i < selection.Count; i++)
                {
                    AlfaViewDef cEditor = vm.CustomEditors.FindByName((string)selection[i]);
                    vm.CustomEditors.RemoveObject(cEditor);
                    // Each editor is removed from the CustomEditors collection and is also passed
                    // to the manager's own RemoveObject.
                    vm.RemoveObject(cEditor);
                }
                // Changes are recorded before the branch is rebuilt, so the tree is rebuilt after
                // the removals are registered.
                SetChanges(null);
                // Renew the node
                BeginUpdate();

                // Remove node
                customEditorRoot.Nodes.Clear();
                // Create new node
                RescanCustomEditors(null);

                EndUpdate();
                // Selecting, expanding and scrolling to the branch root keeps the refreshed list
                // in view after its old nodes were cleared.
                SelectedNode = customEditorRoot;
                SelectedNode.Expand();
                SelectedNode.EnsureVisible();

                Cursor = Cursors.Default;
            }
            catch (Exception e)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(e.Message);
            }

        }

        /// <summary>
        /// Same pick-and-remove pattern for presentation objects; views whose controls name a
        /// removed object keep that Source string.
        /// </summary>
        void CmDeletePresentationObjects(AlfaUniEntry anEntry)
        {
            AlfaViewManager vm = VM;
            AlfaStrArray list = new AlfaStrArray();
            for (int i = 0; i < vm.Presentations.Count; i++)
                list.Add(vm.Presentations[i].Name);
            list.Sort();
            AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
            dlg.Items = list;
            dlg.MultiSelect = true;
            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();

            if (result != DialogResult.OK)
            {
                return;
            }

            IList selection = dlg.Selection;
            if (selection.Count == 0)
                return;
            for (int i = 0; i < selection.Count; i++)
            {
                AlfaPresentationDef presentation = vm.Presentations.FindByName((string)selection[i]);
                vm.Presentations.RemoveObject(presentation);
            }
            vm.Rescan();
        }
        #endregion Presentation

        #endregion

	}
}
