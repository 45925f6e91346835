/*
 * List item model that also carries a list of data quality finding actions.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaDataQualityFindingControlItemClientModel : DxListItemClientModel
    {
        public IList<DxDataQualityFindingItemAction> Actions { get; set; }
    }
}
