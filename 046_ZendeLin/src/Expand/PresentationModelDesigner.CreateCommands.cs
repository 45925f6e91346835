/*
 * Command handlers for a presentation-model designer tree. Each one starts from the selected tree
 * node and builds or copies a definition, such as a profile property, edit view, widget,
 * visibility rule, custom editor, presentation object, button, wizard, step, condition or
 * secondary view, then attaches it to its owning collection. After the add, and a Sort where the
 * view manager keeps a sorted list, the usual order is SetChanges on the owner, a Rescan call for
 * the affected subtree, then PrepareTreeUpdate with a node and the object to show. Most handlers
 * clear state first and record any exception with state.SetError. Names and class names entered by
 * the user are read from tmpInstance through ModelSource.Context, and the clipboard commands write
 * XML into ExpandManager.Clipboard.
 */
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using ZendeLin.Expand;
using PrideRen.Expand;
using MibeNor;
using PrideRen;
using System;
using System.Linq;



namespace ZendeLin.Expand
{
	public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
	{
        /// <summary>
        /// Adds a profile property captioned "New Property" to whatever the selected node holds: a
        /// view entry's profile or a profile group. The enclosing content-area view is the object
        /// marked changed.
        /// </summary>
        private void CmNewProfileProperty(PresentationEvent ev)
        {            
            // Resets earlier error state so that only failures from this run are left in it by the
            // catch below.
            state.Clear();           
            if (SelectedNode == null)
                return;
            try
            {
                AlfaViewManager vm = ModelSource.ViewManager;
                AlfaExplNode eNode = SelectedNode;
                // This cast assumes the selected node sits under a content area whose tag is a
                // TorlafenObjectViewDef. Any other ancestry throws, and the catch below records it
                // as an error.
                AlfaObjectViewDef v = (AlfaObjectViewDef)(GetContentAreaNode(eNode).Tag);
                ProfilePropertyDef p = new ProfilePropertyDef();
                p.Caption = "New Property";
                if (eNode.Tag is AlfaViewEntry)
                    ((AlfaViewEntry)eNode.Tag).Profile.Entries.Add(p); 
                else if (eNode.Tag is ProfileGroupDef)
                {
                    ((ProfileGroupDef)eNode.Tag).Entries.Add(p);                    
                    // For a group, the rescan and the tree update use the group's parent node
                    // rather than the group node itself.
                    eNode = eNode.Parent as AlfaExplNode;
                }
                
                // The owning view is marked changed first, then the profile subtree is rescanned
                // with the new property, then the tree update is prepared for it.
                SetChanges(v);
                RescanProfileNode(eNode, p);
                PrepareTreeUpdate(eNode, p);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Adds an edit view with no class name. When the selected node is a group node (tag string
        /// "GROUP"), the node's text becomes the view's group, so a group node labelled "Orders"
        /// gives Group = "Orders".
        /// </summary>
        private void CmNewEditView(PresentationEvent ev)
        {
            state.Clear();           
            if (SelectedNode == null)
                return;
            try
            {
                AlfaViewManager vm = ModelSource.ViewManager;
                AlfaExplNode eNode = SelectedNode;
                string group = "";
                if (eNode.Tag is string && eNode.Tag.ToString() == "GROUP")
                {
                    group = eNode.Text;
                }
               // With an empty class name, the name passed to GetEditViewUniqueName is just
               // "Dialog".
               AlfaViewDef v = CreateEditView("", group);
                RescanEditViews(v);
                SetChanges(v);
                // The tree update is anchored at editViewRoot, not at the selected node.
                PrepareTreeUpdate(editViewRoot, v);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Builds an InstanceEditor view, registers it in the manager's EditViews and re-sorts that
        /// list. Marking changes and refreshing the tree are left to the caller. For class
        /// "Customer" the requested name is "CustomerDialog", adjusted by GetEditViewUniqueName.
        /// </summary>
        public AlfaViewDef CreateEditView(string aClassName, string aGroup)
        {
            AlfaViewManager vm = ModelSource.ViewManager;
            AlfaViewDef v = new AlfaViewDef();
            v.Type = AlfaViewDef.Types.InstanceEditor;
            v.ClassName = aClassName;
            // The name is derived from the class name, so views for the same class share a base
            // name that the manager helper then adjusts.
            v.Name = vm.GetEditViewUniqueName(aClassName + "Dialog");
            v.Guid = AlfaGuid.New();
            v.Group = aGroup;
            vm.EditViews.Add(v);
            vm.EditViews.Sort();
            return v;
        }
        /// <summary>
        /// Creates a widget. The selected node only has to be non-null; the new widget is placed
        /// under widgetRoot.
        /// </summary>
        private void CmNewWidget(PresentationEvent ev)
        {
            state.Clear();           
            if (SelectedNode == null)
                return;
            try
            {
                AlfaViewManager widgetManager = ModelSource.ViewManager;
                AlfaExplNode eNode = SelectedNode;
                // CreateWidget adds the wrapper to the manager's widget list and sorts it before
                // the rescan runs.
                AlfaViewDef v = CreateWidget();
                RescanWidgets(v);
                SetChanges(v);
                PrepareTreeUpdate(widgetRoot, v);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// A widget is a view definition wrapped in a TorlafenWidget. The view keeps its wrapper in
        /// OwnerTag, and only the wrapper is stored in the manager's widget list.
        /// </summary>
        private AlfaViewDef CreateWidget()
        {           
			AlfaViewManager vm = ms.ViewManager;			
			// The view is typed as a widget at construction and gets a unique name built from the
			// base "widget".
			AlfaViewDef v = new AlfaViewDef() { Type = AlfaViewDef.Types.Widget };

			v.Name = vm.GetWidgetUniqueName("widget");
			v.Accessibility = AlfaAccessibility.Private;
			v.TechInfo.ChangeTechInfoAsCreated(false);
			AlfaWidget widget = new AlfaWidget() { Type = AlfaWidget.Types.View };
			widget.SetFromView(v);
			// OwnerTag links the view back to its wrapper, so code holding only the view can reach
			// the stored widget.
			v.OwnerTag = widget;
			vm.Widgets.Add(widget);
			vm.Widgets.Sort();
			return v;
        }

        /// <summary>
        /// Adds a visibility rule to the view carried by the selected node, named "NameN" with the
        /// first free N.
        /// </summary>
        private void CmNewVisibilityRule(PresentationEvent ev)
        {
            state.Clear();           
            try
            {
                if (SelectedNode == null)
                    return;
                AlfaExplNode eNode = SelectedNode;
                // The selected node must carry a TorlafenViewDef. Any other tag throws, and the
                // error lands in state.
                AlfaViewDef v = (AlfaViewDef)eNode.Tag;

                AlfaVisibilityRule r = new AlfaVisibilityRule();
                // The name search starts at 1. If Name1 and Name2 already exist, the loop tries 2,
                // then 3, and settles on "Name3".
                int ind = 1;
                r.Name = "Name" + ind.ToString();
                while (v.ControlVisibilityRules.FindByName(r.Name) != null)
                    r.Name = "Name" + (++ind).ToString();
                v.ControlVisibilityRules.Add(r);
                // The rule is added before the view is marked changed and rescanned, so the rescan
                // already sees it.
                SetChanges(v);
                RescanViewNode(eNode, r);
                PrepareTreeUpdate(eNode, r);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }       
        /// <summary>
        /// Generates a custom editor for a class whose name is read from tmpInstance. A blank name
        /// or an unknown class ends the command with no error recorded.
        /// </summary>
        private void CmGenerateCustomEditor(PresentationEvent ev)
        {
            state.Clear();           
            try
            {
                if (SelectedNode == null)
                    return;
                AlfaViewManager vm = ModelSource.ViewManager;
                // The class name comes from the "String" value of tmpInstance, not from the
                // selected node.
                string s = ModelSource.Context.GetStrValue(tmpInstance, "String");
                if (String.IsNullOrWhiteSpace(s))
                    return;
                AlfaClass ac = vm.ModelSource.FindClassByName(s);
                if (ac != null)
                    GenerateCustomEditor(ac);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// The view manager builds the editor, and this method registers it in CustomEditors, sorts
        /// the list, marks it changed and places it under customEditorRoot. Returns the new editor.
        /// </summary>
        private AlfaViewDef GenerateCustomEditor(AlfaClass aClass)
        {
            AlfaViewDef v = ModelSource.ViewManager.GenerateCustomEditor(aClass);
            ModelSource.ViewManager.CustomEditors.Add(v);
            ModelSource.ViewManager.CustomEditors.Sort();
            SetChanges(v);
            RescanCustomEditors(v);
            PrepareTreeUpdate(customEditorRoot, v);
            return v;
        }
        /// <summary>
        /// Adds an empty custom editor for the class named in tmpInstance. An unknown class returns
        /// silently instead of raising an error.
        /// </summary>
        private void CmNewCustomEditor(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode == null)
                return;
            try
            {
                AlfaViewManager vm = ModelSource.ViewManager;
                AlfaExplNode eNode = SelectedNode;
                string s = ModelSource.Context.GetStrValue(tmpInstance, "String");
                if (vm.ModelSource.FindClassByName(s) == null)
                    return;
                AlfaViewDef v = new AlfaViewDef();
                v.Accessibility = AlfaAccessibility.Private;
                v.Type = AlfaViewDef.Types.CustomEditor;
                v.ClassName = s;
                v.Guid = AlfaGuid.New();
                // For class "Order" the requested name is "Order_CustomEditor", made unique by the
                // manager.
                v.Name = vm.GetCustomEditorUniqueName(s + "_CustomEditor");
                vm.CustomEditors.Add(v);
                vm.CustomEditors.Sort();
                SetChanges(v);
                RescanCustomEditors(v);
                // The tree update is anchored at the selected node, whereas GenerateCustomEditor
                // uses customEditorRoot.
                PrepareTreeUpdate(eNode, v);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Duplicates the edit view on the selected node as a new, separately registered edit view.
        /// </summary>
        private void CmNewEditViewAsCopy(PresentationEvent ev)
        {
            state.Clear();         
            if (SelectedNode == null)
                return;
            try
			{
				AlfaViewManager vm = ModelSource.ViewManager;				
				AlfaViewDef v = (AlfaViewDef)SelectedNode.Tag;
				AlfaViewDef v2 = new AlfaViewDef();
				// Set copies the source's settings. The fields assigned below then override what
				// must differ in the copy.
				v2.Set(v);
				v2.Name = v.Name;
				// The source name is passed through GetEditViewUniqueName, the same helper that
				// names new edit views.
				v2.Name = vm.GetEditViewUniqueName(v2.Name);
				// A fresh Guid gives the copy its own identity apart from the source.
				v2.Guid = AlfaGuid.New();
				// OriginalView is assigned explicitly from the source.
				v2.OriginalView = v.OriginalView;
				v2.TechInfo.ChangeTechInfoAsCreated(false);
				// In design-light mode the copy is forced to private and visible, and
				// PropagateDesignLightInfo is called after those two settings.
				if (IsDesignLightMode)
				{
					v2.Accessibility = AlfaAccessibility.Private;
					v2.Visibility = Visibility.Visible;
					v2.PropagateDesignLightInfo();
				}
				// The copy does not carry over the source's custom-editor flag and starts with an
				// empty reference.
				v2.AddCustomEditor = false;
				v2.Reference = AlfaReference.Empty;
				vm.EditViews.Add(v2);
				vm.EditViews.Sort();                    
				RescanEditViews(v2);
				SetChanges(v2);
				// The tree update is anchored at the root node.
				PrepareTreeUpdate(RootNode as AlfaExplNode, v2);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Deletes the custom editors whose names are listed in the "StringArray" value of
        /// tmpInstance. An empty list returns without changes.
        /// </summary>
        private void CmDeleteCustomEditors(PresentationEvent ev)
        {
            state.Clear();            
            if (SelectedNode == null)
                return;
            try
            {
                AlfaViewManager vm = ModelSource.ViewManager;
                AlfaStrArray ar = ModelSource.Context.GetStrArrayValue(tmpInstance, "StringArray");
                if (ar.Count == 0)
                    return;
               AlfaExplNode eNode = SelectedNode;
                AlfaViewDef v; 
                for (int i = 0; i < ar.Count; i++)
                {
                    v = vm.CustomEditors.FindByName(ar[i]);
                    // Each editor is removed both from the CustomEditors list and through the
                    // manager's own RemoveObject.
                    vm.CustomEditors.RemoveObject(v); 
                    vm.RemoveObject(v);
                }
                // Rescan, change marking and tree update all get null, because after a delete
                // there is no object left to select.
                RescanCustomEditors(null);
                SetChanges(null);
                PrepareTreeUpdate(customEditorRoot, null);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }     
        /// <summary>
        /// Serializes the object on the selected node to XML for the clipboard. Nodes tagged with a
        /// string, and tags that are not IAlfaXmlSerializable, leave the clipboard untouched.
        /// </summary>
        public void CmCopy(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode eNode = SelectedNode;
                if (eNode == null || eNode.Tag is string)
                    return;
                IAlfaXmlSerializable sT = eNode.Tag as IAlfaXmlSerializable;
                if (sT != null)
                {
                    string s = XmlSerializableUtils.WriteXml(sT);
                    ms.ExpandManager.Clipboard = s;
                }
            }
            catch (System.Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Copies the graphic view that GetGraphicView resolves from the selected node. When it
        /// resolves nothing, the clipboard stays as it was.
        /// </summary>
        private void CmCopyGraphicView(PresentationEvent ev)
        {
            state.Clear();           
            try
            {
                AlfaExplNode eNode = SelectedNode;
                AlfaViewDef v = GetGraphicView(eNode);
                if (v == null)
                    return;
                string s = XmlSerializableUtils.WriteXml(v);
                ms.ExpandManager.Clipboard = s;
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Serializes whatever GetWorkspace returns for the selected node. Any failure ends up in
        /// state.
        /// </summary>
        private void CmCopyWorkspace(PresentationEvent ev)
        {
            state.Clear();           
            try
            {
                AlfaExplNode eNode = SelectedNode;
                string s = XmlSerializableUtils.WriteXml(GetWorkspace(eNode));
                ms.ExpandManager.Clipboard = s;
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Only the entry's profile is serialized, not the entry itself.
        /// </summary>
        private void CmCopyProfile(PresentationEvent ev)
        {
            state.Clear();           
            try
            {
                // This assumes the selected node carries a TorlafenViewEntry. An entry without a
                // profile leaves the clipboard unchanged.
                AlfaViewEntry ent = (AlfaViewEntry)SelectedNode.Tag;
                if (ent.Profile != null)
                {
                    string s = XmlSerializableUtils.WriteXml(ent.Profile);
                    ms.ExpandManager.Clipboard = s;
                }
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Adds a secondary view to a graphic view, a wizard step or a wizard definition. This
        /// handler neither clears state nor catches exceptions.
        /// </summary>
        private void CmAddSecondaryView(PresentationEvent ev)
        {
            // The tag is read once here and tested below to pick which owner and which rescan
            // apply.
            object o = SelectedNode.Tag;
            AlfaExplNode eNode;
            AlfaExplNode eNode2 = SelectedNode;
            AlfaViewDef v = GetGraphicView(SelectedNode);
            if (v != null)
            {
                // The owner is passed to the constructor, the view is added to its list, and then
                // it gets a unique name that also serves as its caption.
                SecondaryViewDef s = new SecondaryViewDef(v);
                v.SecondaryViews.Add(s);
                s.Name = v.GetUniqueSecondaryViewName("");
                s.Caption = s.Name;
                SetChanges(v);
                // Object cockpit nodes are rescanned through the helper class. Other graphic views
                // use RescanViewNode.
                if (o is AlfaObjectCockpitDef)
                    PresentationModelDesignerHelpers.RescanObjectCockpitNode(this, SelectedNode, s);
                else
                    RescanViewNode(SelectedNode, s);
                PrepareTreeUpdate(eNode2, s);
            }
            // The wizard branch acts only when the selected tag is a wizard step or a wizard
            // definition.
            eNode = GetWizardNode(SelectedNode);
            if (eNode != null)
            {
                if (o is AlfaWizardStep)
                {
                    // The step is taken from the selected node itself, while the wizard definition
                    // below comes from the enclosing wizard node.
                    AlfaWizardStep step = (AlfaWizardStep)eNode2.Tag;                    
                    SecondaryViewDef s = new SecondaryViewDef(step);
                    step.SecondaryViews.Add(s);
                    s.Name = step.GetUniqueSecondaryViewName("");
                    s.Caption = s.Name;
                    SetChanges(step);
                    RescanWizardStepNode(SelectedNode, step, s);
                    PrepareTreeUpdate(eNode2, s);
                }
                else if (o is AlfaWizardDef)
                {
                    AlfaWizardDef wd = (AlfaWizardDef)eNode.Tag;
                    if (wd != null)
                    {
                        SecondaryViewDef s = new SecondaryViewDef(wd);                        
                        wd.SecondaryViews.Add(s);                                
                        s.Name = wd.GetUniqueSecondaryViewName("");
                        s.Caption = s.Name;
                        SetChanges(wd);
                        RescanWizardNode(SelectedNode);
                        PrepareTreeUpdate(eNode2, s);
                    }
                }
            }
        }
        /// <summary>
        /// Adds a presentation object. Under a view node it is local to that view; elsewhere it is
        /// a global presentation in the view manager. This handler does not clear state first.
        /// </summary>
        private void CmNewPresentationObject(PresentationEvent ev)
        {            
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode eNode = SelectedNode;
                if (GetViewNode(SelectedNode) != null)
                {
                    AlfaViewDef v = GetViewDefFromNode(SelectedNode);
                    AlfaPresentationDef p = new AlfaPresentationDef();
                    // A local object is named "PO_" plus a new Guid, so no unique-name lookup is
                    // needed.
                    p.Name = "PO_" + AlfaGuid.New();
                    v.PresentationObjects.Add(p);
                    SetChanges(v);
                    RescanViewNode(SelectedNode, p);
                    PrepareTreeUpdate(eNode, p);
                }
                else
                {
                    AlfaViewManager vm = ModelSource.ViewManager;
                    AlfaPresentationDef p = new AlfaPresentationDef();
                    // A global presentation gets a unique name built from "Presentation" and its
                    // own Guid.
                    p.Name = vm.GetPresentationUniqueName("Presentation");
                    p.Guid = AlfaGuid.New();
                    // A node tagged "PresentationGroup" supplies its text as the group.
                    if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "PresentationGroup")
                        p.Group = SelectedNode.Text;
                    vm.Presentations.Add(p);
                    vm.Presentations.Sort();
                    RescanPresentationObjects(p);
                    SetChanges(p);
                    PrepareTreeUpdate(presentationRoot, p);
                }
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Adds an item for the class named in tmpInstance to the presentation on the selected
        /// node.
        /// </summary>
        private void CmNewPresentationItem(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            AlfaExplNode eNode;            
            try
            {
                eNode = SelectedNode;                
                AlfaModelSource ms = ModelSource;
                AlfaPresentationDef p = (AlfaPresentationDef)eNode.Tag;
                string s = ModelSource.Context.GetStrValue(tmpInstance, "String");
                // A duplicate class name throws. The catch records it in state, so no item is
                // added.
                if (p.Items.FindByName(s) != null)
                    throw new AlfaAfterEditException(Tr.Translate("The presentation object item already exists for the selected object class."));
                AlfaPresentationItemDef pi = new AlfaPresentationItemDef(s);
                p.Items.Add(pi);
                AlfaExplNode eNode2;
                eNode2 = GetViewNode(eNode);
                // When the presentation sits inside a view, the view is marked changed; otherwise
                // the presentation itself is.
                if (eNode2 != null)
                {
                    AlfaViewDef v = GetViewDefFromNode(eNode2);
                    SetChanges(v);
                }
                else
                    SetChanges(p);
                RescanPresentationObjectNode(eNode, pi);
                PrepareTreeUpdate(eNode, pi);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Adds a button named "MenuItemN" to the presentation on the selected node. Change marking
        /// follows the same view-or-presentation rule as presentation items.
        /// </summary>
        private void CmNewPresentationButton(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            AlfaExplNode eNode;            
            try
            {
                eNode = SelectedNode;
                AlfaPresentationDef p = (AlfaPresentationDef)eNode.Tag;                
                AlfaButton b = new AlfaButton();
                // Button names are numbered from the current count, so 2 existing buttons give
                // "MenuItem3". If that name is taken, the number is raised until it is free.
                int ind = p.Buttons.Count + 1;
                while (p.Buttons.FindByName("MenuItem" + ind.ToString()) != null)
                    ind++;
                b.Name = "MenuItem" + ind.ToString();
                b.Caption = b.Name;
                p.Buttons.Add(b);
                AlfaExplNode eNode2;
                eNode2 = GetViewNode(eNode);
                if (eNode2 != null)
                {
                    AlfaViewDef v = GetViewDefFromNode(eNode2);
                    SetChanges(v);
                }
                else
                    SetChanges(p);
                RescanPresentationObjectNode(eNode, b);
                PrepareTreeUpdate(eNode, b);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Adds a child menu item under the button on the selected node. The child takes the
        /// parent's ClassName.
        /// </summary>
        private void CmNewSubMenuItem(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode eNode = SelectedNode;
                AlfaButton p = (AlfaButton)eNode.Tag;
                AlfaButton b = new AlfaButton(p.ClassName);                
                // The number comes from the parent's MenuItems count, so a parent with 2 items
                // gives "MenuItem3", with no further uniqueness check.
                b.Name = "MenuItem" + (p.MenuItems.Count + 1).ToString();
                b.Caption = b.Name;
                // b is replaced by the button that CreateChildButton returns, and that returned
                // button is the one used for the node and the tree update.
                b = p.CreateChildButton(b);
                AlfaExplNode eNode2;
                // Two contexts are handled. Inside a presentation object, the enclosing view or
                // else the presentation is marked changed. Otherwise the enclosing content-area
                // view is marked changed.
                eNode2 = GetPresentationObjectNode(eNode);
                if (eNode2 != null)
                {
                    AlfaPresentationDef ppo = (AlfaPresentationDef)eNode2.Tag;
                    eNode2 = GetViewNode(eNode);
                    if (eNode2 != null)
                    {
                        AlfaViewDef v = GetViewDefFromNode(eNode2);
                        SetChanges(v);
                    }
                    else
                        SetChanges(ppo);
                    CreateButtonNode(eNode, b, b);
                    PrepareTreeUpdate(eNode, b);
                }
                else
                {
                    eNode2 = GetContentAreaNode(eNode);
                    if (eNode2 != null)
                    {
                        AlfaObjectViewDef ocv = (AlfaObjectViewDef)eNode2.Tag;
                        SetChanges(ocv);
                        CreateButtonNode(eNode, b, b);
                        PrepareTreeUpdate(eNode, b);
                    }
                }
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Adds a separator to the menu of the button on the selected node, with caption "-", no
        /// transaction and operation RunCommand.
        /// </summary>
        private void CmNewMenuSeparator(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode eNode = SelectedNode;
                AlfaButton p = (AlfaButton)eNode.Tag;
                AlfaButton b = new AlfaButton();
                b.Transaction = false;
                b.Operation = ButtonOperation.RunCommand;
                // A parent with 3 menu items gives "Sep4".
                b.Name = "Sep" + (p.MenuItems.Count + 1).ToString();
                b.Caption = "-";
                b = p.CreateChildButton(b);
                AlfaExplNode eNode2;
                eNode2 = GetPresentationObjectNode(eNode);
                if (eNode2 != null)
                {
                    AlfaPresentationDef ppo = (AlfaPresentationDef)eNode2.Tag;
                    eNode2 = GetViewNode(eNode);
                    if (eNode2 != null)
                    {
                        AlfaViewDef v = GetViewDefFromNode(eNode2);
                        SetChanges(v);
                    }
                    else
                        SetChanges(ppo);
                    // The parent button is passed as the third argument, whereas CmNewSubMenuItem
                    // passes the new button there.
                    CreateButtonNode(eNode, b, p);
                    PrepareTreeUpdate(eNode, b);
                }
                else
                {
                    eNode2 = GetContentAreaNode(eNode);
                    if (eNode2 != null)
                    {
                        AlfaObjectViewDef ocv = (AlfaObjectViewDef)eNode2.Tag;
                        SetChanges(ocv);
                        CreateButtonNode(eNode, b, p);
                        PrepareTreeUpdate(eNode, b);
                    }
                }
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }    
        /// <summary>
        /// Creates a wizard for the class named in tmpInstance. An unknown class throws, and the
        /// catch records it in state.
        /// </summary>
        private void CmNewWizard(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode eNode = SelectedNode;
                string s = ModelSource.Context.GetStrValue(tmpInstance, "String");
                if (ModelSource.FindClassByName(s) == null)
                    throw new AlfaAfterEditException(Tr.Translate("Class not found"));
                string group = "";
                // A node tagged "WizardGroup" supplies its text as the wizard's group.
                if (eNode.Tag is string && (string)eNode.Tag == "WizardGroup")
                    group = eNode.Text;
                AlfaWizardDef w = CreateWizard(s, group);
                // The wizard node is created under the selected node, while the tree update is
                // anchored at wizardRoot.
                CreateWizardNode(eNode, w, w);
                SetChanges(w);
                PrepareTreeUpdate(wizardRoot, w);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Builds a wizard, registers it in the manager's Wizards and sorts the list. Marking
        /// changes is left to the caller. An unknown class throws here.
        /// </summary>
        public AlfaWizardDef CreateWizard(string aClassName, string aGroup)
        {
            AlfaViewManager vm = ModelSource.ViewManager;
            AlfaClass ac = ModelSource.FindClassByName(aClassName);
            if (ac == null)
                throw new Exception(String.Format(Tr.Translate("Class '{0}' not found"), aClassName));
            AlfaWizardDef w = new AlfaWizardDef();
            w.Guid = AlfaGuid.New();
            w.Group = aGroup;
            w.ClassName = aClassName;
            // A class with IDPrefix "INV" gives the requested name "INV_Wizard". An empty prefix
            // gives "Wizard".
            if (ac.IDPrefix != "")
                w.Name = vm.GetWizardUniqueName(ac.IDPrefix + "_Wizard");
            else
                w.Name = vm.GetWizardUniqueName("Wizard");
            // In design-light mode the new wizard is forced to private and visible.
            if (IsDesignLightMode)
            {
                w.Accessibility = AlfaAccessibility.Private;
                w.Visibility = Visibility.Visible;
            }
            vm.Wizards.Add(w);
            vm.Wizards.Sort();
            return w;
        }
		/// <summary>
		/// Copies the wizard on the selected node through AlfaWizardDef's copy constructor, then
		/// gives the copy a new Guid and a unique name based on the source name. Any exception,
		/// including one from the cast, is recorded in state.
		/// </summary>
		private void CmNewWizardAsCopy(PresentationEvent ev)
        {
            AlfaExplNode eNode = SelectedNode;
            try
            {
                AlfaViewManager vm = ModelSource.ViewManager;
                AlfaWizardDef w = (AlfaWizardDef)SelectedNode.Tag;
                AlfaWizardDef w2 = new AlfaWizardDef(w);
                w2.Guid = AlfaGuid.New();
                w2.Name = vm.GetWizardUniqueName(w2.Name);                
                w2.TechInfo.ChangeTechInfoAsCreated(false);
                if (IsDesignLightMode)
                {
                    w2.Accessibility = AlfaAccessibility.Private;
                    w2.Visibility = Visibility.Visible;
                }
                vm.Wizards.Add(w2);
                vm.Wizards.Sort();
                SetChanges(w2);
                RescanWizards(w2);
                PrepareTreeUpdate(wizardRoot, w2);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Clears the view scheme of each of the wizard's direct steps, then notifies the view
        /// manager and marks the wizard changed. No tree rescan follows.
        /// </summary>
        private void CmResetWizardConfiguration(PresentationEvent ev)
        {
            try
            {
                AlfaWizardDef w = (AlfaWizardDef)SelectedNode.Tag;               
                for (int i = 0; i < w.Steps.Count; i++)
                    w.Steps[i].ClearViewScheme();
                ms.ViewManager.ChangeObject(w);
                SetChanges(w);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Adds a step when the selected node holds a wizard or a step. Any other tag returns
        /// silently.
        /// </summary>
        private void CmNewWizardStep(PresentationEvent ev)
        {                      
            AlfaExplNode eNode = SelectedNode;
            try
            {
                if (!(eNode.Tag is AlfaWizardDef || eNode.Tag is AlfaWizardStep))
                    return;
                AlfaWizardDef w = (AlfaWizardDef)GetWizardNode(eNode).Tag;
                AlfaWizardStep ws = new AlfaWizardStep();   
                // The name comes from the wizard definition, even when the step is nested under
                // another step.
                ws.Name = w.GetUniqueStepName();
                // Under a wizard the step goes into the wizard's Steps. Under a step it is nested
                // in that step's own Steps.
                if (eNode.Tag is AlfaWizardDef)
                    w.Steps.Add(ws);
                else if (eNode.Tag is AlfaWizardStep)
                    ((AlfaWizardStep)eNode.Tag).Steps.Add(ws);
                // Changes are always marked on the enclosing wizard definition found through
                // GetWizardNode.
                SetChanges(w);
                CreateWizardStepNode(eNode, ws, ws);
                PrepareTreeUpdate(eNode, ws);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }
        /// <summary>
        /// Adds a precondition to the step that is the parent of the selected node, then marks the
        /// enclosing wizard changed.
        /// </summary>
        private void CmNewWizardPrecondition(PresentationEvent ev)
        {
            AlfaExplNode eNode = SelectedNode;
            try
            {
                // The selected node must sit directly under a step node; otherwise the command
                // returns without a change.
                if (!(eNode.Parent.Tag is AlfaWizardStep))
                    return;
                AlfaExplNode eNode2 = GetWizardNode(eNode);
                AlfaWizardDef w = (AlfaWizardDef)eNode2.Tag; 
				AlfaWizardStep ws = (AlfaWizardStep)eNode.Parent.Tag;
                AlfaWizardCondition pc = new AlfaWizardCondition();
                ws.PreConditions.Add(pc);                
                SetChanges(w);
                CreateWizardConditionNode(eNode, pc, pc);
                // The node is created under the selected node, while the tree update is anchored
                // at the wizard node.
                PrepareTreeUpdate(eNode2, pc);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }        
    }
}
