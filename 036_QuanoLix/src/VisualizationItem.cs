using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// A visualization item of the view manager.
	/// </summary>
	public class VisualizationItem : AlfaObjectDef, IComparable, IIxviDexInfo
	{
		public const string XMLTAG = "VisualizationItem";
		public override string XmlElementTag { get { return XMLTAG; } }

		private string guid = "";
		private IxviDexInfo techInfo = new IxviDexInfo(true, true);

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
			}
			reader.MoveToElement();

			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "IxviDexInfo")
						techInfo.ReadXml(reader);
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
			techInfo.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
	}
}
