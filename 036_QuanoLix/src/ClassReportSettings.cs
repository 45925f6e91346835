/*
 * Report settings reuse ClassViewSettings wholesale and change only the element tag to
 * ReportSetting; ClassReportSettingsArray reads and writes a list of them inside a
 * ReportSettingArray element.
 */
using System.Collections.Generic;
using System.Xml;

namespace QuanoLix
{
    public class ClassReportSettings : ClassViewSettings
    {
        public const string XMLTAG_REPORT = "ReportSetting";

        public override string XmlElementTag
        {
            get { return XMLTAG_REPORT; }
        }

    }

    public class ClassReportSettingsArray : List<ClassReportSettings>, IAlfaXmlSerializable
    {
        public string XmlElementTag
        {
            get { return "ReportSettingArray"; }
        }

        public void ReadXml(XmlReader xmlReader)
        {
            // Existing items are dropped first, and an empty element returns at once because it
            // has no children or end tag.
            Clear();
            if (xmlReader.IsEmptyElement) return;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        // This literal must equal XMLTAG_REPORT; an element with any other name is
                        // not turned into a report setting.
                        if (xmlReader.Name == "ReportSetting")
                        {
                            var reportSetting = new ClassReportSettings();
                            reportSetting.ReadXml(xmlReader);
                            Add(reportSetting);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ReportSettingArray");
            ForEach(set => set.WriteXml(xmlWriter));
            xmlWriter.WriteEndElement();
        }
    }
}
