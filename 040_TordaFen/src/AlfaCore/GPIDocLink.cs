using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A link that opens a document stored in IDOC, given by its path; DocumentName is the last
    /// part of that path.
    /// </summary>
    public class GPIDocLink : GPTopicLink
    {
        private string documentPath = "";
        private string documentName = "";
        private string tooltip = "";

        public GPIDocLink(GPProject aProject) : base(aProject)
        {
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.IDocLink; }
        }

        /// <summary>
        /// The text of the link, or its document name when no text is set.
        /// </summary>
        public override string DisplayName
        {
            get { return !string.IsNullOrEmpty(text) ? text : documentName; }
        }

        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value ?? ""; }
        }

        /// <summary>
        /// IDOC path of the document the link opens.
        /// </summary>
        public string DocumentPath
        {
            get { return documentPath; }
            set { documentPath = value ?? ""; }
        }

        public string DocumentName
        {
            get { return documentName; }
            set { documentName = value ?? ""; }
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("tooltip", tooltip);
            xmlWriter.WriteAttributeString("documentPath", documentPath);
            xmlWriter.WriteAttributeString("documentName", documentName);
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            tooltip = GetXmlAttributeString(xmlReader, "tooltip");
            documentPath = GetXmlAttributeString(xmlReader, "documentPath");
            documentName = GetXmlAttributeString(xmlReader, "documentName");
        }

        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            // A document link has no child elements: skip to its end tag.
            SkipXmlElement(xmlReader);
        }
    }
}
