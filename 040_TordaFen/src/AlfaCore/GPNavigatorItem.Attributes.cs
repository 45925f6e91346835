using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    public partial class GPNavigatorItem
    {
        private string tooltip = "";
        private string topicPageHeader = "";
        private string topicPageText = "";

        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value ?? ""; }
        }

        /// <summary>
        /// Header of the topic page shown when the item is selected; empty for none.
        /// </summary>
        public string TopicPageHeader
        {
            get { return topicPageHeader; }
            set { topicPageHeader = value ?? ""; }
        }

        /// <summary>
        /// Text of the topic page shown when the item is selected; empty for none.
        /// </summary>
        public string TopicPageText
        {
            get { return topicPageText; }
            set { topicPageText = value ?? ""; }
        }

        /// <summary>
        /// Depth of the item in the navigator: 0 for a top item, 1 for its sub-items, ...
        /// </summary>
        public int Level
        {
            get { return parent == null ? 0 : parent.Level + 1; }
        }

        public bool HasChildren
        {
            get { return items.Count > 0; }
        }

        /// <summary>
        /// The ids of the item's ancestors and of the item, from the top, joined by '_'; unique
        /// in the page and usable in html element ids.
        /// </summary>
        public string GetHierarchyString()
        {
            return parent == null ? Id : parent.GetHierarchyString() + "_" + Id;
        }

        /// <summary>
        /// The id of the html element that renders the item.
        /// </summary>
        public string GetElementId()
        {
            return "navitem" + GetHierarchyString();
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("tooltip", tooltip);
            xmlWriter.WriteAttributeString("topicPageHeader", topicPageHeader);
            xmlWriter.WriteAttributeString("topicPageText", topicPageText);
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            tooltip = GetXmlAttributeString(xmlReader, "tooltip");
            topicPageHeader = GetXmlAttributeString(xmlReader, "topicPageHeader");
            topicPageText = GetXmlAttributeString(xmlReader, "topicPageText");
        }
    }
}
