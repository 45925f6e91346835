using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    public class ExplorerUpdateClientModel : ControlDataBaseClientModel
    {
        public IList<DxTreeList.DxTreeListPlainDataStuctureItemClientModel>? Items { get; set; }
        /// <summary>
        /// Keys of rows that are expanded after the update.
        /// </summary>
        public ICollection<string>? ExpandedRowKeys { get; set; }
        /// <summary>
        /// Per the inline note, refresh reinitializes the tree; rootNodeSelection does the same and
        /// also selects the root node.
        /// </summary>
        public string? UpdateType { get; set; }  // refresh: neu initialisieren; rootNodeSelection: wie refresh, zus. rootNode selektieren.
    }
}
