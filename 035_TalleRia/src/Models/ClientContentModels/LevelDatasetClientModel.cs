using TalleRia.Models.PresentationObjectsClientModels;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The dataset of one level, sent to the presentation object it belongs to.
    /// </summary>
    public class LevelDatasetClientModel : ControlDataBaseClientModel
    {
        public HierarchyDataSetClientModel Content { get; set; }
    }
}
