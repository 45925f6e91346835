/*
 * Holds the settings of one guided data view (name, guid, caption, class, help indexes, title
 * format and SQL, group, accessibility) together with its technical info and its ordered entries,
 * and saves them as one XML element. ReadXml takes the settings from the element's attributes,
 * then reads the IxviDexInfo and entry child elements up to the element's end tag. WriteXml writes
 * the same attributes and children, so what it writes reads back. Most string setters turn null
 * into "".
 */
using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// Definition of a guided data view of the view manager.
	/// </summary>
	public class GuidedDataViewDef : AlfaObjectDef, IComparable, IIxviDexInfo
	{
		public const string XMLTAG = "GuidedDataViewDef";
		public override string XmlElementTag { get { return XMLTAG; } }

		private string guid = "";
		private IxviDexInfo techInfo = new IxviDexInfo(true, true);
		private string caption = "";
		private string className = "";
		private string helpIndex = "";
		private string customHelpIndex = "";
		private string automatedHelpIndex = "";
		private bool standardHelpVisible = true;
		private string formatStr = "";
		private string formatSql = "";
		private string group = "";
		/// <summary>
		/// Only read through Entries and never replaced; ReadXml clears and refills it.
		/// </summary>
		private AlfaViewEntryArray entries = new AlfaViewEntryArray();

		public GuidedDataViewDef()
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

		/// <summary>The designer group the view is listed under; "" for none.</summary>
		public string Group
		{
			get { return group; }
			set { group = value ?? ""; }
		}

		/// <summary>The class whose instances the view shows; "" for any class.</summary>
		public string ClassName
		{
			get { return className; }
			set { className = value ?? ""; }
		}

		public string HelpIndex
		{
			get { return helpIndex; }
			set { helpIndex = value ?? ""; }
		}

		public string CustomHelpIndex
		{
			get { return customHelpIndex; }
			set { customHelpIndex = value ?? ""; }
		}

		public string AutomatedHelpIndex
		{
			get { return automatedHelpIndex; }
			set { automatedHelpIndex = value ?? ""; }
		}

		public bool StandardHelpVisible
		{
			get { return standardHelpVisible; }
			set { standardHelpVisible = value; }
		}

		/// <summary>The format of the view's title, filled from the values of FormatSql.</summary>
		public string FormatString
		{
			get { return formatStr; }
			set { formatStr = value ?? ""; }
		}

		public string FormatSql
		{
			get { return formatSql; }
			set { formatSql = value ?? ""; }
		}

		/// <summary>The entries (pages) of the view, in their order.</summary>
		public AlfaViewEntryArray Entries
		{
			get { return entries; }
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
			GuidedDataViewDef other = anObj as GuidedDataViewDef;
			// A null or other-typed object sorts before this one. The ordinal comparison is
			// case-sensitive, unlike FindByName: "Zeta" sorts before "alpha" because 'Z' comes
			// before 'a' in character codes.
			return other == null ? 1 : string.Compare(name, other.name, StringComparison.Ordinal);
		}

		public override string ToString()
		{
			return name;
		}

		public override void ReadXml(XmlReader reader)
		{
			// Attributes may come in any order and unknown names are skipped. A missing attribute
			// leaves its field as it was, so reading into a used object keeps the old value.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				// In this chain only "false", in any case, turns StandardHelpVisible off. So
				// "False" written by WriteXml reads back, and an empty value means visible.
				if (reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "Guid")
					guid = reader.Value;
				else if (reader.Name == "Caption")
					caption = reader.Value;
				else if (reader.Name == "ClassName")
					className = reader.Value;
				else if (reader.Name == "HelpIndex")
					helpIndex = reader.Value;
				else if (reader.Name == "CustomHelpIndex")
					customHelpIndex = reader.Value;
				else if (reader.Name == "AutomatedHelpIndex")
					automatedHelpIndex = reader.Value;
				else if (reader.Name == "StandardHelpVisible")
					standardHelpVisible = !string.Equals(reader.Value, "false", StringComparison.OrdinalIgnoreCase);
				else if (reader.Name == "FormatString")
					formatStr = reader.Value;
				else if (reader.Name == "FormatSql")
					formatSql = reader.Value;
				else if (reader.Name == "Group")
					group = reader.Value;
				else if (reader.Name == "Accessibility")
					accessibility = AccessibilityUtils.Parse(reader.Value);
			}
			// Entries are replaced, not added to, while techInfo is read into the existing object.
			entries.Clear();
			// Moves back from the last attribute to the element, so IsEmptyElement describes the
			// element itself.
			reader.MoveToElement();

			// A self-closed element has no children and no end tag; reading on would consume the
			// nodes of whatever follows it.
			if (reader.IsEmptyElement) return;

			// The first end tag met here ends the loop, so each child's ReadXml must consume its
			// element through its own end tag. An end tag left over would end this element early.
			// The reader is left on this element's end tag.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "IxviDexInfo")
						techInfo.ReadXml(reader);
					else if (reader.Name == AlfaViewEntry.XMLTAG)
					{
						AlfaViewEntry entry = new AlfaViewEntry();
						entry.ReadXml(reader);
						entries.Add(entry);
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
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
			xmlWriter.WriteAttributeString("ClassName", className);
			xmlWriter.WriteAttributeString("HelpIndex", helpIndex);
			xmlWriter.WriteAttributeString("CustomHelpIndex", customHelpIndex);
			xmlWriter.WriteAttributeString("AutomatedHelpIndex", automatedHelpIndex);
			// bool.ToString writes "True" or "False", which ReadXml reads back case-insensitively.
			xmlWriter.WriteAttributeString("StandardHelpVisible", standardHelpVisible.ToString());
			xmlWriter.WriteAttributeString("FormatString", formatStr);
			xmlWriter.WriteAttributeString("FormatSql", formatSql);
			// An empty group is left out; ReadXml then leaves the field unchanged.
			if (group != "")
				xmlWriter.WriteAttributeString("Group", group);
			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			// Children go after all attributes, because an XML writer takes no attributes once
			// child content has started. ReadXml accepts the children in any order.
			techInfo.WriteXml(xmlWriter);
			for (int i = 0; i < entries.Count; i++)
				entries[i].WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
	}
}
