/*
 * Builds, entirely in code, an instance editor view for editing a content area page: a panel
 * holding a page caption edit box and a Save submit button. EditPageOfContentAreaSubviewHandler is
 * named as the view's handler class. Create defines the view and, when the presentation object is
 * a profile, prefills the caption from the selected tab. It then seeds the view globals,
 * initializes the view without fetching data, and wraps it in a registered
 * EditPageOfContentAreaSubview placed in the main content area.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.ContentArea;
using PrideRen.Html;
using PrideRen.Infrastructure;
using MibeNor;
using System;
using System.Globalization;
using System.Linq;

namespace PrideRen
{
    /// <summary>
    /// Summary description for EditPageOfContentAreaSubviewFactory.
    /// </summary>
    internal partial class EditPageOfContentAreaSubviewFactory : AlfaPresentationObjectSubViewFactory
    {
        private AlfaViewDef viewDef;
        /// <summary>
        /// Holds the object view of the profile from the latest Create call; it is left unchanged
        /// when po is not an AlfaPresentationProfile.
        /// </summary>
        private AlfaObjectView caObjectView;

        public EditPageOfContentAreaSubviewFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper) : base(aPmAccessor, presentationHelper)
        {
            
        }

        public override SubView Create(AlfaPresentationObject po)
        {
            viewDef = new AlfaViewDef();
            viewDef.Name = "EditPage";
            viewDef.Type = AlfaViewDef.Types.InstanceEditor;
            CreateControls(viewDef);
            // The view id is the definition name plus "_EditPage", giving "EditPage_EditPage".
            AlfaView view = new AlfaView(pm.ModelSource, viewDef, viewDef.Name + "_EditPage");
            if (po is AlfaPresentationProfile caPo)
            {
                caObjectView = caPo.ObjectView;
                // Any non-null "is_page_new" global makes the caption start empty. Otherwise the
                // caption is taken from the selected tab button, and it is null when there is no
                // object view or no selected button.
                object currPageCreation = caPo.ObjectView.View.Globals["is_page_new"];
                string cap = currPageCreation != null ? "" : caObjectView?.TabRoot.GetSelectedButton()?.Caption;
                // CreateControls always adds a control named PageCaption, so this lookup finds it.
                view.TraverseControls().FirstOrDefault(c => c.Name == EditPageOfContentAreaSubview.PageCaption).Data = cap;
            }
            view.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po;
            view.Globals[EditPageOfContentAreaSubview.POObjectDef] = (po).ObjectDef;
            view.InitWithoutGetData();
            view.CompleteInit();
            SubView sv = new EditPageOfContentAreaSubview(view, _presentationHelper, po);
            RegisterSubView(sv);
            sv.Caption = AlfaCore.Tr.Translate(AlfaUIControlTexts.CaPo_ContentArea_Tab_CAPO.GetDescription());
            sv.Position = ((System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft) ? PositionType.Left : PositionType.Right);
            sv.Boundary = Boundaries.MainContent;
            return sv;
        }

        private void CreateControls(AlfaViewDef aView)
        {
            // Names the handler assembly and class for the view, and registers OnEnterView as its
            // enter-view trigger method.
            aView.AssemblyName = typeof(EditPageOfContentAreaSubviewHandler).Assembly.GetName().Name;
            aView.AssemblyClass = typeof(EditPageOfContentAreaSubviewHandler).FullName;
            var m = new AlfaMethod(InternalCvTriggerMethodTypes.OnEnterView.ToString(), "OnEnterView");
            aView.Methods.Add(m);
            int tabIndex = 0;

            // tabIndex starts at 0, so the caption edit gets tab index 0 and the Save button gets
            // 1.
            CreateControls(aView, ref tabIndex);
            aView.PropagateDesignLightInfo();
        }

        private void CreateControls(AlfaViewDef aViewDef, ref int tabIndex)
        { 
            PanelDef panel = new PanelDef();
            aViewDef.Controls.Add(panel);
            panel.StackedLayout = true;
            panel.Type = "Panel";
            panel.Name = InternalPanelControlNames.pan.ToString();
            panel.Dock = DockingStyle.Top.ToString();
            panel.Height = 60;
            AlfaControlDef ceMain = new AlfaControlDef();
            panel.Controls.Add(ceMain);

            ceMain.Type = "Edit";
            ceMain.ValueType = AlfaValueType.String;
            ceMain.Name = EditPageOfContentAreaSubview.PageCaption;
            ceMain.Height = 22;
            ceMain.TabIndex = tabIndex++;
            ceMain.Left = 10;
            ceMain.Top = 10;
            ceMain.Caption = Tr.Translate(AlfaUIControlTexts.CaPo_ContentArea_CAPOCaption);
            ceMain.AutoSize = true;

            AlfaControlDef pbSubmit = new AlfaControlDef();
            panel.Controls.Add(pbSubmit);

            pbSubmit.Type = "Button";
            pbSubmit.Name = InternalButtonControlNames.btn.ToString();
            pbSubmit.Submit = true;
            pbSubmit.Top = 180;
            pbSubmit.Left = 0;
            pbSubmit.Height = 20;
            pbSubmit.AutoSize = true;
            pbSubmit.Caption = Tr.Translate(AlfaUIControlTexts.Save);
            pbSubmit.TabIndex = tabIndex++;

            // Submitting the button fires OnButtonClick through the OnSubmit trigger.
            AlfaMethod cb = new AlfaMethod(InputControlTriggerMethodTypes.OnSubmit.ToString(), "OnButtonClick");
            pbSubmit.Methods.Add(cb);
        }
    }
}
