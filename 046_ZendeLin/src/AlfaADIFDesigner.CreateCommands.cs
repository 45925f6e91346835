/*
 * Adds new items to the import and export schemes edited in this designer, with one command
 * handler per kind of item. Each handler clears state and works out the owning scheme from
 * SelectedNode through the GetCurrent helpers; where needed it also finds the entry or command
 * container. It then builds and names the new object, attaches it to the right collection, saves
 * the whole scheme, and creates or rebuilds the matching tree node before calling
 * PrepareTreeUpdate. When ms.ExpandManager.IsExpand is set, many handlers mark the new object
 * ReadWrite and Visible. A missing scheme or entry makes a handler return before Save, and any
 * exception is recorded with state.SetError instead of escaping to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    public partial class AlfaADIFDesigner : ExpandDesignerBase
    {
        /// <summary>
        /// Builds an import set from a JSON stream and attaches it to the import scheme that owns
        /// the selected node. The stream is parsed into a throwaway scheme, and only its first item
        /// is kept.
        /// </summary>
        public void CmCreateJSONImportSetFromFile(PrideRen.PresentationEvent ev, AlfaFileStream stream)
        {
            // Resets any error left by an earlier command; the catch at the end records a new one
            // through state.SetError.
            state.Clear();
            try
            {
                if (this.SelectedNode == null)
                    return;
                // The node is held in a local, so the same node is used both for rebuilding and
                // for PrepareTreeUpdate.
                PrideRen.AlfaExplNode node = this.SelectedNode;
                AlfaCore.ADIF_ImportScheme impScheme = GetCurrentImportScheme(node);
                if (impScheme == null)
                    return;
                // A temporary scheme receives the parsed source, so a failed or empty parse never
                // touches impScheme.
                AlfaCore.ADIF_ImportScheme tmpScheme = new ADIF_ImportScheme();
                // The target scheme's temp-table hash is passed to the parser, so parsing can see
                // the temp tables the target scheme already has.
                Hashtable ht = impScheme.GetTempTablesHash();
                tmpScheme.AddJsonSource(stream, ht);
                // If the JSON yields no items, the handler returns with nothing saved and no tree
                // change.
                if (tmpScheme.Items.Count == 0)
                    return;
                // Any later items in tmpScheme are not copied into impScheme. If Items[0] is not
                // an ADIF_ImportSet, the cast throws and the catch records the error.
                ADIF_ImportSet set = (ADIF_ImportSet)tmpScheme.Items[0];
                // In expand mode the parsed set is opened for editing, and PropagateAccessibility
                // is called after both properties are set.
                if (this.ms.ExpandManager.IsExpand)
                {
                    set.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    set.Visibility = QuanoLix.Visibility.Visible;
                    set.PropagateAccessibility();
                }
                // Points the set at the real scheme before it is added, so it does not refer to
                // tmpScheme.
                set.Scheme = impScheme;
                impScheme.Items.Add(set);
                // Saves first, then rebuilds the scheme's subtree from the saved object, and only
                // then asks for the tree refresh.
                this.Save(impScheme);
                this.BuildImportSchemeNode(node, impScheme);
                this.PrepareTreeUpdate(node, impScheme);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Same flow as the JSON command, but the sources come from a directory listing. As in
        /// that command, set.Scheme is reassigned here after the move out of fileScheme.
        /// </summary>
        public void CmCreateFileImportSetFromDirectory(PrideRen.PresentationEvent ev, List<AlfaFileStream> streams)
        {
            // The directory variant runs on the same steps as the JSON one. The only difference is
            // the EnsureVisible call after the rebuild.
            state.Clear();
            try
            {
                if (this.SelectedNode == null)
                    return;
                AlfaCore.ADIF_ImportScheme impScheme = GetCurrentImportScheme(this.SelectedNode);
                if (impScheme == null)
                    return;
                AlfaCore.ADIF_ImportScheme fileScheme = new ADIF_ImportScheme();
                Hashtable ht = impScheme.GetTempTablesHash();
                // All streams from the directory are handed over in one call, with the target
                // scheme's temp-table hash. Only Items[0] of the result is used below.
                fileScheme.AddFileSourceFromDirectory(streams, ht);
                if (fileScheme.Items.Count == 0)
                    return;
                ADIF_ImportSet set = (ADIF_ImportSet)fileScheme.Items[0];
                if (this.ms.ExpandManager.IsExpand)
                {
                    set.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    set.Visibility = QuanoLix.Visibility.Visible;
                    set.PropagateAccessibility();
                }
                set.Scheme = impScheme;
                impScheme.Items.Add(set);
                this.Save(impScheme);
                this.BuildImportSchemeNode(this.SelectedNode, impScheme);
                // Scrolls the tree so the selected scheme node stays in view after its children
                // have been rebuilt.
                if (this.SelectedNode != null)
                    this.SelectedNode.EnsureVisible();
                this.PrepareTreeUpdate(this.SelectedNode, impScheme);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds an empty XML import set to the current import scheme. Unlike the file-based
        /// creators, it does not call PropagateAccessibility in expand mode.
        /// </summary>
        protected void CmCreateXMLImportSet(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                // No SelectedNode null check is made here; the outcome for a null node depends on
                // GetCurrentImportScheme.
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(this.SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_XmlImportSet set = new ADIF_XmlImportSet(scheme);
                // GetUniqueName derives a name from the base text that no other item in
                // scheme.Items has yet, so repeated clicks give distinct names.
                set.Name = scheme.Items.GetUniqueName("New Xml Source");
                if (this.ms.ExpandManager.IsExpand)
                {
                    set.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    set.Visibility = QuanoLix.Visibility.Visible;
                }
                scheme.Items.Add(set);
                this.Save(scheme);
                this.BuildImportSchemeNode(this.SelectedNode, scheme);
                this.PrepareTreeUpdate(this.SelectedNode, scheme);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds a new set named from "New JSON Source" to the current import scheme. The object
        /// created is an ADIF_XmlImportSet, the same type that CmCreateXMLImportSet creates.
        /// </summary>
        protected void CmCreateJSONImportSet(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(this.SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_XmlImportSet set = new ADIF_XmlImportSet(scheme);
                set.Name = scheme.Items.GetUniqueName("New JSON Source");
                if (this.ms.ExpandManager.IsExpand)
                {
                    set.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    set.Visibility = QuanoLix.Visibility.Visible;
                }
                scheme.Items.Add(set);
                this.Save(scheme);
                this.BuildImportSchemeNode(this.SelectedNode, scheme);
                this.PrepareTreeUpdate(this.SelectedNode, scheme);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds an empty database import set, with the same naming, expand-mode and
        /// save-then-rebuild steps as the other set creators.
        /// </summary>
        protected void CmCreateDBImportSet(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(this.SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_DatabaseImportSet set = new ADIF_DatabaseImportSet(scheme);
                set.Name = scheme.Items.GetUniqueName("New DB Source");
                if (this.ms.ExpandManager.IsExpand)
                {
                    set.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    set.Visibility = QuanoLix.Visibility.Visible;
                }
                scheme.Items.Add(set);
                this.Save(scheme);
                this.BuildImportSchemeNode(this.SelectedNode, scheme);
                this.PrepareTreeUpdate(this.SelectedNode, scheme);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds an ADIF_ADImportSet named from "New LDAP Import Set". Unlike the XML, JSON and DB
        /// creators, it first checks SelectedNode for null.
        /// </summary>
        protected void CmCreateLDAPImportSet(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null)
                    return;
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(this.SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_ADImportSet set = new ADIF_ADImportSet(scheme);
                set.Name = scheme.Items.GetUniqueName("New LDAP Import Set");
                if (this.ms.ExpandManager.IsExpand)
                {
                    set.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    set.Visibility = QuanoLix.Visibility.Visible;
                }
                scheme.Items.Add(set);
                this.Save(scheme);
                this.BuildImportSchemeNode(this.SelectedNode, scheme);
                this.PrepareTreeUpdate(this.SelectedNode, scheme);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds an empty file import set. The base name has no spaces ("NewFileSource"), unlike the
        /// other set creators.
        /// </summary>
        protected void CmCreateFileImportSet(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(this.SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_FileImportSet set = new ADIF_FileImportSet(scheme);
                set.Name = scheme.Items.GetUniqueName("NewFileSource");
                if (this.ms.ExpandManager.IsExpand)
                {
                    set.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    set.Visibility = QuanoLix.Visibility.Visible;
                }
                scheme.Items.Add(set);
                this.Save(scheme);
                this.BuildImportSchemeNode(this.SelectedNode, scheme);
                this.PrepareTreeUpdate(this.SelectedNode, scheme);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Creates an import entry either inside the selected import set or at the top level of the
        /// scheme, depending on what the selected node's Tag holds.
        /// </summary>
        protected void CmCreateImportEntry(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(this.SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_ImportEntry entry = new ADIF_ImportEntry(scheme);
                if (this.ms.ExpandManager.IsExpand)
                {
                    entry.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    entry.Visibility = QuanoLix.Visibility.Visible;
                }
                // When an import set is selected, the name is made unique within that set's
                // Entries and the entry gets a back-reference to the set. Otherwise it goes into
                // scheme.Items, with a name unique there.
                if (this.SelectedNode.Tag is AlfaCore.ADIF_ImportSet)
                {
                    AlfaCore.ADIF_ImportEntryArray arr = ((AlfaCore.ADIF_ImportSet)this.SelectedNode.Tag).Entries;
                    entry.Name = arr.GetUniqueName("NewEntry");
                    entry.ImportSet = (AlfaCore.ADIF_ImportSet)this.SelectedNode.Tag;
                    arr.Add(entry);
                }
                else
                {
                    entry.Name = scheme.Items.GetUniqueName("NewEntry");
                    scheme.Items.Add(entry);
                }
                Save(scheme);
                // The entry node is created under the selected node, whichever collection the
                // entry was added to.
                CreateImportEntryNode(this.SelectedNode, entry);
                PrepareTreeUpdate(this.SelectedNode, entry);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Gets a hierarchical JSON entry from the scheme's own factory method instead of
        /// constructing one here, so this handler does no naming or collection add of its own.
        /// </summary>
        protected void CmCreateHierarchicalJsonImportEntry(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(this.SelectedNode);
                if (scheme == null)
                    return;
                ADIF_ImportEntry entry = scheme.CreateHierarchicalJsonEntry();
                if (this.ms.ExpandManager.IsExpand)
                {
                    entry.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    entry.Visibility = QuanoLix.Visibility.Visible;
                }
                // Saves after the expand-mode properties are set, so the saved scheme holds the
                // ReadWrite and Visible values.
                Save(scheme);
                CreateImportEntryNode(this.SelectedNode, entry);
                PrepareTreeUpdate(this.SelectedNode, entry);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds a workflow entry to the scheme's Workflows collection, named from "Workflow" and
        /// unique within that collection only.
        /// </summary>
        protected void CmCreateWorkflowEntry(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(this.SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_WorkflowEntry entry = new ADIF_WorkflowEntry(scheme);
                if (this.ms.ExpandManager.IsExpand)
                {
                    entry.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    entry.Visibility = QuanoLix.Visibility.Visible;
                }
                entry.Name = scheme.Workflows.GetUniqueName("Workflow");                
                scheme.Workflows.Add(entry);                
                this.Save(scheme);
                CreateWorkflowEntryNode(this.SelectedNode, entry);                
                this.PrepareTreeUpdate(this.SelectedNode, entry);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds an event to the import entry that owns the selected node, so both a scheme and an
        /// entry must be found.
        /// </summary>
        protected void CmCreateEventEntry(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaCore.ADIF_Scheme scheme = null;
                scheme = GetCurrentImportScheme(SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_Entry entry = null;
                entry = GetCurrentImportEntry(SelectedNode);
                if (entry == null)
                    return;
                // The entry's own node is looked up, because the new event node is hung under the
                // entry and not under the selected node.
                PrideRen.AlfaExplNode currentNode = GetCurrentEntryNode(this.SelectedNode);
                // GetCurrentImportEntry returns ADIF_Entry, so the cast to ADIF_ImportEntry is
                // needed to reach the Events collection and the constructor.
                AlfaCore.ADIF_EventEntry evEntry = new ADIF_EventEntry((ADIF_ImportEntry)entry);
                if (this.ms.ExpandManager.IsExpand)
                {
                    evEntry.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    evEntry.Visibility = QuanoLix.Visibility.Visible;
                }
                // The name is made unique within this entry's Events only; events in other entries
                // may share it.
                evEntry.Name = ((AlfaCore.ADIF_ImportEntry)entry).Events.GetUniqueName("Event");
                ((AlfaCore.ADIF_ImportEntry)entry).Events.Add(evEntry);
                Save(scheme);
                CreateEntryItemNode(currentNode, ((AlfaCore.ADIF_ImportEntry)entry).Events, evEntry);
                PrepareTreeUpdate(currentNode, evEntry);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds an attribute to the current import entry or, failing that, to the current export
        /// entry. The scheme lookup falls back the same way.
        /// </summary>
        protected void CmCreateAttribute(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaCore.ADIF_Scheme scheme = null;
                scheme = GetCurrentImportScheme(SelectedNode);
                // Tries the import scheme first, so when both lookups would succeed, the import
                // side is used.
                if (scheme == null) scheme = GetCurrentExportScheme(SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_Entry entry = null;
                entry = GetCurrentImportEntry(SelectedNode);
                if (entry == null) entry = GetCurrentExportEntry(SelectedNode);
                if (entry == null)
                    return;
                PrideRen.AlfaExplNode currentNode = GetCurrentEntryNode(this.SelectedNode);
                AlfaCore.ADIF_Attribute attr = new ADIF_Attribute();
                // The unique name is stored in DBColumn, not Name, and is checked against the
                // entry's existing Attributes.
                attr.DBColumn = entry.Attributes.GetUniqueName("NewColumn");
                entry.Attributes.Add(attr);
                Save(scheme);
                this.CreateEntryItemNode(currentNode, entry.Attributes, attr);
                PrepareTreeUpdate(currentNode, attr);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
    
        /// <summary>
        /// Adds a scheme parameter. It runs only when the selected node is the parameters holder
        /// node, identified by the _paramsNode reference in its Tag.
        /// </summary>
        protected void CmCreateParameter(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                PrideRen.AlfaExplNode scheme_node = GetCurrentSchemeNode(SelectedNode);
                if (scheme_node == null) return;
                AlfaCore.ADIF_Scheme scheme = scheme_node.Tag as AlfaCore.ADIF_Scheme;
                if (scheme == null) return;
                // A scheme node with no child nodes cannot contain the parameters holder, so the
                // handler stops here.
                if ((scheme_node.Nodes == null) || (scheme_node.Nodes.Count == 0)) return;
                PrideRen.AlfaExplNode holder_node = this.SelectedNode;
                // The Tag is compared by reference with _paramsNode, so only the holder node
                // itself passes and a parameter node beneath it does not.
                if (holder_node.Tag != _paramsNode) return;

                AlfaCore.AlfaParameterDef newParam = new AlfaParameterDef();
                // Uses CreateUniqueName against scheme.Parameters with the base "@Parameter". In
                // expand mode only Accessibility is set, not Visibility.
                newParam.Name = scheme.Parameters.CreateUniqueName("@Parameter");
                if (this.ms.ExpandManager.IsExpand)
                    newParam.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;

                scheme.Parameters.Add(newParam);
                Save(scheme);
                this.CreateParameterNode(holder_node, newParam);
                PrepareTreeUpdate(holder_node, newParam);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Adds an XML attribute to the attribute held by the selected node. The scheme is looked
        /// up on the import side first, then the export side.
        /// </summary>
        protected void CmCreateXmlAttribute(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null) return;
                AlfaCore.ADIF_Scheme scheme = null;
                scheme = GetCurrentImportScheme(SelectedNode);
                if (scheme == null) scheme = GetCurrentExportScheme(SelectedNode);
                if (scheme == null)
                    return;
                // The selected node's Tag is cast straight to ADIF_Attribute; any other Tag type
                // throws, and the catch records the error.
                AlfaCore.ADIF_Attribute attr = (AlfaCore.ADIF_Attribute)this.SelectedNode.Tag;
                AlfaCore.ADIF_XmlAttribute xmlAttr = new ADIF_XmlAttribute();
                // The XML attribute is added to the collection first and named afterwards. Its
                // name is the fixed "NewXmlAttr" with no uniqueness check.
                attr.XmlAttributes.Add(xmlAttr);
                xmlAttr.Name = "NewXmlAttr";
                Save(scheme);
                // The child node is created under the selected attribute node with empty text, and
                // SetNodeImage then assigns its image from the new object.
                PrideRen.AlfaExplNode node = this.SelectedNode.CreateNode("") as PrideRen.AlfaExplNode;
                SetNodeImage(node, xmlAttr);
                PrepareTreeUpdate(SelectedNode, xmlAttr);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds an unnamed relation to the current import entry. Only the import side is searched,
        /// and no expand-mode properties are set.
        /// </summary>
        protected void CmCreateRelation(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_ImportEntry entry = GetCurrentImportEntry(SelectedNode);
                if (entry == null)
                    return;
                // GetCurrentImportEntryNode gives the entry's node, so the relation node goes
                // under the entry even when a deeper node is selected.
                PrideRen.AlfaExplNode currentNode = GetCurrentImportEntryNode(this.SelectedNode);
                AlfaCore.ADIF_Relation relation = new ADIF_Relation();
                entry.Relations.Add(relation);
                Save(scheme);
                this.CreateEntryItemNode(currentNode, entry.Relations, relation);
                PrepareTreeUpdate(currentNode, relation);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds an index to the current import entry. It follows the relation flow but also checks
        /// SelectedNode for null first.
        /// </summary>
        protected void CmCreateIndex(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null)
                    return;
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_ImportEntry entry = GetCurrentImportEntry(SelectedNode);
                if (entry == null)
                    return;
                PrideRen.AlfaExplNode currentNode = GetCurrentImportEntryNode(this.SelectedNode);
                AlfaCore.ADIF_Index index = new ADIF_Index();
                entry.Indexes.Add(index);
                Save(scheme);
                this.CreateEntryItemNode(currentNode, entry.Indexes, index);
                PrepareTreeUpdate(currentNode, index);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Adds an indicator to the current import entry, using the same lookup, save and
        /// node-creation order as the index handler.
        /// </summary>
        protected void CmCreateIndicator(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null)
                    return;
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_ImportEntry entry = GetCurrentImportEntry(SelectedNode);
                if (entry == null)
                    return;
                PrideRen.AlfaExplNode currentNode = GetCurrentImportEntryNode(this.SelectedNode);
                AlfaCore.ADIF_Indicator indicator = new ADIF_Indicator();
                entry.Indicators.Add(indicator);
                Save(scheme);
                this.CreateEntryItemNode(currentNode, entry.Indicators, indicator);
                PrepareTreeUpdate(currentNode, indicator);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Adds a role to the current import entry. The role gets no name or expand-mode properties
        /// here.
        /// </summary>
        protected void CmCreateRole(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null)
                    return;
                AlfaCore.ADIF_ImportScheme scheme = GetCurrentImportScheme(SelectedNode);
                if (scheme == null)
                    return;
                AlfaCore.ADIF_ImportEntry entry = GetCurrentImportEntry(SelectedNode);
                if (entry == null)
                    return;
                PrideRen.AlfaExplNode currentNode = GetCurrentImportEntryNode(this.SelectedNode);
                AlfaCore.ADIF_Role newRole = new ADIF_Role();
                entry.Roles.Add(newRole);
                Save(scheme);
                this.CreateEntryItemNode(currentNode, entry.Roles, newRole);
                PrepareTreeUpdate(currentNode, newRole);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Adds an SQL command to the container that owns the selected command-group node. The
        /// group decides the command's Type, and the container type decides where the tree node
        /// goes.
        /// </summary>
        protected void CmCreateSqlCommand(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null) return;
                // The selected node must be a command group, because its Type is copied onto the
                // new command below.
                if (!(this.SelectedNode.Tag is ADIF_CommandGroup)) return;
                ADIF_Scheme scheme = GetCurrentScheme(this.SelectedNode);
                if (scheme == null) return;
                // The container node is found upward from the group node, and its Tag is cast to
                // ADIF_ICommandContainer.
                PrideRen.AlfaExplNode node = GetCurrentCommandContainerNode(SelectedNode);
                AlfaCore.ADIF_ICommandContainer con = (AlfaCore.ADIF_ICommandContainer)node.Tag;
                if (con == null) return;
                ADIF_CommandGroup group = (ADIF_CommandGroup)this.SelectedNode.Tag;
                AlfaCore.ADIF_SqlCommand command = new ADIF_SqlCommand();
                command.Type = group.Type;
                // The name is made unique within the container's SqlCommands with the base "CMD_",
                // and AddCommand attaches the command to the container.
                command.Name = con.SqlCommands.GetUniqueName("CMD_");
                con.AddCommand(command);
                Save(scheme);
                // Entry, workflow and event containers hang the node under the container node
                // through CreateEntryItemNode with the group. Import and export sets hang it
                // directly under the selected group node. A container matching none of these types
                // gets no new node.
                if (con is AlfaCore.ADIF_Entry)
                    this.CreateEntryItemNode(node, group, command);
                if (con is AlfaCore.ADIF_ImportSet)
                    this.CreateSqlCommandNode(this.SelectedNode, command);
                if (con is AlfaCore.ADIF_ExportSet)
                    this.CreateSqlCommandNode(this.SelectedNode, command);
                if (con is AlfaCore.ADIF_WorkflowEntry)
                    this.CreateEntryItemNode(node, group, command);
                if (con is AlfaCore.ADIF_EventEntry)
                    this.CreateEntryItemNode(node, group, command);
                if (this.SelectedNode != null)
                    this.SelectedNode.EnsureVisible();
                PrepareTreeUpdate(this.SelectedNode, command);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// This command calls state.Clear first, so an error left by an earlier command does not
        /// survive a successful run here.
        /// </summary>
        protected void CmCreateSqlSubCommand(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null) return;
                if (!(this.SelectedNode.Tag is AlfaCore.ADIF_SqlCommand)) return;
                AlfaCore.ADIF_Scheme scheme = GetCurrentScheme(SelectedNode);
                if (scheme == null) return;
                // The selected node must hold an SQL command, which becomes the parent of the
                // sub-command.
                AlfaCore.ADIF_SqlCommand scmd = (AlfaCore.ADIF_SqlCommand)this.SelectedNode.Tag;
                AlfaCore.ADIF_SqlCommand command = scmd.CreateSubCommand();
                // The name is checked against the parent's SqlCommands with the base "SQL_CMD".
                // Apart from CreateSubCommand, nothing in this handler adds the command to a
                // collection.
                command.Name = scmd.SqlCommands.GetUniqueName("SQL_CMD");
                Save(scheme);
                PrideRen.AlfaExplNode node = this.SelectedNode.CreateNode(command.Name) as PrideRen.AlfaExplNode;
                SetNodeImage(node, command);
                // Selection moves to the new child node, so EnsureVisible and PrepareTreeUpdate
                // act on the sub-command's node rather than on its parent.
                this.SelectedNode = node;
                this.SelectedNode.EnsureVisible();
                PrepareTreeUpdate(this.SelectedNode, command);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Adds a database export set to the current export scheme. Like the file-based import
        /// creators, it calls PropagateAccessibility in expand mode.
        /// </summary>
        protected void CmCreateDBExportSet(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (SelectedNode == null) return;
                ADIF_ExportScheme scheme = GetCurrentExportScheme(SelectedNode);
                if (scheme == null) return;
                AlfaCore.ADIF_DatabaseExportSet set = new ADIF_DatabaseExportSet(scheme);
                set.Name = scheme.Items.GetUniqueName("New DB Export");
                if (this.ms.ExpandManager.IsExpand)
                {
                    set.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    set.Visibility = QuanoLix.Visibility.Visible;
                    set.PropagateAccessibility();
                }
                scheme.Items.Add(set);
                Save(scheme);
                // The export scheme's subtree is rebuilt from the selected node, but
                // PrepareTreeUpdate is given the new set rather than the scheme.
                this.BuildExportSchemeNode(this.SelectedNode, scheme);
                this.PrepareTreeUpdate(this.SelectedNode, set);
            }
            catch(Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Creates an export entry inside the selected export set, or at the top level of the
        /// export scheme when no set is selected.
        /// </summary>
        protected void CmCreateExportEntry(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null) return;
                ADIF_ExportScheme scheme = GetCurrentExportScheme(SelectedNode);
                if (scheme == null) return;
                AlfaCore.ADIF_ExportEntry entry = new ADIF_ExportEntry(scheme);
                if (this.ms.ExpandManager.IsExpand)
                {
                    entry.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    entry.Visibility = QuanoLix.Visibility.Visible;
                }
                // The export type follows the selected set's type. For any other Tag type,
                // ExportType keeps whatever value the constructor gave it.
                if (this.SelectedNode.Tag is AlfaCore.ADIF_DatabaseExportSet)
                    entry.ExportType = ADIF_ExportType.DB;
                if (this.SelectedNode.Tag is AlfaCore.ADIF_XmlExportSet)
                    entry.ExportType = ADIF_ExportType.XML;
                // An export set puts the entry into its own Entries. Otherwise the entry goes into
                // scheme.Items, and the name is made unique within whichever collection receives
                // it.
                if (this.SelectedNode.Tag is AlfaCore.ADIF_ExportSet)
                {
                    AlfaCore.ADIF_ExportEntryArray arr = ((AlfaCore.ADIF_ExportSet)this.SelectedNode.Tag).Entries;
                    entry.Name = arr.GetUniqueName("New Entry");
                    arr.Add(entry);
                }
                else
                {
                    ADIF_IBaseArray arr = scheme.Items;
                    entry.Name = arr.GetUniqueName("New Entry");
                    arr.Add(entry);
                }
                Save(scheme);
                CreateExportEntryNode(this.SelectedNode, entry);
                PrepareTreeUpdate(this.SelectedNode, entry);
            }
            catch(Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Builds an Excel export set for a list of classes named in the context, with one XLSX
        /// entry and one SELECT command per class that has a table and usable columns.
        /// </summary>
        protected void CmCreateClassExcelExportEntry(PrideRen.PresentationEvent ev)
        {
            state.Clear();
            try
            {
                if (this.SelectedNode == null) return;
                // Reads the class names from the "StringArray" value of tmpInstance in the
                // context.
                AlfaStrArray par_classesArr = ms.Context.GetStrArrayValue(tmpInstance, "StringArray");
                AlfaClassArray classesArr = new AlfaClassArray();
                for (int i = 0; i < par_classesArr.Count; i++)
                {
                    // Names that FindClassByName cannot resolve are skipped silently, so a list of
                    // unknown names gives a set with no entries.
                    AlfaClass cls = ms.FindClassByName(par_classesArr[i]);
                    if (cls != null)
                        classesArr.Add(cls);
                }

                // The scheme is looked up only after the classes are resolved; with no export
                // scheme found, nothing is created or saved.
                ADIF_ExportScheme scheme = GetCurrentExportScheme(SelectedNode);
                if (scheme == null) return;
                ADIF_IBaseArray arr = scheme.Items;
                ADIF_FileExportSet set = new ADIF_FileExportSet(scheme);
                set.Name = arr.GetUniqueName("Excel Export");
                if (this.ms.ExpandManager.IsExpand)
                {
                    set.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                    set.Visibility = QuanoLix.Visibility.Visible;
                }
                // The set is added to the scheme before any entries are built, so it is saved even
                // if no class yields an entry.
                arr.Add(set);

                for (int i = 0; i < classesArr.Count; i++)
                {
                    AlfaClass cls = classesArr[i];
                    // Classes without a table are skipped, since the SELECT below needs
                    // cls.DBTableName.
                    if (!cls.HasTable) continue;
                    
                    // par_classesArr is reused as a fresh list of column expressions for each
                    // class.
                    par_classesArr = new AlfaStrArray();
                    for (int j = 0; j < cls.GlobalProperties.Count; j++)
                    {
                        AlfaProperty prop = cls.GlobalProperties[j];
                        // Keeps only properties that are simple, non-static and persistent; all
                        // other properties get no column.
                        if (!(prop.IsSimple() && !prop.IsStatic) || !prop.IsPersistent)
                            continue;

                        // Each column is the DB field name followed by a quoted alias. Booleans
                        // and dates carry a type tag: a Boolean property Active stored as ACTIVE
                        // becomes ACTIVE "Active[boolean]", while a text property Name stored as
                        // NAME becomes NAME "Name".
                        string s = cls.DBFieldName(prop);
                        if (prop.Type == AlfaValueType.Boolean)
                            s += " \"" + prop.Name + "[boolean]\"";
                        else if (prop.Type == AlfaValueType.Date)
                            s += " \"" + prop.Name + "[date]\"";
                        else
                            s += " \"" + prop.Name + '\"';
                        par_classesArr.Add(s);
                    }

                    // A class with no qualifying properties adds no entry to the set.
                    if (par_classesArr.Count > 0)
                    {
                        ADIF_ExportEntry entry = new ADIF_ExportEntry(scheme);
                        entry.ExportType = ADIF_ExportType.XLSX;
                        // The entry name is made unique against scheme.Items, even though the
                        // entry is added to set.Entries. The workbook file name is that name plus
                        // ".xlsx".
                        entry.Name = arr.GetUniqueName(cls.Name);
                        entry.ExportTable = entry.Name + ".xlsx";
                        if (this.ms.ExpandManager.IsExpand)
                        {
                            entry.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
                            entry.Visibility = QuanoLix.Visibility.Visible;
                        }
                        set.Entries.Add(entry);

                        AlfaCore.ADIF_SqlCommand cmd = new ADIF_SqlCommand();
                        cmd.CommandType = ADIF_SqlCommandType.DMLStatement;
                        cmd.Name = "Export " + cls.Name;
                        cmd.Type = "DataExport";
                        cmd.XmlTagName = cls.Name;
                        // Columns are joined with a comma and a line break. For two columns A "X"
                        // and B "Y" on table T, the text is SELECT A "X",\r\nB "Y" FROM T.
                        cmd.Text = string.Format("SELECT {0} FROM {1}", par_classesArr.ToText(",\r\n"), cls.DBTableName);
                        entry.AddCommand(cmd);                        
                    }
                }
                // The scheme is saved once, after every class has been processed, and then one
                // node is created for the whole set.
                Save(scheme);
                this.CreateExportSetNode(this.SelectedNode, set);
                this.PrepareTreeUpdate(this.SelectedNode, set);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
    }
}
