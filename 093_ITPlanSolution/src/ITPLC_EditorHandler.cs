/*
 * Checks, when the view is left with bRes true, that NextReviewDate falls between StartDate and
 * EndDate. This check runs after the base handler's exit processing. A violation is stored in the
 * view's error state and is not thrown to the caller.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ITPLC_EditorHandler : ArtifactEditorHandler
    {
        #region Constructors

        public ITPLC_EditorHandler()
            : base()
        {
            // do nothing
        }

        #endregion Constructors

        #region Methods

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                // Base exit processing runs first, and if it already recorded an error the date
                // check is skipped so that error is the one reported.
                base.OnExitView(aView, bRes);
                if (aView.ErrorState.IsError)
                    return;
                try
                {
                    // The check needs all three date controls on the view, and is skipped while
                    // any of the three dates is still DateTime.MinValue.
                    if (CommonUtil.IsPropertyControlAvailable(aView, "StartDate") && CommonUtil.IsPropertyControlAvailable(aView, "EndDate") && CommonUtil.IsPropertyControlAvailable(aView, "NextReviewDate"))
                    {
                        DateTime startDate = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
                        DateTime endDate = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
                        DateTime nextReviewDate = Cntx.GetDateTimeValue(aView.BaseReference, "NextReviewDate");
                        if (startDate != DateTime.MinValue && endDate != DateTime.MinValue && nextReviewDate != DateTime.MinValue)
                        {
                            // Both bounds are inclusive: with a one-year policy, a review date on
                            // the last day passes, while one day later fails.
                            if (nextReviewDate < startDate || nextReviewDate > endDate)
                                throw new AlfaSolutionException(SolTr.Translate("The next review date must be inside start and end date of the policy."));
                        }
                    }
                }
                catch (Exception exc) { aView.ErrorState.Set(exc); }
            }
        }

        #endregion Methods
    }
}
