using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A link to a web address outside the application. A relative url is resolved against the
    /// address of the application.
    /// </summary>
    public partial class GPExternalLink : GPTopicLink
    {
        private string url = "";
        private bool bRelative;
        private string tooltip = "";

        public GPExternalLink(GPProject aProject) : base(aProject)
        {
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.ExternalLink; }
        }

        /// <summary>
        /// The text of the link, or its url when no text is set.
        /// </summary>
        public override string DisplayName
        {
            get { return !string.IsNullOrEmpty(text) ? text : url; }
        }

        public string Url
        {
            get { return url; }
            set { url = value ?? ""; }
        }

        /// <summary>
        /// True when Url is relative to the application's address.
        /// </summary>
        public bool Relative
        {
            get { return bRelative; }
            set { bRelative = value; }
        }

        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value ?? ""; }
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("url", url);
            xmlWriter.WriteAttributeString("relative", bRelative.ToString());
            xmlWriter.WriteAttributeString("tooltip", tooltip);
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            url = GetXmlAttributeString(xmlReader, "url");
            bool aRelative;
            bRelative = Boolean.TryParse(GetXmlAttributeString(xmlReader, "relative"), out aRelative) && aRelative;
            tooltip = GetXmlAttributeString(xmlReader, "tooltip");
        }

        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            // An external link has no child elements: skip to its end tag.
            SkipXmlElement(xmlReader);
        }
    }
}
