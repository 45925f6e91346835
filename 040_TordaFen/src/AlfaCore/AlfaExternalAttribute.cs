using System;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Class for mapping external object attributes to Alfa attributes.
    /// Instance of this class can serve both as plain attribute link or as
    /// record description for serialization purposes.
    /// </summary>
    public class AlfaExternalAttribute : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ExternalAttribute";

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        public string Delimiter
        {
            get;
            set;
        } = "";

        public int Position
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the external attribute
        /// </summary>
        protected string extName = "";

        /// <summary>
        /// Description of the external attribute
        /// </summary>
        protected string extCaption = "";

        /// <summary>
        /// Mapped Alfa property name
        /// </summary>
        protected string alfaProp = "";

        /// <summary>
        /// Atrr user search flag
        /// </summary>
        protected bool bSearch;

        /// <summary>
        /// Attr show flag
        /// </summary>
        protected bool bShow;

        /// <summary>
        /// Attr sort flag
        /// </summary>
        protected bool bSort;

        /// <summary>
        /// Alfa key attribute flag
        /// </summary>
        protected bool bKey;

        /// <summary>
        /// Login attrib flag
        /// </summary>
        protected bool bLogin;

        /// <summary>
        /// Default show width
        /// </summary>
        protected int showWidth = 20;

        /// <summary>
        /// Attr type
        /// </summary>
        protected string attrType = "NVARCHAR";

        /// <summary>
        /// Empty constructor
        /// </summary>
        public AlfaExternalAttribute()
        {
        }

        /// <summary>
        /// Constructor with name only
        /// </summary>
        public AlfaExternalAttribute(string anExtName)
        {
            extName = anExtName;
        }

        /// <summary>
        /// Property for external attribute name
        /// </summary>
        public string ExternalName
        {
            get { return extName; }

            set { extName = value; }
        }

        /// <summary>
        /// Caption of the attribute
        /// </summary>
        public string ExternalCaption
        {
            get { return extCaption; }

            set { extCaption = value; }
        }

        /// <summary>
        /// Name of the Alfa property mapped to this external attribute
        /// </summary>
        public string AlfaProperty
        {
            get { return alfaProp; }

            set { alfaProp = value; }
        }

        /// <summary>
        /// Flag for including attr in user search
        /// </summary>
        public bool UseForSearch
        {
            get { return bSearch; }

            set { bSearch = value; }
        }

        /// <summary>
        /// Flag for including attr in user object list
        /// </summary>
        public bool UseForShow
        {
            get { return bShow; }

            set { bShow = value; }
        }

        /// <summary>
        /// Flag for including attr in user list sort
        /// </summary>
        public bool UseForSort
        {
            get { return bSort; }

            set { bSort = value; }
        }

        /// <summary>
        /// Flag for applying attr in login operation
        /// </summary>
        public bool UseForLogin
        {
            get { return bLogin; }

            set { bLogin = value; }
        }

        /// <summary>
        /// Flag for marking this attribute as Alfa key
        /// </summary>
        public bool IsKey
        {
            get { return bKey; }

            set { bKey = value; }
        }

        /// <summary>
        /// Default show width of the attribute
        /// </summary>
        public int ShowWidth
        {
            get { return showWidth; }

            set { showWidth = value; }
        }

        /// <summary>
        /// Attr type used for creation of external source
        /// </summary>
        public string AttrType
        {
            get { return attrType; }

            set { attrType = value; }
        }

        /// <summary>
        /// Equals comparator
        /// </summary>
        public override bool Equals(object obj)
        {
            // A plain string is compared with the external name, so a list of attributes can be
            // searched by name alone.
            if (obj is string)
            {
                return extName.Equals(obj);
            }

            // Equality depends only on the external name. Two attributes that map the same name to
            // different properties count as equal.
            AlfaExternalAttribute a = (AlfaExternalAttribute)obj;
            return extName.Equals(a.extName);
        }

        /// <summary>
        /// Hashing coder
        /// </summary>
        public override int GetHashCode()
        {
            // Must use the same field as Equals. Changing ExternalName while the attribute sits in
            // a hashed collection makes it unreachable there.
            return extName.GetHashCode();
        }

        /// <summary>
        /// String conversion
        /// </summary>
        public override string ToString()
        {
            // A mapped attribute shows as "EMAIL=>MAIL" (external name, then property). An
            // unmapped one shows as the bare external name.
            if (string.IsNullOrWhiteSpace(alfaProp))
            {
                return extName;
            }
            else
            {
                return (extName + "=>" + alfaProp).ToString();
            }
        }

        /// <summary>
        /// Reads the object from XmlReader
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            // Reads attributes only and never moves the reader, so the caller must advance past
            // the element. A missing attribute leaves the current value in place: width 20, type
            // NVARCHAR, flags false on a new object.
            string value = xmlReader.GetAttribute("ExternalName");
            if (value != null)
                extName = value;

            value = xmlReader.GetAttribute("ExternalCaption");
            if (value != null)
                extCaption = value;

            value = xmlReader.GetAttribute("AlfaProperty");
            if (value != null)
                alfaProp = value;

            value = xmlReader.GetAttribute("ShowWidth");
            if (value != null)
                showWidth = XmlConvert.ToInt32(value);

            value = xmlReader.GetAttribute("UseForSearch");
            if (value != null)
                bSearch = XmlConvert.ToBoolean(value);

            value = xmlReader.GetAttribute("UseForShow");
            if (value != null)
                bShow = XmlConvert.ToBoolean(value);

            value = xmlReader.GetAttribute("UseForSort");
            if (value != null)
                bSort = XmlConvert.ToBoolean(value);

            value = xmlReader.GetAttribute("UseForLogin");
            if (value != null)
                bLogin = XmlConvert.ToBoolean(value);

            value = xmlReader.GetAttribute("IsKey");
            if (value != null)
                bKey = XmlConvert.ToBoolean(value);

            value = xmlReader.GetAttribute("Type");
            if (value != null)
                attrType = value;

            // Unlike the fields above, these two are assigned on every call, so a missing
            // attribute gives whatever the helper returns instead of keeping the old value.
            Delimiter = XmlSerializableUtils.GetString(xmlReader, "Delimiter");
            Position = XmlSerializableUtils.GetInt(xmlReader, "Position");
        }

        /// <summary>
        /// Writes the object to XmlWriter
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Every attribute is written, empty strings included, under the same names ReadXml
            // looks for. XmlConvert writes culture-independent text, so the output reads back
            // unchanged.
            xmlWriter.WriteStartElement(XMLTAG);

            xmlWriter.WriteAttributeString("ExternalName", extName);
            xmlWriter.WriteAttributeString("ExternalCaption", extCaption);
            xmlWriter.WriteAttributeString("AlfaProperty", alfaProp);
            xmlWriter.WriteAttributeString("ShowWidth", XmlConvert.ToString(showWidth));
            xmlWriter.WriteAttributeString("UseForSearch", XmlConvert.ToString(bSearch));
            xmlWriter.WriteAttributeString("UseForShow", XmlConvert.ToString(bShow));
            xmlWriter.WriteAttributeString("UseForSort", XmlConvert.ToString(bSort));
            xmlWriter.WriteAttributeString("UseForLogin", XmlConvert.ToString(bLogin));
            xmlWriter.WriteAttributeString("IsKey", XmlConvert.ToString(bKey));
            xmlWriter.WriteAttributeString("Type", attrType);

            XmlSerializableUtils.WriteString(xmlWriter, "Delimiter", Delimiter, false);
            XmlSerializableUtils.WriteInt(xmlWriter, "Position", Position);

            xmlWriter.WriteEndElement();
        }
    }
}
