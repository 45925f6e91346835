using QuanoLix;
using TorlafenCore;
using TorlafenCore.ModelSource.ModelSourceServices;
using PrideRen;
using PrideRen.ContentArea;
using PrideRen.Infrastructure;
using PrideRen.SubViews;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using MibeNor.Model;
using TorlafenPresentationObjects.Definition.Operation;
using TorlafenPresentationObjects.Operation;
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

        /// <summary>
        /// Builds a data navigator view whose handler is Design_POSettingsSubviewHandler, loaded by
        /// assembly and class name. The master presentation object is passed to the handler through
        /// view globals.
        /// </summary>
        public SubView Create(TorlafenPresentationObject po)
        {
            TorlafenViewDef aViewDef = new TorlafenViewDef()
            {
                Name = Design_POSettingsSubView.VIEW_NAME,
                Type = TorlafenViewDef.Types.DataNavigator,
                AssemblyName = typeof(Design_POSettingsSubviewHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(Design_POSettingsSubviewHandler).FullName
            };

            // Without this method entry the handler's OnEnterView would not run, and _po and _cs
            // would stay unset for the other handler methods.
            aViewDef.Methods.Add(new TorlafenMethod("OnEnterView", "OnEnterView"));
            CreateControls(aViewDef);
            var view = new TorlafenView(_msAccessor.UserModelSource, aViewDef, aViewDef.Name + "_" + Design_POSettingsSubView.VIEW_NAME);
            // The handler reads the master presentation object back under this key in OnEnterView.
            view.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = po; // master PO
            view.Globals[Design_POSettingsSubView.POObjectDef] = po.ObjectDef; 
            return _svHelper.InitializeViewAndCreateSubview(view, v =>
                new Design_POSettingsSubView(v, po), Tr.Translate(TorlafenUIControlTexts.Caption_POSettings));
        }
        #region UI of the subview

        private void CreateControls(TorlafenViewDef aView)
        {
            // TabIndex Will be increased automatically
            int pTabIndex = 0;

            // The button panel is created first so it gets the lower tab index and docks at the
            // top above the filled grid.
            CreateButtonPanel(aView, ref pTabIndex);

            CreateConfigDataSet(aView,ref pTabIndex);

            // Make sure the nesessary information will exists
            aView.PropagateDesignLightInfo();

        }
        /// <summary>
        /// Top panel, 60 high, holding a single Update button that submits the view and calls the
        /// handler's OnSubmit.
        /// </summary>
        private void CreateButtonPanel(TorlafenViewDef aViewDef, ref int tabIndex)
        {
            var panel = new PanelDef();
            aViewDef.Controls.Add(panel);
            panel.StackedLayout = true;
            panel.Type = TorlafenControlDef.TorlafenControlTypes.Panel;
            panel.Name = "pan";
            panel.Dock = DockStyles.Top;
            panel.Height = 60;

            // Create buttons
            TorlafenControlDef aBtnFilter = new TorlafenControlDef();
            panel.Controls.Add(aBtnFilter);
            aBtnFilter.Type = TorlafenControlDef.TorlafenControlTypes.Button;
            aBtnFilter.Name = "btn";
            aBtnFilter.Submit = true;			//redundant
            aBtnFilter.Top = 20;
            aBtnFilter.Left = 0;
            aBtnFilter.Height = 20;
            aBtnFilter.AutoSize = true;
            aBtnFilter.Caption = Tr.Translate("Update");
            aBtnFilter.TabIndex = tabIndex++;
            TorlafenMethod methBtnSubmitOnButtonClick = new TorlafenMethod("OnSubmit", TorlafenMethod.UiOnButtonClick);
            aBtnFilter.Methods.Add(methBtnSubmitOnButtonClick);
            aBtnFilter.DefaultSubmitButtonPosition = false;
        }

        /// <summary>
        /// The grid control's name must equal Design_POSettingsSubView.ConfigDataControlName,
        /// because OnSubmit finds the control by that name. RefreshOnSubmit reloads the grid
        /// through OnGetConfigDataSet after a submit.
        /// </summary>
        private void CreateConfigDataSet(TorlafenViewDef aViewDef, ref int tabIndex)
        {
            var configDataCtrl = new TorlafenControlDef();
            configDataCtrl.Type = TorlafenControlDef.TorlafenControlTypes.Presentation;
            configDataCtrl.SubType = TorlafenControlDef.TorlafenControlSubTypes.DataSet;
            configDataCtrl.Source = TorlafenControlDef.TorlafenControlSource.PO;
            aViewDef.Controls.Add(configDataCtrl);
            configDataCtrl.Name = Design_POSettingsSubView.ConfigDataControlName;
            configDataCtrl.Dock = DockStyles.Fill;
            configDataCtrl.RefreshOnSubmit = true;
            configDataCtrl.TabIndex = tabIndex++;

            TorlafenMethod methConfigData = new TorlafenMethod(nameof(Design_POSettingsSubviewHandler.OnGetConfigDataSet), TorlafenMethod.UiOnGetPresentationData);
            configDataCtrl.Methods.Add(methConfigData);

            // Create a configData presentation objects
            var configDataModePo = new TorlafenPresentationDef();
            configDataModePo.Name = "PO";
            aViewDef.PresentationObjects.Add(configDataModePo);

        }
        #endregion UI of the subview
    }
}
