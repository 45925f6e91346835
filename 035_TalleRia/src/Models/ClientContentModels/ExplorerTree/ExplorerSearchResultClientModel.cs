using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels.ExplorerTree
{
    /// <summary>
    /// Result of a search in the explorer tree: the nodes to expand, the node to select and a
    /// status text of the search.
    /// </summary>
    public class ExplorerSearchResultClientModel : ControlDataBaseClientModel
    {
        public ICollection<string>? ExpandedRowKeys { get; set; }

        public string? SelectedRowKey { get; set; }

        public string? SearchStatus { get; set; }
    }
}
