/*
 * Command handlers for a tree designer that add new objects to the ADIF scheme reached from the
 * selected node, build confirmation prompts, and open a scheme in an XML text editor. Most create
 * handlers follow the same sequence: resolve the owning scheme (and, where needed, the entry or
 * command container) from SelectedNode, create the object, name it uniquely within its target
 * collection, add it, persist the whole scheme through Save, add or rebuild the matching tree
 * node, call PrepareTreeUpdate and set ev.NeedRescan. In the create handlers, exceptions go to
 * ShowErrorMessage instead of propagating. When ms.ExpandManager.IsExpand is set, several handlers
 * make the new object public, and most of those also make it visible.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.Expand;

public partial class ADIFDesigner : ExpandDesigner
{
    /// <summary>
    /// Adds an ADIF_ADImportSet to the import scheme resolved from the selection, with its name
    /// made unique within scheme.Items. The whole scheme subtree is rebuilt, and PrepareTreeUpdate
    /// receives the scheme, not the new set.
    /// </summary>
    protected void CmCreateLDAPImportSet(PresentationEvent ev)
    {
        try
        {
            // With nothing selected the command returns without showing any error.
            if (SelectedNode == null)
                return;

            // A null result means no import scheme could be resolved from the selection, and the
            // command then does nothing.
            ADIF_ImportScheme? scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_ADImportSet importSet = new ADIF_ADImportSet(scheme);

            importSet.Name = scheme.Items.GetUniqueName("New LDAP Import Set");

            if (ms.ExpandManager.IsExpand)
            {
                importSet.Accessibility = AlfaAccessibility.Public;
                importSet.Visibility = Visibility.Visible;
            }

            // The set must be in Items before Save, because Save persists the scheme as it stands
            // at that moment.
            scheme.Items.Add(importSet);

            Save(scheme);

            // Rebuilds the scheme's node under the selection, so the new set appears without a
            // dedicated single-node call.
            BuildImportSchemeNode(SelectedNode, scheme);

            PrepareTreeUpdate(SelectedNode, scheme);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Same flow as CmCreateLDAPImportSet, but it creates an ADIF_FileImportSet with the base name
    /// "NewFileSource" and has no separate SelectedNode null check.
    /// </summary>
    protected void CmCreateFileImportSet(PresentationEvent ev)
    {
        try
        {
            ADIF_ImportScheme? scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_FileImportSet importSet = new ADIF_FileImportSet(scheme);

            importSet.Name = scheme.Items.GetUniqueName("NewFileSource");

            if (ms.ExpandManager.IsExpand)
            {
                importSet.Accessibility = AlfaAccessibility.Public;
                importSet.Visibility = Visibility.Visible;
            }

            scheme.Items.Add(importSet);

            Save(scheme);

            BuildImportSchemeNode(SelectedNode, scheme);

            PrepareTreeUpdate(SelectedNode, scheme);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }


    /// <summary>
    /// Creates an import entry either inside the selected import set or, when the selection is not
    /// an import set, directly in scheme.Items. The unique name is checked only against the
    /// collection the entry goes into, so "NewEntry" in one set does not clash with a scheme-level
    /// "NewEntry".
    /// </summary>
    protected void CmCreateImportEntry(PresentationEvent ev)
    {
        try
        {
            ADIF_ImportScheme? scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_ImportEntry importEntry = new ADIF_ImportEntry(scheme);

            if (ms.ExpandManager.IsExpand)
            {
                importEntry.Accessibility = AlfaAccessibility.Public;
                importEntry.Visibility = Visibility.Visible;
            }

            // The null-forgiving operator relies on SelectedNode being non-null at this point.
            if (SelectedNode!.Tag is ADIF_ImportSet importSet)
            {
                ADIF_ImportEntryArray entries = importSet.Entries;

                importEntry.Name = entries.GetUniqueName("NewEntry");
                // Only entries placed in a set get this back-reference, and scheme-level entries
                // leave ImportSet untouched.
                importEntry.ImportSet = importSet;

                entries.Add(importEntry);
            }
            else
            {
                importEntry.Name = scheme.Items.GetUniqueName("NewEntry");
                scheme.Items.Add(importEntry);
            }

            Save(scheme);

            // Adds a single node for the entry under the selection instead of rebuilding the
            // scheme node.
            CreateImportEntryNode(SelectedNode, importEntry);

            PrepareTreeUpdate(SelectedNode, importEntry);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Creation of the hierarchical JSON entry is delegated to the scheme. This handler neither
    /// names the entry nor adds it to a collection itself, and it only applies expand-mode
    /// visibility before saving.
    /// </summary>
    protected void CmCreateHierarchicalJsonImportEntry(PresentationEvent ev)
    {
        try
        {
            ADIF_ImportScheme? scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_ImportEntry importEntry = scheme.CreateHierarchicalJsonEntry();

            // Visibility is set before Save, so the persisted scheme already carries the public
            // settings.
            if (ms.ExpandManager.IsExpand)
            {
                importEntry.Accessibility = AlfaAccessibility.Public;
                importEntry.Visibility = Visibility.Visible;
            }

            Save(scheme);

            CreateImportEntryNode(SelectedNode, importEntry);

            PrepareTreeUpdate(SelectedNode, importEntry);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Workflow entries live in scheme.Workflows, separate from Items, so the base name "Workflow"
    /// is made unique only among other workflows.
    /// </summary>
    protected void CmCreateWorkflowEntry(PresentationEvent ev)
    {
        try
        {
            ADIF_ImportScheme? scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_WorkflowEntry workflowEntry = new ADIF_WorkflowEntry(scheme);

            if (ms.ExpandManager.IsExpand)
            {
                workflowEntry.Accessibility = AlfaAccessibility.Public;
                workflowEntry.Visibility = Visibility.Visible;
            }

            workflowEntry.Name = scheme.Workflows.GetUniqueName("Workflow");

            scheme.Workflows.Add(workflowEntry);

            Save(scheme);

            CreateWorkflowEntryNode(SelectedNode, workflowEntry);

            PrepareTreeUpdate(SelectedNode, workflowEntry);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Adds an event entry to the import entry that encloses the selection, and both an import
    /// scheme and an import entry must resolve. The casts to ADIF_ImportEntry cannot fail, because
    /// GetCurrentImportEntry's result is assigned to an ADIF_ImportEntry? in the other handlers of
    /// this class.
    /// </summary>
    protected void CmCreateEventEntry(PresentationEvent ev)
    {
        try
        {
            ADIF_Scheme? scheme = null;

            scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_Entry? entry = null;

            entry = GetCurrentImportEntry(SelectedNode);

            if (entry == null)
                return;

            // The new node goes under the entry's own node, found from the selection, not under
            // the selection itself.
            AlfaExplNode entryNode = GetCurrentEntryNode(SelectedNode)!;

            ADIF_EventEntry eventEntry = new ADIF_EventEntry((ADIF_ImportEntry)entry);

            if (ms.ExpandManager.IsExpand)
            {
                eventEntry.Accessibility = AlfaAccessibility.Public;
                eventEntry.Visibility = Visibility.Visible;
            }

            eventEntry.Name = ((ADIF_ImportEntry)entry).Events.GetUniqueName("Event");
            ((ADIF_ImportEntry)entry).Events.Add(eventEntry);
            // The scheme is saved as a whole, because the event entry is only reachable through
            // the scheme's entries.
            Save(scheme);

            // Passing the Events collection alongside the item matches the calls made for
            // Attributes, Relations, Indexes, Indicators and Roles.
            CreateEntryItemNode(entryNode, ((ADIF_ImportEntry)entry).Events, eventEntry);

            PrepareTreeUpdate(entryNode, eventEntry);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Works for import and export alike. The scheme and the entry are each looked up on the import
    /// side first, with the export side as a fallback. The attribute has no Name, so its DBColumn
    /// takes the unique "NewColumn" value, and no expand-mode visibility is applied.
    /// </summary>
    protected void CmCreateAttribute(PresentationEvent ev)
    {
        try
        {
            ADIF_Scheme? scheme = null;

            scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                scheme = GetCurrentExportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_Entry? entry = null;

            entry = GetCurrentImportEntry(SelectedNode);

            if (entry == null)
                entry = GetCurrentExportEntry(SelectedNode);

            if (entry == null)
                return;

            AlfaExplNode entryNode = GetCurrentEntryNode(SelectedNode)!;

            ADIF_Attribute attribute = new ADIF_Attribute();

            attribute.DBColumn = entry.Attributes.GetUniqueName("NewColumn");

            entry.Attributes.Add(attribute);

            Save(scheme);

            CreateEntryItemNode(entryNode, entry.Attributes, attribute);

            PrepareTreeUpdate(entryNode, attribute);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Adds a scheme parameter, but only when the selection is the parameters folder of a scheme
    /// node. The name comes from CreateUniqueName rather than GetUniqueName, and in expand mode
    /// only Accessibility is set, never Visibility.
    /// </summary>
    protected void CmCreateParameter(PresentationEvent ev)
    {
        try
        {
            AlfaExplNode? schemeNode = GetCurrentSchemeNode(SelectedNode);

            if (schemeNode == null)
                return;

            if (schemeNode.Tag is not ADIF_Scheme scheme)
                return;

            // A scheme node without child nodes holds no parameters folder to add into, so the
            // command stops.
            if (schemeNode.Nodes == null || schemeNode.Nodes.Count == 0)
                return;

            AlfaExplNode folderNode = SelectedNode!;

            // The folder is recognised by reference equality between its Tag and the _paramsNode
            // field.
            if (folderNode.Tag != _paramsNode)
                return;

            AlfaParameterDef parameterDef = new AlfaParameterDef();

            parameterDef.Name = scheme.Parameters.CreateUniqueName("@Parameter");

            if (ms.ExpandManager.IsExpand)
                parameterDef.Accessibility = AlfaAccessibility.Public;

            scheme.Parameters.Add(parameterDef);

            Save(scheme);

            CreateParameterNode(folderNode, parameterDef);

            PrepareTreeUpdate(folderNode, parameterDef);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Adds an XML attribute to the attribute on the selected node, fixing the name to "NewXmlAttr"
    /// with no uniqueness check. The child tree node is created with empty text, and only its image
    /// is set here.
    /// </summary>
    protected void CmCreateXmlAttribute(PresentationEvent ev)
    {
        try
        {
            if (SelectedNode == null)
                return;

            ADIF_Scheme? scheme = null;

            scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                scheme = GetCurrentExportScheme(SelectedNode);

            if (scheme == null)
                return;

            // A Tag that is not an ADIF_Attribute makes this cast throw, and the catch block then
            // reports the error through ShowErrorMessage.
            ADIF_Attribute attribute = (ADIF_Attribute)SelectedNode.Tag!;

            ADIF_XmlAttribute xmlAttribute = new ADIF_XmlAttribute();

            attribute.XmlAttributes.Add(xmlAttribute);

            xmlAttribute.Name = "NewXmlAttr";

            Save(scheme);

            AlfaExplNode psnode = (SelectedNode.CreateNode("") as AlfaExplNode)!;

            SetNodeImage(psnode, xmlAttribute);

            PrepareTreeUpdate(SelectedNode, xmlAttribute);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Relations, indexes, indicators and roles share this pattern: create an unnamed object, add
    /// it to the matching import-entry collection, save, then add a node under the import entry's
    /// node. None of these objects gets expand-mode visibility.
    /// </summary>
    protected void CmCreateRelation(PresentationEvent ev)
    {
        try
        {
            ADIF_ImportScheme? scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_ImportEntry? entry = GetCurrentImportEntry(SelectedNode);

            if (entry == null)
                return;

            // Uses the import-specific GetCurrentImportEntryNode, whereas the event and attribute
            // handlers use GetCurrentEntryNode.
            AlfaExplNode entryNode = GetCurrentImportEntryNode(SelectedNode)!;

            ADIF_Relation relation = new ADIF_Relation();

            entry.Relations.Add(relation);

            Save(scheme);

            CreateEntryItemNode(entryNode, entry.Relations, relation);

            PrepareTreeUpdate(entryNode, relation);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Same pattern as CmCreateRelation, targeting entry.Indexes, with an explicit SelectedNode
    /// null check first.
    /// </summary>
    protected void CmCreateIndex(PresentationEvent ev)
    {
        try
        {
            if (SelectedNode == null)
                return;

            ADIF_ImportScheme? scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_ImportEntry? entry = GetCurrentImportEntry(SelectedNode);

            if (entry == null)
                return;

            AlfaExplNode entryNode = GetCurrentImportEntryNode(SelectedNode)!;

            ADIF_Index index = new ADIF_Index();

            entry.Indexes.Add(index);

            Save(scheme);

            CreateEntryItemNode(entryNode, entry.Indexes, index);

            PrepareTreeUpdate(entryNode, index);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Same pattern as CmCreateRelation, targeting entry.Indicators.
    /// </summary>
    protected void CmCreateIndicator(PresentationEvent ev)
    {
        try
        {
            if (SelectedNode == null)
                return;

            ADIF_ImportScheme? scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_ImportEntry? entry = GetCurrentImportEntry(SelectedNode);

            if (entry == null)
                return;

            AlfaExplNode entryNode = GetCurrentImportEntryNode(SelectedNode)!;

            ADIF_Indicator indicator = new ADIF_Indicator();

            entry.Indicators.Add(indicator);

            Save(scheme);

            CreateEntryItemNode(entryNode, entry.Indicators, indicator);

            PrepareTreeUpdate(entryNode, indicator);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Same pattern as CmCreateRelation, targeting entry.Roles.
    /// </summary>
    protected void CmCreateRole(PresentationEvent ev)
    {
        try
        {
            if (SelectedNode == null)
                return;

            ADIF_ImportScheme? scheme = GetCurrentImportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_ImportEntry? entry = GetCurrentImportEntry(SelectedNode);

            if (entry == null)
                return;

            AlfaExplNode entryNode = GetCurrentImportEntryNode(SelectedNode)!;

            ADIF_Role role = new ADIF_Role();

            entry.Roles.Add(role);

            Save(scheme);

            CreateEntryItemNode(entryNode, entry.Roles, role);

            PrepareTreeUpdate(entryNode, role);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Adds a SQL command to the container that owns the selected command group. The command copies
    /// the group's Type, so if the group's Type is, say, T, the new command's Type is also T. Its
    /// name is made unique among the container's SqlCommands with the base "CMD_". The command is
    /// added through AddCommand instead of directly to SqlCommands.
    /// </summary>
    protected void CmCreateSqlCommand(PresentationEvent ev)
    {
        try
        {
            if (SelectedNode == null)
                return;

            if (SelectedNode.Tag is not ADIF_CommandGroup)
                return;

            ADIF_Scheme? scheme = GetCurrentScheme(SelectedNode);

            if (scheme == null)
                return;

            AlfaExplNode commandContainerNode = GetCurrentCommandContainerNode(SelectedNode)!;

            // Casting a null Tag to the interface yields null, which the next check catches, while
            // a Tag of any other type throws here.
            ADIF_ICommandContainer commandContainer = (ADIF_ICommandContainer)commandContainerNode.Tag!;

            if (commandContainer == null)
                return;

            ADIF_CommandGroup commandGroup = (ADIF_CommandGroup)SelectedNode.Tag;

            ADIF_SqlCommand sqlCommand = new ADIF_SqlCommand();

            sqlCommand.Type = commandGroup.Type;

            sqlCommand.Name = commandContainer.SqlCommands.GetUniqueName("CMD_");

            commandContainer.AddCommand(sqlCommand);

            Save(scheme);

            // The container's kind decides where the node goes. Entry, workflow and event
            // containers get it under the container node through CreateEntryItemNode, with the
            // group passed along. Import and export sets get it directly under the selected group.
            // Any other container kind gets no new node from this handler.
            if (commandContainer is ADIF_Entry)
                CreateEntryItemNode(commandContainerNode, commandGroup, sqlCommand);

            if (commandContainer is ADIF_ImportSet)
                CreateSqlCommandNode(SelectedNode, sqlCommand);

            if (commandContainer is ADIF_ExportSet)
                CreateSqlCommandNode(SelectedNode, sqlCommand);

            if (commandContainer is ADIF_WorkflowEntry)
                CreateEntryItemNode(commandContainerNode, commandGroup, sqlCommand);

            if (commandContainer is ADIF_EventEntry)
                CreateEntryItemNode(commandContainerNode, commandGroup, sqlCommand);

            if (SelectedNode != null)
                SelectedNode.EnsureVisible();

            PrepareTreeUpdate(SelectedNode, sqlCommand);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Adds a sub-command to the selected SQL command through CreateSubCommand, naming it uniquely
    /// within the parent's SqlCommands. The new node is labelled with that name and becomes the
    /// selection. PrepareTreeUpdate and EnsureVisible therefore act on the new node, unlike the
    /// other handlers, which keep the original selection.
    /// </summary>
    protected void CmCreateSqlSubCommand(PresentationEvent ev)
    {
        try
        {
            if (SelectedNode == null)
                return;

            if (SelectedNode.Tag is not ADIF_SqlCommand)
                return;

            ADIF_Scheme? scheme = GetCurrentScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_SqlCommand parentCommand = (ADIF_SqlCommand)SelectedNode.Tag;
            ADIF_SqlCommand sqlCommand = parentCommand.CreateSubCommand();

            sqlCommand.Name = parentCommand.SqlCommands.GetUniqueName("SQL_CMD");

            Save(scheme);

            AlfaExplNode newNode = (SelectedNode.CreateNode(sqlCommand.Name) as AlfaExplNode)!;
            SetNodeImage(newNode, sqlCommand);

            SelectedNode = newNode;
            SelectedNode.EnsureVisible();

            PrepareTreeUpdate(SelectedNode, sqlCommand);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Adds a database export set to the export scheme and rebuilds the scheme node. In expand mode
    /// it also calls PropagateAccessibility after setting the public values, which the import-set
    /// handlers do not. PrepareTreeUpdate here receives the new set, not the scheme.
    /// </summary>
    protected void CmCreateDBExportSet(PresentationEvent ev)
    {
        try
        {
            if (SelectedNode == null)
                return;

            ADIF_ExportScheme? scheme = GetCurrentExportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_DatabaseExportSet exportSet = new ADIF_DatabaseExportSet(scheme);

            exportSet.Name = scheme.Items.GetUniqueName("New DB Export");

            if (ms.ExpandManager.IsExpand)
            {
                exportSet.Accessibility = AlfaAccessibility.Public;
                exportSet.Visibility = Visibility.Visible;
                exportSet.PropagateAccessibility();
            }

            scheme.Items.Add(exportSet);

            Save(scheme);

            BuildExportSchemeNode(SelectedNode, scheme);

            PrepareTreeUpdate(SelectedNode, exportSet);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Creates an export entry. A selected database set makes the entry's ExportType DB, a selected
    /// XML set makes it XML, and any other selection leaves the type as constructed. The entry
    /// joins the selected export set's Entries or, failing that, scheme.Items. The base name is
    /// "New Entry" with a space, and no back-reference to the set is assigned.
    /// </summary>
    protected void CmCreateExportEntry(PresentationEvent ev)
    {
        try
        {
            if (SelectedNode == null)
                return;

            ADIF_ExportScheme? scheme = GetCurrentExportScheme(SelectedNode);

            if (scheme == null)
                return;

            ADIF_ExportEntry exportEntry = new ADIF_ExportEntry(scheme);
            if (ms.ExpandManager.IsExpand)
            {
                exportEntry.Accessibility = AlfaAccessibility.Public;
                exportEntry.Visibility = Visibility.Visible;
            }

            if (SelectedNode.Tag is ADIF_DatabaseExportSet)
                exportEntry.ExportType = ADIF_ExportType.DB;

            if (SelectedNode.Tag is ADIF_XmlExportSet)
                exportEntry.ExportType = ADIF_ExportType.XML;

            if (SelectedNode.Tag is ADIF_ExportSet exportSet)
            {
                ADIF_ExportEntryArray entries = exportSet.Entries;

                exportEntry.Name = entries.GetUniqueName("New Entry");

                entries.Add(exportEntry);
            }
            else
            {
                ADIF_IBaseArray items = scheme.Items;

                exportEntry.Name = items.GetUniqueName("New Entry");
                items.Add(exportEntry);
            }

            Save(scheme);

            CreateExportEntryNode(SelectedNode, exportEntry);

            PrepareTreeUpdate(SelectedNode, exportEntry);
            ev.NeedRescan = true;
        }
        catch (Exception exc)
        {
            ShowErrorMessage(ev, exc);
        }
    }

    /// <summary>
    /// Returns the translated confirmation text for the given command, and an empty string when
    /// nothing is selected, the node has no Tag, or the command is not one listed here. CmDelete
    /// and CmCut share the same texts. The type tests run top down and the first match wins, and
    /// any unmatched Tag gets the generic object message.
    /// </summary>
    public override string GetCommandPrompt(string aCmd)
    {

        AlfaExplNode? Node = SelectedNode;
        if (Node == null || Node.Tag == null)
            return "";

        string ret = "";
        if ("CmReadFromFile" == aCmd)
        {
            ret = Tr.Translate("Are you sure that you want to replace the ADIF schemes?");
        }
        else if ("CmMergeFromFile" == aCmd)
        {
            ret = Tr.Translate("Are you sure that you want to merge the ADIF schemes?");
        }
        else if ("CmPaste" == aCmd)
        {
            ret = Tr.Translate("Are you sure that you want to replace the ADIF scheme definition?");
        }
        else if ("CmDelete" == aCmd || "CmCut" == aCmd)
        {
            if (Node.Tag is ADIF_Entry)
                ret = Tr.Translate("Are you sure that you want to delete the selected ADIF entry?");
            else if (Node.Tag is ADIF_WorkflowEntry)
                ret = Tr.Translate("Are you sure that you want to delete the selected ADIF workflow entry?");
            else if (Node.Tag is ADIF_EventEntry)
                ret = Tr.Translate("Are you sure that you want to delete the selected event entry?");
            else if (Node.Tag is ADIF_ImportSet)
                ret = Tr.Translate("Are you sure that you want to delete the selected ADIF import set?");
            else if (Node.Tag is ADIF_ExportSet)
                ret = Tr.Translate("Are you sure that you want to delete the selected ADIF export set?");
            else if (Node.Tag is ADIF_Scheme)
                ret = Tr.Translate("Are you sure that you want to delete the selected ADIF scheme?");
            else if (Node.Tag is ADIF_Attribute)
                ret = Tr.Translate("Are you sure that you want to delete the attribute?");
            else if (Node.Tag is ADIF_XmlAttribute)
                ret = Tr.Translate("Are you sure that you want to delete the XML attribute?");
            else if (Node.Tag is ADIF_Relation)
                ret = Tr.Translate("Are you sure that you want to delete the relation?");
            else if (Node.Tag is ADIF_Index)
                ret = Tr.Translate("Are you sure that you want to delete the index?");
            else if (Node.Tag is ADIF_Indicator)
                ret = Tr.Translate("Are you sure that you want to delete the indicator?");
            else if (Node.Tag is ADIF_Role)
                ret = Tr.Translate("Are you sure that you want to delete the role?");
            else if (Node.Tag is ADIF_SqlCommand)
                ret = Tr.Translate("Are you sure that you want to delete the SQL command?");
            else
                ret = Tr.Translate("Are you sure that you want to delete the selected object?");
        }
        else if ("CmStartAssistant" == aCmd)
        {
            ret = Tr.Translate("Are you sure that you want to modify the object via the assistant?");
        }
        return ret;
    }

    /// <summary>
    /// Opens a simple text editor on the XML form of the scheme behind the selection. The edit
    /// event is created first, because the serialized text is then stored under "Text" on
    /// ev.PendingEvent's action instance.
    /// </summary>
    public void CmOpenXmlEditor(PresentationEvent ev)
    {
        CreateEditEvent(ev, "CmOpenXmlEditor", "TextEditor", DefaultEditorType.SimpleEditor, true);

        // GetScheme is not restricted to import or export schemes, and its result is assumed to be
        // non-null.
        string xml = XmlSerializableUtils.WriteXml(GetScheme(SelectedNode)!);
        ms.Context.PutValue(ev.PendingEvent.ActionInfo.Instance!, "Text", xml);
    }

    /// <summary>
    /// Persists a scheme after a change and is called exactly once by each create handler, after
    /// the object is added and before the tree is updated. Technical info is stamped as created or
    /// as changed, the Changed flag is raised, and the scheme is written through
    /// ADIF_SchemeManager.
    /// </summary>
    private void Save(ADIF_Scheme aScheme)
    {
        // An empty Reference is the test that picks the created stamp, and every other scheme gets
        // the ordinary change stamp.
        if (aScheme.Reference.IsEmpty)
            aScheme.TechInfo.ChangeTechInfoAsCreated(false);
        else
            aScheme.TechInfo.ChangeTechInfo();

        aScheme.Changed = true;

        AlfaCore.ADIF_SchemeManager.SaveIntoDatabase(ms, aScheme, true);
    }

}
