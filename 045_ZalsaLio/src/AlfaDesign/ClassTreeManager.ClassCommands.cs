/*
 * Context-menu handlers for a design tree whose nodes carry classes, enumerations, properties and
 * keys in their Tag. Methods that take an AlfaUniEntry and only set entry.Enabled decide whether a
 * menu entry is available. The other handlers act on the object behind SelectedNode. They change
 * the model through MMManager, MS/ms, AlfaClassDesigner or designManager, then rebuild the
 * affected tree nodes between BeginUpdate and EndUpdate. Most of them set
 * ms.ExpandManager.Changed, and several enablers read that flag to disable technical-name and
 * audit entries until it is cleared. Nearly every handler catches its own exceptions and shows the
 * message through AlfaGui rather than letting them reach the menu.
 */
namespace AlfaDesign
{
    using QuanoLix;
    using AlfaCore;
    using ZendeLin;
    using BellaTra;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Windows.Forms;

    public partial class ClassTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Applies a data-translation change to every class in ms.Classes. This handler differs
        /// from CmAutomatedDataTranslationOff only in the third argument, which is true here and
        /// false there.
        /// </summary>
        private void CmAutomatedDataTranslationOn(AlfaUniEntry entry)
        {
            try
            {
                // The count returned by ChangeClassDataTranslation is shown as the number of
                // changed classes. A failure part-way through is reported as a warning and is not
                // retried.
                int num = AlfaClassDesigner.ChangeClassDataTranslation(ms, ms.Classes, true, true);
                MessageBox.Show(string.Format(Tr.Translate("{0} Classes have been changed"), num));
            }
            catch (Exception exception)
            {
                AlfaGui.ShowWarning(exception.Message);
            }
        }

        /// <summary>
        /// Mirror of CmAutomatedDataTranslationOn, passing false as the third argument to
        /// ChangeClassDataTranslation.
        /// </summary>
        private void CmAutomatedDataTranslationOff(AlfaUniEntry entry)
        {
            try
            {
                int num = AlfaClassDesigner.ChangeClassDataTranslation(ms, ms.Classes, false, true);
                MessageBox.Show(string.Format(Tr.Translate("{0} Classes have been changed"), num));
            }
            catch (Exception exception)
            {
                AlfaGui.ShowWarning(exception.Message);
            }
        }

        /// <summary>
        /// Adds a child under the selected class. A scratch AlfaClass is edited in
        /// ClassCreateDialog, and on OK the real child is created by MMManager from the scratch
        /// object's name. A new tree node is then built under the selected node.
        /// </summary>
        private void CmCreateChildClass(AlfaUniEntry entry)
        {
            try
            {
                TreeNode selectedNode = base.SelectedNode;
                AlfaClass tag = (AlfaClass) selectedNode.Tag;
                // aClass is only a scratch object for the dialog: its name is made unique from the
                // seed "NewClass" and its id comes from GetFreeClassId. It is never added to the
                // model itself.
                AlfaClass aClass = new AlfaClass(MMManager.GetClassUniqueName("NewClass"), (short) MMManager.GetFreeClassId());
                ClassCreateDialog dialog = new ClassCreateDialog(MMManager, aClass, designManager);
                DialogResult result = dialog.ShowDialog();
                // The dialog is disposed straight away because only its result and the edits it
                // made to aClass are used afterwards.
                dialog.Dispose();
                if (result == DialogResult.OK)
                {
                    // Only the edited Name and TechName are carried over from the scratch class to
                    // the class the model creates.
                    AlfaClass childClass = MMManager.CreateChildClass(tag.Name, aClass.Name);
                    childClass.TechName = aClass.TechName;
                    // In design light mode, a new class starts private and hidden.
                    if (base.IsDesignLightMode)
                    {
                        childClass.Accessibility = AlfaAccessibility.Private;
                        childClass.Visibility = Visibility.Hidden;
                    }
                    base.BeginUpdate();
                    // The tree node is built only after the model holds the child, so
                    // CreateClassNode sees the final class. EnsureVisible then acts on whatever
                    // node is selected afterwards.
                    base.CreateClassNode(selectedNode, childClass, childClass);
                    base.EndUpdate();
                    base.SelectedNode.EnsureVisible();
                    // Setting this flag disables CeChangeClassTechName, CeChangePropertyTechName
                    // and CeSetAuditFlag entries until it is cleared elsewhere.
                    ms.ExpandManager.Changed = true;
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowWarning(exception.Message);
            }
        }

        /// <summary>
        /// Enables the entry only for a class that has parents. This method has no try/catch, so
        /// the selected node's Tag must be an AlfaClass or the cast throws.
        /// </summary>
        private void CeRootClassEnabler(AlfaUniEntry entry)
        {
            AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
            entry.Enabled = tag.HasParents();
        }

        /// <summary>
        /// Detaches the class into a root in the model and refreshes its tech info. It then
        /// replaces its tree node with a new one under classRoot, so the tree matches the new
        /// hierarchy.
        /// </summary>
        private void CmMakeClassRoot(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                MMManager.MakeClassAsRoot(tag);
                tag.TechInfo.ChangeTechInfo();
                base.BeginUpdate();
                // The old node is removed before the new one is created, so the class does not
                // appear both at its old place and at the root.
                this.SelectedNode.Remove();
                base.CreateClassNode(this.classRoot, tag, tag);
                base.EndUpdate();
                this.SelectedNode.EnsureVisible();
                ms.ExpandManager.Changed = true;
            }
            catch (Exception exception)
            {
                AlfaGui.ShowWarning(exception.Message);
            }
        }

