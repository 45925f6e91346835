using QuanoLix;
using TorlafenCore;
using TorlafenCore.Core;
using TorlafenCore.Query;
using ZendeLin.ExpandWeb_Old;
using PrideRen;
using MibeNor;
using ZalveDor;
using ms;
using System;
using System.Collections;
using System.Linq;
namespace ZendeLin
{
    public class TorlafenPMDesigner : ExpandDesignerBase_OLD
    {
        TorlafenExplNode root;
        TorlafenExplNode classSettingsRoot;
        TorlafenExplNode presentationRoot;
        TorlafenExplNode customEditorRoot;
        TorlafenExplNode wizardRoot;

        private void CmNewVisibilityRule(PresentationEvent ev)
        {
            // Clears any error left by an earlier command. Exceptions below are stored in state
            // instead of propagating.
            state.Clear();
            try
            {
                if (this.SelectedNode == null)
                    return;

                TorlafenExplNode node = this.SelectedNode;
                // The selected node must hold a view definition, otherwise the cast throws and the
                // error goes into state.
                TorlafenViewDef viewDef = ((TorlafenViewDef)node.Tag);

                TorlafenVisibilityRule rule = new TorlafenVisibilityRule();
                int  i          = 1;
                rule.Name  = "Name" + i.ToString();

                // Tries Name1, Name2, … and keeps the first name the view's rules don't already
                // hold. If Name1 and Name2 are taken, the rule becomes Name3.
                while (viewDef.ControlVisibilityRules.Contains(rule.Name)) 
                    rule.Name = "Name" + (++i).ToString();

                viewDef.ControlVisibilityRules.Add(rule);

                SetChanges(viewDef);

                RescanViewNode(node, rule);
                PrepareTreeUpdate(node,  rule);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmGenerateCustomEditor(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null)
                    return;

                TorlafenViewManager vm = ModelSource.ViewManager;

                String className = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                if (String.IsNullOrWhiteSpace(className))
                    return;

                // An unknown class name ends the command silently, without an error.
                TorlafenClass c = vm.ModelSource.FindClassByName(className);

                if (c != null)
                    GenerateCustomEditor(c);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        TorlafenViewDef GenerateCustomEditor(TorlafenClass aClass)
        {
            TorlafenViewDef customEditor = ModelSource.ViewManager.GenerateCustomEditor(aClass);
            ModelSource.ViewManager.CustomEditors.Add(customEditor);

            // The custom editor list is re-sorted after each insert to keep it ordered.
            ModelSource.ViewManager.CustomEditors.Sort();

            SetChanges(customEditor);

            RescanCustomEditors(customEditor);
            PrepareTreeUpdate(this.customEditorRoot, customEditor);
            return customEditor;
        }

        private void CmNewCustomEditor(PresentationEvent ev)
        {
            state.Clear();

            if (this.SelectedNode == null)
                return;

            try
            {

                TorlafenViewManager vm = ModelSource.ViewManager;

                TorlafenExplNode node = this.SelectedNode;
                String className = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                if (vm.ModelSource.FindClassByName(className) == null)
                    return;

                TorlafenViewDef customEditor = new TorlafenViewDef();
                customEditor.Accessibility = TorlafenAccessibility.Executable;
                customEditor.Type = TorlafenViewDef.Types.CustomEditor;
                customEditor.ClassName = className;

                customEditor.Guid = TorlafenGuid.New();
                // The name is based on the class name plus _CustomEditor, made unique by the view
                // manager.
                customEditor.Name = vm.GetCustomEditorUniqueName(className + "_CustomEditor");

                vm.CustomEditors.Add(customEditor);

                vm.CustomEditors.Sort();

                SetChanges(customEditor);

                RescanCustomEditors(customEditor);

                PrepareTreeUpdate(node, customEditor);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        private void CmNewEditViewAsCopy(PresentationEvent ev)
        {
            state.Clear();

            if (this.SelectedNode == null)
                return;

            try
            {
                TorlafenViewManager vm = ModelSource.ViewManager;

                TorlafenViewDef srcView = (TorlafenViewDef)this.SelectedNode.Tag;

                TorlafenViewDef editView = new TorlafenViewDef();
                // Set copies the source view's settings first. The identity fields below are
                // overwritten afterwards, so the copy never shares its name or Guid with the
                // source.
                editView.Set(srcView);

                editView.Name = srcView.Name;
                // The source name is only the starting point. GetEditViewUniqueName returns a name
                // that the edit view list does not already use.
                editView.Name = vm.GetEditViewUniqueName(editView.Name);

                editView.Guid = TorlafenGuid.New();

                // The copy points at the same original view as its source, not at the source
                // itself.
                editView.OriginalView = srcView.OriginalView;
                editView.TechInfo.ChangeTechInfoAsCreated();

                // In design light mode, new objects are made executable and visible right away.
                if (this.IsDesignLightMode)
                {
                    editView.Accessibility = TorlafenAccessibility.Executable;
                    editView.Visibility = Visibility.Normal;
                    editView.PropagateDesignLightInfo();
                }
                // The copy starts with no custom editor flag and an empty reference. Only the
                // view's own settings are carried over.
                editView.AddCustomEditor = false;
                editView.Reference = TorlafenReference.Empty;

                vm.EditViews.Add(editView);

                // The edit view list is kept sorted after each insert.
                vm.EditViews.Sort();

                this.RescanEditViews(editView);
                SetChanges(editView);

                this.PrepareTreeUpdate(root, editView);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmDeleteCustomEditors(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode == null)
                return;
            try
            {
                TorlafenViewManager vm = ModelSource.ViewManager;

                TorlafenStrArray arrList = this.ModelSource.Context.GetStrArrayValue(this.tmpInstance, "StringArray");

                // If nothing was chosen, the tree and the change state are left untouched.
                if (arrList.Count == 0)
                    return;

                TorlafenExplNode node = this.SelectedNode;

                for (int i = 0; i < arrList.Count; i++)
                {
                    TorlafenViewDef customEditor = vm.CustomEditors.FindByName(arrList[i]);
                    ((IList)vm.CustomEditors).RemoveObject(customEditor);
                    vm.RemoveObject(customEditor);
                }

                // The view is rebuilt once after all deletions, with null because no single editor
                // stays selected.
                this.RescanCustomEditors(null);

                SetChanges(null);
                PrepareTreeUpdate(customEditorRoot, null);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        public void CmCopy(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                TorlafenExplNode node = SelectedNode;
                // Nodes whose Tag is a string are group or folder nodes and have nothing to
                // serialize.
                if (node == null || node.Tag is string)
                    return;

                // Only objects that can write themselves as XML are copied. For any other tag the
                // clipboard keeps its previous content.
                if (node.Tag is ITorlafenXmlSerializable)
                {
                    string attach = GetObjectXml((ITorlafenXmlSerializable)node.Tag);
                    ExpandManager.Clipboard = attach;
                }
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        private void CmCopyGraphicView(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                TorlafenExplNode node = SelectedNode;

                TorlafenViewDef view = GetGraphicView(node);
                // Nodes that do not belong to a graphic view are ignored.
                if (view == null)
                    return;

                string attach = GetObjectXml(view);
                ExpandManager.Clipboard = attach;
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        private void CmCopyWorkspace(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                TorlafenExplNode node = SelectedNode;

                TorlafenWorkSpaceDef workspace = GetWorkspace(node);
                string attach = GetObjectXml(workspace);
                ExpandManager.Clipboard = attach;
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        private void CmCopyProfile(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                TorlafenViewEntry ul = (TorlafenViewEntry)this.SelectedNode.Tag;

                // A view entry without a profile leaves the clipboard unchanged.
                if (ul.Profile != null)
                {
                    string attach = GetObjectXml(ul.Profile);
                    ExpandManager.Clipboard = attach;
                }
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        private void CmAddSecondaryView(PresentationEvent ev)
        {
            // This command has no try block, so any exception thrown here reaches the caller. The
            // view branch and the wizard branch are checked independently, and both can run for
            // one node.
            object obj = SelectedNode.Tag;

            TorlafenExplNode node = SelectedNode;

            TorlafenViewDef view = GetGraphicView(SelectedNode);

            if (view != null)
            {
                SecondaryViewDef sv = new SecondaryViewDef(view);

                view.SecondaryViews.Add(sv);
                // The name is set after the secondary view has been added, so the uniqueness check
                // sees the new entry as part of the list.
                sv.Name = view.GetUniqueSecondaryViewName("");
                sv.Caption = sv.Name;
                SetChanges(view);
                // Object cockpit definitions have their own node layout, so they are rescanned
                // differently from plain views.
                if (obj is TorlafenObjectCockpitDef)
                    RescanObjectCockpitNode(SelectedNode, sv);
                else
                    RescanViewNode(SelectedNode, sv);
                this.PrepareTreeUpdate(node, sv);
            }

            TorlafenExplNode wizardNode = GetWizardNode(SelectedNode);
            if (wizardNode != null)
            {
                if (obj is TorlafenWizardStep)
                {
                    TorlafenWizardStep step = (TorlafenWizardStep)node.Tag;
                    SecondaryViewDef sv = new SecondaryViewDef(step);

                    step.SecondaryViews.Add(sv);
                    sv.Name = step.GetUniqueSecondaryViewName("");
                    sv.Caption = sv.Name;
                    SetChanges(step);
                    RescanWizardStepNode(SelectedNode, step, sv);
                    this.PrepareTreeUpdate(node, sv);
                }
                else if (obj is TorlafenWizardDef)
                {
                    // The wizard is read from the wizard node found above, which may differ from
                    // the selected node.
                    TorlafenWizardDef wizard = (TorlafenWizardDef)wizardNode.Tag;
                    if (wizard != null)
                    {
                        SecondaryViewDef sv = new SecondaryViewDef(wizard);

                        wizard.SecondaryViews.Add(sv);
                        sv.Name = wizard.GetUniqueSecondaryViewName("");
                        sv.Caption = sv.Name;
                        SetChanges(wizard);
                        RescanWizardNode(SelectedNode);
                        this.PrepareTreeUpdate(node, sv);
                    }
                }
            }
        }

        private void CmNewPresentationObject(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            try
            {
                TorlafenExplNode node = this.SelectedNode;
                TorlafenExplNode viewNode = GetViewNode(SelectedNode);
                // Inside a view, the presentation object belongs to that view. Outside a view, a
                // top-level presentation is created and registered with the view manager.
                if (viewNode != null)
                {
                    TorlafenViewDef view = GetViewDefFromNode(SelectedNode);
                    TorlafenPresentationDef presOject = new TorlafenPresentationDef();
                    // A fresh Guid makes the name unique without searching the view's existing
                    // objects.
                    presOject.Name = "PO_" + TorlafenGuid.New();
                    view.PresentationObjects.Add(presOject);
                    SetChanges(view);
                    this.RescanViewNode(SelectedNode, presOject);
                    PrepareTreeUpdate(node, presOject);
                }
                else
                {
                    TorlafenViewManager vm = ModelSource.ViewManager;
                    TorlafenPresentationDef presentation = new TorlafenPresentationDef();
                    presentation.Name = vm.GetPresentationUniqueName("Presentation");
                    presentation.Guid = TorlafenGuid.New();
                    // Group nodes carry the marker string "PresentationGroup" in Tag, and their
                    // display text is the group name.
                    if (SelectedNode.Tag is string && ((string)SelectedNode.Tag) == "PresentationGroup")
                    {
                        presentation.Group = SelectedNode.Text;
                    }
                    vm.Presentations.Add(presentation);
                    // The presentation list is kept sorted after each insert.
                    vm.Presentations.Sort();
                    RescanPresentationObjects(presentation);
                    this.SetChanges(presentation);
                    this.PrepareTreeUpdate(presentationRoot, presentation);
                }
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewPresentationItem(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            try
            {
                TorlafenExplNode node = this.SelectedNode;

                TorlafenPresentationDef presentationDef = (TorlafenPresentationDef)this.SelectedNode.Tag;

                String newClassName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                // Each object class may appear only once among a presentation's items. A duplicate
                // is reported as an edit error and nothing is added.
                if (presentationDef.Items.FindByName(newClassName) != null)
                    throw new TorlafenAfterEditException(Tr.Translate("The presentation object item already exists for the selected object class."));

                TorlafenPresentationItemDef item = new TorlafenPresentationItemDef(newClassName);
                presentationDef.Items.Add(item);

                TorlafenExplNode viewNode = GetViewNode(node);
                // When the presentation lives inside a view, the view is what gets marked as
                // changed. Otherwise the presentation itself is.
                if (viewNode != null)
                {
                    TorlafenViewDef viewDef = GetViewDefFromNode(viewNode);
                    SetChanges(viewDef);
                }
                else
                    SetChanges(presentationDef);

                this.RescanPresentationObjectNode(node, item);
                PrepareTreeUpdate(node, item);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewPresentationButton(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            try
            {
                TorlafenExplNode node = this.SelectedNode;
                TorlafenPresentationDef presentationDef = (TorlafenPresentationDef)node.Tag;

                TorlafenButton button = new TorlafenButton();
                // The name comes from the current button count alone. With two buttons already
                // present, the new one is named MenuItem3. The name is not checked against
                // existing names.
                button.Name = "MenuItem" + (presentationDef.Buttons.Count + 1).ToString();
                button.Caption = button.Name;
                presentationDef.Buttons.Add(button);

                TorlafenExplNode viewNode = GetViewNode(node);
                if (viewNode != null)
                {
                    TorlafenViewDef view = GetViewDefFromNode(viewNode);
                    SetChanges(view);
                }
                else
                    SetChanges(presentationDef);

                this.RescanPresentationObjectNode(node, button);
                PrepareTreeUpdate(node, button);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewSubMenuItem(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            try
            {
                TorlafenExplNode node = this.SelectedNode;
                TorlafenButton parent = (TorlafenButton)node.Tag;
                TorlafenButton button = new TorlafenButton(parent.ClassName);

                // The name is derived from the parent's menu item count. A parent with three items
                // gives MenuItem4.
                button.Name = "MenuItem" + (parent.MenuItems.Count + 1).ToString();
                button.Caption = button.Name;
                // From here on, button is the instance CreateChildButton returns, so the tree node
                // and the tree update refer to that object rather than the one built above.
                button = parent.CreateChildButton(button);

                // A submenu can belong to a presentation object or to an object view. If the node
                // is under neither, the child button is still created on the parent, but no change
                // is recorded and no tree node is added.
                TorlafenExplNode presObjSrcNode = GetPresentationObjectNode(node);
                if (presObjSrcNode != null)
                {
                    TorlafenPresentationDef presentationDef = (TorlafenPresentationDef)presObjSrcNode.Tag;
                    TorlafenExplNode viewNode = GetViewNode(node);
                    if (viewNode != null)
                    {
                        TorlafenViewDef view = GetViewDefFromNode(viewNode);
                        SetChanges(view);
                    }
                    else
                        SetChanges(presentationDef);

                    CreateButtonNode(node, button, button);
                    PrepareTreeUpdate(node, button);
                }
                else
                {
                    TorlafenExplNode objectViewSrcNode = GetObjectViewNode(node);
                    if (objectViewSrcNode != null)
                    {
                        TorlafenObjectViewDef objectViewDef = (TorlafenObjectViewDef)objectViewSrcNode.Tag;
                        SetChanges(objectViewDef);

                        CreateButtonNode(node, button, button);
                        PrepareTreeUpdate(node, button);
                    }
                }

            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewMenuSeparator(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            try
            {
                TorlafenExplNode node = this.SelectedNode;
                TorlafenButton parent = (TorlafenButton)node.Tag;
                TorlafenButton button = new TorlafenButton();

                // A separator does nothing when clicked, so it gets no transaction and no
                // operation.
                button.Transaction = false;
                button.Operation = ButtonOperation.None;

                // Separators are named Sep plus the parent's item count plus one, so a parent with
                // one item gives Sep2. The caption "-" is what marks the entry as a separator.
                button.Name = "Sep" + (parent.MenuItems.Count + 1).ToString();
                button.Caption = "-";
                button = parent.CreateChildButton(button);

                TorlafenExplNode presObjSrcNode = GetPresentationObjectNode(node);
                if (presObjSrcNode != null)
                {
                    TorlafenPresentationDef presentationDef = (TorlafenPresentationDef)presObjSrcNode.Tag;

                    TorlafenExplNode viewNode = GetViewNode(node);
                    if (viewNode != null)
                    {
                        TorlafenViewDef view = GetViewDefFromNode(viewNode);
                        SetChanges(view);
                    }
                    else
                        SetChanges(presentationDef);

                    // Unlike the submenu command, the parent button is passed as the third
                    // argument here.
                    CreateButtonNode(node, button, parent);
                    PrepareTreeUpdate(node, button);
                }
                else
                {
                    TorlafenExplNode objectViewSrcNode = GetObjectViewNode(node);
                    if (objectViewSrcNode != null)
                    {
                        TorlafenObjectViewDef objView = (TorlafenObjectViewDef)objectViewSrcNode.Tag;
                        SetChanges(objView);

                        CreateButtonNode(node, button, parent);
                        PrepareTreeUpdate(node, button);
                    }
                }
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewWizard(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            try
            {
                TorlafenExplNode node = this.SelectedNode;

                String className = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                // An unknown class is reported to the user as an edit error instead of a general
                // failure.
                if (this.ModelSource.FindClassByName(className) == null)
                    throw new TorlafenAfterEditException(Tr.Translate("Class not found"));

                String group = "";
                // When the wizard is created from a wizard group node, it takes that group's name.
                // Otherwise its group stays empty.
                if (node.Tag is string && ((string)node.Tag) == "WizardGroup")
                {
                    group = node.Text;
                }

                TorlafenWizardDef wizard = CreateWizard(className, group);
                // The node is created under the selected node, while the tree update is anchored
                // at the wizard root.
                CreateWizardNode(node, wizard, wizard);
                SetChanges(wizard);
                PrepareTreeUpdate(wizardRoot, wizard);

            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Builds a wizard for an existing class, registers it with the view manager and keeps the
        /// wizard list sorted. Throws if the class is not found.
        /// </summary>
        public TorlafenWizardDef CreateWizard(String aClassName, String aGroup)
        {
            TorlafenViewManager vm = this.ModelSource.ViewManager;

            TorlafenClass aClass = this.ModelSource.FindClassByName(aClassName);
            if (aClass == null)
                throw new Exception(string.Format(Tr.Translate("Class '{0}' not found"), aClassName));

            TorlafenWizardDef wizardDef = new TorlafenWizardDef();
            wizardDef.Guid = TorlafenGuid.New();
            wizardDef.Group = aGroup;
            wizardDef.ClassName = aClassName;
            // A class with the ID prefix ABC gets a wizard named from ABC_Wizard. A class without
            // a prefix falls back to Wizard. Either way the view manager makes the name unique.
            if (aClass.IDPrefix != "")
            {
                wizardDef.Name = vm.GetWizardUniqueName(aClass.IDPrefix + "_Wizard");
            }
            else
            {
                wizardDef.Name = vm.GetWizardUniqueName("Wizard");
            }

            if (this.IsDesignLightMode)
            {
                wizardDef.Accessibility = TorlafenAccessibility.Executable;
                wizardDef.Visibility = Visibility.Normal;
            }

            vm.Wizards.Add(wizardDef);

            vm.Wizards.Sort();

            return wizardDef;
        }

        private void CmNewWizardAsCopy(PresentationEvent ev)
        {
            TorlafenExplNode wizard = this.SelectedNode;

            try
            {
                TorlafenViewManager vm = ModelSource.ViewManager;

                TorlafenWizardDef src = (TorlafenWizardDef)this.SelectedNode.Tag;

                // The copy constructor carries over the source wizard's contents. Guid, name and
                // creation info are then replaced so the copy has its own identity.
                TorlafenWizardDef newWizardDef = new TorlafenWizardDef(src);
                newWizardDef.Guid = TorlafenGuid.New();
                newWizardDef.Name = vm.GetWizardUniqueName(newWizardDef.Name);
                newWizardDef.TechInfo.ChangeTechInfoAsCreated();

                if (this.IsDesignLightMode)
                {
                    newWizardDef.Accessibility = TorlafenAccessibility.Executable;
                    newWizardDef.Visibility = Visibility.Normal;
                }

                vm.Wizards.Add(newWizardDef); 
                vm.Wizards.Sort();

                SetChanges(newWizardDef);

                this.RescanWizards(newWizardDef);
                this.PrepareTreeUpdate(wizardRoot, newWizardDef);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmResetWizardConfiguration(PresentationEvent ev)
        {
            try
            {
                TorlafenWizardDef src = (TorlafenWizardDef)this.SelectedNode.Tag;

                // Clears the stored view scheme of each top-level step. Nested steps are not
                // visited by this loop.
                for (int i = 0; i < src.Steps.Count; i++)
                {
                    src.Steps[i].ClearViewScheme();
                }

                ms.ViewManager.ChangeObject(src);

                SetChanges(src);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewWizardStep(PresentationEvent ev)
        {
            TorlafenExplNode node = this.SelectedNode;

            try
            {
                // New steps go directly under a wizard or as a child of an existing step. Any
                // other node is ignored.
                if (!(node.Tag is TorlafenWizardDef) && !(node.Tag is TorlafenWizardStep))
                    return;

                // The owning wizard is looked up from the tree, so even a nested step takes its
                // unique name from the whole wizard.
                TorlafenWizardDef wizard = (TorlafenWizardDef)this.GetWizardNode(node).Tag;

                TorlafenWizardStep step = new TorlafenWizardStep();
                step.Name = wizard.GetUniqueStepName();

                if (node.Tag is TorlafenWizardDef)
                {
                    wizard.Steps.Add(step);
                }
                else if (node.Tag is TorlafenWizardStep)
                {
                    ((TorlafenWizardStep)node.Tag).Steps.Add(step);
                }

                // Changes are always recorded against the wizard, because steps are saved as part
                // of it.
                SetChanges(wizard);

                this.CreateWizardStepNode(node, step, step);
                this.PrepareTreeUpdate(node, step);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewWizardPrecondition(PresentationEvent ev)
        {
            TorlafenExplNode node = this.SelectedNode;

            try
            {
                // The selected node is expected to sit directly under a step node, and the step is
                // taken from its parent. A node without a parent throws, and the error ends up in
                // state.
                if (!(node.Parent.Tag is TorlafenWizardStep))
                    return;

                TorlafenExplNode wizardNode = this.GetWizardNode(node);

                TorlafenWizardDef wizard = (TorlafenWizardDef)wizardNode.Tag;
                TorlafenWizardStep step = (TorlafenWizardStep)node.Parent.Tag;

                TorlafenWizardCondition condition = new TorlafenWizardCondition();

                step.PreConditions.Add(condition);
                SetChanges(wizard);

                // The condition node goes under the selected node, but the refresh is anchored at
                // the wizard node.
                this.CreateWizardConditionNode(node, condition, condition);
                this.PrepareTreeUpdate(wizardNode, condition);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewWizardOnEnterStepAction(PresentationEvent ev)
        {
            TorlafenExplNode node = this.SelectedNode;

            try
            {
                if (!(node.Parent.Tag is TorlafenWizardStep))
                    return;

                TorlafenExplNode wizardNode = this.GetWizardNode(node);

                TorlafenWizardDef wizard = (TorlafenWizardDef)wizardNode.Tag;
                TorlafenWizardStep step = (TorlafenWizardStep)node.Parent.Tag;

                TorlafenWizardAction action = new TorlafenWizardAction();
                // The event type must match the list the action is added to. OnEnterStep actions
                // go into PreActions.
                action.EventType = WizardActionEventType.OnEnterStep;
                step.PreActions.Add(action);

                SetChanges(wizard);

                this.CreateWizardActionNode(node, action, action);
                this.PrepareTreeUpdate(wizardNode, action);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewWizardOnExitStepAction(PresentationEvent ev)
        {
            TorlafenExplNode node = this.SelectedNode;

            try
            {
                if (!(node.Parent.Tag is TorlafenWizardStep))
                    return;

                TorlafenExplNode wizardNode = this.GetWizardNode(node);

                TorlafenWizardDef wizard = (TorlafenWizardDef)wizardNode.Tag;
                TorlafenWizardStep step = (TorlafenWizardStep)node.Parent.Tag;

                TorlafenWizardAction action = new TorlafenWizardAction();
                // OnExitStep actions go into PostActions.
                action.EventType = WizardActionEventType.OnExitStep;
                step.PostActions.Add(action);

                SetChanges(wizard);

                this.CreateWizardActionNode(node, action, action);
                this.PrepareTreeUpdate(wizardNode, action);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewWizardOnCancelStepAction(PresentationEvent ev)
        {
            TorlafenExplNode node = this.SelectedNode;

            try
            {
                if (!(node.Parent.Tag is TorlafenWizardStep))
                    return;

                TorlafenExplNode wizardNode = this.GetWizardNode(node);

                TorlafenWizardDef wizard = (TorlafenWizardDef)wizardNode.Tag;
                TorlafenWizardStep step = (TorlafenWizardStep)node.Parent.Tag;

                TorlafenWizardAction action = new TorlafenWizardAction();
                // OnCancelStep actions go into CancelActions.
                action.EventType = WizardActionEventType.OnCancelStep;
                step.CancelActions.Add(action);

                SetChanges(wizard);

                this.CreateWizardActionNode(node, action, action);
                this.PrepareTreeUpdate(wizardNode, action);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewWizardCheckEntry(PresentationEvent ev)
        {
            TorlafenExplNode node = this.SelectedNode;

            try
            {
                if (!(node.Parent.Tag is TorlafenWizardStep))
                    return;

                TorlafenExplNode wizardNode = this.GetWizardNode(node);

                TorlafenWizardDef wizard = (TorlafenWizardDef)wizardNode.Tag;
                TorlafenWizardStep step = (TorlafenWizardStep)node.Parent.Tag;

                TorlafenWizardCheck action = new TorlafenWizardCheck();

                step.CheckEntries.Add(action);

                SetChanges(wizard);

                this.CreateWizardCheckNode(node, action, action);
                this.PrepareTreeUpdate(wizardNode, action);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewClassSettings(PresentationEvent ev)
        {
            TorlafenExplNode node = this.SelectedNode;

            try
            {
                TorlafenViewManager vm = this.ModelSource.ViewManager;
                String newClassName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                if(String.IsNullOrWhiteSpace(newClassName))
                    return;

                TorlafenClassSettings classSettings = CreateClassSettings(newClassName);

                // A null result means no settings were created, and nothing is rescanned or marked
                // as changed.
                if (classSettings == null)
                    return;

                RescanClassSettings(classSettings);

                SetChanges(classSettings);

                this.PrepareTreeUpdate(classSettingsRoot, classSettings);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

    }
}
