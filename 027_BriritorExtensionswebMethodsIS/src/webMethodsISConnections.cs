using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.webMethodsIS
{
    public class webMethodsISConnections
    {
        /// <summary>
        /// Each webMethodsISConnection element becomes one list entry.
        /// </summary>
        [XmlElement("webMethodsISConnection")]
        public List<webMethodsISConnection> wMISConnection { get; set; }
    }
}
