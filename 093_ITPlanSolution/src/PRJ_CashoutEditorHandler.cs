/*
 * Edits a project's cashout figures one fiscal year at a time. OnEnterView finds the project's
 * year range, picks and clamps the selected year, and builds a one-column year list with the lists
 * years and datasets kept index-aligned to its rows. OnGetData builds the presentation data set
 * for the selected year the first time it is shown and caches it; OnExitView saves each cached
 * set. Subclasses change the manager and editable columns through CreateManager and
 * GetEditColumns.
 */
using System;
using System.Collections;
using QuanoLix;
using PrideRen;
using AlfaCore;
using System.Globalization;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class PRJ_CashoutEditorHandler : AlfaExecutable
  {
    protected CashoutManager manager;
    protected AlfaDataSet dsYears;
    protected int fiscalYear = -1;
    /// <summary>
    /// years[i] is the year of row i in dsYears, and datasets[i] caches its data set or holds null
    /// until shown.
    /// </summary>
    protected AlfaIntArray years = new AlfaIntArray();
    protected ArrayList datasets = new ArrayList();
    protected MonetaryCode editColumns = MonetaryCode.All;

    protected virtual CashoutManager CreateManager()
    {
      return new CashoutManager(Cntx);
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        int beginYear = -1;
        int endYear = -1;
        CashoutManager.GetProjectFiscalYearRange(Cntx, aView.BaseReference, ref beginYear, ref endYear);
        // With no known range both ends are today's fiscal year, giving a single row.
        if(beginYear == -1 || endYear == -1)
        {
          beginYear = CashoutManager.GetFiscalYear(Cntx, DateTime.Today);
          endYear = CashoutManager.GetFiscalYear(Cntx, DateTime.Today);
        }

        fiscalYear = (int)aView.Globals["FiscalYear"];
        // A year of zero or less falls back to today's fiscal year.
        if(fiscalYear <= 0)
          fiscalYear = CashoutManager.GetFiscalYear(Cntx, DateTime.Today);

        // The year is clamped into the range: for 2021 to 2023 and a global 2025, 2023 is
        // selected.
        if(fiscalYear < beginYear)
          fiscalYear = beginYear;
        else if(fiscalYear > endYear)
          fiscalYear = endYear;

        dsYears = Cntx.CreateDataSet("", "");
        dsYears.AddColumn("Year", AlfaValueType.String, false);
        for(int i = beginYear; i <= endYear; i++)
        {
          AlfaDataSetRow row = dsYears.AddEmptyRow();
          // Invariant culture keeps the year text free of locale digit grouping.
          string year = i.ToString(CultureInfo.InvariantCulture);
          row.Values[0].Set(year);
          // Count - 1 is the row just added, so the row matching fiscalYear starts selected.
          if(i == fiscalYear)
            dsYears.Select(dsYears.Count - 1, true);
          years.Add(i);
          datasets.Add(null);
        }

        // The manager must exist before GetEditColumns, since overrides read it.
        manager = CreateManager();
        editColumns = GetEditColumns(aView.BaseReference);
        
        // Optional override of the editable monetary columns
        string editType = aView.Globals["MonetaryCode"] as string;
        // Enum.TryParse is case-sensitive here and also accepts comma-separated flag names or a
        // number; unparsable text keeps the computed columns.
        if(!String.IsNullOrEmpty(editType) && 
			          Enum.TryParse(editType, out MonetaryCode mc))
        {
          editColumns = mc;
        }

        manager.SetDefaultCurrencyFromObject(aView.BaseReference);
        // Every monetary column is locked first, then only the editable ones are unlocked.
        manager.SetColumnsReadOnly(MonetaryCode.All, true);
        manager.SetColumnsReadOnly(editColumns, false);
      }
      catch(Exception e)
      {
        aView.ErrorState.Set(e, AppError.None);
      }
    }

    protected virtual MonetaryCode GetEditColumns(AlfaReference anObjRef)
    {
			bool cashoutBudgeComplete = Cntx.GetBoolValue(anObjRef, "CashoutBudgetComplete");

      // Editable architecture cost codes plus Forecast; Budget is removed once the cashout budget
      // is marked complete.
      MonetaryCode result = MonetaryManagerDef.GetDefinition(Cntx).ArchitectureCosts.GetEditableMonetaryCodes();
      result |= MonetaryCode.Forecast;

      if(cashoutBudgeComplete == true)
      {
        result &= ~MonetaryCode.Budget;
      }

      return result;
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        aCtrl.DataSet = dsYears;
      }
      catch(Exception e)
      {
        aView.ErrorState.Set(e, AppError.None);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        anObject.HasToolBar = false;
        // Only the first selected year is used; with no selection the presentation gets a null
        // data set.
        AlfaIntArray selection = dsYears.SelectedIndexes;
        AlfaDataSet ds = null;
        if(selection != null && selection.Count > 0)
        {
          int index = selection[0];
          // fiscalYear follows the selection, and the data set for a year is created once and
          // reused on later visits.
          fiscalYear = years[index];
          if(datasets[index] == null)
          {
            ds = manager.CreatePresentationDataSet(new AlfaRefArray(anObject.BaseReference), fiscalYear, false, false);
            datasets[index] = ds;
          }
          else
          {
            ds = (AlfaDataSet)datasets[index];
          }
        }
        anObject.DataSet = ds;
      }
      catch(Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
        if(!bRes)
          return;

        // Years never displayed still hold null and are not saved.
        for(int i = 0; i < datasets.Count; i++)
        {
          AlfaDataSet ds = (AlfaDataSet)datasets[i];
          if(ds != null)
            manager.SetCosts(ds, true);
        }
      }
      catch(Exception e)
      {
        aView.ErrorState.Set(e, AppError.None);
      }
    }
  }
}
