/*
 * A settings popup for a data workbench card. After a submit, it has the view model factory
 * rebuild the master presentation object's control and appends that to the response. Its static
 * strings are shared control names and a globals key, which the card factory uses to find and
 * adjust controls in the stored view def.
 */
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    public class DataWorkbenchCustomizeCardSettingsSubView : SubView
    {
        public static string CustomizeCard = "customize_card_view";

        /// <summary>
        /// The key's value is its own name, "POObjectDef". The factory stores the presentation
        /// object's ObjectDef in the view's globals under this key.
        /// </summary>
        public static string POObjectDef = nameof(POObjectDef);

        /// <summary>
        /// These names must match control names in the stored card settings view def, because the
        /// factory finds controls by them.
        /// </summary>
        public static string CardTemplateControlName = "CardTemplate";
        public static string CardTitleControlName = "CardTitle";
        public static string CardDescriptionControlName = "Description";
        public static string CardUnitControlName = "Unit";
        public static string CardUseDefaultCurrencyAsUnitControlName = "UseDefaultCurrencyAsUnit";
        public static string CardUIItem = "UIItem";
        public static string CardGroupingOperation = "GroupingOperation";
        public static string CardGroupingCols = "GroupingCols";
        public static string CardGroupingFilter = "GroupingFilter";

        public static bool ShowStructureButton = true;


        public override bool SplitOffViewFilters { get; protected set; }

        private readonly AlfaPresentationObject? _masterPresentationObject;
        private readonly IViewModelFactory _viewModelFactory;

        public override bool StackedViewLayout { get; protected set; }

        public DataWorkbenchCustomizeCardSettingsSubView(AlfaView aView, AlfaPresentationObject masterPresentationObject, IViewModelFactory viewModelFactory) : base(aView)
        {
            SplitOffViewFilters = false;
            _masterPresentationObject = masterPresentationObject;
            _viewModelFactory = viewModelFactory;
        }

        /// <summary>
        /// When the master object is null, nothing is added to the response.
        /// </summary>
        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            if (_masterPresentationObject != null)
            {
                ResponseModelPart partCustomizeCard = _viewModelFactory.UpdateControls(_masterPresentationObject.Control);
                e.ResponseParts.Add(partCustomizeCard);
            }
        }
    }
}
