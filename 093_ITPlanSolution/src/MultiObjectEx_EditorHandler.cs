/*
 * Handles the events of a view that sets one property to the same value on many objects.
 * OnEnterView builds the shared MO_Editor from the XML on the button that opened the view. The
 * chosen property name lives in the view context under ":ATTRIBUTE", and one value control per
 * type is shown to match it. The controls take their lists from the editor's valueHash, and the
 * "dsObjects" presentation receives the editor's objects. OnSetValue writes the entered value to
 * the chosen rows in one transaction. Every other handler returns at once until OnEnterView has
 * set the editor.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using AlfaClassAttribute = AlfaCore.AlfaClassAttribute;
using AlfaExecutable = AlfaCore.AlfaExecutable;
using AlfaMethodAttribute = AlfaCore.AlfaMethodAttribute;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class MultiObjectEx_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Null until OnEnterView succeeds; it is reset to null when no objects are found.
        /// </summary>
        private MO_Editor editor;
        /// <summary>
        /// The property currently being edited; it is refreshed whenever the ":ATTRIBUTE" context
        /// value changes.
        /// </summary>
        private AlfaProperty property;
        /// <summary>
        /// Name of both the attribute selector control and the context value that holds the chosen
        /// property name.
        /// </summary>
        private const string ATTRIBUTE_SELECTOR_CONTROL_NAME = ":ATTRIBUTE";

        public MultiObjectEx_EditorHandler()
        {
        }

        /// <summary>
        /// Runs only when the view was opened by a presentation object with a current action and
        /// button. The button's XmlDef is the editor definition, and the action's reference becomes
        /// the base reference for all queries.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                if (!(aView.Activator is AlfaPresentationObject))
                    return;
                AlfaPresentationObject activator = (AlfaPresentationObject)aView.Activator;
                if (activator.CurrentActionInfo == null || activator.CurrentActionInfo.Button == null)
                    return;
                AlfaReference reference = activator.CurrentActionInfo.Reference;
                this.editor = new MO_Editor(this.Cntx.ModelSource);
                this.editor.ReadXml(activator.CurrentActionInfo.Button.XmlDef);
                this.editor.Init(aView, reference);
                if (this.editor.IsEmpty)
                {
                    this.editor = (MO_Editor)null;
                    // Thrown inside the try, so the catch below records it in the view's error
                    // state instead of letting it propagate.
                    throw new AlfaSolutionException(SolTr.Translate("No objects have been found."));
                }
                // Preselects the first attribute so that GetCurrentProperty finds a property and
                // one value control becomes visible.
                if (this.editor.Attributes.Count > 0)
                    aView.PutCntxValue(":ATTRIBUTE", (AlfaValue)new AlfaStrValue(this.editor.Attributes[0].PropertyName));
                this.property = this.GetCurrentProperty(aView);
                this.SetControls(aView, this.property);
                this.OnGetAttributes(aView, aView.FindControl(":ATTRIBUTE"));
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Fills the selector with the property names as values and their captions as display text,
        /// where a name with no property keeps its raw text. The row named in the context is then
        /// selected, or the first row when the context value is empty.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public virtual void OnGetAttributes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (this.editor == null)
                    return;
                AlfaStrArray propertyNames = this.editor.PropertyNames;
                AlfaStrArray anStrArray = new AlfaStrArray();
                for (int index = 0; index < propertyNames.Count; ++index)
                {
                    string aPropName = propertyNames[index];
                    AlfaProperty property = this.editor.BaseClass.GetProperty(propertyNames[index]);
                    if (property != null)
                        aPropName = this.Cntx.GetPropertyCaption(this.editor.BaseClass, property, true);
                    anStrArray.Add(aPropName);
                }
                // The caption list is built in the same order as the names and is applied to the
                // new data set by the call that follows.
                aCtrl.DataSet = this.Cntx.CreateStringDataSet((IEnumerable<string>)propertyNames, false, false, false);
                CommonUtil.TranslateStringDataSet(aCtrl.DataSet, anStrArray);
                string cntxStrValue = aView.GetCntxStrValue(":ATTRIBUTE");
                if (!string.IsNullOrEmpty(cntxStrValue))
                    aCtrl.DataSet.Select(cntxStrValue, true);
                else
                    aCtrl.DataSet.Select(0, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Stores the Name column of the first selected row as the chosen property, then refreshes
        /// the property and the control visibility; with no selected row nothing changes.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnPutControlData")]
        public virtual void OnSelectAttribute(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (this.editor == null)
                    return;
                if (AlfaDataSet.IsNullOrEmpty(aCtrl.DataSet))
                    return;
                for (int aRow = 0; aRow < aCtrl.DataSet.Count; ++aRow)
                {
                    if (aCtrl.DataSet[aRow].IsSelected)
                    {
                        aView.PutCntxValue(":ATTRIBUTE", (AlfaValue)new AlfaStrValue(aCtrl.DataSet.GetString(aRow, "Name", false)));
                        this.property = this.GetCurrentProperty(aView);
                        this.SetControls(aView, this.property);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Fills the visible value control from the context value stored under the control's own
        /// name. Enum strings and references get a list from valueHash; the other types get text.
        /// It returns without filling anything when the property is no longer among the attributes.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public virtual void OnGetControlValue(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (this.editor == null)
                    return;
                if (this.property == null)
                    return;
                if (this.editor.GetAttributeByName(this.property.Name) == null)
                    return;
                switch (this.property.Type)
                {
                    case AlfaValueType.String:
                        if (this.editor.IsEnumProperty(this.property))
                        {
                            // The allowed values are copied into the control. If the context value
                            // is in the first column it is selected; otherwise the first row is
                            // selected and stored back in the context. For example, a context
                            // value "Closed" against a list of "Open" and "Draft" selects "Open"
                            // and stores it.
                            AlfaDataSet anObj1_1 = (AlfaDataSet)this.editor.ValueHash[(object)this.property.Name];
                            if (aCtrl.DataSet == null)
                                aCtrl.DataSet = this.Cntx.CreateDataSet();
                            aCtrl.DataSet.CopyFrom(anObj1_1);
                            string cntxStrValue1 = aView.GetCntxStrValue(aCtrl.Name);
                            if (aCtrl.DataSet.GetColumnStrArray(0, false).IndexOf(cntxStrValue1) != -1)
                            {
                                aCtrl.DataSet.Select(cntxStrValue1, true);
                                return;
                            }
                            aCtrl.DataSet.Select(0, true);
                            if (aCtrl.DataSet.Count > 0)
                                cntxStrValue1 = aCtrl.DataSet.GetColumnStrArray(0, false)[0];
                            aView.PutCntxValue(aCtrl.Name, (AlfaValue)new AlfaStrValue(cntxStrValue1));
                            return;
                        }
                        aCtrl.Data = aView.GetCntxStrValue(aCtrl.Name);
                        return;
                    case AlfaValueType.Date:
                        DateTime cntxDateValue = aView.GetCntxDateValue(aCtrl.Name);
                        // DateTime.MinValue stands for no value and leaves the control as it is.
                        if (!(cntxDateValue != DateTime.MinValue))
                            return;
                        aCtrl.Data = cntxDateValue.ToShortDateString();
                        return;
                    case AlfaValueType.Integer:
                        int anIntValue1 = aView.GetCntxIntValue(aCtrl.Name);
                        // int.MinValue stands for no value, as double.MinValue does for reals
                        // below.
                        if (anIntValue1 == int.MinValue)
                            return;
                        aCtrl.Data = anIntValue1.ToString();
                        return;
                    case AlfaValueType.Real:
                        double cntxRealValue = aView.GetCntxRealValue(aCtrl.Name);
                        if (cntxRealValue == double.MinValue)
                            return;
                        // Formats the value with the property's precision; for example, precision
                        // 2 turns 3.14159 into "3.14".
                        aCtrl.Data = cntxRealValue.ToString("F" + (object)this.property.Precision);
                        return;
                    case AlfaValueType.Boolean:
                        aCtrl.Data = aView.GetCntxBoolValue(aCtrl.Name).ToString();
                        return;
                    case AlfaValueType.Reference:
                        if (this.editor.ValueHash != null)
                        {
                            AlfaDataSet anObj1_2 = (AlfaDataSet)this.editor.ValueHash[(object)this.property.Name];
                            if (aCtrl.DataSet == null)
                                aCtrl.DataSet = this.Cntx.CreateDataSet();
                            aCtrl.DataSet.CopyFrom(anObj1_2);
                            // Same rule as for enums, but it matches rows by reference; when the
                            // list is empty, the old reference is written back.
                            AlfaReference cntxRefValue = aView.GetCntxRefValue(aCtrl.Name);
                            if (aCtrl.DataSet.Rows.IndexOf(cntxRefValue) != -1)
                            {
                                aCtrl.DataSet.Select(cntxRefValue, true);
                                return;
                            }
                            aCtrl.DataSet.Select(0, true);
                            if (aCtrl.DataSet.Count > 0)
                                cntxRefValue = aCtrl.DataSet[0].Reference;
                            aView.PutCntxValue(aCtrl.Name, (AlfaValue)new AlfaRefValue(cntxRefValue));
                            return;
                        }
                        return;
                    default:
                        return;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Hands the objects to the presentation and then clears them, so the next refresh runs
        /// GetObjects again with the presentation's base reference and shows current values.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetOjects(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (this.editor == null)
                    return;
                if (this.editor.Objects == null)
                    this.editor.GetObjects(anObject.BaseReference);
                anObject.DataSet = this.editor.Objects;
                this.editor.Objects = (AlfaDataSet)null;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Writes the value of the control that matches the property's type to each chosen row of
        /// "dsObjects". All rows count as chosen when nothing is selected. Empty or sentinel values
        /// are written only when the attribute may be null. An error on one row is swallowed so
        /// that the other rows are still processed.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
        public virtual void OnSetValue(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (this.editor == null || this.property == null)
                    return;
                AlfaDataSet controlDataSet = aView.GetControlDataSet("dsObjects");
                if (AlfaDataSet.IsNullOrEmpty(controlDataSet))
                    return;
                MO_EditorAttribute attributeByName = this.editor.GetAttributeByName(this.property.Name);
                if (attributeByName == null)
                    return;
                this.Cntx.StartTransaction();
                bool flag = false;
                try
                {
                    AlfaRefArray selection = controlDataSet.Selection;
                    for (int aRow = 0; aRow < controlDataSet.Count; ++aRow)
                    {
                        AlfaReference reference = controlDataSet[aRow].Reference;
                        // An empty selection means every row in the set is updated.
                        if (selection.Count == 0 || selection.Contains(reference))
                        {
                            try
                            {
                                AlfaInstance instanceForUpdate = this.Cntx.GetInstanceForUpdate(reference);
                                // Rows with no instance for update are skipped, and so are rows
                                // without edit rights when CheckRights is on.
                                if (instanceForUpdate != null && (!this.editor.CheckRights || this.Cntx.RightsManager.HasEditRights(instanceForUpdate.Reference)))
                                {
                                    switch (this.property.Type)
                                    {
                                        case AlfaValueType.String:
                                            if (this.editor.IsEnumProperty(this.property))
                                            {
                                                string str = aView.GetCntxStrValue(":ENUM").Trim();
                                                // With ":ENUM" blank and CanBeNull false the row is
                                                // left alone; with CanBeNull true an empty string is
                                                // written.
                                                if (!string.IsNullOrEmpty(str) || attributeByName.CanBeNull)
                                                {
                                                    instanceForUpdate.PutValue(this.property.Name, str);
                                                    continue;
                                                }
                                                continue;
                                            }
                                            string anObj = aView.GetCntxStrValue(":STRING").Trim();
                                            if (!string.IsNullOrEmpty(anObj) || attributeByName.CanBeNull)
                                            {
                                                instanceForUpdate.PutValue(this.property.Name, anObj);
                                                continue;
                                            }
                                            continue;
                                        case AlfaValueType.Date:
                                            DateTime anObj1_1 = aView.GetCntxDateValue(":DATE");
                                            if (!(anObj1_1 == DateTime.MinValue) || attributeByName.CanBeNull)
                                            {
                                                instanceForUpdate.PutValue(this.property.Name, anObj1_1);
                                                continue;
                                            }
                                            continue;
                                        case AlfaValueType.Boolean:
                                            // Booleans have no empty state, so they are always
                                            // written.
                                            bool anObj2 = aView.GetCntxBoolValue(":BOOL");
                                            instanceForUpdate.PutValue(this.property.Name, anObj2);
                                            continue;
                                        case AlfaValueType.Integer:
                                            int aNum = aView.GetCntxIntValue(":INTEGER");
                                            if (aNum != int.MinValue || attributeByName.CanBeNull)
                                            {
                                                instanceForUpdate.PutValue(this.property.Name, aNum);
                                                continue;
                                            }
                                            continue;
                                        case AlfaValueType.Real:
                                            double anObj1_2 = aView.GetCntxRealValue(":REAL");
                                            if (anObj1_2 != double.MinValue || attributeByName.CanBeNull)
                                            {
                                                instanceForUpdate.PutValue(this.property.Name, anObj1_2);
                                                continue;
                                            }
                                            continue;
                                        case AlfaValueType.Reference:
                                            AlfaReference cntxRefValue = aView.GetCntxRefValue(":REFERENCE");
                                            if (!cntxRefValue.IsEmpty || attributeByName.CanBeNull)
                                            {
                                                // An empty reference clears the value rather than
                                                // storing the empty reference.
                                                if (cntxRefValue.IsEmpty)
                                                {
                                                    instanceForUpdate.ClearValue(this.property.Name, false);
                                                    continue;
                                                }
                                                instanceForUpdate.PutValue(this.property.Name, cntxRefValue);
                                                continue;
                                            }
                                            continue;
                                        default:
                                            continue;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Reached only when the loop finishes; an exception outside the per-row try
                    // leaves flag false, and the finally passes that to EndTransaction.
                    flag = true;
                }
                finally
                {
                    this.Cntx.EndTransaction(flag);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Does nothing; the editor stays in its field.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
        }

        /// <summary>
        /// Returns null when there is no editor or no chosen name; otherwise it looks the name up
        /// on the editor's class.
        /// </summary>
        private AlfaProperty GetCurrentProperty(IAlfaView aView)
        {
            if (this.editor == null)
                return (AlfaProperty)null;
            string cntxStrValue = aView.GetCntxStrValue(":ATTRIBUTE");
            return string.IsNullOrEmpty(cntxStrValue) ? (AlfaProperty)null : this.editor.BaseClass.GetProperty(cntxStrValue);
        }

        /// <summary>
        /// Hides all seven value controls, then shows the one for the property's type, with enum
        /// strings on ":ENUM" and other strings on ":STRING". Controls missing from the view are
        /// ignored, and a null property leaves all of them hidden. These names match the context
        /// keys that OnSetValue reads.
        /// </summary>
        private void SetControls(IAlfaView aView, AlfaProperty aProp)
        {
            IAlfaControl vallaFentrol1 = aView.FindControl(":ENUM");
            IAlfaControl vallaFentrol2 = aView.FindControl(":STRING");
            IAlfaControl vallaFentrol3 = aView.FindControl(":DATE");
            IAlfaControl vallaFentrol4 = aView.FindControl(":BOOL");
            IAlfaControl vallaFentrol5 = aView.FindControl(":REFERENCE");
            IAlfaControl vallaFentrol6 = aView.FindControl(":INTEGER");
            IAlfaControl vallaFentrol7 = aView.FindControl(":REAL");
            if (vallaFentrol1 != null)
                vallaFentrol1.Visible = false;
            if (vallaFentrol2 != null)
                vallaFentrol2.Visible = false;
            if (vallaFentrol3 != null)
                vallaFentrol3.Visible = false;
            if (vallaFentrol4 != null)
                vallaFentrol4.Visible = false;
            if (vallaFentrol5 != null)
                vallaFentrol5.Visible = false;
            if (vallaFentrol6 != null)
                vallaFentrol6.Visible = false;
            if (vallaFentrol7 != null)
                vallaFentrol7.Visible = false;
            if (aProp == null)
                return;
            switch (aProp.Type)
            {
                case AlfaValueType.String:
                    if (this.editor.IsEnumProperty(aProp))
                    {
                        if (vallaFentrol1 == null)
                            break;
                        vallaFentrol1.Visible = true;
                        break;
                    }
                    if (vallaFentrol2 == null)
                        break;
                    vallaFentrol2.Visible = true;
                    break;
                case AlfaValueType.Date:
                    if (vallaFentrol3 == null)
                        break;
                    vallaFentrol3.Visible = true;
                    break;
                case AlfaValueType.Real:
                    if (vallaFentrol7 == null)
                        break;
                    vallaFentrol7.Visible = true;
                    break;
                case AlfaValueType.Boolean:
                    if (vallaFentrol4 == null)
                        break;
                    vallaFentrol4.Visible = true;
                    break;
                case AlfaValueType.Reference:
                    if (vallaFentrol5 == null)
                        break;
                    vallaFentrol5.Visible = true;
                    break;
                case AlfaValueType.Integer:
                    if (vallaFentrol6 == null)
                        break;
                    vallaFentrol6.Visible = true;
                    break;
            }
        }
    }
}
