namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Options of a date box: the date shown, the format it is shown in and whether it picks a
    /// date or a time ("date", "time").
    /// </summary>
    public class DxDateBoxClientModel : DxBaseControlClientModel
    {
        public string? Type { get; set; }

        public DateTime? Value { get; set; }

        public string? DisplayFormat { get; set; }
    }
}
