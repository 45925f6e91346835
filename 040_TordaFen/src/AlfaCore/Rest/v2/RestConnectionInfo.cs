using System.Xml;
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// One configured connection of a REST client: its name, the server it calls, whether it is in
    /// use and the proxy the calls go through. It is stored as a "Connection" element; derived
    /// connections add their own attributes and child elements through the Read/Write overrides.
    /// </summary>
    public class RestConnectionInfo : IAlfaXmlSerializable
    {
        public const string XMLTAG = "Connection";

        public virtual string XmlElementTag { get { return XMLTAG; } }

        /// <summary>Name under which the client finds the connection.</summary>
        public string Name = "";

        /// <summary>Base address of the server, e.g. "https://host/api".</summary>
        public string Service = "";

        /// <summary>Only active connections are offered for use; a new connection is active.</summary>
        public bool IsActive = true;

        /// <summary>Proxy the calls go through; an empty Url means a direct connection.</summary>
        public AlfaHttpProxy Proxy = new AlfaHttpProxy();

        /// <summary>
        /// Attributes are read first, so a self-closing element still sets them; each child element
        /// then goes to ReadXmlElements, and the first end element closes the connection.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            ReadXmlAttrs(reader);

            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadXmlElements(reader);
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Write order mirrors ReadXml: attributes first, then the child elements.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementTag);
            WriteXmlAttrs(xmlWriter);
            WriteXmlElements(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads "name", "service" and "active"; a missing "active" keeps the connection active.
        /// </summary>
        protected virtual void ReadXmlAttrs(XmlReader xmlReader)
        {
            this.Name = XmlSerializableUtils.GetStringValue(xmlReader, "name");
            this.Service = XmlSerializableUtils.GetStringValue(xmlReader, "service");
            bool bActive;
            this.IsActive = !XmlSerializableUtils.GetBoolValue(xmlReader, "active", out bActive) || bActive;
        }

        protected virtual void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteAttributeString("name", this.Name);
            xmlWriter.WriteAttributeString("service", this.Service);
            xmlWriter.WriteAttributeString("active", XmlConvert.ToString(this.IsActive));
        }

        /// <summary>
        /// Called on each child element; the base reads the "Proxy" element. Overrides should call
        /// the base so the proxy is still read.
        /// </summary>
        protected virtual void ReadXmlElements(XmlReader xmlReader)
        {
            if (xmlReader.Name == AlfaHttpProxy.Tag)
                this.Proxy.ReadXml(xmlReader);
        }

        /// <summary>
        /// Writes the proxy only when it names a server.
        /// </summary>
        protected virtual void WriteXmlElements(AlfaXmlWriter xmlWriter)
        {
            if (this.Proxy != null && !string.IsNullOrEmpty(this.Proxy.Url))
                this.Proxy.WriteXml(xmlWriter);
        }
    }
}
