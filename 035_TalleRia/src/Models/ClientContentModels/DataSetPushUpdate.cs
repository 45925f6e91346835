namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A push to the client that a dataset is to be updated (Operation, e.g. "refresh").
    /// </summary>
    public class DataSetPushUpdate
    {
        public string Sender { get; set; }

        public string Operation { get; set; }
    }
}
