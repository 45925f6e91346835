/*
 * Pastes designer definitions read from clipboard XML into the presentation-model tree. Each
 * PasteIn method takes an XmlReader and the target tree node, then reads forward until it meets an
 * element name it accepts. It builds a fresh definition with ReadXml and does one of two things:
 * it adds the definition to the matching VM collection, usually under a unique name and new guid,
 * or it swaps it in for the node's existing definition at the same list position. After changing
 * the model, a method calls SetChanges on what it modified and a Rescan method to rebuild that
 * part of the tree. If no accepted element is found, every method except PasteInPresentationButton
 * ends by showing an error.
 */
namespace AlfaDesign
{
    using QuanoLix;
    using AlfaCore;
    using BellaTra;
    using System;
    using System.Windows.Forms;
    using System.Xml;

    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        //PRIVATE
        //METHODS
        private void PasteInApplication(XmlReader xmlReader, TreeNode aNode)
        {
            // The node's Tag must hold an AlfaAppDef, or the cast throws InvalidCastException
            // before anything is read.
            AlfaAppDef destAppDef = (AlfaAppDef)aNode.Tag;

            AlfaViewManager viewManager = VM;
            // Name and guid are captured up front so a replacement can take over the target's
            // identity while only the pasted content changes.
            string destName = destAppDef.Name;
            string destGuid = destAppDef.Guid;

            // Read walks every node of the clipboard XML and skips elements with other names; each
            // branch returns after the first element it handles, so one paste applies at most one
            // definition.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaApplication")
                    {
                        // Declining leaves the model and tree untouched and returns without the
                        // error message at the end.
                        if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the functionality definition?")))
                            return;

                        AlfaAppDef sourceAppDef = new AlfaAppDef();
                        sourceAppDef.ReadXml(xmlReader);
                        // The pasted content keeps the target's Name, Guid and Reference, and
                        // takes over the target's own TechInfo object, which ChangeTechInfo then
                        // updates.
                        sourceAppDef.Name = destName;
                        sourceAppDef.Guid = destGuid;
                        sourceAppDef.Reference = destAppDef.Reference;
                        sourceAppDef.TechInfo = destAppDef.TechInfo;
                        sourceAppDef.TechInfo.ChangeTechInfo();

                        // Removing and inserting at the same index keeps the application's place
                        // in the list, so no Sort is needed, unlike the Add-then-Sort path used
                        // for new items.
                        int index = viewManager.Applications.IndexOf(destAppDef);
                        viewManager.Applications.RemoveAt(index);
                        viewManager.Applications.Insert(index, sourceAppDef);

                        // The Tag is repointed so later pastes and edits on this node act on the
                        // new object rather than the discarded one.
                        aNode.Tag = sourceAppDef;
                        // Redraw is suspended between BeginUpdate and EndUpdate. Selection is
                        // cleared while the node's children are rebuilt, then set back to this
                        // node, which is expanded and scrolled into view.
                        BeginUpdate();
                        SelectedNode = null;
                        RescanApplications(aNode);
                        SelectedNode = aNode;
                        aNode.Expand();
                        aNode.EnsureVisible();
                        EndUpdate();
                        SetChanges(sourceAppDef);
                        return;
                    }

                    // An explorer pasted onto an application becomes a new global explorer. The
                    // application only records its name, so the unique name must be assigned
                    // before that name is added to destAppDef.Explorers.
                    if (xmlReader.Name == "AlfaExplorer")
                    {
                        AlfaExplorerDef def = new AlfaExplorerDef();
                        def.ReadXml(xmlReader);
                        def.Name = viewManager.GetExplorerUniqueName(def.Name);
                        def.Guid = AlfaGuid.New();
                        viewManager.Explorers.Add(def);
                        viewManager.Explorers.Sort();
                        // The stored name is the value GetExplorerUniqueName returned, so it
                        // matches the entry just added to viewManager.Explorers.
                        destAppDef.Explorers.Add(def.Name);
                        BeginUpdate();
                        SelectedNode = null;
                        RescanApplications(aNode);
                        SelectedNode = aNode;
                        aNode.Expand();
                        aNode.EnsureVisible();
                        EndUpdate();
                        // The application and the new explorer were both modified, so both are
                        // marked changed.
                        SetChanges(destAppDef);
                        SetChanges(def);
                        return;
                    }
                }
            }

            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain an application node definition."));
        }

        /// <summary>
        /// Adds the pasted application as a new entry, unlike PasteInApplication, which replaces
        /// one. aNode is not used; the tree is rebuilt with RescanTree using the final name.
        /// </summary>
        private void PasteInApplicationRoot(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaViewManager viewManager = VM;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaApplication")
                {
                    AlfaAppDef sourceAppDef = new AlfaAppDef();
                    sourceAppDef.ReadXml(xmlReader);
                    sourceAppDef.TechInfo.ChangeTechInfoAsCreated(false);
                    // The unique name is taken before Add and Sort, so the sorted position and the
                    // RescanTree argument both use the final name.
                    sourceAppDef.Name = viewManager.GetApplicationUniqueName(sourceAppDef.Name);
                    sourceAppDef.Guid = AlfaGuid.New();
                    viewManager.Applications.Add(sourceAppDef);
                    viewManager.Applications.Sort();

                    RescanTree(sourceAppDef.Name);
                    SetChanges(sourceAppDef);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain the functionality definition."));
        }

        /// <summary>
        /// Both AlfaMatrix and AlfaPresentationObject elements are read into an
        /// AlfaPresentationDef. The new definition is placed in aGroup, the group passed in by the
        /// caller.
        /// </summary>
        private void PasteInPresentationRoot(XmlReader xmlReader, TreeNode aNode, string aGroup)
        {
            AlfaViewManager viewManager = VM;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaMatrix" || xmlReader.Name == "AlfaPresentationObject")
                    {
                        AlfaPresentationDef sourcePresentation = new AlfaPresentationDef();
                        sourcePresentation.ReadXml(xmlReader);

                        // The definition gets a unique name, a new guid and created-state tech
                        // info before it enters the collection, so the sorted list never holds the
                        // clipboard's original identity.
                        sourcePresentation.Name = viewManager.GetPresentationUniqueName(sourcePresentation.Name);
                        sourcePresentation.Guid = AlfaGuid.New();
                        sourcePresentation.TechInfo.ChangeTechInfoAsCreated(false);
                        sourcePresentation.Group = aGroup;

                        viewManager.Presentations.Add(sourcePresentation);
                        viewManager.Presentations.Sort();
                        SetChanges(sourcePresentation);
                        RescanPresentationObjects(sourcePresentation);
                        return;
                    }
                }
            }

            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a presentation object definition."));
        }

        /// <summary>
        /// Adds a pasted XML object under a unique name in the caller's group, then rebuilds the
        /// XML object branch around it.
        /// </summary>
        private void PasteInXmlObjectRoot(XmlReader xmlReader, TreeNode aNode, string aGroup)
        {
            AlfaViewManager viewManager = VM;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaXmlObject")
                {
                    AlfaXmlObject sourceXmlObject = new AlfaXmlObject();
                    sourceXmlObject.ReadXml(xmlReader);

                    sourceXmlObject.Name = viewManager.GetXmlObjectUniqueName(sourceXmlObject.Name);
                    sourceXmlObject.TechInfo.ChangeTechInfoAsCreated(false);
                    sourceXmlObject.Group = aGroup;

                    viewManager.XmlObjects.Add(sourceXmlObject);
                    viewManager.XmlObjects.Sort();
                    // In design light mode the pasted object is forced to public and visible. This
                    // is set before SetChanges, so the change record sees the final values.
                    if (IsDesignLightMode)
                    {
                        sourceXmlObject.Accessibility = AlfaAccessibility.Public;
                        sourceXmlObject.Visibility = Visibility.Visible;
                    }
                    SetChanges(sourceXmlObject);
                    RescanXmlObjects(sourceXmlObject);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain an XML object definition."));
        }

        /// <summary>
        /// Monitors are matched by ClassName rather than renamed: if the class name is already
        /// taken, the paste is refused with an error and nothing is added.
        /// </summary>
        private void PasteInStateMonitorRoot(XmlReader xmlReader, TreeNode aNode, string aGroup)
        {
            AlfaViewManager viewManager = VM;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaStateMonitor")
                {
                    AlfaStateMonitorDef sourceMonitorDef = new AlfaStateMonitorDef();
                    sourceMonitorDef.ReadXml(xmlReader);
                    sourceMonitorDef.TechInfo.ChangeTechInfoAsCreated(false);

                    // The duplicate check runs before a guid is assigned and before Add, so a
                    // refused paste leaves Monitors unchanged.
                    AlfaStateMonitorDef existingMonitorDef = viewManager.Monitors.FindByName(sourceMonitorDef.ClassName);
                    if (existingMonitorDef != null)
                    {
                        AlfaGui.ShowError(string.Format(Tr.Translate("Monitor definition with class name {0} already exists."), existingMonitorDef.ClassName));
                        return;
                    }

                    sourceMonitorDef.Guid = AlfaGuid.New();
                    viewManager.Monitors.Add(sourceMonitorDef);
                    viewManager.Monitors.Sort();

                    SetChanges(sourceMonitorDef);
                    RescanMonitors(sourceMonitorDef);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a monitor definition."));
        }

        /// <summary>
        /// Adds a pasted view as a new edit view with a unique name, new guid and created-state
        /// tech info.
        /// </summary>
        private void PasteInEditViewRoot(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaViewManager viewManager = VM;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaView")
                {
                    AlfaViewDef sourceDef = new AlfaViewDef();
                    // Type is set before ReadXml here, whereas PasteInCustomEditorRoot sets it
                    // after ReadXml.
                    sourceDef.Type = AlfaViewDef.Types.InstanceEditor;
                    sourceDef.ReadXml(xmlReader);
                    // When CheckViewDuplicatedNames returns false, the method returns without
                    // adding anything and without the clipboard error.
                    if (!CheckViewDuplicatedNames(sourceDef))
                        return;

                    sourceDef.Name = viewManager.GetEditViewUniqueName(sourceDef.Name);
                    sourceDef.TechInfo.ChangeTechInfoAsCreated(false);
                    sourceDef.Guid = AlfaGuid.New();

                    viewManager.EditViews.Add(sourceDef);
                    viewManager.EditViews.Sort();
                    SetChanges(sourceDef);
                    // The rescan runs between BeginUpdate and EndUpdate so the tree redraws once
                    // after the rebuild.
                    BeginUpdate();
                    RescanEditViews(sourceDef);
                    EndUpdate();
                    return;
                }
            }
            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a view definition."));
        }

        /// <summary>
        /// Pastes a view as a custom editor. A name that is new is added with a new guid; a name
        /// that already exists overwrites that editor after confirmation.
        /// </summary>
        private void PasteInCustomEditorRoot(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaViewManager viewManager = VM;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaView")
                {
                    AlfaViewDef sourceDef = new AlfaViewDef();
                    sourceDef.ReadXml(xmlReader);
                    if (!CheckViewDuplicatedNames(sourceDef))
                        return;

                    // Type is forced to CustomEditor after ReadXml, so the value in the clipboard
                    // XML does not decide it.
                    sourceDef.Type = AlfaViewDef.Types.CustomEditor;

                    AlfaViewDef existing = viewManager.CustomEditors.FindByName(sourceDef.Name);
                    if (existing != null)
                    {
                        string question = string.Format(Tr.Translate("Are you sure that you want to overwrite the custom editor '{0}'?"), sourceDef.Name);
                        // ShowText returns a boolean; false cancels, leaving the existing editor
                        // in place.
                        if (AlfaGui.ShowText(Tr.Translate("Custom Editor Overriding"), ref question, false) == false)
                            return;

                        // The overwrite keeps the existing editor's Guid and Reference. Unlike the
                        // other replacements, it does not reuse the old TechInfo but marks the
                        // pasted copy as created.
                        sourceDef.Guid = existing.Guid;
                        sourceDef.Reference = existing.Reference;
                        sourceDef.TechInfo.ChangeTechInfoAsCreated(false);

                        // The replacement goes into the old position. The name is unchanged, so
                        // sort order is preserved without calling Sort.
                        int index = viewManager.CustomEditors.IndexOf(existing);
                        viewManager.CustomEditors.RemoveAt(index);
                        viewManager.CustomEditors.Insert(index, sourceDef);
                    }
                    else
                    {
                        sourceDef.Guid = AlfaGuid.New();
                        viewManager.CustomEditors.Add(sourceDef);
                        viewManager.CustomEditors.Sort();
                    }

                    if (IsDesignLightMode)
                    {
                        sourceDef.Accessibility = AlfaAccessibility.Public;
                        sourceDef.Visibility = Visibility.Visible;
                    }
                    SetChanges(sourceDef);
                    BeginUpdate();
                    RescanCustomEditors(sourceDef);
                    EndUpdate();
                    return;
                }
            }
            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a view definition."));
        }

        /// <summary>
        /// Accepts three element kinds on a presentation object: a whole presentation definition
        /// replaces it, a Button is appended, and an Item is added or replaces an item with the
        /// same class name.
        /// </summary>
        private void PasteInPresentationObject(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaPresentationDef destPresentationDef = (AlfaPresentationDef)aNode.Tag;

            AlfaViewManager viewManager = VM;
            // viewNode is non-null when the presentation object sits inside a view. In that case
            // the view, not the presentation, is marked changed, and a full replacement edits the
            // object in place.
            TreeNode viewNode = GetViewNode(aNode);

            string destName = destPresentationDef.Name;
            string destGuid = destPresentationDef.Guid;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaPresentationObject")
                    {
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace the presentation object definition?"))
                            return;

                        // Inside a view, ReadXml is called on the existing object itself and then
                        // its name and guid are restored. The Tag and the view's reference stay
                        // valid without any collection swap.
                        if (viewNode != null)
                        {
                            destPresentationDef.ReadXml(xmlReader);

                            destPresentationDef.Name = destName;
                            destPresentationDef.Guid = destGuid;

                            SetChanges(GetViewDefFromNode(viewNode));

                            RescanPresentationObjectNode(aNode, destPresentationDef);
                        }
                        else
                        {
                            // Outside a view, a new object replaces the old one at the same index
                            // in VM.Presentations, taking over its name, guid, Reference and
                            // TechInfo, and the node's Tag is repointed.
                            AlfaPresentationDef sourcePresentationDef = new AlfaPresentationDef();
                            sourcePresentationDef.ReadXml(xmlReader);

                            sourcePresentationDef.Name = destName;
                            sourcePresentationDef.Guid = destGuid;
                            sourcePresentationDef.Reference = destPresentationDef.Reference;
                            sourcePresentationDef.TechInfo = destPresentationDef.TechInfo;
                            sourcePresentationDef.TechInfo.ChangeTechInfo();

                            int index = viewManager.Presentations.IndexOf(destPresentationDef);
                            viewManager.Presentations.RemoveAt(index);
                            viewManager.Presentations.Insert(index, sourcePresentationDef);

                            aNode.Tag = sourcePresentationDef;

                            SetChanges(sourcePresentationDef);
                            RescanPresentationObjects(sourcePresentationDef);
                        }
                        return;
                    }

                    if (xmlReader.Name == "Button")
                    {
                        AlfaButton sourceButton = new AlfaButton();
                        sourceButton.ReadXml(xmlReader);

                        // A pasted button is always appended, with no name check, so pasting the
                        // same button twice leaves two entries.
                        destPresentationDef.Buttons.Add(sourceButton);

                        if (viewNode != null)
                        {
                            SetChanges(GetViewDefFromNode(viewNode));
                        }
                        else
                        {
                            SetChanges(destPresentationDef);
                        }

                        RescanPresentationObjectNode(aNode, null);
                        return;
                    }

                    if (xmlReader.Name == "Item")
                    {
                        AlfaPresentationItemDef sourceItemDef = new AlfaPresentationItemDef();
                        sourceItemDef.ReadXml(xmlReader);

                        // Items are looked up by ClassName. A match is overwritten at its position
                        // found with IndexOfObject; otherwise the item is appended. For example,
                        // pasting an item whose class name is already present leaves the item
                        // count unchanged.
                        AlfaPresentationItemDef existingItemDef = destPresentationDef.Items.FindByName(sourceItemDef.ClassName);
                        if (existingItemDef != null)
                        {
                            int itemPos = destPresentationDef.Items.IndexOfObject(existingItemDef);
                            destPresentationDef.Items[itemPos] = sourceItemDef;
                        }
                        else
                        {
                            destPresentationDef.Items.Add(sourceItemDef);
                        }

                        if (viewNode != null)
                        {
                            AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                            SetChanges(viewDef);
                        }
                        else
                        {
                            SetChanges(destPresentationDef);
                        }

                        RescanPresentationObjectNode(aNode, destPresentationDef);
                        return;
                    }
                }
            }

            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a presentation object definition."));
        }

        /// <summary>
        /// Pastes a button as a child of the target button, which allows two levels of nesting. The
        /// target must be a top-level button, since a non-null Parent returns at once, and no
        /// clipboard error is shown if no Button element is found.
        /// </summary>
        private void PasteInPresentationButton(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaButton buttonDef = (AlfaButton)aNode.Tag;
            if (buttonDef.Parent != null)
                return;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Button")
                {
                    AlfaButton sourceButton = new AlfaButton();
                    sourceButton.ReadXml(xmlReader);

                    // A pasted button that has its own menu items would create a third level, so
                    // it is rejected with an exception rather than a dialog.
                    if (sourceButton.MenuItems.Count > 0)
                        throw new Exception(Tr.Translate("More than two levels are not allowed."));

                    // CreateChildButton returns the button actually attached under buttonDef. That
                    // returned object is what the rescan below receives.
                    sourceButton = buttonDef.CreateChildButton(sourceButton);

                    // The target button can sit under a presentation object or under a content
                    // area. The presentation object is checked first; within it, the view is
                    // marked changed when there is one, otherwise the presentation is.
                    TreeNode presentationObjectNode = GetPresentationObjectNode(aNode);
                    if (presentationObjectNode != null)
                    {
                        AlfaPresentationDef presentationDef = (AlfaPresentationDef)presentationObjectNode.Tag;

                        TreeNode viewNode = GetViewNode(aNode);
                        if (viewNode != null)
                        {
                            AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                            SetChanges(viewDef);
                        }
                        else
                        {
                            SetChanges(presentationDef);
                        }

                        RescanPresentationObjectNode(presentationObjectNode, sourceButton);
                        return;
                    }
                    else
                    {
                        // If the button belongs to neither a presentation object nor a content
                        // area, the loop goes on reading and the method ends without changes or
                        // messages.
                        TreeNode contentAreaNode = GetContentAreaNode(aNode);
                        if (contentAreaNode != null)
                        {
                            AlfaObjectViewDef contentAreaDef = (AlfaObjectViewDef)contentAreaNode.Tag;
                            SetChanges(contentAreaDef);
                            RescanContentAreaNode(contentAreaNode, sourceButton);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a pasted text template under a unique name in the caller's group, with
        /// created-state tech info and, in design light mode, public visible settings, then sorts
        /// and rebuilds that branch.
        /// </summary>
        private void PasteInTextTemplateRoot(XmlReader xmlReader, TreeNode aNode, string aGroup)
        {
            AlfaViewManager viewManager = VM;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaTextTemplate")
                {
                    AlfaTextTemplate sourceTextTemplate = new AlfaTextTemplate();
                    sourceTextTemplate.ReadXml(xmlReader);

                    sourceTextTemplate.Name = viewManager.GetTextTemplateUniqueName(sourceTextTemplate.Name);
                    sourceTextTemplate.Group = aGroup;
                    sourceTextTemplate.TechInfo.ChangeTechInfoAsCreated(false);
                    if (IsDesignLightMode)
                    {
                        sourceTextTemplate.Accessibility = AlfaAccessibility.Public;
                        sourceTextTemplate.Visibility = Visibility.Visible;
                    }

                    viewManager.TextTemplates.Add(sourceTextTemplate);
                    viewManager.TextTemplates.Sort();
                    SetChanges(sourceTextTemplate);
                    RescanTextTemplates(sourceTextTemplate);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a text template definition."));
        }

        /// <summary>
        /// Accepts three element kinds on a text template: a whole template replaces the target, a
        /// locale text is appended, and a query is added under a name unique within the template.
        /// </summary>
        private void PasteInTextTemplate(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaViewManager viewManager = VM;
            AlfaTextTemplate destTemplate = (AlfaTextTemplate)aNode.Tag;
            string destName = destTemplate.Name;
            string destGroup = destTemplate.Group;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaTextTemplate")
                    {
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace the text template definition?"))
                            return;

                        AlfaTextTemplate sourceTemplate = new AlfaTextTemplate();
                        sourceTemplate.ReadXml(xmlReader);
                        // The replacement keeps the target's Name and Group so its place in the
                        // sorted list and its group stay the same. Reference and the shared
                        // TechInfo are carried over as in the other replacements.
                        sourceTemplate.Name = destName;
                        sourceTemplate.Group = destGroup;

                        if (IsDesignLightMode)
                        {
                            sourceTemplate.Accessibility = AlfaAccessibility.Public;
                            sourceTemplate.Visibility = Visibility.Visible;
                        }

                        sourceTemplate.Reference = destTemplate.Reference;
                        sourceTemplate.TechInfo = destTemplate.TechInfo;
                        sourceTemplate.TechInfo.ChangeTechInfo();

                        int index = viewManager.TextTemplates.IndexOf(destTemplate);
                        viewManager.TextTemplates.RemoveAt(index);
                        viewManager.TextTemplates.Insert(index, sourceTemplate);

                        aNode.Tag = sourceTemplate;
                        // The branch is rebuilt starting from Nodes[0], the tree's first top-level
                        // node, and not from aNode.
                        RescanTextTemplates(Nodes[0]);
                        SetChanges(sourceTemplate);
                        return;
                    }

                    if (xmlReader.Name == "AlfaLocaleTextTemplate")
                    {
                        AlfaLocaleTextTemplate sourceLocaleTemplate = new AlfaLocaleTextTemplate();
                        sourceLocaleTemplate.ReadXml(xmlReader);

                        // Locale texts are appended without any name or duplicate check.
                        destTemplate.LocaleTexts.Add(sourceLocaleTemplate);
                        SetChanges(destTemplate);
                        RescanTextTemplateNode(aNode);
                        return;
                    }

                    if (xmlReader.Name == "Query")
                    {
                        // The query is built with the template's IsHtml flag before reading, then
                        // renamed through Queries.GetUniqueName so it cannot clash with an
                        // existing query in this template.
                        AlfaTextTemplateQuery newQuery = new AlfaTextTemplateQuery(destTemplate.IsHtml);
                        newQuery.ReadXml(xmlReader);
                        newQuery.Name = destTemplate.Queries.GetUniqueName(newQuery.Name);
                        destTemplate.Queries.Add(newQuery);

                        SetChanges(destTemplate);
                        RescanTextTemplateNode(aNode);
                        return;
                    }
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a text template definition."));
        }

        /// <summary>
        /// Replaces one locale text inside its parent template. The parent node's Tag must be the
        /// AlfaTextTemplate that owns the locale text.
        /// </summary>
        private void PasteInLocaleTextTemplate(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaLocaleTextTemplate destLocaleTemplate = (AlfaLocaleTextTemplate)aNode.Tag;
            AlfaTextTemplate templateDef = (AlfaTextTemplate)aNode.Parent.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaLocaleTextTemplate")
                {
                    if (!AlfaGui.ShowWarningYesNo("Would you like to replace the locale text template definition?"))
                        return;

                    AlfaLocaleTextTemplate sourceTemplate = new AlfaLocaleTextTemplate();
                    sourceTemplate.ReadXml(xmlReader);

                    // The swap keeps the locale text's position in LocaleTexts. Only this node's
                    // Tag and Text are updated, with no rescan, and the owning template is marked
                    // changed.
                    int pos = templateDef.LocaleTexts.IndexOfObject(destLocaleTemplate);
                    templateDef.LocaleTexts.RemoveAt(pos);
                    templateDef.LocaleTexts.Insert(pos, sourceTemplate);

                    aNode.Tag = sourceTemplate;
                    aNode.Text = sourceTemplate.DisplayName;
                    SetChanges(templateDef);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a locale text template definition."));
        }

        /// <summary>
        /// Replaces a query inside its parent template while keeping the query's name and the
        /// parent's IsHtml flag, at the same position in Queries.
        /// </summary>
        private void PasteInTextTemplateQuery(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaTextTemplateQuery destTextTemplateQuery = (AlfaTextTemplateQuery)aNode.Tag;
            AlfaTextTemplate templateDef = (AlfaTextTemplate)aNode.Parent.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Query")
                {
                    if (!AlfaGui.ShowWarningYesNo("Would you like to replace the text template query definition?"))
                        return;

                    AlfaTextTemplateQuery sourceTextTemplateQuery = new AlfaTextTemplateQuery(templateDef.IsHtml);
                    sourceTextTemplateQuery.ReadXml(xmlReader);
                    sourceTextTemplateQuery.Name = destTextTemplateQuery.Name;

                    int pos = templateDef.Queries.IndexOfObject(destTextTemplateQuery);
                    templateDef.Queries.RemoveAt(pos);
                    templateDef.Queries.Insert(pos, sourceTextTemplateQuery);

                    // Only the node's Tag is repointed; the name is unchanged and no rescan is
                    // done.
                    aNode.Tag = sourceTextTemplateQuery;
                    SetChanges(templateDef);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a locale text template definition."));
        }

        /// <summary>
        /// Replaces an XML object in place, keeping the target's Name, Reference and TechInfo and
        /// its index in XmlObjects.
        /// </summary>
        private void PasteInXmlObject(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaXmlObject destXmlObject = (AlfaXmlObject)aNode.Tag;

            AlfaViewManager viewManager = VM;

            string destName = destXmlObject.Name;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaXmlObject")
                {
                    if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the XML object definition?")))
                        return;

                    AlfaXmlObject sourceXmlObject = new AlfaXmlObject();
                    sourceXmlObject.ReadXml(xmlReader);
                    sourceXmlObject.Name = destName;
                    sourceXmlObject.Reference = destXmlObject.Reference;
                    sourceXmlObject.TechInfo = destXmlObject.TechInfo;
                    sourceXmlObject.TechInfo.ChangeTechInfo();

                    int index = viewManager.XmlObjects.IndexOf(destXmlObject);
                    viewManager.XmlObjects.RemoveAt(index);
                    viewManager.XmlObjects.Insert(index, sourceXmlObject);

                    aNode.Tag = sourceXmlObject;
                    RescanXmlObjects(Nodes[0]);
                    SetChanges(sourceXmlObject);
                    return;
                }
            }

            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain an XML object definition."));
        }

        /// <summary>
        /// Accepts a whole monitor definition, which replaces the target while keeping its
        /// ClassName, Guid, Reference and TechInfo, or a MonitorItem, which is appended under a
        /// suffixed name.
        /// </summary>
        private void PasteInStateMonitor(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaStateMonitorDef destDef = (AlfaStateMonitorDef)aNode.Tag;

            AlfaViewManager viewManager = VM;
            string destClassName = destDef.ClassName;
            string destGuid = destDef.Guid;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaStateMonitor")
                    {
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace the monitor definition?"))
                            return;

                        AlfaStateMonitorDef sourceDef = new AlfaStateMonitorDef();
                        sourceDef.ReadXml(xmlReader);
                        sourceDef.ClassName = destClassName;
                        sourceDef.Guid = destGuid;
                        sourceDef.Reference = destDef.Reference;
                        sourceDef.TechInfo = destDef.TechInfo;
                        sourceDef.TechInfo.ChangeTechInfo();

                        int index = viewManager.Monitors.IndexOf(destDef);
                        viewManager.Monitors.RemoveAt(index);
                        viewManager.Monitors.Insert(index, sourceDef);

                        aNode.Tag = sourceDef;
                        RescanMonitors(Nodes[0]);
                        SetChanges(sourceDef);
                        return;
                    }

                    if (xmlReader.Name == "MonitorItem")
                    {
                        AlfaStateMonitorItemDef sourceDef = new AlfaStateMonitorItemDef();
                        sourceDef.ReadXml(xmlReader);

                        // A suffix is always added, even when the pasted name itself is free. For
                        // example, an item named Level becomes Level_1; if Level_1 and Level_2
                        // already exist, the loop stops at Level_3.
                        int suffix = 1;
                        while (true)
                        {
                            string newName = sourceDef.Name + "_" + suffix.ToString();
                            if (destDef.Items.FindByName(newName) == null)
                            {
                                sourceDef.Name = newName;
                                break;
                            }
                            suffix++;
                        }

                        // The item is added after renaming, so the search above only compares
                        // against items already in the monitor.
                        destDef.Items.Add(sourceDef);
                        RescanMonitorNode(aNode);
                        SetChanges(destDef);
                        return;
                    }
                }
            }

            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a monitor definition."));
        }
    }
}
