/*
 * Builds and saves a monthly or quarterly grid of cashout values for one fiscal year, with rows
 * per project and cost type, and copies, spreads or converts stored records in the database.
 * CreatePresentationDataSet and CreateSummaryPresentationDataSet lay out the columns through
 * CreateEmptyPresentationDataSet, read records with ReadValues, bring currencies together and
 * register each project/cost-type row in mtRowHash. AddBusinessCaseColumns, AddAnnualTotals,
 * SetCumulativeMonthValues and MarkBudgetDeviations find their rows through that hash, so they
 * must run after one of the two builders on the same instance. SetCosts writes edited cells back,
 * starting at valueIndex as set by the last layout call. DistributeBusinessCase and
 * TransferBudgetToForecast rewrite stored records directly, inside one transaction per call.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution 
{
	/// <summary>
	/// Class to manage all business case and monetary cashout values of projects.
	/// </summary>
	public class CashoutManager
	{
        /// <summary>
        /// Context through which every query, attribute read and database write of this class goes;
        /// the constructor sets it once.
        /// </summary>
        protected IAlfaContext cntx;
        protected MonetaryManager mm;
        protected MonetaryManagerDef mmDef;
        /// <summary>
        /// Cost type tree whose root types become the top rows of each project block;
        /// InitConfiguration fills it.
        /// </summary>
        protected MonetaryTypeConfig costConf;
        /// <summary>
        /// When true, each project gets its own parent row holding its name, with its cost-type
        /// rows as children, and the layout gains a Name column. It must be set before a data set
        /// is built, because both the column layout and the row structure read it.
        /// </summary>
        protected bool bProjectRootRow;
        /// <summary>
        /// Per monetary code captions, names, visibility and read-only flags. Grid column names are
        /// built from each code's Name, and SetCosts skips codes that are marked read-only here
        /// when it saves.
        /// </summary>
        protected MonetaryColInfoArray colInfo;

        /// <summary>
        /// Starting unit text; the constructor replaces it with the context's monetary unit. It is
        /// stamped on the records that DistributeBusinessCase and TransferBudgetToForecast create.
        /// </summary>
        protected string monetaryUnit = "T€";
        /// <summary>
        /// Index of the first per-period value column. CreateEmptyPresentationDataSet overwrites it
        /// with the column count after the fixed columns, and SetCosts starts its scan here. A data
        /// set saved with SetCosts therefore has to match the layout from this instance's last
        /// layout call.
        /// </summary>
        protected int valueIndex = 6;
        /// <summary>
        /// Bit set of monetary codes that get columns. Each enabled code adds a value and a
        /// reference column per period and one annual column.
        /// </summary>
        protected MonetaryCode monetaryCode = MonetaryCode.All;

        /// <summary>
        /// Maps a key built from a project reference and a cost type reference to the grid row for
        /// that pair. Each data set builder replaces it. The annual, forecast, cumulative,
        /// deviation and business case steps find their rows through it, so they act on the most
        /// recently built grid.
        /// </summary>
        protected Hashtable mtRowHash = new Hashtable();

        /// <summary>
        /// Columns read by every cashout query in this class; the code below reads records by these
        /// names.
        /// </summary>
        protected string classColumns = "Owner,MonetaryType,Date,MonetaryCodeId,Value,Currency";
        protected string valueClass = "CashoutValue";
        protected Color bcBackColor = Color.Pink;
        protected Color fyefBackColor = Color.Bisque;
        /// <summary>
        /// Tolerance for MarkDeviations: two values count as different only when they differ by
        /// more than this.
        /// </summary>
        protected double epsilon = 1E-07;

        /// <summary>
        /// Labels indexed by calendar quarter: months 1-3 map to index 0 and months 10-12 to index
        /// 3.
        /// </summary>
        protected string[] quarters = new string[] { "I", "II", "III", "IV" };

        public CashoutManager(IAlfaContext aCntx)
		{
            // The order matters: InitConfiguration is called last because it reads mm. Because it
            // is a virtual call from a constructor, an override runs before the body of any
            // derived constructor and cannot rely on fields that body sets.
            cntx = aCntx;
            mmDef = MonetaryManagerDef.GetDefinition(cntx);
            monetaryUnit = cntx.CustomUnitManager.MonetaryUnit;
            mm = new MonetaryManager(cntx);
            InitConfiguration();
		}
		/// <summary>
        ///  Overridable function that defines for each customization the cost type tree and the columns to show. 
		/// </summary>
        protected virtual void InitConfiguration() 
        {
            valueClass = "CashoutValue";

            // Cost types are fetched for the class "Project"; the order of root types after
            // sorting is the order in which they become rows in each project block.
            costConf = mm.GetInvestmentCostTypes("Project");
            costConf.SortByName();
            colInfo = MonetaryColInfoArray.GetDefault();
            colInfo[MonetaryCode.Request].Visible = false;
            colInfo[MonetaryCode.Forecast].Visible = true;

            // Request is hidden and also left out of this set, so the grid gets no Request
            // columns. The other four codes are laid out per period in the order Budget,
            // Obligation, Current, Forecast.
            monetaryCode = MonetaryCode.Current | MonetaryCode.Budget | MonetaryCode.Obligation | MonetaryCode.Forecast;
        }
        /// <summary>
        /// Calculates the Planning Period with which the transformed data set will be delivered 
        /// to foreign modules such as Excel. Options are YEAR, QUARTER or MONTH.  
        /// </summary>
        public MonetaryManagerDef.DetailedPlanningPeriodType PlanningPeriod
        {
            get
            {
                // In this class only the Quarter value changes behaviour. Any other value gives
                // monthly columns and a monthly distribution.
                return mmDef.DetailedFinancialPlanningPeriod;
            }
        }
        public MonetaryColInfoArray MonetaryColInfo
        {
            get { return colInfo; }
        }
        public Currency DefaultCurrency
        {
            get { return mm.DefaultCurrency; }
        }
        /// <summary>
        /// Overwrite this function with your own logic to change the columns that are editable.
        /// In addition SetColumnsReadOnly can be used.
        /// </summary>
        /// <param name="anObjRef">The selected project.</param>
        public virtual void UpdateMonetaryColInfo(AlfaReference anObjRef) 
        {
            // Example: if architecture costs allow Budget and Current, eca becomes
            // Budget|Current|Forecast, and it drops to Current|Forecast once CashoutBudgetComplete
            // is set. Every code is first made read-only and then only the codes in eca are
            // reopened, so codes not named stay locked. Call this before building the data set,
            // because the layout copies these flags into its column infos.
            bool b = cntx.GetBoolValue(anObjRef, "CashoutBudgetComplete"); 
            MonetaryCode eca = mmDef.ArchitectureCosts.GetEditableMonetaryCodes(); 
            eca |= MonetaryCode.Forecast;
            if (b) // Budget can no longer be edited once it has been completed
            {
                eca &= ~MonetaryCode.Budget;
            }
            SetColumnsReadOnly(MonetaryCode.All, true);
            SetColumnsReadOnly(eca, false); 
        }
        public void SetDefaultCurrency(AlfaReference aCurRef)
        {
            mm.SetDefaultCurrency(aCurRef);
        }
        public void SetDefaultCurrencyFromObject(AlfaReference aPrjRef) 
        { 
            // The current default currency stays in place when the project has no Currency
            // reference.
            AlfaReference curRef = cntx.GetRefValue(aPrjRef, "Currency");
            if (!AlfaReference.IsNullOrEmpty(curRef)) 
            {
                mm.SetDefaultCurrency(curRef);
            }
        }
        public bool ProjectRootRow
        {
            get { return bProjectRootRow; }
            set { bProjectRootRow = value; }
        }
        public MonetaryManager MonetaryManager
        {
            get { return mm; }
        }
        public MonetaryCode MonetaryCode
        {
            // Changing this after a grid is built leaves that grid's columns as they are. It does
            // change which codes AddAnnualTotals and SetCumulativeMonthValues look for in it.
            get { return monetaryCode; }
            set { monetaryCode = value; }
        }

        public void CreateLegend(AlfaPresentationDataSet anObject)
        {
            // The two rectangle colours are the back colours that MarkBudgetDeviations paints, so
            // the legend follows any change to bcBackColor or fyefBackColor.
            AlfaPOLegendGroup g = anObject.CreateLegend().CreateGroup(SolTr.Translate(""));
            g.Layout = AlfaPOLegendLayoutType.Horizontal;
            g.ColumnCount = 2;
            g.CreateRectangle(SolTr.Translate("Business Case Budget Deviation"), bcBackColor);
            g.CreateRectangle(SolTr.Translate("Business Case Fiscal Year-End Forecast Deviation"), fyefBackColor);
        }

        /// <summary>
        /// Overwrite this if you do not want to use the default caption of the cost tree root.
        /// </summary>
        /// <returns></returns>
        protected virtual string GetCostTypeColumnCaption()
        {
            return SolTr.Translate("Cost Type");
        }

        /// <summary>
        /// Create a new cost data set with a year-month column for the given fiscal year.
        /// Take over the definitions of the current PlanningPeriod / MonetaryManagerDef.
        /// </summary>
        public AlfaDataSet CreateBudgetStyleDataSet()
        {
            // Creates three top-level column infos in fixed positions that later code reaches by
            // index: 0 for the fixed columns, 1 for the currency group and 2 for the period group.
            // AddAnnualTotals and AddBusinessCaseColumns return early when fewer than three exist.
            AlfaDataSet ds = cntx.CreateDataSet("", "");
            ds.Info = new AlfaDataSetInfo();
            // Provisional value; CreateEmptyPresentationDataSet recomputes it from the fixed
            // columns it creates.
            ds.Info.FixedColCount = 1; 

            ds.Info.CreateColInfo("");
            ds.Info.CreateColInfo(""); // create a new, empty top column info for each month

            if (PlanningPeriod == MonetaryManagerDef.DetailedPlanningPeriodType.Quarter)
            {
                ds.Info.CreateColInfo(SolTr.Translate("Quarters"));
            }
            else 
            {
                ds.Info.CreateColInfo(SolTr.Translate("Months"));
            }
            return ds;
        }
        /// <summary>
        /// Create a new cost data set with columns for the months or quarters of the given fiscal year.
        /// Take over the definitions of the current PlanningPeriod / MonetaryManagerDef.
        /// </summary>
        /// <param name="aFiscalYear"></param>
        /// <param name="bReadOnly"></param>
        /// <param name="bTypeColumn">Create one initial column that does not belong to any of the month groups.</param>
        public AlfaDataSet CreateEmptyPresentationDataSet(int aFiscalYear, bool bReadOnly, bool bTypeColumn)
        {           
            AlfaDataSet ds = CreateBudgetStyleDataSet();
            ds.Caption = SolTr.Translate("Business Case by Years");
            ds.IsTree = true;            
            
            AlfaDataSetColInfo topLevel = ds.Info.Columns[0];

            // These five data columns are added before any per-period column, so every period
            // index is larger than theirs. CreateTypeRowStructure fills CostType, CostTypeName and
            // Currency, and the root-row path fills Name.
            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("SemObject", AlfaValueType.Reference, false);
            ds.AddColumn("CostType", AlfaValueType.Reference, false);
            ds.AddColumn("CostTypeName", AlfaValueType.String, false);
            ds.AddColumn("Currency", AlfaValueType.RefImage, false);

            AlfaDataSetColInfo topSub;
            int iLastFixedCol = 0;
            // top fixed info and columns
            if (bTypeColumn || bProjectRootRow)
            {
                // With a root row the Name header comes first. The cost type header is 20 wide
                // next to it and 40 wide on its own. Example: bTypeColumn true and bProjectRootRow
                // false give one fixed header of width 40 and iLastFixedCol 1.
                topSub = topLevel.CreateColInfo("");
                if (bProjectRootRow)
                {
                    topSub.CreateColInfo(SolTr.Translate("Name"), 0, 40);
                    iLastFixedCol++;
                }
                if (bTypeColumn)
                {
                    int iColLength = 20;
                    if (!bProjectRootRow)
                    {
                        iColLength = 40;
                    }

                    topSub.CreateColInfo(GetCostTypeColumnCaption(), ds.GetColIndex("CostTypeName"), iColLength);
                    iLastFixedCol++;
                }
            }
            else
            {
                // Without either column the fixed group still gets one header pointing at column
                // 0, but iLastFixedCol stays 0.
                topLevel.CreateColInfo("", 0);
            }

            // Currency and months
            topLevel = ds.Info.Columns[1].CreateColInfo("");
            topLevel = topLevel.CreateColInfo(SolTr.Translate("Currency"), ds.GetColIndex("Currency"));
            topLevel.Alignment = HorizontalAlignment.Left;
            // When using "readonly" here, the associated treeview gets messed
            // therefore we store the number of readonly columns and pass it
            // to ds.Info.FixedColCount
            if (bReadOnly)
            {
                // A read-only set counts the currency column as fixed, while an editable set gives
                // it a range of currency symbols to pick from. Example: type column only and
                // read-only give FixedColCount 2.
                iLastFixedCol++;
            }
            else 
            {
                topLevel.SetReadOnly(false);
                topLevel.Range = mm.CurrencyManager.CreateSymbolsDataSet(null);
            }
            ds.Info.FixedColCount = iLastFixedCol;

            ds.Info.Layout = AlfaDataSetLayout.Resizable;

            topLevel = ds.Info.Columns[2];

            // This defines the first month / quarter column for which values will be set later on
            valueIndex = ds.Columns.Count;
            int iColIndex = valueIndex;

            // Create all Columns
            String[] months = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthNames;

            FiscalYearDef fyDef = mmDef.FiscalYearDef;
            // must use the real calendar year for this start month ! 
            int iRealYear = fyDef.GetYearStart(aFiscalYear).Year;
            int iMonthStep = 1;
            if (PlanningPeriod == MonetaryManagerDef.DetailedPlanningPeriodType.Quarter)
            {
                iMonthStep = 3;
            }
            // The loop runs from the fiscal start month to 11 months later and wraps past December
            // into the next calendar year. Example: start month 4 with the year start in 2024
            // gives April 2024 to March 2025. Quarterly steps of 3 give April, July and October
            // 2024 and January 2025.
            for (int i = fyDef.Month; i < (fyDef.Month + 12); i += iMonthStep)
            {
                int iCalcMonth = i;
                int iCalcYear = iRealYear;
                if (iCalcMonth > 12)
                {
                    iCalcMonth -= 12;
                    iCalcYear++;
                }
                int quarterIndex = (iCalcMonth - 1) / 3;
                // This yyyy-MM text is the suffix of every column name for this period. Records
                // from ReadValues are matched to columns by rebuilding the same name.
                string sDate = DateToString(new DateTime(iCalcYear, iCalcMonth, 1));
                string columnName = months[iCalcMonth - 1];
                if (PlanningPeriod == MonetaryManagerDef.DetailedPlanningPeriodType.Quarter)
                {
                    // Quarter captions use the calendar quarter of the period's first month, so
                    // with a fiscal start in April the four columns read II, III, IV, I.
                    columnName = quarters[quarterIndex];
                }
                topSub = topLevel.CreateColInfo(columnName);
                
                // Each enabled code adds two columns: a Real value column named Name_yyyy-MM, and
                // Ref_Name_yyyy-MM right after it for the stored record's reference. The header
                // points only at the value column, and iColIndex moves by 2 so it tracks the next
                // value column. A cell is read-only if its code is marked read-only or the whole
                // set is.
                if ((monetaryCode & MonetaryCode.Request) != 0) 
                {
                    MonetaryColInfo mci = colInfo[MonetaryCode.Request];
                    string name = mci.Name + "_" + sDate;
                    bool readOnly = mci.ReadOnly | bReadOnly;
                    // create Columns
                    ds.AddColumn(name, AlfaValueType.Real, false);
                    ds.AddColumn("Ref_" + name, AlfaValueType.Reference, false);
                    topSub.CreateColInfo(mci.Caption, iColIndex, 14, readOnly);
                    // With the four default codes and monthly periods, the loop adds 4 x 12 x 2 =
                    // 96 columns.
                    iColIndex += 2;
                }
                if ((monetaryCode & MonetaryCode.Budget) != 0) 
                {
                    MonetaryColInfo mci = colInfo[MonetaryCode.Budget];
                    string name = mci.Name + "_" + sDate;
                    bool readOnly = mci.ReadOnly | bReadOnly;
                    // create Columns
                    ds.AddColumn(name, AlfaValueType.Real, false);
                    ds.AddColumn("Ref_" + name, AlfaValueType.Reference, false);
                    topSub.CreateColInfo(mci.Caption, iColIndex, 14, readOnly);
                    iColIndex += 2;
                }
                if ((monetaryCode & MonetaryCode.Obligation) != 0) 
                {
                    MonetaryColInfo mci = colInfo[MonetaryCode.Obligation];
                    string name = mci.Name + "_" + sDate;
                    bool readOnly = mci.ReadOnly | bReadOnly;
                    ds.AddColumn(name, AlfaValueType.Real, false);
                    ds.AddColumn("Ref_" + name, AlfaValueType.Reference, false);
                    topSub.CreateColInfo(mci.Caption, iColIndex, 14, readOnly);
                    iColIndex += 2;
                }
                if ((monetaryCode & MonetaryCode.Current) != 0) 
                {
                    MonetaryColInfo mci = colInfo[MonetaryCode.Current];
                    string name = mci.Name + "_" + sDate;
                    bool readOnly = mci.ReadOnly | bReadOnly;
                    ds.AddColumn(name, AlfaValueType.Real, false);
                    ds.AddColumn("Ref_" + name, AlfaValueType.Reference, false);
                    topSub.CreateColInfo(mci.Caption, iColIndex, 14, readOnly);
                    iColIndex += 2;
                }
                if ((monetaryCode & MonetaryCode.Forecast) != 0) 
                {
                    MonetaryColInfo mci = colInfo[MonetaryCode.Forecast];
                    string name = mci.Name + "_" + sDate;
                    bool readOnly = mci.ReadOnly | bReadOnly;
                    ds.AddColumn(name, AlfaValueType.Real, false);
                    ds.AddColumn("Ref_" + name, AlfaValueType.Reference, false);
                    topSub.CreateColInfo(mci.Caption, iColIndex, 14, readOnly);
                    iColIndex += 2;
                }
            }

            return ds;
        }
        /// <summary>
        ///  Create a presentation data set for mm values in monthly or quarterly form for the monetary types
        ///  defined by the class type CashoutTypes (see function InitConfiguration) for the given project.
        /// </summary>
        /// <param name="objRefs"></param>
        /// <param name="aFiscalYear"></param>
        /// <param name="bReadOnly"></param>
        /// <param name="bConvertCurrency">TRUE: Aggregate all values for a project in the default currency</param>
        /// <returns></returns>
        public AlfaDataSet CreatePresentationDataSet(AlfaRefArray objRefs, int aFiscalYear, bool bReadOnly, bool bConvertCurrency)
        {
            // The layout is built before the empty-list check. An empty list therefore yields the
            // full column structure with no rows, and mtRowHash keeps the rows of the previous
            // grid.
            AlfaDataSet ds = CreateEmptyPresentationDataSet(aFiscalYear, bReadOnly, true);

            if (objRefs.Count == 0)
            {
                return ds; 
            }
            ds.IsTree = true;

            // We are using dsObjects to find out the object names in ds
            AlfaDataSet dsObjects = cntx.GetDataSet(objRefs, "Name", "");
            // objRefs is replaced by the row references of dsObjects, so later steps work on the
            // projects that the name query returned.
            objRefs = dsObjects.GetRowsReferences();
            // Then read all already defined values 
            AlfaDataSet dsValuesSortedByTypeAndDate = ReadValues(objRefs, aFiscalYear);
            // The Cost type hierarchy has all project object names on the same level whereas dsValues 
            // is sorted by Owner

            // first unify the currency for each combination of object and monetary type
            UnifyDataSetCurrency(dsValuesSortedByTypeAndDate);

            // Unification first brings each owner/type pair to one currency. With
            // bConvertCurrency, every record is then moved to the default currency, so one
            // currency cell per row describes all of that row's values.
            if (bConvertCurrency)
            {
                ConvertValuesToCurrency(dsValuesSortedByTypeAndDate, mm.DefaultCurrency.Reference);
            }

            // adjust dsValuesSortedByTypeAndDate to contain all allocations depending on each project allocation from current aFiscalYear.
            mm.ApplyCostAllocation(dsValuesSortedByTypeAndDate);

            // The hash is rebuilt here, so the grid built last by either builder is the one that
            // later steps act on.
            mtRowHash = new Hashtable();
            
            // create the outline structure 
            for (int i = 0; i < dsObjects.Count; i++)
            {
                String owner = dsObjects.GetString(i, "Name");
                AlfaReference objRef = (AlfaReference)dsObjects[i].Reference;

                // With root rows, the project row carries the project reference, name and default
                // currency, and each root cost type hangs below it. Without root rows, each root
                // cost type is a top-level row and only the first one shows the project name, so a
                // project block reads as one name followed by its types.
                if (bProjectRootRow)
                {
                    AlfaDataSetRow rootRow = ds.AddEmptyRow();
                    rootRow.Reference = objRef;
                    ds.SetValue(rootRow, "Name", owner);
                    ds.SetValue(rootRow, "Currency", mm.DefaultCurrency.RefImage);
                    for (int j = 0; j < costConf.RootTypes.Count; j++)
                    {
                        MonetaryType rootType = costConf.RootTypes[j];
                        AlfaDataSetRow row = rootRow.CreateSubRow();
                        CreateTypeRowStructure(rootType, ds, row, objRef, mtRowHash);
                    }
                }
                else 
                {
                    for (int j = 0; j < costConf.RootTypes.Count; j++)
                    {
                        MonetaryType rootType = costConf.RootTypes[j];
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        if (j == 0)
                        {
                            ds.SetValue(row, "Name", owner);
                        }
                        CreateTypeRowStructure(rootType, ds, row, objRef, mtRowHash);
                    }
                }
            }
            // mtRowHash contains project reference / cost type pairs as keys
            // which refer to the rows the values of the dsValues will be plugged in

            Hashtable columnNameIndex = new Hashtable();
            // Maps each column name to its index, so records can be routed by rebuilding names
            // such as Name_2024-03. Hashtable.Add throws on a duplicate name, so column names must
            // stay unique.
            for (int i = 0; i < ds.Columns.Count; i++)
            {
                String name = ds.Columns[i];
                columnNameIndex.Add(name, i);
            }

            // In an editable grid, the end columns that are not read-only are collected. For each
            // project, rows whose cost type GetAllReadOnlyCostTypes returns get
            // CreateCellInfo(col, true) on each of those columns. Pairs without a registered row
            // are skipped.
            if (!bReadOnly)
            {
                // get columns that are not read-only
                AlfaDataSetColInfoArray cis = ds.Info.GetEndColumns();
                AlfaIntArray editableCis = new AlfaIntArray();
                for (int i = 0; i < cis.Count; i++)
                {
                    if (!cis[i].ReadOnly)
                    {
                        editableCis.Add(cis[i].ColIndex);
                    }
                }
                if (editableCis.Count > 0)
                {
                    for (int i = 0; i < objRefs.Count; i++)
                    {
                        AlfaReference objRef = (AlfaReference)objRefs[i];
                        AlfaRefArray costTypes = mm.GetAllReadOnlyCostTypes(objRef);
                        foreach (AlfaReference costTypeRef in costTypes)
                        {
                            string hashKey = MonetaryObjectManager.CreateSemObjectCostHashKey(objRef, costTypeRef);
                            AlfaDataSetRow row = mtRowHash[hashKey] as AlfaDataSetRow;
                            if (row != null)
                            {
                                foreach (int colIndex in editableCis)
                                {
                                    row.CreateCellInfo(colIndex, true);
                                }
                            }
                        }
                    }
                }
            }

            int iCurCol = ds.GetColIndex("Currency");
            CurrencyManager cm = mm.CurrencyManager;
            // Each record is routed to a cell by its owner/type key and its code/date column name.
            // Records are skipped when the date or value is undefined, when no such column exists
            // (for example a code not enabled in monetaryCode), or when no row was registered for
            // the pair.
            for (int i = 0; i < dsValuesSortedByTypeAndDate.Count; i++)
            {
                AlfaReference r = dsValuesSortedByTypeAndDate[i].Reference;
                DateTime d = dsValuesSortedByTypeAndDate.GetDate(i, "Date");
                if (d == DateTime.MinValue)
                {
                    continue;
                }
                double v = dsValuesSortedByTypeAndDate.GetReal(i, "Value");
                if (v == Double.MinValue)
                {
                    continue;
                }
                AlfaReference owner = dsValuesSortedByTypeAndDate.GetReference(i, "Owner");
                AlfaReference ct = dsValuesSortedByTypeAndDate.GetReference(i, "MonetaryType"); ;
                String cIdd = dsValuesSortedByTypeAndDate.GetString(i, "MonetaryCodeId");
                String colName = cIdd + "_" + DateToString(d);
                object idx = columnNameIndex[colName];
                if (idx == null)
                {
                    continue;
                }
                int iColIndex = (int)idx;
                string cHash = MonetaryObjectManager.CreateSemObjectCostHashKey(owner, ct);
                AlfaDataSetRow row = (AlfaDataSetRow)mtRowHash[cHash];
                if (row != null)
                {
                    // The value goes to the value column and the record reference to the Ref_
                    // column beside it; SetCosts later uses that reference to update the record. A
                    // second record for the same cell overwrites the first. The row's currency
                    // cell ends up with the currency of the last record placed in it, or the
                    // default currency when that reference is empty or not found.
                    row[iColIndex].Set(v);
                    row[iColIndex + 1].Set(r);
                    Currency crnc = null;
                    AlfaReference curRef = dsValuesSortedByTypeAndDate.GetReference(i, "Currency");
                    if (!curRef.IsEmpty) 
                    {
                        crnc = cm.FindCurrency(curRef);
                    }
                    if (crnc == null) 
                    {
                        crnc = mm.DefaultCurrency;
                    }
                    row[iCurCol].Set(crnc.RefImage);
                }
            }
            // The tree depth for the presentation is the number of levels found plus one.
            ds.Info.TreeLevel = ds.EnumerateLevels() + 1;
            return ds;
        }
        public void ConvertValuesToCurrency(AlfaDataSet ds, AlfaReference aTargetCurrrency)
        {
            // Works on the data set only and does not touch the database. Every row whose currency
            // differs from the target is relabelled, but its value is converted only when it is
            // defined, non-zero and dated; otherwise the number stays as it was under the new
            // label. Conversion uses the row's own date, so the same amount can convert
            // differently in different months.
            CurrencyManager cm = mm.CurrencyManager;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference currRef = ds.GetReference(i, "Currency");
                if (!currRef.Equals(aTargetCurrrency))
                {
                    ds.PutValue(i, "Currency", aTargetCurrrency);
                    
                    double value = ds.GetReal(i, "Value");
                    if (value != Double.MinValue && value !=  0.0)
                    {
                        DateTime currTime = ds.GetDate(i, "Date");
                        if (currTime != DateTime.MinValue)
                        {
                            value = cm.ConvertCurrency(currRef, aTargetCurrrency, value, currTime);
                            ds.PutValue(i, "Value", value);
                        }
                    }
                }
            }
        }

        public AlfaDataSet CreateSummaryPresentationDataSet(AlfaRefArray objRefs, int aFiscalYear, bool bReadOnly)
        {
            // Same rows and columns as CreatePresentationDataSet, but each project's rows receive
            // values from every project that GetDataTree returns for the Project:Parent entry.
            // Those values are converted to the default currency before allocation. Cells
            // accumulate with AddValue instead of being overwritten, the Ref_ columns stay empty,
            // and no per-cell read-only marking is done.
            AlfaDataSet ds = CreateEmptyPresentationDataSet(aFiscalYear, bReadOnly, true);

            if (objRefs.Count == 0)
            {
                return ds;
            }
            ds.IsTree = true;

            // We are using dsObjects to find out the object names in ds
            AlfaDataSet dsObjects = cntx.GetDataSet(objRefs, "Name", "");
            objRefs = dsObjects.GetRowsReferences();

            mtRowHash = new Hashtable();

            Hashtable columnNameIndex = new Hashtable();
            for (int i = 0; i < ds.Columns.Count; i++)
            {
                String name = ds.Columns[i];
                columnNameIndex.Add(name, i);
            }

            // create the outline structure 
            for (int i = 0; i < dsObjects.Count; i++)
            {
                String owner = dsObjects.GetString(i, "Name");
                AlfaReference objRef = (AlfaReference)dsObjects[i].Reference;

                if (bProjectRootRow)
                {
                    AlfaDataSetRow rootRow = ds.AddEmptyRow();
                    rootRow.Reference = objRef;
                    ds.SetValue(rootRow, "Name", owner);
                    for (int j = 0; j < costConf.RootTypes.Count; j++)
                    {
                        MonetaryType rootType = costConf.RootTypes[j];
                        AlfaDataSetRow row = rootRow.CreateSubRow();
                        CreateTypeRowStructure(rootType, ds, row, objRef, mtRowHash);
                    }
                }
                else
                {
                    for (int j = 0; j < costConf.RootTypes.Count; j++)
                    {
                        MonetaryType rootType = costConf.RootTypes[j];
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        if (j == 0)
                        {
                            ds.SetValue(row, "Name", owner);
                        }
                        CreateTypeRowStructure(rootType, ds, row, objRef, mtRowHash);
                    }
                }

                // Reads the project's tree so that records of related projects are included. Every
                // value found is filed under objRef rather than under its own owner.
                AlfaDataTree tree = new AlfaDataTree();
                tree.AddClassEntry("Project", "Project:Parent", "");
                cntx.GetDataTree(objRef, tree);
                AlfaRefArray projRefs = tree.GetAllNodes().GetReferences();

                AlfaDataSet dsValues = ReadValues(projRefs, aFiscalYear);

                ConvertValuesToCurrency(dsValues, mm.DefaultCurrency.Reference);
                mm.ApplyCostAllocation(dsValues);

                int iCurCol = ds.GetColIndex("Currency");
                CurrencyManager cm = mm.CurrencyManager;
                for (int ii = 0; ii < dsValues.Count; ii++)
                {
                    AlfaReference r = dsValues[ii].Reference;
                    DateTime d = dsValues.GetDate(ii, "Date");
                    if (d == DateTime.MinValue)
                    {
                        continue;
                    }
                    double v = dsValues.GetReal(ii, "Value");
                    if (v == Double.MinValue)
                    {
                        continue;
                    }
                    // owner1 is the project of the outer loop, so records of the other projects in
                    // its tree land in that project's row for the same cost type.
                    AlfaReference owner1 = objRef;
                    AlfaReference ct = dsValues.GetReference(ii, "MonetaryType"); ;
                    String cIdd = dsValues.GetString(ii, "MonetaryCodeId");
                    String colName = cIdd + "_" + DateToString(d);
                    object idx = columnNameIndex[colName];
                    if (idx == null)
                    {
                        continue;
                    }
                    int iColIndex = (int)idx;
                    string cHash = MonetaryObjectManager.CreateSemObjectCostHashKey(owner1, ct);
                    AlfaDataSetRow row = (AlfaDataSetRow)mtRowHash[cHash];
                    if (row != null)
                    {
                        // AddValue sums, so several records of the tree for the same type and
                        // period add up. Example: 3.5 from the project and 1.5 from another
                        // project in its tree, for the same month, give 5.0.
                        AddValue(row, iColIndex, v);
                        Currency crnc = null;
                        AlfaReference curRef = dsValues.GetReference(ii, "Currency");
                        if (!curRef.IsEmpty)
                        {
                            crnc = cm.FindCurrency(curRef);
                        }
                        if (crnc == null)
                        {
                            crnc = mm.DefaultCurrency;
                        }
                        row[iCurCol].Set(crnc.RefImage);
                    }
                }
            }
            ds.Info.TreeLevel = ds.EnumerateLevels() + 1;
            return ds;
        }

        /// <summary>
        /// Add a column that shows the monetary values of the Business Case in the project currency.
        /// Distribute the monetary values of the Business Case to the same monetary types as the project.
        /// Apply the Allocation (percentage) of the project of the given fiscal year to the business case values.
        /// </summary>
        /// <param name="dsCosts">The monetary dataset created by CreateEmptyPresentationDataSet. 
        ///  It must contain the ReferenceValue CostType in one of the columns.</param>
        /// <param name="prjRefs">The objrefs of the projects whose Business Cases shall be aggregated.</param>
        /// <param name="aFiscalYear">The fiscal year identified by its start year.</param>
        public void AddBusinessCaseColumns(AlfaDataSet dsCosts, AlfaRefArray prjRefs, int aFiscalYear, bool bAggregateProjectCosts)
        {
            // Needs the three top column infos from CreateEmptyPresentationDataSet and a populated
            // mtRowHash for the same projects; otherwise it returns early or finds no rows. It
            // adds one BusinessCase column under the period group, with a caption in the default
            // currency symbol.
            if (dsCosts == null || dsCosts.Info == null || dsCosts.Info.Columns.Count < 3) 
            {
                return;
            }
            AlfaDataSetColInfo t = dsCosts.Info.Columns[2];
            dsCosts.AddColumn("BusinessCase", AlfaValueType.Real, false);
            int iBcValueIndex = dsCosts.GetColIndex("BusinessCase");
            t.CreateColInfo(String.Format(SolTr.Translate("Business Case {0}"), mm.DefaultCurrency.Symbol)).CreateColInfo(SolTr.Translate("Budget "), iBcValueIndex, 14);

            AlfaDataTree tree = new AlfaDataTree();
            if (bAggregateProjectCosts)
            {
                // With aggregation, the tree also follows Project:Parent, so business cases of
                // those projects are summed into the root project's rows. Either way, the
                // BusinessCase attribute of each node is read.
                tree.AddClassEntry("Project", "Project:Parent", "BusinessCase");
            }
            else 
            {
                tree.AddClassEntry("Project", "", "BusinessCase");
            }
            cntx.GetDataTree(prjRefs, tree);

            for (int i = 0; i < tree.Roots.Count; i++)
            {
                // Each root of the tree stands for one of prjRefs. The root and all its
                // descendants contribute their non-empty BusinessCase references.
                AlfaDataTreeNode rootNode = tree.Roots[i];
                AlfaReference prjRef = rootNode.Reference;
                AlfaDataTreeNodeArray nodes = new AlfaDataTreeNodeArray();
                nodes.Add(rootNode);
                rootNode.GetAllChildren(nodes);
                AlfaRefArray bcRefs = new AlfaRefArray(nodes.Count);
                for (int j = 0; j < nodes.Count; j++) 
                {
                    AlfaReference bcRef = nodes[j].GetReference("BusinessCase");
                    if (!bcRef.IsEmpty) 
                    {
                        bcRefs.Add(bcRef);
                    }
                }
                if (bcRefs.Count > 0) 
                {
                    // A new BusinessCaseManager is limited to the single fiscal year and given
                    // this class's default currency, so its figures are comparable with the
                    // default-currency annual totals.
                    BusinessCaseManager bm = new BusinessCaseManager(cntx);
                    bm.MonetaryManager.DefaultCurrency = mm.DefaultCurrency;
                    bm.StartYear = aFiscalYear;
                    bm.EndYear = aFiscalYear;

                    AlfaDataSet dsCase = bm.CreateSummaryPresentationDataSet(bcRefs, false);

                    // Apply allocation here.
                    ApplyAllocationToBusinessCase(dsCase, prjRef);

                    // The business case value column for the year is named by the year in
                    // invariant culture, for example "2024". If it is missing, no value is set.
                    int iValueIndex = dsCase.Columns.IndexOf(aFiscalYear.ToString(System.Globalization.CultureInfo.InvariantCulture)); // BusinessCase has only one value col.
                    if (iValueIndex != -1) 
                    {
                        dsCase.ExpandAllRows();
                        for (int r = 0; r < dsCase.Count; r++) 
                        {
                            // Each expanded case row's reference is paired with the root project
                            // to find the grid row. Rows with no match and undefined values are
                            // skipped, and a later case row for the same key overwrites an earlier
                            // one.
                            AlfaReference ct = dsCase[r].Reference;
                            double v = dsCase[r].GetReal(iValueIndex);
                            if (v != Double.MinValue) 
                            {
                                string cHash = MonetaryObjectManager.CreateSemObjectCostHashKey(prjRef, ct);
                                AlfaDataSetRow row = (AlfaDataSetRow)mtRowHash[cHash];
                                if (row != null) 
                                {
                                    row[iBcValueIndex].Set(v);
                                }
                            }
                        }
                    }
                }          
            }
        }

        private void ApplyAllocationToBusinessCase(AlfaDataSet dsCase, AlfaReference aPrjRef)
        {
            // Skips when the case set is empty, no allocations are loaded in mm, or the project
            // has none. Otherwise every defined Real cell in every column is scaled by the
            // allocation percent. Example: an allocation of 40 turns 1000 into 400.
            if (AlfaDataSet.IsNullOrEmpty(dsCase) || mm.CostAllocation.Count == 0)
            {
                return;
            }
            double alloc = mm.GetObjectAllocation(aPrjRef);
            if (alloc == Double.MinValue)
            {
                return; // No allocation for this project so no allocation for BC
            }

            for (int i = 0; i < dsCase.Count; i++)
            {
                for (int j = 0; j < dsCase.Columns.Count; j++)
                {
                    AlfaValue av = dsCase[i][j];
                    if (av.Defined() && av.Type == AlfaValueType.Real) 
                    {
                        double rd = ((AlfaRealValue)av).Datum;
                        rd *= (alloc / 100.0);
                        dsCase[i][j].Set(rd);
                    }
                }
            }
        }

        private AlfaIntArray GetMonthColumnIndices(AlfaDataSet ds, string aPrefix)
        {
            // Collects, from left to right, the indices of columns whose names start with aPrefix,
            // and stops at 12. Ref_ columns begin with Ref_, so they never match; in a quarterly
            // layout only four columns match.
            AlfaIntArray m = new AlfaIntArray();
            for (int i = 0; i < ds.Columns.Count; i++)
            {    
                if (ds.Columns[i].StartsWith(aPrefix))
                {
                    m.Add(i);
                }
                if (m.Count == 12)
                {
                    break;
                }
            }
            return m;
        }

        private void SetAnnualValues(AlfaDataSet ds, AlfaIntArray indices, int anAnnualColumn, int iCurCol)
        {
            // For each registered row, sums the listed cells after converting each one from the
            // row's currency to the default currency, at the date parsed from its column name.
            // Example: 10 in January, nothing in February and 5 in March give 15. A row with no
            // defined cell gets Double.MinValue, which this class treats as no value.
            CurrencyManager cm = mm.CurrencyManager;
            IDictionaryEnumerator obj = mtRowHash.GetEnumerator();
            while (obj.MoveNext())
            {
                AlfaDataSetRow row = (AlfaDataSetRow)obj.Value;
                AlfaReference currRef = row.GetRefImageValue(iCurCol).Reference;
                double valueSum = Double.MinValue;
                for (int i = 0; i < indices.Count; i++)
                {
                    int idx = indices[i];
                    double value = row.GetReal(idx);
                    if (value != Double.MinValue) 
                    {
                        if (!currRef.IsEmpty && !currRef.Equals(mm.DefaultCurrency.Reference))
                        {
                            string colName = ds.Columns[idx];
                            DateTime valueTime = GetColumnDate(colName);
                            value = cm.ConvertCurrency(currRef, mm.DefaultCurrency.Reference, value, valueTime);
                        }
                        if (valueSum != Double.MinValue)
                        {
                            valueSum += value;
                        }
                        else 
                        {
                            valueSum = value;
                        }
                    }                    
                }
                row[anAnnualColumn].Set(valueSum);
            }
        }

        /// <summary>
        /// The fiscal-year-end forecast (FYEF) is the sum of 
        ///  the current and obligation values of all months up to the current month
        ///  plus the forecast values of all months after the current month.
        ///  For the current month the larger of both is used.
        /// </summary>
        /// <param name="currIndices"></param>
        /// <param name="obliIndices"></param>
        /// <param name="foreIndices"></param>
        /// <param name="aFYEFColumn"></param>
        /// <param name="aFiscalYear"></param>
        private void SetFYEForecastValues(AlfaIntArray currIndices, AlfaIntArray obliIndices, AlfaIntArray foreIndices, int aFYEFColumn, int aFiscalYear, int iCurCol)
        {
            CurrencyManager cm = mm.CurrencyManager;

            // Execute for each project 
            FiscalYearDef fyDef = mmDef.FiscalYearDef;
            // The cut-off is the position of today's month within the fiscal year. With fiscal
            // start month 4 and today in June, positions 0 (April) and 1 (May) use current plus
            // obligation. Position 2 (June) takes the larger of that sum and the forecast, and
            // positions 3 to 11 use the forecast.
            int month = DateTime.Today.Month;
            int theMonthIndex = 0;
            if (DateTime.Today > fyDef.GetYearEnd(aFiscalYear))
            {
                // No position reaches 13, so after the year ends the forecast is never compared,
                // not even for the last month.
                theMonthIndex = 13; // Beyond the end of the current FY -- set FYEF as the total of all 12 months
            }
            else if (DateTime.Today < fyDef.GetYearStart(aFiscalYear))
            {
                theMonthIndex = -1; // Before the start of current FY -- use the forecasts of all months
            }
            else 
            {
                for (int i = 0; i < 12; i++)
                {
                    int theSearchMonth = fyDef.Month + i;
                    if (theSearchMonth > 12)
                    {
                        theSearchMonth -= 12;
                    }
                    if (theSearchMonth == month)
                    {
                        theMonthIndex = i;
                        break;
                    }
                }
            }
            DateTime cd = fyDef.GetYearStart(aFiscalYear);
            IDictionaryEnumerator obj = mtRowHash.GetEnumerator();
            while (obj.MoveNext())
            {
                AlfaDataSetRow row = (AlfaDataSetRow)obj.Value;
                AlfaReference currRef = row.GetRefImageValue(iCurCol).Reference;

                double valueSum = Double.MinValue;
                for (int i = 0; i < 12; i++)
                {
                    double vc = Double.MinValue;
                    double vo = Double.MinValue;
                    double vf = Double.MinValue;
                    // An index list is null when its code is disabled, and shorter than 12 in a
                    // quarterly layout. Positions beyond its length count as undefined.
                    if (currIndices != null && i < currIndices.Count)
                    {
                        vc = row.GetReal(currIndices[i]);
                    }
                    if (obliIndices != null && i < obliIndices.Count)
                    {
                        vo = row.GetReal(obliIndices[i]);
                    }
                    if (foreIndices != null && i < foreIndices.Count)
                    {
                        vf = row.GetReal(foreIndices[i]);
                    }
                    double vu = Double.MinValue; // Value for this month to be used in the calculation

                    if (i <= theMonthIndex)
                    {
                        if (vc != Double.MinValue) 
                        {
                            vu = vc;
                        }
                        if (vo != Double.MinValue)
                        {
                            if (vu != Double.MinValue)
                            {
                                vu += vo;
                            }
                            else 
                            {
                                vu = vo;
                            }
                        }
                        if (i == theMonthIndex)
                        {
                            // Math.Max treats Double.MinValue as the smallest number, so when only
                            // one of the two values is defined, that value is used.
                            vu = Math.Max(vu, vf);
                        }
                    }
                    else 
                    {
                        vu = vf; // forecasts for all months after theMonthIndex.
                    }
                    if (vu != Double.MinValue)
                    {
                        if (!currRef.IsEmpty && !currRef.Equals(mm.DefaultCurrency.Reference))
                        {
                            // The conversion date is the fiscal year start plus i months.
                            DateTime valueTime = new DateTime(cd.Year, cd.Month, 1);
                            valueTime = valueTime.AddMonths(i);
                            vu = cm.ConvertCurrency(currRef, mm.DefaultCurrency.Reference, vu, valueTime);
                        }
                        if (valueSum != Double.MinValue)
                        {
                            valueSum += vu;
                        }
                        else
                        {
                            valueSum = vu;
                        }
                    }
                }
                row[aFYEFColumn].Set(valueSum);
            }
        }
        public void AddAnnualTotals(AlfaDataSet dsCosts, int aFiscalYear)
        {
            // Adds a group of read-only annual columns under the period group. For each enabled
            // code, the period indices are collected before that code's own annual column is
            // added. iColIndex starts at the column count, so it equals the index of the column
            // added next. FYEForecast is added only when Forecast is enabled, and it reads the
            // current and obligation index lists, which stay null when those codes are disabled.
            if (dsCosts == null || dsCosts.Info == null || dsCosts.Info.Columns.Count < 3)
            {
                return;
            }
            AlfaDataSetColInfo t = dsCosts.Info.Columns[2].CreateColInfo(String.Format(SolTr.Translate("Annual Totals {0}"), mm.DefaultCurrency.Symbol));
            int iCurIndex = dsCosts.GetColIndex("Currency");

            // calculates sum for each row
            string sAnnual = "Annual";
            int iColIndex = dsCosts.Columns.Count;
            AlfaIntArray reqIndices = null;

            if ((monetaryCode & MonetaryCode.Request) != 0)
            {
                MonetaryColInfo mci = colInfo[MonetaryCode.Request];
                reqIndices = GetMonthColumnIndices(dsCosts, mci.Name);
                // Annual columns are named Name_Annual. MarkBudgetDeviations looks one of them up
                // by its literal name.
                String name = mci.Name + "_" + sAnnual;
                bool readOnly = true;
                // create Columns
                dsCosts.AddColumn(name, AlfaValueType.Real, false);
                t.CreateColInfo(mci.Caption, iColIndex, 14, readOnly);
                SetAnnualValues(dsCosts, reqIndices, iColIndex, iCurIndex);
                iColIndex++; 
            }

            AlfaIntArray bdgtIndices = null;
            if ((monetaryCode & MonetaryCode.Budget) != 0)
            {
                MonetaryColInfo mci = colInfo[MonetaryCode.Budget];
                bdgtIndices = GetMonthColumnIndices(dsCosts, mci.Name);
                String name = mci.Name + "_" + sAnnual;
                bool readOnly = true;
                // create Columns
                dsCosts.AddColumn(name, AlfaValueType.Real, false);
                t.CreateColInfo(mci.Caption, iColIndex, 14, readOnly);
                SetAnnualValues(dsCosts, bdgtIndices, iColIndex, iCurIndex);
                iColIndex++; 
            }

            AlfaIntArray obliIndices = null;
            if ((monetaryCode & MonetaryCode.Obligation) != 0)
            {
                MonetaryColInfo mci = colInfo[MonetaryCode.Obligation];
                obliIndices = GetMonthColumnIndices(dsCosts, mci.Name);
                String name = mci.Name + "_" + sAnnual;
                bool readOnly = true;
                // create Columns
                dsCosts.AddColumn(name, AlfaValueType.Real, false);
                t.CreateColInfo(mci.Caption, iColIndex, 14, readOnly);
                SetAnnualValues(dsCosts, obliIndices, iColIndex, iCurIndex);
                iColIndex++; 
            }

            AlfaIntArray curIndices2 = null;
            if ((monetaryCode & MonetaryCode.Current) != 0)
            {
                MonetaryColInfo mci = colInfo[MonetaryCode.Current];
                curIndices2 = GetMonthColumnIndices(dsCosts, mci.Name);
                String name = mci.Name + "_" + sAnnual;
                bool readOnly = true; 
                // create Columns
                dsCosts.AddColumn(name, AlfaValueType.Real, false);
                t.CreateColInfo(mci.Caption, iColIndex, 14, readOnly);
                SetAnnualValues(dsCosts, curIndices2, iColIndex, iCurIndex);
                iColIndex++; 
            }

            AlfaIntArray forecIndices = null;
            if ((monetaryCode & MonetaryCode.Forecast) != 0)
            {
                MonetaryColInfo mci = colInfo[MonetaryCode.Forecast];
                forecIndices = GetMonthColumnIndices(dsCosts, mci.Name);
                String name = mci.Name + "_" + sAnnual;
                bool readOnly = true; 
                // create Columns
                dsCosts.AddColumn(name, AlfaValueType.Real, false);
                t.CreateColInfo(mci.Caption, iColIndex, 14, readOnly);
                SetAnnualValues(dsCosts, forecIndices, iColIndex, iCurIndex);
                iColIndex++; 
                
                name = "FYEForecast";
                // create Column
                dsCosts.AddColumn(name, AlfaValueType.Real, false);
                t.CreateColInfo(SolTr.Translate("FYE Forecast"), iColIndex, 14, readOnly);
                AlfaIntArray cInd = curIndices2;
                AlfaIntArray oInd = obliIndices; 
                AlfaIntArray fInd = forecIndices;  
                SetFYEForecastValues(cInd, oInd, fInd, iColIndex, aFiscalYear, iCurIndex);
                iColIndex++; 
            }
        }

        private void SetCumulativeMonthValues(AlfaIntArray indices)
        {
            // Turns each registered row's cells into running totals in column order. Example: 10,
            // undefined, 5 become 10, 10, 15. Cells before the first defined value stay undefined.
            IDictionaryEnumerator obj = mtRowHash.GetEnumerator();
            while (obj.MoveNext())
            {
                AlfaDataSetRow row = (AlfaDataSetRow)obj.Value;
                double valueSum = Double.MinValue;
                for (int i = 0; i < indices.Count; i++)
                {
                    double value = row.GetReal(indices[i]);
                    if (value != Double.MinValue)
                    {
                        if (valueSum != Double.MinValue)
                        {
                            valueSum += value;
                        }
                        else
                        {
                            valueSum = value;
                        }
                    }
                    row[indices[i]].Set(valueSum);
                }
            }
        }

        private void SetCumulativeMonthValues(AlfaDataSetRow aRow, AlfaIntArray indices)
        {
            // The same running total for a single row. It is used for the total row, which is not
            // registered in mtRowHash.
            double valueSum = Double.MinValue;
            for (int i = 0; i < indices.Count; i++)
            {
                double value = aRow.GetReal(indices[i]);
                if (value != Double.MinValue)
                {
                    if (valueSum != Double.MinValue)
                    {
                        valueSum += value;
                    }
                    else
                    {
                        valueSum = value;
                    }
                }
                aRow[indices[i]].Set(valueSum);
            }
        }        

        public void SetCumulativeMonthValues(AlfaDataSet dsCosts)
        {
            if (dsCosts == null)
            {
                return;
            }

            // The last row is treated as the total row, so this expects AddTotalSumRows to have
            // run and the set to have at least one row. Running totals replace period values, so
            // annual totals or sum rows computed after this call would add up running figures.
            if ((monetaryCode & MonetaryCode.Request) != 0)
            {
                MonetaryColInfo mci = colInfo[MonetaryCode.Request];
                AlfaIntArray reqIndices = GetMonthColumnIndices(dsCosts, mci.Name);
                SetCumulativeMonthValues(reqIndices);
                // for the total sum row
                SetCumulativeMonthValues(dsCosts.Rows[dsCosts.Count - 1], reqIndices);
            }

            if ((monetaryCode & MonetaryCode.Budget) != 0)
            {
                MonetaryColInfo mci = colInfo[MonetaryCode.Budget];
                AlfaIntArray bdgtIndices = GetMonthColumnIndices(dsCosts, mci.Name);
                SetCumulativeMonthValues(bdgtIndices);
                // for the total sum row
                SetCumulativeMonthValues(dsCosts.Rows[dsCosts.Count - 1], bdgtIndices);
            }

            if ((monetaryCode & MonetaryCode.Obligation) != 0)
            {
                MonetaryColInfo mci = colInfo[MonetaryCode.Obligation];
                AlfaIntArray obliIndices = GetMonthColumnIndices(dsCosts, mci.Name);
                SetCumulativeMonthValues(obliIndices);
                // for the total sum row
                SetCumulativeMonthValues(dsCosts.Rows[dsCosts.Count - 1], obliIndices);
            }

            if ((monetaryCode & MonetaryCode.Current) != 0)
            {
                MonetaryColInfo mci = colInfo[MonetaryCode.Current];
                AlfaIntArray curIndices = GetMonthColumnIndices(dsCosts, mci.Name);
                SetCumulativeMonthValues(curIndices);
                // for the total sum row
                SetCumulativeMonthValues(dsCosts.Rows[dsCosts.Count - 1], curIndices);
            }

            if ((monetaryCode & MonetaryCode.Forecast) != 0)
            {
                MonetaryColInfo mci = colInfo[MonetaryCode.Forecast];
                AlfaIntArray forecIndices = GetMonthColumnIndices(dsCosts, mci.Name);
                SetCumulativeMonthValues(forecIndices);
                // for the total sum row
                SetCumulativeMonthValues(dsCosts.Rows[dsCosts.Count - 1], forecIndices);
            }
        }

        public void AddTotalSumRows(AlfaDataSet dsCosts)
        {
            // Appends an empty separator row and then the total row, and sums every earlier row
            // into the total through CalculateSumRow, which also recurses into sub rows. The loop
            // stops two short of Count, so neither of the added rows is summed into itself. The
            // total row's currency is the default currency, which matches the conversion
            // CalculateSumRow applies.
            dsCosts.AddEmptyRow();
            AlfaDataSetRow sumRow = dsCosts.AddEmptyRow();
            int iOwnerIndex = dsCosts.GetColIndex("CostTypeName");
            if (iOwnerIndex != -1) 
            {
                sumRow[iOwnerIndex].Set(SolTr.Translate("Total"));
            }
            int iCurIndex = dsCosts.GetColIndex("Currency");
            sumRow[iCurIndex].Set(mm.DefaultCurrency.RefImage);
            for (int i = 0; i < dsCosts.Count - 2; i++)
            {
                AlfaDataSetRow row = dsCosts[i];
                AlfaReference curRef = dsCosts.GetRefImage(i, "Currency").Reference;
                CalculateSumRow(dsCosts, row, sumRow, iCurIndex);
            }
        }

        protected DateTime GetColumnDate(string aColName)
        {
            // Parses a column name of the form Name_yyyy-MM into the first day of that month; for
            // example X_2024-03 becomes 1 March 2024. Names that do not split at '_' into exactly
            // two parts, such as Ref_ columns, and suffixes without a dash, such as Annual, return
            // DateTime.MinValue. Parse errors also return it, because they are swallowed.
            DateTime dt = DateTime.MinValue;
            try
            {
                AlfaStrArray parts = new AlfaStrArray(aColName, '_');
                if (parts.Count == 2)
                {
                    parts = new AlfaStrArray(parts[1], '-');
                    if (parts.Count == 2)
                    {
                        int y = Int32.Parse(parts[0]);
                        int m = Int32.Parse(parts[1]);
                        dt = new DateTime(y, m, 1);
                    }
                }
            }
            catch
            {
            }
            return dt;
        }

        /// <summary>
        /// The method will recursively walk down the tree and sum the entries of the row
        /// and all its sub rows into the sum row.
        /// </summary>
        /// <param name="aRow"></param>
        /// <param name="aSumRow"></param>
        protected void CalculateSumRow(AlfaDataSet ds, AlfaDataSetRow aRow, AlfaDataSetRow aSumRow, int iCurCol)
        {
            // Adds each defined Real cell of aRow into the same column of the sum row. Cells whose
            // column name yields a date are converted from the row's currency to the default
            // currency at that date. Cells in columns without a date, such as annual totals, are
            // added unchanged. Sub rows are then summed recursively into the same sum row.
            AlfaReference currRef = aRow.GetRefImageValue(iCurCol).Reference;
            CurrencyManager cm = mm.CurrencyManager;
            AlfaReference defCurrRef = mm.DefaultCurrency.Reference;
            for (int i = 0; i < aRow.Values.Count; i++)
            {
                AlfaValue av = aRow.Values[i];
                if (av.Type == AlfaValueType.Real && av.Defined())
                {
                    double value = ((AlfaRealValue)av).Datum;
                    DateTime aCellTime = GetColumnDate(ds.Columns[i]);

                    if (!currRef.IsEmpty && !currRef.Equals(defCurrRef) && aCellTime != DateTime.MinValue)
                    {
                        value = cm.ConvertCurrency(currRef, defCurrRef, value, aCellTime);
                    }
                    AlfaValue sv = aSumRow.Values[i];
                    
                    if (sv.Defined())
                    {
                        ((AlfaRealValue)sv).Datum += value;
                    }
                    else
                    {
                        sv.Set(value);
                    }
                }
            }
            if (aRow.Rows != null)
            {
                for (int i = 0; i < aRow.Rows.Count; i++)
                {
                    AlfaDataSetRow row = aRow.Rows[i];
                    CalculateSumRow(ds, row, aSumRow, iCurCol);
                }
            }
        }

        /// <summary>
        /// Fill the given row with the monetary type and create sub rows for all child types recursively.
        /// Each row is registered in mtRowHash with the key of project and monetary type.
        /// </summary>
        /// <param name="aMonType"></param>
        /// <param name="dsCosts"></param>
        /// <param name="aRow"></param>
        /// <param name="aPrjRef"></param>
        /// <param name="mtRowHash"></param>
        public void CreateTypeRowStructure(MonetaryType aMonType, AlfaDataSet dsCosts, AlfaDataSetRow aRow, AlfaReference aPrjRef, Hashtable mtRowHash)
        {
            // Every row in the subtree, at any depth, carries the project reference, which
            // SetCosts reads as the owner; the cost type sits in the CostType column. Only the
            // first row seen for a project/type key is registered, so if a project appears twice
            // or a type repeats in the tree, values go to the first row.
            aRow.Reference = (AlfaReference)aPrjRef;
            dsCosts.SetValue(aRow, "CostTypeName", aMonType.Name);
            dsCosts.SetValue(aRow, "CostType", aMonType.Reference);
            dsCosts.SetValue(aRow, "Currency", mm.DefaultCurrency.RefImage);
            String cHash = MonetaryObjectManager.CreateSemObjectCostHashKey(aPrjRef, aMonType.Reference);
            if (mtRowHash[cHash] == null)
            {
                mtRowHash.Add(cHash, aRow);
            }

            for (int i = 0; i < aMonType.Children.Count; i++)
            {
                MonetaryType child = aMonType.Children[i];
                AlfaDataSetRow subRow = aRow.CreateSubRow();
                CreateTypeRowStructure(child, dsCosts, subRow, aPrjRef, mtRowHash);
            }
        }

        private void AddValue(AlfaDataSetRow aRow, int aColIndex, double aValue)
        {
            // Ignores a null row, an undefined value and a cell that is not Real. Otherwise the
            // first value is set and later ones are added. Example: an undefined cell, then 2.0,
            // then 3.0 gives 5.0.
            if (aRow == null)
            {
                return; 
            }
            if (aValue == Double.MinValue)
            {
                return;
            }
            AlfaValue av = aRow.Values[aColIndex];
            if (!(av is AlfaRealValue))
            {
                return;
            }
            if (!av.Defined())
            {
                av.Set(aValue);
                return;
            }
            ((AlfaRealValue)av).Datum += aValue;
        }

        /// <summary>
        /// Use this function to override the column info settings of monetary configuration.
        /// </summary>
        /// <param name="aMonetaryCode"></param>
        /// <param name="bReadOnly"></param>
        public void SetColumnsReadOnly(MonetaryCode aMonetaryCode, bool bReadOnly)
        {
            // Changes flags in colInfo only. Grids built earlier keep the read-only state passed
            // into their column infos, so call this before CreateEmptyPresentationDataSet.
            // SetCosts also checks these flags when it saves.
            if ((aMonetaryCode & MonetaryCode.Request) != 0)
            {
                colInfo[MonetaryCode.Request].ReadOnly = bReadOnly;
            }
            if ((aMonetaryCode & MonetaryCode.Budget) != 0)
            {
                colInfo[MonetaryCode.Budget].ReadOnly = bReadOnly;
            }
            if ((aMonetaryCode & MonetaryCode.Obligation) != 0)
            {
                colInfo[MonetaryCode.Obligation].ReadOnly = bReadOnly;
            }
            if ((aMonetaryCode & MonetaryCode.Current) != 0)
            {
                colInfo[MonetaryCode.Current].ReadOnly = bReadOnly;
            }
            if ((aMonetaryCode & MonetaryCode.Forecast) != 0)
            {
                colInfo[MonetaryCode.Forecast].ReadOnly = bReadOnly;
            }
        }

        protected virtual CashoutValue CreateValueObject() 
        { 
            // Factory for every CashoutValue this class writes, so a derived class can supply its
            // own value type.
            return new CashoutValue(); 
        }

        /// <summary>
        /// Set the monetary values of the given dataset for the monetary root types of the MonetaryTypeConfig 
        /// that was configure in InitConfiguration for the current customization.      
        /// </summary>
        /// <param name="dsCosts"></param>        
        /// <param name="bCheckChangedRow">true: Only update rows that were changed and have their changed bit set. 
        ///                                false: Update any rows, i.e. set monetary values in DB table also to 0 if they are empty.</param>
        public void SetCosts(AlfaDataSet dsCosts, bool bCheckChangedRow)
        {
            // Walks the top-level rows and, for each row that GetAllChildRows returns, writes
            // every writable period cell as one record. One CashoutValue object is reused: owner,
            // type and currency are set per row, and code, date, value and reference per cell. A
            // cell whose Ref_ column holds a reference therefore updates that record.
            if (dsCosts.Count == 0)
            {
                return;
            }
            

            AlfaStrArray parts = new AlfaStrArray(2);

            CashoutValue cv = CreateValueObject();
            int iCostTypeColIndex = dsCosts.GetColIndex("CostType");
            int iCurCol = dsCosts.GetColIndex("Currency");
            for (int i = 0; i < dsCosts.Count; i++)
            {
                if (dsCosts[i].Parent == null) // if representive object 
                {
                    // Get all children that have no children
                    AlfaDataSetRowArray leafRows = new AlfaDataSetRowArray();
                    dsCosts[i].GetAllChildRows(leafRows);
                    for (int j = 0; j < leafRows.Count; j++)
                    {
                        AlfaDataSetRow row = leafRows[j];
                        // With bCheckChangedRow false, every collected row is written, including
                        // its undefined cells.
                        if (!bCheckChangedRow || row.Changed)
                        {
                            AlfaReference prjRef = (AlfaReference)row.Reference;
                            if (!prjRef.IsEmpty)
                            {
                                cv.Owner = prjRef;
                                cv.MonetaryUnit = mm.MonetaryUnit;
                                cv.MonetaryType = row.GetReference(iCostTypeColIndex);
                                cv.Currency = row.GetRefImageValue(iCurCol).Reference;
                                // Steps by 2 from valueIndex, so only value columns are visited
                                // and the reference sits at coli + 1. A column name must split at
                                // '_' into exactly two parts and its date part must parse as
                                // yyyy-MM; otherwise the column is skipped.
                                for (int coli = valueIndex; coli < dsCosts.Columns.Count; coli += 2)
                                {
                                    string col = dsCosts.Columns[coli];
                                    parts.Set(col, '_');
                                    if (parts.Count == 2)
                                    {
                                        string cId = (string)parts[0];
                                        // Codes marked read-only in colInfo at save time are not
                                        // written, whatever the grid's cell settings say.
                                        if (!colInfo.IsReadOnly(cId))
                                        {
                                            DateTime colDate = DateTime.MinValue;
                                            try 
                                            {
                                                colDate = DateTime.ParseExact(parts[1], "yyyy-MM", System.Globalization.CultureInfo.InvariantCulture);
                                            } 
                                            catch (Exception) 
                                            {
                                                continue;
                                            }
                                            
                                            int iValueCol = coli;
                                            double value = row.GetReal(iValueCol);
                                            AlfaReference valRef = row.GetReference(iValueCol + 1);
                                            cv.MonetaryCodeId = cId;
                                            cv.Date = colDate;
                                            cv.Value = value;
                                            cv.Reference = valRef;
                                            cv.Update(cntx);
                                        }
                                    }
                                }                                
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read the values from All CashoutValue entries for the given projects.
        /// </summary>
        /// <param name="objRefs">The projects of which the monetary costs shall be read.</param>
        /// <param name="aFiscalYear">The current fiscal year.</param>
        /// <returns></returns>
        public AlfaDataSet ReadValues(AlfaRefArray objRefs, int aFiscalYear)
        {
            // Builds a prefix-style filter: an AND over the owner list and the fiscal year's first
            // and last day, as in (AND Owner ContainsOR <refs> Date >= '<start>' Date <= '<end>'
            // ). With an empty list the owner condition is left out, so the records of every owner
            // in that year are returned.
            DateTime ysd = mmDef.FiscalYearDef.GetYearStart(aFiscalYear);
            DateTime sd = ysd;
            DateTime ed = mmDef.FiscalYearDef.GetYearEnd(aFiscalYear);

            AlfaSql query = new AlfaSql(valueClass, classColumns, "Owner");
            string where = "(AND ";
            if (objRefs.Count > 0)
            {
                where = where + " Owner ContainsOR " + objRefs.ToSqlString();
            }
            where = where + "  Date >= '" + cntx.GetDateSqlString(sd) + "' Date <= '" + cntx.GetDateSqlString(ed)
                + "'";
            where += " )";
            query.Where = where;
            return cntx.GetDataSet(query);
        }

        public void MarkBudgetDeviations(AlfaDataSet dsCosts)
        {
            // Needs the BusinessCase column. Compared with Commited_Annual it colours the business
            // case cell, and compared with FYEForecast it colours the forecast cell, each in red
            // on its legend colour. A missing column skips its check.
            int iBcCol = dsCosts.GetColIndex("BusinessCase");
            int iCommitedCol = dsCosts.GetColIndex("Commited_Annual");
            int iFyefCol = dsCosts.GetColIndex("FYEForecast");
            if (iBcCol != -1)
            {
                if (iCommitedCol != -1)
                {
                    MarkDeviations(iBcCol, iCommitedCol, iBcCol, Color.Red, bcBackColor);
                }
                if (iFyefCol != -1)
                {
                    MarkDeviations(iBcCol, iFyefCol, iFyefCol, Color.Red, fyefBackColor);
                }
            }
        }

        private void MarkDeviations(int iFirstColumn, int iSecondColumn, int iMarkColumn, Color aForeColor, Color aBackColor)
        {
            // Marks a registered row only when both values are defined and differ by more than
            // epsilon. Example: 100.0 against 100.00000001 is not marked, while 100.0 against 99.5
            // is.
            IDictionaryEnumerator obj = mtRowHash.GetEnumerator();
            while (obj.MoveNext())
            {
                AlfaDataSetRow row = (AlfaDataSetRow)obj.Value;
                double f = row.GetReal(iFirstColumn);
                double s = row.GetReal(iSecondColumn);
                if (f != Double.MinValue && s != Double.MinValue
                    && Math.Abs(f - s) > epsilon) 
                {
                    row.CreateCellInfo(iMarkColumn, aForeColor, aBackColor);
                }
            }
        }

        /// <summary>
        /// Move the cost columns of column "Annual" and "Business Case" to the left is the values are in columnt 1 and 2.
        /// </summary>
        /// <param name="dsCosts">The cost data set.</param>
        public void MoveAnnualAndBCColInfo(AlfaDataSet dsCosts)
        {
            // Works on the child infos of top column 1. With more than two children, the last two
            // are moved to the front and keep their relative order, so children A, B, C, D become
            // C, D, A, B. Two or fewer children are left alone.
            if (dsCosts.Info == null || dsCosts.Info.Columns.Count < 2)
            {
                return;
            }
            AlfaDataSetColInfo dsColInfo = dsCosts.Info.Columns[1];
            int colCount = dsColInfo.Columns.Count;
            if (colCount > 2)
            {
                AlfaDataSetColInfo annualColInfo = dsColInfo.Columns[colCount - 1]; // Annual column
                AlfaDataSetColInfo secondColInfo = dsColInfo.Columns[colCount - 2]; // Begin Business Case column
                dsColInfo.Columns.RemoveAt(colCount - 1);
                dsColInfo.Columns.RemoveAt(colCount - 2);
                dsColInfo.Columns.Insert(0, annualColInfo);
                dsColInfo.Columns.Insert(0, secondColInfo);
            }
        }

        /// <summary>
        /// Distribute the monetary values of the business case of the given project to all MonetaryCosts 
        /// entries that have a type which is equal to one of the root nodes of the cost type configuration.
        /// </summary>
        /// <param name="aPrjRef">The project.</param>
        public void DistributeBusinessCase(AlfaReference aPrjRef)
        {
            // Without a business case object nothing changes. Otherwise the project's date span
            // decides which fiscal years and months receive values: a missing start date becomes
            // today, and a missing or earlier end date becomes the start date.
            BusinessCaseManager bm = new BusinessCaseManager(cntx);
            bm.MonetaryManager.DefaultCurrency = mm.DefaultCurrency;
            AlfaReference bcRef = BusinessCaseManager.GetBusinessCaseObject(cntx, aPrjRef);
            if (bcRef.IsEmpty)
            {
                return;
            }
            AlfaRefArray costTypes = costConf.GetAllTypeReferences();
            int iCurrentFiscalYear = DateTime.Today.Year;
            int iLastFiscalYear = DateTime.Today.Year;
            DateTime prjStartDate = cntx.GetDateTimeValue(aPrjRef, "StartDate");
            DateTime prjEndDate = cntx.GetDateTimeValue(aPrjRef, "EndDate");
            if (prjStartDate == DateTime.MinValue)
            {
                prjStartDate = DateTime.Today;
            }
            if (prjEndDate == DateTime.MinValue || prjEndDate < prjStartDate)
            {
                prjEndDate = prjStartDate;
            }
            FiscalYearDef fyDef = mmDef.FiscalYearDef;
            iCurrentFiscalYear = fyDef.GetFiscalYear(prjStartDate);
            iLastFiscalYear = fyDef.GetFiscalYear(prjEndDate);

            // Calculate Start Months, Months and Year for each fiscal year
            AlfaIntArray months = new AlfaIntArray();       // the number of months of the project in a FY
            AlfaIntArray startMonths = new AlfaIntArray();   // the calendar month number of the first month of a FY (not the Month of FY)
            AlfaIntArray yearMonths = new AlfaIntArray();   // the calendar year of the first month of a FY
            // One entry per fiscal year in the span, indexed by year minus the first year. Middle
            // years get 12 months from the fiscal start month. The first and last years count the
            // calendar months between their start and end dates, both included. Example:
            // 2024-06-15 to 2025-03-31 gives (2025*12+3) - (2024*12+6) + 1 = 10 months, starting
            // June 2024.
            for (int i = iCurrentFiscalYear; i <= iLastFiscalYear; i++) 
            {
                DateTime sd = DateTime.MinValue;
                DateTime ed = DateTime.MinValue;
                if (i == iCurrentFiscalYear && i == iLastFiscalYear)
                {
                    sd = prjStartDate; ed = prjEndDate;
                }
                else if (i == iCurrentFiscalYear)
                {
                    sd = prjStartDate; ed = fyDef.GetYearEnd(iCurrentFiscalYear);
                }
                else if (i == iLastFiscalYear)
                {
                    sd = fyDef.GetYearStart(iLastFiscalYear); ed = prjEndDate;
                }
                else 
                {
                    DateTime fymd = fyDef.GetYearStart(i);
                    months.Add(12);
                    startMonths.Add(fyDef.Month);
                    yearMonths.Add(fymd.Year);
                    continue;
                }
                int iStartMonsum = sd.Year * 12 + sd.Month;
                int iEndMonsum = ed.Year * 12 + ed.Month;
                int iMonths = iEndMonsum - iStartMonsum;
                months.Add(iMonths + 1);
                startMonths.Add(sd.Month);
                yearMonths.Add(sd.Year);
            } 

            // mm is reset and pointed at the business case object only. Any earlier objects and
            // year range on mm are dropped, and later uses of mm on this instance see this state.
            mm.Reset();
            mm.StartYear = iCurrentFiscalYear;
            mm.EndYear = iLastFiscalYear;
            mm.Objects.Add(bcRef);
            AlfaDataSet dsVals = mm.ReadValues();

            // We want to work with project currency
            ConvertAllCashoutToCurrency(aPrjRef, mm.DefaultCurrency.Reference);            

            // read all budget entries for project
            AlfaSql sql = new AlfaSql(valueClass, classColumns, "Owner");
            // Stored project records have already been moved to the default currency in the
            // database. Each existing Commited record becomes a zero-valued entry keyed by cost
            // type and yyyy-MM that keeps the record's reference, so writing it updates that
            // record. Months that receive nothing from the business case stay at zero, which
            // UpdateCashoutValues turns into Double.MinValue before writing.
            string where = "(AND " + " Owner Contains " + aPrjRef.ToSqlString() + " MonetaryCodeId = 'Commited' )";
            sql.Where = where;
            AlfaDataSet dsCosts = cntx.GetDataSet(sql);            
            Hashtable mvHash = new Hashtable();

            for (int i = 0; i < dsCosts.Count; i++)
            {
                AlfaReference owner = dsCosts[i].Reference;
                AlfaReference ct = (AlfaReference)dsCosts.GetReference(i, "MonetaryType");
                String keys = ct.ToString();
                DateTime d = dsCosts.GetDate(i, "Date");
                keys = keys + "_" + DateToString(d);
                if (mvHash[keys] == null)
                {
                    CashoutValue cv = CreateValueObject();
                    // This code id stays "Commited", like the entries created below.
                    cv.MonetaryCodeId = "Commited";
                    cv.Owner = aPrjRef;
                    cv.MonetaryUnit = monetaryUnit;
                    cv.Date = d;
                    cv.MonetaryType = ct;
                    cv.Value = 0.0;
                    cv.Reference = owner;
                    cv.Currency = mm.DefaultCurrency.Reference;
                    mvHash.Add(keys, cv);
                }
            }

            // In quarterly mode, month counts are rounded up to whole quarters and start months
            // are moved back to a quarter start counted from the fiscal start month. A new start
            // month larger than the old one means it wrapped back past January, so the calendar
            // year drops by one. Example: fiscal start month 2 and start month 1 give start month
            // 11 of the previous year.
            int index = 1;
            if (PlanningPeriod == MonetaryManagerDef.DetailedPlanningPeriodType.Quarter)
            {
                index = 3;
                AlfaIntArray origStartMonths = new AlfaIntArray(startMonths);
                AdjustMonthsToQuarters(months, startMonths, fyDef);
                for (int k = 0; k < startMonths.Count; k++)
                {
                    if (startMonths[k] > origStartMonths[k])
                    {
                        yearMonths[k] = yearMonths[k] - 1;
                    }
                }
            }

            CurrencyManager cm = mm.CurrencyManager;
            for (int i = 0; i < dsVals.Count; i++)
            {
                // Each business case value for a year in the span and a cost type in the
                // configured tree is split evenly over that year's months. Other types and years
                // are ignored.
                double sumValue = dsVals.GetReal(i, "Value");
                if (sumValue != Double.MinValue)
                {
                    int iYear = dsVals.GetInt(i, "Year");
                    if (iYear >= iCurrentFiscalYear && iYear <= iLastFiscalYear)
                    {
                        AlfaReference ct = dsVals.GetReference(i, "MonetaryType");
                        if (costTypes.Contains(ct))
                        {
                            int months1 = months[iYear - iCurrentFiscalYear];
                            int month1 = startMonths[iYear - iCurrentFiscalYear];
                            int year1 = yearMonths[iYear - iCurrentFiscalYear];
                            AlfaRealArray arr = GetEqualDistribution(sumValue, months1);
                            AlfaReference currRef = dsVals.GetReference(i, "Currency");
                            // Monthly mode books each share on its own month. Quarterly mode steps
                            // by 3 and books three shares on the quarter's first month, and a
                            // final group with fewer than three shares books only its first share.
                            // Shares are converted from the value's currency to the default
                            // currency at the booking date and added to the entry for that type
                            // and month; the entry is created if none existed.
                            for (int j = 0; j < arr.Count; j = j + index)
                            {
                                double value = arr[j];

                                // for Quarterly, need to add the two following month
                                if (PlanningPeriod == MonetaryManagerDef.DetailedPlanningPeriodType.Quarter)
                                {
                                    if (j + 1 < arr.Count && j + 2 < arr.Count)
                                    {
                                        value += arr[j + 1];
                                        value += arr[j + 2];
                                    }
                                }

                                DateTime newD = new DateTime(year1, month1, 1);
                                newD = newD.AddMonths(j);
                                String km = ct.ToString();
                                km = km + "_" + DateToString(newD);
                                CashoutValue cv = (CashoutValue)mvHash[km];
                                if (cv == null)
                                {
                                    cv = CreateValueObject();
                                    cv.MonetaryCodeId = "Commited";
                                    cv.Owner = aPrjRef;
                                    cv.MonetaryUnit = monetaryUnit;
                                    cv.Date = newD;
                                    cv.MonetaryType = ct;
                                    cv.Value = 0;
                                    cv.Currency = mm.DefaultCurrency.Reference;
                                    mvHash.Add(km, cv);
                                }
                                if (!currRef.IsEmpty && !currRef.Equals(mm.DefaultCurrency.Reference))
                                {
                                    value = cm.ConvertCurrency(currRef, mm.DefaultCurrency.Reference, value, cv.Date);
                                }
                                cv.Value += value;
                            }
                        }
                    }
                }
            }
            UpdateCashoutValues(mvHash);
        }

        private AlfaRealArray GetEqualDistribution(double aSumValue, int aCount)
        {
            // Splits a sum into aCount amounts rounded to cents and puts the rounding difference,
            // one cent at a time, on the last entries. Example: 100 over 3 gives 33.33 with a
            // remainder of 0.01, so 33.33, 33.33, 33.34. Example: 200 over 3 gives 66.67 with a
            // remainder of -0.01, so 66.67, 66.67, 66.66. A count of zero or less yields an empty
            // array.
            if (aCount < 0)
            {
                aCount = 0;
            }
            AlfaRealArray arr = new AlfaRealArray(aCount);

            if (aCount == 0)
            {
                return arr;
            }

            double valuePerMonth = aSumValue / aCount;
            double roundedValuePerMonth = Math.Round(valuePerMonth, 2, MidpointRounding.AwayFromZero);
            double roundremainder = Math.Round((valuePerMonth - roundedValuePerMonth) * aCount, 2, MidpointRounding.AwayFromZero);
            int remainder = (int)(roundremainder * 100.0);
            double addon = 0.01;
            if (remainder < 0)
            {
                addon *= -1;
                remainder *= -1;
            }
            int startAddonIndex = aCount - remainder;

            for (int i = 0; i < aCount; i++)
            {
                double v = roundedValuePerMonth;
                if (i >= startAddonIndex)
                {
                    v += addon;
                }
                arr.Add(v);
            }
            return arr;
        }

        /// <summary>
        /// In case of quarterly budget:
        /// The Quarter that gets the remainder will be the March quarter or the 
        /// first quarter that contains that month as a start month
        /// </summary>
        /// <param name="yearMonths"></param>
        /// <param name="startMonths"></param>
        /// <param name="fyDef"></param>
        protected void AdjustMonthsToQuarters(AlfaIntArray yearMonths, AlfaIntArray startMonths, FiscalYearDef fyDef)
        {
            // Each start month is moved back by its distance from the fiscal start month, modulo
            // 3, and wraps to the end of the year when it falls below 1. Each value in yearMonths
            // is rounded up to a multiple of 3. Example: fiscal start 4 and start month 6 give a
            // distance of 2 and a new start of 4, and a value of 7 becomes 9.
            for (int i = 0; i < yearMonths.Count; i++)
            {
                int startMon = startMonths[i];
                int diff = startMon - fyDef.Month;
                if (diff < 0)
                {
                    diff += 12;
                }
                diff = diff % 3;
                int newStartN = startMon - diff;
                if (newStartN < 1)
                {
                    newStartN += 12;
                }
                int year = yearMonths[i];
                int newYear = year / 3;
                if (year % 3 != 0)
                {
                    newYear++;
                }
                startMonths[i] = newStartN;
                yearMonths[i] = newYear * 3;
            }
        }

        /// <summary>
        /// Update all cashoutvalue instances in the Hashtable
        /// </summary>
        /// <param name="mvHash"></param>
        protected void UpdateCashoutValues(Hashtable mvHash)
        {
            // All entries are written inside one transaction. If any Update throws, bOk stays
            // false and EndTransaction receives false. A value of exactly 0.0 is replaced with
            // Double.MinValue before writing; elsewhere this class treats that value as undefined.
            cntx.StartTransaction();

            bool bOk = false;
            try
            {
                IDictionaryEnumerator it = mvHash.GetEnumerator();
                while (it.MoveNext())
                {
                    string key = (string)it.Key;
                    CashoutValue cv = (CashoutValue)it.Value;
                    if (cv.Value == 0.0)
                    {
                        cv.Value = Double.MinValue;
                    }
                    cv.Update(cntx);
                }
                bOk = true;
            }
            finally
            {
                cntx.EndTransaction(bOk);
            }
        }

        /// <summary>
        /// Add each cashout value 'Commited' to the cashout value 'Forecast' of the same monetary type and month.
        /// </summary>
        /// <param name="aPrjRef">The project.</param>
        public void TransferBudgetToForecast(AlfaReference aPrjRef, int aFiscalYear)
        {
            FiscalYearDef fiscalYearSetting = mmDef.FiscalYearDef;
            string sDateClause = "";
            // A fiscal year of -1 drops the date condition, so records of every date are
            // processed. Otherwise both queries are limited to that year's first and last day.
            if (aFiscalYear != -1)
            {
                DateTime ysd = fiscalYearSetting.GetYearStart(aFiscalYear);
                DateTime sd = ysd;
                DateTime ed = fiscalYearSetting.GetYearEnd(aFiscalYear);
                sDateClause = " Date >= '" + cntx.GetDateSqlString(sd) + "' Date <= '" + cntx.GetDateSqlString(ed) + "'";
            }

            // We want to work with project currency
            ConvertAllCashoutToCurrency(aPrjRef, mm.DefaultCurrency.Reference); 
            
            AlfaSql query = new AlfaSql(valueClass, classColumns, "Owner");
            string where = "(AND " + " Owner Contains " + aPrjRef.ToSqlString() + " MonetaryCodeId = 'Forecast'" + sDateClause + " )";
            query.Where = where;
            AlfaDataSet ds = cntx.GetDataSet(query);

            Hashtable mvHash = new Hashtable(); // hashtable with CashoutValue objects

            // create Cashout value objects for forecast for all entries
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference owner = ds[i].Reference;
                AlfaReference mtr = (AlfaReference)ds.GetReference(i, "MonetaryType");
                String keys = mtr.ToString();
                DateTime d = ds.GetDate(i, "Date");
                keys = keys + "_" + DateToString(d);
                if (mvHash[keys] == null)
                {
                    CashoutValue cv = CreateValueObject();
                    cv.MonetaryCodeId = "Forecast";
                    cv.Owner = aPrjRef;
                    cv.MonetaryUnit = monetaryUnit;
                    cv.Date = d;
                    cv.MonetaryType = mtr; 
                    cv.Value = 0.0;
                    cv.Reference = owner;
                    cv.Currency = ds.GetReference(i, "Currency");
                    mvHash.Add(keys, cv);
                }
            }
            
            query = new AlfaSql(valueClass, classColumns, "Owner");
            where = "(AND " + " Owner Contains " + aPrjRef.ToSqlString() + " MonetaryCodeId = 'Commited'" + sDateClause + " )";
            query.Where = where;
            ds = cntx.GetDataSet(query);


            // fill orgin Forecast Hashtable with values from commited
            
            for (int i = 0; i < ds.Count; i++)
            {
                // Undefined Commited values are skipped. Each defined one is added to the Forecast
                // entry of the same type and month, and a new entry without a record reference is
                // created when no Forecast record exists.
                double v = ds.GetReal(i, "Value");
                if (v != Double.MinValue)
                {
                    AlfaReference owner = ds[i].Reference;
                    AlfaReference mtr = (AlfaReference)ds.GetReference(i, "MonetaryType");
                    String keys = mtr.ToString();
                    DateTime d = ds.GetDate(i, "Date");
                    keys = keys + "_" + DateToString(d);
                    CashoutValue cv = (CashoutValue)mvHash[keys];
                    if (cv == null)
                    {
                        cv = CreateValueObject();
                        cv.MonetaryCodeId = "Forecast";
                        cv.Owner = aPrjRef;
                        cv.MonetaryUnit = monetaryUnit;
                        cv.Date = d;
                        cv.MonetaryType = mtr;
                        cv.Value = 0.0;
                        mvHash.Add(keys, cv);
                        cv.Currency = ds.GetReference(i, "Currency");
                    }

                    cv.Value += v;
                }
            }

            UpdateCashoutValues(mvHash);
        }

        /// <summary>
        /// Get the range of fiscal years that a specific project exists.
        /// Caution: The range is calculated from the Start/End Date of a project.
        /// </summary>
        /// <param name="aCntx">AlfaContext.</param>
        /// <param name="aPrjRef">A project reference.</param>
        /// <param name="aStartYear">The first fiscal year of the project (or -1).</param>
        /// <param name="anEndYear">The last fiscal year of the project (or -1).</param>
        public static void GetProjectFiscalYearRange(IAlfaContext aCntx, AlfaReference aPrjRef, ref int aStartYear, ref int anEndYear)
        {
            // Both years stay -1 when the project has no start date. A missing or earlier end date
            // collapses the range to the start year.
            aStartYear = -1;
            anEndYear = -1;
            DateTime prjStartDate = aCntx.GetDateTimeValue(aPrjRef, "StartDate");
            DateTime prjEndDate = aCntx.GetDateTimeValue(aPrjRef, "EndDate");
            if (prjStartDate == DateTime.MinValue)
            {
                return;
            }
            if (prjEndDate == DateTime.MinValue || prjEndDate < prjStartDate)
            {
                prjEndDate = prjStartDate;
            }
            MonetaryManagerDef mmDef = MonetaryManagerDef.GetDefinition(aCntx);
            aStartYear = mmDef.FiscalYearDef.GetFiscalYear(prjStartDate);
            anEndYear = mmDef.FiscalYearDef.GetFiscalYear(prjEndDate);
        }

        /// <summary>
        /// Get the range of fiscal years that shall be shown by the reporting class given a list of project
        /// references. It is assumed that dsDates contains the projects of which the
        /// minimum and maximum dates shall be calculated; If projects are released without dates, they 
        /// will be ignored in this calculation.
        /// Caution: The range is calculated from the Start/End Date of a project.
        /// </summary>
        /// <param name="aCntx">AlfaContext.</param>
        /// <param name="dsDates">A dataset with StartDate and EndDate columns</param>
        /// <param name="aStartYear">The star fiscal year or -1.</param>
        /// <param name="anEndYear">The end fiscal year or -1.</param>
        public static void GetProjectFiscalYearRange(IAlfaContext aCntx, AlfaDataSet dsDates, ref int aStartYear, ref int anEndYear)
        {
            // Takes the earliest start year and the latest end year over all rows that have a
            // start date. Example: rows spanning fiscal years 2023-2024 and 2025-2026 give 2023
            // and 2026. With no dated row, both stay -1.
            MonetaryManagerDef mmDef = MonetaryManagerDef.GetDefinition(aCntx);
            aStartYear = -1;
            anEndYear = -1;
            for (int i = 0; i < dsDates.Count; i++)
            {
                DateTime prjStartDate = dsDates.GetDate(i, "StartDate");
                DateTime prjEndDate = dsDates.GetDate(i, "EndDate");
                if (prjStartDate == DateTime.MinValue)
                {
                    continue;
                }
                if (prjEndDate == DateTime.MinValue || prjEndDate < prjStartDate)
                {
                    prjEndDate = prjStartDate;
                }
                int iPrjStartYear = mmDef.FiscalYearDef.GetFiscalYear(prjStartDate);
                int iPrjEndtYear = mmDef.FiscalYearDef.GetFiscalYear(prjEndDate);

                if (aStartYear == -1 || aStartYear > iPrjStartYear)
                {
                    aStartYear = iPrjStartYear;
                }
                if (anEndYear == -1 || anEndYear < iPrjEndtYear)
                {
                    anEndYear = iPrjEndtYear;
                }
            }
        }

        /// <summary>
        /// Get the fiscal year in which a specific date falls.
        /// Uses the system settings of the FiscalYearDef of MonetaryManagerDef class to get the  
        /// calendar month from which the fiscal year starts.        
        /// </summary>
        /// <param name="aCntx">The AlfaContext.</param>
        /// <param name="aDate">The date.</param>
        /// <returns>The fiscal year in which aDate falls.</returns>
        public static int GetFiscalYear(IAlfaContext aCntx, DateTime aDate)
        {
            // Loads the definition from the context on every call.
            MonetaryManagerDef mmDef = MonetaryManagerDef.GetDefinition(aCntx);
            return mmDef.FiscalYearDef.GetFiscalYear(aDate);
        }

        public static String DateToString(DateTime aDate)
        {
            // Invariant yyyy-MM text, for example 2024-03 for March 2024. Column names, hash keys
            // and the ParseExact in SetCosts all use this format, so they have to change together.
            return aDate.ToString("yyyy-MM", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string SqlQuote(object aValue)
        {
            // Doubles each single quote so the text can sit inside a quoted SQL literal; null
            // becomes an empty string.
            return aValue == null ? "" : aValue.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Iterate through all cost value entries of a specific project and convert the 
        /// values of other currencies to the target currency. Incomplete entries are deleted.
        /// </summary>
        /// <param name="aPrjRef">AlfaReference of the project.</param>
        /// <param name="aTargetCurrency">The target currency to which the cost values shall be converted.</param>
        public void ConvertAllCashoutToCurrency(AlfaReference aPrjRef, AlfaReference aTargetCurrency)
        {
            // Acts on the database with native SQL, one statement per record of the project.
            // Records with no date, no value or a value of 0 are deleted. Records with no currency
            // or already in the target currency are left alone. The rest are converted at their
            // own date and updated, and the UPDATE is formatted with invariant culture so the
            // number keeps a decimal point.
            AlfaClass cv = cntx.ModelSource.FindClassByName(valueClass);
            AlfaSql sql = new AlfaSql(cv.Name, classColumns, "Owner");
            sql.Where = String.Format("Owner = '{0}'", SqlQuote(aPrjRef)); 

            AlfaDataSet ds = cntx.GetDataSet(sql);
            CurrencyManager cm = mm.CurrencyManager;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference currRef = ds.GetReference(i, "Currency");
                double v = ds.GetReal(i, "Value");
                DateTime d = ds.GetDate(i, "Date");
                string sql1 = "";

                if (d == DateTime.MinValue || v == Double.MinValue || v == 0.0)
                {
                    // Incomplete cost item => Delete from DB in any case
                    sql1 = String.Format("DELETE FROM {0} WHERE REFSTR = '{1}'", cv.DBTableName, SqlQuote(ds[i].Reference));
                }
                else
                {
                    if (currRef.IsEmpty || currRef.Equals(aTargetCurrency))
                    {
                        // Cost item already has the target currency
                        continue;
                    }
                    v = cm.ConvertCurrency(currRef, aTargetCurrency, v, d);
                    sql1 = String.Format(System.Globalization.CultureInfo.InvariantCulture, "UPDATE {0} SET A_VALUE = {1}, CURRENCY = '{2}' WHERE REFSTR = '{3}'", cv.DBTableName, v, SqlQuote(aTargetCurrency), SqlQuote(ds[i].Reference));
                }
                cntx.ModelSource.ExecuteNativeSqlDirect(sql1, true);
            }
        }

        /// <summary>
        /// Convert all data values of the given dataset to one common currency for each combination of owner and cost type.
        /// The currency of the first entry with a currency for that combination is used.
        /// </summary>
        /// <param name="ds">The cost data set.</param>
        public void UnifyDataSetCurrency(AlfaDataSet ds)
        {
            // The first pass picks, for each owner/type key, the currency of the first row that
            // has one; keys with no currency at all are left unchanged. Example: for one key with
            // rows in currency A (10), B (5) and B (0), A becomes the key currency. The 5 is
            // converted from B to A at its own date and relabelled, and the 0 keeps B.
            Hashtable hash = new Hashtable();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference owner = ds.GetReference(i, "Owner");
                AlfaReference mt = ds.GetReference(i, "MonetaryType");
                String keys = owner.ToString() + "_" + mt.ToString();
                if (!hash.ContainsKey(keys))
                {
                    AlfaReference currRef = ds.GetReference(i, "Currency");
                    if (!currRef.IsEmpty)
                    {
                        hash[keys] = currRef;
                    }
                }
            }
            CurrencyManager cm = mm.CurrencyManager;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference owner = ds.GetReference(i, "Owner");
                AlfaReference mt = ds.GetReference(i, "MonetaryType");
                String keys = owner.ToString() + "_" + mt.ToString();
                AlfaReference refCurrRef = hash[keys] as AlfaReference;
                if (refCurrRef != null)                    
                {
                    AlfaReference currRef = ds.GetReference(i, "Currency");
                    if (!currRef.IsEmpty && !currRef.Equals(refCurrRef))
                    {
                        double v = ds.GetReal(i, "Value");
                        DateTime d = ds.GetDate(i, "Date");
                        // Only nonzero values are converted and relabeled; zero values keep
                        // their own currency.
                        if (v != Double.MinValue && v != 0.0 && d != DateTime.MinValue)
                        {
                            v = cm.ConvertCurrency(currRef, refCurrRef, v, d);
                            ds.PutValue(i, "Value", v);
                            ds.PutValue(i, "Currency", refCurrRef);
                        }
                    }                
                }
            }
        }
    }
}
