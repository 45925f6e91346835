namespace AlfaCore.Events
{

    public enum EventTriggerTypes
    {
        BRIRITOR, JOB_SCHEDULER, DATA_CAPTURE, OFFLINE_EXECUTION, DATA_ACTION,
        objectButton = 5,
        ObjectCreated = 6,
    }

    /// <summary>
    /// NONE is 0, so an event state that was never set reads as NONE.
    /// </summary>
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
        Failed = 11,
        Executed = 12,
        INITIAL = 13,
        Finished = FINISHED,
        /// Names that the callers use for FINISHED (the event ran to its end).
        COMPLETED = FINISHED, Completed = FINISHED, Done = FINISHED, ECMD_Success = FINISHED, Ok = FINISHED,
        /// Names that the callers use for Executed (ran, with remarks).
        Warning = Executed, SuccessfulWithErrors = Executed,
        /// Names that the callers use for ERROR, EXECUTION_ERROR and Failed.
        Error = ERROR, SendingFeedbackError = ERROR, SuccessfulWithFatalErrors = ERROR,
        ExecutionError = EXECUTION_ERROR, FailedWithError = Failed,
        /// Names that the callers use for CANCELED and EXECUTION_FORCEFULLY_TERMINATED.
        Cancelled = CANCELED, Canceled = CANCELED, STOPPED = CANCELED,
        ExecutionForcefullyTerminated = EXECUTION_FORCEFULLY_TERMINATED, Timeout = EXECUTION_FORCEFULLY_TERMINATED,
        /// Names that the callers use for EXECUTING and PENDING (registered, waiting or postponed).
        Executing = EXECUTING, RUNNING = EXECUTING, Pending = PENDING, WAITING = PENDING, Waiting = PENDING,
        EventState_Registered = PENDING, Postponed_RT = PENDING, BackReg_RT = PENDING, WakeUpEvent = PENDING,
    }
}
