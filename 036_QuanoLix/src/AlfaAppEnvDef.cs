using System;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// The application environment of a view model: one per model source, stored as the "AppEnv"
    /// row of the view definitions and written first into a view model's XML. Its Guid identifies
    /// the view model; its XmlDef holds the solution options.
    /// </summary>
    public class AlfaAppEnvDef : AlfaObjectDef
	{
		public const string XMLTAG = "AlfaAppEnv";

		public override string XmlElementTag
		{
			get { return XMLTAG; }
		}

		private string guid = "";

		public AlfaAppEnvDef()
		{
			this.name = "AppEnv";
		}

		/// <summary>
		/// Empty until the first write of the view model assigns one.
		/// </summary>
		public string Guid
		{
			get { return this.guid; }
			set { this.guid = value; }
		}

		/// <summary>
		/// Takes over the content of another environment; the reference (the stored row) stays.
		/// </summary>
		public void Set(AlfaAppEnvDef aSrc)
		{
			if (aSrc == null)
			{
				return;
			}
			this.name = aSrc.name;
			this.guid = aSrc.guid;
			this.xmlDef = aSrc.xmlDef;
			this.techComment = aSrc.techComment;
			this.bChanged = true;
		}

		public override void ReadXml(XmlReader reader)
		{
			bool bEmpty = reader.IsEmptyElement;
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					this.name = reader.Value;
				}
				else if (reader.Name == "Guid")
				{
					this.guid = reader.Value;
				}
				else if (reader.Name == "XmlDef")
				{
					this.xmlDef = reader.Value;
				}
				else if (reader.Name == "TechComment")
				{
					this.techComment = reader.Value;
				}
			}
			reader.MoveToElement();
			if (bEmpty)
			{
				return;
			}
			// Child elements are not part of the environment; the read ends on its end element.
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
				{
					return;
				}
			}
		}

		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", this.name);
			xmlWriter.WriteAttributeString("Guid", this.guid);
			if (this.xmlDef != "")
			{
				xmlWriter.WriteAttributeString("XmlDef", this.xmlDef);
			}
			if (this.techComment != "")
			{
				xmlWriter.WriteAttributeString("TechComment", this.techComment);
			}
			xmlWriter.WriteEndElement();
		}
	}
}
