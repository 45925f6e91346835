/*
 * Holds the type, name and culture LCID of one documented element and writes or reads them as
 * three attributes of an AlfaMetaModelDoc XML element. The documentation content itself is not
 * part of this object.
 */
using System;
using System.Xml;
using System.Globalization;
using QuanoLix;

namespace AlfaDesign
{
    /// <summary>
    /// Describes one documented element (type, name, culture) and serialises it as attributes of a
    /// TorlafenMetaModelDoc element.
    /// </summary>
    public class AlfaMMDoc : IAlfaXmlSerializable
    {
        /// <summary>
        /// Member names are stored as text in keys and in the TYPE column, so renaming a member
        /// stops older stored values from parsing.
        /// </summary>
        public enum Types
        {
            UNDEFINED,
            CLASS,
            ENUM,
            GRAPHICVIEW,
            OBJECTVIEW,
            PRESENTATIONOBJECT,
            REPORT,
            WORKFLOW
        }

        private const string XMLTAG = "AlfaMetaModelDoc"; 
        public string XmlElementTag { get { return XMLTAG; } }

        private Types type;

        private string name = "";
        /// <summary>
        /// Defaults to the invariant culture's LCID, 127.
        /// </summary>
        private int culture = CultureInfo.InvariantCulture.LCID;
        
        public AlfaMMDoc()
        { }
        //---------------------------------------------------------------------

        public Types Type
        {
            get { return type; }
            set { type = value; }
        }
        //---------------------------------------------------------------------

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        //---------------------------------------------------------------------

        public int Culture
        {
            get { return culture; }
            set { culture = value; }
        }
        //---------------------------------------------------------------------

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            writer.WriteAttributeString("Type", type.ToString());
            writer.WriteAttributeString("Name", name);
            // XmlConvert writes the LCID without culture-specific formatting, matching
            // XmlConvert.ToInt32 in ReadXml.
            writer.WriteAttributeString("Culture", XmlConvert.ToString(culture));

            writer.WriteEndElement();
        }
        //---------------------------------------------------------------------

        public void ReadXml(XmlReader reader)
        {
            // Reads attributes from the reader's current element and does not move the reader;
            // absent attributes keep the values already held.
            string sValue;

            sValue = reader.GetAttribute("Type");
            if (sValue != null)
            { type = (Types)Enum.Parse(typeof(Types), sValue); }

            sValue = reader.GetAttribute("Name");
            if (sValue != null)
            { name = sValue; }

            sValue = reader.GetAttribute("Culture");
            if (sValue != null)
            { culture = XmlConvert.ToInt32(sValue); }
        }
        //---------------------------------------------------------------------

    }
}
