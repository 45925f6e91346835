/*
 * Builds a Firehose DescribeDeliveryStream call as a POST with a hand-built JSON body and a JSON
 * response. The constructors store the stream name, an optional starting destination id and an
 * optional limit. SetupRequest sets the headers, writes the body from those fields, then derives
 * the endpoint from the service name and region.
 */
using System;
using System.Globalization;
using System.Text;

namespace Briritor.Extensions.AWS.Data.Requests.Kinesis
{
    public class DescribeDeliveryStreamActionRequest : ServiceActionRequest
    {
        private string _deliveryStreamName;
        private string _startDestinationId;
        private int _limit;

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        #region Properties
        public string DeliveryStreamName
        {
            get
            {
                return _deliveryStreamName;
            }
        }

        public string StartDestinationId
        {
            get
            {
                return _startDestinationId;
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
        /// An empty start id and a zero limit are the values SetupRequest treats as absent, so both
        /// are left out of the body.
        /// </summary>
        public DescribeDeliveryStreamActionRequest(string deliveryStreamName) : this(deliveryStreamName, string.Empty, 0)
        {

        }

        public DescribeDeliveryStreamActionRequest(string deliveryStreamName, string startDestinationId) : this(deliveryStreamName, startDestinationId, 0)
        {

        }

        public DescribeDeliveryStreamActionRequest(string deliveryStreamName, int limit) : this(deliveryStreamName, string.Empty, limit)
        {

        }

        /// <summary>
        /// Every other constructor chains here. The properties have only getters, so the fields are
        /// fixed once construction ends.
        /// </summary>
        public DescribeDeliveryStreamActionRequest(string deliveryStreamName, string startDestinationId, int limit)
        {
            _deliveryStreamName = deliveryStreamName;
            _startDestinationId = startDestinationId;
            _limit = limit;
        }


        public override void SetupRequest(string region)
        {
            ServiceName = "firehose";
            HttpMethod = HttpVerb.POST;
            Headers["X-Amz-Target"] = "Firehose_20150804.DescribeDeliveryStream";
            Headers["Content-Type"] = "application/x-amz-json-1.1";

            // The body is built by string concatenation. With name orders, no start id and limit
            // 5, it becomes {"DeliveryStreamName":"orders","Limit":5}.
            StringBuilder content = new StringBuilder();
            content.Append("{");
            content.Append("\"DeliveryStreamName\":").Append("\"").Append(_deliveryStreamName).Append("\"");

            if (string.IsNullOrEmpty(_startDestinationId) == false)
            {
                content.Append(",\"ExclusiveStartDestinationId\":").Append("\"").Append(_startDestinationId).Append("\"");
            }
            // Zero or negative limits are not written at all.
            if (_limit > 0)
            {
                content.Append(",\"Limit\":").Append(_limit);
            }
            content.Append("}");

            Content = Encoding.UTF8.GetBytes(content.ToString());

            // This runs last because the endpoint format reads ServiceName, which is set at the
            // top of this method.
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region); ;
            Endpoint = new Uri(endpoint);
        }
    }
}
