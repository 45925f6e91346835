/*
 * Handles context-menu commands and drag-and-drop for the class model tree: exporting selected
 * nodes to XML, rescanning class operations, generating HTF editors, sorting property nodes and
 * managing property groups. The drag-and-drop methods work as a chain: OnItemDrag decides whether
 * a drag may start, OnDragOver picks an effect from the node types and modifier keys, and
 * OnDragDrop reads that effect back to choose between re-rooting, re-parenting, linking a parent,
 * moving or copying a property, or pasting dropped XML files. Most model edits follow the same
 * order: change the model through MMManager, set ms.ExpandManager.Changed, update TechInfo, then
 * rebuild the affected nodes between BeginUpdate and EndUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using BellaTra;
using QuanoLix;
using AlfaCore;

namespace AlfaDesign
{
    public partial class ClassTreeManager : DesignTreeManager 
    {
        /// <summary>
        /// Builds a default file name from the selected node's text and Tag, asks for a path, then
        /// writes the matching model content inside one AlfaModelSource element. Failures,
        /// including the no-content case, are shown as an error message instead of propagating, and
        /// the writer is closed in finally. Example: a class node with text "Order" suggests
        /// "Order_Class.xml".
        /// </summary>
        private void CmSaveAs(AlfaUniEntry entry)
        {
            AlfaXmlWriter writer = null;
            try
            {
                TreeNode node;
                string strFile;

                node = SelectedNode;
                strFile = node.Text;
                // Type checks run first. PROPERTIES and KEYGROUP nodes append the parent node's
                // text. Culture nodes replace the node text with the culture's BaseCulture or
                // Name. Nodes with none of these tags keep only their own text before ".xml".
                if (node.Tag is AlfaClass) strFile += "_Class";
                else if (node.Tag is AlfaClassKey) strFile += "_Key";
                else if (node.Tag is AlfaProperty) strFile += "_Property";
                else if (node.Tag is AlfaEnum) strFile += "_Enum";
                else if (PROPERTIES.Equals(node.Tag)) strFile += "_" + node.Parent.Text;
                else if (KEYGROUP.Equals(node.Tag)) strFile += "_" + node.Parent.Text;
                else if (node.Tag is AlfaMMCulture) strFile = ((AlfaMMCulture)node.Tag).BaseCulture + "_Culture";
                else if (node.Tag is AlfaApiCulture) strFile = ((AlfaApiCulture)node.Tag).Name + "_ApiCulture";

                strFile += ".xml";

                SaveFileDialog aDialog = new SaveFileDialog();
                aDialog.Filter = "xml files (*.xml)|*.xml";
                aDialog.FileName = strFile;
                aDialog.RestoreDirectory = true;

                DialogResult ret = aDialog.ShowDialog();
                aDialog.Dispose();
                // Cancelling returns before the writer exists, so finally finds it null and has
                // nothing to close.
                if (ret != DialogResult.OK) return;

                strFile = aDialog.FileName;

                // The writer is created only after the user confirms a path. Every branch below
                // writes inside this single root element.
                writer = new AlfaXmlWriter(strFile, System.Text.Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement("AlfaModelSource");

                // The fixed root nodes are compared by reference before any Tag check, so they
                // always export as groups. The top root writes all classes, then all enums, then
                // the multi-culture data. The class and enum roots write only their own part, and
                // both culture roots write the same MultiCultureManager content.
                if (node == root)
                {
                    for (int i = 0; i < MS.Classes.Count; i++)
                    {
                        MS.Classes[i].WriteXml(writer);
                    }
                    for (int i = 0; i < MS.EnumManager.Enums.Count; i++)
                    {
                        MS.EnumManager.Enums[i].WriteXml(writer);
                    }
                    MS.MultiCultureManager.WriteXml(writer);
                }
                else if (node == classRoot)
                {
                    for (int i = 0; i < MS.Classes.Count; i++)
                    {
                        MS.Classes[i].WriteXml(writer);
                    }
                }
                else if (node == enumRoot)
                {
                    for (int i = 0; i < MS.EnumManager.Enums.Count; i++)
                    {
                        MS.EnumManager.Enums[i].WriteXml(writer);
                    }
                }
                else if (node == mmCulRoot)
                {
                    MS.MultiCultureManager.WriteXml(writer);
                }
                else if (node == apiCulRoot)
                {
                    MS.MultiCultureManager.WriteXml(writer);
                }
                else if (node.Tag is IAlfaXmlSerializable)
                {
                    ((IAlfaXmlSerializable)node.Tag).WriteXml(writer);
                }
                else if (KEYGROUP.Equals(node.Tag))
                {
                    AlfaClass aClass = (AlfaClass)node.Parent.Tag;
                    for (int i = 0; i < aClass.Keys.Count; i++)
                    {
                        aClass.Keys[i].WriteXml(writer);
                    }
                }
                else if (PROPERTIES.Equals(node.Tag))
                {
                    AlfaClass aClass = (AlfaClass)node.Parent.Tag;
                    for (int i = 0; i < aClass.Properties.Count; i++)
                    {
                        aClass.Properties[i].WriteXml(writer);
                    }
                }
                else
                {
                    // The exception is thrown inside the try, so it reaches the user as an error
                    // message and the already opened writer is still closed.
                    throw new Exception(Tr.Translate("No content found to save."));
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
            finally
            {
                if (writer != null) writer.Close();
            }
        }

        /// <summary>
        /// Rescans through ms.ViewManager and marks the class model and expand state as changed.
        /// The class tree is then rebuilt from scratch, with redraw suspended while it is rebuilt.
        /// </summary>
        private void CmRescanClassOperations(AlfaUniEntry entry)
        {
            try
            {
                ms.ViewManager.RescanClassOperations();
                MMManager.ClassChanged = true;
                ms.ExpandManager.Changed = true;
                BeginUpdate();
                CreateClassTree(null);
                EndUpdate();
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Assumes the selected node's Tag is an AlfaClass; any other Tag makes the cast fail, and
        /// the failure is shown as an error. It writes each class named in GetAllSubClassesNames
        /// for that class, skipping names that FindClassByName cannot resolve.
        /// </summary>
        private void CmSaveClassSubmodel(AlfaUniEntry entry)
        {
            AlfaXmlWriter writer = null;
            try
            {
                TreeNode node;
                AlfaClass aClass;

                node = SelectedNode;
                aClass = (AlfaClass)node.Tag;

                string strFile = aClass.Name + "_Class.xml";

                SaveFileDialog aDialog = new SaveFileDialog();
                aDialog.Filter = "xml files (*.xml)|*.xml";
                aDialog.FileName = strFile;
                aDialog.RestoreDirectory = true;

                var ret = aDialog.ShowDialog();
                aDialog.Dispose();
                if (ret != DialogResult.OK) return;

                strFile = aDialog.FileName;

                writer = new AlfaXmlWriter(strFile, System.Text.Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement("AlfaModelSource");

                AlfaStrArray arr = MS.GetAllSubClassesNames(aClass.Name);
                for (int i = 0; i < arr.Count; i++)
                {
                    aClass = MS.FindClassByName(arr[i]);
                    if (aClass == null) continue;
                    aClass.WriteXml(writer);
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
            finally
            {
                if (writer != null) writer.Close();
            }
        }

        #region Tree Drag Drop
        /// <summary>
        /// Refuses the drag when the node has no Tag, or when it is neither a class, a property,
        /// nor a node with image index 5. A property can be dragged only if it appears in the
        /// Properties list of the class found by GetClassNode. All three effects are offered here;
        /// OnDragOver narrows them to the one that applies.
        /// </summary>
        public override bool OnItemDrag(TreeNode dragNode, object sender, ItemDragEventArgs e)
        {
            if (dragNode.Tag == null) return false;
            if (!(dragNode.Tag is AlfaClass) && !(dragNode.Tag is AlfaProperty) && dragNode.ImageIndex != 5) return false;
            if (dragNode.Tag is AlfaProperty)
            {
                AlfaProperty aProp = (AlfaProperty)dragNode.Tag;
                AlfaClass aClass = (AlfaClass)GetClassNode(dragNode).Tag;
                if (aClass.Properties.IndexOfObject(aProp) == -1) return false;    
            }
            tree.DoDragDrop(e.Item, DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Link);
            return true;
        }

        /// <summary>
        /// The effect starts at None, so any case not matched below refuses the drop. The return
        /// value only reports that the event was handled: several paths return true while the
        /// effect stays None. File drops are accepted as Copy over any node.
        /// </summary>
        public override bool OnDragOver(TreeNode destNode, object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
                return true;
            }

            if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
            {
                TreeNode dragNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
                if (dragNode == null || dragNode.Tag == null) return false;

                if (dragNode.Tag is AlfaClass)
                {
                    AlfaClass dragClass = (AlfaClass)dragNode.Tag;
                    if (destNode == classRoot)
                    {
                        // class -> root
                        if (dragClass.HasParents() && (e.KeyState & 8) <= 0)
                        {
                            e.Effect = DragDropEffects.Move;
                        }
                        return true;
                    }
                    if (destNode.Tag is AlfaClass)
                    {
                        Boolean bCtrlPressed = (e.KeyState & 8) > 0;
                        AlfaClass destClass = (AlfaClass)destNode.Tag;
                        // The drop stays None when the target is the dragged class itself
                        // (compared by name), one of its descendants (which would form a cycle),
                        // or one of its current parents.
                        if (dragClass.Name == destClass.Name) return true;
                        AlfaClassArray arr = new AlfaClassArray();
                        dragClass.GetAllChildren(arr);
                        if (arr.Contains(destClass.Name)) return true;
                        if (dragClass.Parents.Contains(destClass.Name)) return true;

                        // class -> class
                        if (bCtrlPressed)
                        {
                            if ((e.KeyState & 4) > 0)
                            {
                                e.Effect = DragDropEffects.Link;
                            }
                        }
                        else
                        {
                            e.Effect = DragDropEffects.Move;
                        }
                    }
                    return true;
                }
                else if (dragNode.Tag is AlfaProperty)
                {
                    // A property may be dropped only on a class node or a PROPERTIES node whose
                    // owning class has a different name from its own. Ctrl gives Copy and a plain
                    // drag gives Move. Any other target leaves None.
                    AlfaClass dragClass;
                    dragClass = (AlfaClass)GetClassNode(dragNode).Tag;
                    if (destNode.Tag is AlfaClass || PROPERTIES.Equals(destNode.Tag))
                    {
                        AlfaClass destClass = (AlfaClass)GetClassNode(destNode).Tag;
                        if (dragClass.Name != destClass.Name)
                        {
                            if ((e.KeyState & 8) > 0)
                            {
                                e.Effect = DragDropEffects.Copy;
                            }
                            else
                            {
                                e.Effect = DragDropEffects.Move;
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Acts on the e.Effect chosen in OnDragOver, so the two methods must stay in step. It
        /// returns false when the data is not a tree node or file list, or when the destination
        /// node has no Tag.
        /// </summary>
        public override bool OnDragDrop(TreeNode destNode, object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
            {
                TreeNode dragNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
                if (dragNode == null || destNode.Tag == null) return false;

                if (dragNode.Tag is AlfaClass)
                {
                    AlfaClass dragClass = (AlfaClass)dragNode.Tag;
                    if (destNode == classRoot)
                    {
                        // class -> root
                        if (AlfaGui.ShowErrorYesNo("Are you sure to make " + dragClass.Name + " root?"))
                        {
                            MMManager.MakeClassAsRoot(dragClass);
                            ms.ExpandManager.Changed = true;
                            dragClass.TechInfo.ChangeTechInfo();
                            BeginUpdate();
                            dragNode.Remove();
                            TreeNode aNode = classRoot.Nodes.Add(dragClass.Name);
                            aNode.Tag = dragClass;
                            BuildClassNode(aNode, null);
                            EndUpdate();
                            SelectedNode = aNode;
                            SelectedNode.EnsureVisible();
                        }
                    }
                    else if (destNode.Tag is AlfaClass)
                    {
                        AlfaClass destClass = (AlfaClass)destNode.Tag;
                        // Link adds destClass as an extra parent. Move replaces the old parent,
                        // which is the class on the drag node's parent node, or null when that
                        // parent node is not a class. With any other effect neither model call
                        // runs, but the tree is still rescanned.
                        if (e.Effect == DragDropEffects.Link)
                        {
                            // add parent
                            MMManager.AddParents(dragClass, destClass.Name);
                        }
                        else if (e.Effect == DragDropEffects.Move)
                        {
                            // change parent
                            AlfaClass oldParent = null;
                            if (dragNode.Parent.Tag is AlfaClass) oldParent = (AlfaClass)dragNode.Parent.Tag;
                            MMManager.ChangeClassParent(dragClass, oldParent, destClass);
                        }
                        ms.ExpandManager.Changed = true;
                        dragClass.TechInfo.ChangeTechInfo();
                        BeginUpdate();
                        // The whole tree is rescanned rather than patched, and the destination
                        // class is then found again by name starting from the class root.
                        RescanTree("");
                        EndUpdate();
                        SelectClass(classRoot, destClass.Name);
                    }
                    return true;
                }
                else if (dragNode.Tag is AlfaProperty)
                {
                    TreeNode dragClassNode, targetClassNode;

                    // Both nodes are resolved to their owning class nodes. If either cannot be
                    // found, the method returns true without changing anything.
                    dragClassNode = GetClassNode(dragNode);
                    targetClassNode = GetClassNode(destNode);
                    if (dragClassNode == null || targetClassNode == null) return true;

                    AlfaClass dragClass, targetClass;
                    dragClass = (AlfaClass)dragClassNode.Tag;
                    targetClass = (AlfaClass)targetClassNode.Tag;

                    string strProps = "";
                    AlfaPropertyArray arrCl = new AlfaPropertyArray();
                    if (dragNode.Tag is AlfaProperty)
                    {
                        var dragProp = (AlfaProperty)dragNode.Tag;
                        // The target receives a new AlfaProperty filled by Set from the dragged
                        // property, not the dragged instance itself. strProps holds its name,
                        // which is later used to delete it from the source.
                        AlfaProperty aPr = new AlfaProperty();
                        aPr.Set(dragProp);
                        arrCl.Add(aPr);
                        strProps = dragProp.Name;
                    }
                    else
                    {
                        arrCl.SetAsCopy(dragClass.Properties);
                        strProps = dragClass.PropertiesNames;
                    }
                    // Any effect other than Move produces the copy wording. If the user declines,
                    // the method returns true and nothing changes.
                    string strMess = "";
                    if (e.Effect == DragDropEffects.Move)
                    {
                        strMess = string.Format("Are you sure to move Properties '{0}'  from '{1}' to '{2}'", strProps, dragClass.Name, targetClass.Name);
                    }
                    else
                    {
                        strMess = string.Format("Are you sure to copy Properties '{0}'  from '{1}' to '{2}'", strProps, dragClass.Name, targetClass.Name);
                    }
                    if (!AlfaGui.ShowInfoYesNo(strMess, "briritor Developer")) return true;
                    // The properties are added to the target before anything is deleted from the
                    // source. Only a Move then deletes them from the source by name and removes
                    // the dragged node. Both classes get new TechInfo, and both class nodes are
                    // rebuilt. The target node is expanded and selected.
                    MMManager.AddOverrideClassProperties(targetClass, arrCl);
                    if (e.Effect == DragDropEffects.Move)
                    {
                        MMManager.DeleteClassProperties(dragClass, strProps);
                        dragNode.Remove();
                    }
                    ms.ExpandManager.Changed = true;
                    dragClass.TechInfo.ChangeTechInfo();
                    targetClass.TechInfo.ChangeTechInfo();
                    BeginUpdate();
                    RebuildClassNodes(dragClassNode, dragClass);
                    BuildClassNode(targetClassNode, targetClass);
                    ExpandAllProperties(targetClassNode);
                    EndUpdate();
                    SelectedNode = targetClassNode;
                }
                return true;
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
                AlfaStrArray aSFiles = new AlfaStrArray((string[])e.Data.GetData(DataFormats.FileDrop));
                for (int i = 0; i < aSFiles.Count; i++)
                {
                    XmlTextReader reader = null;
                    try
                    {
                        reader = new XmlTextReader(File.OpenRead(aSFiles[i]));
                        reader.XmlResolver = null;
                        this.PasteFromXml(destNode, reader);
                    }
                    finally
                    {
                        if (reader != null) reader.Close();
                    }
                }
                return true;
            }

            return false;
        }
        #endregion Tree Drag Drop

        #region Class Properties sorting
        /// <summary>
        /// Flips bSortPropertiesByName and rebuilds every property node under classRoot with the
        /// new order. Selection returns to classRoot, and the previous cursor is restored in
        /// finally. CeSortPropertiesByName mirrors the flag into the menu entry's checked state.
        /// </summary>
        internal void CmSortPropertiesByName(AlfaUniEntry entry)
        {
            Cursor aCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                bSortPropertiesByName = !bSortPropertiesByName;
                BeginUpdate();
                if (classRoot != null) RebuildClassTreeProperties(classRoot);
                SelectedNode = classRoot;
                EndUpdate();
            }
            finally
            {
                Cursor.Current = aCursor;
            }
        }

        internal void CeSortPropertiesByName(AlfaUniEntry entry)
        {
            entry.Checked = bSortPropertiesByName;
        }

        /// <summary>
        /// Walks the tree recursively. At a class node, each PROPERTIES child is rebuilt from
        /// GlobalProperties, each CALCULATED_PROPERTIES child from CalculatedProperties, and each
        /// child class node is visited in turn. Any other node just passes the walk on to all of
        /// its children.
        /// </summary>
        private void RebuildClassTreeProperties(TreeNode aNode)
        {
            if (aNode.Tag is AlfaClass)
            {
                AlfaClass aClass = (AlfaClass)aNode.Tag;
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    TreeNode aChNode = aNode.Nodes[i];
                    if (PROPERTIES.Equals(aChNode.Tag) || CALCULATED_PROPERTIES.Equals(aChNode.Tag))
                    {
                        // The expanded state is read before the rebuild and applied again after
                        // it, so a group the user had open stays open.
                        Boolean bIsExp = aChNode.IsExpanded;
                        Boolean bIsCalc = CALCULATED_PROPERTIES.Equals(aChNode.Tag);
                        RebuildClassPropertiesNodes(aChNode, aClass, bIsCalc ? aClass.CalculatedProperties : aClass.GlobalProperties);
                        if (bIsExp) aChNode.Expand();
                    }
                    if (aChNode.Tag is AlfaClass)
                    {
                        RebuildClassTreeProperties(aChNode);
                    }
                }
            }
            else
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    TreeNode aChNode = aNode.Nodes[i];
                    RebuildClassTreeProperties(aChNode);
                }
            }
        }
        #endregion Class Properties sorting

        /// <summary>
        /// Runs only when the selected node holds an AlfaClass. The count returned by
        /// HTFEditorManager is reported to the user. When editors were created, the "Presentation"
        /// explorer, if it is a PresentationModelTree, rescans its editors so the new ones appear
        /// there.
        /// </summary>
        internal void CmGenerateHTFEditors(AlfaUniEntry entry)
        {
            if (SelectedNode == null || SelectedNode.Tag is not AlfaClass) return;
            var cl = SelectedNode.Tag as AlfaClass;
            var manager = new ZendeLin.HTFEditorManager(this.ms.ViewManager);
            var created = manager.GenerateHTFEditorsForClass(cl, false, IsDesignLightMode);
            if (created > 0)
            {
                AlfaGui.ShowInfo(String.Format(Tr.Translate("{0} new HTF editors created"), created));
                var explorer = FindDesignExplorer("Presentation");
                if (explorer != null && explorer is PresentationModelTree)
                {
                    var presOmExplorer = (PresentationModelTree)explorer;
                    presOmExplorer.RescanEditors();
                }
            }
            else
            {
                AlfaGui.ShowInfo(Tr.Translate("No available editors to create HTF editors"));
            }
        }

        /// <summary>
        /// Takes a unique name based on "PropGroup", marks the group as newly created and changed,
        /// and adds it through MMManager. In light mode, Private accessibility and Visible
        /// visibility are set after the group is added. Its node is then created under propGrRoot.
        /// Failures are shown as warnings.
        /// </summary>
        internal void CmCreateNewPropGroup(AlfaUniEntry entry)
        {
            try
            {
                string newPropGrpName = MS.ClassModelManager.PropertyGroups.GetUniqueName(AlfaViewEntry.Types.PrComposite, "PropGroup");
                AlfaPropertyGroup aPropGr = new AlfaPropertyGroup() { Name = newPropGrpName };
                aPropGr.Changed = true;
                aPropGr.TechInfo.ChangeTechInfoAsCreated(false);
                MMManager.AddPropertyGroup(aPropGr);
                MMManager.Changed = true;
                if (IsDesignLightMode)
                {
                    aPropGr.Accessibility = AlfaAccessibility.Private;
                    aPropGr.Visibility    = Visibility.Visible;
                }
                BeginUpdate();
                CreatePropGroupNode(propGrRoot, aPropGr, aPropGr);
                EndUpdate();
                ms.ExpandManager.Changed = true;
            }
            catch (Exception ee)
            {
                AlfaGui.ShowWarning(ee.Message);
            }
        }

        /// <summary>
        /// aNode is not used: the whole property group tree is rebuilt.
        /// </summary>
        public void RescanPropGroupNode(TreeNode aNode)
        {
            CreatePropGroupTree(null);
        }

        /// <summary>
        /// Paste one property group into other/root property groups node
        /// </summary>
        /// <param name="aNode">Destination node</param>
        /// <param name="anPropGrps">Src colletion of property groups</param>
        internal bool PasteInPropertyGroups(TreeNode aNode, AlfaPropertyGroupArray anPropGrps)
        {
            // One group dropped on an existing group replaces its content but keeps its name: the
            // name is saved before Set and restored after. Groups dropped on the root are merged,
            // using MergeContent in design mode and AlfaMMDesignManager otherwise, and the root's
            // nodes are then cleared and rebuilt. Any other combination, or a declined prompt,
            // returns false.
            if ((aNode.Tag is AlfaPropertyGroup) && anPropGrps.Count == 1)
            {
                if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to replace the content of the property group?"))) return false;
                AlfaPropertyGroup aPropG = (AlfaPropertyGroup)aNode.Tag;
                string name = aPropG.Name;
                aPropG.Set(anPropGrps[0]);
                aPropG.Name = name;
                aPropG.TechInfo.ChangeTechInfo();
                aPropG.Changed = true;
                MMManager.PropertyGroupChanged = true;
                BeginUpdate();
                RescanPropGroupNode(aNode);
                EndUpdate();
                return true;
            }
            else if (aNode == propGrRoot && anPropGrps.Count > 0)
            {
                if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to update the property groups?"))) return false;
                if (IsDesignMode)
                {
                    MS.ClassModelManager.MergeContent(anPropGrps, false);
                }
                else
                {
                    new ZendeLin.AlfaMMDesignManager(MS).MergePropGroups(anPropGrps);
                }
                BeginUpdate();
                propGrRoot.Nodes.Clear();
                CreatePropGroupTree(null);
                EndUpdate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// aNode only has to hold a property group. The group that is deleted and the node that is
        /// removed both come from the SelectedNode parameter, which hides the property of the same
        /// name. A declined prompt still returns true. The model and tree are updated before the
        /// node is removed, and selection then moves to propGrRoot.
        /// </summary>
        internal bool DeletePropertyGroup(TreeNode aNode, TreeNode SelectedNode)
        {
            if (aNode.Tag is not AlfaPropertyGroup) return false;
            AlfaPropertyGroup aGPgr = SelectedNode.Tag as AlfaPropertyGroup;
            if (!AlfaGui.ShowWarningYesNo(String.Format(Tr.Translate("Are you sure that you want to delete the property group '{0}'?"), aGPgr.Name)))
            {
                return true;
            }
            tree.DeleteObject(aGPgr);
            MS.ClassModelManager.RemoveObject(aGPgr.Reference);
            MMManager.Changed = true;
            MMManager.PropertyGroupChanged = true;
            ms.ExpandManager.Changed = true;
            BeginUpdate();
            SelectedNode.Remove();
            EndUpdate();
            this.SelectedNode = propGrRoot;
            this.SelectedNode.EnsureVisible();
            return true;
        }
    }
}
