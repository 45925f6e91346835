/*
 * XML binding for an OrderedFields element that holds repeated EditableClassViewFieldDef child
 * elements in order.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Briritor.Extensions.Core
{
	[XmlRoot(ElementName="OrderedFields")]
	public class OrderedFieldsDef
	{
		[XmlElement(ElementName="EditableClassViewFieldDef")]
		public List<EditableClassViewFieldDef> EditableClassViewFieldDef { get; set; }
	}
}
