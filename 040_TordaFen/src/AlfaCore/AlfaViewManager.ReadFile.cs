using System;
using System.Xml;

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
	}
}
