using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Base class of the guide pages nodes that show a text and lead somewhere (menu items,
    /// navigator items, links in topics).
    /// </summary>
    public abstract class GPLink : GPDesignerNode
    {
        protected string text = "";

        public GPLink(GPProject aProject) : base(aProject)
        {
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.Link; }
        }

        public override string DisplayName
        {
            get { return text; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("text", text);
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            text = GetXmlAttributeString(xmlReader, "text");
        }
    }
}
