/*
 * Four presentation handlers for deployments. DPL_AllDeployments builds either a flat deployment
 * list or a location tree, with each location's deployments inserted under it, depending on the
 * context's ReportOrientation and an optional Status filter. DPL_BusinessSupport shows and edits
 * which organisations or processes a deployment supports; it delegates storage to
 * BusinessSupportManager and refuses deployments of components. DPL_CaptureDeployments lists the
 * deployments assigned to the current user, filtered by a search string and a set of statuses, and
 * leaves its edit hooks empty for subclasses.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Xml.XPath;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DPL_AllDeployments : AlfaExecutable
    {
        public DPL_AllDeployments() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                string orientation = Cntx.GetStrValue(anObject.ContextReference, "ReportOrientation");
                // An empty orientation defaults to Application. That value, like any value other
                // than Deployment or Location, matches no case and leaves DataSet null.
                if (orientation == "") orientation = "Application";
                // An empty Status means no status filter in either branch.
                string status = Cntx.GetStrValue(anObject.ContextReference, "Status", false);

                switch (orientation)
                {
                    case "Deployment":
                        AlfaSql sql = new AlfaSql("Deployment", "ID,Name,StartDate,EndDate,Status,Locations.Name", "Name");
                        if (status != "") sql.Where = "Status = '" + AlfaSql.GetSqlString(status) + "'";
                        AlfaDataSet ds = Cntx.GetDataSet(sql);
                        ds.Info = new AlfaDataSetInfo();
                        // Column indices 0 to 5 follow the order of the select list;
                        // Locations.Name supplies the names of the linked locations.
                        ds.Info.CreateColInfo(SolTr.Translate("ID"), 0, 10, true);
                        ds.Info.CreateColInfo(SolTr.Translate("Deployed Object"), 1, 30, true);
                        ds.Info.CreateColInfo(SolTr.Translate("Start"), 2, 12, true);
                        ds.Info.CreateColInfo(SolTr.Translate("End"), 3, 12, true);
                        ds.Info.CreateColInfo(SolTr.Translate("Status"), 4, 15, true);
                        ds.Info.CreateColInfo(SolTr.Translate("Locations"), 5, 30, true);
                        anObject.DataSet = ds;
                        break;
                    case "Location":
                        sql = new AlfaSql("Location", "Name", "Name");
                        // Root locations are those with no BelongsTo; the tree is expanded from
                        // them through ConsistsOf and sorted by Name.
                        sql.Where = "BelongsTo IS NULL";
                        AlfaDataSet orgDs = Cntx.GetDataSet(sql);
                        AlfaRefArray parentRefs = orgDs.GetRowsReferences();
                        AlfaDataSet treeDs = CommonUtil.CreateTreeDataSet(
                            Cntx, "Location", "ConsistsOf", "Name", "Name", parentRefs);
                        // The first tree column is renamed Location, then five empty columns are
                        // added to hold deployment fields.
                        treeDs.Columns[0] = "Location";
                        treeDs.AddColumn("ID", AlfaValueType.String, false);
                        treeDs.AddColumn("Deployment", AlfaValueType.String, false);
                        treeDs.AddColumn("StartDate", AlfaValueType.Date, false);
                        treeDs.AddColumn("EndDate", AlfaValueType.Date, false);
                        treeDs.AddColumn("Status", AlfaValueType.String, false);
                        // Here Locations is selected as references rather than names, so each
                        // deployment can be matched against the location rows.
                        sql = new AlfaSql("Deployment", "ID,Name,StartDate,EndDate,Status,Locations", "Name");
                        if (status != "") sql.Where = "Status = '" + AlfaSql.GetSqlString(status) + "'";
                        orgDs = Cntx.GetDataSet(sql);
                        // The location references are captured before any insert, so inserted
                        // deployment rows are never visited as parents.
                        parentRefs = treeDs.GetRowsReferences();
                        for ( int i = 0; i < parentRefs.Count; i++ )
                        {
                            // The parent's position is looked up each time because earlier inserts
                            // shift it. For example, with tree rows A and B and two deployments at
                            // A, those go to indices 1 and 2, which moves B to 3, so B's
                            // deployments start at 4.
                            int startInsert = treeDs.Rows.IndexOf(parentRefs[i]) + 1;
                            int inserted = 0;
                            for (int j = 0; j < orgDs.Count; j++)
                            {
                                // A deployment linked to several locations is listed under each of
                                // them.
                                if (orgDs.GetRefArray(j, "Locations").Contains(parentRefs[i]))
                                {
                                    AlfaDataSetRow row = treeDs.InsertRow(startInsert + inserted++);
                                    row[treeDs.Columns.IndexOf("ID")].Set(orgDs.GetString(j, "ID"));
                                    row[treeDs.Columns.IndexOf("Deployment")].Set(orgDs.GetString(j, "Name"));
                                    row[treeDs.Columns.IndexOf("StartDate")].Set(orgDs.GetDate(j, "StartDate"));
                                    row[treeDs.Columns.IndexOf("EndDate")].Set(orgDs.GetDate(j, "EndDate"));
                                    row[treeDs.Columns.IndexOf("Status")].Set(orgDs.GetValue(j, "Status"));
                                }
                            }
                        }
                        // Index 0 is the location column and indices 1 to 5 are the added
                        // deployment columns.
                        treeDs.Info = new AlfaDataSetInfo();
                        treeDs.Info.CreateColInfo(SolTr.Translate("Location"), 0, 30, true);
                        treeDs.Info.CreateColInfo(SolTr.Translate("ID"), 1, 10, true);
                        treeDs.Info.CreateColInfo(SolTr.Translate("Deployment"), 2, 30, true);
                        treeDs.Info.CreateColInfo(SolTr.Translate("Start"), 3, 12, true);
                        treeDs.Info.CreateColInfo(SolTr.Translate("End"), 4, 12, true);
                        treeDs.Info.CreateColInfo(SolTr.Translate("Status"), 5, 15, true);
                        anObject.DataSet = treeDs;
                        break;
                }
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }
    }

    [AlfaClass("PresentationObjectHandler")]
    public class DPL_BusinessSupport : AlfaExecutable
    {
        public DPL_BusinessSupport() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                // The base object is the deployment; its Object property holds the deployed item,
                // whose class decides what is shown.
                AlfaReference baseRef = Cntx.GetRefValue(anObject.BaseReference, "Object");
                AlfaDataSet ds;
                if (Cntx.GetClassName(baseRef) == "Component")
                {
                    // A deployed Component gets a single read-only message row instead of business
                    // support data.
                    anObject.ViewMode = AppViewMode.ReadOnly;
                    anObject.DataSet = Cntx.CreateDataSet("Business Support","");
                    anObject.DataSet.AddEmptyRow()[0].Set(
                        SolTr.Translate("The component can have a business support only as a part of an application."));
                    return;
                }
                else
                {
                    ds = BusinessSupportManager.GetDeploymentBusinessSupportDataSet(Cntx, anObject.BaseReference);
                }
                anObject.DataSet = ds;
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Links the chosen entry (anInfo.Reference) with this deployment through
                // BusinessSupportManager; detaching passes the same pair to undo the link.
                BusinessSupportManager.AddDeploymentToBusinessSupport(Cntx, anInfo.Reference, anObject.BaseReference);
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference refObject = anInfo.Reference;
                BusinessSupportManager.RemoveDeploymentFromBusinessSupport(Cntx, refObject, anObject.BaseReference);
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                SolutionOptionsManager.GetOptions(Cntx);
                AlfaReference refObject = Cntx.GetRefValue(anObject.BaseReference, "Object");
                // Only an Application is accepted; any other class, not just Component, gets the
                // component message.
                if (Cntx.GetClassName(refObject) != "Application")
                {
                    throw new AlfaSolutionException(
                        SolTr.Translate("The component can have a business support only as a part of an application."));
                }
                AlfaDataSet ds = BusinessSupportManager.GetObjectBusinessSupportDataSet(Cntx, refObject);
                // The loop walks backwards so that RemoveAt does not shift rows still to be
                // checked. Rows whose Deployments already include this deployment are dropped,
                // which leaves only candidates that are not yet linked.
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    if (Cntx.GetRefArrayValue(ds[i].Reference, "Deployments").IndexOf(anObject.BaseReference) != -1)
                        ds.Rows.RemoveAt(i);
                }
                anInfo.SelectorInfo.Caption = "Select Organisation/Process that are supported with deployment";
                anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                anInfo.SelectorInfo.DataSet = ds;
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }
    }

    [AlfaClass("PresentationObjectHandler")]
    public class DPL_CaptureDeployments : AlfaExecutable
    {
        public DPL_CaptureDeployments() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                string mainCols = "ID,Name,Number,Status,StartDate,EndDate";
                string sortBy = "Name,Status,StartDate,EndDate";
                string sStr = Cntx.GetStrValue(anObject.ContextReference, "SearchString").Trim();
                // The trimmed search string goes through the search manager's automatic wildcard
                // handling before it is used in LIKE comparisons.
                sStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(sStr);
                string csv = Cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
                AlfaStrArray statuses = new AlfaStrArray();
                statuses.SetFromText( csv );
                // Empty entries are removed so that a blank Statuses value adds no status filter.
                statuses.Remove("");
                AlfaSql sql = new AlfaSql("Deployment", mainCols, sortBy);
                // The Where text is assembled as one AND group: the user condition first, then the
                // filter groups from AddFilter, with the group closed below. With search s and
                // statuses Active and Planned it reads (AND ResponsibleUser Contains <user> (OR
                // Name like 's' Number like 's' ID like 's') (OR Status = 'Active' Status =
                // 'Planned')).
                sql.Where = "(AND ResponsibleUser Contains " + Cntx.ModelSource.User.Reference.ToSqlString() + " ";
                AddFilter(sql, sStr, statuses, "", DateTime.MinValue);
                sql.Where += ")";

                AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo();
                // ID, Name and Number are flagged as tree columns; the status and date columns are
                // not.
                ds.Info.CreateColInfo(Tr.Translate("ID"), ds.GetColIndex("ID"), 10).IsTreeColumn = true;
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 60).IsTreeColumn = true;
                ds.Info.CreateColInfo(SolTr.Translate("Number"), ds.GetColIndex("Number"), 10).IsTreeColumn = true;
                ds.Info.CreateColInfo(SolTr.Translate("Status"), ds.GetColIndex("Status"), 10).IsTreeColumn = false;
                ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDate"), 10).IsTreeColumn = false;
                ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDate"), 10).IsTreeColumn = false;
                anObject.DataSet = ds;
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        /// <summary>
        /// Appends filter groups to the open AND clause. Each non-empty criterion adds one group,
        /// so criteria that are left out leave the clause unchanged.
        /// </summary>
        private void AddFilter(AlfaSql sql, string aSearchStr, AlfaStrArray statuses, string dateSearchMode, DateTime date)
        {
            if (aSearchStr != "")
            {
                string s = AlfaSql.GetSqlString(aSearchStr);
                sql.Where += "(OR Name like '" + s + "' Number like '" + s + "' ID like '" + s + "') ";
            }
            if (statuses.Count != 0)
            {
                sql.Where += "(OR";
                for (int i = 0; i < statuses.Count; i++)
                    sql.Where += " Status = '" + AlfaSql.GetSqlString(statuses[i]) + "'";
                sql.Where += ")";
            }
            // Date clauses need both a mode and a date other than DateTime.MinValue. OnGetData
            // passes an empty mode and MinValue, so no date clause comes from there, and an
            // unrecognised mode adds nothing.
            if (dateSearchMode != "" && date != DateTime.MinValue)
            {
                string sDate = Cntx.GetDateSqlString(date);
                switch (dateSearchMode)
                {
                    case "Start date before":
                        sql.Where += " StartDate < '" + sDate + "' ";
                        break;
                    case "Start date after":
                        sql.Where += " StartDate > '" + sDate + "' ";
                        break;
                    case "End date before":
                        sql.Where += " EndDate < '" + sDate + "' ";
                        break;
                    case "End date after":
                        sql.Where += " EndDate > '" + sDate + "' ";
                        break;
                    case "Creation date before":
                        sql.Where += " CREATION_DATE < '" + sDate + "' ";
                        break;
                    case "Creation date after":
                        sql.Where += " CREATION_DATE > '" + sDate + "' ";
                        break;
                }
            }
        }

        /// <summary>
        /// The create, delete, add and after-edit handlers are empty virtual methods, so these
        /// actions do nothing here unless a subclass overrides them.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public virtual void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public virtual void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
        }
    }
}
