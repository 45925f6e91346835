/*
 * Control data response carrying a tree list data collection as its content.
 */
using TalleRia.Models.ClientContentModels.DxTreeList;

namespace TalleRia.Models.ClientContentModels
{
    public class DataSetDataResponseClientModel : ControlDataBaseClientModel
    {
        public DxTreeListDataCollectionClientModel Content { get; set; }
    }
}
