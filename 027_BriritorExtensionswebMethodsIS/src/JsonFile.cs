using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briritor.Extensions.webMethodsIS
{
    /// <summary>
    /// This class defines elements in Connector list
    /// </summary>
    public class ConnectorList
    {
        /// <summary>
        /// This attributte defines Id of the Connector list
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// This attributte defines Name of the Connector list
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// This attributte defines Version of the Connector list
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }
        /// <summary>
        /// This attributte defines PackageName of the Connector list
        /// </summary>
        [JsonProperty("packageName")]
        public string PackageName { get; set; }
        /// <summary>
        /// This attributte defines ProjectName of the Connector list
        /// </summary>
        [JsonProperty("projectName")]
        public object ProjectName { get; set; }
        /// <summary>
        /// This attributte defines State of the Connector list
        /// </summary>
        [JsonProperty("state")]
        public string State { get; set; }
        /// <summary>
        /// This attributte defines Type of the Connector list
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// This attributte defines Handler of the Connector list
        /// </summary>
        [JsonProperty("handler")]
        public string Handler { get; set; }
        /// <summary>
        /// This attributte defines BundleVendor of the Connector list
        /// </summary>
        [JsonProperty("bundleVendor")]
        public string BundleVendor { get; set; }
        /// <summary>
        /// This attributte defines BundleVersion of the Connector list
        /// </summary>
        [JsonProperty("bundleVersion")]
        public string BundleVersion { get; set; }
        /// <summary>
        /// This attributte defines Description of the Connector list
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// This class defines elements in Fields list
    /// </summary>
    public class Fields
    {
        /// <summary>
        /// This attributte defines DisplayName of the Fields list
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
        /// <summary>
        /// This attributte defines DefaultValue of the Fields list
        /// </summary>
        [JsonProperty("defaultValue")]
        public string DefaultValue { get; set; }
        /// <summary>
        /// This attributte defines PropertyValue of the Fields list
        /// </summary>
        [JsonProperty("propertyValue")]
        public string PropertyValue { get; set; }
    }

    /// <summary>
    /// This class defines elements in Connection Group Property list
    /// </summary>
    public class ConnectionGroupProperty
    {
        /// <summary>
        /// This attributte defines Fields of the Connection Group Property list
        /// </summary>
        [JsonProperty("fields")]
        public List<Fields> Fields { get; set; }
    }

    /// <summary>
    /// This class defines elements in Connection Alias list
    /// </summary>
    public class ConnectionAliasList
    {
        /// <summary>
        /// This attributte defines ConnectionName of the Connection Group Property list
        /// </summary>
        [JsonProperty("connectionAlias")]
        public string ConnectionName { get; set; }
        /// <summary>
        /// This attributte defines ConnectionGroupProperties of the Connection Group Property list
        /// </summary>
        [JsonProperty("connectionGroupProperties")]
        public List<ConnectionGroupProperty> ConnectionGroupProperties { get; set; }
    }

    /// <summary>
    /// This class defines elements in cloud connector resource list
    /// </summary>
    public class CCResourceList
    {
        /// <summary>
        /// This attributte defines the ConnectorList of the cloud connector resource list
        /// </summary>
        [JsonProperty("connectorList")]
        public List<ConnectorList> ConnectorList { get; set; }
        /// <summary>
        /// This attributte defines the ConnectionAliasList of the cloud connector resource list
        /// </summary>
        [JsonProperty("connectionAliasList")]
        public List<ConnectionAliasList> ConnectionAliasList { get; set; }
    }

    /// <summary>
    /// This class defines the root element
    /// </summary>
    public class Root
    {
        /// <summary>
        /// This attributte defines the root element list
        /// </summary>
        [JsonProperty("list")]
        public List<CCResourceList> List { get; set; }
    }

    /// <summary>
    /// This class defines the Connectors list in cloud connectors configuration
    /// </summary>
    public class Connectors
    {
        /// <summary>
        /// This attributte defines the Connectors Id list
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// This attributte defines the Connectors Name list
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// This attributte defines the Connectors Version list
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// This attributte defines the Connectors PackageName list
        /// </summary>
        public string PackageName { get; set; }
        /// <summary>
        /// This attributte defines the Connectors ProjectName list
        /// </summary>
        public object ProjectName { get; set; }
        /// <summary>
        /// This attributte defines the Connectors State list
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// This attributte defines the Connectors Type list
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// This attributte defines the Connectors Handler list
        /// </summary>
        public string Handler { get; set; }
        /// <summary>
        /// This attributte defines the Connectors BundleVendor list
        /// </summary>
        public string BundleVendor { get; set; }
        /// <summary>
        /// This attributte defines the Connectors BundleVersion list
        /// </summary>
        public string BundleVersion { get; set; }
        /// <summary>
        /// This attributte defines the Connectors Description list
        /// </summary>
        public string Description { get; set; }
    }
}
