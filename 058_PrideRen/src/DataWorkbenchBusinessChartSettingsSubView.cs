/*
 * The settings sub-view for a business chart inside a presentation object. It disposes its view
 * field when hidden. After a submit, it finds the owning presentation object in the view's
 * globals. It uses that object to send back refreshed control state and to name the view to
 * redraw.
 */
using QuanoLix;
using PrideRen.Helpers;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    internal class DataWorkbenchBusinessChartSettingsSubView : AlfaPresentationObjectSubView
    {

        public override bool SplitOffViewFilters { get; protected set; }

        /// <summary>
        /// The constructor leaves this unset, unlike SplitOffViewFilters.
        /// </summary>
        public override bool StackedViewLayout { get; protected set; }

        public DataWorkbenchBusinessChartSettingsSubView(AlfaView aView) : base(aView) 
        {
            SplitOffViewFilters = false;
        }

        public override void OnHide(PresentationEvent e)
        {
            // OnHide can run when no view is held, so the dispose happens only when one exists.
            if (view != null)
                view.Dispose();
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // The "as" cast yields null when the key holds no presentation object, so no control
            // update is added.
            AlfaPresentationObject aPO = View.Globals[GlobalVarsObjectKey] as AlfaPresentationObject;
            if (aPO != null)
            {
                //add updateControls for UIControl change
                ResponseModelPart respModel = pm.BriritorServicesProvider.GetRequiredService<IViewModelFactory>().UpdateControls(aPO.Control);
                // The rebuilt control model goes out with this submit's response.
                e.ResponseParts.Add(respModel);
            }
        }

        public override AlfaView ContentArealItemToUpdateOnSubmit()
        {
            AlfaPresentationObject aPO = View.Globals[GlobalVarsObjectKey] as AlfaPresentationObject; 
            if (aPO != null)
            {
                // With no presentation object stored, null is returned and no view is named for
                // refresh.
                return aPO.View;
            }

            return null;
        }
    }
}
