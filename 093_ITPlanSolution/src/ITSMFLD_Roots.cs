/*
 * Handles duplicating and selecting strategy map folders at the root level, where the presentation
 * object's base reference is itself the strategy. Duplication first runs the inherited copy, then
 * looks up the source instance. It deep-copies the source's folder content into the new instance
 * under that strategy and finally renames the copy. Any exception is recorded on the presentation
 * object's error state instead of reaching the caller.
 */
using System;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class ITSMFLD_Roots : ObjectRelationDataSet
{
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(
        PrideRen.AlfaPresentationObject anObject,
        PrideRen.AlfaActionInfo anInfo,
        AlfaReference aSrcRef
    )
    {
        try
        {
            base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
            AlfaInstance srcInstance = Cntx.ModelSource.GetActualInstance(aSrcRef);
            // A missing source stops the method here, before any folder content or name is written
            // to the new instance.
            if (srcInstance == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));
            }

            AlfaInstance newInstance = anInfo.Instance;
            AlfaReference strategyRef = anObject.BaseReference;
            ITStrategyManager.CopyMapFolderFull(
                Cntx,
                srcInstance,
                newInstance,
                strategyRef,
                true);

            string copyName = Cntx.GetStrValue(srcInstance, "Name");
            // For a source named "Budget" the copy becomes the translated "Copy of" text, a space,
            // then "Budget".
            copyName = SolTr.Translate("Copy of") + " " + copyName;
            Cntx.PutValue(newInstance, "Name", copyName);
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public override void OnGetSelector(PrideRen.AlfaPresentationObject anObject,
        PrideRen.AlfaActionInfo anInfo)
    {
        try
        {
            AlfaReference strategyRef = anObject.BaseReference;
            // Limits the selector to ITStrategyMapFolder instances whose ITStrategy property
            // contains the strategy reference, given as a quoted string.
            anInfo.SelectorInfo.AddClassSql("ITStrategyMapFolder",
                "ITStrategy Contains '" + strategyRef + "'");
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }
}
