/*
 * Base settings subview that ties a settings popup to a master presentation object. After the view
 * is submitted it adds a response part that refreshes the master's control. It also reports the
 * master's view as the content area item to update on submit. With no master object, the first
 * adds nothing and the second returns null.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Request;
using MibeNor.Model.Response;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    public class GenericSettingsSubview : SubView
    {
        private readonly AlfaPresentationObject _masterPresentationObject;

        /// <summary>
        /// Protected so subclasses can build extra response parts, as the data-quality subview does
        /// for its business-graphics object.
        /// </summary>
        protected IViewModelFactory _viewModelFactory;

        public override bool SplitOffViewFilters { get; protected set; }

        public override bool StackedViewLayout { get; protected set; }

        public GenericSettingsSubview(AlfaView aView, AlfaPresentationObject masterPresentationObject, IViewModelFactory viewModelFactory)
            : base(aView)
        {
            SplitOffViewFilters = false;
            _masterPresentationObject = masterPresentationObject;
            _viewModelFactory = viewModelFactory;
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            if (_masterPresentationObject != null)
            {
                ResponseModelPart part = _viewModelFactory.UpdateControls(_masterPresentationObject.Control);
                e.ResponseParts.Add(part);
            }
        }

        public override AlfaView ContentArealItemToUpdateOnSubmit()
        {
            return _masterPresentationObject?.View;
        }
    }
}
