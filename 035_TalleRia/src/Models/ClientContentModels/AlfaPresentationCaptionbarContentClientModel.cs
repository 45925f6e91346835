/*
 * Caption bar model typed "presentation-captionbar" that holds optional toolbar content and the
 * ids of its parent view and presentation object.
 */
using TalleRia.Models.ClientContentModels.DxToolbar;

namespace TalleRia.Models.ClientContentModels
{
    public class AlfaPresentationCaptionbarContentClientModel : AlfaControlClientModelBase
    {
        public AlfaPresentationCaptionbarContentClientModel()
        {
            Type = "presentation-captionbar";
        }

        public ToolbarClientModel? Content { get; set; }

        public string? ParentViewId { get; set; }

        public string? PresentationObjectId { get; set; }
    }
}
