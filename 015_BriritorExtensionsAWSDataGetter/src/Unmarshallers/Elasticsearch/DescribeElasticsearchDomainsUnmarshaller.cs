/*
 * Reads an Elasticsearch domain status response from a JSON file, whose text is handed to a
 * QuanoLix.AlfaJsonReader. AddDomains looks for a property named domainstatuslist in any casing.
 * AddDomain turns each object in that array into an ElasticsearchDomainStatus read by its own
 * ReadJson. All statuses go into one response field returned at the end.
 */
using System.IO;
using Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch;
using Briritor.Extensions.AWSDataGetter.Data.Response.Elasticsearch;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Elasticsearch
{
    public class DescribeElasticsearchDomainsUnmarshaller : IUnmarshaller<DescribeElasticsearchDomainsResponse, string>
    {
        public DescribeElasticsearchDomainsUnmarshaller(string region)
        {
            _region = region;
        }

        public DescribeElasticsearchDomainsResponse Unmarshall(string filePath)
        {
            using (var stringReader = new StringReader(File.ReadAllText(filePath)))
            using (var reader = new QuanoLix.AlfaJsonReader(stringReader))
                AddDomains(reader);
            return _describeElasticsearchDomainsResponse;
        }

        private void AddDomains(QuanoLix.AlfaJsonReader reader)
        {
            var disDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == disDepth))
            {
                if (!reader.IsProperty) continue;
                // The property name is lowercased before comparing, so "DomainStatusList" and
                // "domainStatusList" both match.
                if (reader.Value.ToString().ToLower() == "domainstatuslist")
                    AddDomain(reader);
            }
        }

        private void AddDomain(QuanoLix.AlfaJsonReader reader)
        {
            var domainDepth = reader.Depth;
            // Each object start seen before an array end at the entry depth becomes a new status
            // tagged with the constructor's region.
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == domainDepth))
            {
                if (reader.IsObjectStart)
                {
                    var status = new ElasticsearchDomainStatus(_region);
                    status.ReadJson(reader);
                    _describeElasticsearchDomainsResponse.ElasticsearchDomains.Add(status);
                }
            }
        }

        private string _region;
        private readonly DescribeElasticsearchDomainsResponse _describeElasticsearchDomainsResponse = new DescribeElasticsearchDomainsResponse();
    }
}
