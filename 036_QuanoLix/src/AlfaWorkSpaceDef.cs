using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// A workspace: a named, ordered collection of view entries (views, reports, groups...) shown
	/// together. Persisted in the dictionary as an "AlfaWorkSpace" element.
	/// </summary>
	public class AlfaWorkSpaceDef : ObjectViewBaseDef, IComparable, IIxviDexInfo, IAlfaXmlSerializable
	{
		public const string XMLTAG = "AlfaWorkSpace";

		protected string caption = "";
		protected string comment = "";
		protected string guid = "";
		protected bool bVisible = true;
		protected AlfaViewEntryArray entries = new AlfaViewEntryArray();
		protected IxviDexInfo techInfo = new IxviDexInfo(true, true);

		public override string XmlElementTag
		{
			get { return XMLTAG; }
		}

		public AlfaWorkSpaceDef()
		{
		}

		/// <summary>
		/// Builds a copy of the given workspace by way of its XML form.
		/// </summary>
		public AlfaWorkSpaceDef(AlfaWorkSpaceDef anObj)
		{
			XmlSerializableUtils.Copy(anObj, XMLTAG, this);
			reference = anObj.reference;
		}

		/// <summary>
		/// Orders workspaces by name.
		/// </summary>
		public int CompareTo(object anObj)
		{
			AlfaWorkSpaceDef arg = (AlfaWorkSpaceDef)anObj;
			return name.CompareTo(arg.name);
		}

		public override string ToString()
		{
			return name;
		}

		#region Properties

		/// <summary>An empty caption falls back to the name.</summary>
		public string Caption
		{
			get { return caption != "" ? caption : name; }
			set { caption = value ?? ""; }
		}

		public string Comment
		{
			get { return comment; }
			set { comment = value ?? ""; }
		}

		public string Guid
		{
			get { return guid; }
			set { guid = value ?? ""; }
		}

		public bool Visible
		{
			get { return bVisible; }
			set { bVisible = value; }
		}

		public AlfaViewEntryArray Entries
		{
			get { return entries; }
		}

		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
			set { techInfo = value; }
		}

		/// <summary>The view entry the designer shows this workspace under (not stored).</summary>
		public AlfaViewEntry ViewEntry { get; set; }

		#endregion

		public override void ReadXml(XmlReader reader)
		{
			entries.Clear();
			base.ReadXml(reader);

			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "Caption":
						caption = reader.Value;
						break;
					case "Comment":
						comment = reader.Value;
						break;
					case "Guid":
						guid = reader.Value;
						break;
					case "Visible":
						bVisible = XmlConvert.ToBoolean(reader.Value);
						break;
					case "XmlDef":
						xmlDef = reader.Value;
						break;
					case "TechComment":
						techComment = reader.Value;
						break;
					case "Accessibility":
						AlfaAccessibility access;
						if (Enum.TryParse(reader.Value, true, out access))
							accessibility = access;
						break;
					case "Visibility":
						Visibility vis;
						if (Enum.TryParse(reader.Value, true, out vis))
							visibility = vis;
						break;
				}
			}

			reader.MoveToElement();
			// An empty element has no end tag, so reading on would consume the next sibling.
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "AlfaViewEntry")
						{
							AlfaViewEntry viewEntry = new AlfaViewEntry();
							viewEntry.ReadXml(reader);
							entries.Add(viewEntry);
						}
						else if (reader.Name == IxviDexInfo.XMLTAG)
						{
							techInfo.ReadXml(reader);
						}
						break;
					// Each child consumes its own subtree, so the first end tag is this element's.
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			base.WriteXml(xmlWriter);
			xmlWriter.WriteAttributeString("Name", name);
			if (caption != "")
				xmlWriter.WriteAttributeString("Caption", caption);
			if (comment != "")
				xmlWriter.WriteAttributeString("Comment", comment);
			if (guid != "")
				xmlWriter.WriteAttributeString("Guid", guid);
			if (!bVisible)
				xmlWriter.WriteAttributeString("Visible", XmlConvert.ToString(bVisible));
			if (xmlDef != "")
				xmlWriter.WriteAttributeString("XmlDef", xmlDef);
			if (techComment != "")
				xmlWriter.WriteAttributeString("TechComment", techComment);
			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", visibility.ToString());

			techInfo.WriteXml(xmlWriter);
			for (int i = 0; i < entries.Count; i++)
			{
				entries[i].WriteXml(xmlWriter);
			}
			xmlWriter.WriteEndElement();
		}
	}
}
