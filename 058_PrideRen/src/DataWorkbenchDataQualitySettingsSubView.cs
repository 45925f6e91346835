/*
 * Settings subview for the data-quality part of a data workbench view. View filters stay with the
 * view, and hiding the subview disposes its view. After a submit, up to two presentation objects
 * stored in the view's globals, the main object and a business-graphics object, have their
 * controls rebuilt by the view model factory, and each result is appended to the response.
 */
using QuanoLix;
using PrideRen.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    internal class DataWorkbenchDataQualitySettingsSubView : AlfaPresentationObjectSubView
    {
        public override bool SplitOffViewFilters { get; protected set; }
        public override bool StackedViewLayout { get; protected set; }

        public DataWorkbenchDataQualitySettingsSubView(AlfaView aView) : base(aView)
        {
            // do not split for data quality settings subview
            SplitOffViewFilters = false;
        }

        public override void OnHide(PresentationEvent e)
        {
            if (view != null)
                view.Dispose();
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // A value of another type gives null under `as`, and that object is then skipped.
            AlfaPresentationObject presentationObjectModel = View.Globals[GlobalVarsObjectKey] as AlfaPresentationObject;
            if (presentationObjectModel != null)
            {
                var newPart = pm.BriritorServicesProvider.GetRequiredService<IViewModelFactory>().UpdateControls(presentationObjectModel.Control);
                e.ResponseParts.Add(newPart);
            }
            // The variable is reused for the second key. Both parts can be added, so one submit
            // yields zero, one or two updated parts.
            presentationObjectModel = View.Globals[GlobalVarsBusinessGraphicsObjectKey] as AlfaPresentationObject;
            if (presentationObjectModel != null)
            {
                var newPart = pm.BriritorServicesProvider.GetRequiredService<IViewModelFactory>().UpdateControls(presentationObjectModel.Control);
                e.ResponseParts.Add(newPart);
            }
        }

        /// <summary>
        /// Only the main object's view is returned as the content area item to refresh. If no main
        /// object is stored, the result is null.
        /// </summary>
        public override AlfaView? ContentArealItemToUpdateOnSubmit()
        {
            AlfaPresentationObject presentationObjectModel = View.Globals[GlobalVarsObjectKey] as AlfaPresentationObject;
            if (presentationObjectModel != null)
                return presentationObjectModel.View;
            else 
                return null;
        }
    }
}
