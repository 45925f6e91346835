using System.Xml.Serialization;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    /// <summary>
    /// One key/value tag. The resource fields record what the tag is attached to.
    /// </summary>
    [System.SerializableAttribute()]
    public class Tag
    {
        /// <summary>
        /// The key is written under the element name "A_Key" instead of "Key".
        /// </summary>
        [XmlElement("A_Key")]
        public string Key { get; set; }

        public string Value { get; set; } 


        // Variables to store the associated resource which the Tag is attached to.
        public string ResourceName { get; set; }
        public string ResourceType { get; set; }
        public string ResourceGroup { get; set; }
    }
}
