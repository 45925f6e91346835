using MibeNor.Model.Response.TorlafenControlModels.Toast;

namespace MibeNor.Model.Response.TorlafenControlModels
{
    /// <summary>
    /// State update for one caption bar, located by its view, presentation object and caption bar
    /// identifiers.
    /// </summary>
    public class PresentationObjectCaptionBarStateModel:ResponseModelPart
    {
        public string ParentViewId { get; set; }
        public string PresentationObjectId { get; set; }
        public string PresentationCaptionBarId { get; set; }
        public string CaptionBarMessage { get; set; }
        public string Hint { get; set; }
        public string CaptionBarType { get; set; }
    }
}