        /// <summary>
        /// Collects all ancestors through GetAllParents into a fresh array and shows the array's
        /// ToString. When the class has no parents, nothing is shown.
        /// </summary>
        private void CmShowParents(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                AlfaClassArray parents = new AlfaClassArray();
                tag.GetAllParents(parents);
                if (parents.Count > 0)
                {
                    MessageBox.Show(parents.ToString());
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowWarning(exception.Message);
            }
        }

        /// <summary>
        /// Lets the user add parents from a list of class names. The list excludes the class
        /// itself, its current parents and its direct children. Deeper descendants stay in the
        /// list.
        /// </summary>
        private void CmAddParent(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                AlfaStrArray allClassNames = base.MS.GetAllClassNames();
                // Example: with names [A, B, C, D, T], where the selected class is T, its parent
                // is A and its child is C, the list offered is [B, D].
                for (int i = 0; i < tag.Parents.Count; i++)
                {
                    AlfaClass parent = tag.Parents[i];
                    allClassNames.Detach(parent.Name);
                }
                allClassNames.Detach(tag.Name);
                for (int j = 0; j < tag.Children.Count; j++)
                {
                    AlfaClass child = tag.Children[j];
                    allClassNames.Detach(child.Name);
                }
                allClassNames.Sort();
                IList list = AlfaGui.SelectObjects(allClassNames);
                if (list != null)
                {
                    string str = "";
                    // The picked names are joined with commas for MMManager.AddParents: picking B
                    // and D gives "B,D". A non-null empty pick gives an empty string.
                    for (int k = 0; k < list.Count; k++)
                    {
                        if (k > 0)
                        {
                            str = str + ",";
                        }
                        str = str + list[k].ToString();
                    }
                    MMManager.AddParents(tag, str);
                    ms.ExpandManager.Changed = true;
                    // The tree is rescanned from the changed class, and the class is reselected by
                    // name starting at classRoot, because rescanning can replace its node.
                    this.RescanTree(tag);
                    this.SelectClass(this.classRoot, tag.Name);
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowWarning(exception.Message);
            }
        }

        /// <summary>
        /// Offers only the class's direct parents for removal. A class without parents makes the
        /// command do nothing.
        /// </summary>
        private void CmRemoveFromParent(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                if (tag.HasParents())
                {
                    AlfaClassArray parents = tag.Parents;
                    IList list = new AlfaStrArray();
                    for (int i = 0; i < parents.Count; i++)
                    {
                        list.Add(parents[i].Name);
                    }
                    list = AlfaGui.SelectObjects(list);
                    if (list != null)
                    {
                        string str = "";
                        // Same comma join as in CmAddParent: removing A and B passes "A,B" to
                        // RemoveParents.
                        for (int j = 0; j < list.Count; j++)
                        {
                            if (j > 0)
                            {
                                str = str + ",";
                            }
                            str = str + list[j].ToString();
                        }
                        MMManager.RemoveParents(tag, str);
                        ms.ExpandManager.Changed = true;
                        // RescanTree is given an empty string here rather than the class. The
                        // class is then found again by name from classRoot.
                        this.RescanTree("");
                        this.SelectClass(this.classRoot, tag.Name);
                    }
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowWarning(exception.Message);
            }
        }

