using System;
using System.Xml;
using QuanoLix;

namespace QuanoLix
{
	public class QueryInfoObjectArray : AlfaObjectArray, IAlfaXmlSerializable
	{
		#region Properties members

		#region ITorlafenXmlSerializable Members

		public string XmlElementTag
		{
			get { return "QueryInfoObjectArray"; }
		}

		#endregion

		#endregion

		#region Class methods

		/// <summary>
		/// QueryInfoObject
		/// </summary>
		public new QueryInfoObject this[int index]
		{
			get { return (QueryInfoObject)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Returns null when no element matches aName, so callers must check the result before use.
		/// </summary>
		public QueryInfoObject Find(string aName)
		{
			int index = this.IndexOf(aName);
			if (index > -1)
			{
				return (QueryInfoObject) this[index];
			}

			return null;
		}

		/// <summary>
		/// QueryInfoObject
		/// </summary>
		public new int Add(QueryInfoObject value)
		{
			return base.Add(value);
		}

		/// <summary>
		/// Sorts this level first, then each child's own list, so the whole tree ends up ordered.
		/// </summary>
		public void SortRecursively()
		{
			this.Sort();
			for (int i = 0; i < this.Count; i++)
			{
				this[i].SortRecursively();
			}
		}

		public void ReadXml(XmlReader xmlReader)
		{
			// Clearing first means a repeated read replaces the contents instead of appending to
			// them.
			this.Clear();				//! necessary
			if (xmlReader.IsEmptyElement)	//! <Tag/>
				return;
			// Every QueryInfoObject element met on the way becomes an item, and reading continues
			// to the end element of this array.
			int startDepth = xmlReader.Depth;
			do
			{
				switch (xmlReader.NodeType)
				{
					case XmlNodeType.Element:		//! the Element.
						if (xmlReader.Name == "QueryInfoObject")
						{
							QueryInfoObject item = new QueryInfoObject();
							item.ReadXml(xmlReader);
							this.Add(item);
						}
						break;
					case XmlNodeType.EndElement:		//! End of Element.		//! for empty, primitive elements - no such case
						if (xmlReader.Depth == startDepth)
							return;
						break;
					default:				//! don't care - White space, Processing Instruction, Comment
						break;
				}
			} while (xmlReader.Read());
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// The element written here is named "QueryInfoObjectsArray", while XmlElementTag
			// returns "QueryInfoObjectArray".
			xmlWriter.WriteStartElement("QueryInfoObjectsArray");

			foreach (QueryInfoObject item in this)
			{
				item.WriteXml(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}
		#endregion
	}
}
