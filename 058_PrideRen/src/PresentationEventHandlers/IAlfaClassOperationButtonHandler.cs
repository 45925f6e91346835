/*
 * Handles a presentation event raised for a given AlfaButton.
 */
using QuanoLix;
using MibeNor.Model.Request;
using MibeNor.Model.Response;

namespace PrideRen.PresentationEventHandlers
{
    public interface IAlfaClassOperationButtonHandler
    {
        void Process(PresentationEvent e, AlfaButton aBtn);
    }
}
