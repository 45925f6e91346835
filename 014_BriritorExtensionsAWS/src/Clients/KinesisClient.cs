/*
 * Groups Kinesis stream calls with delivery-stream listing and description on one ServiceClient.
 * Every method sets the request up for this client's Region before sending it. The synchronous
 * methods return the IHttpWebResponse from ExecuteServiceCall. The Async variants await
 * ExecuteServiceCallAsync and yield a string instead, so callers of the two forms handle different
 * result types.
 */
using System.Threading.Tasks;

using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.Kinesis;

namespace Briritor.Extensions.AWS.Clients
{
    public class KinesisClient : ServiceClient, IKinesisClient
    {
        public KinesisClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        public KinesisClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse ListStreams(ListStreamsActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }

        public async Task<string> ListStreamsAsync(ListStreamsActionRequest request)
        {
            // SetupRequest runs before the first await, but inside an async method an exception
            // from it is stored in the returned task. It therefore surfaces when the task is
            // awaited, not when the method is called.
            request.SetupRequest(Region);

            return await this.ExecuteServiceCallAsync(request);
        }

        public IHttpWebResponse ListTagsForStream(ListTagsForStreamActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeStream(DescribeStreamActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }

        public async Task<string> DescribeStreamAsync(DescribeStreamActionRequest request)
        {
            request.SetupRequest(Region);

            return await this.ExecuteServiceCallAsync(request);
        }

        /// <summary>
        /// Delivery-stream calls use the same setup-then-execute order as the stream calls.
        /// </summary>
        public IHttpWebResponse ListDeliveryStreams(ListDeliveryStreamsActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }

        public IHttpWebResponse DescribeDeliveryStream(DescribeDeliveryStreamActionRequest request)
        {
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }
    }
}
