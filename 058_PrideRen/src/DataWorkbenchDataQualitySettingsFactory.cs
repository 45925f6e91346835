/*
 * Builds the data quality settings side panel for a data workbench. Create loads the edit view
 * definition "DataWorkbenchDataQuality_DesignerWeb" and builds an AlfaView from it. It places the
 * presentation object, and the first business graphics presentation object if there is one, in the
 * view's globals. It then creates a customize base instance, initializes the view and wraps it in
 * a registered DataWorkbenchDataQualitySettingsSubView.
 */
using PrideRen.DataWorkbench;

namespace PrideRen
{
    internal class DataWorkbenchDataQualitySettingsFactory : AlfaPresentationObjectSubViewFactory
    {
        public DataWorkbenchDataQualitySettingsFactory(PrideRen.Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor, PrideRen.ContentArea.ContentAreaPresentationHelper presentationHelper) : base(aPmAccessor, presentationHelper) { }

        /// <summary>
        /// Both fields are overwritten on every Create call. wb becomes null when OwnerTag is not
        /// an AlfaDataWorkbench.
        /// </summary>
        private AlfaDataWorkbench wb;
        private QuanoLix.AlfaViewDef viewDef;

        public override SubView Create(AlfaPresentationObject po)
        {
            wb = po.View.ViewDef.OwnerTag as AlfaDataWorkbench;
            viewDef = pm.ModelSource.ViewManager.GetEditViewDef("DataWorkbenchDataQuality_DesignerWeb");

            AlfaView subView = new AlfaView(pm.ModelSource, viewDef, GetViewId(po, "dqs"));
            // The globals are filled before initialization so that they are already present while
            // the view initializes.
            subView.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po;
            var bgPo = po.View.GetFirstBusinessGraphicsPresentationObject();
            if(bgPo != null) 
                subView.Globals[AlfaPresentationObjectSubView.GlobalVarsBusinessGraphicsObjectKey] = bgPo;
            // The base reference is taken from the base instance that was just created, so these
            // two calls must stay in this order and run before initialization.
            subView.CreateBaseInstanceForCustomize("CntxDummy");
            subView.SetBaseReference(subView.BaseInstance.Reference);
            subView.InitWithoutGetData();
            subView.CompleteInit();

            var subv = new DataWorkbenchDataQualitySettingsSubView(subView);
            RegisterSubView(subv);

            // The view's caption is translated onto the container and then cleared on the inner
            // view, so only the container shows it.
            subv.Caption = AlfaCore.Tr.TranslateMM(subView.Caption);
            subView.Caption = "";

            subv.Position = System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.Left : PositionType.Right;

            subv.Boundary = Boundaries.MainContent;

            return subv;
        }
    }
}
