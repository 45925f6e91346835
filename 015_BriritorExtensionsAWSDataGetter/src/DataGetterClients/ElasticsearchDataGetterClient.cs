/*
 * Collects a region's Elasticsearch domains in three stages. ListDomainNames supplies the domain
 * names, one DescribeElasticsearchDomains call describes them all together, and a ListTags call
 * per domain ARN attaches that domain's tags. The results are then copied out and logged. Only the
 * describe response goes through SaveResponseDataToFile; the name and tag responses are read into
 * strings and unmarshalled in memory.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.Elasticsearch;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch;
using Briritor.Extensions.AWSDataGetter.Data.Response.Elasticsearch;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.Elasticsearch;
using Briritor.Extensions.Helpers;
using System.Collections.Generic;
using System.IO;

namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    public class ElasticsearchDataGetterClient : DataGetterClient
    {
        IElasticsearchClient _client;

        public ElasticsearchDataGetterClient(IDataGetterRequest request, IElasticsearchClient client) : base(request)
        {
            _client = client;
        }

        public ElasticsearchDataGetterClient(IDataGetterRequest request, IElasticsearchClient client, QuanoLix.IAlfaLogWriter logWriter) : base(request)
        {
            _client = client;
            LogWriter = logWriter;
        }

        /// <summary>
        /// The name lookup runs first, and its whole list goes into one describe request with no
        /// paging.
        /// </summary>
        public DescribeElasticsearchDomainsData DescribeElasticsearchDomains()
        {
            var request = new DescribeElasticsearchDomainsActionRequest(GetElasticsearchDomainNames());
            return DescribeElasticsearchDomains(request);
        }

        DescribeElasticsearchDomainsData DescribeElasticsearchDomains(DescribeElasticsearchDomainsActionRequest request)
        {
            IHttpWebResponse response = null;
            var result = new DescribeElasticsearchDomainsData();
            try
            {
                response = _client.DescribeElasticsearchDomains(request);
                SaveResponseDataToFile(response.GetResponseStream);
                var responseXml = UnmarshallResponseData<DescribeElasticsearchDomainsResponse>(new DescribeElasticsearchDomainsUnmarshaller(Region));
                // Tags are attached to the parsed domains before they are copied into the result,
                // so each returned domain already carries its tags. A failing tag call throws out
                // of this method, and the finally block still closes the describe response.
                AddTagsInfo(responseXml.ElasticsearchDomains);
                result.ElasticsearchDomains.AddRange(responseXml.ElasticsearchDomains);
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), result.ElasticsearchDomains.Count, "Elasticsearch Domains", Region), this.LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                return result;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                    response.Dispose();
                }
            }
        }

        /// <summary>
        /// Makes one ListTags call per domain, in list order; an empty list makes no calls.
        /// </summary>
        void AddTagsInfo(List<ElasticsearchDomainStatus> elasticsearchDomains)
        {
            foreach (var domain in elasticsearchDomains)
            {
                List<Tag> tags = GetDomainTags(domain.Arn);
                domain.Tags.AddRange(tags);
            }
        }


        /// <summary>
        /// The nested usings dispose the reader first and then the response, after the whole body
        /// has been read into a string.
        /// </summary>
        List<Tag> GetDomainTags(string arn)
        {
            var request = new ListTagsActionRequest(arn);
            using (IHttpWebResponse response = _client.ListTags(request))
            using (StreamReader reader = new StreamReader(response.GetResponseStream))
            {
                string responseData = reader.ReadToEnd();
                return new ListTagsUnmarshaller(arn).Unmarshall(responseData).Tags;
            }
        }

        List<string> GetElasticsearchDomainNames()
        {
            var request = new ListDomainNamesActionRequest();
            using (IHttpWebResponse response = _client.ListDomainNames(request))
            using (StreamReader reader = new StreamReader(response.GetResponseStream))
            {
                string responseData = reader.ReadToEnd();
                return new ListDomainNamesUnmarshaller().Unmarshall(responseData).DomainNames;
            }
        }
    }
}
