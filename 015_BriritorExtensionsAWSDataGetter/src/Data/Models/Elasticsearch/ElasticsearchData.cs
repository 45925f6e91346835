/*
 * Gathers Elasticsearch domains and tags for XML output. Both lists start empty; domains can only
 * be added to, while Tags can be replaced through its setter.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch
{
    public class ElasticsearchData
    {
        private List<ElasticsearchDomainStatus> _elasticsearchDomains = new List<ElasticsearchDomainStatus>();

        private List<Tag> _tags = new List<Tag>();

        [XmlElement("AWS_ELASTICSEARCH_DOMAINS")]
        public List<ElasticsearchDomainStatus> ElasticsearchDomains => _elasticsearchDomains;

        [XmlElement("AWS_ELASTICSEARCH_TAGS")]
        public List<Tag> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }
    }
}
