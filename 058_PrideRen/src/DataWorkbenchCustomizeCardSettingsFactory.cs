/*
 * Builds the customize-card side panel in code instead of loading a stored view def. Create makes
 * a fresh InstanceEditor view def and fills it through the two CreateControls overloads. It stores
 * the presentation object and its ObjectDef in the view's Globals, initializes the view, then
 * wraps and registers the subview. The first overload binds the def to
 * DataWorkbenchCustomizeCardSettingsSubViewHandler and adds an OnEnterView method. The second lays
 * out every control in one panel, where combo boxes fill their items from handler methods
 * answering OnGetControlData. MasterNames chain grouping operation to grouping column to grouping
 * filter.
 */
using PrideRen.SubViews.PresObjButtonOpSubviews;
using QuanoLix;
using AlfaCore;
using PrideRen.ContentArea;

namespace PrideRen
{
    internal class DataWorkbenchCustomizeCardSettingsFactory : AlfaPresentationObjectSubViewFactory
    {
        private AlfaViewDef viewDef;
        public DataWorkbenchCustomizeCardSettingsFactory(PrideRen.Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper) : base(aPmAccessor, presentationHelper)
        { }

        public override SubView Create(AlfaPresentationObject po)
        {
            // A new def is built on every call, so the viewDef field only holds the most recent
            // one.
            viewDef = new AlfaViewDef();
            viewDef.Name = DataWorkbenchCustomizeCardSettingsSubView.CustomizeCard;
            viewDef.Type = AlfaViewDef.Types.InstanceEditor;
            CreateControls(viewDef);
            AlfaView view = new AlfaView(pm.ModelSource, viewDef, GetViewId(po, "ccard"));
            view.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po;
            // Besides the presentation object, its ObjectDef is put in Globals under the subview's
            // POObjectDef key, so it is reachable from the view without going through the object.
            view.Globals[DataWorkbenchCustomizeCardSettingsSubView.POObjectDef] = po.ObjectDef;
            view.InitWithoutGetData();
            view.CompleteInit();
            SubView subView = new DataWorkbenchCustomizeCardSettingsSubView(view);
            RegisterSubView(subView);
            // The caption comes from the description of the BtnPersCustomize text, translated,
            // rather than from the view def, which has none set.
            subView.Caption = Tr.Translate(AlfaUIControlTexts.BtnPersCustomize.GetDescription());
            subView.Position = System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.Left : PositionType.Right;
            subView.Boundary = Boundaries.MainContent;
            // The CSS class gives this popup its own styling hook on the page.
            subView.CssClass = "customize-card-popup";
            return subView;
        }

