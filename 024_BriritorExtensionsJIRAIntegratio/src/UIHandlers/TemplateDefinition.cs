/*
 * Reads the template text for one format from a Definition element, taking the format attribute
 * and then the value of the first child node.
 */
using System.Xml;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
	public class TemplateDefinition
	{
		#region Public properties

		public string Format { get; set; }
		public string Template { get; set; }

		#endregion Public properties

		#region Public methods

		public void ReadXml(XmlReader reader)
		{
			// Taken before the attributes are read. This is still the element's own depth, because
			// ReadXmlAttributes returns the reader to the element.
			int depth = reader.Depth;

			//Read Template Definition attributes.
			ReadXmlAttributes(reader);

			//Self closing.
			if (reader.IsEmptyElement) { return; }

			// Only the first node after the start tag is kept, so text that is split across
			// several nodes keeps just its first part. For an element with empty content, that
			// node is the end tag, and Template becomes empty.
			reader.Read();
			Template = reader.Value;
			if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth) { return; }

			// Skips the remaining content up to this element's end tag, so the parent loop resumes
			// after it.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth) { return; }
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

				if (attName == "format")
				{
					Format = value;
				}
			}

			reader.MoveToElement();
		}

		#endregion Private methods
	}
}
