/*
 * Builds a small input view in code: a top-docked panel with a page caption text box and an OK
 * submit button. Create fills a fresh view definition through CreateControls, which names the
 * handler type, adds the enter-view method and then the controls. Create then wraps the definition
 * in a live view bound to the presentation object and returns it as a registered subview placed
 * beside the main content. The presentation object and its object definition go into the view
 * globals before the view is initialised.
 */
using System.Globalization;
using QuanoLix;
using AlfaCore;
using PrideRen.ContentArea;
using PrideRen.Infrastructure;

namespace PrideRen;
internal partial class AddPageToContentAreaSubviewFactory : AlfaPresentationObjectSubViewFactory
{
    AlfaViewDef? viewDef;
    public AddPageToContentAreaSubviewFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper) : base(aPmAccessor, presentationHelper)
    { }
    public override SubView Create(AlfaPresentationObject po)
    {
        // The field is overwritten on each Create call, so it always holds the definition built
        // most recently.
        viewDef = new AlfaViewDef();
        viewDef.Name = "AddPage";
        viewDef.Type = AlfaViewDef.Types.GraphicView;

        CreateControls(viewDef);

        // The view key is the definition name plus a suffix, here "AddPage_AddPage".
        var view = new AlfaView(pm.ModelSource, viewDef, viewDef.Name + "_AddPage");
        view.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po;
        view.Globals[AddPageToContentAreaSubview.POObjectDef] = po.ObjectDef;
        // Both initialisation steps run only after the globals above are set.
        view.InitWithoutGetData();
        view.CompleteInit();

        SubView subView = new AddPageToContentAreaSubview(view, _presentationHelper, po);
        RegisterSubView(subView);

        subView.Caption = Tr.Translate(AlfaUIControlTexts.AddNewPageCaption.GetDescription());
        // Right-to-left cultures put the panel on the left; all others put it on the right.
        subView.Position = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.Left : PositionType.Right;
        subView.Boundary = Boundaries.MainContent;

        return subView;
    }
    void CreateControls(AlfaViewDef aView)
    {
        // The handler is named by assembly name and full type name strings rather than by a type
        // reference.
        aView.AssemblyName = typeof(AddPageToContentAreaSubviewHandler).Assembly.GetName().Name;
        aView.AssemblyClass = typeof(AddPageToContentAreaSubviewHandler).FullName;

        AlfaMethod method = new(AlfaObjectHandler.ONENTERVIEW,
            AlfaObjectHandler.ONENTERVIEW);
        aView.Methods.Add(method);

        // The counter is passed by reference, so each control takes the next value: text box 0,
        // button 1.
        int tabIndex = 0;
        CreateControls(aView, ref tabIndex);
        // Called last, once the whole control tree has been added.
        aView.PropagateDesignLightInfo();
    }
    void CreateControls(AlfaViewDef aViewDef, ref int tabIndex)
    {
        PanelDef pan1 = new PanelDef();
        aViewDef.Controls.Add(pan1);

        pan1.StackedLayout = true;
        pan1.Type = "Panel";
        pan1.Name = "pan";
        pan1.Dock = "Top";
        pan1.Height = 60;

        AlfaControlDef ctlTextBox = new AlfaControlDef();
        pan1.Controls.Add(ctlTextBox);
        ctlTextBox.Type = "Edit";
        ctlTextBox.ValueType = AlfaValueType.String;
        // The control name is a constant shared with AddPageToContentAreaSubview, which ties this
        // field to that class.
        ctlTextBox.Name = AddPageToContentAreaSubview.PageCaption;
        ctlTextBox.Height = 22;
        ctlTextBox.TabIndex = tabIndex++;
        ctlTextBox.Left = 10;
        ctlTextBox.Top = 10;
        ctlTextBox.Caption = Tr.Translate(AlfaUIControlTexts.PageCaption);
        ctlTextBox.AutoSize = true;

        AlfaControlDef ctlButton = new AlfaControlDef();
        pan1.Controls.Add(ctlButton);

        ctlButton.Type = "Button";
        ctlButton.Name = "btn";
        ctlButton.Submit = true;
        ctlButton.Top = 180;
        ctlButton.Left = 0;
        ctlButton.Height = 20;
        ctlButton.AutoSize = true;
        ctlButton.Caption = Tr.Translate(AlfaUIControlTexts.btnOk);
        ctlButton.TabIndex = tabIndex++;

        // Wires the button's submit event to the UiOnButtonClick method.
        AlfaMethod method = new(AlfaObjectHandler.ONSUBMIT,
            AlfaMethod.UiOnButtonClick);
        ctlButton.Methods.Add(method);
    }
}
