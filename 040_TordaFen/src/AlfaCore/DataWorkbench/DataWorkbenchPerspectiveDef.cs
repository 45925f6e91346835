/*
 * Defines the common base of workbench perspectives: a current flag, a type, an optional
 * comma-separated list of selected references, and abstract XML read and write methods that each
 * subclass implements for its own element. DataWorkbenchDataSetDef is the table perspective and is
 * saved as attributes only.
 */
using System.Xml;
using QuanoLix;

namespace AlfaCore.DataWorkbench
{
    public abstract class DataWorkbenchPerspectiveDef : IAlfaXmlSerializable
    {
        /// <summary>
        /// Members up to Card take implicit values 0 to 8 and the rest take explicit ones.
        /// Subclasses store the name, and DataWorkbenchConfig uses the type as the key of its
        /// client-side state map, so one state is kept per type rather than per perspective.
        /// </summary>
        public enum DataWorkbenchPerspectiveType
        {
            DataSet, PieChart, BarChart, Chart, Kanban, Gantt, DataQuality, PortfolioReport, Card, 
            FixedList = 13,
            GraphSimple = 20,
            DataStatistics = 21,
            /// New member: the matrix perspective, a kind of its own.
            Matrix = 23,
        }

        public abstract string XmlElementTag { get; }
        public bool IsCurrent { get; set; }
        public DataWorkbenchPerspectiveType PerspectiveType { get; set; }
        public string SelectedReferences { get; set; }

        /// <summary>
        /// A null or empty SelectedReferences gives an empty array; otherwise the string is split
        /// on commas.
        /// </summary>
        public AlfaRefArray GetSelectedReferences()
        {
            if (!string.IsNullOrEmpty(this.SelectedReferences) )
                return new AlfaRefArray(this.SelectedReferences, ',');
            return new AlfaRefArray();
        }

        protected DataWorkbenchPerspectiveDef(DataWorkbenchPerspectiveType type)
        {
            this.PerspectiveType = type;
        }
        protected void ReadBaseAtributes(XmlReader xmlReader)
        {
            this.IsCurrent = xmlReader.GetBoolean("IsCurrent", false);
        }

        protected void WriteBaseAttributes(XmlWriter xmlWriter)
        {
            xmlWriter.WriteBoolean("IsCurrent", this.IsCurrent);
        }

        public abstract void ReadXml(XmlReader xmlReader);
        public abstract void WriteXml(AlfaXmlWriter xmlWriter);
    }

    public class DataWorkbenchDataSetDef : DataWorkbenchPerspectiveDef
    {
        public const string XMLTAG = "DataWorkbenchDataSetDef";
        public override string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        public DataWorkbenchDataSetDef() : base(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
        { }

        /// <summary>
        /// No PerspectiveType attribute is read here, so the type always stays DataSet from the
        /// constructor.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            var isCurrent = reader.GetAttribute("IsCurrent");
            if (!string.IsNullOrEmpty(isCurrent)) this.IsCurrent = System.Xml.XmlConvert.ToBoolean(isCurrent);
            this.SelectedReferences = reader.GetAttribute("SelectedReferences");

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

        public override void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("IsCurrent", System.Xml.XmlConvert.ToString(this.IsCurrent));
            // Empty references are left out; ReadXml then gets null, which GetSelectedReferences
            // treats as empty.
            if (!string.IsNullOrEmpty(this.SelectedReferences)) xmlWriter.WriteAttributeString("SelectedReferences", this.SelectedReferences);
            xmlWriter.WriteEndElement();
        }
    }
}
