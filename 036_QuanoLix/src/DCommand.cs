/*
 * Data contract for one diagram command record, holding the target object's id, old and new
 * values, type and an integer.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace QuanoLix
{
	[DataContract]
	public class DCommand
	{
		public AlfaDiagramObject pObj;
		[DataMember]
		public string type = "";
		public object tagObj;
		[DataMember]
		public string obj = "";
		[DataMember]
		public string ov = "";
		[DataMember]
		public string nv = "";
		[DataMember]
		public int inv;
	}
}
