/*
 * When the view opens, asks RiskManager for the two indicator types of the group in the view's
 * base reference and uses their names as the captions of the controls bound to LimitOne and
 * LimitTwo. Captions change only when both references come back non-empty. A missing control is
 * skipped, and any exception is recorded in the view's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class RISKGR_Profolio_ViewHandler : AlfaExecutable
    {
        public RISKGR_Profolio_ViewHandler() { }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                RiskManager riskMngr = new RiskManager(Cntx);
                AlfaReference xRef = AlfaReference.Empty;
                AlfaReference yRef = AlfaReference.Empty;
                riskMngr.GetGroupRiskIndicatorTypes(aView.BaseReference, ref xRef, ref yRef);
                if (!xRef.IsEmpty && !yRef.IsEmpty)
                {
                    AlfaControl ctrlX = aView.FindControlByProperty("LimitOne");
                    if (ctrlX != null)
                    {
                        ctrlX.Caption = Cntx.GetStrValue(xRef, "Name");
                    }
                    AlfaControl ctrlY = aView.FindControlByProperty("LimitTwo");
                    if (ctrlY != null)
                    {
                        ctrlY.Caption = Cntx.GetStrValue(yRef, "Name");
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
