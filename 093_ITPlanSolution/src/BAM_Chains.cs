/*
 * For CopyChain, creates a new BAMChain and has BAMCopyManager copy the chain from
 * anInfo.Reference into it. The copy is then named with the translated Copy of prefix, so Order
 * becomes Copy of Order. Every other action is passed to the ObjectRelationDataSet base handler.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BAM_Chains : ObjectRelationDataSet
    {
        public BAM_Chains()
        {

        }

        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnExecuteAction)]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CopyChain")
                {
                    AlfaReference sourceRef = anInfo.Reference;
                    AlfaInstance target = Cntx.CreateInstance("BAMChain");
                    BAMCopyManager cm = new BAMCopyManager(Cntx);
                    // The target is handed to the copy manager together with the source before
                    // CopyChain runs.
                    cm.SetTargetReference(sourceRef, target);
                    cm.CopyChain(sourceRef, target.Reference);
                    string name = Cntx.GetStrValue(sourceRef, "Name");
                    name = SolTr.Translate("Copy of") + " " + name;
                    Cntx.PutValue(target, "Name", name);
                }
                else
                    base.OnExecuteAction(anObject, anInfo);
            }
            catch (Exception e)
            {
                // Failures, including those thrown by the base handler, are recorded on the
                // presentation's error state.
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

    }

}
