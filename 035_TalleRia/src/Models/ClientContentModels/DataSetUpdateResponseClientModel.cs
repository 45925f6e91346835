/*
 * Control data response carrying a single tree list data model as its content.
 */
using TalleRia.Models.ClientContentModels.DxTreeList;

namespace TalleRia.Models.ClientContentModels
{
    public class DataSetUpdateResponseClientModel : ControlDataBaseClientModel
	{
        public DxTreeListDataClientModel Content { get; set; }
    }
}
