/*
 * Maps a portfolio-analysis report perspective to and from one XML element, reading IsCurrent,
 * PerspectiveType and ReportDef from attributes and writing the same three. Content inside the
 * element is read past and not kept.
 */
using System;
using QuanoLix;
using System.Xml;
using static AlfaCore.DataWorkbench.DataWorkbenchPerspectiveDef;

namespace AlfaCore.DataWorkbench;
/// <summary>
/// Описание отчета по портфельному анализу
/// </summary>
public class DataWorkbenchPortfolioReportDef : DataWorkbenchPerspectiveDef, IAlfaXmlSerializable
{
	public const string XMLTAG = "DataWorkbenchPortfolioReportDef";

	/// <inheritdoc/>
	public override string XmlElementTag => XMLTAG;

	/// <summary>
	/// Описание отчета
	/// </summary>
	public string ReportDef { get; set; } = "";

	/// <summary>
	/// Конструктор
	/// </summary>
	public DataWorkbenchPortfolioReportDef() : base(DataWorkbenchPerspectiveType.PortfolioReport)
	{
	}
	/// <summary>
	/// Lets the same definition be created under another perspective type; the XML may still
	/// override it.
	/// </summary>
	public DataWorkbenchPortfolioReportDef(DataWorkbenchPerspectiveType aType) : base(aType)
	{
	}

	/// <inheritdoc/>
	public override void ReadXml(XmlReader reader)
	{
		string attr;
		attr = reader.GetAttribute("IsCurrent");
		if (!string.IsNullOrEmpty(attr))
			IsCurrent = XmlConvert.ToBoolean(attr);

		// An absent or unparsable value keeps the type set by the constructor.
		attr = reader.GetAttribute("PerspectiveType");
		DataWorkbenchPerspectiveType pType;
		if (!string.IsNullOrEmpty(attr) &&
			Enum.TryParse(attr, out pType))
			PerspectiveType = pType;

		// A missing attribute gives null here rather than the empty default.
		ReportDef = reader.GetAttribute("ReportDef");

		// An empty element has no end tag to reach, so the loop runs only for elements with
		// content.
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

		xmlWriter.WriteEndElement();
	}
}
