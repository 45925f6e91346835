using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public partial class AppBookMark
	{
		/// <summary>
		/// IAlfaXmlSerializable: reads the bookmark from the reader, which stands on its element.
		/// The context instances the bookmark holds are resolved in the model source of the
		/// runtime environment (AlfaRunTimeEnv.ModelSource); a caller that has its own model
		/// source calls ReadXml(AlfaModelSource, XmlReader).
		/// </summary>
		void IAlfaXmlSerializable.ReadXml(XmlReader reader)
		{
			ReadXml(AlfaRunTimeEnv.ModelSource, reader);
		}
	}
}
