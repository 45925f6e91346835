/*
 * Holds a data-quality perspective (a chart definition string and a list of group names) and maps
 * it to and from one XML element. ReadXml takes every value from the element's attributes and then
 * skips content up to the first end tag. WriteXml emits the same attribute names, so the two
 * methods must change together.
 */
using System;
using QuanoLix;
using System.Xml;
using static AlfaCore.DataWorkbench.DataWorkbenchPerspectiveDef;

namespace AlfaCore.DataWorkbench;
public class DataWorkbenchDataQualityDef : DataWorkbenchPerspectiveDef, IAlfaXmlSerializable
{
	public const string XMLTAG = "DataWorkbenchDataQualityDef";

	/// <inheritdoc/>
	public override string XmlElementTag => XMLTAG;

	public string BusinessChartXmlDef { get; set; } = "";

	public AlfaStrArray DataQualityGroups { get; set; } = new();
	
	/// <summary>
	/// Конструктор
	/// </summary>
	public DataWorkbenchDataQualityDef() : base(DataWorkbenchPerspectiveType.DataQuality)
	{
	}

	/// <inheritdoc/>
	public override void ReadXml(XmlReader reader)
	{
		string attr;
		attr = reader.GetAttribute("IsCurrent");
		if (!string.IsNullOrEmpty(attr))
			IsCurrent = XmlConvert.ToBoolean(attr);

		// An absent or unparsable value leaves PerspectiveType as it was, which is the DataQuality
		// type set by the constructor on a fresh object.
		attr = reader.GetAttribute("PerspectiveType");
		DataWorkbenchPerspectiveType pType;
		if (!string.IsNullOrEmpty(attr) &&
			Enum.TryParse(attr, out pType))
			PerspectiveType = pType;

		// A missing attribute makes this null rather than the empty default, which is why WriteXml
		// reads it through ?..
		BusinessChartXmlDef = reader.GetAttribute("BusinessChartXmlDef");

		// A missing attribute keeps the current list; the comma separator matches the one WriteXml
		// joins with.
		attr = reader.GetAttribute("DataQualityGroups");
		if (!string.IsNullOrEmpty(attr))
			DataQualityGroups = new AlfaStrArray(attr, ",");

		if (!reader.IsEmptyElement)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
	}	

	/// <inheritdoc/>
	public override void WriteXml(AlfaXmlWriter xmlWriter)
	{
		xmlWriter.WriteStartElement(XMLTAG);
		xmlWriter.WriteAttributeString("IsCurrent", XmlConvert.ToString(IsCurrent));
		// An empty list writes no attribute, and ReadXml then keeps its default empty list.
		if(DataQualityGroups?.Count > 0)
			xmlWriter.WriteAttributeString("DataQualityGroups", DataQualityGroups.ToString(","));		
		xmlWriter.WriteAttributeString("PerspectiveType", PerspectiveType.ToString());
		xmlWriter.WriteAttributeString("BusinessChartXmlDef", BusinessChartXmlDef?.ToString());

		xmlWriter.WriteEndElement();
	}
}
