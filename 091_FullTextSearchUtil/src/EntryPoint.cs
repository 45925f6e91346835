namespace FullTextSearchUtil
{
    using AlfaInterfaceCommon;
    using AlfaInterfaceCommon.StandardServerJobs;
    using AlfaCore;
	using QuanoLix;
    using AlfaCore.Events;

    internal class EntryPoint
    {
        /// <summary>
        /// Hands control to the console job; its return value becomes the process exit code.
        /// </summary>
        static int Main(string[] args)
        {
            AlfaInterface alfaInterface = new FullTextSearchUtil_Console();
            return alfaInterface.ExecuteMain(args);
        }
    }
}
