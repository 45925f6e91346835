using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    public partial class GPPersonalInfoLink
    {
        /// <summary>
        /// The kinds of links of the personal info topic.
        /// </summary>
        public enum PersLinkTyp
        {
            Email,
            ChatContact,
            CallContact,
            CustomLink,
            Assignment
        }

        private PersLinkTyp linkType = PersLinkTyp.CustomLink;
        private string value = "";

        public PersLinkTyp LinkType
        {
            get { return linkType; }
            set { linkType = value; }
        }

        /// <summary>
        /// The value shown with the link (e.g. the number of the user's open assignments), set at
        /// run time; it is not written to the project's XML.
        /// </summary>
        public string Value
        {
            get { return value; }
            set { this.value = value ?? ""; }
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("persLinkType", linkType.ToString());
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            PersLinkTyp aType;
            linkType = Enum.TryParse<PersLinkTyp>(GetXmlAttributeString(xmlReader, "persLinkType"), true, out aType) ? aType : PersLinkTyp.CustomLink;
        }
    }
}
