/*
 * Turns an AlfaView or AlfaControl into ResponseModelPart output, either as a whole view or as
 * refreshed controls.
 */
using MibeNor.Model.Response;

namespace PrideRen.Infrastructure
{
    public interface IViewModelFactory
    {
        ResponseModelPart Create(AlfaView aView, bool bSecondary = false);

        ResponseModelPart UpdateControls(AlfaControl submittedControl);

        ResponseModelPart UpdateAllControls(AlfaView aView);
    }
}
