/*
 * Extends the capability tree built by CAPM_MapStructure with evaluation indicators for one
 * capability map. OnGetData lets the base build the tree and reads the aspect, evaluation type and
 * evaluator group from the context. It then adds one string column per indicator type and per
 * enabled Current, Plan or Delta flag, loads the matching CapabilityIndicator records and writes
 * their semantic text or icon into the tree rows. Last, it builds the column header and the
 * legend. OnExecuteAction, OnBeforeEdit and EnableButtons reuse the references that OnGetData
 * stores in fields, so they depend on data having been fetched first.
 */
namespace ITPlanSolution
{
    using System;
    using System.Collections;
    using System.Drawing;
    using QuanoLix;
    using AlfaCore;
    using PrideRen;

    [AlfaClass("PresentationObjectHandler")]
    public class CAPM_MapEvaluation : CAPM_MapStructure
    {
        /// <summary>
        /// Map whose tree is shown. OnGetData takes it from the presentation object's base
        /// reference, and the delete in OnExecuteAction and the Globals set in OnBeforeEdit reuse
        /// it.
        /// </summary>
        protected AlfaReference mapRef = AlfaReference.Empty;
        protected AlfaReference aspectRef = AlfaReference.Empty;
        protected AlfaReference evalTypeRef = AlfaReference.Empty;
        protected AlfaReference userGroupRef = AlfaReference.Empty;
        /// <summary>
        /// Selects which indicator variants become columns and are queried. Current, Plan and Delta
        /// are each tested as a separate bit, so any combination can be enabled.
        /// </summary>
        protected IndicatorTypeFlag indFlag = IndicatorTypeFlag.CurrentAndPlan;
        /// <summary>
        /// When set, negative indicator values are turned into their magnitude before their text or
        /// picture is chosen.
        /// </summary>
        protected bool bAbsoluteValue = false;
        protected bool bAccending = true;
        /// <summary>
        /// When set, indicator cells hold an "Icon:" picture name instead of semantic text, and
        /// their column infos get the Icon subtype.
        /// </summary>
        protected bool bShowIndiactorAsPicture = false;
        protected CapabilityEvaluationManager evMngr = null;
        /// <summary>
        /// CapabilityIndicator records for the displayed rows. CreateIndicatorDataSet loads them
        /// and FillDataSetWithIndicatorValues reads them.
        /// </summary>
        protected AlfaDataSet dsIndicators = null;
        /// <summary>
        /// Maps a capability reference to an AlfaIntArray of row indices into dsIndicators.
        /// </summary>
        protected Hashtable indHash = null;
        public CAPM_MapEvaluation()
        {
        }

