/*
 * Describes machine learning models through an IMachineLearningClient, following NextToken by
 * recursion. Each level saves and unmarshals one page, asks for more with the token, and appends
 * the deeper levels' models. Before a page's models are added, each one gets its tags from a
 * separate DescribeTags request with resource type "MLModel", so a page of n models costs n + 1
 * requests. The public DescribeTags reads its resource id and type from Parameters instead.
 */
#region Using Directives

using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.MachineLearning;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning;
using Briritor.Extensions.AWSDataGetter.Data.Response.MachineLearning;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.MachineLearning;
using Briritor.Extensions.Helpers;
using QuanoLix;

#endregion



namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    public class MachineLearningDataGetterClient : DataGetterClient
    {

        #region Private Fields

        private IMachineLearningClient _client;

        #endregion
        #region Constructors

        public MachineLearningDataGetterClient(IDataGetterRequest request, IMachineLearningClient client) : base(request)
        {
            _client = client;
        }

        public MachineLearningDataGetterClient(IDataGetterRequest request, IMachineLearningClient client, IAlfaLogWriter logWriter) : base(request, logWriter)
        {
            _client = client;
            // The public DescribeTags looks up ResourceId and ResourceType in Parameters, which is
            // filled here from the request.
            Parameters = request.Parameters;
        }

        #endregion
        #region Methods

        public DescribeMLModelsData DescribeMLModels()
        {
            DescribeMLModelsActionRequest request = new DescribeMLModelsActionRequest();
            return DescribeMLModels(request);
        }

        private DescribeMLModelsData DescribeMLModels(DescribeMLModelsActionRequest request)
        {
            DescribeMLModelsData describeMLModelsData = new DescribeMLModelsData();
            using (AWS.Data.IHttpWebResponse response = _client.DescribeMLModels(request))
            {
                SaveResponseDataToFile(response.GetResponseStream);
            }
            DescribeMLModelsResponse describeMLModelsResponse = this.UnmarshallResponseData<DescribeMLModelsResponse>(new DescribeMLModelsUnmarshaller(this.Region));

            // Tags are attached to each model object in place before the page's models are copied
            // into the result.
            foreach (MLModel mlModel in describeMLModelsResponse.MLModels)
            {
                DescribeTagsData tagsData = DescribeTags(mlModel.MLModelId, "MLModel");
                mlModel.Tags.AddRange(tagsData.Tags);
            }
            describeMLModelsData.MLModels.AddRange(describeMLModelsResponse.MLModels);

            // A non-null NextToken sends the next page's request. For example, pages of 3 and 2
            // models give 3 here plus 2 from the deeper call, 5 in all.
            if (describeMLModelsResponse.NextToken != null)
            {
                DescribeMLModelsActionRequest newRequest = new DescribeMLModelsActionRequest(describeMLModelsResponse.NextToken);
                var newData = DescribeMLModels(newRequest);

                describeMLModelsData.MLModels.AddRange(newData.MLModels);
            }
            // This runs at every recursion level, so one log entry is written per page, each with
            // the count gathered from that page onward.
            FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), describeMLModelsData.MLModels.Count, "Machine Learning Models", Region), LogWriter, AlfaLogEntryType.INFO);
            return describeMLModelsData;
        }

        public DescribeTagsData DescribeTags()
        {
            // Both ResourceId and ResourceType must be present; otherwise an empty
            // DescribeTagsData is returned without a request.
            if (Parameters.TryGetValue("ResourceId", out object id) && Parameters.TryGetValue("ResourceType", out object type))
            {
                DescribeTagsActionRequest request = new DescribeTagsActionRequest(id.ToString(), type.ToString());
                return DescribeTags(request);
            }
            return new DescribeTagsData();
        }
        private DescribeTagsData DescribeTags(string resourceId, string resourceType)
        {
            DescribeTagsActionRequest request = new DescribeTagsActionRequest(resourceId, resourceType);
            return DescribeTags(request);
        }

        private DescribeTagsData DescribeTags(DescribeTagsActionRequest request)
        {
            DescribeTagsData data = new DescribeTagsData();
            // Single request with no paging; the response is disposed after saving, and the tags
            // unmarshaller works from the saved data.
            using (AWS.Data.IHttpWebResponse response = _client.DescribeTags(request))
            {
                SaveResponseDataToFile(response.GetResponseStream);
            }
            DescribeTagsResponse describeTagsResponse = this.UnmarshallResponseData<DescribeTagsResponse>(new DescribeTagsUnmarshaller());

            data.Tags.AddRange(describeTagsResponse.Tags);
            return data;
        }



        #endregion
    }
}
