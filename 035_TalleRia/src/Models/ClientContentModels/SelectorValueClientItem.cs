namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// One value of a selector and how often it occurs.
    /// </summary>
    public class SelectorValueClientItem
    {
        public object Key { get; set; }

        public int? Count { get; set; }
    }
}
