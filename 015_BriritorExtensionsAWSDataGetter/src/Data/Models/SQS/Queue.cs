namespace Briritor.Extensions.AWSDataGetter.Data.Models.SQS
{
    /// <summary>
    /// One SQS queue, known by its URL. Values are kept as the text they were read as.
    /// </summary>
    public class Queue
    {
        public string DataConnectionName { get; set; }

        public string QueueUrl { get; set; }
    }
}
