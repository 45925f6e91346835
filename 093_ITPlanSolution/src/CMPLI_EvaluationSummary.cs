/*
 * Builds a tree data set that summarises the compliance evaluation of one subject class, in one of
 * two layouts: grouped by evaluated objects or grouped by controls. OnGetData works out the
 * control set instance from the base reference and reads the class and search patterns from the
 * context object. It then asks the compliance manager for an evaluation map and turns that map
 * into parent rows with indicator sub rows. OnExecuteAction flips the bShowByObjects flag, which a
 * later OnGetData call reads to pick the layout. Its NotifyPersons action uses the manager and
 * instance left in the fields by the last OnGetData. Both handlers report exceptions through the
 * presentation object's error state instead of throwing them.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Drawing;


namespace ITPlanSolution
{
    /// <summary>
     /// CMPLI_EvaluationSummary provides a presentation of all classes
     /// that are relevant for a subject of evaluation.
     /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class CMPLI_EvaluationSummary : ObjectRelationDataSet
    {

        #region Members
        /// <summary>
        /// Created again on each OnGetData call; OnExecuteAction uses it for NotifyPersons, so data
        /// must have been read before that action runs.
        /// </summary>
        protected ComplianceManager cmplMan;
        /// <summary>
        /// Resolved in OnGetData, either from the base reference itself or from the base object's
        /// CSInstance reference.
        /// </summary>
        protected ComplianceCSInstance csInst;
        protected ComplianceSearchFilter searchFilter;
        protected ComplianceEvalMap map;
        protected ComplianceEvalMap virtMap;
        /// <summary>
        /// Subject class name taken from the context object's "Class" value; when it is empty,
        /// OnGetData stops before building any data set.
        /// </summary>
        protected string selClass = "";
        /// <summary>
        /// Layout switch: true puts indicator rows under object rows, false puts them under control
        /// rows. It is set by the ViewByObjects and ViewByControls actions and kept across data
        /// reads.
        /// </summary>
        protected bool bShowByObjects = true;
        #endregion

        /// <summary>CMPLI_EvaluationSummary constructor.</summary>
        public CMPLI_EvaluationSummary()
        {
        }

        /// <summary>
        /// Method to read the data set. If the DataSet presented with the PO is NULL, this method is called.
        /// </summary>
        /// <param name="anObject">The PO that has to provide a data set.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Any exception raised while building the data set is caught at the end and stored in
            // the PO's error state.
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // The two toggle buttons are synced with the current layout, so the checked one
                // shows which grouping is active; a button missing from the view is skipped.
                AlfaButton btn = anObject.FindButtonByName("ViewByObjects");
                if (btn != null)
                {
                    btn.Checked = bShowByObjects;
                }
                btn = anObject.FindButtonByName("ViewByControls");
                if (btn != null)
                {
                    btn.Checked = !bShowByObjects;
                }
                cmplMan = SolutionFactory.CreateComplianceManager(Cntx);
                // The base reference is either the control set instance itself or an object whose
                // CSInstance property points to one. The same test at the control selection below
                // decides which controls are searched.
                if (Cntx.IsA(anObject.BaseReference, "ComplianceControlSetInstance"))
                {
                    csInst = cmplMan.ReadCSInstance(anObject.BaseReference);
                }
                else
                {
                    AlfaReference csInstRef = Cntx.GetRefValue(anObject.BaseReference, "CSInstance");
                    csInst = cmplMan.ReadCSInstance(csInstRef);
                }
                selClass = Cntx.GetStrValue(anObject.ContextReference, "Class");
                if (selClass == "")
                {
                    return;
                }
                // The subject class and both compliance classes are listed before ReadDefinition
                // is called, so the view definition is read with that list in place.
                configurableClasses = selClass + ",ComplianceControl,ComplianceIndicator";
                ReadDefinition(anObject);
                searchFilter = new ComplianceSearchFilter();
                searchFilter.OnlyNotEvaluatedObjects = Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyPending");
                searchFilter.ControlPattern = Cntx.GetStrValue(anObject.ContextReference, "ControlPattern");
                searchFilter.ObjectPattern = Cntx.GetStrValue(anObject.ContextReference, "ObjectPattern");
                // At least one pattern is required. With both empty, the caption asks for one and
                // the PO keeps the null data set assigned above.
                if (searchFilter.ObjectPattern == "" && searchFilter.ControlPattern == "")
                {
                    anObject.CaptionBarString = SolTr.Translate("Please define a search pattern.");
                    return;
                }
                // Only non-empty patterns go through wildcard expansion, so a control pattern left
                // empty stays empty when only an object pattern is given.
                if (!string.IsNullOrEmpty(searchFilter.ControlPattern))
                {
                    searchFilter.ControlPattern = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchFilter.ControlPattern);
                }
                if (!string.IsNullOrEmpty(searchFilter.ObjectPattern))
                {
                    searchFilter.ObjectPattern = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchFilter.ObjectPattern);
                }
                // For a control set instance, every control up for evaluation is searched.
                // Otherwise the base reference is looked up among csInst's control instances, and
                // the sub controls of its control are searched.
                if (Cntx.IsA(anObject.BaseReference, "ComplianceControlSetInstance"))
                {
                    searchFilter.Controls = cmplMan.GetControlsForEvaluation(csInst);
                }
                else
                {
                    ComplianceCInstance controlInst  = csInst.ControlInstances.FindByReference(anObject.BaseReference);
                    searchFilter.Controls = cmplMan.GetControlSubControls(controlInst.Control, true);
                }
                // When the view definition has no entry for the class, a bare entry carrying only
                // the class name is passed to CreateEvalMap.
                AlfaClassEntry subjectClass  = vx.Entries.Find(selClass);
                if (subjectClass == null)
                {
                    subjectClass = new AlfaClassEntry();
                    subjectClass.ClassName = selClass;
                }
                ComplianceEvalMap map= cmplMan.CreateEvalMap(csInst, subjectClass, AlfaReference.Empty, searchFilter);
                // The map is also stored in the context as the global variable "CmplMap".
                ComplianceManager.AddGlobalVar(Cntx, "CmplMap", map);
                // This early exit applies only when the map has no indicator rows and the instance
                // is in none of the Active, Closed or Retired states; otherwise the layouts below
                // handle empty results.
                if (map.IndicatorDataSet == null && !csInst.Active && !csInst.Closed && !csInst.Retired)
                {
                    anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
                    return;
                }
                AlfaDataSet dataSet = null;
                int numberOfResults = 0;
                // Objects layout: each row of the map's object data set becomes a parent, and the
                // indicators for that object, joined with their controls, become its sub rows.
                if (bShowByObjects) {
                    if (map != null)
                    {
                        dataSet = map.ObjectDataSet;
                    }
                    if (dataSet == null)
                    {
                        anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
                        return;
                    }
                    dataSet.IsTree = true;
                    // Indicator columns are named "ComplianceIndicator.<property>" to match the
                    // joined query below. SemanticValue, Value and Comments always appear, and
                    // repeats from the class show list are dropped. Each caption comes from the
                    // translated alias of the unprefixed property name.
                    AlfaStrArray indItems = new AlfaStrArray(vx.GetClassShowProps("ComplianceIndicator"));
                    indItems.Add("SemanticValue");
                    indItems.Add("Value");
                    indItems.Add("Comments");
                    indItems.RemoveDuplications();
                    for(int i = 0; i < indItems.Count; i++)
                    {
                        string propName = indItems[i];
                        indItems[i] = "ComplianceIndicator." + indItems[i];
                        dataSet.AddColumn(indItems[i], AlfaValueType.String, true);
                        string alias = vx.GetClassPropertyAlias("ComplianceIndicator", propName);
                        dataSet.Info.CreateColInfo(Tr.Translate(alias), dataSet.GetColIndex(indItems[i]));
                    }

                    // Sort properties get the same "ComplianceIndicator." prefix so they can be
                    // used in the joined query's order list.
                    AlfaStrArray sortIndItems = new AlfaStrArray(vx.GetClassSortProps("ComplianceIndicator"));
                    sortIndItems.Adjoin("SemanticValue");
                    for (int i = 0; i < sortIndItems.Count; i++)
                    {
                        sortIndItems[i] = "ComplianceIndicator." + sortIndItems[i];
                    }
                    // Control columns are added as "ComplianceControl.<property>", with ID and
                    // Name always present. These are the names read back from the joined query
                    // result when filling sub rows.
                    AlfaStrArray showProps = new AlfaStrArray(vx.GetClassShowProps("ComplianceControl"));
                    showProps.Add("ID");
                    showProps.Add("Name");
                    showProps.RemoveDuplications();
                    for (int i = 0; i < showProps.Count; i++)
                    {
                        string propName = showProps[i];
                        showProps[i] = "ComplianceControl." + showProps[i];
                        dataSet.AddColumn(showProps[i], AlfaValueType.String, true);
                        string alias = vx.GetClassPropertyAlias("ComplianceControl", propName);
                        dataSet.Info.CreateColInfo(Tr.Translate(alias), dataSet.GetColIndex(showProps[i]));
                    }
                    AlfaStrArray sortProps = new AlfaStrArray(vx.GetClassSortProps("ComplianceControl"));
                    sortProps.Add("Name");
                    sortProps.RemoveDuplications();
                    for (int i = 0; i < sortProps.Count; i++)
                    {
                        sortProps[i] = "ComplianceControl." + sortProps[i];
                    }
                    // The full row count is kept for the caption, while only the first 300 parents
                    // get sub rows. For example, 450 objects gives a caption of 450 and fills 300
                    // of them.
                    numberOfResults = dataSet.Count;
                    int maxItems = Math.Min(dataSet.Count, 300);
                    for (int i = 0; i < maxItems; i++)
                    {
                        // For each object, only indicator rows whose Object is this object and
                        // whose Control is among the map's controls for this object are kept.
                        AlfaReference objRef = dataSet[i].Reference;
                        AlfaRefArray controls  = map.GetControls(objRef);
                        AlfaRefArray suitableIndicators = new AlfaRefArray();
                        if (map.IndicatorDataSet != null)
                        {
                            AlfaDataSetRowArray rowList = map.IndicatorDataSet.FindRowsByValue("Object", objRef);
                            for (int j = 0; j < rowList.Count; j++)
                            {
                                AlfaReference controlRef = rowList[j].GetReference(map.IndicatorDataSet.GetColIndex("Control"));
                                if (controls.Contains(controlRef))
                                {
                                    suitableIndicators.Add(rowList[j].Reference);
                                }
                            }
                        }
                        // One query is run per object: indicator and control columns, joined on
                        // ComplianceIndicator.Aspect = ComplianceControl.RefStr, and sorted by
                        // indicator then control sort properties. Each result row becomes one sub
                        // row.
                        AlfaSelectSql sql = new AlfaSelectSql("ComplianceIndicator", suitableIndicators, indItems.ToCommaString() + "," + showProps.ToCommaString(), sortIndItems.ToCommaString() + "," + sortProps.ToCommaString());
                        sql.Join = "INNERJOIN ComplianceControl ON ComplianceIndicator.Aspect = ComplianceControl.RefStr";
                        AlfaDataSet indDataSet = Cntx.GetDataSet(sql);
                        for (int j = 0; j < indDataSet.Count; j++)
                        {
                            AlfaDataSetRow indRow = dataSet[i].CreateSubRow();
                            for (int k = 0; k < indItems.Count; k++)
                            {
                                // Values are copied column by column using the same prefixed names
                                // in both data sets.
                                indRow.Values[dataSet.GetColIndex(indItems[k])].Set(indDataSet.GetString(j, indItems[k]));
                            }
                            for (int k = 0; k < showProps.Count; k++)
                            {
                                indRow.Values[dataSet.GetColIndex(showProps[k])].Set(indDataSet.GetString(j, showProps[k]));
                            }
                        }
                    }
                }
                else
                {
                    // Controls layout: parent rows are the map's controls, and sub rows are their
                    // indicators together with the evaluated object's properties.
                    if (map.ObjectDataSet == null)
                    {
                        anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
                        return;
                    }
                    // These control columns stay unprefixed, because this data set is queried
                    // straight from ComplianceControl.
                    AlfaStrArray showProps = new AlfaStrArray(vx.GetClassShowProps("ComplianceControl"));
                    showProps.Add("LevelID");
                    showProps.Add("ID");
                    showProps.Add("Name");
                    showProps.RemoveDuplications();
                    // LevelIDNum, Name, LevelID and ID are appended after the class's own sort
                    // properties; a name already in the list is not repeated.
                    AlfaStrArray sortProps = new AlfaStrArray(vx.GetClassSortProps("ComplianceControl"));
                    sortProps.Add("LevelIDNum");
                    sortProps.Add("Name");
                    sortProps.Add("LevelID");
                    sortProps.Add("ID");
                    sortProps.RemoveDuplications();
                    AlfaSelectSql sql = new AlfaSelectSql("ComplianceControl", map.Controls, showProps.ToCommaString(), sortProps.ToCommaString());
                    dataSet = Cntx.GetDataSet(sql);
                    // A fresh Info replaces the query's, so the captions created below are the
                    // ones that describe the columns.
                    dataSet.Info = new AlfaDataSetInfo();
                    dataSet.IsTree = true;

                    for (int i = 0; i < showProps.Count; i++)
                    {
                        string propName = showProps[i];
                        string alias = vx.GetClassPropertyAlias("ComplianceControl", propName);
                        dataSet.Info.CreateColInfo(Tr.Translate(alias), dataSet.GetColIndex(showProps[i]));
                    }
                    // "Complete" holds each control's evaluation percentage as text; its cell
                    // colour is set per row further down.
                    dataSet.AddColumn("Complete", AlfaValueType.String, true);
                    dataSet.Info.CreateColInfo(Tr.Translate("Complete"), dataSet.GetColIndex("Complete"));
                    // Indicator columns are unprefixed here, matching the column names returned by
                    // the per-control indicator query.
                    AlfaStrArray indItems = new AlfaStrArray(vx.GetClassShowProps("ComplianceIndicator"));
                    indItems.Add("SemanticValue");
                    indItems.Add("Value");
                    indItems.Add("Comments");
                    indItems.RemoveDuplications();
                    for (int i = 0; i < indItems.Count; i++)
                    {
                        string propName = indItems[i];
                        dataSet.AddColumn(indItems[i], AlfaValueType.String, true);
                        string alias = vx.GetClassPropertyAlias("ComplianceIndicator", propName);
                        dataSet.Info.CreateColInfo(Tr.Translate(alias), dataSet.GetColIndex(indItems[i]));
                    }
                    AlfaStrArray sortIndItems = new AlfaStrArray(vx.GetClassSortProps("ComplianceIndicator"));
                    sortIndItems.Adjoin("SemanticValue");
                    // Object columns are named "<class>.<property>". Their values are copied from
                    // the map's object data set rather than queried.
                    AlfaStrArray showObjProps = new AlfaStrArray(vx.GetClassShowProps(selClass));
                    showObjProps.Add("ID");
                    showObjProps.Add("Name");
                    showObjProps.RemoveDuplications();
                    for (int i = 0; i < showObjProps.Count; i++)
                    {
                        string objPropName = showObjProps[i];
                        dataSet.AddColumn(selClass + "." + showObjProps[i], AlfaValueType.String, true);
                        string alias = vx.GetClassPropertyAlias(selClass, objPropName);
                        dataSet.Info.CreateColInfo(Tr.Translate(alias), dataSet.GetColIndex(selClass + "." + showObjProps[i]));
                    }
                    numberOfResults = dataSet.Count;
                    //Max 300 Results
                    int maxItems = Math.Min(dataSet.Count, 300);
                    for (int i = 0; i < maxItems; i++)
                    {
                        // For each control, only indicator rows whose Control is this control and
                        // whose Object is among the map's objects for it are kept.
                        AlfaReference controlRef = dataSet[i].Reference;
                        AlfaRefArray objects = map.GetObjects(controlRef);
                        AlfaRefArray suitableIndicators = new AlfaRefArray();
                        if (map.IndicatorDataSet != null)
                        {
                            AlfaDataSetRowArray rowList = map.IndicatorDataSet.FindRowsByValue("Control", controlRef);
                            for (int j = 0; j < rowList.Count; j++)
                            {
                                AlfaReference objRef = rowList[j].GetReference(map.IndicatorDataSet.GetColIndex("Object"));
                                if (objects.Contains(objRef))
                                {
                                    suitableIndicators.Add(rowList[j].Reference);
                                }
                            }
                        }
                        // Object is fetched alongside the indicator columns so that each indicator
                        // can be matched to its row in the map's object data set.
                        sql = new AlfaSelectSql("ComplianceIndicator", suitableIndicators, indItems.ToCommaString()+",Object", sortIndItems.ToCommaString());
                        AlfaDataSet indDataSet = Cntx.GetDataSet(sql);
                        // valCnt counts indicators with a non-empty SemanticValue, including those
                        // then hidden by the pending filter, so the percentage does not change
                        // with that filter.
                        int valCnt = 0;
                        for (int j = 0; j < indDataSet.Count; j++)
                        {
                            //Set Indicator Properties
                            string valueOk = indDataSet.GetString(j, "SemanticValue");
                            if (valueOk != "")
                            {
                                valCnt++;
                            }
                            // With "ShowOnlyPending" set, evaluated indicators are counted but get
                            // no sub row.
                            if (valueOk != "" && searchFilter.OnlyNotEvaluatedObjects)
                            {
                                continue;
                            }
                            AlfaDataSetRow indRow = dataSet[i].CreateSubRow();
                            for (int k = 0; k < indItems.Count; k++)
                            {
                                string val = indDataSet.GetString(j, indItems[k]);
                                indRow.Values[dataSet.GetColIndex(indItems[k])].Set(val);
                            }

                            //Set Object Properties
                            AlfaReference objRef = indDataSet.GetReference(j, "Object");
                            // Object properties are copied only when the object has a row in the
                            // map's data set; otherwise the sub row shows indicator values only.
                            AlfaDataSetRow objRow = map.ObjectDataSet.Rows.FindRowByReference(objRef);
                            if (objRow != null)
                            {
                                for (int k = 0; k < showObjProps.Count; k++)
                                {
                                    string val = objRow.GetString(map.ObjectDataSet.GetColIndex(showObjProps[k]), true);
                                    indRow.Values[dataSet.GetColIndex(selClass + "." + showObjProps[k])].Set(val);
                                }
                            }
                        }
                        // Completion is the share of the control's objects that have a
                        // SemanticValue. For example, 3 evaluated of 12 objects gives 3 / 0.12 =
                        // 25. The cast truncates, so 2 of 3 gives 66 rather than 67. With zero
                        // objects the completion is shown as 0.
                        int complete = objects.Count > 0 ? (int)(valCnt / (objects.Count / 100.0)) : 0;
                        // Written as text with a percent sign, for example "25%".
                        dataSet[i].Values[dataSet.GetColIndex("Complete")].Set(complete.ToString() + "%");
                        // Red is the default. Green is checked first, then yellow. For example,
                        // with thresholds 80 and 50, a completion of 66 is yellow and 80 is green.
                        Color col = ComplianceManager.Red;
                        if (complete >= this.cmplMan.Def.GreenThreshold)
                        {
                            col = ComplianceManager.Green;
                        }
                        else if(complete>= this.cmplMan.Def.YellowThreshold)
                        {
                            col = ComplianceManager.Yellow;
                        }
                        dataSet[i].CreateCellInfo(dataSet.GetColIndex("Complete")).BgColor = col;
                    }
                }
                // All rows are expanded so that sub rows are visible without user interaction.
                dataSet.ExpandAllRows();
                CommonUtil.TranslateStereotype(Cntx, dataSet);
                ((PageableDataSetBasedPO)anObject).DataSet = dataSet;
                if (dataSet?.Info != null)
                {
                    dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
                }
                if (((PageableDataSetBasedPO)anObject).DataSet != null)
                {
                    // The caption uses numberOfResults, the full count before the 300 limit, not
                    // the number of filled rows.
                    anObject.CaptionBarString = string.Format(SolTr.Translate("{0} object(s) have been found."), numberOfResults.ToString());
                }
                else
                {
                    anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
                }
                // Above 300 rows the caption turns into a warning and notes that only the first
                // 300 results are shown.
                if (dataSet.Count > 300)
                {
                    anObject.CaptionBarType = CaptionBarType.Warning;
                    anObject.CaptionBarString += " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Method to execute special actions defined in the view definition.
        /// </summary>
        /// <param name="anObject">The PO that executes the action</param>
        /// <param name="anInfo">The action to be executed</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "NotifyPersons":
                        {
                            // Uses the manager and instance from the last OnGetData, passing an
                            // empty reference as the second argument, then asks the view to
                            // refresh.
                            cmplMan.NotifyPersons(csInst, AlfaReference.Empty);
                            anInfo.Message = String.Format(SolTr.Translate("The assignments have been successfully created."));
                            anInfo.NextOperation = ButtonOperation.Refresh;
                        }
                        break;
                    case "ViewByObjects":
                        {
                            // Runtime settings are cleared whenever the layout changes; the two
                            // layouts build different column sets.
                            bShowByObjects = true;
                            anObject.RunTimeSettings?.Clear();
                        }
                        break;
                    case "ViewByControls":
                        {
                            bShowByObjects = false;
                            anObject.RunTimeSettings?.Clear();
                        }
                        break;
                    default:
                        {
                            // Actions not named above are passed to the base handler.
                            base.OnExecuteAction(anObject, anInfo);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
