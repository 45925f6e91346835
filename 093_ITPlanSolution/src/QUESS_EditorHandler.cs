/*
 * After a confirmed exit with no error already recorded on the view, recalculates the question set
 * sort numbers for the edited object. Any failure is stored in the view's error state instead of
 * being thrown.
 */
using System;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class QUESS_EditorHandler : AlfaExecutable
    {
        public QUESS_EditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
            {
                return;
            }

            if (aView.ErrorState.IsError)
            {
                return;
            }

            try
            {
                QuestionnaireIndicatorManager.UpdateQuestionSetSortNumber(Cntx, aView.BaseReference);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
