/*
 * Response part that carries the PresentationDatasetModel for one dataset level.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Dataset
{
    public class DatasetLevelResponseModel : ResponseModelPart
    {
        public PresentationDatasetModel DatasetModel { get; set; }
    }
}
