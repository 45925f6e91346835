/*
 * Subview that hosts the presentation object button settings dialog. It switches off the toolbar
 * of the view's first data set presentation object. When the subview is hidden after
 * Design_POSettingsSubviewHandler has saved settings, which sets the view's Tag to true, it adds a
 * navigate-URL response part built from the event's URL query.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.ContentArea;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    public class Design_POSettingsSubView : SubView
    {
        public const string VIEW_NAME = "Design_POSettings";
        public static string ConfigDataControlName = "configdata_control";
        public static string POObjectDef = "POObjectDef";
        private readonly AlfaPresentationObject _masterPresentationObject;

        public override bool SplitOffViewFilters { get; protected set; }
        public override bool StackedViewLayout { get; protected set; }

        internal Design_POSettingsSubView(AlfaView aView, AlfaPresentationObject masterPresentationObject) : base(aView)
        {
            SplitOffViewFilters = false;
            _masterPresentationObject = masterPresentationObject;
            // The first data set presentation object must exist here, since its toolbar is
            // switched off without a null check.
            var dataSetPo = aView.GetFirstDataSetPresentationObject();
            dataSetPo.HasToolBar = false;
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
        }
        public override void OnHide(PresentationEvent e)
        {
            // Tag is only true after a submit that saved settings. A missing or false Tag skips
            // the navigation, and base.OnHide runs in every case.
            if (View.Tag is bool keepValue && keepValue==true)
            {
                var navUrlModel = NextGen.NavigateUrlModelFactory.Create(e.UrlQuery);
                e.ResponseParts.Add(navUrlModel);
            }
            base.OnHide(e);
        }
    }
}
