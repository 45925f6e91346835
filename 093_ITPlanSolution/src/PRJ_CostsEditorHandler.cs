/*
 * Edits an object's investment costs over a year range in a cost table. OnEnterView runs only when
 * the view has a CostTable control; it builds a ProjectCostManager from the view's globals and the
 * monetary definition, then creates the data set that OnGetCosts hands out. OnExitView writes the
 * edited table back through that same manager, so it depends on OnEnterView having set it up.
 */
using System;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class PRJ_CostsEditorHandler : AlfaExecutable
  {
    private ProjectCostManager manager = null;
    private AlfaDataSet dsCosts = null;
    /// <summary>
    /// Editable monetary columns; defaults to the definition's editable codes, and is replaced by a
    /// MonetaryCode global when that parses as an enum name.
    /// </summary>
    private MonetaryCode editColumns = MonetaryCode.All;
    
    public PRJ_CostsEditorHandler()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        if (aView.FindControl("CostTable") == null)
          return;

        int iStartYear = (int)aView.Globals["CostStartYear"];
        int iEndYear = (int)aView.Globals["CostEndYear"];
        MonetaryManagerDef mmDef = MonetaryManagerDef.GetDefinition(Cntx);
        editColumns = mmDef.ArchitectureCosts.GetEditableMonetaryCodes();

        manager = new ProjectCostManager(Cntx);
        manager.SetDefaultCurrencyFromObject(aView.BaseReference);
        manager.UnifyCurrency = true;
        manager.MonetaryCode = mmDef.ArchitectureCosts.GetVisibleMonetaryCodes();
        manager.SetYearRange(iStartYear, iEndYear);

        string sMonetaryCode = aView.Globals["MonetaryCode"] as string;
        if (!string.IsNullOrEmpty(sMonetaryCode) && Enum.TryParse(sMonetaryCode, out MonetaryCode mc))
          editColumns = mc;
        // ExchangeDebt is made read-only before the editable set is opened, so for any code in
        // both sets the second call decides.
        manager.SetColumnsReadOnly(MonetaryCode.ExchangeDebt, true);
        manager.SetColumnsReadOnly(editColumns, false);
        dsCosts = manager.CreateInvestmentCostDataSet(aView.BaseReference, false, true, AlfaReference.Empty);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetCosts(AlfaPresentationDataSet anObject)
    {
      try
      {
        anObject.DataSet = dsCosts;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
        anObject.CaptionBarString = e.Message;
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
        if (!bRes)
          return;
        // Cancelled views and views without the table save nothing; the grid is read back from the
        // control.
        AlfaDataSet ds = aView.GetControlDataSet("CostTable");
        if (ds == null)
          return;
        this.manager.SetCosts(ds);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
