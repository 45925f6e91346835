/*
 * Builds a tree-shaped questionnaire dataset for one risk object. Each source evaluation type of
 * the object's indicator lookup table becomes a bold parent row, and each of its indicator types
 * becomes a child row showing the object's recorded value as translated semantic text. The target
 * evaluation types of the same table supply the extra columns. Each recorded value is looked up in
 * the table to fill those columns, and a final row holds per-column totals. OnGetData is the entry
 * point, and CreateDataSet creates the RiskManager through Init before using it.
 */
using System;
using System.Collections;

using QuanoLix;

using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;

namespace ITPlanSolution 
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKOBJ_Quetsionary : AlfaExecutable
    {
        public RISKOBJ_Quetsionary() { }

        bool bInitialized = false;

        RiskManager mngr;

        /// <summary>
        /// Runs its body only on the first call, so CreateDataSet can call it on every request
        /// without rebuilding the RiskManager.
        /// </summary>
        void Init()
        {
            if (bInitialized) return;

            bInitialized = true;

            this.mngr = new RiskManager(this.Cntx);
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The old dataset is cleared first, so if CreateDataSet throws, the view is left
                // with no data and the exception is recorded in the error state.
                anObject.DataSet = null;

                anObject.DataSet = this.CreateDataSet(anObject.BaseReference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        public AlfaDataSet CreateDataSet(AlfaReference aRiskObj)
        {
            this.Init();

            //////////////////////////////////////////////////////////////////////////

            AlfaInstance anInstance = this.Cntx.GetInstance(aRiskObj);
            // A missing instance, indicator table reference or lookup table ends the method with
            // null rather than an exception, so the view simply receives no dataset.
            if (anInstance == null) return null;

            AlfaReference aLkRef = this.mngr.GetRiskObjectIndicatorTable(anInstance);
            if (aLkRef.IsEmpty) return null;

            EvaluationManager evMng = new EvaluationManager(this.Cntx);

            IndicatorLookupTable aLkUp = IndicatorLookupTable.CreateFromInstance(this.Cntx, evMng, aLkRef);
            if (aLkUp == null) return null;

            /////////////////////////////////////

            AlfaDataSet ds = this.Cntx.CreateDataSet();
            ds.Info = new AlfaDataSetInfo();

            ds.AddColumn("Question", AlfaValueType.Reference);
            // Each header is a parent column info with an empty caption and index -1, holding a
            // child column info bound to the real column; the indicator columns below are grouped
            // the same way under their evaluation type's name.
            AlfaDataSetColInfo cinfo = ds.Info.CreateColInfo("", -1);
            cinfo.CreateColInfo(SolTr.Translate("Question"), ds.GetColIndex("Question"));

            ds.AddColumn("Value", AlfaValueType.Reference);
            cinfo = ds.Info.CreateColInfo("", -1);
            cinfo.CreateColInfo(SolTr.Translate("Value"), ds.GetColIndex("Value"));

            AlfaDataSetRowInfo aBoldStyle = DSStyle.GetBoldInfo(ds);

            // aTypeArr and aSumArr run in parallel: position n holds an indicator type reference
            // and its running total. Because Question and Value are added first, that type's
            // column is Value + n + 1.
            AlfaRefArray aTypeArr = new AlfaRefArray(10); 
            AlfaRealArray aSumArr = new AlfaRealArray(10);

            for (int i = 0; i < aLkUp.Targets.Count; i++)
            {
                AlfaReference aRef = aLkUp.Targets[i].EvaluationType;

                EvaluationType evType = evMng.GetEvaluationType(aRef);
                if (evType == null) continue;

                cinfo = ds.Info.CreateColInfo(evType.Name, -1);

                for (int j = 0; j < evType.IndicatorTypes.Count; j++)
                {
                    IndicatorType aIndType = evType.IndicatorTypes[j];

                    ds.AddColumn(aIndType.Name, AlfaValueType.Reference);
                    // The indicator type reference is stored on the column info as well as in
                    // aTypeArr.
                    cinfo.CreateColInfo(aIndType.Name, ds.GetColIndex(aIndType.Name)).Reference = aIndType.Reference;

                    aTypeArr.Add(aIndType.Reference);
                    aSumArr.Add(0);
                }
            }

            /////////////////////////////////////////

            AlfaSql anSql = new AlfaSql("Indicator", "IndicatorType,Value,SemanticValue", "");
            // Only indicators of this object that have no Aspect are read.
            anSql.Where = "(AND Object CONTAINS '" + aRiskObj + "' Aspect IS NULL)";

            AlfaDataSet aDS = this.Cntx.GetDataSet(anSql);
            // Maps each IndicatorType reference to the indexes of the rows that carry it; a type
            // with no row is absent from the table.
            Hashtable aHT = aDS.CreateHashTableForColumn("IndicatorType");

            //////////////////////////////////////////////////

            for (int i = 0; i < aLkUp.Sources.Count; i++)
            {
                AlfaReference aRef = aLkUp.Sources[i].EvaluationType;

                EvaluationType evType = evMng.GetEvaluationType(aRef);
                if (evType == null) continue; 

                AlfaDataSetRow aRow = ds.AddEmptyRow();
                aRow.Reference = evType.Reference;

                aRow[ds.GetColIndex("Question")].Set(evType.Name);
                aRow.RowInfo = aBoldStyle;

                for (int j = 0; j < evType.IndicatorTypes.Count; j++)
                {
                    IndicatorType aIndType = evType.IndicatorTypes[j];

                    AlfaDataSetRow aSubRow = aRow.CreateSubRow();

                    aSubRow.Reference = aIndType.Reference;
                    aSubRow[ds.GetColIndex("Question")].Set(aIndType.Name);

                    // An indicator type with no recorded value gets a child row with only its
                    // name; when several rows exist, only the first index is used.
                    AlfaIntArray aIndex = (AlfaIntArray)aHT[aIndType.Reference];

                    if (aIndex != null)
                    {
                        double aVal = aDS.GetReal(aIndex[0], "Value");

                        aSubRow[ds.GetColIndex("Value")].Set(aIndType.GetSemanticValueTr(aVal));

                        double aValue = aDS.GetReal(aIndex[0], "Value");
                        // The recorded value is passed as both range arguments of the lookup.
                        IndicatorLookupTableValueArray aArr = aLkUp.GetValues(aIndType.Reference, aValue, aValue);

                        for (int k = 0; k < aArr.Count; k++)
                        {
                            double aDatum = aArr[k].Datum;
                            // double.MinValue marks an entry with no datum; skipping it keeps it
                            // out of both the cells and the totals.
                            if (aDatum == double.MinValue)
                                continue;

                            int anIdx = aTypeArr.IndexOf(aArr[k].IndicatorType.Reference);

                            // Result types that are not among the target columns give IndexOf -1
                            // and are ignored. For example, if the second collected indicator type
                            // yields 1.5, anIdx is 1, aSumArr[1] grows by 1.5 and "1.50" lands two
                            // columns right of Value.
                            if (anIdx != -1)
                            {
                                aSumArr[anIdx] += aDatum;

                                aSubRow[ds.GetColIndex("Value") + anIdx + 1].Set(aDatum.ToString("F2"));
                            }
                        }
                    }
                }
            }

            // The totals row is appended after all parent rows, so ds.Count - 1 below addresses
            // it.
            ds.AddEmptyRow();
            
            // Add the sum of risk ratios to the last row

            for (int j = 0; j < aSumArr.Count; j++)
            {
                ds[ds.Count - 1][ds.GetColIndex("Value") + j + 1].Set(aSumArr[j].ToString("F2"));
            }

            // The tree is built from row ids with two levels: evaluation-type rows and their
            // indicator-type subrows.
            ds.IsTree = true;
            ds.TreeInfoType = DSTreeInfoType.RowId;
            ds.Info.TreeLevel = 2;

            ds.ExpandAllRows();

            return ds;
        }
    }
}
