using TalleRia.Models.ClientContentModels.SimpleControlModels;

namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// One node of a tree list fed with plain (flat) data: the hierarchy is given by ParentId
    /// pointing at the Id of the parent node, null for a root node.
    /// </summary>
    public class DxTreeListPlainDataStuctureItemClientModel
    {
        public string Id { get; set; }

        public string? ParentId { get; set; }

        public AlfaIconElementClientModel? Icon { get; set; }

        public string Text { get; set; }

        public bool Expanded { get; set; }

        /// <summary>
        /// True when the node may have children that are loaded on expanding.
        /// </summary>
        public bool HasItems { get; set; }

        public bool? HasContextMenu { get; set; }

        public bool HasRightView { get; set; }
    }
}
