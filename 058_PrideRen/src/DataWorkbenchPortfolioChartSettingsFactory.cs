using QuanoLix;
using TorlafenCore;
using PrideRen.ContentArea;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using MibeNor;

namespace PrideRen
{
    /// <summary>
    /// Summary description for DataWorkbenchPortfolioChartSettingsFactory.
    /// </summary>
    internal class DataWorkbenchPortfolioChartSettingsFactory : TorlafenPresentationObjectSubViewFactory
    {
        private TorlafenDataWorkbench wb;
        private TorlafenViewDef viewDef;
        public DataWorkbenchPortfolioChartSettingsFactory(ITorlafenPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper)
            : base(aPmAccessor, presentationHelper)
        {
            
        }

        /// <summary>
        /// Builds the portfolio chart settings panel from its stored edit view definition and
        /// registers it before returning it.
        /// </summary>
        public override SubView Create(TorlafenPresentationObject po)
        {
            
            // The explicit cast throws InvalidCastException when the view definition is not a
            // TorlafenPresentationDef.
            TorlafenPresentationDef presentationDef = (TorlafenPresentationDef)po.View.ViewDef;
            wb = presentationDef.OwnerTag as TorlafenDataWorkbench;
            viewDef = pm.ModelSource.ViewManager.GetEditViewDef("PortfolioReportDataWorkbench_ReportDesignerWeb_SubView");
            // The "pcs" suffix keeps this view id apart from the Gantt and Kanban panels.
            TorlafenView view = new TorlafenView(pm.ModelSource, viewDef, GetViewId(po, "pcs"));
            view.Globals[TorlafenPresentationObjectSubView.GlobalVarsObjectKey] = po;
            view.CreateBaseInstanceForCustomize("CntxDummy");
            // Must follow CreateBaseInstanceForCustomize, which creates the BaseInstance read
            // here.
            view.SetBaseReference(view.BaseInstance.Reference);
            view.InitWithoutGetData();
            view.CompleteInit();
            SubView sv = new DataWorkbenchPortfolioChartSettingsSubView(view);
            RegisterSubView(sv);

            // The view's caption is read and translated before it is cleared, so these two lines
            // must keep their order.
            sv.Caption = TorlafenCore.Tr.TranslateMM(view.Caption);
            view.Caption = "";
            sv.Position = ((System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft) ? PositionType.Left : PositionType.Right);
            sv.Boundary = Boundaries.MainContent;
            return sv;
        }
    }
}
