using System;
using QuanoLix;

namespace TordaFen
{
	/// <summary>
	/// A record in the data net: its values, plus links to and from other records.
	/// </summary>
	public class TorlafenDataNetNode : TorlafenDataValueGetter
	{	
		internal string className="";
		internal TorlafenReference reference = new TorlafenReference();
		internal TorlafenDataNet net;
		internal TorlafenDataNetLinkArray inputs;
		internal TorlafenDataNetLinkArray outputs;
		internal object tag;
		internal int id;
		internal AccessRights rights = AccessRights.None;

	
		public TorlafenDataNetNode()
		{	
		}
		public TorlafenDataNetNode(TorlafenReference aRef)
		{	
			reference = aRef;
		}
		public TorlafenDataNetNode(TorlafenReference aRef, TorlafenValArray aVals)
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
		public TorlafenReference Reference
		{
			get { return reference;}
		}
		public string ClassName
		{
			get { return className;}
		}
		public TorlafenDataNetLinkArray Inputs
		{
			get 
			{
				return inputs;
			}
		}
		public TorlafenDataNetLinkArray Outputs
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
		/// <summary>
		/// Each target appears once, even when several links point to it. The lookup is by
		/// reference, which Equals accepts.
		/// </summary>
		public TorlafenDataNetNodeArray OutputNodes
		{
			get
			{
				TorlafenDataNetNodeArray toNodes= new TorlafenDataNetNodeArray();
				if(outputs == null) return toNodes;				
				for(int i=0; i<outputs.Count; i++)
				{
					TorlafenDataNetLink link = outputs[i];
					if(toNodes.IndexOf(link.to.reference) == -1)
						toNodes.Add(link.To);
				}
				return toNodes;
			}
		}
		public TorlafenDataNetNodeArray InputsNodes
		{
			get
			{
				TorlafenDataNetNodeArray fromNodes= new TorlafenDataNetNodeArray();
				if(inputs == null) return fromNodes;
				for(int i=0; i<inputs.Count; i++)
				{
					TorlafenDataNetLink link = inputs[i];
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
			if(anObj == this) return true;
			if(anObj is TorlafenReference)
				return Reference.Equals((TorlafenReference)anObj);
			return false;
		}
		public override int GetHashCode()
		{
			return Reference.GetHashCode();
		}

		/// <summary>
		/// Out-of-range indexes throw. An undefined value is returned as null, not as the value
		/// object.
		/// </summary>
		public TorlafenValue this[int index]
		{
			get
			{
				if(values == null || index < 0 || index >= values.Count)
					throw new IndexOutOfRangeException(Tr.Translate("The index is out of range in TorlafenDataNet."));
				if(!values[index].Defined())
					return null;
				return values[index];
			}
		}
		public TorlafenValue this[string aName]
		{
			get
			{
				int index = GetValueIndex(aName);							
				return values[index];
			}
		}
		
		/// <summary>
		/// The new node gets a fresh inputs list that holds only this link.
		/// </summary>
		public TorlafenDataNetNode CreateOutputNode(TorlafenReference aRef, string aPropName)
		{
			TorlafenDataNetLink link= new TorlafenDataNetLink(aPropName);
			if(outputs == null)
				outputs = new TorlafenDataNetLinkArray();
			outputs.Add(link);
			TorlafenDataNetNode toNode = new TorlafenDataNetNode(aRef);
			link.From = this;
			link.To = toNode;
			toNode.inputs = new TorlafenDataNetLinkArray();
			toNode.inputs.Add(link);
			return toNode;
		}
		/// <summary>
		/// Adds the link on both sides, so that outputs and inputs stay mirrored.
		/// </summary>
		public void CreateOutputLink(TorlafenDataNetNode toNode, string aPropName)
		{
			TorlafenDataNetLink link= new TorlafenDataNetLink(aPropName);
			if(outputs == null)
				outputs = new TorlafenDataNetLinkArray();
			outputs.Add(link);
			link.From = this;
			link.To = toNode;
			if(toNode.inputs == null)
				toNode.inputs = new TorlafenDataNetLinkArray();
			toNode.inputs.Add(link);
		}
		/// <summary>
		/// Field order must match GetFromBuffer exactly. Rights are written as one byte, so their
		/// values must fit a byte.
		/// </summary>
		internal void PutIntoBuffer(TorlafenBuffer aBuffer)
		{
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
		/// <summary>
		/// Only the forward side is rebuilt. Links get From and ToId, but To and the target nodes'
		/// inputs stay unset.
		/// </summary>
		internal void GetFromBuffer(TorlafenBuffer aBuffer)
		{
			className = aBuffer.GetString();
			id = aBuffer.GetInt();
			reference.GetFromBuffer(aBuffer);
			rights = (AccessRights)aBuffer.GetByte();
			values.GetFromBuffer(aBuffer);
			int linkCount = aBuffer.GetInt();
			if(linkCount > 0)
				outputs = new TorlafenDataNetLinkArray(linkCount);
			for(int i=0; i<linkCount; i++)
			{
				TorlafenDataNetLink link = new TorlafenDataNetLink();
				link.GetFromBuffer(aBuffer);
				link.from = this; 
				outputs.Add(link);
			}
		}
		/// <summary>
		/// Undefined values are skipped, so positions are lost. For example, "A", undefined, 3
		/// gives "A 3".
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
		/// <summary>
		/// Undefined values are shown as "?" so that positions stay visible. For example, indexes
		/// 0,1,2 over "A", undefined, 3 give "A, ?, 3".
		/// </summary>
		internal string Image(TorlafenIntArray indexes)
		{
			string strImg="";
			for(int i=0; i<indexes.Count; i++)
			{
				if(i>0)
					strImg += ", ";
				if(values[indexes[i]].Defined())
					strImg += values[indexes[i]].ToString();
				else
					strImg += "?";
			}
			return strImg;
		}
		internal string Image(TorlafenIntArray indexes, string aSep)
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
			TorlafenDataNetNodeArray tmp= new TorlafenDataNetNodeArray();
			tmp.Add(this);
			this.GetAllOutputNodes(tmp, "", true);
		}
		/// <summary>
		///  Check for loops and complete cycles.
		/// </summary>
		/// <param name="aPropName">property name</param>
		public void CheckLoops(string aPropName)
		{
			TorlafenDataNetNodeArray tmp= new TorlafenDataNetNodeArray();
			tmp.Add(this);
			this.GetAllOutputNodes(tmp, aPropName, true);
		}
		/// <summary>
		/// Check for loops and get an TorlafenDataNetNodeArray with all nodes reached by the outputs links.
		/// </summary>
		/// <param name="bCheckLoops">True if loops have to be checked.</param>
		public TorlafenDataNetNodeArray GetAllOutputNodes(bool bCheckLoops)
		{
			TorlafenDataNetNodeArray tmp= new TorlafenDataNetNodeArray();
			this.GetAllOutputNodes(tmp, "", bCheckLoops);
			return tmp;
		}
		/// <summary>
		/// Check for loops and get an TorlafenDataNetNodeArray with all nodes reached by the link outputs identified by the property name
		/// </summary>
		/// <param name="aPropName">link property name</param>
		/// <param name="bCheckLoops">True if loops have to be checked.</param>
		public TorlafenDataNetNodeArray GetAllOutputNodes(string aPropName, bool bCheckLoops)
		{
			TorlafenDataNetNodeArray tmp= new TorlafenDataNetNodeArray();
			this.GetAllOutputNodes(tmp, aPropName, bCheckLoops);
			return tmp;
		}
		/// <summary>
		/// Check for loops and get all nodes connected by the outpus node recursively.
		/// </summary>
		/// <param name="tmp">Conains the nodes analized.</param>
		/// <param name="aPropName">Link property name.</param>
		/// <param name="bCheckLoops">True if loops have to be checked.</param>
		private void GetAllOutputNodes(TorlafenDataNetNodeArray tmp, string aPropName, bool bCheckLoops)
		{
			if(outputs == null) return;
			for(int i=0; i<outputs.Count; i++)
			{
				TorlafenDataNetLink link = outputs[i];
				if(aPropName != "" && link.PropName != aPropName)
					continue;				
				TorlafenDataNetNode toNode = link.To;
				int index = tmp.IndexOfObject(toNode);
				if(index != -1)
				{
					if(bCheckLoops)
						throw new TordaFenException(Tr.Translate("Loop has been detected in the data network."));
					continue;
				}
				else
				{
					tmp.Add(toNode);
					toNode.GetAllOutputNodes(tmp, aPropName, bCheckLoops);
				}
			}
		}
		/// <summary>
		/// Exact name match only. Unlike GetAllOutputNodes, an empty name here matches only links
		/// with an empty name.
		/// </summary>
		public TorlafenDataNetNodeArray GetOutputNodes(string aPropName)
		{
			TorlafenDataNetNodeArray nodes= new TorlafenDataNetNodeArray();
			if(outputs == null) return nodes;
			for(int i=0; i<outputs.Count; i++)
			{
				TorlafenDataNetLink link = outputs[i];
				if(link.propName == aPropName)
					nodes.Add(link.to);
			}
			return nodes;
		}
		public TorlafenDataNetNodeArray GetInputNodes(string aPropName)
		{
			TorlafenDataNetNodeArray nodes= new TorlafenDataNetNodeArray();
			if(inputs == null) return nodes;
			for(int i=0; i<inputs.Count; i++)
			{
				TorlafenDataNetLink link = inputs[i];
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
		/// <summary>
		/// Removes the link from the target's inputs as well, so both sides stay consistent.
		/// </summary>
		public void RemoveOutput(TorlafenDataNetLink aLink)
		{
			if(outputs == null) return;
			for(int i=0; i<outputs.Count; i++)
			{
				TorlafenDataNetLink link= outputs[i];
				if(link == aLink)
				{
					link.to.inputs.RemoveObject(link);
					outputs.RemoveObject(link);
					break;
				}
			}
		}
		public void RemoveInput(TorlafenDataNetLink aLink)
		{
			if(inputs == null) return;
			for(int i=0; i<inputs.Count; i++)
			{
				TorlafenDataNetLink link= inputs[i];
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
			// Iterates backwards because each removal shifts the later indexes.
			for(int i=outputs.Count-1; i>=0; i--)
			{
				TorlafenDataNetLink link= outputs[i];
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
				TorlafenDataNetLink link= inputs[i];
				if(link.PropName == aPropName)
				{
					link.from.outputs.RemoveObject(link);
					inputs.RemoveObject(link);
				}
			}
		}		
		/// <summary>
		/// Expands the net from the instance along each child property. Only new nodes are expanded
		/// further, so the recursion stops at nodes it has already seen.
		/// </summary>
		public void  Execute(TorlafenDataNet aNet, TorlafenInstance anInst, TorlafenStrArray aChildProps)
		{
			if(aChildProps.Count == 0) return;
			TorlafenReference aRef = anInst.Reference;
			TorlafenModelSource ms= aNet.ModelSource;
			for(int i=0; i<aChildProps.Count; i++)
			{
				TorlafenValue aVal = ms.GetPathValue(anInst, aChildProps[i]);                
                if (aVal != null && aVal.Defined())
                {
                    TorlafenInstRefArray refs = aVal.GetIReferences();
                    ms.GetInstances(refs);

                    for (int j = 0; j < refs.Count; j++)
                    {
                        TorlafenInstance anInst2 = refs[j].Instance;
                        if (anInst2 == null) continue;
                        // The node already exists, so it only gets a link. It is not expanded
                        // again.
                        TorlafenDataNetNode node = net.nodes.FindNode(refs[j]);
                        if (node != null)
                        { 
						    CreateOutputLink(node, aChildProps[i]);
						    continue;
					    }
					    node = CreateOutputNode(anInst2.Reference, aChildProps[i]);
				        node.className = anInst2.Class.Name;
					    node.net = aNet;
					    aNet.Nodes.Add(node);
					    TorlafenDataNodeEntry entry = net.GetNodeEntry(anInst2.Class.Name);
					    if(entry == null) continue;					
					    TorlafenStrArray props= entry.showProps;
					    // Values are added in showProps order, so node columns line up with the
					    // entry's columns.
					    for(int k=0; k<props.Count; k++)
					    {
						    // These two tokens take the class name or caption instead of reading a
						    // property path.
						    if(props[k] == "<ClassName>")
						    {
							    node.Values.Add(new TorlafenStrValue(anInst2.Class.Name));
						    }
						    else if(props[k] == "<ClassCaption>")
						    {
							    node.Values.Add(new TorlafenStrValue(anInst2.Class.Caption));
						    }
						    else
						    {
							    aVal = ms.GetPathValueEx(anInst2, props[k], entry.valueTypes[k]);
							    if(aVal != null)
								    node.Values.Add(aVal.GetCopy());
							    else
								    node.Values.Add(new TorlafenStrValue());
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
