#region Using directives

using System.Collections;

#endregion Using directives

namespace MibeNor.Model.DatasetClientSideStateModel
{
    /// <summary>
    /// Client-side state of a dataset control. Every member may be null when the client did not
    /// send it.
    /// </summary>
    public class DatasetClientSideState
    {
        public string[] SelectedRowKeys { get; set; }
        public DatasetColumnClientSideState[] Columns { get; set; }
        public int[] AllowedPageSizes { get; set; }
        public DatasetFilterPanelClientSideState FilterPanel { get; set; }
        public IList FilterValue { get; set; }
        public string FocusedRowKey { get; set; }

        /// <summary>
        /// Search Text
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// Page Index
        /// </summary>
        public int? PageIndex { get; set; }

        /// <summary>
        /// Page Size
        /// </summary>
        public int? PageSize { get; set; }

        /// <summary>
        /// Expanded row keys
        /// </summary>
        public string[] ExpandedRowKeys { get; set; }
        /// <summary>
        /// Row IDs left after filtering on the client.
        /// </summary>
        public string[] FilteredRowIDs { get; set; }

        /// <summary>
        /// Level of the hierarchy
        /// </summary>
        public int? Level { get; set; }

        /// <summary>
        /// Runtime ID of the column that holds focus.
        /// </summary>
        public string FocusedColRuntimeId { get; set; }

        /// <summary>
        /// Whether select-all is active. DeSelectedRows then lists the exceptions.
        /// </summary>
        public bool? IsSelectAll { get; set; }

        /// <summary>
        /// List of deselected rows ids
        /// </summary>
        public string[] DeSelectedRows { get; set; }
    }
}
