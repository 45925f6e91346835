namespace Briritor.Extensions.Helpers.Models
{
    /// <summary>
    /// One URL of a parallel GET request batch (see CommonUtils.ParallelRequest); Key or Id tells
    /// the caller which request a response answered, since responses come in completion order.
    /// </summary>
    public class AlfaMap
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Url { get; set; }
    }
}
