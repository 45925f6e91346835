/*
 * XML-serializable model of Redis cache instances: RedisCacheData holds the RedisCache records,
 * and each cache nests its SKU, access keys, configuration settings, tenant settings and tags
 * under element names prefixed with RedisCache_. The lists are getter-only with field
 * initializers, so XmlSerializer adds deserialized items to those instances and they are never
 * null. Nullable ints and the non-SSL port flag stay null when the value is absent.
 */
using Briritor.Extensions.AzureIntegration.Interfaces;
using System;
using System.Xml.Serialization;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    public class RedisCache : IBriritorData
    {
        public string DataConnectionName { get; set; }

        public string ResourceGroup { get; set; }

        public string Id { get; set; }

        public string Location { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        private System.Collections.Generic.List<Tag> _tags = new System.Collections.Generic.List<Tag>();

        [XmlElement("RedisCache_Tags")]
        public System.Collections.Generic.List<Tag> Tags
        {
            get { return _tags; }
        }

        public string ProvisioningState { get; set; }

        public string RedisVersion { get; set; }

        [XmlElement("RedisCache_Sku")]
        public RedisCacheSku Sku { get; set; }

        public bool? EnableNonSslPort { get; set; }

        /// <summary>
        /// Configuration and tenant settings are both key/value pairs but use separate types, and
        /// each entry becomes its own RedisCache_Configuration element with no wrapper element.
        /// </summary>
        private System.Collections.Generic.List<RedisConfigurationSetting> _redisConfiguration = new System.Collections.Generic.List<RedisConfigurationSetting>();

        [XmlElement("RedisCache_Configuration")]
        public System.Collections.Generic.List<RedisConfigurationSetting> RedisConfiguration
        {
            get { return _redisConfiguration; }
        }

        public string HostName { get; set; }

        public int? Port { get; set; }

        public int? SslPort { get; set; }

        [XmlElement("RedisCache_AccessKeys")]
        public RedisAccessKeys AccessKeys { get; set; }

        private System.Collections.Generic.List<RedisTenantSetting> _tenantSettings = new System.Collections.Generic.List<RedisTenantSetting>();

        [XmlElement("RedisCache_TenantSettings")]
        public System.Collections.Generic.List<RedisTenantSetting> TenantSettings
        {
            get { return _tenantSettings; }
        }

        public int? ShardCount { get; set; }

        public string SubnetId { get; set; }

        public string StaticIP { get; set; }
    }

    public class RedisCacheSku
    {
        public string Name { get; set; }

        public string Family { get; set; }

        public int? Capacity { get; set; }
    }

    public class RedisAccessKeys
    {
        public string PrimaryKey { get; set; }

        public string SecondaryKey { get; set; }
    }

    /// <summary>
    /// Key is written as an element named A_Key rather than Key, as its XmlElement attribute sets;
    /// RedisTenantSetting uses the same element name.
    /// </summary>
    public class RedisConfigurationSetting
    {
        [XmlElement("A_Key")]
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class RedisTenantSetting
    {
        [XmlElement("A_Key")]
        public string Key { get; set; }

        public string Value { get; set; }
    }

        /// <summary>
        /// Root wrapper: each cache is written as a RedisCaches element directly under it.
        /// </summary>
        public class RedisCacheData
    {
        private System.Collections.Generic.List<RedisCache> _redisCaches = new System.Collections.Generic.List<RedisCache>();

        [XmlElement("RedisCaches")]
        public System.Collections.Generic.List<RedisCache> RedisCaches
        {
            get { return _redisCaches; }
        }
    }
}
