namespace AlfaCore
{
    /// <summary>
    /// What a workflow hands to an attached debugger (AlfaWorkflow.Debugger): a message (e.g. when a
    /// step instance is created), the event entry just written, or the e-mails that would be sent.
    /// Members not set stay null ("" for the message).
    /// </summary>
    public class WorkflowDebugArg
    {
        public WorkflowDebugArg()
        {
        }

        public WorkflowDebugArg(string message)
        {
            Message = message ?? "";
        }

        public WorkflowDebugArg(AlfaWorkflowEvent anEvent)
        {
            Event = anEvent;
            if (anEvent != null)
                Message = anEvent.Message ?? "";
        }

        /// <summary>What happened, in words.</summary>
        public string Message { get; set; } = "";

        /// <summary>The event entry that was written, or null.</summary>
        public AlfaWorkflowEvent Event { get; set; }

        /// <summary>The e-mails that would be sent instead of sending them, or null.</summary>
        public EMailInfoArray EMails { get; set; }
    }
}
