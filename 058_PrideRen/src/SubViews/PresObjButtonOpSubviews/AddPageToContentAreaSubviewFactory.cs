/*
 * Builds, on each call, a one-off view for adding a page to a content area, then turns it into a
 * subview. Create first fills an AlfaViewDef with the handler type, the OnEnterView method and the
 * controls, and only then wraps it in an AlfaView on the user's model source. It stores the
 * presentation object and its ObjectDef in that view's globals and passes the view to
 * SubviewFactoryHelper. The helper initializes the view and runs the given delegate to build an
 * AddPageToContentAreaSubview under a translated title.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.ContentArea;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    /// <summary>
    /// Factoria del subView de añadir una página a un area de contenidos.
    /// </summary>
    internal class AddPageToContentAreaSubviewFactory : IPresentationObjectButtonOperationSubviewFactory
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly SubviewFactoryHelper _svHelper;
        private readonly ContentAreaPresentationHelper _presentationHelper;

        public AddPageToContentAreaSubviewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper, ContentAreaPresentationHelper presentationHelper)
        {
            _msAccessor = msAccessor;
            _svHelper = svHelper;
            _presentationHelper = presentationHelper;
        }

        /// <summary>
        /// Crea un subview de añadir página a un área de contenidos.
        /// </summary>
        /// <param name="presentationObject"> Objeto de presentación que define el subview. En concreto la vista asociada al mismo. </param>
        public SubView Create(AlfaPresentationObject presentationObject)
        {
            AlfaViewDef view = new AlfaViewDef();
            view.Name = "AddPage";
            view.Type = AlfaViewDef.Types.GraphicView;
            view.AssemblyName = typeof(AddPageToContentAreaSubviewHandler).Assembly.GetName().Name;
            view.AssemblyClass = typeof(AddPageToContentAreaSubviewHandler).FullName;
            view.Methods.Add(new AlfaMethod("OnEnterView", AlfaPresentationDef.OnEnterViewMethodName));
            CreateControls(view);

            // The view name is "AddPage", so this instance id comes out as "AddPage_AddPage".
            AlfaView avw = new AlfaView(_msAccessor.UserModelSource, view, view.Name + "_AddPage");
            // The presentation object and its ObjectDef are stored under two separate keys, so
            // code that holds the view can read either one back from its globals.
            avw.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = presentationObject;
            avw.Globals[AddPageToContentAreaSubview.POObjectDef] = presentationObject.ObjectDef;

            // The delegate captures presentationObject and the presentation helper, and the helper
            // calls it with the view it has initialized.
            return _svHelper.InitializeViewAndCreateSubview(avw,
                vw => new AddPageToContentAreaSubview(vw, _presentationHelper, presentationObject),
                Tr.Translate(AlfaUIControlTexts.AddPageToContentArea));
        }

        /// <summary>
        /// Tab order starts at 0 and the overload advances it once per focusable control.
        /// PropagateDesignLightInfo runs only after every control has been added, so it reaches all
        /// of them.
        /// </summary>
        private void CreateControls(AlfaViewDef aView)
        {
            int tabIndex = 0;

            CreateControls(aView, ref tabIndex);

            aView.PropagateDesignLightInfo();
        }

        /// <summary>
        /// The panel gets no tab index, so the caption edit takes 0 and the button takes 1 from the
        /// shared counter.
        /// </summary>
        private void CreateControls(AlfaViewDef aViewDef, ref int tabIndex)
        {
            //
            // 1. Panel global: nos sirve para forzar el tamaño de la ventana (pero la ventana también tendrá un tamaño mínimo fijo)
            //
            PanelDef panel = new PanelDef();
            aViewDef.Controls.Add(panel);
            panel.StackedLayout = true;
            panel.Type = "Panel";
            panel.Name = "pan";
            panel.Dock = "Top";
            panel.Height = 60;

            //
            // Caption de la nueva página
            //
            AlfaControlDef txtNewDistributionCaption = new AlfaControlDef();
            panel.Controls.Add(txtNewDistributionCaption);
            txtNewDistributionCaption.Type = "Edit";
            txtNewDistributionCaption.ValueType = AlfaValueType.Unknown;
            // The control name comes from the subview's PageCaption constant, so the subview and
            // this definition agree on which control holds the new page caption.
            txtNewDistributionCaption.Name = AddPageToContentAreaSubview.PageCaption;
            txtNewDistributionCaption.Height = 22;
            txtNewDistributionCaption.TabIndex = tabIndex++;
            txtNewDistributionCaption.Left = 10;
            txtNewDistributionCaption.Top = 10;
            txtNewDistributionCaption.Caption = Tr.Translate(AlfaUIControlTexts.ContentAreaPageCaption);
            txtNewDistributionCaption.AutoSize = true;

            //
            // 2. Boton para añadirlo
            //
            AlfaControlDef buttonExtern = new AlfaControlDef();
            panel.Controls.Add(buttonExtern);
            buttonExtern.Type = "Button";
            buttonExtern.Name = "btn";
            // Submit makes a click post the view back, and the OnSubmit method is bound to the
            // framework's button-click hook.
            buttonExtern.Submit = true;
            buttonExtern.Top = 180;
            buttonExtern.Left = 0;
            buttonExtern.Height = 20;
            buttonExtern.AutoSize = true;
            buttonExtern.Caption = Tr.Translate(AlfaUIControlTexts.SUBMIT);
            buttonExtern.TabIndex = tabIndex++;
            AlfaMethod method1 = new AlfaMethod("OnSubmit", AlfaControlHandler.OnButtonClickMethodName);
            buttonExtern.Methods.Add(method1);
        }
    }
}
