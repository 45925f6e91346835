using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections;

using QuanoLix;
using BellaTra;
using TorlafenCore;
using PrideRen;
using ZendeLin;

namespace ZalsaLio
{
	public partial class PresentationModelTreeManager : DesignTreeManager
	{
        #region Html Documentation

        /// <summary>
        /// Writes every graphic view into a single HTML file chosen by the user. Cancelling the
        /// dialog leaves the file system untouched, and any failure while writing is shown as an
        /// error message rather than thrown.
        /// </summary>
        public void CmGraphicViewHtmlDoc(TorlafenUniEntry anEntry)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "HTML files (*.html)|*.html";
            saveFileDialog.RestoreDirectory = true;
            DialogResult aResult = saveFileDialog.ShowDialog();
            saveFileDialog.Dispose();

            // Anything other than OK, including Cancel, ends the command before a file is created.
            if (aResult != DialogResult.OK)
            {
                return;
            }
            TorlafenViewManager vm = VM;

            try
            {                
                FileInfo file = new FileInfo(saveFileDialog.FileName);
                // FileInfo.Create truncates an existing file of the same name, so exporting again
                // to the same path replaces the earlier export.
                StreamWriter sw = new StreamWriter(file.Create(), Encoding.Unicode);
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>briritor Graphic Views</title>");
                sw.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");
                sw.WriteLine("<style>");
                // The stylesheet is copied into the page itself, so the exported file needs no
                // companion CSS file next to it.
                String css = new QuanoLixResources().GetResourceAsText(TorlafenRunTimeEnv.InstanceViewResourcePathCss);
                sw.Write(css);
                sw.WriteLine("</style>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");

                // Views are written in the order of vm.Views. Each view writes its own section, so
                // this loop only supplies the shared page frame around them.
                for (int i = 0; i < vm.Views.Count; i++)
                    vm.Views[i].WriteHtmlDoc(sw);

                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                // Flush before Close so the last buffered lines reach the file before the stream
                // is released.
                sw.Flush();
                sw.Close();
            }
            catch (Exception e)
            {
                TorlafenGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Same page frame as the graphic view export, filled with every presentation object in
        /// vm.Presentations.
        /// </summary>
        public void CmPresentationHtmlDoc(TorlafenUniEntry anEntry)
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
            TorlafenViewManager vm = VM;

            try
            {                
                FileInfo file = new FileInfo(saveFileDialog.FileName);
                StreamWriter sw = new StreamWriter(file.Create(), Encoding.Unicode);
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>briritor Presentation Objects</title>");
                sw.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");
                sw.WriteLine("<style>");
                String css = new QuanoLixResources().GetResourceAsText(TorlafenRunTimeEnv.InstanceViewResourcePathCss);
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
            catch (Exception e)
            {
                TorlafenGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Same page frame, filled with every monitor in vm.Monitors.
        /// </summary>
        public void CmStateMonitorsHtmlDoc(TorlafenUniEntry anEntry)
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
            TorlafenViewManager vm = VM;

            try
            {
                FileInfo file = new FileInfo(saveFileDialog.FileName);
                StreamWriter sw = new StreamWriter(file.Create(), Encoding.Unicode);
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>briritor Monitors</title>");
                sw.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");
                sw.WriteLine("<style>");
                String css = new QuanoLixResources().GetResourceAsText(TorlafenRunTimeEnv.InstanceViewResourcePathCss);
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
            catch (Exception e)
            {
                TorlafenGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Builds a two-column table of view and presentation object pairs, one row per qualifying
        /// control, and hands it to the data set HTML writer. No StreamWriter is used here. The
        /// default file name is only a suggestion the user can change.
        /// </summary>
        public void CmDocumentShowView(TorlafenUniEntry anEntry)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "HTML files (*.html)|*.html";
            saveFileDialog.FileName = "ViewsReport.html";
            saveFileDialog.RestoreDirectory = true;
            DialogResult aResult = saveFileDialog.ShowDialog();
            saveFileDialog.Dispose();

            if (aResult != DialogResult.OK)
            {
                return;
            }
            TorlafenViewManager vm = VM;

            TorlafenDataSet ds = new TorlafenDataSet();
            ds.AddColumn("View", TorlafenValueType.UserString, true);
            ds.AddColumn("PresentationObject", TorlafenValueType.UserString, true);

            for (int i = 0; i < vm.Views.Count; i++)
            {
                TorlafenViewDef aView = vm.Views[i];
                TorlafenControlDefArray aArray = aView.GetAllControls();
                for (int j = 0; j < aArray.Count; j++)
                {
                    TorlafenControlDef aControl = aArray[j];
                    // Only controls that have a source and are of type PresentationObject or
                    // DataSet count. Controls with an empty source are skipped, so a view without
                    // such controls adds no rows.
                    if (aControl.Source != "" && (aControl.Type == "PresentationObject" || aControl.Type == "DataSet"))
                    {
                        // AddEmptyRow appends at the end, so ds.Count - 1 is the row just added.
                        // With 3 rows before the call, the new row is at index 3.
                        ds.AddEmptyRow();
                        // The view column reads "Caption (Name)" so views that share a caption can
                        // still be told apart.
                        ds.PutValue(ds.Count - 1, "View", aView.Caption + " (" + aView.Name + ")");
                        ds.PutValue(ds.Count - 1, "PresentationObject", aControl.Source);
                    }
                }
            }
            try
            {
                PORenderSettings settings = new PORenderSettings();
                TorlafenDataSetHtmlWriter writer = new TorlafenDataSetHtmlWriter(TorlafenRunTimeEnv.ModelSource, settings);
                writer.WriteHtml(saveFileDialog.FileName, ds);
            }
            catch (Exception e)
            {
                TorlafenGui.ShowError(e.Message);
            }
        }
        #endregion

        #region Explorer
        /// <summary>
        /// Same page frame as the other exports, filled with every explorer in vm.Explorers.
        /// </summary>
        public void CmExplorerHtmlDoc(TorlafenUniEntry anEntry)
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
            TorlafenViewManager vm = VM;

            try
            {
                FileInfo file = new FileInfo(saveFileDialog.FileName);
                StreamWriter sw = new StreamWriter(file.Create(), Encoding.Unicode);
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>briritor Explorers</title>");
                sw.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");
                sw.WriteLine("<style>");
                String css = new QuanoLixResources().GetResourceAsText(TorlafenRunTimeEnv.InstanceViewResourcePathCss);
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
            catch (Exception e)
            {
                TorlafenGui.ShowError(e.Message);
            }
        }
        #endregion

        #region Presentation Handler
        /// <summary>
        /// Lists every graphic view and editor that has a control whose source equals the selected
        /// presentation object's name. A view is listed once per matching control, so a view that
        /// uses the object twice appears twice. Unlike the views report, this check does not look
        /// at the control type.
        /// </summary>
        void CmPresentationUsageHandler(TorlafenUniEntry anEntry)
        {
            TorlafenViewManager vm = VM;
            // The selected node's tag must be a TorlafenPresentationDef; any other tag makes this
            // cast throw.
            string name = ((TorlafenPresentationDef)SelectedNode.Tag).Name;
            TorlafenStrArray list = new TorlafenStrArray();

            // Views
            for (int i = 0; i < vm.Views.Count; i++)
            {
                TorlafenViewDef aView = vm.Views[i];
                TorlafenControlDefArray aArray = aView.GetAllControls();
                for (int j = 0; j < aArray.Count; j++)
                {
                    TorlafenControlDef aControl = aArray[j];
                    if (aControl.Source.Equals(name))
                    {
                        list.Add(aView.Caption + " (" + aView.Name + ") GraphicView");
                    }
                }
            }

            for (int i = 0; i < vm.EditViews.Count; i++)
            {
                TorlafenViewDef aView = vm.EditViews[i];
                TorlafenControlDefArray aArray = aView.GetAllControls();
                for (int j = 0; j < aArray.Count; j++)
                {
                    TorlafenControlDef aControl = aArray[j];
                    if (aControl.Source.Equals(name))
                    {
                        list.Add(aView.Caption + " (" + aView.Name + ") Editor");
                    }
                }
            }

            // An empty list gets its own translated message instead of an empty info box.
            if (list.Count == 0)
            {
                TorlafenGui.ShowInfo(Tr.Translate("Presentation object is not used in meta-model."));
            }
            else
            {
                TorlafenGui.ShowInfo(list.ToText());
            }
        }

        #region View Usage -------------------------------------------------------
        /// <summary>
        /// Shows where the selected view is referenced. Which places are searched depends on the
        /// view type. The search through presentation objects runs for every type.
        /// </summary>
        void CmViewUsageHandler(TorlafenUniEntry anEntry)
        {
            TorlafenViewManager vm = VM;
            TorlafenViewDef view = null;

            // The command works on a view definition node or on a view entry node. A view entry is
            // resolved by name through GetGraphicViewDef. Any other node ends the command
            // silently.
            if (SelectedNode.Tag is TorlafenViewDef)
            {
                view = (TorlafenViewDef)SelectedNode.Tag;
            }
            else
            {
                // Content repository entries are left out of the usage search.
                if (IsContentRepositoryEntry(SelectedNode))
                    return;
                if (SelectedNode.Tag is TorlafenViewEntry)
                {
                    TorlafenViewEntry entry = (TorlafenViewEntry)SelectedNode.Tag;
                    view = vm.GetGraphicViewDef(entry.Name);
                }
                else
                    return;
            }
            string name = view.Name;
            StringBuilder sb = new StringBuilder();

            switch (view.Type)
            {
                case TorlafenViewDef.Types.GRAPHIC:
                    // For graphic views, object views and workspaces are searched.
                    for (int i = 0; i < vm.ObjectViews.Count; i++)
                    {
                        TorlafenObjectViewDef ov = vm.ObjectViews[i];
                        // An object view matches only through an entry of type VIEW with this
                        // name.
                        if (ov.Entries.Contains(TorlafenViewEntry.Types.VIEW, name))
                        {
                            sb.AppendLine(String.Format("ObjectView {0}", ov.Name));
                        }
                    }

                    // Workspaces
                    for (int i = 0; i < vm.WorkSpaces.Count; i++)
                    {
                        TorlafenWorkSpaceDef ws = vm.WorkSpaces[i];
                        for (int j = 0; j < ws.Entries.Count; j++)
                        {
                            // A workspace entry counts only when its name resolves to a view in
                            // vm.Views whose name equals this one. A workspace is listed once for
                            // each matching entry.
                            TorlafenViewDef av = vm.Views.FindByName(ws.Entries[j].Name);
                            if (av != null && av.Name == name)
                            {
                                sb.AppendLine(String.Format("Workspace {0}", ws.Name));
                            }
                        }
                    }
                    break;
                // For editors, class settings match on EditView. For custom editors they match on
                // CustomEditor.
                case TorlafenViewDef.Types.EDIT:
                    // Classsettings
                    foreach (TorlafenClassSettings cs in vm.ClassSettingsArray)
                    {
                        if (cs.EditView.Equals(name))
                        {
                            sb.AppendLine(String.Format("ClassSettings {0}", cs.Name));
                        }
                    }
                    break;
                case TorlafenViewDef.Types.CUSTOM:
                    // Classsettings
                    foreach (TorlafenClassSettings cs in vm.ClassSettingsArray)
                    {
                        if (cs.CustomEditor.Equals(name))
                        {
                            sb.AppendLine(String.Format("ClassSettings {0}", cs.Name));
                        }
                    }
                    break;

            }
            // Presentation Objects
            foreach (TorlafenPresentationDef po in vm.Presentations)
            {
                foreach (TorlafenButton btn in po.Buttons)
                {
                    // Each top-level button gets a fresh list. GetAllChildren flattens its nested
                    // buttons, so a reference at any depth is found.
                    TorlafenButtonArray list = new TorlafenButtonArray();
                    btn.GetAllChildren(list);
                    foreach (TorlafenButton item in list)
                    {
                        if (item.View == name)
                        {
                            sb.AppendLine(String.Format("Presentation {0} Button {1}", po.Name, item.Name));
                        }
                    }
                }

                foreach (TorlafenPresentationItemDef item in po.Items)
                {
                    // Items match on an exact EditView, or when NavigatorView contains the name.
                    if (item.EditView == name || item.NavigatorView.Contains(name))
                    {
                        sb.AppendLine(String.Format("Presentation {0} Item {1}", po.Name, item.ClassName));
                    }
                }
            }

            string text = sb.ToString();
            // When nothing refers to the view, the box opens with empty text.
            TorlafenGui.ShowText(tree, String.Format("Usage of {0} '{1}'", view.Type, name), ref text, false);
        }

        /// <summary>
        /// Lets the user pick several explorers by name and removes them. Cancel or an empty
        /// selection changes nothing.
        /// </summary>
        void CmDeleteExplorers(TorlafenUniEntry anEntry)
        {
            TorlafenViewManager vm = VM;
            TorlafenStrArray list = new TorlafenStrArray();
            for (int i = 0; i < vm.Explorers.Count; i++)
                list.Add(vm.Explorers[i].Name);
            // Names are sorted only for display. Entries are matched back by name, so the order
            // does not affect which objects are removed.
            list.Sort();
            TorlafenObjectSelectDlg dlg = new TorlafenObjectSelectDlg();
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
                TorlafenExplorerDef view = vm.Explorers.FindByName((string)selection[i]);
                vm.Explorers.RemoveObject(view);
            }
            // Rescan runs once after all removals so the tree is rebuilt a single time.
            vm.Rescan();
        }

        /// <summary>
        /// Same pick-and-remove flow for workspaces.
        /// </summary>
        void CmDeleteWorkSpaces(TorlafenUniEntry anEntry)
        {
            TorlafenViewManager vm = VM;
            TorlafenStrArray list = new TorlafenStrArray();
            for (int i = 0; i < vm.WorkSpaces.Count; i++)
                list.Add(vm.WorkSpaces[i].Name);
            list.Sort();
            TorlafenObjectSelectDlg dlg = new TorlafenObjectSelectDlg();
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
                TorlafenWorkSpaceDef view = vm.WorkSpaces.FindByName((string)selection[i]);
                vm.WorkSpaces.RemoveObject(view);
            }
            vm.Rescan();
        }

        /// <summary>
        /// Same pick-and-remove flow for graphic views. References to them elsewhere are left as
        /// they are.
        /// </summary>
        void CmDeleteViews(TorlafenUniEntry anEntry)
        {
            TorlafenViewManager vm = VM;
            TorlafenStrArray list = new TorlafenStrArray();
            for (int i = 0; i < vm.Views.Count; i++)
                list.Add(vm.Views[i].Name);
            list.Sort();
            TorlafenObjectSelectDlg dlg = new TorlafenObjectSelectDlg();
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
                TorlafenViewDef view = vm.Views.FindByName((string)selection[i]);
                vm.Views.RemoveObject(view);
            }
            vm.Rescan();
        }
        /// <summary>
        /// Same pick-and-remove flow for editors.
        /// </summary>
        void CmDeleteEditors(TorlafenUniEntry anEntry)
        {
            TorlafenViewManager vm = VM;
            TorlafenStrArray list = new TorlafenStrArray();
            for (int i = 0; i < vm.EditViews.Count; i++)
                list.Add(vm.EditViews[i].Name);
            list.Sort();
            TorlafenObjectSelectDlg dlg = new TorlafenObjectSelectDlg();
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
                TorlafenViewDef view = vm.EditViews.FindByName((string)selection[i]);
                vm.EditViews.RemoveObject(view);
            }
            vm.Rescan();
        }

