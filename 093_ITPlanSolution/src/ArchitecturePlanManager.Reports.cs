/*
 * Builds tabular reports about solution projects. The first lists one solution's retired and new
 * applications, components, information flows and business supports. The second counts those items
 * for several solutions side by side, and the third writes check-in report sections that flag
 * conflicts with other solutions. Each report is a data set whose item rows carry the referenced
 * object and whose caption rows use the category style. Most queries filter a class by Project and
 * by the Deleted flag, and the reports label Deleted = 1 rows as retired. The check-in code runs
 * raw SQL over the compared solutions in chunks of references, merges the results and matches them
 * back to the solution's own rows by reference string.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;


namespace ITPlanSolution
{
    public partial class ArchitecturePlanManager
    {
        #region Solution Impact Report

        /// <summary>
        /// Returns a data set with two columns, Impact and Comments, and seven captioned sections
        /// in a fixed order: retired applications, components and flows, then new ones, then
        /// business supports. Each item row is added with its source object's reference, while
        /// caption rows have none.
        /// </summary>
        public static AlfaDataSet CreateSolutionArchitectureImpactReport(IAlfaContext aCntx, AlfaReference aSolRef)
        {
            // Retired items are rows of this solution flagged Deleted = 1, fetched with Name and
            // Version for display.
            AlfaSql aSql = new AlfaSql("SolutionApplication", "Name,Version", "Name,Version");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' Deleted = 1)";
            AlfaDataSet SolApps = aCntx.GetDataSet(aSql);
            aSql = new AlfaSql("SolutionComponent", "Name,Version", "Name,Version");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' Deleted = 1)";
            AlfaDataSet SolComps = aCntx.GetDataSet(aSql);
            aSql = new AlfaSql("SolutionInformationFlow", "Name,FromOwner,From,ToOwner,To", "Name");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' Deleted = 1)";
            AlfaDataSet SolIF = aCntx.GetDataSet(aSql);
            // Flows pass through ReviseConnectionDataSet before the loops below read their Name.
            ReviseConnectionDataSet(aCntx, SolIF);

            // These are the items the solution keeps or adds (Deleted 0 or null). Base and its
            // Name and Version tell a brand new object from a new version of an existing one.
            aSql = new AlfaSql("SolutionApplication", "Name,Version,Base,Base.Name,Base.Version", "Name,Version");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted = 0 Deleted IS NULL))";
            AlfaDataSet Apps = aCntx.GetDataSet(aSql);
            aSql = new AlfaSql("SolutionComponent", "Name,Version,Base,Base.Name,Base.Version", "Name,Version");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted = 0 Deleted IS NULL))";
            AlfaDataSet Comps = aCntx.GetDataSet(aSql);
            aSql = new AlfaSql("SolutionInformationFlow", "Name,FromOwner,From,ToOwner,To,Base", "Name");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted = 0 Deleted IS NULL))";
            AlfaDataSet IFs = aCntx.GetDataSet(aSql);
            ReviseConnectionDataSet(aCntx, IFs);

            // Business supports are not filtered by Deleted; their computed Name column fills the
            // Impact cell.
            AlfaDataSet BSupports = GetBusinessSupport(aCntx, aSolRef);

            // Both columns get width 50 in ds.Info, and the column indexes 0 and 1 must match the
            // AddColumn order.
            AlfaDataSet ds = aCntx.CreateDataSet("", "");
            ds.AddColumn("Impact", AlfaValueType.String, false);
            ds.AddColumn("Comments", AlfaValueType.String, false);
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(SolTr.Translate("Impact"), 0, 50);
            ds.Info.CreateColInfo(SolTr.Translate("Comments"), 1, 50);

            CreateCaptionRow(ds, SolTr.Translate("Retired Applications"));
            for (int i = 0; i < SolApps.Count; i++)
            {
                ds.AddEmptyRow(SolApps[i].Reference);
                // SetValue targets ds.Count - 1, the row just added, so it must follow its
                // AddEmptyRow. For example, Name 'Billing' and Version '2.0' give 'Billing 2.0'.
                ds.SetValue(ds.Count - 1, "Impact", SolApps.GetCombinedString(i, "Name,Version", " ", true));
            }
            CreateCaptionRow(ds, SolTr.Translate("Retired Components"));
            for (int i = 0; i < SolComps.Count; i++)
            {
                ds.AddEmptyRow(SolComps[i].Reference);
                ds.SetValue(ds.Count - 1, "Impact", SolComps.GetCombinedString(i, "Name,Version", " ", true));
            }
            CreateCaptionRow(ds, SolTr.Translate("Retired Information Flows"));
            for (int i = 0; i < SolIF.Count; i++)
            {
                ds.AddEmptyRow(SolIF[i].Reference);
                ds.SetValue(ds.Count - 1, "Impact", SolIF.GetString(i, "Name"));
            }
            CreateCaptionRow(ds, SolTr.Translate("New Applications"));
            for (int i = 0; i < Apps.Count; i++)
            {
                ds.AddEmptyRow(Apps[i].Reference);
                ds.SetValue(ds.Count - 1, "Impact", Apps.GetCombinedString(i, "Name,Version", " ", true));
                AlfaReference BaseRef = Apps.GetReference(i, "Base");
                string Comments = "";
                // An empty Base means the application has no predecessor; otherwise the comment
                // names the base, e.g. 'New version of Billing 1.0'.
                if (BaseRef.IsEmpty)
                {
                    Comments = SolTr.Translate("New Application");
                }
                else
                {
                    Comments = SolTr.Translate("New version of") + " " + Apps.GetCombinedString(i, "Base.Name,Base.Version", " ", true);
                }
                ds.SetValue(ds.Count - 1, "Comments", Comments);
            }
            CreateCaptionRow(ds, SolTr.Translate("New Components"));
            for (int i = 0; i < Comps.Count; i++)
            {
                ds.AddEmptyRow(Comps[i].Reference);
                ds.SetValue(ds.Count - 1, "Impact", Comps.GetCombinedString(i, "Name,Version", " ", true));
                AlfaReference BaseRef = Comps.GetReference(i, "Base");
                string Comments = "";
                if (BaseRef.IsEmpty)
                {
                    Comments = SolTr.Translate("New Component");
                }
                else
                {
                    Comments = SolTr.Translate("New version of") + " " + Comps.GetCombinedString(i, "Base.Name,Base.Version", " ", true);
                }
                ds.SetValue(ds.Count - 1, "Comments", Comments);

            }
            CreateCaptionRow(ds, SolTr.Translate("New Information Flows"));
            for (int i = 0; i < IFs.Count; i++)
            {
                ds.AddEmptyRow(IFs[i].Reference);
                ds.SetValue(ds.Count - 1, "Impact", IFs.GetString(i, "Name"));
                // Flows only record whether a base exists, because no base name is fetched for
                // them.
                AlfaReference BaseRef = IFs.GetReference(i, "Base");
                string Comments = "";
                if (BaseRef.IsEmpty)
                {
                    Comments = SolTr.Translate("New Information Flow");
                }
                else
                {
                    Comments = SolTr.Translate("New version of existing information flow");
                }
                ds.SetValue(ds.Count - 1, "Comments", Comments);

            }

            CreateCaptionRow(ds, SolTr.Translate("Business Support"));
            for (int i = 0; i < BSupports.Count; i++)
            {
                ds.AddEmptyRow(BSupports[i].Reference);
                ds.SetValue(ds.Count - 1, "Impact", BSupports.GetString(i, "Name"));
            }

            return ds;
        }

        /// <summary>
        /// Adds a row without a reference, styles it with the data set's category info and writes
        /// the caption into column 0, which is Impact in the impact report.
        /// </summary>
        private static AlfaDataSetRow CreateCaptionRow(AlfaDataSet ds, string aCaption)
        {
            AlfaDataSetRow r = ds.AddEmptyRow();
            r.RowInfo = DSStyle.GetCategoryInfo(ds);
            r[0].Set(aCaption);
            return r;
        }
        #endregion

        #region Solution Overview Report
        /// <summary>
        /// Builds a matrix with one row per fixed measure and one column per solution. Each
        /// solution is handled in turn by counting its rows per class and state.
        /// </summary>
        public static AlfaDataSet CreateSolutionsOverviewReport(IAlfaContext aCntx, AlfaRefArray aSolRefs)
        {
            // Solutions are read in Name order, so column p belongs to dsProj row p.
            AlfaDataSet dsProj = aCntx.GetDataSet(aSolRefs, "Name,StartDate,EndDate", "Name");
            AlfaDataSet ds = aCntx.CreateDataSet("", "");
            ds.Info = new AlfaDataSetInfo();
            ds.AddColumn("Category", AlfaValueType.String, false);
            ds.Info.CreateColInfo(SolTr.Translate("Category"), 0, 50);
            // With no solutions, only the Category column is returned and the division below is
            // never reached.
            if (dsProj.Count == 0) return ds;
            // Integer division shares the other 50 width units. For example, 3 solutions get 16
            // each, and more than 50 solutions get 0.
            int colWidth = 50 / dsProj.Count;
            for (int i = 0; i < dsProj.Count; i++)
            {
                string name = dsProj.GetString(i, "Name");
                // Columns are named by loop index ('0', '1', ...), and the solution name is only
                // the caption, so duplicate solution names do not clash.
                ds.AddColumn(i.ToString(), AlfaValueType.String, false);
                ds.Info.CreateColInfo(name, i + 1, colWidth);
            }
            // The order of these ten labels fixes the row indexes 0 to 9 that SetValue uses below.
            // Inserting a label means renumbering every index after it.
            AlfaStrArray aRows = new AlfaStrArray();
            aRows.Add(SolTr.Translate("Number of new applications"));
            aRows.Add(SolTr.Translate("Number of new components"));
            aRows.Add(SolTr.Translate("Number of new information flows"));
            aRows.Add(SolTr.Translate("Number of retired applications"));
            aRows.Add(SolTr.Translate("Number of retired components"));
            aRows.Add(SolTr.Translate("Number of retired information flows"));
            aRows.Add(SolTr.Translate("Number of new business supports"));
            aRows.Add(SolTr.Translate("Number of retired business supports"));
            aRows.Add(SolTr.Translate("Number of deleted business supports"));
            aRows.Add(SolTr.Translate("Duration in weeks"));
            for (int i = 0; i < aRows.Count; i++)
            {
                ds.AddEmptyRow();
                ds.SetValue(ds.Count - 1, "Category", aRows[i]);
            }

            for (int p = 0; p < dsProj.Count; p++)
            {
                AlfaReference aSolution = dsProj[p].Reference;
                // Only Count is used, so these queries request no columns. Each solution costs
                // nine queries.
                AlfaSql aSql = new AlfaSql("SolutionApplication", "");
                aSql.Where = "(AND Project Contains '" + aSolution + "' (OR Deleted IS NULL Deleted = 0))";
                AlfaDataSet NewApps = aCntx.GetDataSet(aSql);
                ds.SetValue(0, p.ToString(), NewApps.Count.ToString());

                aSql = new AlfaSql("SolutionComponent", "");
                aSql.Where = "(AND Project Contains '" + aSolution + "' (OR Deleted IS NULL Deleted = 0))";
                NewApps = aCntx.GetDataSet(aSql);
                ds.SetValue(1, p.ToString(), NewApps.Count.ToString());

                aSql = new AlfaSql("SolutionInformationFlow", "");
                aSql.Where = "(AND Project Contains '" + aSolution + "' (OR Deleted IS NULL Deleted = 0))";
                NewApps = aCntx.GetDataSet(aSql);
                ds.SetValue(2, p.ToString(), NewApps.Count.ToString());

                aSql = new AlfaSql("SolutionApplication", "");
                aSql.Where = "(AND Project Contains '" + aSolution + "' Deleted = 1)";
                NewApps = aCntx.GetDataSet(aSql);
                ds.SetValue(3, p.ToString(), NewApps.Count.ToString());

                aSql = new AlfaSql("SolutionComponent", "");
                aSql.Where = "(AND Project Contains '" + aSolution + "' Deleted = 1)";
                NewApps = aCntx.GetDataSet(aSql);
                ds.SetValue(4, p.ToString(), NewApps.Count.ToString());

                aSql = new AlfaSql("SolutionInformationFlow", "");
                aSql.Where = "(AND Project Contains '" + aSolution + "' Deleted = 1)";
                NewApps = aCntx.GetDataSet(aSql);
                ds.SetValue(5, p.ToString(), NewApps.Count.ToString());

                aSql = new AlfaSql("SolutionBusinessSupport", "Object");
                // Rows 6 to 8 split business supports by Deleted and by whether ObjectState
                // matches the retired state name. The retired state name is fetched again for each
                // query.
                aSql.Where = "(AND Project Contains '" + aSolution + "' (OR Deleted = 0 Deleted IS NULL ) ObjectState NOT LIKE '" + ObjectStateManager.GetRetiredStateName(aCntx) + "')";
                NewApps = aCntx.GetDataSet(aSql);
                ds.SetValue(6, p.ToString(), NewApps.Count.ToString());

                aSql = new AlfaSql("SolutionBusinessSupport", "Object");
                aSql.Where = "(AND Project Contains '" + aSolution + "' (OR Deleted = 0 Deleted IS NULL ) ObjectState = '" + ObjectStateManager.GetRetiredStateName(aCntx) + "')";
                NewApps = aCntx.GetDataSet(aSql);
                ds.SetValue(7, p.ToString(), NewApps.Count.ToString());

                aSql = new AlfaSql("SolutionBusinessSupport", "Object");
                // Deleted supports count here only when their state is not the retired one.
                aSql.Where = "(AND Project Contains '" + aSolution + "' Deleted = 1  ObjectState NOT LIKE '" + ObjectStateManager.GetRetiredStateName(aCntx) + "')";
                NewApps = aCntx.GetDataSet(aSql);
                ds.SetValue(8, p.ToString(), NewApps.Count.ToString());

                DateTime aStartDate = dsProj.GetDate(p, "StartDate");
                DateTime aEndDate = dsProj.GetDate(p, "EndDate");
                // DateTime.MinValue marks a missing date, so if either date is missing the cell
                // stays empty.
                if (aEndDate != DateTime.MinValue && aStartDate != DateTime.MinValue)
                {
                    TimeSpan aDiff = aEndDate.Subtract(aStartDate);
                    // TotalDays divided by 7 gives fractional weeks; 30 days yields 4.29 with F2.
                    // An end date before the start date gives a negative value.
                    double days = aDiff.TotalDays / 7;
                    ds.SetValue(9, p.ToString(), days.ToString("F2"));
                }
            }
            return ds;
        }
        #endregion

        #region Solution Impact

        /// <summary>
        /// Returns every business support row of the solution, whatever its Deleted flag, with an
        /// added Name column built from its Object, XObject and YObject.
        /// </summary>
        public static AlfaDataSet GetBusinessSupport(IAlfaContext aCntx, AlfaReference aSolRef)
        {
            AlfaSql SqlStr = new AlfaSql("SolutionBusinessSupport", "Object,XObject,YObject");
            SqlStr.Where = "Project Contains '" + aSolRef + "'";
            AlfaDataSet ds = aCntx.GetDataSet(SqlStr);
            AlfaRefArray aRefs = ds.GetColumnRefArray("Object");

            // One batched fetch per referenced column avoids a query per row. The loop then finds
            // each row by reference with Rows.IndexOf.
            AlfaDataSet dsObject = aCntx.GetDataSet(aRefs, "Name,Version", "Name,Version");
            aRefs = ds.GetColumnRefArray("XObject");
            AlfaDataSet dsXObject = aCntx.GetDataSet(aRefs, "LevelIDNum,LevelID,Name", "LevelIDNum");
            aRefs = ds.GetColumnRefArray("YObject");
            AlfaDataSet dsYObject = aCntx.GetDataSet(aRefs, "Name", "Name");

            ds.AddColumn("Name", AlfaValueType.String, false);
            for (int i = 0; i < ds.Count; i++)
            {
                // The name reads as object Name Version, then '/LevelID Name', then '/Name', e.g.
                // 'CRM 3/1.2 Sales/Europe'. A part that is not found is skipped, so with no Object
                // the text begins with '/'.
                string strName = "";
                AlfaReference aRef = ds.GetReference(i, "Object");
                int rowIndex = dsObject.Rows.IndexOf(aRef);
                if (rowIndex != -1)
                {
                    strName += dsObject.GetCombinedString(rowIndex, "Name,Version", " ", true);
                }

                aRef = ds.GetReference(i, "XObject");
                rowIndex = dsXObject.Rows.IndexOf(aRef);
                if (rowIndex != -1)
                {
                    strName = strName + "/" + dsXObject.GetCombinedString(rowIndex, "LevelID,Name", " ", true);
                }

                aRef = ds.GetReference(i, "YObject");
                rowIndex = dsYObject.Rows.IndexOf(aRef);
                if (rowIndex != -1)
                {
                    strName = strName + "/" + dsYObject.GetString(rowIndex, "Name"); ;
                }
                ds.SetValue(i, "Name", strName);
            }
            return ds;
        }
        #endregion


        #region  Solution Warning
        /// <summary>
        /// Returns the object's project as Name and Number joined by ' #', e.g. 'Migration #12'. It
        /// returns an empty string when the class is unknown, when Project is empty, or when the
        /// project row is not found.
        /// </summary>
        private static string GetCheckInSolutionName(IAlfaContext aCntx, AlfaReference anObjRef)
        {
            string result = "";
            if (aCntx.GetClassName(anObjRef) != "")
            {
                AlfaReference aProj = aCntx.GetRefValue(anObjRef, "Project");
                if (aProj.IsEmpty)
                {
                    return "";
                }

                AlfaSql aSql = new AlfaSelectSql("Project", aProj, "Name,Number");
                AlfaDataSet ds = aCntx.GetDataSet(aSql);
                if (ds.Count > 0)
                {
                    result = ds.GetCombinedString(0, "Name,Number", " #", true);
                }
            }

            return result;
        }
        #region  GetUpdateWarningMessage
        /// <summary>
        /// Builds a 'Potential Conflict' text naming the object's class caption and its check-in
        /// project. For an unknown class it falls back to the word Object and an empty project
        /// name.
        /// </summary>
        private static string GetUpdateWarningMessage(IAlfaContext aCntx, AlfaReference anObjRef)
        {
            string aMessage = SolTr.Translate("Potential Conflict") + ": ";
            string aClassCaption = SolTr.Translate("Object");
            string aSolutionName = "";
            string aClassName = aCntx.GetClassName(anObjRef);
            if (aClassName != "")
            {
                aClassCaption = CommonUtil.GetClassTrCaption(aCntx, aClassName);
                aSolutionName = GetCheckInSolutionName(aCntx, anObjRef);
            }

            return aMessage + string.Format(SolTr.Translate("The object {0} has been updated during the check-in of the project {1}."), aClassCaption, aSolutionName);
        }
        #endregion
        /// <summary>
        /// This is the chunk size for the references placed in one IN clause; 12000 references give
        /// chunks of 5000, 5000 and 2000.
        /// </summary>
        private static int GetStepRange()
        {
            return 5000;
        }
        /// <summary>
        /// This returns consecutive slices of at most aStepRange items, in order. An empty input
        /// gives one empty slice, and aStepRange must be positive or the loop never advances.
        /// </summary>
        private static List<AlfaRefArray> SplitRefArray(AlfaRefArray refs, int aStepRange)
        {
            List<AlfaRefArray> result = new List<AlfaRefArray>();
            // j marks each chunk start, and the inner loop stops at the chunk end or the list end,
            // whichever comes first.
            for (int j = 0; j < refs.Count; j += aStepRange)
            {
                AlfaRefArray aNewRef = new AlfaRefArray();
                for (int i = j; i < refs.Count && i < j + aStepRange; i++)
                {
                    aNewRef.Add(refs[i]);
                }
                result.Add(aNewRef);
            }
            if (result.Count == 0)
                result.Add(new AlfaRefArray());

            return result;
        }

        /// <summary>
        /// The chunk results are merged by appending rows into the first chunk's data set. If
        /// solList is empty, this returns null; SplitRefArray never gives an empty list.
        /// </summary>
        private static AlfaDataSet ExecuteSqlForHugeWhereProjects(IAlfaContext aCntx, string aSql, List<AlfaRefArray> solList)
        {
            // ds stays null until the first chunk's result is taken as the base set.
            AlfaDataSet ds = null;
            for (int i = 0; i < solList.Count; i++)
            {
                AlfaRefArray list = solList[i];
                // aSql must not hold its own WHERE clause or any braces, since it goes through
                // string.Format once more here. The filter is on PRJ.REFSTR, so the query must
                // alias PROJECT as PRJ.
                string tmpSQL = aSql + " WHERE {0}";
                tmpSQL = string.Format(tmpSQL, AlfaSql.GetSQLStatement_IN("PRJ.REFSTR", list));
                // Each chunk runs as raw SQL on the model source rather than through AlfaSql.
                AlfaDataSet tmpDS = aCntx.ModelSource.GetDataSetSql(tmpSQL);
                if (ds == null)
                {
                    ds = tmpDS;
                }
                else
                {
                    // Later chunks append their rows to the first chunk's data set, which is
                    // returned holding all of them.
                    ds.AddDataSet(tmpDS, false);
                }
            }

            return ds;
        }

        /// <summary>
        /// Writes two captioned sections into dsTmp for one object class of solution aSolRef:
        /// retired objects first, then new or updated ones. dsSolObjs must hold that solution's
        /// objects with Deleted, Name, Version, StartDate, EndDate, Updating and ICTObject. dsTmp
        /// must have Category and Comments columns. Rows that conflict with solutions in aSolRefs
        /// are styled red and list the conflicts in Comments.
        /// </summary>
        public static void CheckNewRetiredSolutionClassForCheckInReport(IAlfaContext aCntx, AlfaDataSet dsSolObjs, AlfaDataSet dsTmp, string aClassName, AlfaReference aSolRef, AlfaRefArray aSolRefs)
        {
            List<AlfaRefArray> solSolList = SplitRefArray(aSolRefs, GetStepRange());

            AlfaDataSetRow r = null;
            string strText;
            string strClassCaption = aCntx.GetClassCaption(aClassName);
            AlfaDataSetRowInfo category = DSStyle.GetCategoryInfo(dsTmp);
            string aSQL = "";
            AlfaDataSet solAppSolApps = null;
            // The reference is embedded in SQL string literals, so its single quotes are doubled.
            string aSolRefSql = Convert.ToString(aSolRef).Replace("'", "''");

            string projName = "PRJ.NAME PRJNAME";
            string appName = "SAPP1.NAME APPNAME";
            // With translated data, each name falls back to the culture column; culture 'de' gives
            // COALESCE(PRJ.NAME, PRJ.NAME_de) PRJNAME.
            if (aCntx.ModelSource.IsDataTranslated)
            {
                projName = string.Format("COALESCE(PRJ.NAME, PRJ.NAME_{0}) PRJNAME", aCntx.ModelSource.DataCulture);
                appName = string.Format("COALESCE(SAPP1.NAME, SAPP1.NAME_{0}) APPNAME", aCntx.ModelSource.DataCulture);
            }
            // StandardPlatform keeps the retired-objects list but skips the flow check.
            // Peripheral keeps the retired list but skips the new-object conflict query.
            bool bSupportInformationFlow = true;
            bool bTakeDeleted = true;
            string aRetireSectionTitle = "";
            string aNewSectionTitle = "";
            string aUpdateComment = "";
            string aNewComment = "";
            string solSolTable = "";
            // Only these four class names set the titles and the table name; any other class
            // leaves them empty.
            switch (aClassName)
            {
                case "Component":
                    aRetireSectionTitle = SolTr.Translate("Retired Components");
                    aNewSectionTitle = SolTr.Translate("New Components");
                    aUpdateComment = SolTr.Translate("Updating Component");
                    aNewComment = SolTr.Translate("New Component");
                    solSolTable = "SOLUTIONCOMPONENT";
                    break;
                case "Peripheral":
                    bTakeDeleted = false;
                    aRetireSectionTitle = SolTr.Translate("Retired Peripherals");
                    aNewSectionTitle = SolTr.Translate("New Peripherals");
                    aUpdateComment = SolTr.Translate("Updating Peripheral");
                    aNewComment = SolTr.Translate("New Peripheral");
                    solSolTable = "SOLUTIONPERIPHERAL";
                    break;
                case "Device":
                    aRetireSectionTitle = SolTr.Translate("Retired Devices");
                    aNewSectionTitle = SolTr.Translate("New Devices");
                    aUpdateComment = SolTr.Translate("Updating Device");
                    aNewComment = SolTr.Translate("New Device");
                    solSolTable = "SOLUTIONDEVICE";
                    break;
                case "StandardPlatform":
                    bSupportInformationFlow = false;
                    aRetireSectionTitle = SolTr.Translate("Retired Standard Platforms");
                    aNewSectionTitle = SolTr.Translate("New Standard Platforms");
                    aUpdateComment = SolTr.Translate("Updating Standard Platform");
                    aNewComment = SolTr.Translate("New Standard Platform");
                    solSolTable = "SOLUTIONSTANDARDPLATFORM";
                    break;
            }

            // Retired objects
            r = dsTmp.AddEmptyRow();
            r.RowInfo = category;
            dsTmp.SetValue(dsTmp.Count - 1, "Category", aRetireSectionTitle);
            {
                // The query runs only when flows are checked and rows exist. That also guarantees
                // solAppSolApps is set before the loop below reads it.
                if (bSupportInformationFlow && dsSolObjs.Count > 0)
                {
                    // Finds live information flows in the compared projects that touch an object
                    // sharing a Base with a retired object of this solution and that end after
                    // that object ends. APPREF is the retired row's reference.
                    aSQL = @"SELECT SAPP2.REFSTR APPREF, {0}, SIF.NAME IFNAME FROM PROJECT PRJ 
INNER JOIN SOLUTIONINFORMATIONFLOW SIF ON SIF.PROJECT = PRJ.REFSTR
INNER JOIN {2} SAPP1 ON (SIF.FROMOWNER = SAPP1.BASE OR SIF.TOOWNER = SAPP1.BASE) AND SIF.ENDDATE > SAPP1.ENDDATE AND (SIF.DELETED IS NULL OR SIF.DELETED = 0)
INNER JOIN {2} SAPP2 ON SAPP2.BASE = SAPP1.BASE AND SAPP2.PROJECT = '{1}' AND SAPP2.DELETED = 1
";
                    aSQL = string.Format(aSQL, projName, aSolRefSql, solSolTable);
                    solAppSolApps = ExecuteSqlForHugeWhereProjects(aCntx, aSQL, solSolList);
                    // Hashing on APPREF lets each row find its conflicts by its reference string
                    // instead of scanning all results.
                    solAppSolApps.CreateInternalHash("APPREF");
                }
                for (int j = 0; j < dsSolObjs.Count; j++)
                {
                    if (dsSolObjs.GetBool(j, "Deleted"))
                    {
                        DateTime aSolDate = dsSolObjs.GetDate(j, "EndDate");
                        r = dsTmp.AddEmptyRow(dsSolObjs[j].Reference);
                        // The text reads like 'Billing 2.0 must retire at' followed by the short
                        // date in the current culture.
                        strText = dsSolObjs.GetCombinedString(j, "Name,Version", " ", true) + " " + SolTr.Translate("must retire");
                        if (aSolDate != DateTime.MinValue)
                        {
                            strText += " at " + aSolDate.ToShortDateString();
                        }
                        dsTmp.SetValue(dsTmp.Count - 1, "Category", strText);

                        if (bSupportInformationFlow)
                        {
                            StringBuilder strComment = new StringBuilder();
                            // Each flow returned for this retired row becomes one line naming the
                            // planning solution and the flow.
                            AlfaDataSetRowArray retRows = solAppSolApps.GetRowsFromHash("APPREF", dsSolObjs[j].Reference.ToString());
                            for (int k = 0; k < retRows.Count; k++)
                            {
                                strText = string.Format(SolTr.Translate("Solution {0} plans a new information flow {1} to retire object {2}."), retRows[k].GetString(solAppSolApps.GetColIndex("PRJNAME"), true),
                                    retRows[k].GetString(solAppSolApps.GetColIndex("IFNAME"), true), strClassCaption);
                                strComment.AppendLine(strText);
                            }
                            // A row turns red only when at least one conflicting flow was found.
                            if (strComment.Length > 0)
                            {
                                r.RowInfo = DSStyle.RedInfo;
                                dsTmp.SetValue(dsTmp.Count - 1, "Comments", strComment.ToString());
                            }
                        }
                    }
                }
            }

            // New objects
            r = dsTmp.AddEmptyRow();
            r.RowInfo = category;
            dsTmp.SetValue(dsTmp.Count - 1, "Category", aNewSectionTitle);
            // optimization
            if (bTakeDeleted && dsSolObjs.Count > 0)
            {
                // Finds live objects in the compared projects that share an ICTObject with a live
                // object of this solution, with APPREF being this solution's row. If aSolRefs
                // contains aSolRef, each such row matches itself.
                aSQL = @"SELECT SAPP2.REFSTR APPREF, {0}, {1}, SAPP1.VERSION APPVER FROM PROJECT PRJ 
INNER JOIN {3} SAPP1 ON SAPP1.PROJECT = PRJ.REFSTR AND (SAPP1.DELETED IS NULL OR SAPP1.DELETED = 0) AND SAPP1.ICTOBJECT IS NOT NULL
INNER JOIN {3} SAPP2 ON SAPP2.ICTOBJECT = SAPP1.ICTOBJECT AND SAPP2.PROJECT = '{2}' AND (SAPP2.DELETED IS NULL OR SAPP2.DELETED = 0) AND SAPP1.ICTOBJECT IS NOT NULL
";
                aSQL = string.Format(aSQL, projName, appName, aSolRefSql, solSolTable);
                solAppSolApps = ExecuteSqlForHugeWhereProjects(aCntx, aSQL, solSolList);
                solAppSolApps.CreateInternalHash("APPREF");
            }
            for (int j = 0; j < dsSolObjs.Count; j++)
            {
                if (!dsSolObjs.GetBool(j, "Deleted"))
                {
                    DateTime aSolDate = dsSolObjs.GetDate(j, "StartDate");
                    DateTime aSolEndDate = dsSolObjs.GetDate(j, "EndDate");
                    r = dsTmp.AddEmptyRow(dsSolObjs[j].Reference);
                    // The text is Name Version, then the start date and '-' plus the end date,
                    // each only when set.
                    strText = dsSolObjs.GetCombinedString(j, "Name,Version", " ", true);
                    if (aSolDate != DateTime.MinValue)
                    {
                        strText += " " + aSolDate.ToShortDateString();
                    }
                    if (aSolEndDate != DateTime.MinValue)
                    {
                        strText += "-" + aSolEndDate.ToShortDateString();
                    }
                    dsTmp.SetValue(dsTmp.Count - 1, "Category", strText);
                    // The default comment says updating or new, and any conflicts found below
                    // replace it.
                    if (dsSolObjs.GetBool(j, "Updating") == true)
                    {
                        strText = aUpdateComment;
                    }
                    else
                    {
                        strText = aNewComment;
                    }
                    dsTmp.SetValue(dsTmp.Count - 1, "Comments", strText);
                    // Rows without an ICTObject cannot appear in the join, so they are not looked
                    // up, and Peripheral rows skip the check entirely.
                    if (bTakeDeleted && !dsSolObjs.GetReference(j, "ICTObject").IsEmpty)
                    {
                        StringBuilder strComment = new StringBuilder();
                        // Each match names the other solution and its object's name and version on
                        // its own line.
                        AlfaDataSetRowArray retRows = solAppSolApps.GetRowsFromHash("APPREF", dsSolObjs[j].Reference.ToString());
                        for (int k = 0; k < retRows.Count; k++)
                        {
                            strText = string.Format(SolTr.Translate("Solution {0} plans another version for the same ICT object: {1} {2}."), retRows[k].GetString(solAppSolApps.GetColIndex("PRJNAME"), true),
                                retRows[k].GetString(solAppSolApps.GetColIndex("APPNAME"), true), retRows[k].GetString(solAppSolApps.GetColIndex("APPVER"), true));
                            strComment.AppendLine(strText);
                            r.RowInfo = DSStyle.RedInfo;
                        }
                        if (strComment.Length > 0)
                        {
                            dsTmp.SetValue(dsTmp.Count - 1, "Comments", strComment.ToString());
                        }
                    }
                }
            }
        }

        #endregion
    }
}
