namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    /// <summary>
    /// One summary shown on group rows. SummaryType is typed as bool? here, so only true, false or
    /// null can be sent for it.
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
        public bool? SummaryType { get; set; }
        public string? ValueFormat { get; set; }
    }
}
