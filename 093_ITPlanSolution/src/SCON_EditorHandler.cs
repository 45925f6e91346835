/*
 * Fills an editor view with currency unit labels and the linked template's prices when it opens,
 * and keeps the record's EndDate and yearly price totals up to date. On entering the view and on a
 * button click, SetActivityEndDate runs before CalculateTotalPrices, while a confirmed exit only
 * rewrites the end date. Each public handler catches any exception and records it on the view's
 * error state instead of letting it escape.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Text;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class SCON_EditorHandler : AlfaExecutable
  {
    public SCON_EditorHandler()
    {
    }

    #region Methods

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        // The same monetary unit string goes into all three unit controls, and any of those
        // controls that the view lacks is simply skipped.
        string aCurrUnit = Cntx.CustomUnitManager.MonetaryUnit;

        IAlfaControl aCtrl2 = aView.FindControl("BasePriceUnit");
        if (aCtrl2 != null)
          aCtrl2.Data = aCurrUnit;

        aCtrl2 = aView.FindControl("UsagePriceUnit");
        if (aCtrl2 != null)
          aCtrl2.Data = aCurrUnit;

        aCtrl2 = aView.FindControl("OneTimeFeeUnit");
        if (aCtrl2 != null)
          aCtrl2.Data = aCurrUnit;

        // Template values are shown for display only, taken from the first row returned for the
        // referenced template; prices use the "N2" format, so 1234.5 shows as "1,234.50" under an
        // en-US culture.
        AlfaReference aTemplRef = Cntx.GetRefValue(aView.BaseReference, "Template");
        if (!aTemplRef.IsEmpty)
        {
          AlfaDataSet aDataSet = Cntx.GetDataSet(aTemplRef, "Name,BasePrice,UsagePrice,OneTimeFee", "");
          if (aDataSet.Count > 0)
          {
            aCtrl2 = aView.FindControl("TemplateName");
            if (aCtrl2 != null)
              aCtrl2.Data = aDataSet.GetString(0, "Name");

            aCtrl2 = aView.FindControl("TemplateBasePrice");
            if (aCtrl2 != null)
              aCtrl2.Data = aDataSet.GetReal(0, "BasePrice").ToString("N2");

            aCtrl2 = aView.FindControl("TemplateUsagePrice");
            if (aCtrl2 != null)
              aCtrl2.Data = aDataSet.GetReal(0, "UsagePrice").ToString("N2");

            aCtrl2 = aView.FindControl("TemplateOneTimeFee");
            if (aCtrl2 != null)
              aCtrl2.Data = aDataSet.GetReal(0, "OneTimeFee").ToString("N2");
          }
        }

        // EndDate is written before the totals are computed, so the calculation runs after the end
        // date has been brought into line with Active.
        SetActivityEndDate(aView);
        CalculateTotalPrices(aView);
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnButtonClick")]
    public void OnCalculate(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        SetActivityEndDate(aView);
        CalculateTotalPrices(aView);
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
        // A false bRes means the view was left without confirming, and nothing is written in that
        // case.
        if (!bRes)
          return;

        SetActivityEndDate(aView);
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Shows two totals: TotalPriceCurrYear for today's calendar year and TotalPrice for the
    /// following year. Each control is cleared first and stays empty when CalculateYearSC returns
    /// double.MinValue, which serves here as the no-value marker.
    /// </summary>
    private void CalculateTotalPrices(IAlfaView aView)
    {
      int iYear = 0;

      IAlfaControl aCtrl2 = aView.FindControl("TotalPriceCurrYear");
      if (aCtrl2 != null)
      {
        iYear = DateTime.Today.Year;

        double val = ServiceContractManager.CalculateYearSC(Cntx, aView.BaseReference, iYear);
        aCtrl2.Data = "";
        if (val != double.MinValue)
        {
          AlfaRealValue aRealV = new AlfaRealValue(val);
          aCtrl2.Data = aRealV.ToString();
        }
      }

      aCtrl2 = aView.FindControl("TotalPrice");
      if (aCtrl2 != null)
      {
        iYear = DateTime.Today.Year + 1;

        double val = ServiceContractManager.CalculateYearSC(Cntx, aView.BaseReference, iYear);
        aCtrl2.Data = "";
        if (val != double.MinValue)
        {
          AlfaRealValue aRealV = new AlfaRealValue(val);
          aCtrl2.Data = aRealV.ToString();
        }
      }
    }

    /// <summary>
    /// An active record gets DateTime.MaxValue as an open end. An inactive one gets today's date on
    /// every call, so its end date moves to the day of the latest run.
    /// </summary>
    private void SetActivityEndDate(IAlfaView aView)
    {
      bool bActive = Cntx.GetBoolValue(aView.BaseReference, "Active");
      DateTime dtEndDate = DateTime.Today;
      if (bActive)
      {
        dtEndDate = DateTime.MaxValue;
      }

      Cntx.PutValue(aView.BaseReference, "EndDate", dtEndDate);
    }
    #endregion
  }
}
