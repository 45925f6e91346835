/*
 * Holds a Kanban perspective of a data workbench, with a report definition string and a subtype,
 * and maps it to one XML element that has attributes only. DataWorkbenchConfig.ReadXml builds it
 * for DataWorkbenchKanbanReportDef elements.
 */
using System;
using System.Xml;

using QuanoLix;

namespace AlfaCore.DataWorkbench
{
    public class DataWorkbenchKanbanReportDef : DataWorkbenchPerspectiveDef
    {
        public const string XMLTAG = "DataWorkbenchKanbanReportDef";
        public string KanbanReportDef { get; set; } = "";
        /// <summary>
        /// This default applies only to new objects; ReadXml overwrites it with the SubType
        /// attribute, which is null when that attribute is missing.
        /// </summary>
        public string SubType { get; set; } = "AffinityMatrix";
        public override string XmlElementTag => XMLTAG;

        public DataWorkbenchKanbanReportDef():base(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Kanban)
        {
        }

        public DataWorkbenchKanbanReportDef(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType aType) : base(aType)
        {
        }

        public override void ReadXml(XmlReader reader)
        {
            var isCurrent = reader.GetAttribute("IsCurrent");
            if (!string.IsNullOrEmpty(isCurrent)) IsCurrent = XmlConvert.ToBoolean(isCurrent);
            var perspectiveType = reader.GetAttribute("PerspectiveType");

            // A missing or unparsable PerspectiveType attribute keeps the Kanban type set by the
            // parameterless constructor.
            if (!string.IsNullOrEmpty(perspectiveType))
                if (Enum.TryParse(perspectiveType, out DataWorkbenchPerspectiveType perspectiveType2))
                    PerspectiveType = perspectiveType2;
            KanbanReportDef = reader.GetAttribute("KanbanReportDef");
            SubType = reader.GetAttribute("SubType");

            // A self-closing element has no end tag to stop the loop, so reading stops here.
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
            xmlWriter.WriteAttributeString("KanbanReportDef", KanbanReportDef);
            xmlWriter.WriteAttributeString("SubType", SubType);
            // Written as the enum name, which Enum.TryParse in ReadXml turns back into the same
            // value.
            xmlWriter.WriteAttributeString("PerspectiveType", PerspectiveType.ToString());
            xmlWriter.WriteEndElement();
        }
    }
}
