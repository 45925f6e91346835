/*
 * Builds and holds a graph of nodes for repository instances. Execute loads the instances named by
 * a reference list and makes one node for each distinct instance. It fills the node's display
 * values from the class entry and passes the entry's child properties to the node's own Execute.
 * Class entries come from AddClassEntry; a class without its own entry copies the entry of the
 * first parent in its GetAllParents path that has one. The net is written to and read from an
 * AlfaBuffer: nodes are numbered just before writing, and links are rewired by id after reading.
 */
using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
    /// <summary> Datanet is the special structure aimed to load and store
    /// a subnet of object network selected from repository.
    /// </summary>
    public class AlfaDataNet
    {
        /// <summary>
        /// Model source for class lookups and value reads; Execute overwrites it, but GetFromBuffer
        /// and the fallback in GetNodeEntry use whatever is already set.
        /// </summary>
        internal AlfaModelSource ms;
        /// <summary>
        /// Written first and read first in the buffer format; apart from the property, nothing in
        /// this class reads it.
        /// </summary>
        internal bool bIgnoreRights;
        /// <summary>
        /// Nodes in insertion order; a node's position here decides the Id it gets in
        /// EnumerateNodes.
        /// </summary>
        internal AlfaDataNetNodeArray nodes = new AlfaDataNetNodeArray();
        /// <summary>
        /// Untyped list of AlfaDataNodeEntry items; it can grow during GetNodeEntry when an
        /// inherited entry is cached.
        /// </summary>
        internal ArrayList entries = new ArrayList();
        
        public AlfaDataNet() {}

        
        public AlfaModelSource ModelSource
        {
            get { return ms; }
            set { ms = value; }
        }

        public bool IgnoreRights
        {
            get { return bIgnoreRights; }
            set { bIgnoreRights = value; }
        }

        public int Count
        {
            get { return nodes.Count; }
        }

        public AlfaDataNetNodeArray Nodes
        {
            get { return nodes; }
        }

        public AlfaDataNetNode this[int index]
        {
            get 
            {
                // Checks against the node count and throws with a translated message instead of
                // letting the array index fail.
                if (index < 0 || index >= nodes.Count)
                {
                    throw new IndexOutOfRangeException(Tr.Translate("The index is out of range in AlfaDataNet."));
				}
				else
                {
					return nodes[index];
				}
            }
        }

        /// <summary>
        /// Leaves the model source and the rights flag as they are.
        /// </summary>
        public void Clear()
        {
            entries.Clear();
            nodes.Clear();
        }

        public void AddClassEntry(string aClassName, string aChildProps, string aShowProps)
        {
            AlfaDataNodeEntry entry = new AlfaDataNodeEntry(aClassName,aChildProps,aShowProps);
            this.entries.Add(entry);
        }

        /// <summary>
        /// An exact class-name match wins first; only then are the class's parents searched, which
        /// needs ms to be set.
        /// </summary>
        public AlfaDataNodeEntry GetNodeEntry(string aClassName)
        {
            for (int i=0;i<entries.Count;i++)
            {
                AlfaDataNodeEntry entry = (AlfaDataNodeEntry)entries[i]; 
                if (entry.className == aClassName)
                {
                    return entry;
                }
            }
            AlfaClass cls = ms.FindClassByName(aClassName);
            if (cls != null)
            {
                AlfaClassArray classPath = new AlfaClassArray();
                cls.GetAllParents(classPath);
                // Starts at index 1, so the first element of the path is never matched; the first
                // later element that has an entry wins, even if further ones also have entries.
                for (int i=1;i<classPath.Count;i++)
                {
                    for (int j=0;j<this.entries.Count;j++)
                    {
                        AlfaDataNodeEntry entry = (AlfaDataNodeEntry)entries[j];
                        if (entry.className == classPath[i].Name)
                        {
                            // The cloned entry is renamed and appended, so the next call for this
                            // class returns it from the exact-match loop.
                            AlfaDataNodeEntry newEntry = new AlfaDataNodeEntry(entry);
                            newEntry.className = aClassName;
                            entries.Add(newEntry); 
                            return newEntry;
                        }
                    }
                }
            }
            // Reached when the class is unknown to the model source or no parent in its path has
            // an entry.
            return null;
        }
        
        public void Execute(AlfaModelSource aMS, AlfaRefArray refs)
        {
            ms = aMS;
            int i;
            // Resolves each entry's value types first, because the loop below reads
            // entry.valueTypes[j] in step with showProps[j].
            for (i=0;i<this.entries.Count;i++)
            {
                ((AlfaDataNodeEntry)entries[i]).GetValueTypes(ms);
            }

            AlfaInstRefArray irs = new AlfaInstRefArray(refs);
            ms.GetInstances(irs);

            for (i=0;i<irs.Count;i++)
            {   
                AlfaInstance inst = irs[i].Instance;
                if (inst != null)
                {
                    // A reference that repeats in refs, or that already has a node, is skipped, so
                    // each instance gets at most one node.
                    AlfaDataNetNode node = this.nodes.FindNode(inst.Reference);
                    if (node == null)
                    {
                        node = new AlfaDataNetNode(inst.Reference);
                        node.net = this;
                        node.className = inst.Class.Name;
                        // The node is added before the entry lookup, so a class with no entry
                        // still gets a node, but with no values and no child expansion.
                        nodes.Add(node);
                        AlfaDataNodeEntry entry = this.GetNodeEntry(inst.Class.Name);
                        if (entry != null)
                        {
                            AlfaStrArray sps = entry.showProps;
                            for (int j=0;j<sps.Count;j++)
                            {
                                // These two names are pseudo-properties that take the class name
                                // or caption instead of a property path.
                                if (sps[j] == "<ClassName>")
                                {
                                    node.Values.Add(new AlfaStrValue(inst.Class.Name));
                                }
                                else if (sps[j] == "<ClassCaption>")
                                {
                                    node.Values.Add(new AlfaStrValue(inst.Class.Caption));
                                }
                                else
                                { 
                                    AlfaValue value = ms.GetPathValueEx(inst,sps[j],entry.valueTypes[j]);
                                    if (value != null)
                                    {
                                        node.Values.Add(value.GetCopy());
                                    }
                                    else
                                    {
                                        // An empty string value keeps Values aligned with
                                        // showProps, so value j always belongs to column j, as
                                        // GetColIndex expects.
                                        node.Values.Add(new AlfaStrValue());
                                    }
                                }
                            }
                            // Runs only for a newly made node whose class has an entry.
                            node.Execute(this, inst, entry.childProps);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write order: rights flag, entry count, entries, node count, nodes. GetFromBuffer reads
        /// them back in this order.
        /// </summary>
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(bIgnoreRights);
            int count = entries.Count;
            aBuffer.Put(count);
            int i;
            for (i=0;i<count;i++)
            {
                ((AlfaDataNodeEntry)entries[i]).PutIntoBuffer(aBuffer);
            }
            // Renumbers the nodes just before writing, so ids follow the current positions even
            // after removals.
            this.EnumerateNodes();
            count = this.nodes.Count;
            aBuffer.Put(count);
            for (i=0;i<count;i++)
            {
                nodes[i].PutIntoBuffer(aBuffer);
            }
        }

        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            bIgnoreRights = aBuffer.GetBoolean();
            // Clears after reading the flag; Clear does not touch the flag, so the value just read
            // stays.
            this.Clear();
            int count = aBuffer.GetInt();
            for (int i=0;i<count;i++)
            {
                AlfaDataNodeEntry aEntry = new AlfaDataNodeEntry();
                aEntry.GetFromBuffer(aBuffer);
                // Uses the model source already set on this net, because the buffer carries none.
                aEntry.GetValueTypes(ms);
                entries.Add(aEntry);
            }
            count = aBuffer.GetInt();
            for (int i=0;i<count;i++)
            {
                AlfaDataNetNode aParent = new AlfaDataNetNode();
                aParent.net = this;
                aParent.GetFromBuffer(aBuffer);
                nodes.Add(aParent);
            }
            // Rewires links only after every node is loaded, since a link can point to a node that
            // comes later in the buffer.
            RescanNodes();
        }

        /// <summary>
        /// Ids are 1-based positions: three nodes get 1, 2 and 3.
        /// </summary>
        internal void EnumerateNodes()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].Id = i + 1;
            }
        }

        /// <summary>
        /// For each output link, searches all nodes for id equal to toId, sets the link's target
        /// and adds the link to that node's inputs. Inputs are appended to, not reset, so each call
        /// adds the links again.
        /// </summary>
        internal void RescanNodes()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                AlfaDataNetNode rootNode = nodes[i];
                if (rootNode.outputs != null)
                {
                    for (int j = 0; j < rootNode.outputs.Count; j++)
                    {
                        AlfaDataNetLink aLink = rootNode.outputs[j];
                        bool isFound = false;
                        for (int k = 0; k < this.nodes.Count; k++)
                        {
                            AlfaDataNetNode node = nodes[k];
                            if (node.id == aLink.toId)
                            {
                                aLink.to = node;
                                // Inputs lists are created only when a node first receives a link.
                                if (node.inputs == null)
                                {
                                    node.inputs = new AlfaDataNetLinkArray();
                                }
                                node.inputs.Add(aLink);
                                isFound = true;
                                break;
                            }
                        }
                        // A link whose target id matches no node stops the whole rescan with an
                        // exception.
                        if (!isFound)
                        {
                            throw new AlfaCoreException(Tr.Translate("Cannot build the link in DataNet."));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the position of the column name in the node's class entry, or -1 when the class
        /// has no entry; the lookup may create and cache an inherited entry.
        /// </summary>
        public int GetColIndex(AlfaDataNetNode aNode, string aColName)
        {
            AlfaDataNodeEntry entry = this.GetNodeEntry(aNode.className);
            if (entry != null)
            {
                return entry.ShowProperties.IndexOf(aColName);
            }
            return -1;
        }

        public AlfaRefArray GetNodeReferences()
        {
            AlfaRefArray res = new AlfaRefArray();
            for (int i = 0; i < this.nodes.Count; i++)
            {
                res.Add(this.nodes[i].Reference);
            }
            return res;
        }

        /// <summary>
        /// Removes the node and detaches its links from the nodes at their other ends; the node's
        /// own inputs and outputs lists are left as they are.
        /// </summary>
        public void RemoveNode(AlfaDataNetNode aNode)
        {
            nodes.RemoveObject(aNode);
            if (aNode.inputs != null)
            {
                for (int i = 0; i < aNode.inputs.Count; i++)
                {
                    AlfaDataNetLink link = aNode.inputs[i];
                    link.from.outputs.RemoveObject(link);
                }
            }
            if (aNode.outputs != null)
            {
                for (int i = 0; i < aNode.outputs.Count; i++)
                {
                    AlfaDataNetLink link = aNode.outputs[i];
                    link.to.inputs.RemoveObject(link);
                }
            }
        }

        /// <summary>
        /// Links are gathered only from outputs lists, so each link is taken from its source node.
        /// </summary>
        public AlfaDataNetLinkArray GetAllLinks()
        {
            AlfaDataNetLinkArray array = new AlfaDataNetLinkArray();
            for (int i = 0; i < this.nodes.Count; i++)
            {
                AlfaDataNetNode node = nodes[i];
                if (node.outputs != null)
                {
                    for (int j = 0; j < node.outputs.Count; j++)
                    {
                        array.Add(node.outputs[j]);
                    }
                }
            }
            return array;
        }

        /// <summary>
        /// Same as GetAllLinks, but keeps only links whose PropName equals the given name exactly.
        /// </summary>
        public AlfaDataNetLinkArray GetAllLinks(string aPropName)
        {
            AlfaDataNetLinkArray array = new AlfaDataNetLinkArray();
            for (int i = 0; i < this.nodes.Count; i++)
            {
                AlfaDataNetNode node = nodes[i];
                if (node.outputs != null)
                {
                    for (int j = 0; j < node.outputs.Count; j++)
                    {
                        if (node.outputs[j].PropName == aPropName)
                        {
                            array.Add(node.outputs[j]);
                        }
                    }
                }
            }
            return array;
        }

        /// <summary>
        /// Detaches the link from both ends; its from and to nodes must already have outputs and
        /// inputs lists.
        /// </summary>
        public void RemoveLink(AlfaDataNetLink link)
        {
            link.from.outputs.RemoveObject(link);
            link.to.inputs.RemoveObject(link);
        }
    }
}
