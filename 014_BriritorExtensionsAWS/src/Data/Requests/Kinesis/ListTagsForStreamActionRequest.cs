/*
 * Builds a Kinesis ListTagsForStream call as a POST with a JSON body and a JSON response. The
 * constructors fix the stream name, an optional tag key to start after and an optional limit.
 * SetupRequest turns these into headers and a body, then builds the regional endpoint.
 */
using System;
using System.Globalization;
using System.Text;

namespace Briritor.Extensions.AWS.Data.Requests.Kinesis
{
    public class ListTagsForStreamActionRequest : ServiceActionRequest
    {
        private string _streamName;
        private string _startTagKey;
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

        public string StartTagKey
        {
            get
            {
                return _startTagKey;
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
        /// Passes an empty key and a zero limit, which SetupRequest treats as absent.
        /// </summary>
        public ListTagsForStreamActionRequest(string streamName) : this(streamName, string.Empty, 0)
        {

        }

        public ListTagsForStreamActionRequest(string streamName, string startTagKey) : this(streamName, startTagKey, 0)
        {

        }

        public ListTagsForStreamActionRequest(string streamName, int limit) : this(streamName, string.Empty, limit)
        {

        }

        /// <summary>
        /// Every other constructor chains here. The fields have no setters, so they hold for the
        /// life of the request.
        /// </summary>
        public ListTagsForStreamActionRequest(string streamName, string startTagKey, int limit)
        {
            _streamName = streamName;
            _startTagKey = startTagKey;
            _limit = limit;
        }


        public override void SetupRequest(string region)
        {
            ServiceName = "kinesis";
            HttpMethod = HttpVerb.POST;
            Headers["X-Amz-Target"] = "Kinesis_20131202.ListTagsForStream";
            Headers["Content-Type"] = "application/x-amz-json-1.1";

            // Example: stream orders, tag key env and limit 10 yield
            // {"StreamName":"orders","ExclusiveStartTagKey":"env","Limit":10}.
            StringBuilder content = new StringBuilder();
            content.Append("{");
            content.Append("\"StreamName\":").Append("\"").Append(_streamName).Append("\"");

            // A null or empty key leaves ExclusiveStartTagKey out of the body.
            if (string.IsNullOrEmpty(_startTagKey) == false)
            {
                content.Append(",\"ExclusiveStartTagKey\":").Append("\"").Append(_startTagKey).Append("\"");
            }
            if (_limit > 0)
            {
                content.Append(",\"Limit\":").Append(_limit);
            }
            content.Append("}");

            Content = Encoding.UTF8.GetBytes(content.ToString());

            // This comes after ServiceName is set, because the endpoint string is formatted from
            // it.
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region); ;
            Endpoint = new Uri(endpoint);
        }
    }
}
