/*
 * A response carrying described Elasticsearch domains; the list starts empty and cannot be
 * replaced, only added to through the getter.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch
{
    public class DescribeElasticsearchDomainsData : DataGetterResponse
    {
        private List<ElasticsearchDomainStatus> _elasticsearchDomains = new List<ElasticsearchDomainStatus>();

        public List<ElasticsearchDomainStatus> ElasticsearchDomains => _elasticsearchDomains;
    }
}
