/*
 * Control model that adds toast options to the base; this class sets no type.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaToastClientModel : AlfaControlClientModelBase
    {
        public DxToastClientModel Options { get; set; }
    }
}