        /// <summary>
        /// Reads the Aspect, EvaluationType and EvaluationGroup references from the presentation
        /// context into fields used by the query, the buttons and the edit globals.
        /// </summary>
        public virtual void GetContextSettings(AlfaPresentationDataSet anObject)
        {
            aspectRef = Cntx.GetRefValue(anObject.ContextReference, "Aspect");
            evalTypeRef = Cntx.GetRefValue(anObject.ContextReference, "EvaluationType");
            userGroupRef = Cntx.GetRefValue(anObject.ContextReference, "EvaluationGroup");
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            anObject.ViewMode = AppViewMode.None;
            // The base call replaces the data set with the capability tree and sets iLevels, which
            // the header below copies into TreeLevel.
            base.OnGetData(anObject);
            if (anObject.ErrorState.IsError)
                return;
            try
            {
                // An empty tree keeps the base result as it is, with no indicator columns, header
                // or legend.
                if (anObject.DataSet == null || anObject.DataSet.Count == 0)
                    return;
                mapRef = anObject.BaseReference;
                GetContextSettings(anObject);
                AlfaDataSet dataSet = anObject.DataSet;
                // The owner columns produced by the base query are not shown in the evaluation
                // view.
                dataSet.RemoveColumn("OwnerName");
                dataSet.RemoveColumn("Owner");
                // Without an evaluation type, no manager, indicator columns or indicator records
                // are created in this call.
                if (!evalTypeRef.IsEmpty)
                {
                    evMngr = new CapabilityEvaluationManager(Cntx, mapRef);
                    evMngr.Aspect = aspectRef;
                    evMngr.EvaluationType = evalTypeRef;
                    evMngr.Evaluator = userGroupRef;
                    // Order matters. Columns must exist before FillDataSetWithIndicatorValues
                    // writes into them, and CreateIndicatorDataSet sets the dsIndicators and
                    // indHash that the fill reads.
                    AddIndicatorColumns(dataSet);
                    CreateIndicatorDataSet(dataSet);
                    FillDataSetWithIndicatorValues(dataSet);
                }
                // Integer share per column, of which the Name column gets three. For example, with
                // 5 columns each share is 20 and Name gets 60.
                int aWidth = 100 / dataSet.Columns.Count;
                dataSet.Info.TreeLevel = iLevels;
                // Header node without a caption that holds the Name column. Each indicator type
                // later gets its own top-level header node.
                AlfaDataSetColInfo dsInfoNode = dataSet.Info.CreateColInfo("", -1);
                dsInfoNode.CreateColInfo(SolTr.Translate("Business Capability"), dataSet.GetColIndex("Name"), aWidth * 3);
                if (evMngr != null)
                {
                    EvaluationType evType = evMngr.GetEvaluationType(evalTypeRef);
                    if (evType != null)
                    {
                        for (int i = 0; i < evType.IndicatorTypes.Count; i++)
                        {
                            IndicatorType indType = evType.IndicatorTypes[i];
                            string aString = indType.GetIndicatorPrintName();
                            // Group header with the indicator's print name. Its children are the
                            // short C, P and D columns, created in the same flag order as
                            // AddIndicatorColumns.
                            dsInfoNode = dataSet.Info.CreateColInfo(aString, -1);
                            if ((indFlag & IndicatorTypeFlag.Current) != 0)
                                CreateIndicatorColInfo(indType, dataSet, "C", dsInfoNode, IndicatorTypeFlag.Current, aWidth);
                            if ((indFlag & IndicatorTypeFlag.Plan) != 0)
                                CreateIndicatorColInfo(indType, dataSet, "P", dsInfoNode, IndicatorTypeFlag.Plan, aWidth);
                            if ((indFlag & IndicatorTypeFlag.Delta) != 0)
                                CreateIndicatorColInfo(indType, dataSet, "D", dsInfoNode, IndicatorTypeFlag.Delta, aWidth);
                        }
                       
                    }
                }
                dataSet.TreeInfoType = DSTreeInfoType.RowId;
                anObject.DataSet = dataSet;
                EnableButtons(anObject);
                CreateLegend(anObject);
            }
            catch (Exception e)
            {
                // Any failure, including the missing-column exception, is recorded in ErrorState
                // instead of propagating.
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Adds one centered sub-column under an indicator group header, pointing at the data
        /// column named by GetIndicatorTypeColumnName. A name with no matching column throws.
        /// </summary>
        private void CreateIndicatorColInfo(IndicatorType indType, AlfaDataSet ds, string aShowName, AlfaDataSetColInfo aColInfo, IndicatorTypeFlag aFlag, int w)
        {
            string aName = GetIndicatorTypeColumnName(indType, aFlag);
            int index = ds.GetColIndex(aName);
            if (index == -1)
                throw new AlfaSolutionException(SolTr.Translate("Column index is -1."));
            AlfaDataSetColInfo info = aColInfo.CreateColInfo(aShowName, index, w);
            info.Alignment = HorizontalAlignment.Center;
            info.IsTreeColumn = false;
            if (bShowIndiactorAsPicture)
                info.SubType = AlfaDataSetColSubType.Icon;
        }

        /// <summary>
        /// Builds the data column name as the indicator type's reference string plus _C, _P or _D.
        /// Any other flag value, such as a combined one, yields an empty name.
        /// </summary>
        private string GetIndicatorTypeColumnName(IndicatorType indType, IndicatorTypeFlag aFlag)
        {
            if (aFlag == IndicatorTypeFlag.Current)
                return indType.Reference.ToString() + "_C";
            else if (aFlag == IndicatorTypeFlag.Plan)
                return indType.Reference.ToString() + "_P";
            else if (aFlag == IndicatorTypeFlag.Delta)
                return indType.Reference.ToString() + "_D";

            return "";
        }
        
        /// <summary>
        /// Handles the view's action buttons by name, and other names do nothing. Both actions
        /// request a refresh, so OnGetData rebuilds the tree afterwards.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string name = anInfo.Name;

                if (name == "ClearAllIndicators")
                {
                    AlfaDeleteSql delSql = new AlfaDeleteSql("CapabilityIndicator");
                    // Deletes every indicator of the current map, narrowed to the evaluator group
                    // when one is set. Evaluation type and aspect are not part of the filter.
                    delSql.Where = "(AND Map CONTAINS '" + mapRef?.ToString() + "' ";
                    if (!userGroupRef.IsEmpty)
                        delSql.Where += "Evaluator CONTAINS '" + userGroupRef?.ToString() + "' ";
                    delSql.Where += ")";
                    Cntx.ModelSource.ExecuteCommandSql(delSql);
                    anInfo.NextOperation = ButtonOperation.Refresh;
                    anInfo.Message = SolTr.Translate("The indicators have been cleared.");
                }
                else if (name == "NumerateCapabilities")
                {
                    CapabilityManager mngr = new CapabilityManager(Cntx);
                    mngr.NumerateCapabilities();
                    anInfo.NextOperation = ButtonOperation.Refresh;
                    anInfo.Message = SolTr.Translate("The business capabilities have been enumerated.");
                }
                
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public virtual void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject.DataSet == null)
                    return;

                // Before a GroupEdit, passes the current aspect, map and evaluator group through
                // Globals, with the second evaluator set to empty.
                if (anInfo.Name == "GroupEdit")
                {
                    anObject.Globals["Aspect"] = aspectRef;
                    anObject.Globals["CapabilityMap"] = mapRef;
                    anObject.Globals["Evaluator1"] = userGroupRef;
                    anObject.Globals["Evaluator2"] = AlfaReference.Empty;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        
        /// <summary>
        /// Loads the indicator records for all rows of the tree in one query, filtered by map,
        /// evaluation type, evaluator, the enabled flags and the aspect. It then fills
        /// SemanticValue and builds indHash.
        /// </summary>
        protected virtual void CreateIndicatorDataSet(AlfaDataSet dsCaps)
        {
            if (dsCaps.Count == 0)
                return;

            // References are taken from the whole tree, not just the top level, so nested
            // capabilities also get values.
            AlfaDataSetRowArray rows = GetAllDataSetRows(dsCaps);
            AlfaRefArray capRefs = new AlfaRefArray(rows.Count);
            for (int i = 0; i < rows.Count; i++)
                capRefs.Add(rows[i].Reference);
            AlfaSql sql = new AlfaSql("CapabilityIndicator", "Value,SemanticValue,Object,IndicatorType,Flag");
            sql.Where = "(AND Map Contains '" + mapRef?.ToString() + "' " +
                 "EvaluationType Contains '" + evalTypeRef?.ToString() + "' " + 
                 "Evaluator Contains '" + userGroupRef?.ToString() + "' " + 
                 "Object ContainsOR '" + capRefs.ToCommaString() + "' ";

            // Adds one Flag comparison inside an OR group for each enabled bit, so with Current
            // and Plan enabled the group has two comparisons. With no bits set, no flag filter is
            // added.
            if (indFlag != 0)
            {
                sql.Where += "(OR ";
                if ((indFlag & IndicatorTypeFlag.Current) != 0)
                    sql.Where += "Flag = " + ((int)IndicatorTypeFlag.Current).ToString() + " ";
                if ((indFlag & IndicatorTypeFlag.Plan) != 0)
                    sql.Where += "Flag = " + ((int)IndicatorTypeFlag.Plan).ToString() + " ";
                if ((indFlag & IndicatorTypeFlag.Delta) != 0)
                    sql.Where += "Flag = " + ((int)IndicatorTypeFlag.Delta).ToString() + " ";
                sql.Where += ") ";
                                
            }

            // An empty aspect selects only records that have no aspect, rather than records of all
            // aspects.
            if (aspectRef.IsEmpty)
                sql.Where += "Aspect IS NULL ";
            else
                sql.Where += "Aspect Contains '" + aspectRef?.ToString() + "' ";
            sql.Where += ")";
            
            dsIndicators = Cntx.GetDataSet(sql);
            /* Calculate semantic value text */
            EvaluationManager mngr = new EvaluationManager(Cntx);
            for(int i = 0; i < dsIndicators.Count; i++)
            {
                // Each found indicator type turns the stored number into its translated semantic
                // text. Records whose type is not found keep the SemanticValue they were loaded
                // with.
                IndicatorType indType = mngr.GetIndicatorType(dsIndicators.GetReference(i, "IndicatorType"));
                if (indType != null)
                {
                    double val = dsIndicators.GetReal(i, "Value");
                    dsIndicators.PutValue(i, "SemanticValue", indType.GetSemanticValueTr(val));
                }
            }
            // Groups record indices by Object, so the fill step can find a capability's records
            // without scanning the whole set.
            indHash = dsIndicators.CreateHashTableForColumn("Object");
        }

        /// <summary>
        /// Business Capability Management: Add indicator columns.
        /// </summary>
        /// <param name="ds">Data set.</param>
        protected void AddIndicatorColumns(AlfaDataSet ds)
        {
            // Uses evMngr, so it must run after OnGetData creates the manager. An unknown
            // evaluation type adds no columns.
            EvaluationType evType = evMngr.GetEvaluationType(evalTypeRef);
            if(evType == null)
                return;

            // Columns are added type by type, each with its enabled variants in Current, Plan,
            // Delta order.
            for (int i = 0; i < evType.IndicatorTypes.Count; i++)
            {
                IndicatorType indType = evType.IndicatorTypes[i];
                
                if((indFlag & IndicatorTypeFlag.Current) != 0)
                {
                    string aColName = GetIndicatorTypeColumnName(indType, IndicatorTypeFlag.Current);
                    ds.AddColumn(aColName, AlfaValueType.String, false);
                }

                if((indFlag & IndicatorTypeFlag.Plan) != 0)
                {
                    string aColName = GetIndicatorTypeColumnName(indType, IndicatorTypeFlag.Plan);
                    ds.AddColumn(aColName, AlfaValueType.String, false);
                }

                if((indFlag & IndicatorTypeFlag.Delta) != 0)
                {
                    string aColName = GetIndicatorTypeColumnName(indType, IndicatorTypeFlag.Delta);
                    ds.AddColumn(aColName, AlfaValueType.String, false);
                }
            }
        }
        /// <summary>
        /// Business Capability Management: Fill the data set.
        /// </summary>
        /// <param name="ds">Data set.</param>
        protected void FillDataSetWithIndicatorValues(AlfaDataSet ds)
        {
          
            // Any missing prerequisite leaves the indicator columns empty.
            if (dsIndicators == null)
                return;

            if (evalTypeRef.IsEmpty)
                return;


            if (indHash == null)
                return;
                                    
            EvaluationType evType = evMngr.GetEvaluationType(evalTypeRef);
            if (evType == null)
                return;

            AlfaDataSetRowArray rows = GetAllDataSetRows(ds);
            for (int i = 0; i < rows.Count; i++)
            {
                // Rows without indicator records keep empty cells and get no Tag.
                AlfaIntArray indexArr = (AlfaIntArray)indHash[rows[i].Reference];

                if (indexArr != null)
                {
                    // One slot per indicator type, in the evaluation type's order. Double.MinValue
                    // marks a type with no value, and stored values equal to it are skipped below.
                    AlfaRealArray  values = new AlfaRealArray();
                    for (int j = 0; j < evType.IndicatorTypes.Count; j++)
                        values.Add(Double.MinValue);

                    for (int j = 0; j < indexArr.Count; j++)
                    {
                        AlfaReference indRef = dsIndicators.GetReference(indexArr[j], "IndicatorType");
                        double aVal = dsIndicators.GetReal(indexArr[j], "Value");
                        if (aVal == Double.MinValue)
                            continue;
                        if (aVal < 0.0 && bAbsoluteValue)
                            aVal = -aVal;

                        IndicatorTypeFlag aFlag = (IndicatorTypeFlag)dsIndicators.GetInt(indexArr[j], "Flag");
                        int index = evType.GetIndicatorTypeIndex(indRef);
                        // A slot holds the last record read for that type, whatever its flag.
                        values[index] = aVal;

                        IndicatorType indType = evType.IndicatorTypes[index];
                        AlfaStrValue semVal = indType.GetSemanticValueTr(aVal);
                        // The record's own flag picks the column, so a Plan record lands in the
                        // type's _P column.
                        string aName = GetIndicatorTypeColumnName(indType, aFlag);
                        int colIndex = ds.GetColIndex(aName);
                        if (colIndex == -1)
                            throw new AlfaSolutionException(SolTr.Translate("Column index is -1"));

                        if (bShowIndiactorAsPicture)
                        {
                            string aPicture = "";
                            // Delta values take their picture from the evaluation manager and the
                            // others from their indicator type. An empty picture leaves the cell
                            // unset.
                            if(aFlag == IndicatorTypeFlag.Delta)
                                aPicture = evMngr.GetIndicatorPictute(aVal);
                            else
                                aPicture = indType.GetIndicatorPicture(aVal);
                            if(aPicture != "")
                            {
                                aPicture = "Icon:" + aPicture;
                                rows[i][colIndex].Set(aPicture);
                            }
                        }
                        else
                        {
                            rows[i][colIndex].Set(semVal);
                        }
                    }

                    // The numeric values are kept in the row's Tag, next to the displayed text.
                    rows[i].Tag = values;
                }
            }
        }

        /// <summary>
        /// Disables the group edit and clear buttons when no evaluator group is chosen or the
        /// signed-in user is not in that group. With no current user, only the first check applies.
        /// </summary>
        protected virtual void EnableButtons(AlfaPresentationObject anObject)
        {
            if (userGroupRef.IsEmpty)
            {
                anObject.EnableButton("GroupEdit", false);
                anObject.EnableButton("ClearAllIndicators", false);
            }

            if (Cntx.GetCurrentUser() == null)
                return;

            if (!Cntx.RightsManager.UserGroups.Contains(userGroupRef))
            {
                anObject.EnableButton("GroupEdit", false);
                anObject.EnableButton("ClearAllIndicators", false);
            }
        }

    }
}
