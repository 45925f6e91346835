/*
 * Holds a Gantt report perspective: a report definition string and a flag for showing life-cycle
 * phases. ReadXml takes every value from the element's attributes and then skips content up to the
 * first end tag. WriteXml writes the same four attributes, so names must stay in step.
 */
using System;
using QuanoLix;
using System.Xml;
using static AlfaCore.DataWorkbench.DataWorkbenchPerspectiveDef;

namespace AlfaCore.DataWorkbench;
public class DataWorkbenchGanttReportDef : DataWorkbenchPerspectiveDef, IAlfaXmlSerializable
{
	public const string XMLTAG = "DataWorkbenchGanttReportDef";

	/// <inheritdoc/>
	public override string XmlElementTag => XMLTAG;

	public string ReportDef { get; set; } = "";

	/// <summary>
	/// Надо ли показывать этапы жизненного цикла
	/// </summary>
	public bool ShowPhaseLifeCycle { get; set; } = true;

	/// <summary>
	/// Конструктор
	/// </summary>
	public DataWorkbenchGanttReportDef() : base(DataWorkbenchPerspectiveType.Gantt)
	{
	}
	/// <summary>
	/// Lets a caller reuse this shape under another perspective type; ReadXml may still replace the
	/// type from the XML.
	/// </summary>
	public DataWorkbenchGanttReportDef(DataWorkbenchPerspectiveType aType) : base(aType)
	{
	}

	/// <inheritdoc/>
	public override void ReadXml(XmlReader reader)
	{
		string attr;
		attr = reader.GetAttribute("IsCurrent");
		if (!string.IsNullOrEmpty(attr))
			IsCurrent = XmlConvert.ToBoolean(attr);

		// An absent or unparsable value keeps the type chosen in the constructor.
		attr = reader.GetAttribute("PerspectiveType");
		DataWorkbenchPerspectiveType pType;
		if (!string.IsNullOrEmpty(attr) &&
			Enum.TryParse(attr, out pType))
			PerspectiveType = pType;


		// With no ReportDef attribute this becomes null, not the empty default.
		ReportDef = reader.GetAttribute("ReportDef");

		// With no attribute the flag keeps its current value, true on a new object.
		attr = reader.GetAttribute("ShowPhaseLifeCycle");
		if (!string.IsNullOrEmpty(attr))
			ShowPhaseLifeCycle = XmlConvert.ToBoolean(attr);

		// Child elements are read past and ignored; the method returns at the first end tag,
		// leaving the reader on it.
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
		xmlWriter.WriteAttributeString("ReportDef", ReportDef);
		xmlWriter.WriteAttributeString("PerspectiveType", PerspectiveType.ToString());
		xmlWriter.WriteAttributeString("ShowPhaseLifeCycle", XmlConvert.ToString(ShowPhaseLifeCycle));

		xmlWriter.WriteEndElement();
	}
}
