using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// Reference from a node or connection description of a diagram to a view of the model,
	/// named by ViewName. It is read from and written to XML as the "AlfaDiagramRefView" element.
	/// </summary>
	public class AlfaDiagramRefView : IAlfaXmlSerializable
	{
		public const string XMLTAG = "AlfaDiagramRefView";

		/// <summary>
		/// The name of the referenced view.
		/// </summary>
		public string ViewName { get; set; } = "";

		public AlfaDiagramRefView()
		{
		}

		public string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// A missing "View" attribute keeps the current name. MoveToElement returns the reader to
		/// the element.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			string s = reader.GetAttribute("View");
			if (s != null)
				ViewName = s;
			reader.MoveToElement();
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("View", ViewName);
			xmlWriter.WriteEndElement();
		}
	}
}
