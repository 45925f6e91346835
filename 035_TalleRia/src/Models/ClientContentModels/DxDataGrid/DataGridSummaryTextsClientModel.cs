/*
 * One display text for each summary kind, with an OtherColumn variant for every kind except Count,
 * all nullable.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    public class DataGridSummaryTextsClientModel
    {
        public string? Avg { get; set; }
        public string? AvgOtherColumn { get; set; }
        public string? Count { get; set; }
        public string? Max { get; set; }
        public string? MaxOtherColumn { get; set; }
        public string? Min { get; set; }
        public string? MinOtherColumn { get; set; }
        public string? Sum { get; set; }
        public string? SumOtherColumn { get; set; }
    }
}
