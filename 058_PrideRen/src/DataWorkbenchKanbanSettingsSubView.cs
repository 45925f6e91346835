/*
 * Settings subview for the Kanban part of a data workbench view. It keeps view filters unsplit and
 * disposes its view on hide. After each submit, the presentation object found under the object key
 * in the view's globals gets its controls rebuilt by the view model factory, and that part is
 * added to the response.
 */
using QuanoLix;
using PrideRen.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    internal class DataWorkbenchKanbanSettingsSubView : AlfaPresentationObjectSubView
    {
        public override bool SplitOffViewFilters { get; protected set; }
        public override bool StackedViewLayout { get; protected set; }

        public DataWorkbenchKanbanSettingsSubView(AlfaView aView) : base(aView)
        {
            // do not split for Kanban settings subview
            SplitOffViewFilters = false;
        }

        public override void OnHide(PresentationEvent e)
        {
            if (view != null)
                view.Dispose();
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // If the stored value is missing or of another type, nothing is added to the response.
            AlfaPresentationObject presentationObjectModel = View.Globals[GlobalVarsObjectKey] as AlfaPresentationObject;
            if (presentationObjectModel != null)
            {
                var newPart = pm.BriritorServicesProvider.GetRequiredService<IViewModelFactory>().UpdateControls(presentationObjectModel.Control);
                e.ResponseParts.Add(newPart);
            }
        }

        public override AlfaView? ContentArealItemToUpdateOnSubmit()
        {
            // The view to refresh after submit is the stored object's view, or null if none is
            // stored.
            AlfaPresentationObject presentationObjectModel = View.Globals[GlobalVarsObjectKey] as AlfaPresentationObject;
            if (presentationObjectModel != null)
                return presentationObjectModel.View;
            else
                return null;
        }
    }
}
