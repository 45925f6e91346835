using System.Xml;
using QuanoLix;


namespace AlfaCore
{
    /// <summary>
    /// Link records use one fixed Alfa class and fixed column names. Only the external class,
    /// attribute, query and relation name vary per instance and go to XML.
    /// </summary>
    public class AlfaExternalRelation : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ExternalRelation";

        /// <summary>
        /// Name of the Alfa relation class for external snc
        /// </summary>
        private static string alfaClass = "ALFA_EXTERNAL_RELATION";

        /// <summary>
        /// From attribute name
        /// </summary>
        private static string fromProp = "FROMEXTID";

        /// <summary>
        /// GUID attribute name
        /// </summary>
        public static string colGUID = "GUID";

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        /// <summary>
        /// External container class (view, schema, whatever)
        /// </summary>
        private string extClass = "";

        /// <summary>
        /// External attribute name
        /// </summary>
        private string extAttr = "";

        /// <summary>
        /// Relation query
        /// </summary>
        private string extQuery = "";

        /// <summary>
        /// To attribute name
        /// </summary>
        private string toProp = "TOEXTID";

        /// <summary>
        /// Relation attribute name
        /// </summary>
        private string relProp = "RELATIONNAME";

        /// <summary>
        /// Relation name
        /// </summary>
        private string relName = "";

        /// <summary>
        /// Blank constructor
        /// </summary>
        public AlfaExternalRelation()
        {
        }

        /// <summary>
        /// External class
        /// </summary>
        public string ExternalClass
        {
            get { return extClass; }

            set { extClass = value; }
        }

        /// <summary>
        /// External attribute
        /// </summary>
        public string ExternalAttribute
        {
            get { return extAttr; }

            set { extAttr = value; }
        }

        /// <summary>
        /// Relation query
        /// </summary>
        public string ExternalQuery
        {
            get { return extQuery; }

            set { extQuery = value; }
        }

        /// <summary>
        /// Target alfa class
        /// </summary>
        public static string AlfaClass
        {
            get { return alfaClass; }
        }

        /// <summary>
        /// Forward prop
        /// </summary>
        public static string FromProperty
        {
            get { return fromProp; }
        }

        /// <summary>
        /// Backward prop
        /// </summary>
        public string ToProperty
        {
            get { return toProp; }
        }

        /// <summary>
        /// Relation prop name
        /// </summary>
        public string RelationProperty
        {
            get { return relProp; }
        }

        /// <summary>
        /// Relation name
        /// </summary>
        public string RelationName
        {
            get { return relName; }

            set { relName = value; }
        }

        /// <summary>
        /// Reads the object from XmlReader
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            // Reads attributes only and never moves the reader. A missing attribute keeps the
            // current value, which is "" on a new object.
            string value = xmlReader.GetAttribute("ExternalClass");
            if (value != null)
                extClass = value;

            value = xmlReader.GetAttribute("ExternalAttribute");
            if (value != null)
                extAttr = value;

            value = xmlReader.GetAttribute("ExternalQuery");
            if (value != null)
                extQuery = value;

            value = xmlReader.GetAttribute("RelationName");
            if (value != null)
                relName = value;
        }

        /// <summary>
        /// Writes the object to XmlWriter
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Writes the same four attribute names ReadXml looks for, empty values included, so a
            // round trip restores them.
            xmlWriter.WriteStartElement(XMLTAG);

            xmlWriter.WriteAttributeString("ExternalClass", extClass);
            xmlWriter.WriteAttributeString("ExternalAttribute", extAttr);
            xmlWriter.WriteAttributeString("ExternalQuery", extQuery);
            xmlWriter.WriteAttributeString("RelationName", relName);

            xmlWriter.WriteEndElement();
        }
    }

    public class AlfaExternalRelationArray : AlfaObjectArray
    {
        public new AlfaExternalRelation this[int index]
        {
            get
            {
                return (AlfaExternalRelation)base[index];
            }

            set
            {
                base[index] = value;
            }
        }
    }
}