        /// <summary>
        /// Copies the selected class's Visibility to every class returned by GetAllChildren and
        /// marks each one Changed. It then sets MMManager.ClassChanged. A null node or a tag that
        /// is not a class does nothing, and the tree is not rebuilt.
        /// </summary>
        private void CmPropagateVisibilityToSubclasses(AlfaUniEntry entry)
        {
            try
            {
                TreeNode selectedNode = this.SelectedNode;
                if ((selectedNode != null) && (selectedNode.Tag is AlfaClass))
                {
                    AlfaClass tag = (AlfaClass) selectedNode.Tag;
                    AlfaClassArray allChildren = new AlfaClassArray();
                    tag.GetAllChildren(allChildren);
                    for (int i = 0; i < allChildren.Count; i++)
                    {
                        allChildren[i].Visibility = tag.Visibility;
                        allChildren[i].Changed = true;
                    }
                    MMManager.ClassChanged = true;
                    ms.ExpandManager.Changed = true;
                }
            }
            catch (Exception exception)
            {
                // Errors here are shown as info rather than as a warning.
                AlfaGui.ShowInfo(exception.Message);
            }
        }

        /// <summary>
        /// Same walk as CmPropagateVisibilityToSubclasses, copying AutomaticallyManaged instead of
        /// Visibility.
        /// </summary>
        private void CmPropagateAutoManagedToSubclasses(AlfaUniEntry entry)
        {
            try
            {
                TreeNode selectedNode = this.SelectedNode;
                if ((selectedNode != null) && (selectedNode.Tag is AlfaClass))
                {
                    AlfaClass tag = (AlfaClass) selectedNode.Tag;
                    AlfaClassArray allChildren = new AlfaClassArray();
                    tag.GetAllChildren(allChildren);
                    for (int i = 0; i < allChildren.Count; i++)
                    {
                        allChildren[i].AutomaticallyManaged = tag.AutomaticallyManaged;
                        allChildren[i].Changed = true;
                    }
                    MMManager.ClassChanged = true;
                    ms.ExpandManager.Changed = true;
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowInfo(exception.Message);
            }
        }

        /// <summary>
        /// Lists every reference property, in any class, whose TypeInfo contains the selected
        /// class's name. Classes are scanned in sorted name order, so the report is alphabetical by
        /// owning class.
        /// </summary>
        private void CmShowClassUsageInTypeInfo(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                AlfaStrArray usages = new AlfaStrArray();
                AlfaStrArray allClassNames = base.MS.GetAllClassNames();
                allClassNames.Sort();
                for (int i = 0; i < allClassNames.Count; i++)
                {
                    // A name that FindClassByName does not resolve returns null and is skipped.
                    AlfaClass cls = MS.FindClassByName(allClassNames[i]);
                    if (cls != null)
                    {
                        for (int j = 0; j < cls.GlobalProperties.Count; j++)
                        {
                            AlfaProperty property = cls.GlobalProperties[j];
                            if (property.IsReference() && property.TypeInfo.Contains(tag.Name))
                            {
                                // Each entry is the owner's Name, a dot and the property name,
                                // followed by the property's TypeInfo comma string in brackets.
                                usages.Add(cls.Name + "." + property.Name + "[" + property.TypeInfo.ToCommaString() + "]");
                            }
                        }
                    }
                }
                // An empty scan gives a short info message instead of an empty text window.
                if (usages.Count == 0)
                {
                    AlfaGui.ShowInfo(Tr.Translate("No usage found"));
                }
                else
                {
                    string info = usages.ToText();
                    AlfaGui.ShowText(string.Format(Tr.Translate("Class '{0}' - Usage in Type Info Attribute"), tag.Name), ref info, false);
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Joins the ToString of each IntegrityInfo from GetFullIntegrityInfo with CRLF. A
        /// separator is added only once the text is non-empty.
        /// </summary>
        private void CmShowClassIntegrityInfo(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                IntegrityInfoArray fullIntegrityInfo = tag.GetFullIntegrityInfo();
                string info = "";
                for (int i = 0; i < fullIntegrityInfo.Count; i++)
                {
                    IntegrityInfo integrityInfo = fullIntegrityInfo[i];
                    if (info != "")
                    {
                        info = info + "\r\n";
                    }
                    info = info + integrityInfo.ToString();
                }
                // With no entries, the text stays empty and an info message replaces the text
                // window.
                if (string.IsNullOrEmpty(info))
                {
                    AlfaGui.ShowInfo(Tr.Translate("No integrity info"));
                }
                else
                {
                    AlfaGui.ShowText(string.Format(Tr.Translate("Class '{0}' - Integrity Info used for trigger"), tag.Name), ref info, false);
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Lists class properties whose EnumInfo equals the selected enumeration's name, using an
        /// exact, case-sensitive string.Equals.
        /// </summary>
        private void CmShowEnumUsageInProperties(AlfaUniEntry entry)
        {
            try
            {
                AlfaEnum tag = (AlfaEnum) this.SelectedNode.Tag;
                AlfaStrArray usages = new AlfaStrArray();
                AlfaStrArray allClassNames = base.MS.GetAllClassNames();
                allClassNames.Sort();
                for (int i = 0; i < allClassNames.Count; i++)
                {
                    AlfaClass cls = MS.FindClassByName(allClassNames[i]);
                    // When ExpandManager.IsExpand is true, only classes (and, further down,
                    // properties) whose Visibility is not Visible are scanned. When it is false,
                    // all of them are scanned.
                    if ((cls != null) && (!ms.ExpandManager.IsExpand || (cls.Visibility != Visibility.Visible)))
                    {
                        for (int j = 0; j < cls.GlobalProperties.Count; j++)
                        {
                            AlfaProperty property = cls.GlobalProperties[j];
                            if ((!ms.ExpandManager.IsExpand || (property.Visibility != Visibility.Visible)) && (!string.IsNullOrEmpty(property.EnumInfo) && property.EnumInfo.Equals(tag.Name)))
                            {
                                AlfaClass owner = cls;
                                // owner is always the non-null cls here, so the entry uses the
                                // class's ToString rather than its Name, followed by a dot and the
                                // property name.
                                string info = ((owner != null) ? owner.ToString() : null) + "." + property.Name;
                                usages.Add(info);
                            }
                        }
                    }
                }
                if (usages.Count == 0)
                {
                    AlfaGui.ShowInfo(Tr.Translate("No usage found"));
                }
                else
                {
                    string text = usages.ToText();
                    AlfaGui.ShowText(string.Format(Tr.Translate("Enumeration {0} - Usage in Class Properties"), tag.Name), ref text, false);
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Hands the selected class to designManager.GenerateCustomEditor and shows any error as
        /// info.
        /// </summary>
        private void CmGenerateCustomEditor(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                designManager.GenerateCustomEditor(tag);
            }
            catch (Exception exception)
            {
                AlfaGui.ShowInfo(exception.Message);
            }
        }

        /// <summary>
        /// Enabled in design mode for any class, and outside design mode only for classes that are
        /// not private.
        /// </summary>
        private void CePrivateClassEnabler(AlfaUniEntry entry)
        {
            AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
            entry.Enabled = base.IsDesignMode || !tag.IsPrivate;
        }

        /// <summary>
        /// Needs a class with a table. It is disabled while ExpandManager.Changed is set, and
        /// otherwise needs design mode or a public class. Example: HasTable true, Changed false,
        /// not design mode and not public gives disabled.
        /// </summary>
        private void CeChangeClassTechName(AlfaUniEntry entry)
        {
            AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
            entry.Enabled = tag.HasTable && (ms.ExpandManager.Changed ? false : (base.IsDesignMode || tag.IsPublic));
        }

        private void CeChangePropertyTechName(AlfaUniEntry entry)
        {
            // The entry starts disabled, so it stays disabled while ExpandManager.Changed is set.
            entry.Enabled = false;
            if (!ms.ExpandManager.Changed)
            {
                // The selected node is a property node, and its owning class is read from the
                // grandparent node's Tag.
                AlfaClass tag = (AlfaClass) this.SelectedNode.Parent.Parent.Tag;
                AlfaProperty property = (AlfaProperty) this.SelectedNode.Tag;
                // The property must be the class's own entry in Properties, visible to the current
                // mode, persistent and not static. A reference property must not have ref support.
                entry.Enabled = tag.Properties.Contains(property.Name) && ((base.IsDesignMode || property.IsPublic) && (property.IsPersistent && (!property.IsStatic && ((property.Type != AlfaValueType.Reference) || !property.HasRefSupport))));
                // String properties pass one more test: shadow strings are excluded.
                if (entry.Enabled && (property.Type == AlfaValueType.String))
                {
                    entry.Enabled = !property.IsShadow;
                }
            }
        }

        /// <summary>
        /// Enabled for classes with a table, in design mode or when the class is public.
        /// </summary>
        private void CeEmptyInstanceTable(AlfaUniEntry anEntry)
        {
            AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
            anEntry.Enabled = tag.HasTable && (base.IsDesignMode || tag.IsPublic);
        }

        /// <summary>
        /// Disabled while ExpandManager.Changed is set. Otherwise the same mode and public test as
        /// the other enablers applies.
        /// </summary>
        private void CeSetAuditFlag(AlfaUniEntry entry)
        {
            AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
            entry.Enabled = !ms.ExpandManager.Changed && (base.IsDesignMode || tag.IsPublic);
        }

        /// <summary>
        /// Builds one line per RelationsInfo entry with AppendLine, so the text ends with a
        /// newline. It is shown with the true flag, and errors are reported against the tree
        /// control.
        /// </summary>
        private void CmGetClassRelationsReport(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < tag.RelationsInfo.Count; i++)
                {
                    builder.AppendLine(tag.RelationsInfo[i].ToString());
                }
                string info = builder.ToString();
                AlfaGui.ShowText(Tr.Translate("Relations Info Report"), ref info, true);
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(this.tree, exception);
            }
        }

        /// <summary>
        /// Builds an integrity tree rooted at the class through CheckIntegrity, then prints one
        /// path per node returned by GetAllEndChildren.
        /// </summary>
        private void CmGetClassIntegrityReport(AlfaUniEntry entry)
        {
            try
            {
                ClassIntegrityNode node;
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                Stack parentsStack = new Stack();
                ClassIntegrityNode rootNode = new ClassIntegrityNode(tag.Name, "", "");
                // The stack starts with the class itself for CheckIntegrity and is popped straight
                // after, so it is empty again once the check returns.
                parentsStack.Push(tag);
                tag.CheckIntegrity(MS, rootNode, parentsStack);
                parentsStack.Pop();
                ArrayList set = new ArrayList();
                rootNode.GetAllEndChildren(set);
                StringBuilder builder = new StringBuilder();
                // Each collected node fills path through GetPath, and each path becomes one report
                // line.
                for (int i = 0; i < set.Count; i++)
                {
                    string path = "";
                    node = (ClassIntegrityNode) set[i];
                    node.GetPath(ref path);
                    builder.AppendLine(path);
                }
                string info = builder.ToString();
                AlfaGui.ShowText(Tr.Translate("Integrity Info Report"), ref info, true);
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(this.tree, exception);
            }
        }

        private void CeHasTableClassEnabler(AlfaUniEntry entry)
        {
            AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
            entry.Enabled = tag.HasTable;
        }

        /// <summary>
        /// Counts records by the class Id and shows the count with the class name. Failures are
        /// shown as warnings.
        /// </summary>
        private void CmShowInstanceCount(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                int count = MS.GetRecordsCount(tag.Id);
                AlfaGui.ShowInfo(string.Format(Tr.Translate("Class '{0}' has {1} instances."), tag.Name, count.ToString()));
            }
            catch (Exception exception)
            {
                AlfaGui.ShowWarning(exception.Message);
            }
        }

        /// <summary>
        /// Lets the user edit a query that finds instances of the selected class, then cascades a
        /// delete over every row it returns after a yes/no confirmation. This method has no outer
        /// try, so errors before the delete loop propagate to the caller.
        /// </summary>
        private void CmDeleteInstances(AlfaUniEntry entry)
        {
            TreeNode selectedNode = this.SelectedNode;
            if (((selectedNode.Tag != null) && (selectedNode.Tag is AlfaClass)))
            {
                AlfaModelSource dB = MS;
                AlfaClass tag = (AlfaClass) selectedNode.Tag;
                AlfaStrArray columns = new AlfaStrArray();
                // Only sortable global properties become default columns.
                for (int i = 0; i < tag.GlobalProperties.Count; i++)
                {
                    if (tag.GlobalProperties[i].IsSortable)
                    {
                        columns.Add(tag.GlobalProperties[i].Name);
                    }
                }
                // Name is moved to the front. NAME is checked afterwards, so when both exist NAME
                // ends up first.
                if (columns.Contains("Name"))
                {
                    columns.Remove("Name");
                    columns.Insert(0, "Name");
                }
                if (columns.Contains("NAME"))
                {
                    columns.Remove("NAME");
                    columns.Insert(0, "NAME");
                }
                // Each column gets the class prefix. Example: class Person with sortable Age and
                // Name gives "Person.Name Person.Age".
                columns.AddPrefix(tag.Name + ".");
                string sql = "BRIRITOR_QUERY_500 FIND " + tag.Name;
                // The SHOW and SORT lines are added only when there is at least one column.
                // Otherwise the query holds just the FIND line.
                if (columns.Count > 0)
                {
                    sql = sql + "\r\n" + "SHOW " + columns.ToString(" ") + "\r\n";
                    sql = sql + "\r\n" + "SORT " + columns.ToString(" ");
                }
                AlfaSqlBuilderExDlg dlg = new AlfaSqlBuilderExDlg(ms, sql);
                DialogResult result = dlg.ShowDialog();
                dlg.Dispose();
                if (result == DialogResult.OK)
                {
                    string sqlQueryText = dlg.SqlQueryText;
                    AlfaDataSet dataSet = dB.GetDataSet(sqlQueryText);
                    // An empty result gives an info message. A non-empty result asks for
                    // confirmation, quoting the row count.
                    if (dataSet.Count == 0)
                    {
                        AlfaGui.ShowInfo(Tr.Translate("No instances have been found"));
                    }
                    else if (AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("Would you like to delete {0} instances?"), dataSet.Count)))
                    {
                        for (int j = 0; j < dataSet.Count; j++)
                        {
                            // Each row is deleted in its own in-memory transaction. A failure ends
                            // only that transaction with false, shows the error, and the loop goes
                            // on to the next row.
                            dB.StartInMemoryTransaction(true);
                            try
                            {
                                dB.DeleteInstanceCascade(dataSet[j].Reference);
                                dB.EndInMemoryTransaction(true, false);
                            }
                            catch (Exception exception)
                            {
                                dB.EndInMemoryTransaction(false, false);
                                AlfaGui.ShowError(exception.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before the cast and the call, so a No answer touches nothing. Only
        /// EmptyInstanceTable is inside the try.
        /// </summary>
        private void CmEmptyInstanceTable(AlfaUniEntry anEntry)
        {
            if (AlfaGui.ShowWarningYesNo(Tr.Translate("All instances will be lost.") + "\r\n" + Tr.Translate("Empty Table?")))
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                try
                {
                    MS.DB.EmptyInstanceTable(tag, true, true);
                }
                catch (Exception exception)
                {
                    AlfaGui.ShowError(exception.Message);
                }
            }
        }

        /// <summary>
        /// Asks for a property name in an editable text window. An empty answer or a cancel stops
        /// the command. Otherwise it asks for an XML file and exports that property's values for
        /// the selected class.
        /// </summary>
        private void CmExportPropertyValues(AlfaUniEntry entry)
        {
            TreeNode selectedNode = this.SelectedNode;
            if ((selectedNode.Tag != null) && (selectedNode.Tag is AlfaClass))
            {
                AlfaClass tag = (AlfaClass) selectedNode.Tag;
                string inputText = "";
                if (AlfaGui.ShowText(Tr.Translate("Enter property name for export"), ref inputText, true) && (inputText != ""))
                {
                    SaveFileDialog dialog = new SaveFileDialog {
                        Filter = "xml files (*.xml)|*.xml",
                        RestoreDirectory = true
                    };
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        dialog.Dispose();
                        try
                        {
                            // Export uses AlfaRunTimeEnv.ModelSource, not MS, together with the
                            // class name and the typed property name.
                            new PropValueExport().Export(dialog.FileName, AlfaRunTimeEnv.ModelSource, tag.Name, inputText);
                        }
                        catch (Exception exception)
                        {
                            AlfaGui.ShowError(exception.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick an XML file, owned by the tree control, and passes only the file name
        /// and AlfaRunTimeEnv.ModelSource to PropValueExport.Import.
        /// </summary>
        private void CmImportPropertyValues(AlfaUniEntry entry)
        {
            TreeNode selectedNode = this.SelectedNode;
            if ((selectedNode.Tag != null) && (selectedNode.Tag is AlfaClass))
            {
                AlfaClass tag = (AlfaClass) selectedNode.Tag;
                OpenFileDialog dialog = new OpenFileDialog {
                    Filter = "xml files (*.xml)|*.xml",
                    RestoreDirectory = true
                };
                if (dialog.ShowDialog(this.tree) == DialogResult.OK)
                {
                    dialog.Dispose();
                    try
                    {
                        new PropValueExport().Import(dialog.FileName, AlfaRunTimeEnv.ModelSource);
                    }
                    catch (Exception exception)
                    {
                        AlfaGui.ShowError(exception.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Same confirmation and empty-table call as CmEmptyInstanceTable. Here the database is
        /// reached through AlfaRunTimeEnv.ModelSource, and the try also covers the confirmation and
        /// the cast.
        /// </summary>
        private void EmptyInstanceTable(AlfaUniEntry entry)
        {
            try
            {
                if (AlfaGui.ShowWarningYesNo(Tr.Translate("All instances will be lost.") + "\r\n" + Tr.Translate("Empty Table?"))
                )
                {
                    AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                    AlfaRunTimeEnv.ModelSource.DB.EmptyInstanceTable(tag, true, true);
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Times SqueezeAuditTable with DateTime.Now before and after it and reports the elapsed
        /// minutes to one decimal. Example: 90 seconds shows as 1.5.
        /// </summary>
        private void CmSqueezeAuditTable(AlfaUniEntry entry)
        {
            AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
            try
            {
                DateTime now = DateTime.Now;
                MS.DB.AuditManager.SqueezeAuditTable(tag);
                DateTime end = DateTime.Now;
                TimeSpan span = end.Subtract(now);
                double totalMinutes = span.TotalMinutes;
                AlfaGui.ShowInfo(string.Format(Tr.Translate("Squeeze required {0} minutes."), totalMinutes.ToString("F1", new CultureInfo(127))));
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Edits the class's technical name in an input box capped at 30 characters. The answer is
        /// trimmed and upper-cased with the invariant culture before use.
        /// </summary>
        private void CmChangeClassTechName(AlfaUniEntry entry)
        {
            AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
            AlfaInputDlg dlg = new AlfaInputDlg {
                Label = Tr.Translate("Class Technical Name"),
                InputText = tag.TechName,
                MaxLength = 30
            };
            DialogResult result = dlg.ShowDialog(this.tree);
            dlg.Dispose();
            if (result == DialogResult.OK)
            {
                string str = dlg.InputText.Trim().ToUpperInvariant();
                // An unchanged name does nothing. This comparison runs before the blank
                // substitution, so a blank answer only counts as unchanged if TechName is itself
                // empty.
                if (str != tag.TechName)
                {
                    // A blank name falls back to "C" plus the class Id. Example: Id 42 gives
                    // "C42".
                    if (string.IsNullOrEmpty(str))
                    {
                        str = "C" + tag.Id.ToString();
                    }
                    try
                    {
                        MMManager.ChangeClassTechName(tag, str);
                        // After a successful rename, the property grid is reloaded for the node
                        // and focus returns to the tree.
                        this.SetPropertyGridObject(this.SelectedNode);
                        this.tree.Focus();
                    }
                    catch (Exception exception)
                    {
                        AlfaGui.ShowError(exception.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Sets Audit on every class from GetAllChildren that has a table and is not audited yet.
        /// Each one is reported through SetClassChanged, and ExpandManager.Changed is set only when
        /// at least one class changes.
        /// </summary>
        private void CmSetClassAuditFlag(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                AlfaClassArray allChildren = new AlfaClassArray();
                tag.GetAllChildren(allChildren);
                for (int i = 0; i < allChildren.Count; i++)
                {
                    if (allChildren[i].HasTable && !allChildren[i].Audit)
                    {
                        allChildren[i].Audit = true;
                        ms.ExpandManager.Changed = true;
                        MMManager.SetClassChanged(allChildren[i]);
                    }
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Mirror of CmSetClassAuditFlag: it clears Audit on audited classes that have a table.
        /// </summary>
        private void CmRemoveClassAuditFlag(AlfaUniEntry entry)
        {
            try
            {
                AlfaClass tag = (AlfaClass) this.SelectedNode.Tag;
                AlfaClassArray allChildren = new AlfaClassArray();
                tag.GetAllChildren(allChildren);
                for (int i = 0; i < allChildren.Count; i++)
                {
                    if (allChildren[i].HasTable && allChildren[i].Audit)
                    {
                        allChildren[i].Audit = false;
                        ms.ExpandManager.Changed = true;
                        MMManager.SetClassChanged(allChildren[i]);
                    }
                }
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Deletes every non-private key found among the selected tree node's children. Private
        /// keys are kept. The count is always shown, including zero.
        /// </summary>
        private void CmDeleteClassKeys(AlfaUniEntry entry)
        {
            try
            {
                TreeNode selectedNode = this.SelectedNode;
                // When the key group node is selected, its parent is the class node. Tag must be
                // non-null for Equals.
                if (selectedNode.Tag.Equals(KEYGROUP))
                {
                    selectedNode = selectedNode.Parent;
                }
                AlfaClass tag = (AlfaClass) selectedNode.Tag;
                int num = 0;
                for (int i = 0; i < SelectedNode.Nodes.Count; i++)
                {
                    AlfaClassKey key = base.SelectedNode.Nodes[i].Tag as AlfaClassKey;
                    if ((key != null) && !key.IsPrivate)
                    {
                        num++;
                        MMManager.DeleteClassKey(tag, key);
                    }
                }
                // The class's nodes are rebuilt only when something was removed, and
                // ExpandManager.Changed is set only then.
                if (num > 0)
                {
                    ms.ExpandManager.Changed = true;
                    base.BeginUpdate();
                    selectedNode.Nodes.Clear();
                    base.RebuildClassNodes(this.classRoot, tag);
                    base.EndUpdate();
                }
                AlfaGui.ShowInfo(string.Format(Tr.Translate("{0} Class Keys have been removed."), num));
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Adds a new key to the class, whether the class node or its key group node is selected.
        /// In design light mode the key starts private and hidden.
        /// </summary>
        private void CmCreateClassKey(AlfaUniEntry entry)
        {
            try
            {
                TreeNode selectedNode = this.SelectedNode;
                if (selectedNode.Tag.Equals(KEYGROUP))
                {
                    selectedNode = selectedNode.Parent;
                }
                AlfaClass tag = (AlfaClass) selectedNode.Tag;
                AlfaClassKey key = MMManager.CreateClassKey(tag);
                if (base.IsDesignLightMode)
                {
                    key.Accessibility = AlfaAccessibility.Private;
                    key.Visibility = Visibility.Hidden;
                }
                ms.ExpandManager.Changed = true;
                base.BeginUpdate();
                selectedNode.Nodes.Clear();
                // The class's child nodes are rebuilt from the model, so the new key gets a node.
                // SelectKey then finds it by class name and key name.
                base.RebuildClassNodes(this.classRoot, tag);
                base.EndUpdate();
                base.SelectKey(selectedNode, tag.Name, key.Name);
            }
            catch (Exception exception)
            {
                AlfaGui.ShowError(exception.Message);
            }
        }
    }
}
