/*
 * Models one Elasticsearch domain and fills it from a JSON object read through AlfaJsonReader.
 * ReadJson lowers each property name and either reads a scalar with ReadAsString or ReadAsBoolean,
 * or creates a nested options model that consumes the property's object before the loop continues.
 * DataConnectionName, Region and Tags are not read from JSON; Region can come from the
 * constructor, and Tags starts empty.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch
{
    public class ElasticsearchDomainStatus
    {
        /// <summary>
        /// Starts empty and has no setter, so the list object is fixed and only its contents
        /// change.
        /// </summary>
        private List<Tag> _tags = new List<Tag>();

        public string DataConnectionName { get; set; }

        public string Region { get; set; }

        public string DomainId { get; set; }

        public string DomainName { get; set; }

        public string ElasticsearchVersion { get; set; }

        public string Arn { get; set; }

        public bool? Created { get; set; }

        public bool? Deleted { get; set; }

        public string Endpoint { get; set; }

        public bool? Processing { get; set; }

        [XmlElement("AWS_ELASTICSEARCH_DOMAIN_CLUSTER_CONFIG")]
        public ElasticsearchClusterConfig ElasticsearchClusterConfig { get; set; }

        [XmlElement("AWS_ELASTICSEARCH_DOMAIN_EBS_OPTIONS")]
        public EBSOptions EBSOptions { get; set; }

        /// <summary>
        /// Stored exactly as ReadAsString returns it; no parsing is done here.
        /// </summary>
        public string AccessPolicies { get; set; }

        [XmlElement("AWS_ELASTICSEARCH_DOMAIN_SNAPSHOT_OPTIONS")]
        public SnapshotOptions SnapshotOptions { get; set; }

        [XmlElement("AWS_ELASTICSEARCH_DOMAIN_ADVANCED_OPTIONS")]
        public AdvancedOptions AdvancedOptions { get; set; }

        /// <summary>
        /// Left out of XmlSerializer output, unlike the Tags list in ElasticsearchData.
        /// </summary>
        [XmlIgnore]
        public List<Tag> Tags => _tags;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the type; Region stays
        /// null.
        /// </summary>
        public ElasticsearchDomainStatus()
        {            
        }

        public ElasticsearchDomainStatus(string region)
        {
            Region = region;
        }

        public void ReadJson(AlfaJsonReader reader)
        {
            var entryDepth = reader.Depth;

            // Ends on the object end at the entry depth. Each nested option object is read by its
            // own ReadJson, which stops at an object end at the depth it recorded, so this loop
            // then resumes with the domain's next property.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != entryDepth))
            {
                if (reader.IsProperty)
                {
                    // Lowering makes matching case-insensitive, so DomainName and domainName both
                    // reach the domainname case; other names are ignored.
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "domainid":
                            DomainId = reader.ReadAsString();
                            break;

                        case "domainname":
                            DomainName = reader.ReadAsString();
                            break;

                        case "elasticsearchversion":
                            ElasticsearchVersion = reader.ReadAsString();
                            break;

                        case "arn":
                            Arn = reader.ReadAsString();
                            break;

                        case "created":
                            Created = reader.ReadAsBoolean();
                            break;

                        case "deleted":
                            Deleted = reader.ReadAsBoolean();
                            break;

                        case "endpoint":
                            Endpoint = reader.ReadAsString();
                            break;

                        case "processing":
                            Processing = reader.ReadAsBoolean();
                            break;

                        case "elasticsearchclusterconfig":
                            // A fresh object is built each time, so a repeated property replaces
                            // the earlier settings instead of merging into them.
                            ElasticsearchClusterConfig = new ElasticsearchClusterConfig();
                            ElasticsearchClusterConfig.ReadJson(reader);
                            break;

                        case "ebsoptions":
                            EBSOptions = new EBSOptions();
                            EBSOptions.ReadJson(reader);
                            break;

                        case "accesspolicies":
                            AccessPolicies = reader.ReadAsString();
                            break;

                        case "snapshotoptions":
                            SnapshotOptions = new SnapshotOptions();
                            SnapshotOptions.ReadJson(reader);
                            break;

                        case "advancedoptions":
                            AdvancedOptions = new AdvancedOptions();
                            AdvancedOptions.ReadJson(reader);
                            break;
                    }
                }
            }
        }

    }
}
