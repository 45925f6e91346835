/*
 * Reacts to an edit of an explorer tree node, or of one of its properties in the grid, by finding
 * the model definition that owns the change, passing it to SetChanges, and rebuilding the affected
 * part of the tree where captions or structure may now be stale. The method first resets the
 * shared state object. It then takes the edited object from the property descriptor's owner or
 * from the node's Tag, renames that object when the node caption differs, and dispatches through
 * one long type-test chain. Most branches end by setting state.TreeChanged and pointing state.Node
 * at the node or root whose subtree was rebuilt, and the caller reads that state after the method
 * returns. Several branches work differently when bIsRootManager is false: they update only the
 * local node and move state and selection up the tree instead of rescanning whole collections.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.Expand
{
    public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
    {
        /// <summary>
        /// Обработка изменения дерева или его элементов или свойств
        /// </summary>
        /// <param name="aNode"></param>
        /// <param name="pd"></param>
        public override void OnNodeChanged(AlfaExplNode aNode, AlfaObjPropDescriptor pd)
        {
            // Для обработки необходимо сделать предварительную очистку
            state.Clear();
            // The reset runs before the null check, so even a call that returns early leaves state
            // cleared with GridChanged set. TreeChanged and Node are set only by the branches
            // below.
            state.GridChanged = true;

            // При отсутствии узла или если в Tag хранится пометка - то ничего не делаем
            if (aNode == null || aNode.Tag is string) return;
            // Запомним изменённый узел дерева
            state.Node = aNode;
            // The view manager holds the collections (Explorers, EditViews, Monitors, Wizards and
            // others) that the branches below look names up in or re-sort after a change.
            AlfaViewManager vm = this.ms.ViewManager;
            // Текущий объект
            object oObj = pd.Owner.BaseObject;
            // When the descriptor's owner is an IxviDexInfo, the node's Tag is used instead, so
            // the oObj-based tests below (workspace, visualization item, view, profile types) see
            // the tree object rather than that owner.
            if (oObj is IxviDexInfo) oObj = aNode.Tag;

            // The caption is compared after TrimEnd(" *"), so trailing marker characters shown on
            // the node do not count as a rename. Only a real difference calls RenameObject, with
            // the trimmed text.
            if (oObj is IDefAttributes obj && obj.Name != aNode.Text.TrimEnd(" *"))
                ExpandDesignerHelpers.RenameObject(this, obj, aNode.Text.TrimEnd(" *"));

            // This runs for any IIxviDexInfo object before dispatch, whichever branch handles the
            // node afterwards.
            if (oObj is IIxviDexInfo alfaObj) alfaObj.TechInfo.ChangeTechInfo();

            // Branches are tried in order and only the first match runs. Some test oObj and others
            // aNode.Tag, so an object that matches several tests is handled by the earliest one.
            if (aNode.Tag is AlfaAppEnvDef modelRoot)
            {
                SetChanges(modelRoot);
            }
            else if (aNode.Tag is AlfaAppDef menu)
            {
                // For a menu, RescanNodeNames starts from applRoot to refresh names for this
                // definition, and the node is then reselected. state.Node is set to applRoot, so
                // the whole application subtree becomes the refresh target.
                RescanNodeNames(applRoot, aNode.Tag);
                SelectNode(aNode);
                SetChanges(menu);
                state.TreeChanged = true;
                state.Node = applRoot;
                base.SelectedNode.EnsureVisible();
            }
            else if (aNode.Tag is AlfaExplorerDef explorer)
            {
                // An explorer node's parent must carry the AlfaAppDef whose Explorers list holds
                // explorer names as strings; a parent with any other tag makes this cast throw.
                AlfaAppDef menuRoot = (AlfaAppDef)aNode.Parent.Tag;
                // Walking backwards lets RemoveAt drop names that have no matching explorer in
                // vm.Explorers without skipping the element that slides into the freed slot. For
                // example, with names [A, X, B] and X missing, i runs 2, 1 (removes X), 0.
                for (int i = menuRoot.Explorers.Count - 1; i >= 0; i--)
                {
                    AlfaExplorerDef doubleExp3 = vm.Explorers.FindByName(menuRoot.Explorers[i]);
                    if (doubleExp3 == null) menuRoot.Explorers.RemoveAt(i);
                    continue;
                }

                // After pruning, the edited explorer's name is added only if it is absent, and the
                // list is sorted again. SetChanges is called on the menu only in that case.
                if (menuRoot.Explorers.IndexOf(explorer.Name) == -1)
                {
                    menuRoot.Explorers.Add(explorer.Name);
                    menuRoot.Explorers.Sort();
                    SetChanges(menuRoot);
                }

                // The cast yields null if the parent is not a TorlafenExplNode, and the loop below
                // would then throw; the parent is expected to be the group node.
                AlfaExplNode grpNode = aNode.Parent as AlfaExplNode;
                // RescanApplications rebuilds the group's children, so the old child nodes are
                // replaced. The loop then finds the new child whose Tag is the same explorer
                // instance (reference comparison) and selects it.
                this.RescanApplications(grpNode);
                for (int i0 = 0; i0 < grpNode.Nodes.Count; i0++)
                {
                    if (grpNode.Nodes[i0].Tag == explorer)
                    {
                        this.SelectNode(grpNode.Nodes[i0]);
                        break;
                    }
                    continue;
                }
                SetChanges(explorer);

                state.TreeChanged = true;
                // state.Node is the group node rather than the explorer node, so the refresh
                // covers the explorer's siblings as well.
                state.Node = grpNode;
                if (SelectedNode != null) SelectedNode.EnsureVisible();
            }
            else if (aNode.Tag is AlfaExplNodeDef menuItem)
            {
                this.RescanNodeNames(applRoot, aNode.Tag);

                this.SelectNode(aNode);
                this.SetChanges((AlfaObjectDef)aNode.Parent.Tag);

                SelectedNode.EnsureVisible();
            }
            else if (oObj is AlfaWorkSpaceDef temp)
            {
                // The node caption is put back to the workspace's current Name, dropping the text
                // typed into the node. A Tag that is an AlfaViewEntry receives the same name, and
                // RescanWorkSpaceNode then rebuilds this node with false as its second argument.
                string sNewName = aNode.Text;
                string sOldName = temp.Name;
                aNode.Text = sOldName;
                if (aNode.Tag is AlfaViewEntry entry) entry.Name = sOldName;
                SetChanges(temp);
                RescanWorkSpaceNode(aNode, false);
                state.TreeChanged = true;
                state.Node = aNode;
                if (SelectedNode != null) SelectedNode.EnsureVisible();
            }
            else if (oObj is VisualizationItem visTemp)
            {
                string sNewName = aNode.Text;
                string sOldName = visTemp.Name;
                // The caption is reverted to the item's Name only when the two differ.
                if (sNewName != sOldName) aNode.Text = sOldName;
                // Only a change to the Group property rebuilds the whole visualization item tree
                // and retargets state to visualizationRoot. Any other property only passes visTemp
                // to SetChanges.
                if (pd.Name == "Group")
                {
                    CreateVisualizationItemsTree(visTemp);
                    state.TreeChanged = true;
                    state.Node = visualizationRoot;
                }
                SetChanges(visTemp);
            }
            else if (oObj is AlfaViewDef tempView)
            {
                // A view nested anywhere under a selector node is saved through that selector. The
                // method then returns without touching the view's caption or any view list.
                var selector = FindParentNodeByType(aNode, typeof(AlfaSelectorDef));
                if (selector != null)
                {
                    SetChanges((AlfaSelectorDef)selector.Tag);
                    return;
                }
                SetChanges(tempView);
                string sNewName = aNode.Text;
                string sOldName = tempView.Name;
                // The caption is restored to the view's Name before the type-specific handling
                // below.
                aNode.Text = sOldName;
                switch (tempView.Type)
                {
                    case AlfaViewDef.Types.InstanceEditor:
                        // Outside the root manager the view is neither re-sorted nor rescanned.
                        // Because state.Node was set to aNode at the start, state.Node becomes
                        // aNode's parent and the selection moves to aNode's grandparent.
                        if (!bIsRootManager)
                        {
                            state.TreeChanged = true;
                            state.Node = (AlfaExplNode)state.Node.Parent;
                            SelectedNode = (AlfaExplNode)this.state.Node.Parent;
                            return;
                        }
                        // EditViews is sorted before RescanEditViews rebuilds the tree, so the
                        // rebuilt nodes follow the sorted order.
                        vm.EditViews.Sort();
                        // A rescan happens in two cases: the view sits directly under editViewRoot
                        // but now has a non-empty Group, or it sits under a group node (a node
                        // whose Tag is the group name as a string) that no longer matches the
                        // view's Group. For example, parent tag "A" with Group "B" triggers a
                        // rescan.
                        if (aNode.Parent == editViewRoot && tempView.Group != "") RescanEditViews(tempView);
                        else
                        {
                            if (aNode.Parent.Tag is string && aNode.Parent.Tag.ToString() != tempView.Group)
                            {
                                RescanEditViews(tempView);
                            }
                        }
                        state.TreeChanged = true;
                        state.Node = editViewRoot;
                        if (SelectedNode != null) SelectedNode.EnsureVisible();
                        break;
                    case AlfaViewDef.Types.CustomEditor:
                        // Custom editors follow the same steps as instance editors, using
                        // vm.CustomEditors, customEditorRoot and RescanCustomEditors.
                        if (!bIsRootManager)
                        {
                            state.TreeChanged = true;
                            state.Node = (AlfaExplNode)state.Node.Parent;
                            SelectedNode = (AlfaExplNode)this.state.Node.Parent;
                            return;
                        }
                        vm.CustomEditors.Sort();
                        if (aNode.Parent == customEditorRoot && tempView.Group != "") RescanCustomEditors(tempView);
                        else
                        {
                            if (aNode.Parent.Tag is string && aNode.Parent.Tag.ToString() != tempView.Group)
                            {
                                RescanCustomEditors(tempView);
                            }
                        }
                        state.TreeChanged = true;
                        state.Node = customEditorRoot;
                        if (SelectedNode != null) SelectedNode.EnsureVisible();
                        break;
                    default:
                        // Other view types only re-sort vm.Views and set no tree flags.
                        vm.Views.Sort();
                        break;
                }
            }
            // Если выбран профиль и его имя переименовали, то переименовать только узлы оберток для этого профиля
            else if (oObj is ObjectProfileDef)
            {
                // A profile node's parent carries one of two owners. An object view definition
                // gets the change, and this profile node is rebuilt and reselected. A cockpit's
                // own parent node carries the object view definition; in that case the rebuild
                // starts from the cockpit node and TreeChanged stays unset.
                AlfaExplNode grpNode = aNode.Parent as AlfaExplNode;
                if (grpNode.Tag is AlfaObjectViewDef def)
                {
                    SetChanges(def);
                    RescanProfileNode(aNode, def);
                    SelectNode(aNode);
                    state.TreeChanged = true;
                }
                else if (grpNode.Tag is AlfaObjectCockpitDef cockDef)
                {
                    AlfaObjectViewDef objDef = (AlfaObjectViewDef)grpNode.Parent.Tag;
                    SetChanges(objDef);
                    RescanProfileNode(grpNode, objDef);
                }
            }
            else if (oObj is ProfileGroupDef)
            {
                aNode.Text = ((ProfileGroupDef)oObj).Caption;
                // The owning definition is looked up two levels above the group node, or three
                // when the grandparent is a view entry node. Its type then decides whether the
                // object view is taken directly or from the cockpit's parent node.
                AlfaExplNode grpNode = aNode.Parent.Parent as AlfaExplNode;
                if (grpNode.Tag is AlfaViewEntry)
                {
                    grpNode = aNode.Parent.Parent.Parent as AlfaExplNode;
                }
                if (grpNode.Tag is AlfaObjectViewDef def)
                {
                    SetChanges(def);
                    RescanProfileGroupNode(aNode, (ProfileGroupDef)oObj, oObj);
                }
                else if (grpNode.Tag is AlfaObjectCockpitDef cockDef)
                {
                    AlfaObjectViewDef objDef = (AlfaObjectViewDef)grpNode.Parent.Tag;
                    SetChanges(objDef);
                    RescanProfileGroupNode(aNode, (ProfileGroupDef)oObj, oObj);
                }
            }
            else if (oObj is ProfilePropertyDef)
            {
                // For a profile property, the owner is looked up at the grandparent, or one level
                // higher when the grandparent is a profile group or view entry. Only SetChanges is
                // called; nothing is rebuilt.
                aNode.Text = ((ProfileEntryDef)oObj).Caption;
                AlfaExplNode grpNode = aNode.Parent.Parent as AlfaExplNode;
                if (grpNode.Tag is ProfileGroupDef || grpNode.Tag is AlfaViewEntry)
                {
                    grpNode = grpNode.Parent as AlfaExplNode;
                }
                if (grpNode.Tag is AlfaObjectViewDef def)
                {
                    SetChanges(def);
                }
                else if (grpNode.Tag is AlfaObjectCockpitDef cockDef)
                {
                    AlfaObjectViewDef objDef = (AlfaObjectViewDef)grpNode.Parent.Tag;
                    SetChanges(objDef);
                }
            }
            else if (aNode.Tag is AlfaViewEntry ve)
            {
                if (!string.IsNullOrEmpty(ve.ConfigName))
                {
                    // With ConfigName set, the caption becomes Name, an underscore, and Caption,
                    // or ConfigName when Caption is empty. For example, Name "Main", Caption ""
                    // and ConfigName "Cfg" give "Main_Cfg". Without a ConfigName the caption is
                    // left unchanged.
                    string cap = !string.IsNullOrEmpty(ve.Caption) ? ve.Caption : ve.ConfigName;
                    aNode.Text = ve.Name + "_" + cap;
                }
                // An entry that belongs to a workspace or to a graphic view marks that owner as
                // changed; a null lookup result is skipped.
                if (IsViewEntryWorkspace(aNode))
                {
                    AlfaWorkSpaceDef workspace = GetWorkspace(aNode);
                    if (workspace != null) SetChanges(workspace);
                }
                else
                {
                    if (IsViewEntryGraphicView(aNode))
                    {
                        AlfaViewDef viewDef = GetGraphicView(aNode);
                        if (viewDef != null) SetChanges(viewDef);
                    }
                }
                // The parent node is then checked for further owners, and the first matching test
                // wins. The last two tests fall back to the workspace found from the parent node,
                // or from this node when the entry is flagged IsWorkspace.
                AlfaExplNode grpNode = aNode.Parent as AlfaExplNode;
                if (grpNode.Tag is AlfaObjectViewDef def)
                {
                    SetChanges(def);
                }
                else if (grpNode.Tag is AlfaObjectCockpitDef cockDef)
                {
                    AlfaObjectViewDef objDef = (AlfaObjectViewDef)grpNode.Parent.Tag;
                    SetChanges(objDef);
                }
                else if (grpNode.Tag is AlfaExplNodeDef tag)
                {
                    SetChanges((AlfaObjectDef)grpNode.Parent.Tag);
                }
                else if (this.IsViewEntryWorkspace(grpNode))
                {
                    AlfaWorkSpaceDef workspace = this.GetWorkspace(grpNode);
                    SetChanges(workspace);
                }
                else if (ve.IsWorkspace)
                {
                    AlfaWorkSpaceDef workspace = this.GetWorkspace(aNode);
                    SetChanges(workspace);
                }

            }
            else if (aNode.Tag is AlfaVisibilityRule visibilityRule)
            {
                // A visibility rule's parent node must carry the AlfaViewDef. The caption is
                // refreshed from the rule's Name after SetChanges.
                AlfaViewDef viewDef = (AlfaViewDef)aNode.Parent.Tag;
                SetChanges(viewDef);
                aNode.Text = visibilityRule.Name;
            }
            else if (aNode.Tag is AlfaClassPropSettings propEntry)
            {
                // A property settings entry sits two levels below its AlfaClassSettings node.
                // BuildClassSettingsPropsNode rebuilds that node's property list around propEntry.
                AlfaClassSettings classSettings = aNode.Parent.Parent.Tag as AlfaClassSettings;
                SetChanges(classSettings);
                this.BuildClassSettingsPropsNode((AlfaExplNode)aNode.Parent.Parent, propEntry);
                // After the rebuild, the caption is copied from whichever node is now selected;
                // when nothing is selected the caption stays as it was.
                if (aNode != null && base.SelectedNode != null)
                {
                    aNode.Text = base.SelectedNode.Text;
                }
            }
            else if (aNode.Tag is AlfaClassSettings)
            {
                AlfaClassSettings classSettings = (AlfaClassSettings)aNode.Tag;
                string sClassName = classSettings.ClassName;
                if (classSettings.Stereotype != "")
                    sClassName = sClassName + ":" + classSettings.Stereotype;
                aNode.Text = classSettings.Name;
                SetChanges((AlfaClassSettings)aNode.Tag);
                // The descriptor shown in the grid before the rescan is kept so that its layout
                // can be carried over to the descriptor shown afterwards.
                AlfaObjDescriptor curPrevObjDesc = null;
                if (base.Grid.SelectedObject is AlfaObjDescriptor)
                {
                    curPrevObjDesc = base.Grid.SelectedObject as AlfaObjDescriptor;
                }
                // A change to IsDefault rebuilds the whole class settings tree; any other property
                // rebuilds only this node.
                if (pd.Name == "IsDefault")
                {
                    RescanClassSettingsTree(classSettings);
                }
                else
                {
                    RescanClassSettingsNode(aNode, classSettings);
                }
                base.SelectedNode.EnsureVisible();
                AlfaObjDescriptor curObjDesc = null;
                if (base.Grid.SelectedObject is AlfaObjDescriptor)
                {
                    curObjDesc = base.Grid.SelectedObject as AlfaObjDescriptor;
                }
                // Layout is copied only when both descriptors exist and share TemplateClassName.
                // Every member and method category value is written into the new descriptor under
                // the same key. Each member's IsExpanded is copied to the new member of the same
                // name when both are AlfaObjPropDescriptor, and members missing from the new
                // descriptor are skipped.
                if (curPrevObjDesc != null && curObjDesc != null && curPrevObjDesc.TemplateClassName == curObjDesc.TemplateClassName)
                {
                    foreach (string categ in curPrevObjDesc.MemberCategories.Keys)
                    {
                        curObjDesc.MemberCategories[categ] = curPrevObjDesc.MemberCategories[categ];
                    }
                    foreach (string kcateg in curPrevObjDesc.MethodCategories.Keys)
                    {
                        curObjDesc.MethodCategories[kcateg] = curPrevObjDesc.MethodCategories[kcateg];
                    }
                    for (int i = 0; i < curPrevObjDesc.Members.Count; i++)
                    {
                        PropertyDescriptor specPd1 = curPrevObjDesc.Members[i];
                        PropertyDescriptor specPd2 = curObjDesc.FindMember(specPd1.Name);
                        if (specPd2 != null && specPd1 is AlfaObjPropDescriptor && specPd2 is AlfaObjPropDescriptor)
                        {
                            ((AlfaObjPropDescriptor)specPd2).IsExpanded = ((AlfaObjPropDescriptor)specPd1).IsExpanded;
                        }
                    }
                }
            }
            else if (aNode.Tag is AlfaViewScheme)
            {
                var viewScheme = (AlfaViewScheme)aNode.Tag;
                // Only a change to Name puts the caption back to the scheme's Name. The icon and
                // SetChanges below apply to every property.
                if (pd.Name == "Name")
                {
                    string sOldName = viewScheme.Name;
                    string sNewName = aNode.Text;
                    aNode.Text = viewScheme.Name;
                }
                // The icon name is "ViewScheme", followed by the string form of Accessibility,
                // followed by ".png".
                aNode.Picture = "ViewScheme" + viewScheme.Accessibility + ".png";
                SetChanges(viewScheme);
            }
            else if (aNode.Tag is AlfaPresentationDef ppDef)
            {
                // A presentation that is not under a view node is a standalone definition. It is
                // saved itself, and when CompareTag() returns false the presentation list is
                // re-sorted and rebuilt from presentationRoot. Inside a view, the owning view
                // definition is saved and only this presentation's node is rebuilt.
                AlfaExplNode viewNode = GetViewNode(aNode);
                if (viewNode == null)
                {
                    SetChanges(ppDef);

                    if (!ppDef.CompareTag())
                    {
                        vm.Presentations.Sort();
                        RescanPresentationObjects(ppDef);
                        state.TreeChanged = true;
                        state.Node = presentationRoot;
                        if (SelectedNode != null) SelectedNode.EnsureVisible();
                    }
                }
                else
                {
                    AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                    SetChanges(viewDef);

                    RescanPresentationObjectNode(aNode, ppDef);
                    state.TreeChanged = true;
                    state.Node = aNode;
                }
            }
            else if (aNode.Tag is AlfaPresentationItemDef pItemDef)
            {
                // An item's owner is the enclosing presentation object node, whose Tag must be an
                // AlfaPresentationDef. The change goes to that presentation, or to the view when
                // the item lies under a view node, and the rebuild starts from the presentation
                // node.
                AlfaExplNode ppNode = GetPresentationObjectNode(aNode);
                AlfaPresentationDef ownerDef = (AlfaPresentationDef)ppNode.Tag;

                AlfaExplNode viewNode = GetViewNode(aNode);
                if (viewNode == null)
                {
                    SetChanges(ownerDef);
                }
                else
                {
                    AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                    SetChanges(viewDef);
                }
                RescanPresentationObjectNode(ppNode, pItemDef);
                state.TreeChanged = true;
                state.Node = ppNode;
            }
            else if (aNode.Tag is AlfaButton)
            {
                // A button under a presentation object is handled like a presentation item.
                // Otherwise it is looked up under a content area node, whose object view gets the
                // change and whose node is rebuilt around the button. For a button under neither,
                // nothing further happens.
                AlfaExplNode ppNode = GetPresentationObjectNode(aNode);
                if (ppNode != null)
                {
                    AlfaPresentationDef ownerDef = GetPresentationObjectFromNode(aNode);
                    AlfaButton button = (AlfaButton)aNode.Tag;

                    AlfaExplNode viewNode = GetViewNode(aNode);
                    if (viewNode == null)
                    {
                        SetChanges(ownerDef);
                    }
                    else
                    {
                        AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                        SetChanges(viewDef);
                    }
                    RescanPresentationObjectNode(ppNode, button);
                    state.TreeChanged = true;
                    state.Node = ppNode;
                }
                else
                {
                    ppNode = GetContentAreaNode(aNode);
                    if (ppNode != null)
                    {
                        AlfaObjectViewDef aView = (AlfaObjectViewDef)ppNode.Tag;
                        AlfaButton button = (AlfaButton)aNode.Tag;
                        SetChanges(aView);
                        PresentationModelDesignerHelpers.RescanContentAreaNode(this, ppNode, button);
                    }
                }
            }
            else if (aNode.Tag is AlfaStateMonitorDef stDef)
            {
                aNode.Text = stDef.Name;
                SetChanges(stDef);

                // After SetChanges, a false result from CompareTag() re-sorts vm.Monitors and
                // rebuilds the monitor list from monitorRoot. The same pattern is used below for
                // XML objects, text templates and wizards.
                if (!stDef.CompareTag())
                {
                    vm.Monitors.Sort();
                    RescanMonitors(stDef);
                    state.TreeChanged = true;
                    state.Node = monitorRoot;
                    if (SelectedNode != null) SelectedNode.EnsureVisible();
                }
            }
            else if (aNode.Tag is AlfaStateMonitorItemDef stItemDef)
            {
                aNode.Text = stItemDef.Name;
                // A monitor item's caption follows its Name. The change and the same CompareTag
                // check go to the monitor carried by the parent node.
                AlfaStateMonitorDef monitorDef = (AlfaStateMonitorDef)aNode.Parent.Tag;
                SetChanges(monitorDef);

                if (!monitorDef.CompareTag())
                {
                    vm.Monitors.Sort();
                    RescanMonitors(monitorDef);
                    state.TreeChanged = true;
                    state.Node = monitorRoot;
                    if (SelectedNode != null) SelectedNode.EnsureVisible();
                }
            }
            else if (aNode.Tag is AlfaSolutionManagerDef solutionManagerDef)
            {
                // For solution manager and GUI scheme nodes, the caption is refreshed and the node
                // is made the selection before SetChanges.
                aNode.Text = ((AlfaSolutionManagerDef)aNode.Tag).Name;
                base.SelectedNode = aNode;
                SetChanges(((AlfaSolutionManagerDef)aNode.Tag));
            }
            else if (aNode.Tag is AlfaGuiScheme guiScheme)
            {
                aNode.Text = ((AlfaGuiScheme)aNode.Tag).Name;
                // The picture name is "GuiScheme_" followed by the lower-cased string form of
                // Accessibility.
                aNode.Picture = "GuiScheme_" + ((AlfaGuiScheme)aNode.Tag).Accessibility.ToString().ToLower();
                base.SelectedNode = aNode;
                SetChanges(((AlfaGuiScheme)aNode.Tag));
            }
            else if (aNode.Tag is AlfaXmlObject xmlObj)
            {
                SetChanges(xmlObj);

                if (!xmlObj.CompareTag())
                {
                    vm.XmlObjects.Sort();
                    RescanXmlObjects(xmlObj);
                    state.TreeChanged = true;
                    state.Node = xmlObjectRoot;
                    if (SelectedNode != null) SelectedNode.EnsureVisible();
                }
            }
            else if (aNode.Tag is AlfaObjectViewDef contentArea)
            {
                // Формирование узла повторно
                string sCaption = contentArea.Name;
                // There are three outcomes. A caption that differs from Name is only corrected.
                // With a matching caption outside the root manager, the node is just flagged for
                // refresh. In the root manager, the content area node is rebuilt with no button
                // passed.
                if (aNode.Text != sCaption)
                {
                    aNode.Text = sCaption;
                }
                else if (!(bIsRootManager))
                {
                    state.TreeChanged = true;
                    state.Node = aNode;
                }
                else
                {
                    PresentationModelDesignerHelpers.RescanContentAreaNode(this, aNode, null);
                    state.TreeChanged = true;
                    state.Node = aNode;
                    if (SelectedNode != null) SelectedNode.EnsureVisible();
                }

                SetChanges(contentArea);

                // In the root manager, a false result from CompareTag() re-sorts vm.ObjectViews
                // and rebuilds from _contentAreaRoot, replacing the state.Node set just above.
                if (!contentArea.CompareTag() && bIsRootManager)
                {
                    vm.ObjectViews.Sort();
                    RescanObjectViews(contentArea);
                    state.TreeChanged = true;
                    state.Node = _contentAreaRoot;
                    if (SelectedNode != null) SelectedNode.EnsureVisible();
                }
            }
            else if (aNode.Tag is AlfaObjectCockpitDef objectCockipit)
            {
                // Формирование узла повторно
                string sCaption = objectCockipit.Name;
                // A caption that differs from the cockpit's Name is only corrected; otherwise the
                // cockpit node is rebuilt. In both cases the change goes to the object view
                // carried by the parent node.
                if (aNode.Text != sCaption)
                {
                    aNode.Text = sCaption;
                }
                else
                {
                    PresentationModelDesignerHelpers.RescanObjectCockpitNode(this, aNode, objectCockipit);
                }

                AlfaObjectViewDef parentEntry = (AlfaObjectViewDef)aNode.Parent.Tag;
                SetChanges(parentEntry);
            }
            else if (aNode.Tag is AlfaObjectCockpitViewEntry viewEntry)
            {
                // A cockpit view entry sits two levels below the object view that owns it.
                AlfaObjectViewDef parentEntry = (AlfaObjectViewDef)aNode.Parent.Parent.Tag;
                SetChanges(parentEntry);
            }
            else if (aNode.Tag is AlfaTextTemplate)
            {
                var oo = (AlfaTextTemplate)aNode.Tag;
                SetChanges(oo);

                if (!oo.CompareTag())
                {
                    vm.TextTemplates.Sort();
                    RescanTextTemplates(oo);
                    state.TreeChanged = true;
                    state.Node = textTemplateRoot;
                    if (SelectedNode != null) SelectedNode.EnsureVisible();
                }
            }
            else if (aNode.Tag is AlfaLocaleTextTemplate)
            {
                // Locale templates and queries are saved through the AlfaTextTemplate carried by
                // the parent node, after their caption is refreshed.
                AlfaTextTemplate oo = (AlfaTextTemplate)aNode.Parent.Tag;
                aNode.Text = ((AlfaLocaleTextTemplate)aNode.Tag).DisplayName;
                SetChanges(oo);
            }
            else if (aNode.Tag is AlfaTextTemplateQuery)
            {
                AlfaTextTemplate oo = (AlfaTextTemplate)aNode.Parent.Tag;
                aNode.Text = ((AlfaTextTemplateQuery)aNode.Tag).Name;
                SetChanges(oo);
            }
            else if (aNode.Tag is AlfaWizardDef)
            {
                AlfaWizardDef waiDef = (AlfaWizardDef)aNode.Tag;
                SetChanges(waiDef);

                if (!waiDef.CompareTag())
                {
                    // Outside the root manager, a wizard change only updates this caption, moves
                    // state.Node to aNode's parent and moves the selection to its grandparent, as
                    // for views above.
                    if (!(bIsRootManager))
                    {
                        state.TreeChanged = true;
                        string newName = waiDef.Name;
                        aNode.Text = newName;
                        state.Node = (AlfaExplNode)state.Node.Parent;
                        SelectedNode = (AlfaExplNode)this.state.Node.Parent;
                        return;
                    }
                    vm.Wizards.Sort();
                    RescanWizards(waiDef);
                    state.TreeChanged = true;
                    state.Node = wizardRoot;
                    if (SelectedNode != null) SelectedNode.EnsureVisible();
                }
            }
            else if (aNode.Tag is AlfaWizardStep step)
            {
                // Wizard parts are saved through the wizard found by GetWizardNode, whose Tag must
                // be an AlfaWizardDef.
                AlfaWizardDef oo = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                SetChanges(oo);
                aNode.Text = step.Name;
                // Only a change to the Steps property discards this step's child nodes and
                // rebuilds them; any other property only refreshes the caption.
                if (pd.Name.Equals("Steps"))
                {
                    aNode.Nodes.Clear();
                    RescanWizardStepNode(aNode, step, step);
                    state.TreeChanged = true;
                    state.Node = aNode;
                }
            }
            else if (aNode.Tag is AlfaWizardCheck check)
            {
                AlfaWizardDef oo = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                SetChanges(oo);
                // Check, condition and action captions come from each object's ToString.
                aNode.Text = check.ToString();
            }
            else if (aNode.Tag is AlfaWizardCondition condition1)
            {
                AlfaWizardDef oo = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                SetChanges(oo);
                aNode.Text = condition1.ToString();
            }
            else if (aNode.Tag is AlfaWizardAction action1)
            {
                AlfaWizardDef oo = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                SetChanges(oo);
                aNode.Text = action1.ToString();
            }
            else if (aNode.Tag is AlfaWizardActionArray actionArray)
            {
                AlfaWizardDef oo = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                AlfaWizardStep stepTemp = (AlfaWizardStep)aNode.Parent.Tag;
                // The node's Tag is rebound to the parent step's collection that matches the
                // array's EventType: StepEntered selects PreActions, StepExited selects
                // PostActions, and any other value selects CancelActions. The rebinding happens
                // before the node's actions are rescanned.
                if (actionArray.EventType == WizardActionEventType.StepEntered) aNode.Tag = stepTemp.PreActions;
                else if (actionArray.EventType == WizardActionEventType.StepExited)
                    aNode.Tag = stepTemp.PostActions;
                else aNode.Tag = stepTemp.CancelActions;
                SetChanges(oo);
                RescanWizardStepActions(aNode);
                state.TreeChanged = true;
            }
            else if (aNode.Tag is AlfaWizardConditionArray)
            {
                AlfaWizardDef oo = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                AlfaWizardStep stepTemp = (AlfaWizardStep)aNode.Parent.Tag;
                // A condition array always rebinds to the step's PreConditions before its node is
                // rebuilt.
                aNode.Tag = stepTemp.PreConditions;
                SetChanges(oo);
                RescanWizardStepConditions(aNode, null);
                state.TreeChanged = true;
            }
            else if (aNode.Tag is AlfaWizardCheckArray)
            {
                AlfaWizardDef oo = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                AlfaWizardStep stepTemp = (AlfaWizardStep)aNode.Parent.Tag;
                // A check array always rebinds to the step's CheckEntries before its node is
                // rebuilt.
                aNode.Tag = stepTemp.CheckEntries;
                SetChanges(oo);
                RescanWizardStepCheckEntries(aNode);
                state.TreeChanged = true;
            }
            else if (aNode.Tag is AlfaSelectorDef)
            {
                AlfaSelectorDef selDef = (AlfaSelectorDef)aNode.Tag;
                aNode.Text = selDef.Name;
                SetChanges(selDef);
            }
            else if (aNode.Tag is AlfaSelectorClassEntry)
            {
                // A selector class entry is saved through the selector on its parent node, and its
                // caption is its ClassName.
                AlfaSelectorDef selDef = (AlfaSelectorDef)aNode.Parent.Tag;
                aNode.Text = ((AlfaSelectorClassEntry)(aNode.Tag)).ClassName;
                SetChanges(selDef);
            }
            else if (aNode.Tag is SecondaryViewDef)
            {
                SecondaryViewDef secViewDef = (SecondaryViewDef)aNode.Tag;
                aNode.Text = secViewDef.Name;
                // A secondary view's change goes to its PrimaryDef taken as an AlfaViewDef. It
                // also goes to the enclosing object view, or, when there is none, to the enclosing
                // wizard if one is found.
                AlfaViewDef primaryViewDef = secViewDef.PrimaryDef as AlfaViewDef;
                SetChanges(primaryViewDef);

                AlfaObjectViewDef ove = this.GetParentObjectView(aNode);
                if (ove != null)
                {
                    SetChanges(ove);
                }
                else
                {
                    AlfaExplNode wizardNode = this.GetWizardNode(aNode);
                    if (wizardNode != null)
                    {
                        // Если редактор вызывается из редактора мастера, то указания на необходимость изменения дерева не требуется
                        AlfaWizardDef wiz = wizardNode.Tag as AlfaWizardDef;
                        if (wiz != null)
                        {
                            SetChanges(wiz);
                        }
                    }
                }
            }
            else if (aNode.Tag is AlfaConditionDef cond)
            {
                // A condition definition is saved, the condition list is rebuilt around cond, and
                // state is pointed at conditionRoot.
                SetChanges(cond);
                RescanConditions(cond);
                state.TreeChanged = true;
                state.Node = conditionRoot;
            }
        }
    }
}
