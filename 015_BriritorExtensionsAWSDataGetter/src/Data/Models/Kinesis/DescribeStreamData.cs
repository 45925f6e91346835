/*
 * Response type carrying a single stream description, which stays null until a caller assigns it.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class DescribeStreamData : DataGetterResponse
    {
        public StreamDescription StreamDescription { get; set; }
    }
}
