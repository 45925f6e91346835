/*
 * Builds and evaluates a multi-year business case for a project. It reads the budget values of a
 * business case object and lays them out as a year grid, a tree of income and cost monetary types.
 * From that grid it derives gross, net and discounted cash flow, overall budget, relative DCF and
 * amortisation time. Init loads the tax rate, cost of capital, fiscal year range and stored values
 * through the MonetaryManager, and most other instance methods depend on the state it leaves
 * (startYear, endYear, dsValues, bcRef). Presentation grids use fixed positions: name, operation
 * type and currency columns, then a value column and a reference column per year, which Calculate
 * and SetCostsFromDataSet read back by index. double.MinValue and int.MinValue serve throughout as
 * the marker for an undefined number.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    public class BusinessCaseManager
    {
        /// <summary>
        /// Fixed fill colours shared by the legend and by every income or cost row, so the legend
        /// rectangles match the row colouring.
        /// </summary>
        private static Color incomeColor = Color.FromArgb(86, 189, 132);
        private static Color costColor = Color.FromArgb(214, 119, 50);
        /// <summary>
        /// Context used for every read, write, query and transaction on model instances in the
        /// instance methods.
        /// </summary>
        private IAlfaContext cntx;
        /// <summary>
        /// Either created by the constructor or passed in. Init and
        /// CreateSummaryPresentationDataSet reset it and change its StartYear, EndYear and Objects,
        /// so any other holder of a shared instance sees those changes.
        /// </summary>
        private MonetaryManager mmanager;

        /// <summary>
        /// Operation type texts stored in column 1 of each type row. Calculate switches on them to
        /// sort rows into income and cost sums, so the texts written and the texts compared must
        /// stay identical.
        /// </summary>
        private const string Cost = "Cost";
        private const string Income = "Income";
        /// <summary>
        /// Fallbacks used when the monetary definition leaves period, tax rate or cost of capital
        /// undefined (MinValue). Rates are percentages, so 10.0 means 10 %.
        /// </summary>
        public const int DefaultPeriod = 5;
        public const double DefaultTaxRate = 0.0;
        public const double DefaultCostOfCapital = 10.0;

        /// <summary>
        /// Host name passed to MonetaryManager to select monetary type configurations;
        /// TransferFromSubordinates also queries this class for subordinate business cases.
        /// </summary>
        public const string MonetaryTypeHost = "Project";

        /// <summary>
        /// Fiscal year range, int.MinValue until Init or the setters assign real years; every year
        /// loop and column layout in the class is built from these two values.
        /// </summary>
        private int startYear = int.MinValue;
        private int endYear = int.MinValue;
        /// <summary>
        /// Percentages. taxRate starts at 0 and costOfCapital at DefaultCostOfCapital, and Init
        /// only overwrites them when the business case holds a defined value.
        /// </summary>
        private double taxRate;
        private double costOfCapital = BusinessCaseManager.DefaultCostOfCapital;
        /// <summary>
        /// Results of Calculate or CalculateByValues. amortisationTime stays double.MinValue when
        /// break-even is never reached, and relativedcf becomes double.MinValue when the overall
        /// budget is zero.
        /// </summary>
        private double relativedcf;
        private double dcf;
        private double overallBudget;
        private double amortisationTime = double.MinValue;
        /// <summary>
        /// Initial unit text, replaced in both constructors by the context's
        /// CustomUnitManager.MonetaryUnit and copied onto every MonetaryValue this class writes.
        /// </summary>
        private string monetaryUnit = "T€";

        /// <summary>
        /// Stored budget values of the current business case, read by Init and RecalculateBCValues;
        /// the columns used are Value, MonetaryType, Year and Currency, plus each row's Reference
        /// to its stored value.
        /// </summary>
        private AlfaDataSet dsValues;
        /// <summary>
        /// Empty until Init sets it; it is the owner given to new MonetaryValues, the source of the
        /// owning project, and the instance RecalculateBCValues updates.
        /// </summary>
        private AlfaReference bcRef = AlfaReference.Empty;
        /// <summary>
        /// When false, no calculated summary rows are added, and Calculate, CalculateByValues,
        /// PutValues, AddReportSummaryRows and RecalculateBCValues return without doing anything.
        /// </summary>
        private bool bUseCalculatedValues = true;
        /// <summary>
        /// Null until InitContextCommentManager runs; the comment-related calls check for null and
        /// then skip their comment work.
        /// </summary>
        private ContextCommentManager ccm;

        /// <summary>
        /// Creates a private MonetaryManager for the context, so its year range and object list
        /// belong to this instance alone.
        /// </summary>
        public BusinessCaseManager(IAlfaContext aCntx)
        {
            this.cntx = aCntx;
            this.monetaryUnit = cntx.CustomUnitManager.MonetaryUnit;
            this.mmanager = new MonetaryManager(cntx);
        }

        /// <summary>
        /// Uses the given MonetaryManager as is, so later resets and year range changes made by
        /// this class act on the caller's instance too.
        /// </summary>
        public BusinessCaseManager(IAlfaContext aCntx, MonetaryManager aMM)
        {
            this.cntx = aCntx;
            this.monetaryUnit = cntx.CustomUnitManager.MonetaryUnit;
            this.mmanager = aMM;
        }

        public bool UseCalculatedValues
        {
            get { return bUseCalculatedValues; }
            set { bUseCalculatedValues = value; }
        }

        public CurrencyManager CurrencyManager
        {
            get { return this.mmanager.CurrencyManager; }
        }

        public int StartYear
        {
            get { return this.startYear; }
            set { this.startYear = value; }
        }

        public int EndYear
        {
            get { return this.endYear; }
            set { this.endYear = value; }
        }

        public AlfaDataSet Values
        {
            get { return dsValues; }
            set { this.dsValues = value; }
        }

        public MonetaryManager MonetaryManager
        {
            get { return this.mmanager; }
        }

        public double TaxRate
        {
            get { return this.taxRate; }
            set { this.taxRate = value; }
        }

        public double CostOfCapital
        {
            get { return this.costOfCapital; }
            set { this.costOfCapital = value; }
        }

        public double RelativeDCF
        {
            get { return relativedcf; }
        }

        public double DCF
        {
            get { return dcf; }
        }

        public double OverallBudget
        {
            get { return overallBudget; }
        }

        public double AmortisationTime
        {
            get { return amortisationTime; }
        }

        public Currency DefaultCurrency
        {
            get { return mmanager.DefaultCurrency; }
        }

        public void SetDefaultCurrency(AlfaReference aCurRef)
        {
            mmanager.SetDefaultCurrency(aCurRef);
        }

        /// <summary>
        /// Takes the currency from the object's Owner (for a business case, its project). If the
        /// owner or its Currency is missing, the current default currency is kept.
        /// </summary>
        public void SetDefaultCurrencyFromObject(AlfaReference aRef)
        {
            AlfaReference owner = cntx.GetRefValue(aRef, "Owner");
            if (AlfaReference.IsNullOrEmpty(owner) == false)
            {
                AlfaReference cur = cntx.GetRefValue(owner, "Currency");
                if (AlfaReference.IsNullOrEmpty(cur) == false)
                {
                    mmanager.SetDefaultCurrency(cur);
                }
            }
        }

        /// <summary>
        /// Adds one horizontal legend group with two columns, holding an income and a cost
        /// rectangle in the same colours CreateTypeRowStructure gives the rows.
        /// </summary>
        public void CreateLegend(AlfaPresentationDataSet anObject)
        {
            AlfaPOLegend legend = anObject.CreateLegend();
            AlfaPOLegendGroup group = legend.CreateGroup(SolTr.Translate(""));
            group.Layout = AlfaPOLegendLayoutType.Horizontal;
            group.ColumnCount = 2;
            group.CreateRectangle(SolTr.Translate(BusinessCaseManager.Income), BusinessCaseManager.incomeColor);
            group.CreateRectangle(SolTr.Translate(BusinessCaseManager.Cost), BusinessCaseManager.costColor);
        }

        /// <summary>
        /// Returns an empty data set with three header column groups: a fixed, left-aligned first
        /// group, an uncaptioned second group and a third group captioned Years. Callers attach the
        /// real data columns beneath these groups through Info.Columns[0], [1] and [2].
        /// </summary>
        public AlfaDataSet CreateBudgetStyleDataSet()
        {
            AlfaDataSet ds = cntx.CreateDataSet("", "");
            ds.Info = new AlfaDataSetInfo();
            ds.Info.FixedColCount = 1;
            AlfaDataSetColInfo ci = ds.Info.CreateColInfo("", -1, 40);
            ci.CaptionAlignment = HorizontalAlignment.Left;

            ds.Info.CreateColInfo(SolTr.Translate(""));
            ds.Info.CreateColInfo(SolTr.Translate("Years"));

            return ds;
        }

        /// <summary>
        /// Fills a presentation row for one monetary type and recurses into its children as
        /// subrows, giving every descendant the same operation type, colour and default currency.
        /// Column 1 receives the operation text Calculate later switches on, and the row Reference
        /// is the monetary type reference that CreateRowHash keys on.
        /// </summary>
        private void CreateTypeRowStructure(MonetaryType aMonType, AlfaDataSetRow aRow, string anOperationType)
        {
            AlfaDataSetRowInfo ri = null;
            if (anOperationType == BusinessCaseManager.Income)
            {
                ri = new AlfaDataSetRowInfo(incomeColor);
            }
            else
            {
                ri = new AlfaDataSetRowInfo(costColor);
            }
            aRow.RowInfo = ri;
            aRow.Values[0].Set(aMonType.Name);
            aRow.Values[1].Set(anOperationType);
            aRow.Values[2].Set(this.mmanager.DefaultCurrency.RefImage);
            aRow.Reference = aMonType.Reference;

            for (int i = 0; i < aMonType.Children.Count; i++)
            {
                MonetaryType child = aMonType.Children[i];
                AlfaDataSetRow row = aRow.CreateSubRow();
                CreateTypeRowStructure(child, row, anOperationType);
            }
        }

        /// <summary>
        /// Fills a row of the type tree and records it in mtRowHash under the type reference's
        /// string form, then recurses into child types as subrows. When a type appears twice, only
        /// its first row is kept in the hash, so summed values go to that row. The Currency cell is
        /// only written when the data set has such a column.
        /// </summary>
        private void CreateTypeRowStructure(MonetaryType aMonType, AlfaDataSet ds, AlfaDataSetRow aRow, Hashtable mtRowHash)
        {
            ds.SetValue(aRow, "MonetaryTypeName", aMonType.Name);
            if (ds.GetColIndex("Currency") != -1)
            {
                ds.SetValue(aRow, "Currency", this.mmanager.DefaultCurrency.RefImage);
            }
            aRow.Reference = aMonType.Reference;
            string mtkey = aMonType.Reference.ToString();
            if (mtRowHash[mtkey] == null)
            {
                mtRowHash.Add(mtkey, aRow);
            }

            for (int i = 0; i < aMonType.Children.Count; i++)
            {
                MonetaryType child = aMonType.Children[i];
                AlfaDataSetRow row = aRow.CreateSubRow();
                CreateTypeRowStructure(child, ds, row, mtRowHash);
            }
        }

    /// <summary>
    /// Builds a tree of all monetary types in aConfig with a Cost Type name column under header
    /// group 0. When bValueColumn is set, it also adds a Business Case real column under group 1,
    /// whose caption names the default currency symbol. mtRowHash is filled as a side effect with
    /// string keys, and keys already present keep their earlier rows.
    /// </summary>
    public AlfaDataSet CreateEmptyMonetaryTypeDataSet(MonetaryTypeConfig aConfig, Hashtable mtRowHash, bool bValueColumn)
        {
            AlfaDataSet ds = this.CreateBudgetStyleDataSet();
            ds.Info.Columns[1].ShowName = string.Format(SolTr.Translate("Currency values in {0}"), this.mmanager.DefaultCurrency.Symbol);
            ds.Info.Columns[2].ShowName = "";
            ds.AddColumn("MonetaryTypeName", AlfaValueType.String, false);
            ds.Info.Columns[0].CreateColInfo(SolTr.Translate("Cost Type"),
                    ds.GetColIndex("MonetaryTypeName"), 40);

            if (bValueColumn)
            {
                ds.AddColumn("BusinessCase", AlfaValueType.Real, false);
                ds.Info.Columns[1].CreateColInfo(SolTr.Translate("Business Case"),
                                ds.GetColIndex("BusinessCase"), 14);
            }

            for (int i = 0; i < aConfig.RootTypes.Count; i++)
            {
                MonetaryType monType = aConfig.RootTypes[i];
                AlfaDataSetRow row = ds.AddEmptyRow();
                this.CreateTypeRowStructure(monType, ds, row, mtRowHash);
            }

            ds.IsTree = true;
            int leveln = ds.EnumerateLevels();
            ds.Info.TreeLevel = leveln + 1;
            return ds;
        }

        /// <summary>
        /// Sums every defined value in dsValues per monetary type across all years into the
        /// BusinessCase column. Values whose type has no row are ignored. Example: 30 in one year
        /// and 20 in another for the same type give 50 in its row.
        /// </summary>
        public AlfaDataSet CreateMonetaryTypeDataSet(MonetaryTypeConfig aConfig, Hashtable mtRowHash)
        {
            AlfaDataSet ds = this.CreateEmptyMonetaryTypeDataSet(aConfig, mtRowHash, true);
            int bcColIndex = ds.GetColIndex("BusinessCase");

            if (this.dsValues != null && bcColIndex != -1)
            {
                for (int i = 0; i < dsValues.Count; i++)
                {
                    // do not read values here using a filter conditions, because KPI methods
                    // for calculating linked values will fail
                    double val = dsValues.GetReal(i, "Value");
                    // double.MinValue marks an empty stored value; adding it would wreck the sum.
                    if (val == double.MinValue)
                    {
                        continue;
                    }

                    string mtkey = dsValues.GetReference(i, "MonetaryType").ToString();
                    AlfaDataSetRow row = (AlfaDataSetRow)mtRowHash[mtkey];
                    if (row == null)
                    {
                        continue;
                    }
                    // The first value sets the cell and later values for the same type are added
                    // to it, because an undefined cell cannot be incremented.
                    AlfaValue bcValue = row[bcColIndex];
                    if (bcValue.Defined() == false)
                    {
                        bcValue.Set(val);
                    }
                    else
                    {
                        ((AlfaRealValue)bcValue).Datum += val;
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Builds the empty year grid: MonetaryTypeName at column 0, OperationType at 1 and
        /// Currency at 2. After these come a real value column and its Ref column for every year
        /// from startYear to endYear, and then the optional Comment and CommentRef columns. Income
        /// type rows come first, then investment and maintenance cost types. Calculate,
        /// SetCostsFromDataSet and CreatePresentationDataSet rely on these positions.
        /// </summary>
        public AlfaDataSet CreateEmptyPresentationDataSet(bool bAddCalculatedRows, bool bReadOnly, bool bIncludeComments = false)
        {
            CurrencyManager cman = mmanager.CurrencyManager;
            AlfaRefImage defRefImage = mmanager.DefaultCurrency.RefImage;

            AlfaDataSet ds = CreateBudgetStyleDataSet();
            ds.Caption = SolTr.Translate("Business Case by Years");
            ds.IsTree = true;

            AlfaDataSetColInfo ci = ds.Info.Columns[0];
            ds.AddColumn("MonetaryTypeName", AlfaValueType.String, true);
            ci.CreateColInfo(SolTr.Translate("Monetary Type"), 0);
            ds.AddColumn("OperationType", AlfaValueType.String, false);
            ds.AddColumn("Currency", AlfaValueType.RefImage, true);
            ci = ds.Info.Columns[1];
            ci = ci.CreateColInfo(SolTr.Translate("Currency"), ds.GetColIndex("Currency"));
            ci.Alignment = HorizontalAlignment.Center;
            // Only editable grids get the currency symbol list as range for the currency cells, so
            // each row can choose its currency.
            if (bReadOnly == false)
            {
                ci.ReadOnly = bReadOnly;
                ci.Range = cman.CreateSymbolsDataSet(null);
            }

            ci = ds.Info.Columns[2];
            // Each year adds two columns, value then reference, so value columns sit at 3, 5, 7,
            // ... and the stored value's reference is always at value index + 1. Names use the
            // invariant culture so int.Parse can read the year back from the column name.
            for (int year = startYear; year <= endYear; year++)
            {
                string yearStr = year.ToString(CultureInfo.InvariantCulture);
                ds.AddColumn(yearStr, AlfaValueType.Real, false);
                ds.AddColumn(yearStr + "Ref", AlfaValueType.Reference, false);
                ci.CreateColInfo(yearStr, ds.GetColIndex(yearStr), 14, bReadOnly);
            }

            if (bIncludeComments)
            {
                ds.AddColumn("Comment", AlfaValueType.Text, false);
                ds.AddColumn("CommentRef", AlfaValueType.Reference, false);
                ci = ds.Info.CreateColInfo("");
                ci.CreateColInfo(SolTr.Translate("Comment"), ds.GetColIndex("Comment"), 40, bReadOnly);
            }
            MonetaryTypeConfig incomeTypes = mmanager.GetIncomeTypes(BusinessCaseManager.MonetaryTypeHost);
            MonetaryTypeConfig invTypes = mmanager.GetInvestmentCostTypes(BusinessCaseManager.MonetaryTypeHost);
            MonetaryTypeConfig maintTypes = mmanager.GetMaintenanceCostTypes(BusinessCaseManager.MonetaryTypeHost);
            // Investment and maintenance types form one Cost block; merging them into invTypes
            // before sorting orders all cost roots alphabetically across both kinds.
            invTypes.Merge(maintTypes);
            invTypes.SortByName();

            AlfaDataSetRow row = null;
            string operation = BusinessCaseManager.Income;
            for (int i = 0; i < incomeTypes.RootTypes.Count; i++)
            {
                MonetaryType monType = incomeTypes.RootTypes[i];
                row = ds.AddEmptyRow();
                this.CreateTypeRowStructure(monType, row, operation);
            }
            operation = BusinessCaseManager.Cost;
            for (int i = 0; i < invTypes.RootTypes.Count; i++)
            {
                MonetaryType monType = invTypes.RootTypes[i];
                row = ds.AddEmptyRow();
                this.CreateTypeRowStructure(monType, row, operation);
            }

            // Adds a blank separator row and three summary rows, each made read-only right after
            // it is added. Their references carry InstanceId -1, -2 and -3, which Calculate uses
            // to find the gross, net and discounted rows. SetCostsFromDataSet skips them because
            // the ids are negative.
            if (bAddCalculatedRows)
            {
                Font f = cntx.ModelSource.GuiScheme.CaptionBarFont.CreateFont();
                row = ds.AddEmptyRow();
                row.RowInfo = new AlfaDataSetRowInfo(f);
                SetLastRowReadOnly(ds);

                row = ds.AddEmptyRow();
                row.Values[0].Set(SolTr.Translate("Gross Cash Flow"));
                row.Reference = new AlfaReference(1, -1); // gcf code for mapping
                row.Values[2].Set(defRefImage);
                row.RowInfo = new AlfaDataSetRowInfo(f);
                SetLastRowReadOnly(ds);

                row = ds.AddEmptyRow();
                row.Values[0].Set(SolTr.Translate("Net Cash Flow"));
                row.Reference = new AlfaReference(1, -2); // ncf code for mapping
                row.Values[2].Set(defRefImage);
                row.RowInfo = new AlfaDataSetRowInfo(f);
                SetLastRowReadOnly(ds);

                row = ds.AddEmptyRow();
                row.Values[0].Set(SolTr.Translate("Discounted Cash Flow"));
                row.Reference = new AlfaReference(1, -3); // dcf code for mapping
                row.Values[2].Set(defRefImage);
                row.RowInfo = new AlfaDataSetRowInfo(f);
                SetLastRowReadOnly(ds);
            }

            int levels = ds.EnumerateLevels();
            ds.Info.TreeLevel = levels + 1;
            return ds;
        }

        /// <summary>
        /// Creates read-only cell info for every cell of the last row, so it must be called right
        /// after AddEmptyRow for the row concerned. Currency cells also keep a centred alignment.
        /// </summary>
        private void SetLastRowReadOnly(AlfaDataSet ds)
        {
            for (int col = 0; col < ds.Columns.Count; col++)
            {
                // By default summary rows are not editable. However do not disable combobox capability
                // for the currency column on these rows
                AlfaDataSetCellInfo cellInfo = ds.CreateCellInfo(ds.Count - 1, col, true);
                if (ds.Columns[col] == "Currency")
                {
                    cellInfo.Alignment = HorizontalAlignment.Center;
                }
            }
        }

        /// <summary>
        /// Builds the grid and fills it from dsValues, so Init must have run first. For each stored
        /// value whose type has a row, the row currency is set from the value's currency, or the
        /// default currency when that is empty. The value and its stored-value reference then go
        /// into the year's value and Ref columns. A later value for the same type and year
        /// overwrites an earlier one.
        /// </summary>
        public AlfaDataSet CreatePresentationDataSet(bool bReadOnly, bool bIncludeComments = false)
        {
            AlfaDataSet ds = CreateEmptyPresentationDataSet(this.bUseCalculatedValues, bReadOnly, bIncludeComments);
            // The bare grid is returned when there are no type rows or no stored values, skipping
            // the read-only marking and comment filling.
            if (ds.Count == 0)
            {
                return ds;
            }
            if (this.dsValues == null || dsValues.Count == 0)
            {
                return ds;
            }

            Hashtable mtRowHash = CreateRowHash(ds);

            // mark read only cost types from other resources
            if (bReadOnly == false && bcRef.IsEmpty == false)
            {
                // Only editable grids of an initialised case reach here. Every cell of a row whose
                // type is returned by GetAllReadOnlyCostTypes for the owning project is locked.
                AlfaReference projRef = cntx.GetRefValue(bcRef, "Owner");
                if (projRef.IsEmpty == false)
                {
                    ArrayList roTypes = mmanager.GetAllReadOnlyCostTypes(projRef);
                    foreach (AlfaReference mtRef in roTypes)
                    {
                        AlfaDataSetRow roRow = mtRowHash[mtRef] as AlfaDataSetRow;
                        if (roRow != null)
                        {
                            for (int colIx = 0; colIx < ds.Columns.Count; colIx++)
                            {
                                roRow.CreateCellInfo(colIx, true);
                            }
                        }
                    }
                }
            }

            int curColIndex = ds.GetColIndex("Currency");
            CurrencyManager cman = mmanager.CurrencyManager;
            AlfaRefImage defRefImage = mmanager.DefaultCurrency.RefImage;
            for (int i = 0; i < dsValues.Count; i++)
            {
                AlfaReference bcValueRef = dsValues[i].Reference;
                AlfaReference mtRef = dsValues.GetReference(i, "MonetaryType");
                if (!mtRef.IsEmpty)
                {
                    AlfaDataSetRow row = mtRowHash[mtRef] as AlfaDataSetRow;
                    if (row == null)
                    {
                        continue;
                    }

                    // currency and value
                    // we only write the currency into the row when the value is written. Otherwise in the
                    // overhead view we will always see points for currency on the bar chart for blank years
                    if (curColIndex != -1)
                    {
                        AlfaReference curRef = dsValues.GetReference(i, "Currency");
                        if (curRef.IsEmpty == false)
                        {
                            Currency cur = cman.FindCurrency(curRef);
                            if (cur != null)
                            {
                                row.Values[curColIndex].Set(cur.RefImage);
                            }                            
                        }
                        else
                        {
                            row.Values[curColIndex].Set(defRefImage);
                        }
                    }
                    int year = dsValues.GetInt(i, "Year");
                    string yearStr = year.ToString(CultureInfo.InvariantCulture);
                    int yearColIndex = ds.GetColIndex(yearStr);
                    // A value for a year outside startYear..endYear has no column and is dropped.
                    if (yearColIndex != -1)
                    {
                        double val = dsValues.GetReal(i, "Value");
                        if (val != double.MinValue)
                        {
                            row.Values[yearColIndex].Set(val);                            
                            // The reference goes into the Ref column right after the value column;
                            // SetCostsFromDataSet reads it back so the update targets the same
                            // stored value.
                            row.Values[yearColIndex + 1].Set(bcValueRef);
                        }                        
                    }
                }                
            }
            if (bIncludeComments && ccm != null)
            {
                ccm.AddCommentValues(ds, mtRowHash);
            }
            return ds;
        }

        /// <summary>
        /// Builds a read-only grid summing the values of several objects. The MonetaryManager is
        /// reset and pointed at refs and the current year range, and all values are converted into
        /// the default currency. Each value is then added into its type and year cell with
        /// AddValue. Example: two projects with 40 and 60 for the same type and year give 100. Ref
        /// columns stay empty here.
        /// </summary>
        public AlfaDataSet CreateSummaryPresentationDataSet(AlfaRefArray refs, bool bIncludeComments = false)
        {
            AlfaDataSet ds = this.CreateEmptyPresentationDataSet(this.bUseCalculatedValues, true, bIncludeComments);

            // read the values
            this.mmanager.Reset();
            this.mmanager.StartYear = this.startYear;
            this.mmanager.EndYear = this.endYear;
            this.mmanager.Objects.Add(refs);
            AlfaDataSet allValues = this.mmanager.ReadValues();
            this.mmanager.ConvertValuesToCurrency(allValues, this.mmanager.DefaultCurrency.Reference);

            Hashtable mtRowHash = CreateRowHash(ds);
            Hashtable yearColHash = CreateYearColumnHash(ds, this.startYear, this.endYear);

            int currencyCol = ds.GetColIndex("Currency");
            for (int i = 0; i < allValues.Count; i++)
            {
                AlfaReference mtRef = allValues.GetReference(i, "MonetaryType");
                if (mtRef.IsEmpty == false)
                {
                    AlfaDataSetRow row = null;
                    if (mtRowHash[mtRef] != null)
                    {
                        row = (AlfaDataSetRow)mtRowHash[mtRef];

                        // currency and value
                        if (currencyCol != -1)
                        {
                            AlfaReference curRef = allValues.GetReference(i, "Currency");
                            if (curRef.IsEmpty == false)
                            {
                                Currency cur = this.mmanager.CurrencyManager.FindCurrency(curRef);
                                if (cur != null)
                                {
                                    row.Values[currencyCol].Set(cur.RefImage);
                                }
                            }
                        }
                        int year = allValues.GetInt(i, "Year");
                        object obColIn = yearColHash[year];
                        if (obColIn != null)
                        {
                            int colIn = (int)obColIn;

                            double val = allValues.GetReal(i, "Value");
                            if (val != double.MinValue)
                            {
                                this.AddValue(row, colIn, val);
                            }
                        }
                    }
                }
            }
            if (bIncludeComments && this.ccm != null)
            {
                this.ccm.AddCommentValues(ds, mtRowHash);
            }
            return ds;
        }

        /// <summary>
        /// Maps each year in the range to its value column index, leaving out years without a
        /// column. Keys are boxed int years, so lookups must also pass an int.
        /// </summary>
        private Hashtable CreateYearColumnHash(AlfaDataSet ds, int aStartYear, int anEndYear)
        {
            Hashtable hash = new Hashtable();
            for (int year = aStartYear; year <= anEndYear; year++)
            {
                string yearStr = year.ToString(CultureInfo.InvariantCulture);
                int yearColIndex = ds.GetColIndex(yearStr);
                if (yearColIndex != -1)
                {
                    hash.Add(year, yearColIndex);
                }
            }
            return hash;
        }

        /// <summary>
        /// Accumulates aValue into a real cell: the first value sets it and later ones are added. A
        /// null row, a double.MinValue value or a non-real cell leaves the row unchanged.
        /// </summary>
        private void AddValue(AlfaDataSetRow aRow, int aColIndex, double aValue)
        {
            if (aRow == null)
            {
                return;
            }
            if (aValue == double.MinValue)
            {
                return;
            }
            AlfaValue val = aRow.Values[aColIndex];
            if ((val is AlfaRealValue) == true)
            {
                if (val.Defined() == false)
                {
                    val.Set(aValue);
                }
                else
                {
                    ((AlfaRealValue)val).Datum += aValue;
                }
            }
        }

        /// <summary>
        /// Writes edited grid values back. For every changed row under a top-level row, one
        /// MonetaryValue per year column is updated with the row's type, the currency from column 2
        /// and the stored-value reference from the neighbouring Ref column. Rows with empty or
        /// negative references, the separator and calculated rows, are skipped. A single
        /// MonetaryValue object is reused, with the varying fields reassigned before each Update.
        /// </summary>
        public void SetCostsFromDataSet(AlfaReference aBCRef, AlfaDataSet ds)
        {
            // cost values are always in the same order (by year, currency)
            int startIx = 3;
            MonetaryValue mval = new MonetaryValue();
            mval.MonetaryUnit = monetaryUnit;
            mval.Owner = aBCRef;

            for (int rowIx = 0; rowIx < ds.Count; rowIx++)
            {
                AlfaDataSetRow tmprow = ds[rowIx];
                if (tmprow.Parent != null)
                {
                    continue;
                }

                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                tmprow.GetAllChildRows(rows);
                for (int r = 0; r < rows.Count; r++)
                {
                    AlfaDataSetRow row = rows[r];
                    if (row.Reference.IsEmpty)
                    {
                        continue;
                    }
                    if (row.Reference.InstanceId < 0)
                    {
                        continue;
                    }
                    if (row.Changed == false)
                    {
                        continue;
                    }
                    mval.MonetaryType = row.Reference;
                    mval.Currency = row.GetRefImageValue(2).Reference;
                    // Visits value columns 3, 5, ... up to 3 + 2 * (endYear - startYear); five
                    // years give 3, 5, 7, 9 and 11. The loop also stops at the row's value count,
                    // so trailing Comment columns are not treated as years.
                    for (int i = startIx; i <= startIx + (endYear - startYear) * 2 && i < row.Values.Count; i += 2)
                    {
                        // The year comes from the column name written with the invariant culture
                        // in CreateEmptyPresentationDataSet.
                        int year = int.Parse(ds.Columns[i], CultureInfo.InvariantCulture);

                        double val = row.GetReal(i);

                        mval.Reference = row.GetReference(i + 1);
                        mval.Year = year;
                        mval.Value = val;
                        mval.Update(cntx);
                    }
                }
            }
        }

        /// <summary>
        /// Computes yearly and overall figures from a presentation grid and writes gross, net and
        /// discounted cash flow into the summary rows when they exist. Each income and cost value
        /// is converted with GetEBCValue using its row currency and year, then summed. Gross and
        /// net cash flow are converted back into the default currency with GetCurrencyValueFromEBC.
        /// Results stay in dcf, relativedcf, overallBudget and amortisationTime for PutValues and
        /// the reports.
        /// </summary>
        public void Calculate(AlfaDataSet ds)
        {
            if (this.bUseCalculatedValues == false)
            {
                return;
            }
            // cost values are always in the same order (by year, currency)
            int startIx = 3;

            // overall (income - cost, cost)
            AlfaDataSetRowArray costRows = new AlfaDataSetRowArray(ds.Count);
            AlfaDataSetRowArray incomeRows = new AlfaDataSetRowArray(ds.Count);
            AlfaDataSetRow gcfRow = null;
            AlfaDataSetRow ncfRow = null;
            AlfaDataSetRow dcfRow = null;

            // Only top-level rows are classified. Rows with negative InstanceId are the calculated
            // rows, and the others hand the rows GetAllChildRows gathers to the income or cost
            // list according to their column 1 text.
            for (int rowIx = 0; rowIx < ds.Count; rowIx++)
            {
                AlfaDataSetRow tmprow = ds[rowIx];
                if (tmprow.Reference.IsEmpty)
                {
                    continue;
                }
                if (tmprow.Parent != null)
                {
                    continue;
                }

                if (tmprow.Reference.InstanceId < 0)
                {
                    switch (tmprow.Reference.InstanceId)
                    {
                        case -1:
                            gcfRow = tmprow;
                            break;
                        case -2:
                            ncfRow = tmprow;
                            break;
                        case -3:
                            dcfRow = tmprow;
                            break;
                    }
                }
                else
                {
                    switch (tmprow.GetString(1, true))
                    {
                        case Income:
                            tmprow.GetAllChildRows(incomeRows);
                            break;
                        case Cost:
                            tmprow.GetAllChildRows(costRows);
                            break;
                    }
                }
            }
            // Results are reset before every run, so a second call on another grid starts from
            // zero instead of adding to the previous totals.
            this.dcf = 0.0;
            this.relativedcf = 0.0;
            this.overallBudget = 0.0;
            this.amortisationTime = double.MinValue;
            int breakEvenYear = 0;
            bool incomeFound = false;
            int currencyCol = ds.GetColIndex("Currency");
            CurrencyManager cman = mmanager.CurrencyManager;
            AlfaReference defCur = mmanager.DefaultCurrency.Reference;

            for (int i = startIx; i <= startIx + (endYear - startYear) * 2 && i < ds.Columns.Count; i += 2)
            {
                int year = int.Parse(ds.Columns[i]);
                double overallIncome = 0.0;

                // calculate overall income
                for (int ir = 0; ir < incomeRows.Count; ir++)
                {
                    AlfaDataSetRow row = incomeRows[ir];
                    double val = row.GetReal(i);
                    if (val != double.MinValue)
                    {
                        AlfaReference cur = row.GetRefImageValue(currencyCol).Reference;
                        val = cman.GetEBCValue(cur, val, year);
                        overallIncome = overallIncome + val;
                    }
                }

                // calculate overall cost
                double overallCost = 0.0;
                for (int ir = 0; ir < costRows.Count; ir++)
                {
                    AlfaDataSetRow row = costRows[ir];
                    double val = row.GetReal(i);
                    if (val != double.MinValue)
                    {
                        AlfaReference cur = row.GetRefImageValue(currencyCol).Reference;
                        val = cman.GetEBCValue(cur, val, year);
                        overallCost = overallCost + val;
                    }
                }

                // gross cash flow
                double gcf = overallIncome - overallCost;
                // The tax rate is a percentage: with taxRate 25, a gross cash flow of 200 gives a
                // net cash flow of 150.
                double ncf = (1.0 - this.taxRate / 100.0) * gcf;

                //convert back from ebc
                gcf = cman.GetCurrencyValueFromEBC(defCur, gcf, year);
                ncf = cman.GetCurrencyValueFromEBC(defCur, ncf, year);

                // calculate dcf
                double yearDiff = (i - startIx) / 2; // 2 = number of columns per year
                // Discounts by the cost of capital percentage: with costOfCapital 10, a net 100 at
                // year offset 2 becomes 100 / 1.21 = 82.64. The first year is divided by 1 and so
                // is not discounted.
                double dcf_i = ncf / Math.Pow(1.0 + this.costOfCapital / 100.0, yearDiff);

                // The three summary rows are added together, so finding the gross row is taken to
                // mean the net and discounted rows exist too.
                if (gcfRow != null)
                {
                    gcfRow.Values[i].Set(gcf);
                    ncfRow.Values[i].Set(ncf);
                    dcfRow.Values[i].Set(dcf_i);
                }

                // incomeFound holds back the break-even test until the first year with a non-zero
                // gross cash flow. Without it, leading empty years would show a cumulative DCF of
                // 0 and count as break-even.
                if (gcf != 0.0)
                {
                    incomeFound = true;
                }

                double oldDCF = this.dcf;
                this.dcf = this.dcf + dcf_i;
                // Break-even is the first year in which the cumulative DCF reaches zero or more
                // after cash flow has started. Once breakEvenYear is set, the test is not
                // repeated.
                if (incomeFound == true && breakEvenYear == 0 && this.dcf >= 0.0)
                {
                    // break even point
                    try
                    {
                        // A column name that fails to parse leaves breakEvenYear at 0, so the test
                        // is tried again in the next year.
                        breakEvenYear = int.Parse(ds.Columns[i], CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                    }
                    if (breakEvenYear > 0)
                    {
                        int yearsToBe = breakEvenYear - this.startYear;
                        if (yearsToBe == 0)
                        {
                            this.amortisationTime = 0.0;
                        }
                        else
                        {
                            // Interpolates within the break-even year. Example: cumulative DCF of
                            // -50 before and 30 after a year two years past the start gives 2 + 50
                            // / 80 = 2.625.
                            this.amortisationTime = yearsToBe + (-oldDCF) / (this.dcf - oldDCF);
                        }
                    }
                }
                // The overall budget is the total cost over all years, each year converted back
                // into the default currency.
                this.overallBudget += cman.GetCurrencyValueFromEBC(defCur, overallCost, year);
            }
            // Relative DCF is the DCF as a percentage of the budget: a DCF of 50 on a budget of
            // 200 gives 25. A zero budget yields double.MinValue, which AddPropertyValue shows as
            // an empty cell.
            if (this.overallBudget != 0.0)
            {
                this.relativedcf = this.dcf * 100.0 / this.overallBudget;
            }
            else
            {
                this.relativedcf = double.MinValue;
            }

            // A negative interpolation result is turned into the undefined marker.
            if (this.amortisationTime < 0.0)
            {
                this.amortisationTime = double.MinValue;
            }
        }

        /// <summary>
        /// Appends an empty row and six label rows (tax rate, interest rate, overall budget,
        /// amortisation time, DCF, relative DCF), with the values in column 2. Nothing is added
        /// unless calculated values are enabled, the set has rows and at least three columns, and
        /// the first row's third value is real. The figures come from the last Calculate or
        /// CalculateByValues run.
        /// </summary>
        public void AddReportSummaryRows(AlfaDataSet ds)
        {
            // add specific value row for the report, this is used in BusinessCaseReport
            if (this.bUseCalculatedValues == false)
            {
                return;
            }
            if (ds.Count == 0)
            {
                return;
            }
            if (ds.Columns.Count < 3)
            {
                return;
            }
            int startIx = 2;
            if (ds[0].Values[startIx].Type != AlfaValueType.Real)
            {
                return; // no summary
            }

            ds.AddEmptyRow(); // add an empty row

            AddPropertyValue(ds, SolTr.Translate("Tax Rate") + " (%)", startIx, this.TaxRate);
            AddPropertyValue(ds, SolTr.Translate("Interest Rate") + " (%)", startIx, this.CostOfCapital);

            AddPropertyValue(ds, SolTr.Translate("Overall Budget"), startIx, this.OverallBudget);
            AddPropertyValue(ds, SolTr.Translate("Amortization Time"), startIx, this.AmortisationTime);
            AddPropertyValue(ds, SolTr.Translate("DCF"), startIx, this.DCF);
            AddPropertyValue(ds, SolTr.Translate("Relative DCF"), startIx, this.RelativeDCF);
        }

        /// <summary>
        /// Stores the four results on aRef, with undefined results written as double.MinValue.
        /// RecalculateBCValues calls it inside a transaction after GetInstanceForUpdate.
        /// </summary>
        public void PutValues(AlfaReference aRef)
        {
            if (this.bUseCalculatedValues == false)
            {
                return;
            }
            cntx.PutValue(aRef, "DCF", this.DCF);
            cntx.PutValue(aRef, "OverallBudget", this.OverallBudget);
            cntx.PutValue(aRef, "RelativeDCF", this.RelativeDCF);
            cntx.PutValue(aRef, "AmortisationTime", this.AmortisationTime);
        }

        /// <summary>
        /// Returns an HTML page holding the business case description, a property table and the
        /// read-only year grid. It calls Init with bcRef, replacing the manager's state, then
        /// builds the grid and runs Calculate before the property table reads the results.
        /// </summary>
        public string CreateReport(AlfaReference bcRef)
        {
            Init(bcRef);
            AlfaDataSet values = this.CreatePresentationDataSet(true);
            Calculate(values);

            AlfaDataSet dsDesc = cntx.CreateDataSet("", "");
            dsDesc.Info = new AlfaDataSetInfo();
            dsDesc.Info.ShowRowNumbers = false;
            dsDesc.AddColumn("Description", AlfaValueType.Text, false);
            AlfaDataSetColInfo ci = dsDesc.Info.CreateColInfo(SolTr.Translate("Description"), 0);
            ci.CaptionFont = dsDesc.GetFont(DSStyle.TextFont);
            ci.TextFont = dsDesc.GetFont(DSStyle.TextFont);
            dsDesc.AddEmptyRow()[0].Set(cntx.GetStrValue(bcRef, "Description"));

            AlfaDataSet dsProp = cntx.CreateDataSet("", "");
            dsProp.Caption = SolTr.Translate("Business Case Values");
            dsProp.Info = new AlfaDataSetInfo();
            dsProp.AddColumn("Property", AlfaValueType.String, false);
            dsProp.AddColumn("Value", AlfaValueType.Real, false);
            ci = dsProp.Info.CreateColInfo(SolTr.Translate("Property"), 0, 50);
            ci.CaptionFont = dsProp.GetFont(DSStyle.TextFont);
            ci.TextFont = dsProp.GetFont(DSStyle.TextFont);
            ci = dsProp.Info.CreateColInfo(SolTr.Translate("Value"), 1, 20);
            ci.CaptionFont = dsProp.GetFont(DSStyle.TextFont);
            ci.TextFont = dsProp.GetFont(DSStyle.TextFont);
            // The double overload of AddPropertyValue puts values into column 1 and leaves
            // undefined ones blank.
            if (this.bUseCalculatedValues)
            {
                AddPropertyValue(dsProp, SolTr.Translate("Tax Rate"), this.TaxRate);
                AddPropertyValue(dsProp, SolTr.Translate("Cost of Capital"), this.CostOfCapital);
                AddPropertyValue(dsProp, SolTr.Translate("Overall Budget"), this.OverallBudget);
                AddPropertyValue(dsProp, SolTr.Translate("Amortization Time"), this.AmortisationTime);
                AddPropertyValue(dsProp, SolTr.Translate("DCF"), this.DCF);
                AddPropertyValue(dsProp, SolTr.Translate("Relative DCF"), this.RelativeDCF);
            }

            MemoryStream ms = null;
            try
            {
                PORenderSettings settings = new PORenderSettings();
                AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(cntx.ModelSource, settings);

                ms = new MemoryStream();
                // Text is written as UTF-16 into the memory stream. The StreamReader below detects
                // the encoding from the byte order mark this writer emits, so the string is read
                // back intact.
                TextWriter tw = new StreamWriter(ms, Encoding.Unicode);

                tw.WriteLine("<html>");
                tw.WriteLine("<head>");
                tw.WriteLine("<title>Briritor Export</title>");
                tw.WriteLine(AlfaDataSetHtmlWriter.GetDataSetHeader(cntx.ModelSource));
                tw.WriteLine("</head>");
                tw.WriteLine("");
                tw.WriteLine("<body>");

                writer.WriteTable(tw, dsDesc);
                tw.WriteLine("<br/><br/>");

                writer.WriteTable(tw, dsProp);
                tw.WriteLine("<br/><br/>");

                writer.WriteTable(tw, values);
                tw.WriteLine("<br/><br/>");

                tw.WriteLine("</body>");
                tw.WriteLine("</html>");
                // Flush is needed before rewinding; otherwise text still buffered in the writer
                // would be missing from the stream.
                tw.Flush();

                StreamReader sr = new StreamReader(ms);
                // The position is reset to 0 before the first read, which is early enough because
                // the reader has not consumed anything yet.
                ms.Position = 0;
                string htmlCode = sr.ReadToEnd();
                return htmlCode;
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
                // Fonts held by the description and property data sets are released whether
                // writing succeeded or threw.
                dsDesc.DisposeFonts();
                dsProp.DisposeFonts();
            }
        }

        /// <summary>
        /// Overloads that default to value column 1, used for the report's two-column property
        /// table.
        /// </summary>
        private void AddPropertyValue(AlfaDataSet dsProp, string propName, double aVal)
        {
            AddPropertyValue(dsProp, propName, 1, aVal);
        }

        private void AddPropertyValue(AlfaDataSet dsProp, string propName, int aVal)
        {
            AddPropertyValue(dsProp, propName, 1, aVal);
        }

        /// <summary>
        /// Adds a label row. double.MinValue leaves the value cell empty, so undefined results show
        /// as blank.
        /// </summary>
        private void AddPropertyValue(AlfaDataSet dsProp, string propName, int aValColumn, double aVal)
        {
            AlfaDataSetRow row = dsProp.AddEmptyRow();
            row[0].Set(propName);
            if (aVal != double.MinValue)
            {
                row[aValColumn].Set(aVal);
            }
        }

        /// <summary>
        /// Same as the double overload, with int.MinValue as the empty marker.
        /// </summary>
        private void AddPropertyValue(AlfaDataSet dsProp, string propName, int aValColumn, int aVal)
        {
            AlfaDataSetRow row = dsProp.AddEmptyRow();
            row[0].Set(propName);
            if (aVal != int.MinValue)
            {
                row[aValColumn].Set(aVal);
            }
        }

        /// <summary>
        /// Loads the business case into this instance: tax rate and cost of capital when defined,
        /// fiscal start and end years from StartDate and EndDate, and the default currency from the
        /// owner. It then reads all stored values in that range into dsValues. The MonetaryManager
        /// is reset and limited to this case before ReadValues, so Init must run before the
        /// presentation, calculation and transfer methods.
        /// </summary>
        public void Init(AlfaReference aBCRef)
        {
            this.bcRef = aBCRef;
            double val = cntx.GetRealValue(bcRef, "TaxRate");
            if (val != double.MinValue)
            {
                this.taxRate = val;
            }
            val = cntx.GetRealValue(bcRef, "CostOfCapital");
            if (val != double.MinValue)
            {
                this.costOfCapital = val;
            }
            MonetaryManagerDef def = MonetaryManagerDef.GetDefinition(cntx);            
            // Fiscal years come from the definition's FiscalYearDef, so a year here can differ
            // from the calendar year of the date.
            DateTime startDate = cntx.GetDateTimeValue(bcRef, "StartDate");
            DateTime endDate = cntx.GetDateTimeValue(bcRef, "EndDate");
            this.startYear = def.FiscalYearDef.GetFiscalYear(startDate);
            this.endYear = def.FiscalYearDef.GetFiscalYear(endDate);

            this.mmanager.Reset();
            this.mmanager.StartYear = this.StartYear;
            this.mmanager.EndYear = this.EndYear;
            this.mmanager.Objects.Add(bcRef);
            SetDefaultCurrencyFromObject(bcRef);
            this.dsValues = this.mmanager.ReadValues();
        }

        /// <summary>
        /// Must follow Init, because the comment manager is initialised with bcRef.
        /// </summary>
        public void InitContextCommentManager()
        {
            this.ccm = new ContextCommentManager(this.cntx);
            ccm.Init(bcRef);
        }

        /// <summary>
        /// Returns the project's business case, creating and linking one inside a transaction when
        /// the project has none. A new case starts on the project's start date and spans the
        /// configured period; the default period of 5 ends four years after the start. Tax rate and
        /// cost of capital come from the definition or the defaults. A project without a start date
        /// raises an AlfaSolutionException, even when it already has a business case.
        /// </summary>
        public static AlfaReference GetBusinessCaseObject(IAlfaContext aCntx, AlfaReference aProjectRef)
        {
            if (aProjectRef.IsEmpty)
            {
                return AlfaReference.Empty;
            }

            AlfaReference bcRef = AlfaReference.Empty;
            DateTime bcStartDate = DateTime.MinValue;
            DateTime bcEndDate = DateTime.MinValue;

            DateTime projectStartDate = aCntx.GetDateTimeValue(aProjectRef, "StartDate");
            if (projectStartDate == DateTime.MinValue)
            {
                throw new AlfaSolutionException(SolTr.Translate("The project's start date has not been defined."));
            }
            MonetaryManagerDef def = MonetaryManagerDef.GetDefinition(aCntx);
            int period = def.BusinessCaseDef.Period;
            if (period == int.MinValue)
            {
                period = BusinessCaseManager.DefaultPeriod;
            }
            double taxRate = def.BusinessCaseDef.TaxRate;
            if (taxRate == double.MinValue)
            {
                taxRate = BusinessCaseManager.DefaultTaxRate;
            }
            double capital = def.BusinessCaseDef.CostOfCapital;
            if (capital == double.MinValue)
            {
                capital = BusinessCaseManager.DefaultCostOfCapital;
            }
            bcStartDate = projectStartDate;
            bcEndDate = bcStartDate.AddYears(period - 1);

            bcRef = aCntx.GetRefValue(aProjectRef, "BusinessCase");
            // The flag is only set after all writes have run, and EndTransaction receives it, so a
            // throwing step ends the transaction with false.
            bool bolTransactionSuccessful = false;
            if (bcRef.IsEmpty)
            {
                aCntx.StartTransaction();
                try
                {
                    bcRef = aCntx.CreateInstance("BusinessCase").Reference;
                    aCntx.AddRelation(aProjectRef, "BusinessCase", bcRef);
                    aCntx.AddRelation(bcRef, "Owner", aProjectRef);
                    aCntx.PutValue(bcRef, "StartDate", bcStartDate);
                    aCntx.PutValue(bcRef, "EndDate", bcEndDate);
                    aCntx.PutValue(bcRef, "TaxRate", taxRate);
                    aCntx.PutValue(bcRef, "CostOfCapital", capital);
                    bolTransactionSuccessful = true;
                }
                finally
                {
                    aCntx.EndTransaction(bolTransactionSuccessful);
                }
            }
            else
            {
                // For an existing case only GetActualInstance is called; its dates and rates are
                // not rewritten here.
                aCntx.ModelSource.GetActualInstance(bcRef);
            }
            return bcRef;
        }

        /// <summary>
        /// Maps the AlfaReference of every row that GetAllChildRows gathers under each top-level
        /// row to that row; for duplicate references the first row wins. Presentation rows carry
        /// monetary type references, so the map finds a type's row.
        /// </summary>
        public Hashtable CreateRowHash(AlfaDataSet ds)
        {
            Hashtable hash = new Hashtable();
            AlfaDataSetRowArray childs = new AlfaDataSetRowArray();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                if (row.Parent != null)
                {
                    continue;
                }
                childs.Clear();
                row.GetAllChildRows(childs);
                for (int c = 0; c < childs.Count; c++)
                {
                    AlfaDataSetRow child = childs[c];
                    if (hash[child.Reference] == null)
                    {
                        hash.Add(child.Reference, child);
                    }
                }
            }
            return hash;
        }

        /// <summary>
        /// Recomputes a business case's start and end dates from the project's start date and the
        /// configured period, and adapts stored values in one transaction. With
        /// RetainBusinessCaseValues off, values outside the new fiscal year range are deleted.
        /// Otherwise they are shifted by the change in start year, unless aPrevStartYear is -1; a
        /// previous start year Y and a new start year Y + 2 shift them by 2. The method returns
        /// early when the project, its business case or its start date is missing.
        /// </summary>
        public static void UpdateBusinessCaseObjectPeriod(IAlfaContext aCntx, AlfaReference aPrjRef,
            int aPrevStartYear)
        {
            if (aPrjRef.IsEmpty) // no prj
            {
                return;
            }

            AlfaReference bcRef = aCntx.GetRefValue(aPrjRef, "BusinessCase");
            if (bcRef.IsEmpty) // no bc yet
            {
                return;
            }

            DateTime bcStartDate = aCntx.GetDateTimeValue(aPrjRef, "StartDate");
            if (bcStartDate == DateTime.MinValue)
            {
                return; // Project start date not defined
            }

            MonetaryManagerDef def = MonetaryManagerDef.GetDefinition(aCntx);
            int period = def.BusinessCaseDef.Period;
            if (period == int.MinValue)
            {
                period = BusinessCaseManager.DefaultPeriod;
            }
            DateTime bcEndDate = bcStartDate.AddYears(period - 1);

            int startYear = def.FiscalYearDef.GetFiscalYear(bcStartDate);
            int endYear = def.FiscalYearDef.GetFiscalYear(bcEndDate);

            SolutionOptions opts = SolutionOptionsManager.GetOptions(aCntx);

            bool bolTransactionSuccessful = false;
            aCntx.StartTransaction();
            try
            {
                aCntx.GetInstanceForUpdate(bcRef);

                aCntx.PutValue(bcRef, "StartDate", bcStartDate);
                aCntx.PutValue(bcRef, "EndDate", bcEndDate);

                if (opts.RetainBusinessCaseValues == false)
                {
                    MonetaryManager.DeleteIrrelevantValues(aCntx, bcRef, startYear, endYear);                    
                }
                else if (aPrevStartYear != -1)
                {
                    MonetaryManager.ShiftValuesYear(aCntx, bcRef, startYear - aPrevStartYear);                    
                }

                bolTransactionSuccessful = true;
            }
            finally
            {
                aCntx.EndTransaction(bolTransactionSuccessful);
            }
        }

        /// <summary>
        /// Computes the same results as Calculate straight from dsValues, without a grid. A matrix
        /// with one row per monetary type and one column per year is filled: income types take the
        /// first rows and the union of cost types the rows after them. The first year is the
        /// undiscounted one.
        /// </summary>
        public void CalculateByValues()
        {
            if (this.bUseCalculatedValues == false)
            {
                return;
            }
            if (this.mmanager == null || this.dsValues == null)
            {
                return;
            }

            MonetaryTypeConfig incomeTypes = this.mmanager.GetIncomeTypes(BusinessCaseManager.MonetaryTypeHost);
            MonetaryTypeConfig costTypes = this.mmanager.GetCostTypesUnion(BusinessCaseManager.MonetaryTypeHost);

            // calculate value matrix
            int yearCount = this.endYear - this.startYear + 1;
            int typeCount = 0;

            int startIncome = -1;
            int endIncome = -1;
            int startCost = -1;
            int endCost = -1;

            // Income references take indexes startIncome..endIncome and cost references
            // startCost..endCost in one list, and -1 marks an empty block. Example: 3 income and 4
            // cost types give 0..2 and 3..6.
            AlfaRefArray mtypes = new AlfaRefArray(10);
            AlfaRefArray firstTypes = incomeTypes.GetAllTypeReferences();
            if (firstTypes.Count > 0)
            {
                startIncome = 0;
                for (int i = 0; i < firstTypes.Count; i++)
                {
                    mtypes.Add(firstTypes[i]);
                    typeCount++;
                }
                endIncome = typeCount - 1;
            }
            firstTypes = costTypes.GetAllTypeReferences();
            if (firstTypes.Count > 0)
            {
                startCost = typeCount;
                for (int i = 0; i < firstTypes.Count; i++)
                {
                    mtypes.Add(firstTypes[i]);
                    typeCount++;
                }
                endCost = typeCount - 1;
            }
            if ((typeCount <= 0) || (yearCount <= 0))
            {
                return; // no data
            }

            // initialize values            
            double[,] values = new double[typeCount, yearCount];
            for (int i = 0; i < this.dsValues.Count; i++)
            {
                double val = this.dsValues.GetReal(i, "Value");
                if (val != double.MinValue)
                {
                    AlfaReference mtRef = this.dsValues.GetReference(i, "MonetaryType");
                    // IndexOf returns the first match, so a type listed among both income and cost
                    // types is counted as income only.
                    int mtIx = mtypes.IndexOf(mtRef);
                    if (mtIx != -1)
                    {
                        int yearIx = this.dsValues.GetInt(i, "Year") - startYear;
                        if (yearIx >= 0 && yearIx < yearCount)
                        {
                            // A later value for the same type and year replaces an earlier one
                            // rather than adding to it; values outside the year range are dropped.
                            values[mtIx, yearIx] = val;
                        }
                    }
                }
            }

            // doing the calculation here
            this.dcf = 0.0;
            this.relativedcf = 0.0;
            this.overallBudget = 0.0;
            this.amortisationTime = double.MinValue;
            int breakEvenYear = 0;
            bool incomeFound = false;

            for (int year = 0; year < yearCount; year++)
            {
                // income
                double overallIncome = 0.0;
                if (startIncome != -1)
                {
                    for (int ir = startIncome; ir <= endIncome; ir++)
                    {
                        double val = values[ir, year];
                        if (val != double.MinValue)
                        {
                            overallIncome = overallIncome + val;
                        }
                    }
                }

                // cost
                double overallCost = 0.0;
                if (startCost != -1)
                {
                    for (int ir = startCost; ir <= endCost; ir++)
                    {
                        double val = values[ir, year];
                        if (val != double.MinValue)
                        {
                            overallCost = overallCost + val;
                        }
                    }
                }

                // gross cash flow
                double gcf = overallIncome - overallCost;
                // From here the steps follow Calculate: net cash flow after the tax percentage,
                // discounting by year offset, break-even interpolation and budget totals.
                double ncf = (1.0 - this.taxRate / 100.0) * gcf;

                // calculate dcf
                double yearDiff = year;
                double dcf_i = ncf / Math.Pow(1.0 + this.costOfCapital / 100.0, yearDiff);

                if (gcf != 0.0)
                {
                    incomeFound = true;
                }

                double oldDCF = this.dcf;
                this.dcf = this.dcf + dcf_i;
                if (incomeFound == true && breakEvenYear == 0 && this.dcf >= 0.0)
                {
                    // break even point
                    breakEvenYear = this.startYear + year;
                    if (breakEvenYear > 0)
                    {
                        int yearsToBe = breakEvenYear - this.startYear;
                        if (yearsToBe == 0)
                        {
                            this.amortisationTime = 0.0;
                        }
                        else
                        {
                            this.amortisationTime = yearsToBe + (-oldDCF) / (this.dcf - oldDCF);
                        }
                    }
                }
                this.overallBudget += overallCost;
            }
            if (this.overallBudget != 0.0)
            {
                this.relativedcf = this.dcf * 100.0 / this.overallBudget;
            }
            else
            {
                this.relativedcf = double.MinValue;
            }

            if (this.amortisationTime < 0.0)
            {
                this.amortisationTime = double.MinValue;
            }
        }

        /// <summary>
        /// Rereads the values with the MonetaryManager setup Init left, recomputes them with
        /// CalculateByValues and stores the results on the business case in a transaction. Throws
        /// when Init has not set bcRef.
        /// </summary>
        public void RecalculateBCValues()
        {
            if (this.bUseCalculatedValues == false)
            {
                return;
            }
            if (this.bcRef.IsEmpty || this.mmanager == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("The business case manager has not been initialized."));
            }
            this.dsValues = this.mmanager.ReadValues();
            this.CalculateByValues();

            cntx.StartTransaction();
            bool bolTransactionSuccessful = false;
            try
            {
                cntx.GetInstanceForUpdate(this.bcRef);
                this.PutValues(this.bcRef);
                bolTransactionSuccessful = true;
            }
            finally
            {
                cntx.EndTransaction(bolTransactionSuccessful);
            }
        }

        /// <summary>
        /// Replaces the business case's cost values with the project's resource costs. Existing
        /// values of every cost type are first zeroed. Skill request and resource costs for the
        /// year range are then converted into the default currency and added per type and year.
        /// UpdateMonetaryValues writes everything, and entries still at 0 are stored as empty
        /// values.
        /// </summary>
        public void TransferCostsFromResources(AlfaReference aProjectRef)
        {
            // first create all possible cost type references
            AlfaRefArray costTypes = mmanager.GetCostTypesUnion(BusinessCaseManager.MonetaryTypeHost).CreateAutoConfig().GetAllTypeReferences();
            // Set of string keys of every cost type in the auto config. Only existing values of
            // these types are reset, so income values keep their amounts.
            Hashtable mt_refs = new Hashtable();
            for (int i = 0; i < costTypes.Count; i++)
            {
                string key = costTypes[i].ToString();
                if (mt_refs[key] == null)
                {
                    mt_refs.Add(key, key);
                }
            }

            // set all current bc values to 0
            Hashtable mvHash = new Hashtable();
            if (this.dsValues != null)
            {
                for (int i = 0; i < dsValues.Count; i++)
                {
                    AlfaReference bcValueRef = dsValues[i].Reference;
                    AlfaReference mtRef = dsValues.GetReference(i, "MonetaryType");
                    string key = mtRef.ToString();
                    if (mt_refs[key] == null)
                    {
                        continue;
                    }
                    int year = dsValues.GetInt(i, "Year");
                    // Keys are the type reference string, an underscore and the year, so each type
                    // and year pair maps to one MonetaryValue bound to the first stored value
                    // found for it.
                    key = key + "_" + year.ToString();
                    if (mvHash[key] == null)
                    {
                        MonetaryValue mval = new MonetaryValue();
                        mval.MonetaryCodeId = "";
                        mval.Owner = bcRef;
                        mval.MonetaryUnit = this.monetaryUnit;
                        mval.Year = year;
                        mval.MonetaryType = mtRef;
                        mval.Value = 0.0;
                        mval.Currency = this.mmanager.DefaultCurrency.Reference;
                        mval.Reference = bcValueRef;
                        mvHash.Add(key, mval);
                    }
                }
            }

            // get resource - cost allocation
            AlfaDataSet ds1 = ProjectCostManager.GetSkillRequestCosts(cntx, aProjectRef, this.startYear, this.endYear, costTypes);
            AlfaDataSet ds2 = ProjectCostManager.GetResourceCosts(cntx, aProjectRef, this.startYear, this.endYear, costTypes);
            ds1.AddDataSet(ds2);

            CurrencyManager cman = this.mmanager.CurrencyManager;
            // iterate over resource value list
            for (int i = 0; i < ds1.Count; i++)
            {
                double val = ds1.GetReal(i, "Value");
                if (val != double.MinValue)
                {
                    AlfaReference mtref = ds1.GetReference(i, "MonetaryType");
                    int year = ds1.GetInt(i, "Year");
                    AlfaReference cur = ds1.GetReference(i, "Currency");
                    if (cur.IsEmpty)
                    {
                        cur = this.mmanager.DefaultCurrency.Reference;
                    }
                    else
                    {
                        // Values in another currency are converted for their own year; an empty
                        // currency means the value is taken as already in the default currency.
                        val = cman.ConvertCurrency(cur, this.mmanager.DefaultCurrency.Reference, val, year);
                    }
                    string key = mtref.ToString() + "_" + year.ToString();
                    MonetaryValue mval = (MonetaryValue)mvHash[key];
                    // A type and year without a stored value gets a new MonetaryValue with no
                    // Reference.
                    if (mval == null)
                    {
                        mval = new MonetaryValue();
                        mval.MonetaryCodeId = "";
                        mval.Owner = bcRef;
                        mval.MonetaryUnit = this.monetaryUnit;
                        mval.Year = year;
                        mval.MonetaryType = mtref;
                        mval.Value = 0.0;
                        mval.Currency = this.mmanager.DefaultCurrency.Reference;
                        mvHash.Add(key, mval);
                    }
                    mval.Value += val;
                }
            }
            // update values in context
            UpdateMonetaryValues(mvHash);
        }

        /// <summary>
        /// Replaces all of this business case's values, income and cost, with the sum of the
        /// subordinate projects' business case values. Existing values are first zeroed. A second
        /// MonetaryManager built from the current one is given the year range and the business
        /// cases of projects whose Parent contains aProjectRef. The values it reads are converted
        /// to the default currency and added per type and year.
        /// </summary>
        public void TransferFromSubordinates(AlfaReference aProjectRef)
        {
            AlfaSql sql = new AlfaSql(BusinessCaseManager.MonetaryTypeHost, "BusinessCase", "");
            sql.Where = "Parent Contains " + aProjectRef.ToSqlString();
            AlfaRefArray prjRefs = cntx.GetDataSet(sql).GetColumnRefArray("BusinessCase");

            Hashtable mvHash = new Hashtable();
            if (this.dsValues != null)
            {
                for (int i = 0; i < dsValues.Count; i++)
                {
                    AlfaReference bcValueRef = dsValues[i].Reference;
                    AlfaReference mtRef = dsValues.GetReference(i, "MonetaryType");
                    string key = mtRef.ToString();
                    int year = dsValues.GetInt(i, "Year");
                    key = key + "_" + year.ToString();
                    if (mvHash[key] == null)
                    {
                        MonetaryValue mval = new MonetaryValue();
                        mval.MonetaryCodeId = "";
                        mval.Owner = bcRef;
                        mval.MonetaryUnit = this.monetaryUnit;
                        mval.Year = year;
                        mval.MonetaryType = mtRef;
                        mval.Value = 0.0;
                        mval.Currency = this.mmanager.DefaultCurrency.Reference;
                        mval.Reference = bcValueRef;
                        mvHash.Add(key, mval);
                    }
                }
            }

            if (prjRefs.Count > 0)
            {
                MonetaryManager mm = new MonetaryManager(this.mmanager);
                mm.StartYear = this.startYear;
                mm.EndYear = this.endYear;
                mm.Objects.Add(prjRefs);
                AlfaDataSet sourceDS = mm.ReadValues();
                this.mmanager.ConvertValuesToCurrency(sourceDS, this.mmanager.DefaultCurrency.Reference);

                // add values
                for (int i = 0; i < sourceDS.Count; i++)
                {
                    double val = sourceDS.GetReal(i, "Value");
                    if (val != double.MinValue)
                    {
                        AlfaReference mtref = sourceDS.GetReference(i, "MonetaryType");
                        int year = sourceDS.GetInt(i, "Year");
                        string key = mtref.ToString() + "_" + year.ToString();
                        MonetaryValue mval = (MonetaryValue)mvHash[key];
                        if (mval == null)
                        {
                            mval = new MonetaryValue();
                            mval.MonetaryCodeId = "";
                            mval.Owner = bcRef;
                            mval.MonetaryUnit = this.monetaryUnit;
                            mval.Year = year;
                            mval.MonetaryType = mtref;
                            mval.Value = 0.0;
                            mval.Currency = this.mmanager.DefaultCurrency.Reference;
                            mvHash.Add(key, mval);
                        }
                        mval.Value += val;
                    }
                }
            }
            // save values in context
            UpdateMonetaryValues(mvHash);
        }
        /// <summary>
        /// Writes every collected MonetaryValue in one transaction. A total of exactly 0 is
        /// replaced by double.MinValue before Update, so zeroed entries are stored as empty values
        /// instead of zeros.
        /// </summary>
        protected void UpdateMonetaryValues(Hashtable mvHash)
        {            
            cntx.StartTransaction();
            bool bolTransactionSuccessful = false;
            try
            {
                IDictionaryEnumerator de = mvHash.GetEnumerator();
                while (de.MoveNext())
                {
                    MonetaryValue mval = (MonetaryValue)de.Value;
                    if (mval.Value == 0.0)
                    {
                        mval.Value = double.MinValue;
                    }
                    mval.Update(cntx);
                }
                bolTransactionSuccessful = true;
            }
            finally
            {
                cntx.EndTransaction(bolTransactionSuccessful);
            }
        }

        /// <summary>
        /// Hands edited comments to the comment manager; nothing happens when
        /// InitContextCommentManager was not called.
        /// </summary>
        public void SetCommentsFromDataSet(AlfaDataSet ds)
        {
            if (this.ccm == null)
            {
                return;
            }
            this.ccm.SetCommentsFromDataSet(ds);
        }

        /// <summary>
        /// Copies the listed properties from one business case instance to another, then creates a
        /// BudgetValue owned by the target for every budget value of the source. Throws when either
        /// instance cannot be found. Values the target already had are not removed.
        /// </summary>
        public static void CopyBusinessCase(IAlfaContext aCntx, AlfaReference aFromRef, AlfaReference aToRef)
        {
            AlfaModelSource src = aCntx.ModelSource;
            AlfaInstance fromInst = src.GetActualInstance(new AlfaInstRef(aFromRef));
            if (fromInst == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Source instance not found"));
            }
            AlfaInstance toInst = aCntx.GetInstance(aToRef);
            if (toInst == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Target instance not found"));
            }
            src.CopyInstance(fromInst, toInst,
                "Name,Description,TaxRate,CostOfCapital,DCF,OverallBudget,RelativeDCF,AmortisationTime," +
                "StartDate,EndDate");
            // copy values
            AlfaSql sql = new AlfaSql("BudgetValue", "Value,MonetaryType,MonetaryCodeId,Year,Currency");
            sql.Where = "Owner = " + aFromRef.ToSqlString();
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds) == true)
            {
                return;
            }
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                AlfaDataSetRow row = ds.Rows[i];
                AlfaInstance entry = aCntx.CreateInstance("BudgetValue");
                entry.PutValue("Owner", aToRef);
                // Values[0] to Values[4] follow the column list given to AlfaSql above, so the two
                // must be changed together.
                entry.PutValue("Value", row.Values[0]);
                entry.PutValue("MonetaryType", row.Values[1]);
                entry.PutValue("MonetaryCodeId", row.Values[2]);
                entry.PutValue("Year", row.Values[3]);
                entry.PutValue("Currency", row.Values[4]);
            }
        }
    }
}
