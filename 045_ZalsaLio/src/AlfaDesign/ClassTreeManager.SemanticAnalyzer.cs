/*
 * Edits the semantic-analyzer data of database views in the class tree and picks the property-grid
 * editor for a selected tree node. Each context-menu command casts the selected node's tag and the
 * tags of its parents to the usage-info types, changes an AlfaReportClassPropertiesUsageInfo
 * through them, then calls ReBuildSemanticAnalyzerSubnodes. That method climbs from the selected
 * node to the usage-info node, rebuilds its subtree, reselects a node and flags the model and the
 * view as changed. The casts fix the tree shape: view, then usage info, then either classes with
 * their properties or the alias collection with aliases and their properties. Each command
 * therefore only works when the selected node is of the kind it expects. SetPropertyGridObject
 * matches the selected node's tag to a descriptor and routes the descriptor's change events back
 * to the tree.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using BellaTra;
using ZendeLin;
using AlfaCore;
using System.Linq;
using PrideRen;
using QuanoLix.Utilities;
using System.Collections.Generic;

namespace AlfaDesign
{
    public partial class ClassTreeManager : AlfaDesign.DesignTreeManager
    {
        /// <summary>
        /// anObjToSelect names the object whose node should be selected after the rebuild; when
        /// null, the object of the node selected now is selected again.
        /// </summary>
        private void ReBuildSemanticAnalyzerSubnodes(object anObjToSelect = null)
        {
            TreeNode aNodeForProcess;
            object oNodeObject = SelectedNode.Tag;
            TreeNode nodeToSelect = null;

            // Walks up from the selected node to the usage-info node by a fixed depth for each tag
            // type: a class entry or the alias collection is one level below it, a class property
            // or an alias two levels, and an alias property three levels.
            if (oNodeObject is AlfaReportClassPropertiesUsageInfo)
            {
                aNodeForProcess = SelectedNode;
            }
            else if (oNodeObject is AlfaDbView oDbView)
            {
                // find subnode
                aNodeForProcess = SelectedNode.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag is AlfaReportClassPropertiesUsageInfo);

                // A view without a usage-info node yet only gets that node created and selected.
                // The method returns there, without the rebuild and without the change flags set
                // at the end.
                if (aNodeForProcess == null)
                {
                    BeginUpdate();

                    SemanticAnalyzerNodesHelper.CreateSemanticAnalyzerNode(SelectedNode, oDbView.ClassPropertiesUsageInfo, oNodeObject, ms, out nodeToSelect);

                    if (nodeToSelect != null)
                        SelectedNode = nodeToSelect;

                    EndUpdate();
                    return;
                }
            }
            else if (oNodeObject is AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo)
                aNodeForProcess = SelectedNode.Parent;
            else if (oNodeObject is AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo)
                aNodeForProcess = SelectedNode.Parent.Parent;
            else if (oNodeObject is AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageCollection)
                aNodeForProcess = SelectedNode.Parent;
            else if (oNodeObject is AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo)
                aNodeForProcess = SelectedNode.Parent.Parent;
            else if (oNodeObject is AlfaReportClassPropertiesUsageInfo.ColumnAliasClassPropertyUsageInfo)
                aNodeForProcess = SelectedNode.Parent.Parent.Parent;
            else
                aNodeForProcess = null;

            // Any other tag leaves the tree as it is.
            if (aNodeForProcess == null) return;

            // BeginUpdate and EndUpdate enclose the rebuild so the tree is not redrawn while its
            // nodes are replaced.
            BeginUpdate();

            SemanticAnalyzerNodesHelper.BuildSemanticAnalyzerSubnodes(aNodeForProcess, anObjToSelect ?? oNodeObject, ms, out nodeToSelect);

            if (nodeToSelect != null)
                SelectedNode = nodeToSelect;

            EndUpdate();

            // The usage-info node sits directly under its view node, so its parent's tag is the
            // AlfaDbView flagged as changed together with the model's expand manager.
            ms.ExpandManager.Changed = true;
            ((AlfaDbView)aNodeForProcess.Parent.Tag).Changed = true;
        }

        /// <summary>
        /// Runs on a class-property node: its parent is the class entry that gives the class name,
        /// and its grandparent holds the usage info.
        /// </summary>
        private void CmSemAnRemoveProperty(BellaTra.AlfaUniEntry entry)
        {
            AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo propInfo = (AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo)this.SelectedNode.Tag;
            string className = ((AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo)SelectedNode.Parent.Tag).ClassName;
            AlfaReportClassPropertiesUsageInfo usageInfo = (AlfaReportClassPropertiesUsageInfo)SelectedNode.Parent.Parent.Tag;


            // The tree is rebuilt only when RemoveProperty reports that something was removed.
            if (usageInfo.RemoveProperty(className, propInfo.PropertyName))
            {
                ReBuildSemanticAnalyzerSubnodes();
            }
        }
        /// <summary>
        /// Runs on a class entry whose parent node holds the usage info.
        /// </summary>
        private void CmSemAnRemoveClass(BellaTra.AlfaUniEntry entry)
        {
            AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo classUsageInfo = (AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo)this.SelectedNode.Tag;
            AlfaReportClassPropertiesUsageInfo usageInfo = (AlfaReportClassPropertiesUsageInfo)SelectedNode.Parent.Tag;

            // As with properties, a removal that reports false leaves the tree untouched.
            if (usageInfo.RemoveClass(classUsageInfo.ClassName))
            {
                ReBuildSemanticAnalyzerSubnodes();
            }
        }

        /// <summary>
        /// Offers only the properties of the selected entry's class: the one class found by name is
        /// wrapped as a sequence for the picker.
        /// </summary>
        private void CmSemAnAddSingleClassProperties(BellaTra.AlfaUniEntry entry)
        {
            AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo classUsageInfo = (AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo)this.SelectedNode.Tag;
            AlfaReportClassPropertiesUsageInfo usageInfo = (AlfaReportClassPropertiesUsageInfo)SelectedNode.Parent.Tag;

            SemAnAddPropertiesImpl(usageInfo, ms.FindClassByName(classUsageInfo.ClassName).ToEnumerable(), classUsageInfo);
        }

        /// <summary>
        /// Runs on the usage-info node itself and offers the properties of every class of the
        /// model.
        /// </summary>
        private void CmSemAnAddProperties(BellaTra.AlfaUniEntry entry)
        {
            AlfaReportClassPropertiesUsageInfo usageInfo = (AlfaReportClassPropertiesUsageInfo)SelectedNode.Tag;

            SemAnAddPropertiesImpl(usageInfo, ms.Classes.Cast<AlfaClass>(), usageInfo);
        }

        /// <summary>
        /// Builds the caption-keyed class list for the picker and shows it with the usage filter.
        /// Each picked property is added under the class found by its class name. Cancelling the
        /// picker changes nothing and skips the rebuild.
        /// </summary>
        private void SemAnAddPropertiesImpl(AlfaReportClassPropertiesUsageInfo aUsageInfo, IEnumerable<AlfaClass> aClasses, object aSelectedObject)
        {
            SortedList<string, AlfaClass> lstClasses = AlfaReportClassPropertiesUsageInfo.GetAvailableClassesListWithCaptionsEx(aClasses);

            using (AlfaPropertyPickerWithSearch ppicker = new AlfaPropertyPickerWithSearch(ms, lstClasses, AlfaReportClassPropertiesUsageInfo.PropertiesFilter))
            {
                if (ppicker.ShowDialog() == DialogResult.OK)
                {
                    foreach (var prop in ppicker.Selection)
                    {
                        aUsageInfo.AddProperty(ms.FindClassByName(prop.ClassName), prop.Name);
                    }

                    ReBuildSemanticAnalyzerSubnodes();
                }
            }
        }

        /// <summary>
        /// Runs on the alias-collection node; the usage info that owns the aliases is its parent's
        /// tag.
        /// </summary>
        private void CmSemAnAddColumnAlias(BellaTra.AlfaUniEntry entry)
        {
            AlfaReportClassPropertiesUsageInfo usageInfo = (AlfaReportClassPropertiesUsageInfo)SelectedNode.Parent.Tag;
            // Alias names are compared case-insensitively, here and in the lookup of the new alias
            // below.
            var namesSet = new HashSet<string>(usageInfo.PropertiesUsageInColumnAliases.Select(alias => alias.ColumnAlias), StringComparer.OrdinalIgnoreCase);
            string newAliasName = string.Empty;
            
            // Takes the first free name Alias_1, Alias_2 and so on. With "alias_1" and "Alias_3"
            // taken, the loop skips i = 1 and stops at Alias_2. It ends because the set of names
            // is finite.
            for (int i = 1; ; ++i)
            {
                newAliasName = "Alias_" + i;
                if (!namesSet.Contains(newAliasName))
                    break;
            }

            usageInfo.AddColumnAliasPropertyUsage(newAliasName, string.Empty, string.Empty, true);
            // The new alias is looked up by name so the rebuild selects its node.
            var newInfo = usageInfo.PropertiesUsageInColumnAliases.FirstOrDefault(pui => newAliasName.Equals(pui.ColumnAlias, StringComparison.OrdinalIgnoreCase));

            ReBuildSemanticAnalyzerSubnodes(newInfo);
        }

        /// <summary>
        /// Runs on an alias node whose parent's tag is the alias collection. After the removal, the
        /// collection's node is selected.
        /// </summary>
        private void CmSemAnRemoveColumnAlias(BellaTra.AlfaUniEntry entry)
        {
            AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo aliasInfo = (AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo)this.SelectedNode.Tag;
            var propertiesUsage = (AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageCollection)this.SelectedNode.Parent.Tag;

            propertiesUsage.Remove(aliasInfo);

            ReBuildSemanticAnalyzerSubnodes(propertiesUsage);
        }

        /// <summary>
        /// Every picked property, from any class of the model, is added to the selected alias.
        /// </summary>
        private void CmSemAnAddColumnAliasProperty(BellaTra.AlfaUniEntry entry)
        {
            AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo aliasInfo = (AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo)this.SelectedNode.Tag;
            SortedList<string, AlfaClass> lstClasses = AlfaReportClassPropertiesUsageInfo.GetAvailableClassesListWithCaptionsEx(ms.Classes.Cast<AlfaClass>());

            using (AlfaPropertyPickerWithSearch ppicker = new AlfaPropertyPickerWithSearch(ms, lstClasses, AlfaReportClassPropertiesUsageInfo.PropertiesFilter))
            {
                if (ppicker.ShowDialog() == DialogResult.OK)
                {
                    AlfaQueryProperty lastProp = null;

                    foreach (AlfaQueryProperty prop in ppicker.Selection)
                    {
                        aliasInfo.Add(prop.ClassName, prop.Name, true);
                        lastProp = prop;
                    }

                    // Only the last picked property is selected after the rebuild. With nothing
                    // picked, propUsageHit stays null and the alias node itself is selected again.
                    AlfaReportClassPropertiesUsageInfo.ColumnAliasClassPropertyUsageInfo propUsageHit = null;

                    if (lastProp != null)
                    {
                        propUsageHit = aliasInfo.ContainedProperties.FirstOrDefault(p => p.ClassName == lastProp.ClassName && p.PropertyName == lastProp.Name);
                    }

                    ReBuildSemanticAnalyzerSubnodes(propUsageHit);
                }
            }
        }

        /// <summary>
        /// Runs on an alias-property node whose parent's tag is the alias; that alias's node is
        /// selected after the rebuild.
        /// </summary>
        public void CmSemAnRemoveColumnAliasProperty(BellaTra.AlfaUniEntry entry)
        {
            AlfaReportClassPropertiesUsageInfo.ColumnAliasClassPropertyUsageInfo propInfo = (AlfaReportClassPropertiesUsageInfo.ColumnAliasClassPropertyUsageInfo)this.SelectedNode.Tag;
            AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo aliasInfo = (AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo)this.SelectedNode.Parent.Tag;

            aliasInfo.RemoveContainedProperty(propInfo);
            ReBuildSemanticAnalyzerSubnodes(aliasInfo);
        }

        public override void SetPropertyGridObject(TreeNode aNode)
        {
            if (propGrid == null)
                return;

            // The grid is cleared first, so a node whose tag matches no case below leaves it
            // empty.
            propGrid.SelectedObject = null;

            if (aNode == null || propGrid == null)
                return;

            if (ms == null || ms.ExpandManager == null)
                return;

            // Each descriptor built below is shown in the grid, and its member and method change
            // events are routed to OnNodeChanged. Where noted, method changes go to
            // OnNodeMethodChanged instead.
            if (aNode.Tag is AlfaClass)
            {
                AlfaClassDescriptor descr = new AlfaClassDescriptor(propGrid, (AlfaClass)aNode.Tag, MMManager, bClassTechNameIntegrated);

                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is AlfaAuditKey)
            {
                AlfaAuditKey auditKey = (AlfaAuditKey)aNode.Tag;
                // Key nodes sit two levels below their class node, so the class is the
                // grandparent's tag.
                AlfaClass aClass = (AlfaClass)aNode.Parent.Parent.Tag;

                // System audit keys get a descriptor built without the class and the metamodel
                // manager.
                if (!auditKey.IsSystem)
                {
                    AlfaAuditKeyDescriptor descrAuditKey = new AlfaAuditKeyDescriptor(propGrid, auditKey, aClass, MMManager);
                    propGrid.SelectedObject = descrAuditKey;

                    descrAuditKey.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                    descrAuditKey.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                }
                else
                {
                    AlfaAuditSystemKeyDescriptor descrAuditKey = new AlfaAuditSystemKeyDescriptor(propGrid, auditKey);
                    propGrid.SelectedObject = descrAuditKey;

                    descrAuditKey.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                    descrAuditKey.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                }
            }
            else if (aNode.Tag is AlfaClassKey)
            {
                AlfaClassKey aKey = (AlfaClassKey)aNode.Tag;
                AlfaClass aClass = (AlfaClass)aNode.Parent.Parent.Tag;

                AlfaClassKeyDescriptor descrKey = new AlfaClassKeyDescriptor(propGrid, aKey, aClass, MMManager);

                propGrid.SelectedObject = descrKey;
                descrKey.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descrKey.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is AlfaProperty)
            {
                // The class comes from GetPropertyClass rather than from a fixed parent, and it
                // decides whether the property is the class's own or an inherited one.
                AlfaClass aClass = GetPropertyClass(aNode);
                AlfaProperty aProp = (AlfaProperty)aNode.Tag;

                if (aClass.IsOwnProperty(aProp.Name))
                {
                    AlfaPropDescriptor descr;

                    // Own calculated properties get their own descriptor type; in both cases
                    // method changes go to OnNodeMethodChanged.
                    if (aProp.IsCalculated)
                    {
                        descr = new CalculatedPropertyDescriptor(propGrid, aClass, aProp, MMManager);                        
                    }
                    else
                    {
                        descr = new AlfaPropDescriptor(propGrid, aClass, aProp, MMManager);
                    }

                    propGrid.SelectedObject = descr;
                    descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                    descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeMethodChanged);
                }
                else
                {
                    // For a property the class does not own, the class's local settings for that
                    // name are assigned to the property before its descriptor is built.
                    aProp.PropertyLocalSettings_DesignTime = aClass.GetCreatePropertyLocalSettings(aProp.Name);

                    AlfaPropDescriptor descr = new AlfaPropDescriptor(propGrid, aClass, aProp, MMManager);
                    propGrid.SelectedObject = descr;
                    descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                    descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeMethodChanged);
                }
            }
            else if (aNode.Tag is AlfaEnum)
            {
                AlfaEnum anEnum = (AlfaEnum)aNode.Tag;
                AlfaEnumDescriptor descr = new AlfaEnumDescriptor(propGrid, anEnum, MMManager);

                // From here on, the member tab is selected before the new object is set in the
                // grid.
                propGrid.SelectMemberTab();
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is AlfaEnumItem)
            {
                AlfaEnumItem anEnumItem = (AlfaEnumItem)aNode.Tag;
                // An enum item's node sits directly under its enum's node.
                AlfaEnum anEnum = (AlfaEnum)aNode.Parent.Tag;
                AlfaEnumItemDescriptor descr = new AlfaEnumItemDescriptor(propGrid, anEnum, anEnumItem, MMManager);

                propGrid.SelectMemberTab();
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is AlfaMMCulture)
            {
                AlfaMMCulture aCulture = (AlfaMMCulture)aNode.Tag;
                AlfaMMCultureDescriptor descr = new AlfaMMCultureDescriptor(propGrid, aCulture);

                propGrid.SelectMemberTab();
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is AlfaApiCulture)
            {
                AlfaApiCulture aCulture = (AlfaApiCulture)aNode.Tag;
                AlfaApiCultureDescriptor descr = new AlfaApiCultureDescriptor(propGrid, aCulture);

                propGrid.SelectMemberTab();
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is AlfaDbExtManager)
            {
                AlfaDbExtManager aDbExtManager = aNode.Tag as AlfaDbExtManager;
                AlfaDbExtManagerDescriptor descr = new AlfaDbExtManagerDescriptor(propGrid, aDbExtManager);

                propGrid.SelectMemberTab();
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                // As with properties, method changes of this descriptor go to OnNodeMethodChanged.
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeMethodChanged);
            }
            else if (aNode.Tag is AlfaDbView)
            {
                AlfaDbView aDbView = aNode.Tag as AlfaDbView;
                AlfaDbViewDescriptor descr = new AlfaDbViewDescriptor(propGrid, aDbView);

                propGrid.SelectMemberTab();
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo)
            {
                var aUsageInfo = (AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo)aNode.Tag;
                // An alias node's parent holds the alias collection, which the descriptor receives
                // with the alias.
                var aColUsageInfo = (AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageCollection)aNode.Parent.Tag;
                
                ColumnAliasClassPropertiesUsageDescriptor descr = new ColumnAliasClassPropertiesUsageDescriptor(propGrid, aUsageInfo, aColUsageInfo);

                propGrid.SelectMemberTab();
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }

            // A second chain of checks follows the first; a descriptor it sets replaces whatever
            // the first chain put in the grid.
            if (aNode.Tag is AlfaPropertyGroup)
            {
                AlfaPropertyGroup aPropGroup = (AlfaPropertyGroup)(aNode.Tag);
                AlfaPropGroupDescriptor descr = new AlfaPropGroupDescriptor(propGrid, aPropGroup, MMManager);

                propGrid.SelectMemberTab();
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ClassOperation)
            {
                ClassOperation anOperation = (ClassOperation)(aNode.Tag);
                // Operation nodes sit two levels below their class node. The cast uses as, so a
                // grandparent that is not a class yields null.
                AlfaClass anClass = aNode.Parent.Parent.Tag as AlfaClass;

                ClassOperationDescriptor descr = new ClassOperationDescriptor(propGrid, anClass, anOperation);

                propGrid.SelectMemberTab();
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if ((aNode.Tag is string) && GENERIC_OPERATIONS.Equals(aNode.Tag))
            {
                AlfaClass aClass = (AlfaClass)(aNode.Parent.Tag);


                AlfaClassOperationDescriptor descr = new AlfaClassOperationDescriptor(propGrid, aClass);

                propGrid.SelectMemberTab();
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }

    }
}
