/*
 * Creates the data-quality settings subview from the stored edit view definition named
 * DataWorkbenchDataQuality_DesignerWeb. The new view gets the presentation object through its
 * Globals, and also the view's first business-graphics object when there is one. It then receives
 * a customization base instance whose reference becomes its base reference. The helper initializes
 * the view and wraps it in DataWorkbenchDataQualitySettingsSubView, which refreshes both objects
 * after submit; the popup title is the view's own caption, translated.
 */
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    internal class DataWorkbenchDataQualitySettingsSubviewFactory : IPresentationObjectButtonOperationSubviewFactory
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly SubviewFactoryHelper _svHelper;
        private readonly IViewModelFactory _viewModelFactory;

        public DataWorkbenchDataQualitySettingsSubviewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper, IViewModelFactory viewModelFactory)
        {
            _msAccessor = msAccessor;
            _svHelper = svHelper;
            _viewModelFactory = viewModelFactory;
        }

        public SubView Create(AlfaPresentationObject presentationObject)
        {
            AlfaModelSource ms = _msAccessor.UserModelSource;
            var viewDef = ms.ViewManager.GetEditViewDef("DataWorkbenchDataQuality_DesignerWeb");
            var parameters = new AlfaView(ms, viewDef, _svHelper.CreateSubviewID(presentationObject.Id, "dqs"));

            parameters.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = presentationObject;
           AlfaPresentationObject businessGraphicsPresentationObject = presentationObject.View.GetFirstBusinessGraphicsPresentationObject();
            // The business-graphics key is only set when such an object is found, so it is absent
            // from Globals otherwise.
            if (businessGraphicsPresentationObject != null)
            {
                parameters.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsBusinessGraphicsObjectKey] = businessGraphicsPresentationObject;
            }

            // The base instance must exist before SetBaseReference, which reads its Reference on
            // the next line.
            parameters.CreateBaseInstanceForCustomize("CntxDummy");
            parameters.SetBaseReference(parameters.BaseInstance.Reference);

            return _svHelper.InitializeViewAndCreateSubview(parameters, vw => new DataWorkbenchDataQualitySettingsSubView(vw, presentationObject, _viewModelFactory, businessGraphicsPresentationObject), Tr.TranslateMM(parameters.Caption));
        }
    }
}
