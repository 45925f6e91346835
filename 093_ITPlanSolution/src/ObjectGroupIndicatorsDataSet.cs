/*
 * Fills a presentation dataset with indicator values for a group of objects of the class named in
 * the view parameters. The objects come either from a configured query (an AQL query filtered in
 * memory, or a where clause extended with state, name and org-unit conditions) or from a relation
 * of the base reference. The evaluation types to show come from the context's prioritization
 * scheme or else from every class and stereotype found in the rows. These types are trimmed by
 * user profile and turned into an indicator dataset. An ActivateAggregation action makes the next
 * data request compute indicators and write them back inside a locked transaction.
 */
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using QuanoLix;
using QuanoLix.Utilities;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class ObjectGroupIndicatorsDataSet : AlfaExecutable
    {
        /// <summary>
        /// Set by the ActivateAggregation action and cleared by the next OnGetData after use, so
        /// aggregation runs for one data request only.
        /// </summary>
        private bool bAggregate = false;
        public ObjectGroupIndicatorsDataSet()
            : base()
        {
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that every early return and any exception leaves no stale data
                // on the object.
                anObject.DataSet = null;

                ObjectDataSetDef def = new ObjectDataSetDef(this.Cntx);
                def.ReadXml(anObject.ViewParameters);

                AlfaClass aClass = Cntx.ModelSource.FindClassByName(def.ClassName);

                if (aClass == null)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("The dataset definition is not correct. The class {0} does not exist."), def.ClassName));
                }

                AlfaDataSet result = null;
                string state = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
                string searchMask = Cntx.GetStrValue(anObject.ContextReference, "SearchMask");
                // The wildcard form of the mask is used only by the where-clause branch; the AQL
                // branch matches the raw mask by substring.
                string filter = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchMask);

                AlfaReference ogref = Cntx.GetRefValue(anObject.ContextReference, "OrgaUnit");

                if (def.DataSetSql != "")
                {
                    if (AlfaSqlParser.IsAQL(def.DataSetSql))
                    {
                        // For AQL the base reference, not the context org unit, is passed as the
                        // query parameter, and no org-unit condition is added.
                        ogref = anObject.BaseReference;
                        string parsedSql = AlfaSql.GetParametrizedSql(Cntx.ModelSource,
                            def.DataSetSql, ogref, anObject.ContextReference);
                        result = Cntx.ModelSource.GetDataSet(parsedSql);

                        //here we must filter by prop - name contains and state
                        for (int i = result.Count - 1; i >= 0; i--)
                        {
                            // Rows are visited from last to first, so RemoveAt never shifts a row
                            // not yet checked: with rows 0 to 3, removing 3 and then 2 leaves 0
                            // and 1 where they were. The result columns are class-qualified, and
                            // each filter applies only when its column exists and the context
                            // value is non-empty.
                            string propName = aClass.Name + ".ObjectState";
                            if (result.GetColIndex(propName) != -1 && state != "")
                            {
                                parsedSql = result.GetString(i, propName);
                                if (parsedSql != state)
                                {
                                    result.Rows.RemoveAt(i);
                                    continue;
                                }
                            }

                            propName = aClass.Name + ".Name";
                            if (result.GetColIndex(propName) != -1 && searchMask != "")
                            {
                                parsedSql = result.GetString(i, propName);
                                // A row is kept when its name contains the mask, compared
                                // case-sensitively; otherwise it is dropped and the next row is
                                // checked.
                                if (parsedSql != searchMask && !(parsedSql.Contains(searchMask)))
                                {
                                    result.Rows.RemoveAt(i);
                                    continue;
                                }
                            }


                        }
                    }
                    else
                    {
                        string columns = def.GetDataSetColumns();
                        AlfaSql sql = new AlfaSql(aClass.Name, columns, def.SortProps);
                        sql.Where = def.DataSetSql;
                        sql.Where = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sql.Where, anObject.BaseReference, anObject.ContextReference);

                        // Each condition wraps the current clause as a prefix AND. With where W, a
                        // state and a filter, W becomes (AND ObjectState = 's' W) and then (AND
                        // Name like 'f' (AND ObjectState = 's' W)). The org-unit condition then
                        // wraps both and uses the reference's string form.
                        if (state != "" && aClass.GetProperty("ObjectState") != null)
                            sql.Where = "(AND ObjectState = '" + AlfaSql.GetSqlString(state) + "' " + sql.Where + ")";
                        if (filter != "")
                            sql.Where = "(AND Name like '" + AlfaSql.GetSqlString(filter) + "' " + sql.Where + ")";
                        if (!ogref.IsEmpty)
                            sql.Where = "(AND ICTObject (ICTObject) Owner Contains '" + ogref + "' " + sql.Where + ")";

                        result = Cntx.GetDataSet(sql);
                    }
                }
                else
                {
                    AlfaRefArray aRefs = null;
                    // The relation branch applies only the state filter; the search mask and org
                    // unit are not used here.
                    AlfaValue av = Cntx.ModelSource.GetValue(anObject.BaseReference, def.Relation);
                    if (av == null)
                    {
                        return;
                    }

                    aRefs = av.GetReferences();
                    aRefs.RemoveIfClass(aClass.Id, false);
                    if (aRefs.Count == 0)
                    {
                        return;
                    }
                    string columns = def.GetDataSetColumns();

                    // The ObjectState column is added only when needed, so the in-memory state
                    // filter has something to compare.
                    if (state != "" && aClass.GetProperty("ObjectState") != null && columns.IndexOf("ObjectState") == -1)
                        columns += ",ObjectState";

                    result = Cntx.GetDataSet(aRefs, columns, def.SortProps);
                    if (result.Columns.IndexOf("ObjectState") != -1 && state != "")
                    {
                        for (int i = result.Count - 1; i >= 0; i--)
                        {
                            if (result.GetString(i, "ObjectState", false) != state)
                                result.Rows.RemoveAt(i);
                        }
                    }
                }
                // Runs for both branches, so the state column used for filtering does not reach
                // the indicator dataset.
                result.RemoveColumn("ObjectState");

                AlfaReference prioritizationSchemeRef = Cntx.GetRefValue(anObject.ContextReference, "PrioritizationScheme");

                EvaluationManager evalManager = new EvaluationManager(Cntx);

                AlfaRefArray evalTypeFilter = new AlfaRefArray();
                PrioScheme prioScheme = null;
                if (!prioritizationSchemeRef.IsEmpty)
                {
                    prioScheme = new PrioScheme(Cntx);
                    prioScheme.Read(prioritizationSchemeRef);
                    evalTypeFilter = prioScheme.GetEvaluationTypeRefs();
                }
                else // we need to evaluate the avalaibale evaluation types for all the objects of the dataset
                {
                    ClassConfigurationManager ccMngr = new ClassConfigurationManager(Cntx);

                    // Used as a set so GetAvaliableEvaluationTypes is called once per class and
                    // stereotype pair, however many rows share it; Adjoin merges the references
                    // found.
                    Hashtable alreadyEvaluated = new Hashtable();

                    for (int i = 0; i < result.Count; i++)
                    {
                        string classAndStereo = Cntx.ModelSource.GetClassAndStereotypeName
                            (result[i].Reference, result[i].Stereotype);

                        if (alreadyEvaluated[classAndStereo] == null)
                        {
                            alreadyEvaluated[classAndStereo] = classAndStereo;
                            AlfaRefArray availEvalRefs = evalManager.GetAvaliableEvaluationTypes(classAndStereo).GetRowsReferences();
                            evalTypeFilter.Adjoin(availEvalRefs);
                        }
                    }
                }

                evalManager.ComputeIndicators = bAggregate;
                if (bAggregate)
                    bAggregate = false; // only the very first time !

                // filtro por el perfil de usuario ... 
                int bckupCount = evalTypeFilter.Count;
                evalManager.FilterEvaluationTypesByUserProfiles(evalTypeFilter);
                // If the profile filter removes every type that was there, nothing is shown and
                // DataSet stays null; a list that was empty to begin with goes on unchanged.
                if (bckupCount > 0 && evalTypeFilter.Count == 0)
                    return;

                AlfaDataSet objEvaluatedDataSet = evalManager.CreateObjectsIndicatorDataSet
                    (result, evalTypeFilter, evalManager.ComputeIndicators);

                if (prioScheme != null)
                {
                    prioScheme.SetPrioValueForObjectsIndicators(objEvaluatedDataSet);
                }
                
                anObject.DataSet = objEvaluatedDataSet;
                
                // When aggregating, the rows to write back are expected in the Tag of the
                // indicator dataset; a missing or non-dataset Tag gives null, which the update
                // skips.
                if (evalManager.ComputeIndicators)
                {
                    AlfaDataSet rows = objEvaluatedDataSet.Tag as AlfaDataSet;
                    UpdateCalculatedIndicators(rows, evalManager, anObject);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Ok);
            }
        }

        /// <summary>
        /// Writes each row's semantic value and the numeric value derived from it by its indicator
        /// type. A lock named after the base reference is set around one transaction. The
        /// transaction is committed only when every row was processed; on an exception it ends
        /// uncommitted, the lock is released, and the exception reaches the caller's catch. Rows
        /// whose indicator type cannot be resolved are skipped.
        /// </summary>
        private void UpdateCalculatedIndicators(AlfaDataSet toUpdate, EvaluationManager evMngr, AlfaPresentationObject anObject)
        {
            if (toUpdate?.Count > 0)
            {
                string lockName = "ObjectGroupIndicatorsDataSet_" + anObject.BaseReference.ToString();
                Cntx.SetLock(lockName);
                Cntx.StartTransaction();

                bool bResult = false;

                try
                {
                    for (int i = 0; i < toUpdate?.Count; i++)
                    {
                        AlfaReference objectRef = toUpdate[i].Reference;

                        AlfaReference indTypeRef = toUpdate[i].GetReference(toUpdate.GetColIndex("IndicatorType"));
                        IndicatorType indType = evMngr.GetIndicatorType(indTypeRef);
                        if (indType != null)
                        {
                            string semValue = toUpdate[i].GetString(toUpdate.GetColIndex("SemValue"), false);
                            double numValue = indType.GetNumericValue(semValue);

                            evMngr.UpdateIndicator(indType, objectRef, evMngr.Aspect, semValue, numValue, "", false);
                        }
                    }

                    bResult = true;
                }
                finally
                {
                    Cntx.EndTransaction(bResult);
                    Cntx.ReleaseLock(lockName);
                }
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "ActivateAggregation")
                {
                    // Only sets the flag; the aggregation happens on the next OnGetData.
                    bAggregate = true;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Ok);
            }
        }

    }
}
