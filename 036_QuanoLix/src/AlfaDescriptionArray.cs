using System.Collections;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// What the description arrays of a diagram definition (nodes, connections, toolbox buttons)
	/// share: a typed ArrayList whose indexer casts, the lookup of an equal item, comparing and
	/// merging two arrays, and the XML form, an element (XmlElementTag) holding one element per item.
	/// </summary>
	public abstract class AlfaDescriptionArray<T> : ArrayList where T : class, IAlfaXmlSerializable, new()
	{
		protected AlfaDescriptionArray()
		{
		}

		protected AlfaDescriptionArray(int capacity) : base(capacity)
		{
		}

		public abstract string XmlElementTag { get; }

		/// <summary>
		/// The name CompareContent reports for an item that stands in both arrays.
		/// </summary>
		protected abstract string GetShowName(T anItem);

		public new T this[int index]
		{
			get { return (T)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// The item equal to aDescr, or null.
		/// </summary>
		public T Find(T aDescr)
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
		/// Returns true when any item of from already exists here, and appends the ShowName of
		/// each such item plus CRLF to diffText.
		/// </summary>
		public bool CompareContent(AlfaDescriptionArray<T> from, ref string diffText)
		{
			bool bRes = false;
			for (int i = 0; i < from.Count; i++)
			{
				T item = from[i];
				if (Find(item) != null)
				{
					diffText += GetShowName(item) + "\r\n";
					bRes = true;
				}
			}
			return bRes;
		}

		/// <summary>
		/// Each item of from replaces the equal item here in its place, or is appended. Returns
		/// true when something was taken over.
		/// </summary>
		public bool MergeContent(AlfaDescriptionArray<T> from)
		{
			bool bRes = false;
			for (int i = 0; i < from.Count; i++)
			{
				T item = from[i];
				T found = Find(item);
				if (found != null)
					this[IndexOf(found)] = item;
				else
					Add(item);
				bRes = true;
			}
			return bRes;
		}

		/// <summary>
		/// Clears first, then reads the item elements among the children of the element the reader
		/// is on, up to that element's end tag.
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
					T item = new T();
					if (reader.Name == item.XmlElementTag)
					{
						item.ReadXml(reader);
						Add(item);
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
