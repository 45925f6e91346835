namespace AlfaCore.Events
{
    public enum EventTypes
    {
        None = 0,
        Briritor_StartAdifImport = 1,
        Briritor_StartAdifExport = 2,
        Briritor_StartWorkflow = 3,
        RestCall = 4,
        Task = 5,
        Publication = 6,
        Offline_Execution = 7,
        /// New member: the wake-up event of a job schedule (a kind of its own; the job scheduler looks
        /// events up by this name); Timed, Job and PendingEvent are the names its callers use for it.
        WAKEUP = 9,
    }

    public enum EventCompletionStatusType
    {
        /// <summary>
        /// FAILURE is 0, so a completion status that was never set reads as failure.
        /// </summary>
        FAILURE,
        SUCCESS,
        Unknown = 2,
    }
}
