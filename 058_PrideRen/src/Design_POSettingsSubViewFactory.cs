/*
 * Builds the button settings subview for a presentation object entirely in code. The view
 * definition is a DataNavigator bound to Design_POSettingsSubviewHandler, with a top panel holding
 * an Update button and a data set control filling the rest. The master presentation object and its
 * object definition are put into the view globals, where the handler's OnEnterView reads them.
 * SubviewFactoryHelper then initializes the view and wraps it in a Design_POSettingsSubView with a
 * translated caption.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen;
using PrideRen.ContentArea;
using PrideRen.Infrastructure;
using PrideRen.SubViews;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using MibeNor.Model;
using System;

namespace PrideRen
{
    internal class Design_POSettingsSubViewFactory : IPresentationObjectButtonOperationSubviewFactory
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly PrideRen.SubViews.SubviewFactoryHelper _svHelper;
        private readonly ContentAreaPresentationHelper _presentationHelper;

        public Design_POSettingsSubViewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper, ContentAreaPresentationHelper presentationHelper)
        {
            _msAccessor = msAccessor;
            _svHelper = svHelper;
            _presentationHelper = presentationHelper;
        }

        public SubView Create(AlfaPresentationObject po)
        {
            // Assembly name and full class name tie the method names declared on this view
            // definition to Design_POSettingsSubviewHandler.
            AlfaViewDef aViewDef = new AlfaViewDef()
            {
                Name = Design_POSettingsSubView.VIEW_NAME,
                Type = AlfaViewDef.Types.DataNavigator,
                AssemblyName = typeof(Design_POSettingsSubviewHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(Design_POSettingsSubviewHandler).FullName
            };

            // Registers OnEnterView, which in the handler loads the class settings and works out
            // the owner before any data is requested.
            aViewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));
            CreateControls(aViewDef);
            // The view id joins the name to itself with an underscore, giving
            // Design_POSettings_Design_POSettings.
            var view = new AlfaView(_msAccessor.UserModelSource, aViewDef, aViewDef.Name + "_" + Design_POSettingsSubView.VIEW_NAME);
            // The globals are filled before the helper initializes the view, so the handler can
            // read the master object once the view is entered.
            view.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = po; // master PO
            view.Globals[Design_POSettingsSubView.POObjectDef] = po.ObjectDef; 
            return _svHelper.InitializeViewAndCreateSubview(view, v =>
                new Design_POSettingsSubView(v, po), Tr.Translate(AlfaUIControlTexts.Caption_POSettings));
        }
        #region UI of the subview

        private void CreateControls(AlfaViewDef aView)
        {
            // TabIndex Will be increased automatically
            int pTabIndex = 0;

            // The button panel is built first, so the Update button gets tab index 0 and the data
            // set control gets 1.
            CreateButtonPanel(aView, ref pTabIndex);

            CreateConfigDataSet(aView,ref pTabIndex);

            // Make sure the nesessary information will exists
            aView.PropagateDesignLightInfo();

        }
        private void CreateButtonPanel(AlfaViewDef aViewDef, ref int tabIndex)
        {
            var panel = new PanelDef();
            aViewDef.Controls.Add(panel);
            // The panel is docked to the top with height 60, and the button sits at Top 20 inside
            // it.
            panel.StackedLayout = true;
            panel.Type = AlfaControlDef.AlfaControlTypes.Panel;
            panel.Name = "pan";
            panel.Dock = DockStyles.Top;
            panel.Height = 60;

            // Create buttons
            AlfaControlDef aBtnFilter = new AlfaControlDef();
            panel.Controls.Add(aBtnFilter);
            aBtnFilter.Type = AlfaControlDef.AlfaControlTypes.Button;
            aBtnFilter.Name = "btn";
            aBtnFilter.Submit = true;			//redundant
            aBtnFilter.Top = 20;
            aBtnFilter.Left = 0;
            aBtnFilter.Height = 20;
            aBtnFilter.AutoSize = true;
            aBtnFilter.Caption = Tr.Translate("Update");
            aBtnFilter.TabIndex = tabIndex++;
            // A click runs the handler's OnSubmit, which writes the changed grid rows into the
            // class settings.
            AlfaMethod methBtnSubmitOnButtonClick = new AlfaMethod("OnSubmit", AlfaMethod.UiOnButtonClick);
            aBtnFilter.Methods.Add(methBtnSubmitOnButtonClick);
            aBtnFilter.DefaultSubmitButtonPosition = false;
        }

        private void CreateConfigDataSet(AlfaViewDef aViewDef, ref int tabIndex)
        {
            var configDataCtrl = new AlfaControlDef();
            configDataCtrl.Type = AlfaControlDef.AlfaControlTypes.Presentation;
            configDataCtrl.SubType = AlfaControlDef.AlfaControlSubTypes.DataSet;
            configDataCtrl.Source = AlfaControlDef.AlfaControlSource.PO;
            aViewDef.Controls.Add(configDataCtrl);
            configDataCtrl.Name = Design_POSettingsSubView.ConfigDataControlName;
            configDataCtrl.Dock = DockStyles.Fill;
            // The data set control is set to refresh on submit, so after Update its rows are
            // requested again from OnGetConfigDataSet.
            configDataCtrl.RefreshOnSubmit = true;
            configDataCtrl.TabIndex = tabIndex++;

            // Uses nameof, so the method name registered here follows a rename of the handler
            // method.
            AlfaMethod methConfigData = new AlfaMethod(nameof(Design_POSettingsSubviewHandler.OnGetConfigDataSet), AlfaMethod.UiOnGetPresentationData);
            configDataCtrl.Methods.Add(methConfigData);

            // Create a configData presentation objects
            var configDataModePo = new AlfaPresentationDef();
            // Presentation object definition added to the view for the data set control, whose
            // source is set to PO.
            configDataModePo.Name = "PO";
            aViewDef.PresentationObjects.Add(configDataModePo);

        }
        #endregion UI of the subview
    }
}
