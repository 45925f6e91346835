using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A link to an item of the navigator of the start page. The item is known by its text
    /// (NavigatorItemName); a link whose name matches no item any more is broken.
    /// </summary>
    public class GPInternalLink : GPTopicLink
    {
        private GPNavigatorItem navigatorItem;
        private string navigatorItemName = "";
        private string tooltip = "";

        public GPInternalLink(GPProject aProject) : base(aProject)
        {
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.InternalLink; }
        }

        /// <summary>
        /// The text of the link, or the name of its navigator item when no text is set.
        /// </summary>
        public override string DisplayName
        {
            get { return !string.IsNullOrEmpty(text) ? text : NavigatorItemName; }
        }

        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value ?? ""; }
        }

        /// <summary>
        /// The navigator item the link jumps to; setting it also sets NavigatorItemName to its
        /// text. Null until an item is chosen.
        /// </summary>
        public GPNavigatorItem NavigatorItem
        {
            get { return navigatorItem; }
            set
            {
                navigatorItem = value;
                if (value != null)
                    navigatorItemName = value.Text ?? "";
            }
        }

        /// <summary>
        /// The text of the navigator item the link jumps to.
        /// </summary>
        public string NavigatorItemName
        {
            get { return navigatorItemName; }
            set { navigatorItemName = value ?? ""; }
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("tooltip", tooltip);
            xmlWriter.WriteAttributeString("navItem", navigatorItemName);
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            tooltip = GetXmlAttributeString(xmlReader, "tooltip");
            navigatorItemName = GetXmlAttributeString(xmlReader, "navItem");
        }

        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            // An internal link has no child elements: skip to its end tag.
            SkipXmlElement(xmlReader);
        }
    }
}
