using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// HTTP proxy settings used for calls to external services (translation services, feedback
    /// bot, Microsoft Graph). Stored as an empty element "Proxy" whose attributes are url, user,
    /// psw, domain and bypassonlocal; empty values are not written.
    /// </summary>
    [Serializable]
    public class AlfaHttpProxy : IAlfaXmlSerializable
    {
        public const string Tag = "Proxy";

        public string XmlElementTag { get { return Tag; } }

        /// <summary>
        /// Address of the proxy server, e.g. "http://proxy.local:8080".
        /// </summary>
        public string Url { get; set; } = "";

        public string User { get; set; } = "";

        public string Psw { get; set; } = "";

        public string Domain { get; set; } = "";

        /// <summary>
        /// True when requests to local addresses do not go through the proxy.
        /// </summary>
        public bool Bypassonlocal { get; set; }

        /// <summary>
        /// Reads the attributes of the current "Proxy" element. The reader stays on the element,
        /// so the caller's reading loop goes on from there.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            Url = xmlReader.GetAttribute("url") ?? "";
            User = xmlReader.GetAttribute("user") ?? "";
            Psw = xmlReader.GetAttribute("psw") ?? "";
            Domain = xmlReader.GetAttribute("domain") ?? "";
            string bypass = xmlReader.GetAttribute("bypassonlocal");
            Bypassonlocal = !String.IsNullOrEmpty(bypass) && XmlConvert.ToBoolean(bypass.Trim().ToLowerInvariant());
        }

        /// <summary>
        /// Writes the settings unencrypted; AlfaMSGraphHttpProxy.WriteXml writes them with an
        /// encrypted password.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(Tag);
            if (!String.IsNullOrEmpty(Url))
                xmlWriter.WriteAttributeString("url", Url);
            if (!String.IsNullOrEmpty(User))
                xmlWriter.WriteAttributeString("user", User);
            if (!String.IsNullOrEmpty(Psw))
                xmlWriter.WriteAttributeString("psw", Psw);
            if (!String.IsNullOrEmpty(Domain))
                xmlWriter.WriteAttributeString("domain", Domain);
            xmlWriter.WriteAttributeString("bypassonlocal", XmlConvert.ToString(Bypassonlocal));
            xmlWriter.WriteEndElement();
        }
    }
}
