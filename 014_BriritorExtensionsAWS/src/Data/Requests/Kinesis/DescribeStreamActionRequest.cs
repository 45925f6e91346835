/*
 * Builds a Kinesis DescribeStream call as a POST. Its JSON body names the stream and, when given,
 * a shard to start after and a result limit. The constructors fix these fields. SetupRequest
 * writes the headers and body, then builds the regional endpoint from ServiceName.
 */
using System;
using System.Globalization;
using System.Text;

namespace Briritor.Extensions.AWS.Data.Requests.Kinesis
{
    public class DescribeStreamActionRequest : ServiceActionRequest
    {
        private string _streamName;
        private string _startShardId;
        private int _limit;

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        #region Properties
        public string StreamName
        {
            get
            {
                return _streamName;
            }
        }

        /// <summary>
        /// Returns the stored start shard id. An empty value means the body has no
        /// ExclusiveStartShardId.
        /// </summary>
        public string StartShardName
        {
            get
            {
                return _startShardId;
            }
        }

        public int Limit
        {
            get
            {
                return _limit;
            }
        }
        #endregion


        /// <summary>
        /// A zero limit and an empty start id both mean the value is omitted, because SetupRequest
        /// checks for exactly those values.
        /// </summary>
        public DescribeStreamActionRequest(string streamName) : this(streamName, string.Empty, 0)
        {

        }

        public DescribeStreamActionRequest(string streamName, string startShardId) : this(streamName, startShardId, 0)
        {

        }

        public DescribeStreamActionRequest(string streamName, int limit) : this(streamName, string.Empty, limit)
        {

        }

        public DescribeStreamActionRequest(string streamName, string startShardId, int limit)
        {
            _streamName = streamName;
            _startShardId = startShardId;
            _limit = limit;
        }


        public override void SetupRequest(string region)
        {
            ServiceName = "kinesis";
            HttpMethod = HttpVerb.POST;
            Headers["X-Amz-Target"] = "Kinesis_20131202.DescribeStream";
            Headers["Content-Type"] = "application/x-amz-json-1.1";

            // Example: stream clicks with start id shardId-1 and limit 0 gives
            // {"StreamName":"clicks","ExclusiveStartShardId":"shardId-1"}.
            StringBuilder content = new StringBuilder();
            content.Append("{");
            content.Append("\"StreamName\":").Append("\"").Append(_streamName).Append("\"");

            if (string.IsNullOrEmpty(_startShardId) == false)
            {
                content.Append(",\"ExclusiveStartShardId\":").Append("\"").Append(_startShardId).Append("\"");
            }
            // Only a positive limit is written. Zero and negative values leave the key out.
            if (_limit > 0)
            {
                content.Append(",\"Limit\":").Append(_limit);
            }
            content.Append("}");

            Content = Encoding.UTF8.GetBytes(content.ToString());

            // This must follow the ServiceName assignment above, because the endpoint format
            // depends on it.
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region); ;
            Endpoint = new Uri(endpoint);
        }
    }
}
