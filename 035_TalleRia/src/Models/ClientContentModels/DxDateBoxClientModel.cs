namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Options of a date box: the date shown and the format it is shown in.
    /// </summary>
    public class DxDateBoxClientModel : DxBaseControlClientModel
    {
        public DateTime? Value { get; set; }

        public string? DisplayFormat { get; set; }
    }
}
