using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Elasticsearch
{
    /// <summary>
    /// The status of each Elasticsearch domain asked for.
    /// </summary>
    public class DescribeElasticsearchDomainsResponse : DataGetterResponse
    {
        public List<ElasticsearchDomainStatus> ElasticsearchDomains { get; set; } = new List<ElasticsearchDomainStatus>();
    }
}
