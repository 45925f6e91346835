namespace Briritor.Extensions.AWSDataGetter.Data.Models.SNS
{
    /// <summary>
    /// One SNS subscription: the topic, the protocol and endpoint it delivers to, and its owner. Values are kept as the text they were read as.
    /// </summary>
    public class Subscription
    {
        public string DataConnectionName { get; set; }

        public string SubscriptionArn { get; set; }
        public string Owner { get; set; }
        public string Protocol { get; set; }
        public string Endpoint { get; set; }
        public string TopicArn { get; set; }
    }
}
