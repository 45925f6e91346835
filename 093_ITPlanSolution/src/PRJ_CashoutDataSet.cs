/*
 * Builds a monetary cashout view for the object in BaseReference for one fiscal year and handles
 * its toolbar actions. OnGetData restores three toggle flags from the context instance, creates
 * the manager through the overridable CreateManager, builds the detail or summary data set and
 * adds totals, business case columns, cumulative values and deviation marks. OnExecuteAction flips
 * those flags and writes them back to the context, or runs budget actions on the manager that
 * OnGetData created, so a data load must come first. OnBeforeEdit passes the edited monetary
 * column to the editor through Globals.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_CashoutDataSet : AlfaExecutable
    {
        /// <summary>
        /// Assigned in each OnGetData and reused by OnExecuteAction for the business case and
        /// forecast actions.
        /// </summary>
        protected CashoutManager cm;
        protected bool bAggregateTreeCosts;
        protected bool bAggregateProjectCosts;
        protected bool bShowCumulativeValues;
        public PRJ_CashoutDataSet()
        {
        }

        /// <summary>
        /// Override point: subclasses return a specialised manager while keeping the rest of the
        /// data flow.
        /// </summary>
        protected virtual CashoutManager CreateManager()
        {
            return new CashoutManager(Cntx);
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Must run first so that the three flags used below reflect the stored context
                // values and the button check marks.
                SetFilterState(anObject);
                MonetaryManagerDef.GetDefinition(this.Cntx);
                cm = CreateManager();
                cm.SetDefaultCurrencyFromObject(anObject.BaseReference);                
                cm.UpdateMonetaryColInfo(anObject.BaseReference);
                MonetaryObjectManager.CheckEditButtons(anObject, cm.MonetaryColInfo);

                int fiscalYear = Cntx.GetIntValue(anObject.ContextReference, "FiscalYear");
                // int.MinValue marks an unset fiscal year on the context; the year containing
                // today's date is used instead.
                if (fiscalYear == int.MinValue)
                {
                    fiscalYear = CashoutManager.GetFiscalYear(Cntx, DateTime.Today);
                }

                AlfaRefArray refArr = new AlfaRefArray(anObject.BaseReference);
                AlfaDataSet ds = null;

                // The project aggregation flag chooses the summary data set over the detailed one;
                // the tree aggregation flag is passed only to the detailed form.
                if (!this.bAggregateProjectCosts)
                {
                    ds = cm.CreatePresentationDataSet(refArr, fiscalYear, true, this.bAggregateTreeCosts);
                }
                else
                {
                    ds = cm.CreateSummaryPresentationDataSet(refArr, fiscalYear, true);
                }

                // Without a data set the view keeps no data and no legend or fiscal year global is
                // set.
                if (ds == null)
                {
                    return;
                }

                cm.AddAnnualTotals(ds, fiscalYear);                
                cm.AddBusinessCaseColumns(ds, refArr, fiscalYear, bAggregateProjectCosts);                

                // Sum rows, cumulative values and deviation marks are added only when the data set
                // has rows.
                if (ds.Count > 0)
                {
                    cm.AddTotalSumRows(ds);
                    if (this.bShowCumulativeValues)
                        cm.SetCumulativeMonthValues(ds);
                    cm.MarkBudgetDeviations(ds);
                }

                if (this.bAggregateTreeCosts)
                {
                    // Tree aggregation runs after sum rows, cumulative values and deviation marks
                    // have been added.
                    MonetaryManager.AggregateTreeCosts(ds);
                }
                

                anObject.DataSet = ds;
                
                // Legend
                cm.CreateLegend(anObject);

                // Fiscal Year - global value
                anObject.Globals["FiscalYear"] = fiscalYear;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Each toggle flips its flag, saves it on the context instance and refreshes the
                // view, which causes the next OnGetData to read it back through SetFilterState.
                switch (anInfo.Name)
                {
                    case "AggregateTreeCosts":
                        this.bAggregateTreeCosts = !this.bAggregateTreeCosts;
                        Cntx.PutValue(anObject.ContextReference, "AggregateTreeCosts", this.bAggregateTreeCosts);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "AggregateProjectCosts":
                        this.bAggregateProjectCosts = !this.bAggregateProjectCosts;
                        Cntx.PutValue(anObject.ContextReference, "AggregateProjectCosts", this.bAggregateProjectCosts);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "ShowCumulativeValues":
                        this.bShowCumulativeValues = !this.bShowCumulativeValues;
                        Cntx.PutValue(anObject.ContextReference, "ShowCumulativeValues", this.bShowCumulativeValues);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "DistributeBusinessCase":
                        cm.DistributeBusinessCase(anObject.BaseReference);
                        break;
                    case "CopyToForecastProject":
                        // A year of -1 is passed for the project-wide copy, while the year action
                        // passes the displayed fiscal year with the same unset fallback as
                        // OnGetData.
                        cm.TransferBudgetToForecast(anObject.BaseReference, -1);
                        break;
                    case "CopyToForecastYear":
                        int fiscalYear = Cntx.GetIntValue(anObject.ContextReference, "FiscalYear");
                        if (fiscalYear == int.MinValue)
                        {
                            fiscalYear = CashoutManager.GetFiscalYear(Cntx, DateTime.Today);
                        }
                        cm.TransferBudgetToForecast(anObject.BaseReference, fiscalYear);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        /// <summary>
        /// Reads the three flags from the context instance and mirrors each into the checked state
        /// of its button when the view has one.
        /// </summary>
        protected void SetFilterState(AlfaPresentationObject anObject)
        {
            AlfaButton filterButt = null;

            this.bAggregateTreeCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateTreeCosts");
            filterButt = anObject.FindButtonByName("AggregateTreeCosts");
            if (filterButt != null)
            {
                filterButt.Checked = this.bAggregateTreeCosts;
            }

            this.bAggregateProjectCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateProjectCosts");
            filterButt = anObject.FindButtonByName("AggregateProjectCosts");
            if (filterButt != null)
            {
                filterButt.Checked = this.bAggregateProjectCosts;
            }

            this.bShowCumulativeValues = Cntx.GetBoolValue(anObject.ContextReference, "ShowCumulativeValues");
            filterButt = anObject.FindButtonByName("ShowCumulativeValues");
            if (filterButt != null)
            {
                filterButt.Checked = this.bShowCumulativeValues;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Reset for every edit so a stale column from an earlier edit is not reused; the
                // action name is stored only when it parses as a MonetaryCode value.
                anObject.Globals["MonetaryCode"] = "";
                MonetaryCode col;
                if (Enum.TryParse<MonetaryCode>(anInfo.Name, out col))
                {
                    anObject.Globals["MonetaryCode"] = anInfo.Name;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }
    }
}
