/*
 * A settings subview that forwards submit events to the base handler only when the control that
 * raised them is a button.
 */
using PrideRen.Infrastructure;
using PrideRen.SubViews.PresObjButtonOpSubviews;

namespace PrideRen
{
    internal class DataWorkbenchCustomizeColumnsSubView : GenericSettingsSubview
    {
        public static string CustomizeDataWorkbenchColumns = "customize_dw_columns_view";
        public static string ListControlName = "list_control";
        public static string ComboControlName = "combo_classstereotype_control";

        public DataWorkbenchCustomizeColumnsSubView(AlfaView aView, AlfaPresentationObject dataWorkbenchPresentationObject, IViewModelFactory viewModelFactory) : base(aView, dataWorkbenchPresentationObject,viewModelFactory)       
        {         
             
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // If no control matches the id, the null-conditional yields null, which also fails the
            // comparison, so submits from missing or non-button controls are ignored.
            if (view.FindControlById(e.ButtonId)?.Type != "Button")
            {
                return;
            }
            base.OnAfterSubmitView(e, pm);
        }
    }
}
