/*
 * Paging inputs for listing streams. Limit may stay null.
 */
namespace Briritor.Extensions.AWS.Data.Requests.Kinesis
{
    public class ListStreamsActionRequestParameters
    {
        public string ExclusiveStartStreamName { get; set; }
        public int? Limit { get; set; }
    }
}
