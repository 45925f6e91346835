/*
 * Client-side filter panel state, where null leaves FilterEnabled unspecified.
 */
namespace MibeNor.Model.DatasetClientSideStateModel
{
    public class DatasetFilterPanelClientSideState
    {
        public bool? FilterEnabled { get; set; }
    }
}