        /// <summary>
        /// Recomputes AddCustomEditor for editors: true when the editor's class is abstract, false
        /// otherwise. An existing value is overwritten either way. When a group node is selected,
        /// only editors in that group are touched. Any other selection covers all editors.
        /// </summary>
        void CmSetAddCustomEditorToEditors(TorlafenUniEntry anEntry)
        {
            try
            {
                TorlafenViewManager vm = VM;
                string Package = "";
                if (SelectedNode.Tag is string && SelectedNode.Tag.ToString() == "GROUP")
                    Package = SelectedNode.Text;
                for (int i = 0; i < vm.EditViews.Count; i++)
                {
                    TorlafenViewDef obj = vm.EditViews[i];
                    if (Package != "" && obj.Group != Package)
                        continue; // Other group

                    // Get Class Definition
                    TorlafenClass c = vm.ModelSource.FindClassByName(obj.ClassName);
                    // Editors whose class is not found in the model keep their current flag and
                    // are not passed to ChangeObject.
                    if (c == null)
                        continue;
                    if (c.Accessibility == TorlafenAccessibility.ABSTRACT)
                    {
                        obj.AddCustomEditor = true;
                    }
                    else
                    {
                        obj.AddCustomEditor = false;
                    }
                    // Every editor that was processed is reported as changed, even when its flag
                    // value did not change.
                    vm.ChangeObject(obj);
                }
                // Marks the expand state as changed so it is saved with the other changes.
                ms.ExpandManager.Changed = true;
            }
            catch (Exception e)
            {
                TorlafenGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Removes the chosen custom editors. Unlike the other delete commands, it rebuilds only
        /// the custom editor branch of the tree instead of calling Rescan.
        /// </summary>
        void CmDeleteCustomEditors(TorlafenUniEntry anEntry)
        {
            try
            {
                TorlafenViewManager vm = VM;
                TorlafenStrArray list = new TorlafenStrArray();
                for (int i = 0; i < vm.CustomEditors.Count; i++)
                    list.Add(vm.CustomEditors[i].Name);
                list.Sort();
                TorlafenObjectSelectDlg dlg = new TorlafenObjectSelectDlg();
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
                // The wait cursor is reset on both the success path and the error path.
                Cursor = Cursors.WaitCursor;
                for (int i = 0; i < selection.Count; i++)
                {
                    TorlafenViewDef cEditor = vm.CustomEditors.FindByName((string)selection[i]);
                    // Each editor is removed from the CustomEditors collection and also from the
                    // view manager itself.
                    vm.CustomEditors.RemoveObject(cEditor);
                    vm.RemoveObject(cEditor);
                }
                // Records the deletion as a pending change before the tree is rebuilt.
                SetChanges(null);
                // Renew the node
                BeginUpdate();

                // Remove node
                customEditorRoot.Nodes.Clear();
                // Create new node
                RescanCustomEditors(null);

                EndUpdate();
                // After the rebuild, the selection moves to the custom editor root, because
                // previously selected nodes may no longer exist.
                SelectedNode = customEditorRoot;
                SelectedNode.Expand();
                SelectedNode.EnsureVisible();

                Cursor = Cursors.Default;
            }
            catch (Exception e)
            {
                Cursor = Cursors.Default;
                TorlafenGui.ShowError(e.Message);
            }

        }

        /// <summary>
        /// Same pick-and-remove flow for presentation objects. Views whose controls name a removed
        /// object keep that name as their source.
        /// </summary>
        void CmDeletePresentationObjects(TorlafenUniEntry anEntry)
        {
            TorlafenViewManager vm = VM;
            TorlafenStrArray list = new TorlafenStrArray();
            for (int i = 0; i < vm.Presentations.Count; i++)
                list.Add(vm.Presentations[i].Name);
            list.Sort();
            TorlafenObjectSelectDlg dlg = new TorlafenObjectSelectDlg();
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
                TorlafenPresentationDef presentation = vm.Presentations.FindByName((string)selection[i]);
                vm.Presentations.RemoveObject(presentation);
            }
            vm.Rescan();
        }
        #endregion Presentation

        #endregion

	}
}
