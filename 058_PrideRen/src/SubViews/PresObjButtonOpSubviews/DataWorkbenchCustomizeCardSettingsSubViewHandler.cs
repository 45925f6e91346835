/*
 * Lets the user edit the settings of the data workbench's current card perspective in a popup.
 * OnEnterView sets the shared fields mainPo, dw and currentPerspective, and loads the title,
 * description and default-currency checkbox. The combo boxes get their rows and current selection
 * from the methods bound to OnGetControlData, and those methods read currentPerspective. The
 * grouping columns and grouping filter use GetControlValue to read the selection of the control
 * above them. SubmitControls writes every control back into the perspective, records the workbench
 * usage, drops the non-standard menu items of the main presentation object and refetches data for
 * its widget controls.
 */
namespace PrideRen.SubViews.PresObjButtonOpSubviews;

using System;
using System.Linq;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using AlfaCore.DataWorkbench;
using AlfaCore.DataWorkbench.DataWorkbenchCard;
using AlfaCore.UIThemes;
using AlfaCore.UIThemes.Models;

[AlfaClass("ViewHandler")]
public class DataWorkbenchCustomizeCardSettingsSubViewHandler : AlfaExecutable {
    /// <summary>
    /// Presentation object that opened the popup. OnEnterView reads it from the view globals, and
    /// the factory stores it there under the same key.
    /// </summary>
    PrideRen.AlfaPresentationObject mainPo;
    /// <summary>
    /// Workbench taken from the view definition's OwnerTag. It supplies the grouping columns,
    /// property lookups and usage data.
    /// </summary>
    PrideRen.DataWorkbench.AlfaDataWorkbench dw;
    /// <summary>
    /// Stays null when the current perspective is not a DataWorkbenchCardDef, because of the "as"
    /// cast. SubmitControls then returns without changing anything.
    /// </summary>
    DataWorkbenchCardDef? currentPerspective;

