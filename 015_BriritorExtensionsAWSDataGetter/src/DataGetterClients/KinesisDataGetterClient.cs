/*
 * Reads Kinesis stream names, a stream's description with its shards and tags, delivery stream
 * names, and a delivery stream's description with its destinations. Paging is done by recursion:
 * when a response says more items exist, the method builds a request starting after the last item
 * it got, calls itself and appends the returned items, so call depth grows with the page count.
 * List calls read the response body into a string and unmarshal it directly. Describe calls
 * instead save the stream through the base class and then call UnmarshallResponseData. Stream and
 * delivery stream names come from Parameters.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.Kinesis;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis;
using Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.Kinesis;
using QuanoLix;
using System.IO;

namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    public class KinesisDataGetterClient : DataGetterClient
    {
        #region Private Fields

        /// <summary>
        /// Raw request client shared by all fetch methods.
        /// </summary>
        private IKinesisClient _client;

        #endregion

        #region Constructors

        public KinesisDataGetterClient(IDataGetterRequest request, IKinesisClient client) : base(request)
        {
            _client = client;
            // DescribeStream and DescribeDeliveryStream read their names from Parameters, so both
            // constructors copy them in.
            Parameters = request.Parameters;
        }

        public KinesisDataGetterClient(IDataGetterRequest request, IKinesisClient client, IAlfaLogWriter logWriter) : base(request, logWriter)
        {
            _client = client;
            Parameters = request.Parameters;
        }

        #endregion

        #region Methods

        public ListStreamsData ListStreams()
        {
            ListStreamsActionRequest request = new ListStreamsActionRequest();
            return ListStreams(request);
        }

        private ListStreamsData ListStreams(ListStreamsActionRequest request)
        {
			ListStreamsData data = new ListStreamsData();

			using (AWS.Data.IHttpWebResponse response = _client.ListStreams(request))
            {
				// The body is read straight from the response stream rather than saved through the
				// base class; the recursion happens inside both usings, so each level's response
				// stays open until the deeper pages return.
				using (StreamReader streamReader = new StreamReader(response.GetResponseStream))
				{

					string responseData = streamReader.ReadToEnd();
					var listStreamsResponse = new ListStreamsUnmarshaller().Unmarshall(responseData);

                    data.StreamNames.AddRange(listStreamsResponse.StreamNames);
					// If there are more stream objects then issue list request.
					if (listStreamsResponse.HasMoreStreams.Value)
					{
						// The last name on this page becomes the start point of the next request.
						// For example, a page [a, b] with more streams pending requests names
						// after b, and a final page [c] gives [a, b, c].
						ListStreamsActionRequest newRequest = new ListStreamsActionRequest(listStreamsResponse.StreamNames[listStreamsResponse.StreamNames.Count - 1]);
						var listStreamsData = ListStreams(newRequest);
						data.StreamNames.AddRange(listStreamsData.StreamNames);
					}

					return data;
				}
			}
		}

		public DescribeStreamData DescribeStream()
		{
            DescribeStreamData describeStreamData = new DescribeStreamData();
			if (Parameters.TryGetValue("StreamName", out object name))
			{
				// Only a "StreamName" entry triggers requests; without it an empty
				// DescribeStreamData is returned.
				DescribeStreamActionRequest request = new DescribeStreamActionRequest(name.ToString());
				describeStreamData = DescribeStream(request);
				// Tags are fetched after the full shard list is assembled and are appended to the
				// merged description's tag list.
				var listTagsData = ListTagsForStream(request.StreamName);
				describeStreamData.StreamDescription.Tags.AddRange(listTagsData.Tags);
			}
			return describeStreamData;
		}
		private DescribeStreamData DescribeStream(DescribeStreamActionRequest request)
		{
			DescribeStreamData data = new DescribeStreamData();

			using (AWS.Data.IHttpWebResponse response = _client.DescribeStream(request))
			{
				SaveResponseDataToFile(response.GetResponseStream);
			}
			// The unmarshaller gets Region and takes its input from the saved response, not from
			// the disposed one.
			DescribeStreamResponse describeStreamResponse = this.UnmarshallResponseData<DescribeStreamResponse>(new DescribeStreamUnmarshaller(this.Region));

			data.StreamDescription = describeStreamResponse.StreamDescription;

		
			if (data.StreamDescription.HasMoreShards.Value)
			{
				// The last shard's id seeds the next request, and the deeper call's shards are
				// appended to this level's description, so the outermost result holds every page's
				// shards in order.
				int lastShardIndex = data.StreamDescription.Shards.Count - 1;
				string lastShardId = data.StreamDescription.Shards[lastShardIndex].ShardId;
				DescribeStreamActionRequest newRequest = new DescribeStreamActionRequest(request.StreamName, lastShardId);
				var newData = DescribeStream(newRequest);
				data.StreamDescription.Shards.AddRange(newData.StreamDescription.Shards);
			}

		

			return data;
		}

		private ListTagsForStreamData ListTagsForStream(string streamName)
		{
			// Passing string.Empty makes the overload below build a request without a start key.
			return ListTagsForStream(streamName, string.Empty);
		}

		private ListTagsForStreamData ListTagsForStream(string streamName, string exclusiveStartTagKeyName)
		{
            ListTagsForStreamActionRequest request;
			if (string.IsNullOrEmpty(exclusiveStartTagKeyName))
			{
				request = new ListTagsForStreamActionRequest(streamName);
			}
			else
			{
				request = new ListTagsForStreamActionRequest(streamName, exclusiveStartTagKeyName);
			}

			ListTagsForStreamData data = new ListTagsForStreamData();

			using (AWS.Data.IHttpWebResponse response = _client.ListTagsForStream(request))
			{
				using (StreamReader streamReader = new StreamReader(response.GetResponseStream))
				{
					string responseString = streamReader.ReadToEnd();

					var listStreamsResponse = new ListTagsForStreamUnmarshaller(streamName).Unmarshall(responseString);

                    data.Tags.AddRange(listStreamsResponse.Tags);
					// If there are more tags then issue list request.
					if (listStreamsResponse.HasMoreTags.Value)
					{
						// The key of the last tag on this page is the exclusive start for the next
						// call, whose tags are appended after this page's.
						string exclusiveStartTag = listStreamsResponse.Tags[listStreamsResponse.Tags.Count - 1].Key;
						var newData = ListTagsForStream(streamName, exclusiveStartTag);
						data.Tags.AddRange(newData.Tags);
					}

					return data;
				}
			}
		}

		public ListDeliveryStreamsData ListDeliveryStreams()
		{
			ListDeliveryStreamsActionRequest request = new ListDeliveryStreamsActionRequest();
			return ListDeliveryStreams(request);
		}

		private ListDeliveryStreamsData ListDeliveryStreams(ListDeliveryStreamsActionRequest request)
		{
            ListDeliveryStreamsData data = new ListDeliveryStreamsData();

			using (AWS.Data.IHttpWebResponse response = _client.ListDeliveryStreams(request))
			{
				using (StreamReader streamReader = new StreamReader(response.GetResponseStream))
				{
					string responseString = streamReader.ReadToEnd();

					var listDeliveryStreamsResponse = new ListDeliveryStreamsUnmarshaller().Unmarshall(responseString);

                    data.DeliveryStreamNames.AddRange(listDeliveryStreamsResponse.DeliveryStreamNames);
					// If there are more stream objects then issue list request.
					if (listDeliveryStreamsResponse.HasMoreDeliveryStreams.Value)
					{
						// Works the same way as ListStreams: the last delivery stream name starts
						// the next page.
						ListDeliveryStreamsActionRequest newRequest = new ListDeliveryStreamsActionRequest(listDeliveryStreamsResponse.DeliveryStreamNames[listDeliveryStreamsResponse.DeliveryStreamNames.Count - 1]);
						var deliveryStreamsData = ListDeliveryStreams(newRequest);
						data.DeliveryStreamNames.AddRange(deliveryStreamsData.DeliveryStreamNames);
					}

					return data;
				}
			}
		}

  
        

		public DescribeDeliveryStreamData DescribeDeliveryStream()
		{
			// Needs a "DeliveryStreamName" entry in Parameters; otherwise no request is made and
			// empty data comes back.
			if (Parameters.TryGetValue("DeliveryStreamName", out object name))
			{
				DescribeDeliveryStreamActionRequest request = new DescribeDeliveryStreamActionRequest(name.ToString());
				return DescribeDeliveryStream(request);
			}
            return new DescribeDeliveryStreamData();
        }
		private DescribeDeliveryStreamData DescribeDeliveryStream(DescribeDeliveryStreamActionRequest request)
		{
            DescribeDeliveryStreamData data = new DescribeDeliveryStreamData();

            using (AWS.Data.IHttpWebResponse response = _client.DescribeDeliveryStream(request))
			{
				SaveResponseDataToFile(response.GetResponseStream);
			}
			DescribeDeliveryStreamResponse describeDeliveryStreamResponse = this.UnmarshallResponseData<DescribeDeliveryStreamResponse>(new DescribeDeliveryStreamUnmarshaller(Region));
			data.DeliveryStreamDescription = describeDeliveryStreamResponse.DeliveryStreamDescription;
			if (data.DeliveryStreamDescription.HasMoreDestinations.Value)
			{
				int lastDestinationIndex = data.DeliveryStreamDescription.Destinations.Count - 1;
				// The last destination's id starts the next request for the same delivery stream,
				// and the deeper destinations are appended after this page's.
				string lastDestinationId = data.DeliveryStreamDescription.Destinations[lastDestinationIndex].DestinationId;
				DescribeDeliveryStreamActionRequest newRequest = new DescribeDeliveryStreamActionRequest(request.DeliveryStreamName, lastDestinationId);
				var newData = DescribeDeliveryStream(newRequest);

				data.DeliveryStreamDescription.Destinations.AddRange(newData.DeliveryStreamDescription.Destinations);
			}

			return data;
		}

		#endregion
	}
}
