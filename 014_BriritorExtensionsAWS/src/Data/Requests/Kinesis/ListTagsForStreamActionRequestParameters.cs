namespace Briritor.Extensions.AWS.Data.Requests.Kinesis
{
    /// <summary>
    /// Data holder with no behaviour. A null Limit is distinct from zero.
    /// </summary>
    public class ListTagsForStreamActionRequestParameters
    {
        public string StreamName { get; set; }
        public string ExclusiveStartTagKey { get; set; }
        public int? Limit { get; set; }

    }
}
