namespace QueryExecutor
{
    class EntryPoint
    {
        /// <summary>
        /// Returns the exit code from ExecuteMain unchanged, so callers of the batch tool see it
        /// directly.
        /// </summary>
        static int Main(string[] args)
        {
            QueryExecutor theInterface = new QueryExecutor();
            int nExitCode = theInterface.ExecuteMain(args);
            return nExitCode;
        }
   }
}
