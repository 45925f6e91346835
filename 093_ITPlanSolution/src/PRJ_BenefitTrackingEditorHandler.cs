/*
 * Reuses the cashout editor with a BenefitTrackingManager, making the manager's MonetaryCode the
 * editable columns.
 */
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class PRJ_BenefitTrackingEditorHandler : PRJ_CashoutEditorHandler
  {
    protected override CashoutManager CreateManager()
    {
      return new BenefitTrackingManager(Cntx);
    }

    protected override MonetaryCode GetEditColumns(AlfaReference anObjRef)
    {
      // The base OnEnterView calls CreateManager before GetEditColumns, so manager is set here.
      return manager.MonetaryCode;
    }
  }
}
