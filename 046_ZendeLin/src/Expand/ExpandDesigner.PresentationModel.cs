/*
 * Implements the delete command of the presentation model designer's explorer tree. CmDelete picks
 * a branch by the type of the selected node's Tag and removes that object from its owner. The
 * owner is either a collection on the view manager read through ms, or a definition found in the
 * Tag of the parent or grandparent node, so the tree shape has to match the model. It then marks
 * the owner as changed, updates the tree by removing the node or rescanning a subtree, and moves
 * the selection, usually to the parent node. Selector definitions and content repository entries
 * go to the two private helpers below.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections;
using PrideRen;
using PrideRen.Expand;
using QuanoLix;
using System;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace ZendeLin.Expand
{
    public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
    {
        /// <summary>
        /// Deletes the model element behind the selected tree node. The branch is chosen by the
        /// runtime type of the node's Tag, so a type must be tested before any type it derives
        /// from; TorlafenViewEntry subtypes such as content repository entries are therefore
        /// checked ahead of the plain TorlafenViewEntry branch. Every failure inside the branches
        /// is caught and recorded in state rather than thrown to the caller.
        /// </summary>
        public void CmDelete(PresentationEvent ev)
        {
            string aCmd = (string)ev.XmlAttributes["cmd"];
            // The state is reset first, so after the call it holds only an error raised by this
            // delete; an early return leaves it empty.
            state.Clear();
            // With no selection, or a node that carries no model object, nothing is deleted and no
            // error is recorded.
            if (this.SelectedNode == null || this.SelectedNode.Tag == null) return;
            try
            {
                AlfaExplNode node = this.SelectedNode;
                // Many branches below dereference pNode or cast its Tag, so they assume the
                // selected node sits under a TorlafenExplNode parent with the expected owner type
                // as its Tag.
                AlfaExplNode pNode = node.Parent as AlfaExplNode;
                // Top-level definitions are owned by this view manager, and most branches both
                // drop them from its typed collection and call RemoveObject on it.
                AlfaViewManager view = ms.ViewManager;
                if (node.Tag is AlfaAppDef)
                {
                    AlfaAppDef app = (AlfaAppDef)node.Tag;
                    ((IList)view.Applications).RemoveObject(app);
                    // The application is marked as changed before the tree node goes and before
                    // the view manager drops it.
                    SetChanges(app);
                    pNode.Nodes.Remove(node);
                    view.RemoveObject(app);
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaExplorerDef)
                {
                    AlfaExplorerDef explorer = (AlfaExplorerDef)node.Tag;
                    view.Explorers.RemoveObject(explorer);
                    // Applications refer to explorers by name, so the name is removed from every
                    // application's Explorers list and every application is marked as changed,
                    // whether or not it listed the explorer.
                    for (int i = 0; i < view.Applications.Count; i++)
                    {
                        view.Applications[i].Explorers.Remove(explorer.Name);
                        SetChanges(view.Applications[i]);
                    }
                    pNode.Nodes.Remove(node);
                    // The applications subtree is rebuilt from the model so that no application
                    // node still shows the deleted explorer.
                    RescanApplications(applRoot);
                    view.RemoveObject(explorer);
                    SelectNode(pNode);
                 }
                else if (node.Tag is AlfaExplNodeDef)
                {
                    AlfaExplNodeDef aNode = (AlfaExplNodeDef)this.SelectedNode.Tag;
                    AlfaExplorerDef explDef = (AlfaExplorerDef)pNode.Tag;

                    explDef.Nodes.RemoveObject(aNode);
                    // The node definition's back reference to its explorer is cleared after
                    // removal; the tree node itself is not removed here but disappears when
                    // RescanExplorers rebuilds the explorer subtree.
                    aNode.Explorer = null;
                    RescanExplorers(applRoot, explDef);
                    SelectNode(pNode);
                    SetChanges(explDef);
                }
                else if (node.Tag is AlfaObjectCockpitViewEntry)
                {
                    AlfaObjectCockpitViewEntry entry = (AlfaObjectCockpitViewEntry)node.Tag;
                    ((AlfaObjectCockpitDef)pNode.Tag).Entries.RemoveObject(entry);
                    // The cockpit entry's node sits under the cockpit node, whose parent node
                    // carries the object view, so the change is recorded on that grandparent
                    // object view.
                    AlfaObjectViewDef viewDef = (AlfaObjectViewDef)(pNode.Parent.Tag);
                    SetChanges(viewDef);
                    node.Remove();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(node))
                {
                    // GetWorkspace is called with the node before CmDeleteWorkSpace, which takes
                    // no argument; its return value is not used here.
                    GetWorkspace(node);
                    CmDeleteWorkSpace();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaViewDef || IsViewEntryGraphicView(node))
                {
                    // The view type decides the deletion path: instance and custom editors share
                    // one helper, widgets are deleted as view entries with the node, and graphic
                    // views have their own helper. Any other type deletes nothing, but the
                    // selection still moves to the parent.
                    switch (GetGraphicView(node).Type)
                    {
                        case AlfaViewDef.Types.InstanceEditor:
                        case AlfaViewDef.Types.CustomEditor:
                            CmDeleteEditorView();
                            break;
                        case AlfaViewDef.Types.Widget:
                            CmDeleteViewEntry(node);
                            break;
                        case AlfaViewDef.Types.GraphicView:
                            CmDeleteGraphicView();
                            break;
                    }
                    SelectNode(pNode);
                }
                else if (IsContentRepositoryEntry(node))
                {
                    AlfaViewEntry viewEntry = (AlfaViewEntry)node.Tag;
                    CmDeleteContentRepositoryEntry(node);
                    SelectNode(pNode);
                    // After reselecting the parent, the tree is scrolled so that the newly
                    // selected node is shown.
                    SelectedNode.EnsureVisible();
                }
                else if (node.Tag is AlfaViewEntry)
                {
                    AlfaViewEntry viewEntry = (AlfaViewEntry)node.Tag;
                    CmDeleteViewEntry(node);
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaVisibilityRule)
                {
                    AlfaVisibilityRule entry = (AlfaVisibilityRule)node.Tag;
                    AlfaViewDef viewDef = (AlfaViewDef)pNode.Tag;
                    viewDef.ControlVisibilityRules.RemoveObject(entry);
                    node.Remove();
                    SetChanges(viewDef);
                    SelectNode(pNode);
                }            
                else if (node.Tag is AlfaClassPropSettings)
                {
                    AlfaClassPropSettings aClassProp = (AlfaClassPropSettings)node.Tag;
                    // The property node sits one grouping node below the class settings node, so
                    // the owner is read from the grandparent's Tag.
                    AlfaClassSettings aClassSettings = (AlfaClassSettings)node.Parent.Parent.Tag;
                    
                    aClassSettings.Properties.Remove(aClassProp);
                    SetChanges(aClassSettings);
                    node.Remove();
                    SetChanges();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaClassSettings)
                {
                    AlfaClassSettings aClassSettings = (AlfaClassSettings)this.SelectedNode.Tag;

                    // When the default settings for a class are deleted, the first other settings
                    // in ClassSettingsArray with the same ClassName and Stereotype become the
                    // default. For example, if A (default), B and C share both values, deleting A
                    // sets B.IsDefault, renames B's node to "B *", and the loop stops, so C stays
                    // unchanged. If no other entry matches, none becomes the default.
                    if (aClassSettings.IsDefault)
                    {
                        for (int i = 0; i < view.ClassSettingsArray.Count; i++)
                        {
                            AlfaClassSettings aDef = view.ClassSettingsArray[i];
                            if (aDef != aClassSettings && aDef.ClassName == aClassSettings.ClassName && aDef.Stereotype == aClassSettings.Stereotype)
                            {
                                aDef.IsDefault = true;
                                view.ChangeObject(aDef);
                                AlfaExplNode defNode = FindNode(classSettingsRoot, aDef);
                                // The promoted entry may have no node under classSettingsRoot, in
                                // which case only the model is updated.
                                if (defNode != null)
                                    defNode.Text = aDef.Name + " *";
                                
                                break;
                            }
                        }
                    }
                    
                    view.ClassSettingsArray.RemoveObject(aClassSettings);
                    view.RemoveObject(aClassSettings);
                    node.Remove();
                    SetChanges();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaViewScheme)
                {
                    AlfaViewScheme aViewScheme = (AlfaViewScheme)this.SelectedNode.Tag;

                    view.ViewSchemes.RemoveObject(aViewScheme);
                    view.RemoveObject(aViewScheme);

                    node.Remove();
                    SetChanges();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaGuiScheme)
                {
                    AlfaGuiScheme aGuiScheme = (AlfaGuiScheme)this.SelectedNode.Tag;

                    view.GuiSchemes.RemoveObject(aGuiScheme);
                    view.RemoveObject(aGuiScheme);

                    node.Remove();
                    SetChanges();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaPresentationDef)
                {
                    AlfaPresentationDef presDef = (AlfaPresentationDef)this.SelectedNode.Tag;
                    // A presentation can either be embedded in a view definition or stand alone in
                    // the view manager; GetViewNode tells the two apart by searching for an
                    // enclosing view node.
                    AlfaExplNode viewNode = GetViewNode(node);
                    
                    if (viewNode != null)
                    {
                        AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                        viewDef.PresentationObjects.RemoveObject(presDef);
                        SetChanges(viewDef);
                        // An embedded presentation is not removed node by node: the view's subtree
                        // is rebuilt from the model, which drops the node.
                        RescanViewNode(viewNode, viewNode);
                        SelectNode(pNode);
                    }
                    else
                    {
                        view.Presentations.RemoveObject(presDef);
                        view.RemoveObject(presDef);

                        node.Remove();
                        SetChanges();
                        SelectNode(pNode);
                    }
                }                
                else if (node.Tag is SecondaryViewDef)
                {
                    SecondaryViewDef pViewDef = (SecondaryViewDef)node.Tag;
                    // The secondary view's primary definition is tried as a view definition, then
                    // as a wizard, and in the remaining case it is taken to be a wizard step.
                    AlfaViewDef viewDef = pViewDef.PrimaryDef as AlfaViewDef;
                    if (viewDef != null)
                    {
                        viewDef.SecondaryViews.Remove(pViewDef);
                        SetChanges(viewDef);
                    }
                    else
                    {
                        AlfaWizardDef wizDef = pViewDef.PrimaryDef as AlfaWizardDef;
                        if (wizDef != null)
                        {
                            wizDef.SecondaryViews.Remove(pViewDef);
                            SetChanges(wizDef);
                        }
                        else
                        {
                            AlfaWizardStep step = pViewDef.PrimaryDef as AlfaWizardStep;
                            step.SecondaryViews.Remove(pViewDef);
                            SetChanges(step);
                        }
                    }
                    // Apart from the direct owner, the enclosing object view is marked as changed;
                    // if there is none, the enclosing wizard is marked when its node's Tag is an
                    // AlfaWizardDef.
                    AlfaObjectViewDef objView = GetParentObjectView(node);
                    if (objView != null)
                        SetChanges(objView);
                    else
                    {
                        AlfaExplNode wizardNode = GetWizardNode(node);
                        if (wizardNode != null && wizardNode.Tag is AlfaWizardDef)
                            SetChanges(wizardNode.Tag);
                    }

                    // The parent subtree is rebuilt with the rescan that matches the parent's
                    // type: object cockpit, wizard, wizard step, or otherwise a view node.
                    if (node.Parent.Tag is AlfaObjectCockpitDef)
                        PresentationModelDesignerHelpers.RescanObjectCockpitNode(this, node.Parent, node.Parent.Tag);
                    else if (node.Parent.Tag is AlfaWizardDef)
                        RescanWizardNode(node.Parent);
                    else if (node.Parent.Tag is AlfaWizardStep)
                        RescanWizardStepNode(node.Parent, node.Parent.Tag as AlfaWizardStep, node.Parent.Tag);
                    else
                        RescanViewNode(node.Parent, node.Parent.Tag);
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaButton)
                {
                    AlfaButton aButton = (AlfaButton)this.SelectedNode.Tag;
                    // A button belongs either to a presentation object or to the content area of
                    // an object view; if neither enclosing node is found, nothing is deleted.
                    AlfaExplNode presObjNode = GetPresentationObjectNode(node);

                    if (presObjNode != null)
                    {
                        AlfaPresentationDef presDef = (AlfaPresentationDef)presObjNode.Tag;
                        // A button directly under the presentation node is in its Buttons list;
                        // otherwise its parent node is a button and it is removed from that
                        // button's MenuItems.
                        if (node.Parent.Tag is AlfaPresentationDef)
                            presDef.Buttons.RemoveObject(aButton);
                        else
                            ((AlfaButton)node.Parent.Tag).MenuItems.RemoveObject(aButton);

                        AlfaExplNode viewNode = GetViewNode(presObjNode);
                        // The change is recorded on the enclosing view definition when the
                        // presentation is embedded in one, and on the presentation itself
                        // otherwise.
                        if (viewNode != null)
                        {
                            AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                            SetChanges(viewDef);
                        }
                        else
                            SetChanges(presDef);

                        node.Remove();
                        SelectNode(pNode);
                    }
                    else
                    {
                        presObjNode = GetContentAreaNode(node);
                        if (presObjNode != null)
                        {
                            AlfaObjectViewDef viewDef = (AlfaObjectViewDef)presObjNode.Tag;
                            // In the content area, a button directly under the area node is in the
                            // object view's Buttons and one under another button is a menu item;
                            // under any other parent the method returns without changing the model
                            // or the tree.
                            if (node.Parent == presObjNode)
                                viewDef.Buttons.RemoveObject(aButton);
                            else
                                if (node.Parent.Tag is AlfaButton)
                                    ((node.Parent.Tag) as AlfaButton).MenuItems.RemoveObject(aButton);
                                else
                                    return;

                            SetChanges(viewDef);
                            node.Remove();
                            SelectNode(pNode);
                        }
                    }              
                }
                else if (node.Tag is AlfaPresentationItemDef)
                {
                    AlfaPresentationDef presDef = (AlfaPresentationDef)pNode.Tag;
                    AlfaPresentationItemDef presItemDef = (AlfaPresentationItemDef)this.SelectedNode.Tag;
                    presDef.Items.RemoveObject(presItemDef);
                    // As with buttons, an item of an embedded presentation marks the enclosing
                    // view definition as changed, and an item of a standalone presentation marks
                    // the presentation.
                    AlfaExplNode viewNode = GetViewNode(pNode);
                    if (viewNode != null)
                    {
                        AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                        SetChanges(viewDef);
                    }
                    else
                        SetChanges(presDef);

                    node.Remove();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaStateMonitorDef)
                {
                    AlfaStateMonitorDef monitor = (AlfaStateMonitorDef)node.Tag;
                    view.Monitors.RemoveObject(monitor);
                    view.RemoveObject(monitor);
                    node.Remove();
                    SetChanges();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaStateMonitorItemDef)
                {
                    AlfaStateMonitorDef monitorDef = (AlfaStateMonitorDef)pNode.Tag;
                    AlfaStateMonitorItemDef monitorItem = (AlfaStateMonitorItemDef)this.SelectedNode.Tag;
                    monitorDef.Items.Remove(monitorItem);
                    node.Remove();
                    SetChanges(monitorDef);
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaXmlObject)
                {
                    AlfaXmlObject pObject = (AlfaXmlObject)this.SelectedNode.Tag;
                    view.XmlObjects.RemoveObject(pObject);
                    view.RemoveObject(pObject);
                    node.Remove();
                    SetChanges();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaObjectViewDef)
                {
                    AlfaObjectViewDef objDef = (AlfaObjectViewDef)this.SelectedNode.Tag;

                    // Deleting a public object view also deletes the public workspaces named by
                    // its workspace entries. Each one is looked up by entry name; an entry that
                    // finds no workspace, or finds one that is not public, leaves the view manager
                    // unchanged.
                    if (objDef.IsPublic)
                    {
                        for (int i = 0; i < objDef.Entries.Count; i++)
                            if (objDef.Entries[i].IsWorkspace)
                            {
                                AlfaWorkSpaceDef wsDef = view.GetWorkSpaceDef(objDef.Entries[i].Name);
                                if (wsDef != null && wsDef.IsPublic)
                                {
                                    view.ObjectViews.RemoveObject(wsDef);
                                    view.RemoveObject(wsDef);
                                }
                            }
                    }

                    view.ObjectViews.RemoveObject(objDef);
                    view.RemoveObject(objDef);
                    node.Remove();
                    SetChanges();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaTextTemplate)
                {
                    AlfaTextTemplate template = (AlfaTextTemplate)this.SelectedNode.Tag;

                    view.TextTemplates.RemoveObject(template);
                    view.RemoveObject(template);

                    node.Remove();
                    SetChanges();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaLocaleTextTemplate)
                {
                    AlfaTextTemplate tmpDef = (AlfaTextTemplate)pNode.Tag;
                    AlfaLocaleTextTemplate localeTemplate = (AlfaLocaleTextTemplate)this.SelectedNode.Tag;

                    tmpDef.LocaleTexts.RemoveObject(localeTemplate);
                    node.Remove();
                    SetChanges(tmpDef);
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaTextTemplateQuery)
                {
                    AlfaTextTemplate tmpDef = (AlfaTextTemplate)pNode.Tag;
                    AlfaTextTemplateQuery query = (AlfaTextTemplateQuery)this.SelectedNode.Tag;
                    tmpDef.Queries.RemoveObject(query);
                    node.Remove();
                    SetChanges(tmpDef);
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaWizardDef)
                {
                    AlfaWizardDef wizDef = (AlfaWizardDef)this.SelectedNode.Tag;
    
                    view.Wizards.RemoveObject(wizDef);
                    view.RemoveObject(wizDef);
    
                    node.Remove();
                    // Wizards can be grouped under an intermediate node; if the wizard was its
                    // last child, the selection moves to the grandparent first and the empty group
                    // node is then removed.
                    if (!pNode.HasSubNodes)
                    {
                        SelectNode((AlfaExplNode)pNode.Parent);
                        pNode.Remove();
                    }
                    else
                        SelectNode(pNode);
                    SetChanges();
                }
                else if (node.Tag is AlfaWizardStep)
                {
                    AlfaWizardStep step = (AlfaWizardStep)this.SelectedNode.Tag;
                    // Steps can nest, so the wizard to mark as changed is found by walking up to
                    // the wizard node, while the step is removed from whichever owner is its
                    // direct parent: the wizard or another step.
                    AlfaWizardDef wizDef = (AlfaWizardDef)GetWizardNode(this.SelectedNode).Tag;
                    if (pNode.Tag is AlfaWizardDef)
                        wizDef.RemoveStep(step);
                    else if (pNode.Tag is AlfaWizardStep)
                        ((AlfaWizardStep)pNode.Tag).RemoveStep(step);
    
                    node.Remove();
                    SetChanges(wizDef);
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaWizardCheck)
                {
                    AlfaWizardCheck check = (AlfaWizardCheck)this.SelectedNode.Tag;
                    AlfaExplNode wNode = GetWizardNode(this.SelectedNode);
                    // Checks, conditions and actions sit under a grouping node below their step,
                    // so the step is read from the Tag of the parent's parent.
                    AlfaWizardStep step = (AlfaWizardStep)pNode.Parent.Tag;
                    AlfaWizardDef wizDef = (AlfaWizardDef)wNode.Tag;
    
                    step.CheckEntries.Remove(check);
                    node.Remove();
                    SetChanges(wizDef);
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaWizardCondition)
                {
                    AlfaWizardCondition condition = (AlfaWizardCondition)this.SelectedNode.Tag;
                    AlfaExplNode wNode = GetWizardNode(this.SelectedNode);
                    AlfaWizardStep step = (AlfaWizardStep)pNode.Parent.Tag;
                    AlfaWizardDef wizDef = (AlfaWizardDef)wNode.Tag;
    
                    step.PreConditions.Remove(condition);
                    SetChanges(wizDef);
                    node.Remove();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaWizardAction)
                {
                    AlfaWizardAction aAct = (AlfaWizardAction)this.SelectedNode.Tag;
                    AlfaExplNode wNode = GetWizardNode(this.SelectedNode);
                    AlfaWizardStep step = (AlfaWizardStep)pNode.Parent.Tag;
                    AlfaWizardDef wizDef = (AlfaWizardDef)wNode.Tag;
    
                    // The node does not record which action list holds the action, so it is
                    // removed from the pre, post and cancel lists alike.
                    step.PreActions.Remove(aAct);
                    step.PostActions.Remove(aAct);
                    step.CancelActions.Remove(aAct);
                    SetChanges(wizDef);
                    node.Remove();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaSolutionManagerDef)
                {
                    AlfaSolutionManagerDef manager = (AlfaSolutionManagerDef)node.Tag;
                    view.SolutionManagers.Remove(manager);
                    view.RemoveObject(manager);
                    SetChanges();
                    node.Remove();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaObjectCockpitDef)
                {
                    AlfaObjectCockpitDef aCockpit = (AlfaObjectCockpitDef)node.Tag;
                    AlfaObjectViewDef viewDef = (AlfaObjectViewDef)pNode.Tag;
                    viewDef.Cockpits.RemoveObject(aCockpit);
                    SetChanges(viewDef);
                    node.Remove();
                    SelectNode(pNode);
                }
                else if (node.Tag is ProfileGroupDef)
                {
                    ProfileGroupDef aGroup = (ProfileGroupDef)node.Tag;
                    // Profile groups live in the profile of the parent view entry, but the change
                    // is recorded on the object view of the enclosing content area.
                    AlfaObjectViewDef viewDef = (AlfaObjectViewDef)GetContentAreaNode(node).Tag;
                    
                    ((AlfaViewEntry)pNode.Tag).Profile.Entries.Remove(aGroup);
                    SetChanges(viewDef);
                    node.Remove();
                    SelectNode(pNode);
                }
                else if (node.Tag is ProfilePropertyDef)
                {
                    ProfilePropertyDef aProfile = (ProfilePropertyDef)node.Tag;
                    AlfaObjectViewDef viewDef = (AlfaObjectViewDef)GetContentAreaNode(node).Tag;

                    // A profile property is owned either directly by a view entry's profile or by
                    // a profile group; for any other parent the model is left as is, yet the node
                    // is still removed.
                    if (pNode.Tag is AlfaViewEntry)
                        ((AlfaViewEntry)pNode.Tag).Profile.Entries.Remove(aProfile);
                    else if (pNode.Tag is ProfileGroupDef)
                        ((ProfileGroupDef)pNode.Tag).Entries.Remove(aProfile);
                    
                    SetChanges(viewDef);
                    node.Remove();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaSelectorDef)
                {
                    AlfaSelectorDef aSelDef = (AlfaSelectorDef)node.Tag;
                    // The selector helper removes the node and chooses the new selection itself,
                    // so this branch does not reselect.
                    CmDeleteSelectorDef(node);
                }
                else if (node.Tag is AlfaSelectorClassEntry)
                {
                    AlfaSelectorClassEntry aEntry = (AlfaSelectorClassEntry)node.Tag;
                    AlfaSelectorDef aSelDef = (AlfaSelectorDef)pNode.Tag;
                    aSelDef.ClassEntries.Remove(aEntry);
                    SetChanges(aSelDef);
                    node.Remove();
                    SelectNode(pNode);
                }
                else if (node.Tag is DecisionTreeDef)
                {
                    DecisionTreeDef aDef = (DecisionTreeDef)node.Tag;
                    view.DecisionTrees.RemoveObject(aDef);
                    view.RemoveObject(aDef);
                    node.Remove();
                    SetChanges();
                    SelectNode(pNode);
                }
                else if (node.Tag is DecisionTreeNodeDef)
                {
                    // The owning tree is looked up from the node before the node is detached from
                    // the tree view.
                    DecisionTreeDef treeDef = GetCurrentDecisionTree(node);
                    DecisionTreeNodeDef aNode = (DecisionTreeNodeDef)node.Tag;

                    // A decision tree node is referenced by exactly one parent slot, either the
                    // tree's RootNode or a branch's NextNode, and that reference is cleared; under
                    // any other parent only the tree node is removed.
                    if (pNode.Tag != null)
                    {
                        if (pNode.Tag is DecisionTreeDef)
                            ((DecisionTreeDef)pNode.Tag).RootNode = null;
                        else if (pNode.Tag is DecisionTreeBranchDef)
                            ((DecisionTreeBranchDef)pNode.Tag).NextNode = null;
                    }
                    
                    node.Remove();
                    SetChanges(treeDef);
                    SelectNode(pNode);
                }
                else if (node.Tag is DecisionTreeBranchDef)
                {
                    DecisionTreeDef treeDef = GetCurrentDecisionTree(node);
                    DecisionTreeBranchDef aBranch = (DecisionTreeBranchDef)node.Tag;

                    // A branch is removed from its parent decision node's Branches only when the
                    // parent's Tag is a DecisionTreeNodeDef; the tree node is removed either way.
                    if (pNode.Tag != null && pNode.Tag is DecisionTreeNodeDef)
                        ((DecisionTreeNodeDef)pNode.Tag).Branches.RemoveObject(aBranch);

                    node.Remove();
                    SetChanges(treeDef);
                    SelectNode(pNode);
                }
                else if (node.Tag is VisualizationItem)
                {
                    VisualizationItem visual = (VisualizationItem)this.SelectedNode.Tag;

                    view.VisualizationItems.RemoveObject(visual);
                    view.RemoveObject(visual);

                    SetChanges();
                    node.Remove();
                    SelectNode(pNode);
                }
                else if (node.Tag is AlfaConditionDef)
                {
                    AlfaConditionDef aConditionDef = node.Tag as AlfaConditionDef;
                    view.Conditions.RemoveObject(aConditionDef);
                    view.RemoveObject(aConditionDef);
                    // Unlike the other top-level branches, this one records the deletion through
                    // ExpandDesignerHelpers.DeleteObject instead of calling SetChanges.
                    ExpandDesignerHelpers.DeleteObject(this, aConditionDef);
                    node.Remove();
                    SelectNode(pNode);
                }
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Deletes a selector definition from the view manager and tidies the selector tree. The
        /// node's parent is either selectorRoot or a grouping node below it.
        /// </summary>
        private void CmDeleteSelectorDef(AlfaExplNode aNode)
        {
            AlfaViewManager view = ms.ViewManager;
            AlfaSelectorDef selDef = (AlfaSelectorDef)aNode.Tag;
            view.Selectors.Remove(selDef);
            view.RemoveObject(selDef);
            SetChanges();
            // The parent is captured before the node is detached, since the parent link is needed
            // after removal.
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;

            aNode.Remove();
            // Directly under selectorRoot the root is selected; a grouping node left with no
            // children is removed and the root is selected; otherwise the grouping node is
            // selected.
            if (parentNode == selectorRoot)
                SelectNode(selectorRoot);
            else if (!parentNode.HasSubNodes)
            {
                parentNode.Remove();
                SelectNode(selectorRoot);
            }
            else
             SelectNode(parentNode);
        }

        /// <summary>
        /// Removes a content repository entry from the class settings it belongs to. The entry node
        /// sits under an intermediate node below the class settings node, so the owner is read from
        /// the grandparent's Tag.
        /// </summary>
        private void CmDeleteContentRepositoryEntry(AlfaExplNode aNode)
        {
            AlfaViewEntry viewEntry = (AlfaViewEntry)aNode.Tag;
            AlfaClassSettings classDef = (aNode.Parent as AlfaExplNode).Parent.Tag as AlfaClassSettings;

            // If the grandparent's Tag is not class settings, the model is left unchanged but the
            // tree node is still removed.
            if (classDef != null)
            {
                classDef.SystemContentRepoItems.Remove(viewEntry);

                SetChanges(classDef);
                // The change is recorded both through this designer's SetChanges and through the
                // expand manager read from ms.
                ms.ExpandManager.SetChanges(classDef);
            }

            aNode.Remove();
        }
    }
}
