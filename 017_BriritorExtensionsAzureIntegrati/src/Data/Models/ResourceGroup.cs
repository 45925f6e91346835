/*
 * Describes one resource group and its tags as XML-serializable strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    [System.SerializableAttribute()]
    public class ResourceGroup
    {
        public string DataConnectionName { get; set; }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string ProvisioningState { get; set; }

        public string ManagedBy { get; set; }
        /// <summary>
        /// Created with the object and exposed without a setter, so it is never null; XmlSerializer
        /// adds each ResourceGroup_Tags element to it.
        /// </summary>
        private List<Tag> _tags = new List<Tag>();
        [XmlElement("ResourceGroup_Tags")]
        public List<Tag> Tags { get { return _tags; } }
    }
}
