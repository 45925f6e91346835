/*
 * XML-serializable model of one database server, held in SqlDatabasesData.Servers beside the
 * databases, which refer to a server only through their Server name string. Tags is getter-only
 * over an initialized list, so XmlSerializer adds items to it and writes each one as a Server_Tags
 * element.
 */
using Briritor.Extensions.AzureIntegration.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    public class Server : IBriritorData
    {
        public string DataConnectionName { get; set; }
        public string ResourceGroup { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Kind { get; set; }
        public string FullyQualifiedDomainName { get; set; }
        public string Version { get; set; }
        public string AdministratorLogin { get; set; }
        public string AdministratorLoginPassword { get; set; }
        public string ExternalAdministratorSid { get; set; }
        public string ExternalAdministratorLogin { get; set; }
        public string State { get; set; }
        public string Type { get; set; }

        private List<Tag> _tags = new List<Tag>();

        [XmlElement("Server_Tags")]
        public List<Tag> Tags
        {
            get { return _tags; }
        }

        public string Location { get; set; }
    }
}
