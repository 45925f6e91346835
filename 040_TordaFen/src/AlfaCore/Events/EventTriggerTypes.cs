/*
 * What can trigger an event, and the states an event can be in. States count up from NONE at zero
 * through CANCELED at ten, and Executed is pinned at twelve.
 */
namespace AlfaCore.Events
{

    public enum EventTriggerTypes
    {
        BRIRITOR, JOB_SCHEDULER, DATA_CAPTURE, OFFLINE_EXECUTION, DATA_ACTION
    }

    public enum EventStates
    {
        NONE,
        PENDING,
        EXECUTING,
        FINISHED,
        ERROR,
        EXECUTION_ERROR,
        EXECUTION_FORCEFULLY_TERMINATED,
        SOLVING_FORCEFULLY_TERMINATED,
        SOLVING_ERROR,
        SOLVING_EXECUTION_ERROR,
        CANCELED,
        Executed = 12,
    }
}
