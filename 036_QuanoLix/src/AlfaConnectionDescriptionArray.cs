using System.Collections;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// The connection descriptions of a diagram definition (or the connections picked for a
	/// generation). A typed ArrayList: the indexer casts, and the XML form is a "ConnectionArray"
	/// element holding "ConnectionDescription" elements.
	/// </summary>
	public class AlfaConnectionDescriptionArray : ArrayList
	{
		public AlfaConnectionDescriptionArray()
		{
		}

		public AlfaConnectionDescriptionArray(int capacity) : base(capacity)
		{
		}

		public virtual string XmlElementTag { get { return XmlConstants.ConnectionDescriptionArray; } }

		public new AlfaConnectionDescription this[int index]
		{
			get { return (AlfaConnectionDescription)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// The item equal to aDescr (same end classes and properties, link class and implicit flag),
		/// or null.
		/// </summary>
		public AlfaConnectionDescription Find(AlfaConnectionDescription aDescr)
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
		/// The description that equals the comma string aStr (the layout made by
		/// AlfaConnectionDescription.ToCommaString), or null.
		/// </summary>
		public AlfaConnectionDescription FindByCommaString(string aStr)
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
		/// Sorts the descriptions by their shown name ("FromClass --> ToClass"), ignoring case, for
		/// lists offered to the user.
		/// </summary>
		public void SortByShowName()
		{
			Sort(new ShowNameComparer());
		}

		private class ShowNameComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.Compare(((AlfaConnectionDescription)x).ShowName, ((AlfaConnectionDescription)y).ShowName, System.StringComparison.CurrentCultureIgnoreCase);
			}
		}

		/// <summary>
		/// Returns true when any item of from already exists here, and appends the ShowName of
		/// each such item plus CRLF to diffText.
		/// </summary>
		public bool CompareContent(AlfaConnectionDescriptionArray from, ref string diffText)
		{
			bool bRes = false;
			for (int i = 0; i < from.Count; i++)
			{
				AlfaConnectionDescription nd = from[i];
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
		public bool MergeContent(AlfaConnectionDescriptionArray from)
		{
			bool bRes = false;
			for (int i = 0; i < from.Count; i++)
			{
				AlfaConnectionDescription nd = from[i];
				AlfaConnectionDescription found = Find(nd);
				if (found != null)
					this[IndexOf(found)] = nd;
				else
					Add(nd);
				bRes = true;
			}
			return bRes;
		}

		/// <summary>
		/// Clears first, then reads the "ConnectionDescription" children of the element the reader is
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
					AlfaConnectionDescription nd = new AlfaConnectionDescription();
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
