/*
 * Builds a picker view in code: a top-docked panel with an Update submit button and an item-type
 * combo box, and below it a list docked to fill the rest. Create fills a fresh view definition
 * through CreateControls, which names the handler type, adds the enter-view method and then calls
 * CreateButtonPanel and CreateList in that order. Both builders share one tab counter. Control
 * names come from ContentAreaAddContentSubView constants. Create then wraps the definition in a
 * live view and puts the presentation object and its object definition in the globals. It returns
 * the view as a registered subview beside the main content, styled with a CSS class.
 */
using System.Globalization;
using QuanoLix;
using AlfaCore;
using PrideRen.ContentArea;
using PrideRen.Infrastructure;

namespace PrideRen;

internal class ContentAreaAddContentFactory : AlfaPresentationObjectSubViewFactory
{
    public ContentAreaAddContentFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper) : base(aPmAccessor, presentationHelper)
    {
    }
    public override SubView Create(AlfaPresentationObject po)
    {
        _ = (string?)po.Globals[AlfaPresentationObjectSubView.ButtonOperation];

        AlfaViewDef viewDef = new();
        viewDef.Name = ContentAreaAddContentSubView.AreaAddContentRepositoryItem;
        viewDef.Type = AlfaViewDef.Types.GraphicView;
        CreateControls(viewDef);

        // Name and suffix are the same constant, so the key is that name twice, joined by an
        // underscore.
        var view = new AlfaView(pm.ModelSource, viewDef, $"{viewDef.Name}_{ContentAreaAddContentSubView.AreaAddContentRepositoryItem}");
        view.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po;
        view.Globals[ContentAreaAddContentSubView.POObjectDef] = po.ObjectDef;
        view.InitWithoutGetData();
        view.CompleteInit();

        // Unlike the add-page subview, this one is constructed without the presentation object;
        // the object reaches the view only through its globals.
        SubView subView = new ContentAreaAddContentSubView(view, _presentationHelper);
        RegisterSubView(subView);

        subView.Caption = Tr.Translate(AlfaUIControlTexts.CaptionContentAreaAddConetnt.GetDescription());
        // Right-to-left cultures put the panel on the left; all others put it on the right.
        subView.Position = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.Left : PositionType.Right;
        subView.Boundary = Boundaries.MainContent;
        subView.CssClass = "customize-columns-popup";

        return subView;
    }
    void CreateControls(AlfaViewDef aView)
    {
        aView.AssemblyName = typeof(ContentAreaAddContentSubViewHandler).Assembly.GetName().Name;
        aView.AssemblyClass = typeof(ContentAreaAddContentSubViewHandler).FullName;

        AlfaMethod method = new(AlfaObjectHandler.ONENTERVIEW,
            AlfaObjectHandler.ONENTERVIEW);
        aView.Methods.Add(method);

        // Tab order follows call order: button 0, combo box 1, list 2.
        int tabIndex = 0;
        CreateButtonPanel(aView, ref tabIndex);
        // The top-docked panel is added before the fill-docked list.
        CreateList(aView, ref tabIndex);

        aView.PropagateDesignLightInfo();
    }
    void CreateButtonPanel(AlfaViewDef aViewDef, ref int tabIndex)
    {
        PanelDef pan1 = new PanelDef();
        aViewDef.Controls.Add(pan1);

        pan1.StackedLayout = true;
        pan1.Type = "Panel";
        pan1.Name = "pan";
        pan1.Dock = "Top";
        pan1.Height = 60;
        pan1.Height = 120;

        AlfaControlDef ctlButton = new AlfaControlDef();
        pan1.Controls.Add(ctlButton);

        ctlButton.Type = "Button";
        ctlButton.Name = "btn";
        ctlButton.Submit = true;
        ctlButton.Top = 20;
        ctlButton.Left = 0;
        ctlButton.Height = 20;
        ctlButton.AutoSize = true;
        ctlButton.Caption = Tr.Translate("Update");
        ctlButton.TabIndex = tabIndex++;

        // Wires the button's submit event to UiOnButtonClick, and the default submit-button
        // placement is turned off for it.
        AlfaMethod method = new(AlfaObjectHandler.ONSUBMIT,
            AlfaMethod.UiOnButtonClick);
        ctlButton.Methods.Add(method);
        ctlButton.DefaultSubmitButtonPosition = false;

        AlfaControlDef ctlSearchByType = new AlfaControlDef();
        pan1.Controls.Add(ctlSearchByType);

        ctlSearchByType.Type = "ComboBox";
        // The name comes from a subview constant, and like the button the combo box is marked
        // Submit.
        ctlSearchByType.Name = ContentAreaAddContentSubView.CboControlName;
        ctlSearchByType.Submit = true;
        ctlSearchByType.Top = 60;
        ctlSearchByType.Left = 0;
        ctlSearchByType.Height = 20;
        ctlSearchByType.AutoSize = true;
        ctlSearchByType.Caption = Tr.Translate("Search by Item Type");
        ctlSearchByType.TabIndex = tabIndex++;

    }
    void CreateList(AlfaViewDef aViewDef, ref int tabIndex)
    {
        GenericListDef Lstucc = new GenericListDef();
        aViewDef.Controls.Add(Lstucc);

        // The list's name is a subview constant, and RefreshOnSubmit ties it to the submit
        // controls in the panel above.
        Lstucc.Name = ContentAreaAddContentSubView.ListControlName;
        Lstucc.Dock = "Fill";
        Lstucc.RefreshOnSubmit = true;
        Lstucc.ListOptions.SearchPlaceholderText = Tr.Translate("Search Content Item");
        Lstucc.TabIndex = tabIndex++;

        // List data is requested through ONGETLISTDATA, mapped to UiOnGetControlData.
        AlfaMethod method = new(AlfaObjectHandler.ONGETLISTDATA,
            AlfaMethod.UiOnGetControlData);
        Lstucc.Methods.Add(method);
    }
}
