/*
 * Shows one organisational unit's business supports as a three-level tree: organisation, then
 * process or domain, then application. It adds one column for each indicator of each selected
 * evaluation type, and its actions fill defaults, clear, propagate and compute indicator values.
 * OnGetData builds the tree through CreateOrgaUnitDataSet and CreateBusinessSupportDataSet.
 * AddIndicators then adds the indicator columns and fills each level-2 row through
 * SetRowIndicators. The finished tree is cached in dsRes together with the object state and
 * evaluation types it was built for. Action handlers either set editedBS, so the next OnGetData
 * re-reads only that row, or null dsRes to force a full rebuild.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BSP_Evaluation : AlfaExecutable
    {
        /// <summary>
        ///    Szacowania biznesu
        /// </summary>
        private AlfaDataSet dsRes = null;
        /// <summary>
        /// ObjectState value the cached dsRes was built for; an empty string means the SQL query
        /// adds no OBJECTSTATE filter.
        /// </summary>
        private string state = "";
        // tablica typów szacowań biorących udział w ostatnio wyświetlonym wyniku
        private AlfaRefArray evTypes = new AlfaRefArray();
        // referencja do business supportu, dla którego podczetyw są edytowane szacowania 
        AlfaReference editedBS = AlfaReference.Empty;
        // referencja do aktualnie wybranego aspektu - użyta przy szacowaniach groupedit
        AlfaReference aspectRef = AlfaReference.Empty;
        // referencje do typów szacowan - współrzędne w kolumnach tabeli
        AlfaRefArray indRefs = new AlfaRefArray();
        // komunikat o braku prawa dostepu
        string rightsMsg = "";
        // offset kolumn wyników względem kolumn obiektów 
        int offset = 4;

        public BSP_Evaluation()
            : base()
        {
        }

        /// <summary>
        /// Odświeżenie danych
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Runs before any cache check, so the orientation buttons follow the context even
                // when cached data is returned.
                SetButtons(anObject);
                // The action handlers throw this message when edit rights are missing, so it only
                // holds text after the first OnGetData call.
                rightsMsg = SolTr.Translate("You do not have the access permissions required to edit the" +
                    " selected business support.");

                // na potrzeby wywołań groupedit 
                anObject.ViewMode = 0;             
                // Cleared first so that an exception caught below leaves no stale table attached
                // to the view.
                anObject.DataSet = null;
                // Fast path after an edit: if the edited business support is still in the cached
                // tree, only its indicator cells are re-read and the cached tree is returned.
                if (!editedBS.IsEmpty && dsRes != null) {
                    int ind = dsRes.Rows.IndexOf(editedBS);
                    // Reset before the lookup so the edit marker is used once; when the row is not
                    // found, the code falls through to the normal refresh.
                    editedBS = AlfaReference.Empty;
                    if (ind != -1) {
                        SetRowIndicators(dsRes.Rows[ind]);                   
                        anObject.DataSet = dsRes;                   
                        return;
                    }
                }
                // The evaluation types and the object state from the context form the cache key
                // together with the existence of dsRes.
                AlfaRefArray tmpTypes = Cntx.GetRefArrayValue(anObject.ContextReference,
                    "EvaluationTypes");
                string newState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
                // The cache is reused only when a dataset exists, the state is unchanged and the
                // same evaluation types are selected.
                if (dsRes != null && state == newState && evTypes.Equals(tmpTypes)) {
                    anObject.DataSet = dsRes;
                    return;
                }
                // Dropped before rebuilding, so if the rebuild throws, the next call starts from
                // scratch rather than reusing the old tree.
                dsRes = null;
                evTypes.Set(tmpTypes);
                state = newState;

                AlfaDataSet ds = null;
                // Only an OrgaUnit base object gets a dataset here; the BusinessProcess and
                // Application cases build none.
                switch (Cntx.GetClassName(anObject.BaseReference))
                {
                    case "OrgaUnit":
                        ds = CreateOrgaUnitDataSet(anObject);
                        break;
                    case "BusinessProcess":
                    case "Application":
                        break;
                }

                // definicja widoku tabeli
                ds.Info = new AlfaDataSetInfo();
                // Three is the number of row levels produced by CreateBusinessSupportDataSet.
                ds.Info.TreeLevel = 3;
                ds.TreeInfoType = DSTreeInfoType.RowId;

                // Header not bound to a data column (index -1); the four object columns are nested
                // beneath it.
                AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo("", -1);
                colInfo.CreateColInfo(SolTr.Translate("Object"), ds.GetColIndex("Object"), 30);
                colInfo.CreateColInfo(SolTr.Translate("Aspects"), ds.GetColIndex("Aspects"), 30);
                colInfo.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDate"), 10);
                colInfo.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDate"), 10);
                    

                // Indicator columns are appended after the four object columns, so they start at
                // index offset (4).
                AddIndicators(anObject, ds);
                if (ds.Count > 0)
                {
                    // Opens the first top-level row so its processes or domains are visible
                    // immediately.
                    ds.ExpandRow(0);
                }
                dsRes = ds;
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        ///    Reakcja na zdarzenia przycisku
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Each editing action first checks edit rights on the chosen business support and
                // throws rightsMsg, which the catch below turns into the view's error state.
                switch (anInfo.Name)
                {
                    case "SetDefaultValues":
                        if (!Cntx.RightsManager.HasEditRights(anInfo.Reference))
                        {
                            throw new AlfaSolutionException(rightsMsg);
                        }
                        // CreateDefaultIndicators sets editedBS itself, so the next OnGetData
                        // refreshes only this row.
                        CreateDefaultIndicators(anInfo.Reference);
                        break;
                    case "ClearAllIndicators":
                        if (!Cntx.RightsManager.HasEditRights(anInfo.Reference))
                        {
                            throw new AlfaSolutionException(rightsMsg);
                        }
                        // The clearing is scoped to the currently selected aspect, and editedBS
                        // makes the next refresh re-read just this row.
                        EvaluationManager m = new EvaluationManager(Cntx);
                        m.Aspect = this.aspectRef;
                        m.ClearAllIndicators(anInfo.Reference);
                        this.editedBS = anInfo.Reference;
                        break;
                    case "Propagate":
                        // No rights check on the source row here; each target row's rights are
                        // checked inside PropagateIndicators, which also drops dsRes because
                        // several rows change.
                        PropagateIndicators(anInfo.Reference);
                        break;
                    case "ComputeIndicators":
                        // ComputeIndicators nulls dsRes, forcing a full rebuild on the next
                        // OnGetData.
                        ComputeIndicators(anObject);
                        break;
                    case "ProcessOriented":
                        // The cache key does not include orientation, so dsRes must be dropped
                        // here or the next OnGetData would return the tree grouped the old way.
                        dsRes = null;
                        Cntx.PutValue(anObject.ContextReference, "Orientation", "BusinessProcess");
                        anObject.View.UpdateContextInstance();
                        break;
                    case "DomainOriented":
                        dsRes = null;
                        Cntx.PutValue(anObject.ContextReference, "Orientation", "Domain");
                        anObject.View.UpdateContextInstance();
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }


        /// <summary>
        ///    Reakcja na pojęciowe przejście na edycję
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Without loaded data there is no row to edit, and editedBS is left untouched.
                if (anObject.DataSet == null)
                {
                    return;
                }
                // Recorded before the rights check, so even a refused group edit makes the next
                // OnGetData refresh only this row.
                editedBS = anInfo.Reference;
                if (anInfo.Name == "GroupEdit")
                {
                    if (!Cntx.RightsManager.HasEditRights(anInfo.Reference))
                    {
                        throw new AlfaSolutionException(rightsMsg);
                    }
                    // Hands the current aspect to the group edit under the "Aspect" key.
                    anObject.Globals["Aspect"] = this.aspectRef;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

// ---------------------- Metody prywatne -----------------------
        
        /// <summary>
        /// Ustawia stan wciśnięcia przycisków w pasku akcji
        /// </summary>
        private void SetButtons(AlfaPresentationObject anObject)
        {
            // Any orientation other than "BusinessProcess" or "Domain" leaves both buttons as they
            // are.
            string orientation = Cntx.GetStrValue(anObject.ContextReference, "Orientation");
            if (orientation == "BusinessProcess")
            {
                anObject.SetButtonCheckState("ProcessOriented", true);
                anObject.SetButtonCheckState("DomainOriented", false);
            }
            if (orientation == "Domain")
            {
                anObject.SetButtonCheckState("ProcessOriented", false);
                anObject.SetButtonCheckState("DomainOriented", true);
            }
        }

        /// <summary>
        /// Tworzy szablonowy dataset dla badanego obiektu. Odpowiada jednemu wpisowi 
        /// w projekcie formatu AlfaDataSet
        /// </summary>
        private AlfaDataSet CreateOrgaUnitDataSet(AlfaPresentationObject anObject)
        {
            // The orientation chooses which class is joined as the middle tree level; an unknown
            // or empty orientation yields no dataset.
            string orientation = Cntx.GetStrValue(anObject.ContextReference, "Orientation");
            switch (orientation)
            {
                case "BusinessProcess":
                    return CreateBusinessSupportDataSet(anObject, "BusinessProcess");                   
                case "Domain":
                    return CreateBusinessSupportDataSet(anObject, "Domain");                  
                default: 
                    return null;
            }
        }

        /// <summary>
        /// Reads the unit's business supports with their organisation, process or domain,
        /// application and aspects, then reshapes the flat result into a tree. Level-0 rows
        /// reference the organisation, level-1 rows the process or domain, and level-2 rows the
        /// business support itself.
        /// </summary>
        private AlfaDataSet CreateBusinessSupportDataSet(AlfaPresentationObject anObject, string anXClassName)
        {
            AlfaReference orgRef = anObject.BaseReference;
            AlfaClass proClass = Cntx.FindClassByName(anXClassName);
            AlfaClass bsClass = Cntx.FindClassByName("BusinessSupport");
            
            // {0} is the business support table and {1} the table of anXClassName. The LEFT JOIN
            // keeps supports without aspects but yields one row per aspect relation, so a support
            // with two aspects appears twice before ConsolidateRowAspects.
            string query = "SELECT BS.REFSTR BSREF, BS.STARTDATE StartDate, BS.ENDDATE EndDate, ORG.REFSTR ORGREF, ORG.NAME OrgaName," +
                " PRC.REFSTR PRCREF, PRC.LEVELID PrcLevelID, PRC.NAME PrcName, APP.REFSTR APPREF, APP.NAME AppName, APP.VERSION AppVersion, REL.TOREF AspectRef\r\n"
                + "FROM {0} BS\r\n"
                + "INNER JOIN ORGAUNIT ORG ON ORG.REFSTR = BS.YOBJECT\r\n"
                + "INNER JOIN {1} PRC ON PRC.REFSTR = BS.XOBJECT\r\n"
                + "INNER JOIN APPLICATION APP ON APP.REFSTR = BS.OBJECT\r\n"
                + "LEFT JOIN RELATIONS REL ON REL.FROMREF = BS.REFSTR AND REL.PROPERTY = N'Aspects'\r\n";
            query = string.Format(query, bsClass.DBTableName, proClass.DBTableName);
            // Restricts the result to business supports whose YOBJECT is the base organisational
            // unit.
            query += string.Format("WHERE BS.YOBJECT = '{0}'", orgRef);
            if (state != "")
            {
                // Single quotes in the state are doubled for the SQL literal; for example, ab'c
                // becomes N'ab''c'.
                query += " AND BS.OBJECTSTATE = N'" + state?.Replace("'", "''") + "'";
            }
            // The grouping loop starts a new group whenever a name changes, so it relies on this
            // order keeping the rows of one process adjacent.
            query += "\r\nORDER BY PRC.LEVELIDNUM, AppName";
            AlfaDataSet dataSet = Cntx.ModelSource.GetDataSetSql(query);
            // pierwsza kolumna zawiera referencje do business supportów
            dataSet.SetRowReferenceFromColumn("BSREF");
            // The row references now carry each business support, so the BSREF column itself is no
            // longer needed.
            dataSet.RemoveColumn("BSREF");
            // konsolidacja aspektów
            ITMap.ConsolidateRowAspects(Cntx, dataSet, null);

            // Builds display names with the given separators; for example, level "1.2" and name
            // "Sales" become "1.2 Sales", and application "CRM" version "3" becomes "CRM v. 3".
            dataSet.JoinColumns("PrcLevelID,PrcName", "PrcName", " ");
            dataSet.JoinColumns("AppName,AppVersion", "AppName", " v. ");
            // szablonowy dataset z wierszami o dwóch poziomach zagłębienia -
            // procesy i aplikacje, dołączone jako pod-wiersze procesów
            AlfaDataSet ds = Cntx.CreateDataSet();
            // These four columns take indexes 0 to 3, which is why indicator columns begin at
            // offset 4.
            ds.AddColumn("Object", AlfaValueType.String, false);
            ds.AddColumn("Aspects", AlfaValueType.String, false);
            ds.AddColumn("StartDate", AlfaValueType.DateTime, false);
            ds.AddColumn("EndDate", AlfaValueType.DateTime, false);

            // Last seen names; a row whose name differs from these starts a new organisation or
            // process group.
            string orgName = "";
            string processName = "";
            AlfaDataSetRow orgRow = null;
            AlfaDataSetRow processRow = null;
            for (int i = 0; i < dataSet.Count; i++)
            {
                string name = dataSet.GetString(i, "OrgaName");
                // nowy wiersz dla organizacji
                if (name != orgName)
                {
                    orgName = name;
                    orgRow = ds.AddEmptyRow(dataSet.GetReference(i, "ORGREF"));
                    ds.PutValue(ds.Count - 1, "Object", orgName);
                }
                // nowy wiersz dla procesu
                name = dataSet.GetString(i, "PrcName");
                // Grouping compares display names, not references, so adjacent rows with the same
                // PrcName text share one process row.
                if (name != processName)
                {
                    processName = name;
                    processRow = orgRow.CreateSubRow();
                    processRow.Reference = dataSet.GetReference(i, "PRCREF");
                    // Index 0 is the "Object" column.
                    processRow[0].Set(processName);
                }
                // wiersz dla aplikacji w sekcji procesu
                name = dataSet.GetString(i, "AppName");
                // Every source row becomes exactly one level-2 row whose reference is the business
                // support; SetRowIndicators and all actions work on these rows.
                AlfaDataSetRow appRow = processRow.CreateSubRow();                
                appRow.Reference = dataSet[i].Reference;
                appRow[ds.GetColIndex("Object")].Set(name);
                // Takes the aspect text from the "Aspect" column left by ConsolidateRowAspects,
                // not from the AspectRef query column.
                appRow[ds.GetColIndex("Aspects")].Set(dataSet.GetString(i, "Aspect"));
                appRow[ds.GetColIndex("StartDate")].Set(dataSet.GetDate(i, "StartDate"));
                appRow[ds.GetColIndex("EndDate")].Set(dataSet.GetDate(i, "EndDate"));
            }
            ds.IsTree = true;
            return ds;
        }

        /// <summary>
        /// Dodaje szacowania do dataset i zawartość ogarniczona do dostępnych 
        /// rodzajów szacowań 
        /// </summary>
        private void AddIndicators(AlfaPresentationObject anObject, AlfaDataSet ds)
        {
            EvaluationManager em = new EvaluationManager(Cntx);
            // indRefs is cleared on entry, so if every type is filtered out the early returns
            // below leave it empty.
            indRefs.Clear();
            // Starts from the evaluation types available for BusinessSupport, then narrows them by
            // user profile on a copy made with CopyFrom.
            AlfaDataSet evTypesAvail = em.GetAvaliableEvaluationTypes("BusinessSupport");
            if (AlfaDataSet.IsNullOrEmpty(evTypesAvail))
            {
                return;
            }
            AlfaDataSet dsEval = Cntx.CreateDataSet();
            dsEval.CopyFrom(evTypesAvail);
            em.FilterEvaluationTypesByUserProfiles(dsEval);
            if (AlfaDataSet.IsNullOrEmpty(dsEval))
            {
                return;
            }

            // zostawiamy w dsEval tylko te typy szacowań, które wyświetlamy
            for (int i = dsEval.Count - 1; i >= 0; i--)
            {
                // Iterates backwards so that RemoveAt does not shift rows that have not been
                // visited yet.
                int ind = evTypes.IndexOf(dsEval[i].Reference);
                if (ind == -1)
                {
                    dsEval.Rows.RemoveAt(i);
                }
            }
            if (dsEval.Count == 0)
            {
                return;
            }
            // Each indicator takes the next column, and its type goes to the same position in
            // indRefs. For example, two types with 3 and 2 indicators fill columns 4–6 and 7–8 and
            // indRefs positions 0–4, so column = position + offset.
            int col = offset;
            for (int i = 0; i < dsEval.Count; i++)
            {
                // kolumna typu szacowania
                EvaluationType et = em.GetEvaluationType(dsEval[i].Reference);
                // Group header per evaluation type, unbound (-1), with its indicator columns
                // nested beneath it.
                AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo(et.Name, -1);
                for (int j = 0; j < et.IndicatorTypes.Count; j++)
                {
                    // kolumna wskaznika            
                    ds.AddColumn(et.IndicatorTypes[j].Name, AlfaValueType.String, false);
                    colInfo.CreateColInfo(et.IndicatorTypes[j].Name, col++, 10);
                    indRefs.Add(et.IndicatorTypes[j].Reference);
                }
            }
            // wypełnienie szacowań
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow supRow = ds[i];
                // Only level-2 descendants of top-level rows hold business supports, so only they
                // receive indicator values.
                if (supRow.Level == 0)
                {
                    AlfaDataSetRowArray rArr = new AlfaDataSetRowArray();
                    supRow.GetAllChildRows(rArr);
                    for (int j = 0; j < rArr.Count; j++)
                    {
                        if (rArr[j].Level == 2)
                        {
                            SetRowIndicators(rArr[j]);
                        }
                    } 
                } 
            }
        }

        /// <summary>
        /// Wpisuje szacowania dla wiersza zawierającego business suport
        /// </summary>
        private void SetRowIndicators(AlfaDataSetRow aRow)
        {
            EvaluationManager em = new EvaluationManager(Cntx);
            // A single query fetches all displayed indicator types for this business support,
            // limited to indicators without an aspect.
            AlfaSql sql = new AlfaSql("Indicator", "Value,IndicatorType");            
            sql.Where = "(AND Object CONTAINS '" + aRow.Reference + "' Aspect IS NULL "
                + "IndicatorType CONTAINSOR '" + indRefs.ToCommaString() + "')";
            AlfaDataSet indDs = Cntx.GetDataSet(sql);

            // Indicator cells are cleared first, so a value deleted since the last read shows as
            // blank.
            for (int i = offset; i < aRow.Values.Count; i++)
            {
                aRow.Values[i].Clear();
            }

            for (int j = 0; j < indDs.Count; j++)
            {
                AlfaReference tpRef = indDs.GetReference(j, "IndicatorType");

                IndicatorType tp = em.GetIndicatorType(tpRef);
                if (tp == null)
                {
                    // Indicator types the manager cannot resolve are skipped and their cells stay
                    // empty.
                    continue;
                }
                // położenie typu szacowania w osi kolumn tabeli
                double val = indDs.GetReal(j, "Value");
                AlfaStrValue sVal = tp.GetSemanticValueTr(val);
                // The type's position in indRefs gives its column; for example, position 2 lands
                // in column 6.
                int ind = indRefs.IndexOf(tpRef);
                if (ind != -1)
                {
                    aRow[ind + offset].Set(sVal);
                }
            }
        }

        /// <summary>
        /// Tworzy wszystkie indykatory ze zdefiniowanymi wartościami domyślnymi,
        /// które nie są jeszcze utworzone 
        /// </summary>
        private void CreateDefaultIndicators(AlfaReference bsRef)
        {
            // Needs the cached tree from OnGetData; a business support not in dsRes is ignored
            // without changes.
            int ind = dsRes.Rows.IndexOf(bsRef);
            if (ind == -1)
            {
                return;
            }
            EvaluationManager em = new EvaluationManager(Cntx);
            Cntx.StartTransaction();
            // Stays false unless at least one indicator is written, so a run that changes nothing
            // ends the transaction without committing.
            bool commit = false;
            try
            {
                for (int i = 0; i < indRefs.Count; i++) 
                {
                    // An indicator counts as already created when its displayed cell has a value,
                    // so only empty cells receive defaults.
                    if (dsRes[ind][i+offset].Defined())
                    {
                        continue;
                    }
                    IndicatorType et = em.GetIndicatorType(indRefs[i]);
                    // double.MinValue marks an indicator type with no default value.
                    if (et == null || et.DefaultValue == double.MinValue)
                    {
                        continue;
                    }
                    // Locks this business support's indicators before reading and writing them
                    // within the transaction.
                    Cntx.SetTrLock(EvaluationManager.LockString + bsRef);
                    AlfaSql sql = new AlfaSql("Indicator", "SemanticValue,IndicatorType");
                    sql.Where = "(AND Object CONTAINS '" + bsRef + "' Aspect IS NULL "
                        + "IndicatorType CONTAINS '" + et.Reference + "')";
                    AlfaDataSet indDs = Cntx.GetDataSet(sql);
                    AlfaInstance inst = null;
                    // An existing indicator row without an aspect is updated; otherwise a new
                    // Indicator is created, each with its matching scan-instance call.
                    if (indDs.Count != 0)
                    {
                        inst = Cntx.GetInstanceForUpdate(indDs[0].Reference);
                        EvaluationManager.UpdateIndicatorScanInstance(Cntx.ModelSource, inst.Reference);
                    }
                    else
                    {
                        inst = Cntx.CreateInstance("Indicator");
                        EvaluationManager.CreateIndicatorScanInstance(Cntx, inst.Reference);
                    }
                    inst.PutValue("Object", bsRef);
                    inst.PutValue("EvaluationType", et.EvaluationType.Reference);
                    inst.PutValue("IndicatorType", et.Reference);
                    inst.PutValue("Value", et.DefaultValue);
                    inst.PutValue("SemanticValue", et.GetSemanticValue(et.DefaultValue));
                    inst.PutValue("UpdateTime", DateTime.Now);
                    commit = true;
                }
                // Makes the next OnGetData re-read only this row instead of rebuilding the tree.
                editedBS = bsRef;
            }
            catch
            {
                // Any failure ends the transaction without commit, and the exception goes on to
                // OnExecuteAction's error handling.
                commit = false;
                throw;
            }
            finally
            {
                Cntx.EndTransaction(commit);  
            }
        }

        /// <summary>
        /// Propaguje szacowania dla podanego business supportu do wszystkich obiektów 
        /// powiązanych pośrednio i bezpośrednio
        /// </summary>
        private void PropagateIndicators(AlfaReference bsRef)
        {
            // Same precondition as CreateDefaultIndicators: the source business support must be in
            // the cached tree.
            int ind = dsRes.Rows.IndexOf(bsRef);
            if (ind == -1)
            {
                return;
            }
            AlfaDataSetRow row = dsRes[ind];
            // Targets are the sibling rows under the same process or domain; a row without
            // siblings has nothing to propagate to.
            if (row.Parent.Rows == null || row.Parent.Rows.Count == 0)
            {
                return;
            }
            EvaluationManager m = new EvaluationManager(Cntx);
            Cntx.StartTransaction();
            bool commit = false;
            try
            {
                // Copies every defined indicator value of the source row to each sibling the user
                // may edit, skipping the source itself.
                for (int i = 0; i < row.Parent.Rows.Count; i++)
                {
                    AlfaDataSetRow otherRow = row.Parent.Rows[i];
                    if (otherRow == row)                        // bieżącego nie zmieniamy 
                    {
                        continue;
                    }
                    if (!Cntx.RightsManager.HasEditRights(otherRow.Reference))
                    {
                        continue;
                    }
                    for (int j = 0; j < indRefs.Count; j++)
                    {
                        // The source value is the displayed semantic text; the numeric Value is
                        // derived from it through GetNumericValue.
                        AlfaValue aValue = row[j + offset];
                        if (!aValue.Defined())
                        {
                            continue;
                        }
                        IndicatorType tp = m.GetIndicatorType(indRefs[j]);
                        if (tp == null)
                        {
                            continue;
                        }
                        // Locks the target business support, not the source, since only targets
                        // are written.
                        Cntx.SetTrLock(EvaluationManager.LockString + otherRow.Reference);
                        AlfaSql sql = new AlfaSql("Indicator", "SemanticValue,IndicatorType");
                        sql.Where = "(AND Object CONTAINS '" + otherRow.Reference + "' "
                            + "Aspect IS NULL IndicatorType CONTAINS '" + tp.Reference + "')";
                        AlfaDataSet indDs = Cntx.GetDataSet(sql);
                        AlfaInstance inst = null;
                        if (indDs.Count != 0)
                        {
                            inst = Cntx.GetInstanceForUpdate(indDs[0].Reference);
                            EvaluationManager.UpdateIndicatorScanInstance(Cntx.ModelSource, inst.Reference);
                        }
                        else
                        {
                            inst = Cntx.CreateInstance("Indicator");
                            EvaluationManager.CreateIndicatorScanInstance(Cntx, inst.Reference);
                        }
                        inst.PutValue("Object", otherRow.Reference);
                        inst.PutValue("EvaluationType", tp.EvaluationType.Reference);
                        inst.PutValue("IndicatorType", tp.Reference);
                        String str = aValue.ToString();
                        inst.PutValue("SemanticValue", str);
                        inst.PutValue("Value", tp.GetNumericValue(str));
                        inst.PutValue("UpdateTime", DateTime.Now);
                        commit = true;
                    }
                }
                // Several rows changed, so the whole cached tree is dropped instead of refreshing
                // a single row.
                dsRes = null;
            }
            catch
            {
                commit = false;
                throw;
            }
            finally
            {
                Cntx.EndTransaction(commit);
            }
        }

        private void ComputeIndicators(AlfaPresentationObject anObject)
        {
            // Requires the presentation object to be an AlfaPresentationDataSet and uses the table
            // currently shown, not dsRes.
            AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }
            EvaluationManager em = new EvaluationManager(Cntx);
            em.Aspect = this.aspectRef;
            // Descendants of all top-level rows are gathered into this single array before any
            // computation runs.
            AlfaDataSetRowArray rArr = new AlfaDataSetRowArray();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow supRow = ds[i];
                if (supRow.Level == 0)
                {
                    supRow.GetAllChildRows(rArr);
                }
            }
            for (int j = 0; j < rArr.Count; j++)
            {
                if (rArr[j].Level == 2)
                {
                    AlfaReference bsRef = rArr[j].Reference;
                    // Runs the automatic computation for each business support row, scoped to the
                    // current aspect.
                    em.ComputeAutoIndicator(bsRef);
                }
            }
            // Computed values change many rows, so the next OnGetData rebuilds the tree.
            dsRes = null;
        }
    }
    
}
