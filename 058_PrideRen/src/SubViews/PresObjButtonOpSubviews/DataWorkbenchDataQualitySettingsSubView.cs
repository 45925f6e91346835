/*
 * Data-quality settings subview that first does the base refresh of the master presentation object
 * after submit, then also refreshes a business-graphics presentation object when one was given.
 * The factory passes the view's first business-graphics object here.
 */
using AlfaCore;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using MibeNor.Model.Request;
using MibeNor.Model.Response;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    internal class DataWorkbenchDataQualitySettingsSubView : GenericSettingsSubview
    {
        private readonly AlfaPresentationObject _businessGraphicsPresentationObject;

        public DataWorkbenchDataQualitySettingsSubView(AlfaView aView, AlfaPresentationObject masterPresentationObject, IViewModelFactory viewModelFactory, AlfaPresentationObject businessGraphicsPresentationObject)
            : base(aView, masterPresentationObject, viewModelFactory)
        {
            _businessGraphicsPresentationObject = businessGraphicsPresentationObject;
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            base.OnAfterSubmitView(e, pm);

            // Null when the view had no business-graphics object; no extra response part is added
            // then.
            if (_businessGraphicsPresentationObject != null)
            {
                ResponseModelPart part = _viewModelFactory.UpdateControls(_businessGraphicsPresentationObject.Control);
                e.ResponseParts.Add(part);
            }
        }
    }
}
