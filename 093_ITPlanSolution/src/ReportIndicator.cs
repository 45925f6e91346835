/*
 * Holds one report indicator's name, caption, type, report type and maximum value, and fills them
 * from the attributes of an XML element. ReportIndicatorArray stores these indicators in an
 * AlfaObjectArray and adds a typed indexer.
 */
using System;
using System.Xml;
using QuanoLix;

namespace ITPlanSolution
{
    /// <summary>
    /// Indicator shown in a report
    /// </summary>
    public class ReportIndicator
    {
        /// <summary>
        /// These defaults apply when an attribute is missing: type "Indicator", empty name and
        /// caption, and the Icon report type.
        /// </summary>
        private string type = "Indicator";
        private string name = "";
        private string caption = "";
        private IndicatorReportType reportType = IndicatorReportType.Icon;
        /// <summary>
        /// double.MinValue stays as the maximum until a MaxValue attribute parses.
        /// </summary>
        private double maxVal = double.MinValue;

        public ReportIndicator()
        {
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public double MaxVal
        {
            get { return maxVal; }
            set { maxVal = value; }
        }

        public IndicatorReportType ReportType
        {
            get { return reportType; }
            set { reportType = value; }
        }

        /// <summary>
        /// Reads the indicator from the attributes of the current element
        /// </summary>
        /// <param name="reader">The XML reader</param>
        public void ReadXml(XmlTextReader reader)
        {
            // Attributes are matched by exact, case-sensitive name; any other attribute is
            // ignored.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    name = reader.Value;
                }
                else if (reader.Name == "Caption")
                {
                    caption = reader.Value;
                }
                else if (reader.Name == "Type")
                {
                    type = reader.Value;
                }
                else if (reader.Name == "ReportType")
                {
                    // The value is matched to the enum without regard to case; an unknown name
                    // makes Enum.Parse throw, and that exception is not caught here.
                    reportType = (IndicatorReportType)Enum.Parse(typeof(IndicatorReportType), reader.Value, true);
                }
                else if (reader.Name == "MaxValue")
                {
                    try
                    {
                        // XmlConvert reads the culture-invariant XML number form; a value it
                        // cannot parse is ignored, and maxVal keeps its previous value.
                        maxVal = XmlConvert.ToDouble(reader.Value);
                    }
                    catch
                    {
                    }
                }
            }
            // The reader is left on the last attribute, so it must move back to the element before
            // IsEmptyElement can be read.
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;

            // For a non-empty element the reader moves forward to the first end element it meets
            // and stops there.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement) return;
            }
        }
    }

    /// <summary>
    /// Array of report indicators
    /// </summary>
    public class ReportIndicatorArray : AlfaObjectArray
    {
        public ReportIndicatorArray()
            : base(4)
        {
        }

        public new ReportIndicator this[int index]
        {
            // The getter casts, so reading an item that is not a ReportIndicator throws
            // InvalidCastException.
            get { return (ReportIndicator)base[index]; }
            set { base[index] = value; }
        }
    }
}
