/*
 * Result of an explorer search: node IDs to expand, the selected node ID and a status string.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class ExplorerSearchResultModel : ResponseModelPart
    {
        public ICollection<string> ExpandedNodeIDs { get; set; }

        public string SelectedNodeID { get; set; }

        public string SearchStatus { get; set; }
    }
}
