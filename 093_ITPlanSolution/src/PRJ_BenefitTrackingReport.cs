/*
 * Same cash-out report as PRJG_CashoutReport, except that its rows are produced by a
 * BenefitTrackingManager returned from the overridden CreateManager.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_BenefitTrackingReport : PRJG_CashoutReport
    {
        public PRJ_BenefitTrackingReport()
            :base()
        {
        }

        protected override CashoutManager CreateManager()
        {
            return new BenefitTrackingManager(Cntx);
        }
    }
}
