/*
 * The full option set for a data grid on the client. Nearly every property is nullable, so
 * anything left unset stays null. It nests models for the grid's columns, editing, grouping,
 * pager, paging, selection, summary and toolbar, and receives its rows through an untyped data
 * source.
 */
using TalleRia.Models.ClientContentModels.DxToolbar;

namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    public class DxDataGridClientModel
    {
        public string? AccessKey { get; set; }
        public bool? ActiveStateEnabled { get; set; }
        public bool? AllowColumnReordering { get; set; }
        public bool? AllowColumnResizing { get; set; }
        public bool? AutoNavigateToFocusedRow { get; set; }
        public bool? CacheEnabled { get; set; }
        public bool? CellHintEnabled { get; set; }
        public bool? ColumnAutoWidth { get; set; }
        public bool? ColumnHidingEnabled { get; set; }
        public int? ColumnMinWidth { get; set; }
        public DataGridColumnClientModel[]? Columns { get; set; }
        public string? ColumnWidth { get; set; }
        public string? DataRowTemplate { get; set; }
        /// <summary>
        /// Typed as object, so rows of any shape can be passed and are serialized as they are.
        /// </summary>
        public object? DataSource { get; set; }
        public bool? Disabled { get; set; }
        /// <summary>
        /// The only property with a default; the pattern is year-month-day, a literal T, then
        /// 24-hour hours, minutes and seconds, with no fractional seconds and no time zone.
        /// </summary>
        public string DateSerializationFormat { get; set; } = "yyyy-MM-ddTHH:mm:ss";
        public DataGridEditingClientModel? Editing { get; set; }
        public IDictionary<string, string>? ElementAttr { get; set; }
        public bool? ErrorRowEnabled { get; set; }
        public string? Export { get; set; }
        public int? FocusedColumnIndex { get; set; }
        public bool? FocusedRowEnabled { get; set; }
        public int? FocusedRowIndex { get; set; }
        public string? FocusedRowKey { get; set; }
        public bool? FocusStateEnabled { get; set; }
        public DataGridGroupingClientModel? Grouping { get; set; }
        public string? Height { get; set; }
        public bool? HighlightChanges { get; set; }
        public string? Hint { get; set; }
        public bool? HoverStateEnabled { get; set; }
        public string? KeyExpr { get; set; }
        
        public string? NoDataText { get; set; }
        public DataGridPagerClientModel? Pager { get; set; }
        public DataGridPagingClientModel? Paging { get; set; }
        public bool? RenderAsync { get; set; }
        public bool? RepaintChangesOnly { get; set; }
        public bool? RowAlternationEnabled { get; set; }
        public bool? RtlEnabled { get; set; }
        /// <summary>
        /// Selected keys are held as strings, as FocusedRowKey is, whatever type the underlying key
        /// has.
        /// </summary>
        public string[]? SelectedRowKeys { get; set; }
        
        public DataGridSelectionClientModel? Selection { get; set; }
        public bool? ShowBorders { get; set; }
        public bool? ShowColumnHeaders { get; set; }
        public bool? ShowColumnLines { get; set; }
        public bool? ShowRowLines { get; set; }
        public DataGridSummaryClientModel? Summary { get; set; }
        public int? TabIndex { get; set; }
        public ToolbarClientModel? Toolbar { get; set; }
        public bool? TwoWayBindingEnabled { get; set; }
        public bool? Visible { get; set; }
        public string? Width { get; set; }
        public bool? WordWrapEnabled { get; set; }
    }
}
