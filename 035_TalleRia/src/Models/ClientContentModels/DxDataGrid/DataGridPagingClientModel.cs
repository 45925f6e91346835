/*
 * Paging settings for the data grid: whether paging is on, the current page index and the page
 * size.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    public class DataGridPagingClientModel
    {
        public bool? Enabled { get; set; }
        public int? PageIndex { get; set; }
        public int? PageSize { get; set; }
    }
}
