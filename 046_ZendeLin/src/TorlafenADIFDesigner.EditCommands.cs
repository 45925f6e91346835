/*
 * Handles property-grid edits and the delete, cut, copy and paste commands for the explorer tree
 * of ADIF schemes. When a property changes, OnNodeChanged looks at the type of the selected node's
 * tag. It then refreshes that node's image or rebuilds its children, recomputes table usage where
 * the object feeds into it, and saves the owning scheme. CmDelete removes the selected object from
 * its owning model collection and its node from the tree, then saves the affected import or export
 * scheme. CmCopy writes the selection as XML into the ExpandManager clipboard string, CmPaste
 * reads that string back and hands it to a PasteIn method chosen by the target node, and CmCut
 * chains copy and delete. All commands clear the shared `state` first and report failures through
 * it.
 */
namespace ZendeLin
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;

    using QuanoLix;
    using PrideRen;
    using AlfaCore;
    using FlexCel.Core;
    using System.Collections.Generic;
    using AlfaCore.ADIF.ADIF_SchemeAnalysis;
    using AlfaCore.DatabaseTableUsageModel;

    #region TorlafenADIFDesigner
    public partial class AlfaADIFDesigner : ExpandDesignerBase
    {
        /// <summary>
        /// e.Property.Name decides what gets refreshed. Every branch below is a separate `if`
        /// rather than `else if`, so a tag matching several of the tested types runs each matching
        /// branch in order.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            // The state is cleared and GridChanged is set before any early return, so even a
            // change that is ignored below still marks the grid as changed.
            state.Clear();
            state.GridChanged = true;
            
            AlfaExplNode node = this.SelectedNode;
            if(node==null || node.Tag==null)
                return;

            object aux = this.SelectedNode.Tag;
            
            // The tag is passed as IDefAttributes, so a tag that does not implement that interface
            // arrives as null; what happens then is decided inside IsRepositoryEditable.
            if(!IsRepositoryEditable(aux as IDefAttributes))
                 return;
            
            // Set only by the branches whose objects take part in database table usage: import
            // sets, import entries, attribute arrays, workflow entries, export sets, attributes,
            // SQL commands and command groups. Scheme, event, export entry, XML attribute,
            // relation, index, indicator and role edits leave it false.
            bool needUpadteTableUsage = false;
            
            // For objects that carry technical info, ChangeTechInfo runs on every property change,
            // before any type-specific handling.
            if(aux is IIxviDexInfo)
                ((IIxviDexInfo)aux).TechInfo.ChangeTechInfo();

            // A first resolution of the owning scheme. Most branches below resolve it again from
            // the same node, and the table usage branch replaces it with its grandparent's tag.
            ADIF_Scheme scheme = GetCurrentScheme(node);

            

            if (aux is ADIF_Scheme)
            {
                ADIF_Scheme scobj = (ADIF_Scheme)this.SelectedNode.Tag;

                // A Name change only redraws the node image. A GROUP or
                // ParamBackwardCompatibilityMode change removes the node entirely and rebuilds it
                // from the scheme with CreateSchemeNode, and RemoveEmptyGroups runs afterwards in
                // all three cases.
                if(e.Property.Name == "Name" 
                    || e.Property.Name == GROUP 
                    || e.Property.Name == "ParamBackwardCompatibilityMode")
                {
                    // Recheck access rights and mark entire scheme appropriatelly.
                    if (e.Property.Name == "Name")
                        SetNodeImage(this.SelectedNode, scheme);
                    else
                    {
                        this.SelectedNode.Remove();
                        CreateSchemeNode(scheme);
                    }
                    RemoveEmptyGroups();
                    this.SelectedNode.EnsureVisible();
                    this.SetPropertyGridObject(this.SelectedNode);
                }
                // These three collections are rebuilt as a whole: all child nodes are dropped and
                // BuildSchemeNode recreates them from the scheme in node.Tag.
                if(e.Property.Name.Equals("Entries") || e.Property.Name.Equals("Items")
                    || e.Property.Name.Equals("Workflows")
                    ) //Entries and Items are updated toghether
                {
                    node.Nodes.Clear();
                    BuildSchemeNode(node, (ADIF_Scheme)node.Tag);
                }
            }
            
            // Import sets redraw on Name and rebuild their children on Entries. Table usage is
            // recomputed for any property change.
            if (aux is ADIF_ImportSet)
            {
                ADIF_ImportSet scobj = (ADIF_ImportSet)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);

               
                needUpadteTableUsage = true;
                if(e.Property.Name == "Name")
                {  
                    SetNodeImage(this.SelectedNode, scobj);
                }
                if(e.Property.Name == "Entries") //Entries and Items are updated toghether
                {
                    node.Nodes.Clear();
                    BuildImportSetNode(node, (ADIF_ImportSet)node.Tag);
                }
            }
            
            // IsActive is included with Name because it is also reflected in the entry's node
            // image. A change to Events rebuilds the children through BuildImportEntryNode.
            if (aux is ADIF_ImportEntry)
            {                
                ADIF_ImportEntry scobj = (ADIF_ImportEntry)(this.SelectedNode).Tag;
                scheme = GetCurrentScheme(this.SelectedNode);
                needUpadteTableUsage = true;

                if(e.Property.Name == "Name" || e.Property.Name=="IsActive")
                {  
                    SetNodeImage(this.SelectedNode, scobj);
                }
                
                if(e.Property.Name.Equals("Events"))
                {
                    node.Nodes.Clear();
                    BuildImportEntryNode(node, (ADIF_ImportEntry)node.Tag);
                }
            }

            // The parent node's tag is taken as the ADIF_Entry that owns the array.
            // BuildEntryAttributes then rebuilds the selected node from that entry, whatever
            // property changed.
            if (aux is ADIF_AttributeArray) //Entries and Items are updated toghether
            {
                var entry = (ADIF_Entry)this.SelectedNode.Parent.Tag;
                scheme = GetCurrentScheme(this.SelectedNode);
                needUpadteTableUsage = true;
                BuildEntryAttributes(SelectedNode, entry);
            }

            if (aux is ADIF_WorkflowEntry)
            {	
                ADIF_WorkflowEntry scobj = (ADIF_WorkflowEntry)this.SelectedNode.Tag;
                scheme = GetCurrentScheme(this.SelectedNode);
                needUpadteTableUsage = true;
                if(e.Property.Name == "Name")
                {  
                    this.SetNodeImage(this.SelectedNode, scobj);
                }
            }
            // Event entries only redraw on Name and do not trigger a table usage update.
            if (aux is ADIF_EventEntry)
            {	
                ADIF_EventEntry scobj = (ADIF_EventEntry)this.SelectedNode.Tag;
                scheme = GetCurrentScheme(this.SelectedNode);
                if(e.Property.Name == "Name")
                {  
                    this.SetNodeImage(this.SelectedNode, scobj);
                }
            }
            
            if (aux is ADIF_ExportSet) 
            {
                ADIF_ExportSet scobj = (ADIF_ExportSet)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);
                needUpadteTableUsage = true;
                                
                if(e.Property.Name == "Name") 
                    SetNodeImage(this.SelectedNode, scobj); 
                if(e.Property.Name == "Entries") //Entries and Items are updated toghether
                {
                    node.Nodes.Clear();
                    BuildExportSetNode(node, (ADIF_ExportSet)node.Tag);
                }
            }
            
            // Export entries redraw on Name or IsActive and do not trigger a table usage update.
            if (aux is ADIF_ExportEntry) 
            {	
                ADIF_ExportEntry scobj = (ADIF_ExportEntry)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);
                
                if(e.Property.Name == "Name" || e.Property.Name=="IsActive") 
                    SetNodeImage(this.SelectedNode, scobj); 
            }            
            
            if (aux is ADIF_Attribute)
            {	
                ADIF_Attribute scobj = (ADIF_Attribute)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);
                needUpadteTableUsage = true;

                // Only these mapping properties affect the attribute's node image. Table usage is
                // still recomputed for any attribute change.
                if(e.Property.Name == "Column" || e.Property.Name == "DBColumn" 

                    || e.Property.Name=="PropertyName" 
                    || e.Property.Name == "IsKey" || e.Property.Name == "Language")
                {
                    SetNodeImage(this.SelectedNode, scobj);
                }
            }
            
            // XML attributes, relations, indexes, indicators and roles redraw their image on any
            // property change and never touch table usage.
            if (aux is ADIF_XmlAttribute)
            {	
                ADIF_XmlAttribute scobj = (ADIF_XmlAttribute)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);
                SetNodeImage(this.SelectedNode, scobj);
            }
            
            if (aux is ADIF_Relation)
            {	
                ADIF_Relation scobj = (ADIF_Relation)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);
                SetNodeImage(this.SelectedNode, scobj);
            }
            
            if (aux is ADIF_Index)
            {	
                ADIF_Index scobj = (ADIF_Index)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);
                SetNodeImage(this.SelectedNode, scobj);
            }

            if (aux is ADIF_Indicator)
            {	
                ADIF_Indicator scobj = (ADIF_Indicator)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);
                SetNodeImage(this.SelectedNode, scobj);
            }

            if (aux is ADIF_Role)
            {	
                ADIF_Role scobj = (ADIF_Role)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);
                SetNodeImage(this.SelectedNode, scobj);
            }

            // Sub-commands live in the command's own SqlCommands list. A change to that list
            // recreates one child node per element, in list order.
            if (aux is ADIF_SqlCommand)
            {
                ADIF_SqlCommand scobj = (ADIF_SqlCommand)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);
                needUpadteTableUsage = true;

                if (e.Property.Name == "Name" || e.Property.Name == "IsActive")
                {
                    SetNodeImage(this.SelectedNode, scobj);
                }
                if (e.Property.Name == "SqlCommands") //Entries and Items are updated toghether
                {
                    node.Nodes.Clear();
                    for (int i = 0; i < scobj.SqlCommands.Count; i ++)
                        CreateSqlSubCommandNode(node, scobj.SqlCommands[i]);
                }
            }

            // A command group has no list of its own. Its children are the commands of the
            // enclosing command container, filtered by the group's Type through GetByType. For
            // example, a container holding commands of two types yields children only for those
            // matching scobj.Type.
            if (aux is ADIF_CommandGroup)
            {
                ADIF_CommandGroup scobj = (ADIF_CommandGroup)(this.SelectedNode.Tag);
                scheme = GetCurrentScheme(this.SelectedNode);
                needUpadteTableUsage = true;
                if (e.Property.Name == "SqlCommands") //Groups are updated toghether
                {
                    node.Nodes.Clear();
                    ADIF_ICommandContainer commandContainer = GetCurrentCommandContainer(node);
                    ADIF_SqlCommandArray subCommands = commandContainer.SqlCommands.GetByType(scobj.Type);
                    for (int i = 0; i < subCommands.Count; i++)
                        CreateSqlCommandNode(node, subCommands[i]);
                }
            }

            // A table usage entry sits two levels below its scheme (scheme node, usage node,
            // entry). If either parent is missing or the tag is not a scheme, scheme becomes null
            // and nothing is saved. Editing an entry never recomputes usage.
            if (aux is DatabaseTableUsageEntry tableUsageEntry)
            {
                scheme = this.SelectedNode.Parent?.Parent?.Tag as ADIF_Scheme;                
                SetTableUsageEntryNodeProperties(this.SelectedNode, tableUsageEntry);
            }

            //Save the scheme

            if (scheme != null)
            {
                // UpdateTableUsage runs first so the tree is rebuilt from fresh data. The code
                // expects the usage node to be the scheme node's first child. If that child's tag
                // is a DatabaseTablesUsage it is rebuilt in place; otherwise a new usage node is
                // created from scheme.TablesUsage.
                if(needUpadteTableUsage)
                {
                    TableUsageAnalyzer.UpdateTableUsage(scheme);
                    AlfaExplNode schemeNode = GetCurrentSchemeNode(node);
                    
                    if(schemeNode?.Nodes != null && schemeNode.Nodes.Count > 0)
                    {
                        var tableUsageNode = schemeNode.Nodes[0];
                        if(tableUsageNode.Tag is DatabaseTablesUsage usage)
                            // We already have database table usage entry in place, we can do a simple update
                            BuildTableUsageNode(tableUsageNode, usage);
                        else
                            // Table usage node does not exist, we need to create it.
                            CreateTableUsageNode(schemeNode, scheme.TablesUsage);

                    }
                }
                // The save happens for every change whose scheme could be resolved, whether or not
                // table usage was recomputed.
                Save(scheme);
            }

            if (this.SelectedNode != null)
                this.SelectedNode.EnsureVisible();
            PrepareTreeUpdate(this.SelectedNode, this.SelectedNode.Tag);
        }
        
        #region TorlafenViewController Members

        /// <summary>
        /// Each branch removes the object from the model collection that owns it, selects the
        /// parent node, and then removes the tree node. This moves the selection off the node
        /// before the node disappears. A tag that matches no branch changes nothing.
        /// </summary>
        private void CmDelete(PresentationEvent ev)
        {
            state.Clear();
            AlfaViewManager vm = ModelSource.ViewManager;
            
            try
            {
                AlfaExplNode currNode = this.SelectedNode;
                if (currNode == null) return;
                AlfaExplNode parentNode = currNode.Parent as AlfaExplNode;
                
                // Both owners are resolved up front. At the end, the import scheme is saved if it
                // is set, otherwise the export scheme. Branches set one of them to null when it
                // must not be saved again.
                ADIF_ImportScheme scheme = GetCurrentImportScheme(currNode);
                ADIF_ExportScheme exportScheme = GetCurrentExportScheme(currNode);

                // Only manually added usage entries are deleted here. The method returns silently
                // if the parent is not a usage list, if the grandparent is not a scheme, or if
                // RemoveEntry reports failure.
                if (currNode.Tag is DatabaseTableUsageEntry tableUsageEntry && tableUsageEntry.IsManualEntry)
                {
                    var manualEntry = ((DatabaseTableUsageEntry)tableUsageEntry);
                    var tables = parentNode.Tag as DatabaseTablesUsage;
                    if(tables == null)
                        return;

                    var scheme_ = parentNode.Parent?.Tag as ADIF_Scheme;
                    if(scheme_ == null)
                        return;

                    if(!tables.RemoveEntry(manualEntry))
                        return;

                    this.SelectNode(parentNode);
                    currNode.Remove();

                    // The scheme is saved here directly. Both scheme variables are then cleared so
                    // the save at the end does not run as well.
                    Save(scheme_);
                    //From the explorer tree we remove schemes only.
                    scheme = null;
                    exportScheme = null;
                } 
                else if (currNode.Tag is ADIF_ImportScheme)
                {
                    // The scheme is deleted through ADIF_SchemeManager by its Reference and then
                    // dropped from the in-memory schemes list. Clearing scheme afterwards keeps
                    // the final save from writing the deleted scheme back.
                    ADIF_SchemeManager.DeleteScheme(ModelSource, scheme.Reference);
                    schemes.RemoveObject(scheme);
                    this.SelectNode(parentNode);
                    currNode.Remove();


                    // Remove all groups without schemes
                    if(parentNode != null && parentNode.Nodes.Count == 0)
                    {
                        // The emptied parent is dropped and the selection moves to the explorer
                        // root, since the selected parent node no longer exists.
                        parentNode.Remove();
                        this.SelectNode(this.Explorer.RootNode);
                    }
                    
                    //From the explorer tree we remove schemes only.
                    scheme = null;
                }
                else if (currNode.Tag is ADIF_ExportScheme)
                {
                    ADIF_SchemeManager.DeleteScheme(ModelSource, exportScheme.Reference);
                    schemes.RemoveObject(exportScheme);
                    this.SelectNode(parentNode);
                    currNode.Remove();


                    // Remove all groups without schemes
                    if (parentNode != null && parentNode.Nodes.Count == 0)
                    {
                        parentNode.Remove();
                        this.SelectNode(this.Explorer.RootNode);
                    }

                    //From the explorer tree we remove schemes only.
                    exportScheme = null;
                }
                else if (currNode.Tag is ADIF_ImportSet)
                {
                    // Returns without change when the owning import scheme cannot be resolved. Any
                    // parent left empty is removed, whatever its tag.
                    var importItem = (ADIF_ImportSet)currNode.Tag;
                    if (scheme == null)
                        return;

                    scheme.Items.RemoveObject(importItem);
                    this.SelectNode(parentNode);
                    currNode.Remove();

                    // Remove all groups without schemes
                    if (parentNode != null && parentNode.Nodes.Count == 0)
                    {
                        parentNode.Remove();
                        this.SelectNode(this.Explorer.RootNode);
                    }
                }
                else if (currNode.Tag is ADIF_ImportEntry)
                {
                    var importEntry = (ADIF_ImportEntry)currNode.Tag;
                    
                    // An import entry belongs either to its parent import set's Entries or
                    // directly to the scheme's Items. Unlike the set branch, an emptied parent is
                    // removed only when it is a GROUP node.
                    if(currNode.Parent.Tag is ADIF_ImportSet)
                        ((ADIF_ImportSet)currNode.Parent.Tag).Entries.RemoveObject(importEntry);
                    else
                    {
                        if(scheme==null)
                            return;
                        scheme.Items.RemoveObject(importEntry);
                    }
                    this.SelectNode(parentNode);
                    currNode.Remove();

                    // Remove all groups without schemes
                    if (parentNode != null && parentNode.Nodes.Count == 0 && parentNode.Tag is string && GROUP.Equals(parentNode.Tag))
                    {
                        parentNode.Remove();
                        this.SelectNode(this.Explorer.RootNode);
                    }
                }
                else if (currNode.Tag is ADIF_WorkflowEntry)
                {
                    // Returns without change when no import scheme owns the workflow.
                    var plugin = (ADIF_WorkflowEntry)currNode.Tag;
                    if (scheme == null)
                        return;
                    
                    // The workflow is removed from the model and its node from the tree.
                    scheme.Workflows.RemoveObject(plugin);
                    this.SelectNode(parentNode);
                    currNode.Remove();
                }
                else if(currNode.Tag is ADIF_EventEntry)
                {
                    // The owning entry from GetCurrentEntry is cast to ADIF_ImportEntry, because
                    // events are removed from that type's Events list.
                    var entry = GetCurrentEntry(currNode);
                    var evenExp = (ADIF_EventEntry)currNode.Tag;
                    ((ADIF_ImportEntry)entry).Events.RemoveObject(evenExp);
                    this.SelectNode(parentNode);
                    currNode.Remove();
                }
                else if (currNode.Tag is ADIF_Attribute)
                {
                    var e = GetCurrentEntry(currNode);
                    var att = (ADIF_Attribute)currNode.Tag;
                    e.Attributes.RemoveObject(att);
                    this.SelectNode(parentNode);
                    currNode.Remove();
                }
                else if (currNode.Tag is ADIF_XmlAttribute)
                {
                    // An XML attribute is owned by the ADIF_Attribute of its parent node and is
                    // removed from that mapping's XmlAttributes.
                    var mapping = (ADIF_Attribute) currNode.Parent.Tag;
                    var xmlMapping = (ADIF_XmlAttribute)currNode.Tag;
                    mapping.XmlAttributes.Remove(xmlMapping);

                    this.SelectNode(parentNode);
                    currNode.Remove();
                }
                else if (currNode.Tag is ADIF_Relation)
                {
                    // Relations, indexes, indicators and roles are all removed from the import
                    // entry returned by GetCurrentImportEntry.
                    var importEntry = GetCurrentImportEntry(currNode);
                    var rel = (ADIF_Relation)currNode.Tag;
                    ((ADIF_Entry)importEntry).Relations.RemoveObject(rel);
                    this.SelectNode(parentNode);
                    currNode.Remove();
                }
                else if (currNode.Tag is ADIF_Index)
                {
                    var importEntry = GetCurrentImportEntry(currNode);
                    var index = (ADIF_Index)currNode.Tag;
                    ((ADIF_Entry)importEntry).Indexes.RemoveObject(index);
                    this.SelectNode(parentNode);
                    currNode.Remove();
                }
                else if (currNode.Tag is ADIF_Indicator)
                {
                    var importEntry = GetCurrentImportEntry(currNode);
                    ADIF_Indicator indicator = (ADIF_Indicator)currNode.Tag;
                    importEntry.Indicators.RemoveObject(indicator);
                    this.SelectNode(parentNode);
                    currNode.Remove();
                }
                else if (currNode.Tag is ADIF_Role)
                {
                    var importEntry = GetCurrentImportEntry(currNode);
                    ADIF_Role role = (ADIF_Role)currNode.Tag;
                    importEntry.Roles.RemoveObject(role);
                    this.SelectNode(parentNode);
                    currNode.Remove();
                }
                else if (currNode.Tag is ADIF_SqlCommand)
                {
                    // A nested sub-command is removed from its parent command's SqlCommands. A
                    // top-level command is removed from the enclosing command container found by
                    // GetCurrentCommandContainer.
                    if (currNode.Parent.Tag is ADIF_SqlCommand)
                    {
                        ADIF_SqlCommand parentCommand = (ADIF_SqlCommand)currNode.Parent.Tag;
                        parentCommand.SqlCommands.RemoveObject(currNode.Tag);
                    }
                    else
                    {
                        ADIF_ICommandContainer commandContainer = GetCurrentCommandContainer(currNode);
                        commandContainer.SqlCommands.RemoveObject(currNode.Tag);
                    }
                    
                    this.SelectNode(parentNode);
                    currNode.Remove();
                }
                else if (currNode.Tag is ADIF_ExportSet)
                {
                    var item = (ADIF_ExportSet)currNode.Tag;
                    // Returns without change when no export scheme owns the set. Any parent left
                    // empty is removed.
                    if (exportScheme==null)
                        return;

                    exportScheme.Items.RemoveObject(item);
                    this.SelectNode(parentNode);
                    currNode.Remove();

                    // Remove all groups without schemes
                    if (parentNode != null && parentNode.Nodes.Count == 0)
                    {
                        parentNode.Remove();
                        this.SelectNode(this.Explorer.RootNode);

                    }

                }
                else if (currNode.Tag is ADIF_ExportEntry)
                {
                    var i = (ADIF_ExportEntry)currNode.Tag;
                    // Export entries mirror import entries: they are removed from the parent
                    // export set or from the export scheme's Items, and an emptied parent is
                    // removed only when it is a GROUP node.
                    if(currNode.Parent.Tag is ADIF_ExportSet)
                        ((ADIF_ExportSet)currNode.Parent.Tag).Entries.RemoveObject(i);
                    else
                    {
                        if(exportScheme==null)
                            return;
                        exportScheme.Items.RemoveObject(i);
                    }
                    
                    this.SelectNode(parentNode);
                    currNode.Remove();

                    // Remove all groups without entries
                    if (parentNode != null && parentNode.Nodes.Count == 0 && parentNode.Tag is string && GROUP.Equals(parentNode.Tag))
                    {
                        parentNode.Remove();
                        this.SelectNode(this.Explorer.RootNode);
                    }
                }

                // Nothing is saved when neither scheme is set, for example after a whole scheme
                // was deleted.
                if (scheme != null)
                    Save(scheme);
                else if (exportScheme != null)
                    Save(exportScheme);
            }
            catch (Exception ex)
            {
                // Model and tree changes made before the exception are not undone here; the error
                // is only recorded in state.
                state.SetError(ex);
            }
        }

        void CmCut(PresentationEvent ev)
        {
            // Cut copies first so the clipboard already holds the XML before the node is deleted;
            // if the copy fails, the node is kept.
            string previousClipboard = ms.ExpandManager.Clipboard;
            ms.ExpandManager.Clipboard = "";
            CmCopy(ev);
            if (string.IsNullOrEmpty(ms.ExpandManager.Clipboard))
            {
                ms.ExpandManager.Clipboard = previousClipboard;
                return;
            }
            CmDelete(ev);
        }

        /// <summary>
        /// The selection is written as one XML document with an "ADIF" root element. The clipboard
        /// is assigned only after the whole document has been produced, so a failure leaves the
        /// clipboard's previous content in place.
        /// </summary>
        void CmCopy(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null || node.Tag == null)
                    return;


                string xml = "";
                using (MemoryStream memoryStream = new MemoryStream())
                using (AlfaXmlWriter writer = new AlfaXmlWriter(memoryStream,Encoding.UTF8))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("ADIF"); //root tag         

                    // At the root node, every scheme is written in list order. Otherwise only the
                    // tag is written, provided it implements IAlfaXmlSerializable.
                    if (node == this.adifRoot)
                    {
                        // Copy all schemes
                        for (int i = 0; i < schemes.Count; i++)
                            schemes[i].WriteXml(writer);
                    }
                    else if (node.Tag is IAlfaXmlSerializable)
                        ((IAlfaXmlSerializable)node.Tag).WriteXml(writer);

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    // Flushing pushes the writer's buffered output into memoryStream, and
                    // rewinding to position 0 lets the reader read the document from its start.
                    writer.Flush();

                    memoryStream.Position = 0;
                    using (StreamReader  sr = new StreamReader(memoryStream,Encoding.UTF8))
                    {
                        xml = sr.ReadToEnd();
                    }
                }
                ms.ExpandManager.Clipboard = xml;
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// The clipboard text is encoded back into a UTF-8 stream and parsed with XmlTextReader.
        /// Each check below returns after dispatching, so the first matching node type wins. The
        /// child-of-entry check comes after the attribute, relation, index and command checks, so
        /// those types keep their own handlers even when they sit under an entry. A node matching
        /// none of the checks pastes nothing and shows no message.
        /// </summary>
        void CmPaste(PresentationEvent ev)
        {
            state.Clear();
            AlfaExplNode aNode = this.SelectedNode;
            if (aNode == null)
                return;

            string xml = ms.ExpandManager.Clipboard;
            // Whitespace-only text counts as empty, and the translated info message is shown
            // instead of an error.
            if (string.IsNullOrWhiteSpace(xml))
            {
                state.InfoMessage=Tr.Translate("Clipboard is empty");
                return;
            }
            
            MemoryStream istream = null;
            try
            {

                istream = new MemoryStream(1024);
                // The writer is not disposed, because disposing a StreamWriter also closes
                // istream, which the reader still needs; istream is closed in the finally block.
                StreamWriter writer = new StreamWriter(istream, Encoding.UTF8);
                writer.Write(xml);
                writer.Flush();
                istream.Position = 0;

                XmlTextReader reader = new XmlTextReader(istream);
                // With no resolver, the reader does not fetch external entities or DTDs referenced
                // by the pasted text.
                reader.XmlResolver = null;
                // Only the root node or a GROUP node can receive whole schemes.
                if(aNode == this.adifRoot || (aNode.Tag is string && GROUP.Equals(aNode.Tag)))
                {
                    PasteInRootOrGroup(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_ImportScheme)
                {
                    PasteInImportScheme(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_ImportSet)
                {
                    PasteInImportSource(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_ImportEntry)
                {
                    PasteInImportEntry(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_Attribute)
                {
                    PasteInAttribute(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_Relation)
                {
                    PasteInRelation(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_Index)
                {
                    PasteInIndex(reader, aNode);
                    return;
                }
                if(aNode.Tag is ADIF_CommandGroup)
                { 
                    PasteInSqlCommandGroup(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_SqlCommand)
                {
                    PasteInSqlCommand(reader, aNode);
                    return;
                }
                if (aNode.Parent != null && aNode.Parent.Tag is ADIF_Entry)
                {
                    PasteInEntryGroup(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_WorkflowEntry)
                {
                    PasteInWorkflowEntry(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_EventEntry)
                {
                    PasteInEventEntry(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_ExportScheme)
                {
                    PasteInExportScheme(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_ExportSet)
                {
                    PasteInExportSource(reader, aNode);
                    return;
                }
                if (aNode.Tag is ADIF_ExportEntry)
                {
                    PasteInExportEntry(reader, aNode);
                    return;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is AlfaSolutionException))
                {
                    // All paste failures are reported as TorlafenSolutionException.
                    ex = new AlfaSolutionException(ex);
                }
                state.SetError(ex);
                
            }
            finally
            {
                // Runs on every path, including each early return after dispatching and the error
                // path.
                if (istream != null)
                    istream.Close();
            }
        }

        /// <summary>
        /// Reads forward until the first ADIF_ImportScheme or ADIF_ExportScheme element and pastes
        /// only that one. Other elements, such as the ADIF root, are skipped, so a clipboard copied
        /// from the root pastes just its first scheme.
        /// </summary>
        private void PasteInRootOrGroup(XmlReader reader, AlfaExplNode aNode)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                            if (reader.Name == "ADIF_ImportScheme" || reader.Name == "ADIF_ExportScheme" )
                            {
                                ADIF_Scheme o = ADIF_Scheme.CreateScheme(reader.Name);
                                o.ReadXml(reader);
                                // In expand mode the pasted scheme is forced to read-write and
                                // visible, and PropagateAccessibility passes this on to its
                                // contents.
                                if (ms.ExpandManager.IsExpand)
                                {
                                    o.Accessibility = AlfaAccessibility.ReadWrite;
                                    o.Visibility = Visibility.Visible;
                                    if (o is ADIF_ImportScheme)
                                        ((ADIF_ImportScheme)o).PropagateAccessibility();
                                    else if (o is ADIF_ExportScheme)
                                        ((ADIF_ExportScheme)o).PropagateAccessibility();
                                }
                                // The name is made unique against the loaded schemes and the
                                // Reference is reset to AlfaReference.Empty, so the copy does not
                                // share the source scheme's reference.
                                o.Name = schemes.GetUniqueName(o.Name);
                                o.Reference = AlfaReference.Empty;
                                // Pasting onto a GROUP node puts the scheme into that group,
                                // taking the group name from the node's text.
                                if (aNode.Tag is string && GROUP.Equals(aNode.Tag))
                                    o.Group = aNode.Text;
                                // The scheme is saved before it is added to schemes and given a
                                // tree node. If Save throws, CmPaste's catch reports the error and
                                // the scheme is neither listed nor shown.
                                Save(o);
                                schemes.Add(o);
                                this.CreateSchemeNode(o);
                                PrepareTreeUpdate(aNode, o);
                                return;
                            }
                        break;
                }
            }
        }

        #endregion
    }
    #endregion
}
