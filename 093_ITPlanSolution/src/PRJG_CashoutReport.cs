/*
 * Produces the cash-out report for the projects of a ProjectGroup or a Bucket for one fiscal year.
 * The object returned by CreateManager is given the context currency and, for a bucket, each
 * project's allocation share. It then turns the project list into a presentation dataset, either
 * detailed or summarised per project depending on bAggregateProjectCosts. Annual totals, business
 * case columns, cumulative values, budget deviation marks, total rows and tree aggregation are
 * then applied in that order before the dataset and legend are attached. Subclasses change the
 * report by overriding CreateManager.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJG_CashoutReport : PRJ_CashoutDataSet
    {
        public PRJG_CashoutReport()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                SetFilterState(anObject);
                MonetaryManagerDef oMonDef = MonetaryManagerDef.GetDefinition(Cntx);
                // CreateManager is called on every load, so currency and allocation settings are
                // rebuilt each time rather than carried over.
                cm = CreateManager();

                AlfaReference oContextCurrency = Cntx.GetRefValue(anObject.ContextReference, "Currency");
                if (!oContextCurrency.IsEmpty)
                {
                    cm.SetDefaultCurrency(oContextCurrency);
                }

                int iFiscalYear = Cntx.GetIntValue(anObject.ContextReference, "FiscalYear");
                // int.MinValue marks an unset FiscalYear. In that case the fiscal year containing
                // today's date is used.
                if (iFiscalYear == int.MinValue)
                {
                    iFiscalYear = CashoutManager.GetFiscalYear(Cntx, DateTime.Today);
                }

                AlfaDataSet oSrcDS = null;
                string sClass = Cntx.GetClassName(anObject.BaseReference);
                if (sClass == "ProjectGroup")
                {                    
                    AlfaSql oSql1 = new AlfaSql("Project", "Name", "Name");
                    oSql1.Where = "(AND Type = 'Project' ProjectGroups ContainsOR " + anObject.BaseReference.ToSqlString() + ")";
                    oSrcDS = Cntx.GetDataSet(oSql1);
                }
                else if (sClass == "Bucket")
                {
                    // For a bucket, the join brings in each project's allocation to that bucket.
                    // The columns are renamed to "Name" and "Allocation" so the result reads the
                    // same way as the project-group query.
                    AlfaSql oSql1 = new AlfaSql("Project", "Project.Name,ProjectBucketAllocation.Allocation", "Project.Name");
                    oSql1.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Project = Project.REFSTR";
                    oSql1.Where = string.Format("(AND Project.Type = 'Project' ProjectBucketAllocation.Bucket = '{0}')", anObject.BaseReference);
                    oSrcDS = Cntx.GetDataSet(oSql1);
                    oSrcDS.RenameColumn("Project.Name", "Name");
                    oSrcDS.RenameColumn("ProjectBucketAllocation.Allocation", "Allocation");
                    for (int i = 0; i < oSrcDS.Count; i++)
                    {
                        // Allocations are keyed by project reference. For example, a project row
                        // with Allocation 0.25 gets the entry 0.25 for its reference.
                        cm.MonetaryManager.CostAllocation[oSrcDS[i].Reference] = oSrcDS.GetReal(i, "Allocation");
                    }
                }

                AlfaRefArray oProjectList = oSrcDS.GetRowsReferences();
                cm.ProjectRootRow = true;
                AlfaDataSet oDS = null;
                if (!bAggregateProjectCosts)
                {
                    oDS = cm.CreatePresentationDataSet(oProjectList, iFiscalYear, true, true);
                }
                else
                {
                    oDS = cm.CreateSummaryPresentationDataSet(oProjectList, iFiscalYear, true);
                }

                // A null dataset ends the call before anObject.DataSet is assigned, because this
                // method does not clear it first.
                if (oDS == null)
                {
                    return;
                }

                cm.AddAnnualTotals(oDS, iFiscalYear);
                cm.AddBusinessCaseColumns(oDS, oProjectList, iFiscalYear, bAggregateProjectCosts);
                cm.MoveAnnualAndBCColInfo(oDS);

                if (bShowCumulativeValues)
                {
                    cm.SetCumulativeMonthValues(oDS);
                }
                
                cm.MarkBudgetDeviations(oDS);

                // Total rows are only added when the dataset has at least one row.
                if (oDS.Count > 0)
                {
                    cm.AddTotalSumRows(oDS);
                }

                if (bAggregateTreeCosts)
                {
                    MonetaryManager.AggregateTreeCosts(oDS);
                }
                else
                {
                    MonetaryManager.AggregateTreeCostsToTopRows(oDS);
                }

                anObject.DataSet = oDS;
                cm.CreateLegend(anObject);

                // The fiscal year actually used, including the today-based default, is kept in
                // Globals under "FiscalYear".
                anObject.Globals["FiscalYear"] = iFiscalYear;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
