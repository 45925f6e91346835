/*
 * Drives a two-tab risk evaluation view for a risk object chosen from the current user's open
 * assignments: a questionnaire of indicator values and a list of risks with damage and probability
 * ratings. OnEnterView builds the managers and the risk-object list and sets baseRef. OnGetDataSet
 * builds the selected tab's data set once and caches it in dsQuest or dsRisk. OnSave writes
 * changed rows back, each tab in its own transaction, and OnChangeBaseRef saves, drops both caches
 * and moves baseRef so the next data request rebuilds them. Ratings are stored as numbers and
 * shown as their semantic text, converted both ways through IndicatorType.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class RISK_RiskEvaluation_UC : AlfaExecutable
    {
        /// <summary>
        /// These are the cached grid data sets. Null means not built yet, which makes the Create
        /// methods rebuild them; OnChangeBaseRef relies on this to invalidate them.
        /// </summary>
        private AlfaDataSet dsQuest;
        private AlfaDataSet dsRisk;
        private AlfaDataSet dsRiskObjects;
        private RiskManager riskMngr;
        private EvaluationManager evMngr;
        /// <summary>
        /// The risk object that every query and save in this handler works on. It is set by
        /// CreateRiskObjectsDataSet and OnChangeBaseRef and is empty until then.
        /// </summary>
        AlfaReference baseRef = AlfaReference.Empty;
        public RISK_RiskEvaluation_UC() { }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The managers are created only here, and the data-building and save methods use
                // them, so those methods expect OnEnterView to have run first.
                riskMngr = new RiskManager(Cntx);
                evMngr = new EvaluationManager(Cntx);
                CreateRiskObjectsDataSet(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetRiskObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Hands over the list built in OnEnterView; it is not rebuilt on each request.
                aCtrl.DataSet = dsRiskObjects;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnChangeBaseRef(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Saving comes first so that edits made for the old object are written against the
                // old baseRef. The caches are then cleared so both tabs reload for the newly
                // chosen RiskObject.
                OnSave(aView, aCtrl);
                dsQuest = null;
                dsRisk = null;
                baseRef = Cntx.GetRefValue(aView.ContextReference, "RiskObject");
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnSave(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The questionnaire's transaction has already ended with success before the risk
                // save starts, so a failure in the second save does not undo the first. The
                // exception lands in the view's error state.
                SaveQuestionnaire(aView);
                SaveRiskEvaluation(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnCreateBookmark")]
        public void OnCreateBookmark(IAlfaView aView, AppBookMark bm)
        {
            try
            {
                // Without a chosen risk object the bookmark caption is left as it is. Every
                // exception in this method is swallowed, so bookmark creation does not fail from
                // here.
                AlfaReference riskObjRef = Cntx.GetRefValue(aView.ContextReference, "RiskObject");
                if (riskObjRef.IsEmpty)
                    return;
                AlfaRefImage actualImage = Cntx.ModelSource.GetRefImage(riskObjRef);
                bm.Caption = SolTr.Translate("Risk Evaluation") + " " + actualImage.Image;
            }
            catch
            {
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Only the active tab's data set is built: Tab1 gets the questionnaire and Tab2
                // the risk list. With no tabSimple control, or with another tab selected, DataSet
                // is left unassigned.
                anObject.RunTimeSettings.Clear();
                AlfaSimpleTabControl stCtrl = GetSimpleTabControl(anObject.View);
                if (stCtrl == null)
                    return;
                if (stCtrl.SelectedItem.Name == "Tab1")
                {
                    CreateQuestionnaireDataSet(anObject);
                    anObject.DataSet = dsQuest;
                }
                if (stCtrl.SelectedItem.Name == "Tab2")
                {
                    CreateRiskEvaluationDataSet(anObject);
                    anObject.DataSet = dsRisk;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Lists the RiskObjects joined to assignments given to the current user whose status is
        /// not "Work Completed", then chooses the one to show. The RiskObject stored in the view's
        /// context is used if it appears in the list; otherwise the first row is used and written
        /// back to the context. With no rows, baseRef keeps its previous value.
        /// </summary>
        public void CreateRiskObjectsDataSet(IAlfaView aView)
        {
            AlfaSql sql = new AlfaSql("RiskObject", "RiskObject.Name", "RiskObject.Name");
            sql.Join = "INNERJOIN Assignment ON Assignment.BelongsTo = RiskObject.REFSTR";
            sql.Where = "(AND Assignment.Status NOT LIKE 'Work Completed' " +
                "Assignment.AssignedTo CONTAINS '" + Cntx.GetCurrentUser().Reference + "')";
            dsRiskObjects = Cntx.GetDataSet(sql);
            if (dsRiskObjects.Count == 0)
                return;
            AlfaReference xRef = Cntx.GetRefValue(aView.ContextReference, "RiskObject");
            // Example: the context holds an object that is no longer assigned, so IndexOf returns
            // -1 and the first row becomes both the selection and the stored context value.
            if (xRef.IsEmpty | dsRiskObjects.Rows.IndexOf(xRef) == -1)
            {
                xRef = dsRiskObjects[0].Reference;
                Cntx.PutValue(aView.ContextReference, "RiskObject", xRef);
            }
            dsRiskObjects.Select(xRef, true);
            baseRef = xRef;
        }

        /// <summary>
        /// Builds the questionnaire grid with one row per indicator type of every evaluation type
        /// in the object's indicator lookup table, filled with current values from the object's
        /// Indicator records. A cached set only has its selection cleared. An empty baseRef, or any
        /// piece that cannot be resolved along the way, leaves dsQuest null, so the next call tries
        /// again.
        /// </summary>
        private void CreateQuestionnaireDataSet(AlfaPresentationObject anObject)
        {
            if (dsQuest != null)
            {
                dsQuest.ClearSelect();
                return;
            }
            if (baseRef.IsEmpty)
                return;

            // An IndicatorType preview definition is added only if the object definition does not
            // already have one; otherwise the existing one is reused.
            anObject.HasPreview = true;
            AlfaPresentationItemDef itemInd = anObject.ObjectDef.Items.FindByName("IndicatorType");
            if (itemInd == null)
            {
                itemInd = new AlfaPresentationItemDef("IndicatorType");
                itemInd.Preview = "StandardPreview:INDTYP_Simple_Profile";
                anObject.ObjectDef.Items.Add(itemInd);
            }
            AlfaReference riskObj = baseRef;
            AlfaInstance riskObjInst = Cntx.GetInstance(riskObj);
            if (riskObjInst == null)
                return;
            AlfaReference tableRef = riskMngr.GetRiskObjectIndicatorTable(riskObjInst);
            if (tableRef.IsEmpty)
                return;

            IndicatorLookupTable indLookupTable = IndicatorLookupTable.CreateFromInstance(Cntx, evMngr, tableRef);
            if (indLookupTable == null)
                return;

            AlfaDataSet dsQ = Cntx.CreateDataSet();
            dsQ.Info = new AlfaDataSetInfo();
            dsQ.Info.RowHeight = 20;
            dsQ.AddColumn("Category", AlfaValueType.Text, false);
            dsQ.Info.CreateColInfo(SolTr.Translate("Category"), dsQ.GetColIndex("Category"), 25, true);
            dsQ.AddColumn("Question", AlfaValueType.Text, false);
            dsQ.Info.CreateColInfo(SolTr.Translate("Question"), dsQ.GetColIndex("Question"), 25, true);
            dsQ.AddColumn("Value", AlfaValueType.Text, false);
            dsQ.Info.CreateColInfo(SolTr.Translate("Value"), dsQ.GetColIndex("Value"), 15, true);
            dsQ.AddColumn("Comments", AlfaValueType.Reference, false);
            dsQ.Info.CreateColInfo(SolTr.Translate("Comments"), dsQ.GetColIndex("Comments"), 35, true);
            // RealValue is added without column info, while the four columns above get translated
            // captions and widths 25, 25, 15 and 35.
            dsQ.AddColumn("RealValue", AlfaValueType.Real, false);
            AlfaSql sqlInd = new AlfaSql("Indicator", "IndicatorType,Value,SemanticValue,Comments", "");
            // Only indicators of this object with no Aspect are read. They are grouped by
            // IndicatorType so each question can look up its matching row indexes.
            sqlInd.Where = "(AND Object CONTAINS '" + riskObj + "' Aspect IS NULL)";
            AlfaDataSet dsInd = Cntx.GetDataSet(sqlInd);
            Hashtable htInds = dsInd.CreateHashTableForColumn("IndicatorType");
            for (int s = 0; s < indLookupTable.Sources.Count; s++)
            {
                AlfaReference printEvRef = indLookupTable.Sources[s].EvaluationType;
                EvaluationType evType = evMngr.GetEvaluationType(printEvRef);
                if (evType != null)
                {
                    for (int i = 0; i < evType.IndicatorTypes.Count; i++)
                    {
                        IndicatorType indType = evType.IndicatorTypes[i];
                        AlfaDataSetRow row = dsQ.AddEmptyRow();
                        row.Reference = indType.Reference;
                        // The category name is written only on the first question of each
                        // evaluation type, so it heads that group of rows.
                        if (i == 0)
                        {
                            row[dsQ.GetColIndex("Category")].Set(evType.Name);
                        }
                        row[dsQ.GetColIndex("Question")].Set(indType.Name);
                        // dsQ.Count - 1 is the row just added. Its cells start read-only and are
                        // opened for editing only for editable indicator types, which also get the
                        // type's value range when one exists. Other types are tinted Bisque.
                        AlfaDataSetCellInfo infoV = dsQ.CreateCellInfo(dsQ.Count - 1, dsQ.GetColIndex("Value"), true);
                        AlfaDataSetCellInfo infoC = dsQ.CreateCellInfo(dsQ.Count - 1, dsQ.GetColIndex("Comments"), true);
                        if (indType.IsEditable)
                        {
                            infoV.ReadOnly = false;
                            infoC.ReadOnly = false;
                            if (indType.RangeDataSet != null)
                                infoV.Range = indType.RangeDataSet;
                        }
                        else
                        {
                            infoV.BgColor = System.Drawing.Color.Bisque;
                            infoC.BgColor = System.Drawing.Color.Bisque;
                        }
                        // When several indicators exist for one type, only the first row found is
                        // used. The stored number is shown as the type's translated semantic text,
                        // and an empty comment leaves the cell blank.
                        AlfaIntArray indRows = (AlfaIntArray)htInds[indType.Reference];
                        if (indRows != null)
                        {
                            double valN = dsInd.GetReal(indRows[0], "Value");
                            AlfaStrValue valS = indType.GetSemanticValueTr(valN);
                            row[dsQ.GetColIndex("Value")].Set(valS);
                            string valC = dsInd.GetString(indRows[0], "Comments");
                            if (valC != "")
                            {
                                row[dsQ.GetColIndex("Comments")].Set(valC);
                            }
                        }
                    }
                }
            }
            // The cache is assigned only after every row is built, so an exception midway leaves
            // it null.
            dsQuest = dsQ;
        }

        /// <summary>
        /// Builds the risk grid for baseRef by giving each Risk row text columns that hold the
        /// semantic labels of its numeric Damage and Probability, before and after mitigation.
        /// Column captions use the indicator types' names, falling back to translated "Damage" and
        /// "Probability". When a type is missing, its text columns stay empty and have no value
        /// range.
        /// </summary>
        public void CreateRiskEvaluationDataSet(AlfaPresentationObject anObject)
        {
            if (dsRisk != null)
            {
                dsRisk.ClearSelect();
                return;
            }
            AlfaReference riskObj = baseRef;
            AlfaSql sql = new AlfaSql("Risk", "Position,Name,Damage,Probability,Mitigation,Damage_M,Probability_M", "Position,Name");
            sql.Where = "RiskObject CONTAINS '" + riskObj + "'";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            ds.RemoveColumn("Position");
            AlfaReference indTypeDRef = AlfaReference.Empty;
            AlfaReference indTypePRef = AlfaReference.Empty;
            // Either the damage or the probability reference can resolve to a null IndicatorType,
            // and every later use checks for that.
            riskMngr.GetRiskIndicatorTypesForObject(riskObj, ref indTypeDRef, ref indTypePRef);
            IndicatorType indTypeD = evMngr.GetIndicatorType(indTypeDRef);
            IndicatorType indTypeP = evMngr.GetIndicatorType(indTypePRef);
            ds.AddColumn("DamageStr", AlfaValueType.Text, false);
            ds.AddColumn("ProbabilityStr", AlfaValueType.Text, false);
            ds.AddColumn("DamageStr_M", AlfaValueType.Text, false);
            ds.AddColumn("ProbabilityStr_M", AlfaValueType.Text, false);
            for (int i = 0; i < ds.Count; i++)
            {
                if (indTypeD != null)
                {
                    double val = ds.GetReal(i, "Damage");
                    ds.PutValue(i, "DamageStr", indTypeD.GetSemanticValueTr(val));
                    val = ds.GetReal(i, "Damage_M");
                    ds.PutValue(i, "DamageStr_M", indTypeD.GetSemanticValueTr(val));
                }
                if (indTypeP != null)
                {
                    double val = ds.GetReal(i, "Probability");
                    ds.PutValue(i, "ProbabilityStr", indTypeP.GetSemanticValueTr(val));
                    val = ds.GetReal(i, "Probability_M");
                    ds.PutValue(i, "ProbabilityStr_M", indTypeP.GetSemanticValueTr(val));
                }
            }
            string editDName = SolTr.Translate("Damage");
            if (indTypeD != null)
                editDName = indTypeD.Name;
            string editPName = SolTr.Translate("Probability");
            if (indTypeP != null)
                editPName = indTypeP.Name;

            ds.Info = new AlfaDataSetInfo();
            ds.Info.RowHeight = 20;
            // Only Name, Mitigation and the four rating text columns get column info; the numeric
            // Damage and Probability columns get none.
            ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 40);
            AlfaDataSetColInfo ci = ds.Info.CreateColInfo(editDName, ds.GetColIndex("DamageStr"), 10, false);
            if (indTypeD != null)
                ci.Range = indTypeD.RangeDataSet;
            ci = ds.Info.CreateColInfo(editPName, ds.GetColIndex("ProbabilityStr"), 10, false);
            if (indTypeP != null)
                ci.Range = indTypeP.RangeDataSet;

            ds.Info.CreateColInfo(SolTr.Translate("Mitigation"), ds.GetColIndex("Mitigation"), 20, false);
            ci = ds.Info.CreateColInfo(editDName + " " + SolTr.Translate("After Mitigation"), ds.GetColIndex("DamageStr_M"), 10, false);
            if (indTypeD != null)
                ci.Range = indTypeD.RangeDataSet;
            ci = ds.Info.CreateColInfo(editPName + " " + SolTr.Translate("After Mitigation"), ds.GetColIndex("ProbabilityStr_M"), 10, false);
            if (indTypeP != null)
                ci.Range = indTypeP.RangeDataSet;

            dsRisk = ds;
        }

        /// <summary>
        /// Returns null when the view has no control named tabSimple. A control with that name but
        /// of another type would make the cast throw.
        /// </summary>
        private AlfaSimpleTabControl GetSimpleTabControl(IAlfaView aView)
        {
            AlfaControl ctrl = (AlfaControl)aView.FindControl("tabSimple");
            if (ctrl != null)
                return (AlfaSimpleTabControl)ctrl;
            return null;
        }

        /// <summary>
        /// Writes each changed questionnaire row as an indicator of baseRef with no aspect, storing
        /// both the chosen text and the numeric value the indicator type maps it to. Rows whose
        /// reference does not resolve to an indicator type are skipped. A null or empty grid is
        /// left alone.
        /// </summary>
        private void SaveQuestionnaire(IAlfaView aView)
        {
            if (AlfaDataSet.IsNullOrEmpty(dsQuest))
                return;
            AlfaReference riskObjRef = baseRef;

            Cntx.StartTransaction();
            bool trOK = false;
            try
            {
                for (int i = 0; i < dsQuest.Count; i++)
                {
                    if (dsQuest[i].Changed)
                    {
                        // The flag is cleared before the update runs, so if the update throws, the
                        // row is no longer marked as changed.
                        dsQuest[i].Changed = false;
                        IndicatorType indType = evMngr.GetIndicatorType(dsQuest[i].Reference);
                        if (indType == null)
                            continue;
                        string valStr = dsQuest.GetString(i, "Value", false);
                        double valNum = indType.GetNumericValue(valStr);
                        string comments = dsQuest.GetString(i, "Comments");
                        evMngr.UpdateIndicator(indType, riskObjRef, AlfaReference.Empty, valStr, valNum, comments, false);
                    }
                }
                trOK = true;
            }
            finally
            {
                Cntx.EndTransaction(trOK);
            }
        }

        /// <summary>
        /// Writes changed risk rows back to their Risk instances: Mitigation as text, and the four
        /// ratings converted from labels to numbers for whichever indicator types exist.
        /// CreateRiskObjectResultIndicators is then called, but only if at least one row was marked
        /// changed.
        /// </summary>
        private void SaveRiskEvaluation(IAlfaView aView)
        {
            if (AlfaDataSet.IsNullOrEmpty(dsRisk))
                return;
            AlfaReference riskObjRef = baseRef;
            AlfaReference indTypeDRef = AlfaReference.Empty;
            AlfaReference indTypePRef = AlfaReference.Empty;
            // The types are looked up again from baseRef. Because OnChangeBaseRef saves before
            // moving baseRef, they are the same types that produced the grid's labels.
            riskMngr.GetRiskIndicatorTypesForObject(riskObjRef, ref indTypeDRef, ref indTypePRef);
            IndicatorType indTypeD = evMngr.GetIndicatorType(indTypeDRef);
            IndicatorType indTypeP = evMngr.GetIndicatorType(indTypePRef);

            Cntx.StartTransaction();
            bool trOK = false;
            bool changed = false;
            try
            {
                for (int i = 0; i < dsRisk.Count; i++)
                {
                    if (dsRisk[i].Changed)
                    {
                        dsRisk[i].Changed = false;
                        changed = true;
                        AlfaInstance inst = Cntx.GetInstanceForUpdate(dsRisk[i].Reference);
                        // A risk that cannot be fetched for update is skipped, but it still counts
                        // as a change for the call after the loop.
                        if (inst == null)
                            continue;
                        string val = dsRisk.GetString(i, "Mitigation");
                        inst.PutValue("Mitigation", val);
                        if (indTypeD != null)
                        {
                            val = dsRisk.GetString(i, "DamageStr", false);
                            inst.PutValue("Damage", indTypeD.GetNumericValue(val));
                            val = dsRisk.GetString(i, "DamageStr_M", false);
                            inst.PutValue("Damage_M", indTypeD.GetNumericValue(val));
                        }
                        if (indTypeP != null)
                        {
                            val = dsRisk.GetString(i, "ProbabilityStr", false);
                            inst.PutValue("Probability", indTypeP.GetNumericValue(val));
                            val = dsRisk.GetString(i, "ProbabilityStr_M", false);
                            inst.PutValue("Probability_M", indTypeP.GetNumericValue(val));
                        }
                    }
                }
                trOK = true;
            }
            finally
            {
                Cntx.EndTransaction(trOK);
            }
            // This runs after the transaction has ended. An exception in the loop leaves the
            // method through the finally block, so this call is then skipped.
            if (trOK && changed)
            {
                riskMngr.CreateRiskObjectResultIndicators(riskObjRef);
            }
        }
    }
}
