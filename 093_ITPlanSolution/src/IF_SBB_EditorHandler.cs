/*
 * Lists the business objects linked through BusinessDataUsage to the interface's From object and
 * reconciles the view's BusinessObjects relations against that list. Related objects that are no
 * longer offered are removed at once, while data is still loading; the others are preselected.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClassAttribute("EditorHandler")]
  public class IF_SBB_EditorHandler :AlfaExecutable
  {
    public IF_SBB_EditorHandler()
    {
    }

    [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
    public void OnGetBusinessObects(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // get selected business objects of interface

        AlfaReference fromRef = Cntx.GetRefValue(aView.BaseReference, "From");
        AlfaSql sql = new AlfaSql("BusinessObject", "BusinessObject.Name", "BusinessObject.Name");
        sql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessObject.REFSTR";
        sql.Where = "BDU.Object = '" + fromRef + "'";

        AlfaDataSet ds = Cntx.GetDataSet(sql);
        AlfaRefArray sel = Cntx.GetRefArrayValue(aView.BaseReference, "BusinessObjects");
        for (int i = 0; i < sel.Count; i++)
        {
          if (ds.Rows.IndexOf(sel[i]) == -1)
          {
            Cntx.RemoveRelation(aView.BaseReference, "BusinessObjects", sel[i]);
          }
          else
          {
            ds.Select(sel[i], true);
          }
        }

        aCtrl.DataSet = ds;
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }
  }
}
