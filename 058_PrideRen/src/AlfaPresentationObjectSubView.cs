using MibeNor.Model.Response;
using PrideRen.ContentArea;
using PrideRen.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    /// <summary>
    /// The base subview class for all POs
    /// </summary>
    public class AlfaPresentationObjectSubView : SubView
    {
        /// <summary>
        /// Globals keys that pass the operation and the presentation object from the opener to the
        /// subview.
        /// </summary>
        public static string ButtonOperation = "customize_subview_ButtonOperation";
        public static string GlobalVarsObjectKey = "customize_subview_pres_obj";
        public static string GlobalVarsBusinessGraphicsObjectKey = "customize_subview_business_graphics_po";


        /// <summary>
        /// Whether or not this view will handle its own filter structure
        /// </summary>
        public override bool SplitOffViewFilters { get; protected set; }

        /// <summary>
        /// Stacked layout
        /// </summary>
        public override bool StackedViewLayout { get; protected set; } = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aView"></param>
        public AlfaPresentationObjectSubView(AlfaView aView) : base(aView)
        {
            // This subview does not manage its own filters.
            SplitOffViewFilters = false;
        }

        /// <summary>
        /// Override to handle View’s visibility   
        /// </summary>
        /// <param name="e"> Presentation event</param>
        public override void OnHide(PresentationEvent e)
        {
            // Each hide disposes the view, so a view is not reused after it is hidden.
            if (view != null)
            {
                view.Dispose();
            }
        }

        /// <summary>
        /// Override to handle View’s Submission   
        /// </summary>
        /// <param name="e"> Presentation event</param>
        /// <param name="pm">Presentation manager</param>
        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
            // Without a presentation object in the globals no control update is sent.
            var po = View.Globals[GlobalVarsObjectKey] as AlfaPresentationObject;
            if (po != null)
            {
                // Resolved from the manager's service provider; GetRequiredService throws if no
                // IViewModelFactory is registered.
                var viewModelFactory = pm.BriritorServicesProvider.GetRequiredService<IViewModelFactory>();
                var ctlResponse = viewModelFactory.UpdateControls(po.Control);
                // The updated control model goes back with the response so the client redraws the
                // object.
                e.ResponseParts.Add(ctlResponse);
            }
        }
    }
}
