/*
 * Presentation handler that reuses the whole cashout data flow but supplies a
 * BenefitTrackingManager in place of the default CashoutManager.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_BenefitTrackingDataSet : PRJ_CashoutDataSet
    {
        public PRJ_BenefitTrackingDataSet()
        {
        }

        protected override CashoutManager CreateManager()
        {
            return new BenefitTrackingManager(Cntx);
        }
    }
}
