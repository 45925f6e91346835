/*
 * A node of a directed data network that stands for one instance reference and holds its display
 * values in the inherited value array. It connects to other nodes through named links, each kept
 * in both endpoints' lists. Execute grows the network outward. For each child property path it
 * resolves the referenced instances and links to nodes already in the net or creates new ones. New
 * nodes get values from their class entry's show properties, and Execute recurses with that
 * entry's child properties. Traversal helpers collect reachable nodes and detect loops, and
 * PutIntoBuffer/GetFromBuffer write and read a node with its outgoing links.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaDataNetNode : AlfaDataValueGetter
	{	
		internal string className="";
		internal AlfaReference reference = new AlfaReference();
		internal AlfaDataNet net;
		/// <summary>
		/// Inputs and outputs stay null until a link is added, so every reader checks for null.
		/// Each link sits in the source's outputs and in the target's inputs.
		/// </summary>
		internal AlfaDataNetLinkArray inputs;
		internal AlfaDataNetLinkArray outputs;
		internal object tag;
		internal int id;
		internal AccessRights rights = AccessRights.None;

	
		public AlfaDataNetNode()
		{	
		}
		public AlfaDataNetNode(AlfaReference aRef)
		{	
			reference = aRef;
		}
		public AlfaDataNetNode(AlfaReference aRef, AlfaValArray aVals)
		{	
			reference = aRef;
			this.values = aVals;
		}
		public object Tag
		{
			get { return tag;}
			set { tag = value;}
		}
		public int Id
		{
			get { return id;}
			set { id = value;}
		}
		public AlfaReference Reference
		{
			get { return reference;}
		}
		public string ClassName
		{
			get { return className;}
		}
		public AlfaDataNetLinkArray Inputs
		{
			get 
			{
				return inputs;
			}
		}
		public AlfaDataNetLinkArray Outputs
		{
			get 
			{
				return outputs;
			}
		}
		public AccessRights Rights
		{
			get { return rights;}
		}
		public AlfaDataNetNodeArray OutputNodes
		{
			get
			{
				AlfaDataNetNodeArray toNodes= new AlfaDataNetNodeArray();
				if(outputs == null) return toNodes;				
				for(int i=0; i<outputs.Count; i++)
				{
					AlfaDataNetLink link = outputs[i];
					// A target is added only when IndexOf with its reference returns -1. This
					// works with Equals below, which matches a node against a reference, so a node
					// reached by several links is listed once.
					if(toNodes.IndexOf(link.to.reference) == -1)
						toNodes.Add(link.To);
				}
				return toNodes;
			}
		}
		public AlfaDataNetNodeArray InputsNodes
		{
			get
			{
				AlfaDataNetNodeArray fromNodes= new AlfaDataNetNodeArray();
				if(inputs == null) return fromNodes;
				for(int i=0; i<inputs.Count; i++)
				{
					AlfaDataNetLink link = inputs[i];
					if(fromNodes.IndexOf(link.from.reference) == -1)
						fromNodes.Add(link.From);
				}
				return fromNodes;
			}
		}
		/// <summary>
		/// A node equals itself, or any TorlafenReference equal to its own reference. Another node
		/// object compares as false.
		/// </summary>
		public override bool  Equals(object anObj)
		{
			// Accepting an AlfaReference lets list lookups by reference find the node.
			if(anObj == this) return true;
			if(anObj is AlfaReference)
				return Reference.Equals((AlfaReference)anObj);
			return false;
		}
		public override int GetHashCode()
		{
			// Hashes the reference so the hash code agrees with Equals on references.
			return Reference.GetHashCode();
		}

		public AlfaValue this[int index]
		{
			get
			{
				// An index out of range throws, while an undefined value comes back as null rather
				// than as the value object.
				if(values == null || index < 0 || index >= values.Count)
					throw new IndexOutOfRangeException(Tr.Translate("The index is out of range in AlfaDataNet."));
				if(!values[index].Defined())
					return null;
				return values[index];
			}
		}
		public AlfaValue this[string aName]
		{
			get
			{
				// The column index comes from the owning net, so net must be set; Execute sets it
				// on the nodes it creates.
				int index = GetValueIndex(aName);							
				return values[index];
			}
		}
		
		/// <summary>
		/// Creates a fresh target node whose only input is the new link. It does not add the node
		/// to any net.
		/// </summary>
		public AlfaDataNetNode CreateOutputNode(AlfaReference aRef, string aPropName)
		{
			AlfaDataNetLink link= new AlfaDataNetLink(aPropName);
			if(outputs == null)
				outputs = new AlfaDataNetLinkArray();
			outputs.Add(link);
			AlfaDataNetNode toNode = new AlfaDataNetNode(aRef);
			link.From = this;
			link.To = toNode;
			// The new node has no links yet, so its input list is created here.
			toNode.inputs = new AlfaDataNetLinkArray();
			toNode.inputs.Add(link);
			return toNode;
		}
		public void CreateOutputLink(AlfaDataNetNode toNode, string aPropName)
		{
			AlfaDataNetLink link= new AlfaDataNetLink(aPropName);
			if(outputs == null)
				outputs = new AlfaDataNetLinkArray();
			outputs.Add(link);
			link.From = this;
			link.To = toNode;
			if(toNode.inputs == null)
				toNode.inputs = new AlfaDataNetLinkArray();
			toNode.inputs.Add(link);
		}
		internal void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			// The write order must match GetFromBuffer: class name, id, reference, rights as a
			// byte, values, link count, then the links.
			aBuffer.Put(className);	
			aBuffer.Put(id);
			reference.PutIntoBuffer(aBuffer);
			aBuffer.Put((byte)rights);
			values.PutIntoBuffer(aBuffer);
			int outCount = 0;
			if(outputs != null)
				outCount = outputs.Count;
			aBuffer.Put(outCount);
			for(int i=0; i<outCount; i++)
			{
				outputs[i].PutIntoBuffer(aBuffer);
			}
		}
		internal void GetFromBuffer(AlfaBuffer aBuffer)
		{
			className = aBuffer.GetString();
			id = aBuffer.GetInt();
			reference.GetFromBuffer(aBuffer);
			rights = (AccessRights)aBuffer.GetByte();
			values.GetFromBuffer(aBuffer);
			int linkCount = aBuffer.GetInt();
			// With zero links, outputs is left as it was.
			if(linkCount > 0)
				outputs = new AlfaDataNetLinkArray(linkCount);
			for(int i=0; i<linkCount; i++)
			{
				AlfaDataNetLink link = new AlfaDataNetLink();
				link.GetFromBuffer(aBuffer);
				// Only the source side is restored. To stays null, the target's inputs are not
				// rebuilt here, and only toId identifies the target.
				link.from = this; 
				outputs.Add(link);
			}
		}
		/// <summary>
		/// Joins only defined values with single spaces, and skipped values leave no gap. Example:
		/// values A, undefined, B give "A B".
		/// </summary>
		internal string Image()
		{
			string strImg="";
			int count=0;
			for(int i=0; i<values.Count; i++)
			{
				if(values[i].Defined())
				{
					if(count > 0)
						strImg += " ";
					strImg += values[i].ToString();
					count++;
				}
			}
			return strImg;
		}
		internal string Image(AlfaIntArray indexes)
		{
			string strImg="";
			for(int i=0; i<indexes.Count; i++)
			{
				if(i>0)
					strImg += ", ";
				// Every listed index contributes, with "?" for an undefined value. Example:
				// indexes [0,1] with value 1 undefined give "A, ?".
				if(values[indexes[i]].Defined())
					strImg += values[indexes[i]].ToString();
				else
					strImg += "?";
			}
			return strImg;
		}
		internal string Image(AlfaIntArray indexes, string aSep)
		{
			string strImg="";
			for(int i=0; i<indexes.Count; i++)
			{
				if(i>0)
					strImg += aSep;
				if(values[indexes[i]].Defined())
					strImg += values[indexes[i]].ToString();
				else
					strImg += "?";
			}
			return strImg;
		}
		public override string ToString()
		{
			return Image();
		}
		public string GetImage(string aSep)
		{
			string strImg="";
			int count=0;
			for(int i=0; i<values.Count; i++)
			{
				if(values[i].Defined())
				{
					if(count > 0)
						strImg += aSep;
					strImg += values[i].ToString();
					count++;
				}
			}
			return strImg;
		}
		/// <summary>
		/// Check for loops and complete cycles.
		/// </summary>
		public void  CheckLoops()
		{
			// Seeding the list with this node makes a link back to the start count as a loop.
			AlfaDataNetNodeArray tmp= new AlfaDataNetNodeArray();
			tmp.Add(this);
			this.GetAllOutputNodes(tmp, "", true);
		}
		/// <summary>
		///  Check for loops and complete cycles.
		/// </summary>
		/// <param name="aPropName">property name</param>
		public void CheckLoops(string aPropName)
		{
			AlfaDataNetNodeArray tmp= new AlfaDataNetNodeArray();
			tmp.Add(this);
			this.GetAllOutputNodes(tmp, aPropName, true);
		}
		/// <summary>
		/// Check for loops and get an TorlafenDataNetNodeArray with all nodes reached by the outputs links.
		/// </summary>
		/// <param name="bCheckLoops">True if loops have to be checked.</param>
		public AlfaDataNetNodeArray GetAllOutputNodes(bool bCheckLoops)
		{
			AlfaDataNetNodeArray tmp= new AlfaDataNetNodeArray();
			this.GetAllOutputNodes(tmp, "", bCheckLoops);
			return tmp;
		}
		/// <summary>
		/// Check for loops and get an TorlafenDataNetNodeArray with all nodes reached by the link outputs identified by the property name
		/// </summary>
		/// <param name="aPropName">link property name</param>
		/// <param name="bCheckLoops">True if loops have to be checked.</param>
		public AlfaDataNetNodeArray GetAllOutputNodes(string aPropName, bool bCheckLoops)
		{
			AlfaDataNetNodeArray tmp= new AlfaDataNetNodeArray();
			this.GetAllOutputNodes(tmp, aPropName, bCheckLoops);
			return tmp;
		}
		/// <summary>
		/// Check for loops and get all nodes connected by the outpus node recursively.
		/// </summary>
		/// <param name="tmp">Conains the nodes analized.</param>
		/// <param name="aPropName">Link property name.</param>
		/// <param name="bCheckLoops">True if loops have to be checked.</param>
		private void GetAllOutputNodes(AlfaDataNetNodeArray tmp, string aPropName, bool bCheckLoops)
		{
			if(outputs == null) return;
			for(int i=0; i<outputs.Count; i++)
			{
				AlfaDataNetLink link = outputs[i];
				// An empty property name follows every link; otherwise only links with that name
				// are followed.
				if(aPropName != "" && link.PropName != aPropName)
					continue;				
				AlfaDataNetNode toNode = link.To;
				// Any node already in the list counts as a loop. With checking on, even two
				// separate paths reaching the same node throw. With checking off the node is
				// skipped, which also stops the recursion from revisiting nodes.
				int index = tmp.IndexOfObject(toNode);
				if(index != -1)
				{
					if(bCheckLoops)
						throw new AlfaCoreException(Tr.Translate("Loop has been detected in the data network."));
					continue;
				}
				else
				{
					tmp.Add(toNode);
					toNode.GetAllOutputNodes(tmp, aPropName, bCheckLoops);
				}
			}
		}
		public AlfaDataNetNodeArray GetOutputNodes(string aPropName)
		{
			AlfaDataNetNodeArray nodes= new AlfaDataNetNodeArray();
			if(outputs == null) return nodes;
			for(int i=0; i<outputs.Count; i++)
			{
				AlfaDataNetLink link = outputs[i];
				// Matches the name exactly, so an empty name selects only links with an empty
				// name, unlike GetAllOutputNodes.
				if(link.propName == aPropName)
					nodes.Add(link.to);
			}
			return nodes;
		}
		public AlfaDataNetNodeArray GetInputNodes(string aPropName)
		{
			AlfaDataNetNodeArray nodes= new AlfaDataNetNodeArray();
			if(inputs == null) return nodes;
			for(int i=0; i<inputs.Count; i++)
			{
				AlfaDataNetLink link = inputs[i];
				if(link.propName == aPropName)
					nodes.Add(link.from);
			}
			return nodes;
		}
		public bool HasOutput(string aPropName)
		{
			if(outputs == null) return false;
			for(int i=0; i<outputs.Count; i++)
			{
				if(outputs[i].propName == aPropName) return true;
			}
			return false;
		}
		public bool HasInput(string aPropName)
		{
			if(inputs == null) return false;
			for(int i=0; i<inputs.Count; i++)
			{
				if(inputs[i].propName == aPropName) return true;
			}
			return false;
		}
		public void RemoveOutput(AlfaDataNetLink aLink)
		{
			if(outputs == null) return;
			for(int i=0; i<outputs.Count; i++)
			{
				AlfaDataNetLink link= outputs[i];
				if(link == aLink)
				{
					// Removing the link at both ends keeps the two lists consistent; the loop
					// stops after the first match.
					link.to.inputs.RemoveObject(link);
					outputs.RemoveObject(link);
					break;
				}
			}
		}
		public void RemoveInput(AlfaDataNetLink aLink)
		{
			if(inputs == null) return;
			for(int i=0; i<inputs.Count; i++)
			{
				AlfaDataNetLink link= inputs[i];
				if(link == aLink)
				{
					link.from.outputs.RemoveObject(link);
					inputs.RemoveObject(link);
					break;
				}
			}
		}
		public void RemoveOutputs(string aPropName)
		{
			if(outputs == null) return;
			// Iterating backwards keeps the indexes of links not yet visited valid while links are
			// removed.
			for(int i=outputs.Count-1; i>=0; i--)
			{
				AlfaDataNetLink link= outputs[i];
				if(link.PropName == aPropName)
				{
					link.to.inputs.RemoveObject(link);
					outputs.RemoveObject(link);
				}
			}
		}
		public void RemoveInputs(string aPropName)
		{
			if(inputs == null) return;
			for(int i=inputs.Count-1; i>=0; i--)
			{
				AlfaDataNetLink link= inputs[i];
				if(link.PropName == aPropName)
				{
					link.from.outputs.RemoveObject(link);
					inputs.RemoveObject(link);
				}
			}
		}		
		public void  Execute(AlfaDataNet aNet, AlfaInstance anInst, AlfaStrArray aChildProps)
		{
			if(aChildProps.Count == 0) return;
			AlfaReference aRef = anInst.Reference;
			AlfaModelSource ms= aNet.ModelSource;
			for(int i=0; i<aChildProps.Count; i++)
			{
				// Each child property path is resolved on the instance; null or undefined results
				// are skipped.
				AlfaValue aVal = ms.GetPathValue(anInst, aChildProps[i]);                
                if (aVal != null && aVal.Defined())
                {
                    AlfaInstRefArray refs = aVal.GetIReferences();
                    // Loads the referenced instances in one call so Instance can be read below;
                    // references whose instance stays null are skipped.
                    ms.GetInstances(refs);

                    for (int j = 0; j < refs.Count; j++)
                    {
                        AlfaInstance anInst2 = refs[j].Instance;
                        if (anInst2 == null) continue;
                        // A node already in the net only gets a new link; it is not filled or
                        // expanded again.
                        AlfaDataNetNode node = net.nodes.FindNode(refs[j]);
                        if (node != null)
                        { 
						    CreateOutputLink(node, aChildProps[i]);
						    continue;
					    }
					    node = CreateOutputNode(anInst2.Reference, aChildProps[i]);
				        node.className = anInst2.Class.Name;
					    node.net = aNet;
					    // The node joins the net before the recursion below, so later lookups find
					    // it.
					    aNet.Nodes.Add(node);
					    AlfaDataNodeEntry entry = net.GetNodeEntry(anInst2.Class.Name);
					    // Without a node entry for the class, the node keeps no values and is not
					    // expanded.
					    if(entry == null) continue;					
					    AlfaStrArray props= entry.showProps;
					    for(int k=0; k<props.Count; k++)
					    {
						    // Two pseudo-properties give the class name or caption. Other entries
						    // are paths read with the entry's value type for that column. A null
						    // result adds an empty string value, which keeps the value positions
						    // aligned with showProps.
						    if(props[k] == "<ClassName>")
						    {
							    node.Values.Add(new AlfaStrValue(anInst2.Class.Name));
						    }
						    else if(props[k] == "<ClassCaption>")
						    {
							    node.Values.Add(new AlfaStrValue(anInst2.Class.Caption));
						    }
						    else
						    {
							    aVal = ms.GetPathValueEx(anInst2, props[k], entry.valueTypes[k]);
							    if(aVal != null)
								    node.Values.Add(aVal.GetCopy());
							    else
								    node.Values.Add(new AlfaStrValue());
						    }
					    }
					    node.Execute(aNet, anInst2, entry.childProps);
				    }
				}
			}
		}
		public override int  GetValueIndex(string aName)
		{
			return net.GetColIndex(this, aName);
		}
	}
}
