/*
 * XML model for a single value of a style attribute. Only Value is written and read, as one
 * UIStyleAttributeValue element, while the StyleAttribute and Theme references are left out.
 */
using QuanoLix;
using System.Xml;
using System.Xml.Serialization;

namespace AlfaCore.UIThemes.Models
{
    public class UIStyleAttributeValue : UIModel
    {
        public const string XMLTAG = "UIStyleAttributeValue";

        #region PROPERTIES

        /// <summary>
        /// Has no initializer, so it is null until read or set; a null here makes
        /// UIStyleAttribute.GetValue fall back to that attribute's own Value.
        /// </summary>
        public string Value { get; set; }

        [XmlIgnore]
        public AlfaReference StyleAttribute { get; set; }

        [XmlIgnore]
        public AlfaReference Theme { get; set; }

        #endregion PROPERTIES

        #region CONSTRUCTORS

        public UIStyleAttributeValue()
        {
        }

        public override string XmlElementTag => XMLTAG;

        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteString(xmlWriter, "Value", Value, false);
            xmlWriter.WriteEndElement();
        }

        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            Value = XmlSerializableUtils.GetString(reader, "Value");
        }

        #endregion CONSTRUCTORS
    }
}
