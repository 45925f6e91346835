/*
 * Container model typed "presentation-control" that groups the optional toolbar, caption bar and
 * presentation object of one presentation, each set independently.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model;

namespace TalleRia.Models.PresentationObjectsClientModels
{
    public class PresentationControlContainerClientModel : AlfaControlClientModelBase
    {
        public PresentationControlContainerClientModel()
        {
            Type = "presentation-control";
        }

        public AlfaPresentationToolbarContentClientModel? Toolbar { get; set; }

        public AlfaPresentationCaptionbarContentClientModel? Captionbar { get; set; }

        public PresentationObjectClientModelBase? PresentationObject { get; set; }
    }
}
