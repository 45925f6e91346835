/*
 * Handles duplication of a risk management template. After confirming that the source instance
 * exists, RiskManager copies its contents into the new instance; a missing source or a failed copy
 * is recorded in the error state instead of propagating.
 */
using System;

using QuanoLix;

using AlfaCore;
using PrideRen;
using MibeNor;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKTMPL_Templates : ObjectRelationDataSet
    {
        public RISKTMPL_Templates() { }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                AlfaInstance aSrcInst = Cntx.GetInstance(aSrcRef);
                if (aSrcInst == null)
                {
                    throw new AlfaSolutionException(String.Format(SolTr.Translate("Original object not found ('{0}')."), aSrcRef));
                }

                RiskManager.CopyRiskManagementTemplate(Cntx, aSrcInst, anInfo.Instance);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
