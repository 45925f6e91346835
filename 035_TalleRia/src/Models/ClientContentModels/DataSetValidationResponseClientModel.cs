using TalleRia.Models.PresentationObjectsClientModels;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The answer to saving a dataset's data that was accepted: the dataset as it now stands.
    /// </summary>
    public class DataSetValidationResponseClientModel : ControlDataBaseClientModel
    {
        public bool IsValid { get; set; }

        public HierarchyDataSetClientModel Content { get; set; }
    }
}
