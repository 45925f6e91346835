using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A link that opens a help file, given by its path.
    /// </summary>
    public class GPHelpLink : GPTopicLink
    {
        private string filePath = "";
        private string tooltip = "";

        public GPHelpLink(GPProject aProject) : base(aProject)
        {
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.HelpLink; }
        }

        /// <summary>
        /// The text of the link, or its file path when no text is set.
        /// </summary>
        public override string DisplayName
        {
            get { return !string.IsNullOrEmpty(text) ? text : filePath; }
        }

        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value ?? ""; }
        }

        /// <summary>
        /// Path of the help file the link opens.
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value ?? ""; }
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("tooltip", tooltip);
            xmlWriter.WriteAttributeString("filePath", filePath);
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            tooltip = GetXmlAttributeString(xmlReader, "tooltip");
            filePath = GetXmlAttributeString(xmlReader, "filePath");
        }

        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            // A help link has no child elements: skip to its end tag.
            SkipXmlElement(xmlReader);
        }
    }
}
