using System.Xml;

namespace TordaFen
{
	public class SelectableTeam
	{
		public const string XMLTAG = "SelectableTeam";

		private string id = "";

		public string ID
		{
			get { return id; }
		}

		public void WriteXml(QuanoLix.TorlafenXmlWriter xmlWriter)
		{

		}

		public void ReadXml(XmlReader reader)
		{
			QuanoLix.XmlSerializableUtils.GetStringValue(reader, "ID", out id);
		}
	}
}
