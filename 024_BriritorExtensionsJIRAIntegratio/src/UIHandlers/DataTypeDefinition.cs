/*
 * Holds one variant of a data type as read from a Definition element. The variant carries a
 * caption, a compatible type list, normal and GDPR export template names, and the RequiredProperty
 * entries under a nested RequiredProperties element. ReadXml reads the attributes first, then
 * walks the child nodes until its own end tag. Each RequiredProperty element is handed to a new
 * RequiredProperty, which reads only that element's attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
	public class DataTypeDefinition
	{
		private List<RequiredProperty> _requiredProperties = new List<RequiredProperty>();

		#region Public properties

		public string Name { get; set; }
		public string Caption { get; set; }
		public string CompatibleAlfaDataTypes { get; set; }
		public string ExportTemplate { get; set; }
		public string ExportTemplateGDPR { get; set; }

		public List<RequiredProperty> RequiredProperties
		{
			get { return _requiredProperties; }
		}

		#endregion Public properties

		#region Public methods
		public void ReadXml(XmlReader reader)
		{
			//Read DataType attributes.
			ReadXmlAttributes(reader);

			// Depth is read after ReadXmlAttributes has moved the reader back to the element, so
			// it is the element's own depth. The EndElement at that same depth is this element's
			// closing tag and ends the loop.
			int depth = reader.Depth;

			//Self closing.
			if (reader.IsEmptyElement) { return; }

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						{
							if (string.Equals(reader.Name, "RequiredProperties", StringComparison.OrdinalIgnoreCase))
							{
								AddRequiredProperties(reader);
							}
							break;
						}
					case XmlNodeType.EndElement:
						if (reader.Depth == depth) { return; }
						break;
				}
			}
		}

		/// <summary>
		/// Attribute names are matched case-insensitively by lowercasing them. Values are trimmed,
		/// and unknown attributes are ignored.
		/// </summary>
		public void ReadXmlAttributes(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				string attName = reader.Name.ToLowerInvariant();
				string value = reader.Value.Trim();

				switch (attName)
				{
					case "name":
						Name = value;
						break;
					case "caption":
						Caption = value;
						break;
					// The configuration attribute is compatiblebriritordatatypes; its value is
					// stored in CompatibleAlfaDataTypes.
					case "compatiblebriritordatatypes":
						CompatibleAlfaDataTypes = value;
						break;
					case "exporttemplate":
						ExportTemplate = value;
						break;
					case "exporttemplategdpr":
						ExportTemplateGDPR = value;
						break;
				}
			}

			// Callers read Depth and IsEmptyElement next, and these would describe the attribute
			// node if the reader were not moved back to the element.
			reader.MoveToElement();
		}

		#endregion Public methods

		#region Private methods

		private void AddRequiredProperties(XmlReader reader)
		{
			// RequiredProperty elements are picked up at any depth inside RequiredProperties,
			// until the EndElement at this depth.
			int depth = reader.Depth;

			//Self closing.
			if (reader.IsEmptyElement) { return; }

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						{
							if (string.Equals(reader.Name, "RequiredProperty", StringComparison.OrdinalIgnoreCase))
							{
								AddRequiredProperty(reader);
							}
							break;
						}
					case XmlNodeType.EndElement:
						if (reader.Depth == depth) { return; }
						break;
				}
			}
		}

		/// <summary>
		/// Only the attributes are read here. The reader stays on the RequiredProperty start tag,
		/// and the outer loop steps over any content inside it.
		/// </summary>
		private void AddRequiredProperty(XmlReader reader)
		{
			RequiredProperty req = new RequiredProperty();

			req.ReadXmlAttributes(reader);

			RequiredProperties.Add(req);
		}

		#endregion Private methods

		#region Public methods

		public string GetRequiredPropertyCaption(string reqPropName)
		{
			// The name match is exact and case-sensitive, and Find returns the first entry when
			// names are duplicated.
			RequiredProperty reqProp = RequiredProperties.Find(x => x.Name.Equals(reqPropName));

			return reqProp.Caption;
		}
		#endregion Public methods
	}
}
