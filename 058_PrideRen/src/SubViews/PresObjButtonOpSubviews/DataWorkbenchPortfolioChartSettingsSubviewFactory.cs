/*
 * Creates the portfolio chart settings subview from the stored edit view definition
 * PortfolioReportDataWorkbench_ReportDesignerWeb_SubView. The presentation object is passed
 * through the view's Globals, and a customization base instance supplies the view's base
 * reference. The translated caption becomes the popup title and is cleared on the view. The
 * initialized view is wrapped in a GenericSettingsSubview, which updates the presentation object's
 * control after submit.
 */
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    internal class DataWorkbenchPortfolioChartSettingsSubviewFactory : IPresentationObjectButtonOperationSubviewFactory
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly SubviewFactoryHelper _svHelper;
        private readonly IViewModelFactory _viewModelFactory;

        public DataWorkbenchPortfolioChartSettingsSubviewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper, IViewModelFactory viewModelFactory)
        {
            _msAccessor = msAccessor;
            _svHelper = svHelper;
            _viewModelFactory = viewModelFactory;
        }

        public SubView Create(AlfaPresentationObject presentationObject)
        {
            var viewDef = _msAccessor.UserModelSource.ViewManager.GetEditViewDef("PortfolioReportDataWorkbench_ReportDesignerWeb_SubView");
            var parameters = new AlfaView(_msAccessor.UserModelSource, viewDef, _svHelper.CreateSubviewID(presentationObject.Id, "pcs"));

            parameters.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = presentationObject;

            // SetBaseReference on the next line depends on the base instance created here.
            parameters.CreateBaseInstanceForCustomize("CntxDummy");
            parameters.SetBaseReference(parameters.BaseInstance.Reference);
            
            var caption = Tr.TranslateMM(parameters.Caption);
            // Cleared once translated, so the caption is shown only as the title passed to the
            // helper.
            parameters.Caption = string.Empty;

            return _svHelper.InitializeViewAndCreateSubview(parameters, vw => new GenericSettingsSubview(vw, presentationObject, _viewModelFactory), caption);
        }
    }
}
