/*
 * Builds a year-by-year investment cost table for the base object and writes the user's edits back
 * through a ProjectCostManager. OnGetData reads the tree-aggregation toggle and the
 * StartPoint/EndPoint years from the context, creates a fresh manager, and publishes the dataset
 * and the resolved years. OnExecuteAction and OnCostValueChanged reuse that manager and those
 * years, so they depend on OnGetData having run first. Saving happens inside a transaction that is
 * opened only when none is already active. OnBeforeEdit records in Globals which monetary code an
 * edit action targets.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_CostsDataSet : AlfaExecutable
  {
    /// <summary>
    /// Mirrors the "AggregateTreeCosts" context value; OnExecuteAction flips it and writes it back
    /// so the next OnGetData reads the same state.
    /// </summary>
    private bool bAggregateTreeCosts = false;

    /// <summary>
    /// Recreated on every OnGetData and shared with the action and save handlers, which use its
    /// years and currency settings.
    /// </summary>
    private ProjectCostManager manager = null;

    /// <summary>
    /// int.MinValue marks a year as not yet read; the defaults below key off this sentinel. The
    /// fields are reset on each OnGetData, so a cleared context value falls back to its default;
    /// between calls they keep the last resolved years.
    /// </summary>
    private int iStart = int.MinValue;
    private int iEnd = int.MinValue;

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        bAggregateTreeCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateTreeCosts");
        // The toggle button's checked state follows the stored context value, so the UI matches
        // what the data reflects.
        AlfaButton ab = anObject.FindButtonByName("AggregateTreeCosts");
        if (ab != null)
        {
          ab.Checked = bAggregateTreeCosts;
        }

        MonetaryManagerDef man = MonetaryManagerDef.GetDefinition(Cntx);

        manager = new ProjectCostManager(Cntx);
        manager.UnifyCurrency = true;

        MonetaryObjectManager.CheckEditButtons(anObject, man.ArchitectureCosts);

        iStart = int.MinValue;
        iEnd = int.MinValue;
        string sStart = Cntx.GetStrValue(anObject.ContextReference, "StartPoint");
        if (sStart != "")
        {
          try
          {
            // A non-numeric value is ignored and the year falls back to its default.
            iStart = int.Parse(sStart);
          }
          catch
          {
          }
        }
        string sEnd = Cntx.GetStrValue(anObject.ContextReference, "EndPoint");
        if (sEnd != "")
        {
              try
              {
                iEnd = int.Parse(sEnd);
              }
              catch
            {
            }
            }

            // Example with Y as the current year: neither year set gives Y..Y+3; only an end year
            // E gives E-1..E+2 is not reached because the end stays E, giving E-1..E; only a start
            // S gives S..S+3.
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
            // Clamping means an inverted range collapses to the single start year instead of an
            // empty one.
            if (iEnd < iStart)
            {
                iEnd = iStart;
            }

            manager.StartYear = iStart;
            manager.EndYear = iEnd;
            // Only monetary codes marked visible in the architecture cost definition are loaded.
            manager.MonetaryCode = man.ArchitectureCosts.GetVisibleMonetaryCodes();

            AlfaReference currency = Cntx.GetRefValue(anObject.BaseReference, "Currency");
            // An empty Currency reference leaves the manager's own default currency in place.
            if (!currency.IsEmpty)
            {
              manager.SetDefaultCurrency(currency);
            }

            AlfaDataSet ds = manager.CreateInvestmentCostDataSet(anObject.BaseReference, false, true, currency, false, true);
            // On a null result the presentation object keeps whatever dataset it already had.
            if (ds == null) return;

            if (bAggregateTreeCosts)
            {
              // Values are converted to one currency before summing, so parent totals never add
              // amounts in different currencies.
              manager.ConvertDataSetToDefaultCurrency(ds);
              MonetaryManager.AggregateTreeCosts(ds);
            }

            (anObject as PageableDataSetBasedPO).DataSet = ds;
            // Resolved years are exposed in Globals so the presentation can label its year
            // columns.
            anObject.Globals["CostStartYear"] = iStart;
            anObject.Globals["CostEndYear"] = iEnd;
          }
        catch (Exception ex)
        {
          anObject.ErrorState.Set(ex, AppError.Error);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        switch (anInfo.Name)
        {
          case "TransferFromBusinessCase":
            // Both transfers use the year range resolved by the last OnGetData.
            manager.TransferFromBusinessCase(anObject.BaseReference, iStart, iEnd);
            break;
          case "TransferFromSkillRequests":
            manager.TransferCostsFromResources(anObject.BaseReference, iStart, iEnd);
            break;
              case "AggregateTreeCosts":
              bAggregateTreeCosts = !bAggregateTreeCosts;
              // The new state is persisted to the context and the context instance refreshed, so
              // the next OnGetData rebuilds the table with or without aggregation.
              Cntx.PutValue(anObject.ContextReference, "AggregateTreeCosts", bAggregateTreeCosts);
              anObject.View.UpdateContextInstance();
              break;

              }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnMasterPropertyValueChanged")]
    public void OnCostValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      AlfaDataSet ds = (anObject as PageableDataSetBasedPO).DataSet;
      if (ds == null || manager == null) return;

      try
      {
        // if we can't create our own transaction, it means there is already
        // a transaction in progress (e.g. the program is being run from a script)
        bool bOwnTransaction = Cntx.ModelSource.GetActiveTransaction() == null;

        // did we commit?
        bool bCommitted = false;
        // When a transaction is already active, this handler neither starts nor ends one and the
        // outer transaction decides the outcome.
        if (bOwnTransaction) Cntx.StartTransaction();
        try
        {
          manager.SetCosts(ds);

          // Set only after SetCosts returns; if it throws, the finally block ends an own
          // transaction with false and the error goes to the catch below.
          bCommitted = true;
        }
        finally
        {
          if (bOwnTransaction) Cntx.EndTransaction(bCommitted);
        }
        anInfo.RescanAfterExecution = true;
        if (bCommitted)
        {
          // Clearing the Changed flags marks every row, including nested tree rows, as saved after
          // a successful write.
          foreach (AlfaDataSetRow row in ds.TraverseAllRows())
          {
            row.Changed = false;
          }
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Cleared first so an action name that is not a MonetaryCode member leaves the value empty
        // rather than stale.
        anObject.Globals["MonetaryCode"] = "";
        MonetaryCode mc;
        if (Enum.TryParse<MonetaryCode>(anInfo.Name, out mc))
        {
          anObject.Globals["MonetaryCode"] = anInfo.Name;
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
