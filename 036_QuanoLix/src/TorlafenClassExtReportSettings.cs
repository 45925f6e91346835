/*
 * Describes how one report is exposed for a class (name, caption, access right, group and optional
 * class name) and stores it as a single ClassExtReportSetting element whose values are read
 * without visiting children. A list type holds many of these, reads them from and writes them to a
 * ClassExtReportSettingArray wrapper, and finds reports by name. IsEqual compares two settings
 * field by field.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace QuanoLix
{
    public class AlfaClassExtReportSettings: IAlfaXmlSerializable
    {
      public string ReportName { get; set; } = "";
      public string ReportCaption { get; set; } = "";
      public DataWorkbenchReportAccessRight AccessRight { get; set; } 
        /// <summary>
        /// A string view of AccessRight, marked JsonIgnore so that JSON carries only AccessRight
        /// itself. The setter keeps the current value when the text does not parse. Enum.TryParse
        /// here is case-sensitive and also accepts numeric text, converting it even when no named
        /// member has that value.
        /// </summary>
        [JsonIgnore]
       public string AccessRight_Design
        {
            get
            {
                return AccessRight.ToString();
            }
            set
            {
                DataWorkbenchReportAccessRight type;
                if(Enum.TryParse(value, out type))
                {
                    AccessRight = type;
                }
            }
        }

        public string Group { get; set; } = "";

        public string ClassName { set; get; }


        public const string XMLTAG = "ClassExtReportSetting";
        public string XmlElementTag { get { return XMLTAG; } }


        public void ReadXml(System.Xml.XmlReader reader)
        {
            ReportName = XmlSerializableUtils.GetString(reader, "ReportName");
            ReportCaption = XmlSerializableUtils.GetString(reader, "ReportCaption");

            // Undefined is passed as the fallback for AccessRight. ReadXml reads only named values
            // and never moves the reader forward, so the array's loop continues from this element.
            AccessRight = XmlSerializableUtils.GetEnum<DataWorkbenchReportAccessRight>(reader, "AccessRight", DataWorkbenchReportAccessRight.Undefined);

            Group = XmlSerializableUtils.GetString(reader, "Group");

            // ClassName is assigned only when non-whitespace, and WriteXml omits a blank one, so a
            // blank ClassName round-trips as absent.
            if (!String.IsNullOrWhiteSpace(XmlSerializableUtils.GetString(reader, "ClassName")))
            {
                ClassName = XmlSerializableUtils.GetString(reader, "ClassName");
            }
        }

        /// <summary>
        /// The method is virtual, but the element name comes from the XMLTAG constant rather than
        /// XmlElementTag. A subclass that keeps this method therefore still writes
        /// ClassExtReportSetting.
        /// </summary>
        public virtual void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(AlfaClassExtReportSettings.XMLTAG);

            XmlSerializableUtils.WriteString(xmlWriter, "ReportName", ReportName);
            XmlSerializableUtils.WriteString(xmlWriter, "ReportCaption", ReportCaption);

            XmlSerializableUtils.WriteEnum(xmlWriter, "AccessRight", AccessRight);
            XmlSerializableUtils.WriteString(xmlWriter, "Group", Group);

            if (!String.IsNullOrWhiteSpace(ClassName))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "ClassName", ClassName);
            }

            xmlWriter.WriteEndElement();

        }

        /// <summary>
        /// Compares ReportName, ReportCaption, AccessRight and Group, using ordinal string equality
        /// for the strings. ClassName is not compared, so two settings that differ only there count
        /// as equal; a null argument gives false.
        /// </summary>
        public bool IsEqual(AlfaClassExtReportSettings val)
        {
            if (val == null)
            {
                return false;
            }

            if (val.ReportName != this.ReportName)
                return false;

            if (val.ReportCaption != this.ReportCaption)
                return false;

            if (val.AccessRight != this.AccessRight)
                return false;

            if (val.Group != this.Group)
                return false;

            return true;
        }

    }

    public class AlfaClassExtReportSettingsArray : List<AlfaClassExtReportSettings>, IAlfaXmlSerializable
    {
        public string XmlElementTag { get { throw new NotImplementedException(); } }

        /// <summary>
        /// True when any report has exactly this ReportName; the comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        public bool HasReport(string aName)
        {
            return this.Find(s => s.ReportName == aName) != null;
        }
        /// <summary>
        /// Returns the first report with this ReportName, or null when none matches.
        /// </summary>
        public AlfaClassExtReportSettings GetReport(string aName)
        {
            return this.Find(s => s.ReportName == aName);
        }
        public void ReadXml(System.Xml.XmlReader xmlReader)
        {
            // Clearing first makes a read replace the list; a self-closing wrapper leaves it
            // empty.
            this.Clear();

            if (xmlReader.IsEmptyElement) return;

            // Report elements are built from their named values alone, other element names are
            // skipped, and the loop returns at the first EndElement it meets.
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == AlfaClassExtReportSettings.XMLTAG)
                        {
                            var Item = new AlfaClassExtReportSettings();
                            Item.ReadXml(xmlReader);
                            this.Add(Item);
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // The wrapper name is fixed here, while ReadXml accepts whatever element the reader is
            // positioned on.
            xmlWriter.WriteStartElement("ClassExtReportSettingArray");

            this.ForEach(set =>
            {
                set.WriteXml(xmlWriter);
            });

            xmlWriter.WriteEndElement();
        }


    }
}
