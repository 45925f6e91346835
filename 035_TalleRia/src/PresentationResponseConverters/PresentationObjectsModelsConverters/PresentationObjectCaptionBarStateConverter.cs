/*
 * Copies a caption bar state model field by field into its client counterpart, keeping ids,
 * message, hint and type unchanged. Nothing is computed, and no common-property step runs.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response.AlfaControlModels;

namespace TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters;
public class PresentationObjectCaptionBarStateConverter {
    public AlfaPresentationCaptionBarStateClientModel Convert(PresentationObjectCaptionBarStateModel poModel) {
        // A null poModel throws on the first property read.
        return new AlfaPresentationCaptionBarStateClientModel() {
            PresentationCaptionBarId = poModel.PresentationCaptionBarId,
            PresentationObjectId = poModel.PresentationObjectId,
            ParentViewId = poModel.ParentViewId,
            CaptionBarMessage = poModel.CaptionBarMessage,
            Hint = poModel.Hint,
            CaptionBarType = poModel.CaptionBarType
        };
    }
}
