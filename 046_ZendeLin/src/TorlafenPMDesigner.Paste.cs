/*
 * Handles pasting of XML-serialized model definitions onto nodes of the designer tree, with one
 * method per kind of target node. Each method reads the XmlReader forward to the first element
 * name it accepts and builds a definition from it with ReadXml. It then fixes that definition's
 * identity, puts it into the matching ViewManager collection, and calls SetChanges, a Rescan
 * method and PrepareTreeUpdate or SelectNode. Pasting on a root adds a copy under a unique name.
 * Pasting on an existing node replaces it, and most replacements keep the old name, Guid,
 * Reference and TechInfo. Replacements first only set ev.Message to a question while ev.Result is
 * blank. Reaching the reader's end without a match throws pasteErrorMsg.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Xml;
using MibeNor;
using System.Text.RegularExpressions;
using ZendeLin.ExpandWeb_Old;

namespace ZendeLin
{
    /// <summary>
    /// Klasa realizująca ekran projektowania modelu aplikacji
    /// </summary>
    public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
    {
        /// <summary>
        /// Pasted onto an application node: an AlfaApplication element replaces that application's
        /// definition, while an AlfaExplorer element adds a new explorer to the model and links it
        /// to this application by name.
        /// </summary>
        private void PasteInApplication(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // Ctrl+V na aplikacji
            AlfaAppDef oldAppDef = (AlfaAppDef)aNode.Tag;

            AlfaViewManager vm = ModelSource.ViewManager;

            // Name and Guid are captured before reading so the replacement keeps the identity of
            // the application it replaces.
            String name = oldAppDef.Name;
            String guid = oldAppDef.Guid;

            // Only the first element named AlfaApplication or AlfaExplorer is used; other nodes,
            // including elements with other names, are skipped by continuing to Read.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaApplication")
                    {
                        // Confirmation step: with a blank ev.Result the method only puts the
                        // question in ev.Message and returns, leaving the model untouched; the
                        // replacement runs only when ev.Result is non-blank.
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the functionality definition?");
                            return;
                        }

                        AlfaAppDef newAppDef = new AlfaAppDef();
                        // ReadXml fills the new definition from the element; the Name and Guid it
                        // read are then overwritten with the captured ones.
                        newAppDef.ReadXml(xmlReader);
                        newAppDef.Name = name;
                        newAppDef.Guid = guid;
                        // Reference and TechInfo are carried over from the old definition before
                        // ChangeTechInfo updates the tech info.
                        newAppDef.Reference = oldAppDef.Reference;
                        newAppDef.TechInfo = oldAppDef.TechInfo;
                        newAppDef.TechInfo.ChangeTechInfo();

                        // Removing at the old index and inserting at that same index keeps the
                        // application's place in the list, and switching the node's Tag makes
                        // later actions on this node reach the new object.
                        Int32 index = vm.Applications.IndexOf(oldAppDef);
                        vm.Applications.RemoveAt(index);
                        vm.Applications.Insert(index, newAppDef);
                        aNode.Tag = newAppDef;

                        // The subtree under this node is rebuilt before the node is selected,
                        // expanded and scrolled into view.
                        RescanApplications(aNode);
                        SelectNode(aNode);
                        aNode.IsExpanded = true;
                        aNode.EnsureVisible();
                        state.Node = applRoot;

                        SetChanges(newAppDef);

                        return;
                    }
                    else if (xmlReader.Name == "AlfaExplorer")
                    {
                        // A pasted explorer is renamed through GetExplorerUniqueName and given a
                        // fresh Guid before it joins vm.Explorers.
                        AlfaExplorerDef newExplDef = new AlfaExplorerDef();
                        newExplDef.ReadXml(xmlReader);
                        newExplDef.Name = vm.GetExplorerUniqueName(newExplDef.Name);
                        newExplDef.Guid = AlfaGuid.New();

                        vm.Explorers.Add(newExplDef);
                        vm.Explorers.Sort();

                        // The application refers to explorers by name, so this uses the name after
                        // the unique-name adjustment; both the application and the new explorer
                        // are then marked changed.
                        oldAppDef.Explorers.Add(newExplDef.Name);

                        RescanApplications(aNode);
                        this.SelectedNode = aNode;
                        aNode.IsExpanded = true;
                        aNode.EnsureVisible();
                        state.Node = applRoot;

                        SetChanges(oldAppDef);

                        SetChanges(newExplDef);

                        return;
                    }
                }
            }

            // Reached only when the reader ends without an accepted element, e.g. when the
            // clipboard holds a presentation object while an application node is selected.
            throw new AlfaSolutionException(pasteErrorMsg);
        }



        /// <summary>
        /// Pasted onto the applications root: the first AlfaApplication element becomes a new
        /// application with a unique name, a new Guid and TechInfo marked as created, added to
        /// vm.Applications and sorted.
        /// </summary>
        private void PasteInApplicationRoot(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            // Ctrl+V w gałęzi aplikacji patrząc od strony tej gałęzi
            AlfaViewManager vm = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "AlfaApplication")
                {
                    AlfaAppDef newAppDef = new AlfaAppDef();
                    newAppDef.ReadXml(xmlReader);
                    newAppDef.TechInfo.ChangeTechInfoAsCreated();
                    newAppDef.Name = vm.GetApplicationUniqueName(newAppDef.Name);
                    newAppDef.Guid = AlfaGuid.New();

                    vm.Applications.Add(newAppDef);
                    vm.Applications.Sort();
                    RescanApplications(applRoot);
                    PrepareTreeUpdate(applRoot, newAppDef);
                    SetChanges(newAppDef);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto the presentation root: accepts either an AlfaMatrix or an
        /// AlfaPresentationObject element and stores both as AlfaPresentationDef with a unique name
        /// and a new Guid.
        /// </summary>
        private void PasteInPresentationRoot(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode, String aGroup)
        {
            // Ctrl+V w gałęzi widoków patrząc od strony tej gałęzi
            AlfaViewManager vm = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaMatrix" ||
                        xmlReader.Name == "AlfaPresentationObject")
                    {
                        AlfaPresentationDef newPresDef = new AlfaPresentationDef();
                        newPresDef.ReadXml(xmlReader);

                        newPresDef.Name = vm.GetPresentationUniqueName(newPresDef.Name);

                        newPresDef.Guid = AlfaGuid.New();
                        newPresDef.TechInfo.ChangeTechInfoAsCreated();

                        // Group comes from the target branch through aGroup, not from the copied
                        // XML, so a definition copied from one group lands in the group it is
                        // pasted into.
                        newPresDef.Group = aGroup;

                        vm.Presentations.Add(newPresDef);
                        vm.Presentations.Sort();

                        SetChanges(newPresDef);
                        RescanPresentationObjects(newPresDef);
                        PrepareTreeUpdate(presentationRoot, newPresDef);
                        return;
                    }
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto the XML object root: the first AlfaXmlObject element is added to
        /// vm.XmlObjects under a unique name, in the group passed as aGroup.
        /// </summary>
        private void PasteInXmlObjectRoot(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode, String aGroup)
        {
            // Ctrl+V w gałęzi widoków patrząc od strony tej gałęzi
            AlfaViewManager vm = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "AlfaXmlObject")
                {
                    AlfaXmlObject newPresDef = new AlfaXmlObject();
                    newPresDef.ReadXml(xmlReader);

                    newPresDef.Name = vm.GetXmlObjectUniqueName(newPresDef.Name);

                    newPresDef.TechInfo.ChangeTechInfoAsCreated();

                    newPresDef.Group = aGroup;

                    vm.XmlObjects.Add(newPresDef);
                    vm.XmlObjects.Sort();

                    // In light design mode the pasted object is forced to Public accessibility and
                    // Visible, whatever the copied XML said.
                    if (this.IsDesignLightMode)
                    {
                        newPresDef.Accessibility = AlfaAccessibility.Public;
                        newPresDef.Visibility = Visibility.Visible;
                    }

                    SetChanges(newPresDef);
                    RescanXmlObjects(newPresDef);
                    PrepareTreeUpdate(xmlObjectRoot, newPresDef);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto the monitor root: monitors are identified here by ClassName, which is not
        /// renamed; a ClassName already present makes the paste fail instead.
        /// </summary>
        private void PasteInStateMonitorRoot(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            // Ctrl+V w gałęzi widoków patrząc od strony tej gałęzi
            AlfaViewManager vm = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "AlfaStateMonitor")
                {
                    AlfaStateMonitorDef newMonDef = new AlfaStateMonitorDef();
                    newMonDef.ReadXml(xmlReader);
                    newMonDef.TechInfo.ChangeTechInfoAsCreated();

                    // Checked after ReadXml but before the Guid is assigned or anything is added,
                    // so a duplicate leaves vm.Monitors unchanged. Example: copying monitor X and
                    // pasting it back on the root throws while X still exists.
                    if (vm.Monitors.FindByName(newMonDef.ClassName) != null)
                        throw new AlfaSolutionException(
                          System.String.Format(
                            Tr.Translate("Monitor definition with class name {0} already exists."),
                            newMonDef.ClassName)
                        );

                    newMonDef.Guid = AlfaGuid.New();

                    vm.Monitors.Add(newMonDef);
                    vm.Monitors.Sort();

                    SetChanges(newMonDef);
                    RescanMonitors(newMonDef);
                    PrepareTreeUpdate(monitorRoot, newMonDef);

                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }




        /// <summary>
        /// Pasted onto a presentation object node: an AlfaPresentationObject element replaces the
        /// definition, a Button element is appended to its buttons, and an Item element replaces or
        /// adds an item.
        /// </summary>
        private void PasteInPresentationObject(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            AlfaPresentationDef oldPresDef = (AlfaPresentationDef)aNode.Tag;
            AlfaViewManager vm = ModelSource.ViewManager;
            // viewNode is non-null when GetViewNode finds a view for this node; in that case each
            // branch below reports the change on that view's definition instead of on the
            // presentation object.
            AlfaExplNode viewNode = GetViewNode(aNode);

            String name = oldPresDef.Name;
            String guid = oldPresDef.Guid;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaPresentationObject")
                    {
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message =
                              Tr.Translate("Would you like to replace the presentation object definition?");
                            return;
                        }

                        if (viewNode != null)
                        {
                            /// jest widokiem edycyjnym lub fragmentem altercase,
                            /// nie powinien usuwać ani zmieniać nazwy i GUIDu.
                            oldPresDef.ReadXml(xmlReader);
                            oldPresDef.Name = name;

                            oldPresDef.Guid = guid;

                            // The view's definition, not the presentation object, is marked
                            // changed, and only this node's subtree is rescanned.
                            SetChanges(GetViewDefFromNode(viewNode));

                            RescanPresentationObjectNode(aNode, oldPresDef);
                            PrepareTreeUpdate(presentationRoot, oldPresDef);
                            return;
                        }

                        // Outside a view the definition is replaced by a new object at the same
                        // index in vm.Presentations, keeping name, Guid, Reference and TechInfo.
                        AlfaPresentationDef newPresDef = new AlfaPresentationDef();
                        newPresDef.ReadXml(xmlReader);

                        newPresDef.Name = name;
                        newPresDef.Guid = guid;

                        newPresDef.Reference = oldPresDef.Reference;
                        newPresDef.TechInfo = oldPresDef.TechInfo;
                        newPresDef.TechInfo.ChangeTechInfo();

                        Int32 index = vm.Presentations.IndexOf(oldPresDef);
                        vm.Presentations.RemoveAt(index);
                        vm.Presentations.Insert(index, newPresDef);
                        aNode.Tag = newPresDef;

                        SetChanges(newPresDef);

                        RescanPresentationObjects(newPresDef);
                        PrepareTreeUpdate(presentationRoot, newPresDef);
                        return;
                    }
                    else if (xmlReader.Name == "Button")
                    {
                        // A pasted button is appended as read, with no check on its name; the
                        // change is recorded on the view when there is one, else on the
                        // presentation object.
                        AlfaButton newButtonDef = new AlfaButton();
                        newButtonDef.ReadXml(xmlReader);
                        oldPresDef.Buttons.Add(newButtonDef);

                        if (viewNode != null)
                            SetChanges(GetViewDefFromNode(viewNode));
                        else
                            SetChanges(oldPresDef);

                        RescanPresentationObjectNode(aNode, null);
                        PrepareTreeUpdate(aNode, newButtonDef);
                        return;
                    }
                    else if (xmlReader.Name == "Item")
                    {
                        AlfaPresentationItemDef newItemDef = new AlfaPresentationItemDef();
                        newItemDef.ReadXml(xmlReader);
                        // Items are matched by ClassName: an existing item with the same ClassName
                        // is overwritten at its index, otherwise the pasted item is appended. E.g.
                        // pasting item Amount onto an object that has Amount replaces it, onto one
                        // without adds it; no confirmation is asked either way.
                        AlfaPresentationItemDef oldItemDef = oldPresDef.Items.FindByName(newItemDef.ClassName);
                        if (oldItemDef != null)
                        {
                            Int32 index = oldPresDef.Items.IndexOfObject(oldItemDef);
                            oldPresDef.Items[index] = newItemDef;
                        }
                        else
                            oldPresDef.Items.Add(newItemDef);

                        if (viewNode != null)
                        {
                            AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                            SetChanges(viewDef);
                        }
                        else
                            SetChanges(oldPresDef);

                        RescanPresentationObjectNode(aNode, oldPresDef);
                        PrepareTreeUpdate(aNode, newItemDef);
                        return;
                    }
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto a button: turns a pasted Button into a child menu item of this button,
        /// allowing only two levels, a top-level button and its children.
        /// </summary>
        private void PasteInPresentationButton(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            AlfaButton oldButtonDef = (AlfaButton)aNode.Tag;
            // z aNode mozna przez Tag wziac oldPresDef wprost
            if (oldButtonDef.Parent != null)
                return;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "Button")
                {
                    AlfaButton newButtonDef = new AlfaButton();
                    newButtonDef.ReadXml(xmlReader);
                    // A pasted button that has its own menu items would create a third level, so
                    // it is rejected before anything is changed.
                    if (newButtonDef.MenuItems.Count > 0)
                        throw new AlfaSolutionException(
                          Tr.Translate("More than two levels are not allowed.")
                        );

                    // CreateChildButton returns the button that is actually attached, and the
                    // rescan and tree update target that object.
                    newButtonDef = oldButtonDef.CreateChildButton(newButtonDef);

                    // The button may belong to a presentation object or to an object view; the
                    // presentation object is tried first, and there the change goes to the
                    // enclosing view if one exists.
                    AlfaExplNode presObjNode = GetPresentationObjectNode(aNode);
                    if (presObjNode != null)
                    {
                        AlfaPresentationDef pres = (AlfaPresentationDef)presObjNode.Tag;
                        AlfaExplNode viewNode = GetViewNode(aNode);
                        if (viewNode != null)
                        {
                            AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                            SetChanges(viewDef);
                        }
                        else
                            SetChanges(pres);

                        RescanPresentationObjectNode(presObjNode, newButtonDef);
                        PrepareTreeUpdate(presObjNode, newButtonDef);
                        return;
                    }

                    // If neither ancestor exists the loop keeps reading, so the method ends with
                    // the paste error unless a later Button element is found.
                    AlfaExplNode objViewNode = GetObjectViewNode(aNode);
                    if (objViewNode != null)
                    {
                        SetChanges((AlfaObjectViewDef)objViewNode.Tag);
                        RescanObjectViewNode(objViewNode, newButtonDef);
                        PrepareTreeUpdate(objViewNode, newButtonDef);
                        return;
                    }
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto an XML object node: after confirmation the object is replaced at its index
        /// in vm.XmlObjects, keeping its name, Reference and TechInfo.
        /// </summary>
        private void PasteInXmlObject(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            AlfaXmlObject oldPresDef = (AlfaXmlObject)aNode.Tag;

            AlfaViewManager vm = ModelSource.ViewManager;

            String name = oldPresDef.Name;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "AlfaXmlObject")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the XML object definition?");
                        return;
                    }

                    AlfaXmlObject newPresDef = new AlfaXmlObject();
                    newPresDef.ReadXml(xmlReader);
                    newPresDef.Name = name;
                    newPresDef.Reference = oldPresDef.Reference;
                    newPresDef.TechInfo = oldPresDef.TechInfo;
                    newPresDef.TechInfo.ChangeTechInfo();

                    Int32 index = vm.XmlObjects.IndexOf(oldPresDef);
                    vm.XmlObjects.RemoveAt(index);
                    vm.XmlObjects.Insert(index, newPresDef);
                    aNode.Tag = newPresDef;

                    RescanXmlObjects(newPresDef);

                    SetChanges(newPresDef);
                    PrepareTreeUpdate(xmlObjectRoot, newPresDef);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }


        /// <summary>
        /// Pasted onto the edit view root: the AlfaView element becomes a new InstanceEditor view
        /// with a unique name and a new Guid.
        /// </summary>
        private void PasteInEditViewRoot(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            // Ctrl+V w gałęzi widoków patrząc od strony tej gałęzi
            AlfaViewManager vm = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "AlfaView")
                {
                    AlfaViewDef newViewDef = new AlfaViewDef();
                    // Type is set both before and after ReadXml, so the stored view is an
                    // InstanceEditor whatever type the XML carried.
                    newViewDef.Type = AlfaViewDef.Types.InstanceEditor;
                    newViewDef.ReadXml(xmlReader);
                    // Control names are checked on the freshly read view before it is renamed or
                    // added to vm.EditViews.
                    CheckViewControlNames(newViewDef);

                    newViewDef.Name = vm.GetEditViewUniqueName(newViewDef.Name);
                    newViewDef.TechInfo.ChangeTechInfoAsCreated();

                    newViewDef.Type = AlfaViewDef.Types.InstanceEditor;
                    newViewDef.Guid = AlfaGuid.New();

                    vm.EditViews.Add(newViewDef);
                    vm.EditViews.Sort();

                    SetChanges(newViewDef);
                    RescanEditViews(newViewDef);
                    PrepareTreeUpdate(editViewRoot, newViewDef);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto the custom editor root: custom editors are matched by name, so a pasted view
        /// whose name already exists overwrites that editor after confirmation, otherwise it is
        /// added.
        /// </summary>
        private void PasteInCustomEditorRoot(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            // Ctrl+V w gałęzi widoków patrząc od strony tej gałęzi
            AlfaViewManager vm = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "AlfaView")
                {
                    AlfaViewDef newViewDef = new AlfaViewDef();
                    newViewDef.ReadXml(xmlReader);
                    CheckViewControlNames(newViewDef);
                    // Type is forced to CustomEditor after reading, and the name lookup below uses
                    // the name exactly as read from XML, without a unique-name step.
                    newViewDef.Type = AlfaViewDef.Types.CustomEditor;

                    AlfaViewDef validView = vm.CustomEditors.FindByName(newViewDef.Name);

                    if (validView != null)
                    {
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = String.Format(
                              Tr.Translate("Are you sure that you want to overwrite the custom editor {0}?"),
                              newViewDef.Name);
                            return;
                        }

                        // The overwritten editor's Guid and Reference pass to the new one, which
                        // takes the old index; its TechInfo is the one read from XML, marked as
                        // created.
                        newViewDef.Guid = validView.Guid;
                        newViewDef.Reference = validView.Reference;
                        newViewDef.TechInfo.ChangeTechInfoAsCreated();

                        Int32 index = vm.CustomEditors.IndexOf(validView);
                        vm.CustomEditors.RemoveAt(index);
                        vm.CustomEditors.Insert(index, newViewDef);
                    }
                    else
                    {
                        // An editor whose name is not yet used gets a fresh Guid and is placed by
                        // Sort.
                        newViewDef.Guid = AlfaGuid.New();

                        vm.CustomEditors.Add(newViewDef);
                        vm.CustomEditors.Sort();
                    }

                    if (this.IsDesignLightMode)
                    {
                        newViewDef.Accessibility = AlfaAccessibility.Public;
                        newViewDef.Visibility = Visibility.Visible;
                    }

                    SetChanges(newViewDef);
                    RescanCustomEditors(newViewDef);
                    PrepareTreeUpdate(customEditorRoot, newViewDef);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto the class settings root: the copy gets a unique name and IsDefault cleared,
        /// so the copy is never the default settings even when the default was copied.
        /// </summary>
        private void PasteInClassSettingsRoot(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            // Ctrl+V w gałęzi widoków patrząc od strony tej gałęzi
            AlfaViewManager vm = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "AlfaClassSettings")
                {
                    AlfaClassSettings newCS = new AlfaClassSettings();
                    newCS.ReadXml(xmlReader);
                    newCS.TechInfo.ChangeTechInfoAsCreated();

                    newCS.Name = vm.GetClassSettingsUniqueName(newCS.Name);
                    newCS.IsDefault = false;

                    vm.ClassSettingsArray.Add(newCS);
                    vm.ClassSettingsArray.Sort();

                    if (this.IsDesignLightMode)
                    {
                        newCS.Accessibility = AlfaAccessibility.Public;
                        newCS.Visibility = Visibility.Visible;
                    }

                    SetChanges(newCS);
                    RescanClassSettings(newCS);
                    PrepareTreeUpdate(classSettingsRoot, newCS);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto the view scheme root: the scheme gets a unique name and is added and sorted;
        /// in light design mode it is made Public and Visible.
        /// </summary>
        private void PasteInViewSchemeRoot(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            // Ctrl+V w gałęzi widoków patrząc od strony tej gałęzi
            AlfaViewManager vm = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "AlfaViewScheme")
                {
                    AlfaViewScheme newDef = new AlfaViewScheme();
                    newDef.ReadXml(xmlReader);

                    newDef.Name = vm.GetViewSchemeUniqueName(newDef.Name);
                    newDef.TechInfo.ChangeTechInfoAsCreated();

                    vm.ViewSchemes.Add(newDef);
                    vm.ViewSchemes.Sort();

                    if (this.IsDesignLightMode)
                    {
                        newDef.Accessibility = AlfaAccessibility.Public;
                        newDef.Visibility = Visibility.Visible;
                    }

                    SetChanges(newDef);
                    RescanViewScheme(newDef);
                    PrepareTreeUpdate(viewSchemeRoot, newDef);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto a monitor node: an AlfaStateMonitor element replaces the monitor after
        /// confirmation, keeping ClassName, Guid, Reference and TechInfo; a MonitorItem element is
        /// added to this monitor under a new name.
        /// </summary>
        private void PasteInStateMonitor(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            // Ctrl+V w kontrolce StateMonitor
            AlfaViewManager vm = ModelSource.ViewManager;
            AlfaStateMonitorDef oldMonDef = (AlfaStateMonitorDef)aNode.Tag;
            String name = oldMonDef.ClassName;
            String guid = oldMonDef.Guid;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaStateMonitor")
                    {
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the monitor definition?");
                            return;
                        }

                        AlfaStateMonitorDef newMonDef = new AlfaStateMonitorDef();
                        newMonDef.ReadXml(xmlReader);
                        newMonDef.ClassName = name;
                        newMonDef.Guid = guid;
                        newMonDef.Reference = oldMonDef.Reference;
                        newMonDef.TechInfo = oldMonDef.TechInfo;
                        newMonDef.TechInfo.ChangeTechInfo();

                        Int32 index = vm.Monitors.IndexOf(oldMonDef);
                        vm.Monitors.RemoveAt(index);
                        vm.Monitors.Insert(index, newMonDef);
                        aNode.Tag = newMonDef;

                        RescanMonitors(newMonDef);
                        SetChanges(newMonDef);
                        PrepareTreeUpdate(monitorRoot, newMonDef);
                        return;
                    }
                    else if (xmlReader.Name == "MonitorItem")
                    {
                        AlfaStateMonitorItemDef newMonItemDef =
                          new AlfaStateMonitorItemDef();
                        newMonItemDef.ReadXml(xmlReader);

                        // The loop always appends a numeric suffix, even when the plain name is
                        // free, and stops at the first unused one. Example: pasting item Temp onto
                        // a monitor that has Temp and Temp_1 tries Temp_1, then takes Temp_2.
                        for (Int32 i = 1; ; i++)
                        {
                            String newMonItemName = newMonItemDef.Name + "_" + i.ToString();
                            if (oldMonDef.Items.FindByName(newMonItemName) == null)
                            {
                                newMonItemDef.Name = newMonItemName;
                                break;
                            }
                        }

                        oldMonDef.Items.Add(newMonItemDef);

                        RescanMonitorNode(aNode);
                        SetChanges(oldMonDef);
                        PrepareTreeUpdate(aNode, newMonItemDef);
                        return;
                    }
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto a monitor item node: after confirmation the item is replaced at its index
        /// within the parent monitor, and the new item keeps the name read from XML.
        /// </summary>
        private void PasteInStateMonitorItem(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            // Ctrl+V w kontrolce MonitorItem
            AlfaViewManager vm = ModelSource.ViewManager;
            AlfaStateMonitorItemDef oldMonItemDef = (AlfaStateMonitorItemDef)aNode.Tag;
            // The owning monitor is taken from the parent tree node's Tag, so this node is
            // expected to sit directly under a monitor node.
            AlfaExplNode parent = aNode.Parent as AlfaExplNode;
            AlfaStateMonitorDef monDef = (AlfaStateMonitorDef)parent.Tag;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "MonitorItem")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the monitor item definition?");
                        return;
                    }

                    AlfaStateMonitorItemDef newMonItemDef =
                      new AlfaStateMonitorItemDef();
                    newMonItemDef.ReadXml(xmlReader);

                    Int32 index = monDef.Items.IndexOf(oldMonItemDef);
                    monDef.Items.RemoveAt(index);
                    monDef.Items.Insert(index, newMonItemDef);
                    aNode.Tag = newMonItemDef;

                    // Items belong to the monitor, so the parent monitor node is rescanned, marked
                    // changed and used for the tree update.
                    RescanMonitorNode(parent);
                    SetChanges(monDef);
                    PrepareTreeUpdate(parent, newMonItemDef);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pasted onto a class settings node: the existing object is overwritten in place rather
        /// than replaced, with its identity and display settings restored afterwards.
        /// </summary>
        private void PasteInClassSettings(PresentationEvent ev, XmlReader xmlReader,
          AlfaExplNode aNode)
        {
            // Ctrl+V na ustawieniach klas

            AlfaClassSettings oldCS = (AlfaClassSettings)aNode.Tag;

            // These values are captured before ReadXml because reading overwrites them; restoring
            // them keeps the name, default flag, accessibility, visibility and TechInfo of the
            // settings being pasted onto.
            String name = oldCS.Name;
            Boolean wasDefault = oldCS.IsDefault;
            AlfaAccessibility accessibility = oldCS.Accessibility;
            Visibility visibility = oldCS.Visibility;
            IxviDexInfo tech = oldCS.TechInfo;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element &&
                  xmlReader.Name == "AlfaClassSettings")
                {
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the class settings definition?");
                        return;
                    }

                    oldCS.ReadXml(xmlReader);
                    oldCS.Name = name;
                    oldCS.IsDefault = wasDefault;
                    oldCS.Accessibility = accessibility;
                    oldCS.Visibility = visibility;
                    oldCS.TechInfo = tech;
                    oldCS.TechInfo.ChangeTechInfo();

                    SetChanges(oldCS);
                    RescanClassSettingsNode(aNode, oldCS);
                    // The same node is reselected after its subtree is rescanned, instead of going
                    // through PrepareTreeUpdate.
                    SelectNode(aNode);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }
    }
}
