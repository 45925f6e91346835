/*
 * Extends the class settings for evaluation types so that each successful add or detach by the
 * base handler is followed by EvaluationManager.Reset.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SettingsEvaluationTypesDataSet : CONF_ClassSettingsDataSet
    {
        public SettingsEvaluationTypesDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnAddInstance(anObject, anInfo);
            // The reset is skipped when the base handler has already put an error into ErrorState,
            // so a failed add does not trigger a reset.
            if (anObject.ErrorState.IsError)
                return;

            try
            {
                EvaluationManager.Reset(Cntx);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnDetachInstance(anObject, anInfo);
            // Same rule as in OnAddInstance: no reset after a failed detach.
            if (anObject.ErrorState.IsError)
                return;

            try
            {
                EvaluationManager.Reset(Cntx);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
