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
        ReportExecution = 8,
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
