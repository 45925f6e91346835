/*
 * A licensable workspace read from XML attributes, together with its items. ProductScopeManager
 * indexes it by name and ID, and licenses refer to it by Name.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace AlfaCore.Licensing
{

	public class Workspace : IWorkspace
	{

		[XmlAttribute(AttributeName = "ID")]
		public string ID { get; set; } = "";

		[XmlAttribute(AttributeName = "Name")]
		public string Name { get; set; } = "";

		[XmlAttribute(AttributeName = "ProductCode")]
		public string ProductCode { get; set; }  = "";
	
		public List<WorkspaceItem> WorkspaceItems = new List<WorkspaceItem>();

		public override string ToString() => $"{Name} ({ID})";

	}
}
