/*
 * Lets a dialog edit one group-settings object that is fetched from global storage through the
 * report designer view when the dialog opens. The data handlers fill three list controls with rows
 * whose Tag holds the option's value, preselecting attribute-type and role rows from the settings'
 * current flags. When the dialog closes with a positive result, the selected rows are read back:
 * flag tags are OR-combined into AttrType and Role, and the operation choice becomes the nullable
 * IsIncludeAll. The shared _groupSettings field ties these handlers together, so OnEnterView has
 * to run first; until it does, the attribute and role handlers return without filling their
 * controls.
 */
using System;
using System.Linq;
using ITPlanSolution;
using PrideRen;
using QuanoLix;
using AlfaCore;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class EditableClassView_ReportDesignerWebGroupSettingsDialog : AlfaExecutable
    {
        /// <summary>
        /// Filled by OnEnterView, read by the list-data handlers and written to by OnExitView. It
        /// stays null if fetching fails.
        /// </summary>
        private EditableClassView_GroupSettingsData _groupSettings;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The hard cast to AlfaView throws if the view is some other implementation. That
                // exception is caught below like any other.
                _groupSettings = EditableClassView_ReportDesignerWeb.GetGroupSettingsFromGlobalStorate((AlfaView)aView);
            }
            catch (Exception ex)
            {
                // Failures are recorded on the view's error state instead of propagating to the
                // caller.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnButtonClick(IAlfaView aView, IAlfaControl aBtn)
        {

        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAttributeTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Create the list control data
                if (_groupSettings is null)
                    return;
                // Each row is preselected when its flag is set in the current value. For example,
                // with AttrType = ClassProperty | Indicator, the first and third rows are selected
                // and the second is not.
                var curAttrType = _groupSettings.AttrType;
                var correctTypesData = Cntx.CreateDataSet("AttributeType", "");
                int colId = correctTypesData.GetColIndex("AttributeType");
                var newRow = correctTypesData.AddEmptyRow();
                newRow[colId].Set(new AlfaStrValue("Class Properties", SolTr.Translate("Class Properties")));
                // The Tag carries the enum value itself, which lets OnExitView rebuild the flags
                // from whichever rows are selected without matching on captions.
                newRow.Tag = EditableClassView_GroupSettingsData.AttributeType.ClassProperty;
                newRow.IsSelected = curAttrType.HasFlag(EditableClassView_GroupSettingsData.AttributeType.ClassProperty);
                var newRow2 = correctTypesData.AddEmptyRow();
                newRow2[colId].Set(new AlfaStrValue("Role Types", SolTr.Translate("Role Types")));
                newRow2.Tag = EditableClassView_GroupSettingsData.AttributeType.RoleType;
                newRow2.IsSelected = curAttrType.HasFlag(EditableClassView_GroupSettingsData.AttributeType.RoleType);
                var newRow3 = correctTypesData.AddEmptyRow();
                newRow3[colId].Set(new AlfaStrValue("Indicator Types", SolTr.Translate("Indicator Types")));
                newRow3.Tag = EditableClassView_GroupSettingsData.AttributeType.Indicator;
                newRow3.IsSelected = curAttrType.HasFlag(EditableClassView_GroupSettingsData.AttributeType.Indicator);
                aCtrl.DataSet = correctTypesData;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRolesInEditableView(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Create the list control data
                if (_groupSettings is null)
                    return;
                // Builds the same three-row layout as the attribute list, but the tags and
                // preselection come from the Role flags.
                var curAttrType = _groupSettings.Role;
                var correctTypesData = Cntx.CreateDataSet("AttributeType", "");
                int colId = correctTypesData.GetColIndex("AttributeType");
                var newRow = correctTypesData.AddEmptyRow();
                newRow[colId].Set(new AlfaStrValue("Exclude", SolTr.Translate("Exclude")));
                newRow.Tag = EditableClassView_GroupSettingsData.RoleInEditableView.None;
                newRow.IsSelected = curAttrType.HasFlag(EditableClassView_GroupSettingsData.RoleInEditableView.None);
                var newRow2 = correctTypesData.AddEmptyRow();
                newRow2[colId].Set(new AlfaStrValue("View Only", SolTr.Translate("View Only")));
                newRow2.Tag = EditableClassView_GroupSettingsData.RoleInEditableView.ViewOnly;
                newRow2.IsSelected = curAttrType.HasFlag(EditableClassView_GroupSettingsData.RoleInEditableView.ViewOnly);
                var newRow3 = correctTypesData.AddEmptyRow();
                newRow3[colId].Set(new AlfaStrValue("Show in Editor", SolTr.Translate("Show in Editor")));
                newRow3.Tag = EditableClassView_GroupSettingsData.RoleInEditableView.ShowInEditor;
                newRow3.IsSelected = curAttrType.HasFlag(EditableClassView_GroupSettingsData.RoleInEditableView.ShowInEditor);
                aCtrl.DataSet = correctTypesData;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOperations(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // These rows get no preselection. Their boolean tags (Set All = true, Unset All =
                // false) are what OnExitView stores in IsIncludeAll.
                var correctTypesData = Cntx.CreateDataSet("Operation", "");
                int colId = correctTypesData.GetColIndex("Operation");
                var newRow = correctTypesData.AddEmptyRow();
                newRow[colId].Set(new AlfaStrValue("Set All", SolTr.Translate("Set All")));
                newRow.Tag = true;
                var newRow2 = correctTypesData.AddEmptyRow();
                newRow2[colId].Set(new AlfaStrValue("Unset All", SolTr.Translate("Unset All")));
                newRow2.Tag = false;
                aCtrl.DataSet = correctTypesData;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // If the dialog closes with a negative result, the settings are left exactly as they
            // were fetched.
            if (!bRes)
                return;
            try
            {
                var ctrl = aView.FindControl("clbAttributeTypes");
                if (ctrl is not null)
                {
                    // Tags of the selected rows are OR-ed together, starting from None. Selecting
                    // "Class Properties" and "Role Types" gives ClassProperty | RoleType, and
                    // selecting nothing gives None. The cast relies on the rows having been built
                    // by OnGetAttributeTypes.
                    EditableClassView_GroupSettingsData.AttributeType attrType =
                        (ctrl.DataSet.Rows.Enumerate()
                            .Where(r => r.IsSelected)
                            .Select(r => (EditableClassView_GroupSettingsData.AttributeType)r.Tag))
                            .Aggregate(
                                EditableClassView_GroupSettingsData.AttributeType.None,
                                (a, v) => a | v);
                    _groupSettings.AttrType = attrType;
                }

                ctrl = aView.FindControl("clbRolesInEditor");
                if (ctrl is not null)
                {
                    // Same aggregation as above, applied to the role list. With no row selected
                    // the result is None.
                    EditableClassView_GroupSettingsData.RoleInEditableView attrType =
                        (ctrl.DataSet.Rows.Enumerate()
                            .Where(row => row.IsSelected)
                            .Select(row => (EditableClassView_GroupSettingsData.RoleInEditableView)row.Tag))
                            .Aggregate(
                                EditableClassView_GroupSettingsData.RoleInEditableView.None,
                                (a, v) => a | v);
                    _groupSettings.Role = attrType;
                }

                // Cleared first so that a missing operation control, or no selected operation,
                // leaves IsIncludeAll null.
                _groupSettings.IsIncludeAll = null;
                IAlfaControl? groupBtn = aView.FindControl("rbgOperation");
                if (groupBtn != null)
                {
                    // Takes the tag of the first selected row as bool?. FirstOrDefault returns
                    // null when no row is selected, so null means no operation was chosen.
                    var isIncludeAll = groupBtn.DataSet.Rows.Enumerate()
                        .Where(row => row.IsSelected)
                        .Select(row => (bool?)(row.Tag))
                        .FirstOrDefault();
                    _groupSettings.IsIncludeAll = isIncludeAll;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
