/*
 * Holds an icon group's guid, caption, technical info and ordered icon definitions, plus the name
 * and accessibility of the base class, and stores them as one XML element. Scalar fields go into
 * attributes, and the technical info and each icon become child elements. WriteXml puts the
 * technical info first, but ReadXml accepts the children in any order. Reading clears the icon
 * list first, so reading into an existing group replaces its icons instead of appending to them.
 */
using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// Definition of a named group of icons (an icon gallery) of the view manager.
	/// </summary>
	public class AlfaIconGroupDef : AlfaObjectDef, IComparable, IIxviDexInfo
	{
		public const string XMLTAG = "AlfaIconGroupDef";
		public override string XmlElementTag { get { return XMLTAG; } }

		private string guid = "";
		private IxviDexInfo techInfo = new IxviDexInfo(true, true);
		private string caption = "";
		private AlfaIconDefArray icons = new AlfaIconDefArray();

		public AlfaIconGroupDef()
		{
		}

		public string Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value ?? ""; }
		}

		/// <summary>The icons of the group, in their order.</summary>
		public AlfaIconDefArray Icons
		{
			get { return icons; }
		}

		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
			set { techInfo = value; }
		}

		public void ChangeTechInfo()
		{
			techInfo.ChangeTechInfo();
		}

		public int CompareTo(object anObj)
		{
			AlfaIconGroupDef other = anObj as AlfaIconGroupDef;
			// Orders groups by name, ordinal and case-sensitive, unlike the list's FindByName:
			// "Zeta" sorts before "alpha" because 'Z' is 90 and 'a' is 97. A null or non-group
			// argument counts as smaller.
			return other == null ? 1 : string.Compare(name, other.name, StringComparison.Ordinal);
		}

		public override string ToString()
		{
			return name;
		}

		public override void ReadXml(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "Guid")
					guid = reader.Value;
				else if (reader.Name == "Caption")
					caption = reader.Value;
				else if (reader.Name == "Accessibility")
					accessibility = AccessibilityUtils.Parse(reader.Value);
			}
			icons.Clear();
			reader.MoveToElement();

			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "IxviDexInfo")
						techInfo.ReadXml(reader);
					else if (reader.Name == AlfaIconDef.XMLTAG)
					{
						AlfaIconDef icon = new AlfaIconDef();
						icon.ReadXml(reader);
						icons.Add(icon);
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					// Any end tag ends the read. An icon child's ReadXml stops on its own end tag,
					// which the next Read steps past, so icons do not end the loop early.
					break;
				}
			}
		}

		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Guid", guid);
			xmlWriter.WriteAttributeString("Caption", caption);
			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			techInfo.WriteXml(xmlWriter);
			for (int i = 0; i < icons.Count; i++)
				icons[i].WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
	}
}
