/*
 * Control model that adds list options to the base; this class sets no type string.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaDataQualityFindingControlClientModel : AlfaControlClientModelBase
    {
        public DxListClientModel Options { get; set; }
    }
}
