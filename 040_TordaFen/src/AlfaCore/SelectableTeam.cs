/*
 * Holds a team identifier filled from the ID value during ReadXml and exposed read-only.
 */
using System.Xml;

namespace AlfaCore
{
	public class SelectableTeam
	{
		public const string XMLTAG = "SelectableTeam";

		/// <summary>
		/// Starts empty, so ID is never null before ReadXml runs.
		/// </summary>
		private string id = "";

		public string ID
		{
			get { return id; }
		}

		public void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
		{

		}

		public void ReadXml(XmlReader reader)
		{
			QuanoLix.XmlSerializableUtils.GetStringValue(reader, "ID", out id);
		}
	}
}
