/*
 * Builds a report of business support records whose start or end date is missing or lies outside
 * the start–end range of the object they support, and lets the user pull the dates of selected
 * records back into that range. OnGetData reads the X and Y object lists of the map it is attached
 * to and collects out-of-range rows through GetDataSet for each pairing of support class and
 * object class. It then keeps only rows whose X and Y objects are on the map, marks the offending
 * date cells and sets the column layout. GetDataSet builds and runs one SQL query per pairing and
 * fills in the display columns. OnExecuteAction works on the dataset OnGetData left on the
 * presentation object, so OnGetData must have run first, and it writes corrected dates in one
 * transaction per selected row.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMAP_DateCheckReport : AlfaExecutable
    {
        public ITMAP_DateCheckReport()
        {

        }

        /// <summary>
        /// Fills the presentation object's dataset. Only the two map classes handled in the switch
        /// produce data; for any other base class the dataset stays null.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that an early return or an exception leaves no data from a
                // previous call.
                anObject.DataSet = null;

                // Each axis is XObjects1 and XObjects2 (or YObjects1 and YObjects2) joined into
                // one list through Adjoin.
                AlfaRefArray xObjects = Cntx.GetRefArrayValue(anObject.BaseReference, "XObjects1");
                xObjects.Adjoin(Cntx.GetRefArrayValue(anObject.BaseReference, "XObjects2"));
                AlfaRefArray yObjects = Cntx.GetRefArrayValue(anObject.BaseReference, "YObjects1");
                yObjects.Adjoin(Cntx.GetRefArrayValue(anObject.BaseReference, "YObjects2"));

                // With no objects on either axis there is nothing to match, so the dataset stays
                // null.
                if (xObjects.Count == 0 || yObjects.Count == 0)
                    return;

                AlfaDataSet bsDataSet = null;
                string baseClass = Cntx.GetClassName(anObject.BaseReference);
                AlfaDataSet ds = null;

                switch (baseClass)
                {
                    // A master plan map reports tactical support rows of that plan, and
                    // operational support rows with no owner filter, each for ICT objects,
                    // applications and organization units.
                    case "ITMasterPlanMap":
                        { 
                            AlfaReference itMasterPlan = Cntx.GetRefValue(anObject.BaseReference, "ITMasterPlan");
                            ds = GetDataSet(itMasterPlan, "ITMasterPlan", "TacticalBusinessSupport", "ICTObject");
                            ds.AddDataSet(GetDataSet(itMasterPlan, "ITMasterPlan", "TacticalBusinessSupport", "Application"), false);
                            ds.AddDataSet(GetDataSet(itMasterPlan, "ITMasterPlan", "TacticalBusinessSupport", "OrgaUnit"), false);
                            // AlfaReference.Empty with an empty owner property makes GetDataSet
                            // skip the owner condition; operational rows are instead filtered
                            // there to those not in the retired state.
                            ds.AddDataSet(GetDataSet(AlfaReference.Empty, "", "BusinessSupport", "ICTObject"), false);
                            ds.AddDataSet(GetDataSet(AlfaReference.Empty, "", "BusinessSupport", "Application"), false);
                            ds.AddDataSet(GetDataSet(AlfaReference.Empty, "", "BusinessSupport", "OrgaUnit"), false);

                            // bsDataSet gathers the support records on this map's axes: tactical
                            // ones of this plan whose XObject is tested with ContainsOR against
                            // the comma-joined X list and whose YObject is tested against the Y
                            // list.
                            AlfaSql bs = new AlfaSql("TacticalBusinessSupport", "");
                            bs.Where = "(AND ITMasterPlan Contains '" + (itMasterPlan != null ? itMasterPlan.ToString() : null) + "'" +
                                   " XObject ContainsOR '" + xObjects.ToCommaString() + "'" +
                                   " YObject ContainsOR '" + yObjects.ToCommaString() + "' )";
                            bsDataSet = Cntx.GetDataSet(bs);

                            // Operational records have no plan, so they are matched on the axes
                            // alone and appended to the same set.
                            AlfaSql obs = new AlfaSql("BusinessSupport", "");
                            obs.Where = "(AND XObject ContainsOR '" + xObjects.ToCommaString() + "'" +
                                   " YObject ContainsOR '" + yObjects.ToCommaString() + "' )";
                            if (bsDataSet != null)
                                bsDataSet.AddDataSet(Cntx.GetDataSet(obs), false);
                            break;
                        }
                    // A solution map does the same for the solution support rows of one project,
                    // also covering solution applications, and has no operational part.
                    case "ITSolutionMap":
                        {
                            AlfaReference project = Cntx.GetRefValue(anObject.BaseReference, "Project");
                            ds = GetDataSet(project, "Project", "SolutionBusinessSupport", "ICTObject");
                            ds.AddDataSet(GetDataSet(project, "Project", "SolutionBusinessSupport", "SolutionApplication"), false);
                            ds.AddDataSet(GetDataSet(project, "Project", "SolutionBusinessSupport", "Application"), false);
                            ds.AddDataSet(GetDataSet(project, "Project", "SolutionBusinessSupport", "OrgaUnit"), false);

                            AlfaSql bs = new AlfaSql("SolutionBusinessSupport", "");
                            bs.Where = "(AND Project Contains '" + (project != null ? project.ToString() : null) + "'" +
                                   " XObject ContainsOR '" + xObjects.ToCommaString() + "'" +
                                   " YObject ContainsOR '" + yObjects.ToCommaString() + "' )";
                            bsDataSet = Cntx.GetDataSet(bs);
                            break;
                        }
                }

                // ds is null here only for a base class that neither case handles.
                if (ds == null)
                    return;

                // Walks backwards so that removing row i does not shift the rows still to be
                // visited. A row whose support record is not in bsDataSet lies off the map's axes
                // and is dropped; when bsDataSet is null, no row is dropped.
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    if (bsDataSet != null && bsDataSet.Rows.IndexOf(ds[i].Reference) == -1)
                    {
                        ds.Rows.RemoveAt(i);
                        continue;
                    }

                    // GetDataSet already kept only rows with at least one bad date; these checks
                    // mark which of the two cells is at fault, and a missing date is tested as
                    // DateTime.MinValue.
                    var bsStart = ds.GetDate(i, "BSSTART");
                    var bsEnd = ds.GetDate(i, "BSEND");
                    var objStart = ds.GetDate(i, "OBJSTART");
                    var objEnd = ds.GetDate(i, "OBJEND");

                    // Example: the object runs from 1 March to 30 June and the support from 1
                    // February to 31 May; only BSSTART is before OBJSTART, so only the start cell
                    // gets yellow text on red.
                    if (bsStart == DateTime.MinValue || bsStart < objStart || bsStart > objEnd)
                    {
                        AlfaDataSetCellInfo dsInfo = ds.CreateCellInfo(i, ds.Columns.IndexOf("BSSTART"), true);
                        dsInfo.FgColor = Color.Yellow;
                        dsInfo.BgColor = Color.Red;
                    }
                    if (bsEnd == DateTime.MinValue || bsEnd < objStart || bsEnd > objEnd)
                    {
                        AlfaDataSetCellInfo dsInfo = ds.CreateCellInfo(i, ds.Columns.IndexOf("BSEND"), true);
                        dsInfo.FgColor = Color.Yellow;
                        dsInfo.BgColor = Color.Red;
                    }
                }

                // Sort order is class label, then object, process, organization and product names,
                // then the four dates.
                ds.SortColumns.Clear();

                ds.SortColumns.Set(new AlfaStrArray("OBJCLASS,OBJNAME,PROCNAME,ORGNAME,PRODNAME,BSSTART,BSEND,OBJSTART,OBJEND", ','));
                // Each CreateColInfo gives one column a translated header and a width. Columns are
                // found by name, so these names and the SQL aliases in GetDataSet must stay in
                // step.
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.Columns.IndexOf("OBJCLASS"), 5);
                ds.Info.CreateColInfo(SolTr.Translate("ICT Object/Application/Organization"), ds.Columns.IndexOf("OBJNAME"), 15);
                ds.Info.CreateColInfo(SolTr.Translate("Business Process"), ds.Columns.IndexOf("PROCNAME"), 15);
                ds.Info.CreateColInfo(SolTr.Translate("Domain"), ds.Columns.IndexOf("DOMNAME"), 15);
                ds.Info.CreateColInfo(SolTr.Translate("Organization"), ds.Columns.IndexOf("ORGNAME"), 15);
                ds.Info.CreateColInfo(SolTr.Translate("Market Product"), ds.Columns.IndexOf("PRODNAME"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("Business Support Start"), ds.Columns.IndexOf("BSSTART"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("Business Support End"), ds.Columns.IndexOf("BSEND"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("Object Start"), ds.Columns.IndexOf("OBJSTART"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("Object End"), ds.Columns.IndexOf("OBJEND"), 10);



                // Assigned only after all processing, so a failure on the way leaves the dataset
                // null.
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                // Errors are reported through the presentation object instead of being thrown to
                // the caller.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a SQL string literal, e.g. it's
        /// becomes it''s; a null input returns null.
        /// </summary>
        private static string SqlQuote(string aValue)
        {
            return aValue?.Replace("'", "''");
        }

        /// <summary>
        /// Returns support rows of class bsClassName whose supported object is of class
        /// objClassName and whose own start or end date is missing or outside the object's range.
        /// When anOwnerRef is not empty, rows are limited to those whose anOwnerProp field holds
        /// it, so anOwnerProp must then name a real field.
        /// </summary>
        private AlfaDataSet GetDataSet(AlfaReference anOwnerRef, string anOwnerProp, string bsClassName, string objClassName)
        {
            // The model classes supply the physical table and column names. The object table is
            // aliased OBJ1, while the other tables use their own names.
            AlfaClass objClass = Cntx.ModelSource.FindClassByName(objClassName);
            AlfaClass bsClass = Cntx.ModelSource.FindClassByName(bsClassName);
            AlfaClass procClass = Cntx.ModelSource.FindClassByName("BusinessProcess");
            AlfaClass domClass = Cntx.ModelSource.FindClassByName("Domain");
            AlfaClass orgClass = Cntx.ModelSource.FindClassByName("OrgaUnit");
            AlfaClass prodClass = Cntx.ModelSource.FindClassByName("MarketProduct");


            string objSqlTab = "OBJ1";
            string objRefStrCol = objSqlTab + ".REFSTR";
            string objNameCol = objSqlTab + "." + objClass.DBFieldName("Name");
            string objVerCol = objSqlTab + "." + objClass.DBFieldName("Version");
            string objStartCol = objSqlTab + "." + objClass.DBFieldName("StartDate");
            string objEndCol = objSqlTab + "." + objClass.DBFieldName("EndDate");

            string procSqlTab = procClass.DBTableName;
            string procRefStrCol = procSqlTab + ".REFSTR";
            string procNameCol = procSqlTab + "." + procClass.DBFieldName("Name");
            string procLevelCol = procSqlTab + "." + procClass.DBFieldName("LevelID");

            string domSqlTab = domClass.DBTableName;
            string domRefStrCol = domSqlTab + ".REFSTR";
            string domNameCol = domSqlTab + "." + domClass.DBFieldName("Name");
            // domNameCol2 holds the domain's LevelID, which is selected as DOMID.
            string domNameCol2 = domSqlTab + "." + domClass.DBFieldName("LevelID");

            string orgSqlTab = orgClass.DBTableName;
            string orgRefStrCol = orgSqlTab + ".REFSTR";
            string orgNameCol = orgSqlTab + "." + orgClass.DBFieldName("Name");

            string prodSqlTab = prodClass.DBTableName;
            string prodRefStrCol = prodSqlTab + ".REFSTR";
            string prodNameCol = prodSqlTab + "." + prodClass.DBFieldName("Name");

            string bsSqlTab = bsClass.DBTableName;
            string bsRefStrCol = bsSqlTab + ".REFSTR";
            // XObject is joined to both the process and domain tables, and YObject to both the
            // organization and product tables. With left joins, whichever table does not hold the
            // referenced record yields NULL columns for that row.
            string bsObjectCol = bsSqlTab + "." + bsClass.DBFieldName("Object");
            string bsXObjectCol = bsSqlTab + "." + bsClass.DBFieldName("XObject");
            string bsYObjectCol = bsSqlTab + "." + bsClass.DBFieldName("YObject");
            string bsStartCol = bsSqlTab + "." + bsClass.DBFieldName("StartDate");
            string bsEndCol = bsSqlTab + "." + bsClass.DBFieldName("EndDate");
            string bsParentCol = ""; if (anOwnerProp != "") bsParentCol = bsSqlTab + "." + bsClass.DBFieldName(anOwnerProp);
            string bsStateCol = bsSqlTab + "." + bsClass.DBFieldName("ObjectState");

            string retiredState = ObjectStateManager.GetRetiredStateName(Cntx);

            // The WHERE clause keeps a row if either support date is NULL, before the object start
            // or after the object end. Under SQL rules a comparison with a NULL object date is not
            // true, so for an object without dates only rows with a NULL support date are kept.
            string sqlCmdStr = "SELECT " + bsRefStrCol + " BSREF, " + objRefStrCol + " OBJREF, " + objNameCol + " OBJNAME, " + objVerCol + " OBJVER, " + objStartCol + " OBJSTART, "
                    + objEndCol + " OBJEND, " + bsStartCol + " BSSTART, " + bsEndCol + " BSEND, " + procLevelCol + " PROCID, " + procNameCol + " PROCNAME, " + domNameCol2 + " DOMID, "
                    + domNameCol + " DOMNAME, " + orgNameCol + " ORGNAME, " + prodNameCol + " PRODNAME FROM (((((" + bsSqlTab
                    + " LEFT JOIN " + objClass.DBTableName + " OBJ1 ON (" + bsObjectCol + " = " + objRefStrCol + ")) LEFT JOIN " + procSqlTab + " ON (" + bsXObjectCol + " = " + procRefStrCol + "))"
                    + " LEFT JOIN " + domSqlTab + " ON (" + bsXObjectCol + " = " + domRefStrCol + ")) LEFT JOIN " + orgSqlTab + " ON (" + bsYObjectCol + " = " + orgRefStrCol + ")) LEFT JOIN " + prodSqlTab + " ON (" + bsYObjectCol + " = " + prodRefStrCol + ")) WHERE " +
                    "(" + bsStartCol + " IS NULL OR " + bsStartCol + " < " + objStartCol + " OR " + bsStartCol + " > " + objEndCol + " OR " +
                    bsEndCol + " IS NULL OR " + bsEndCol + " < " + objStartCol + " OR " + bsEndCol + " > " + objEndCol + ")";
 
            // The owner condition compares against the quoted reference string.
            if (!anOwnerRef.IsEmpty)
                sqlCmdStr += " AND " + bsParentCol + " = '" + SqlQuote(anOwnerRef.ToString()) + "' ";
            // Only operational support is filtered by state, dropping records in the retired
            // state; the N prefix makes the pattern a Unicode literal.
            if (bsClassName == "BusinessSupport")
                sqlCmdStr += " AND " + bsStateCol + " NOT LIKE N'" + SqlQuote(retiredState) + "' "; //not retired

            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sqlCmdStr);

            // OBJCLASS is filled for each row below, from the class of its support record.
            ds.AddColumn("OBJCLASS", AlfaValueType.String, false);

            int bsClassId = Cntx.GetClassId("BusinessSupport");
            int tbsClassId = Cntx.GetClassId("TacticalBusinessSupport");
            int sbsClassId = Cntx.GetClassId("SolutionBusinessSupport");

            // Each row's reference is set to its support record, so that OnGetData can match it
            // against bsDataSet and OnExecuteAction can open it for update; the four dates are
            // also marked as date-only values.
            for (int i = 0; i < ds.Count; i++)
            {
                ds[i].Reference = new AlfaReference(ds.GetString(i, "BSREF"));
                // Name and version, process ID and name, and domain ID and name are each merged
                // into one display string joined by a space.
                ds.PutValue(i, "OBJNAME", ds.GetCombinedString(i, "OBJNAME,OBJVER", " ", true));
                ds.PutValue(i, "PROCNAME", ds.GetCombinedString(i, "PROCID,PROCNAME", " ", true));
                ds.PutValue(i, "DOMNAME", ds.GetCombinedString(i, "DOMID,DOMNAME", " ", true));

                ((AlfaDateTimeValue)ds.GetValue(i, "BSSTART")).SetDateSubType(AlfaValueType.Date);
                ((AlfaDateTimeValue)ds.GetValue(i, "BSEND")).SetDateSubType(AlfaValueType.Date);
                ((AlfaDateTimeValue)ds.GetValue(i, "OBJSTART")).SetDateSubType(AlfaValueType.Date);
                ((AlfaDateTimeValue)ds.GetValue(i, "OBJEND")).SetDateSubType(AlfaValueType.Date);

                // The class ID of the support record picks the translated label; a record of none
                // of these three classes gets no label.
                if (ds[i].Reference.ClassId == bsClassId)
                    ds.PutValue(i, "OBJCLASS", SolTr.Translate("Operational Business Support"));
                if (ds[i].Reference.ClassId == tbsClassId)
                    ds.PutValue(i, "OBJCLASS", SolTr.Translate("Tactical Business Support"));
                if (ds[i].Reference.ClassId == sbsClassId)
                    ds.PutValue(i, "OBJCLASS", SolTr.Translate("Solution Business Support"));

            }
            // Version and process ID are dropped once they have been merged into OBJNAME and
            // PROCNAME.
            ds.RemoveColumns("OBJVER,PROCID");
            return ds;
        }

        /// <summary>
        /// Handles actions on the report. It uses the dataset last set by OnGetData and does
        /// nothing when that dataset is missing or has no rows.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
                if (ds == null || ds.Count == 0)
                    return;

                // AlignDates moves the out-of-range support dates of each selected row onto the
                // object's dates; other action names are ignored.
                if (anInfo.Name == "AlignDates")
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        if (ds[i].IsSelected)
                        {
                            DateTime objStart = ds.GetDate(i, "OBJSTART");
                            DateTime objEnd = ds.GetDate(i, "OBJEND");
                            DateTime bsStart = ds.GetDate(i, "BSSTART");
                            DateTime bsEnd = ds.GetDate(i, "BSEND");

                            // Rows whose object lacks a start or end date are skipped, since there
                            // is no range to align to.
                            if (objStart != DateTime.MinValue && objEnd != DateTime.MinValue)
                            {
                                // Each row gets its own transaction, committed only when ok is
                                // set. A missing instance or an exception rolls it back through
                                // finally, and an exception also ends the loop, so rows already
                                // handled stay committed.
                                bool ok = false;
                                Cntx.StartTransaction();
                                try
                                {
                                    // The row reference is the support record that GetDataSet set
                                    // on the row.
                                    AlfaInstance inst = Cntx.GetInstanceForUpdate(ds[i].Reference);
                                    if (inst == null)
                                        continue;
                                    // Unlike the report's highlighting, a start equal to the
                                    // object end and an end equal to the object start also count
                                    // as out of range. Example: object 1 March to 30 June, support
                                    // 1 February to 31 May; StartDate becomes 1 March and EndDate
                                    // stays 31 May.
                                    if (bsStart == DateTime.MinValue || bsStart < objStart || bsStart >= objEnd)
                                        inst.PutValue("StartDate", objStart);
                                    if (bsEnd == DateTime.MinValue || bsEnd <= objStart || bsEnd > objEnd)
                                        inst.PutValue("EndDate", objEnd);
                                    ok = true;
                                }
                                finally
                                {
                                    Cntx.EndTransaction(ok);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception anEx)
            {
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }

    }
}
