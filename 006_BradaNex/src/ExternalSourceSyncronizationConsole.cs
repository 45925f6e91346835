/*
 * Runs an external source synchronisation job for the project "ITPlan" from a console. It
 * describes the job as a RemoteProcedureCall that names the job class, the method "Execute" and
 * the user's command-line arguments, then executes it locally. The result is a process exit code:
 * 0 on success, or 1 after the exception has been logged.
 */
using System;
using AlfaCore;
using AlfaInterfaceCommon.StandardServerJobs;

namespace BradaNex
{
    public class ExternalSourceSyncronizationConsole : AlfaServerExecutable_Console
    {
        public ExternalSourceSyncronizationConsole(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        public override int ExecuteMain(string[] args)
        {
            // The flag is cleared before base.ExecuteMain runs, so it is already in effect while
            // the base class processes the arguments.
            this.bArgsToLower = false;
            return base.ExecuteMain(args);
        }

        public override void Init()
        {
            base.Init();
            // The four help entries (pool, source, disposeafterquery, idletime) are added after
            // base.Init, so they sit alongside the base class's own arguments.
            this.arguments.AddHelpArgument("pool", "name of external pool", false);
            this.arguments.AddHelpArgument("source", "name of external source", false);
            this.arguments.AddHelpArgument("disposeafterquery", "dispose external connection after query execution", false);
            this.arguments.AddHelpArgument("idletime", "how long to wait (in seconds) for server response before abort the batch", false);
        }

        public override int Execute()
        {
            // Base arguments are read before the user's argument line is gathered and passed on to
            // the job.
            this.ReadBaseArguments();
            string projectName = "ITPlan";
            string jobClassName = "ITPlanSolution.ExternalSourceSyncronizationJob";
            string jobMethodName = "Execute";
            string argumentsLine = this.GetUserCommandLineArguments();
            this.rpc = new RemoteProcedureCall(projectName, jobClassName, jobMethodName, argumentsLine, false, "", null);
            // The exit code is preset to 0, so a run with no exception returns 0 without further
            // changes.
            this.rpc.ExitCode = 0;
            try
            {
                this.ExecuteJobLocal();
            }
            catch (Exception ex)
            {
                // Any exception is turned into exit code 1 and written to the log instead of
                // escaping, so callers only ever see the returned code.
                this.rpc.ExitCode = 1;
                this.logWriter.WriteError(ex);
            }
            return this.rpc.ExitCode;
        }
    }
}
