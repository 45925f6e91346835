/*
 * Subview for a data workbench filter view, laid out stacked. After each submit, it sends the
 * updated controls of the presentation object stored in the view globals back as a response part.
 * If no presentation object is stored under that key, nothing is added.
 */
using QuanoLix;
using PrideRen.Infrastructure;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using PrideRen.NextGen;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using QuanoLix.Utilities;
using Microsoft.Extensions.DependencyInjection;

using System.Web;

namespace PrideRen
{
    internal class DataWorkbenchViewFilterSubView : SubView
    {
        public DataWorkbenchViewFilterSubView(AlfaView aView) : base(aView)
        {
            this.view.HostingSubView = null;
        }
        /// <summary>
        /// Globals key under which the presentation object whose controls are refreshed after a
        /// submit is expected.
        /// </summary>
        public static string DataWorkbenchFilterSubViewPresentationObject = "dwb_filter_sub_view_main_po";
        public override bool SplitOffViewFilters { get; protected set; }
        public override bool StackedViewLayout { get; protected set; } = true;
        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // The pattern match skips the update both when the key holds nothing and when it holds
            // another type.
            if (View.Globals[DataWorkbenchFilterSubViewPresentationObject] is AlfaPresentationObject po)
            {
                var viewModelFactory = pm.BriritorServicesProvider.GetRequiredService<IViewModelFactory>();
                ResponseModelPart response = viewModelFactory.UpdateControls(po.Control);
                e.ResponseParts.Add(response);
            }
        }
    }
}
