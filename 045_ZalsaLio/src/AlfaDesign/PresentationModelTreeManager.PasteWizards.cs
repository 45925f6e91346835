/*
 * Pastes clipboard XML into the presentation-model design tree: each method walks an XmlReader
 * forward to an element of an expected name, deserializes it with ReadXml either into the
 * definition held by the target node's Tag (replace) or into a new child object (add), then calls
 * SetChanges on the owning definition and rebuilds the affected tree nodes. Single-item pastes
 * stop at the first matching element and show an error if the reader runs out first. The
 * step-action, condition and check collection pastes and the class-operation pastes instead read
 * to the end and take every match. Replacements restore values such as Name, captured before
 * ReadXml, so the pasted content keeps the target's identity.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using BellaTra;

namespace AlfaDesign {
    public partial class PresentationModelTreeManager : DesignTreeManager {
        /// <summary>
        /// Handles three element kinds: a whole cockpit replaces the target in place, while a
        /// secondary view or view entry is added. Name and a new IxviDexInfo built from the current
        /// TechInfo are captured first because ReadXml on the existing cockpit rewrites its fields.
        /// </summary>
        private void PasteInObjectCockpit(XmlReader xmlReader, TreeNode aNode) {
            AlfaViewManager avm = this.VM;
            AlfaObjectCockpitDef cockpit = (AlfaObjectCockpitDef)aNode.Tag;
            // Precondition: the cockpit node's parent must be tagged with an AlfaObjectViewDef, or
            // this cast throws InvalidCastException before anything is read.
            AlfaObjectViewDef objView = (AlfaObjectViewDef)aNode.Parent.Tag;
            string cockpitName = cockpit.Name;
            IxviDexInfo techInfo = new IxviDexInfo(cockpit.TechInfo);

            // Text, whitespace and unrecognised elements are skipped; the first element with one
            // of the three names decides the whole paste.
            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element) {
                    if (xmlReader.Name == "AlfaObjectCockpit") {
                        // Answering No leaves the cockpit untouched and returns without the error
                        // message at the end.
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace the cockpit definition?")) return;

                        cockpit.ReadXml(xmlReader);
                        // Restored after ReadXml so the replaced cockpit keeps its old name and
                        // tech info whatever the clipboard held.
                        cockpit.Name = cockpitName;
                        cockpit.TechInfo = techInfo;
                        this.SetChanges(objView);
                        this.RescanObjectCockpitNode(aNode, cockpit);
                        return;
                    } else if (xmlReader.Name == "SecondaryViewDef") {
                        // The secondary view goes to the graphic view resolved from SelectedNode,
                        // not from aNode, and its pasted name is passed through
                        // GetUniqueSecondaryViewName so it cannot collide with an existing one.
                        QuanoLix.AlfaViewDef graphicView = GetGraphicView(this.SelectedNode);
                        SecondaryViewDef secView = new SecondaryViewDef(graphicView);
                        secView.ReadXml(xmlReader);
                        secView.Name = graphicView.GetUniqueSecondaryViewName(secView.Name);
                        graphicView.SecondaryViews.Add(secView);
                        cockpit.TechInfo = techInfo;
                        // Both the cockpit and the graphic view that received the new view are
                        // marked changed.
                        this.SetChanges(cockpit);
                        this.SetChanges(graphicView);
                        if (aNode.Tag is AlfaObjectCockpitDef) {
                            this.RescanObjectCockpitNode(this.SelectedNode, secView);
                        }
                        return;
                    } else if (xmlReader.Name == "AlfaViewEntry") {
                        // View entries are only deserialized here; placement is left to
                        // PasteViewEntry with the same target node.
                        AlfaViewEntry aw = new AlfaViewEntry();
                        aw.ReadXml(xmlReader);
                        PasteViewEntry(aw, aNode);
                        return;
                    }
                }
            }

            // Reached only when the reader is exhausted without a recognised element.
            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain an object cockpit definition."));
        }

        /// <summary>
        /// Replaces a secondary view in place, keeping its name. Which definitions are marked
        /// changed depends on the parent node's Tag: cockpit plus its object view, wizard step plus
        /// its wizard, or the wizard alone. Any other parent reads nothing and falls through to the
        /// error.
        /// </summary>
        private void PasteInSecondaryView(XmlReader xmlReader, TreeNode aNode) {
            AlfaViewManager avm = this.VM;
            SecondaryViewDef secView = (SecondaryViewDef)aNode.Tag;
            TreeNode parent = aNode.Parent;

            // Cockpit parent: the grandparent node must hold the AlfaObjectViewDef, which is
            // marked changed together with the cockpit.
            if (parent.Tag is AlfaObjectCockpitDef) {
                AlfaObjectCockpitDef cockpit = (AlfaObjectCockpitDef)parent.Tag;
                parent = parent.Parent;

                AlfaObjectViewDef objView = (AlfaObjectViewDef)parent.Tag;
                string secViewName = secView.Name;

                while (xmlReader.Read()) {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "SecondaryViewDef") {
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace the secondary view definition?")) return;

                        secView.ReadXml(xmlReader);
                        // The name captured before ReadXml is put back, so the replaced view keeps
                        // its place in name lookups.
                        secView.Name = secViewName;
                        this.SetChanges(cockpit);
                        this.SetChanges(objView);
                        return;
                    }
                }
            } else if (parent.Tag is AlfaWizardStep) {
                AlfaWizardStep wizardStep = (AlfaWizardStep)parent.Tag;
                parent = parent.Parent;

                AlfaWizardDef wizardDef = (AlfaWizardDef)parent.Tag;
                string secViewName = secView.Name;

                while (xmlReader.Read()) {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "SecondaryViewDef") {
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace the secondary view definition?")) return;
                        secView.ReadXml(xmlReader);
                        secView.Name = secViewName;
                        this.SetChanges(wizardStep);
                        this.SetChanges(wizardDef);
                        return;
                    }
                }
            } else if (parent.Tag is AlfaWizardDef) {
                AlfaWizardDef wizardDef = (AlfaWizardDef)parent.Tag;
                string secViewName = secView.Name;

                while (xmlReader.Read()) {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "SecondaryViewDef") {
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace the secondary view definition?")) return;

                        secView.ReadXml(xmlReader);
                        secView.Name = secViewName;
                        this.SetChanges(wizardDef);
                        return;
                    }
                }
            }

            // Also shown when the parent's Tag is none of the three handled types.
            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain an secondary view definition."));
        }

        /// <summary>
        /// Either replaces the whole icon group with a freshly read object or appends one icon to
        /// it. Unlike the cockpit paste, the replacement is a new object, so Name, Reference and
        /// TechInfo are copied from the old group and the new one is swapped into the same list
        /// position.
        /// </summary>
        private void PasteInIconGroupDef(XmlReader xmlReader, TreeNode aNode) {
            AlfaViewManager avm = this.VM;
            AlfaIconGroupDef iconGroup = (AlfaIconGroupDef)aNode.Tag;
            TreeNode parent = aNode.Parent;
            string iconGroupName = iconGroup.Name;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element) {
                    if (xmlReader.Name == "AlfaIconGroupDef") {
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace the icon group definition?")) return;

                        AlfaIconGroupDef newIconGroup = new AlfaIconGroupDef();
                        newIconGroup.ReadXml(xmlReader);
                        newIconGroup.Name = iconGroupName;
                        newIconGroup.Reference = iconGroup.Reference;
                        newIconGroup.TechInfo = iconGroup.TechInfo;
                        // The old group's TechInfo is carried over and then
                        // ChangeTechInfoAsCreated(false) is called on it.
                        newIconGroup.TechInfo.ChangeTechInfoAsCreated(false);

                        // Remove then Insert at the same index keeps the group's order;
                        // precondition: the group must be in avm.IconGroups, since IndexOf gives
                        // -1 otherwise and RemoveAt throws.
                        int iconGroupIndex = avm.IconGroups.IndexOf(iconGroup);
                        avm.IconGroups.RemoveAt(iconGroupIndex);
                        avm.IconGroups.Insert(iconGroupIndex, newIconGroup);
                        // The node still points at the old object until its Tag is switched here.
                        aNode.Tag = newIconGroup;
                        // In design light mode every pasted definition is forced to read-only
                        // access and made visible; the same step recurs throughout this file.
                        if (this.IsDesignLightMode) {
                            newIconGroup.Accessibility = AlfaAccessibility.Read;
                            newIconGroup.Visibility = Visibility.Visible;
                        }

                        // The rescan starts at Nodes[0], the tree's first root, because the group
                        // object itself was replaced and not just edited.
                        this.RescanIconGroups(this.Nodes[0]);
                        this.SetChanges(newIconGroup);
                        return;
                    } else if (xmlReader.Name == "AlfaIconDef") {
                        // The icon is appended as read, with no name uniqueness check, and only
                        // the owning group is marked changed.
                        AlfaIconDef icon = new AlfaIconDef();
                        icon.ReadXml(xmlReader);
                        iconGroup.Icons.Add(icon);
                        if (this.IsDesignLightMode) {
                            icon.Accessibility = AlfaAccessibility.Read;
                            icon.Visibility = Visibility.Visible;
                        }
                        this.SetChanges(iconGroup);
                        this.RescanIconGroupDefNode(aNode);
                        return;
                    }
                }
            }

            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a relevant definition."));
        }

        /// <summary>
        /// Adds a pasted wizard as a new top-level definition; the target node is not consulted.
        /// </summary>
        private void PasteInWizardRoot(XmlReader xmlReader, TreeNode aNode) {
            AlfaViewManager avm = this.VM;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizard") {
                    AlfaWizardDef view = new AlfaWizardDef();
                    view.ReadXml(xmlReader);
                    // GetWizardUniqueName adjusts the pasted name, and the new Guid below gives
                    // the copy its own identity, so the source wizard and the paste never share
                    // name or Guid.
                    view.Name = avm.GetWizardUniqueName(view.Name);
                    view.TechInfo.ChangeTechInfoAsCreated(false);
                    if (this.IsDesignLightMode) {
                        view.Accessibility = AlfaAccessibility.Read;
                        view.Visibility = Visibility.Visible;
                    }
                    view.Guid = AlfaGuid.New();
                    avm.Wizards.Add(view);
                    // Sorting after Add means the new wizard's position follows the collection's
                    // ordering, not the end of the list.
                    avm.Wizards.Sort();

                    this.SetChanges(view);
                    this.RescanWizards(view);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a wizard definition."));
        }

        /// <summary>
        /// Replaces the wizard in place without a confirmation prompt, or adds a step or secondary
        /// view to it. Name and a rebuilt IxviDexInfo are captured before ReadXml and restored
        /// after it, then ChangeTechInfo is called on the restored info.
        /// </summary>
        private void PasteInWizardDef(XmlReader xmlReader, TreeNode aNode) {
            AlfaViewManager avm = this.VM;
            AlfaWizardDef wizardDef = (AlfaWizardDef)aNode.Tag;
            TreeNode grNode = aNode.Parent;
            string objName = wizardDef.Name;
            IxviDexInfo techInfo = new IxviDexInfo(wizardDef.TechInfo);

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element) {
                    if (xmlReader.Name == "AlfaWizard") {
                        wizardDef.ReadXml(xmlReader);
                        wizardDef.Name = objName;
                        wizardDef.TechInfo = techInfo;
                        wizardDef.TechInfo.ChangeTechInfo();
                        if (this.IsDesignLightMode) {
                            wizardDef.Accessibility = AlfaAccessibility.Read;
                            wizardDef.Visibility = Visibility.Visible;
                        }
                        this.SetChanges(wizardDef);
                        // When the wizardRoot field is set, the wizard section is rescanned
                        // through RescanWizards; otherwise only this wizard's node is rebuilt.
                        if (this.wizardRoot != null) {
                            this.RescanWizards(aNode);
                        } else {
                            this.RescanWizardNode(aNode);
                        }
                        return;
                    } else if (xmlReader.Name == "AlfaWizardStep") {
                        AlfaWizardStep wizardStep = new AlfaWizardStep();
                        wizardStep.ReadXml(xmlReader);
                        // GetUniqueStepName takes no argument, so the pasted step's own name is
                        // discarded, whereas pasted secondary views keep theirs unless it clashes.
                        wizardStep.Name = wizardDef.GetUniqueStepName();
                        wizardDef.AddStep(wizardStep);
                        this.SetChanges(wizardDef);
                        this.RescanWizardNode(aNode);
                        return;
                    } else if (xmlReader.Name == "SecondaryViewDef") {
                        // The secondary view is constructed with the wizard as its owner before
                        // reading, and its pasted name is made unique among the wizard's views.
                        SecondaryViewDef secView = new SecondaryViewDef(wizardDef);
                        secView.ReadXml(xmlReader);
                        secView.Name = wizardDef.GetUniqueSecondaryViewName(secView.Name);
                        wizardDef.SecondaryViews.Add(secView);
                        this.SetChanges(wizardDef);
                        this.RescanWizardNode(aNode);
                        return;
                    }
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a wizard/wizard step definition."));
        }

        /// <summary>
        /// The wizard is found through GetWizardNode, so every branch marks the whole wizard
        /// changed and rebuilds its node, even when only the step changed. A whole step replaces
        /// this one in place, keeping its name and without a prompt; a condition or secondary view
        /// is added to the step.
        /// </summary>
        private void PasteInWizardStepDef(XmlReader xmlReader, TreeNode aNode) {
            AlfaViewManager avm = this.VM;
            AlfaWizardStep wizardStep = (AlfaWizardStep)aNode.Tag;
            TreeNode wizardNode = GetWizardNode(aNode);
            AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element) {
                    if (xmlReader.Name == "AlfaWizardStep") {
                        string stepName = wizardStep.Name;
                        wizardStep.ReadXml(xmlReader);
                        wizardStep.Name = stepName;

                        this.SetChanges(wizardDef);
                        this.RescanWizardNode(wizardNode);
                        return;
                    } else if (xmlReader.Name == "AlfaWizardCondition") {
                        AlfaWizardCondition cond = new AlfaWizardCondition();
                        cond.ReadXml(xmlReader);
                        // Pasted conditions go to PreConditions; post-checks are pasted elsewhere.
                        wizardStep.PreConditions.Add(cond);
                        this.SetChanges(wizardDef);
                        // BeginUpdate and EndUpdate bracket the rebuild and ExpandAll so the tree
                        // control redraws once, and ExpandAll keeps the new child visible after
                        // the rebuild.
                        this.BeginUpdate();
                        this.RescanWizardNode(wizardNode);
                        wizardNode.ExpandAll();
                        this.EndUpdate();
                        return;
                    } else if (xmlReader.Name == "SecondaryViewDef") {
                        SecondaryViewDef secView = new SecondaryViewDef(wizardStep);
                        secView.ReadXml(xmlReader);
                        // The name is made unique within this step's secondary views, not the
                        // wizard's.
                        secView.Name = wizardStep.GetUniqueSecondaryViewName(secView.Name);
                        wizardStep.SecondaryViews.Add(secView);
                        this.SetChanges(wizardDef);
                        this.BeginUpdate();
                        this.RescanWizardNode(wizardNode);
                        wizardNode.ExpandAll();
                        this.EndUpdate();
                        return;
                    }
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a wizard view definition."));
        }

        /// <summary>
        /// Overwrites the check in place with ReadXml; unlike step replacement, no field is
        /// preserved and no prompt is shown.
        /// </summary>
        private void PasteInWizardCheck(XmlReader xmlReader, TreeNode aNode) {
            AlfaViewManager avm = this.VM;
            AlfaWizardCheck check = (AlfaWizardCheck)aNode.Tag;
            TreeNode wizardNode = GetWizardNode(aNode);
            AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardCheck") {
                    check.ReadXml(xmlReader);

                    this.SetChanges(wizardDef);
                    this.RescanWizardNode(wizardNode);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a wizard check definition."));
        }

        private void PasteInWizardCondition(XmlReader xmlReader, TreeNode aNode) {
            AlfaViewManager avm = this.VM;
            AlfaWizardCondition cond = (AlfaWizardCondition)aNode.Tag;
            // Precondition: GetWizardNode must yield a node tagged AlfaWizardDef, or the cast
            // throws.
            AlfaWizardDef wizardDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardCondition") {
                    cond.ReadXml(xmlReader);

                    this.SetChanges(wizardDef);
                    // Only the parent's conditions are rescanned, passing the edited condition,
                    // instead of the whole wizard.
                    this.RescanWizardStepConditions(aNode.Parent, cond);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a wizard condition definition."));
        }

        /// <summary>
        /// Overwrites the action in place, keeping its EventType and Name, because the action's
        /// slot in the step is defined by the event it reacts to.
        /// </summary>
        private void PasteInWizardAction(XmlReader xmlReader, TreeNode aNode) {
            AlfaWizardAction action = (AlfaWizardAction)aNode.Tag;
            var eventType = action.EventType;
            var objName = action.Name;
            AlfaWizardDef wizardDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardAction") {
                    action.ReadXml(xmlReader);

                    action.EventType = eventType;
                    action.Name = objName;
                    this.SetChanges(wizardDef);
                    aNode.Name = action.ToString();
                    // COMPLETE is not kept on a StepExited action: for example, pasting a COMPLETE
                    // action onto a StepExited slot leaves it as NEXT.
                    if (action.EventType == WizardActionEventType.StepExited && action.ActionType == WizardActionType.COMPLETE) {
                        action.ActionType = WizardActionType.NEXT;
                    }
                    // Reselecting the node and refreshing the property grid makes the grid show
                    // the values just read.
                    this.SelectedNode = aNode;
                    this.propGrid.Refresh();
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a wizard action definition."));
        }

        /// <summary>
        /// Adds every AlfaWizardAction in the clipboard whose EventType matches this action list's
        /// EventType; the others are silently skipped. For example, two matching and one
        /// non-matching action give two new actions and two new nodes. The loop never stops early
        /// and shows no error when nothing matched.
        /// </summary>
        private void PasteInWizardStepActions(XmlReader xmlReader, TreeNode aNode) {
            AlfaWizardDef wizardDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
            AlfaWizardStep wizardStep = (AlfaWizardStep)aNode.Parent.Tag;
            AlfaWizardActionArray actions = (AlfaWizardActionArray)aNode.Tag;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardAction") {
                    AlfaWizardAction action = new AlfaWizardAction();
                    action.ReadXml(xmlReader);

                    if (action.EventType == actions.EventType) {
                        actions.Add(action);
                        this.SetChanges(wizardDef);
                        this.CreateWizardActionNode(aNode, action);
                    }
                }
            }
        }

        /// <summary>
        /// Appends every AlfaWizardCondition in the clipboard, with no filtering, and creates a
        /// node for each; an empty or unrelated clipboard does nothing and shows no error.
        /// </summary>
        private void PasteInWizardStepPreConditions(XmlReader xmlReader, TreeNode aNode) {
            AlfaWizardDef wizardDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
            AlfaWizardStep wizardStep = (AlfaWizardStep)aNode.Parent.Tag;
            AlfaWizardConditionArray conditions = (AlfaWizardConditionArray)aNode.Tag;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardCondition") {
                    AlfaWizardCondition cond = new AlfaWizardCondition();
                    cond.ReadXml(xmlReader);

                    conditions.Add(cond);
                    this.SetChanges(wizardDef);
                    this.CreateWizardConditionNode(aNode, cond);
                }
            }
        }

        /// <summary>
        /// Appends every AlfaWizardCheck in the clipboard to the parent step's CheckEntries and
        /// creates a node for each under aNode; nothing matching means nothing happens and no error
        /// is shown.
        /// </summary>
        private void PasteInWizardStepPostConditions(XmlReader xmlReader, TreeNode aNode) {
            AlfaWizardDef wizardDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
            AlfaWizardStep wizardStep = (AlfaWizardStep)aNode.Parent.Tag;
            AlfaWizardCheckArray checks = (AlfaWizardCheckArray)aNode.Tag;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardCheck") {
                    AlfaWizardCheck check = new AlfaWizardCheck();
                    check.ReadXml(xmlReader);

                    wizardStep.CheckEntries.Add(check);
                    this.SetChanges(wizardDef);
                    this.CreateWizardCheckNode(aNode, check);
                }
            }
        }

        /// <summary>
        /// Adds a pasted selector as a new top-level definition with a unique name, a new Guid and
        /// tech info marked as created, then sorts the list.
        /// </summary>
        private void PasteInSelectorRoot(XmlReader xmlReader, TreeNode aNode) {
            AlfaViewManager avm = this.VM;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaSelectorDef") {
                    AlfaSelectorDef selector = new AlfaSelectorDef();
                    selector.ReadXml(xmlReader);
                    selector.Name = avm.GetSelectorUniqueName(selector.Name);
                    selector.Guid = AlfaGuid.New();
                    selector.TechInfo.ChangeTechInfoAsCreated(false);
                    // RenameView is called after the name is made unique and before the selector
                    // joins the list.
                    selector.RenameView();
                    avm.Selectors.Add(selector);
                    avm.Selectors.Sort();
                    if (this.IsDesignLightMode) {
                        selector.Accessibility = AlfaAccessibility.Read;
                        selector.Visibility = Visibility.Visible;
                    }
                    // CreateSelectorsTree receives the new selector after it has been added and
                    // sorted.
                    this.SetChanges(selector);
                    this.CreateSelectorsTree(selector);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain an object view definition."));
        }

        /// <summary>
        /// Either replaces the selector in place after confirmation, keeping its name and tech info
        /// and calling ChangeTechInfo, or adds a class entry.
        /// </summary>
        private void PasteInSelectorDef(XmlReader xmlReader, TreeNode aNode) {
            AlfaSelectorDef selector = (AlfaSelectorDef)aNode.Tag;
            string selectorName = selector.Name;
            IxviDexInfo techInfo = new IxviDexInfo(selector.TechInfo);

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element) {
                    if (xmlReader.Name == "AlfaSelectorDef") {
                        if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the selector definition?"))) return;

                        selector.ReadXml(xmlReader);
                        selector.Name = selectorName;
                        selector.TechInfo = techInfo;
                        selector.TechInfo.ChangeTechInfo();
                        // RenameView runs after the original name is restored, so it sees the kept
                        // name rather than the pasted one.
                        selector.RenameView();
                        if (this.IsDesignLightMode) {
                            selector.Accessibility = AlfaAccessibility.Read;
                            selector.Visibility = Visibility.Visible;
                        }
                        this.SetChanges(selector);
                        this.CreateSelectorsTree(selector);
                        return;
                    } else if (xmlReader.Name == "AlfaSelectorClassEntry") {
                        AlfaSelectorClassEntry entry = new AlfaSelectorClassEntry();
                        entry.ReadXml(xmlReader);
                        // A pasted entry is rejected outright when ClassEntries.Contains reports
                        // it already present, so the paste cannot add a second entry for that
                        // class.
                        if (selector.ClassEntries.Contains(entry)) {
                            AlfaGui.ShowError(string.Format(Tr.Translate("Selector already contains entry for class {0}"), entry.ClassName));
                            return;
                        }
                        // RenameView(entry) is applied to the entry before it is added to
                        // ClassEntries.
                        selector.RenameView(entry);
                        selector.ClassEntries.Add(entry);
                        this.SetChanges(selector);
                        this.BeginUpdate();
                        this.CreateSelectorClassEntryNode(aNode, entry, entry);
                        this.EndUpdate();
                        return;
                    }
                }
            }

            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a selector definition."));
        }

        /// <summary>
        /// Swaps the target class entry for a freshly read one. The duplicate check ignores the
        /// entry being replaced: with the node on class Order, a pasted Order entry is allowed
        /// because FindByClassName returns the target itself, but a pasted Invoice entry is refused
        /// if another Invoice entry exists.
        /// </summary>
        private void PasteInSelectorClassEntry(XmlReader xmlReader, TreeNode aNode) {
            AlfaSelectorDef selector = (AlfaSelectorDef)aNode.Parent.Tag;
            AlfaSelectorClassEntry clsEntry = (AlfaSelectorClassEntry)aNode.Tag;
            string selectorName = selector.Name;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaSelectorClassEntry") {
                    AlfaSelectorClassEntry entry = new AlfaSelectorClassEntry();
                    entry.ReadXml(xmlReader);
                    AlfaSelectorClassEntry entryExists = selector.ClassEntries.FindByClassName(entry.ClassName);
                    if (entryExists != null && entryExists != clsEntry) {
                        AlfaGui.ShowError(string.Format(Tr.Translate("Selector already contains entry for class {0}"), entry.ClassName));
                        return;
                    }
                    // The prompt comes after the duplicate check, so the user is only asked when
                    // the paste could actually go ahead.
                    if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the class entry definition?"))) return;

                    // The old entry object is removed, not rewritten, so the node's Tag and Text
                    // must be pointed at the new entry below.
                    selector.ClassEntries.Remove(clsEntry);
                    selector.ClassEntries.Add(entry);
                    selector.RenameView(entry);
                    aNode.Tag = entry;
                    this.SetChanges(selector);
                    this.BeginUpdate();
                    aNode.Text = entry.ClassName;
                    // The node keeps its place in the tree; only its children are rebuilt for the
                    // new entry.
                    this.BuildSelectorClassEntryNode(aNode, selector);
                    this.EndUpdate();
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a class entry."));
        }

        /// <summary>
        /// aNode is one operation under a group node whose parent holds the AlfaClassSettings. A
        /// single operSet is reused for every ClassOperSetting element, so each read overwrites the
        /// previous one.
        /// </summary>
        private void PasteInClassOperSettings(XmlReader xmlReader, TreeNode aNode) {
            TreeNode aggrNode = aNode.Parent.Parent;
            TreeNode grNode = aNode.Parent;
            AlfaClassSettings aggr = aggrNode.Tag as AlfaClassSettings;
            ClassOperSettings operSet = new ClassOperSettings();
            ClassOperSettings trgSet = aNode.Tag as ClassOperSettings;
            bool isPasted = false;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ClassOperSetting") {
                    operSet.ReadXml(xmlReader);
                    // Settings from another class stop the paste at once, without the SetChanges
                    // and rebuild below, even if an earlier element was already copied.
                    if (operSet.ClassName != aggr.ClassName) {
                        AlfaGui.ShowInfo(Tr.Translate(AlfaInfo.PASTE_NOT_ALLOWED.GetDescription()));
                        return;
                    }
                    // ClassName is cleared before copying because it only served the class check
                    // above.
                    operSet.ClassName = null;
                    ClassOperSettings baseOperSet = aggr.Operations.GetOperation(operSet.OperName);
                    // The copy goes into the target only if its operation name is unused or
                    // belongs to the target itself. For example, pasting a Delete setting onto the
                    // Create node is skipped when a Delete operation already exists. Several
                    // accepted elements each overwrite trgSet, so the last one wins.
                    if (baseOperSet == null || baseOperSet == trgSet) {
                        operSet.CopyTo(trgSet);
                        isPasted = true;
                    }
                }
            }

            if (isPasted) {
                this.SetChanges(aggr);
                this.BeginUpdate();
                // The group's children are cleared and rebuilt from aggr.Operations, with trgSet
                // passed along to each node creation.
                grNode.Nodes.Clear();
                aggr.Operations.DoForEach(s => CreateClassOperSettingsNode(grNode, s, trgSet));
                this.EndUpdate();
            } else {
                AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a class operation settings."));
            }
        }

        /// <summary>
        /// Merges pasted operation settings into the class by operation name: a matching operation
        /// is overwritten and a missing one is added. For example, existing Create and Update plus
        /// a clipboard holding Update and Delete give Create, the pasted Update and a new Delete.
        /// </summary>
        private void PasteInClassOperSettingsRoot(XmlReader xmlReader, TreeNode aNode) {
            TreeNode aggrNode = aNode.Parent;
            TreeNode grNode = aNode;
            AlfaClassSettings aggr = aggrNode.Tag as AlfaClassSettings;
            bool isPasted = false;

            while (xmlReader.Read()) {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ClassOperSetting") {
                    ClassOperSettings operSet = new ClassOperSettings();
                    operSet.ReadXml(xmlReader);
                    // Same class check as the single-operation paste: the first foreign element
                    // ends the paste without marking changes.
                    if (operSet.ClassName != aggr.ClassName) {
                        AlfaGui.ShowInfo(Tr.Translate(AlfaInfo.PASTE_NOT_ALLOWED.GetDescription()));
                        return;
                    }
                    operSet.ClassName = null;
                    ClassOperSettings trgSet = aggr.Operations.GetOperation(operSet.OperName);
                    if (trgSet == null) {
                        // A missing operation gets an empty ClassOperSettings added to the list
                        // first, then filled by CopyTo below.
                        trgSet = new ClassOperSettings();
                        aggr.Operations.Add(trgSet);
                    }
                    operSet.CopyTo(trgSet);
                    isPasted = true;
                }
            }

            if (isPasted) {
                this.SetChanges(aggr);
                this.BeginUpdate();
                grNode.Nodes.Clear();
                aggr.Operations.DoForEach(s => CreateClassOperSettingsNode(grNode, s));
                this.EndUpdate();
                // The group node is selected after the rebuild, since its old child nodes were
                // cleared.
                this.SelectedNode = grNode;
            } else {
                AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a class operation settings."));
            }
        }
    }
}