        private void CreateControls(AlfaViewDef aView)
        {
            // The handler is named by assembly name and full class name, both read from the type
            // itself, so they track a rename or a move.
            aView.AssemblyName = typeof(DataWorkbenchCustomizeCardSettingsSubViewHandler).Assembly.GetName().Name;
            aView.AssemblyClass = typeof(DataWorkbenchCustomizeCardSettingsSubViewHandler).FullName;
            AlfaMethod methodOnEnterView = new AlfaMethod("OnEnterView", "OnEnterView");
            aView.Methods.Add(methodOnEnterView);
            // tabIndex starts at 0 and is post-incremented by each control, so the template combo
            // gets 0, the title 1, and so on to the OK button at 9, leaving tabIndex at 10.
            int tabIndex = 0;
            CreateControls(aView, ref tabIndex);
            // This runs only after every control has been added to the def.
            aView.PropagateDesignLightInfo();
        }
        /// <summary>
        /// All controls go into one stacked top panel. The first argument of each TorlafenMethod
        /// names the handler method; the second names the event it answers.
        /// </summary>
        private void CreateControls(AlfaViewDef aViewDef, ref int tabIndex)
        {
            // The panel is docked to the top and stacks its children, and every control below is
            // added to it rather than to the view def directly.
            PanelDef pan = new PanelDef();
            aViewDef.Controls.Add(pan);
            pan.StackedLayout = true;
            pan.Type = "Panel";
            pan.Name = "pan";
            pan.Dock = "Top";
            pan.Height = 60;

            AlfaControlDef control = new AlfaControlDef();
            pan.Controls.Add(control);
            control.Type = "ComboBox";
            control.ValueType = AlfaValueType.String;
            control.Name = DataWorkbenchCustomizeCardSettingsSubView.CardTemplateControlName;
            control.Height = 22;
            control.TabIndex = tabIndex++;
            control.Left = 10;
            control.Top = 10;
            control.Caption = Tr.Translate(AlfaUIControlTexts.SCPreview_CardTemplate);
            control.AutoSize = true;
            // The template combo gets its items from OnGetCardTemplates, bound to the
            // OnGetControlData event.
            AlfaMethod method = new AlfaMethod("OnGetCardTemplates", "OnGetControlData");
            control.Methods.Add(method);

            control = new AlfaControlDef();
            pan.Controls.Add(control);
            control.Type = "Edit";
            control.ValueType = AlfaValueType.String;
            control.Name = DataWorkbenchCustomizeCardSettingsSubView.CardTitleControlName;
            control.Height = 22;
            control.TabIndex = tabIndex++;
            control.Left = 10;
            control.Top = 40;
            control.Caption = Tr.Translate(AlfaUIControlTexts.FormMain_AlarmTitle);
            control.AutoSize = true;

            control = new AlfaControlDef();
            pan.Controls.Add(control);
            control.Type = "Memo";
            control.Name = DataWorkbenchCustomizeCardSettingsSubView.CardDescriptionControlName;
            control.Height = 80;
            // Unlike the single-line fields, the memo holds Text and keeps its fixed height of 80
            // with AutoSize off, spanning Top 70 to 150 before the next control at 180.
            control.ValueType = AlfaValueType.Text;
            control.TabIndex = tabIndex++;
            control.Left = 10;
            control.Top = 70;
            control.Caption = Tr.Translate(AlfaUIControlTexts.FormLoginSettings_Description);
            control.AutoSize = false;

            control = new AlfaControlDef();
            pan.Controls.Add(control);
            control.Type = "ComboBox";
            control.Name = DataWorkbenchCustomizeCardSettingsSubView.CardUIItem;
            control.Height = 22;
            control.ValueType = AlfaValueType.String;
            control.TabIndex = tabIndex++;
            control.Left = 10;
            control.Top = 180;
            control.Caption = Tr.Translate(AlfaUIControlTexts.FormUsersEdit_UIItem);
            control.AutoSize = true;
            // Here the handler method has the same name as the event it answers.
            method = new AlfaMethod("OnGetControlData", "OnGetControlData");
            control.Methods.Add(method);

            control = new AlfaControlDef();
            pan.Controls.Add(control);
            control.Type = "ComboBox";
            control.Name = DataWorkbenchCustomizeCardSettingsSubView.CardGroupingOperation;
            control.Height = 22;
            control.TabIndex = tabIndex++;
            control.Left = 10;
            control.Top = 230;
            control.Caption = Tr.Translate(AlfaUIControlTexts.FormDashSettings_TypeOfAction);
            control.AutoSize = true;
            // Submit is set so a change of operation is sent back, which the grouping-column combo
            // depends on through its MasterNames.
            control.Submit = true;
            method = new AlfaMethod("OnGetCardGroupingOperation", "OnGetControlData");
            control.Methods.Add(method);

            control = new AlfaControlDef();
            pan.Controls.Add(control);
            control.Type = "ComboBox";
            control.Name = DataWorkbenchCustomizeCardSettingsSubView.CardGroupingCols;
            control.Height = 22;
            control.TabIndex = tabIndex++;
            control.Left = 10;
            control.Top = 260;
            control.Caption = Tr.Translate(AlfaUIControlTexts.FormAlarmsSettings_Column);
            control.AutoSize = true;
            control.Submit = true;
            method = new AlfaMethod("OnGetCardGroupingCols", "OnGetControlData");
            control.Methods.Add(method);
            // Naming the operation combo as master ties this column list to the chosen operation.
            control.MasterNames = new AlfaStrArray(DataWorkbenchCustomizeCardSettingsSubView.CardGroupingOperation);

            control = new AlfaControlDef();
            pan.Controls.Add(control);
            // A checked combo lets several filter values be picked at once, and it has no
            // ValueType set, unlike most controls here.
            control.Type = "CheckedComboBox";
            control.Name = DataWorkbenchCustomizeCardSettingsSubView.CardGroupingFilter;
            control.Height = 22;
            control.TabIndex = tabIndex++;
            control.Left = 10;
            control.Top = 270;
            control.Caption = Tr.Translate(AlfaUIControlTexts.FormAlarmsSettings_Filter);
            control.AutoSize = true;
            method = new AlfaMethod("OnGetCardGroupingFilter", "OnGetControlData");
            control.Methods.Add(method);
            // The filter list in turn depends on the chosen grouping column, ending the operation,
            // column, filter chain.
            control.MasterNames = new AlfaStrArray(DataWorkbenchCustomizeCardSettingsSubView.CardGroupingCols);

            control = new AlfaControlDef();
            pan.Controls.Add(control);
            control.Type = "CheckBox";
            control.Name = DataWorkbenchCustomizeCardSettingsSubView.CardUseDefaultCurrencyAsUnitControlName;
            control.Height = 22;
            control.ValueType = AlfaValueType.Boolean;
            control.TabIndex = tabIndex++;
            control.Left = 10;
            control.Top = 290;
            // The check box submits on change, so the unit combo below can react through its
            // RefreshOnSubmit setting.
            control.Submit = true;
            control.Caption = Tr.Translate(AlfaUIControlTexts.SCPreview_DefaultCurrencyAsUnit);

            control = new AlfaControlDef();
            pan.Controls.Add(control);
            control.Type = "ComboBox";
            control.Name = DataWorkbenchCustomizeCardSettingsSubView.CardUnitControlName;
            control.Height = 22;
            control.ValueType = AlfaValueType.String;
            control.TabIndex = tabIndex++;
            control.Left = 10;
            control.Top = 310;
            // RefreshOnSubmit is set so this combo is refreshed after a submit, such as one from
            // the currency check box above.
            control.RefreshOnSubmit = true;
            control.Caption = Tr.Translate(AlfaUIControlTexts.FormUsersEdit_Unit);
            method = new AlfaMethod("OnGetCardUnit", "OnGetControlData");
            control.Methods.Add(method);
            control.AutoSize = false;


            AlfaControlDef btn = new AlfaControlDef();
            pan.Controls.Add(btn);
            btn.Type = "Button";
            btn.Name = "btn";
            btn.Submit = true;
            btn.Top = 180;
            btn.Left = 0;
            btn.Height = 20;
            btn.AutoSize = true;
            btn.Caption = Tr.Translate(AlfaUIControlTexts.Button_OkText);
            btn.TabIndex = tabIndex++;
            // Clicking OK submits the form and calls the handler's OnSubmit through the
            // OnButtonClick event.
            AlfaMethod method2 = new AlfaMethod("OnSubmit", "OnButtonClick");
            btn.Methods.Add(method2);
        }
    }
}
