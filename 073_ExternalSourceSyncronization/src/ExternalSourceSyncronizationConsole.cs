/*
 * Runs the external source synchronization job from the command line. Init adds four optional
 * arguments to the base ones, and Execute reads them and then takes one of two paths. One path
 * registers an asynchronous ADIF import event built from those arguments and returns 0. The other
 * runs the job through a remote procedure call, remotely or locally depending on the context, and
 * returns the exit code kept on that call object, which is 1 when the job throws.
 */
using System;
using System.Collections.Specialized;

using AlfaInterfaceCommon;
using AlfaCore;
using QuanoLix;
using AlfaCore.Events;

namespace ExternalSourceSyncronization
{
    public class ExternalSourceSyncronizationConsole : AlfaInterfaceCommon.StandardServerJobs.AlfaServerExecutable_Console
    {
        public ExternalSourceSyncronizationConsole(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        public override int ExecuteMain(string[] args)
        {
            // Set before delegating so the value is already in place when the base run starts.
            bArgsToLower = false;
            return base.ExecuteMain(args);
        }

        public override void Init()
        {
            base.Init();

            // External Source synchronization arguments
            arguments.AddHelpArgument("pool", "name of external pool", false);
            arguments.AddHelpArgument("source", "name of external source", false);
            arguments.AddHelpArgument("disposeafterquery", "dispose external connection after query execution", false);
            arguments.AddHelpArgument("idletime", "how long to wait (in seconds) for server response before abort the batch", false);
        }

        public override int Execute()
        {
            // Called first so the base arguments are read before the context and parsed arguments
            // are used below.
            ReadBaseArguments();

            if (this.ms.Alias.ExecuteJobAsEvent)
            {
                // registruje sa asynchronna udalost s parametrami ziskanymi z command line
                ADIF_Arguments args = new ADIF_Arguments();
                args.Scheme = "ExternalSourceSynchronization";
                // Keys match the names registered in Init; a missing argument makes the
                // NameValueCollection indexer return null, and that null is stored as it is.
                args.UserArgs["@Pool"] = ((NameValueCollection)this.arguments.ResultArguments)["pool"];
                args.UserArgs["@Source"] = ((NameValueCollection)this.arguments.ResultArguments)["source"];
                args.UserArgs["@DisposeAfterQuery"] = ((NameValueCollection)this.arguments.ResultArguments)["disposeafterquery"];
                args.UserArgs["@IdleTime"] = ((NameValueCollection)this.arguments.ResultArguments)["idletime"];

                ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(this.ms.Context, args.Scheme);
                // A scheme that cannot be read stops the job with an exception, and no event is
                // registered.
                if (scheme == null)
                    throw new AlfaSystemException(string.Format(Tr.Translate("Provided ADIF scheme {0} does not exist."), args.Scheme));

                AEMF_AdifImportEventTemplate eventTemplate = ADIF_SchemeManager.CreateAdifImportEventTemplate(scheme, args);
                this.ms.EventManager.RegisterEvent(eventTemplate, null, null, null, args.GetUserArgs());
                this.logWriter.WriteInfo(Tr.Translate("Import will be executed asynchronously."));
            }
            else
            {
                this.rpc = new RemoteProcedureCall("ITPlan", "ITPlanSolution.ExternalSourceSyncronizationJob", "Execute", this.GetUserCommandLineArguments(), false);
                // Starts at 0 so a run with no exception reports success; the catch below switches
                // it to 1.
                this.rpc.ExitCode = 0;

                try
                {
                    if (this.ms.IsRemote())
                        this.ExecuteJobRemote();
                    else
                        this.ExecuteJobLocal();
                }
                catch (Exception ex)
                {
                    this.rpc.ExitCode = 1;
                    this.logWriter.WriteError(ex);
                }
                finally
                {
                    // Runs whether or not the job threw, but only in the remote case.
                    if (this.ms.IsRemote())
                        this.DropJobLogTable();
                }

                return this.rpc.ExitCode;
            }

            // successfull
            return 0;
        }
    }
}
