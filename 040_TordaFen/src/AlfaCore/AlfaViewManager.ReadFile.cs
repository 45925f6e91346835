using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaViewManager
	{
		/// <summary>Reads the presentation model from a file written as ReadXml reads it.</summary>
		public void ReadXml(string aFileName)
		{
			XmlReaderSettings settings = new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit };
			using (XmlReader reader = XmlReader.Create(aFileName, settings))
				ReadXml(reader);
		}

		/// <summary>Writes the presentation model to a file that ReadXml(string) reads.</summary>
		public void WriteXml(string aFileName)
		{
			using (AlfaXmlWriter writer = new AlfaXmlWriter(aFileName, System.Text.Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				WriteXml(writer);
			}
		}
	}
}
