/*
 * Deletes the definition behind the selected designer tree node and keeps the model, the change
 * tracking and the tree in step. CmDelete dispatches on the runtime type of the selected node's
 * Tag. Each branch removes the definition from the collection that owns it, which is either a
 * view-manager collection or a parent definition found through the node's ancestors. It then calls
 * SetChanges on the object whose contents changed, drops or rescans the tree nodes, and selects
 * the parent node. CmDeleteSelectorDef handles selectors, and also removes an emptied grouping
 * node.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

using System;

namespace ZendeLin;

public partial class AlfaPMDesigner : ExpandWeb_Old.ExpandDesignerBase_OLD  {
  /// <summary>
  /// The type checks run in the order written, and most matching branches return. A tag that
  /// matches several checks is handled by the earliest branch it matches. Any exception is stored
  /// in state, and steps already done by the branch stay applied.
  /// </summary>
  public void CmDelete(PresentationEvent ev) {
    string cmd = (string)ev.XmlAttributes["cmd"];
    // Clearing first leaves state holding only this command's outcome, including the error
    // recorded by the catch block below.
    state.Clear();
    if (SelectedNode == null || SelectedNode.Tag == null)
      return;
    try {
      AlfaExplNode node = (AlfaExplNode)SelectedNode;
      AlfaExplNode parentNode = node.Parent as AlfaExplNode;
      AlfaViewManager vm = ms.ViewManager;
      AlfaClassPropSettings ps;
      if (node.Tag is AlfaAppDef) {
        AlfaAppDef delAppl = (AlfaAppDef)node.Tag;
        vm.Applications.RemoveObject(delAppl);
        SetChanges(delAppl);
        // The application is detached from the tree and from the view manager's application list
        // before the view manager drops the object itself.
        parentNode.Nodes.Remove(node);
        vm.RemoveObject(delAppl);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaExplorerDef) {
        AlfaExplorerDef delEx = (AlfaExplorerDef)node.Tag;
        vm.Explorers.RemoveObject(delEx);
        // An explorer is removed by name from every application's explorer list. Every application
        // is marked changed, whether or not it listed the explorer.
        for (int i = 0; i < vm.Applications.Count; i++) {
          vm.Applications[i].Explorers.Remove(delEx.Name);
          SetChanges(vm.Applications[i]);
        }
        parentNode.Nodes.Remove(node);
        // Applications may show the deleted explorer, so the whole application subtree is rebuilt
        // from applRoot rather than patched.
        RescanApplications(applRoot);
        vm.RemoveObject(delEx);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaExplNodeDef) {
        AlfaExplNodeDef delEn = (AlfaExplNodeDef)SelectedNode.Tag;
        AlfaExplorerDef ex = (AlfaExplorerDef)parentNode.Tag;
        ex.Nodes.RemoveObject(delEn);
        // The back-reference is cleared so the removed node definition no longer points at the
        // explorer it was taken from.
        delEn.Explorer = null;
        RescanExplorers(applRoot, ex);
        SelectNode(parentNode);
        SetChanges(ex);
        return;
      }
      if (node.Tag is AlfaObjectCockpitViewEntry) {
        AlfaObjectCockpitViewEntry delOE = (AlfaObjectCockpitViewEntry)node.Tag;
        AlfaObjectCockpitDef ev2 = (AlfaObjectCockpitDef)parentNode.Tag;
        ev2.Entries.RemoveObject(delOE);
        // A cockpit entry sits under its cockpit node, which sits under the object view node.
        // Changes are recorded on that object view rather than on the cockpit.
        AlfaObjectViewDef ownerView = (AlfaObjectViewDef)parentNode.Parent.Tag;
        SetChanges(ownerView);
        node.Remove();
        SelectNode(parentNode);
        return;
      }
      else if (node.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(node)) {
        // GetWorkspace runs for this node before the argument-free CmDeleteWorkSpace, so the two
        // calls must keep this order.
        GetWorkspace(node);
        CmDeleteWorkSpace();
        SelectNode(parentNode);
        return;
      }
      else if (node.Tag is AlfaViewDef || IsViewEntryGraphicView(node)) {
        AlfaViewDef av2 = GetGraphicView(node);
        // Editor views, object views and workspace views each go through their own delete
        // routine. A view of any other type falls through and only changes the selection.
        switch (av2.Type) {
          case AlfaViewDef.Types.InstanceEditor:
            CmDeleteEditorView();
            break;
          case AlfaViewDef.Types.Widget:
            CmDeleteViewEntry(node);
            break;
          case AlfaViewDef.Types.GraphicView:
            CmDeleteGraphicView();
            break;
        }
        SelectNode(parentNode);
        return;
      }
      else if (node.Tag is AlfaViewEntry) {
        CmDeleteViewEntry(node);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaVisibilityRule) {
        AlfaVisibilityRule delVR = (AlfaVisibilityRule)node.Tag;
        AlfaViewDef av2 = (AlfaViewDef)parentNode.Tag;
        // The rule's node sits directly under its view node, so the parent node's tag is the view
        // that owns the rule.
        av2.ControlVisibilityRules.RemoveObject(delVR);
        node.Remove();
        SetChanges(av2);
        SelectNode(parentNode);
        return;
      }
      ps = node.Tag as AlfaClassPropSettings;
      if (ps != null) {
        // A property-settings node sits one level below an intermediate node, so the owning class
        // settings is two levels up.
        AlfaClassSettings cs = (AlfaClassSettings)node.Parent.Parent.Tag;
        cs.Properties.Remove(ps);
        SetChanges(cs);
        node.Remove();
        SetChanges(null);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaClassSettings) {
        AlfaClassSettings delCs = (AlfaClassSettings)SelectedNode.Tag;
        // When the default settings for a class is deleted, the first other entry with the same
        // ClassName and Stereotype becomes the default. For example, deleting default "A" for
        // class X and stereotype S promotes the next X/S entry "B", and its node is relabelled "B
        // *". With no such entry, no default remains.
        if (delCs.IsDefault == true) {
          for (int i = 0; i < vm.ClassSettingsArray.Count; i++) {
            AlfaClassSettings newDefault = vm.ClassSettingsArray[i];
            if (newDefault != delCs && newDefault.ClassName == delCs.ClassName && newDefault.Stereotype == delCs.Stereotype) {
              newDefault.IsDefault = true;
              vm.ChangeObject(newDefault);
              AlfaExplNode nodeNewDefault = FindNode(classSettingsRoot, newDefault);
              // If the promoted entry has no tree node, it is still made the default, but no label
              // is updated.
              if (nodeNewDefault == null)
                break;
              nodeNewDefault.Text = newDefault.Name + " *";
              break;
            }
          }
        }
        vm.ClassSettingsArray.RemoveObject(delCs);
        vm.RemoveObject(delCs);
        node.Remove();
        SetChanges(null);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaViewScheme) {
        AlfaViewScheme delVs = (AlfaViewScheme)SelectedNode.Tag;
        vm.ViewSchemes.RemoveObject(delVs);
        vm.RemoveObject(delVs);
        node.Remove();
        SetChanges(null);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaGuiScheme) {
        AlfaGuiScheme delVs = (AlfaGuiScheme)SelectedNode.Tag;
        vm.GuiSchemes.RemoveObject(delVs);
        vm.RemoveObject(delVs);
        node.Remove();
        SetChanges(null);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaPresentationDef) {
        AlfaPresentationDef delEn = (AlfaPresentationDef)SelectedNode.Tag;
        AlfaExplNode pvn2 = GetViewNode(node);
        // A presentation found under a view node belongs to that view. It is removed from the
        // view's PresentationObjects and the view node is rescanned, which rebuilds its children
        // in place of node.Remove. A presentation with no enclosing view is a global one owned by
        // the view manager.
        if (pvn2 != null) {
          AlfaViewDef av2 = GetViewDefFromNode(pvn2);
          av2.PresentationObjects.RemoveObject(delEn);
          SetChanges(av2);
          RescanViewNode(pvn2, pvn2);
          SelectNode(parentNode);
        }
        else {
          vm.Presentations.RemoveObject(delEn);
          vm.RemoveObject(delEn);
          node.Remove();
          SetChanges(null);
          SelectNode(parentNode);
        }
        return;
      }
      if (node.Tag is SecondaryViewDef) {
        SecondaryViewDef delEn = node.Tag as SecondaryViewDef;
        // The secondary view's owner can be a view, a wizard or a wizard step. The owner is tried
        // in that order, and SecondaryViews is updated on whichever one matches.
        AlfaViewDef av2 = delEn.PrimaryDef as AlfaViewDef;
        if (av2 != null) {
          av2.SecondaryViews.Remove(delEn);
          SetChanges(av2);
        }
        else {
          AlfaWizardDef awd = delEn.PrimaryDef as AlfaWizardDef;
          if (awd != null) {
            awd.SecondaryViews.Remove(delEn);
            SetChanges(awd);
          }
          else {
            AlfaWizardStep aws = delEn.PrimaryDef as AlfaWizardStep;
            aws.SecondaryViews.Remove(delEn);
            SetChanges(aws);
          }
        }
        AlfaObjectViewDef aovDef = GetParentObjectView(node);
        if (aovDef != null) {
          SetChanges(aovDef);
        }
        else {
          AlfaExplNode awNode = GetWizardNode(node);
          if (awNode != null) {
            if (awNode.Tag is AlfaWizardDef) {
              SetChanges(aovDef);
            }
          }
        }
        // Which rescan rebuilds the parent node depends on the type of the parent node's tag. Any
        // parent that is not a cockpit, wizard or wizard step is rescanned as a view node.
        if (node.Parent.Tag is AlfaObjectCockpitDef) {
          RescanObjectCockpitNode((AlfaExplNode)node.Parent, node.Parent.Tag);
        }
        else if (node.Parent.Tag is AlfaWizardDef) {
          RescanWizardNode((AlfaExplNode)node.Parent);
        }
        else if (node.Parent.Tag is AlfaWizardStep) {
          RescanWizardStepNode((AlfaExplNode)node.Parent, node.Parent.Tag as AlfaWizardStep, node.Parent.Tag);
        }
        else {
          RescanViewNode((AlfaExplNode)node.Parent, node.Parent.Tag);
        }
        SelectNode(parentNode);
      }
      if (node.Tag is AlfaButton) {
        AlfaButton delEn = (AlfaButton)SelectedNode.Tag;
        AlfaExplNode pn = GetPresentationObjectNode(node);
        // A button under a presentation is either a direct button of the presentation or a menu
        // item nested under another button. The parent node's tag tells which list holds it.
        if (pn != null) {
          AlfaPresentationDef pd = (AlfaPresentationDef)pn.Tag;
          if (node.Parent.Tag is AlfaPresentationDef)
            pd.Buttons.RemoveObject(delEn);
          else
            ((AlfaButton)node.Parent.Tag).MenuItems.RemoveObject(delEn);
          // If the presentation sits inside a view, the change is recorded on the view. Otherwise
          // it is recorded on the standalone presentation.
          AlfaExplNode pvn2 = GetViewNode(pn);
          if (pvn2 != null) {
            AlfaViewDef av2 = GetViewDefFromNode(pvn2);
            SetChanges(av2);
          }
          else {
            SetChanges(pd);
          }
          node.Remove();
          SelectNode(parentNode);
        }
        else {
          pn = GetObjectViewNode(node);
          if (pn != null) {
            AlfaObjectViewDef pd = (AlfaObjectViewDef)pn.Tag;
            // Under an object view, only a direct child of the view node or a menu item of a
            // parent button is removed. Any other placement returns with nothing changed. If
            // neither a presentation nor an object view encloses the button, nothing is removed.
            if (node.Parent == pn)
              pd.Buttons.RemoveObject(delEn);
            else if (node.Parent.Tag is AlfaButton)
              (node.Parent.Tag as AlfaButton).MenuItems.RemoveObject(delEn);
            else
              return;
            SetChanges(pd);
            node.Remove();
            SelectNode(parentNode);
          }
        }
        return;
      }
      if (node.Tag is AlfaPresentationItemDef) {
        AlfaPresentationDef pd = (AlfaPresentationDef)parentNode.Tag;
        AlfaPresentationItemDef delAPID = (AlfaPresentationItemDef)SelectedNode.Tag;
        pd.Items.RemoveObject(delAPID);
        // As with buttons, the change is recorded on the enclosing view when there is one,
        // otherwise on the presentation.
        AlfaExplNode pn = GetViewNode(parentNode);
        if (pn != null) {
          AlfaViewDef dci = GetViewDefFromNode(pn);
          SetChanges(dci);
        }
        else {
          SetChanges(pd);
        }
        node.Remove();
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaStateMonitorDef) {
        AlfaStateMonitorDef delMonitor = (AlfaStateMonitorDef)node.Tag;
        vm.Monitors.RemoveObject(delMonitor);
        vm.RemoveObject(delMonitor);
        node.Remove();
        SetChanges(null);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaStateMonitorItemDef) {
        AlfaStateMonitorDef sm = (AlfaStateMonitorDef)(parentNode.Tag);
        AlfaStateMonitorItemDef item = (AlfaStateMonitorItemDef)SelectedNode.Tag;
        sm.Items.Remove(item);
        node.Remove();
        SetChanges(sm);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaXmlObject) {
        AlfaXmlObject delXmlObj = (AlfaXmlObject)SelectedNode.Tag;
        vm.XmlObjects.RemoveObject(delXmlObj);
        vm.RemoveObject(delXmlObj);
        node.Remove();
        SetChanges(null);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaObjectViewDef) {
        AlfaObjectViewDef delO = (AlfaObjectViewDef)SelectedNode.Tag;
        // Deleting a public object view also deletes every public workspace that one of its
        // workspace entries names. Those workspaces are looked up by entry name and removed from
        // ObjectViews. Non-public workspaces and names with no definition are left alone.
        if (delO.IsPublic) {
          for (int i = 0; i < delO.Entries.Count; i++) {
            if (delO.Entries[i].IsWorkspace == true) {
              AlfaWorkSpaceDef wDef = vm.GetWorkSpaceDef(delO.Entries[i].Name);
              if (wDef != null && wDef.IsPublic == true) {
                vm.ObjectViews.RemoveObject(wDef);
                vm.RemoveObject(wDef);
              }
            }
          }
        }
        vm.ObjectViews.RemoveObject(delO);
        vm.RemoveObject(delO);
        node.Remove();
        SetChanges(null);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaTextTemplate) {
        AlfaTextTemplate delTemplate = (AlfaTextTemplate)SelectedNode.Tag;
        vm.TextTemplates.RemoveObject(delTemplate);
        vm.RemoveObject(delTemplate);
        node.Remove();
        SetChanges(null);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaLocaleTextTemplate) {
        AlfaTextTemplate parent = (AlfaTextTemplate)(parentNode.Tag);
        AlfaLocaleTextTemplate template = (AlfaLocaleTextTemplate)SelectedNode.Tag;
        parent.LocaleTexts.RemoveObject(template);
        node.Remove();
        SetChanges(parent);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaTextTemplateQuery) {
        AlfaTextTemplate parent = (AlfaTextTemplate)(parentNode.Tag);
        AlfaTextTemplateQuery template = (AlfaTextTemplateQuery)SelectedNode.Tag;
        parent.Queries.RemoveObject(template);
        node.Remove();
        SetChanges(parent);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaWizardDef) {
        AlfaWizardDef delEn = (AlfaWizardDef)SelectedNode.Tag;
        vm.Wizards.RemoveObject(delEn);
        vm.RemoveObject(delEn);
        node.Remove();
        // If the wizard was the last child of its grouping node, the grandparent is selected first
        // and the empty grouping node is then removed. Otherwise the grouping node itself is
        // selected.
        if (parentNode.HasSubNodes == false) {
          SelectNode((AlfaExplNode)parentNode.Parent);
          parentNode.Remove();
        }
        else
          SelectNode(parentNode);
        SetChanges(null);
        return;
      }
      if (node.Tag is AlfaWizardStep) {
        AlfaWizardStep delStep = (AlfaWizardStep)(SelectedNode.Tag);
        // The wizard is found by walking up from the step. Steps can nest, so the parent node's
        // tag may be the wizard or another step, and the step is removed from whichever one it is.
        // Changes are always recorded on the whole wizard.
        AlfaWizardDef wizard = (AlfaWizardDef)(GetWizardNode(SelectedNode).Tag);
        if (parentNode.Tag is AlfaWizardDef) {
          wizard.RemoveStep(delStep);
        }
        else if (parentNode.Tag is AlfaWizardStep) {
          ((AlfaWizardStep)(parentNode.Tag)).RemoveStep(delStep);
        }
        node.Remove();
        SetChanges(wizard);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaWizardCheck) {
        AlfaWizardCheck delCheck = (AlfaWizardCheck)SelectedNode.Tag;
        AlfaExplNode wn = GetWizardNode(SelectedNode);
        // Checks, conditions and actions sit under a grouping node below their step, so the owning
        // step is two levels up.
        AlfaWizardStep parentStep = (AlfaWizardStep)(parentNode.Parent.Tag);
        AlfaWizardDef wizard = (AlfaWizardDef)wn.Tag;
        parentStep.CheckEntries.Remove(delCheck);
        node.Remove();
        SetChanges(wizard);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaWizardCondition) {
        AlfaWizardCondition delCondition = (AlfaWizardCondition)SelectedNode.Tag;
        AlfaExplNode wn = GetWizardNode(SelectedNode);
        AlfaWizardStep parentStep = (AlfaWizardStep)(parentNode.Parent.Tag);
        AlfaWizardDef wizard = (AlfaWizardDef)wn.Tag;
        parentStep.PreConditions.Remove(delCondition);
        SetChanges(wizard);
        node.Remove();
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaWizardAction) {
        AlfaWizardAction delAction = (AlfaWizardAction)SelectedNode.Tag;
        AlfaExplNode wn = GetWizardNode(SelectedNode);
        AlfaWizardStep parentStep = (AlfaWizardStep)(parentNode.Parent.Tag);
        AlfaWizardDef wizard = (AlfaWizardDef)wn.Tag;
        // The node does not say which action list holds the action, so it is removed from the pre,
        // post and cancel lists alike.
        parentStep.PreActions.Remove(delAction);
        parentStep.PostActions.Remove(delAction);
        parentStep.CancelActions.Remove(delAction);
        SetChanges(wizard);
        node.Remove();
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaSolutionManagerDef) {
        AlfaSolutionManagerDef delItem = (AlfaSolutionManagerDef)node.Tag;
        vm.SolutionManagers.Remove(delItem);
        vm.RemoveObject(delItem);
        SetChanges(null);
        node.Remove();
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaObjectCockpitDef) {
        AlfaObjectCockpitDef delCockpit = (AlfaObjectCockpitDef)node.Tag;
        AlfaObjectViewDef view = (AlfaObjectViewDef)parentNode.Tag;
        view.Cockpits.RemoveObject(delCockpit);
        SetChanges(view);
        node.Remove();
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is ProfileGroupDef) {
        ProfileGroupDef delItem = (ProfileGroupDef)node.Tag;
        // The object view to mark as changed is found by walking up from the node. The group
        // itself is removed from the profile of the view entry that is its parent.
        AlfaObjectViewDef view = (AlfaObjectViewDef)GetObjectViewNode(node).Tag;
        ((AlfaViewEntry)parentNode.Tag).Profile.Entries.Remove(delItem);
        SetChanges(view);
        node.Remove();
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is ProfilePropertyDef) {
        ProfilePropertyDef delItem = (ProfilePropertyDef)node.Tag;
        AlfaObjectViewDef view = (AlfaObjectViewDef)GetObjectViewNode(node).Tag;
        // A profile property sits either directly in a view entry's profile or inside a profile
        // group. Any other parent leaves the model unchanged, but the node is still removed.
        if (parentNode.Tag is AlfaViewEntry) {
          ((AlfaViewEntry)parentNode.Tag).Profile.Entries.Remove(delItem);
        }
        else if (parentNode.Tag is ProfileGroupDef) {
          ((ProfileGroupDef)parentNode.Tag).Entries.Remove(delItem);
        }
        SetChanges(view);
        node.Remove();
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is AlfaSelectorDef) {
        CmDeleteSelectorDef(node);
        return;
      }
      if (node.Tag is AlfaSelectorClassEntry) {
        AlfaSelectorClassEntry delItem = (AlfaSelectorClassEntry)node.Tag;
        AlfaSelectorDef selector = (AlfaSelectorDef)parentNode.Tag;
        selector.ClassEntries.Remove(delItem);
        SetChanges(selector);
        node.Remove();
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is DecisionTreeDef) {
        DecisionTreeDef delItem = (DecisionTreeDef)node.Tag;
        vm.DecisionTrees.RemoveObject(delItem);
        vm.RemoveObject(delItem);
        node.Remove();
        SetChanges(null);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is DecisionTreeNodeDef) {
        // The owning tree is looked up while the node is still attached. A tree node is detached
        // by clearing the link that points to it: the tree's RootNode, or the parent branch's
        // NextNode.
        DecisionTreeDef dcurr = GetCurrentDecisionTree(node);
        if (parentNode.Tag != null) {
          if (parentNode.Tag is DecisionTreeDef) {
            ((DecisionTreeDef)parentNode.Tag).RootNode = null;
          }
          else if (parentNode.Tag is DecisionTreeBranchDef) {
            ((DecisionTreeBranchDef)parentNode.Tag).NextNode = null;
          }
        }
        node.Remove();
        SetChanges(dcurr);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is DecisionTreeBranchDef) {
        DecisionTreeDef dcurr = GetCurrentDecisionTree(node);
        DecisionTreeBranchDef delItem = (DecisionTreeBranchDef)node.Tag;
        // A branch is removed from its parent decision node's Branches only when the parent tag is
        // a decision node. Otherwise only the tree node goes.
        if (parentNode.Tag != null && parentNode.Tag is DecisionTreeNodeDef) {
          ((DecisionTreeNodeDef)parentNode.Tag).Branches.RemoveObject(delItem);
        }
        node.Remove();
        SetChanges(dcurr);
        SelectNode(parentNode);
        return;
      }
      if (node.Tag is VisualizationItem) {
        VisualizationItem delItem = (VisualizationItem)SelectedNode.Tag;
        vm.VisualizationItems.RemoveObject(delItem);
        vm.RemoveObject(delItem);
        SetChanges(null);
        node.Remove();
        SelectNode(parentNode);
        return;
      }
      AlfaConditionDef cond = node.Tag as AlfaConditionDef;
      if (cond != null) {
        // Besides removing the condition from the view manager's list and object set, DeleteObject
        // is also called on it. This branch makes no SetChanges call.
        ms.ViewManager.Conditions.RemoveObject(cond);
        ms.ViewManager.RemoveObject(cond);
        DeleteObject(cond);
        node.Remove();
        SelectNode(parentNode);
        return;
      }
    }
    catch (Exception ex) {
      state.SetError(ex);
    }
  }

  /// <summary>
  /// Removes a selector from the view manager and the tree. The parent node is captured before the
  /// selector node is removed, because the parent decides which node is selected afterwards.
  /// </summary>
  private void CmDeleteSelectorDef(AlfaExplNode aNode) {
    AlfaViewManager vm = ms.ViewManager;
    AlfaSelectorDef delItem = (AlfaSelectorDef)aNode.Tag;
    vm.Selectors.Remove(delItem);
    vm.RemoveObject(delItem);
    SetChanges(null);
    AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
    aNode.Remove();
    // A selector directly under selectorRoot just returns the selection to the root. An
    // intermediate grouping node left empty is removed and the root is selected. A grouping node
    // that still has selectors is selected itself.
    if (parentNode == selectorRoot)
      SelectNode(selectorRoot);
    else if (parentNode.HasSubNodes == false) {
      parentNode.Remove();
      SelectNode(selectorRoot);
    }
    else
      SelectNode(parentNode);
  }
}
