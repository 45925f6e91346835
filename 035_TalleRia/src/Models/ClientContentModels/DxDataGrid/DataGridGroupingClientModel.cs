/*
 * Holds the grid's grouping settings. ExpandMode takes one of the two ExpandModeType strings, and
 * the nullable flags keep null apart from an explicit false.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    /// <summary>
    /// Grouping properties for the DataGrid
    /// </summary>
    public class DataGridGroupingClientModel
    {
        public static class ExpandModeType
        {
            public const string ButtonClickType = "buttonClick";
            public const string RowClickType = "rowClick";
        }

        public bool? AllowCollapsing { get; set; }
        public bool? AutoExpandAll { get; set; }
        public bool? ContextMenuEnabled { get; set; }
        public string ExpandMode { get; set; }
    }
}
