/*
 * Proxy settings that map to and from XML: a main proxy (ProxyInfo) carries url, user, password,
 * domain and bypass-on-local attributes from ProxyDetail, plus a nested list of named additional
 * proxies with the same attributes, looked up by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.Helpers
{
    public class ProxyDetail
    {
        [XmlAttribute("url")]
        public string Url { get; set; }

        [XmlAttribute("user")]
        public string User { get; set; }

        [XmlAttribute("password")]
        public string Password { get; set; }

        [XmlAttribute("domain")]
        public string Domain { get; set; }
        
        /// <summary>
        /// Starts as true, so it stays true unless set to false.
        /// </summary>
        [XmlAttribute("bypassonlocal")]
        public bool ByPassOnLocal { get; set; } = true;
    }

    
    public class ProxyInfo : ProxyDetail
    {
        [XmlElement("AdditionalProxies")]
        public AdditionalProxyInfos AdditionalProxies { get; set; }

        public AdditionalProxyInfo GetAdditionalProxy(string proxyName)
        {
            
           // Gives null when the AdditionalProxies element or its list is absent; the name match
           // is case-sensitive, and SingleOrDefault throws if two entries share the name.
           return AdditionalProxies?.AdditionalProxy?.SingleOrDefault(s => s.Name.Equals(proxyName));
        }
    }

    public class AdditionalProxyInfos
    {
        [XmlElement("AdditionalProxy")]
        public List<AdditionalProxyInfo> AdditionalProxy { get; set; }
    }

    public class AdditionalProxyInfo : ProxyDetail
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        /// <summary>
        /// Parameterless constructor, as XmlSerializer requires.
        /// </summary>
        public AdditionalProxyInfo() { }

        /// <summary>
        /// Copies all five base settings from the given proxy detail and names the copy.
        /// </summary>
        public AdditionalProxyInfo(ProxyDetail oProxyDetail, string sName)
        {
            Name = sName;
            User = oProxyDetail.User;
            Password = oProxyDetail.Password;
            Url = oProxyDetail.Url;
            Domain = oProxyDetail.Domain;
            ByPassOnLocal = oProxyDetail.ByPassOnLocal;

        }
    }

}
