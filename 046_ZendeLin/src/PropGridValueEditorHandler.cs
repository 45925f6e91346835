/*
 * Edits the default value of a property or parameter definition selected in the property grid.
 * OnEnterView hides three candidate controls (edit, memo and combo). It reads name, value type and
 * enum info from the selected object's base object, then shows one control with a caption naming
 * the item and its type. OnGetControlData fills that control: True/False rows for Boolean, enum
 * native values for enum-backed types, and plain text otherwise. OnExitView stores the selected
 * row's text or the control's data back as a string.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class PropGridValueEditorHandler : AlfaCore.AlfaExecutable
    {
        private AlfaControl edtCtrl;
        private AlfaControl memoCtrl;
        private AlfaControl cmbCtrl;
        /// <summary>
        /// The control chosen for the value type. It stays null for unsupported types, so
        /// OnExitView writes nothing.
        /// </summary>
        private AlfaControl aControl;
        /// <summary>
        /// Left at its default value when the base object is neither a property nor a parameter
        /// definition.
        /// </summary>
        private AlfaValueType type;
        /// <summary>
        /// Set only from a property; a parameter definition does not assign it.
        /// </summary>
        private string enumInfo = "";
        private string name = "";
        public PropGridValueEditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                edtCtrl = aView.FindControl("edtCtrl") as AlfaControl;
                // All three are hidden first, so only the control chosen below becomes visible.
                edtCtrl.Visible = false;
                memoCtrl = aView.FindControl("memoCtrl") as AlfaControl;
                memoCtrl.Visible = false;
                cmbCtrl = aView.FindControl("cmbCtrl") as AlfaControl;
                cmbCtrl.Visible = false;
                AlfaPresentationPropertyGrid grid = aView.Activator as AlfaPresentationPropertyGrid;
                AlfaObjDescriptor baseObj = (AlfaObjDescriptor)grid.SelectedObject;
                AlfaProperty prop = baseObj.BaseObject as AlfaProperty;
                if (prop != null)
                {
                    name = prop.Name;
                    type = prop.Type;
                    enumInfo = prop.EnumInfo;
                }
                else
                { 
                    AlfaParameterDef pDef = baseObj.BaseObject as AlfaParameterDef;
                    if (pDef != null)
                    { 
                        name = pDef.Name;
                        type = pDef.Type;
                    }
                }
                // Boolean uses the combo. Numeric and string types use the combo when enum info is
                // present and the edit box otherwise. Text and RichText use the memo, and DateTime
                // uses the edit box with a Calendar subtype.
                if (type == AlfaValueType.Boolean)
                    aControl = cmbCtrl;//Boolean - combobox
                else if (type == AlfaValueType.Integer || type == AlfaValueType.Integer ||
                     type == AlfaValueType.Integer || type == AlfaValueType.Integer || 
                    type == AlfaValueType.Real || type == AlfaValueType.Integer || type == AlfaValueType.Integer ||
                    type == AlfaValueType.String)
                {
                    if (enumInfo != "")
                        aControl = cmbCtrl;//Enums - combobox
                    else aControl = edtCtrl;
                }
                else if (type == AlfaValueType.Text || type == AlfaValueType.RichText)
                    aControl = memoCtrl;//Text
                else if (type == AlfaValueType.DateTime)
                { 
                    aControl = edtCtrl;//DateTime
                    aControl.SubType = "Calendar";
                }
                //other types - not supported yet
                if (aControl != null)
                { 
                    aControl.Visible = true;
                    // Enum.GetName gives the type's member name, so a property "Count" of Integer
                    // type is captioned "Default Value for Count(Integer)".
                    aControl.Caption = "Default Value for " + name + "(" + Enum.GetName(type.GetType(), type) + ")";
                }
            }
            catch (Exception ex)
            { 
                aView.ErrorState.Set(ex, AppError.Error);
            }             
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaPresentationPropertyGrid grid = aView.Activator as AlfaPresentationPropertyGrid;
                string val = grid.CurrentEditedValue.ToString();
                // The Boolean branch reads the current value as text, so a boxed bool and a
                // stored string are both accepted.
                if (type == AlfaValueType.Boolean)
                { 
                    // Row 0 is "True" and row 1 is "False". Row 0 is selected only if the text
                    // parses as true, so "true" selects row 0 while "yes", "" or "False" select
                    // row 1.
                    aControl.DataSet = Cntx.CreateDataSet("Name", "");
                    aControl.DataSet.AddRow("True");
                    aControl.DataSet.AddRow("False");
                    bool bVal;
                    if (bool.TryParse(val, out bVal) && bVal)
                        aControl.DataSet[0].IsSelected = true;
                    else aControl.DataSet[1].IsSelected = true;
                }
                else if (type == AlfaValueType.Integer || type == AlfaValueType.Integer ||
                    type == AlfaValueType.Integer || type == AlfaValueType.Integer ||
                   type == AlfaValueType.Real || type == AlfaValueType.Integer || type == AlfaValueType.Integer ||
                   type == AlfaValueType.String)
                {
                    if (enumInfo != "")
                    {//Enums - combobox
                        // If no enum matches enumInfo, the combo gets no data set and no value.
                        AlfaEnum enm = this.Cntx.ModelSource.EnumManager.FindEnum(enumInfo);
                        if (enm != null)
                        {
                            aControl.DataSet = Cntx.CreateDataSet("Name", "");
                            for (int i = 0; i < enm.Items.Count; i++)
                            {
                                string str = enm.Items[i].NativeValue;
                                AlfaDataSetRow row = aControl.DataSet.AddRow(enm.Items[i].NativeValue);
                                // The match is an exact string comparison. If no item matches, no
                                // row is selected and OnExitView falls back to the control's Data.
                                if (str == val)
                                    row.IsSelected = true;
                            }
                        }
                    }
                    else
                        aControl.Data = val;
                }
                else if (type == AlfaValueType.Text || type == AlfaValueType.RichText)
                    aControl.Data = val; //Text
                else if (type == AlfaValueType.DateTime)
                    aControl.Data = val; //DateTime
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                try
                {
                    if (aControl != null)
                    {
                        AlfaPresentationPropertyGrid grid = aView.Activator as AlfaPresentationPropertyGrid;
                        AlfaObjDescriptor baseObj = (AlfaObjDescriptor)grid.SelectedObject;
                        string sVal = aControl.Data;
                        // The combo's selected row wins over Data; the edit and memo controls get
                        // no data set here, so their Data is used.
                        if (aControl.DataSet != null)
                        {
                            AlfaIntArray ints = aControl.DataSet.SelectedIndexes;
                            if (ints.Count > 0)
                                sVal = aControl.DataSet[ints[0]].ToString(true);
                        }
                        // The value is always stored as text, whatever the property's value type.
                        grid.CurrentMember.SetValue(baseObj, sVal);
                    }
                }
                catch (Exception ex)
                { 
                    aView.ErrorState.Set(ex, AppError.Error);
                }
            }
        }
    }
}
