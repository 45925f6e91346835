/*
 * Builds the portfolio chart settings sub view for a data workbench presentation object. It loads
 * a named edit view definition and creates a view over it, with po stored in the view globals and
 * init done without a data fetch. It then wraps the view in a
 * DataWorkbenchPortfolioChartSettingsSubView, registers it and docks it in the main content area.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.ContentArea;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using MibeNor;

namespace PrideRen
{
    /// <summary>
    /// Summary description for DataWorkbenchPortfolioChartSettingsFactory.
    /// </summary>
    internal class DataWorkbenchPortfolioChartSettingsFactory : AlfaPresentationObjectSubViewFactory
    {
        private AlfaDataWorkbench wb;
        /// <summary>
        /// Overwritten with the loaded edit view definition on every Create call.
        /// </summary>
        private AlfaViewDef viewDef;
        public DataWorkbenchPortfolioChartSettingsFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper)
            : base(aPmAccessor, presentationHelper)
        {
            
        }

        public override SubView Create(AlfaPresentationObject po)
        {
            
            // The explicit cast throws InvalidCastException when the view definition is not a
            // TorlafenPresentationDef.
            AlfaPresentationDef presentationDef = (AlfaPresentationDef)po.View.ViewDef;
            wb = presentationDef.OwnerTag as AlfaDataWorkbench;
            viewDef = pm.ModelSource.ViewManager.GetEditViewDef("PortfolioReportDataWorkbench_ReportDesignerWeb_SubView");
            AlfaView view = new AlfaView(pm.ModelSource, viewDef, GetViewId(po, "pcs"));
            view.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po;
            // A base instance made for customizing becomes the view's base reference, and only
            // then is the view initialized.
            view.CreateBaseInstanceForCustomize("CntxDummy");
            view.SetBaseReference(view.BaseInstance.Reference);
            view.InitWithoutGetData();
            view.CompleteInit();
            SubView sv = new DataWorkbenchPortfolioChartSettingsSubView(view);
            RegisterSubView(sv);

            // The translated caption moves to the sub view, and the view's own caption is cleared.
            sv.Caption = AlfaCore.Tr.TranslateMM(view.Caption);
            view.Caption = "";
            // Right-to-left cultures dock the sub view on the left, all others on the right.
            sv.Position = ((System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft) ? PositionType.Left : PositionType.Right);
            sv.Boundary = Boundaries.MainContent;
            return sv;
        }
    }
}
