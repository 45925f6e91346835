namespace AlfaWorkflowCommandPrompt
{
    class EntryPoint
    {
        /// <summary>
        /// The value from ExecuteMain becomes the process exit code seen by schedulers.
        /// </summary>
        static int Main(string[] args)
        {
            WorkflowCommandPromptManager manager = new WorkflowCommandPromptManager();
            return manager.ExecuteMain(args);
        }
    }
}
