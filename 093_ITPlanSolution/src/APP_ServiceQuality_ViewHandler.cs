/*
 * Fills a control with the BusinessService names whose Provider contains the view's base object.
 * It keeps the context object's current BusinessService selected if it appears in that list and
 * clears it otherwise, then inserts a blank first row.
 */
using System;
using AlfaCore;

namespace ITPlanSolution
{

   [AlfaClass("ViewHandler")]
  public class APP_ServiceQuality_ViewHandler : AlfaExecutable
  {

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetServices(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
    {
      try
      {
        AlfaSql sql = new AlfaSql("BusinessService", "Name");
        sql.Where = "Provider Contains '" + aView.BaseReference?.ToString() + "'";

        AlfaDataSet ds = Cntx.GetDataSet(sql);
        QuanoLix.AlfaReference currentDocHandbook = Cntx.GetRefValue(aView.ContextReference, "BusinessService");
        // A value that the filtered list does not offer would no longer match any row, so it is
        // cleared on the context object.
        if (!ds.GetRowsReferences().Contains(currentDocHandbook))
        {
          Cntx.ClearValue(aView.ContextReference, "BusinessService");
        }else
        {
          ds.Select(currentDocHandbook, true);
        }

        ds.InsertRow(0);
        aCtrl.DataSet = ds;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e);
      }
    }
  }
}
