/*
 * Builds the Gantt report settings sub view for a data workbench presentation object. It loads a
 * named edit view definition, then creates and initializes a view over it without fetching data.
 * It wraps that view in a DataWorkbenchGanttSettingsSubView, registers it and docks it in the main
 * content area.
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
    /// Summary description for DataWorkbenchGanttSettingsFactory.
    /// </summary>
    internal class DataWorkbenchGanttSettingsFactory : AlfaPresentationObjectSubViewFactory
    {
        private AlfaDataWorkbench wb;
        private AlfaViewDef viewDef;
        public DataWorkbenchGanttSettingsFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper)
            : base(aPmAccessor, presentationHelper)
        {

        }

        public override SubView Create(AlfaPresentationObject po)
        {
            
            // The explicit cast throws InvalidCastException when the view definition is not a
            // TorlafenPresentationDef.
            AlfaPresentationDef presentationDef = (AlfaPresentationDef)po.View.ViewDef;
            wb = presentationDef.OwnerTag as AlfaDataWorkbench;
            viewDef = pm.ModelSource.ViewManager.GetEditViewDef("DataWorkbenchGanttReport_DesignerWeb_SubView");
            AlfaView view = new AlfaView(pm.ModelSource, viewDef, GetViewId(po, "gs"));
            view.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po;
            // A base instance made for customizing becomes the view's base reference before
            // initialization, and initialization runs without a data fetch.
            view.CreateBaseInstanceForCustomize("CntxDummy");
            view.SetBaseReference(view.BaseInstance.Reference);
            view.InitWithoutGetData();
            view.CompleteInit();
            SubView sv = new DataWorkbenchGanttSettingsSubView(view);
            RegisterSubView(sv);

            // The translated caption moves to the sub view, and the view's own caption is cleared.
            sv.Caption = AlfaCore.Tr.TranslateMM(view.Caption);
            view.Caption = "";
            // Right-to-left cultures place the sub view on the left, all others on the right.
            sv.Position = ((System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft) ? PositionType.Left : PositionType.Right);
            sv.Boundary = Boundaries.MainContent;
            return sv;
        }
    }
}
