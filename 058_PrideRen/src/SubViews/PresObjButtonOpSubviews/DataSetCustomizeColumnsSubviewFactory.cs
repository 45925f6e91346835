/*
 * Builds a popup subview for choosing which data set columns are shown, entirely in code rather
 * than from a stored view def. Create assembles a view def bound to
 * DataSetCustomizeColumnsSubViewHandler and adds a top button panel and a fill list through
 * CreateControls. It then wraps the def in a view tied to the presentation object and hands it to
 * SubviewFactoryHelper to produce a DataSetCustomizeColumnsSubView. The tab index counter is
 * threaded by reference through the control builders, so the button takes 0 and the list takes 1.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using yWorks.Layout;
using static QuanoLix.AlfaUserDefinitionKeys.AlfaPresentationObjectConst_UserDefinitionKeys;

namespace PrideRen.SubViews.PresObjButtonOpSubviews;

internal class DataSetCustomizeColumnsSubviewFactory : IPresentationObjectButtonOperationSubviewFactory
{
    private readonly IUserSessionModelSourceAccessor _msAccessor;
    private readonly SubviewFactoryHelper _svHelper;
    private readonly IViewModelFactory _viewModelFactory;

    public DataSetCustomizeColumnsSubviewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper, IViewModelFactory viewModelFactory)
    {
        _msAccessor = msAccessor;
        _svHelper = svHelper;
        _viewModelFactory = viewModelFactory;
    }

    /// <summary>
    /// Each call builds a new def and view, and the subview ID is derived from the presentation
    /// object's Id plus the "dsccols" suffix.
    /// </summary>
    public SubView Create(AlfaPresentationObject presentationObject)
    {
        AlfaViewDef popupDef = new AlfaViewDef()
        {
            Name = DataSetCustomizeColumnsSubView.CustomizeDataSetColumns,
            Type = AlfaViewDef.Types.InstanceEditor,
            AssemblyName = typeof(DataSetCustomizeColumnsSubViewHandler).Assembly.GetName().Name!,
            AssemblyClass = typeof(DataSetCustomizeColumnsSubViewHandler).FullName!,
        };

        // Registers OnEnterView on the def, so the handler class named above receives the
        // view-entry call.
        popupDef.Methods.Add(new AlfaMethod(nameof(ISerializableViewHandler.OnEnterView), nameof(IViewHandler.OnEnterView)));

        // Controls must be on the def before the AlfaView is built from it below.
        CreateControls(popupDef);

        AlfaView popupView = new AlfaView(_msAccessor.UserModelSource, popupDef, _svHelper.CreateSubviewID(presentationObject.Id, "dsccols"));
        // Stores the presentation object and its object def in the view's globals, so code running
        // in the view can reach them by these keys.
        popupView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = presentationObject;
        popupView.Globals[DataSetCustomizeColumnsSubView.POObjectDef] = presentationObject.ObjectDef;

        var subview = _svHelper.InitializeViewAndCreateSubview(
            popupView,
            vw => new DataSetCustomizeColumnsSubView(vw, presentationObject, _viewModelFactory) { CssClass = "customize-columns-popup" },
            Tr.Translate(AlfaUIControlTexts.CustomizeColums));

        // The sub-caption is set on the view only after the helper has initialized it and produced
        // the subview.
        popupView.SubCaption = Tr.Translate(AlfaUIControlTexts.SelectedColumnsAndOrder.GetDescription());

        return subview;
    }

    /// <summary>
    /// Builds the controls in a fixed order: the button panel, then the list, then the design-info
    /// propagation, which runs once both exist.
    /// </summary>
    private void CreateControls(AlfaViewDef aView)
    {
        int tabIndex = 0;

        // Passing tabIndex by reference lets each builder consume the next index: the button gets
        // 0 and the list gets 1.
        CreateButtonPanel(aView, ref tabIndex);

        CreateList(aView, ref tabIndex);

        aView.PropagateDesignLightInfo();
    }

    private void CreateButtonPanel(AlfaViewDef aViewDef, ref int tabIndex)
    {
        PanelDef panel1 = new PanelDef();
        aViewDef.Controls.Add(panel1);
        panel1.StackedLayout = true;
        panel1.Type = nameof(AlfaControlDef.ControlTypes.Panel);
        panel1.Name = "pan";
        panel1.Dock = nameof(AlfaControlDef.DockStyle.Top);
        // The panel is docked to the top with height 60, and the button inside it sits at top 20
        // with height 20.
        panel1.Height = 60;

        AlfaControlDef btn = new AlfaControlDef();
        panel1.Controls.Add(btn);

        btn.Type = nameof(AlfaControlDef.ControlTypes.Button);
        btn.Name = "btn";
        // Submit is set, so clicking posts the view; together with the list's RefreshOnSubmit,
        // this reloads the list after an update.
        btn.Submit = true;
        btn.Top = 20;
        btn.Left = 0;
        btn.Height = 20;
        btn.AutoSize = true;
        btn.Caption = Tr.Translate("Update");
        btn.TabIndex = tabIndex++;

        // Maps the def's OnSubmit to the control's OnButtonClick, so the button click drives the
        // submit.
        AlfaMethod buttonClickMethod = new AlfaMethod(nameof(IDef.OnSubmit), nameof(Control.OnButtonClick));
        btn.Methods.Add(buttonClickMethod);
    }

    private void CreateList(AlfaViewDef aViewDef, ref int tabIndex)
    {
        AlfaControlDef list = new GenericListDef();
        aViewDef.Controls.Add(list);
        // The list's name comes from a constant on DataSetCustomizeColumnsSubView, so the subview
        // can look the control up by the same name.
        list.Name = DataSetCustomizeColumnsSubView.ListControlName;
        list.Dock = nameof(AlfaControlDef.DockStyle.Fill);
        list.RefreshOnSubmit = true;
        list.TabIndex = tabIndex++;
    }
}
