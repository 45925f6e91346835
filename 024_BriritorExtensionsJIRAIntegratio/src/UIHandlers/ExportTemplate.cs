/*
 * Holds one named export template read from an ExportTemplate element. Each Definition child
 * becomes a TemplateDefinition that gives the template text for one format. ReadXml reads the name
 * attribute, then passes each Definition element to TemplateDefinition.ReadXml. That call consumes
 * everything up to the Definition's end tag, and this loop then continues until the ExportTemplate
 * end tag at the saved depth.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
	public class ExportTemplate
	{
		#region Private fields

		private List<TemplateDefinition> _exportDefinitions = new List<TemplateDefinition>();

		#endregion Private fields

		#region Public properties

		/// <summary>
		/// The name of this JIRA Export Template.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The various export definitions for this JIRA Export Template.
		/// </summary>
		public List<TemplateDefinition> ExportDefinitions
		{
			get { return _exportDefinitions; }
			set { _exportDefinitions = value; }
		}

		#endregion Public properties

		#region Public methods
		public void ReadXml(XmlReader reader)
		{
			//Read ExportTemplate attributes.
			ReadXmlAttributes(reader);

			// Taken once the reader is back on the element, so the loop stops at this element's
			// own EndElement.
			int depth = reader.Depth;

			//Self closing.
			if (reader.IsEmptyElement) { return; }

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						{
							if (string.Equals(reader.Name, "Definition", StringComparison.OrdinalIgnoreCase))
							{
								AddTemplateDefinition(reader);
							}

							break;
						}
					case XmlNodeType.EndElement:
						if (reader.Depth == depth) { return; }
						break;
				}
			}
		}
		#endregion Public methods

		#region Private methods
		private void ReadXmlAttributes(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				string attName = reader.Name.ToLowerInvariant();
				string value = reader.Value.Trim();

				// Every attribute other than name is ignored, and the name value is trimmed.
				if (attName == "name")
				{
					Name = value;
				}
			}

			reader.MoveToElement();
		}
		private void AddTemplateDefinition(XmlReader reader)
		{
			TemplateDefinition templateDef = new TemplateDefinition();

			templateDef.ReadXml(reader);

			_exportDefinitions.Add(templateDef);
		}

		#endregion Private methods
	}
}
