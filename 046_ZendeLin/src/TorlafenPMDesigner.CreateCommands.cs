/*
 * Handles explorer-tree commands that add, copy or delete model objects: visibility rules, custom
 * editors, edit views, secondary views, presentation objects with their buttons and menu items,
 * wizards with their steps, conditions and actions, and class settings. Most handlers read the
 * selected node and its Tag. Several also read an input string from ModelSource.Context through
 * tmpInstance. They then add a new object to a view manager collection or to a parent definition,
 * mark the owning definition with SetChanges, rescan or build the affected tree nodes, and pass
 * the parent node and new object to PrepareTreeUpdate. Most handlers catch exceptions and report
 * them with state.SetError. Copy handlers put XML from GetObjectXml on ms.ExpandManager.Clipboard.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin.ExpandWeb_Old;
using PrideRen;
using MibeNor;
using System;
using System.Collections;
using System.Linq;
namespace ZendeLin
{
    public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
    {

        /// <summary>
        /// Adds a visibility rule to the view definition carried by the selected node. The node's
        /// Tag must be an AlfaViewDef. Any other tag makes the cast throw, and the exception is
        /// reported through state.
        /// </summary>
        private void CmNewVisibilityRule(PresentationEvent ev)
        {
            // The shared state is cleared before the command runs, so only an exception raised by
            // this command is reported into it below.
            state.Clear();
            try
            {
                if (this.SelectedNode == null)
                    return;

                AlfaExplNode node = this.SelectedNode;
                AlfaViewDef viewDef = ((AlfaViewDef)node.Tag);

                AlfaVisibilityRule rule = new AlfaVisibilityRule();
                int  i          = 1;
                rule.Name  = "Name" + i.ToString();

                // The probe always restarts at Name1, so gaps are filled. If Name1 and Name2
                // exist, it tries Name1, then Name2, and settles on Name3. If only Name2 exists,
                // the rule gets Name1.
                while (viewDef.ControlVisibilityRules.FindByName(rule.Name) != null) 
                    rule.Name = "Name" + (++i).ToString();

                viewDef.ControlVisibilityRules.Add(rule);

                // The view is marked as changed only after the rule is in its collection. The
                // rescan then gives the new rule a node under the selected view before the tree
                // update is prepared.
                SetChanges(viewDef);

                RescanViewNode(node, rule);
                PrepareTreeUpdate(node,  rule);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Builds a generated custom editor for the class named in the input string. A blank name
        /// returns early. A name with no matching class creates nothing, and no error is reported.
        /// </summary>
        private void CmGenerateCustomEditor(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null)
                    return;

                AlfaViewManager vm = ModelSource.ViewManager;

                String className = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                if (String.IsNullOrWhiteSpace(className))
                    return;

                AlfaClass c = vm.ModelSource.FindClassByName(className);

                if (c != null)
                    GenerateCustomEditor(c);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Adds and sorts the generated editor, then records the change. It has no try/catch, so
        /// exceptions reach the calling command. The tree update is anchored at customEditorRoot,
        /// not at the selected node.
        /// </summary>
        AlfaViewDef GenerateCustomEditor(AlfaClass aClass)
        {
            AlfaViewDef customEditor = ModelSource.ViewManager.GenerateCustomEditor(aClass);
            ModelSource.ViewManager.CustomEditors.Add(customEditor);

            // The list is re-sorted after every add, so the new editor takes its sorted position
            // instead of staying last.
            ModelSource.ViewManager.CustomEditors.Sort();

            SetChanges(customEditor);

            RescanCustomEditors(customEditor);
            PrepareTreeUpdate(this.customEditorRoot, customEditor);
            return customEditor;
        }

        /// <summary>
        /// Creates an empty custom editor by hand instead of generating one. The selected-node
        /// check sits outside the try block.
        /// </summary>
        private void CmNewCustomEditor(PresentationEvent ev)
        {
            state.Clear();

            if (this.SelectedNode == null)
                return;

            try
            {

                AlfaViewManager vm = ModelSource.ViewManager;

                AlfaExplNode node = this.SelectedNode;
                String className = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                // The class lookup only gates creation. If no class is found for the input name,
                // nothing is added and no error is reported.
                if (vm.ModelSource.FindClassByName(className) == null)
                    return;

                AlfaViewDef customEditor = new AlfaViewDef();
                customEditor.Accessibility = AlfaAccessibility.Public;
                customEditor.Type = AlfaViewDef.Types.CustomEditor;
                customEditor.ClassName = className;

                customEditor.Guid = AlfaGuid.New();
                // The requested base name is the class name plus a suffix. For example, class
                // Order asks for Order_CustomEditor, and GetCustomEditorUniqueName returns the
                // name actually used.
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
        /// <summary>
        /// Copies the view on the selected node into a new edit view. Set transfers the source's
        /// settings first. The identity-related fields are overwritten afterwards, so they differ
        /// from the source.
        /// </summary>
        private void CmNewEditViewAsCopy(PresentationEvent ev)
        {
            state.Clear();

            if (this.SelectedNode == null)
                return;

            try
            {
                AlfaViewManager vm = ModelSource.ViewManager;

                AlfaViewDef srcView = (AlfaViewDef)this.SelectedNode.Tag;

                AlfaViewDef editView = new AlfaViewDef();
                editView.Set(srcView);

                editView.Name = srcView.Name;
                // The copy starts with the source's name and is then given a unique name, so the
                // two views never share a name in EditViews.
                editView.Name = vm.GetEditViewUniqueName(editView.Name);

                // A fresh Guid is assigned after Set, so the copy does not carry the source's
                // identity.
                editView.Guid = AlfaGuid.New();

                // OriginalView is set explicitly from the source after Set. The TechInfo is then
                // reset to mark the copy as newly created.
                editView.OriginalView = srcView.OriginalView;
                editView.TechInfo.ChangeTechInfoAsCreated();

                // In design-light mode the copy is forced to public and visible.
                // PropagateDesignLightInfo is called after those two properties are set.
                if (this.IsDesignLightMode)
                {
                    editView.Accessibility = AlfaAccessibility.Public;
                    editView.Visibility = Visibility.Visible;
                    editView.PropagateDesignLightInfo();
                }
                // The copy never inherits the source's AddCustomEditor flag or its Reference. Both
                // are reset regardless of the source's values.
                editView.AddCustomEditor = false;
                editView.Reference = AlfaReference.Empty;

                vm.EditViews.Add(editView);

                vm.EditViews.Sort();

                // The copy is rescanned into the edit-view branch before the change is recorded.
                // The tree update is anchored at root.
                this.RescanEditViews(editView);
                SetChanges(editView);

                this.PrepareTreeUpdate(root, editView);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Deletes the custom editors whose names are in the StringArray input. Each one is removed
        /// from the CustomEditors list and also passed to vm.RemoveObject.
        /// </summary>
        private void CmDeleteCustomEditors(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode == null)
                return;
            try
            {
                AlfaViewManager vm = ModelSource.ViewManager;

                AlfaStrArray arrList = this.ModelSource.Context.GetStrArrayValue(this.tmpInstance, "StringArray");

                // An empty name list returns before anything is changed or rescanned.
                if (arrList.Count == 0)
                    return;

                AlfaExplNode node = this.SelectedNode;

                for (int i = 0; i < arrList.Count; i++)
                {
                    // Each name is looked up on its own. Removal from the list goes through the
                    // IList extension RemoveObject, then the view manager is told separately.
                    AlfaViewDef customEditor = vm.CustomEditors.FindByName(arrList[i]);
                    ((IList)vm.CustomEditors).RemoveObject(customEditor);
                    vm.RemoveObject(customEditor);
                }

                // After all removals there is no single object to select, so the rescan,
                // SetChanges and tree update all receive null. The update is anchored at
                // customEditorRoot.
                this.RescanCustomEditors(null);

                SetChanges(null);
                PrepareTreeUpdate(customEditorRoot, null);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Copies the selected node's object to the clipboard as XML. Nodes whose Tag is a string,
        /// such as the group nodes tagged "PresentationGroup" or "WizardGroup" elsewhere in this
        /// class, are skipped. A tag that is not IAlfaXmlSerializable leaves the clipboard
        /// untouched.
        /// </summary>
        public void CmCopy(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node == null || node.Tag is string)
                    return;

                if (node.Tag is IAlfaXmlSerializable)
                {
                    // The serialized XML replaces whatever ms.ExpandManager.Clipboard held before.
                    string attach = GetObjectXml((IAlfaXmlSerializable)node.Tag);
                    ms.ExpandManager.Clipboard = attach;
                }
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Copies the graphic view resolved from the selected node. When GetGraphicView yields
        /// null, the clipboard is not touched.
        /// </summary>
        private void CmCopyGraphicView(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode node = SelectedNode;

                AlfaViewDef view = GetGraphicView(node);
                if (view == null)
                    return;

                string attach = GetObjectXml(view);
                ms.ExpandManager.Clipboard = attach;
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Copies the workspace that GetWorkspace resolves from the selected node, serialized to
        /// XML, onto the clipboard.
        /// </summary>
        private void CmCopyWorkspace(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode node = SelectedNode;

                AlfaWorkSpaceDef workspace = GetWorkspace(node);
                string attach = GetObjectXml(workspace);
                ms.ExpandManager.Clipboard = attach;
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// The selected node's Tag must be an AlfaViewEntry, or the cast throws and the error is
        /// reported. Only a non-null Profile is copied.
        /// </summary>
        private void CmCopyProfile(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaViewEntry ul = (AlfaViewEntry)this.SelectedNode.Tag;

                if (ul.Profile != null)
                {
                    string attach = GetObjectXml(ul.Profile);
                    ms.ExpandManager.Clipboard = attach;
                }
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Adds a secondary view to the selected view, wizard step or wizard. The graphic-view
        /// block and the wizard block are evaluated independently, not as if/else. This method has
        /// no try/catch, so exceptions reach the caller.
        /// </summary>
        private void CmAddSecondaryView(PresentationEvent ev)
        {
            object obj = SelectedNode.Tag;

            AlfaExplNode node = SelectedNode;

            AlfaViewDef view = GetGraphicView(SelectedNode);

            if (view != null)
            {
                SecondaryViewDef sv = new SecondaryViewDef(view);

                view.SecondaryViews.Add(sv);
                // The secondary view is added to the collection before its unique name is
                // requested. Its caption is then set to the same name.
                sv.Name = view.GetUniqueSecondaryViewName("");
                sv.Caption = sv.Name;
                SetChanges(view);
                // A cockpit definition and an ordinary view are rescanned by different routines,
                // chosen by the type of the selected node's Tag.
                if (obj is AlfaObjectCockpitDef)
                    RescanObjectCockpitNode(SelectedNode, sv);
                else
                    RescanViewNode(SelectedNode, sv);
                this.PrepareTreeUpdate(node, sv);
            }

            // GetWizardNode finds the wizard node enclosing the selection. Only when one exists
            // does the node's Tag decide whether a step or the whole wizard receives the secondary
            // view.
            AlfaExplNode wizardNode = GetWizardNode(SelectedNode);
            if (wizardNode != null)
            {
                if (obj is AlfaWizardStep)
                {
                    // For a step, the step comes from the selected node itself, while the wizard
                    // case below reads the enclosing wizard node.
                    AlfaWizardStep step = (AlfaWizardStep)node.Tag;
                    SecondaryViewDef sv = new SecondaryViewDef(step);

                    step.SecondaryViews.Add(sv);
                    sv.Name = step.GetUniqueSecondaryViewName("");
                    sv.Caption = sv.Name;
                    SetChanges(step);
                    RescanWizardStepNode(SelectedNode, step, sv);
                    this.PrepareTreeUpdate(node, sv);
                }
                else if (obj is AlfaWizardDef)
                {
                    AlfaWizardDef wizard = (AlfaWizardDef)wizardNode.Tag;
                    if (wizard != null)
                    {
                        SecondaryViewDef sv = new SecondaryViewDef(wizard);

                        wizard.SecondaryViews.Add(sv);
                        sv.Name = wizard.GetUniqueSecondaryViewName("");
                        sv.Caption = sv.Name;
                        SetChanges(wizard);
                        // The whole wizard node is rescanned after a wizard-level secondary view
                        // is added. A step-level view only rescans the step node.
                        RescanWizardNode(SelectedNode);
                        this.PrepareTreeUpdate(node, sv);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a presentation. Inside a view, it becomes one of that view's
        /// PresentationObjects. Otherwise it is a manager-level presentation, grouped when the
        /// selection is a presentation group node.
        /// </summary>
        private void CmNewPresentationObject(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode node = this.SelectedNode;
                AlfaExplNode viewNode = GetViewNode(SelectedNode);
                if (viewNode != null)
                {
                    AlfaViewDef view = GetViewDefFromNode(SelectedNode);
                    AlfaPresentationDef presOject = new AlfaPresentationDef();
                    // The name embeds a fresh Guid, so no uniqueness lookup is done for view-owned
                    // presentation objects.
                    presOject.Name = "PO_" + AlfaGuid.New();
                    view.PresentationObjects.Add(presOject);
                    SetChanges(view);
                    this.RescanViewNode(SelectedNode, presOject);
                    PrepareTreeUpdate(node, presOject);
                }
                else
                {
                    AlfaViewManager vm = ModelSource.ViewManager;
                    AlfaPresentationDef presentation = new AlfaPresentationDef();
                    presentation.Name = vm.GetPresentationUniqueName("Presentation");
                    presentation.Guid = AlfaGuid.New();
                    // A group node is recognised by the string tag "PresentationGroup". Its
                    // visible text becomes the presentation's Group.
                    if (SelectedNode.Tag is string && ((string)SelectedNode.Tag) == "PresentationGroup")
                    {
                        presentation.Group = SelectedNode.Text;
                    }
                    vm.Presentations.Add(presentation);
                    vm.Presentations.Sort();
                    RescanPresentationObjects(presentation);
                    this.SetChanges(presentation);
                    // Manager-level presentations are sorted into their list. Their tree update is
                    // anchored at presentationRoot, not at the selected node.
                    this.PrepareTreeUpdate(presentationRoot, presentation);
                }
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Adds an item for the class named in the input string to the selected presentation. A
        /// class already present raises AlfaAfterEditException with a translated message. The catch
        /// below reports it through state, and nothing is added.
        /// </summary>
        private void CmNewPresentationItem(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            try
            {
                AlfaExplNode node = this.SelectedNode;

                AlfaPresentationDef presentationDef = (AlfaPresentationDef)this.SelectedNode.Tag;

                String newClassName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                if (presentationDef.Items.FindByName(newClassName) != null)
                    throw new AlfaAfterEditException(Tr.Translate("The presentation object item already exists for the selected object class."));

                AlfaPresentationItemDef item = new AlfaPresentationItemDef(newClassName);
                presentationDef.Items.Add(item);

                // When the presentation sits inside a view, the enclosing view is marked as
                // changed. Otherwise the presentation itself is marked.
                AlfaExplNode viewNode = GetViewNode(node);
                if (viewNode != null)
                {
                    AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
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

        /// <summary>
        /// Adds a top-level button to the selected presentation. The node's Tag must be an
        /// AlfaPresentationDef.
        /// </summary>
        private void CmNewPresentationButton(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            try
            {
                AlfaExplNode node = this.SelectedNode;
                AlfaPresentationDef presentationDef = (AlfaPresentationDef)node.Tag;

                AlfaButton button = new AlfaButton();
                // The name comes from the current button count. With two buttons already
                // present, the new one is named MenuItem3; if that name is taken, the number is
                // raised until it is free.
                int ind = presentationDef.Buttons.Count + 1;
                while (presentationDef.Buttons.FindByName("MenuItem" + ind.ToString()) != null)
                    ind++;
                // The caption starts out equal to the chosen unique name.
                button.Name = "MenuItem" + ind.ToString();
                button.Caption = button.Name;
                presentationDef.Buttons.Add(button);

                // The change is recorded on the enclosing view when there is one, otherwise on the
                // presentation, as for presentation items.
                AlfaExplNode viewNode = GetViewNode(node);
                if (viewNode != null)
                {
                    AlfaViewDef view = GetViewDefFromNode(viewNode);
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

        /// <summary>
        /// Adds a child menu item under the selected button. The child is built with the parent's
        /// ClassName.
        /// </summary>
        private void CmNewSubMenuItem(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            try
            {
                AlfaExplNode node = this.SelectedNode;
                AlfaButton parent = (AlfaButton)node.Tag;
                AlfaButton button = new AlfaButton(parent.ClassName);

                // The name comes from the parent's current child count, with no uniqueness check.
                // For example, a parent with two menu items gives MenuItem3.
                button.Name = "MenuItem" + (parent.MenuItems.Count + 1).ToString();
                button.Caption = button.Name;
                // The object returned by CreateChildButton replaces the local button and is used
                // for the tree node and update.
                button = parent.CreateChildButton(button);

                // The change is recorded on the enclosing presentation or view, or else on an
                // enclosing object view. If neither is found, no change is recorded and no tree
                // node is built.
                AlfaExplNode presObjSrcNode = GetPresentationObjectNode(node);
                if (presObjSrcNode != null)
                {
                    AlfaPresentationDef presentationDef = (AlfaPresentationDef)presObjSrcNode.Tag;
                    AlfaExplNode viewNode = GetViewNode(node);
                    if (viewNode != null)
                    {
                        AlfaViewDef view = GetViewDefFromNode(viewNode);
                        SetChanges(view);
                    }
                    else
                        SetChanges(presentationDef);

                    // For a submenu item the new button is passed both as the node's object and as
                    // the third argument. The separator command passes the parent there instead.
                    CreateButtonNode(node, button, button);
                    PrepareTreeUpdate(node, button);
                }
                else
                {
                    AlfaExplNode objectViewSrcNode = GetObjectViewNode(node);
                    if (objectViewSrcNode != null)
                    {
                        AlfaObjectViewDef objectViewDef = (AlfaObjectViewDef)objectViewSrcNode.Tag;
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

        /// <summary>
        /// Adds a separator under the selected button. The separator has no transaction and no
        /// operation, and "-" as its caption.
        /// </summary>
        private void CmNewMenuSeparator(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            try
            {
                AlfaExplNode node = this.SelectedNode;
                AlfaButton parent = (AlfaButton)node.Tag;
                AlfaButton button = new AlfaButton();

                button.Transaction = false;
                button.Operation = ButtonOperation.None;

                // With three existing menu items the separator is named Sep4. As with submenu
                // items, no uniqueness check is made.
                button.Name = "Sep" + (parent.MenuItems.Count + 1).ToString();
                button.Caption = "-";
                button = parent.CreateChildButton(button);

                AlfaExplNode presObjSrcNode = GetPresentationObjectNode(node);
                if (presObjSrcNode != null)
                {
                    AlfaPresentationDef presentationDef = (AlfaPresentationDef)presObjSrcNode.Tag;

                    AlfaExplNode viewNode = GetViewNode(node);
                    if (viewNode != null)
                    {
                        AlfaViewDef view = GetViewDefFromNode(viewNode);
                        SetChanges(view);
                    }
                    else
                        SetChanges(presentationDef);

                    CreateButtonNode(node, button, parent);
                    PrepareTreeUpdate(node, button);
                }
                else
                {
                    AlfaExplNode objectViewSrcNode = GetObjectViewNode(node);
                    if (objectViewSrcNode != null)
                    {
                        AlfaObjectViewDef objView = (AlfaObjectViewDef)objectViewSrcNode.Tag;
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

        /// <summary>
        /// Creates a wizard for the class named in the input string. An unknown class raises
        /// AlfaAfterEditException with a translated message, and the catch below reports it.
        /// </summary>
        private void CmNewWizard(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            try
            {
                AlfaExplNode node = this.SelectedNode;

                String className = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                if (this.ModelSource.FindClassByName(className) == null)
                    throw new AlfaAfterEditException(Tr.Translate("Class not found"));

                String group = "";
                // When the selection is a wizard group node, tagged "WizardGroup", its text
                // becomes the new wizard's group. Otherwise the group stays empty.
                if (node.Tag is string && ((string)node.Tag) == "WizardGroup")
                {
                    group = node.Text;
                }

                // CreateWizard only adds the wizard and sorts the list. This command builds the
                // tree node, records the change and anchors the tree update at wizardRoot.
                AlfaWizardDef wizard = CreateWizard(className, group);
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
        /// Validates the class, builds a wizard with a fresh Guid, the given group and a unique
        /// name, then adds it to the sorted Wizards list. It neither marks changes nor touches the
        /// tree, which is left to callers. A missing class throws a plain Exception carrying the
        /// class name.
        /// </summary>
        public AlfaWizardDef CreateWizard(String aClassName, String aGroup)
        {
            AlfaViewManager vm = this.ModelSource.ViewManager;

            AlfaClass aClass = this.ModelSource.FindClassByName(aClassName);
            if (aClass == null)
                throw new Exception(string.Format(Tr.Translate("Class '{0}' not found"), aClassName));

            AlfaWizardDef wizardDef = new AlfaWizardDef();
            wizardDef.Guid = AlfaGuid.New();
            wizardDef.Group = aGroup;
            wizardDef.ClassName = aClassName;
            // The base name uses the class's IDPrefix when it is not empty. For example, prefix
            // ORD asks for ORD_Wizard, and an empty prefix asks for Wizard.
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
                wizardDef.Accessibility = AlfaAccessibility.Public;
                wizardDef.Visibility = Visibility.Visible;
            }

            vm.Wizards.Add(wizardDef);

            vm.Wizards.Sort();

            return wizardDef;
        }

        /// <summary>
        /// Copies the selected wizard through the copy constructor. It then assigns a fresh Guid
        /// and a unique name derived from the source's name, and marks the TechInfo as newly
        /// created.
        /// </summary>
        private void CmNewWizardAsCopy(PresentationEvent ev)
        {
            AlfaExplNode wizard = this.SelectedNode;

            try
            {
                AlfaViewManager vm = ModelSource.ViewManager;

                AlfaWizardDef src = (AlfaWizardDef)this.SelectedNode.Tag;

                AlfaWizardDef newWizardDef = new AlfaWizardDef(src);
                newWizardDef.Guid = AlfaGuid.New();
                newWizardDef.Name = vm.GetWizardUniqueName(newWizardDef.Name);
                newWizardDef.TechInfo.ChangeTechInfoAsCreated();

                // As with copied edit views, design-light mode forces the copy to public and
                // visible.
                if (this.IsDesignLightMode)
                {
                    newWizardDef.Accessibility = AlfaAccessibility.Public;
                    newWizardDef.Visibility = Visibility.Visible;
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

        /// <summary>
        /// Clears the view scheme of the selected wizard's steps. The loop only visits the wizard's
        /// direct Steps, so steps held in a step's own Steps list are not reached. No tree update
        /// follows.
        /// </summary>
        private void CmResetWizardConfiguration(PresentationEvent ev)
        {
            try
            {
                AlfaWizardDef src = (AlfaWizardDef)this.SelectedNode.Tag;

                for (int i = 0; i < src.Steps.Count; i++)
                {
                    src.Steps[i].ClearViewScheme();
                }

                // The view manager is told about the change through ChangeObject before the wizard
                // is marked with SetChanges.
                ms.ViewManager.ChangeObject(src);

                SetChanges(src);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Adds a step under the selected wizard or under the selected step. Any other tag returns
        /// without change.
        /// </summary>
        private void CmNewWizardStep(PresentationEvent ev)
        {
            AlfaExplNode node = this.SelectedNode;

            try
            {
                if (!(node.Tag is AlfaWizardDef) && !(node.Tag is AlfaWizardStep))
                    return;

                // The wizard is always taken from the enclosing wizard node. Its GetUniqueStepName
                // supplies the name, and it is the object marked as changed, even when the step is
                // nested under another step.
                AlfaWizardDef wizard = (AlfaWizardDef)this.GetWizardNode(node).Tag;

                AlfaWizardStep step = new AlfaWizardStep();
                step.Name = wizard.GetUniqueStepName();

                if (node.Tag is AlfaWizardDef)
                {
                    wizard.Steps.Add(step);
                }
                else if (node.Tag is AlfaWizardStep)
                {
                    ((AlfaWizardStep)node.Tag).Steps.Add(step);
                }

                SetChanges(wizard);

                this.CreateWizardStepNode(node, step, step);
                this.PrepareTreeUpdate(node, step);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// The selected node must sit directly under a step node, whose Tag supplies the step. The
        /// condition node is built under the selection, but the tree update is anchored at the
        /// wizard node.
        /// </summary>
        private void CmNewWizardPrecondition(PresentationEvent ev)
        {
            AlfaExplNode node = this.SelectedNode;

            try
            {
                if (!(node.Parent.Tag is AlfaWizardStep))
                    return;

                AlfaExplNode wizardNode = this.GetWizardNode(node);

                AlfaWizardDef wizard = (AlfaWizardDef)wizardNode.Tag;
                AlfaWizardStep step = (AlfaWizardStep)node.Parent.Tag;

                AlfaWizardCondition condition = new AlfaWizardCondition();

                step.PreConditions.Add(condition);
                SetChanges(wizard);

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
            AlfaExplNode node = this.SelectedNode;

            try
            {
                if (!(node.Parent.Tag is AlfaWizardStep))
                    return;

                AlfaExplNode wizardNode = this.GetWizardNode(node);

                AlfaWizardDef wizard = (AlfaWizardDef)wizardNode.Tag;
                AlfaWizardStep step = (AlfaWizardStep)node.Parent.Tag;

                AlfaWizardAction action = new AlfaWizardAction();
                // On-enter actions carry the StepEntered event type and go into PreActions. Exit
                // actions use PostActions and cancel actions use CancelActions.
                action.EventType = WizardActionEventType.StepEntered;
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
            AlfaExplNode node = this.SelectedNode;

            try
            {
                if (!(node.Parent.Tag is AlfaWizardStep))
                    return;

                AlfaExplNode wizardNode = this.GetWizardNode(node);

                AlfaWizardDef wizard = (AlfaWizardDef)wizardNode.Tag;
                AlfaWizardStep step = (AlfaWizardStep)node.Parent.Tag;

                AlfaWizardAction action = new AlfaWizardAction();
                // Exit actions carry StepExited and are stored in the step's PostActions list.
                action.EventType = WizardActionEventType.StepExited;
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
            AlfaExplNode node = this.SelectedNode;

            try
            {
                if (!(node.Parent.Tag is AlfaWizardStep))
                    return;

                AlfaExplNode wizardNode = this.GetWizardNode(node);

                AlfaWizardDef wizard = (AlfaWizardDef)wizardNode.Tag;
                AlfaWizardStep step = (AlfaWizardStep)node.Parent.Tag;

                AlfaWizardAction action = new AlfaWizardAction();
                // Cancel actions carry StepCanceled and are stored in the step's CancelActions
                // list.
                action.EventType = WizardActionEventType.StepCanceled;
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

        /// <summary>
        /// Adds a check entry to the step above the selected node. As with the action commands, the
        /// wizard is marked as changed and the tree update is anchored at the wizard node.
        /// </summary>
        private void CmNewWizardCheckEntry(PresentationEvent ev)
        {
            AlfaExplNode node = this.SelectedNode;

            try
            {
                if (!(node.Parent.Tag is AlfaWizardStep))
                    return;

                AlfaExplNode wizardNode = this.GetWizardNode(node);

                AlfaWizardDef wizard = (AlfaWizardDef)wizardNode.Tag;
                AlfaWizardStep step = (AlfaWizardStep)node.Parent.Tag;

                AlfaWizardCheck action = new AlfaWizardCheck();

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

        /// <summary>
        /// Creates class settings for the class named in the input string. A blank name returns
        /// early. A null result from CreateClassSettings also returns with no change recorded.
        /// Otherwise the settings are rescanned, marked, and anchored at classSettingsRoot for the
        /// tree update.
        /// </summary>
        private void CmNewClassSettings(PresentationEvent ev)
        {
            AlfaExplNode node = this.SelectedNode;

            try
            {
                AlfaViewManager vm = this.ModelSource.ViewManager;
                String newClassName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                if(String.IsNullOrWhiteSpace(newClassName))
                    return;

                AlfaClassSettings classSettings = CreateClassSettings(newClassName);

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
