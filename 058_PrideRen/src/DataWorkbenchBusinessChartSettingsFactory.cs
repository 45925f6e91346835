/*
 * Builds the chart-settings side panel for a data workbench presentation object. Create takes the
 * workbench from the presentation def's OwnerTag and picks one of two edit view defs by the
 * current perspective's chart type. It then builds and initializes an AlfaView on that def and
 * wraps it in a DataWorkbenchBusinessChartSettingsSubView. The subview is registered and docked
 * left under right-to-left cultures, right otherwise. The wb and viewDef fields are overwritten on
 * every Create call.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.ContentArea;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;

namespace PrideRen
{
    internal class DataWorkbenchBusinessChartSettingsFactory : AlfaPresentationObjectSubViewFactory
    {
        private AlfaDataWorkbench wb;
        private AlfaViewDef viewDef;

        public DataWorkbenchBusinessChartSettingsFactory(PrideRen.Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper) : base(aPmAccessor, presentationHelper)
        { }

        public override SubView Create(AlfaPresentationObject po)
        {
            // wb is dereferenced two lines below without a null check, so the presentation def's
            // OwnerTag must be an AlfaDataWorkbench.
            wb = ((AlfaPresentationDef)po.View.ViewDef).OwnerTag as AlfaDataWorkbench;
            viewDef = pm.ModelSource.ViewManager.GetEditViewDef("BusinessChartDataWorkbench_ReportDesignerWeb_SubView");// لینک این به آن سابليوي ماست و نه خود سابليوي بيزينس. مطلقا اشتباه نشود
            DataWorkbenchBusinessChartDef currentPerspective = wb.CurrentPerspective as DataWorkbenchBusinessChartDef;
            if (currentPerspective != null)
            {
                // For example, a ChartType of "PieChart" is in this comma-split list and switches
                // to the NewDef subview, while any type not listed keeps the def loaded above.
                if (new AlfaStrArray("BarChart,DoughnutChart,PieChart,RadarChart,LineChart,AreaChart",",").Contains(currentPerspective.ChartType))
                {
                    viewDef = pm.ModelSource.ViewManager.GetEditViewDef("BusinessChartDataWorkbench_ReportDesignerWeb_NewDef_SubView");
                }
                // FindByName can yield null when the chosen def has no such control, and the check
                // below then skips the presence change.
                AlfaControlDef lbxSeriesColumns = viewDef.GetAllControls().FindByName("lbxSeriesColumns");
                if (lbxSeriesColumns != null)
                {
                    if (currentPerspective.ChartType == "RadarChart")
                    {
                        lbxSeriesColumns.Presence = PropPresence.None;
                    }
                    else 
                    {
                        lbxSeriesColumns.Presence = PropPresence.None;
                    }
                }
            }
            AlfaView view = new AlfaView(pm.ModelSource, viewDef, GetViewId(po, "bcs"));
            view.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po;
            // The base instance must exist before SetBaseReference reads its Reference, and
            // InitWithoutGetData runs before CompleteInit.
            view.CreateBaseInstanceForCustomize("CntxBusinessChartAssistance");
            view.SetBaseReference(view.BaseInstance.Reference);
            view.InitWithoutGetData();
            view.CompleteInit();
            SubView subView = new DataWorkbenchBusinessChartSettingsSubView(view);
            RegisterSubView(subView);
            // The translated caption moves to the subview and the view's own caption is cleared,
            // so only the subview carries it.
            subView.Caption = Tr.TranslateMM(view.Caption);
            view.Caption = "";
            subView.Position = System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.Left : PositionType.Right;
            subView.Boundary = Boundaries.MainContent;
            return subView;
        }
    }
}
