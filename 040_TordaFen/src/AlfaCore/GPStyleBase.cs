using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Base class of the guide pages styles: a designer node whose opening xml tag is chosen by
    /// the derived style (a style is stored under its own name).
    /// </summary>
    public abstract class GPStyleBase : GPDesignerNode
    {
        public GPStyleBase(GPProject aProject) : base(aProject)
        {
        }

        /// <summary>
        /// Opens the style's element; by default it is named after the node type.
        /// </summary>
        protected virtual void WriteOpeningXmlTag(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementName);
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            WriteOpeningXmlTag(xmlWriter);
            xmlWriter.WriteAttributeString("id", id);
        }
    }
}
