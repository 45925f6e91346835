using System.Collections;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// The node descriptions of a diagram definition (one per class). A typed ArrayList: the
	/// indexer casts, Sort orders by class name, and the XML form is a "NodeArray" element holding
	/// "NodeDescription" elements.
	/// </summary>
	public class AlfaNodeDescriptionArray : ArrayList
	{
		public AlfaNodeDescriptionArray()
		{
		}

		public AlfaNodeDescriptionArray(int capacity) : base(capacity)
		{
		}

		public virtual string XmlElementTag { get { return XmlConstants.NodeDescriptionArray; } }

		public new AlfaNodeDescription this[int index]
		{
			get { return (AlfaNodeDescription)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// The description of the given class (exact class name), or null.
		/// </summary>
		public AlfaNodeDescription Find(string aClassName)
		{
			if (string.IsNullOrEmpty(aClassName))
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].ClassName == aClassName)
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// The item equal to aDescr (same class name), or null.
		/// </summary>
		public AlfaNodeDescription Find(AlfaNodeDescription aDescr)
		{
			if (aDescr == null)
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Equals(aDescr))
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// The description that equals the comma string aStr ("NodeDescription,ClassName", as made
		/// by AlfaNodeDescription.ToCommaString), or null.
		/// </summary>
		public AlfaNodeDescription FindByCommaString(string aStr)
		{
			if (string.IsNullOrEmpty(aStr))
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Equals(aStr))
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// The first node group of any description here that equals the comma string aStr (as made
		/// by AlfaNodeGroup.ToCommaString), or null.
		/// </summary>
		public AlfaNodeGroup FindNodeGroup(string aStr)
		{
			if (string.IsNullOrEmpty(aStr))
				return null;
			for (int i = 0; i < Count; i++)
			{
				foreach (AlfaNodeGroup group in this[i].Groups)
				{
					if (group.Equals(aStr))
						return group;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns true when any item of from already exists here, and appends the ShowName of
		/// each such item plus CRLF to diffText.
		/// </summary>
		public bool CompareContent(AlfaNodeDescriptionArray from, ref string diffText)
		{
			bool bRes = false;
			for (int i = 0; i < from.Count; i++)
			{
				AlfaNodeDescription nd = from[i];
				if (Find(nd) != null)
				{
					diffText += nd.ShowName + "\r\n";
					bRes = true;
				}
			}
			return bRes;
		}

		/// <summary>
		/// Each item of from replaces the equal item here in its place, or is appended. Returns
		/// true when something was taken over.
		/// </summary>
		public bool MergeContent(AlfaNodeDescriptionArray from)
		{
			bool bRes = false;
			for (int i = 0; i < from.Count; i++)
			{
				AlfaNodeDescription nd = from[i];
				AlfaNodeDescription found = Find(nd);
				if (found != null)
					this[IndexOf(found)] = nd;
				else
					Add(nd);
				bRes = true;
			}
			return bRes;
		}

		/// <summary>
		/// Clears first, then reads the "NodeDescription" children of the element the reader is
		/// on, up to that element's end tag.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			Clear();
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1)
				{
					AlfaNodeDescription nd = new AlfaNodeDescription();
					if (reader.Name == nd.XmlElementTag)
					{
						nd.ReadXml(reader);
						Add(nd);
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
					return;
			}
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XmlElementTag);
			for (int i = 0; i < Count; i++)
				this[i].WriteXml(writer);
			writer.WriteEndElement();
		}
	}
}
