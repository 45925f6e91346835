/*
 * Creates and reads compliance indicators, which link an aspect (control) to an object for a
 * compliance instance's date interval and, when it is set, its domain. Both
 * CreateComplianceIndicators overloads first query the indicators already valid in that interval.
 * They then create new ones only for objects that still lack one, taking name, type and evaluation
 * type from the control's IndicatorType. CreateComplianceIndicatorDataSet joins the control table
 * with the indicators and reduces the result to one row per control and object. The remaining
 * methods find a single indicator and read or write its value through its IndicatorType, which
 * converts between numeric and semantic values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Relies on EvaluationManager for Cntx, indClassName, GetIndicatorType and
    /// CreateIndicatorTypeRangeDataSet, and keeps no state of its own.
    /// </summary>
    public class ComplianceEvaluationManager : EvaluationManager
    {
        public ComplianceEvaluationManager(IAlfaContext aCntx)
            : base(aCntx)
        {
        }

        /// <summary>
        /// Creates the missing indicators for every control in aMap, one instance for each object
        /// that has no indicator for that control in the interval. Controls with no IndicatorType,
        /// or whose type GetIndicatorType cannot resolve, are skipped. For example, if the map
        /// lists objects A, B and C for a control and the query finds an indicator for B,
        /// indicators are created for A and C only.
        /// </summary>
        public void CreateComplianceIndicators(ComplianceCSInstance csInst, ComplianceEvalMap aMap)
        {
            String tokenName = "CreateComplianceIndicator";
            // The lock covers both the existence query and the creation; the finally block
            // releases it even if a step throws.
            Cntx.SetLock(tokenName);
            try
            {
                AlfaSql indSql = new AlfaSql("ComplianceIndicator", "Aspect,Object", "");
                // When the instance has no domain, no domain condition is added, so indicators of
                // any domain count as already present.
                indSql.Where = "(AND " + DateTimeUtil.GetIsInIntervalSql(Cntx, "ValidityDate", csInst.StartDate, csInst.EndDate);
                if (!csInst.Domain.IsEmpty)
                    indSql.Where += " Domain CONTAINS " + csInst.Domain.ToSqlString();
                indSql.Where += ")";
                // One query serves all controls; rows are matched to each control below by their
                // Aspect value.
                AlfaDataSet indSet = Cntx.GetDataSet(indSql);

                AlfaRefArray controls = aMap.Controls;
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaDataSetRowArray rows = indSet.FindRowsByValue("Aspect", controls[i]);
                    AlfaRefArray objs = aMap.GetObjects(controls[i]);
                    for (int k = 0; k < rows.Count; k++)
                    {
                        // The reference in column index 1 of each matching row is dropped from the
                        // objects still pending for this control.
                        AlfaReference r = rows[k].GetReference(1);
                        objs.Remove(r);
                    }
                    if (objs.Count == 0)
                        continue;

                    //by default, create an indicator using the indicator type of the aspect
                    AlfaReference itRef = Cntx.GetRefValue(controls[i], "IndicatorType");
                    if (itRef.IsEmpty)
                        continue;
                    IndicatorType itype = GetIndicatorType(itRef);
                    if (itype == null)
                        continue;

                    for (int k = 0; k < objs.Count; k++)
                    {
                        // Each new indicator is valid at the instance's EndDate and is linked to
                        // its object, type and aspect by relations.
                        AlfaInstance inst = Cntx.CreateInstance(indClassName);
                        AlfaReference ref1 = inst.Reference;
                        inst.PutValue("Name", itype.Name);
                        inst.PutValue("ValidityDate", csInst.EndDate);
                        Cntx.AddRelation(ref1, "Object", objs[k]);
                        Cntx.AddRelation(ref1, "IndicatorType", itype.Reference);
                        Cntx.AddRelation(ref1, "EvaluationType", itype.EvaluationType.Reference);
                        Cntx.AddRelation(ref1, "Aspect", controls[i]);
                        if (!csInst.Domain.IsEmpty)
                            Cntx.AddRelation(ref1, "Domain", csInst.Domain);
                    }
                }
            }
            finally
            {
                Cntx.ReleaseLock(tokenName);
            }
        }

        /// <summary>
        /// Runs the same existence check for one control and a given object list, without taking
        /// the context lock. It reserves a block of instance ids and writes all new indicators with
        /// one database insert instead of creating them one by one through the context.
        /// </summary>
        public void CreateComplianceIndicators(ComplianceCSInstance csInst, AlfaReference controlRef, AlfaRefArray objRefs)
        {
            AlfaSql indSql = new AlfaSql("ComplianceIndicator", "Object", "");
            indSql.Where = "(AND " + DateTimeUtil.GetIsInIntervalSql(Cntx, "ValidityDate", csInst.StartDate, csInst.EndDate)
                + " Aspect CONTAINS " + controlRef.ToSqlString();
            if (!csInst.Domain.IsEmpty)
                indSql.Where += " Domain CONTAINS " + csInst.Domain.ToSqlString();
            indSql.Where += ")";
            AlfaRefArray objs = Cntx.GetDataSet(indSql).GetColumnRefArray("Object");
            // Only the objects of objRefs that the query did not return are created; if all of
            // them already have an indicator, no ids are reserved and nothing is written.
            AlfaRefArray objsToCreate = objRefs.Difference(objs);
            if (objsToCreate.Count == 0)
                return;

            //by default, create an indicator using the indicator type of the aspect
            AlfaReference itRef = Cntx.GetRefValue(controlRef, "IndicatorType");
            if (itRef.IsEmpty)
                return;
            IndicatorType itype = GetIndicatorType(itRef);
            if (itype == null)
                return;

            AlfaClass indClass = Cntx.ModelSource.FindClassByName("ComplianceIndicator");
            // The ids are reserved for exactly the number of new indicators and used in order: if
            // the reservation returns 500 for three objects, the instances get 500, 501 and 502.
            int startInstId = Cntx.ModelSource.ReserveInstanceId(indClass, objsToCreate.Count);
            AlfaInstArray indInstances = new AlfaInstArray(objsToCreate.Count);
            for (int k = 0; k < objsToCreate.Count; k++)
            {
                AlfaInstance inst = indClass.CreateInstance(startInstId + k);
                indInstances.Add(inst);
                inst.PutValue("Name", itype.Name);
                inst.PutValue("ValidityDate", csInst.EndDate);
                // Reference fields are stored as their string form through PutValue, not with
                // AddRelation as in the other overload.
                inst.PutValue("Object", objsToCreate[k].ToString());
                inst.PutValue("IndicatorType", itype.Reference.ToString());
                inst.PutValue("EvaluationType", itype.EvaluationType.Reference.ToString());
                inst.PutValue("Aspect", controlRef.ToString());
                if (!csInst.Domain.IsEmpty)
                    inst.PutValue("Domain", csInst.Domain.ToString());
            }
            Cntx.ModelSource.InsertInstancesIntoDatabase(indInstances);
        }

        /// <summary>
        /// Returns one row per control and object pair for the instance, with the indicator's
        /// value, its translated semantic value and its validity date. Each row's Reference is the
        /// indicator and its Tag is the resolved IndicatorType.
        /// </summary>
        public AlfaDataSet CreateComplianceIndicatorDataSet(ComplianceCSInstance csInst, AlfaStrArray selClasses,
            ComplianceSearchFilter aFilter)
        {
            // A class id is used only when exactly one class is selected, and so are the TypeOf
            // condition and the object name pattern.
            int selClassId = -1;
            if (selClasses.Count == 1)
                selClassId = Cntx.GetClassId(selClasses[0]);

            aFilter.ApplyControlPattern(Cntx);

            bool bApplyObjPattern = !aFilter.IsObjectPatternEmpty && selClasses.Count == 1;

            // A control pattern that matched no controls yields an empty set at once. With no
            // pattern and an empty control list, the loop below runs once with no control
            // condition.
            if (!aFilter.IsControlPatternEmpty && aFilter.Controls.Count == 0)
                return new AlfaDataSet();

            AlfaDataSet indicatorSet = null;
            // Controls go into the query in chunks of 100. For 250 controls the loop runs three
            // queries, over controls 0-99, 100-199 and 200-249, and appends each result.
            int step = 100;
            int start = 0;
            do
            {
                AlfaSql sql = new AlfaSql("ComplianceControlTable", "ComplianceIndicator.RefStr,ComplianceIndicator.Aspect,ComplianceIndicator.Object,ComplianceIndicator.IndicatorType,ComplianceIndicator.SemanticValue,ComplianceIndicator.Value,ComplianceIndicator.ValidityDate");
                sql.Join = "InnerJoin ComplianceIndicator ON  (AND ComplianceControlTable.Control = ComplianceIndicator.Aspect ComplianceControlTable.Object = ComplianceIndicator.Object)";
                if (bApplyObjPattern)
                {
                    sql.Join += " InnerJoin " + selClasses[0] + " ON " + selClasses[0] + ".RefStr = ComplianceControlTable.Object";
                }

                sql.Where = "(AND " + DateTimeUtil.GetIsInIntervalSql(Cntx, "ComplianceIndicator.ValidityDate", csInst.StartDate, csInst.EndDate)
                    + " ComplianceControlTable.CSInstance CONTAINS " + csInst.Reference.ToSqlString();

                if (selClassId > -1)
                    sql.Where += " ComplianceControlTable.Object TypeOf '" + selClassId.ToString() + "'";

                // Unlike the creation methods, an instance without a domain matches only
                // indicators that have no domain.
                if (!csInst.Domain.IsEmpty)
                    sql.Where += " ComplianceIndicator.Domain CONTAINS " + csInst.Domain.ToSqlString();
                else
                    sql.Where += " ComplianceIndicator.Domain IS NULL";
                if (bApplyObjPattern)
                    sql.Where += " " + selClasses[0] + ".Name like '" + AlfaSql.GetSqlString(aFilter.ObjectPattern) + "'";

                AlfaRefArray chunk = new AlfaRefArray();
                int end = start + step;
                if (end > aFilter.Controls.Count)
                    end = aFilter.Controls.Count;
                for (int i = start; i < end; i++)
                    chunk.Add(aFilter.Controls[i]);
                start = end;

                if (chunk.Count > 0)
                    sql.Where += " ComplianceControlTable.Control CONTAINSOR " + chunk.ToSqlString();
                sql.Where += ")";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // The do-while always runs at least once, so indicatorSet is set before Sort is
                // called.
                if (indicatorSet == null)
                    indicatorSet = ds;
                else
                    indicatorSet.AddDataSet(ds, false);

            } while (start < aFilter.Controls.Count);

            indicatorSet.Sort();
            AlfaDataSet resultSet = Cntx.CreateDataSet("", "");
            resultSet.AddColumn("Control", AlfaValueType.String, false);
            resultSet.AddColumn("Object", AlfaValueType.String, false);
            resultSet.AddColumn("SemanticValue", AlfaValueType.String, false);
            resultSet.AddColumn("Value", AlfaValueType.Real, false);
            resultSet.AddColumn("ValidityDate", AlfaValueType.Date, false);

            Hashtable addedObs = new Hashtable();
            for (int i = 0; i < indicatorSet.Count; i++)
            {
                AlfaReference r = indicatorSet.GetReference(i, "ComplianceIndicator.Object");
                String clName = Cntx.GetClassName(r);
                // Rows are also filtered by the object's class name here, which matters when
                // several classes are selected and the SQL has no class condition.
                if (!selClasses.Contains(clName))
                    continue;

                AlfaReference contRef = indicatorSet.GetReference(i, "ComplianceIndicator.Aspect");
                if (aFilter.Objects.Count > 0)
                {
                    if (!aFilter.Objects.Contains(r))
                        continue;
                }

                double val = indicatorSet.GetReal(i, "ComplianceIndicator.Value");
                DateTime valDate = indicatorSet.GetDate(i, "ComplianceIndicator.ValidityDate");
                // One result row per control and object pair; a later duplicate with a newer
                // validity date replaces the row's indicator, value and date.
                String key = contRef + ":" + r;

                //get the indicator type
                AlfaReference itypeRef = indicatorSet.GetReference(i, "ComplianceIndicator.IndicatorType");
                IndicatorType itype = GetIndicatorType(itypeRef);
                if (itype == null)
                    continue;

                // The semantic value shown is derived from the numeric value by the indicator
                // type, not read from the stored SemanticValue column.
                AlfaStrValue semVal = itype.GetSemanticValueTr(val);

                AlfaDataSetRow row = (AlfaDataSetRow)addedObs[key];
                if (row == null)
                {
                    row = resultSet.AddEmptyRow();
                    row.Reference = new AlfaReference(indicatorSet.GetString(i, "ComplianceIndicator.RefStr"));
                    row.Values[resultSet.GetColIndex("Control")].Set(contRef);
                    row.Values[resultSet.GetColIndex("Object")].Set(r);
                    row.Values[resultSet.GetColIndex("Value")].Set(val);
                    row.Values[resultSet.GetColIndex("SemanticValue")].Set(semVal);
                    row.Values[resultSet.GetColIndex("ValidityDate")].Set(valDate);
                    row.Tag = itype;
                    addedObs[key] = row;
                }
                else if (row.GetDate(resultSet.GetColIndex("ValidityDate")) < valDate)
                {
                    row.Reference = new AlfaReference(indicatorSet.GetString(i, "ComplianceIndicator.RefStr"));
                    row.Values[resultSet.GetColIndex("SemanticValue")].Set(semVal);
                    row.Values[resultSet.GetColIndex("Value")].Set(val);
                    row.Values[resultSet.GetColIndex("ValidityDate")].Set(valDate);
                    row.Tag = itype;
                }
            }
            return resultSet;
        }

        /// <summary>
        /// Finds the indicator for one object and control in the interval and domain; with no
        /// domain, only indicators without one match. Returns the empty reference when none exists.
        /// </summary>
        public AlfaReference GetComplianceIndicator(ComplianceCSInstance csInst, AlfaReference anObjRef, AlfaReference aControl)
        {
            AlfaSql indSql = new AlfaSql("ComplianceIndicator", "ValidityDate", "ValidityDate");
            indSql.Where = "(AND " + DateTimeUtil.GetIsInIntervalSql(Cntx, "ValidityDate", csInst.StartDate, csInst.EndDate);
            indSql.Where += " Object CONTAINS " + anObjRef.ToSqlString();
            indSql.Where += " Aspect CONTAINS " + aControl.ToSqlString();
            if (!csInst.Domain.IsEmpty)
                indSql.Where += " Domain CONTAINS " + csInst.Domain.ToSqlString();
            else
                indSql.Where += " Domain IS NULL";
            indSql.Where += ")";
            AlfaDataSet indSet = Cntx.GetDataSet(indSql);
            // The query is ordered on ValidityDate, so when several indicators match, the last row
            // is returned.
            if (indSet.Count == 0)
                return AlfaReference.Empty;
            else if (indSet.Count > 1)
                return indSet[indSet.Count - 1].Reference;
            else
                return indSet[0].Reference;
        }

        /// <summary>
        /// Builds the choice list of values for the indicator's type, with the current semantic
        /// value selected. If the type cannot be resolved, the empty dataset with a Value column is
        /// returned.
        /// </summary>
        public AlfaDataSet CreateComplianceIndicatorValueDataSet(AlfaReference anIndRef)
        {
            AlfaDataSet ds = Cntx.CreateDataSet("Value", "");

            AlfaReference itRef = Cntx.GetRefValue(anIndRef, "IndicatorType");
            IndicatorType it = GetIndicatorType(itRef);
            if (it == null)
                return ds;

            string value = Cntx.GetStrValue(anIndRef, "SemanticValue");
            ds = CreateIndicatorTypeRangeDataSet(it);
            ds.Select(value, true);
            return ds;
        }

        /// <summary>
        /// Stores a semantic value together with the numeric value the indicator type computes for
        /// it. Both fields are cleared first, so an instance whose type cannot be resolved is left
        /// with neither value; a missing instance is ignored.
        /// </summary>
        public void PutComplianceIndicatorValue(AlfaReference indRef, string aVal)
        {
            AlfaInstance inst = Cntx.GetInstance(indRef);
            if (inst == null)
                return;

            inst.ClearValue("Value", false);
            inst.ClearValue("SemanticValue", false);
            AlfaReference itRef = Cntx.GetRefValue(inst, "IndicatorType");
            IndicatorType it = GetIndicatorType(itRef);
            if (it == null)
                return;
            double val = it.GetNumericValue(aVal);

            inst.PutValue("Value", val);
            inst.PutValue("SemanticValue", aVal);
        }
    }
}
