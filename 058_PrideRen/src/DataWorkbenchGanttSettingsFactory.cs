using QuanoLix;
using TorlafenCore;
using PrideRen.ContentArea;
using PrideRen.DataWorkbench;
using PrideRen.DataWorkbench.GanttSettings;
using PrideRen.Infrastructure;
using MibeNor;

namespace PrideRen
{
    /// <summary>
    /// Summary description for DataWorkbenchGanttSettingsFactory.
    /// </summary>
    internal class DataWorkbenchGanttSettingsFactory : TorlafenPresentationObjectSubViewFactory
    {
        private TorlafenDataWorkbench wb;
        private TorlafenViewDef viewDef;
        public DataWorkbenchGanttSettingsFactory(ITorlafenPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper)
            : base(aPmAccessor, presentationHelper)
        {

        }

        /// <summary>
        /// Builds the Gantt settings panel from its stored edit view definition and registers it
        /// before returning it.
        /// </summary>
        public override SubView Create(TorlafenPresentationObject po)
        {
            
            // The explicit cast throws InvalidCastException when the view definition is not a
            // TorlafenPresentationDef.
            TorlafenPresentationDef presentationDef = (TorlafenPresentationDef)po.View.ViewDef;
            wb = presentationDef.OwnerTag as TorlafenDataWorkbench;
            viewDef = pm.ModelSource.ViewManager.GetEditViewDef("DataWorkbenchGanttReport_DesignerWeb_SubView");
            // The "gs" suffix differs from the Kanban and portfolio suffixes, keeping the three
            // panels' view ids apart.
            TorlafenView view = new TorlafenView(pm.ModelSource, viewDef, GetViewId(po, "gs"));
            view.Globals[TorlafenPresentationObjectSubView.GlobalVarsObjectKey] = po;
            view.CreateBaseInstanceForCustomize("CntxDummy");
            // Must follow CreateBaseInstanceForCustomize, which creates the BaseInstance read
            // here.
            view.SetBaseReference(view.BaseInstance.Reference);
            view.InitWithoutGetData();
            view.CompleteInit();
            SubView sv = new DataWorkbenchGanttSettingsSubView(view);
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
