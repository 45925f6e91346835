using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The search field of a guide page or view: its placeholder text and tooltip, and the report
    /// (with its arguments) that runs the search.
    /// </summary>
    public class GPSearch : GPDesignerNode
    {
        private GPStartPageBase page;
        private string text = "";
        private string tooltip = "";
        private string report = "";
        private string arguments = "";
        private bool bUseLookAhead;

        public GPSearch(GPStartPageBase aPage) : base(aPage.Project)
        {
            page = aPage;
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.Search; }
        }

        public override string DisplayName
        {
            get { return Tr.Translate("Search field"); }
        }

        /// <summary>
        /// The page or view the search field belongs to.
        /// </summary>
        public GPStartPageBase Page
        {
            get { return page; }
        }

        /// <summary>
        /// The placeholder text of the field.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        /// <summary>
        /// The tooltip of the field; the text is shown when it is empty.
        /// </summary>
        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value ?? ""; }
        }

        /// <summary>
        /// The name of the report that runs the search.
        /// </summary>
        public string Report
        {
            get { return report; }
            set { report = value ?? ""; }
        }

        /// <summary>
        /// The arguments of the search report.
        /// </summary>
        public string Arguments
        {
            get { return arguments; }
            set { arguments = value ?? ""; }
        }

        /// <summary>
        /// When set, results are proposed while the user types.
        /// </summary>
        public bool UseLookAhead
        {
            get { return bUseLookAhead; }
            set { bUseLookAhead = value; }
        }

    #region Xml methods

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("text", text);
            xmlWriter.WriteAttributeString("tooltip", tooltip);
            xmlWriter.WriteAttributeString("report", report);
            xmlWriter.WriteAttributeString("arguments", arguments);
            xmlWriter.WriteAttributeString("useLookAhead", bUseLookAhead.ToString());
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            text = GetXmlAttributeString(xmlReader, "text");
            tooltip = GetXmlAttributeString(xmlReader, "tooltip");
            report = GetXmlAttributeString(xmlReader, "report");
            arguments = GetXmlAttributeString(xmlReader, "arguments");
            bool aFlag;
            bUseLookAhead = Boolean.TryParse(GetXmlAttributeString(xmlReader, "useLookAhead"), out aFlag) && aFlag;
        }

        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            // The search field has no child elements: skip to its end tag.
            SkipXmlElement(xmlReader);
        }

    #endregion
    }
}
