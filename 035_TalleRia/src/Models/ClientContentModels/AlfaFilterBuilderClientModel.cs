/*
 * Internal control model whose filter builder options start as a fresh instance.
 */
namespace TalleRia.Models.ClientContentModels
{
    internal class AlfaFilterBuilderClientModel : AlfaControlClientModelBase
    {
        public DxFilterBuilderClientModel Options { get; set; } = new DxFilterBuilderClientModel();
    }
}
