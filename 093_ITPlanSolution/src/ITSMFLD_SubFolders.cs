/*
 * Handles strategy map folders nested under another folder, where the strategy is not the base
 * reference itself but is read from the parent's ITStrategy property. Creating a folder stamps the
 * parent's strategy onto the new instance, so every subfolder stays bound to the same strategy as
 * its parent. Duplicating deep-copies the source folder's content under that strategy and prefixes
 * the name with "Copy of". The selector offers only folders of that strategy. Each handler records
 * exceptions on the presentation object's error state.
 */
using System;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class ITSMFLD_SubFolders : ObjectRelationDataSet
{
    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(PrideRen.AlfaPresentationObject anObject,
        PrideRen.AlfaActionInfo anInfo)
    {
        try
        {
            base.OnCreateInstance(anObject, anInfo);
            // The base reference here is the parent folder, so the strategy is looked up through
            // its ITStrategy property instead of being used directly.
            AlfaReference strategyRef = Cntx.GetRefValue(anObject.BaseReference, "ITStrategy");
            Cntx.PutValue(anInfo.Instance, "ITStrategy", strategyRef);
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }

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
            if (srcInstance == null)
            {
                // A missing source stops the method before any folder content or name is written
                // to the new instance.
                throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));
            }

            AlfaInstance newInstance = anInfo.Instance;
            // Reads the strategy through the parent folder, unlike the root-level handler, which
            // uses the base reference directly.
            AlfaReference strategyRef = Cntx.GetRefValue(anObject.BaseReference, "ITStrategy");
            ITStrategyManager.CopyMapFolderFull(
                Cntx,
                srcInstance,
                newInstance,
                strategyRef,
                true);

            string copyName = Cntx.GetStrValue(srcInstance, "Name");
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
            AlfaReference strategyRef = Cntx.GetRefValue(anObject.BaseReference, "ITStrategy");
            // Limits the selection to ITStrategyMapFolder instances that belong to the parent
            // folder's strategy.
            anInfo.SelectorInfo.AddClassSql("ITStrategyMapFolder",
                "ITStrategy Contains '" + strategyRef + "'");
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }
}
