/*
 * Two handlers work on one indicator lookup table stored on the base instance. INDLUT_Structure
 * shows the table's questionnaire item sources and risk relevance score targets as a tree of
 * evaluation types and their indicator types. It adds or detaches evaluations and writes the table
 * back after each change. It reads the table only on its first OnGetData and then keeps that copy.
 * INDLUT_Values rereads the table on every OnGetData and keeps the data set it builds. It uses
 * both to clear all values or to show the values looked up for the selected row.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class INDLUT_Structure : AlfaExecutable
    {
        /// <summary>
        /// Both fields are set in OnGetData and reused by OnAddInstance and OnDetachInstance, so
        /// those handlers need an earlier OnGetData. Later edits all go through the cached table.
        /// </summary>
        protected EvaluationManager evalMan;
        protected IndicatorLookupTable table;

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (evalMan == null)
                {
                    evalMan = new EvaluationManager(Cntx);
                }
                if (table == null)
                {
                    // disable the detach button before generating the table
                    // in order to avoid locking
                    EnableButtons(anObject);
                    table = IndicatorLookupTable.CreateFromInstance(Cntx, evalMan, anObject.BaseReference);
                }
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.IsTree = true;
                ds.TreeInfoType = DSTreeInfoType.RowId;
                ds.Info = new AlfaDataSetInfo();
                // There are three levels: the two group rows, the evaluation type rows under them,
                // and the indicator type rows under each evaluation.
                ds.Info.TreeLevel = 3;
                ds.AddColumn("Name", AlfaValueType.String, false);
                ds.Info.CreateColInfo("", ds.GetColIndex("Name"));
                // Both group rows share this object-group style.
                AlfaDataSetRowInfo objRowInfo = DSStyle.GetObjectGroupInfo(ds);

                AlfaDataSetRow eval = ds.AddEmptyRow();
                eval.Values[ds.GetColIndex("Name")].Set(SolTr.Translate("Questionnaire Item"));
                eval.RowInfo = objRowInfo;

                AlfaDataSetRow eval1 = ds.AddEmptyRow();
                eval1.Values[ds.GetColIndex("Name")].Set(SolTr.Translate("Risk Relevance Score Evaluation"));
                eval1.RowInfo = objRowInfo;

                // Each source becomes an evaluation row under the questionnaire item group. A
                // source whose evaluation type the manager cannot resolve is skipped.
                for (int i = 0; i < table.Sources.Count; i++)
                {
                    IndicatorLookupTableSource source = table.Sources[i];
                    EvaluationType evalType = evalMan.GetEvaluationType(source.EvaluationType);
                    if (evalType == null)
                    {
                        continue;
                    }
                    AlfaDataSetRow evalRow = eval.CreateSubRow();
                    CreateEvalRow(ds, evalRow, evalType);
                }

                // Targets fill the risk relevance score group in the same way.
                for (int i = 0; i < table.Targets.Count; i++)
                {
                    IndicatorLookupTableTarget target = table.Targets[i];
                    EvaluationType evalType = evalMan.GetEvaluationType(target.EvaluationType);
                    if (evalType == null)
                    {
                        continue;
                    }
                    AlfaDataSetRow evalRow = eval1.CreateSubRow();
                    CreateEvalRow(ds, evalRow, evalType);
                }
                ds.ExpandAllRows();
                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Fills one evaluation row plus one child row per indicator type. Each row carries the
        /// type's reference, the type object in Tag, and its name in the Name column.
        /// </summary>
        private void CreateEvalRow(AlfaDataSet ds, AlfaDataSetRow evalRow, EvaluationType evalType)
        {
            evalRow.Reference = evalType.Reference;
            evalRow.Tag = evalType;
            evalRow.Values[ds.GetColIndex("Name")].Set(evalType.Name);
            for (int j = 0; j < evalType.IndicatorTypes.Count; j++)
            {
                IndicatorType indType = evalType.IndicatorTypes[j];
                AlfaDataSetRow indRow = evalRow.CreateSubRow();
                indRow.Reference = indType.Reference;
                indRow.Tag = indType;
                indRow.Values[ds.GetColIndex("Name")].Set(indType.Name);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string buttonName = anInfo.Name;
                // Only AddSource and AddTarget are handled; any other button name changes nothing.
                switch (buttonName)
                {
                    case "AddSource":
                        // The checks run in order. An unknown evaluation type is an error, and an
                        // evaluation already used as a target is refused. One that is already a
                        // source is left alone, without writing back.
                        if (evalMan.GetEvaluationType(anInfo.Reference) == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The evaluation type has not been found."));
                        }
                        if (table.Targets.Contains(anInfo.Reference))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The selected evaluation has already been added as a risk relevance score evaluation."));
                        }
                        if (table.Sources.Contains(anInfo.Reference))
                        {
                            break;
                        }
                        {
                            IndicatorLookupTableSource source = new IndicatorLookupTableSource();
                            source.EvaluationType = anInfo.Reference;
                            table.Sources.Add(source);
                            // Each successful add is written back at once, as is each detach
                            // below.
                            table.PutIntoInstance();
                        }
                        break;
                    // Mirrors AddSource with the sides swapped: an evaluation already among the
                    // sources cannot become a target.
                    case "AddTarget":
                        if (evalMan.GetEvaluationType(anInfo.Reference) == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The evaluation type has not been found."));
                        }
                        if (table.Sources.Contains(anInfo.Reference))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The selected evaluation has already been added as a questionnaire item."));
                        }
                        if (table.Targets.Contains(anInfo.Reference))
                        {
                            break;
                        }
                        {
                            IndicatorLookupTableTarget target = new IndicatorLookupTableTarget();
                            target.EvaluationType = anInfo.Reference;
                            table.Targets.Add(target);
                            table.PutIntoInstance();
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A reference found among the sources is removed from them with removeCells set.
                // Any other reference is removed from the targets. The reference's cells are then
                // removed, with the flag telling RemoveCells which side it was on, and the table
                // is written back.
                bool removeCells = false;
                if (table.Sources.Contains(anInfo.Reference))
                {
                    table.Sources.Remove(anInfo.Reference);
                    removeCells = true;
                }
                else
                {
                    table.Targets.Remove(anInfo.Reference);
                }
                table.Cells.RemoveCells(anInfo.Reference, removeCells);
                table.PutIntoInstance();
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Disables the Detach button while a risk object exists for this table and enables it
        /// otherwise. Without such a button, nothing happens.
        /// </summary>
        private void EnableButtons(AlfaPresentationObject anObject)
        {
            AlfaButton detachButt = anObject.FindButtonByName("Detach");
            if (detachButt == null)
            {
                return;
            }

            bool existsRO = RiskManager.ExistsRiskObjectForIndiatorTable(Cntx, anObject.BaseReference);
            bool allowDetach = !existsRO;
            detachButt.Enabled = allowDetach;
        }
    }

    [AlfaClass("PresentationObjectHandler")]
    public class INDLUT_Values : AlfaExecutable
    {
        protected EvaluationManager evalMan;
        protected IndicatorLookupTable table;
        /// <summary>
        /// Kept from OnGetData so that TestValues can read the selected row.
        /// </summary>
        protected AlfaDataSet ds;

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (evalMan == null)
                {
                    evalMan = new EvaluationManager(Cntx);
                }
                // Unlike INDLUT_Structure, this rereads the table and rebuilds the data set on
                // every call.
                table = IndicatorLookupTable.CreateFromInstance(Cntx, evalMan, anObject.BaseReference);
                ds = IndicatorLookupTable.CreateTableStructureDataSet(Cntx, evalMan, table, false);
                ds.ExpandAllRows();
                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string buttonName = anInfo.Name;
                switch (buttonName)
                {
                    case "ClearValues":
                        // Removes every value cell and writes the emptied table back, while
                        // sources and targets stay.
                        table.Cells.Clear();
                        table.PutIntoInstance();
                        break;
                    case "TestValues":
                        // The indicator type named by anInfo.Reference converts the text in the
                        // first column of the first selected row. An unknown type ends the action
                        // with no message.
                        IndicatorType indType = evalMan.GetIndicatorType(anInfo.Reference);
                        if (indType == null)
                        {
                            break;
                        }
                        string sValue = ds.Rows[ds.SelectedIndexes[0]].GetString(0, true);
                        double dValue = Double.MinValue;
                        // Text that cannot be converted leaves dValue at Double.MinValue, and the
                        // lookup still runs with that value.
                        try
                        {
                            dValue = indType.GetNumericValue(sValue);
                        }
                        catch 
                        { }
                        double dValue2 = dValue;
                        // The same number is passed as both value arguments of GetValues.
                        IndicatorLookupTableValueArray values = table.GetValues(indType.Reference, dValue, dValue2);
                        string msg = "";
                        // The message has one "indicator = datum" line per result, each ending in
                        // CR LF. No results give an empty message.
                        for (int i = 0; i < values.Count; i++)
                        {
                            msg += values[i].IndicatorType.Name + " = " + values[i].Datum.ToString() + "\r\n";
                        }
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        anInfo.Message = msg;
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
