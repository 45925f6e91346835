/*
 * Builds a popup view for showing or hiding content-area pages and wraps it in a subview. Create
 * first fills a view definition through CreateControls, which adds a top panel holding an Update
 * submit button and then a list filling the rest. It then builds the live view, stores the
 * presentation object and its ObjectDef as view globals, and passes the view to the subview
 * helper. The helper builds a ContentAreaShowHidePageSubView with a CSS class and a translated
 * title.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using ObdaLix;
using PrideRen.ContentArea;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    internal class ContentAreaShowHidePageSubviewFactory : IPresentationObjectButtonOperationSubviewFactory
    {
        /// <summary>
        /// Reassigned by every CreateButtonPanel call, so it holds only the panel from the latest
        /// Create.
        /// </summary>
        private PanelDef aPanelCtrl;
        private AlfaControlDef aCombo;
        readonly IUserSessionModelSourceAccessor _msAccessor;
        readonly SubviewFactoryHelper _svHelper;
        readonly ContentAreaPresentationHelper _presentationHelper;
        public ContentAreaShowHidePageSubviewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper   , ContentAreaPresentationHelper presentationHelper)
        {
            _msAccessor = msAccessor;
            _svHelper = svHelper;
            _presentationHelper = presentationHelper;
        }

        public SubView Create(AlfaPresentationObject presentationObject)
        {
            // The handler class is named by assembly name and full type name, and OnEnterView is
            // mapped to the handler method of the same name.
            AlfaViewDef aView = new AlfaViewDef { Name = ContentAreaShowHidePageSubView.AreaShowHidePageItem, Type = AlfaViewDef.Types.PopUp, AssemblyName = typeof(ContentAreaShowHidePageSubViewHandler).Assembly.GetName().Name, AssemblyClass = typeof(ContentAreaShowHidePageSubViewHandler).FullName };
            aView.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            CreateControls(aView);

            // Both parts of the name are the same constant, joined by an underscore.
            AlfaView view = new AlfaView(_msAccessor.UserModelSource, aView, aView.Name + "_" + ContentAreaShowHidePageSubView.AreaShowHidePageItem);
            // Both globals are set before the helper initializes the view.
            view.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = presentationObject;
            view.Globals[ContentAreaShowHidePageSubView.POObjectDef] = presentationObject.ObjectDef;
            return _svHelper.InitializeViewAndCreateSubview(view, vw => new ContentAreaShowHidePageSubView(vw, presentationObject, _presentationHelper) { CssClass = "customize-columns-popup" }, Tr.Translate(AlfaUIControlTexts.ViewLayout));
        }


        private void CreateControls(AlfaViewDef aView)
        {
            // Passed by reference so the button gets tab index 0 and the list gets 1.
            int tabIndex = 0;
            CreateButtonPanel(aView, ref tabIndex);
            CreateList(aView, ref tabIndex);
            // Called after every control is added, so the call covers the whole control tree.
            aView.PropagateDesignLightInfo();
        }
        private void CreateButtonPanel(AlfaViewDef aViewDef, ref int tabIndex)
        {
            aPanelCtrl = new PanelDef();
            aViewDef.Controls.Add(aPanelCtrl);
            aPanelCtrl.StackedLayout = true;
            aPanelCtrl.Type = "Panel";
            aPanelCtrl.Name = "pan";
            aPanelCtrl.Dock = "Top";
            aPanelCtrl.Height = 60;

            AlfaControlDef btn = new AlfaControlDef();
            aPanelCtrl.Controls.Add(btn);
            btn.Type = "Button";
            btn.Name = "btn";
            btn.Submit = true;
            btn.Top = 20;
            btn.Left = 0;
            btn.Height = 20;
            btn.AutoSize = true;
            btn.Caption = Tr.Translate("Update");
            btn.TabIndex = tabIndex++;
            // The button's OnSubmit event is routed to the handler's OnButtonClick method.
            AlfaMethod method = new AlfaMethod("OnSubmit", "OnButtonClick");
            btn.Methods.Add(method);

            btn.DefaultSubmitButtonPosition = false;
        }


        private void CreateList(AlfaViewDef aViewDef, ref int tabIndex)
        {
            AlfaControlDef list = new GenericListDef();
            aViewDef.Controls.Add(list);
            list.Name = ContentAreaShowHidePageSubView.ListControlName;
            list.Dock = "Fill";
            // On each submit, such as the Update button, the list reloads through OnGetListData,
            // which is mapped to OnGetControlData.
            list.RefreshOnSubmit = true;
            list.TabIndex = tabIndex++;
            AlfaMethod method1 = new AlfaMethod("OnGetListData", "OnGetControlData");
            list.Methods.Add(method1);
        }

    }
}
