/*
 * Builds the popup subview for adding content to a content area. Create assembles a graphic view
 * definition whose handler type is ContentAreaAddContentSubViewHandler, then fills it through
 * CreateControls: a top panel with an Update submit button and a type combo box, and a list that
 * fills the rest. Only after the controls are in place is the AlfaView built on the user's model
 * source. The view's globals are then given the presentation object and its object definition, and
 * the helper wraps everything in a ContentAreaAddContentSubView with a translated dialog title.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen;
using PrideRen.ContentArea;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    internal class ContentAreaAddContentSubviewFactory : IPresentationObjectButtonOperationSubviewFactory
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly SubviewFactoryHelper _svHelper;
        private readonly ContentAreaPresentationHelper _presentationHelper;

        public ContentAreaAddContentSubviewFactory(IUserSessionModelSourceAccessor msAccessor, 
            SubviewFactoryHelper svHelper, ContentAreaPresentationHelper presentationHelper)
        {
            _msAccessor = msAccessor;
            _svHelper = svHelper;
            _presentationHelper = presentationHelper;
        }

        public SubView Create(AlfaPresentationObject presentationObject)
        {
             AlfaModelSource ms = _msAccessor.UserModelSource;

            AlfaViewDef viewDef = new AlfaViewDef
            {
                Name = ContentAreaAddContentSubView.AreaAddContentRepositoryItem,
                Type = AlfaViewDef.Types.GraphicView,
                AssemblyName = typeof(ContentAreaAddContentSubViewHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(ContentAreaAddContentSubViewHandler).FullName
            };

            viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));
            
            // The controls are added before the AlfaView is constructed, so the definition it
            // receives already holds them.
            CreateControls(viewDef);

            // The name joins the definition name with the same constant, so it reads as that
            // constant twice with an underscore between.
            AlfaView view = new AlfaView(ms, viewDef, $"{viewDef.Name}_{ContentAreaAddContentSubView.AreaAddContentRepositoryItem}");
            
            // Both entries are stored in the view's globals under shared keys, where code working
            // with the view can look them up.
            view.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = presentationObject;
            view.Globals[ContentAreaAddContentSubView.POObjectDef] = presentationObject.ObjectDef;

            // The helper receives the view and a factory lambda, and the lambda builds the subview
            // around whatever view the helper passes in.
            return _svHelper.InitializeViewAndCreateSubview(
                view,
                vw => new ContentAreaAddContentSubView(vw, presentationObject, _presentationHelper) { CssClass = "customize-columns-popup" }, 
                Tr.Translate(AlfaUIControlTexts.ContentArea_Buttons_AddContent_Dialog_Title)
            );
        }

        private void CreateControls(AlfaViewDef aView)
        {
            // One counter is passed by ref through both builders, so tab order follows creation
            // order: button 0, combo box 1, list 2.
            int tabIndex = 0;
            CreateButtonPanel(aView, ref tabIndex);
            CreateList(aView, ref tabIndex);
            // This runs once, after every control has been added to the definition.
            aView.PropagateDesignLightInfo();
        }

        private void CreateButtonPanel(AlfaViewDef aViewDef, ref int tabIndex)
        {
            var panel = new PanelDef();
            aViewDef.Controls.Add(panel);
            panel.StackedLayout = true;
            panel.Type = "Panel";
            panel.Name = "pan";
            panel.Dock = "Top";
            panel.Height = 60;
            panel.Height = 120;

            var btn = new AlfaControlDef();
            panel.Controls.Add(btn);
            btn.Type = "Button";
            btn.Name = "btn";
            btn.Submit = true;
            btn.Top = 20;
            btn.Left = 0;
            btn.Height = 20;
            btn.AutoSize = true;
            btn.Caption = Tr.Translate("Update");
            btn.TabIndex = tabIndex++;
            // Pairs the button's OnSubmit event with the name OnButtonClick.
            var m = new AlfaMethod("OnSubmit", "OnButtonClick");
            btn.Methods.Add(m);
            btn.DefaultSubmitButtonPosition = false;

            var cbo = new AlfaControlDef();
            panel.Controls.Add(cbo);
            cbo.Type = "ComboBox";
            // The name comes from a constant on the subview, so the subview and this factory agree
            // on it.
            cbo.Name = ContentAreaAddContentSubView.CboControlName;
            cbo.Submit = true;
            cbo.Top = 60;
            cbo.Left = 0;
            cbo.Height = 20;
            cbo.AutoSize = true;
            cbo.Caption = Tr.Translate("Search by Item Type");
            cbo.TabIndex = tabIndex++;
        }

        private void CreateList(AlfaViewDef aViewDef, ref int tabIndex)
        {
            var list = new GenericListDef();
            aViewDef.Controls.Add(list);

            // The list name is also a constant on the subview, which keeps the two sides in step.
            list.Name = ContentAreaAddContentSubView.ListControlName;
            list.Dock = "Fill";
            // The list is set to refresh on submit, so pressing the button or submitting the combo
            // box reloads its data.
            list.RefreshOnSubmit = true;
            list.ListOptions.SearchPlaceholderText = Tr.Translate("Search Content Item");
            list.TabIndex = tabIndex++;


            // Pairs OnGetListData with OnGetControlData, which is the list's data source.
            var method = new AlfaMethod("OnGetListData", "OnGetControlData");

            list.Methods.Add(method);
        }
    }
}
