/*
 * Summary settings for the data grid: arrays of group and total summary items, display texts, and
 * flags for skipping empty values and for recalculating while editing.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    public class DataGridSummaryClientModel
    {


        public DataGridSummaryGroupItemClientModel[]? GroupItems { get; set; }


        public bool? RecalculateWhileEditing { get; set; }

        public bool? SkipEmptyValues { get; set; }
        public DataGridSummaryTextsClientModel? Texts { get; set; }
        public DataGridSummaryTotalItemClientModel[]? TotalItems { get; set; }
    }
}
