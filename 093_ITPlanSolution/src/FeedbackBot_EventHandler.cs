/*
 * Handles a task event by handing its parameters to a feedback manager built on the context's
 * model source. It returns a translated success state, or an ErrorState wrapping the exception if
 * processing throws.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;

namespace ITPlanSolution
{
    [AlfaClass("EvenCodeHandler")]
    public class FeedbackBot_EventHandler : AlfaExecutable
    {
        [AlfaMethod("EvenCodeHandler", "OnExecute")]
        public ErrorState OnExecute(AEMF_TaskEventArg arg)
        {
            ErrorState MyErrorState = new ErrorState();
            MyErrorState.Error = AppError.Ok;
            MyErrorState.Message = SolTr.Translate("Feedback processed.");
            // The manager is created outside the try, so only exceptions from ProcessFeedback
            // become an error state; a failure here propagates to the caller.
            FeedbackBotManager manager = new FeedbackBotManager(Cntx.ModelSource);
            try
            {
                manager.ProcessFeedback(arg.Parameters);
            }
            catch (Exception ex)
            {
                MyErrorState = new ErrorState(ex);
            }
            return MyErrorState;
        }
    }
}
