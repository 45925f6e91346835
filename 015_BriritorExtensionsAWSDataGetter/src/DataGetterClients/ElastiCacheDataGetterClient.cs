/*
 * Gathers a region's ElastiCache cache clusters and adds their tags. DescribeCacheClusters pages
 * on Marker. After each page is saved, AddCacheClusterTags reads cluster IDs from the file named
 * by FileInfo.ServiceTempFileName, fetches each cluster's tags with ListTagsForResource and passes
 * the response to AddTagsToResponse. Only after that is the page unmarshalled and its clusters
 * added to the result.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.ElastiCache;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache;
using Briritor.Extensions.AWSDataGetter.Data.Response.ElastiCache;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.ElastiCache;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Briritor.Extensions.Helpers;
using System.Globalization;
using Briritor.Extensions.AWS.Exceptions;

namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    public class ElastiCacheDataGetterClient : DataGetterClient
    {
        IElastiCacheClient _client;

        public ElastiCacheDataGetterClient(IDataGetterRequest request, IElastiCacheClient client) : base(request)
        {
            _client = client;
        }

        public ElastiCacheDataGetterClient(IDataGetterRequest request, IElastiCacheClient client, QuanoLix.IAlfaLogWriter logWriter) : base(request, logWriter)
        {
            _client = client;
        }

        public DescribeCacheClustersData DescribeCacheClusters()
        {
            var request = new DescribeCacheClustersActionRequest();
            return DescribeCacheClusters(request);
        }

        /// <summary>
        /// The loop stops when a page returns a null Marker. For example, two pages listing three
        /// clusters each make two describe calls and six tag calls.
        /// </summary>
        DescribeCacheClustersData DescribeCacheClusters(DescribeCacheClustersActionRequest request)
        {
            IHttpWebResponse response = null;
            var describeCacheClustersData = new DescribeCacheClustersData();
            try
            {
                do
                {
                    if (response != null)
                    {
                        response.Close();
                        response.Dispose();
                        // Clearing the field means a failing describe call leaves null here, so
                        // the finally block does not close this response a second time.
                        response = null;
                    }
                    response = _client.DescribeCacheClusters(request);
                    SaveResponseDataToFile(response.GetResponseStream);
                    // Sits between saving and unmarshalling, so the tag step works on the current
                    // page before it is parsed.
                    AddCacheClusterTags();
                    var responseXml = UnmarshallResponseData<DescribeCacheClustersResponse>(new DescribeCacheClustersUnmarshaller(Region));
                    describeCacheClustersData.Clusters.AddRange(responseXml.Clusters);
                    request = new DescribeCacheClustersActionRequest();
                    request.Marker = responseXml.Marker;
                } while (request.Marker != null);

                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), describeCacheClustersData.Clusters.Count, "ElastiCache Cache Clusters", Region), this.LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                return describeCacheClustersData;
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
        /// A tag lookup that fails for one cluster is logged as an error and the loop moves to the
        /// next cluster; exceptions of any other type propagate out.
        /// </summary>
        void AddCacheClusterTags()
        {
            var clusterIds = GetClusterIds();
            foreach (var clusterId in clusterIds)
            {
                string clusterARN = GetAmazonResourceName("elasticache", "cluster", clusterId);
                try
                {
                    // The using declaration disposes each tag response at the end of its try
                    // block, before the next cluster is handled.
                    using var response = ListTagsForResource(clusterARN);
                    AddTagsToResponse(response, "CacheCluster", "CacheClusterId", clusterId, "TagList", 2, "Tags");
                }
                catch (AWSElastiCacheListTagsForResourceException ex)
                {
                    FileHelper.WriteLogs(string.Format(CultureInfo.InvariantCulture, ExtensionsTr.Tr(Constants.Messages.Error.AWS_ELASTICACHE_TAGS_ERROR), clusterARN, Region, ex.Message), this.LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
        }
        IHttpWebResponse ListTagsForResource(string clusterARN)
        {
            var request = new ListTagsForResourceActionRequest(clusterARN);
            return _client.ListTagsForResource(request);
        }
        /// <summary>
        /// Takes IDs from the file named by FileInfo.ServiceTempFileName, not from a response
        /// object.
        /// </summary>
        IEnumerable<string> GetClusterIds()
        {
            using (XmlReader reader = XmlReader.Create(FileInfo.ServiceTempFileName))
            {
                return XmlHelper.GetXmlNodeValuesFromReader(reader, "CacheClusterId", 4);
            }
        }
    }
}
