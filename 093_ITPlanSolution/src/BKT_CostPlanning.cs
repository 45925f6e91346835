/*
 * Builds a tree-shaped cost plan for the projects of a group over a range of years and hands it to
 * a pageable presentation object. OnGetData works out the year range and keeps only projects whose
 * business case overlaps it, using GetAvailableProjects and then FilterProjectDataSet. It then
 * walks those projects in prioritization order. For each project it nests cost-type rows, fills
 * yearly costs and running totals, and highlights years where the running total passes the spend
 * limit, using SetCellInfo. AddValue builds running-total rows that are shared across projects,
 * and closing rows list the spend limits and the remaining budget.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Newtonsoft.Json;
using QuanoLix.Cryptography;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BKT_CostPlanning : AlfaExecutable
    {
        #region Public methods

        /// <summary>
        /// Handler for the OnGetData event. On any exception the error is stored in the object's
        /// error state and the data set stays null, because it is cleared first and only assigned
        /// near the end.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                QuanoLix.AlfaButton btnEditSpendLimits = anObject.FindButtonByName("EditSpendLimits");
                // int.MinValue marks a bound that is missing or did not parse as an integer. A
                // parse failure is swallowed and treated the same as an empty value.
                int iStart = int.MinValue;
                int iEnd = int.MinValue;
                string sStart = Cntx.GetStrValue(anObject.ContextReference, "StartPoint");
                if (sStart != "")
                {
                    try { iStart = Int32.Parse(sStart); }
                    catch { ;}
                }
                string sEnd = Cntx.GetStrValue(anObject.ContextReference, "EndPoint");
                if (sEnd != "")
                {
                    try { iEnd = Int32.Parse(sEnd); }
                    catch { ;}
                }
                // With no bounds, the range runs from this year to three years later. With only an
                // end, the start is one year earlier. With only a start, the end is three years
                // later. For example, EndPoint 2030 alone gives 2029–2030, and StartPoint 2024
                // alone gives 2024–2027.
                if (iStart == int.MinValue)
                {
                    if (iEnd == int.MinValue)
                    {
                        iStart = DateTime.Today.Year;
                    }
                    else
                    {
                        iStart = iEnd - 1;
                    }
                }
                if (iEnd == int.MinValue)
                {
                    iEnd = iStart + 3;
                }
                // A reversed range collapses to the single start year, so the arrays sized iEnd -
                // iStart + 1 below have at least one entry.
                if (iEnd < iStart)
                {
                    iEnd = iStart;
                }
                AlfaSql sqlSpendLimit = null;

                ProjectPrioritizationManager manager = new ProjectPrioritizationManager(Cntx);
                Cntx.GetClassName(anObject.BaseReference);

                // The business-case references of the group's projects decide which projects stay.
                // GetAvailableProjects returns the case owners, and these are matched against the
                // project row references.
                AlfaDataSet dsProjects = manager.GetGroupProjects(anObject.BaseReference, "Name,BusinessCase", "Name");
                AlfaRefArray bcases = dsProjects.GetColumnRefArray("BusinessCase");
                RefHashArray projects = GetAvailableProjects(bcases, iStart, iEnd);

                FilterProjectDataSet(dsProjects, projects);

                // When no project is left, the button is disabled and the method returns with
                // DataSet still null, so nothing is shown.
                if (dsProjects.Count == 0)
                {
                    if (btnEditSpendLimits != null)
                    {
                        btnEditSpendLimits.Enabled = false;
                    }
                    return;
                }
                sqlSpendLimit = new AlfaSql("SpendLimit", "Year,Value,Currency", "");
                // Spend limits are read for the group object itself (BaseReference), with a year,
                // a value and a currency per row.
                sqlSpendLimit.Where = "Object Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dsSpendLimits = Cntx.GetDataSet(sqlSpendLimit);
                PrioScheme scheme = manager.GetSchemeFromContext(anObject.ContextReference);
                // Rows of dsPrios come in prioritization order. That order drives the project loop
                // below and therefore how the running totals build up.
                AlfaDataSet dsPrios = manager.CreatePrioritizationDataSet(anObject.BaseReference, scheme, false);
                // Two data sets are used here, the labels of the row will be added to dsProjects but
                // a new data set dsPrios is required since GetGroupProjects does not generate
                // prioritization values.
                // Since the prioritization values apply only to specific projects, a filtering
                // of dsPrios according to the projects in dsProjects is necessary.
                FilterProjectDataSet(dsPrios, projects);
                BusinessCaseManager bcManager = new BusinessCaseManager(Cntx);

                MonetaryTypeConfig invConfig = bcManager.MonetaryManager.GetInvestmentCostTypes("Project");
                MonetaryTypeConfig maintConfig = bcManager.MonetaryManager.GetMaintenanceCostTypes("Project");
                AlfaReference refDefCurrency = Cntx.GetRefValue(anObject.ContextReference, "Currency");

                // A currency in the context replaces the manager's default. Otherwise the
                // manager's own default is used for all conversions and for the header caption.
                if (!refDefCurrency.IsEmpty)
                {
                    bcManager.MonetaryManager.SetDefaultCurrency(refDefCurrency);
                }

                // Investment and maintenance cost types are merged into one configuration, so both
                // kinds appear as cost-type rows.
                invConfig.Merge(maintConfig);

                // Spend limits are converted into the default currency so they can be compared
                // with project costs, which are converted the same way below.
                bcManager.MonetaryManager.ConvertValuesToCurrency(dsSpendLimits, bcManager.MonetaryManager.DefaultCurrency.Reference);

                Hashtable costAllocation = new Hashtable();
                // The allocation map, keyed by business case, is filled only if dsProjects has an
                // Allocation column. Rows with an empty case or an undefined allocation
                // (double.MinValue) are skipped.
                if (dsProjects.GetColIndex("Allocation") != -1)
                {
                    for (int i = 0; i < dsProjects.Count; i++)
                    {
                        AlfaReference refAllocBCase = dsProjects.GetReference(i, "BusinessCase");
                        double dAllocation = dsProjects.GetReal(i, "Allocation");
                        if (!refAllocBCase.IsEmpty && dAllocation != double.MinValue)
                        {
                            costAllocation[refAllocBCase] = dAllocation;
                        }
                    }
                }
                bcManager.MonetaryManager.CostAllocation = costAllocation;
                // rowsTable is refilled for each project and is read with cost-type reference
                // strings as keys to find that project's cost-type rows.
                Hashtable rowsTable = new Hashtable();
                AlfaDataSet dsCostSummary = Cntx.CreateDataSet();
                // The summary is a tree: one row per project, with that project's cost-type rows
                // attached underneath.
                dsCostSummary.IsTree = true;

                dsCostSummary.AddColumn("Project", AlfaValueType.Reference, false);
                dsCostSummary.AddColumn("CostType", AlfaValueType.Reference, false);

                dsCostSummary.Info = new AlfaDataSetInfo();
                AlfaDataSetColInfo root = dsCostSummary.Info.CreateColInfo("", -1);
                root.ShowName = string.Format(SolTr.Translate("Currency values in {0}"), bcManager.MonetaryManager.DefaultCurrency.Symbol);

                root.CreateColInfo(SolTr.Translate("Project"), 0, 30);
                root.CreateColInfo(SolTr.Translate("Cost Type"), 1, 30);

                dsCostSummary.Info.FixedColCount = 2;
                // Column layout is Project at 0 and CostType at 1, then for each year a cost
                // column followed by its ACC column. Year offset k has its cost at iFirstData + 2k
                // and its accumulated cost at iFirstData + 2k + 1. With iStart 2024, the year 2026
                // uses iFirstData + 4 and iFirstData + 5.
                for (int year = iStart; year <= iEnd; year++)
                {
                    string sColumn = year.ToString(CultureInfo.InvariantCulture);
                    AlfaDataSetColInfo yearColInfo = dsCostSummary.Info.CreateColInfo(sColumn, -1);
                    dsCostSummary.AddColumn(sColumn, AlfaValueType.Real, false);
                    dsCostSummary.AddColumn(sColumn + "ACC", AlfaValueType.Real, false);
                    yearColInfo.CreateColInfo(SolTr.Translate("Cost"), dsCostSummary.GetColIndex(sColumn));
                    yearColInfo.CreateColInfo(SolTr.Translate("Accumulated Cost"), dsCostSummary.GetColIndex(sColumn + "ACC"));
                }
                // Both arrays are indexed by year minus iStart and use double.MinValue for "no
                // value". dSumYearVal holds the spend limit per year and dRemaining the budget
                // left.
                double[] dSumYearVal = new double[iEnd - iStart + 1];
                double[] dRemaining = new double[iEnd - iStart + 1];
                for (int i = 0; i < dSumYearVal.Length; i++)
                {
                    dSumYearVal[i] = double.MinValue;
                    dRemaining[i] = double.MinValue;
                }
                // Limits outside the range are ignored. If several rows share a year, the last one
                // read wins.
                for (int i = 0; i < dsSpendLimits.Count; i++)
                {
                    int iYear = dsSpendLimits.GetInt(i, "Year");
                    double value = dsSpendLimits.GetReal(i, "Value");
                    if (iYear >= iStart && iYear <= iEnd)
                    {
                        dSumYearVal[iYear - iStart] = value;
                    }
                }

                // All project rows share one row info built from the caption bar font, which sets
                // them apart from cost-type rows.
                AlfaDataSetRowInfo summaryRowInfo = new AlfaDataSetRowInfo(Cntx.ModelSource.GuiScheme.CaptionBarFont.CreateFont());
                int iFirstData = dsCostSummary.GetColIndex(iStart.ToString(CultureInfo.InvariantCulture));
                // The flag is cleared as soon as any listed project has a business case, and at
                // the end it decides whether the button is disabled.
                bool bAllRemainingPositive = true;
                Hashtable monetaryRowsTable = new Hashtable();
                // dsMonetaryData is a helper that is never shown. monetaryRowsTable maps each
                // cost-type reference string to a row holding a per-year running total across all
                // projects. Once column 0 is removed and one column per year is appended, the code
                // addresses these rows by year offset (column index = year - iStart).
                AlfaDataSet dsMonetaryData = bcManager.CreateEmptyMonetaryTypeDataSet(invConfig, monetaryRowsTable, false);
                dsMonetaryData.Info = null;
                dsMonetaryData.RemoveColumn(0);
                dsMonetaryData.ExpandAllRows();
                for (int year = iStart; year <= iEnd; year++)
                {
                    string sColumn = year.ToString(CultureInfo.InvariantCulture);
                    dsMonetaryData.AddColumn(sColumn, AlfaValueType.Real, false);
                }
                // hiddenAccum is never reset between projects. Each of its cells therefore holds
                // the total cost of the current project plus all earlier projects in priority
                // order for that year.
                AlfaDataSetRow hiddenAccum = dsMonetaryData.InsertRow(0);
                for (int i = 0; i < dsPrios.Count; i++)
                {
                    // Prioritized rows that are not in dsProjects are skipped. iRow links the
                    // priority row to the project's name and business case.
                    int iRow = dsProjects.Rows.IndexOf(dsPrios[i].Reference);
                    if (iRow != -1)
                    {
                        AlfaDataSetRow addRow = dsCostSummary.AddEmptyRow(dsProjects[iRow].Reference);
                        addRow.RowInfo = summaryRowInfo;
                        dsCostSummary.SetValue(addRow, "Project", dsProjects.GetString(iRow, "Name"));
                        AlfaReference refBCase = dsProjects.GetReference(iRow, "BusinessCase");
                        if (!refBCase.IsEmpty)
                        {
                            // Init switches the manager to this business case. Cost allocation and
                            // currency are applied again right after, so this case's values are
                            // converted and allocated the same way as the limits.
                            bcManager.Init(refBCase);
                            bcManager.MonetaryManager.CostAllocation = costAllocation;
                            bcManager.MonetaryManager.SetDefaultCurrency(refDefCurrency);
                            rowsTable.Clear();
                            // A fresh cost-type tree for this project, with a Project column
                            // inserted at 0 and a cost/ACC pair per year. This makes its columns
                            // line up with dsCostSummary once its rows are attached under addRow.
                            AlfaDataSet currCostSummary = bcManager.CreateEmptyMonetaryTypeDataSet(invConfig, rowsTable, false);
                            currCostSummary.ExpandAllRows();
                            currCostSummary.InsertColumn(0, "Project", AlfaValueType.Reference, false);
                            for (int year = iStart; year <= iEnd; year++)
                            {
                                string sColumn = year.ToString(CultureInfo.InvariantCulture);
                                currCostSummary.AddColumn(sColumn, AlfaValueType.Real, false);
                                currCostSummary.AddColumn(sColumn + "ACC", AlfaValueType.Real, false);
                            }

                            // Per-project totals per year start at 0, so a year without values
                            // shows 0 on the project row.
                            double[] dSumYear = new double[iEnd - iStart + 1];
                            for (int y = 0; y < dSumYear.Length; y++)
                            {
                                dSumYear[y] = 0;
                            }

                            AlfaDataSet dsBcaseValues = bcManager.Values;
                            // Values are converted to the default currency before cost allocation
                            // is applied to them.
                            bcManager.MonetaryManager.ConvertValuesToCurrency(dsBcaseValues, bcManager.MonetaryManager.DefaultCurrency.Reference);
                            bcManager.MonetaryManager.ApplyCostAllocation(dsBcaseValues);
                            for (int row = 0; row < dsBcaseValues.Count; row++)
                            {
                                int iYear = dsBcaseValues.GetInt(row, "Year");
                                if (iYear >= iStart && iYear <= iEnd)
                                {
                                    double value = dsBcaseValues.GetReal(row, "Value");
                                    // Only defined values inside the year range count. Values of
                                    // cost types missing from rowsTable are dropped entirely,
                                    // including from all sums.
                                    if (value != double.MinValue)
                                    {
                                        string sTypeRef = dsBcaseValues.GetReference(row, "MonetaryType").ToString();
                                        AlfaDataSetRow costRow = (AlfaDataSetRow)rowsTable[sTypeRef];
                                        // Caution: at the moment we do not have the correct InvestmentCostTypes, so costRow can be equal to null!
                                        if (costRow != null)
                                        {
                                            // Example: with iStart 2024, a value for 2025 gives
                                            // iColIdx 1. It lands in column iFirstData + 2 of the
                                            // cost-type row, in dSumYear[1], in column 1 of
                                            // hiddenAccum and in column 1 of the type's
                                            // running-total row.
                                            int iColIdx = iYear - iStart;
                                            // The rows in column 0 are CostTypes without reference so dsCostSummary.SetValue cannot be used
                                            costRow.Values[iFirstData + (iColIdx * 2)].Set(value);
                                            dSumYear[iColIdx] += value;
                                            AddValue(hiddenAccum, iColIdx, value);
                                            AlfaDataSetRow monetaryTypeRow = (AlfaDataSetRow)monetaryRowsTable[sTypeRef];
                                            if (monetaryTypeRow != null)
                                            {
                                                AddValue(monetaryTypeRow, iColIdx, value);
                                            }
                                        }
                                    }
                                }
                            }

                            for (int rRow = 0; rRow < currCostSummary.Count; rRow++)
                            {
                                // Only top-level cost-type rows are attached to the project row;
                                // their child rows come along with them.
                                if (currCostSummary[rRow].Parent == null)
                                {
                                    addRow.AddRow(currCostSummary[rRow]);
                                }
                                string sType = currCostSummary[rRow].Reference.ToString();
                                // Copy accumulated row
                                AlfaDataSetRow accRow = (AlfaDataSetRow)monetaryRowsTable[sType];
                                if (accRow != null)
                                {
                                    // Column col of the running-total row is year offset col, and
                                    // it is copied into that year's ACC column. The running total
                                    // covers this cost type over this project and all earlier
                                    // ones.
                                    for (int col = 0; col < accRow.Values.Count; col++)
                                    {
                                        currCostSummary[rRow].Values[iFirstData + (col * 2) + 1].Set(accRow.Values[col]);
                                    }
                                }
                            }
                            // The project row gets its own yearly sum in each cost column and the
                            // running total over all projects so far in each ACC column.
                            for (int i2 = 0; i2 < dSumYear.Length; i2++)
                            {
                                addRow.Values[iFirstData + (i2 * 2)].Set(dSumYear[i2]);
                                addRow.Values[iFirstData + (i2 * 2) + 1].Set(hiddenAccum.GetReal(i2));
                            }
                            bAllRemainingPositive = false;
                        }
                        // The limit check runs for every project row, including rows without a
                        // business case, against the running total reached so far.
                        for (int i1 = 0; i1 < dSumYearVal.Length; i1++)
                        {
                            double spLimit = dSumYearVal[i1];
                            double summaryVal = hiddenAccum.GetReal(i1);
                            if (summaryVal == double.MinValue)
                            {
                                summaryVal = 0;
                            }
                            if (spLimit != double.MinValue)
                            {
                                // An exceeded limit highlights that year's ACC cell on the project
                                // row and every row below it. Otherwise the remaining budget is
                                // overwritten. Example with a limit of 100 and running totals 40,
                                // 90 and 130: dRemaining becomes 60, then 10; the third project is
                                // highlighted and 10 stays.
                                if (summaryVal > spLimit)
                                {
                                    AlfaDataSetCellInfo overrideCell = new AlfaDataSetCellInfo(iFirstData + i1 * 2 + 1, Color.Black, Color.Bisque);
                                    SetCellInfo(addRow, overrideCell);
                                }
                                else
                                {
                                    dRemaining[i1] = spLimit - summaryVal;
                                }
                            }
                        }
                    }
                }
                // Footer rows are added only when there is at least one project row. They are a
                // blank separator, then the spend limits, then the remaining budget, both written
                // into the ACC columns. Years without a value stay empty.
                if (dsCostSummary.Count > 0)
                {
                    dsCostSummary.AddEmptyRow();
                    AlfaDataSetRow rSpendLimits = dsCostSummary.AddEmptyRow();
                    dsCostSummary.SetValue(rSpendLimits, "Project", SolTr.Translate("Spend Limits"));
                    for (int i = 0; i < dSumYearVal.Length; i++)
                    {
                        double value = dSumYearVal[i];
                        if (value != double.MinValue)
                        {
                            rSpendLimits.Values[iFirstData + i * 2 + 1].Set(value);
                        }
                    }
                    AlfaDataSetRow rRest = dsCostSummary.AddEmptyRow();
                    dsCostSummary.SetValue(rRest, "Project", SolTr.Translate("Remaining Budget"));
                    for (int i = 0; i < dRemaining.Length; i++)
                    {
                        double value = dRemaining[i];
                        if (value != double.MinValue)
                        {
                            rRest.Values[iFirstData + i * 2 + 1].Set(value);
                        }
                    }
                }
                // The display tree level is set one above the value EnumerateLevels returns.
                int iProps = dsCostSummary.EnumerateLevels();
                dsCostSummary.Info.TreeLevel = iProps + 1;
                ((PageableDataSetBasedPO)anObject).DataSet = dsCostSummary;
                // The button stays enabled once any project had a business case; it is disabled
                // only when none had one.
                if (btnEditSpendLimits != null && bAllRemainingPositive)
                {
                    btnEditSpendLimits.Enabled = false;
                }
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Adds the same cell info object to the row and, recursively, to every descendant, so one
        /// highlight covers a project and all its cost-type rows.
        /// </summary>
        private void SetCellInfo(AlfaDataSetRow aRow, AlfaDataSetCellInfo aCellInfo)
        {
            aRow.Cells.Add(aCellInfo);
            if (aRow.Rows != null)
            {
                for (int i = 0; i < aRow.Rows.Count; i++)
                {
                    AlfaDataSetRow r = aRow.Rows[i];
                    SetCellInfo(r, aCellInfo);
                }
            }
        }
        #endregion
        /// <summary>
        /// Increase the value of a specific column
        /// </summary>
        /// <param name="aRow">Row</param>
        /// <param name="aColIndex">Column</param>
        /// <param name="aValue">Value</param>
        private void AddValue(AlfaDataSetRow aRow, int aColIndex, double aValue)
        {
            // The cast requires a real-valued column. An undefined cell is set to the value
            // instead of being incremented.
            AlfaRealValue tmp = (AlfaRealValue)aRow.Values[aColIndex];
            if (!tmp.Defined())
            {
                tmp.Set(aValue);
            }
            else
            {
                tmp.Datum += aValue;
            }
        }

        /// <summary>
        /// Collect the portfolio items that are available during iStart and iEnd
        /// </summary>
        /// <param name="bcases">Business cases </param>
        /// <param name="iStart">First date to check</param>
        /// <param name="iEnd">Last date to check</param>
        /// <returns>Reference member of portfolio items</returns>
        private RefHashArray GetAvailableProjects(AlfaRefArray bcases, int iStart, int iEnd)
        {
            RefHashArray portfolioItems = new RefHashArray();
            // With no business cases there is nothing to query, so an empty set is returned.
            if (bcases.Count == 0)
            {
                return portfolioItems;
            }
            MonetaryManagerDef monetaryManagerDef = MonetaryManagerDef.GetDefinition(Cntx);
            // First process the information from the Business cases to collect the owners
            AlfaSelectSql sqlGetValues = new AlfaSelectSql("BusinessCase", bcases, "Owner,StartDate,EndDate");
            AlfaDataSet dsTmp = Cntx.GetDataSet(sqlGetValues);
            for (int i = 0; i < dsTmp.Count; i++)
            {
                AlfaReference refOwner = dsTmp.GetReference(i, "Owner");
                if (!refOwner.IsEmpty)
                {
                    DateTime startDate = dsTmp.GetDate(i, "StartDate");
                    DateTime endDate = dsTmp.GetDate(i, "EndDate");
                    // Cases without an owner, or without both dates, are left out.
                    if (startDate != DateTime.MinValue && endDate != DateTime.MinValue)
                    {
                        int iProjectStart = monetaryManagerDef.FiscalYearDef.GetFiscalYear(startDate);
                        int iProjectEnd = monetaryManagerDef.FiscalYearDef.GetFiscalYear(endDate);
                        // Dates are mapped to fiscal years, and a case is kept when its range
                        // overlaps the requested one. A case running fiscal 2022–2025 is kept for
                        // 2024–2027; one ending in 2023 is not.
                        if (iProjectStart <= iEnd && iProjectEnd >= iStart)
                        {
                            // The owner is what gets collected, because FilterProjectDataSet
                            // compares these references against row references.
                            portfolioItems.Adjoin(refOwner);
                        }
                    }
                }
            }
            return portfolioItems;
        }

        /// <summary>
        /// Removes all rows in the data set that do not correspond to
        /// the portfolioItems of the hash table
        /// </summary>
        /// <param name="dsProjects">Data set to filter</param>
        /// <param name="projects">Portfolio items to keep</param>
        private void FilterProjectDataSet(AlfaDataSet dsProjects, RefHashArray projects)
        {
            // Runs from the last row down, so RemoveAt does not shift rows that are still to be
            // checked.
            for (int i = dsProjects.Count - 1; i >= 0; i--)
            {
                AlfaReference refTmp = dsProjects[i].Reference;
                if (!projects.Contains(refTmp))
                {
                    dsProjects.Rows.RemoveAt(i);
                }
            }
        }
    }
}
