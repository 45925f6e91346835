/*
 * Holds four column names for a connection query (color, legend group, legend item and line style)
 * and saves them as XML attributes. ReadXmlAttributes collects every attribute through
 * ReadAllXmlAttributes and copies only the four keys it recognizes. WriteXmlContent writes the
 * shared base attributes first and then each column attribute that has a value. An attribute left
 * out on write is simply absent on read, so that property keeps its string.Empty default.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System.Collections.Specialized;
using System.Xml;

namespace ITPlanSolution
{
    //-----------------------------------------------------------------
    public class GanttReportConnectionQuery : GanttReportConnectionBase
    {
        public const string XMLTAG = "GanttReportConnectionQuery";

        //-------------------------------------------------------------
        public override string XmlTag
        {
            get
            {
                return XMLTAG;
            }
        }
        //--------------------------------------------------------------
        public string ColorColumn { get; set; } = string.Empty;


        //--------------------------------------------------------------
        public string LegendGroupColumn { get; set; } = string.Empty;


        //-------------------------------------------------------------
        public string LegendItemColumn { get; set; } = string.Empty;


        //-------------------------------------------------------------
        public string LineStyleColumn { get; set; } = string.Empty;


        //-------------------------------------------------------------
        public override void ReadXmlAttributes(XmlReader reader)
        {
            NameValueCollection xmlAttributes = this.ReadAllXmlAttributes(reader);
            // Keys the switch does not name are ignored here, so reading never clears a property
            // whose attribute is missing.
            foreach (string i in xmlAttributes.AllKeys)
            {
                string val = xmlAttributes[i];
                switch (i)
                {
                    case "ColorColumn":
                        // The assignment is a plain string copy, so the empty catch has nothing to
                        // handle.
                        try
                        {
                            this.ColorColumn = val;
                        }
                        catch
                        {
                        }
                        break;

                    case "LineStyleColumn":
                        this.LineStyleColumn = val;
                        break;
                    case "LegendGroupColumn":
                        this.LegendGroupColumn = val;
                        break;
                    case "LegendItemColumn":
                        this.LegendItemColumn = val;
                        break;
                }
            }
        }

        //-------------------------------------------------------------
        public override void WriteXmlContent(AlfaXmlWriter writer)
        {
            // Base attributes come first. Each column attribute below is written only when set,
            // and an omitted column reads back as the empty default.
            this.WriteCommonXmlAttributes(writer);

            if (this.ColorColumn.HasContent())
            {
                writer.WriteAttributeString("ColorColumn", this.ColorColumn);
            }

            if (this.LegendGroupColumn.HasContent())
            {
                writer.WriteAttributeString("LegendGroupColumn", this.LegendGroupColumn);
            }

            if (this.LegendItemColumn.HasContent())
            {
                writer.WriteAttributeString("LegendItemColumn", this.LegendItemColumn);
            }

            if (!string.IsNullOrEmpty( this.LineStyleColumn))
            {
                writer.WriteAttributeString("LineStyleColumn", this.LineStyleColumn);
            }
        }
        //---------------------------------------------------------------
        public override string ToDesignString()
        {
            // The design label is a fixed text and does not reflect which columns are configured.
            string label = "Connection Query";
            return label;
        }
    }
}
