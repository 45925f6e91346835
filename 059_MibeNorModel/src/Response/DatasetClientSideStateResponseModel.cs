/*
 * Returns a dataset's client-side state with a string naming its owner as a response part.
 */
using MibeNor.Model.DatasetClientSideStateModel;

namespace MibeNor.Model.Response
{
    public class DatasetClientSideStateResponseModel : ResponseModelPart
    {
        public DatasetClientSideState ClientSideState { get; set; }
        public string Owner { get; set; }
    }
}
