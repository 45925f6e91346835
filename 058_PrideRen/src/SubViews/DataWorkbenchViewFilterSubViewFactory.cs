/*
 * Builds the filter dialog for a data workbench view. A new view definition bound to
 * DataWorkbenchViewFilterSubViewHandler holds a stacked panel containing a filter builder named fb
 * and an Update submit button. The parent view's first presentation object is stored in the new
 * view's Globals. The handler's submit reads it from there to push the builder's filter into the
 * workbench's client-side state and rescan that object.
 */
using PrideRen.Infrastructure;
using QuanoLix;
using AlfaCore;
using PrideRen.DataWorkbench;

namespace PrideRen.SubViews;

/// <summary>
/// SubView creator for a view filter dialog (opened from dwb).
/// </summary>
internal class DataWorkbenchViewFilterSubViewFactory : SubViewFactoryBase<AlfaView>
{
    public DataWorkbenchViewFilterSubViewFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
    {
    }

    public override SubView Create(AlfaView aView)
    {
        // Create the subview and register it.
        SubView subView = new DataWorkbenchViewFilterSubView(CreateViewForSubView(aView));
        RegisterSubView(subView);
        subView.Position = PositionType.RightBottom;
        subView.Boundary = Boundaries.MainContent;
        subView.Caption = Tr.Translate("Filter");
        // The width is given as a percentage string, and the user may resize the dialog.
        subView.Width = "30%";
        subView.ResizeEnabled = true;
        return subView;
    }

    private AlfaView CreateViewForSubView(AlfaView aView)
    {
        var viewDef = new AlfaViewDef
        {
            Caption = aView.Caption,
            Name = "FilterBuilder_view",
            Type = AlfaViewDef.Types.None,
            AssemblyName = typeof(DataWorkbenchViewFilterSubViewHandler).Assembly.GetName().Name,
            AssemblyClass = typeof(DataWorkbenchViewFilterSubViewHandler).FullName
        };
        // Pairs the enter-view name with itself; the handler's OnEnterView, registered for it, is
        // empty.
        var newMethod = new AlfaMethod(AlfaMethod.ON_ENTER_VIEW, AlfaMethod.ON_ENTER_VIEW);
        viewDef.Methods.Add(newMethod);
        viewDef.PropagateDesignLightInfo();

        AddControls(viewDef);

        // Create the view
        var view = new AlfaView(pm.ModelSource, viewDef, "dwb_filter_sub_view");
        // Assumes the parent view has a presentation object. The handler reaches the workbench
        // through this object's view OwnerTag, so without it the submit changes nothing.
        AlfaPresentationObject po = aView.GetFirstPresentationObject()!;
        view.Globals[DataWorkbenchViewFilterSubView.DataWorkbenchFilterSubViewPresentationObject] = po;

        // Initialize the view with the existing filter values.
        view.InitWithoutGetData();
        view.CompleteInit();
        // Carries over the parent's OwnerTag when it is an AlfaDataWorkbench, and null otherwise.
        view.ViewDef.OwnerTag = (aView.ViewDef.OwnerTag as AlfaDataWorkbench);
        return view;
    }

    private void AddControls(AlfaViewDef viewDef)
    {
        var pnlDef = new PanelDef
        {
            Type = AlfaUiTokens.I_PANEL,
            StackedLayout = true,
            Name = "pnl",
            Dock = AlfaUiTokens.DOCKTYPE_FILL,
        };

        var fbDef = new AlfaControlDef
        {
            Type = AlfaUiTokens.I_FILTERBUILDER,
            Name = "fb",
            TabIndex = 0
        };

        var btn = new AlfaControlDef
        {
            Type = AlfaUiTokens.I_BUTTON,
            Name = "btn",
            Submit = true,
            Caption = Tr.Translate(AlfaUIControlTexts.Update),
            TabIndex = 1
        };
        // Pairs ON_SUBMIT with ON_BUTTON_CLICK, the name under which the handler's OnSubmit is
        // registered; that method reads the fb control's Data as a JSON list.
        var newButtonMethod = new AlfaMethod(AlfaMethod.ON_SUBMIT, AlfaUiTokens.ON_BUTTON_CLICK);
        btn.Methods.Add(newButtonMethod);

        pnlDef.Controls.Add(fbDef);
        pnlDef.Controls.Add(btn);
        viewDef.Controls.Add(pnlDef);
    }
}
