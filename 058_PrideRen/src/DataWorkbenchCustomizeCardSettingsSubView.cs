/*
 * The settings sub-view for customizing a card inside a presentation object. Public static strings
 * give the view key and the names of the card form's controls, so other code can refer to them by
 * these fields. When the sub-view is hidden, it disposes its view field. After a submit, it looks
 * up the owning presentation object in the view's globals and appends a refreshed control model to
 * the response.
 */
using QuanoLix;
using PrideRen.Helpers;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    public class DataWorkbenchCustomizeCardSettingsSubView : AlfaPresentationObjectSubView
    {
        /// <summary>
        /// These are static, not const or readonly, so each field holds one value for the whole
        /// process, and any assignment changes it for every caller.
        /// </summary>
        public static string CustomizeCard = "customize_card_view";

        public static string POObjectDef = "POObjectDef";

        public static string CardTemplateControlName = "CardTemplate";

        public static string CardTitleControlName = "CardTitle";

        public static string CardDescriptionControlName = "Description";

        public static string CardUnitControlName = "Unit";

        public static string CardUseDefaultCurrencyAsUnitControlName = "UseDefaultCurrencyAsUnit";

        public static string CardUIItem = "UIItem";

        public static string CardGroupingOperation = "GroupingOperation";

        public static string CardGroupingCols = "GroupingCols";

        public static string CardGroupingFilter = "GroupingFilter";

        /// <summary>
        /// This is a single mutable flag shared by all instances, so setting it on one affects
        /// every card settings view.
        /// </summary>
        public static bool ShowStructureButton = true;

        public DataWorkbenchCustomizeCardSettingsSubView(AlfaView aView) : base(aView)
        {
            SplitOffViewFilters = false;
        }

        public override void OnHide(PresentationEvent e)
        {
            // The view is disposed only when one is held, because hiding can happen without one.
            if (view != null)
                view.Dispose();
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // A missing or differently typed global gives null, and the update is then skipped
            // without error.
            AlfaPresentationObject aPO = View.Globals[GlobalVarsObjectKey] as AlfaPresentationObject;
            if (aPO != null)
            {
                //add updateControls for UIControl change
                ResponseModelPart respModel = pm.BriritorServicesProvider.GetRequiredService<IViewModelFactory>().UpdateControls(aPO.Control);
                // The rebuilt control model is sent with this submit's response.
                e.ResponseParts.Add(respModel);
            }
        }



    }
}
