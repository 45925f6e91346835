using System.Collections;
using System.Globalization;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// The toolbox buttons of a diagram definition. A typed ArrayList: the indexer casts, buttons
	/// are found by name, and the XML form is a "ButtonArray" element holding "Button" elements.
	/// </summary>
	public class AlfaButtonDescriptionArray : ArrayList
	{
		public AlfaButtonDescriptionArray()
		{
		}

		public AlfaButtonDescriptionArray(int capacity) : base(capacity)
		{
		}

		public virtual string XmlElementTag { get { return XmlConstants.ButtonDescriptionArray; } }

		public new AlfaButtonDescription this[int index]
		{
			get { return (AlfaButtonDescription)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// The first button with this name (case-insensitive), or null.
		/// </summary>
		public AlfaButtonDescription FindByName(string aName)
		{
			if (string.IsNullOrEmpty(aName))
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (string.Equals(this[i].Name, aName, System.StringComparison.OrdinalIgnoreCase))
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// The item equal to aButton (same name, type, class, operation and parameters), or null.
		/// </summary>
		public AlfaButtonDescription Find(AlfaButtonDescription aButton)
		{
			if (aButton == null)
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Equals(aButton))
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// The names of all buttons, in list order.
		/// </summary>
		public AlfaStrArray GetAllNames()
		{
			AlfaStrArray result = new AlfaStrArray(Count);
			for (int i = 0; i < Count; i++)
				result.Add(this[i].Name);
			return result;
		}

		/// <summary>
		/// Returns aPrefix when no button has that name, otherwise the first free aPrefix_N
		/// counting from 1 ("Button" with "Button" and "Button_1" taken gives "Button_2").
		/// </summary>
		public string GetUniqueName(string aPrefix)
		{
			if (FindByName(aPrefix) == null)
				return aPrefix;
			int counter = 1;
			while (true)
			{
				string tryName = aPrefix + "_" + counter.ToString(CultureInfo.InvariantCulture);
				if (FindByName(tryName) == null)
					return tryName;
				counter++;
			}
		}

		/// <summary>
		/// Returns true when any item of from already exists here, and appends the ShowName of
		/// each such item plus CRLF to diffText.
		/// </summary>
		public bool CompareContent(AlfaButtonDescriptionArray from, ref string diffText)
		{
			bool bRes = false;
			for (int i = 0; i < from.Count; i++)
			{
				AlfaButtonDescription bd = from[i];
				if (Find(bd) != null)
				{
					diffText += bd.ShowName + "\r\n";
					bRes = true;
				}
			}
			return bRes;
		}

		/// <summary>
		/// Each item of from replaces the equal item here in its place, or is appended. Returns
		/// true when something was taken over.
		/// </summary>
		public bool MergeContent(AlfaButtonDescriptionArray from)
		{
			bool bRes = false;
			for (int i = 0; i < from.Count; i++)
			{
				AlfaButtonDescription bd = from[i];
				AlfaButtonDescription found = Find(bd);
				if (found != null)
					this[IndexOf(found)] = bd;
				else
					Add(bd);
				bRes = true;
			}
			return bRes;
		}

		/// <summary>
		/// Clears first, then reads the "Button" children of the element the reader is on, up to
		/// that element's end tag.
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
					AlfaButtonDescription bd = new AlfaButtonDescription();
					if (reader.Name == bd.XmlElementTag)
					{
						bd.ReadXml(reader);
						Add(bd);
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
