using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore.DatabaseTableUsageModel
{
    /// <summary>
    /// One database table used by a scheme, an event or a report, and how it is used. Automatic
    /// entries come from the analysis of queries and are recomputed; manual entries are kept.
    /// </summary>
    public class DatabaseTableUsageEntry : IAlfaXmlSerializable
    {
        public const string XMLTAG = "DatabaseTableUsageEntry";

        public string XmlElementTag => XMLTAG;

        public enum TableUsageMode
        {
            Read,
            Write,
        }

        /// <summary>
        /// May contain variables (e.g. @PARAM), see DatabaseTablesUsage.ApplyVariablesToTableName.
        /// </summary>
        public string TableName { get; set; } = "";

        public TableUsageMode UsageMode { get; set; } = TableUsageMode.Read;

        /// <summary>
        /// The usage mode as the design grids show and set it (the mode's name).
        /// </summary>
        public string UsageModeDesignTime
        {
            get { return UsageMode.ToString(); }
            set
            {
                TableUsageMode mode;
                if (Enum.TryParse(value, true, out mode))
                {
                    UsageMode = mode;
                }
            }
        }

        /// <summary>
        /// True while the table name of a new manual entry may still be typed in the designer;
        /// not stored.
        /// </summary>
        public bool TableNameEditable { get; set; }

        /// <summary>
        /// True for entries defined by the user; false for entries found by the analysis.
        /// </summary>
        public bool IsManualEntry { get; set; }

        /// <summary>
        /// Only meaningful for written tables: their indices are rebuilt after the usage.
        /// </summary>
        public bool RebuildIndicesAfterUsage { get; set; }

        public override string ToString()
        {
            return TableName + " (" + UsageMode + ")";
        }

        public void ReadXml(XmlReader xmlReader)
        {
            if (xmlReader.MoveToFirstAttribute())
            {
                do
                {
                    switch (xmlReader.Name)
                    {
                        case "TableName":
                            TableName = xmlReader.Value;
                            break;
                        case "UsageMode":
                            TableUsageMode mode;
                            if (Enum.TryParse(xmlReader.Value, true, out mode))
                            {
                                UsageMode = mode;
                            }
                            break;
                        case "IsManualEntry":
                            IsManualEntry = XmlConvert.ToBoolean(xmlReader.Value.ToLowerInvariant());
                            break;
                        case "RebuildIndicesAfterUsage":
                            RebuildIndicesAfterUsage = XmlConvert.ToBoolean(xmlReader.Value.ToLowerInvariant());
                            break;
                    }
                } while (xmlReader.MoveToNextAttribute());
            }
            xmlReader.MoveToElement();
            if (xmlReader.IsEmptyElement)
            {
                return;
            }
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == XMLTAG)
                {
                    return;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("TableName", TableName ?? "");
            xmlWriter.WriteAttributeString("UsageMode", UsageMode.ToString());
            xmlWriter.WriteAttributeString("IsManualEntry", XmlConvert.ToString(IsManualEntry));
            xmlWriter.WriteAttributeString("RebuildIndicesAfterUsage", XmlConvert.ToString(RebuildIndicesAfterUsage));
            xmlWriter.WriteEndElement();
        }
    }
}
