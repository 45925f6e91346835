namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    /// <summary>
    /// One summary shown on group rows. SummaryType takes one of the DataGridSummaryType strings.
    /// </summary>
    public class DataGridSummaryGroupItemClientModel
    {

        public bool? AlignByColumn { get; set; }
        public string? Column { get; set; }
        public string? DisplayFormat { get; set; }
        public string? Name { get; set; }
        public string? ShowInColumn { get; set; }
        public bool? ShowInGroupFooter { get; set; }
        public bool? SkipEmptyValues { get; set; }
        public string? SummaryType { get; set; }
        public string? ValueFormat { get; set; }
    }
}
