/*
 * Builds a two-level tree that lists compliance indicators for the presentation's base object,
 * with the people responsible for each row's control listed beneath it. OnGetData keeps only the
 * indicators whose Object is that base object and whose Control is among the controls the global
 * "CmplMap" map gives for it. It joins each indicator to its ComplianceControl and, for each row,
 * adds one sub-row per person returned by the rights manager. OnExecuteAction then sends
 * notifications to those people. The cmplMan and csInst fields it uses are assigned only in
 * OnGetData, so the data must be loaded before any action runs.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class CMPL_ObjectDetailsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Assigned on every OnGetData call; OnExecuteAction reuses cmplMan and csInst from the
        /// most recent load.
        /// </summary>
        protected ComplianceManager cmplMan;
        protected ComplianceCSInstance csInst;
        protected ComplianceEvalMap map;

        public CMPL_ObjectDetailsDataSet() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so if any later step throws, the catch reports the error and no
                // rows from an earlier load remain.
                anObject.DataSet = null;
                cmplMan = SolutionFactory.CreateComplianceManager(Cntx);
                csInst = cmplMan.ReadCSInstance(anObject.BaseReference);
                // The map is a shared value stored under "CmplMap"; if it holds another type, the
                // cast throws and the error goes to ErrorState.
                map = (ComplianceEvalMap)ComplianceManager.GetGlobalVar(Cntx, "CmplMap");
                ReadDefinition(anObject);
                AlfaReference objRef = anObject.BaseReference;
                AlfaRefArray controls = map.GetControls(objRef);
                AlfaRefArray indicators = new AlfaRefArray();
                // When the map has no indicator data set, indicators stays empty and the query
                // below has no references to select.
                if (map.IndicatorDataSet != null)
                {
                    AlfaDataSetRowArray indRowArr = map.IndicatorDataSet.FindRowsByValue("Object", objRef);
                    for (int i = 0; i < indRowArr.Count; i++)
                    {
                        AlfaReference cntlRef = indRowArr[i].GetReference(map.IndicatorDataSet.GetColIndex("Control"));
                        // An indicator row for this object is kept only if its Control is also
                        // among the object's controls in the map.
                        if (controls.Contains(cntlRef))
                            indicators.Add(indRowArr[i].Reference);
                    }
                }
                // Show columns are the class's configured show properties plus SemanticValue and
                // Comments, with duplicates removed, each then prefixed; for example
                // "Name,Comments" becomes
                // "ComplianceIndicator.Name,ComplianceIndicator.Comments,ComplianceIndicator.SemanticValue".
                AlfaStrArray showPropsArr = new AlfaStrArray(vx.GetClassShowProps("ComplianceIndicator"), ',');
                showPropsArr.Add("SemanticValue");
                showPropsArr.Add("Comments");
                showPropsArr.RemoveDuplications();
                for (int i = 0; i < showPropsArr.Count; i++)
                    showPropsArr[i] = "ComplianceIndicator." + showPropsArr[i];
                // Sort properties get SemanticValue appended and are prefixed, but they are not
                // deduplicated.
                AlfaStrArray sortPropsArr = new AlfaStrArray(vx.GetClassSortProps("ComplianceIndicator"), ',');
                sortPropsArr.Add("SemanticValue");
                for (int i = 0; i < sortPropsArr.Count; i++)
                    sortPropsArr[i] = "ComplianceIndicator." + sortPropsArr[i];
                // Besides the indicator columns, the control's RefStr, its Name and the
                // indicator's Aspect are selected, and rows are sorted last by control name.
                AlfaSelectSql sql = new AlfaSelectSql("ComplianceIndicator", indicators, 
                    showPropsArr.ToCommaString() + ",ComplianceControl.RefStr,ComplianceControl.Name,ComplianceIndicator.Aspect", 
                    sortPropsArr.ToCommaString() + ",ComplianceControl.Name");
                // The inner join matches each indicator's Aspect to a control's RefStr, so
                // indicators without a matching control drop out of the result.
                sql.Join = "INNERJOIN ComplianceControl ON ComplianceIndicator.Aspect = ComplianceControl.RefStr";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                // The control name column is captioned with the translated class caption; each
                // indicator column is captioned below with its translated alias, looked up by the
                // unprefixed property name.
                ds.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "ComplianceControl"), 
                    ds.GetColIndex("ComplianceControl.Name"));
                for (int i = 0; i < showPropsArr.Count; i++)
                {
                    string prop = showPropsArr[i].Replace("ComplianceIndicator.", "");
                    string alias = vx.GetClassPropertyAlias("ComplianceIndicator", prop);
                    ds.Info.CreateColInfo(Tr.Translate(alias), ds.GetColIndex(showPropsArr[i]));
                }
                string complClass = Cntx.GetClassName(objRef);
                ComplianceRightsManager rightsMgr = new ComplianceRightsManager(Cntx, cmplMan, csInst);
                // The rights manager is set up for the base object's class and reference, with an
                // empty reference as the third argument.
                rightsMgr.Init(complClass, objRef, AlfaReference.Empty);
                string personProps = vx.GetClassShowProps("Person");
                string personSortProps = vx.GetClassSortProps("Person");
                // Top rows are the indicator rows; person sub-rows are added beneath them at the
                // second level.
                ds.IsTree = true;
                ds.Info.TreeLevel = 2;
                ds.AddColumn("Responsibility", AlfaValueType.Picture, true);
                ds.Info.CreateColInfo(Tr.Translate("Responsibility"), ds.GetColIndex("Responsibility"));
                for (int i = 0; i < ds.Count; i++)
                {
                    // Each row's reference is replaced by its control's reference, so
                    // OnExecuteAction finds a row by the control reference that an action carries.
                    AlfaReference cntlRef = new AlfaReference(ds.GetReference(i, "ComplianceControl.RefStr"));
                    ds[i].Reference = cntlRef;
                    AlfaDataSetRow row = ds[i];
                    AlfaRefArray persons = rightsMgr.GetPersons(objRef, cntlRef);
                    // Duplicate people are removed, so each person gets a single sub-row under a
                    // given row.
                    persons.RemoveDuplications();
                    if (persons.Count > 0)
                    {
                        // Rows with no responsible people get no sub-rows and no Tag.
                        sql = new AlfaSelectSql("Person", persons, personProps, personSortProps);
                        AlfaDataSet personsDs = Cntx.GetDataSet(sql);
                        for (int j = 0; j < personsDs.Count; j++)
                        {
                            // The sub-row shows the person's row image, joined with spaces, in the
                            // Responsibility column, and its reference is the person's reference.
                            string strVal = personsDs[j].GetImage(" ");
                            AlfaDataSetRow subRow = row.CreateSubRow();
                            subRow.Reference = personsDs[j].Reference;
                            subRow.Values[ds.GetColIndex("Responsibility")].Set(strVal);
                        }
                        // The person references are stored on the row so that the NotifyPersons
                        // action can read them later.
                        row.Tag = personsDs.GetRowsReferences();
                    }
                }
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Scans the map's indicator rows in order and returns the SemanticValue of the first row
        /// whose Control and Object both match; returns "" when there is no indicator data set or
        /// no row matches.
        /// </summary>
        string GetIndicatorValue(AlfaReference controlRef, AlfaReference objRef)
        {
            if (map.IndicatorDataSet == null)
                return "";
            for (int i = 0; i < map.IndicatorDataSet.Count; i++)
            {
                AlfaReference cntlRef = map.IndicatorDataSet.GetReference(i, "Control");
                AlfaReference oRef = map.IndicatorDataSet.GetReference(i, "Object");
                if (cntlRef.Equals(controlRef) && oRef.Equals(objRef))
                    return map.IndicatorDataSet.GetString(i, "SemanticValue");
            }
            return "";
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For NotifyPersons, the action reference is the control reference that OnGetData
                // set on the top-level row.
                AlfaDataSetRow row = ((AlfaPresentationDataSet)anObject).DataSet.Rows.FindRowByReference(anInfo.Reference);
                switch (anInfo.Name)
                {
                    case "NotifyPersons":
                        // A row that holds no person list gets no notifications and no message.
                        if (!(row.Tag is AlfaRefArray))
                            break;
                        AlfaRefArray persons = (AlfaRefArray)row.Tag;
                        for (int i = 0; i < persons.Count; i++)
                        {
                            cmplMan.NotifyPersons(csInst, persons[i]);
                        }
                        anInfo.Message = SolTr.Translate("Emails have been sent to the relevant Briritor users.");
                        break;
                    case "NotifyPerson":
                        // Here the action reference itself is passed as the person, which matches
                        // the person reference set on each sub-row.
                        cmplMan.NotifyPersons(csInst, anInfo.Reference);
                        anInfo.Message = SolTr.Translate("Emails have been sent to the relevant Briritor users.");
                        break;
                    default:
                        // Any other action is handled by the base class.
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
