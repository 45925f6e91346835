using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// The rows of a tree list, in the order in which they are shown.
    /// </summary>
    public class DxTreeListDataCollectionClientModel : List<DxTreeListDataClientModel>
    {
        public DxTreeListDataCollectionClientModel()
        {
        }

        public DxTreeListDataCollectionClientModel(IEnumerable<DxTreeListDataClientModel> rows) : base(rows)
        {
        }
    }
}
