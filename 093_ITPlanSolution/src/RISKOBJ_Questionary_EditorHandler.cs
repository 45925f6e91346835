/*
 * Builds and saves a risk questionnaire for a risk object. OnEnterView loads the object and the
 * two managers, which both other methods need. When presentation data is requested, the object's
 * indicator lookup table is loaded and a grid is built with one row per indicator type of each
 * source evaluation type, filled with the stored value and comment. On a confirmed exit, each
 * editable row's text value is turned into a number and saved under a transaction lock. Each
 * number is then mapped through the lookup table onto target indicator types, and the sum is
 * written to "Position". The ds and indTable fields are set only by the presentation step, and
 * exit does nothing while ds is null or empty.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class RISKOBJ_Questionary_EditorHandler : AlfaExecutable
    {
        protected AlfaInstance riskObjInst;
        protected RiskManager riskMngr;
        protected EvaluationManager evMngr;
        protected AlfaDataSet ds;
        protected IndicatorLookupTable indTable;
        protected AlfaReference groupRef = AlfaReference.Empty;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try 
            {
                riskMngr = new RiskManager(Cntx);
                evMngr = new EvaluationManager(Cntx);

                // The view's base reference identifies the risk object itself, and every later
                // query and save is keyed by riskObjInst.Reference.
                riskObjInst = Cntx.GetInstance(aView.BaseReference);
                 groupRef = Cntx.GetRefValue(riskObjInst, "Group");
                AlfaClass alfaClass = riskObjInst.Class;
                // Without a class the caption is left as it was, and the rest of the setup still
                // runs.
                if (alfaClass!=null)
                    aView.Caption = string.Format(SolTr.Translate("Risk Questionnaire for {0}"), Tr.TranslateMM(alfaClass.Caption));

                // Tekrar eden kayit kontrolu
                aView.CheckUniqueKey= false;
            } 
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetIndicatorsDataSet(AlfaPresentationDataSet anObject)
        {
            try 
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // The grid's dataset was cleared just above, so an object with no indicator table,
                // or a table that cannot be built, leaves an empty grid and also leaves ds and
                // indTable unchanged.
                AlfaReference indTableRef = riskMngr.GetRiskObjectIndicatorTable(riskObjInst);
                if (indTableRef.IsEmpty)
                    return;

                indTable = IndicatorLookupTable.CreateFromInstance(Cntx, evMngr, indTableRef);
                if (indTable == null)
                    return;

                // The Value, Comments and RealValue columns use the same names that OnExitView
                // reads back, so renaming one here breaks the save.
                ds = Cntx.CreateDataSet();
                ds.Info = new AlfaDataSetInfo();

                ds.AddColumn("Category", AlfaValueType.Text, false);
                ds.Info.CreateColInfo(SolTr.Translate("Category"), ds.GetColIndex("Category"), 25, true);

                ds.AddColumn("Question", AlfaValueType.Text, false);
                ds.Info.CreateColInfo(SolTr.Translate("Question"), ds.GetColIndex("Question"), 25, true);

                ds.AddColumn("Value", AlfaValueType.Text, false);
                ds.Info.CreateColInfo(SolTr.Translate("Value"), ds.GetColIndex("Value"), 15, true);

                ds.AddColumn("Comments", AlfaValueType.String, false);
                ds.Info.CreateColInfo(SolTr.Translate("Comments"), ds.GetColIndex("Comments"), 35, true);

                // RealValue gets no column info, unlike the four columns above. OnExitView fills
                // it with the numeric form of Value before saving.
                ds.AddColumn("RealValue", AlfaValueType.Real, false);

                AlfaSql sql = new AlfaSql("Indicator", "IndicatorType,Value,SemanticValue,Comments", "");
                // The stored indicators are those whose Object contains this risk object's
                // reference and whose Aspect is null.
                sql.Where = "(AND Object CONTAINS '" + riskObjInst.Reference + "' Aspect IS NULL)";
                AlfaDataSet indDs = Cntx.GetDataSet(sql);
                // The hashtable maps an indicator type reference to the row indexes of indDs that
                // hold it. The lookup below casts each entry to AlfaIntArray and reads only its
                // first index.
                Hashtable indHt = indDs.CreateHashTableForColumn("IndicatorType");

                for (int sourceIndex = 0; sourceIndex < indTable.Sources.Count; sourceIndex++)
                {
                    AlfaReference evTypeRef = indTable.Sources[sourceIndex].EvaluationType;
                    EvaluationType evType = evMngr.GetEvaluationType(evTypeRef);
                    // Sources whose evaluation type cannot be resolved add no rows.
                    if (evType == null) 
                        continue;

                    for (int i = 0; i < evType.IndicatorTypes.Count; i++)
                    {
                        IndicatorType indType = evType.IndicatorTypes[i];
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        row.Reference = indType.Reference;
                        // Only the first row of each evaluation type carries the category name, so
                        // it reads as a group heading over that type's questions.
                        if (i == 0)
                            row[ds.GetColIndex("Category")].Set(evType.Name);
                        row[ds.GetColIndex("Question")].Set(indType.Name);

                        // Both cells start read-only. Only editable indicator types unlock them;
                        // the others stay read-only and are shaded Bisque.
                        AlfaDataSetCellInfo cellInfoValue = ds.CreateCellInfo(ds.Count - 1, ds.GetColIndex("Value"), true);
                        AlfaDataSetCellInfo cellInfoComment = ds.CreateCellInfo(ds.Count - 1, ds.GetColIndex("Comments"), true);
                        if (indType.IsEditable)
                        {
                            cellInfoValue.ReadOnly = false;
                            cellInfoComment.ReadOnly = false;
                            // A range dataset, when present, limits the Value cell to its entries.
                            if (indType.RangeDataSet != null)
                                cellInfoValue.Range = indType.RangeDataSet;
                        }
                        else
                        {
                            cellInfoValue.BgColor = Color.Bisque;
                            cellInfoComment.BgColor = Color.Bisque;
                        }

                        AlfaIntArray indRows = (AlfaIntArray)indHt[indType.Reference];
                        // An indicator type with no stored indicator keeps empty Value and
                        // Comments cells.
                        if (indRows != null)
                        {
                            double indValue = indDs.GetReal(indRows[0], "Value");
                            // The stored number is shown as its translated semantic text, and
                            // OnExitView converts that text back with GetNumericValue.
                            AlfaStrValue semValue = indType.GetSemanticValueTr(indValue);
                            row[ds.GetColIndex("Value")].Set(semValue);

                            string comment = indDs.GetString(indRows[0], "Comments");
                            // An empty stored comment leaves the cell unset.
                            if (comment != "") row[ds.GetColIndex("Comments")].Set(comment);
                        }
                    }
                }

                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            } 
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false bRes skips everything, so nothing is saved or locked.
            if (bRes == false) 
                return;

            try 
            {
                if (ds == null || ds.Count == 0)
                    return;

                // 0. Nicel deger hesapla
                for (int i = 0; i < ds.Count; i++)
                {
                    // Rows whose reference does not resolve to an indicator type, or whose type is
                    // not editable, are skipped here and in the save loop below.
                    IndicatorType iType = evMngr.GetIndicatorType(ds[i].Reference);
                    if (iType == null || iType.IsEditable == false)
                        continue;

                    string semValue = ds.GetString(i, "Value", false);
                    string comm = ds.GetString(i, "Comments");
                    double realValue = iType.GetNumericValue(semValue);

                    ds.PutValue(i, "RealValue", realValue);
                }

                // The two arrays run in parallel: the accumulator at index k belongs to the
                // indicator type at index k, and each one starts at 0.
                AlfaRefArray targetIndTypes = new AlfaRefArray(10);
                AlfaRealArray targetIndValues = new AlfaRealArray(10);

                for (int targetIndex = 0; targetIndex < indTable.Targets.Count; targetIndex++)
                {
                    AlfaReference evTypeRef = indTable.Targets[targetIndex].EvaluationType;
                    EvaluationType evType = evMngr.GetEvaluationType(evTypeRef);

                    if (evType == null) 
                        continue;

                    for (int i = 0; i < evType.IndicatorTypes.Count; i++)
                    {
                        IndicatorType indType = evType.IndicatorTypes[i];
                        targetIndTypes.Add(indType.Reference);
                        targetIndValues.Add(0);
                    }
                }

                // The lock name joins EvaluationManager.LockString and the object reference. A
                // held lock surfaces as AlfaLockException, which the first catch turns into a
                // translated message.
                Cntx.SetTrLock(EvaluationManager.LockString + " " + riskObjInst.Reference);

                for (int i = 0; i < ds.Count; i++)
                {
                    IndicatorType iType = evMngr.GetIndicatorType(ds[i].Reference);
                    if (iType == null || iType.IsEditable == false)
                        continue;

                    string semValue = ds.GetString(i, "Value", false);
                    double realValue = ds.GetReal(i, "RealValue");
                    string comm = ds.GetString(i, "Comments");

                    // Every editable row is saved, changed or not. The last argument is false for
                    // rows marked Changed and true for the rest.
                    if (ds[i].Changed)
                        evMngr.UpdateIndicator(iType, riskObjInst.Reference, AlfaReference.Empty, semValue, realValue, comm, false);
                    else
                        evMngr.UpdateIndicator(iType, riskObjInst.Reference, AlfaReference.Empty, semValue, realValue, comm, true);

                    // The same realValue is passed as both bounds, so the lookup is made for a
                    // single point.
                    IndicatorLookupTableValueArray values = indTable.GetValues(iType.Reference, realValue, realValue);
                    for (int valIndex = 0; valIndex < values.Count; valIndex++)
                    {
                        double value = values[valIndex].Datum;
                        // A datum of double.MinValue adds nothing, and values whose indicator type
                        // is not a target are dropped. For example, data of 2 and 3 for the same
                        // target type leave 5 in its slot.
                        if (value != double.MinValue)
                        {
                            int iTypeIndex = targetIndTypes.IndexOf(values[valIndex].IndicatorType.Reference);
                            if (iTypeIndex != -1)   // Aggregation yap
                                targetIndValues[iTypeIndex] += value;
                        }
                    }
                }

                // All target slots are added together. For example, slots of 5 and 1 store a
                // Position of 6.
                double probValue = targetIndValues.Sum();
                riskObjInst.PutValue("Position", probValue);
            } 
            catch (AlfaLockException)
            {
                Exception ex = new AlfaSolutionException(SolTr.Translate("Another user is currently changing the same data. Try to save again later, or close the dialog box by clicking the Cancel button."));
                aView.ErrorState.Set(ex, AppError.Error);
            } 
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
