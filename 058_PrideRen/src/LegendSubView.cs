/*
 * Plain subview that hosts a presentation object's legend view; it turns off split view filters
 * and does nothing after a submit.
 */
using QuanoLix;
using System.Web;

namespace PrideRen
{
    internal class LegendSubView : SubView
    {

        public static string CustomizeDataWorkbenchColumns = "customize_dw_columns_view";

        public override bool SplitOffViewFilters { get; protected set; }
        public override bool StackedViewLayout { get; protected set; }
        public LegendSubView(AlfaView aView) : base(aView) {
            SplitOffViewFilters = false;
        }

        public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
        {
        }
    }
}
