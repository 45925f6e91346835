namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The values of a selector with how often each occurs.
    /// </summary>
    public class SelectorValuesClientModel
    {
        public SelectorValueClientItem[] Data { get; set; }
    }
}
