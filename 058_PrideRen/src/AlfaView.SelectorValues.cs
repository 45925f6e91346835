/*
 * Links a view's controls to model values: it formats reals for display, runs script hooks for
 * selectors and explorer nodes, builds the selectable data sets behind enumeration, reference and
 * SQL-driven controls, writes edit-search picks back to the model, resolves instances for reading
 * or updating, and records which translatable properties were edited. The methods share the model
 * source `ms`, the view's `errorState`, `BlockEventCalls`, `baseReference`, `dataCulture` and the
 * `changedTrProps` list. Script hooks clear `errorState` before running, and exceptions from the
 * script are stored there rather than thrown. The edit-search setters first change the control's
 * reference image, then call `PutControlData`, and call `SubmitControl` only when the control
 * definition has `Submit` set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using AlfaCore;
using QuanoLix;
using System.Data;
using MibeNor;
using DevExpress.DashboardWeb;
using DevExpress.DashboardCommon;
using Newtonsoft.Json;
using System.Text.Json;
using PrideRen.AlfaViewRelatedClasses;


namespace PrideRen
{
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {
        #region Control value handling

        /// <summary>
        /// Converts a value to a string.
        /// </summary>
        /// <summary>
        /// This function determines the formatted string representation of a given value based on its type.
        /// </summary>
        /// <param name="aProp">
        /// A reference to an AlfaProperty object that contains information about the value's format.
        /// </param>
        /// <param name="aVal">
        /// A reference to an AlfaValue object that holds the value to be formatted.
        /// </param>
        /// <returns>
        /// The formatted string representation of the given value.
        /// </returns>
        /// <remarks>
        /// This function checks if the given value is defined and its type. If the value is of type real, it uses the precision
        /// defined by the aProp object to format the value as a string. Otherwise, it returns a string representation of the value.
        /// </remarks>
        public string GetValueFormatedString(AlfaProperty aProp, AlfaValue aVal)
        {
            
            // An undefined value, or any value whose type is not Real, falls through to the plain
            // `ToString` at the end, so precision applies only to defined reals.
            if (aVal.Defined())
            {
                if (aVal.Type == AlfaValueType.Real)
                {
                    // Two digits is the default when no property is given; with `aProp.Precision`
                    // = 3, the format becomes "F3" and 1.23456 is shown as "1.235".
                    int nDigits = 2;
                    if (aProp != null)
                    {
                        nDigits = aProp.Precision;
                    }
                    return ((AlfaRealValue)aVal).Datum.ToString("F" + nDigits.ToString());
                }
            }
            return aVal.ToString();
        }
        /// <summary>
        /// Calls the selector for the specified data control.
        /// </summary>
        public bool GetSelector(AlfaControl aControl, string anOperation)
        {
            // While event calls are blocked, the hook is skipped and the result reports success,
            // so callers go on as if the selector had run.
            if (BlockEventCalls)
            {
                return true;
            }

            // Clearing first means that the `IsError` test below reflects only this call and not
            // an error left over from earlier.
            errorState.Clear();
            if (aControl.ControlDef.Methods == null)
            {
                return true;
            }

            // The method runs only when the control defines an `OnGetSelector` method with a bound
            // `MethodInfo`; controls without one report success.
            AlfaMethod meth = aControl.ControlDef.Methods.FindByType("OnGetSelector");
            if (meth != null && meth.MethodInfo != null)
            {
                // A missing code executor is the one case where the result is false before
                // anything runs.
                if (!CodeExecutorDefined())
                    return false;

                // The script receives the view, the control and the operation string, in that
                // order.
                object[] pars = new object[3];
                pars[0] = this;
                pars[1] = aControl;
                pars[2] = anOperation;

                try
                {
                    // An exception from the script is caught and stored in the error state, so the
                    // caller sees false instead of the exception.
                    codeHandler.CodeExecutor.Execute(ms.Context, meth.MethodInfo, pars);
                }
                catch (Exception e)
                {
                    ErrorState.Set(e);
                }
                if (errorState.IsError)
                    return false;

                return true;
            }
            return true;
        }
        /// <summary>
        /// Retrieves the data source for a control.
        /// </summary>
        public AlfaDataSet GetControlDataSet(AlfaControl aControl, AlfaValue aVal)
        {
            // The previous selection of the control's existing data set is kept so that it can be
            // restored on the newly loaded set.
            AlfaDataSet set = null;
            AlfaRefArray selection = new AlfaRefArray();

            if (aControl.DataSet != null)
            {
                selection = aControl.DataSet.Selection;
            }
            string viewPresentation = aControl.ControlDef.ImageProperties;
            string sortPresentation = aControl.ControlDef.SortProperties;

            // With both properties empty, the set shows and sorts by "Name"; with only
            // `ImageProperties` set to "Code", it sorts by "Code" too.
            if (viewPresentation == "")
                viewPresentation = "Name";
            if (sortPresentation == "")
                sortPresentation = viewPresentation;

            set = new AlfaDataSet(viewPresentation, sortPresentation);
            set.ModelSource = ms;
            // A null value, or one without references, returns a set that is configured but never
            // loaded from the model.
            if (aVal == null)
            {
                return set;
            }

            AlfaRefArray classes = aVal.GetReferences();
            if (classes.Count == 0)
            {
                return set;
            }
            set.BaseReferences = classes;
            // `GetDataSet` returns the loaded set, which replaces the local one; its `Selection`
            // is then used as the list of rows to mark.
            set = ms.GetDataSet(set);
            AlfaRefArray ref2 = set.Selection;
            // If the loaded set carries no selection, the control's earlier selection is copied
            // into it, so the user's picks survive a reload.
            if (ref2.Count == 0)
            {
                ref2.Set(selection);
            }
            for (int i = 0; i < ref2.Count; i++)
            {
                set.Select(ref2[i], true);
            }
            // A master control that still has nothing selected gets its first row selected, if
            // there is one.
            if (ref2.Count == 0 && set.Count > 0 && aControl.IsMaster)
            {
                set.Select(0, true);
            }
            return set;
        }
        /// <summary>
        /// Creates a data set for a string enumeration type control.
        /// </summary>
        public void CreateStringEnumDataSet(AlfaControl aControl, AlfaValue aVal)
        {
            // Each string-enum row holds a single column, which stores the value and carries a
            // translated display text.
            AlfaDataSet set = new AlfaDataSet("Name", "");
            set.ModelSource = ms;
            AlfaStrArray array = new AlfaStrArray();
            // A range with CRLF line breaks holds one entry per line; otherwise the range is split
            // on commas.
            if (aControl.ControlDef.Range.Contains("\r\n"))
            {
                array.Set(aControl.ControlDef.Range);
            }
            else
            {
                array = new AlfaStrArray(aControl.ControlDef.Range, ',');
            }
            for (int i = 0; i < array.Count; i++)
            {
                AlfaDataSetRow row = set.AddEmptyRow();
                // An entry "Label|Value" stores "Value" and shows the translation of "Label"; for
                // example "Yes|1" stores "1". An entry without a bar uses the same text for both.
                if (array[i].IndexOf('|') != -1)
                {
                    AlfaStrArray array2 = new AlfaStrArray(array[i], '|');
                    row[0].Set(array2[1]);
                    row[0].TranslatedDatum = Tr.TranslateMM(array2[0]);
                }
                else
                {
                    row[0].Set(array[i]);
                    row[0].TranslatedDatum = Tr.TranslateMM(array[i]);
                }
            }
            // The new set replaces the control's data set and starts with nothing selected; the
            // selection is rebuilt below.
            aControl.DataSet = set;
            aControl.DataSet.ClearSelect();
            // A non-empty value decides the selection, and a string array selects each of its
            // elements. With an empty value, the selection comes from the control's current `Data`
            // text.
            if (!AlfaValue.IsNullOrEmpty(aVal))
            {
                switch (aVal.Type)
                {
                    case AlfaValueType.StringArray:
                        {
                            AlfaStrArray data = ((AlfaStrCValue)aVal).Datum;
                            for (int i = 0; i < data.Count; i++)
                            {
                                aControl.DataSet.Select(data[i], true);
                            }
                        }
                        break;
                    default:
                        aControl.DataSet.Select(aVal.ToString(), true);
                        break;
                }
                // The control text follows the value, so the next empty-value call selects the
                // same entry again.
                aControl.Data = aVal.ToString();
            }
            else
            {
                aControl.DataSet.Select(aControl.Data, true);
            }
            // A checked list box with a string value treats it as comma-separated, so "a,b"
            // selects the rows "a" and "b" in addition to any earlier match.
            if (aControl.IsCheckedListBox && aVal != null && aVal.Type == AlfaValueType.String)
            {
                array = new AlfaStrArray(aVal.ToString(), ',');
                for (int i = 0; i < array.Count; i++)
                {
                    aControl.DataSet.Select(array[i], true);
                }
            }
        }

        /// <summary>
        /// Creates a data set for a reference enumeration type control.
        /// </summary>
        public void CreateRefEnumDataSet(AlfaControl aControl, AlfaReference aRef, AlfaValue aVal)
        {
            // `Range` holds the expression or SQL that yields the choices; an empty range falls
            // back to the references carried by the value itself.
            string aSql = aControl.ControlDef.Range;
            if (aSql == "")
            {
                aControl.DataSet = GetControlDataSet(aControl, aVal);
                return;
            }
            try
            {
                AlfaRefArray selection;
                AlfaValue sqlValue;
                AlfaDataSet set;
                // Only the "ReferenceEnum" and "SqlEnum" subtypes are handled; any other subtype
                // leaves the control's data set as it is.
                switch (aControl.SubType)
                {
                    case "ReferenceEnum":
                        selection = new AlfaRefArray();
                        if (aVal != null)
                        {
                            selection = aVal.GetReferences();
                        }
                        // The range is evaluated by the model against `aRef`, and the references
                        // it yields become the base of the loaded set.
                        sqlValue = ms.GetValue(aRef, aSql);
                        set = GetControlDataSet(aControl, sqlValue);
                        // Duplicates are removed before the selection is applied. A selected
                        // reference that is missing from the result is inserted at the top, so the
                        // current value stays visible and selected.
                        AlfaDataSet.RemoveDuplications(set);
                        for (int i = 0; i < selection.Count; i++)
                        {
                            if (set.Rows.IndexOf(selection[i]) == -1)
                            {
                                set.InsertRow(0, selection[i]);
                            }
                            set.Select(selection[i], true);
                        }
                        // Controls other than checked list boxes get an empty reference as the
                        // first row, which lets the user choose nothing.
                        if (!aControl.IsCheckedListBox)
                        {
                            set.InsertRow(0, AlfaReference.Empty);
                        }
                        aControl.DataSet = set;
                        break;

                    case "SqlEnum":
                        try
                        {

                            CustomReportExecutor _reportExecutor = new CustomReportExecutor(ms);
                            // The SQL is parametrized with the base artifact stored in the view
                            // context, or with the view's base reference when the context holds
                            // none.
                            AlfaReference baseRef = GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                            if (baseRef.IsEmpty)
                            {
                                baseRef = baseReference;
                            }
                            aSql = AlfaSql.GetParametrizedSql(ms, aSql, baseRef, ContextReference);
                            AlfaDataSet resultSet = _reportExecutor.ExecuteQuery(this, aSql, "", baseRef, ContextReference);
                            // No result set, or one without columns, ends the case with the
                            // control's data set unchanged; any exception in this branch is only
                            // logged at debug level.
                            if (resultSet == null || resultSet.Columns.Count == 0)
                            {
                                break;
                            }
                            // The control's declared value type, not the query's column type,
                            // decides how the current value is matched against the rows.
                            switch (aControl.ControlDef.ValueType)
                            {
                                case AlfaValueType.Bindata:
                                case AlfaValueType.Time:
                                case AlfaValueType.Real:
                                case AlfaValueType.String:
                                case AlfaValueType.Date:
                                    // The context value is first reset to an empty value of the
                                    // first column's type; it is overwritten below only when a
                                    // match or a default is found.
                                    AlfaValueType dV = resultSet.ValueTypes[0];
                                    PutCntxValue(aControl.Name, AlfaValue.MakeValue(dV));
                                    if (!AlfaValue.IsNullOrEmpty(aVal))
                                    {
                                        // For a checked list box the value is a comma list. For
                                        // example, "a,c" against rows "a" and "b" selects row "a",
                                        // and the control text becomes "a", because entries absent
                                        // from the result are dropped.
                                        if (aVal.Type == AlfaValueType.String && aControl.IsCheckedListBox)
                                        {
                                            AlfaStrArray vals = new AlfaStrArray(aVal.ToString(), ',');
                                            AlfaStrArray retStrVals = new AlfaStrArray();
                                            for (int i = 0; i < resultSet.Count; i++)
                                            {
                                                string resultSetRowVal = resultSet[i].GetString(0, false);
                                                if (vals.Contains(resultSetRowVal))
                                                {
                                                    resultSet[i].IsSelected = true;
                                                    retStrVals.Add(resultSetRowVal);
                                                }
                                            }
                                            aControl.Data = MakeControlString(baseReference, aControl, retStrVals.ToCommaString());
                                            PutCntxValue(aControl.Name, aVal.Set(aControl.Data));
                                        }
                                        else
                                        {
                                            // Otherwise the first row whose first cell equals the
                                            // value is selected and becomes the control text and
                                            // the context value; later equal rows are not marked.
                                            for (int i = 0; i < resultSet.Count; i++)
                                            {
                                                if (aVal.Equals(resultSet[i][0]))
                                                {
                                                    resultSet[i].IsSelected = true;
                                                    aControl.Data = MakeControlString(baseReference, aControl, resultSet[i].GetString(0, true));
                                                    PutCntxValue(aControl.Name, aVal.Set(resultSet[i][0]));
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A checked list box with no value keeps empty text rather
                                        // than taking the first row.
                                        if (aControl.IsCheckedListBox)
                                        {
                                            // A CheckedListBox-on legyen ures a data ertek es ne az elso elem
                                            aControl.Data = "";
                                        }
                                        else
                                        {
                                            aControl.Data = "";
                                            // Only the listed editor-like control types take the
                                            // first row as a default; other controls stay empty.
                                            if (resultSet.Count > 0 && (aControl.Type.Equals("Edit") || aControl.Type.Equals("Memo") || aControl.Type.Equals("EditableComboBox") || aControl.Type.Equals("CheckBox") || aControl.Type.Equals("FileSelector")))
                                            {
                                                aControl.Data = MakeControlString(baseReference, aControl, resultSet[0].GetString(0, true));
                                                // When the incoming value is null, a new value of
                                                // the column type is created to carry the default
                                                // into the context.
                                                PutCntxValue(aControl.Name, (aVal ?? AlfaValue.MakeValue(dV)).Set(resultSet[0][0]));
                                            }
                                        }
                                    }
                                    break;

                                case AlfaValueType.Reference:
                                case AlfaValueType.ReferenceArray:
                                    selection = new AlfaRefArray();
                                    if (aVal != null)
                                    {
                                        selection = aVal.GetReferences();
                                    }
                                    // Walking backwards lets `RemoveAt` drop references that are
                                    // not in the result without skipping the next entry; the
                                    // remaining ones are selected.
                                    for (int i = selection.Count - 1; i >= 0; i--)
                                    {
                                        if (resultSet.Rows.IndexOf(selection[i]) == -1)
                                        {
                                            selection.RemoveAt(i);
                                        }
                                        else
                                        {
                                            resultSet.Select(selection[i], true);
                                        }
                                    }

                                    // A single reference keeps only the first surviving selection,
                                    // while a reference array keeps all of them; with no
                                    // survivors, an empty value of the declared kind is stored.
                                    if (selection.Count == 0)
                                    {
                                        if (aControl.ControlDef.ValueType == AlfaValueType.Reference)
                                        {
                                            PutCntxValue(aControl.Name, new AlfaRefValue());
                                        }
                                        if (aControl.ControlDef.ValueType == AlfaValueType.ReferenceArray)
                                        {
                                            PutCntxValue(aControl.Name, new AlfaRefCValue());
                                        }
                                    }
                                    else
                                    {
                                        if (aControl.ControlDef.ValueType == AlfaValueType.Reference)
                                        {
                                            PutCntxValue(aControl.Name, new AlfaRefValue(selection[0]));
                                        }
                                        if (aControl.ControlDef.ValueType == AlfaValueType.ReferenceArray)
                                        {
                                            PutCntxValue(aControl.Name, new AlfaRefCValue(selection));
                                        }
                                    }
                                    break;

                                // For other value types, only an empty context value is stored,
                                // and the method returns before assigning the result set, so the
                                // control's data set stays as it was.
                                default:
                                    AlfaValueType v = resultSet.ValueTypes[0];
                                    PutCntxValue(aControl.Name, AlfaValue.MakeValue(v));
                                    return;
                            }
                            if (!aControl.IsCheckedListBox)
                            {
                                resultSet.InsertRow(0, AlfaReference.Empty);
                            }
                            aControl.DataSet = resultSet;
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, e.Message, e);
                        }
                        break;

                }
            }
            catch (Exception e)
            {
                // Failures outside the SqlEnum branch, such as in the model's evaluation of the
                // range, are stored in the view's error state.
                ErrorState.Set(e);
            }
        }
        /// <summary>
        /// Retrieves the tree data hierarchy for a valid explorer node.
        /// </summary>
        public void GetControlTreeData(AlfaControl aControl, AlfaExplNode aNode)
        {
            // Works like `GetSelector`, but it runs the control's `OnGetExplorerNodes` method with
            // the node to expand and returns nothing; errors are left in the error state for the
            // caller to inspect.
            if (BlockEventCalls)
            {
                return;
            }

            errorState.Clear();
            AlfaMethod meth = aControl.ControlDef.FindMethodByType("OnGetExplorerNodes");
            if (meth != null && meth.MethodInfo != null)
            {
                if (!CodeExecutorDefined())
                    return;

                object[] pars = new object[3];
                pars[0] = this;
                pars[1] = aControl;
                pars[2] = aNode;

                try
                {
                    codeHandler.CodeExecutor.Execute(ms.Context, meth.MethodInfo, pars);
                }
                catch (Exception e)
                {
                    ErrorState.Set(e);
                }
            }
        }

        /// <summary>
        /// Prepares text for a control bound to a string property: trailing whitespace is trimmed
        /// unless the subtype is "VocText", and the text is cut to the property's `Size`.
        /// </summary>
        private string MakeControlString(AlfaReference aRef, AlfaControl aControl, string aStr)
        {
            if (string.IsNullOrEmpty(aControl.SubType) || aControl.SubType != "VocText")
            {
                aStr = aStr.TrimEnd();
            }
            if (aControl.PropertyName == "")
            {
                return aStr;
            }

            // The class comes from `aRef`, so no truncation happens when the reference's class or
            // the property cannot be found, or when the property is not a string.
            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            if (cls == null)
            {
                return aStr;
            }
            AlfaProperty prop = cls.GetProperty(aControl.PropertyName);
            if (prop == null || prop.Type != AlfaValueType.String)
            {
                return aStr;
            }

            // With a size of 10, "Hello world!" becomes "Hello worl"; text of exactly the size
            // length is passed through `Substring` unchanged.
            if (aStr.Length >= prop.Size)
            {
                aStr = aStr.Substring(0, prop.Size);
            }
            return aStr;
        }

        /// <summary>
        /// Sets the value and reference of an EditSearch control.
        /// </summary>
        public void SetEditSearchValue(string aControlID, AlfaReference aRef)
        {
            AlfaControl ctrl = FindControlById(aControlID);
            if (ctrl == null)
                return;
            // Picking the reference that is already shown does nothing, so neither
            // `PutControlData` nor a submit runs.
            if (aRef.Equals(ctrl.RefImage.Reference))
                return;

            // An empty reference clears the image; otherwise the display image is loaded from the
            // model.
            if (aRef.IsEmpty)
                ctrl.RefImage = new AlfaRefImage();
            else
                ctrl.RefImage = ms.GetRefImage(aRef);
            PutControlData(ctrl);
            if (ctrl.ControlDef.Submit)
                SubmitControl(ctrl);
        }
        /// <summary>
        /// The role value is saved first, the indicator and role prefetch is then run again for all
        /// the view's controls, and only then does `GetControlData` reread this control.
        /// </summary>
        private void SetRoleTypeEditSearchValue(AlfaControl ctrl, AlfaRefArray values)
        {
            _associatedObjectPropertiesService.Value.SaveUpdatedRoleValue(ctrl, values, GetViewReference(ctrl));

            PrefetchIndicatorsAndRolesValues(controls);

            GetControlData(ctrl);
        }
        /// <summary>
        /// Sets the value and reference of an EditSearch control using the property name
        /// containing the reference values.
        /// </summary>
        public void SetEditSearchValue(AlfaControl ctrl, AlfaRefArray values)
        {
            // Role-value controls, property-bound value controls and all other controls take three
            // separate paths; only the last one goes through the id-based setter and its submit.
            if (ctrl.ControlDef is RoleValueControlDef)
            {
                SetRoleTypeEditSearchValue(ctrl, values);
                return;
            }

            if (!String.IsNullOrEmpty(ctrl.PropertyName) && ctrl.ControlDef is ValueControlDef)
            {
                // Without a view reference for the control, there is no instance to write into and
                // nothing happens.
                AlfaReference rootRef = GetViewReference(ctrl);
                if (AlfaReference.IsNullOrEmpty(rootRef))
                {
                    return;
                }

                AlfaClass cls = ms.FindClassById(rootRef.ClassId);
                AlfaProperty prop = cls.GetProperty(ctrl.PropertyName);
                // The new value takes the type of the property's current value in the context. A
                // reference array receives every reference; any other type receives only the first
                // one.
                AlfaValue val = AlfaValue.MakeValue(ms.Context.GetValue(rootRef, ctrl.PropertyName).Type);
                if (val.Type == AlfaValueType.ReferenceArray)
                {
                    if (values.Count > 0)
                    {
                        val.Set(values);
                    }
                }
                else
                {
                    if (values != null && values.Count > 0)
                    {
                        val.Set(values[0]);
                    }
                }

                var ilm = ms.ServiceProvider.GetRequiredService<GenericInlineEditHelper>();
                // The write runs inside an in-memory transaction that is committed only when
                // `SetNewPropertyValue` returns normally; on an exception it is ended uncommitted
                // and the exception still propagates.
                ms.StartInMemoryTransaction(true);
                bool transactionCommitted = false;
                try
                {
                    ilm.SetNewPropertyValue(cls, prop, val, rootRef);
                    transactionCommitted = true;
                }
                finally
                {
                    ms.EndInMemoryTransaction(transactionCommitted);
                }
            }
            else
            {
                // Other controls take only the first reference, or an empty one when the list is
                // null or empty, which clears the control.
                SetEditSearchValue(ctrl.Id, values != null && values.Count > 0 ? values[0] : AlfaReference.Empty);
            }
        }
        /// <summary>
        /// Keeps the Role instance behind a "RoleEditSearch" control in line with the chosen
        /// responsible party: the previous role is deleted, and an existing matching role is reused
        /// or a new one is created. Every failure is only logged at debug level.
        /// </summary>
        private void ManageRoleEditSearchControl(AlfaControl aControl)
        {
            try
            {
                AlfaClass personCl = ModelSource.FindClassByName("Person");
                AlfaClass roleCl = ModelSource.FindClassByName("Role");
                AlfaClass orgaCl = ModelSource.FindClassByName("OrgaUnit");

                AlfaReference baseRef = baseReference;
                if (AlfaReference.IsNullOrEmpty(baseRef))
                {
                    return;
                }

                if (aControl.Type != "RoleEditSearch")
                {
                    return;
                }

                // A stored reference that is not a Role, or a responsible party that is neither a
                // Person nor an OrgaUnit, is treated as empty.
                AlfaReference roleRef = aControl.RefImage.Reference;
                if (!AlfaReference.IsNullOrEmpty(roleRef) && roleRef.ClassId != roleCl.Id)
                {
                    roleRef = AlfaReference.Empty;
                }

                AlfaReference respRef = aControl.ResponsibleImage.Reference;
                if (!AlfaReference.IsNullOrEmpty(respRef) && respRef.ClassId != personCl.Id && respRef.ClassId != orgaCl.Id)
                {
                    respRef = AlfaReference.Empty;
                }

                string roleType = aControl.ControlDef.RoleType;
                AlfaReference roleTypeRef = null;
                // The role type is resolved by its name, with single quotes doubled inside the
                // literal; with no match, `roleTypeRef` stays null and no role is linked below.
                AlfaDataSet ds = ms.GetDataSetSql("SELECT REFSTR FROM ROLETYPE WHERE NAME ='" + roleType?.Replace("'", "''") + "'");
                if (ds.Count > 0)
                {
                    roleTypeRef = ds.GetReference(0, "REFSTR");
                }

                // The previous role instance is deleted before any new link is made; when no
                // responsible party remains, the control's image is cleared as well.
                if (!AlfaReference.IsNullOrEmpty(roleRef))
                {
                    ModelSource.DeleteInstance(roleRef);
                    if (AlfaReference.IsNullOrEmpty(respRef))
                    {
                        aControl.RefImage = new AlfaRefImage();
                    }
                }

                // An existing role with the same type, object and responsible party is reused,
                // excluding the one just deleted; ordering by `ALFA_INSTID` descending picks the
                // one with the highest id.
                if (!AlfaReference.IsNullOrEmpty(roleTypeRef) && !AlfaReference.IsNullOrEmpty(respRef))
                {
                    // ha mar letezik ilyennel rendelkezo Role, azzal fog vissza donni
                    string sql = " SELECT REFSTR FROM ROLE WHERE ROLETYPE = '" + roleTypeRef.ToString().Replace("'", "''") + "' AND OBJECT = '" + baseRef.ToString().Replace("'", "''") + "' AND RESPONSIBLE = '" + respRef.ToString().Replace("'", "''") + "'";
                    if (!AlfaReference.IsNullOrEmpty(roleRef))
                    {
                        sql += " AND REFSTR != '" + roleRef.ToString().Replace("'", "''") + "'";
                    }
                    sql += " ORDER BY ALFA_INSTID DESC ";

                    AlfaDataSet existingRoles = ModelSource.GetDataSetSql(sql);
                    if (existingRoles.Count == 0)
                    {
                        // With no match, a new role is created whose name is the role type name
                        // followed by the object's `Name`, when that is defined.
                        AlfaInstance instance = ModelSource.CreateInstance(roleCl);
                        AlfaValue nameVal = ModelSource.GetInstance(baseRef).GetValue("Name");
                        string nameStr = roleType;
                        if (nameVal != null && nameVal.Defined())
                        {
                            nameStr += " " + (string)nameVal.Datum;
                        }

                        instance.PutValue("Name", nameStr);
                        instance.PutValue("RoleType", roleTypeRef);
                        instance.PutValue("Object", baseRef);
                        instance.PutValue("Responsible", respRef);

                        AlfaReference ref2 = instance.Reference;

                        if (ref2.IsEmpty)
                            aControl.RefImage = new AlfaRefImage();
                        else
                            aControl.RefImage = ms.GetRefImage(ref2);

                        // The "..." placeholder applies when the image text is empty, but for a
                        // non-empty reference it is then replaced by the control's `Data`. The
                        // displayed text therefore ends up being the responsible party's image set
                        // by the caller.
                        if (!aControl.RefImage.Reference.IsEmpty && aControl.RefImage.Image == "")
                        {
                            aControl.RefImage.Image = "...";
                        }

                        if (!ref2.IsEmpty)
                        {
                            aControl.RefImage.Image = aControl.Data;
                        }
                    }
                    else
                    {
                        AlfaReference ref2 = existingRoles.GetReference(0, "REFSTR");

                        if (ref2.IsEmpty)
                            aControl.RefImage = new AlfaRefImage();
                        else
                            aControl.RefImage = ms.GetRefImage(ref2);

                        if (!aControl.RefImage.Reference.IsEmpty && aControl.RefImage.Image == "")
                        {
                            aControl.RefImage.Image = "...";
                        }

                        if (!ref2.IsEmpty)
                        {
                            aControl.RefImage.Image = aControl.Data;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Application, e.Message, e);
            }
        }
        public void SetRoleEditSearchValue(string aControlID, AlfaReference aRef)
        {
            AlfaControl ctrl = FindControlById(aControlID);
            if (ctrl == null)
                return;
            // Choosing the responsible party that is already shown does nothing.
            if (aRef.Equals(ctrl.ResponsibleImage.Reference))
                return;

            if (aRef.IsEmpty)
                ctrl.ResponsibleImage = new AlfaRefImage();
            else
                ctrl.ResponsibleImage = ms.GetRefImage(aRef);
            // A chosen party without image text is shown as "...", and that text also becomes the
            // control's data, which the role handling then reuses as the role's display text.
            if (!ctrl.ResponsibleImage.Reference.IsEmpty && ctrl.ResponsibleImage.Image == "")
            {
                ctrl.ResponsibleImage.Image = "...";
            }
            ctrl.Data = ctrl.ResponsibleImage.Image;

            ManageRoleEditSearchControl(ctrl);

            PutControlData(ctrl);
            if (ctrl.ControlDef.Submit)
                SubmitControl(ctrl);
        }
        /// <summary>
        /// Refreshes EditSearch control filling with db data.
        /// </summary>
        public void RefreshRoleEditSearchValue(string aControlID)
        {
            AlfaControl ctrl = FindControlById(aControlID);
            if (ctrl == null)
                return;

            // The role is rebuilt only when the refresh reports that the stored data changed; the
            // control data is written back, and submitted when `Submit` is set, in either case.
            if (ctrl.RefreshRoleEditSearchData())
            {
                ManageRoleEditSearchControl(ctrl);
            }
            PutControlData(ctrl);
            if (ctrl.ControlDef.Submit)
                SubmitControl(ctrl);
        }

        #endregion

        #region Instance handling

        /// <summary>
        /// Returns null for an empty reference. A negative instance id is looked up directly, and
        /// for "UserGlobalData" outside a transaction, an instance already held in memory takes
        /// priority over the model's actual instance.
        /// </summary>
        internal AlfaInstance GetActualInstance(AlfaReference aRef)
        {
            if (aRef.IsEmpty)
            {
                return null;
            }
            if (aRef.InstanceId < 0)
            {
                return ms.GetInstance(aRef);
            }


            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            if (cls != null && cls.Name.Equals("UserGlobalData") && ms.GetActiveTransaction() == null)
            {
                AlfaInstance instance = ms.FindInstanceInMemory(aRef);
                if (instance != null)
                {
                    return instance;
                }
            }

            return ms.GetActualInstance(aRef);
        }

        /// <summary>
        /// Resolves in the same way as `GetActualInstance`, except that inside an active
        /// transaction an instance-editor view obtains the instance through `GetInstanceForUpdate`;
        /// otherwise a plain `GetInstance` is used.
        /// </summary>
        private AlfaInstance GetInstanceForUpdate(AlfaReference aRef)
        {
            if (aRef.IsEmpty)
            {
                return null;
            }
            if (aRef.InstanceId < 0)
            {
                return ms.GetInstance(aRef);
            }

            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            if (cls != null && cls.Name.Equals("UserGlobalData") && ms.GetActiveTransaction() == null)
            {
                AlfaInstance instance = ms.FindInstanceInMemory(aRef);
                if (instance != null)
                {
                    return instance;
                }
            }

            if (ms.GetActiveTransaction() != null && viewDef.Type == AlfaViewDef.Types.InstanceEditor)
            {
                AlfaInstRef instRef = new AlfaInstRef(aRef);
                ms.GetInstanceForUpdate(instRef);
                return instRef.Instance;
            }
            else
            {
                return ms.GetInstance(aRef);
            }
        }

        #endregion

        /// <summary>
        /// Compares the control's text, plain or rich, with the stored translation in the data
        /// culture and with the primary-culture value. It records an edit as an entry in
        /// `changedTrProps` and returns whether the primary-value comparison was the one that
        /// applied.
        /// </summary>
        private bool CheckTranslatableControlData(AlfaControl aControl, AlfaValue aVal, AlfaClass aClass, AlfaProperty aProp, bool bCheckChanges, int objectLeadLanguage, AlfaReference baseRef, bool bCheckRichText = false)
        {
            // Starting as mandatory means that, in the invariant data culture, the whole branch
            // below is skipped and the control is always compared with the primary value.
            bool bIsMandatory = true;
            bool bIsModified = false;
            bool bIsTranslatableDataChanged = false;
            bool bIsPrimaryDataChanged = false;
            int primaryCult = ms.MultiCultureManager.DefaultOrConfigCultureCode;
            string controlData = "";
            string trData = "";
            string primaryData = "";
            if (!bCheckRichText)
            {
                controlData = aControl.Data;


                // Plain text reads the translation and the primary datum straight from the value.
                // Rich text is read only when the value is an `AlfaTextValue`, using the primary
                // culture for the lookups.
                if (aVal != null)
                {
                    if (dataCulture != AlfaMultiCultureManager.Invariant)
                    {
                        AlfaTrValue trVal = aVal.GetTranslation(dataCulture);
                        if (trVal != null && trVal.Defined())
                        {
                            trData = trVal.Datum;
                        }
                    }
                    if (aVal.Defined())
                    {
                        primaryData = (string)aVal.Datum;
                    }
                }
            }
            else
            {
                controlData = aControl.RichTextData;

                if (aVal is AlfaTextValue textValue)
                {
                    if (dataCulture != AlfaMultiCultureManager.Invariant)
                    {
                        AlfaTrValue trVal = textValue.GetRichTrValue(dataCulture, primaryCult);
                        if (trVal != null && trVal.Defined())
                        {
                            trData = trVal.Datum;
                        }
                    }

                    AlfaTrValue primaryValue = textValue.GetRichTrValue(primaryCult, primaryCult);
                    if (primaryValue != null && primaryValue.Defined())
                    {
                        primaryData = primaryValue.Datum;
                    }
                }
            }

            if (dataCulture != AlfaMultiCultureManager.Invariant)
            {
                // A stored translation counts as changed when it differs from the control text.
                // Without one, any non-empty text counts: for example, an empty translation with
                // control text "Haus" is a change, and with control text "" it is not.
                if (!string.IsNullOrEmpty(trData))
                {
                    bIsTranslatableDataChanged = trData != controlData;
                }
                else
                {
                    bIsTranslatableDataChanged = !string.IsNullOrEmpty(controlData);
                }

                if (bCheckChanges)
                {
                    bIsModified = bIsTranslatableDataChanged;
                }

                // The translation change counts as a primary change only when translation to
                // primary is on for the view and its current state, and the object's lead language
                // is not the primary culture.
                if (TranslateToPrimary && aControl.View.TranslateToPrimary_Current && objectLeadLanguage != primaryCult)
                {
                    bIsPrimaryDataChanged = bIsTranslatableDataChanged;
                }

                // In a non-invariant culture, the primary value is checked only for mandatory or
                // class-key properties that have no primary value yet and when translation to
                // primary is on.
                if ((aProp.Mandatory || aClass.IsPropInClassKey(aProp)) && TranslateToPrimary && string.IsNullOrEmpty(primaryData))
                {
                    bIsMandatory = true;
                }
                else
                {
                    bIsMandatory = false;
                }


                // When the translation also feeds the primary value and the model's data culture
                // matches, an edit against the primary value is added to the modified flag.
                if (TranslateToPrimary & bIsPrimaryDataChanged && objectLeadLanguage != primaryCult && ModelSource.DataCulture == dataCulture)
                {
                    bool IsPrimaryDataChanged = false;
                    if (!string.IsNullOrEmpty(primaryData))
                    {
                        IsPrimaryDataChanged = primaryData != controlData;
                    }
                    else
                    {
                        IsPrimaryDataChanged = !string.IsNullOrEmpty(controlData);
                    }

                    if (bCheckChanges)
                    {
                        bIsModified |= IsPrimaryDataChanged;
                    }


                    // An existing entry for this property is taken out and added again at the end,
                    // with the culture code 127 and the primary culture removed from its list and
                    // the kind of text that changed flagged.
                    ChangedAutoTrProps changedTrProp = changedTrProps.Find(p => p.propName == aProp.Name);
                    if (changedTrProp != null)
                    {
                        List<int> exCultures = changedTrProp.cultures;
                        changedTrProps.Remove(changedTrProp);

                        if (exCultures.Contains(127))
                        {
                            exCultures.Remove(127);
                        }
                        if (exCultures.Contains(primaryCult))
                        {
                            exCultures.Remove(primaryCult);
                        }

                        changedTrProp.cultures = exCultures;
                        if (bCheckRichText)
                        {
                            changedTrProp.richTextChanged = true;
                        }
                        else
                        {
                            changedTrProp.plainTextChanged = true;
                        }
                        changedTrProps.Add(changedTrProp);
                    }
                }
            }

            // For the mandatory case, the comparison is repeated against the primary value, and
            // its result replaces the modified flag rather than being combined with it.
            if (bIsMandatory)
            {
                if (!string.IsNullOrEmpty(primaryData))
                {
                    bIsTranslatableDataChanged = primaryData != controlData;
                }
                else
                {
                    bIsTranslatableDataChanged = !string.IsNullOrEmpty(controlData);
                }
                if (bCheckChanges)
                {
                    bIsModified = bIsTranslatableDataChanged;
                }
            }

            // An edit is merged into any existing entry for the property: its cultures are kept,
            // the plain and rich flags are ORed together, and the data culture is added once. The
            // merged entry replaces the old one at the end of the list.
            if (bIsModified)
            {
                List<int> cultures = new List<int>();
                ChangedAutoTrProps newPrp = new ChangedAutoTrProps();

                if (bCheckRichText)
                {
                    newPrp.richTextChanged = true;
                }
                else
                {
                    newPrp.plainTextChanged = true;
                }


                ChangedAutoTrProps changedTrProp = changedTrProps.Find(p => p.propName == aProp.Name);
                if (changedTrProp != null)
                {
                    cultures = changedTrProp.cultures;
                    changedTrProps.Remove(changedTrProp);
                    newPrp.plainTextChanged = newPrp.plainTextChanged || changedTrProp.plainTextChanged;
                    newPrp.richTextChanged = newPrp.richTextChanged || changedTrProp.richTextChanged;
                }

                if (!cultures.Contains(dataCulture))
                {
                    cultures.Add(dataCulture);
                }
                newPrp.propName = aProp.Name;
                newPrp.cultures = cultures;
                changedTrProps.Add(newPrp);
            }

            // The result is the mandatory flag, not whether anything changed; changes are reported
            // only through `changedTrProps`.
            return bIsMandatory;
        }
    }
}
