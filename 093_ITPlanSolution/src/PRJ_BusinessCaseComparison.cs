/*
 * Builds a tree grid that puts a project's business case values for each year next to the summed
 * values of the business cases of projects whose Parent contains this project. OnGetData creates
 * an empty presentation set through BusinessCaseManager and writes the project's own values into
 * the year columns. RestructureDataSet then adds a "Sub" column after each year, and each
 * subordinate's monetary values are read through MonetaryManager and added under that suffix.
 * AddValuesToDataSet finds the row for each value through a hash keyed by monetary type and
 * converts foreign currencies. A toggle stored on the context instance optionally aggregates
 * values into top-level rows.
 */
using System;
using System.Collections;
using System.Globalization;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for PRJ_BusinessCaseComparison.    
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_BusinessCaseComparison : AlfaExecutable
    {
        /// <summary>
        /// Read from the context instance in every OnGetData and flipped by the AggregateTreeCosts
        /// action.
        /// </summary>
        private bool bAggregateTreeCosts = false;

        public PRJ_BusinessCaseComparison() : base()
        {
        }

        /// <summary>
        /// Compares the business case values of the project with those of its subordinates.
        /// </summary>
        /// <param name="anObject">The presentation object invoking the method.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The data set is cleared first, so the early returns for a missing business case
            // leave no grid from an earlier call.
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // does this tree node have a BC?
                AlfaReference aBusinessCase = BusinessCaseManager.GetBusinessCaseObject(Cntx, anObject.BaseReference);
                if (aBusinessCase.IsEmpty)
                {
                    return;
                }
                // A reference that no longer resolves to an instance is treated like a missing
                // business case.
                if (Cntx.GetInstance(aBusinessCase) == null)
                {
                    return;
                }
                bAggregateTreeCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateTreeCosts");
                AlfaButton aButton = anObject.FindButtonByName("AggregateTreeCosts");
                if (aButton != null)
                {
                    aButton.Checked = bAggregateTreeCosts;
                }

                // A new manager is built on every call; this handler keeps only the toggle between
                // calls.
                BusinessCaseManager manager = new BusinessCaseManager(Cntx);
                manager.Init(aBusinessCase);

                // Set tax rate and cost of capital.
                Cntx.PutValue(aBusinessCase, "TaxRate", manager.TaxRate);
                Cntx.PutValue(aBusinessCase, "CostOfCapital", manager.CostOfCapital);

                // The row hash maps each monetary type to its row in this set, and
                // AddValuesToDataSet uses it to place values.
                AlfaDataSet dsTree = manager.CreateEmptyPresentationDataSet(false, true, false);
                manager.CreateLegend(anObject);
                Hashtable aRowHash = manager.CreateRowHash(dsTree);

                // The set is bound before values are added, so the early return below still shows
                // the empty tree.
                dsTree.IsTree = true;
                ((PageableDataSetBasedPO)anObject).DataSet = dsTree;

                int iStart = manager.StartYear;
                int iEnd = manager.EndYear;
                // A start or end year of 1 is treated as no period, and the tree stays without
                // values.
                if (iStart == 1 || iEnd == 1)
                {
                    return;
                }
                // Project values go into the plain year columns. This must happen before
                // RestructureDataSet because the "Sub" columns for subordinates only exist
                // afterwards.
                AddValuesToDataSet(manager, dsTree, aRowHash, manager.Values, "");

                RestructureDataSet(manager, dsTree, iStart, iEnd);
                
                // Get subordinates
                AlfaSql aSQLItem = new AlfaSql("Project", "BusinessCase", "");
                // Subordinates are the projects whose Parent contains the base project.
                aSQLItem.Where = "Parent Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dsSubOrd = Cntx.GetDataSet(aSQLItem);
                for (int i = 0; i < dsSubOrd.Count; i++)
                {
                    AlfaReference aBC = dsSubOrd.GetReference(i, "BusinessCase");
                    if (!aBC.IsEmpty)
                    {
                        // Each subordinate gets its own MonetaryManager limited to the project's
                        // year range.
                        AlfaDataSet dsValues = new MonetaryManager(Cntx) 
                        {
                            StartYear = iStart, 
                            EndYear = iEnd, 
                            Objects = 
                            { 
                                aBC 
                            }
                        }
                        .ReadValues();
                        // Values from every subordinate are added into the same "Sub" columns, so
                        // they appear summed.
                        AddValuesToDataSet(manager, dsTree, aRowHash, dsValues, "Sub");
                    }
                }
                // Top-level rows with child rows get every real-valued column aggregated; rows
                // with an empty reference are skipped.
                if (bAggregateTreeCosts)
                {
                    for (int i = 0; i < dsTree.Count; i++)
                    {
                        AlfaDataSetRow aRow = dsTree[i];
                        if (!aRow.Reference.IsEmpty)
                        {
                            if (aRow.Parent == null && aRow.Rows != null && aRow.Rows.Count > 0)
                            {
                                for (int j = 0; j < dsTree.Columns.Count; j++)
                                {
                                    if (aRow[j] is AlfaRealValue)
                                    {
                                        // The third argument forces the aggregation.
                                        MonetaryManager.AggregateTreeCosts(aRow, j, true); // force aggregation
                                    }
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

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string aName = anInfo.Name;
                if (aName == "AggregateTreeCosts")
                {
                    // The flag is flipped and stored on the context instance; the new value is
                    // read by the next OnGetData.
                    bAggregateTreeCosts = !bAggregateTreeCosts;
                    Cntx.PutValue(anObject.ContextReference, "AggregateTreeCosts", bAggregateTreeCosts);
                }
            }
            catch (Exception anEx)
            {
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }

        /// <summary>
        /// Rebuilds the columns and headers after the project values have been added. The years are
        /// taken from iStart and iEnd, both inclusive.
        /// </summary>
        private void RestructureDataSet(BusinessCaseManager aMngr, AlfaDataSet ds, int iStart, int iEnd)
        {
            // Modify columns
            ds.SortColumns.Clear();
            // Sorting is cleared and each year's "Ref" column is removed.
            for (int i = iStart; i <= iEnd; i++)
            {
                ds.RemoveColumn(i.ToString(CultureInfo.InvariantCulture) + "Ref");
            }
            // A "Sub" column is inserted right after each year column. For example, 2020–2021
            // gives 2020, 2020Sub, 2021, 2021Sub. A year without a column gets no "Sub" column.
            for (int i = iStart; i <= iEnd; i++)
            {
                string aYear = i.ToString(CultureInfo.InvariantCulture);
                int iIndex = ds.GetColIndex(aYear);
                if (iIndex != -1)
                {
                    ds.InsertColumn(iIndex + 1, aYear + "Sub", AlfaValueType.Real, false);
                }
            }
            // Modify headers
            int iHeaderSpan = ds.Info.TreeLevel;
            ds.Info = new AlfaDataSetInfo();
            ds.Info.FixedColCount = 1;
            ds.Info.TreeLevel = iHeaderSpan;

            AlfaDataSetColInfo aYearInfo = null;
            AlfaDataSetColInfo aSubInfo = null;
            // The first header group shows the default currency symbol. Its nested empty captions
            // bind column 0.
            AlfaDataSetColInfo aCurInfo = ds.Info.CreateColInfo(string.Format(SolTr.Translate("Currency values in {0}"), aMngr.DefaultCurrency.Symbol), -1, 40);
            aCurInfo.CaptionAlignment = HorizontalAlignment.Left;
            aYearInfo = aCurInfo.CreateColInfo("", -1);
            aSubInfo = aYearInfo.CreateColInfo("", 0);
            // Under "Years", each year header spans two 14-wide columns: Project and Subordinates.
            aYearInfo = ds.Info.CreateColInfo(SolTr.Translate("Years"), -1);
            for (int i = iStart; i <= iEnd; i++)
            {
                string aYear = i.ToString();
                // Caution: field caption is constant fo all end years
                string aCaption = SolTr.Translate("Project");
                AlfaDataSetColInfo aColInfo = aYearInfo.CreateColInfo(aYear, -1, 30, true);
                aColInfo.CreateColInfo(aCaption, ds.GetColIndex(aYear), 14, true);
                aCaption = SolTr.Translate("Subordinates");
                aColInfo.CreateColInfo(aCaption, ds.GetColIndex(aYear + "Sub"), 14, true);
            }
        }

        /// <summary>
        /// Adds each value row of dsValues into the matching cell of ds. The cell is found by
        /// monetary type (row) and year plus suffix (column).
        /// </summary>
        private void AddValuesToDataSet(BusinessCaseManager aMngr, AlfaDataSet ds, Hashtable mtRowHash, AlfaDataSet dsValues, string anYearSuffix)
        {
            for (int i = 0; i < dsValues.Count; i++)
            {
                // Set actual costs into row-specific column
                double aDatum = dsValues.GetReal(i, "Value");
                // double.MinValue marks a missing value, and such rows are skipped.
                if (aDatum == double.MinValue)
                {
                    continue;
                }

                AlfaReference aMonetaryType = dsValues.GetReference(i, "MonetaryType");
                if (aMonetaryType.IsEmpty)
                {
                    continue;
                }

                AlfaDataSetRow aRow = null;
                // Monetary types with no row in the hash are skipped.
                if (mtRowHash[aMonetaryType] == null)
                {
                    continue;
                }
                aRow = (AlfaDataSetRow)mtRowHash[aMonetaryType];

                int iYear = dsValues.GetInt(i, "Year");
                // For example, the year 2021 with the suffix "Sub" targets column "2021Sub". If
                // that column is absent, the value is skipped.
                string aColumnName = iYear.ToString(CultureInfo.InvariantCulture) + anYearSuffix;
                int iColIndex = ds.GetColIndex(aColumnName);
                if (iColIndex == -1)
                {
                    continue;
                }

                AlfaValue aValue = aRow.Values[iColIndex];
                // Convert value currency to default business case currency.
                if (aValue is AlfaRealValue)
                {
                    // Values in another currency are converted for their own year. The Currency
                    // cell in dsValues is then overwritten, so the source set is changed too.
                    AlfaReference aCurrency = dsValues.GetReference(i, "Currency");
                    if (!AlfaReference.IsNullOrEmpty(aCurrency) && !aCurrency.Equals(aMngr.DefaultCurrency.Reference))
                    {
                        aDatum = aMngr.CurrencyManager.ConvertCurrency(aCurrency, aMngr.DefaultCurrency.Reference, aDatum, iYear);
                        dsValues.PutValue(i, "Currency", aMngr.DefaultCurrency.Reference);
                    }
                    // To be sure that a real value has been set.
                    if (!aValue.Defined())
                    {
                        // The first value sets the cell and later values add to it. For example,
                        // 100 and 50 from two subordinates give 150.
                        aValue.Set(aDatum);
                    }
                    else
                    {
                        ((AlfaRealValue)aValue).Datum += aDatum;
                    }
                }
            }
        }
    }
}
