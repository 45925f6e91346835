/*
 * A workspace child read from XML. Active_RT is not serialized and is reset on every
 * ReadFromDatabase from the use case of the same name.
 */
using System.Xml;
using System.Xml.Serialization;

namespace AlfaCore.Licensing
{

	public class WorkspaceItem: IWorkspace
	{
		[XmlAttribute(AttributeName = "ID")]
		public string ID { get; set; } = "";

		[XmlAttribute(AttributeName = "Name")]
		public string Name { get; set; } = "";
		
		[XmlIgnore]
		public bool Active_RT { get; set; } = true;

		public override string ToString() => $"{Name} ({ID})";

	}
}
