/*
 * Saves parts of the presentation model held by the view manager VM to XML files, and reads or
 * merges such files, based on the node selected in the design tree. CmSaveAs first turns the
 * node's tag into the definition it stands for and uses it to suggest a file name. After the user
 * picks a path, one export branch is chosen by the tag's type, a marker string or the node itself.
 * Each branch opens a UTF-8 AlfaXmlWriter, wraps the exported definitions in one BriritorViewModel
 * root element and closes the writer in a finally block. SaveApplicationDetails writes an
 * application together with the explorers, workspaces and views it reaches, either as its own
 * document or inside a root its caller opened. CmReadFromFile reloads the whole model from one
 * file after confirmation, and CmMergeFromFiles passes several chosen files to MergeFromFiles.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace AlfaDesign
{

    public partial class PresentationModelTreeManager : DesignTreeManager
    {

        /// <summary>
        /// Exports the selected node's data to an XML file the user chooses. The resolved tag
        /// drives both the suggested file name and the choice of export branch. The branches are
        /// tested top to bottom and each returns, so the first match decides. A node matching none
        /// of them falls through to writing its AlfaObjectDef children.
        /// </summary>
        private void CmSaveAs(BellaTra.AlfaUniEntry anEntry)
        {
            AlfaCore.AlfaViewManager VM = this.VM;
            System.Windows.Forms.TreeNode selectedNode = this.SelectedNode;
            // A node with a null tag keeps this bare node text as the suggested name, with no
            // suffix and no ".xml" added here.
            string fileName = selectedNode.Text;
            object tag = selectedNode.Tag;
            if (tag != null)
            {
                // Content repository entries use the tag of the node two levels up instead of
                // their own, so such a node must have a parent and a grandparent. The "as" cast
                // leaves tag null when that grandparent's tag is not an AlfaClassSettings.
                if (this.IsContentRepositoryEntry(selectedNode))
                {
                    QuanoLix.AlfaViewEntry av = (QuanoLix.AlfaViewEntry)tag;
                    tag = (selectedNode.Parent.Parent.Tag as QuanoLix.AlfaClassSettings);
                }
                else
                    if (tag is QuanoLix.AlfaViewEntry)
                {
                    QuanoLix.AlfaViewEntry av = (QuanoLix.AlfaViewEntry)tag;
                    switch (av.Type)
                    {
                        case QuanoLix.AlfaViewEntry.Types.Graphic:
                            tag = VM.GetGraphicViewDef(av.Name);
                            break;
                        case QuanoLix.AlfaViewEntry.Types.Workspace:
                            tag = VM.GetWorkSpaceDef(av.Name);
                            break;
                    }
                }
                // The suffix tests are separate ifs, not an else chain, so when several apply the
                // last assignment wins. For example, a view definition of type InstanceEditor
                // first gets "_View", which is then overwritten with "_Editor", giving
                // "Main_Editor.xml" for a node titled Main.
                string text = "";
                if (tag is QuanoLix.AlfaPresentationDef) { text = "_PO"; }
                if (tag is QuanoLix.AlfaViewDef) { text = "_View"; }
                if (tag is QuanoLix.AlfaObjectViewDef) { text = "_ObjectView"; }
                if (tag is QuanoLix.AlfaObjectCockpitDef) { text = "_ObjectCockpit"; }
                if (tag is QuanoLix.AlfaAppDef) { text = "_Application"; }
                if (tag is QuanoLix.AlfaExplorerDef) { text = "_Explorer"; }
                if (tag is QuanoLix.AlfaWorkSpaceDef) { text = "_WorkSpace"; }
                if (tag is QuanoLix.AlfaXmlObject) { text = "_XmlObject"; }
                if (tag is QuanoLix.AlfaGuiScheme) { text = "_GuiScheme"; }
                if (tag is QuanoLix.AlfaViewDef)
                {
                    QuanoLix.AlfaViewDef vd = (QuanoLix.AlfaViewDef)tag;
                    if (vd.Type == QuanoLix.AlfaViewDef.Types.InstanceEditor) { text = "_Editor"; }
                }
                if (tag is QuanoLix.AlfaTextTemplate) { text = "_TextTemplate"; }
                if (tag is QuanoLix.AlfaStateMonitorDef) { text = "_MonitorTemplate"; }
                if (tag is QuanoLix.AlfaIconGroupDef) { text = "_IconGroupDef"; }
                if (tag is QuanoLix.AlfaWizardDef) { text = "_WizardDef"; }
                if (tag is QuanoLix.AlfaWizardStep) { text = "_WizardViewDef"; }
                if (tag is QuanoLix.AlfaWizardCheck) { text = "_CheckEntry"; }
                if (tag is QuanoLix.AlfaSelectorDef) { text = "_Selector"; }
                if (tag is QuanoLix.AlfaSelectorClassEntry) { text = "_SelectorClassEntry"; }
                // This suffix names the file for content repository entries resolved above. No
                // export branch below tests AlfaClassSettings, so such a node is written by the
                // child-object fallback at the end unless it is classSettingsRoot.
                if (tag is QuanoLix.AlfaClassSettings) { text = "_ClassSettingsEntry"; }
                // A string tag marks a group node and is appended as it stands. For example, a
                // node titled Sales with tag "PresentationGroup" suggests
                // "SalesPresentationGroup.xml".
                if (tag is string) { text = (string)tag; }
                fileName = selectedNode.Text + text + ".xml";
            }
            // The dialog offers only *.xml files. RestoreDirectory puts the process's current
            // directory back after the dialog closes, so browsing here does not change later
            // relative paths.
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "xml files (*.xml)|*.xml";
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.FileName = fileName;
            System.Windows.Forms.DialogResult dialogResult = saveFileDialog.ShowDialog();
            saveFileDialog.Dispose();
            // Cancelling or closing the dialog leaves flag true, and the method ends without
            // writing anything.
            bool flag = dialogResult != System.Windows.Forms.DialogResult.OK;
            if (!flag)
            {
                // This variable is shared by every branch so that each finally block can close the
                // writer its own try opened. It stays null when the writer constructor throws, and
                // the null check then skips Close.
                QuanoLix.AlfaXmlWriter alfaXmlWriter = null;
                // The environment node exports the whole model through VM.WriteXml, which receives
                // only the path. No AlfaXmlWriter is created for this case.
                if (tag is QuanoLix.AlfaAppEnvDef)
                {
                    try
                    {
                        VM.WriteXml(saveFileDialog.FileName);
                        return;
                    }
                    catch (Exception ex)
                    {
                        BellaTra.AlfaGui.ShowError(ex.Message);
                        return;
                    }
                }
                // A single application is written as a complete document, together with the
                // explorers, workspaces and views it refers to.
                if (tag is QuanoLix.AlfaAppDef)
                {
                    QuanoLix.AlfaAppDef alfaAppDef = (QuanoLix.AlfaAppDef)tag;
                    try
                    {
                        // SaveApplicationDetails writes the document start and root element itself
                        // here. The finally block closes the writer both after success and after a
                        // reported error.
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        this.SaveApplicationDetails(alfaAppDef, alfaXmlWriter);
                        return;
                    }
                    catch (Exception ex2)
                    {
                        BellaTra.AlfaGui.ShowError(ex2.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // Marker strings are compared with exact, case-sensitive equality, so the tag must
                // match this text precisely.
                if (tag is string && (string)tag == "Applications")
                {
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        // One document start and root element are written, and every child
                        // application is written inside that root on the same writer.
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        for (int i = 0; i < selectedNode.Nodes.Count; i++)
                        {
                            // Each child's tag is cast directly to AlfaAppDef, so a child carrying
                            // any other tag raises InvalidCastException and the catch shows its
                            // message. The false argument keeps SaveApplicationDetails from
                            // opening a second document for each application.
                            QuanoLix.AlfaAppDef alfaAppDef2 = (QuanoLix.AlfaAppDef)selectedNode.Nodes[i].Tag;
                            this.SaveApplicationDetails(alfaAppDef2, alfaXmlWriter, false);
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex3)
                    {
                        BellaTra.AlfaGui.ShowError(ex3.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // An explorer is exported with everything it reaches. The file gets the explorer
                // first, then each workspace named on any of its nodes, then each view named in
                // those workspaces. Names VM cannot resolve are skipped without error.
                if (tag is QuanoLix.AlfaExplorerDef)
                {
                    QuanoLix.AlfaExplorerDef explorerDef = (QuanoLix.AlfaExplorerDef)tag;
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        explorerDef.WriteXml(alfaXmlWriter);
                        
                        // Entries from all of the explorer's nodes are gathered into one array
                        // before any workspace is written, so every workspace follows the explorer
                        // in the output.
                        QuanoLix.AlfaViewEntryArray viewWorkspaces = new QuanoLix.AlfaViewEntryArray();
                        for (int j = 0; j < explorerDef.Nodes.Count; j++)
                        {
                            viewWorkspaces.Adjoin(explorerDef.Nodes[j].Entries);
                        }

                        QuanoLix.AlfaViewEntryArray graphViews = new QuanoLix.AlfaViewEntryArray();
                        for (int k = 0; k < viewWorkspaces.Count; k++)
                        {
                            QuanoLix.AlfaViewEntry e = viewWorkspaces[k];
                            // Only entries flagged as workspaces are looked up. Graphic views
                            // listed directly on the explorer's nodes are not exported by this
                            // branch.
                            if (e.IsWorkspace)
                            {
                                QuanoLix.AlfaWorkSpaceDef ws = VM.WorkSpaces.FindByName(e.Name);
                                if (ws != null)
                                {
                                    ws.WriteXml(alfaXmlWriter);
                                    for (int l = 0; l < ws.Entries.Count; l++)
                                    {
                                        graphViews.Adjoin(ws.Entries[l]);
                                    }
                                }
                            }
                        }
                        // Example: an explorer node lists workspaces W1 and W2, W1 holds views V1
                        // and V2, and W2 holds V3. The file then gets the explorer, W1, W2, V1, V2
                        // and V3, leaving out any name not found in VM.Views.
                        for (int m = 0; m < graphViews.Count; m++)
                        {
                            QuanoLix.AlfaViewDef av = VM.Views.FindByName(graphViews[m].Name);
                            if (av != null)
                            {
                                av.WriteXml(alfaXmlWriter);
                            }
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex4)
                    {
                        BellaTra.AlfaGui.ShowError(ex4.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // Exports every presentation object held by VM, whatever children the selected
                // node shows.
                if (tag is string && (string)tag == "PresentationObjects")
                {
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        for (int j = 0; j < VM.Presentations.Count; j++)
                        {
                            VM.Presentations[j].WriteXml(alfaXmlWriter);
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex5)
                    {
                        BellaTra.AlfaGui.ShowError(ex5.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // Only presentations whose Group equals the node's text exactly are written. A
                // node text that matches no Group produces a file holding just the empty root
                // element.
                if (tag is string && (string)tag == "PresentationGroup")
                {
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        string Group = selectedNode.Text;
                        for (int j = 0; j < VM.Presentations.Count; j++)
                        {
                            if (VM.Presentations[j].Group == Group)
                            {
                                VM.Presentations[j].WriteXml(alfaXmlWriter);
                            }
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex6)
                    {
                        BellaTra.AlfaGui.ShowError(ex6.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // Every text template in VM is written, in VM's order.
                if (tag is string && (string)tag == "TextTemplates")
                {
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        for (int j = 0; j < VM.TextTemplates.Count; j++)
                        {
                            VM.TextTemplates[j].WriteXml(alfaXmlWriter);
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex7)
                    {
                        BellaTra.AlfaGui.ShowError(ex7.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // This marker contains a space, and the comparison must match it exactly. Every
                // icon group in VM is written.
                if (tag is string && (string)tag == "Icon Gallery")
                {
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        for (int j = 0; j < VM.IconGroups.Count; j++)
                        {
                            VM.IconGroups[j].WriteXml(alfaXmlWriter);
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex8)
                    {
                        BellaTra.AlfaGui.ShowError(ex8.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // The workspace is written first, followed by each view its entries name. Entries
                // without a matching view in VM.Views are skipped.
                if (tag is QuanoLix.AlfaWorkSpaceDef)
                {
                    QuanoLix.AlfaWorkSpaceDef workSpace = (QuanoLix.AlfaWorkSpaceDef)tag;
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        workSpace.WriteXml(alfaXmlWriter);
                        for (int j = 0; j < workSpace.Entries.Count; j++)
                        {
                            QuanoLix.AlfaViewDef av = VM.Views.FindByName(workSpace.Entries[j].Name);
                            if (av != null)
                            {
                                av.WriteXml(alfaXmlWriter);
                            }
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex9)
                    {
                        BellaTra.AlfaGui.ShowError(ex9.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // A view definition is written alone, without following any references. This
                // branch is tested before the object view and cockpit branches, so any tag that is
                // also an AlfaViewDef ends here.
                if (tag is QuanoLix.AlfaViewDef)
                {
                    QuanoLix.AlfaViewDef alfaViewDef = (QuanoLix.AlfaViewDef)tag;
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        alfaViewDef.WriteXml(alfaXmlWriter);
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex10)
                    {
                        BellaTra.AlfaGui.ShowError(ex10.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // An object view pulls in what it refers to. Graphic entries add their view, and
                // workspace entries add the workspace followed by each of its graphic-view
                // entries. Entries of other types add nothing.
                if (tag is QuanoLix.AlfaObjectViewDef)
                {
                    QuanoLix.AlfaObjectViewDef alfaObjectViewDef = (QuanoLix.AlfaObjectViewDef)tag;
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        alfaObjectViewDef.WriteXml(alfaXmlWriter);
                        for (int j = 0; j < alfaObjectViewDef.Entries.Count; j++)
                        {
                            QuanoLix.AlfaViewEntry e = alfaObjectViewDef.Entries[j];
                            switch (e.Type)
                            {
                                case QuanoLix.AlfaViewEntry.Types.Graphic:
                                    {
                                        QuanoLix.AlfaViewDef v = VM.GetGraphicViewDef(e.Name);
                                        if (v != null)
                                        {
                                            v.WriteXml(alfaXmlWriter);
                                        }
                                        // This continue applies to the enclosing for loop and
                                        // moves on to the next entry. Entries of unlisted types
                                        // leave the switch without a matching case and reach the
                                        // same next step.
                                        continue;
                                    }
                                case QuanoLix.AlfaViewEntry.Types.Workspace:
                                    {
                                        QuanoLix.AlfaWorkSpaceDef ws = VM.GetWorkSpaceDef(alfaObjectViewDef.Entries[j].Name);
                                        if (ws != null)
                                        {
                                            ws.WriteXml(alfaXmlWriter);
                                            for (int k = 0; k < ws.Entries.Count; k++)
                                            {
                                                if (ws.Entries[k].IsGraphicView)
                                                {
                                                    // This lookup passes the whole workspace entry to
                                                    // GetGraphicViewDef, while the outer graphic case
                                                    // looks the view up by the entry's name.
                                                    QuanoLix.AlfaViewDef v2 = VM.GetGraphicViewDef(ws.Entries[k]);
                                                    if (v2 != null)
                                                    {
                                                        v2.WriteXml(alfaXmlWriter);
                                                    }
                                                }
                                            }
                                        }
                                        continue;
                                    }
                            }
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex11)
                    {
                        BellaTra.AlfaGui.ShowError(ex11.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // A cockpit exports itself plus the views of its graphic entries. Unlike the
                // object view branch, workspace entries are not followed.
                if (tag is QuanoLix.AlfaObjectCockpitDef)
                {
                    QuanoLix.AlfaObjectCockpitDef alfaObjectCockpitDef = (QuanoLix.AlfaObjectCockpitDef)tag;
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        alfaObjectCockpitDef.WriteXml(alfaXmlWriter);
                        for (int j = 0; j < alfaObjectCockpitDef.Entries.Count; j++)
                        {
                            QuanoLix.AlfaViewEntry e = alfaObjectCockpitDef.Entries[j];
                            if (e.Type == QuanoLix.AlfaViewEntry.Types.Graphic)
                            {
                                QuanoLix.AlfaViewDef v = VM.GetGraphicViewDef(e.Name);
                                if (v != null)
                                {
                                    v.WriteXml(alfaXmlWriter);
                                }
                            }
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex12)
                    {
                        BellaTra.AlfaGui.ShowError(ex12.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // The wizard and class-settings roots are recognised by node identity rather than
                // by tag, and are reached only if no tag test above matched first. The wizard root
                // exports every wizard in VM.
                if (selectedNode == this.wizardRoot)
                {
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        for (int j = 0; j < VM.Wizards.Count; j++)
                        {
                            VM.Wizards[j].WriteXml(alfaXmlWriter);
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex13)
                    {
                        BellaTra.AlfaGui.ShowError(ex13.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // The class-settings root exports every entry of VM.ClassSettingsArray in order.
                if (selectedNode == this.classSettingsRoot)
                {
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        for (int j = 0; j < VM.ClassSettingsArray.Count; j++)
                        {
                            VM.ClassSettingsArray[j].WriteXml(alfaXmlWriter);
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex14)
                    {
                        BellaTra.AlfaGui.ShowError(ex14.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // A wizard group node exports only the wizards whose Group equals its text
                // exactly.
                if (tag is string && (string)tag == "WizardGroup")
                {
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        for (int j = 0; j < VM.Wizards.Count; j++)
                        {
                            if (VM.Wizards[j].Group == selectedNode.Text)
                            {
                                VM.Wizards[j].WriteXml(alfaXmlWriter);
                            }
                        }
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex15)
                    {
                        BellaTra.AlfaGui.ShowError(ex15.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // An object definition is written on its own.
                if (tag is QuanoLix.AlfaObjectDef)
                {
                    QuanoLix.AlfaObjectDef alfaObjectDef = (QuanoLix.AlfaObjectDef)tag;
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        alfaObjectDef.WriteXml(alfaXmlWriter);
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex16)
                    {
                        BellaTra.AlfaGui.ShowError(ex16.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // This test reads the node's original Tag, not the resolved tag variable. The two
                // differ only for nodes whose tag was replaced at the top of the method.
                if (selectedNode.Tag is QuanoLix.AlfaSelectorClassEntry)
                {
                    try
                    {
                        alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        alfaXmlWriter.WriteStartDocument();
                        alfaXmlWriter.WriteStartElement("BriritorViewModel");
                        ((QuanoLix.AlfaSelectorClassEntry)selectedNode.Tag).WriteXml(alfaXmlWriter);
                        alfaXmlWriter.WriteEndElement();
                        alfaXmlWriter.WriteEndDocument();
                        return;
                    }
                    catch (Exception ex17)
                    {
                        BellaTra.AlfaGui.ShowError(ex17.Message);
                        return;
                    }
                    finally
                    {
                        if (alfaXmlWriter != null)
                        {
                            alfaXmlWriter.Close();
                        }
                    }
                }
                // This is the fallback for every node not handled above, including nodes whose tag
                // is null. Only the node's direct children whose tags are AlfaObjectDef are
                // collected, in tree order. Deeper descendants are not visited.
                ArrayList arrayList = new ArrayList();
                for (int j = 0; j < selectedNode.Nodes.Count; j++)
                {
                    if (selectedNode.Nodes[j].Tag != null)
                    {
                        if (selectedNode.Nodes[j].Tag is QuanoLix.AlfaObjectDef)
                        {
                            arrayList.Add(selectedNode.Nodes[j].Tag);
                        }
                    }
                }
                try
                {
                    // The file is created even when no child qualified, and then holds only the
                    // empty root element.
                    alfaXmlWriter = new QuanoLix.AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                    alfaXmlWriter.WriteStartDocument();
                    alfaXmlWriter.WriteStartElement("BriritorViewModel");
                    for (int j = 0; j < arrayList.Count; j++)
                    {
                        ((QuanoLix.AlfaObjectDef)arrayList[j]).WriteXml(alfaXmlWriter);
                    }
                    alfaXmlWriter.WriteEndElement();
                    alfaXmlWriter.WriteEndDocument();
                    return;
                }
                catch (Exception ex18)
                {
                    BellaTra.AlfaGui.ShowError(ex18.Message);
                    return;
                }
                finally
                {
                    if (alfaXmlWriter != null)
                    {
                        alfaXmlWriter.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one application as a stand-alone document by passing asDocument as true, so the
        /// document start and root element surround the application's content.
        /// </summary>
        internal void SaveApplicationDetails(QuanoLix.AlfaAppDef anApp, QuanoLix.AlfaXmlWriter writer)
        {
            this.SaveApplicationDetails(anApp, writer, true);
        }

        /// <summary>
        /// Writes an application and everything it reaches, in a fixed order: the application, each
        /// explorer it names, each workspace named on those explorers' nodes, then each view named
        /// in those workspaces. When asDocument is false, the caller must already have opened a
        /// document and root element and must close them afterwards. The "Applications" export
        /// relies on this to put several applications under one root.
        /// </summary>
        private void SaveApplicationDetails(QuanoLix.AlfaAppDef anApp, QuanoLix.AlfaXmlWriter writer, bool asDocument)
        {
            AlfaCore.AlfaViewManager VM = this.VM;
            if (asDocument)
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("BriritorViewModel");
            }
            anApp.WriteXml(writer);

            QuanoLix.AlfaViewEntryArray viewWorkspaces = new QuanoLix.AlfaViewEntryArray();
            for (int i = 0; i < anApp.Explorers.Count; i++)
            {
                // The application holds explorer names rather than objects, so each name is looked
                // up in VM.Explorers. A name without a match is skipped, together with everything
                // it would have reached.
                QuanoLix.AlfaExplorerDef ed = VM.Explorers.FindByName(anApp.Explorers[i]);
                if (ed != null)
                {
                    ed.WriteXml(writer);
                    for (int j = 0; j < ed.Nodes.Count; j++)
                    {
                        viewWorkspaces.Adjoin(ed.Nodes[j].Entries);
                    }
                }
            }

            // Views are gathered as names and looked up only after every workspace is written, so
            // all workspaces come before any view in the file.
            QuanoLix.AlfaStrArray graphViews = new QuanoLix.AlfaStrArray();
            for (int k = 0; k < viewWorkspaces.Count; k++)
            {
                // Unlike the explorer export in CmSaveAs, every collected entry is tried as a
                // workspace name without checking IsWorkspace. An entry whose name matches no
                // workspace is dropped by the null check.
                QuanoLix.AlfaWorkSpaceDef ws = VM.WorkSpaces.FindByName(viewWorkspaces[k].Name);
                if (ws != null)
                {
                    ws.WriteXml(writer);
                    for (int l = 0; l < ws.Entries.Count; l++)
                    {
                        graphViews.Adjoin(ws.Entries[l].Name);
                    }
                }
            }
            // Example: an application names explorers E1 and a missing E2, E1's nodes list
            // workspace W, and W lists views A and B. The output is the application, E1, W, A and
            // B, while E2 and anything under it are left out.
            for (int m = 0; m < graphViews.Count; m++)
            {
                QuanoLix.AlfaViewDef av = VM.Views.FindByName(graphViews[m]);
                if (av != null)
                {
                    av.WriteXml(writer);
                }
            }
            if (asDocument)
            {
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }


        /// <summary>
        /// Reloads the whole model from one XML file, but only when the selected node's tag is the
        /// application environment definition. For any other node the chosen file is ignored.
        /// </summary>
        private void CmReadFromFile(BellaTra.AlfaUniEntry anEntry)
        {
            AlfaCore.AlfaViewManager VM = this.VM;
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "xml files (*.xml)|*.xml";
            openFileDialog.CheckFileExists = true;
            openFileDialog.RestoreDirectory = true;
            System.Windows.Forms.DialogResult dialogResult = openFileDialog.ShowDialog();
            openFileDialog.Dispose();
            bool flag = dialogResult != System.Windows.Forms.DialogResult.OK;
            if (!flag)
            {
                // The tag is checked only after the file dialog, so choosing a file while another
                // node is selected has no effect.
                if (this.SelectedNode.Tag is QuanoLix.AlfaAppEnvDef)
                {
                    try
                    {
                        // Declining the warning returns from inside the try before anything is
                        // changed, and the tree is not rescanned.
                        bool flag2 = !BellaTra.AlfaGui.ShowWarningYesNo("Would you like to reload all applications?");
                        if (flag2)
                        {
                            return;
                        }
                        // Clear and the EmptyBySave flag are applied before ReadXml runs. If
                        // reading throws, the catch shows the message and execution continues to
                        // the rescan below.
                        VM.Clear();
                        VM.EmptyBySave = true;
                        VM.ReadXml(openFileDialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        BellaTra.AlfaGui.ShowError(ex.Message);
                    }
                    // The tree is rebuilt from VM after both a successful and a failed read. The
                    // first root node is then selected and scrolled into view, so at least one
                    // root node must exist after the rescan for Nodes[0] to succeed.
                    this.RescanTree(null);
                    this.SelectedNode = this.Nodes[0];
                    this.Nodes[0].EnsureVisible();
                    this.SetChanges(null);
                    return;
                }
                return;
            }
        }

        /// <summary>
        /// Lets the user pick one or more XML files and passes all of their paths to
        /// MergeFromFiles. Unlike the reload, it neither checks the selected node nor asks for
        /// confirmation, and a cancelled dialog does nothing.
        /// </summary>
        private void CmMergeFromFiles(BellaTra.AlfaUniEntry anEntry)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "xml files (*.xml)|*.xml";
            openFileDialog.CheckFileExists = true;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = true;
            bool flag = openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK;
            if (!flag)
            {
                // The dialog's FileNames array is wrapped in an AlfaStrArray, the type
                // MergeFromFiles takes.
                QuanoLix.AlfaStrArray fileNames = new QuanoLix.AlfaStrArray(openFileDialog.FileNames);
                this.MergeFromFiles(fileNames);
            }
        }
    }
}