    /// <summary>
    /// Each control is optional. When FindControl returns null, the matching perspective property
    /// keeps its previous value.
    /// </summary>
    public void SubmitControls(IAlfaView aView) {
        if (currentPerspective == null) {
            return;
        }

        IAlfaControl? ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardTitleControlName);
        if (ctrl != null) {
            var val = ctrl.Data;
            currentPerspective.Caption = val;
        }

        ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardTemplateControlName);
        if (ctrl != null) {
            // Takes the "Name" datum of the first selected row. If nothing is selected, or the
            // value is undefined or not a string, CardTemplate is left unchanged.
            if (ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes != null) {
                var selectedIndexes = ctrl.DataSet.SelectedIndexes;
                if (selectedIndexes.Count > 0) {
                    int row = selectedIndexes[0];
                    var val = ctrl.DataSet.GetValue(row, "Name") as AlfaStrValue;
                    if (val != null && val.Defined()) {
                        currentPerspective.CardTemplate = val.Datum;
                    }
                }
            }
        }

        ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardDescriptionControlName);
        if (ctrl != null) {
            var val = ctrl.Data;
            currentPerspective.Description = val;
        }

        ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardUseDefaultCurrencyAsUnitControlName);
        if (ctrl != null) {
            // bool.Parse accepts only "True" or "False", in any case and with surrounding
            // whitespace. An empty or other string throws FormatException.
            var val = bool.Parse(ctrl.Data);
            currentPerspective.UseDefaultCurrencyAsMeasurementUnit = val;
        }

        ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardUnitControlName);
        if (ctrl != null) {
            // With no selected row, Unit becomes a new AlfaReference. Otherwise it takes the
            // selected row's Reference, which OnGetCardUnit built from the REFSTR column.
            var selectedRow = ((AlfaControl)ctrl).DataSet.GetFirstSelectedRow();
            var val = selectedRow == null
                ? new AlfaReference()
                : selectedRow.Reference;
            currentPerspective.Unit = val;
        }

        ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardUIItem);
        if (ctrl != null) {
            // Both fields are cleared first, so a value that FromDBValue cannot turn into a
            // qualified name leaves them empty rather than keeping the old item and group.
            currentPerspective.UIItem = "";
            currentPerspective.UIGroup = "";
            var uIItemQualifiedNameValue = UIItemQualifiedName.FromDBValue(ctrl.Data);
            if (uIItemQualifiedNameValue != null) {
                currentPerspective.UIItem = uIItemQualifiedNameValue.ItemName;
                currentPerspective.UIGroup = uIItemQualifiedNameValue.GroupName;
            }
        }

        ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardGroupingOperation);
        if (ctrl != null) {
            if (ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes != null) {
                var selectedIndexes = ctrl.DataSet.SelectedIndexes;
                if (selectedIndexes.Count > 0) {
                    int row = selectedIndexes[0];
                    var val = ctrl.DataSet.GetValue(row, "Name") as AlfaStrValue;
                    if (val != null && val.Defined()) {
                        DataWorkbenchCardDef.GroupingOperation aux;
                        // Enum.TryParse matches the member names that OnGetCardGroupingOperation
                        // wrote as row data. An unknown name leaves Operation unchanged.
                        if (Enum.TryParse(val.Datum, out aux)) {
                            currentPerspective.Operation = aux;
                        }
                    }
                }
            }
        }

        ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardGroupingCols);
        if (ctrl != null) {
            if (ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes != null) {
                var selectedIndexes = ctrl.DataSet.SelectedIndexes;
                if (selectedIndexes.Count > 0) {
                    int row = selectedIndexes[0];
                    var val = ctrl.DataSet.GetValue(row, "Name") as AlfaStrValue;
                    // The column type comes from the workbench's first visible property with this
                    // name under its stereotype. If there is no such property, the property name
                    // still changes but ColumnTypeForOperation keeps its old type.
                    if (val != null && val.Defined()) {
                        currentPerspective.PropertyNameForOperation = val.Datum;
                        var prop = dw.GetFirstVisibleProperty(val.Datum, dw.GetStereotype());
                        if (prop != null) {
                            currentPerspective.ColumnTypeForOperation = prop.Type;
                        }
                    }
                }
            }
        }

        ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardGroupingFilter);
        if (ctrl != null) {
            // Collects every selected, defined "Name" value. Clearing all checks therefore stores
            // an empty list, while a null DataSet or SelectedIndexes leaves GroupFilter untouched.
            var lista = new AlfaStrArray();
            if (ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes != null) {
                var selectedIndexes = ctrl.DataSet.SelectedIndexes;
                for (int i = 0; i < selectedIndexes.Count; i++) {
                    int row = selectedIndexes[i];
                    var value = ctrl.DataSet.GetValue(row, "Name");
                    var val = value as AlfaStrValue;
                    if (val != null && val.Defined()) {
                        lista.Add(Convert.ToString(value.Datum));
                    }
                }

                currentPerspective.GroupFilter = lista;
            }
        }
        // Runs after every control has been copied, so the stored usage reflects the edited
        // perspective. The user reference is null when no user is set.
        Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(dw.Def.Reference, dw.Def.Name, Cntx.ModelSource.User?.Reference, dw.Cnfg, false, dw.Def.ConfigName, dw.PersistChanges);

        // Walks backwards so that Remove does not shift the items still to be visited. For
        // example, with [standard, custom, custom], i=2 and then i=1 are removed and i=0 is kept.
        for (int i = mainPo.RootButton.MenuItems.Count - 1; i >= 0; --i) {
            var button = mainPo.RootButton.MenuItems[i];
            if (!button.IsStandard) {
                mainPo.RootButton.MenuItems.Remove(button);
            }
        }

        // Makes every widget control in the main view request its data again, so that it shows the
        // edited card.
        var ctrls = mainPo.View.GetAllControls();
        for (int i = 0; i < ctrls.Count; ++i) {
            if (ctrls[i].SubType == "Widget") {
                mainPo.View.GetControlData(ctrls[i]);
            }
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetCardTemplates(IAlfaView aView, IAlfaControl aCtrl) {
        try {
            // Lists card widgets. If none exist, aCtrl.DataSet is left as it was.
            var widgets = Cntx.ModelSource.ViewManager.GetWidgetsOfType(AlfaWidget.Types.Card, true);
            if (widgets.Any()) {
                AlfaDataSet data = new AlfaDataSet();
                data.AddColumn("Name", AlfaValueType.String, true);
                foreach (var widget in widgets) {
                    var newrow = data.AddEmptyRow();
                    AlfaStrValue field = new AlfaStrValue();
                    field.Datum = widget.Name;
                    // The display text is the translated caption, falling back to the widget name
                    // when there is no caption. The stored datum is always the name, which
                    // SubmitControls reads back.
                    field.TranslatedDatum = (Tr.TranslateMM(string.IsNullOrEmpty(widget.Caption) ? widget.Name : widget.Caption));
                    newrow.Values[0] = field;

                    // Preselects the row whose name equals the saved CardTemplate.
                    newrow.IsSelected = currentPerspective.CardTemplate == widget.Name;
                }
                data.SortByColumn("Name");
                aCtrl.DataSet = data;
            }
        } catch (Exception ex) {
            aView.ErrorState.Set(ex, AppError.Error);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl) {
        try {
            // Lists the qualified UI item names of the style groups related to presentation
            // objects.
            var data = UIThemeUtility.CreateOrderedUIItemsQualifiedNamesDataSet(Cntx.ModelSource, (UIStyleGroup gr) => gr.Type == UIStyleGroupType.RelatedToPresentationObjects, true);
            // Preselects a row only when both the item and the group are set. The pair is encoded
            // as the same DB value that SubmitControls decodes with FromDBValue.
            if (!string.IsNullOrEmpty(currentPerspective.UIItem) && !string.IsNullOrEmpty(currentPerspective.UIGroup)) {
                var defaultItem = new UIItemQualifiedName(currentPerspective.UIItem, currentPerspective.UIGroup).DBValue;
                if (!string.IsNullOrEmpty(defaultItem)) {
                    data.Select(defaultItem, true);
                }
            }
            aCtrl.DataSet = data;
        } catch (Exception ex) {
            aView.ErrorState.Set(ex, AppError.Error);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetCardGroupingOperation(IAlfaView aView, IAlfaControl aCtrl) {
        try {
            var data = Cntx.CreateDataSet("", "");
            data.AddColumn("Name", AlfaValueType.String, true);
            // One row per GroupingOperation member. The datum is the member name and the display
            // text is its translation.
            foreach (var type in Enum.GetValues(typeof(DataWorkbenchCardDef.GroupingOperation))) {
                var quinta = data.AddRow("");
                AlfaStrValue field = new AlfaStrValue(type.ToString(), Tr.Translate((Enum)type));
                quinta.Values[data.GetColIndex("Name")].Set(field);
            }

            data.Select(currentPerspective.Operation.ToString(), true);

            aCtrl.DataSet = data;
        } catch (Exception ex) {
            aView.ErrorState.Set(ex, AppError.Error);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetCardGroupingCols(IAlfaView aView, IAlfaControl aCtrl) {
        try {
            bool isCount = false;
            // Reads the operation combo, which is this control's master. Choosing Count changes
            // the columns that GetColsForGroupingCard offers.
            var operationvalue = GetControlValue(DataWorkbenchCustomizeCardSettingsSubView.CardGroupingOperation, aView);
            if (operationvalue == DataWorkbenchCardDef.GroupingOperation.Count.ToString()) {
                isCount = true;
            }

            var data = Cntx.CreateDataSet("", "");
            data.AddColumn("Name", AlfaValueType.String, true);
            // Adds a blank row ahead of the column rows.
            var quinta = data.AddRow("");
            foreach (var prop in dw.GetColsForGroupingCard(isCount)) {
                var key = prop.Key;
                var value = prop.Value;
                var row = data.AddRow("");
                // Each row holds the column key as its datum and the dictionary value as its
                // display text.
                AlfaStrValue field = new AlfaStrValue(key, value);
                row.Values[data.GetColIndex("Name")].Set(field);
            }

            // Nothing is preselected when PropertyNameForOperation is null.
            if (currentPerspective.PropertyNameForOperation != null) {
                data.Select(currentPerspective.PropertyNameForOperation.ToString(), true);
            }

            aCtrl.DataSet = data;
        } catch (Exception ex) {
            aView.ErrorState.Set(ex, AppError.Error);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetCardGroupingFilter(IAlfaView aView, IAlfaControl aCtrl) {
        // Both values come from the master controls and are null when nothing is selected there.
        var have = GetControlValue(DataWorkbenchCustomizeCardSettingsSubView.CardGroupingOperation, aView);
        var value = GetControlValue(DataWorkbenchCustomizeCardSettingsSubView.CardGroupingCols, aView);
        if (have != null && value != null) {
            var prop = dw.GetProperty(value);
            // The filter gets rows only for a Count operation over a property that has EnumInfo.
            // The rows are that enum's values.
            if (have == DataWorkbenchCardDef.GroupingOperation.Count.ToString() && prop != null && !string.IsNullOrEmpty(prop.EnumInfo)) {
                aCtrl.Visible = true;
                var data = Cntx.CreateEnumDataSet(prop.EnumInfo, false, false);
                if (currentPerspective?.GroupFilter != null) {
                    if (currentPerspective?.GroupFilter.Count > 0) {
                        // The saved GroupFilter is restored only when the chosen column is the one
                        // it was saved for. For a different column, every value is checked. An
                        // empty GroupFilter checks nothing.
                        if (value == currentPerspective?.PropertyNameForOperation) {
                            data.Select(currentPerspective.GroupFilter, true);
                        } else {
                            data.SelectAll();
                        }
                    }
                }
                aCtrl.DataSet = data;
            } else {
                aCtrl.DataSet.Clear();
            }
        } else {
            aCtrl.DataSet.Clear();
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetCardUnit(IAlfaView aView, IAlfaControl aCtrl) {
        var unitDefaultCurrencyCtrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardUseDefaultCurrencyAsUnitControlName);
        // Expects the checkbox control to exist. Empty data counts as unchecked. When checked, the
        // unit combo is disabled and its data is not rebuilt.
        if (!string.IsNullOrEmpty(unitDefaultCurrencyCtrl.Data) && bool.Parse(unitDefaultCurrencyCtrl.Data)) {
            aCtrl.Enabled = false;
        } else {
            aCtrl.Enabled = true;

            // Merges currencies and measurement units into one list. Column 0 is the reference
            // string and column 1 is the display name.
            string sql = @"SELECT REFSTR, NAME FROM CURRENCY
UNION
SELECT REFSTR, NAME FROM MEASUREMENTUNIT";
            var unitsSqlDs = Cntx.ModelSource.GetDataSetSql(sql);
            var unitAux = currentPerspective.Unit;
            var unitsDs = new AlfaDataSet("Name");
            for (int i = 0; i < unitsSqlDs.Rows.Count; ++i) {
                var unitSqlRow = unitsSqlDs.Rows[i];
                var unitRow = new AlfaDataSetRow();
                unitRow.Reference = new AlfaReference(unitSqlRow.GetString(0, true));
                unitRow.Values.Add(AlfaValue.MakeValue(unitSqlRow.GetString(1, true)));
                unitsDs.Rows.Add(unitRow);
                // Selects the row whose reference equals the saved Unit, using the loop index
                // before the blank row is inserted.
                if (unitAux.Equals(unitRow.Reference)) {
                    unitsDs.Select(i, true);
                }
            }

            var dataRowEmpty = new AlfaDataSetRow();
            // Puts a blank row at the top of the unit list.
            unitsDs.Rows.Insert(0, dataRowEmpty);

            aCtrl.DataSet = unitsDs;
        }
    }

    [AlfaMethod("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView) {
        // Does nothing if the global is missing. In that case the shared fields keep their
        // previous values.
        mainPo = (AlfaPresentationObject)aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];
        if (mainPo != null) {
            try {
                dw = mainPo.View.ViewDef.OwnerTag as PrideRen.DataWorkbench.AlfaDataWorkbench;
                // Only the title, description and checkbox are filled here. The combo boxes
                // restore their selections through their OnGetControlData methods.
                currentPerspective = dw.CurrentPerspective as DataWorkbenchCardDef;

                IAlfaControl? ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardTitleControlName);
                if (ctrl != null) {
                    ctrl.Data = currentPerspective.Caption;
                }

                ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardDescriptionControlName);
                if (ctrl != null) {
                    ctrl.Data = currentPerspective.Description;
                }

                ctrl = aView.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardUseDefaultCurrencyAsUnitControlName);
                if (ctrl != null) {
                    ctrl.Data = currentPerspective.UseDefaultCurrencyAsMeasurementUnit.ToString();
                }
            } catch (Exception ex) {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }

    [AlfaMethod("ViewHandler", "OnButtonClick")]
    public void OnSubmit(IAlfaView aView, IAlfaControl aControl) {
        SubmitControls(aView);
    }

    /// <summary>
    /// Returns the column-0 string of the first selected row, or null when no row is selected. For
    /// example, with Count chosen in the operation combo it returns "Count".
    /// </summary>
    private string GetControlValue(string controlName, IAlfaView aView) {
        var ctrl = (AlfaControl)aView.FindControl(controlName);
        var sqlIDSRow = ctrl.DataSet.GetFirstSelectedRow();
        string sqlQueryID = sqlIDSRow?.GetString(0, false);
        return sqlQueryID;
    }
}
