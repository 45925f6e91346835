using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// A visualization item of the view manager: an HTML template, a style sheet or a script that
	/// the web pages take in, kept in a group of the designer tree.
	/// </summary>
	public class VisualizationItem : AlfaObjectDef, IComparable, IIxviDexInfo
	{
		public const string XMLTAG = "VisualizationItem";
		public override string XmlElementTag { get { return XMLTAG; } }

		/// <summary>What the item's content is.</summary>
		public enum Types
		{
			HtmlTemplate = 0,
			StyleSheet = 1,
			JavaScript = 2,
		}

		/// <summary>Where an HTML template may be used: anywhere, or as the template of a
		/// workflow step (Step) or of an optional step (Optional).</summary>
		public enum SubTypes
		{
			None = 0,
			Step = 1,
			Optional = 2,
		}

		private string guid = "";
		private IxviDexInfo techInfo = new IxviDexInfo(true, true);
		private Types type = Types.HtmlTemplate;
		private SubTypes subType = SubTypes.None;
		private string group = "";
		private string description = "";
		private string content = "";

		public Types Type
		{
			get { return type; }
			set { type = value; }
		}

		public SubTypes SubType
		{
			get { return subType; }
			set { subType = value; }
		}

		/// <summary>The designer group; empty for items directly under the root.</summary>
		public string Group
		{
			get { return group; }
			set { group = value ?? ""; }
		}

		public string Description
		{
			get { return description; }
			set { description = value ?? ""; }
		}

		/// <summary>The HTML, CSS or script text.</summary>
		public string Content
		{
			get { return content; }
			set { content = value ?? ""; }
		}

		public VisualizationItem()
		{
		}

		public string Guid
		{
			get { return guid; }
			set { guid = value; }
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
			VisualizationItem other = anObj as VisualizationItem;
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
				else if (reader.Name == "Type")
					Enum.TryParse(reader.Value, true, out type);
				else if (reader.Name == "SubType")
					Enum.TryParse(reader.Value, true, out subType);
				else if (reader.Name == "Group")
					group = reader.Value;
				else if (reader.Name == "Description")
					description = reader.Value;
				else if (reader.Name == "Accessibility")
					Enum.TryParse(reader.Value, true, out accessibility);
				else if (reader.Name == "Visibility")
					Enum.TryParse(reader.Value, true, out visibility);
			}
			reader.MoveToElement();

			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "IxviDexInfo")
						techInfo.ReadXml(reader);
					else if (reader.Name == "Content")
						content = reader.ReadString();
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
			xmlWriter.WriteAttributeString("Type", type.ToString());
			xmlWriter.WriteAttributeString("SubType", subType.ToString());
			xmlWriter.WriteAttributeString("Group", group);
			xmlWriter.WriteAttributeString("Description", description);
			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
			techInfo.WriteXml(xmlWriter);
			xmlWriter.WriteElementString("Content", content);
			xmlWriter.WriteEndElement();
		}
	}
}
