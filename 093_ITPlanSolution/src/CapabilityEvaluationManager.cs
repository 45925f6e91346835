/*
 * Keeps capability indicators, stored as CapabilityIndicator instances, for one capability map. It
 * lets callers query them, compute them, build an editing grid, save edits from that grid and
 * derive Delta rows from them. The fields capMap, evaluator, evalTypeRef and indFlag, along with
 * the inherited aspect, scope every query filter and are stamped onto every instance written.
 * ComputeCapabilityIndicators overwrites aspect, evaluator and indFlag while it loops and restores
 * them afterwards, and ComputeInternal reads those fields as its inputs. SaveEvaluationDataSet
 * expects a grid built by GetDataSetForEdit, whose rows carry IndicatorType tags and
 * Indicator1/Indicator2 references, under the same field settings.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// Extends EvaluationManager and relies on its Cntx, aspect, indClassName, calculatorHash,
    /// bCompute, DataSetForCalculate, GetEvaluationType and GetIndicatorComputedValue members.
    /// </summary>
    public class CapabilityEvaluationManager : EvaluationManager
    {
        /// <summary>
        /// Map every query filters on through its Map column and every written instance stores in
        /// Map; InitVisualization also reads its Icons value.
        /// </summary>
        AlfaReference capMap = AlfaReference.Empty;
        /// <summary>
        /// User group written to Evaluator; while Empty, GetObjectIndicatorsDataSet adds no
        /// Evaluator filter.
        /// </summary>
        AlfaReference evaluator = AlfaReference.Empty;
        /// <summary>
        /// While Empty, ComputeInternal and CreateDeltaIndicators return at once and
        /// GetObjectIndicatorsDataSet does not filter by evaluation type.
        /// </summary>
        AlfaReference evalTypeRef = AlfaReference.Empty;
        /// <summary>
        /// Flag every query in GetObjectIndicatorsDataSet and ComputeInternal filters on, stored as
        /// its int value; starts as Current.
        /// </summary>
        IndicatorTypeFlag indFlag = IndicatorTypeFlag.Current;

        /// <summary>
        /// Turns an indicator value into a picture; it keeps its default icons unless the map
        /// supplies non-empty Icons text.
        /// </summary>
        IndicatorVisualization deltaVisualization = new IndicatorVisualization();
       
        /// <summary>
        /// Guards only GetAvaliableEvaluationTypes.
        /// </summary>
        object _dataLock = new object();
        /// <summary>
        /// Leaves evaluation type, aspect and evaluator Empty, so queries that skip Empty filters
        /// cover every evaluation type and evaluator.
        /// </summary>
        public CapabilityEvaluationManager(IAlfaContext aCntx, AlfaReference aMap) : base(aCntx)
        {
            indClassName = "CapabilityIndicator";
            capMap = aMap;
            // Must follow the capMap assignment, because InitVisualization reads Icons from the
            // map.
            InitVisualization();
        }

        /// <summary>
        /// Sets every scoping field up front, so query and compute methods work on one evaluation
        /// type, aspect and user group.
        /// </summary>
        public CapabilityEvaluationManager(IAlfaContext aCntx, AlfaReference aMap, AlfaReference anEvalType, AlfaReference anAspect, AlfaReference aUserGroup) : base (aCntx)
        {
            indClassName = "CapabilityIndicator";
            capMap = aMap;
            evalTypeRef = anEvalType;            
            aspect = anAspect;
            evaluator = aUserGroup;
            InitVisualization();
        }

        public AlfaReference CapabilityMap
        {
            get { return capMap; }
            set { capMap = value; }
        }
        public AlfaReference Evaluator
        {
            get { return evaluator; }
            set { evaluator = value; }
        }

        public AlfaReference EvaluationType
        {
            get { return evalTypeRef; }
            set { evalTypeRef = value; }
        }

        public IndicatorTypeFlag IndicatorFlag
        {
            get { return indFlag; }
            set { indFlag = value; }
        }

        /// <summary>
        /// Empty text maps to Current, and a case-insensitive name is accepted, so "plan" gives
        /// Plan; any text Enum.Parse rejects, null included, falls back to Current, while numeric
        /// text such as "7" parses to that number even if no member has it.
        /// </summary>
        public static IndicatorTypeFlag ParseIndFlag(string aStr)
        {
            if (aStr == "")
                aStr = "Current";

            try
            {
                return (IndicatorTypeFlag)Enum.Parse(typeof(IndicatorTypeFlag), aStr, true);
            }
            catch
            {
                return IndicatorTypeFlag.Current;
            }
        }

        /// <summary>
        /// Returns without change when the map's Icons string is empty, keeping the default icons.
        /// </summary>
        void InitVisualization()
        {
            string iconsStr = Cntx.GetStrValue(capMap, "Icons");
            if (iconsStr == "") return;

            deltaVisualization.SetIconsFromText(iconsStr);
        }

        public string GetIndicatorPictute(double aVal)
        {
            return deltaVisualization.GetIndicatorPicture(aVal);
        }

        /// <summary>
        /// aClassName is not used; the result is null when capMap is null or the map lists no
        /// EvaluationTypes, so callers must check for null before reading it.
        /// </summary>
        public override AlfaDataSet GetAvaliableEvaluationTypes(string aClassName)
        {
            lock(_dataLock)
            {
                if (capMap == null) return null;

                // The dataset lists the map's EvaluationTypes references with their Name.
                AlfaRefArray refs = Cntx.GetRefArrayValue(capMap, "EvaluationTypes");
                if (refs.Count == 0) return null;

                return Cntx.GetDataSet(refs, "Name", "Name");
            }
        }
        /// <summary>
        /// Filters by object, map and the current flag, plus aspect, evaluation type and evaluator
        /// taken from the fields at call time.
        /// </summary>
        public override AlfaDataSet GetObjectIndicatorsDataSet(AlfaReference aSemRef)
        {
            AlfaSql sql = new AlfaSql(indClassName, "EvaluationType,IndicatorType,Object,Value,Comments,UpdateTime" + GetIndicatorCustomProperties(), "");
            sql.Where = "(AND ";
            sql.Where += "Object Contains '" + aSemRef + "' ";
            // An Empty aspect matches only rows with no aspect, not all aspects.
            if (!aspect.IsEmpty)
                sql.Where += "Aspect Contains '" + aspect + "' ";
            else
                sql.Where += "Aspect IS NULL ";
            sql.Where += "Map Contains '" + capMap + "' ";            
            sql.Where += "Flag = " + ((int)indFlag).ToString() + " ";
            // Evaluation type and evaluator filters are only added when set, so Empty fields widen
            // the result.
            if (!evalTypeRef.IsEmpty)
                sql.Where += "EvaluationType Contains '" + evalTypeRef + "' ";
            if (!evaluator.IsEmpty)
                sql.Where += "Evaluator Contains '" + evaluator + "' ";
            sql.Where += ")";

            return Cntx.GetDataSet(sql);
        }

        /// <summary>
        /// Stamps the current flag, map and evaluator onto an instance the base class is saving, so
        /// rows it writes match the filters of GetObjectIndicatorsDataSet.
        /// </summary>
        protected override void UpdateIndicator(AlfaInstance anInst, AlfaDataSet ds, int dsIndex )
        {
            anInst.PutValue("Flag", (int)indFlag);
            anInst.PutValue("Map", capMap);
            anInst.PutValue("Evaluator", evaluator);
        }

        /// <summary>
        /// Filters only by map and object, returning every aspect, evaluator, flag and evaluation
        /// type; ComputeCapabilityIndicators uses it as the whole input for calculation.
        /// </summary>
        public AlfaDataSet GetAllIndicators(AlfaReference aSemRef)
        {
            AlfaSql sql = new AlfaSql(indClassName,"EvaluationType,IndicatorType,Object,Aspect,Evaluator,Flag,Value");
            sql.Where = "(AND ";
            sql.Where += "Map Contains '" + capMap + "' ";
            sql.Where += "Object Contains '" + aSemRef + "' ";
            sql.Where += ")";

            return Cntx.GetDataSet(sql);
        }

        /// <summary>
        /// Returns early when the object has no EvaluationOwner or the map has no EvaluationGroups;
        /// otherwise it runs ComputeInternal twice, for Current then Plan, for each aspect and
        /// evaluator pair, so 2 aspects and 3 groups give 12 calls.
        /// </summary>
        public void ComputeCapabilityIndicators(AlfaReference aSemRef)
        {
            AlfaReference owner = Cntx.GetRefValue(aSemRef, "EvaluationOwner");
            if (owner.IsEmpty) return;

            AlfaSql sql = new AlfaSql("CapabilityAspect", "");
            sql.Where = "CapabilityMap CONTAINS " + capMap.ToSqlString();
            AlfaRefArray aspects = Cntx.GetDataSet(sql).GetRowsReferences();
            // With no aspects in the map, one Empty entry makes the loop run once and work on rows
            // that have no aspect.
            if (aspects.Count == 0)
                aspects.Add(AlfaReference.Empty);

            AlfaRefArray evaluators = Cntx.GetRefArrayValue(capMap, "EvaluationGroups");
            if (evaluators.Count == 0) return;

            // Loaded once before the loop, so every pass calculates from the indicators as they
            // stood before any row in this run was changed.
            DataSetForCalculate = GetAllIndicators(aSemRef);
            bCompute = true;

            // The loop overwrites these fields; the finally block puts them back even if a
            // computation throws.
            AlfaReference savedAspect = aspect;
            AlfaReference savedEvaluator = evaluator;
            IndicatorTypeFlag savedIndFlag = indFlag;

            try
            {
                for (int j = 0; j < aspects.Count; j++)
                {
                    aspect = aspects[j];
                    for (int i = 0; i < evaluators.Count; i++)
                    {
                        evaluator = evaluators[i];
                        // Cleared before each pass and after the last, so nothing cached for one
                        // aspect, evaluator and flag carries into the next.
                        calculatorHash.Clear();
                        indFlag = IndicatorTypeFlag.Current;
                        ComputeInternal(aSemRef, owner);

                        calculatorHash.Clear();
                        indFlag = IndicatorTypeFlag.Plan;
                        ComputeInternal(aSemRef, owner);

                        calculatorHash.Clear();
                    }
                }
            }
            finally
            {
                bCompute = false;

                aspect = savedAspect;
                evaluator = savedEvaluator;
                indFlag = savedIndFlag;
            }
        }

        /// <summary>
        /// Reads aspect, evaluator and indFlag from the fields, which the caller sets per pass;
        /// returns when no evaluation type is set or it has no indicator types.
        /// </summary>
        void ComputeInternal(AlfaReference aSemRef, AlfaReference anOwner)
        {
            if (evalTypeRef.IsEmpty) return;
            EvaluationType evType = GetEvaluationType(evalTypeRef);
            if (evType == null || evType.IndicatorTypes.Count == 0) return;

            // Selects only the indicator's RefStr, named with its class prefix, which is read back
            // further down to find the row to update or delete.
            AlfaStrArray cols = new AlfaStrArray("RefStr", ',');
            cols.AddPrefix(indClassName+".");
            AlfaSql sql = new AlfaSql("IndicatorType", cols.ToCommaString());
            // The IndicatorType table drives the query, so each result row is keyed by its
            // indicator type reference and can be found with Rows.IndexOf.
            sql.Join = "INNERJOIN "+indClassName+" ON IndicatorType.RefStr = "+indClassName+".IndicatorType";

            sql.Where = "(AND "+indClassName+".Object Contains '" + aSemRef + "' ";
            sql.Where += ""+indClassName+".Map Contains '" + capMap + "' ";
            sql.Where += ""+indClassName+".Flag = " + ((int)indFlag).ToString() + " ";
            sql.Where += ""+indClassName+".EvaluationType Contains '" + evType.Reference + "' ";
            sql.Where += ""+indClassName+".Evaluator Contains '" + evaluator + "' ";
            // An Empty aspect matches rows without an aspect, which is how rows written here with
            // an Empty aspect are found again.
            if (!aspect.IsEmpty)
                sql.Where += indClassName+".Aspect Contains '" + aspect + "' ";
            else
                sql.Where += indClassName+".Aspect IS NULL ";
            sql.Where += ")";
            AlfaDataSet indDs = Cntx.GetDataSet(sql);

            for (int i = 0; i < evType.IndicatorTypes.Count; i++)
            {
                IndicatorType indType = evType.IndicatorTypes[i];
                // Indicator types that are not computable are left untouched, whatever rows they
                // have.
                if (!indType.IsComputable) continue;

                double rez = GetIndicatorComputedValue(aSemRef, indType);

                int indIndex = indDs.Rows.IndexOf(indType.Reference);
                AlfaInstance inst = null;
                if (indIndex == -1)
                {
                    // A result of 0 or double.MinValue counts as no value: with no existing row
                    // nothing is created, and with one the row is deleted; so 0 on an existing row
                    // deletes it.
                    if (rez == double.MinValue || rez == 0 ) continue;
                    inst = Cntx.CreateInstance(indClassName);
                }
                else
                {
                    AlfaReference indRef = indDs.GetReference(indIndex, indClassName + ".RefStr");
                    if (rez == double.MinValue || rez == 0)
                    {
                        Cntx.DeleteInstance(indRef);
                        continue;
                    }
                    else
                    {
                        inst = Cntx.GetInstanceForUpdate(indRef);
                    }
                }

                // A null from GetInstanceForUpdate skips the row without writing.
                if (inst != null)
                {
                    string semVal = indType.GetSemanticValue(rez);
                    inst.PutValue("Name", indType.Name);
                    inst.PutValue("UpdateTime", DateTime.Now);
                    inst.PutValue("EvaluationType", evType.Reference);
                    inst.PutValue("IndicatorType", indType.Reference);
                    inst.PutValue("Object", aSemRef);
                    inst.PutValue("Flag", (int)indFlag);
                    inst.PutValue("Map", capMap);
                    inst.PutValue("Evaluator", evaluator);
                    inst.PutValue("Value", rez);
                    inst.PutValue("SemanticValue", semVal);
                    // Aspect is only written when set, so rows computed with an Empty aspect keep
                    // a null Aspect and match the IS NULL filter.
                    if (!aspect.IsEmpty)
                        inst.PutValue("Aspect", aspect);
                    // Main is true only for the object's EvaluationOwner group;
                    // CreateDeltaIndicators reads only Main rows.
                    if ( evaluator.Equals(anOwner) )
                        inst.PutValue("Main", true);
                    else
                        inst.PutValue("Main", false);
                }
            }
        }

        /// <summary>
        /// Issues one delete per object, scoped by map and evaluation type but not by flag, aspect
        /// or evaluator, so Current, Plan and Delta rows all go; an empty array deletes nothing.
        /// </summary>
        public void ClearIndicators(AlfaRefArray semRefs)
        {
            for (int i = 0; i < semRefs.Count; i++)
            {
                AlfaDeleteSql sql = new AlfaDeleteSql(indClassName);
                sql.DeleteRelations = false;
                sql.Where = "(AND Map CONTAINS '" + capMap + "' EvaluationType CONTAINS '" + evalTypeRef + "' Object CONTAINS '" + semRefs[i] + "')";
                Cntx.ModelSource.ExecuteCommandSql(sql);
            }
        }

        /// <summary>
        /// Returns null when the map has no evaluation types; otherwise builds one row per
        /// indicator type, with Current in Value1 and Plan in Value2 for this evaluator, and adds
        /// two columns for anEvaluator2 when it is set.
        /// </summary>
        public AlfaDataSet GetDataSetForEdit(AlfaReference aSemRef, AlfaReference anEvaluator2)
        {
            AlfaDataSet evTypeDs = GetAvaliableEvaluationTypes("");
            if (evTypeDs == null || evTypeDs.Count == 0)
                return null;

            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("EvaluationType", AlfaValueType.Reference, false);
            ds.AddColumn("EvaluationTypeName", AlfaValueType.String, false);
            ds.AddColumn("IndicatorTypeName", AlfaValueType.String, false);
            ds.AddColumn("Indicator1", AlfaValueType.Reference, false);
            ds.AddColumn("Value1", AlfaValueType.String, false);
            ds.AddColumn("Indicator2", AlfaValueType.Reference, false);
            ds.AddColumn("Value2", AlfaValueType.String, false);

            AlfaSql sql = new AlfaSql("CapabilityIndicator", "Value,Comments,IndicatorType,Flag", "");
            // One query fetches Current and Plan rows for all available evaluation types at once,
            // the type references joined into a comma list for ContainsOR.
            sql.Where = "(AND Object Contains '" + aSemRef + "' Map Contains '"+ capMap +"' (OR Flag = " + ((int)IndicatorTypeFlag.Current).ToString() + " Flag = " + ((int)IndicatorTypeFlag.Plan).ToString() + ") Evaluator Contains '"+ evaluator +"' EvaluationType ContainsOR '"+evTypeDs.GetRowsReferences().ToCommaString()+"' ";
            if (!aspect.IsEmpty)
                sql.Where += "Aspect Contains '" + aspect+ "' ";
            else
                sql.Where += "Aspect IS NULL ";
            sql.Where += ")";
            AlfaDataSet indDs = Cntx.GetDataSet(sql);

            for (int i = 0; i < evTypeDs.Count; i++)
            {
                EvaluationType evType = GetEvaluationType(evTypeDs[i].Reference);
                if ( evType == null ) continue;

                for (int j = 0; j < evType.IndicatorTypes.Count; j++)
                {
                    IndicatorType indType = evType.IndicatorTypes[j];
                    // Row key is the indicator type reference, and Tag holds the IndicatorType
                    // that SaveEvaluationDataSet casts back.
                    ds.AddEmptyRow(indType.Reference);
                    ds[ds.Count - 1].Tag = indType;

                    ds.PutValue(ds.Count - 1, "EvaluationType", evType.Reference);
                    // The evaluation type name goes only on its first indicator row, so each type
                    // shows as a group.
                    if ( j == 0 )
                        ds.PutValue(ds.Count - 1, "EvaluationTypeName", evType.Name);

                    ds.PutValue(ds.Count - 1, "IndicatorTypeName", indType.Name);

                    // When the indicator type has a range dataset, both value cells get it as
                    // their input source; otherwise they get false.
                    AlfaDataSet inputDs = indType.RangeDataSet;
                    if( inputDs!=null)
                    {
                        ds.CreateCellInfo(ds.Count - 1, ds.GetColIndex("Value1"), inputDs);
                        ds.CreateCellInfo(ds.Count - 1, ds.GetColIndex("Value2"), inputDs);
                    }
                    else
                    {
                        ds.CreateCellInfo(ds.Count - 1, ds.GetColIndex("Value1"), false);
                        ds.CreateCellInfo(ds.Count - 1, ds.GetColIndex("Value2"), false);
                    }

                    // Scans all fetched rows for each indicator type; rows with a null Flag, read
                    // as int.MinValue, are skipped.
                    for (int k = 0; k < indDs.Count; k++ )
                    {
                        if (indDs.GetReference(k, "IndicatorType").Equals(indType.Reference))
                        {
                            int ind = indDs.GetInt( k, "Flag");
                            if (ind == int.MinValue) continue;

                            double val = indDs.GetReal(k, "Value");
                            // Cells show the translated semantic text; SaveIndicator turns that
                            // text back into a number with GetNumericValue.
                            AlfaStrValue semVal = indType.GetSemanticValueTr(val);

                            // Any flag other than Current goes to the Indicator2/Value2 pair; the
                            // query admits only Current and Plan.
                            if ((IndicatorTypeFlag)ind == IndicatorTypeFlag.Current)
                            {
                                ds.PutValue(ds.Count - 1, "Indicator1", indDs[k].Reference);
                                ds[ds.Count - 1][ds.GetColIndex("Value1")].Set(semVal);
                            }
                            else
                            {
                                ds.PutValue(ds.Count - 1, "Indicator2", indDs[k].Reference);
                                ds[ds.Count - 1][ds.GetColIndex("Value2")].Set(semVal);
                            }
                        }
                    }
                }
            }

            // The first evaluator's name becomes the header over its Current and Plan columns.
            string value1Title = cntx.GetStrValue(evaluator, "Name");

            ds.Info = new AlfaDataSetInfo();
            ds.Info.ShowRowNumbers = false;

            // Builds two-level headers: an untitled group over the name columns, then one group
            // per evaluator.
            AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo("", -1);
            colInfo.CreateColInfo(SolTr.Translate("Evaluation"), ds.GetColIndex("EvaluationTypeName"), 30);
            colInfo.CreateColInfo(SolTr.Translate("Indicator"), ds.GetColIndex("IndicatorTypeName"), 30);

            AlfaDataSetColInfo ev1ColInfo = ds.Info.CreateColInfo(value1Title, -1);
            ev1ColInfo.CreateColInfo(SolTr.Translate("Current Value"), ds.GetColIndex("Value1"), 15);
            ev1ColInfo.CreateColInfo(SolTr.Translate("Plan Value"), ds.GetColIndex("Value2"), 15);

            if (anEvaluator2.IsEmpty)
                return ds;

            // Same filter as the first query, with anEvaluator2 in place of the evaluator field.
            sql = new AlfaSql("CapabilityIndicator", "Value,Comments,IndicatorType,Flag", "");
            sql.Where = "(AND Object Contains '" + aSemRef + "' Map Contains '" + capMap + "' (OR Flag = " + ((int)IndicatorTypeFlag.Current).ToString() + " Flag = " + ((int)IndicatorTypeFlag.Plan).ToString() + ") Evaluator Contains '" + anEvaluator2 + "' EvaluationType ContainsOR '" + evTypeDs.GetRowsReferences().ToCommaString() + "' ";
            if (!aspect.IsEmpty)
                sql.Where += "Aspect Contains '" + aspect + "' ";
            else
                sql.Where += "Aspect IS NULL ";
            sql.Where += ")";
            indDs = Cntx.GetDataSet(sql);

            // Added only now, so these columns sit after Value2 and exist only when a second
            // evaluator is given.
            ds.AddColumn("Evaluator2Value1", AlfaValueType.String, false);
            ds.AddColumn("Evaluator2Value2", AlfaValueType.String, false);
            for (int i = 0; i < evTypeDs.Count; i++)
            {
                EvaluationType evType = GetEvaluationType(evTypeDs[i].Reference);
                if (evType == null) continue;

                for (int j = 0; j < evType.IndicatorTypes.Count; j++)
                {
                    IndicatorType indType = evType.IndicatorTypes[j];

                    for (int k = 0; k < indDs.Count; k++)
                    {
                        if (indDs.GetReference(k, "IndicatorType").Equals(indType.Reference))
                        {
                            int ind = indDs.GetInt( k, "Flag");
                            if (ind == int.MinValue) continue;

                            // This local shadows the indFlag field inside the loop; the field is
                            // not changed.
                            IndicatorTypeFlag indFlag = (IndicatorTypeFlag)ind;

                            // Rows are found by indicator type reference; a type with no row in
                            // the grid is skipped.
                            int iRow = ds.Rows.IndexOf(indDs.GetReference(k, "IndicatorType"));
                            if (iRow == -1) continue;

                            double val = indDs.GetReal(k, "Value");
                            AlfaStrValue semVal = indType.GetSemanticValueTr(val);

                            // iCol + 1 addresses Evaluator2Value2 because it was added right after
                            // Evaluator2Value1.
                            int iCol = ds.GetColIndex("Evaluator2Value1");
                            if (indFlag == IndicatorTypeFlag.Current)
                            {
                                ds.PutValue(iRow, "Evaluator2Value1", semVal);
                                ((DsInfoBase)ds.CreateCellInfo(iRow, iCol, true)).BgColor = cntx.ModelSource.GuiScheme.DSHeaderBackColor1;
                            }
                            else
                            {
                                ds.PutValue(iRow, "Evaluator2Value2", semVal);
                                ((DsInfoBase)ds.CreateCellInfo(iRow, iCol + 1, true)).BgColor = cntx.ModelSource.GuiScheme.DSHeaderBackColor1;
                            }    
                        }
                    }
                }
            }

            string value2Title = cntx.GetStrValue(anEvaluator2, "Name");
            AlfaDataSetColInfo ev2ColInfo = ds.Info.CreateColInfo(value2Title, -1);
            ev2ColInfo.CreateColInfo(SolTr.Translate("Current"), ds.GetColIndex("Evaluator2Value1"), 15);
            ev2ColInfo.CreateColInfo(SolTr.Translate("Plan"), ds.GetColIndex("Evaluator2Value2"), 15);

            return ds;
        }

        /// <summary>
        /// Only changed rows are saved, each row as both its Current and Plan indicator; the row
        /// Tag must be an IndicatorType, so ds has to come from GetDataSetForEdit.
        /// </summary>
        public void SaveEvaluationDataSet(AlfaReference aSemRef, AlfaDataSet ds)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                if ( ds[i].Changed)
                {
                    IndicatorType indType = (IndicatorType)ds[i].Tag;
                    // Written rows take map, evaluator and aspect from the fields at save time, so
                    // these must match those used to build the grid.
                    SaveIndicator(indType, ds, i, aSemRef, IndicatorTypeFlag.Current);
                    SaveIndicator(indType, ds, i, aSemRef, IndicatorTypeFlag.Plan);
                }
            }
        }

        /// <summary>
        /// Plan uses the Value2/Indicator2 columns and Current uses Value1/Indicator1; a blank
        /// value with an existing reference deletes it, a blank with no reference does nothing, and
        /// any other value creates or updates the row.
        /// </summary>
        void SaveIndicator(IndicatorType indType, AlfaDataSet ds, int iRow, AlfaReference aSemRef, IndicatorTypeFlag aFlag)
        {
            string valCol = "Value1";
            string indCol = "Indicator1";
            if (aFlag == IndicatorTypeFlag.Plan)
            {
                valCol = "Value2";
                indCol = "Indicator2";
            }

            // Trimmed, so a cell holding only spaces counts as blank and deletes an existing
            // indicator.
            string val = ds.GetString(iRow, valCol, false).Trim();
            AlfaReference indRef = ds.GetReference(iRow, indCol);

            if (val == "" && !indRef.IsEmpty )
            {
                Cntx.DeleteInstance(indRef);
                return;
            }

            if( val != "" )
            {
                AlfaInstance inst = null;
                if (indRef.IsEmpty)
                    inst = Cntx.CreateInstance("CapabilityIndicator");
                else
                    inst = Cntx.GetInstanceForUpdate(indRef);

                if (inst != null)
                {
                    inst.PutValue("Name", ds.GetString(iRow, "IndicatorTypeName"));
                    inst.PutValue("UpdateTime", DateTime.Now);
                    inst.PutValue("EvaluationType", ds.GetReference(iRow, "EvaluationType"));
                    inst.PutValue("IndicatorType", indType.Reference);
                    inst.PutValue("Object", aSemRef);
                    inst.PutValue("Flag", (int)aFlag);
                    inst.PutValue("Map", capMap);
                    inst.PutValue("Evaluator", evaluator);
                    if (!aspect.IsEmpty)
                        inst.PutValue("Aspect", aspect);
                    // Value gets the number from GetNumericValue and SemanticValue keeps the text
                    // as entered.
                    double semVal = indType.GetNumericValue(val);

                    inst.PutValue("Value", semVal);
                    inst.PutValue("SemanticValue", val);                
                }
            }
        }

        /// <summary>
        /// Recomputes every Delta indicator of this map and evaluation type from scratch, and does
        /// nothing when no evaluation type is set. It deletes existing Delta
        /// rows in their own transaction and commits that before reading, so the later reads never
        /// see stale deltas. If the create step then fails, the map is left with no deltas until
        /// the next run.
        /// </summary>
        public void CreateDeltaIndicators()
        {
            if (evalTypeRef.IsEmpty) return;

            Cntx.StartTransaction();
            bool dbOper = false;
            try
            {
                AlfaDeleteSql sql = new AlfaDeleteSql("CapabilityIndicator");
                sql.DeleteRelations = false;
                // Deletes Delta rows for this map and evaluation type across all objects and
                // aspects.
                sql.Where = "(AND Map CONTAINS '" + capMap + "' EvaluationType CONTAINS '" + evalTypeRef + "' Flag = " + ((int)IndicatorTypeFlag.Delta).ToString() + " ";
                sql.Where += ")";
                Cntx.ModelSource.ExecuteCommandSql(sql);
                // Set only after the delete runs, so EndTransaction receives false when the delete
                // throws.
                dbOper = true;                
            }
            finally
            {
                Cntx.EndTransaction(dbOper);
            }
        
            // Pairs each Main Current row (Ind1) with the Main Plan row (Ind2) of the same
            // indicator type, object and aspect, keeping only pairs where both values are present.
            AlfaSql sql1 = new AlfaSql("IndicatorType", "IndicatorType.Name,Ind1.Value,Ind2.Value,Ind1.Object,Ind1.Aspect");
            sql1.Join = "InnerJoin CapabilityIndicator AS Ind1 ON Ind1.IndicatorType = IndicatorType.RefStr\r\nInnerJoin CapabilityIndicator AS Ind2 ON (And Ind1.IndicatorType = Ind2.IndicatorType Ind1.Aspect = Ind2.Aspect Ind1.Object = Ind2.Object)";
            sql1.Where = "(AND Ind1.Map CONTAINS '" + capMap + "' Ind2.Map CONTAINS '" + capMap + "' IndicatorType.EvaluationType CONTAINS '" + evalTypeRef + "' Ind1.Main = true Ind2.Main = true Ind1.Flag = " + ((int)IndicatorTypeFlag.Current).ToString() + " Ind2.Flag = " + ((int)IndicatorTypeFlag.Plan).ToString() + " Ind1.Value IS NOT NULL Ind2.Value IS NOT NULL ";
            sql1.Where += ")";
            AlfaDataSet ds = Cntx.GetDataSet(sql1);

            // A second query covers pairs where both aspects are null: aspect equality is dropped
            // from the join and both aspects are required to be IS NULL.
            sql1 = new AlfaSql("IndicatorType", "IndicatorType.Name,Ind1.Value,Ind2.Value,Ind1.Object,Ind1.Aspect");
            sql1.Join = "InnerJoin CapabilityIndicator AS Ind1 ON Ind1.IndicatorType = IndicatorType.RefStr\r\nInnerJoin CapabilityIndicator AS Ind2 ON (And Ind1.IndicatorType = Ind2.IndicatorType Ind1.Object = Ind2.Object)";
            sql1.Where = "(AND Ind1.Map CONTAINS '" + capMap + "' Ind2.Map CONTAINS '" + capMap + "' IndicatorType.EvaluationType CONTAINS '" + evalTypeRef + "' Ind1.Aspect IS NULL Ind2.Aspect IS NULL Ind1.Main = true Ind2.Main = true Ind1.Flag = " + ((int)IndicatorTypeFlag.Current).ToString() + " Ind2.Flag = " + ((int)IndicatorTypeFlag.Plan).ToString() + " Ind1.Value IS NOT NULL Ind2.Value IS NOT NULL ";
            sql1.Where += ")";
            AlfaDataSet ds1 = Cntx.GetDataSet(sql1);

            // Both result sets are merged so a single loop writes every Delta row.
            ds.AddDataSet(ds1, false);

            Cntx.StartTransaction();
            dbOper = false;
            try
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    // One Delta row per Current/Plan pair, Main set to true, with Value as current
                    // minus plan, so current 3 and plan 5 give -2.
                    AlfaInstance inst = Cntx.CreateInstance("CapabilityIndicator");
                    inst.PutValue("Map", capMap);
                    inst.PutValue("Name", ds.GetString(i, "IndicatorType.Name"));
                    inst.PutValue("EvaluationType", evalTypeRef);
                    inst.PutValue("IndicatorType", ds[i].Reference);
                    inst.PutValue("Object", ds.GetReference(i, "Ind1.Object"));
                    // Aspect is copied as read, so pairs from the second query get an empty
                    // aspect.
                    inst.PutValue("Aspect", ds.GetReference(i, "Ind1.Aspect"));
                    inst.PutValue("Flag", (int)IndicatorTypeFlag.Delta);
                    inst.PutValue("Main", true);
                    double val1 = ds.GetReal(i, "Ind1.Value");
                    double val2 = ds.GetReal(i, "Ind2.Value");
                    inst.PutValue("Value", val1 - val2);
                    inst.PutValue("UpdateTime", DateTime.Now);
                }

                // Set after every row is created; any exception inside the loop ends the
                // transaction with false.
                dbOper = true;
            }
            finally
            {
                Cntx.EndTransaction(dbOper);
            }
        }
    }
}
