/*
 * Edits a questionnaire question: it loads, checks and saves the question's answer settings and
 * its list of custom properties shown during evaluation. OnEnterView reads the stored
 * EditableCustomProperties JSON into config and works out whether the question is locked. It then
 * adds a checkbox and a control-type combo box for each custom property and disables the core
 * fields when the question is locked. The OnGetControlData callbacks rebuild each control's data
 * set and visibility from the free-form and multi-select flags. OnExitView checks that the flag
 * combination is valid, clears the values that no longer apply, and writes the checked properties
 * back as JSON through the dynControls list built on entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;
using Newtonsoft.Json;
using static ITPlanSolution.QuestionnaireIndicatorManager;

namespace ITPlanSolution
{
    /// <summary>
    /// The fields carry state from OnEnterView to the callbacks and to OnExitView, so those methods
    /// expect OnEnterView to have run on the same instance first.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class QUEST_EditorHandler : AlfaExecutable
    {

        /// <summary>
        /// The QuestionaryIndicator class is set in OnEnterView before the dynamic controls are
        /// built, because their captions are read from it.
        /// </summary>
        AlfaClass aQuestionaryIndicator;
        /// <summary>
        /// This is the stored custom-property configuration. It stays null when the question has no
        /// EditableCustomProperties JSON, and then every checkbox starts unchecked.
        /// </summary>
        List<QI_EditableCustomProperties> config;
        /// <summary>
        /// This is false once the question is used by any questionnaire (see CanEditQuestion), and
        /// DisableControls then locks the core answer fields.
        /// </summary>
        bool bCanEdit = true;


        /// <summary>
        /// The two prefixes differ right after "QICustom", so a StartsWith check on the name prefix
        /// matches only checkboxes and never the combo boxes.
        /// </summary>
        string Ctrl_CustomPropertyNamePrefix = "QICustom-";
        string Ctrl_CustomPropertyRenderPrefix = "QICustomType-";

        /// <summary>
        /// This holds every checkbox and combo box made by AddCustomPropertiesControls. OnExitView
        /// reads their Data from this list to build the saved configuration.
        /// </summary>
        List<AlfaControl> dynControls = new List<AlfaControl>();

        public QUEST_EditorHandler()
        {
        }

        /// <summary>
        /// Builds a checkbox and a combo box for each custom property, then sets their starting
        /// state from config. Nothing is added when no custom properties exist.
        /// </summary>
        void AddCustomPropertiesControls(IAlfaView aView)
        {
            List<AlfaProperty> lstProps = QI_EditableCustomProperties.GetQuestionaryIndicatorCustomProperties(Cntx.ModelSource);
            if (lstProps.Count == 0)
            {
                return;
            }
            AlfaClass aClass = this.Cntx.ModelSource.FindClassByName("QuestionaryIndicator");
            AlfaControl? aPage = null;
            // When a "Tab1" control exists, the new controls go on a fresh page under it;
            // otherwise they are added straight to the view.
            IAlfaControl? aRef = aView.FindControl("Tab1");
            if (aRef != null)
            {
                aPage = (AlfaControl)aRef;

            }
            AlfaControl aCtrlFrame = null;

            int i = 1;
            if (aPage != null)
            {
                AlfaControlDef def = new AlfaControlDef();
                def.Type = "Page";
                def.Name = "CustomPageQI" + aPage.Controls.Count + 1;
                def.Caption = Tr.TranslateMM(aQuestionaryIndicator.Caption) + " " + SolTr.Translate("Custom Properties");
                aCtrlFrame = new AlfaControl((AlfaView)aView, def, def.Name + "_" + AlfaGuid.New());
                aPage.Controls.Add(aCtrlFrame);
                aCtrlFrame.Parent = aPage;
            }
            // Add CheckBox and ComboBox for each property
            int tabIndex = 0; int top = 30;
            // The layout starts at top 30 and moves down 50 per control. The first property's
            // checkbox sits at 30 and its combo at 80, and the next checkbox at 130. TabIndex
            // counts up 0, 1, 2 in the same order.
            for (int iP = 0; iP < lstProps.Count; iP++)
            {
                AlfaProperty prop = lstProps[iP];
                string sPropertyName = "";
                List<ControlType> controlTypes = QI_EditableCustomProperties.GetControlTypes(prop, out sPropertyName, Cntx.ModelSource);
                // Properties with no usable control type, or whose list contains None, get no
                // controls at all.
                if (controlTypes.Count == 0 || controlTypes.Contains(ControlType.None))
                {
                    continue;
                }
                // A single GUID is shared by a property's checkbox and combo box. Their names then
                // differ only in the prefix, which lets the pair be matched later by swapping
                // prefixes.
                string sCtrlNameUnid = AlfaGuid.New();
                AlfaDataSet dset_CtrlType = null;

                // -------------------------
                AlfaControlDef set_edtName = new AlfaControlDef(); ;
                set_edtName.Name = Ctrl_CustomPropertyNamePrefix + prop.Name + "_" + sCtrlNameUnid;
                set_edtName.Type = "CheckBox";

                // -------------------------		
                AlfaControlDef set_edtType = new AlfaControlDef();
                set_edtType.Name = Ctrl_CustomPropertyRenderPrefix + prop.Name + "_" + sCtrlNameUnid;
                set_edtType.Type = "ComboBox";
                // -------------------------
                string caption = Tr.TranslateMM(aQuestionaryIndicator.GetPropertyCaption(prop, true));
                set_edtName.Caption = caption;
                set_edtName.PropertyName = "";
                set_edtName.ValueType = AlfaValueType.String;
                set_edtName.Width = aView.ViewDef.Width - 50;
                set_edtName.Height = 20;
                set_edtName.TabIndex = tabIndex++;
                set_edtName.Left = 10;
                set_edtName.Top = top;
                set_edtName.Accessibility = ((AlfaView)aView).ViewDef.Accessibility;
                set_edtName.Visibility = ((AlfaView)aView).ViewDef.Visibility;
                set_edtName.Hint = string.Format(SolTr.Translate("Select the checkbox to make the {0} available in the questionnaire evaluation of this question."), Tr.TranslateMM(aClass.GetPropertyCaption(prop.Name, true)));
                // -------------------------
                // -------------------------
                top += 50;
                set_edtType.Caption = Tr.TranslateMM(set_edtName.Caption) + " " + SolTr.Translate("Control Type");
                set_edtType.PropertyName = "";
                set_edtType.ValueType = AlfaValueType.String;
                set_edtType.Width = aView.ViewDef.Width - 50;
                set_edtType.Height = 20;
                set_edtType.TabIndex = tabIndex++;
                set_edtType.Left = 10;
                set_edtType.Top = top;
                set_edtType.Accessibility = ((AlfaView)aView).ViewDef.Accessibility;
                set_edtType.Visibility = ((AlfaView)aView).ViewDef.Visibility;
                set_edtType.Hint = string.Format(SolTr.Translate("Select the representation of values for {0} when answering this question in the context of the questionnaire evaluation."), Tr.TranslateMM(aClass.GetPropertyCaption(prop.Name, true)));



                top += 50;
                // -------------------------
                if (controlTypes != null && controlTypes.Count > 0)
                {
                    // Each row's value is the enum name and its display text is the translated
                    // name. Range collects the same names joined by ";", for example two types
                    // give "A;B".
                    dset_CtrlType = new AlfaDataSet("Name");
                    for (int j = 0; j < controlTypes.Count; j++)
                    {
                        dset_CtrlType.AddEmptyRow();
                        AlfaStrValue crt = new AlfaStrValue(controlTypes[j].ToString(), QuestionnaireIndicatorManager.GetControlTypeTranslation(controlTypes[j]));
                        dset_CtrlType.PutValue(dset_CtrlType.Count - 1, "Name", crt);
                        if (!string.IsNullOrEmpty(set_edtType.Range))
                        {
                            set_edtType.Range += ";";
                        }
                        set_edtType.Range += controlTypes[j].ToString();
                    }
                }

                AlfaMethod MethodGetData = new AlfaMethod("OnGetControlData", "OnGetCustomPropertyControl");
                set_edtType.Methods.Add(MethodGetData);
                MethodGetData = new AlfaMethod("OnGetControlData", "OnGetCustomPropertyName");
                set_edtName.Methods.Add(MethodGetData);

                // -------------------------
                AlfaControl ctrl_Name = new AlfaControl((AlfaView)aView, set_edtName, set_edtName.Name + "_" + sCtrlNameUnid);
                AlfaControl ctrl_ctrlType = new AlfaControl((AlfaView)aView, set_edtType, set_edtType.Name + "_" + sCtrlNameUnid);
                // Tag keeps the plain property name. Both the preset loop below and OnExitView
                // read it back instead of parsing the control name.
                ctrl_Name.Tag = prop.Name;
                ctrl_ctrlType.Tag = prop.Name;
                if (aCtrlFrame != null)
                {
                    aCtrlFrame.Controls.Add(ctrl_Name);
                    ctrl_Name.Parent = aCtrlFrame;
                    aCtrlFrame.Controls.Add(ctrl_ctrlType);
                    ctrl_ctrlType.Parent = aCtrlFrame;
                }
                else
                {
                    ((AlfaView)aView).Controls.Add(ctrl_Name);
                    ctrl_Name.Parent = (AlfaView)aView;
                    ((AlfaView)aView).Controls.Add(ctrl_ctrlType);
                    ctrl_ctrlType.Parent = (AlfaView)aView;
                }

                i += 2;
                //Data
                if (ctrl_Name != null && dset_CtrlType != null)
                {
                    ctrl_Name.DataSet = dset_CtrlType;
                }
                if (ctrl_ctrlType != null && dset_CtrlType != null)
                {
                    ctrl_ctrlType.DataSet = dset_CtrlType;
                }
                //saving control references
                if (ctrl_Name != null)
                {
                    dynControls.Add(ctrl_Name);
                }
                if (ctrl_ctrlType != null)
                {
                    dynControls.Add(ctrl_ctrlType);
                }
            }

            // This second pass applies the stored config. A checkbox is checked only when config
            // has an entry for that property with Included true.
            for (int i_ctrl = 0; i_ctrl < dynControls.Count; i_ctrl++)
            {
                string propName;
                AlfaControl aCtrl = dynControls[i_ctrl];

                if (aCtrl.Name.StartsWith(Ctrl_CustomPropertyNamePrefix))
                {
                    propName = (string)aCtrl.Tag;

                    string controlType = "";
                    bool controlIncluded = false;
                    if (config != null)
                    {
                        QI_EditableCustomProperties property = config.Find(e => e.PropertyName == propName && e.Included == true);
                        if (property != null)
                        {
                            controlIncluded = true;
                            controlType = property.ControlType.ToString();
                        }
                    }
                    if (controlIncluded)
                    {
                        aCtrl.Data = "True";
                    }

                    // The partner combo box is found by swapping the prefix, for example
                    // "QICustom-Cost_x" becomes "QICustomType-Cost_x".
                    AlfaControl aCtrlType = dynControls.Find(e => e.Name == aCtrl.Name.Replace(Ctrl_CustomPropertyNamePrefix, Ctrl_CustomPropertyRenderPrefix));

                    if (aCtrlType != null && aCtrlType.DataSet != null)
                    {
                        // The stored control type is selected by its enum name; with none stored,
                        // the first row is selected instead.
                        if (!string.IsNullOrEmpty(controlType))
                        {
                            aCtrlType.DataSet.Select(controlType, true);
                        }
                        else
                        {
                            aCtrlType.DataSet.Select(0, true);
                        }
                    }
                }
            }
        }



        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetValuesIgnored(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                bool bFreeForm = Cntx.GetBoolValue(aView.BaseReference, "EnablesFreeFormTextAnswers");
                if (aCtrl != null)
                {
                    aCtrl.Enabled = !bFreeForm;
                    if (!aCtrl.Enabled && aCtrl.DataSet != null)
                    {
                        var dstTmp = new AlfaDataSet("Name");
                        dstTmp.AddEmptyRow();
                        dstTmp.SelectAll(true);
                        aCtrl.DataSet = dstTmp;
                        return;
                    }
                }

                // Only a control bound to ValuesIgnoredForComputation gets the answer list; this
                // method is also called directly from OnRefreshControls.
                if (aCtrl.PropertyName != "ValuesIgnoredForComputation")
                {
                    return;
                }

                var refs = Cntx.GetRefArrayValue(aView.BaseReference, "ValuesIgnoredForComputation");
                AlfaReference refAnswerSet = Cntx.GetRefValue(aView.BaseReference, "Range");
                // With no answer set chosen there are no answers to offer, so the control's
                // current data set is left unchanged.
                if (AlfaReference.IsNullOrEmpty(refAnswerSet))
                    return;
                var aSQL = new AlfaSql("Answer", "Name", "SortNumberNum");
                // Single quotes in the reference text are doubled so the value stays inside the
                // quoted SQL literal.
                aSQL.Where = " AnswerSet = '" + refAnswerSet.ToString().Replace("'", "''") + "'";
                AlfaDataSet dst = Cntx.GetDataSet(aSQL);
                if (refs != null)
                {
                    dst.Select(refs, true);
                }
                aCtrl.DataSet = dst;
            }
            catch (Exception e)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(e, AppError.Error);
            }
        }


        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetValueSelector(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaControl? aCtrlDest = (AlfaControl?)aView.FindControl("edtValue");
                if (aCtrlDest == null)
                {
                    return;
                }
                try
                {
                    // Failures here, such as a missing edtRange control or an empty RefImage, are
                    // swallowed. edtValue then keeps its previous base reference.
                    aCtrlDest.BaseReference = ((AlfaView)aView).FindControl("edtRange").RefImage.Reference;
                }
                catch (Exception)
                {

                }
            }
            catch (Exception e)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Disables the five core answer fields when bCanEdit is false. A control that is not found
        /// is skipped.
        /// </summary>
        void DisableControls(IAlfaView aView)
        {
            if (!bCanEdit)
            {
                AlfaControl aCtrl = aView.FindControlByProperty("Range");
                if (aCtrl != null) aCtrl.Enabled = false;
                aCtrl = aView.FindControlByProperty("Value");
                if (aCtrl != null) aCtrl.Enabled = false;
                aCtrl = aView.FindControlByProperty("EnablesFreeFormTextAnswers");
                if (aCtrl != null) aCtrl.Enabled = false;
                aCtrl = aView.FindControlByProperty("EnablesMultiSelectAnswers");
                if (aCtrl != null) aCtrl.Enabled = false;
                aCtrl = aView.FindControlByProperty("ScoringAggregationLogic");
                if (aCtrl != null) aCtrl.Enabled = false;
            }
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {



            string sJson = Cntx.GetStrValue(aView.BaseReference, "EditableCustomProperties");
            if (!string.IsNullOrEmpty(sJson))
            {
                // An empty string leaves config at its earlier value, which is null on a fresh
                // instance.
                config = JsonConvert.DeserializeObject<List<QI_EditableCustomProperties>>(sJson);
            }
            bCanEdit = CanEditQuestion(aView.BaseReference);
            aQuestionaryIndicator = Cntx.FindClassByName("QuestionaryIndicator");
            AddCustomPropertiesControls(aView);
            DisableControls(aView);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }
            if (aView.ErrorState.IsError)
            {
                return;
            }
            bool bFreeForm = Cntx.GetBoolValue(aView.BaseReference, "EnablesFreeFormTextAnswers");
            bool bAllowMultipleItems = Cntx.GetBoolValue(aView.BaseReference, "EnablesMultiSelectAnswers");

            // Free-form and multi-select answers cannot both be on. Throwing here stops the save
            // with a translated message.
            if (bAllowMultipleItems && bFreeForm)
                throw new Exception(SolTr.Translate("The question cannot enable both Free Form Text Answers and Multi-Select Answers"));

            // The aggregation logic is kept only for a multi-select question that is not
            // free-form; every other combination clears it.
            if (bFreeForm || !bAllowMultipleItems)
            {
                Cntx.ClearValue(aView.BaseReference, "ScoringAggregationLogic");
            }

            // A free-form question has no answer set, so its range, default value, multi-select
            // flag and every ignored-value relation are removed.
            if (bFreeForm)
            {
                Cntx.ClearValue(aView.BaseReference, "Range");
                Cntx.ClearValue(aView.BaseReference, "Value");
                Cntx.PutValue(aView.BaseReference, "EnablesMultiSelectAnswers", false);
                var refsIgnored = Cntx.GetRefArrayValue(aView.BaseReference, "ValuesIgnoredForComputation");
                if (refsIgnored != null)
                {
                    for (int i = 0; i < refsIgnored.Count; i++)
                    {
                        Cntx.RemoveRelation(aView.BaseReference, "ValuesIgnoredForComputation", refsIgnored[i]);
                    }
                }
            }
            else if (AlfaReference.IsNullOrEmpty(Cntx.GetRefValue(aView.BaseReference, "Range")))
            {
                throw new Exception(Tr.Translate("Select an answer set or enable free form text answers for this question."));
            }

            //Update SortNumber if needed
            QuestionnaireIndicatorManager.UpdateQuestionSortNumber(Cntx, aView.BaseReference);

            // Save configuration to QuestionaryIndicator

            List<QI_EditableCustomProperties> setProps = new List<QI_EditableCustomProperties>();

            //Save properties config
            for (int i_ctrl = 0; i_ctrl < dynControls.Count; i_ctrl++)
            {
                AlfaControl aCtrl = dynControls[i_ctrl];

                if (aCtrl.Name.StartsWith(Ctrl_CustomPropertyNamePrefix))
                {
                    string propName = (string)aCtrl.Tag;
                    // The checkbox counts as checked for "1" or any casing of "true". The preset
                    // loop writes "True".
                    if (aCtrl.Data == "1" || aCtrl.Data.ToLower() == "true")
                    {
                        ControlType crt;
                        AlfaControl aCtrlT = dynControls.Find(e => e.Name == aCtrl.Name.Replace(Ctrl_CustomPropertyNamePrefix, Ctrl_CustomPropertyRenderPrefix));
                        if (Enum.TryParse(aCtrlT.Data, out crt) && crt != ControlType.None)
                        {
                            QI_EditableCustomProperties p = new QI_EditableCustomProperties();
                            p.PropertyName = propName;
                            p.Included = true;
                            p.ControlType = crt;
                            setProps.Add(p);
                        }
                    }
                }
            }
            // The JSON replaces the whole stored EditableCustomProperties value, and OnEnterView
            // reads it back next time.
            string sJson = JsonConvert.SerializeObject(setProps);
            Cntx.PutValue(aView.BaseReference, "EditableCustomProperties", sJson);

            //Point of extension. To be overriden in descendants
            return;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetScoreAggregationLogic(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaControl aScoreAggregator = aView.FindControlByProperty("ScoringAggregationLogic");
                if (aScoreAggregator != null)
                {
                    AlfaDataSet dst = new AlfaDataSet("");
                    dst.AddColumn("Name", AlfaValueType.String, true);

                    // When the aggregation control is hidden or the enum is not found, the list
                    // stays empty and falls through to the single-"Sum" fallback below.
                    if (aScoreAggregator.Visible)
                    {
                        dst.Clear();
                        if (!dst.Columns.Contains("Name")) dst.AddColumn("Name", AlfaValueType.String, true);
                        AlfaEnum loEnum = Cntx.ModelSource.EnumManager.FindEnum("ScoringAggregationLogicType");
                        if (loEnum != null)
                        {
                            string sCurrentValue = Cntx.GetStrValue(aView.BaseReference, "ScoringAggregationLogic");
                            // An empty stored value is treated as "Sum", so "Sum" is preselected
                            // when it is one of the enum's values.
                            if (string.IsNullOrEmpty(sCurrentValue))
                                sCurrentValue = "Sum";

                            for (int i = 0; i < loEnum.Items.Count; i++)
                            {
                                string sValue = loEnum.Items[i].NativeValue.ToString();
                                dst.AddEmptyRow();
                                dst.PutValue(dst.Count - 1, "Name", sValue);
                                if (sValue == sCurrentValue)
                                {
                                    dst.Select(sCurrentValue, true);
                                }
                            }
                        }
                    }

                    // This fallback always gives the control one selected "Sum" row, so it never
                    // ends up with an empty list.
                    if (dst.Count == 0)
                    {
                        if (!dst.Columns.Contains("Name")) dst.AddColumn("Name", AlfaValueType.String, true);
                        dst.AddEmptyRow();
                        dst.PutValue(dst.Count - 1, "Name", "Sum");
                        dst.SelectAll(true);
                    }

                    aScoreAggregator.DataSet = dst;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRangeData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                bool bFreeForm = Cntx.GetBoolValue(aView.BaseReference, "EnablesFreeFormTextAnswers");
                bool bAllowMultipleItems = Cntx.GetBoolValue(aView.BaseReference, "EnablesMultiSelectAnswers");

                if (bFreeForm)
                {
                    var dstTmp = new AlfaDataSet("Name");
                    aCtrl.DataSet = dstTmp;
                    return;
                }

                AlfaReference refRange = Cntx.GetRefValue(aView.BaseReference, "Range");
                var aSQLS = new AlfaSql("AnswerSet", "Name");
                AlfaDataSet dsS = Cntx.ModelSource.GetDataSet(aSQLS);
                dsS.AddEmptyRow();
                // All rows are deselected first, so at most the stored answer set ends up
                // selected.
                dsS.SelectAll(false);

                if (!AlfaReference.IsNullOrEmpty(refRange))
                {
                    dsS.Select(refRange, true);
                }
                dsS.Sort();
                aCtrl.DataSet = dsS;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }


        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnRefreshControls(IAlfaView aView, IAlfaControl aCtrl)
        {
            bool bFreeForm = false;
            bool bMultipleItems = false;
            try
            {
                bFreeForm = Cntx.GetBoolValue(aView.BaseReference, "EnablesFreeFormTextAnswers");
                bMultipleItems = Cntx.GetBoolValue(aView.BaseReference, "EnablesMultiSelectAnswers");
                string sCName = Cntx.GetStrValue(aView.BaseReference, "Name");

                AlfaControl aCtrlVR = aView.FindControlByProperty("Range");
                if (aCtrlVR != null)
                {
                    aCtrlVR.Visible = !bFreeForm;
                    // A hidden range control gets a single selected empty row in place of its old
                    // list.
                    if (!aCtrlVR.Visible && aCtrlVR.DataSet != null)
                    {
                        var dstTmp = new AlfaDataSet("Name");
                        dstTmp.AddEmptyRow();
                        dstTmp.SelectAll(true);
                        aCtrlVR.DataSet = dstTmp;
                    }
                }

                var aCtrlVRN = aView.FindControlByProperty("Name");
                if (aCtrlVRN != null)
                {
                    aCtrlVRN.Data = sCName;
                }

                AlfaControl aCrtScorAgre = aView.FindControlByProperty("ScoringAggregationLogic");
                if (aCrtScorAgre != null)
                {
                    aCrtScorAgre.Visible = !bFreeForm && bMultipleItems;
                    // A hidden aggregation control is reset to a single selected "Sum" row, which
                    // matches what OnExitView stores by clearing the value.
                    if (!aCrtScorAgre.Visible && aCrtScorAgre.DataSet != null)
                    {
                        var dstTmp = new AlfaDataSet("Name");
                        dstTmp.AddEmptyRow();
                        dstTmp.PutValue(dstTmp.Count - 1, "Name", "Sum");
                        dstTmp.SelectAll(true);
                        aCrtScorAgre.DataSet = dstTmp;
                    }
                }

                aCtrlVR = aView.FindControlByProperty("Value");
                if (aCtrlVR != null)
                {
                    aCtrlVR.Visible = !bFreeForm;
                    if (!aCtrlVR.Visible && aCtrlVR.DataSet != null)
                    {
                        aCtrlVR.DataSet.Clear();
                    }
                    // The default-value and ignored-value lists depend on the flags and the range,
                    // so they are rebuilt here on each refresh.
                    OnGetDefaultValue(aView, aCtrlVR);
                }
                aCtrlVR = aView.FindControlByProperty("ValuesIgnoredForComputation");
                if (aCtrlVR != null)
                {
                    aCtrlVR.Visible = !bFreeForm;
                    if (!aCtrlVR.Visible && aCtrlVR.DataSet != null)
                    {
                        aCtrlVR.DataSet.Clear();
                    }
                    OnGetValuesIgnored(aView, aCtrlVR);
                }
                aCtrlVR = aView.FindControlByProperty("EnablesMultiSelectAnswers");
                if (aCtrlVR != null)
                {
                    aCtrlVR.Visible = !bFreeForm;
                }
                aCtrlVR = aView.FindControlByProperty("EnablesFreeFormTextAnswers");
                if (aCtrlVR != null)
                {
                    // The free-form checkbox stays visible while multi-select is off. It also
                    // stays visible when both flags are on, so the conflict can be undone.
                    aCtrlVR.Visible = bFreeForm || !bMultipleItems;
                }
                aCtrlVR = (AlfaControl)aView.FindControl("Warning");
                if (aCtrlVR != null)
                {
                    aCtrlVR.Caption = "";
                    // This mirrors the check in OnExitView, so the conflict shows as a warning
                    // before the save is refused.
                    if (bFreeForm && bMultipleItems)
                    {
                        aCtrlVR.Caption = SolTr.Translate("The question cannot enable both Free Form Text Answers and Multi-Select Answers");
                    }

                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
            // This runs outside the try block, so the locked fields stay disabled even when the
            // refresh fails partway.
            DisableControls(aView);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetDefaultValue(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                bool bFreeForm = Cntx.GetBoolValue(aView.BaseReference, "EnablesFreeFormTextAnswers");
                if (aCtrl != null)
                {
                    aCtrl.Enabled = !bFreeForm;
                    if (!aCtrl.Enabled && aCtrl.DataSet != null)
                    {
                        var dstTmp = new AlfaDataSet("Name");
                        dstTmp.AddEmptyRow();
                        dstTmp.SelectAll(true);
                        aCtrl.DataSet = dstTmp;
                        return;
                    }
                }
                AlfaReference refsS = Cntx.GetRefValue(aView.BaseReference, "Range");
                // Null references are swapped for AlfaReference.Empty so that ToString and the
                // quoting below can still run.
                if (refsS == null) refsS = AlfaReference.Empty;
                AlfaReference refV = Cntx.GetRefValue(aView.BaseReference, "Value");
                if (refV == null) refV = AlfaReference.Empty;

                var aSQL = new AlfaSql("Answer", "Name");
                aSQL.Where = " AnswerSet = '" + refsS.ToString().Replace("'", "''") + "'";
                AlfaDataSet dst = Cntx.ModelSource.GetDataSet(aSQL);
                dst.AddEmptyRow();
                dst.SelectAll(false);
                if (!AlfaReference.IsNullOrEmpty(refV))
                {
                    dst.Select(refV, true);
                }
                dst.Sort();
                aCtrl.DataSet = dst;
                // Rebuilding the data set can leave the control enabled, so the lock is applied
                // again afterwards.
                DisableControls(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        bool CanEditQuestion(AlfaReference aQuestionRef)
        {
            string sSQL = " SELECT COUNT(1) AS TOTAL ";
            sSQL += " FROM QUESTIONARY Q1 ";
            sSQL += " WHERE EXISTS (SELECT 1 ";
            sSQL += " FROM QUESTIONARYINDICATOR I, QUESTIONARY Q ";
            sSQL += "   WHERE Q.REFSTR = I.QUESTIONARY ";
            sSQL += "   AND I.QUESTION = '" + aQuestionRef.ToString().Replace("'", "''") + "' ";
            sSQL += "   AND Q1.REFSTR = Q.REFSTR) ";
            int i = Cntx.ModelSource.GetDataSetSql(sSQL).GetInt(0, "TOTAL");
            return i == 0;
        }
    }
}
