using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A named group of class properties, shown together with its caption.
	/// </summary>
	public class AlfaPropertyGroup : IAlfaXmlSerializable, IIxviDexInfo, IAlfaDesignLightInfo, IDefAttributes
	{
		public const string XMLTAG = "AlfaPropertyGroup";

		private string name = "";
		private string caption = "";
		private IxviDexInfo techInfo = new IxviDexInfo(false, true);

		public string XmlElementTag
		{
			get { return XMLTAG; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>The caption; the name when none is set.</summary>
		public string Caption
		{
			get { return string.IsNullOrEmpty(caption) ? name : caption; }
			set { caption = value; }
		}

		public AlfaReference Reference { get; set; } = AlfaReference.Empty;

		public AlfaAccessibility Accessibility { get; set; } = AlfaAccessibility.Public;

		public Visibility Visibility { get; set; } = default(Visibility);

		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
			set { techInfo = value; }
		}

		/// <summary>Set when the group was changed and must be saved.</summary>
		public bool Changed { get; set; }

		/// <summary>Set when the group is a cached copy of its stored definition.</summary>
		public bool CachedDef { get; set; }

		/// <summary>
		/// Takes over name, caption, accessibility and visibility of another group; the reference
		/// (the stored instance) and the technical info stay those of this group.
		/// </summary>
		public AlfaPropertyGroup()
		{
		}

		/// <summary>A copy of another group.</summary>
		public AlfaPropertyGroup(AlfaPropertyGroup aSource)
		{
			Set(aSource);
		}

		public void Set(AlfaPropertyGroup aSource)
		{
			if (aSource == null)
				return;
			name = aSource.name;
			caption = aSource.caption;
			Accessibility = aSource.Accessibility;
			Visibility = aSource.Visibility;
		}

		public void ReadXml(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "Caption")
					caption = reader.Value;
				else if (reader.Name == "Accessibility")
					Accessibility = (AlfaAccessibility)Enum.Parse(typeof(AlfaAccessibility), reader.Value);
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
				if (reader.NodeType == XmlNodeType.Element && reader.Name == techInfo.XmlElementTag)
					techInfo.ReadXml(reader);
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			if (caption != "")
				xmlWriter.WriteAttributeString("Caption", caption);
			xmlWriter.WriteAttributeString("Accessibility", Accessibility.ToString());
			techInfo.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		public override string ToString()
		{
			return Caption;
		}
	}
}
