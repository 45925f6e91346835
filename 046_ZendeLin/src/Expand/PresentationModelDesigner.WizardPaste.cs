/*
 * Handles pasting into the presentation-model designer tree. Each PasteIn method gets the node
 * that was pasted onto and an XmlReader over the pasted XML. It reads forward to the first element
 * whose name it accepts, then either replaces the definition attached to the node or adds a new
 * child definition to it. Replacing branches first ask for confirmation: while ev.Result is blank
 * they only set ev.Message and return with nothing changed. An applied paste loads the element
 * with ReadXml, keeps or uniquifies names, marks the owner with SetChanges and refreshes the tree;
 * if no accepted element is found, AlfaSolutionException is thrown with pasteErrorMsg.
 */
using System;
using System.Xml;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin.Expand
{
    #region PresentationModelDesigner
    /// <summary>
    /// Clase genérica que comprende todas las funciones de diseño de Presentation Models.
    /// </summary>
    public partial class PresentationModelDesigner
    {
        /// <summary>
        /// Handles the Paste event on a view scheme node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInViewScheme(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // The node's Tag is the view scheme being replaced in place; the pasted XML overwrites
            // this same instance rather than a new one.
            AlfaViewScheme alfaViewScheme = aNode.Tag as AlfaViewScheme;
            // Name and TechInfo are captured before ReadXml, because ReadXml overwrites them with
            // the pasted values and they are put back afterwards.
            string lastName = alfaViewScheme.Name;
            IxviDexInfo lastTechInfo = new IxviDexInfo(alfaViewScheme.TechInfo);
            // Read visits every node in document order, including children of elements with other
            // names, so the first AlfaViewScheme element anywhere in the stream is the one
            // applied.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaViewScheme")
                    {
                        // Any non-blank ev.Result lets the replacement proceed; its text is not
                        // compared with anything, so only the blank case stops here, leaving
                        // ev.Message set for the caller.
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the view scheme definition?");
                            return;
                        }
                        alfaViewScheme.ReadXml(xmlReader);
                        // Restoring the old name keeps the scheme's identity in the model even
                        // when the pasted definition came from a scheme with another name.
                        alfaViewScheme.Name = lastName;
                        alfaViewScheme.TechInfo = lastTechInfo;
                        // ChangeTechInfo is called on the restored TechInfo, after the assignment,
                        // so it acts on the kept info and not on the pasted one.
                        alfaViewScheme.TechInfo.ChangeTechInfo();
                        // In light design mode every pasted definition is forced to Private and
                        // Hidden, whatever the XML said.
                        if (IsDesignLightMode)
                        {
                            alfaViewScheme.Accessibility = AlfaAccessibility.Private;
                            alfaViewScheme.Visibility = Visibility.Hidden;
                        }
                        // SetChanges comes before the rescan and tree update, so the scheme is
                        // marked changed before the tree is rebuilt from it.
                        SetChanges(alfaViewScheme);
                        RescanViewScheme(alfaViewScheme);
                        PrepareTreeUpdate(viewSchemeRoot, alfaViewScheme);
                        return;
                    }
                }
            }
            // Reached only when the reader runs out without an AlfaViewScheme element; a
            // blank-Result call that finds the element returns before this point.
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on the ObjectViews root.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        /// <param name="aGroup">Nombre del grupo destino del pegado.</param>
        private void PasteInObjectViewRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode, string aGroup)
        {
            // Pasting on the root always adds a new object view; nothing existing is replaced, so
            // there is no confirmation step.
            AlfaViewManager viewManager = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaObjectView")
                    {
                        AlfaObjectViewDef objectView = new AlfaObjectViewDef();
                        objectView.ReadXml(xmlReader);
                        // The pasted name goes through GetObjectViewUniqueName before the view
                        // joins the list, so the stored name is whatever that method returns, not
                        // the raw name from the XML.
                        objectView.Name = viewManager.GetObjectViewUniqueName(objectView.Name);
                        // The group comes from the aGroup argument rather than the XML, so the
                        // view lands in the group that received the paste.
                        objectView.Group = aGroup;
                        // A new definition gets ChangeTechInfoAsCreated instead of keeping the
                        // TechInfo read from the source XML.
                        objectView.TechInfo.ChangeTechInfoAsCreated(false);
                        if (IsDesignLightMode)
                        {
                            objectView.Accessibility = AlfaAccessibility.Private;
                            objectView.Visibility = Visibility.Hidden;
                        }
                        viewManager.ObjectViews.Add(objectView);
                        // The list is sorted right after Add, so the new view's position follows
                        // the sort order and not the end of the list.
                        viewManager.ObjectViews.Sort();
                        SetChanges(objectView);
                        RescanObjectViews(objectView);
                        // The tree update is anchored at _contentAreaRoot, the root under which
                        // object views are rescanned.
                        PrepareTreeUpdate(_contentAreaRoot, objectView);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on the ObjectView node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInObjectView(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaViewManager viewManager = ModelSource.ViewManager;
            // The pasted-on object view may be replaced or may receive a workspace, view entry,
            // cockpit or button, depending on the first accepted element found.
            AlfaObjectViewDef objectView = aNode.Tag as AlfaObjectViewDef;
            string lastName = objectView.Name;
            IxviDexInfo lastTechInfo = new IxviDexInfo(objectView.TechInfo);
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaObjectView")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the object view definition?");
                            return;
                        }
                        // ReadXml overwrites this same instance, so the node's Tag still refers to
                        // it and only the name and TechInfo are restored.
                        objectView.ReadXml(xmlReader);
                        objectView.Name = lastName;
                        objectView.TechInfo = lastTechInfo;
                        objectView.TechInfo.ChangeTechInfo();
                        if (IsDesignLightMode)
                        {
                            objectView.Accessibility = AlfaAccessibility.Private;
                            objectView.Visibility = Visibility.Hidden;
                        }
                        SetChanges(objectView);
                        // The node's children are rebuilt from the object view; the node is then
                        // selected, scrolled into view and expanded so the result is visible.
                        PresentationModelDesignerHelpers.RescanContentAreaNode(this, aNode, objectView);
                        SelectNode(aNode);
                        aNode.EnsureVisible();
                        aNode.IsExpanded = true;
                        return;
                    }
                    if (xmlReader.Name == "AlfaWorkSpace")
                    {
                        AlfaWorkSpaceDef workSpace = new AlfaWorkSpaceDef();
                        workSpace.ReadXml(xmlReader);
                        // The workspace name is made unique among all workspaces in the view
                        // manager before anything refers to it.
                        workSpace.Name = viewManager.GetWorkSpaceUniqueName(workSpace.Name);
                        workSpace.TechInfo.ChangeTechInfoAsCreated(false);
                        viewManager.WorkSpaces.Add(workSpace);
                        SetChanges(workSpace);
                        // Adding the workspace alone does not attach it to this object view; a
                        // Workspace-typed entry that names it is added to the view's Entries as
                        // well.
                        AlfaViewEntry entry = new AlfaViewEntry();
                        entry.Type = AlfaViewEntry.Types.Workspace;
                        // entry.Name is copied after the unique name was assigned, so the entry
                        // refers to the name actually stored in WorkSpaces.
                        entry.Name = workSpace.Name;
                        objectView.Entries.Add(entry);
                        SetChanges(objectView);
                        PresentationModelDesignerHelpers.RescanContentAreaNode(this, aNode, objectView);
                        SelectNode(aNode);
                        aNode.EnsureVisible();
                        aNode.IsExpanded = true;
                        return;
                    }
                    if (xmlReader.Name == "AlfaViewEntry")
                    {
                        AlfaViewEntry viewEntry = new AlfaViewEntry();
                        viewEntry.ReadXml(xmlReader);
                        // View entries are handed to PasteViewEntry together with ev, which
                        // carries out the rest of that paste.
                        PasteViewEntry(ev, viewEntry, aNode);
                        return;
                    }
                    if (xmlReader.Name == "AlfaObjectCockpit")
                    {
                        AlfaObjectCockpitDef cockpit = new AlfaObjectCockpitDef();
                        cockpit.ReadXml(xmlReader);
                        // A cockpit is accepted only when its ClassName equals the object view's
                        // ClassName; on a mismatch the exception is thrown before the cockpit is
                        // added.
                        if (objectView.ClassName != cockpit.ClassName)
                        {
                            throw new AlfaSolutionException(Tr.Translate("The cockpit and the object view are defined for different classes."));
                        }
                        // The pasted cockpit's name is discarded; GetUniqueCockpitName supplies a
                        // name that is unique within this object view.
                        cockpit.Name = objectView.GetUniqueCockpitName();
                        objectView.Cockpits.Add(cockpit);
                        SetChanges(objectView);
                        // Rather than a full rescan, a single cockpit node is created under aNode
                        // for the new cockpit.
                        PresentationModelDesignerHelpers.CreateObjectCockpitNode(this, aNode, cockpit, cockpit);
                        SelectNode(aNode);
                        aNode.EnsureVisible();
                        aNode.IsExpanded = true;
                        return;
                    }
                    if (xmlReader.Name == "Button")
                    {
                        AlfaButton button = new AlfaButton();
                        button.ReadXml(xmlReader);
                        // Buttons are appended with the names they had in the XML; no unique name
                        // is generated for them.
                        objectView.Buttons.Add(button);
                        SetChanges(objectView);
                        PresentationModelDesignerHelpers.RescanContentAreaNode(this, aNode, objectView);
                        SelectNode(aNode);
                        aNode.EnsureVisible();
                        aNode.IsExpanded = true;
                        return;
                    }
                }
            }
            // Thrown when none of the five accepted element names occurs in the pasted XML.
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on the ObjectCockpit node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInObjectCockpit(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaObjectCockpitDef cockpit = aNode.Tag as AlfaObjectCockpitDef;
            // The owning object view is taken from the parent node's Tag, so this handler expects
            // a cockpit node to sit directly under its object view node.
            AlfaObjectViewDef objectView = (aNode.Parent as AlfaExplNode).Tag as AlfaObjectViewDef;
            // Name and TechInfo are captured so that replacing the cockpit's definition does not
            // change its identity.
            string lastName = cockpit.Name;
            IxviDexInfo lastTechInfo = new IxviDexInfo(cockpit.TechInfo);
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaObjectCockpit")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the cockpit definition?");
                            return;
                        }
                        cockpit.ReadXml(xmlReader);
                        cockpit.Name = lastName;
                        cockpit.TechInfo = lastTechInfo;
                        // The change is recorded on the owning object view, because the cockpit is
                        // stored inside that view's Cockpits list.
                        SetChanges(objectView);
                        PresentationModelDesignerHelpers.RescanObjectCockpitNode(this, aNode, cockpit);
                        SelectNode(aNode);
                        return;
                    }
                    if (xmlReader.Name == "SecondaryViewDef")
                    {
                        // The graphic view is looked up from SelectedNode rather than from aNode;
                        // the new secondary view is created against that view and added to its
                        // SecondaryViews.
                        AlfaViewDef view = GetGraphicView(SelectedNode);
                        SecondaryViewDef secondaryView = new SecondaryViewDef(view);
                        secondaryView.ReadXml(xmlReader);
                        // The unique name is derived from the cockpit's name, not the name in the
                        // pasted XML.
                        secondaryView.Name = view.GetUniqueSecondaryViewName(cockpit.Name);
                        view.SecondaryViews.Add(secondaryView);
                        // Both the graphic view that holds the secondary view and the cockpit are
                        // marked changed before the cockpit node is rescanned.
                        SetChanges(view);
                        SetChanges(cockpit);
                        PresentationModelDesignerHelpers.RescanObjectCockpitNode(this, aNode, cockpit);
                        SelectNode(aNode);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on the SecondaryView node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInSecondaryView(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            SecondaryViewDef secondaryView = aNode.Tag as SecondaryViewDef;

            // A secondary view node can sit under a cockpit or under a wizard or wizard step; the
            // parent's Tag decides which branch handles the paste.
            AlfaExplNode pNode = aNode.Parent as AlfaExplNode;
            if (pNode.Tag is AlfaObjectCockpitDef)
            {
                // Under a cockpit, the object view is two levels up: secondary view, then cockpit,
                // then object view.
                pNode = aNode.Parent.Parent as AlfaExplNode;
                AlfaObjectViewDef objectView = pNode.Tag as AlfaObjectViewDef;
                string lastName = secondaryView.Name;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "SecondaryViewDef")
                        {
                            if (string.IsNullOrWhiteSpace(ev.Result))
                            {
                                ev.Message = Tr.Translate("Would you like to replace the secondary view definition?");
                                return;
                            }
                            // The graphic view is taken from SelectedNode so that it, the
                            // secondary view and the object view can all be marked changed after
                            // the in-place ReadXml.
                            AlfaViewDef view = GetGraphicView(SelectedNode);
                            secondaryView.ReadXml(xmlReader);
                            secondaryView.Name = lastName;
                            SetChanges(view);
                            SetChanges(secondaryView);
                            SetChanges(objectView);
                            SelectNode(aNode);
                            return;
                        }
                    }
                }
            }
            else if (pNode.Tag is AlfaWizardStep || pNode.Tag is AlfaWizardDef)
            {
                // For a step parent, pNode moves up one more level so that the wizard is read from
                // the grandparent; for a wizard parent, pNode already holds it.
                AlfaWizardStep wizardStep = null;
                if (pNode.Tag is AlfaWizardStep)
                {
                    wizardStep = pNode.Tag as AlfaWizardStep;
                    pNode = aNode.Parent.Parent as AlfaExplNode;
                }

                // wizard stays null when pNode's Tag is not an AlfaWizardDef after the step
                // adjustment.
                AlfaWizardDef wizard = null;
                if (pNode.Tag is AlfaWizardDef)
                {
                    wizard = pNode.Tag as AlfaWizardDef;
                }

                // Only the name is kept across the in-place ReadXml; this branch keeps no
                // TechInfo.
                string lastName = secondaryView.Name;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "SecondaryViewDef")
                        {
                            if (string.IsNullOrWhiteSpace(ev.Result))
                            {
                                ev.Message = Tr.Translate("Would you like to replace the secondary view definition?");
                                return;
                            }
                            secondaryView.ReadXml(xmlReader);
                            secondaryView.Name = lastName;
                            SetChanges(wizard);
                            SetChanges(secondaryView);
                            // The step is marked changed only when the secondary view belongs to a
                            // step; the wizard and the secondary view itself are marked in both
                            // cases.
                            if (wizardStep != null)
                            {
                                SetChanges(wizardStep);
                            }
                            SelectNode(aNode);
                            return;
                        }
                    }
                }
            }
            // Also reached when the parent node's Tag is none of the three accepted types, since
            // then neither reading loop runs.
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on the TextTemplates root.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        /// <param name="aGroup">Nombre del grupo destino del pegado.</param>
        private void PasteInTextTemplateRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode, string aGroup)
        {
            // Pasting on the text-template root always adds a new template, so no confirmation is
            // asked.
            AlfaViewManager viewManager = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaTextTemplate")
                    {
                        AlfaTextTemplate tt = new AlfaTextTemplate();
                        tt.ReadXml(xmlReader);
                        // The pasted template's name is made unique among the view manager's
                        // templates, and its group is taken from aGroup.
                        tt.Name = viewManager.GetTextTemplateUniqueName(tt.Name);
                        tt.Group = aGroup;
                        tt.TechInfo.ChangeTechInfoAsCreated(false);
                        if (IsDesignLightMode)
                        {
                            tt.Accessibility = AlfaAccessibility.Private;
                            tt.Visibility = Visibility.Hidden;
                        }
                        viewManager.TextTemplates.Add(tt);
                        // Sorting after Add places the new template by sort order rather than at
                        // the end of the list.
                        viewManager.TextTemplates.Sort();
                        SetChanges(tt);
                        RescanTextTemplates(tt);
                        PrepareTreeUpdate(textTemplateRoot, tt);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on a TextTemplate node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInTextTemplate(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaViewManager viewManager = ModelSource.ViewManager;
            // A text template node accepts a full replacement, a locale text to add, or a query to
            // add.
            AlfaTextTemplate tt = aNode.Tag as AlfaTextTemplate;
            string lastName = tt.Name;
            string lastGroup = tt.Group;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaTextTemplate")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the text template definition?");
                            return;
                        }
                        // Unlike the in-place handlers, a new template object is read and swapped
                        // in, so name, group, Reference and TechInfo are copied over from the old
                        // one by hand.
                        AlfaTextTemplate newtt = new AlfaTextTemplate();
                        newtt.ReadXml(xmlReader);
                        newtt.Name = lastName;
                        newtt.Group = lastGroup;
                        if (IsDesignLightMode)
                        {
                            newtt.Accessibility = AlfaAccessibility.Private;
                            newtt.Visibility = Visibility.Hidden;
                        }
                        newtt.Reference = tt.Reference;
                        // newtt takes the old template's TechInfo object and then calls
                        // ChangeTechInfo on it.
                        newtt.TechInfo = tt.TechInfo;
                        newtt.TechInfo.ChangeTechInfo();
                        // The new template takes the old one's index, so the list order stays as
                        // it was; for example, if the old template sat at index 3, newtt is
                        // inserted at index 3 after the removal.
                        int i = viewManager.TextTemplates.IndexOf(tt);
                        viewManager.TextTemplates.RemoveAt(i);
                        viewManager.TextTemplates.Insert(i, newtt);
                        // aNode.Tag must point to the new object before the rescan, since the old
                        // template is no longer in TextTemplates.
                        aNode.Tag = newtt;
                        RescanTextTemplates(textTemplateRoot);
                        SetChanges(newtt);
                        PrepareTreeUpdate(textTemplateRoot, newtt);
                        return;
                    }
                    if (xmlReader.Name == "AlfaLocaleTextTemplate")
                    {
                        AlfaLocaleTextTemplate localeTextTemplate = new AlfaLocaleTextTemplate();
                        localeTextTemplate.ReadXml(xmlReader);
                        // Locale texts are appended without renaming; the template node is then
                        // rescanned to show the new child.
                        tt.LocaleTexts.Add(localeTextTemplate);
                        SetChanges(tt);
                        RescanTextTemplateNode(aNode);
                        SelectNode(aNode);
                        aNode.EnsureVisible();
                        aNode.IsExpanded = true;
                        return;
                    }
                    if (xmlReader.Name == "Query")
                    {
                        // The query is created with the parent template's IsHtml value, so it
                        // matches the template's format before its XML is read.
                        AlfaTextTemplateQuery tts = new AlfaTextTemplateQuery(tt.IsHtml);
                        tts.ReadXml(xmlReader);
                        // The query name is made unique within this template's Queries before it
                        // is added.
                        tts.Name = tt.Queries.GetUniqueName(tts.Name);
                        tt.Queries.Add(tts);
                        SetChanges(tt);
                        RescanTextTemplateNode(aNode);
                        SelectNode(aNode);
                        aNode.EnsureVisible();
                        aNode.IsExpanded = true;
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on a LocaleTextTemplate node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInLocaleTextTemplate(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // The owning text template is read from the parent node's Tag; the locale text lives
            // in that template's LocaleTexts.
            AlfaLocaleTextTemplate localeTextTemplate = aNode.Tag as AlfaLocaleTextTemplate;
            AlfaTextTemplate tt = (aNode.Parent as AlfaExplNode).Tag as AlfaTextTemplate;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaLocaleTextTemplate")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the locale text template definition?");
                            return;
                        }
                        AlfaLocaleTextTemplate newLocaleTextTemplate = new AlfaLocaleTextTemplate();
                        newLocaleTextTemplate.ReadXml(xmlReader);
                        // The replacement is inserted at the old object's index, keeping the list
                        // order, and the node's Tag is switched to the new object.
                        int i = tt.LocaleTexts.IndexOfObject(localeTextTemplate);
                        tt.LocaleTexts.RemoveAt(i);
                        tt.LocaleTexts.Insert(i, newLocaleTextTemplate);
                        aNode.Tag = newLocaleTextTemplate;
                        // No rescan happens here, so the node's text is set directly from the new
                        // DisplayName to keep the tree label current.
                        aNode.Text = newLocaleTextTemplate.DisplayName;
                        // The change is recorded on the template, the owner of the LocaleTexts
                        // list.
                        SetChanges(tt);
                        SelectNode(aNode);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on a TextTemplate query node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInTextTemplateQuery(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // The query and its owning template come from this node and its parent; the
            // replacement keeps the old query's name and list position.
            AlfaTextTemplateQuery tts = aNode.Tag as AlfaTextTemplateQuery;
            AlfaTextTemplate tt = (aNode.Parent as AlfaExplNode).Tag as AlfaTextTemplate;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "Query")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the text template query definition?");
                            return;
                        }
                        // The new query is built with the parent template's IsHtml value, as in
                        // the add case, before its XML is read.
                        AlfaTextTemplateQuery newtts = new AlfaTextTemplateQuery(tt.IsHtml);
                        newtts.ReadXml(xmlReader);
                        newtts.Name = tts.Name;
                        int i = tt.Queries.IndexOfObject(tts);
                        tt.Queries.RemoveAt(i);
                        tt.Queries.Insert(i, newtts);
                        // The node's Tag is pointed at the new query because the old object has
                        // been removed from Queries.
                        aNode.Tag = newtts;
                        SetChanges(tt);
                        SelectNode(aNode);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on the Wizards root.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInWizardRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // Pasting on the wizard root always adds a new wizard; the name is uniquified and the
            // list is re-sorted after Add.
            AlfaViewManager viewManager = ModelSource.ViewManager;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaWizard")
                    {
                        AlfaWizardDef wizard = new AlfaWizardDef();
                        wizard.ReadXml(xmlReader);
                        wizard.Name = viewManager.GetWizardUniqueName(wizard.Name);
                        wizard.TechInfo.ChangeTechInfoAsCreated(false);
                        if (IsDesignLightMode)
                        {
                            wizard.Accessibility = AlfaAccessibility.Private;
                            wizard.Visibility = Visibility.Hidden;
                        }
                        // A fresh Guid from AlfaGuid.New replaces the one read from the XML, so
                        // the copy does not share the source wizard's Guid.
                        wizard.Guid = AlfaGuid.New();
                        viewManager.Wizards.Add(wizard);
                        viewManager.Wizards.Sort();
                        SetChanges(wizard);
                        RescanWizards(wizard);
                        PrepareTreeUpdate(wizardRoot, wizard);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on a Wizard node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInWizardDef(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // The wizard node accepts a full replacement, a new step or a new secondary view.
            AlfaWizardDef wizard = aNode.Tag as AlfaWizardDef;
            string lastName = wizard.Name;
            IxviDexInfo lastTechInfo = new IxviDexInfo(wizard.TechInfo);
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaWizard")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the wizard definition?");
                            return;
                        }
                        // ReadXml replaces the wizard's contents in place; only the name and the
                        // captured TechInfo are restored afterwards.
                        wizard.ReadXml(xmlReader);
                        wizard.Name = lastName;
                        wizard.TechInfo = lastTechInfo;
                        wizard.TechInfo.ChangeTechInfo();
                        if (IsDesignLightMode)
                        {
                            wizard.Accessibility = AlfaAccessibility.Private;
                            wizard.Visibility = Visibility.Hidden;
                        }
                        SetChanges(wizard);
                        // How the tree is refreshed depends on bIsRootManager: when it is false
                        // only this wizard node is rescanned and updated, otherwise the update is
                        // anchored at wizardRoot.
                        if (!bIsRootManager)
                        {
                            RescanWizardNode(aNode);
                            PrepareTreeUpdate(aNode, wizard);
                        }
                        else
                        {
                            // With bIsRootManager set, the whole wizard list is rescanned when
                            // wizardRoot exists, and only this node otherwise; PrepareTreeUpdate
                            // is called with wizardRoot in both cases.
                            if (wizardRoot != null)
                            {
                                RescanWizards(aNode);
                            }
                            else
                            {
                                RescanWizardNode(aNode);
                            }
                            PrepareTreeUpdate(wizardRoot, wizard);
                        }
                        return;
                    }
                    if (xmlReader.Name == "AlfaWizardStep")
                    {
                        AlfaWizardStep wizardStep = new AlfaWizardStep();
                        wizardStep.ReadXml(xmlReader);
                        // A step is renamed only when its name already exists in the wizard;
                        // otherwise the name from the XML is kept.
                        if (wizard.Steps.FindByName(wizardStep.Name) != null)
                        {
                            wizardStep.Name = wizard.GetUniqueStepName();
                        }
                        wizard.AddStep(wizardStep);
                        SetChanges(wizard);
                        RescanWizardNode(aNode);
                        PrepareTreeUpdate(aNode, wizardStep);
                        return;
                    }
                    if (xmlReader.Name == "SecondaryViewDef")
                    {
                        // The secondary view is created against the wizard, then named through the
                        // wizard's GetUniqueSecondaryViewName, starting from the pasted name.
                        SecondaryViewDef secondaryView = new SecondaryViewDef(wizard);
                        secondaryView.ReadXml(xmlReader);
                        secondaryView.Name = wizard.GetUniqueSecondaryViewName(secondaryView.Name);
                        wizard.SecondaryViews.Add(secondaryView);
                        SetChanges(wizard);
                        RescanWizardNode(aNode);
                        PrepareTreeUpdate(aNode, secondaryView);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on a WizardStep node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInWizardStepDef(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaWizardStep wizardStep = aNode.Tag as AlfaWizardStep;
            // The wizard is taken from the node that GetWizardNode returns for aNode, and all
            // refreshes in this method go through that wizard node.
            AlfaExplNode wizardNode = GetWizardNode(aNode);
            AlfaWizardDef wizard = wizardNode.Tag as AlfaWizardDef;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaWizardStep")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the wizard step definition?");
                            return;
                        }
                        // The step's name is kept in s across ReadXml so the replaced step keeps
                        // its name within the wizard.
                        string s = wizardStep.Name;
                        wizardStep.ReadXml(xmlReader);
                        wizardStep.Name = s;
                        // Changes are recorded on the wizard, not on the step, and the wizard node
                        // is rescanned.
                        SetChanges(wizard);
                        RescanWizardNode(wizardNode);
                        PrepareTreeUpdate(wizardNode, wizardStep);
                        return;
                    }
                    if (xmlReader.Name == "AlfaWizardCondition")
                    {
                        AlfaWizardCondition wizardCondition = new AlfaWizardCondition();
                        wizardCondition.ReadXml(xmlReader);
                        // Pasted conditions are appended to the step's PreConditions as read from
                        // the XML.
                        wizardStep.PreConditions.Add(wizardCondition);
                        SetChanges(wizard);
                        RescanWizardNode(wizardNode);
                        PrepareTreeUpdate(wizardNode, wizardCondition);
                        return;
                    }
                    if (xmlReader.Name == "SecondaryViewDef")
                    {
                        SecondaryViewDef secondaryView = new SecondaryViewDef(wizardStep);
                        secondaryView.ReadXml(xmlReader);
                        // The name is made unique through the wizard, while the secondary view
                        // itself is added to the step's SecondaryViews.
                        secondaryView.Name = wizard.GetUniqueSecondaryViewName(secondaryView.Name);
                        wizardStep.SecondaryViews.Add(secondaryView);
                        SetChanges(wizard);
                        RescanWizardNode(wizardNode);
                        PrepareTreeUpdate(wizardNode, secondaryView);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on a WizardCheck node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInWizardCheck(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // The check is replaced in place, and its owning wizard is found through
            // GetWizardNode.
            AlfaWizardCheck wizardCheck = aNode.Tag as AlfaWizardCheck;
            AlfaExplNode wizardNode = GetWizardNode(aNode);
            AlfaWizardDef wizard = wizardNode.Tag as AlfaWizardDef;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaWizardCheck")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the wizard check definition?");
                            return;
                        }
                        // Nothing is captured before ReadXml here, so every value from the pasted
                        // XML, including any name, overwrites the check.
                        wizardCheck.ReadXml(xmlReader);
                        SetChanges(wizard);
                        RescanWizardNode(wizardNode);
                        PrepareTreeUpdate(wizardNode, wizardCheck);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles the Paste event on a WizardCondition node.
        /// </summary>
        /// <param name="ev">Evento con la información del origen del pegado.</param>
        /// <param name="xmlReader">Datos en formato xml a pegar.</param>
        /// <param name="aNode">Nodo sobre el que se pega.</param>
        private void PasteInWizardCondition(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // The condition is likewise replaced in place, and the change is recorded on the
            // wizard found through GetWizardNode.
            AlfaWizardCondition wizardCondition = aNode.Tag as AlfaWizardCondition;
            AlfaExplNode wizardNode = GetWizardNode(aNode);
            AlfaWizardDef wizard = wizardNode.Tag as AlfaWizardDef;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaWizardCondition")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the wizard condition definition?");
                            return;
                        }
                        // As with checks, nothing is restored after ReadXml, so the pasted
                        // definition fully replaces the condition's values.
                        wizardCondition.ReadXml(xmlReader);
                        SetChanges(wizard);
                        RescanWizardNode(wizardNode);
                        PrepareTreeUpdate(wizardNode, wizardCondition);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

    }
    #endregion PresentationModelDesigner
}
