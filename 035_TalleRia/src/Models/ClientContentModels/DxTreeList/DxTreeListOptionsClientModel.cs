/*
 * Full option set for one tree list. Most nested features (search, filtering, paging, editing,
 * selection, sorting, state storing) are separate model objects that stay null until assigned.
 * Nullable flags can be left unset, but the bool properties ShowBorders, ShowRowLines,
 * ShowColumnLines, ShowColumnHeaders and FocusedRowEnabled always carry a value and default to
 * true. The nested static classes list the string values meant for ColumnResizingMode,
 * DataStructure and FilterMode.
 */
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    public class DxTreeListOptionsClientModel
    {
        /// <summary>
        /// Defaults to "widget" from ColumnResizingModeType. The other allowed value is
        /// "nextColumn".
        /// </summary>
        public string ColumnResizingMode { get; set; } = ColumnResizingModeType.Widget;

        public bool? ActiveStateEnabled { get; set; }

        public bool? AllowColumnReordering { get; set; }

        public bool? AllowColumnResizing { get; set; }

        public bool? AutoExpandAll { get; set; }

        public bool? AutoNavigateToFocusedRow { get; set; }

        public bool? CacheEnabled { get; set; }

        public bool? CellHintEnabled { get; set; }

        public bool? ColumnAutoWidth { get; set; }

        public bool? ColumnHidingEnabled { get; set; }

        public int? ColumnMinWidth { get; set; }

        public bool? Disabled { get; set; }

        public bool? ErrorRowEnabled { get; set; }

        /// <summary>
        /// Row keys are strings here, as are FocusedRowKey and SelectedRowKeys, so numeric keys
        /// must be given in string form.
        /// </summary>
        public string[] ExpandedRowKeys { get; set; }

        public bool? ExpandNodesOnFiltering { get; set; }

        public string HasItemsExpr { get; set; }

        /// <summary>
        /// The defaults rowId and items suit the default "tree" DataStructure, where child rows
        /// nest under ItemsExpr. ParentIdExpr and RootValue have no default.
        /// </summary>
        public string KeyExpr { get; set; } = "rowId";

        public string ItemsExpr { get; set; } = "items";

        public string ParentIdExpr { get; set; }

        public DxTreeListSearchPanelClientModel SearchPanel { get; set; }

        public string FocusedRowKey { get; set; }

        public DxTreeListColumnClientModel[] Columns { get; set; }

        public DxTreeListHeaderFilterClientModel HeaderFilter { get; set; }

        public DxTreeListColumnChooserClientModel ColumnChooser { get; set; }

        public DxTreeListColumnFixingClientModel ColumnFixing { get; set; }

        /// <summary>
        /// Null until assigned, with no empty-list default, unlike the menu's Items.
        /// </summary>
        public IList<DxTreeListDataClientModel> DataSource { get; set; }

        /// <summary>
        /// Defaults to "tree". Setting "plain" from DataStructureType switches to a flat list.
        /// </summary>
        public string DataStructure { get; set; } = DataStructureType.Tree;

        /// <summary>
        /// These four flags and FocusedRowEnabled are non-nullable, so turning one off takes an
        /// explicit false.
        /// </summary>
        public bool ShowBorders { get; set; } = true;

        public bool ShowRowLines { get; set; } = true;

        public bool ShowColumnLines { get; set; } = true;

        public bool ShowColumnHeaders { get; set; } = true;

        public bool FocusedRowEnabled { get; set; } = true;

        public DxTreeListFeatureVisibilityClientModel FilterRow { get; set; }

        public DxTreeListFilterPanelClientModel FilterPanel { get; set; }

        public DxTreeListUserSettingsStorageClientModel StateStoring { get; set; }

        public DxTreeListEditingOptionsClientModel Editing { get; set; }

        public DxTreeListSelectionClientModel Selection { get; set; }

        public IList<string> SelectedRowKeys { get; set; }

        public DxTreeListLoadPanelClientModel LoadPanel { get; set; }

        /// <summary>
        /// Dates use the pattern year-month-day, then T and hours-minutes-seconds, with no fraction
        /// or zone offset.
        /// </summary>
        public string DateSerializationFormat { get; set; } = "yyyy-MM-ddTHH:mm:ss";

        public IDictionary<string, string> ElementAttr { get; set; }

        /// <summary>
        /// Nullable but starts at false, not null. RowAlternationEnabled likewise starts at true.
        /// </summary>
        public bool? IsExplorerInPopUp { get; set; } = false;

        public DxTreeListPagerClientModel Pager { get; set; }

        public DxTreeListPagingClientModel Paging { get; set; }

        public DxTreeListRemoteOperationsClientModel RemoteOperations { get; set; }

        public string RootValue { get; set; }

        public bool? RowAlternationEnabled { get; set; } = true;

        public DxTreeListSortingClientModel Sorting { get; set; }

        /// <summary>
        /// Free string meant for a FilterModeType value, with no default.
        /// </summary>
        public string FilterMode { get; set; }

        public DxFilterBuilderClientModel FilterBuilder { get; set; }

        public DxPopupClientModel FilterBuilderPopup { get; set; }

        public string Height { get; set; }

        public string NoDataText { get; set; }

        public DxTreeListOptionsScrollingClientModel Scrolling { get; set; }

        public DxTreeListRowDraggingClientModel RowDragging { get; set; }

        public static class ColumnResizingModeType
        {
            public const string NextColumn = "nextColumn";
            public const string Widget = "widget";
        }

        public static class DataStructureType
        {
            public const string Tree = "tree";
            public const string Plain = "plain";
        }

        public static class FilterModeType
        {
            public const string MatchOnly = "matchOnly";
            public const string WithAncestors = "withAncestors";
            public const string FullBranch = "fullBranch";
        }

        /// <summary>
        /// Nullable and unset by default. Nothing in this class reads it.
        /// </summary>
        public int? MaxFilterLengthInRequest { get; set; }
    }
}
