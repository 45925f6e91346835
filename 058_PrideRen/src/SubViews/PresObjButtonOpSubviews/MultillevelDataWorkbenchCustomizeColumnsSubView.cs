/*
 * Customize-columns subview for multi-level data workbenches that refreshes the workbench only
 * when the submit comes from the named button.
 */
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    internal class MultillevelDataWorkbenchCustomizeColumnsSubView : GenericSettingsSubview
    {
        private readonly string _buttonNameToRefreshDataWorkbench;

        public MultillevelDataWorkbenchCustomizeColumnsSubView(AlfaView aView, AlfaPresentationObject dataWorkbenchPresentationObject, IViewModelFactory viewModelFactory, string buttonNameToRefreshDataWorkbench)
            : base(aView, dataWorkbenchPresentationObject, viewModelFactory)
        {
            _buttonNameToRefreshDataWorkbench = buttonNameToRefreshDataWorkbench;
        }

        public override bool SplitOffViewFilters { get; protected set; }

        public override bool StackedViewLayout { get; protected set; }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            AlfaControl button = view.FindControlById(e.ButtonId);
            // A submit from another control, such as the asset-type combo, returns here without
            // refreshing the workbench; if no control matches e.ButtonId, button is null and the
            // refresh still runs.
            if (button != null && button.Name != _buttonNameToRefreshDataWorkbench)
            {
                return;
            }

            base.OnAfterSubmitView(e, pm);
        }
    }
}
