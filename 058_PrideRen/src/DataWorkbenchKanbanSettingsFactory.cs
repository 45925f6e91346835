/*
 * Builds the Kanban report settings sub view for a data workbench presentation object. It loads a
 * named edit view definition and creates a view over it that is initialized without fetching data.
 * It wraps that view in a DataWorkbenchKanbanSettingsSubView, then registers it and docks it in
 * the main content area.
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
    /// Summary description for DataWorkbenchKanbanSettingsFactory.
    /// </summary>
    internal class DataWorkbenchKanbanSettingsFactory : AlfaPresentationObjectSubViewFactory
    {
        private AlfaDataWorkbench wb;
        private AlfaViewDef viewDef;
        public DataWorkbenchKanbanSettingsFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper)
            : base(aPmAccessor, presentationHelper)
        {
        
        }

        public override SubView Create(AlfaPresentationObject po)
        {
            // The explicit cast throws InvalidCastException when the view definition is not a
            // TorlafenPresentationDef.
            AlfaPresentationDef presentationDef = (AlfaPresentationDef)po.View.ViewDef;
            wb = presentationDef.OwnerTag as AlfaDataWorkbench;
            viewDef = pm.ModelSource.ViewManager.GetEditViewDef("KanbanDataWorkbench_ReportDesignerWeb_SubView");
            AlfaView view = new AlfaView(pm.ModelSource, viewDef, GetViewId(po, "ks"));
            view.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po;
            // The base reference must come from a base instance created for customizing before
            // InitWithoutGetData and CompleteInit run, in that order.
            view.CreateBaseInstanceForCustomize("CntxDummy");
            view.SetBaseReference(view.BaseInstance.Reference);
            view.InitWithoutGetData();
            view.CompleteInit();
            SubView sv = new DataWorkbenchKanbanSettingsSubView(view);
            RegisterSubView(sv);

            // The translated caption is shown on the sub view, and the view's own caption is then
            // cleared.
            sv.Caption = AlfaCore.Tr.TranslateMM(view.Caption);
            view.Caption = "";
            // Right-to-left cultures place the sub view on the left, all others on the right.
            sv.Position = ((System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft) ? PositionType.Left : PositionType.Right);
            sv.Boundary = Boundaries.MainContent;
            return sv;
        }
    }
}
