/*
 * Keeps a serializable record of long timestamps for the database, server, bridge and web-server
 * stages, plus an XML table model built on ArrayList: a root holds tables, a table holds rows, and
 * a row holds cells. Writing goes top-down: each level opens its element, has each child write
 * itself in list order, then closes the element. Reading mirrors this: each ReadXml starts with
 * the reader on its own start element and reads children until its matching end element, so the
 * parent's loop resumes there. All tag and attribute names are shared through the SysInfoXml
 * constants, and SystemTest gathers alias XML, database info and host info as strings.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Management;
using QuanoLix;

namespace AlfaCore.SystemDiagnostic
{
    /// <summary>
    /// Holds values only: nothing is validated or derived here, the unit of the timestamps is not
    /// fixed by this class, and a field that was never set reads as 0.
    /// </summary>
    [Serializable]
    public class PerformanceObject
    {
        public PerformanceObject()
        {
        }

        private long dbCreateTableStartTime;
        private long dbCreateTableEndTime;
        private long dbWriteToTableStartTime;
        private long dbWriteToTableEndTime;

        private long alfaServerStartTime;
        private long alfaServerDbReleasedTime;
        private long alfaServerEndTime;

        private long serverBridgeStartTime;
        private long serverBridgeAfterCallToServerTime;
        private long serverBridgeEndTime;

        private long webServerStartTime;
        private long webServerEndTime;

        public long DbCreateTableStartTime
        {
            get => dbCreateTableStartTime;
            set => dbCreateTableStartTime = value;
        }

        public long DbCreateTableEndTime
        {
            get => dbCreateTableEndTime;
            set => dbCreateTableEndTime = value;
        }

        public long DbWriteToTableStartTime
        {
            get => dbWriteToTableStartTime;
            set => dbWriteToTableStartTime = value;
        }

        public long DbWriteToTableEndTime
        {
            get => dbWriteToTableEndTime;
            set => dbWriteToTableEndTime = value;
        }

        public long AlfaServerStartTime
        {
            get => alfaServerStartTime;
            set => alfaServerStartTime = value;
        }

        public long AlfaServerDbReleasedTime
        {
            get => alfaServerDbReleasedTime;
            set => alfaServerDbReleasedTime = value;
        }

        public long AlfaServerEndTime
        {
            get => alfaServerEndTime;
            set => alfaServerEndTime = value;
        }

        public long ServerBridgeAfterCallToServerTime
        {
            get => serverBridgeAfterCallToServerTime;
            set => serverBridgeAfterCallToServerTime = value;
        }

        public long ServerBridgeStartTime
        {
            get => serverBridgeStartTime;
            set => serverBridgeStartTime = value;
        }

        public long ServerBridgeEndTime
        {
            get => serverBridgeEndTime;
            set => serverBridgeEndTime = value;
        }

        public long WebServerStartTime
        {
            get => webServerStartTime;
            set => webServerStartTime = value;
        }

        public long WebServerEndTime
        {
            get => webServerEndTime;
            set => webServerEndTime = value;
        }

    }

    /// <summary>
    /// Root of the document, written as the "main" element; its items must be SysInfoXmlTable,
    /// because the typed indexer casts and would throw InvalidCastException on anything added
    /// another way through the base list.
    /// </summary>
    public class SysInfoXml : ArrayList, IAlfaXmlSerializable
    {
        public SysInfoXmlTable this[int index]
        {
            get => (SysInfoXmlTable)base[index];
            set => base[index] = value;
        }

        /// <summary>
        /// Appends before returning, so tables appear in the XML in the order AddTable is called
        /// and the caller fills the returned table in place.
        /// </summary>
        public SysInfoXmlTable AddTable()
        {
            SysInfoXmlTable table = new SysInfoXmlTable();
            this.Add(table);
            return table;
        }

        public string XmlElementTag
        {
            get { return SysInfoXml.MainTagName; }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(SysInfoXml.MainTagName);

            for (int i = 0; i < this.Count; i++)
                this[i].WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the start element of main; existing tables are kept and read ones
        /// are appended. Any element other than table is skipped, and each table's own ReadXml
        /// consumes everything up to its end tag before this loop checks for the end of main.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == SysInfoXml.SectionTableTagName)
                    AddTable().ReadXml(reader);

                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == SysInfoXml.MainTagName)
                    break;
            }
        }

        /// <summary>
        /// Serializes the whole tree to a UTF-8 MemoryStream and reads it back as a string with the
        /// same encoding; an exception while writing propagates after the finally block has closed
        /// whatever was opened.
        /// </summary>
        public string GetXmlText()
        {
            string result = "";
            AlfaXmlWriter xmlWriter = null;
            StreamReader reader = null;
            Encoding encoding = System.Text.Encoding.UTF8;
            try
            {
                MemoryStream stream = new MemoryStream();
                xmlWriter = new AlfaXmlWriter(stream, encoding);
                this.WriteXml(xmlWriter);
                // Flush must come before rewinding, otherwise output still buffered in the writer
                // would be missing from what the reader sees.
                xmlWriter.Flush();

                // Rewinding to the start lets ReadToEnd return the whole document rather than
                // nothing.
                stream.Position = 0;
                reader = new StreamReader(stream, encoding);
                result = reader.ReadToEnd();
            }
            finally
            {
                if (xmlWriter != null)
                    xmlWriter.Close();
                if (reader != null)
                    reader.Close();
            }
            return result;
        }

        /// <summary>
        /// ReadXml methods compare these names exactly, so changing one means documents written
        /// with the old name are silently skipped when read.
        /// </summary>
        public const string MainTagName = "main";
        public const string SectionTableTagName = "table";
        public const string SectionTableCaptionAttrName = "caption";
        public const string SectionTableRowTagName = "row";
        public const string SectionTableRowHeaderAttrName = "colheader";
        public const string SectionTableCellTagName = "cell";
        public const string SectionTableCellAlignAttrName = "align";
        public const string SectionTableCellHeaderAttrName = "rowheader";
    }


    /// <summary>
    /// One table element with an optional caption; its items are rows, accessed through a casting
    /// indexer like the root.
    /// </summary>
    public class SysInfoXmlTable : ArrayList, IAlfaXmlSerializable
    {
        public string Caption
        {
            get => caption;
            set => caption = value;
        }
        /// <summary>
        /// An empty caption is the "no caption" state: WriteXml omits the attribute for it.
        /// </summary>
        private string caption = "";

        public SysInfoXmlTable.Row this[int index]
        {
            get => (SysInfoXmlTable.Row)base[index];
            set => base[index] = value;
        }

        public SysInfoXmlTable.Row AddRow()
        {
            return this.AddRow(false);
        }

        public SysInfoXmlTable.Row AddHeaderRow()
        {
            return this.AddRow(true);
        }

        /// <summary>
        /// The flag becomes the row's colheader attribute, marking a header row as opposed to a
        /// data row.
        /// </summary>
        private SysInfoXmlTable.Row AddRow(bool bHeaders)
        {
            SysInfoXmlTable.Row row = new SysInfoXmlTable.Row();
            row.Headers = bHeaders;
            this.Add(row);
            return row;
        }

        public string XmlElementTag
        {
            get { return SysInfoXml.SectionTableTagName; }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(SysInfoXml.SectionTableTagName);
            // Omitting the empty caption still round-trips, because ReadXml leaves caption at its
            // default when the attribute is absent.
            if (caption != "")
                xmlWriter.WriteAttributeString(SysInfoXml.SectionTableCaptionAttrName, caption);

            for (int i = 0; i < this.Count; i++)
                this[i].WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Attributes live on the start element, so the caption is read before the empty-element
        /// check; returning first would lose it for a table with no rows.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            string captionAttr = reader.GetAttribute(SysInfoXml.SectionTableCaptionAttrName);
            if (captionAttr != null)
                caption = captionAttr;
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == SysInfoXml.SectionTableRowTagName)
                    AddRow().ReadXml(reader);
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == SysInfoXml.SectionTableTagName)
                    break;
            }
        }

        /// <summary>
        /// A single value with alignment and a row-header flag; unlike the other levels it holds no
        /// children.
        /// </summary>
        public class Cell
        {
            public Cell()
            {
            }

            /// <summary>
            /// Chains to the parameterless constructor, then sets the value and the row-header
            /// flag; Alignment is left at its default.
            /// </summary>
            public Cell(string aVal, bool RowHeader)
                : this()
            {
                val = aVal;
                bRowHeader = RowHeader;
            }

            private bool bRowHeader;
            private string val = "";
            private HorAlignment al;

            public string Value
            {
                get => val;
                set => val = value;
            }

            public HorAlignment Alignment
            {
                get => al;
                set => al = value;
            }

            public bool RowHeader
            {
                get => bRowHeader;
                set => bRowHeader = value;
            }

            public void WriteXml(AlfaXmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement(SysInfoXml.SectionTableCellTagName);
                // The enum name written here is what ReadXml parses back with Enum.Parse, so
                // renaming a HorAlignment member breaks reading of documents that use the old
                // name.
                xmlWriter.WriteAttributeString(SysInfoXml.SectionTableCellAlignAttrName, al.ToString());
                xmlWriter.WriteAttributeString(SysInfoXml.SectionTableCellHeaderAttrName, XmlConvert.ToString(bRowHeader));
                // The value is emitted as CDATA, which is why ReadXml takes the text only from
                // CDATA nodes.
                xmlWriter.WriteCData(val);
                xmlWriter.WriteEndElement();
            }

            /// <summary>
            /// A missing or unknown align attribute is logged and the alignment keeps its previous
            /// value, but a missing or non-boolean rowheader attribute is not caught and ends the
            /// read with an exception.
            /// </summary>
            public void ReadXml(System.Xml.XmlReader reader)
            {
                try
                {
                    al = (HorAlignment)Enum.Parse(typeof(HorAlignment), reader.GetAttribute(SysInfoXml.SectionTableCellAlignAttrName));
                }
                catch (Exception e)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e.Message, e);
                }
                bRowHeader = XmlConvert.ToBoolean(reader.GetAttribute(SysInfoXml.SectionTableCellHeaderAttrName));
                if (reader.IsEmptyElement)
                    return;
                while (reader.Read())
                {
                    // Plain text nodes are ignored; if several CDATA sections appear, the last one
                    // wins.
                    if (reader.NodeType == XmlNodeType.CDATA)
                        val = reader.Value;
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == SysInfoXml.SectionTableCellTagName)
                        break;
                }
            }
        }

        /// <summary>
        /// A row element whose colheader attribute records whether it is a header row; its items
        /// are cells.
        /// </summary>
        public class Row : ArrayList, IAlfaXmlSerializable
        {
            private bool bHeaders;

            public bool Headers
            {
                get => bHeaders;
                set => bHeaders = value;
            }

            public SysInfoXmlTable.Cell this[int index]
            {
                get => (SysInfoXmlTable.Cell)base[index];
                set => base[index] = value;
            }

            public SysInfoXmlTable.Cell AddRowHeaderCell(string aVal)
            {
                return this.AddCell(aVal, true);
            }

            public SysInfoXmlTable.Cell AddCell(string aVal)
            {
                return this.AddCell(aVal, false);
            }

            /// <summary>
            /// Both public add methods route here, so a cell's row-header flag is fixed at creation
            /// time and each cell is appended in call order.
            /// </summary>
            private SysInfoXmlTable.Cell AddCell(string aVal, bool RowHeader)
            {
                SysInfoXmlTable.Cell cell = new SysInfoXmlTable.Cell(aVal, RowHeader);
                this.Add(cell);
                return cell;
            }

            public string XmlElementTag
            {
                get { return SysInfoXml.SectionTableRowTagName; }
            }

            public void WriteXml(AlfaXmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement(SysInfoXml.SectionTableRowTagName);
                xmlWriter.WriteAttributeString(SysInfoXml.SectionTableRowHeaderAttrName, XmlConvert.ToString(bHeaders));

                for (int i = 0; i < this.Count; i++)
                    this[i].WriteXml(xmlWriter);

                xmlWriter.WriteEndElement();
            }

            public void ReadXml(System.Xml.XmlReader reader)
            {
                // Same precondition as in Cell: the colheader attribute must be present and
                // boolean, or XmlConvert throws.
                bHeaders = XmlConvert.ToBoolean(reader.GetAttribute(SysInfoXml.SectionTableRowHeaderAttrName));
                if (reader.IsEmptyElement)
                    return;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == SysInfoXml.SectionTableCellTagName)
                    {
                        // The cell is built with the parameterless constructor, because AddCell
                        // needs a value up front; ReadXml then fills value, alignment and flag
                        // from the element.
                        SysInfoXmlTable.Cell cell = new SysInfoXmlTable.Cell();
                        this.Add(cell);
                        cell.ReadXml(reader);
                    }
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == SysInfoXml.SectionTableRowTagName)
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Gathers diagnostic text; the string constants are table captions, with SysInfoTable and
    /// SysProcTable used by WmiUtils to label its two tables.
    /// </summary>
    [Serializable]
    public class SystemTest
    {
        public const string DbInfoDbTable = "dbidbt";
        public const string DbInfoHostTable = "dbiht";
        public const string SysInfoTable = "sit";
        public const string SysProcTable = "spt";

        private string aliasString = "";
        private string dbInfo = "";

        private string alfaServerHostInfo = "";

        public SystemTest()
        {
        }

        public string AliasString
        {
            get => aliasString;
            set => aliasString = value;
        }
        /// <summary>
        /// Read-only from outside; only ReadSystemInfo assigns it.
        /// </summary>
        public string DbInfo => dbInfo;
        public string AlfaServerHostInfo
        {
            get => alfaServerHostInfo;
            set => alfaServerHostInfo = value;
        }

        /// <summary>
        /// With a null source the alias and database strings keep their previous values while host
        /// info is still refreshed. A database failure is logged and leaves dbInfo unchanged,
        /// whereas an exception from alias serialization is not caught.
        /// </summary>
        public void ReadSystemInfo(AlfaModelSource ms)
        {
            if (ms != null)
                aliasString = XmlSerializableUtils.WriteXml(ms.Alias, Encoding.UTF8);
            if (ms != null)
            {
                try { dbInfo = ms.DB.GetDatabaseSystemInfo(); }
                catch (Exception e) { QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e.Message, e); }
            }
            // Stores the XML text of the local-system tables built by
            // WmiUtils.GetLocalSystemInfoObject.
            alfaServerHostInfo = WmiUtils.GetLocalSystemInfo();
        }
    }
}
