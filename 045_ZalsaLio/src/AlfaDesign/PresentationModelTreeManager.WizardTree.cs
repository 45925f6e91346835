/*
 * Adds or removes button and content-item settings for the selected design-tree node, and builds
 * the wizard, selector, view-scheme and visualization-item branches of the tree. The command
 * handlers follow one sequence. They read the class settings and the node's Tag, collect
 * candidates that are not yet configured, and show a selection dialog. They then change a settings
 * list, register the change with both SetChanges and ms.ExpandManager.SetChanges, and add or
 * rebuild child nodes between BeginUpdate and EndUpdate. The builders recurse from parent to
 * child, store the shown model object in each node's Tag and select the node that matches aSelObj.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using BellaTra;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Offers the buttons of the object view named by the selected content area that have no
        /// entry in its ButtonSettings yet, then adds the chosen one as a setting owned by that
        /// content area.
        /// </summary>
        private void CmModifyContentAreaButton(AlfaUniEntry entry)
        {
            try
            {
                AlfaClassSettings settings = GetClassSettings(SelectedNode);

                // If the node's Tag is not content-area settings, caSet is null and reading
                // caSet.Name throws; the catch block at the end shows that message instead of
                // changing anything.
                ClassContentAreaSettings caSet = SelectedNode.Tag as ClassContentAreaSettings;

                AlfaObjectViewDef objectView = VM.GetObjectViewDef(caSet.Name);

                if (objectView == null) return;

                // buttonInfo is keyed by the bare button Name, while displayItems holds
                // "Caption:Name" strings, so the chosen display string is mapped back by
                // splitting. Dictionary.Add throws if the view lists two buttons with the same
                // Name, and the catch block reports it.
                Dictionary<string, AlfaButton> buttonInfo = new Dictionary<string, AlfaButton>();
                List<string> displayItems = new List<string>();

                objectView.Buttons.ForEach(btn =>
                {
                    // Uses string.Equals, so matching against existing settings is case-sensitive
                    // and ordinal; a button is skipped only when its exact Name is already an
                    // OperName.
                    if (caSet.ButtonSettings.Any(bSet => bSet.OperName.Equals(btn.Name)) == false)
                    {
                        buttonInfo.Add(btn.Name, btn);
                        displayItems.Add(btn.Caption + ":" + btn.Name);
                    }
                });

                // Nothing left to add: either the view has no buttons or every one is already
                // configured.
                if (buttonInfo.Count == 0)
                {
                    AlfaGui.ShowInfo(Tr.Translate("No buttons found"));
                    return;
                }

                AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();

                dlg.Items = displayItems;
                dlg.MultiSelect = false;

                DialogResult dr = dlg.ShowDialog();

                dlg.Dispose();

                // Cancel or close leaves the settings untouched.
                if (dr != DialogResult.OK) return;

                IList selected = dlg.Selection;

                if (selected.Count == 0) return;

                // Takes the part after the last ':' to recover the dictionary key. For example,
                // the display item "Save:SaveObj" gives "SaveObj", which is the Name used as the
                // key in buttonInfo.
                string objectName = selected[0].ToString()?.Split(":")?.Last();

                if (buttonInfo.TryGetValue(objectName, out AlfaButton btnDef))
                {
                    ClassButtonSettings newButtonSettings = null;

                    newButtonSettings = new ClassButtonSettings()
                    {
                        OperName = btnDef.Name,
                        AccessRight = btnDef.Access,
                        Caption = btnDef.Caption,
                        Location = btnDef.Location,
                        Picture = btnDef.Picture,
                        OwnerType = "ContentArea",
                        OwnerName = caSet.Name,
                    };

                    // The setting is appended to the live list held by the node's Tag, so the tree
                    // node created below and the saved settings refer to the same object.
                    caSet.ButtonSettings.Add(newButtonSettings);

                    // The class settings are flagged as changed in this manager and in the expand
                    // manager, so both track the new entry.
                    SetChanges(settings);
                    ms.ExpandManager.SetChanges(settings);

                    BeginUpdate();
                    CreateContentAreaClassButtonSettingsNode(SelectedNode, newButtonSettings, newButtonSettings);
                    EndUpdate();
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Builds a candidate list for the presentation named by the selected node's text. It
        /// combines the standard buttons the presentation enables with its defined buttons that
        /// have no setting yet, then adds the chosen one to the matching POSettings entry. Here the
        /// dictionary keys are the display strings themselves, so the selection is looked up
        /// without splitting.
        /// </summary>
        private void CmCreatePOButtonSettings(AlfaUniEntry entry)
        {
            try
            {
                AlfaClassSettings settings = GetClassSettings(SelectedNode);

                // first fill information about the presentation buttons

                Dictionary<string, AlfaButton> buttonInfo =
                    new Dictionary<string, AlfaButton>();

                string nameKey = SelectedNode.Text.ToString();

                // The presentation is found by the node's visible text, so the node text must
                // equal the presentation name. With no definition, buttonInfo stays empty and the
                // "No buttons found" notice is shown.
                AlfaPresentationDef aDef = ms.ViewManager.GetPresentationDef(nameKey);

                if (aDef != null)
                {
                    // Each entry pairs a standard operation name with a check of the matching
                    // Has...Button flag on aDef. The check is only read when the loop below
                    // invokes it.
                    Dictionary<string, Func<bool>> buttonChecks = new()
                    {
                        { "Edit", () => {return aDef.HasEditButton;} },
                        { "Delete", () => {return aDef.HasDeleteButton;} },
                        { "Detach", () => {return aDef.HasDetachButton;} },
                        { "Navigate", () => {return aDef.HasNavigateButton;} },
                        { "Show", () => {return aDef.HasShowButton;} }
                    };

                    foreach (KeyValuePair<string, Func<bool>> check in buttonChecks)
                    {
                        if (check.Value.Invoke())
                        {
                            AlfaButton newButton = new AlfaButton(check.Key);
                            newButton.Name = check.Key;
                            newButton.Caption = check.Key;
                            newButton.Picture = "";
                            newButton.Location = ButtonLocation.OnContentMenu;
                            // The key doubles the name, for example "Edit:Edit", to match the
                            // "Caption:Name" form used for defined buttons. The indexer overwrites
                            // instead of throwing, so a defined button with caption and name
                            // "Edit" later replaces this entry under the same key.
                            buttonInfo[check.Key + ":" + check.Key] = newButton;
                        }
                    }

                    AlfaButtonArray buttons = aDef.GetAllButtons();

                    // buttonSettings is null when no POSettings entry is named nameKey.
                    // Enumerable.Any then throws ArgumentNullException, which the catch block
                    // reports.
                    List<ClassButtonSettings> buttonSettings = settings.POSettings
                        .Find(c => c.Name == nameKey)?.ButtonSettings;

                    foreach (var button in buttons)
                    {
                        // Compares by the part after the last ':' of the button's string form
                        // against existing OperName values.
                        string operationName = button.ToString().Split(":")?.Last();

                        if (buttonSettings.Any(b => b.OperName == operationName) == false)
                        {
                            // A blank caption shows just the name, while a caption gives
                            // "Caption:Name". For example, caption "" with name "Print" shows
                            // "Print", and caption "Print" with name "Print" shows "Print:Print".
                            string nameToShow = String.IsNullOrWhiteSpace(button.Caption)
                                ? button.Name : button.Caption + ":" + button.Name;

                            buttonInfo[nameToShow] = button;
                        }
                    }
                }

                if (buttonInfo.Count == 0)
                {
                    AlfaGui.ShowInfo(Tr.Translate("No buttons found"));
                    return;
                }

                // The dialog lists exactly the dictionary keys, so any item the user picks is a
                // valid key for TryGetValue below.
                List<string> displayItems = buttonInfo.Select(kvp => kvp.Key).ToList();

                AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();

                dlg.Items = displayItems;
                dlg.MultiSelect = false;

                DialogResult dr = dlg.ShowDialog();

                dlg.Dispose();

                if (dr != DialogResult.OK) return;

                IList selected = dlg.Selection;

                if (selected.Count == 0) return;

                // Reads the class settings from the grandparent node's Tag instead of
                // GetClassSettings. This relies on the tree having class node, then
                // presentation-settings node, then the selected node.
                AlfaClassSettings pSettings = SelectedNode.Parent.Parent.Tag as AlfaClassSettings;

                string objectName = selected[0].ToString();

                if (buttonInfo.TryGetValue(objectName, out AlfaButton btnDef))
                {
                    ClassButtonSettings newButtonSettings = null;

                    newButtonSettings = new ClassButtonSettings()
                    {
                        OperName = btnDef.Name,
                        AccessRight = btnDef.Access,
                        Caption = btnDef.Caption,
                        Location = btnDef.Location,
                        Picture = btnDef.Picture,
                    };

                    // Looks the POSettings entry up again by the node text; if none matches, Find
                    // returns null and the Add call throws into the catch block.
                    pSettings.POSettings.Find(c => c.Name == SelectedNode.Text.ToString())
                        .ButtonSettings.Add(newButtonSettings);

                    SetChanges(pSettings);

                    ms.ExpandManager.SetChanges(pSettings);

                    BeginUpdate();

                    CreateClassButtonSettingsNode(SelectedNode, newButtonSettings, newButtonSettings);

                    EndUpdate();
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Lists the operation names of the selected presentation's button settings in a check
        /// dialog and removes every checked one. The node's children are then rebuilt from what
        /// remains.
        /// </summary>
        private void CmDeleteMultiplePOButtonSettings(AlfaUniEntry entry)
        {
            try
            {
                GetClassSettings(SelectedNode);

                ClassPOSettings poSettings = SelectedNode.Tag as ClassPOSettings;

                AlfaStrArray arr = new AlfaStrArray();

                poSettings.ButtonSettings.ForEach(itSet => { arr.Add(GetOperName(itSet)); });

                AlfaCheckObjectsDlg eDlg = new AlfaCheckObjectsDlg(null);

                eDlg.InitializeWithoutSort(Tr.Translate("Select to Delete Entries"));

                eDlg.EditValue = arr;

                DialogResult dr = eDlg.ShowDialog();

                eDlg.Dispose();

                if (dr != DialogResult.OK) return;

                // The dialog returns the checked names through EditValue; a null result means
                // nothing is removed.
                IList selected = (IList)eDlg.EditValue;

                if (selected == null) return;

                AlfaClassSettings clSettings = GetClassSettings(SelectedNode);

                // The class settings are flagged as changed as soon as the dialog is confirmed,
                // even if no checked name finds a match below.
                SetChanges(clSettings);

                foreach (string item in selected)
                {
                    // Matches case-insensitively and removes only the first match per checked
                    // name. Two settings with the same operation name therefore need that name
                    // listed and checked twice to remove both.
                    int idx = poSettings.ButtonSettings.FindIndex(
                        btIdx => string.Equals(GetOperName(btIdx), item,
                            StringComparison.OrdinalIgnoreCase));

                    if (idx != -1)
                    {
                        poSettings.ButtonSettings.RemoveAt(idx);
                    }
                }

                BeginUpdate();

                // The children are cleared and recreated from the remaining list, not removed one
                // by one, so the tree order follows ButtonSettings after the removals.
                SelectedNode.Nodes.Clear();

                poSettings.ButtonSettings.ForEach(poSet =>
                {
                    CreateClassPOButtonsSettingsNode(SelectedNode, poSet);
                });

                EndUpdate();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Adds a content-item setting to the selected content page. The page's entry is found in
        /// the object view named by the parent content area, and its sub-entries that have no
        /// setting yet are offered. Unlike the button commands, an empty candidate list shows the
        /// dialog with nothing to pick instead of an early notice.
        /// </summary>
        private void CmCreateContentItemSettings(AlfaUniEntry entry)
        {
            try
            {
                AlfaClassSettings settings = GetClassSettings(SelectedNode);

                // The parent node's Tag must be the content area and the selected node's Tag the
                // page; a null from either cast throws when used and is reported by the catch
                // block.
                ClassContentAreaSettings ca = SelectedNode.Parent.Tag as ClassContentAreaSettings;

                ClassContentPageSettings cpSet = SelectedNode.Tag as ClassContentPageSettings;

                AlfaObjectViewDef objectView = VM.GetObjectViewDef(ca.Name);

                if (objectView == null) return;

                // The page is matched to a view entry by name. Without a match, or without the
                // object view, the command ends silently.
                AlfaViewEntry pageEntry = objectView.Entries.Find(p => p.Name == cpSet.Name);

                if (pageEntry == null) return;

                AlfaStrArray arr = new AlfaStrArray();

                foreach (AlfaViewEntry itemEntry in pageEntry.SubEntries)
                {
                    if (cpSet.Items.Find(ciSet => ciSet.Name == itemEntry.Name) == null)
                        arr.Add(itemEntry.Name);
                }

                AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();

                dlg.Items = arr;
                dlg.MultiSelect = false;

                DialogResult dr = dlg.ShowDialog();

                dlg.Dispose();

                if (dr != DialogResult.OK) return;

                IList selected = dlg.Selection;

                if (selected.Count == 0) return;

                // The selection is read back as a string; a non-string item gives null and then
                // matches no sub-entry.
                string sel = selected[0] as string;

                // groupEntry is set only when the chosen sub-entry is of type Group, so other
                // items get a null GroupViewEntry and no design-time data.
                AlfaViewEntry groupEntry = pageEntry.SubEntries.Where(s => s.Name == sel
                    && s.Type == AlfaViewEntry.Types.Group).FirstOrDefault();

                ClassContentItemSettings items = new ClassContentItemSettings()
                {
                    Name = sel,
                    GroupViewEntry = groupEntry
                };

                if (groupEntry != null)
                {
                    // Design-time data needs the model class behind these settings; if ms cannot
                    // find it by name, the item is still added without that data.
                    AlfaClass alfaClass = ms.FindClassByName(settings.ClassName);

                    if (alfaClass != null)
                    {
                        items.DesignTimeData = new ClassContentItemSettingsDesignData(
                            settings, alfaClass);
                    }
                }

                cpSet.Items.Add(items);

                SetChanges(settings);
                ms.ExpandManager.SetChanges(settings);

                BeginUpdate();

                CreateContentItemSettingsNode(SelectedNode, items);

                EndUpdate();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Puts one group node per wizard group under wizardRoot, each holding the wizards whose
        /// Group equals that name, then adds wizards with an empty Group directly under the root.
        /// For example, groups ["A"] with wizards w1 (Group "A") and w2 (Group "") give root → A →
        /// w1, and root → w2.
        /// </summary>
        private void CreateWizardTree(object aSelObj)
        {
            AlfaViewManager vm = VM;

            AlfaStrArray groups = vm.GetWizardGroups();

            for (int i = 0; i < groups.Count; i++)
            {
                TreeNode node = wizardRoot.Nodes.Add(groups[i]);
                // Group nodes carry the string "WizardGroup" as their Tag instead of a model
                // object, which sets them apart from wizard nodes tagged with AlfaWizardDef.
                node.Tag = "WizardGroup";
                node.ImageKey = GROUP;
                node.SelectedImageKey = GROUP;

                for (int j = 0; j < vm.Wizards.Count; j++)
                {
                    AlfaWizardDef aDef = vm.Wizards[j];

                    if (aDef.Group == groups[i]) { CreateWizardNode(node, aDef, aSelObj); }
                }
            }
            for (int j = 0; j < vm.Wizards.Count; j++)
            {
                AlfaWizardDef aDef = vm.Wizards[j];

                if (aDef.Group == "") { CreateWizardNode(wizardRoot, aDef, aSelObj); }
            }
        }

        /// <summary>
        /// Adds a wizard node with its steps and secondary views as children. In design light mode
        /// a wizard that is not Visible is skipped and null is returned, so callers must allow for
        /// a null node.
        /// </summary>
        public TreeNode CreateWizardNode(TreeNode aParentNode, AlfaWizardDef aDef, object aSelObj)
        {
            if (IsDesignLightMode && aDef.Visibility != Visibility.Visible) return null;

            TreeNode newNode = aParentNode.Nodes.Add(aDef.Name);

            newNode.Tag = aDef;
            // The image key joins "Wizard" with the accessibility value; a technical warning then
            // replaces both keys with "Warning".
            newNode.ImageKey = "Wizard" + aDef.Accessibility.ToString();
            newNode.SelectedImageKey = newNode.ImageKey;

            if (aDef.TechInfo.Warning)
            {
                newNode.SelectedImageKey = "Warning";
                newNode.ImageKey = "Warning";
            }

            for (int i = 0; i < aDef.Steps.Count; i++)
            {
                CreateWizardStepNode(newNode, aDef.Steps[i], aSelObj);
            }

            for (int i = 0; i < aDef.SecondaryViews.Count; i++)
            {
                CreateSecondaryViewNode(newNode, aDef.SecondaryViews[i], aSelObj);
            }

            // aDef is compared with an object-typed value, so == is a reference comparison here:
            // only the same instance is selected, expanded and scrolled into view.
            if (aDef == aSelObj)
            {
                this.SelectedNode = newNode;
                newNode.Expand();
                newNode.EnsureVisible();
            }
            return newNode;
        }

        /// <summary>
        /// Creates a step node tagged with the step, then fills its children through
        /// RescanWizardStepNode, which also handles nested steps.
        /// </summary>
        private TreeNode CreateWizardStepNode(TreeNode aParentNode, AlfaWizardStep aStep, object aSelObj)
        {
            TreeNode newNode = aParentNode.Nodes.Add(aStep.Name);

            newNode.Tag = aStep;
            newNode.ImageKey = "WizardStep";
            newNode.SelectedImageKey = "WizardStep";

            RescanWizardStepNode(newNode, aStep, aSelObj);

            return newNode;
        }

        /// <summary>
        /// Rebuilds a step node's children in a fixed order: pre-conditions, entry actions,
        /// post-conditions, exit actions, cancel actions, then nested steps and secondary views.
        /// Clearing first makes it safe to call again on an existing node.
        /// </summary>
        private void RescanWizardStepNode(TreeNode aNode, AlfaWizardStep aStep, object aSelObj)
        {
            aNode.Nodes.Clear();

            TreeNode preCondNode = aNode.Nodes.Add(Tr.Translate("Pre-Conditions"));

            // Each group node's Tag is the step's collection itself, which the Rescan helpers cast
            // back to read the entries. The actions and checks helpers build with a null
            // selection, so within a step only conditions, nested steps, secondary views and the
            // step itself can take aSelObj.
            preCondNode.Tag = aStep.PreConditions;
            preCondNode.ImageKey = GROUP;
            preCondNode.SelectedImageKey = GROUP;
            RescanWizardStepConditions(preCondNode, aSelObj);

            TreeNode preActionNode = aNode.Nodes.Add(Tr.Translate("Action on Entered Step"));
            preActionNode.Tag = aStep.PreActions;
            preActionNode.ImageKey = GROUP;
            preActionNode.SelectedImageKey = GROUP;
            RescanWizardStepActions(preActionNode);

            TreeNode checkNode = aNode.Nodes.Add(Tr.Translate("Post-Conditions"));
            checkNode.Tag = aStep.CheckEntries;
            checkNode.ImageKey = GROUP;
            checkNode.SelectedImageKey = GROUP;
            RescanWizardStepCheckEntries(checkNode);

            TreeNode postActionNode = aNode.Nodes.Add(Tr.Translate("Action on Exited Step"));
            postActionNode.Tag = aStep.PostActions;
            postActionNode.ImageKey = GROUP;
            postActionNode.SelectedImageKey = GROUP;
            RescanWizardStepActions(postActionNode);

            TreeNode cancelNode = aNode.Nodes.Add(Tr.Translate("Action on Cancelled Step"));
            cancelNode.Tag = aStep.CancelActions;
            cancelNode.ImageKey = GROUP;
            cancelNode.SelectedImageKey = GROUP;
            RescanWizardStepActions(cancelNode);

            for (int i = 0; i < aStep.Steps.Count; i++)
            {
                // Recurses through CreateWizardStepNode, so steps nested at any depth get the same
                // five groups.
                CreateWizardStepNode(aNode, aStep.Steps[i], aSelObj);
            }

            for (int i = 0; i < aStep.SecondaryViews.Count; i++)
            {
                CreateSecondaryViewNode(aNode, aStep.SecondaryViews[i], aSelObj);
            }

            // The step is selected after its children are built; if aSelObj is this step, this
            // call decides the final selected node.
            if (aStep == aSelObj)
            {
                this.SelectedNode = aNode;
                aNode.Expand();
                aNode.EnsureVisible();
            }
        }

        private TreeNode CreateWizardCheckNode(TreeNode aParentNode, AlfaWizardCheck ceDef, object aSelObj)
        {
            TreeNode newNode = aParentNode.Nodes.Add(ceDef.ToString());

            newNode.ImageKey = "StepCondition";
            newNode.SelectedImageKey = "StepCondition";
            newNode.Tag = ceDef;

            if (ceDef == aSelObj)
            {
                this.SelectedNode = newNode;
                newNode.Expand();
                newNode.EnsureVisible();
            }

            return newNode;
        }

        private TreeNode CreateWizardConditionNode(TreeNode aParentNode, AlfaWizardCondition ceDef, object aSelObj)
        {
            TreeNode newNode = aParentNode.Nodes.Add(ceDef.ToString());

            newNode.ImageKey = "StepCondition";
            newNode.SelectedImageKey = "StepCondition";
            newNode.Tag = ceDef;

            if (ceDef == aSelObj)
            {
                this.SelectedNode = newNode;
                newNode.Expand();
                newNode.EnsureVisible();
            }

            return newNode;
        }

        /// <summary>
        /// Labels an action with its trimmed name, or with its EventType when the name is empty or
        /// only whitespace.
        /// </summary>
        private TreeNode CreateWizardActionNode(TreeNode aParentNode, AlfaWizardAction anAction, object aSelObj)
        {
            string text = anAction.Name.Trim();

            if (String.IsNullOrEmpty(text))
            {
                text = anAction.EventType.ToString();
            }

            TreeNode newNode = aParentNode.Nodes.Add(text);

            newNode.ImageKey = "StepAction";
            newNode.SelectedImageKey = "StepAction";
            newNode.Tag = anAction;

            if (anAction == aSelObj)
            {
                this.SelectedNode = newNode;
                newNode.Expand();
                newNode.EnsureVisible();
            }

            return newNode;
        }

        /// <summary>
        /// Refreshes an existing wizard node after its definition changed. It rereads the name and
        /// image from the Tag and rebuilds all children with no selection, then selects, expands
        /// and reveals the wizard node itself.
        /// </summary>
        private void RescanWizardNode(TreeNode aNode)
        {
            AlfaWizardDef newDef = (AlfaWizardDef)aNode.Tag;

            aNode.Text = newDef.Name;

            // BeginUpdate and EndUpdate wrap the clear and rebuild so the tree is not redrawn for
            // each added child.
            BeginUpdate();

            aNode.Nodes.Clear();
            aNode.ImageKey = "Wizard" + newDef.Accessibility.ToString();
            aNode.SelectedImageKey = aNode.ImageKey;

            if (newDef.TechInfo.Warning)
            {
                aNode.SelectedImageKey = "Warning";
                aNode.ImageKey = "Warning";
            }

            for (int i = 0; i < newDef.Steps.Count; i++)
            {
                CreateWizardStepNode(aNode, newDef.Steps[i], null);
            }

            for (int i = 0; i < newDef.SecondaryViews.Count; i++)
            {
                CreateSecondaryViewNode(aNode, newDef.SecondaryViews[i], null);
            }

            EndUpdate();

            this.SelectedNode = aNode;
            aNode.Expand();
            aNode.EnsureVisible();
        }

        /// <summary>
        /// aNode.Tag must be the action array set in RescanWizardStepNode; any other Tag makes the
        /// cast throw InvalidCastException.
        /// </summary>
        private void RescanWizardStepActions(TreeNode aNode)
        {
            aNode.Nodes.Clear();

            AlfaWizardActionArray actions = (AlfaWizardActionArray)aNode.Tag;

            for (int i = 0; i < actions.Count; i++)
            {
                CreateWizardActionNode(aNode, actions[i], null);
            }
        }

        /// <summary>
        /// Unlike the action and check helpers, this one passes aSelObj through, so a selected
        /// condition is revealed while the step is built.
        /// </summary>
        private void RescanWizardStepConditions(TreeNode aNode, object aSelObj)
        {
            aNode.Nodes.Clear();

            AlfaWizardConditionArray ces = (AlfaWizardConditionArray)aNode.Tag;

            for (int i = 0; i < ces.Count; i++)
            {
                CreateWizardConditionNode(aNode, ces[i], aSelObj);
            }
        }

        private void RescanWizardStepCheckEntries(TreeNode aNode)
        {
            aNode.Nodes.Clear();

            AlfaWizardCheckArray ces = (AlfaWizardCheckArray)aNode.Tag;

            for (int i = 0; i < ces.Count; i++)
            {
                CreateWizardCheckNode(aNode, ces[i], null);
            }
        }

        /// <summary>
        /// Uses Equals with a null guard instead of reference ==, so a selection equal to aDef by
        /// its own Equals also selects this node.
        /// </summary>
        private TreeNode CreateViewSchemeNode(TreeNode aParentNode, AlfaViewScheme aDef, object aSelObj)
        {
            TreeNode newNode = aParentNode.Nodes.Add(aDef.Name);
            newNode.ImageKey = "ViewScheme" + aDef.Accessibility.ToString();
            newNode.SelectedImageKey = newNode.ImageKey;
            newNode.Tag = aDef;

            if (aSelObj != null && aDef.Equals(aSelObj))
            {
                this.SelectedNode = newNode;
                SelectedNode.EnsureVisible();
            }

            return newNode;
        }

        /// <summary>
        /// Sorts ClassEntries in place before building, which changes the order stored in the
        /// definition itself as well as the order of the child nodes.
        /// </summary>
        private TreeNode CreateSelectorNode(TreeNode aParentNode, AlfaSelectorDef aDef, object aSelObj)
        {
            TreeNode newNode = aParentNode.Nodes.Add(aDef.Name);
            newNode.ImageKey = "Selector" + aDef.Accessibility.ToString();
            newNode.SelectedImageKey = newNode.ImageKey;
            newNode.Tag = aDef;
            aDef.ClassEntries.Sort();

            BuildSelectorNode(newNode, aSelObj);

            return newNode;
        }

        /// <summary>
        /// Rebuilds a selector node's class-entry children from its Tag. The selector is selected
        /// before its children are built, so a matching child entry then takes the selection.
        /// </summary>
        private void BuildSelectorNode(TreeNode aNode, object aSelObj)
        {
            AlfaSelectorDef aDef = (AlfaSelectorDef)aNode.Tag;

            aNode.Nodes.Clear();

            if (aSelObj != null && aDef.Equals(aSelObj))
            {
                this.SelectedNode = aNode;
                SelectedNode.EnsureVisible();
            }

            for (int i = 0; i < aDef.ClassEntries.Count; i++)
            {
                CreateSelectorClassEntryNode(aNode, aDef.ClassEntries[i], aSelObj);
            }
        }

        private TreeNode CreateSelectorClassEntryNode(TreeNode aParentNode, AlfaSelectorClassEntry anEntry, object aSelObj)
        {
            TreeNode newNode = aParentNode.Nodes.Add(anEntry.ClassName);
            newNode.ImageKey = "SelectorClassEntry";
            newNode.SelectedImageKey = newNode.ImageKey;
            newNode.Tag = anEntry;

            BuildSelectorClassEntryNode(newNode, aSelObj);

            return newNode;
        }

        /// <summary>
        /// Rebuilds a class-entry node. If the entry has a view, that view becomes its single child
        /// and is passed with the selection to RescanViewNode. The entry node is expanded whenever
        /// it has a view.
        /// </summary>
        private void BuildSelectorClassEntryNode(TreeNode aNode, object aSelObj)
        {
            aNode.Nodes.Clear();

            AlfaSelectorClassEntry anEntry = (AlfaSelectorClassEntry)aNode.Tag;

            if (aSelObj != null && anEntry == aSelObj)
            {
                this.SelectedNode = aNode;
                SelectedNode.EnsureVisible();
            }

            if (anEntry.ViewDef != null)
            {
                TreeNode newNode = aNode.Nodes.Add(anEntry.ViewDef.Name);
                newNode.Tag = anEntry.ViewDef;
                newNode.ImageKey = "View";
                newNode.SelectedImageKey = "View";
                aNode.Expand();

                if (aSelObj != null && anEntry.ViewDef == aSelObj)
                {
                    this.SelectedNode = newNode;
                    newNode.EnsureVisible();
                }

                RescanViewNode(newNode, aSelObj);
            }
        }

        /// <summary>
        /// Builds the visualization branch with the same group-then-ungrouped pattern as the wizard
        /// tree. It clears the root and resets its translated caption first, so it can be called
        /// again to rebuild the branch.
        /// </summary>
        private void CreateVisualizationItemsTree(object aSelObj)
        {
            visualizationRoot.Nodes.Clear();

            visualizationRoot.Text = Tr.Translate("Visualization Items");

            AlfaViewManager vm = VM;

            AlfaStrArray groups = vm.GetVisualizationItemGroups();

            for (int i = 0; i < groups.Count; i++)
            {
                TreeNode node = visualizationRoot.Nodes.Add(groups[i]);

                node.Tag = "VisualizationItemGroup";
                node.ImageKey = GROUP;
                node.SelectedImageKey = GROUP;

                for (int j = 0; j < vm.VisualizationItems.Count; j++)
                {
                    QuanoLix.VisualizationItem aDef = vm.VisualizationItems[j];

                    if (aDef.Group == groups[i])
                        CreateVisualizationItemNode(node, aDef, aSelObj);
                }
            }

            for (int i = 0; i < vm.VisualizationItems.Count; i++)
            {
                QuanoLix.VisualizationItem aDef = vm.VisualizationItems[i];

                if (aDef.Group == "") CreateVisualizationItemNode(visualizationRoot, aDef, aSelObj);
            }
        }

        /// <summary>
        /// Only adds the named node; its Tag, images and children are left to
        /// BuildVisualizationItemNode.
        /// </summary>
        private TreeNode CreateVisualizationItemNode(TreeNode aParentNode,
            QuanoLix.VisualizationItem anItem, object aSelObj)
        {
            TreeNode newNode = aParentNode.Nodes.Add(anItem.Name);

            BuildVisualizationItemNode(newNode, anItem, aSelObj);

            return newNode;
        }
    }
}
