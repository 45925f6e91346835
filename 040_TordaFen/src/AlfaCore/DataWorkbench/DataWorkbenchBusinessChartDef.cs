/*
 * Holds one chart perspective of a data workbench and maps it to and from a single XML element.
 * The element's attributes carry the current flag, the perspective type, the chart definition text
 * and the chart type name. DataWorkbenchConfig.ReadXml creates it for both
 * DataWorkbenchBusinessChartDef and DataWorkbenchPieChartDef elements, and
 * DataWorkbenchConfig.GetCurrentVisualizationType parses ChartType by name into a visualization
 * type.
 */
using System;
using System.ComponentModel;
using System.Xml;

using QuanoLix;

namespace AlfaCore.DataWorkbench
{
    public class DataWorkbenchBusinessChartDef : DataWorkbenchPerspectiveDef
    {
        public const string XMLTAG = "DataWorkbenchBusinessChartDef";
        public string BusinessChartXmlDef { get; set; } = "";
        public string ChartType { get; set; } = "";
        public override string XmlElementTag => XMLTAG;
        public enum DWBBusinessChartReportType
        {
            [Description("Pie Chart")]
            PieChart = 1,
            [Description("Line Chart")]
            LineChart = 2,
            [Description("Bar Chart")]
            BarChart = 3,
            [Description("Radar Chart")]
            RadarChart = 4,
            [Description("Area Chart")]
            AreaChart = 7,
            [Description("Doughnut Chart")]
            DoughnutChart = 10,
        }

        /// <summary>
        /// The parameterless form starts as PieChart; ReadXml replaces that only when a
        /// PerspectiveType attribute parses as an enum name or number.
        /// </summary>
        public DataWorkbenchBusinessChartDef():base(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.PieChart)
        {
        }

        public DataWorkbenchBusinessChartDef(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType aType) : base(aType)
        {
        }

        public override void ReadXml(XmlReader reader)
        {
            var isCurrent = reader.GetAttribute("IsCurrent");
            if (!string.IsNullOrEmpty(isCurrent)) IsCurrent = XmlConvert.ToBoolean(isCurrent);
            var perspectiveType = reader.GetAttribute("PerspectiveType");
            if (!string.IsNullOrEmpty(perspectiveType))
                if (Enum.TryParse(perspectiveType, out DataWorkbenchPerspectiveType perspectiveType2))
                    PerspectiveType = perspectiveType2;
            // GetAttribute yields null for a missing attribute, so the empty-string defaults
            // become null when the attribute is absent.
            BusinessChartXmlDef = reader.GetAttribute("BusinessChartXmlDef");
            ChartType = reader.GetAttribute("ChartType");
            // Attributes are read before any Read call moves off the start tag; for a self-closing
            // element the loop is skipped, since it has no end tag of its own and reading would
            // run past this element.
            if (reader.IsEmptyElement) return;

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

        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("IsCurrent", XmlConvert.ToString(IsCurrent));
            xmlWriter.WriteAttributeString("BusinessChartXmlDef", BusinessChartXmlDef);
            xmlWriter.WriteAttributeString("PerspectiveType", PerspectiveType.ToString());
            xmlWriter.WriteAttributeString("ChartType", ChartType);
            xmlWriter.WriteEndElement();
        }
    }
}
