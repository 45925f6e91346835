/*
 * Builds the customize-card popup. The view definition is an InstanceEditor that names the handler
 * class by assembly and full type name, with OnEnterView bound. It holds one top-docked, stacked
 * panel of controls, and each control binds a handler method by name to an event. Create wraps the
 * definition in an AlfaView, puts the presentation object and its object definition into the view
 * globals, and passes the view to the helper with a CSS class and a translated popup title.
 * MasterNames chain the grouping operation to the grouping columns and the columns to the filter,
 * so changing an upstream combo refreshes the one below it.
 */
namespace PrideRen.SubViews.PresObjButtonOpSubviews;

using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Infrastructure;

/// <summary>
/// Subview factory for the card settings popup. It depends on the session model source, the subview
/// helper and the view-model factory given to its constructor.
/// </summary>
internal class DataWorkbenchCustomizeCardSettingsSubviewFactory : IPresentationObjectButtonOperationSubviewFactory {

    private readonly IUserSessionModelSourceAccessor _msAccessor;
    private readonly SubviewFactoryHelper _svHelper;
    private readonly IViewModelFactory _viewModelFactory;

    public DataWorkbenchCustomizeCardSettingsSubviewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper, IViewModelFactory viewModelFactory) {
        _msAccessor = msAccessor;
        _svHelper = svHelper;
        _viewModelFactory = viewModelFactory;
    }

    /// <summary>
    /// The subview ID is built from the presentation object's ID with the suffix "ccard".
    /// </summary>
    public SubView Create(AlfaPresentationObject presentationObject) {
        var viewdef = new AlfaViewDef() {
            Name = DataWorkbenchCustomizeCardSettingsSubView.CustomizeCard,
            Type = AlfaViewDef.Types.InstanceEditor,
            AssemblyName = typeof(DataWorkbenchCustomizeCardSettingsSubViewHandler).Assembly.GetName().Name,
            AssemblyClass = typeof(DataWorkbenchCustomizeCardSettingsSubViewHandler).FullName
        };
        // Handler methods are bound by string. Each first argument must match a public method name
        // on the handler, and each second argument must match the event in that method's
        // AlfaMethod attribute.
        viewdef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));
        CreateControls(viewdef);

        var vw = new AlfaView(_msAccessor.UserModelSource, viewdef, _svHelper.CreateSubviewID(presentationObject.Id, "ccard"));
        // The handler's OnEnterView reads this key and casts the value back to
        // AlfaPresentationObject to find the workbench.
        vw.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = presentationObject;
        vw.Globals[DataWorkbenchCustomizeCardSettingsSubView.POObjectDef] = presentationObject.ObjectDef;
        return _svHelper.InitializeViewAndCreateSubview(vw,
            sw => { return new DataWorkbenchCustomizeCardSettingsSubView(sw, presentationObject, _viewModelFactory) { CssClass = "customize-card-popup" }; },
            Tr.Translate(AlfaUIControlTexts.UICRCARD_POPUPTITLE));

    }

    private void CreateControls(AlfaViewDef aView) {
        // Tab order follows creation order: template 0, title 1, description 2, color 3, operation
        // 4, columns 5, filter 6, checkbox 7, unit 8 and the accept button 9.
        int tabIndex = 0;
        CreateControls(aView, ref tabIndex);
        aView.PropagateDesignLightInfo();
    }


    private void CreateControls(AlfaViewDef aViewDef, ref int tabIndex) {

        var pan = new PanelDef();
        aViewDef.Controls.Add(pan);
        pan.StackedLayout = true;
        pan.Type = "Panel";
        pan.Name = "pan";
        pan.Dock = "Top";
        pan.Height = 60;

        var ctrlDef = new AlfaControlDef();
        pan.Controls.Add(ctrlDef);
        ctrlDef.Type = "ComboBox";
        ctrlDef.ValueType = AlfaValueType.String;
        ctrlDef.Name = DataWorkbenchCustomizeCardSettingsSubView.CardTemplateControlName;
        ctrlDef.Height = 22;
        ctrlDef.TabIndex = tabIndex++;
        ctrlDef.Left = 10;
        ctrlDef.Top = 10;
        ctrlDef.Caption = Tr.Translate(AlfaUIControlTexts.DW_POPUP_CARDTEMPLATE);
        ctrlDef.AutoSize = true;
        // Fills the template combo from the card widgets and preselects the saved template.
        var prop = new AlfaMethod("OnGetCardTemplates", "OnGetControlData");
        ctrlDef.Methods.Add(prop);

        ctrlDef = new AlfaControlDef();
        pan.Controls.Add(ctrlDef);
        ctrlDef.Type = "Edit";
        ctrlDef.ValueType = AlfaValueType.String;
        ctrlDef.Name = DataWorkbenchCustomizeCardSettingsSubView.CardTitleControlName;
        ctrlDef.Height = 22;
        ctrlDef.TabIndex = tabIndex++;
        ctrlDef.Left = 10;
        ctrlDef.Top = 40;
        ctrlDef.Caption = Tr.Translate(AlfaUIControlTexts.Title);
        ctrlDef.AutoSize = true;

        ctrlDef = new AlfaControlDef();
        pan.Controls.Add(ctrlDef);
        ctrlDef.Type = "Memo";
        ctrlDef.Name = DataWorkbenchCustomizeCardSettingsSubView.CardDescriptionControlName;
        ctrlDef.Height = 80;
        ctrlDef.ValueType = AlfaValueType.Text;
        ctrlDef.TabIndex = tabIndex++;
        ctrlDef.Left = 10;
        ctrlDef.Top = 70;
        ctrlDef.Caption = Tr.Translate(AlfaUIControlTexts.Description);
        ctrlDef.AutoSize = false;

        // Card Colors - Theme

        ctrlDef = new AlfaControlDef();
        pan.Controls.Add(ctrlDef);
        ctrlDef.Type = "ComboBox";
        ctrlDef.Name = DataWorkbenchCustomizeCardSettingsSubView.CardUIItem;
        ctrlDef.Height = 22;
        ctrlDef.ValueType = AlfaValueType.String;
        ctrlDef.TabIndex = tabIndex++;
        ctrlDef.Left = 10;
        ctrlDef.Top = 180;
        ctrlDef.Caption = Tr.Translate(AlfaUIControlTexts.COLOR);
        ctrlDef.AutoSize = true;
        // Binds the handler method named OnGetControlData, which fills the UI item list. Its name
        // happens to equal the event name.
        prop = new AlfaMethod("OnGetControlData", "OnGetControlData");
        ctrlDef.Methods.Add(prop);

        // Card Grouping Operation

        ctrlDef = new AlfaControlDef();
        pan.Controls.Add(ctrlDef);
        ctrlDef.Type = "ComboBox";
        ctrlDef.Name = DataWorkbenchCustomizeCardSettingsSubView.CardGroupingOperation;
        ctrlDef.Height = 22;
        ctrlDef.TabIndex = tabIndex++;
        ctrlDef.Left = 10;
        ctrlDef.Top = 230;
        ctrlDef.Caption = Tr.Translate(AlfaUIControlTexts.DW_POPUP_CARDGROUPINGOPERATION);
        ctrlDef.AutoSize = true;
        // Submit posts the view when the operation changes, which lets the columns combo, its
        // dependent, refresh with the Count-specific column set.
        ctrlDef.Submit = true;
        prop = new AlfaMethod("OnGetCardGroupingOperation", "OnGetControlData");
        ctrlDef.Methods.Add(prop);

        ctrlDef = new AlfaControlDef();
        pan.Controls.Add(ctrlDef);
        ctrlDef.Type = "ComboBox";
        ctrlDef.Name = DataWorkbenchCustomizeCardSettingsSubView.CardGroupingCols;
        ctrlDef.Height = 22;
        ctrlDef.TabIndex = tabIndex++;
        ctrlDef.Left = 10;
        ctrlDef.Top = 260;
        ctrlDef.Caption = Tr.Translate(AlfaUIControlTexts.Properties);
        ctrlDef.AutoSize = true;
        ctrlDef.Submit = true;
        prop = new AlfaMethod("OnGetCardGroupingCols", "OnGetControlData");
        ctrlDef.Methods.Add(prop);
        // The columns combo depends on the operation combo. OnGetCardGroupingCols reads the
        // operation's selection through GetControlValue.
        ctrlDef.MasterNames = new AlfaStrArray(DataWorkbenchCustomizeCardSettingsSubView.CardGroupingOperation);

        ctrlDef = new AlfaControlDef();
        pan.Controls.Add(ctrlDef);
        // Checked combo allowing several selections, matching SubmitControls, which stores every
        // selected index into GroupFilter.
        ctrlDef.Type = "CheckedComboBox";
        ctrlDef.Name = DataWorkbenchCustomizeCardSettingsSubView.CardGroupingFilter;
        ctrlDef.Height = 22;
        ctrlDef.TabIndex = tabIndex++;
        ctrlDef.Left = 10;
        ctrlDef.Top = 270;
        ctrlDef.Caption = Tr.Translate(AlfaUIControlTexts.DW_POPUP_CARDGROUPINGFILTER);
        ctrlDef.AutoSize = true;
        prop = new AlfaMethod("OnGetCardGroupingFilter", "OnGetControlData");
        ctrlDef.Methods.Add(prop);
        // The filter refreshes when the chosen column changes. It is filled only for Count over an
        // enum-typed property.
        ctrlDef.MasterNames = new AlfaStrArray(DataWorkbenchCustomizeCardSettingsSubView.CardGroupingCols);

        // Card Unit
        ctrlDef = new AlfaControlDef();
        pan.Controls.Add(ctrlDef);
        ctrlDef.Type = "CheckBox";
        ctrlDef.Name = DataWorkbenchCustomizeCardSettingsSubView.CardUseDefaultCurrencyAsUnitControlName;
        ctrlDef.Height = 22;
        ctrlDef.ValueType = AlfaValueType.Boolean;
        ctrlDef.TabIndex = tabIndex++;
        ctrlDef.Left = 10;
        ctrlDef.Top = 290;
        // Submit on the checkbox, together with RefreshOnSubmit on the unit combo, makes
        // OnGetCardUnit run again and enable or disable the unit list.
        ctrlDef.Submit = true;
        ctrlDef.Caption = Tr.Translate(AlfaUIControlTexts.DW_POPUP_USEDEFAULTCURRENCYASMEASUREMENTUNIT);

        ctrlDef = new AlfaControlDef();
        pan.Controls.Add(ctrlDef);
        ctrlDef.Type = "ComboBox";
        ctrlDef.Name = DataWorkbenchCustomizeCardSettingsSubView.CardUnitControlName;
        ctrlDef.Height = 22;
        // Reference value type, matching unit rows that carry an AlfaReference built from REFSTR.
        ctrlDef.ValueType = AlfaValueType.Reference;
        ctrlDef.TabIndex = tabIndex++;
        ctrlDef.Left = 10;
        ctrlDef.Top = 310;
        ctrlDef.RefreshOnSubmit = true;
        ctrlDef.Caption = Tr.Translate(AlfaUIControlTexts.UNIT);
        prop = new AlfaMethod("OnGetCardUnit", "OnGetControlData");
        ctrlDef.Methods.Add(prop);
        ctrlDef.AutoSize = false;

        ctrlDef = new AlfaControlDef();
        pan.Controls.Add(ctrlDef);
        ctrlDef.Type = "Button";
        ctrlDef.Name = "btn";
        ctrlDef.Submit = true;
        ctrlDef.Top = 180;
        ctrlDef.Left = 0;
        ctrlDef.Height = 20;
        ctrlDef.AutoSize = true;
        ctrlDef.Caption = Tr.Translate(AlfaUIControlTexts.ACCEPT);
        ctrlDef.TabIndex = tabIndex++;
        // Clicking Accept runs OnSubmit, which calls SubmitControls.
        AlfaMethod ctrlMethod = new AlfaMethod("OnSubmit", "OnButtonClick");
        ctrlDef.Methods.Add(ctrlMethod);
    }
}
