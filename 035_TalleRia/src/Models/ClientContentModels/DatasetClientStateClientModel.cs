/*
 * Control data that wraps a dataset client-side state, plus the inherited sender.
 */
using MibeNor.Model.DatasetClientSideStateModel;

namespace TalleRia.Models.ClientContentModels
{
    public class DatasetClientStateClientModel: ControlDataBaseClientModel
    {
        public DatasetClientSideState State { get; set; }
    }
}
