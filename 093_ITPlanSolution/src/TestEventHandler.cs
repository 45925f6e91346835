/*
 * Task event code for the EvenCodeHandler template, covering the begin, execute, end and
 * termination phases. Each phase returns a newly built ErrorState untouched. The class also
 * publishes name constants used when scheduling events.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;

namespace ITPlanSolution
{
    [AlfaClass("EvenCodeHandler")]
    public class TestEventHandler : AlfaExecutable
    {
        /// <summary>
        /// Read by TestScriptHandler.RegisterWakeUpMethod, which schedules the event with this
        /// template name ten seconds ahead.
        /// </summary>
        public const string WAKEUP_EVENT_TEMPLATE = "JobScheduler_WakeUp";

        public const string PARAM_JOBSCHEDULER_TEMPLATE = "JobTemplate_1";

        public const string PARAM_OTHER_1 = "Param_1";

        public const string PARAM_OTHER_2 = "Param_2";

        [AlfaMethod("EvenCodeHandler", "OnBegin")]
        public ErrorState OnBegin(AEMF_TaskEventArg arg)
        {
            return new ErrorState();
        }

        //the main event code, executed during the OnTask()-Phase
        [AlfaMethod("EvenCodeHandler", "OnExecute")]
        public ErrorState OnExecute(AEMF_TaskEventArg arg)
        {
            ErrorState state = new ErrorState();

            return state;
        }

        //always necessary, mustn't be removed
        [AlfaMethod("EvenCodeHandler", "OnEnd")]
        public ErrorState OnEnd(AEMF_TaskEventArg arg)
        {
            return new ErrorState();
        }

        [AlfaMethod("EvenCodeHandler", "OnSolveTermination")]
        public ErrorState OnSolveTermination(AEMF_TaskEventArg arg)
        {
            return new ErrorState();
        }

    }
}
