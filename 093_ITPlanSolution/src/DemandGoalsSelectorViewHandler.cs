/*
 * Fills the selector controls of a demand goals view: a tree of organisation units built from the
 * top-level units, and a list of two years. OnEnterView does nothing; each control handler
 * preselects the first row and sends exceptions to the view's error state.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin; 

namespace ITPlanSolution
{
  [AlfaClass("ViewHandler")]
  public class DemandGoalsSelectorViewHandler : AlfaExecutable
  {

    #region Methods

    [AlfaMethod("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
    }

    #region OrgaUnits

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetOrgaUnits(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // create the sql
        AlfaSql sql2 = new AlfaSql("OrgaUnit", "ShortName", "ShortName");
        // Top-level units are those with no BelongsTo; their references seed CreateTreeDataSet,
        // which replaces this result with a ShortName/Name tree expanded along ConsistsOf.
        sql2.Where = "BelongsTo IS NULL";

        aCtrl.DataSet = this.Cntx.GetDataSet(sql2);
        aCtrl.DataSet =
          CommonUtil.CreateTreeDataSet(this.Cntx, "OrgaUnit", "ConsistsOf", "ShortName,Name",
          "ShortName", aCtrl.DataSet.GetRowsReferences());
        // Guards against having no org units, where row 0 would not exist.
        if (aCtrl.DataSet.Count > 0)
          aCtrl.DataSet.Select(0, true);
      }

      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    #endregion

    #region Years

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        int thisYear = DateTime.Today.Year;
        AlfaStrArray list = new AlfaStrArray();

        // For current year Y the list is Y then Y+1.
        list.Add(thisYear.ToString());
        list.Add((thisYear + 1).ToString());


        aCtrl.DataSet = this.Cntx.CreateStringDataSet(list, false, false, false);
        // Preselects the current year; the list always holds two rows, so index 0 exists.
        aCtrl.DataSet.Select(0, true);

      }

      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    #endregion

    #endregion
  }
}
