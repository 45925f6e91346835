/*
 * Builds two presentation tables for business processes and handles the actions on process gaps.
 * PROC_CostBencmarking first reads the year range, currency, cost types, organisation unit,
 * indicator type and support level from the context. It then walks a process down its ConsistsOf
 * tree to the support level, where it finds BusinessSupport links between applications, processes
 * and organisation units. Each support's yearly application cost is divided by an indicator
 * volume, and those per-unit values are summed per sub-process for higher levels. PROC_Gaps lists
 * the ProcessGap objects of a process, nests the demands linked to each gap's service beneath it
 * as sub-rows, and creates demands, projects, relations and gaps from the presentation's actions.
 */
using System;
using System.Collections;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    #region Class CostBencmarking

    /// <summary>
    /// Computes cost per unit of volume for each business support of a process, or per sub-process
    /// when the process lies above the support level; the results go into the presentation's
    /// DataSet.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class PROC_CostBencmarking : AlfaExecutable
    {
        /// <summary>
        /// Loaded by OnGetData and then read by GetProcessSupportBenchmarks for year boundaries and
        /// the service-cost switch, so the helper needs OnGetData to have run first.
        /// </summary>
        protected MonetaryManagerDef mmDef;
        /// <summary>
        /// Both ends of the year range use int.MinValue to mean not yet set; OnGetData replaces it
        /// before any dataset columns are built.
        /// </summary>
        private int iStart = int.MinValue;
        private int iEnd = int.MinValue;
        private string monetaryCodeId = "";
        private AlfaRefArray costTypeRefs = new AlfaRefArray();
        private AlfaReference orgaRef = AlfaReference.Empty;
        private AlfaReference indicatorType = AlfaReference.Empty;
        /// <summary>
        /// Depth, counted as the number of BelongsTo ancestors, at which business supports are
        /// attached; 3 unless the Level context value parses to another integer.
        /// </summary>
        private int supportLevel = 3;

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                mmDef = MonetaryManagerDef.GetDefinition(Cntx);
                MonetaryManager mm = new MonetaryManager(Cntx);

                // The context currency becomes the default currency, which supplies the header
                // symbol and the target of cost conversion.
                AlfaReference currRef = Cntx.GetRefValue(anObject.ContextReference, "Currency");

                mm.SetDefaultCurrency(currRef);

                iStart = Cntx.GetIntValue(anObject.ContextReference, "StartYear");
                iEnd = Cntx.GetIntValue(anObject.ContextReference, "EndYear");
                // Missing years are filled in: with no StartYear the current year is used, and
                // with no EndYear the range covers StartYear and the next year; an EndYear before
                // StartYear collapses the range to the single StartYear.
                if (iStart == int.MinValue)
                {
                    iStart = DateTime.Today.Year;
                }
                if (iEnd == int.MinValue)
                {
                    iEnd = iStart + 1;
                }
                if (iEnd < iStart)
                {
                    iEnd = iStart;
                }
                monetaryCodeId = Cntx.GetStrValue(anObject.ContextReference, "CostColumn");
                costTypeRefs = Cntx.GetRefArrayValue(anObject.ContextReference, "CostTypes");
                orgaRef = Cntx.GetRefValue(anObject.ContextReference, "OrgaUnit");
                indicatorType = Cntx.GetRefValue(anObject.ContextReference, "IndicatorType");
                string level = Cntx.GetStrValue(anObject.ContextReference, "Level");
                // If Level is empty or not a number, the parse throws, the exception is swallowed,
                // and supportLevel keeps its value from the field initialiser or the previous
                // call.
                try
                {
                    supportLevel = Int32.Parse(level);
                }
                catch
                {

                }

                AlfaReference procRef = anObject.BaseReference;
                // If the base process cannot be read, the method returns and DataSet stays null.
                AlfaDataSet dsPS = Cntx.GetDataSet(procRef, "LevelID,Name,ConsistsOf,ExecutingOrganizations", "");
                if (dsPS.Count == 0)
                    return;

                // The depth of a process is its count of BelongsTo ancestors, so a root process
                // has level 0.
                int procLevel = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo").Count;
                // Processes below the support level get no table at all.
                if (procLevel > supportLevel)
                    return;

                // At the support level, the detail rows (one per business support) are shown
                // directly.
                if (procLevel == supportLevel)
                {
                    anObject.DataSet = GetProcessSupportBenchmarks(mm, anObject.BaseReference);
                }
                else
                {
                    AlfaRefArray subProcRefs = dsPS.GetColumnRefArray("ConsistsOf");
                    // Above the support level, each direct sub-process becomes one summary row,
                    // sorted by LevelIDNum and then by Name.
                    AlfaDataSet dsSubProc = Cntx.GetDataSet(subProcRefs, "LevelIDNum,LevelID,Name", "LevelIDNum,Name");

                    AlfaDataSet ds = Cntx.CreateDataSet("", "");
                    ds.AddColumn("ProcessLevel", AlfaValueType.String);
                    ds.AddColumn("Process", AlfaValueType.String);
                    ds.AddColumn("Value", AlfaValueType.Real);

                    // Year columns use invariant-culture names such as "2030", the same names the
                    // helper uses, so per-year values can be looked up by name when summing.
                    for (int i = iStart; i <= iEnd; i++)
                    {
                        ds.AddColumn(i.ToString(System.Globalization.CultureInfo.InvariantCulture), AlfaValueType.Real);
                    }
                    ds.Info = new AlfaDataSetInfo();
                    // Header suffix holding the currency symbol, for example " (€)".
                    string currCode = " (" + mm.DefaultCurrency.Symbol + ")";

                    int index = 0;
                    // Column infos are created in the same order as the AddColumn calls, so
                    // running index matches each data column's position.
                    ds.Info.CreateColInfo(SolTr.Translate("Level"), index++, 20);
                    ds.Info.CreateColInfo(SolTr.Translate("Business Process"), index++, 30).Height = 3;
                    ds.Info.CreateColInfo(SolTr.Translate("Volume"), index++, 10);
                    for (int i = iStart; i <= iEnd; i++)
                    {
                        ds.Info.CreateColInfo(i.ToString(System.Globalization.CultureInfo.InvariantCulture) + currCode, index++, 10);
                    }

                    // The empty but headed table is assigned before the early returns, so with no
                    // cost types or no sub-processes the user still sees the columns.
                    anObject.DataSet = ds;
                    if (costTypeRefs.Count == 0)
                        return;

                    if (dsSubProc.Count == 0)
                        return;

                    for (int i = 0; i < dsSubProc.Count; i++)
                    {

                        // Each summary row is keyed by the sub-process reference.
                        AlfaDataSetRow row = ds.AddEmptyRow(dsSubProc[i].Reference);

                        ds.SetValue(row, "ProcessLevel", dsSubProc.GetString(i, "LevelID"));
                        ds.SetValue(row, "Process", dsSubProc.GetString(i, "Name"));

                        // Gets the detail table for the sub-process, drilled down to the support
                        // level.
                        AlfaDataSet datasource = GetProcessSupportBenchmarks(mm, dsSubProc[i].Reference);
                        if (datasource.Count == 0)
                            continue;

                        // Volume is the sum of the indicator values of all support rows;
                        // double.MinValue cells count as missing and are skipped, and a zero total
                        // leaves the cell empty.
                        double valueSum = 0;
                        for (int j = 0; j < datasource.Count; j++)
                        {
                            double value0 = datasource.GetReal(j, "Value");
                            if (value0 != double.MinValue)
                                valueSum += value0;
                        }
                        if (valueSum != 0)
                            ds.SetValue(row, "Value", valueSum);

                        // Each year cell sums that year's per-unit values of all support rows; for
                        // example, rows with 30 and 12.5 give 42.5.
                        for (int i1 = iStart; i1 <= iEnd; i1++)
                        {
                            string colName = i1.ToString(System.Globalization.CultureInfo.InvariantCulture);

                            double valueSum2 = 0;
                            for (int j = 0; j < datasource.Count; j++)
                            {
                                double value0 = datasource.GetReal(j, colName);
                                if (value0 != double.MinValue)
                                    valueSum2 += value0;
                            }

                            if (valueSum2 != 0)
                                ds.SetValue(row, colName, valueSum2);
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                // Any exception is recorded on the presentation object's ErrorState rather than
                // propagated.
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Returns the support-level detail table for one process: one row per matching
        /// BusinessSupport with level, process, organisation, application, indicator volume and
        /// yearly cost per unit; returns null if the process is missing or below the support level.
        /// </summary>
        AlfaDataSet GetProcessSupportBenchmarks(MonetaryManager mm, AlfaReference procRef)
        {
            AlfaDataSet dsPS = Cntx.GetDataSet(procRef, "LevelID,Name,ConsistsOf,ExecutingOrganizations", "");
            if (dsPS.Count == 0)
                return null;

            int procLevel = Cntx.GetAllObjectsRecursive(procRef, "BelongsTo").Count;
            if (procLevel > supportLevel)
                return null;

            AlfaDataSet dsCurPS = dsPS;
            AlfaRefArray refsCurPS = new AlfaRefArray(1);
            refsCurPS.Add(procRef);

            // Descends one ConsistsOf level per iteration; for a process at level 1 with support
            // level 3 it takes two steps, and refsCurPS ends as the references of the level-3
            // processes. At the support level the loop does not run and refsCurPS holds only
            // procRef.
            for (int i = procLevel; i < supportLevel; i++)
            {
                AlfaRefArray subProcRefs = dsCurPS.GetColumnRefArray("ConsistsOf");
                dsCurPS = Cntx.GetDataSet(subProcRefs, "ConsistsOf,ExecutingOrganizations", "");
                refsCurPS = dsCurPS.GetRowsReferences();
            }

            #region Create dataset

            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("ProcessLevel", AlfaValueType.String);
            ds.AddColumn("Process", AlfaValueType.String);
            ds.AddColumn("OrgaUnit", AlfaValueType.String);
            ds.AddColumn("Application", AlfaValueType.String);
            ds.AddColumn("Value", AlfaValueType.Real);
            for (int i = iStart; i <= iEnd; i++)
            {
                ds.AddColumn(i.ToString(System.Globalization.CultureInfo.InvariantCulture), AlfaValueType.Real);
            }
            ds.Info = new AlfaDataSetInfo();
            string currCode = " (" + mm.DefaultCurrency.Symbol + ")";

            int index = 0;
            ds.Info.CreateColInfo(SolTr.Translate("Level"), index++, 20);
            ds.Info.CreateColInfo(SolTr.Translate("Business Process"), index++, 30).Height = 3;
            ds.Info.CreateColInfo(SolTr.Translate("Organization"), index++, 30);
            ds.Info.CreateColInfo(SolTr.Translate("Application"), index++, 30);
            ds.Info.CreateColInfo(SolTr.Translate("Volume"), index++, 10);
            for (int i = iStart; i <= iEnd; i++)
            {
                ds.Info.CreateColInfo(i.ToString(System.Globalization.CultureInfo.InvariantCulture) + currCode, index++, 10);
            }

            #endregion

            // Without cost types or support-level processes, the table is returned with headers
            // but no rows.
            if (costTypeRefs.Count == 0)
                return ds;

            if (refsCurPS.Count == 0)
                return ds;

            // The Application class id limits BusinessSupport objects to applications in the
            // TypeOf filter below.
            AlfaClass asClass = Cntx.ModelSource.FindClassByName("Application");
            AlfaSql sql = new AlfaSql("BusinessSupport", "BusinessSupport.Object,BusinessProcess.LevelIDNum,BusinessProcess.LevelID,BusinessProcess.Name,BusinessProcess.RefStr" +
                                                                 ",Application.Name,Application.Version,Application.RefStr" +
                                                                 ",OrgaUnit.Name,OrgaUnit.RefStr",
                "BusinessProcess.LevelIDNum,OrgaUnit.Name,Application.Name,Application.Version");
            // BusinessSupport links three objects: Object is the application, XObject the business
            // process and YObject the organisation unit.
            sql.Join = "InnerJoin Application ON Application.RefStr = BusinessSupport.Object " +
                        "InnerJoin BusinessProcess ON BusinessProcess.RefStr = BusinessSupport.XObject " +
                        "InnerJoin OrgaUnit ON OrgaUnit.RefStr = BusinessSupport.YObject";
            // Keeps supports whose period overlaps the range: starting on or before the end of the
            // last year and ending on or after the start of the first year.
            string where = " (AND BusinessSupport.Object TypeOf '" + asClass.Id + "' " +
                            " BusinessSupport.XObject ContainsOR " + refsCurPS.ToSqlString() +
                            " BusinessSupport.StartDate <= '" + Cntx.GetDateSqlString(mmDef.GetYearEnd(iEnd)) + "'" +
                            " BusinessSupport.EndDate >= '" + Cntx.GetDateSqlString(mmDef.GetYearStart(iStart)) + "'";
            // The organisation filter is added only when an OrgaUnit was chosen; the closing
            // parenthesis ends the AND group in both cases.
            if (!orgaRef.IsEmpty)
            {
                where += " BusinessSupport.YObject Contains " + orgaRef.ToSqlString();
            }
            where += " )";
            sql.Where = where;
            AlfaDataSet dataSet = Cntx.GetDataSet(sql);

            // Distinct application references of the found supports; the monetary values are read
            // only for these.
            AlfaStrArray appsRefs = dataSet.GetColumnStrArray("Application.RefStr", false);
            appsRefs.RemoveDuplications();
            AlfaRefArray refs = new AlfaRefArray(appsRefs);
            if (refs.Count == 0)
                return ds;

            // The monetary manager is set to these applications and the year range before
            // ReadValues.
            mm.Objects.Set(refs);
            mm.StartYear = iStart;
            mm.EndYear = iEnd;
            AlfaDataSet costs = mm.ReadValues();

            // Costs are converted to the default currency so all later sums share one currency,
            // then hashed for lookup inside BusinessSupportCosts.
            mm.ConvertValuesToCurrency(costs, mm.DefaultCurrency.Reference);
            MonetaryValueHash costsHash = new MonetaryValueHash(costs);
            costsHash.Fill();

            #region Read Application service cost coverage
            // Reads every BusinessSupport of these applications in the period, not only the rows
            // matched above, and passes them to BusinessSupportCosts; BusinessServices is added
            // only in service-cost mode.
            string sqlStr = "Object,StartDate,EndDate";
            if (mmDef.BusinessSupportServiceCosts)
                sqlStr += ",BusinessServices";
            sql = new AlfaSql("BusinessSupport", sqlStr, "");
            string strWhere = "(AND Object ContainsOR " + refs.ToSqlString() +
                              " StartDate <= '" + Cntx.GetDateSqlString(mmDef.GetYearEnd(iEnd)) + "'" +
                              " EndDate >= '" + Cntx.GetDateSqlString(mmDef.GetYearStart(iStart)) + "')";
            sql.Where = strWhere;

            AlfaDataSet dsAppSupport = Cntx.GetDataSet(sql);
            AlfaDataSet dsAppServices = null;
            if (mmDef.BusinessSupportServiceCosts)
            {
                // In service-cost mode, the business services of these applications and their
                // CostCoverage are read as well; otherwise dsAppServices stays null.
                sql = new AlfaSql("BusinessService", "Name,Object,CostCoverage", "");
                sql.Where = "Object ContainsOR " + refs.ToSqlString();

                dsAppServices = Cntx.GetDataSet(sql);
            }
            #endregion

            // Reads the volume indicators of the chosen type attached to the found support
            // objects.
            sql = new AlfaSql("Indicator", "Object,IndicatorType,Value");
            sql.Where = "(AND Object ContainsOR " + dataSet.GetRowsReferences().ToSqlString() + " IndicatorType Contains " + indicatorType.ToSqlString() + ")";
            AlfaDataSet dsUsage = Cntx.GetDataSet(sql);

            AlfaDataSetRow ndprs = null;
            for (int i = 0; i < dataSet.Count; i++)
            {
                AlfaReference supRef = dataSet[i].Reference;
                AlfaReference appRef = dataSet.GetReference(i, "BusinessSupport.Object");

                // One output row per support, keyed by the support reference.
                ndprs = ds.AddEmptyRow(supRef);

                ds.SetValue(ndprs, "ProcessLevel", dataSet.GetString(i, "BusinessProcess.LevelID"));
                ds.SetValue(ndprs, "Process", dataSet.GetString(i, "BusinessProcess.Name"));
                ds.SetValue(ndprs, "OrgaUnit", dataSet.GetString(i, "OrgaUnit.Name"));
                // Application name and version joined with a space.
                ds.SetValue(ndprs, "Application", dataSet.GetCombinedString(i, "Application.Name,Application.Version", " ", true));

                // The first indicator row for this support supplies the volume; without one the
                // row keeps only its labels.
                AlfaDataSetRow usageRow = dsUsage.FindRowByValue("Object", supRef);
                if (usageRow != null)
                {
                    double usageSum = usageRow.GetReal(dsUsage.Columns.IndexOf("Value"));
                    ds.SetValue(ndprs, "Value", usageSum);

                    // A fresh BusinessSupportCosts is filled with the shared data and this
                    // support's references before ReadColumnIndexes is called.
                    BusinessSupportCosts bsc = new BusinessSupportCosts();
                    bsc.mmDef = mmDef;
                    bsc.costTypeRefs = this.costTypeRefs;
                    bsc.monetaryCodeId = monetaryCodeId;
                    bsc.dsAppSupport = dsAppSupport;
                    bsc.dsAppServices = dsAppServices;
                    bsc.costsHash = costsHash;
                    bsc.supportRef = supRef;
                    bsc.appRef = appRef;
                    bsc.ReadColumnIndexes();
                    if (mmDef.BusinessSupportServiceCosts)
                    {
                        // In service-cost mode, a support whose application has no services gets
                        // no yearly values, though its volume stays set.
                        bsc.GetAppServices();
                        if (bsc.appServices.Count == 0)
                            continue;
                    }

                    for (int iYear= iStart; iYear <= iEnd; iYear++)
                    {
                        // Years in which this support is not among the active support rows are
                        // left empty.
                        bsc.GetSupportRows(iYear);
                        if (bsc.supRows.Count == 0)
                            continue;
                        if (bsc.supRows.IndexOf(supRef) == -1)
                            continue;

                        AlfaRealArray costsArr = null;
                        // The cost share comes either through services or through the count of
                        // supports, depending on the definition flag.
                        if (mmDef.BusinessSupportServiceCosts)
                            costsArr = bsc.GetSupportCostsThroughServices(iYear);
                        else
                            costsArr = bsc.GetSupportCostsThroughCount(iYear);
                        double uSum = costsArr.Sum();

                        // A zero or missing cost total leaves the year cell empty.
                        if (uSum == 0 || uSum == double.MinValue)
                            continue;
                        string dsCol = iYear.ToString(System.Globalization.CultureInfo.InvariantCulture);

                        // Cost per unit is the year's cost divided by the volume; for example
                        // 12000 / 400 gives 30. A missing or zero volume leaves the cell empty.
                        if (usageSum != double.MinValue && usageSum != 0)
                        {
                            double value = uSum / usageSum;
                            ds.SetValue(ndprs, dsCol, value);
                        }
                    }
                }
            }

            return ds;
        }
    }

    #endregion

    #region Class ProcessGap

    /// <summary>
    /// Procedure ProcessGap class.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class PROC_Gaps : ObjectRelationDataSet
    {
        /// <summary>
        /// A null modelDef marks the one-time setup in OnGetData as not yet done.
        /// </summary>
        BusinessProcessModelDef modelDef;
        DemandManager demMngr;
        AlfaStrArray stereotypes = new AlfaStrArray();
        /// <summary>
        /// Set during the first OnGetData call; OnGetSelector and the CreateProject action read it,
        /// and before that call it is empty.
        /// </summary>
        string prjStereotype = "";
        #region OnGetData

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                // Runs once per handler instance: reads the definitions, sets the gap-demand
                // stereotypes on the CreateDemand button and gets the default project stereotype
                // for demands.
                if (modelDef == null)
                {
                    ReadDefinition(anObject);
                    modelDef = BusinessProcessManager.ReadBusinessProcessModelDef(Cntx);
                    stereotypes.Set(modelDef.GapDemandStereotypes);
                    AlfaButton btn = anObject.FindButtonByName("CreateDemand");
                    if (btn != null)
                        btn.Stereotypes.Set(modelDef.GapDemandStereotypes);

                    ProjectManager prjMngr = new ProjectManager(Cntx);
                    prjMngr.Init();
                    prjStereotype = prjMngr.GetDefaultDemandProjectStereotype();
                }
                if (demMngr == null)
                {
                    demMngr = new DemandManager(Cntx);
                    demMngr.Init();
                }

                // The create button is refreshed on every call, unlike the one-time setup above.
                demMngr.UpdateCreateButton(anObject, "CreateDemand");

                // Shown properties come from the view settings, with Name and Description used
                // when none are configured.
                string gapProps = vx.GetClassShowProps("ProcessGap");
                if (gapProps == "")
                    gapProps = "Name" + "," + "Description";

                string demProps = vx.GetClassShowProps("Demand");
                if (demProps == "")
                    demProps = "Name" + "," + "Description";

                // Service is read only to match gaps to demands and is removed before display.
                gapProps += ",Service";

                AlfaSql sql = new AlfaSql("ProcessGap", gapProps, gapProps);
                // Only gaps whose Process is the presentation's base object are listed.
                sql.Where = string.Format("{0} = '{1}'", "Process", anObject.BaseReference);

                sql.AutoDSInfo = true;

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // With no gaps, DataSet stays null.
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    return;

                AlfaRefArray servRefs = ds.GetColumnRefArray("Service");
                // Raw SQL finding each demand that has an architecture link to one of the gaps'
                // services, returning the demand and service reference pairs.
                string dsql = 
@"SELECT DEM.REFSTR DEMREF, DEMAND_ARCH.OBJECT SERVREF FROM DEMAND DEM
INNER JOIN DEMAND_ARCH ON DEMAND_ARCH.DEMAND = DEM.REFSTR AND {0}";
                dsql = string.Format(dsql, AlfaSql.GetSQLStatement_IN("DEMAND_ARCH.OBJECT", servRefs));
                AlfaDataSet demandDS = Cntx.ModelSource.GetDataSetSql(dsql);
                if(!AlfaDataSet.IsNullOrEmpty(demandDS)) 
                {
                    // Maps each service reference to its linked demands; servRefs is cleared and
                    // reused to collect the demand references for the next query.
                    Hashtable t_dHash = new Hashtable();

                    servRefs.Clear();
                    for (int i = 0; i < demandDS.Count; i++)
                    {
                        AlfaReference demCurRef = demandDS.GetReference(i, "DEMREF");
                        AlfaReference servRef = demandDS.GetReference(i, "SERVREF");
                        servRefs.Adjoin(demCurRef);

                        AlfaRefArray refArr = t_dHash[servRef] as AlfaRefArray;
                        if (refArr == null)
                        {
                            refArr = new AlfaRefArray();
                            t_dHash[servRef] = refArr;
                        }
                        refArr.Add(demCurRef);
                    }

                    // AssignedToProject is read only to set the Assigned flag and row category,
                    // then removed.
                    demProps += ",AssignedToProject";
                    sql = new AlfaSql("Demand", demProps, demProps);
                    sql.Where = AlfaSql.GetAQLStatement_IN("REFSTR", servRefs);
                    sql.AutoDSInfo = true;
                    demandDS = Cntx.GetDataSet(sql);
                    if (demandDS.Info != null)
                        demandDS.Info.FixedColCount = vx.NumberOfFixedColumns;

                    // Gap column count before the demand columns are appended; it is the offset at
                    // which demand values go in each sub-row.
                    int orgCoCount = ds.Columns.Count;
                    demandDS.AddColumn("Assigned", AlfaValueType.Boolean);
                    demandDS.Info.CreateColInfo(SolTr.Translate("Assigned to Project"), demandDS.GetColIndex("Assigned"));

                    for (int i = 0; i < demandDS.Count; i++)
                    {
                        AlfaReference val = demandDS.GetReference(i, "AssignedToProject");

                        // Rows without a project get category NO_PRJ, while assigned rows get PRJ
                        // and a true Assigned flag.
                        if (val.IsEmpty)
                            demandDS[i].Category = "NO_PRJ";
                        else
                        {
                            demandDS.PutValue(i, "Assigned", true);
                            demandDS[i].Category = "PRJ";
                        }
                    }

                    demandDS.RemoveColumn("AssignedToProject");

                    // Appends each demand column to the gap table; a name that already exists is
                    // prefixed, so "Name" becomes "Demand.Name" and its header gets the translated
                    // "Demand" in front.
                    for (int i = 0; i < demandDS.Columns.Count; i++)
                    {
                        string dCol = demandDS.Columns[i];
                        AlfaDataSetColInfo demColInfo = demandDS.Info.Columns[i];
                        if (ds.Columns.IndexOf(dCol) != -1)
                        {
                            dCol = "Demand" + "." + dCol;
                            demColInfo.ShowName = Tr.Translate("Demand") + " " + demColInfo.ShowName;
                        }

                        ds.AddColumn(dCol, demandDS.ValueTypes[i]);
                        demColInfo.ColIndex = ds.Columns.Count - 1;
                        ds.Info.Columns.Add(demColInfo);
                    }

                    // Under each gap, one sub-row is added per demand linked to its service; a
                    // demand shared by several services can therefore appear under several gaps.
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaReference servRef = ds.GetReference(i, "Service");
                        AlfaRefArray demRefs = t_dHash[servRef] as AlfaRefArray;
                        if (demRefs == null)
                            continue;

                        for (int k = 0; k < demRefs.Count; k++)
                        {

                            AlfaReference demRef = demRefs[k];
                            int demRow = demandDS.Rows.IndexOf(demRef);
                            if (demRow == -1)
                                continue;

                            AlfaDataSetRow addedRow = ds[i].CreateSubRow();
                            addedRow.Reference = demRef;
                            AlfaDataSetRow rdsRow = demandDS[demRow];
                            addedRow.Category = rdsRow.Category;

                            for (int j = 0; j < rdsRow.Values.Count; j++)
                            {
                                // Copies demand values into the appended columns, leaving the
                                // sub-row's gap columns empty.
                                addedRow[orgCoCount + j].Set(rdsRow.Values[j]);
                            }
                        }
                    }
                }
                // Service is dropped only after matching, since sub-rows were found through it.
                ds.RemoveColumn("Service");

                // Shown as an expanded two-level tree of gaps and their demands.
                ds.IsTree = true;
                ds.Info.TreeLevel = 2;
                ds.ExpandAllRows();
                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        #endregion OnGetData


        #region OnDuplicateInstance

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "CreateDemand":
                        {
                            // The source gap must still exist because its Service is copied into
                            // the new link.
                            AlfaInstance inst = Cntx.GetInstance(aSrcRef);
                            if (inst == null)
                                throw new AlfaSolutionException(SolTr.Translate("The source gap no longer exists."));

                            // Links the new demand to the gap's service; this DemandArch row is
                            // what makes the demand appear under the gap on the next OnGetData.
                            AlfaInstance sibj = Cntx.CreateInstance("DemandArch");
                            sibj.PutValue("Object", Cntx.GetRefValue(inst, "Service"));
                            sibj.PutValue("Demand", anInfo.Reference);
                        }
                        break;
                    case "CreateProject":
                        {
                            // Creates a Project with the default demand-project stereotype and
                            // relates the source row to the action's reference through
                            // AssignedToProject.
                            AlfaInstance prj = Cntx.CreateInstance("Project");
                            prj.SetStereotypeAndID(prjStereotype);

                            Cntx.AddRelation(aSrcRef, "AssignedToProject", anInfo.Reference);
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        #endregion OnDuplicateInstance

        #region OnAddInstance

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Only the first selected row is assigned to the chosen project.
            if (anInfo.Name == "AddToProject")
            {
                AlfaRefArray arr = anObject.GetSelection();
                if (arr.Count == 0)
                    return;
                Cntx.AddRelation(arr[0], "AssignedToProject", anInfo.Reference);
            }
        }

        #endregion OnAddInstance

        #region OnGetSelector

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AddToProject")
                {
                    // The project selector is limited to the default demand-project stereotype,
                    // which OnGetData sets on its first call.
                    string where = "Stereotype = '" + prjStereotype + "'";
                    anInfo.SelectorInfo.AddClassSql("Project", where);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        #endregion OnGetSelector

        #region OnExecuteAction

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // AutoCreate adds a gap for each service provided by the base object that has a
                // business function and no gap yet.
                if (anInfo.Name == "AutoCreate")
                {
                    // Services whose provider is the base object, joined to the business function
                    // they realise.
                    string dsql = "SELECT SRV.REFSTR REFSTR, BF.REFSTR BFREF FROM BUSINESSSERVICE SRV\r\n" +
                    "INNER JOIN BUSINESSFUNCTION BF ON BF.REFSTR = SRV.A_FUNCTION AND SRV.PROVIDER = '{0}'";
                    
                    dsql = string.Format(dsql, anObject.BaseReference);
                    
                    AlfaDataSet dsServ = Cntx.ModelSource.GetDataSetSql(dsql);
                    if (AlfaDataSet.IsNullOrEmpty(dsServ))
                        return;

                    dsql = "SELECT GAP.REFSTR REFSTR, GAP.SERVICE SRV FROM PROCESSGAP GAP WHERE GAP.PROCESS = '{0}'";
                    dsql = string.Format(dsql, anObject.BaseReference);
                    // Services already covered by a gap of this process; their gaps are not
                    // created again.
                    AlfaRefArray gapRefs = Cntx.ModelSource.GetDataSetSql(dsql).GetColumnRefArray("SRV");

                    for (int i = 0; i < dsServ.Count; i++)
                    {
                        AlfaReference servRef = dsServ.GetReference(i, "REFSTR");
                        if (gapRefs.Contains(servRef))
                            continue;
                        
                        AlfaReference fRef = dsServ.GetReference(i, "BFREF");
                        // Services without a readable business function are skipped, because the
                        // gap takes its name from the function.
                        if (fRef.IsEmpty)
                            continue;
                        AlfaInstance func = Cntx.GetInstance(fRef);
                        if (func == null)
                            continue;

                        AlfaInstance gap = Cntx.CreateInstance("ProcessGap");
                        gap.PutValue("Process", anObject.BaseReference);
                        gap.PutValue("Service", servRef);
                        gap.PutValue("Name", func.GetValue("Name"));
                    }
                }
                else
                {
                    // All other actions go to the base handler.
                    base.OnExecuteAction(anObject, anInfo);
                }
            }

            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        #endregion OnExecuteAction
    }

    #endregion ProcessGap
}
