/*
 * XML model for one style: a name, a caption and a nested list of style attributes. WriteXml emits
 * a UIStyle element holding Name and Caption followed by a UIStyleAttributes child. ReadXml reads
 * Name and Caption from the current element and then hands the reader to the attribute list, which
 * merges in the nested attributes.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace AlfaCore.UIThemes.Models
{
    public partial class UIStyle : UIModel
    {
        #region FIELDS

        public UIStyleAttributeList UIStyleAttributes { get; set; } = new UIStyleAttributeList();

        public const string XMLTAG = "UIStyle";

        #endregion FIELDS

        /// <summary>
        /// Excluded from XML serialization and not written by WriteXml, so on a newly read style it
        /// stays unset.
        /// </summary>
        [XmlIgnore]
        public AlfaReference StyleGroup { get; set; }

        #region CONSTRUCTORS

        public UIStyle()
        {
        }

        public override string XmlElementTag => XMLTAG;

        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteString(xmlWriter, "Name", Name, false);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", Caption, false);
            UIStyleAttributes.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        public override void ReadXml(System.Xml.XmlReader reader)
        {
            reader.MoveToElement();
            Name = XmlSerializableUtils.GetString(reader, "Name");
            Caption = XmlSerializableUtils.GetString(reader, "Caption");
            // Checked after reading Name and Caption; only a non-empty element has child
            // attributes to read.
            if (reader.IsEmptyElement) return;
            UIStyleAttributes.ReadXml(reader);
        }

        #endregion CONSTRUCTORS
    }
}
