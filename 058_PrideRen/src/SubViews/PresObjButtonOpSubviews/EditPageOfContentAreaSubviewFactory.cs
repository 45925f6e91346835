/*
 * Builds the popup for naming a content-area page. It defines in code an instance-editor view
 * bound to EditPageOfContentAreaSubviewHandler, with a top panel holding a page-name edit box and
 * an Edit submit button. When the presentation object is a profile, the edit box starts with the
 * caption of the selected tab button, or empty when the profile's view has a non-null is_page_new
 * global. The presentation object and its object definition go into the view's Globals before the
 * helper initializes the view and wraps it in EditPageOfContentAreaSubview.
 */
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.ContentArea;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    internal class EditPageOfContentAreaSubviewFactory : IPresentationObjectButtonOperationSubviewFactory
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly SubviewFactoryHelper _svHelper;
        private readonly ContentAreaPresentationHelper _presentationHelper;

        public EditPageOfContentAreaSubviewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper, ContentAreaPresentationHelper presentationHelper)
        {
            _msAccessor = msAccessor;
            _svHelper = svHelper;
            _presentationHelper = presentationHelper;
        }

        public SubView Create(AlfaPresentationObject presentationObject)
        {
            var viewDef = new AlfaViewDef
            {
                Name = "EditPage",
                Type = AlfaViewDef.Types.InstanceEditor,
                AssemblyName = typeof(EditPageOfContentAreaSubviewHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(EditPageOfContentAreaSubviewHandler).FullName
            };

            viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            CreateControls(viewDef);

            // Unlike the other factories, this ID is not derived from the presentation object:
            // with the name "EditPage" it is always "EditPage_EditPage".
            var parameters = new AlfaView(_msAccessor.UserModelSource, viewDef, viewDef.Name + "_EditPage");

            if (presentationObject is AlfaPresentationProfile objProfile)
            {
                var objectView = objProfile.ObjectView;
                // A non-null is_page_new global gives an empty caption; otherwise the selected tab
                // button's caption is used, which is null when there is no object view or no
                // selected button.
                var pageCaption = objProfile.ObjectView.View.Globals["is_page_new"] == null ? objectView?.TabRoot.GetSelectedButton()?.Caption : "";

                // The edit box is looked up by the same PageCaption name given to it in
                // CreateControls, so the two must stay equal.
                parameters.TraverseControls().FirstOrDefault(c => c.Name == EditPageOfContentAreaSubview.PageCaption).Data = pageCaption;
            }

            parameters.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = presentationObject;
            parameters.Globals[EditPageOfContentAreaSubview.POObjectDef] = presentationObject.ObjectDef;

            return _svHelper.InitializeViewAndCreateSubview(parameters, vw => new EditPageOfContentAreaSubview(vw, _presentationHelper, presentationObject), Tr.Translate(AlfaUIControlTexts.PageCaption));
        }
        
        /// <summary>
        /// Starts the tab order at 0 and propagates design info after the panel and its controls
        /// exist.
        /// </summary>
        private void CreateControls(AlfaViewDef aView)
        {
            var tabIndex = 0;
            CreateControls(aView, ref tabIndex);

            aView.PropagateDesignLightInfo();
        }

        /// <summary>
        /// The ref parameter lets the tab count carry on after this call; here the edit box takes 0
        /// and the button 1.
        /// </summary>
        private void CreateControls(AlfaViewDef aViewDef, ref int tabIndex)
        {
            var defPanel = new PanelDef();
            aViewDef.Controls.Add(defPanel);

            defPanel.StackedLayout = true;
            defPanel.Type = "Panel";
            defPanel.Name = "pan";
            defPanel.Dock = "Top";
            defPanel.Height = 60;

            var defEdit = new AlfaControlDef();
            defPanel.Controls.Add(defEdit);

            defEdit.Type = "Edit";
            defEdit.ValueType = AlfaValueType.String;
            defEdit.Name = EditPageOfContentAreaSubview.PageCaption;
            defEdit.Height = 22;
            defEdit.TabIndex = tabIndex++;
            defEdit.Left = 10;
            defEdit.Top = 10;
            defEdit.Caption = Tr.Translate(AlfaUIControlTexts.PageName);
            defEdit.AutoSize = true;

            var defBtn = new AlfaControlDef();
            defPanel.Controls.Add(defBtn);

            defBtn.Type = "Button";
            defBtn.Name = "btn";
            defBtn.Submit = true;
            defBtn.Top = 180;
            defBtn.Left = 0;
            defBtn.Height = 20;
            defBtn.AutoSize = true;
            defBtn.Caption = Tr.Translate(AlfaUIControlTexts.Edit);
            defBtn.TabIndex = tabIndex++;

            var methodDef = new AlfaMethod("OnSubmit", "OnButtonClick");
            defBtn.Methods.Add(methodDef);
        }
    }
}
