/*
 * Response part giving a caption bar's message, hint and type, addressed by its parent view,
 * presentation object and caption bar ids.
 */
using MibeNor.Model.Response.AlfaControlModels.Toast;

namespace MibeNor.Model.Response.AlfaControlModels
{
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
