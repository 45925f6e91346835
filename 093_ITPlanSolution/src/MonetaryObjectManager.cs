/*
 * Builds editable cost grids from stored monetary values and writes edited grid cells back to
 * storage. Each instance wraps a MonetaryManager. CreateCostDataSet lays out fixed columns, then
 * one value/reference column pair per year and selected monetary code. It reads values through the
 * manager, optionally unifies or converts their currency, places them into rows found through
 * string hash keys, and can append converted total rows. SetCosts and
 * CreateValueDataSetFromPresentation walk the same grid from the remembered first value column and
 * split each column name into a code id and a year. The year range, code mask and column read-only
 * flags must be set before a grid is built.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution {
    public class MonetaryObjectManager {

        /// <summary>
        /// Context shared with the wrapped MonetaryManager; used for data set creation, reference
        /// lookups, queries and class ids.
        /// </summary>
        protected IAlfaContext cntx;
        protected MonetaryManager mm;
        /// <summary>
        /// Left at the bool default of false by the constructor; only Reset or the NameColumnInfo
        /// setter turn it on. It decides whether CreateEmptyCostDataSet adds a fixed Name column.
        /// </summary>
        protected bool bNameColumnInfo;
        /// <summary>
        /// Per-code column settings (name, caption, read-only flag) taken from
        /// MonetaryColInfoArray.GetDefault. Changed by SetColumnsReadOnly and read when year
        /// columns are laid out and when edited cells are written back.
        /// </summary>
        protected MonetaryColInfoArray colInfo;
        /// <summary>
        /// When true, CreateCostDataSet runs UnifyDataSetCurrency on the values it reads, before
        /// any conversion to ResultCurrency.
        /// </summary>
        protected bool bUnifyCurrency;

        /// <summary>
        /// Int32.MinValue means no start year was set. CreateCostDataSet then leaves the manager's
        /// own StartYear in place, and CreateYearsColumns adds no year columns.
        /// </summary>
        protected int startYear = Int32.MinValue;
        protected int endYear = Int32.MinValue;

        /// <summary>
        /// Index of the first year value column. CreateYearsColumns overwrites it with the column
        /// count at the moment year columns start. SetCosts, CreateValueDataSetFromPresentation and
        /// AddRowToValueHash read it, so they must receive a grid laid out by the latest
        /// CreateYearsColumns call on this instance.
        /// </summary>
        protected int valueIndex = 6;
        protected MonetaryCode monetaryCode = MonetaryCode.All;

        /// <summary>
        /// Target currency for CreateCostDataSet. While it is empty, each object's own currency
        /// becomes the default for that object's rows instead.
        /// </summary>
        AlfaReference resultCurrency = AlfaReference.Empty;

        public MonetaryObjectManager(IAlfaContext aCntx) {
            cntx = aCntx;
            mm = new MonetaryManager(aCntx);
            colInfo = MonetaryColInfoArray.GetDefault();
        }

        /// <summary>
        /// Restores the display and code defaults and resets the wrapped manager. The year range,
        /// UnifyCurrency, ResultCurrency and the column read-only flags are left as they are.
        /// </summary>
        public void Reset() {
            valueIndex = 6;
            bNameColumnInfo = true;
            monetaryCode = MonetaryCode.All;
            mm.Reset();
        }

        public bool UnifyCurrency {
            get { return bUnifyCurrency; }
            set { bUnifyCurrency = value; }
        }

        public void SetDefaultCurrency(AlfaReference aRef) {
            mm.SetDefaultCurrency(aRef);
        }

        public Currency DefaultCurrency {
            get { return mm.DefaultCurrency; }
        }

        public int StartYear { get { return startYear; } set { startYear = value; } }
        public int EndYear { get { return endYear; } set { endYear = value; } }
        public MonetaryManager MonetaryManager { get { return mm; } }
        public bool NameColumnInfo { get { return bNameColumnInfo; } set { bNameColumnInfo = value; } }
        public MonetaryCode MonetaryCode { get { return monetaryCode; } set { monetaryCode = value; } }
        /// <summary>
        /// Setting a non-null reference also makes it the manager's default currency. Setting Empty
        /// stops CreateCostDataSet from converting values, but it does not restore the previous
        /// default.
        /// </summary>
        public AlfaReference ResultCurrency {
            get {
                return resultCurrency;
            }
            set {
                resultCurrency = value;
                if (value != null) {
                    mm.SetDefaultCurrency(value);
                }
            }
        }
        public void SetYearRange(int aStartYear, int anEndYear) {
            startYear = aStartYear;
            endYear = anEndYear;
        }

        public MonetaryTypeConfig GetInvestmentCostTypes(String aClassName) {
            return mm.GetInvestmentCostTypes(aClassName);
        }

        public MonetaryTypeConfig GetMaintenanceCostTypes(String aClassName) {
            return mm.GetMaintenanceCostTypes(aClassName);
        }

        public MonetaryTypeConfig GetIncomeTypes(String aClassName) {
            return mm.GetIncomeTypes(aClassName);
        }

        /// <summary>
        /// Gives every Owner/MonetaryType group a single currency. The first pass records, for each
        /// "owner_type" key, the first non-empty Currency in row order. The second pass converts
        /// the rows whose currency differs. Example: for owner A and type T, the rows are 2023 EUR
        /// 100 and then 2024 USD 50. The key maps to EUR, so the 2024 row is converted from USD to
        /// EUR at the 2024 rate and relabelled EUR.
        /// </summary>
        public void UnifyDataSetCurrency(AlfaDataSet ds) {
            Hashtable tbl = new Hashtable();

            // Groups whose rows all have an empty currency get no entry, so the second pass leaves
            // their rows alone.
            for (int i = 0; i < ds.Count; i++) {
                AlfaReference owner = ds.GetReference(i, "Owner");
                AlfaReference to = ds.GetReference(i, "MonetaryType");
                String key = owner.ToString() + "_" + to.ToString();

                if (!tbl.ContainsKey(key)) {
                    AlfaReference cur = ds.GetReference(i, "Currency");
                    if (!cur.IsEmpty) {
                        tbl[key] = cur;
                    }
                }
            }

            CurrencyManager cm = mm.CurrencyManager;

            // Rows with an empty currency are skipped even when their group has a target currency.
            for (int i = 0; i < ds.Count; i++) {
                AlfaReference owner = ds.GetReference(i, "Owner");
                AlfaReference to = ds.GetReference(i, "MonetaryType");
                String key = owner.ToString() + "_" + to.ToString();

                AlfaReference newCur = tbl[key] as AlfaReference;

                if (newCur != null) {
                    AlfaReference cur = ds.GetReference(i, "Currency");
                    if (!cur.IsEmpty) {
                        if (!cur.Equals(newCur)) {
                            double val = ds.GetReal(i, "Value");
                            int year = ds.GetInt(i, "Year");

                            // Only defined, non-zero values with a known year are converted. Zero
                            // or undefined values keep their original currency label, so
                            // a group can still mix currencies afterwards.
                            if (val != Double.MinValue && val != 0 && year != Int32.MinValue) {
                                val = cm.ConvertCurrency(cur, newCur, val, year);
                                ds.PutValue(i, "Value", val);
                                ds.PutValue(i, "Currency", newCur);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the top header level. There are two 40-wide unnamed headers and, unless compact,
        /// a third translated "Years" header, which CreateYearsColumns later uses as the parent of
        /// the year headers. FixedColCount is set to 1 here, and CreateEmptyCostDataSet overwrites
        /// it.
        /// </summary>
        AlfaDataSet CreateBudgetStyleDataSet(bool bCompact) {
            string funit = mm.MonetaryUnit;

            AlfaDataSet ds = cntx.CreateDataSet("", "");
            ds.Info = new AlfaDataSetInfo();
            ds.Info.FixedColCount = 1;
            AlfaDataSetColInfo cci = ds.Info.CreateColInfo("", -1, 40);
            cci.CaptionAlignment = QuanoLix.HorizontalAlignment.Left;
            cci = ds.Info.CreateColInfo("", -1, 40);
            if (!bCompact) {
                ds.Info.CreateColInfo(SolTr.Translate("Years"), -1);
            }

            return ds;
        }

        /// <summary>
        /// Builds a tree of cost types with no owner and no values. Each root type becomes a top
        /// row and its children become sub rows. mtRowHash receives one entry per type, keyed as
        /// CreateSemObjectCostHashKey(AlfaReference.Empty, type).
        /// </summary>
        public AlfaDataSet CreateMonetaryTypeDataSet(MonetaryTypeConfig aConfig, Hashtable mtRowHash) {
            AlfaDataSet ds = CreateBudgetStyleDataSet(false);
            ds.Info.Columns[1].ShowName = "";

            AlfaDataSetColInfo cci = ds.Info.Columns[0];

            ds.AddColumn("CostType", AlfaValueType.Reference, false);
            ds.AddColumn("CostTypeName", AlfaValueType.String, false);
            cci.CreateColInfo(SolTr.Translate("Cost Type"), ds.GetColIndex("CostTypeName"), 40);

            // All rows get the empty reference as owner, so the hash keys all start with the empty
            // reference's string.
            AlfaReference rnullref = AlfaReference.Empty;

            for (int i = 0; i < aConfig.RootTypes.Count; i++) {
                MonetaryType mt = aConfig.RootTypes[i];

                AlfaDataSetRow row = ds.AddEmptyRow();
                CreateTypeRowStructure(mt, ds, row, rnullref, mtRowHash);
            }
            // The tree depth is counted after all rows exist. One is added to it, matching what
            // CreateCostDataSet does for its trees.
            ds.IsTree = true;
            int levels = ds.EnumerateLevels();
            ds.Info.TreeLevel = levels + 1;

            return ds;
        }

        /// <summary>
        /// Lays out an empty cost grid. Six data columns are added (Name, SemObject, ICTObject,
        /// CostType, CostTypeName, Currency), then the optional Name and Cost Type info columns, an
        /// editable or read-only Currency column, and the year value columns. In compact mode the
        /// info columns hang directly under the top headers. Otherwise an unnamed intermediate
        /// header is inserted under each one.
        /// </summary>
        public AlfaDataSet CreateEmptyCostDataSet(bool bReadOnly, bool bTypeColumn, bool bCompact) {
            AlfaDataSet ds = CreateBudgetStyleDataSet(bCompact);
            AlfaDataSetColInfo cci = ds.Info.Columns[0];

            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("SemObject", AlfaValueType.Reference, false);
            ds.AddColumn("ICTObject", AlfaValueType.Reference, false);
            ds.AddColumn("CostType", AlfaValueType.Reference, false);
            ds.AddColumn("CostTypeName", AlfaValueType.String, false);
            ds.AddColumn("Currency", AlfaValueType.RefImage, false);

            cntx.ModelSource.GuiScheme.CaptionBarFont.CreateFont();

            AlfaDataSetColInfo infoColInfo = null;
            AlfaDataSetColInfo newColInfo = null;
            
            if (bCompact) {
                newColInfo = cci;
            } else {
                newColInfo = cci.CreateColInfo("", -1);
            }
            
            // Counts how many of the Name and Cost Type columns are shown (0 to 2). This count
            // becomes FixedColCount, replacing the value set by CreateBudgetStyleDataSet.
            int nofFixedColumns = 0;
            if (bTypeColumn || bNameColumnInfo) {
                if (bNameColumnInfo) {
                    infoColInfo = newColInfo.CreateColInfo(SolTr.Translate("Name"), 0, 40);
                    nofFixedColumns++;
                }
                if (bTypeColumn) {
                    // The Cost Type column is 20 wide when it sits beside the Name column and 40
                    // wide when it is the only info column.
                    int typeColWidth = 20;
                    // Use only one column for name and type
                    if (!bNameColumnInfo) {
                        typeColWidth = 40;
                    }
                    infoColInfo = newColInfo.CreateColInfo(SolTr.Translate("Cost Type"), ds.GetColIndex("CostTypeName"), typeColWidth);
                    nofFixedColumns++;
                }
            }

            // The Currency column goes under the second top header, separate from the fixed info
            // columns.
            cci = ds.Info.Columns[1];

            if (bCompact) {
                newColInfo = cci;
            } else {
                newColInfo = cci.CreateColInfo("", -1);
            }
            

            // An editable currency cell gets a range built by CreateSymbolsDataSet; a read-only
            // cell gets none.
            infoColInfo = newColInfo.CreateColInfo(SolTr.Translate("Currency"), ds.GetColIndex("Currency"));
            infoColInfo.ReadOnly = bReadOnly;
            if (!bReadOnly) {
                infoColInfo.Range = mm.CurrencyManager.CreateSymbolsDataSet(AlfaReference.Empty);
            }

            ds.Info.FixedColCount = nofFixedColumns;

            CreateYearsColumns(ds, bReadOnly, bCompact);

            return ds;
        }

        /// <summary>
        /// Adds, for each year from startYear to endYear and each selected code among Request,
        /// Budget, Obligation and Current, a Real value column followed by a Reference column. The
        /// value column's caption goes under a per-year header. Example: six columns already exist,
        /// the years are 2024 to 2025, and Request and Budget are selected. Then eight columns are
        /// added at indices 6 to 13, with values at 6, 8, 10 and 12, and valueIndex becomes 6.
        /// </summary>
        void CreateYearsColumns(AlfaDataSet ds, bool bReadOnly, bool bCompact) {
            AlfaDataSetInfo dsInfo = ds.Info;

            // In compact mode each year header is a top-level header. Otherwise it is a child of
            // the third top header created by CreateBudgetStyleDataSet.
            AlfaDataSetColInfo createHeaderColumnInfo(string colName) {
                AlfaDataSetColInfo headerColInfo;
                if (bCompact) {
                    headerColInfo = dsInfo.CreateColInfo(colName, -1);
                } else {
                    headerColInfo = dsInfo.Columns[2].CreateColInfo(colName, -1);
                }
                headerColInfo.CaptionAlignment = QuanoLix.HorizontalAlignment.Center;
                return headerColInfo;
            }

            // valueIndex is taken before any year column is added, so it points at the first value
            // column. The later loops step by two from here.
            valueIndex = ds.Columns.Count;
            int dsIndex = valueIndex;

            string costColumn;
            
            // Does nothing if startYear is after endYear, including when both are still
            // Int32.MinValue.
            for (int i = startYear; i <= endYear; i++) {
                AlfaDataSetColInfo yColInfo = createHeaderColumnInfo(i.ToString());
                
                // A column is read-only if its code is flagged read-only in colInfo or the whole
                // grid is read-only. Only editable columns submit the data set when a value
                // changes.
                if ((monetaryCode & MonetaryCode.Request) != 0) {
                    MonetaryColInfo mci = colInfo[MonetaryCode.Request];
                    costColumn = CreateColumnName(mci, i);
                    bool ro = mci.ReadOnly || bReadOnly;
                    ds.AddColumn(costColumn, AlfaValueType.Real, false);
                    ds.AddColumn(costColumn + "Ref", AlfaValueType.Reference, false);
                    AlfaDataSetColInfo costColInfo = yColInfo.CreateColInfo(mci.Caption, dsIndex, 14, ro);
                    if (!ro) {
                        costColInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                    }
                    // The step of two skips the companion Ref column, which stores the reference
                    // of the stored value record and gets no visible column info.
                    dsIndex += 2;
                }
                if ((monetaryCode & MonetaryCode.Budget) != 0) {
                    MonetaryColInfo mci = colInfo[MonetaryCode.Budget];
                    costColumn = CreateColumnName(mci, i);
                    bool ro = mci.ReadOnly || bReadOnly;
                    ds.AddColumn(costColumn, AlfaValueType.Real, false);
                    ds.AddColumn(costColumn + "Ref", AlfaValueType.Reference, false);
                    AlfaDataSetColInfo costColInfo = yColInfo.CreateColInfo(mci.Caption, dsIndex, 14, ro);
                    if (!ro) {
                        costColInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                    }
                    dsIndex += 2;
                }
                if ((monetaryCode & MonetaryCode.Obligation) != 0) {
                    MonetaryColInfo mci = colInfo[MonetaryCode.Obligation];
                    costColumn = CreateColumnName(mci, i);
                    bool ro = mci.ReadOnly || bReadOnly;
                    ds.AddColumn(costColumn, AlfaValueType.Real, false);
                    ds.AddColumn(costColumn + "Ref", AlfaValueType.Reference, false);
                    AlfaDataSetColInfo costColInfo = yColInfo.CreateColInfo(mci.Caption, dsIndex, 14, ro);
                    if (!ro) {
                        costColInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                    }
                    dsIndex += 2;
                }
                if ((monetaryCode & MonetaryCode.Current) != 0) {
                    MonetaryColInfo mci = colInfo[MonetaryCode.Current];
                    costColumn = CreateColumnName(mci, i);
                    bool ro = mci.ReadOnly || bReadOnly;
                    ds.AddColumn(costColumn, AlfaValueType.Real, false);
                    ds.AddColumn(costColumn + "Ref", AlfaValueType.Reference, false);
                    AlfaDataSetColInfo costColInfo = yColInfo.CreateColInfo(mci.Caption, dsIndex, 14, ro);
                    if (!ro) {
                        costColInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                    }
                    dsIndex += 2;
                }
            }
        }

        /// <summary>
        /// Makes the object's Currency attribute the manager default. A null or empty attribute
        /// leaves the current default unchanged.
        /// </summary>
        public void SetDefaultCurrencyFromObject(AlfaReference anObjRef) {
            AlfaReference curRef = cntx.GetRefValue(anObjRef, "Currency");
            if (!AlfaReference.IsNullOrEmpty(curRef)) {
                mm.SetDefaultCurrency(curRef);
            }
        }

        /// <summary>
        /// Wraps a single object reference in an array and delegates to the array overload.
        /// </summary>
        public AlfaDataSet CreateInvestmentCostDataSet(AlfaReference anObjRef, bool bReadOnly, bool bAllCosts, AlfaReference aTotalCurrency, bool bCostTypeTree, bool bCompact) {
            AlfaRefArray objRefs = new AlfaRefArray(anObjRef);
            return CreateInvestmentCostDataSet(objRefs, bReadOnly, bAllCosts, aTotalCurrency, bCostTypeTree, bCompact);
        }

        /// <summary>
        /// Uses the investment cost types configured for class "Project".
        /// </summary>
        public AlfaDataSet CreateInvestmentCostDataSet(AlfaRefArray objRefs, bool bReadOnly, bool bAllCosts, AlfaReference aTotalCurrency, bool bCostTypeTree, bool bCompact) {
            MonetaryTypeConfig mtConfig = mm.GetInvestmentCostTypes("Project");
            return CreateCostDataSet(objRefs, mtConfig, bReadOnly, bAllCosts, aTotalCurrency, bCostTypeTree, bCompact);
        }

        public AlfaDataSet CreateMaintenanceCostDataSet(AlfaReference anObjRef, bool bReadOnly, bool bAllCosts, AlfaReference aTotalCurrency, bool bCompact) {
            AlfaRefArray objRefs = new AlfaRefArray(anObjRef);
            return CreateMaintenanceCostDataSet(objRefs, bReadOnly, bAllCosts, aTotalCurrency, bCompact);
        }

        /// <summary>
        /// Uses the maintenance cost types configured for class "Project" and always lays them out
        /// flat, without an object-level tree row.
        /// </summary>
        public AlfaDataSet CreateMaintenanceCostDataSet(AlfaRefArray objRefs, bool bReadOnly, bool bAllCosts, AlfaReference aTotalCurrency, bool bCompact) {
            MonetaryTypeConfig mtConfig = mm.GetMaintenanceCostTypes("Project");
            return CreateCostDataSet(objRefs, mtConfig, bReadOnly, bAllCosts, aTotalCurrency, false, bCompact);
        }

        /// <summary>
        /// Builds a filled cost grid. The steps are: lay out the empty grid, read the objects'
        /// values through the manager, optionally unify or convert their currencies, apply cost
        /// allocation, then create rows. When bAllCosts is set, rows are created per object and
        /// cost type and a value lands in exactly one row. Otherwise there is one row per object
        /// and values of every type are added together. Values are then placed by column name and
        /// hash key, and a converted total row is appended if aTotalCurrency resolves to a
        /// currency.
        /// </summary>
        public AlfaDataSet CreateCostDataSet(AlfaRefArray objRefs, MonetaryTypeConfig aConf, bool bReadOnly, bool bAllCosts, AlfaReference aTotalCurrency, bool bCostTypeTree, bool bCompact) {

            AlfaDataSet ds = CreateEmptyCostDataSet(bReadOnly, bAllCosts, bCompact);

            // With no objects the layout comes back without rows or totals.
            if (objRefs.Count == 0) {
                return ds;
            }

            if (bAllCosts) {
                ds.IsTree = true;
            }

            // Object references are taken back from the Name data set, so the rows follow that
            // data set's order and the references match the names read at index j.
            AlfaDataSet objNameDs = cntx.GetDataSet(objRefs, "Name", "");
            objRefs = objNameDs.GetRowsReferences();

            mm.Objects.Set(objRefs);
            // Year bounds are passed to the manager only when set; Int32.MinValue keeps the
            // manager's own range.
            if (startYear != int.MinValue) {
                mm.StartYear = startYear;
            }
            if (endYear != int.MinValue) {
                mm.EndYear = endYear;
            }

            AlfaDataSet costDs = mm.ReadValues();

            if (bUnifyCurrency) {
                UnifyDataSetCurrency(costDs);
            }

            // This conversion runs after unification, so a non-empty ResultCurrency overrides the
            // per-group currencies chosen there.
            if (!resultCurrency.IsEmpty) {
                mm.ConvertValuesToCurrency(costDs, resultCurrency);
            }

            // Cost allocation is applied after currency handling, so it works on values already in
            // their final currency.
            mm.ApplyCostAllocation(costDs);

            Hashtable mtRowHash = new Hashtable();

            // Rows are created per object. mtRowHash maps each key to its row, and when a key
            // repeats the first row registered for it is kept.
            for (int j = 0; j < objNameDs.Count; j++) {
                String name = objNameDs.GetString(j, "Name");
                AlfaReference objRef = objNameDs[j].Reference;
                // Without a result currency, the default currency is switched to each object's own
                // currency before its rows are created. CreateTypeRowStructure then writes that
                // currency into each new row.
                if (resultCurrency.IsEmpty) {
                    SetDefaultCurrencyFromObject(objRef);
                }

                // With bCostTypeTree, each object gets a top row carrying its name, and the type
                // trees become its sub rows. Without it, the root type rows are top rows
                // themselves, and only the first one shows the object name.
                if (bAllCosts) {
                    if (bCostTypeTree) {
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        row.Reference = objRef;
                        ds.SetValue(row, "Name", name);

                        for (int i = 0; i < aConf.RootTypes.Count; i++) {
                            MonetaryType mt = aConf.RootTypes[i];

                            AlfaDataSetRow typeRow = row.CreateSubRow();
                            CreateTypeRowStructure(mt, ds, typeRow, objRef, mtRowHash);
                        }
                    } else {
                        for (int i = 0; i < aConf.RootTypes.Count; i++) {
                            MonetaryType mt = aConf.RootTypes[i];

                            AlfaDataSetRow row = ds.AddEmptyRow();
                            if (i == 0) {
                                ds.SetValue(row, "Name", name);
                            }
                            CreateTypeRowStructure(mt, ds, row, objRef, mtRowHash);
                        }
                    }
                } else {
                    // In summary mode the single row is keyed by the object reference string
                    // alone. The values placed later are summed into it whatever their cost type.
                    AlfaDataSetRow row = ds.AddEmptyRow(objRef);
                    ds.SetValue(row, "Name", name);
                    ds.SetValue(row, "Currency", DefaultCurrency.RefImage);
                    String rowHashKey = objRef.ToString();
                    if (mtRowHash[rowHashKey] == null) {
                        mtRowHash.Add(rowHashKey, row);
                    }
                }
            }

            // For editable tree grids, writable end columns get a cell info through
            // CreateCellInfo(colIndex, true) on every row whose cost type GetAllReadOnlyCostTypes
            // lists for that row's object.
            if (!bReadOnly & bAllCosts) {
                AlfaDataSetColInfoArray endCols = ds.Info.GetEndColumns();

                AlfaIntArray writableCols = new AlfaIntArray();

                for (int j = 0; j < endCols.Count; j++) {
                    if (!endCols[j].ReadOnly) {
                        writableCols.Add(endCols[j].ColIndex);
                    }
                }

                if (writableCols.Count > 0) {
                    for (int j = 0; j < objNameDs.Count; j++) {
                        AlfaReference objRef = objNameDs[j].Reference;
                        ArrayList roTypes = mm.GetAllReadOnlyCostTypes(objRef);

                        foreach (AlfaReference monType in roTypes) {
                            String intHashKey = CreateSemObjectCostHashKey(objRef, monType);
                            if (mtRowHash[intHashKey] is AlfaDataSetRow row) {
                                foreach (int colIndex in writableCols) {
                                    row.CreateCellInfo(colIndex, true);
                                }
                            }
                        }
                    }
                }
            }


            // Records with no Year or no Value (MinValue) are skipped. So are records whose code
            // and year have no column, such as an unselected code or a year outside the range.
            for (int i = 0; i < costDs.Count; i++) {
                AlfaReference owner = costDs[i].Reference;

                int costYear = costDs.GetInt(i, "Year");
                if (costYear != int.MinValue) {
                    double costVal = costDs.GetReal(i, "Value");
                    if (costVal != double.MinValue) {
                        AlfaReference curRef = costDs.GetReference(i, "Currency");

                        // An empty record currency falls back to the default currency. A currency
                        // FindCurrency cannot resolve leaves cur null, and the row's currency cell
                        // is then not changed.
                        Currency cur = mm.DefaultCurrency;
                        if (!curRef.IsEmpty) {
                            cur = mm.CurrencyManager.FindCurrency(curRef);
                        }

                        AlfaReference objRef = costDs.GetReference(i, "Owner");
                        AlfaReference monType = costDs.GetReference(i, "MonetaryType");
                        String monCodeId = costDs.GetString(i, "MonetaryCodeId");

                        int colIndex = GetColumnIndex(ds, monCodeId, costYear);

                        if (colIndex != -1) {
                            // In tree mode the value overwrites the cell, and the next column
                            // receives the value record's own reference, which SetCosts later uses
                            // when writing back. If several records map to the same cell, the last
                            // one wins.
                            if (bAllCosts) {
                                String intHashKey = CreateSemObjectCostHashKey(objRef, monType);
                                AlfaDataSetRow row = (AlfaDataSetRow)mtRowHash[intHashKey];
                                if (row != null) {
                                    row[colIndex].Set(costVal);
                                    row[colIndex + 1].Set(owner);
                                    if (cur != null) {
                                        ds.SetValue(row, "Currency", cur.RefImage);
                                    }
                                }
                            } else {
                                String rowHashKey = objRef.ToString();
                                AlfaDataSetRow row = (AlfaDataSetRow)mtRowHash[rowHashKey];
                                if (row != null) {
                                    // In summary mode values accumulate. For example, records of
                                    // 100 and 50 for the same object, code and year end up as 150
                                    // in that column. The row's currency becomes that of the last
                                    // record placed.
                                    AlfaRealValue rVal = (AlfaRealValue)row[colIndex];
                                    if (!rVal.Defined()) {
                                        rVal.Set(costVal);
                                    } else {
                                        rVal.Datum = rVal.Datum + costVal;
                                    }
                                    if (cur != null) {
                                        ds.SetValue(row, "Currency", cur.RefImage);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The total rows are added only when the grid has rows and aTotalCurrency resolves to
            // a known currency.
            if (ds.Count > 0 && !aTotalCurrency.IsEmpty) {
                Currency targetCur = mm.CurrencyManager.FindCurrency(aTotalCurrency);
                if (targetCur != null) {
                    AddTotalSumRows(ds, targetCur);
                }
            }

            // The tree depth is counted after the total rows are added, so it covers every row.
            if (bAllCosts) {
                int levels = ds.EnumerateLevels();
                ds.Info.TreeLevel = levels + 1;
            }

            return ds;
        }

        /// <summary>
        /// Builds the column name from the code's configured Name and the year.
        /// </summary>
        internal string CreateColumnName(MonetaryColInfo bcColInfo, int aCostYear) {
            return CreateColumnName(bcColInfo.Name, aCostYear);
        }

        public String CreateColumnName(MonetaryCode aMonetaryCode, int aCostYear) {
            MonetaryColInfo bcColInfo = colInfo[aMonetaryCode];
            return CreateColumnName(bcColInfo, aCostYear);
        }

        /// <summary>
        /// Returns -1 for a null data set or when no column has that name.
        /// </summary>
        public int GetColumnIndex(AlfaDataSet ds, String aMonetaryCodeId, int aCostYear) {
            if (ds == null) {
                return -1;
            }
            String columnName = CreateColumnName(aMonetaryCodeId, aCostYear);
            return ds.Columns.IndexOf(columnName);
        }

        /// <summary>
        /// Column names have the form "codeId_year", with the year formatted invariantly; for
        /// example "Request" and 2024 give "Request_2024". SetCosts and GetYearFromString split on
        /// '_' and expect exactly two parts.
        /// </summary>
        public static String CreateColumnName(String aMonetaryCodeId, int aCostYear) {
            String newColumnName = aMonetaryCodeId;
            return newColumnName + "_" + aCostYear.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Relies on the reference's string form. For example, column "Request_2024" and type T
        /// give "Request_2024_" followed by T's string.
        /// </summary>
        public static string CreateCostHashKey(string aColumnName, AlfaReference aCostType) {
            return aColumnName + "_" + aCostType;
        }

        /// <summary>
        /// Row key for a cost type row: object string, "_", type string. CreateTypeRowStructure
        /// registers rows under this key and CreateCostDataSet looks them up with it.
        /// </summary>
        public static string CreateSemObjectCostHashKey(AlfaReference anObjRef, AlfaReference aCostType) {
            return anObjRef.ToString() + "_" + aCostType.ToString();
        }

        public static string CreateCostHashKey(String aMonetaryCodeId, int aCostYear, AlfaReference aCostType) {
            String colName = CreateColumnName(aMonetaryCodeId, aCostYear);
            return CreateCostHashKey(colName, aCostType);
        }

        /// <summary>
        /// Builds "object_codeId_year_type". This matches the key AddRowToValueHash builds from the
        /// column name when that column was named by CreateColumnName(codeId, year), which lets
        /// AddHashValue find the cell.
        /// </summary>
        public static string CreateSemObjectCostHashKey(AlfaReference aSemObject, string aMonetaryCodeId, int aCostYear, AlfaReference aCostType) {
            String colHashKey = CreateCostHashKey(aMonetaryCodeId, aCostYear, aCostType);
            return CreateSemObjectCostHashKey(aSemObject, colHashKey);
        }

        public static string CreateSemObjectCostHashKey(AlfaReference aSemObject, String aColumnName, AlfaReference aCostType) {
            String colHashKey = CreateCostHashKey(aColumnName, aCostType);
            return CreateSemObjectCostHashKey(aSemObject, colHashKey);
        }

        public static string CreateSemObjectCostHashKey(AlfaReference aSemObject, String aCostHashKey) {
            return aSemObject.ToString() + "_" + aCostHashKey;
        }

        public string CreateCostHashKey(MonetaryCode aMonetaryCode, int aCostYear, AlfaReference aCostType) {
            String colName = CreateColumnName(aMonetaryCode, aCostYear);
            return CreateCostHashKey(colName, aCostType);
        }

        /// <summary>
        /// Only the codes present in the mask are changed; the others keep their current flag.
        /// </summary>
        public void SetColumnsReadOnly(MonetaryCode aMonetaryCode, bool bReadOnly) {
            if ((aMonetaryCode & MonetaryCode.Request) != 0) {
                colInfo[MonetaryCode.Request].ReadOnly = bReadOnly;
            }
            if ((aMonetaryCode & MonetaryCode.Budget) != 0) {
                colInfo[MonetaryCode.Budget].ReadOnly = bReadOnly;
            }
            if ((aMonetaryCode & MonetaryCode.Obligation) != 0) {
                colInfo[MonetaryCode.Obligation].ReadOnly = bReadOnly;
            }
            if ((aMonetaryCode & MonetaryCode.Current) != 0) {
                colInfo[MonetaryCode.Current].ReadOnly = bReadOnly;
            }
            if ((aMonetaryCode & MonetaryCode.Forecast) != 0) {
                colInfo[MonetaryCode.Forecast].ReadOnly = bReadOnly;
            }
        }

        /// <summary>
        /// This overload sets the Forecast code editable (false).
        /// </summary>
        public void SetColumnsReadOnly(bool bRequest, bool bBudget, bool bObligation, bool bCurrent) {
            SetColumnsReadOnly(bRequest, bBudget, bObligation, bCurrent, false);
        }

        /// <summary>
        /// All five code flags are overwritten at once.
        /// </summary>
        public void SetColumnsReadOnly(bool bRequest, bool bBudget, bool bObligation, bool bCurrent, bool bForecast) {
            colInfo[MonetaryCode.Request].ReadOnly = bRequest;
            colInfo[MonetaryCode.Budget].ReadOnly = bBudget;
            colInfo[MonetaryCode.Obligation].ReadOnly = bObligation;
            colInfo[MonetaryCode.Current].ReadOnly = bCurrent;
            colInfo[MonetaryCode.Forecast].ReadOnly = bForecast;
        }

        public void SetCosts(AlfaDataSet dsCosts) {
            SetCosts(dsCosts, true);
        }

        /// <summary>
        /// Writes grid values back through MonetaryValue.Update. Only rows reached from top-level
        /// rows through GetAllChildRows are considered. When bCheckChangedRow is true, only rows
        /// marked Changed are written, and rows with an empty reference are skipped. One
        /// MonetaryValue is reused, and every field it needs is reassigned before each Update.
        /// </summary>
        public void SetCosts(AlfaDataSet dsCosts, bool bCheckChangedRow) {
            // An empty grid returns at once.
            if (dsCosts.Count == 0) {
                return;
            }

            AlfaStrArray mcAr = new AlfaStrArray(2);

            MonetaryValue mv = new MonetaryValue();

            int costTypeIndex = dsCosts.GetColIndex("CostType");
            int currencyIndex = dsCosts.GetColIndex("Currency");

            for (int rowIndex = 0; rowIndex < dsCosts.Count; rowIndex++) {
                AlfaDataSetRow sRow = dsCosts[rowIndex];

                if (sRow.Parent == null) {
                    AlfaDataSetRowArray bRowAr = new AlfaDataSetRowArray();
                    sRow.GetAllChildRows(bRowAr);

                    for (int bRowIndex = 0; bRowIndex < bRowAr.Count; bRowIndex++) {
                        AlfaDataSetRow bRow = bRowAr[bRowIndex];

                        if (!bCheckChangedRow || bRow.Changed) {
                            AlfaReference ownerRef = bRow.Reference;

                            if (!ownerRef.IsEmpty) {
                                mv.Owner = ownerRef;
                                mv.MonetaryUnit = mm.MonetaryUnit;


                                AlfaRefImage curImg = bRow.GetRefImageValue(currencyIndex);
                                mv.Currency = curImg.Reference;
                                mv.MonetaryType = bRow.GetReference(costTypeIndex);

                                // Starts at valueIndex and steps by two, so only value columns are
                                // visited and the Ref column is read at colIndex + 1.
                                for (int colIndex = valueIndex; colIndex < dsCosts.Columns.Count; colIndex += 2) {
                                    string colName = dsCosts.Columns[colIndex];

                                    // A name that does not split into exactly two parts is
                                    // skipped, and so is a year part that does not parse, via
                                    // continue. The split code id is checked against the read-only
                                    // flags.
                                    mcAr.Set(colName, '_');

                                    if (mcAr.Count == 2) {
                                        string monCodeId = mcAr[0];
                                        if (!(colInfo.IsReadOnly(monCodeId))) {
                                            int year = -1;
                                            try {
                                                year = int.Parse(mcAr[1], CultureInfo.InvariantCulture);
                                            } catch (Exception) {
                                                continue;
                                            }

                                            int monCodeIndex = colIndex;
                                            double value = bRow.GetReal(monCodeIndex);

                                            AlfaReference reference = bRow.GetReference(monCodeIndex + 1);
                                            mv.MonetaryCodeId = monCodeId;
                                            mv.Year = year;
                                            mv.Value = value;
                                            mv.Reference = reference;
                                            // The reference held by mv after Update is stored in
                                            // the Ref column, so the row carries the stored
                                            // record's reference.
                                            mv.Update(cntx);
                                            bRow[monCodeIndex + 1].Set(mv.Reference);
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
        /// Returns the year part of a "codeId_year" name. For example, "Budget_2024" gives 2024,
        /// while "Name", or any name whose second part does not parse as an integer, gives
        /// int.MinValue.
        /// </summary>
        public static int GetYearFromString(String aStr) {
            AlfaStrArray sa = new AlfaStrArray(2);
            sa.Set(aStr, '_');
            if (sa.Count != 2) {
                return int.MinValue;
            }
            try {
                return int.Parse(sa[1], CultureInfo.InvariantCulture);
            } catch (Exception) {
                return int.MinValue;
            }
        }

        /// <summary>
        /// Converts a grid into a value data set without storing anything. It walks the same rows
        /// and columns as SetCosts but ignores the Changed flag and skips undefined values
        /// (double.MinValue). Each remaining cell becomes one row, added through AddValueRow.
        /// </summary>
        public AlfaDataSet CreateValueDataSetFromPresentation(AlfaDataSet dsCosts) {
            AlfaDataSet dsVal = MonetaryManager.CreateValueDataSet(cntx);

            AlfaStrArray mcAr = new AlfaStrArray(2);

            MonetaryValue mv = new MonetaryValue();

            int costTypeIndex = dsCosts.GetColIndex("CostType");
            int currencyIndex = dsCosts.GetColIndex("Currency");

            for (int rowIndex = 0; rowIndex < dsCosts.Count; rowIndex++) {
                AlfaDataSetRow sRow = dsCosts[rowIndex];

                if (sRow.Parent == null) {
                    AlfaDataSetRowArray bRowAr = new AlfaDataSetRowArray();
                    sRow.GetAllChildRows(bRowAr);

                    for (int bRowIndex = 0; bRowIndex < bRowAr.Count; bRowIndex++) {
                        AlfaDataSetRow bRow = bRowAr[bRowIndex];
                        AlfaReference ownerRef = bRow.Reference;

                        if (!ownerRef.IsEmpty) {
                            mv.Owner = ownerRef;
                            mv.MonetaryUnit = mm.MonetaryUnit;

                            mv.Currency = bRow.GetRefImageValue(currencyIndex).Reference;
                            mv.MonetaryType = bRow.GetReference(costTypeIndex);

                            for (int colIndex = valueIndex; colIndex < dsCosts.Columns.Count; colIndex += 2) {
                                string colName = dsCosts.Columns[colIndex];

                                mcAr.Set(colName, '_');

                                if (mcAr.Count == 2) {
                                    string monCodeId = mcAr[0];
                                    if (!(colInfo.IsReadOnly(monCodeId))) {
                                        int year = -1;
                                        try {
                                            year = int.Parse(mcAr[1], CultureInfo.InvariantCulture);
                                        } catch (Exception) {
                                            continue;
                                        }

                                        int monCodeIndex = colIndex;
                                        double value = bRow.GetReal(monCodeIndex);

                                        if (value != double.MinValue) {
                                            AlfaReference reference = bRow.GetReference(monCodeIndex + 1);
                                            mv.MonetaryCodeId = monCodeId;
                                            mv.Year = year;
                                            mv.Value = value;
                                            mv.Reference = reference;
                                            mv.AddValueRow(dsVal);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return dsVal;
        }

        /// <summary>
        /// Appends two rows. Both get cell infos, with the column's colors, on every writable end
        /// column. The last row gets "Total" as its cost type name and aTargetCur as its currency,
        /// and receives the converted sums. The sum row's Currency cell is given an empty string
        /// range.
        /// </summary>
        protected void AddTotalSumRows(AlfaDataSet dsCosts, Currency aTargetCur) {
            AlfaDataSetRow rowSum = dsCosts.AddEmptyRow();
            AlfaDataSetRow rowTotal = dsCosts.AddEmptyRow();

            // Only end columns that are not read-only get cell infos in the two new rows.
            AlfaDataSetColInfoArray ciAr = dsCosts.Info.GetEndColumns();

            for (int i = 0; i < ciAr.Count; i++) {
                AlfaDataSetColInfo ci = ciAr[i];
                if (!ci.ReadOnly) {
                    AlfaDataSetCellInfo totalSumCell = rowSum.CreateCellInfo(ci.ColIndex, true);
                    totalSumCell.FgColor = ci.FgColor;
                    totalSumCell.BgColor = ci.BgColor;

                    // aggregating currencies results in strange behaviour on result presentation
                    if ("Currency" == dsCosts.Columns[ci.ColIndex]) {
                        // The empty string range leaves the sum row's currency cell with no values
                        // to choose from.
                        totalSumCell.Range = cntx.CreateStringDataSet(Enumerable.Empty<string>(), false, true, false);
                    }

                    AlfaDataSetCellInfo totalTotalCell = rowTotal.CreateCellInfo(ci.ColIndex, true);
                    totalTotalCell.FgColor = ci.FgColor;
                    totalTotalCell.BgColor = ci.BgColor;
                }
            }

            if (dsCosts.GetColIndex("CostTypeName") != -1) {
                dsCosts.PutValue(dsCosts.Count - 1, "CostTypeName", SolTr.Translate("Total"));
            }

            dsCosts.PutValue(dsCosts.Count - 1, "Currency", aTargetCur.RefImage);

            // Count - 2 leaves out the two rows just added, so the total does not include itself.
            for (int i = 0; i < dsCosts.Count - 2; i++) {
                AlfaDataSetRow sRow = dsCosts[i];
                CalculateSumRow(dsCosts, sRow, rowTotal, aTargetCur);
            }

            // Sorting is switched off for the grid once the total rows are at its end.
            dsCosts.IsSortable = false;
        }

        /// <summary>
        /// Adds each defined Real cell of aRow to the matching cell of aSumRow, converted from the
        /// row's currency to the target at that column's year. Columns whose names yield no year
        /// are skipped. Sub rows are added recursively, so a top row brings its whole subtree into
        /// the sum.
        /// </summary>
        protected void CalculateSumRow(AlfaDataSet ds, AlfaDataSetRow aRow, AlfaDataSetRow aSumRow, Currency aTargetCur) {
            int ci = ds.GetColIndex("Currency");
            AlfaReference sourceCur = aRow.GetRefImageValue(ci).Reference;

            AlfaStrArray monCodeYearArr = new AlfaStrArray(2);

            CurrencyManager cm = mm.CurrencyManager;

            for (int i = 0; i < aRow.Values.Count; i++) {
                AlfaValue val = aRow.Values[i];
                if (val.Type == AlfaValueType.Real && val.Defined()) {
                    double dVal = ((AlfaRealValue)val).Datum;
                    // The year comes from the column name. Real columns such as the lifecycle
                    // grid's bare year names do not split into two parts, so they are not summed.
                    int year = GetYearFromString(ds.Columns[i]);
                    if (year != Int32.MinValue) {
                        dVal = cm.ConvertCurrency(sourceCur, aTargetCur.Reference, dVal, year);

                        // The first contribution sets an undefined sum cell; later ones add to it.
                        AlfaValue sumVal = aSumRow.Values[i];
                        if (sumVal.Defined()) {
                            ((AlfaRealValue)sumVal).Datum += dVal;
                        } else {
                            sumVal.Set(dVal);
                        }
                    }


                }
            }

            if (aRow.Rows != null) {
                for (int i = 0; i < aRow.Rows.Count; i++) {
                    AlfaDataSetRow chRow = aRow.Rows[i];
                    CalculateSumRow(ds, chRow, aSumRow, aTargetCur);
                }
            }
        }

        /// <summary>
        /// Maps code flags to stored code ids, joined by commas in a fixed order. For example,
        /// Request with Obligation gives "Request,Obligation", and Budget maps to "Commited". Only
        /// these four flags are mapped, so a mask holding none of them gives "".
        /// </summary>
        protected string ToMonetaryCodeIds(MonetaryCode aCode) {
            string csMonetaryCodeIds = "";
            if ((aCode & MonetaryCode.Request) != 0) {
                csMonetaryCodeIds += "Request";
            }
            if ((aCode & MonetaryCode.Budget) != 0) {
                if (csMonetaryCodeIds != "") {
                    csMonetaryCodeIds += ",";
                }
                csMonetaryCodeIds += "Commited";
            }
            if ((aCode & MonetaryCode.Obligation) != 0) {
                if (csMonetaryCodeIds != "") {
                    csMonetaryCodeIds += ",";
                }
                csMonetaryCodeIds += "Obligation";
            }
            if ((aCode & MonetaryCode.Current) != 0) {
                if (csMonetaryCodeIds != "") {
                    csMonetaryCodeIds += ",";
                }
                csMonetaryCodeIds += "Current";
            }
            return csMonetaryCodeIds;
        }

        /// <summary>
        /// Fills aRow for one cost type under the owner aPrjRef and registers it in mtRowHash. It
        /// then creates a sub row for each child type and recurses, giving a row tree that mirrors
        /// the type tree.
        /// </summary>
        public void CreateTypeRowStructure(MonetaryType aMonType, AlfaDataSet dsCosts, AlfaDataSetRow aRow, AlfaReference aPrjRef, Hashtable mtRowHash) {
            aRow.Reference = aPrjRef;
            dsCosts.SetValue(aRow, "CostTypeName", aMonType.Name);
            dsCosts.SetValue(aRow, "CostType", aMonType.Reference);
            dsCosts.SetValue(aRow, "Currency", mm.DefaultCurrency.RefImage);
            // An existing entry is kept, so if the same type is reached twice the first row stays
            // registered.
            string rowHashKey = CreateSemObjectCostHashKey(aPrjRef, aMonType.Reference);
            if (mtRowHash[rowHashKey] == null) {
                mtRowHash.Add(rowHashKey, aRow);
            }

            for (int i = 0; i < aMonType.Children.Count; i++) {
                MonetaryType chMt = aMonType.Children[i];
                AlfaDataSetRow subRow = aRow.CreateSubRow();
                CreateTypeRowStructure(chMt, dsCosts, subRow, aPrjRef, mtRowHash);
            }
        }

        /// <summary>
        /// Builds the same row tree as CreateTypeRowStructure. Instead of registering rows, it
        /// registers each row's value cells in sumValueHash, so that AddHashValue can accumulate
        /// into them later.
        /// </summary>
        public void CreateRowStructureWithValueHash(MonetaryType aMonType, AlfaDataSet dsCosts, AlfaDataSetRow aRow, AlfaReference aPrjRef, Hashtable sumValueHash) {
            aRow.Reference = aPrjRef;
            dsCosts.SetValue(aRow, "CostTypeName", aMonType.Name);
            dsCosts.SetValue(aRow, "CostType", aMonType.Reference);
            dsCosts.SetValue(aRow, "Currency", mm.DefaultCurrency.RefImage);
            AddRowToValueHash(aMonType.Reference, dsCosts, aRow, aPrjRef, sumValueHash);

            for (int i = 0; i < aMonType.Children.Count; i++) {
                MonetaryType chMt = aMonType.Children[i];
                AlfaDataSetRow subRow = aRow.CreateSubRow();
                CreateRowStructureWithValueHash(chMt, dsCosts, subRow, aPrjRef, sumValueHash);
            }
        }

        /// <summary>
        /// Walks the value columns from valueIndex in steps of two and registers each AlfaRealValue
        /// under "object_columnName_type". When a key repeats, the first cell registered is kept.
        /// </summary>
        public void AddRowToValueHash(AlfaReference aMonTypeRef, AlfaDataSet dsCosts, AlfaDataSetRow aRow, AlfaReference aPrjRef, Hashtable sumValueHash) {
            for (int i = valueIndex; i < aRow.Values.Count; i += 2) {
                if (aRow.Values[i] is AlfaRealValue realVal) {
                    string intHashKey = CreateSemObjectCostHashKey(aPrjRef, dsCosts.Columns[i], aMonTypeRef);
                    if (sumValueHash[intHashKey] == null) {
                        sumValueHash.Add(intHashKey, realVal);
                    }
                }
            }
        }

        /// <summary>
        /// Adds aValue to the registered cell: an undefined cell is set and a defined one is
        /// increased. A key with no registered cell is ignored, so values for unregistered owners,
        /// types or columns are dropped.
        /// </summary>
        public void AddHashValue(Hashtable aValueHash, AlfaReference aValueOwner, String aMonCodeId, int anYear, AlfaReference aMonetaryType, double aValue) {
            String intHashKey = CreateSemObjectCostHashKey(aValueOwner, aMonCodeId, anYear, aMonetaryType);
            AlfaRealValue reals = (AlfaRealValue)aValueHash[intHashKey];
            if (reals != null) {
                if (!reals.Defined()) {
                    reals.Set(aValue);
                } else {
                    reals.Datum += aValue;
                }
            }
        }

        /// <summary>
        /// Builds a five-row lifecycle table (project costs, running costs, an empty spacer,
        /// aggregated costs and cumulative costs) with one column per year, all in the default
        /// currency. Years before the current fiscal year use "Current" values, the fiscal year
        /// itself uses "Commited", and later years use "Request".
        /// </summary>
        public AlfaDataSet GetICTObjectLifecycleCosts(AlfaReference anObjRef, AlfaRefArray costTypeRefs, int iStartYear, int iEndYear) {
            // The split point is the fiscal year containing today, so the same call can give
            // different tables on different days.
            int fiscalStartYear = MonetaryManagerDef.GetDefinition(cntx).GetFiscalYear(DateTime.Today);
            mm.Reset();
            MonetaryTypeConfig investConf = mm.GetInvestmentCostTypes("Project");
            MonetaryTypeConfig maintConf = mm.GetMaintenanceCostTypes("Project");

            // Only the requested cost types are kept, split into investment and maintenance types
            // using the "Project" configurations.
            AlfaRefArray invCostTypeRefs = investConf.GetAllTypeReferences();
            AlfaRefArray mainCostTypeRefs = maintConf.GetAllTypeReferences();
            invCostTypeRefs = invCostTypeRefs.Intersection(costTypeRefs);
            mainCostTypeRefs = mainCostTypeRefs.Intersection(costTypeRefs);

            AlfaRefArray monTypeRefs = invCostTypeRefs.Union(mainCostTypeRefs);

            AlfaDataSet ds = cntx.CreateDataSet("", "");

            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("Currency", AlfaValueType.String, false);

            // Year columns are named by the bare year and placed under one unnamed header. The top
            // header caption shows the default currency symbol.
            for (int i = iStartYear; i <= iEndYear; i++) {
                ds.AddColumn(i.ToString(CultureInfo.InvariantCulture), AlfaValueType.Real, false);
            }

            ds.Info = new AlfaDataSetInfo();

            String fdsStr = SolTr.Translate("Currency values in {0}");
            String currency = mm.DefaultCurrency.Symbol;

            AlfaDataSetColInfo topCi = ds.Info.CreateColInfo(String.Format(fdsStr, currency), -1, 40);
            topCi.Height = 1;

            topCi.CaptionAlignment = QuanoLix.HorizontalAlignment.Left;
            int firstColIndex = 0;
            topCi.CreateColInfo(SolTr.Translate("Cost Name"), firstColIndex++, 20);

            // empty column, every row has just one entry
            ds.Info.CreateColInfo("", -1).CreateColInfo(SolTr.Translate("Currency"), firstColIndex++);
            AlfaDataSetColInfo yrsCi = ds.Info.CreateColInfo("", -1);

            for (int i = iStartYear; i <= iEndYear; i++) {
                yrsCi.CreateColInfo(i.ToString(CultureInfo.InvariantCulture), firstColIndex++, 15);
            }

            // Collects the object, its related objects and the projects whose PrimaryObject
            // contains any of them.
            AlfaRefArray objRefs = ICTObjectManager.GetObjects(cntx, new AlfaRefArray(anObjRef), true);
            objRefs.Adjoin(anObjRef);

            AlfaSql projQuerry = new AlfaSql("Project", "", "");
            projQuerry.Where = "PrimaryObject ContainsOR " + objRefs.ToSqlString();
            AlfaRefArray projRefs = cntx.GetDataSet(projQuerry).GetRowsReferences();
            projRefs.Adjoin(objRefs);

            RefHashArray projSemObjRefs = new RefHashArray();
            RefHashArray allSemObjRefs = new RefHashArray();

            // Objects of class "Project" feed the project cost row. All other collected objects
            // feed the running cost row.
            int projClassId = cntx.GetClassId("Project");
            AlfaRefArray projectOnlyRefs = projRefs.GetArrayIfClass(projClassId, true);
            projRefs.RemoveIfClass(projClassId, true);
            allSemObjRefs.Adjoin(projRefs);
            projSemObjRefs.Adjoin(projectOnlyRefs);
            projRefs.Add(projectOnlyRefs);

            mm.Objects.Set(projRefs);

            mm.MonetaryTypes.Set(monTypeRefs);

            AlfaDataSet currentCostDs = null;
            AlfaDataSet obligationCostDs = null;
            AlfaDataSet requestCostDs = null;

            // Each read covers only its own part of the range. Example: fiscal year 2025 and range
            // 2023 to 2027 give "Current" for 2023 to 2024, "Commited" for 2025 and "Request" for
            // 2026 to 2027. A part outside the range is not read, and its data set stays null.
            if (iStartYear < fiscalStartYear) {
                mm.MonetaryCodeIds.Set("Current");
                mm.StartYear = iStartYear;
                mm.EndYear = fiscalStartYear - 1;
                currentCostDs = mm.ReadValues();
                mm.ConvertValuesToCurrency(currentCostDs, mm.DefaultCurrency.Reference);
            }

            if (iStartYear <= fiscalStartYear && iEndYear >= fiscalStartYear) {
                mm.MonetaryCodeIds.Set("Commited");
                mm.StartYear = fiscalStartYear;
                mm.EndYear = fiscalStartYear;
                obligationCostDs = mm.ReadValues();
                mm.ConvertValuesToCurrency(obligationCostDs, mm.DefaultCurrency.Reference);
            }

            if (iEndYear > fiscalStartYear) {
                mm.MonetaryCodeIds.Set("Request");
                mm.StartYear = fiscalStartYear + 1;
                mm.EndYear = iEndYear;
                requestCostDs = mm.ReadValues();
                mm.ConvertValuesToCurrency(requestCostDs, mm.DefaultCurrency.Reference);
            }

            AlfaDataSetRow iRow = ds.AddEmptyRow();
            ds.SetValue(iRow, "Name", SolTr.Translate("Project Costs"));

            AlfaDataSetRow mRow = ds.AddEmptyRow();
            ds.SetValue(mRow, "Name", SolTr.Translate("Running Costs"));
            ds.AddEmptyRow();

            AlfaDataSetRow aRow = ds.AddEmptyRow();
            ds.SetValue(aRow, "Name", SolTr.Translate("Aggregated Costs"));

            AlfaDataSetRow cumulativeRow = ds.AddEmptyRow();
            ds.SetValue(cumulativeRow, "Name", SolTr.Translate("Cumulative Costs"));

            // Running total across years. A year with no data set adds nothing, so the aggregated
            // and cumulative cells for that year stay unset.
            double cumulativeSum = 0;

            for (int year = iStartYear; year <= iEndYear; year++) {
                int colIndex = ds.Columns.IndexOf(year.ToString(CultureInfo.InvariantCulture));
                if (colIndex != -1) {
                    AlfaDataSet costDs = null;
                    if (year < fiscalStartYear) {
                        costDs = currentCostDs;
                    }
                    if (year == fiscalStartYear) {
                        costDs = obligationCostDs;
                    }
                    if (year > fiscalStartYear) {
                        costDs = requestCostDs;
                    }

                    // Each year's aggregated cost is its investment sum plus its maintenance sum,
                    // with MinValue sums left out. The cumulative row carries the running total;
                    // for example, yearly totals of 10, 20 and 5 give 10, 30 and 35.
                    if (costDs != null) {
                        double ycSum = 0;
                        double investCostSum = mm.GetYearMonetaryTypesSum(costDs, year, invCostTypeRefs, projSemObjRefs);
                        iRow.Values[colIndex].Set(investCostSum);
                        if (investCostSum != Double.MinValue) {
                            ycSum += investCostSum;
                        }

                        double maintCostSum = mm.GetYearMonetaryTypesSum(costDs, year, mainCostTypeRefs, allSemObjRefs);
                        mRow.Values[colIndex].Set(maintCostSum);
                        if (maintCostSum != Double.MinValue) {
                            ycSum += maintCostSum;
                        }

                        if (ycSum != Double.MinValue) {
                            cumulativeSum += ycSum;
                        }

                        aRow.Values[colIndex].Set(ycSum);
                        cumulativeRow.Values[colIndex].Set(cumulativeSum);
                    }
                }
            }

            // The currency symbol is written only into rows with a name, so the spacer row stays
            // blank.
            for (int j = 0; j < ds.Count; j++) {
                if (!String.IsNullOrEmpty(ds.GetString(j, "Name"))) {
                    ds.PutValue(j, "Currency", DefaultCurrency.Symbol);
                }
            }

            return ds;
        }

        /// <summary>
        /// Returns the maintenance cost total, in the default currency, for the given objects and
        /// everything related to them, over the year range and selected codes. It returns 0 when
        /// there are no objects or no maintenance types are configured.
        /// </summary>
        public double GetICTObjectsMaintenanceCosts(AlfaRefArray ictObjectRefs, int aStartYear, int anEndYear, MonetaryCode aMonetaryCode) {
            if (ictObjectRefs.Count == 0) {
                return 0;
            }

            mm.Reset();
            MonetaryTypeConfig maintConf = mm.GetMaintenanceCostTypes("Project");

            AlfaRefArray monTypeRefs = maintConf.GetAllTypeReferences();

            if (monTypeRefs.Count == 0) {
                return 0;
            }

            String monCodeIds = ToMonetaryCodeIds(aMonetaryCode);

            // The related objects are cleaned of empty and duplicate references and then joined
            // with the inputs. "Project" class objects are removed only when that class id is
            // positive.
            AlfaRefArray projRefs = ICTObjectManager.GetObjects(cntx, ictObjectRefs, true);
            projRefs.RemoveEmpty();
            projRefs.RemoveDuplications();
            projRefs.Adjoin(ictObjectRefs);

            int projClassId = cntx.GetClassId("Project");
            if (projClassId > 0) {
                projRefs.RemoveIfClass(projClassId, true);
            }

            mm.Objects.Set(projRefs);
            mm.MonetaryTypes.Set(monTypeRefs);
            mm.MonetaryCodeIds.Set(monCodeIds, ',');
            mm.StartYear = aStartYear;
            mm.EndYear = anEndYear;
            AlfaDataSet costDs = mm.ReadValues();
            mm.ConvertValuesToCurrency(costDs, mm.DefaultCurrency.Reference);

            RefHashArray semObjRefs = new RefHashArray(projRefs);

            return mm.GetMonetaryTypesSum(costDs, monTypeRefs, semObjRefs);
        }

        /// <summary>
        /// For each monetary code, the button named by the code's ToString is shown only if that
        /// code is visible. Its Enabled state is set only while it is visible, so a hidden button
        /// keeps its previous Enabled value.
        /// </summary>
        public static void CheckEditButtons(AlfaPresentationObject anObject, MonetaryColInfoArray mciArray) {
            MonetaryCode[] mca = MonetaryCodeId.GetAsCodeArray();
            MonetaryCode vc = mciArray.GetVisibleMonetaryCodes();
            MonetaryCode ec = mciArray.GetEditableMonetaryCodes();
            foreach (MonetaryCode mc in mca) {
                string mcId = mc.ToString();
                AlfaButton b = anObject.FindButtonByName(mcId);
                if (b != null) {
                    bool bVisible = ((vc & mc) != 0);
                    b.Visible = bVisible;
                    if (bVisible) {
                        bool bEnable = ((ec & mc) != 0);
                        b.Enabled = bEnable;
                    }
                }
            }
        }

    }
}
