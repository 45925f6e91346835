/*
 * Holds the settings of an evaluation report: display and computation flags, two optional limits
 * and a list of EvaluationReportItem children. These settings round-trip through XML.
 * ReadXml(string) wraps the text in a stream, finds the EvaluationReport element and delegates to
 * ReadXml(XmlReader). That overload reads attributes first, then the nested Item elements.
 * WriteXml emits the same element shape, while Name is used only for the design label and is never
 * written to XML. Both limits use -1 to mean unset: it is omitted from XML and shown as empty text
 * in the design properties.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.CompilerServices;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    public class EvaluationReportDef : IAlfaXmlSerializable
    {
        public const string XMLTAG = "EvaluationReport";
        public string XmlElementTag => XMLTAG;

        private string name = "";
        private bool bReadOnly = true;
        private bool bShowValue = true;
        private bool bShowUpdateTime = true;
        private bool bShowIcon = false;
        private bool bShowComments = true;
        private bool bCompute = true;
        private bool bComputeAllIndicators = true;
        /// <summary>
        /// -1 means no limit; the same sentinel is used for rowsLimit below.
        /// </summary>
        private int inputCellsLimit = -1;
        private int rowsLimit = -1;
        private NameableObjectArray items = new NameableObjectArray();
        private IAlfaContext cntx;

        public EvaluationReportDef()
        {
        }

        public EvaluationReportDef(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        public int InputCellsLimit
        {
            get => inputCellsLimit;
            set => inputCellsLimit = value;
        }

        public int RowsLimit
        {
            get => rowsLimit;
            set => rowsLimit = value;
        }

        public NameableObjectArray Items => items;

        public bool ReadOnly
        {
            get => bReadOnly;
            set => bReadOnly = value;
        }

        public bool ShowUpdateTime
        {
            get => bShowUpdateTime;
            set => bShowUpdateTime = value;
        }

        public bool ShowValue
        {
            get => bShowValue;
            set => bShowValue = value;
        }

        public bool ShowIcon
        {
            get => bShowIcon;
            set => bShowIcon = value;
        }

        public bool ShowComments
        {
            get => bShowComments;
            set => bShowComments = value;
        }

        public bool ComputeIndicators
        {
            get => bCompute;
            set => bCompute = value;
        }

        public bool ComputeAllIndicators
        {
            get => bComputeAllIndicators;
            set => bComputeAllIndicators = value;
        }

        /// <summary>
        /// An empty string returns at once and leaves every field at its current value. Parse
        /// errors propagate to the caller, and the stream is closed in the finally block either
        /// way.
        /// </summary>
        public void ReadXml(string anXml)
        {
            if (anXml == "")
                return;
            MemoryStream memoryStream = null;
            XmlTextReader reader = null;
            try
            {
                memoryStream = new MemoryStream();
                // The text goes through a UTF-8 StreamWriter into memory so that XmlTextReader can
                // read it as a stream. Position is reset to 0 so reading starts at the beginning.
                StreamWriter streamWriter = new StreamWriter((Stream)memoryStream);
                streamWriter.Write(anXml);
                streamWriter.Flush();
                memoryStream.Position = 0L;
                reader = new XmlTextReader((Stream)memoryStream);
                // With no resolver, external entities and DTD references are not fetched.
                reader.XmlResolver = null;
                // End tags inside EvaluationReport are consumed by the nested reader. The first
                // end tag this outer loop sees stops parsing.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == XMLTAG)
                            {
                                ReadXml((XmlReader)reader);
                                continue;
                            }
                            continue;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Close();
            }
        }

        /// <summary>
        /// Expects the reader on the EvaluationReport element. Unknown attributes are ignored. A
        /// value that fails XmlConvert keeps the field's previous value; for example,
        /// RowsLimit="abc" leaves it at -1.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "InputCellsLimit":
                        try
                        {
                            inputCellsLimit = XmlConvert.ToInt32(reader.Value);
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    case "RowsLimit":
                        try
                        {
                            rowsLimit = XmlConvert.ToInt32(reader.Value);
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    case "ReadOnly":
                        try
                        {
                            bReadOnly = XmlConvert.ToBoolean(reader.Value);
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    case "ShowValue":
                        try
                        {
                            bShowValue = XmlConvert.ToBoolean(reader.Value);
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    case "ShowUpdateTime":
                        try
                        {
                            bShowUpdateTime = XmlConvert.ToBoolean(reader.Value);
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    case "ShowIcon":
                        try
                        {
                            bShowIcon = XmlConvert.ToBoolean(reader.Value);
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    case "ShowComments":
                        try
                        {
                            bShowComments = XmlConvert.ToBoolean(reader.Value);
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    case "ComputeIndicators":
                        try
                        {
                            bCompute = XmlConvert.ToBoolean(reader.Value);
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    case "ComputeAllIndicators":
                        try
                        {
                            bComputeAllIndicators = XmlConvert.ToBoolean(reader.Value);
                            break;
                        }
                        catch
                        {
                            break;
                        }
                }
            }
            // Returns to the element node so IsEmptyElement refers to the element itself. A
            // self-closing element has no items to read.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // Each Item child is parsed by EvaluationReportItem.ReadXml, which consumes its own
            // end tag. Other elements are skipped, and the loop ends at the closing
            // EvaluationReport tag. Items are appended to the existing list, not replacing it.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("Item"))
                        {
                            EvaluationReportItem evaluationReportItem = new EvaluationReportItem();
                            evaluationReportItem.ReadXml(reader);
                            items.Add((object)evaluationReportItem);
                            break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == XMLTAG)
                            return;
                        break;
                }
            }
        }

        /// <summary>
        /// All seven flags are always written. Each limit is written only when it is not -1, and
        /// items are written in list order.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("ReadOnly", XmlConvert.ToString(bReadOnly));
            writer.WriteAttributeString("ShowValue", XmlConvert.ToString(bShowValue));
            writer.WriteAttributeString("ShowUpdateTime", XmlConvert.ToString(bShowUpdateTime));
            writer.WriteAttributeString("ShowIcon", XmlConvert.ToString(bShowIcon));
            writer.WriteAttributeString("ShowComments", XmlConvert.ToString(bShowComments));
            writer.WriteAttributeString("ComputeIndicators", XmlConvert.ToString(bCompute));
            writer.WriteAttributeString("ComputeAllIndicators", XmlConvert.ToString(bComputeAllIndicators));
            if (inputCellsLimit != -1)
                writer.WriteAttributeString("InputCellsLimit", XmlConvert.ToString(inputCellsLimit));
            if (rowsLimit != -1)
                writer.WriteAttributeString("RowsLimit", XmlConvert.ToString(rowsLimit));
            for (int index = 0; index < items.Count; ++index)
                ((IAlfaXmlSerializable)items[index]).WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Label for designers: the name, or "Report" when the name is empty.
        /// </summary>
        public string ToDesignString()
        {
            string designString = name;
            if (designString == "")
                designString = "Report";
            return designString;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        /// <summary>
        /// Design-facing text for the limit. Blank or whitespace text maps to -1 and -1 maps to "".
        /// For example, "250" sets 250. Non-numeric text makes int.Parse throw FormatException.
        /// </summary>
        public string InputCellsLimitDesign
        {
            get
            {
                return inputCellsLimit == -1 ? "" : inputCellsLimit.ToString();
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    inputCellsLimit = -1;
                else
                    inputCellsLimit = int.Parse(value);
            }
        }

        /// <summary>
        /// Same mapping as InputCellsLimitDesign, applied to rowsLimit.
        /// </summary>
        public string RowsLimitDesign
        {
            get
            {
                return rowsLimit == -1 ? "" : rowsLimit.ToString();
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    rowsLimit = -1;
                else
                    rowsLimit = int.Parse(value);
            }
        }
    }
}
