/*
 * Runs a color-rule rescan job from the command line in one of two ways. One way registers an ADIF
 * import event for asynchronous execution. The other builds a remote procedure call to
 * RescanColorRulesJob.Execute and runs it remotely or locally. Main resolves the console class
 * from a standalone app scope and calls ExecuteMain, which sets argument handling before the base
 * class processes the arguments and calls Execute.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using AlfaInterfaceCommon;
using AlfaInterfaceCommon.StandardServerJobs;
using RescanColorRules;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using System.Reflection;


namespace RescanColorRules
{
    class EntryPoint : AlfaInterface
    {
        public EntryPoint(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        /// <summary>
        /// The scope is named after the executing assembly, is disposed once ExecuteMain returns,
        /// and the value ExecuteMain returns becomes the process exit code.
        /// </summary>
        static int Main(string[] args)
        {
            using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<RescanColorRules_Console>(Assembly.GetExecutingAssembly().GetName().Name))
            {
                RescanColorRules_Console appExe = scope.ServiceProvider.GetRequiredService<RescanColorRules_Console>();
                return appExe.ExecuteMain(args);
            }
        }
    }

    /// <summary>
    /// A client that starts job and executes this job as a service.
    /// </summary>
    public class RescanColorRules_Console : AlfaServerExecutable_Console
    {
        public RescanColorRules_Console(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        /// <summary>
        /// bArgsToLower is cleared before delegating, so the base call already sees the new
        /// setting.
        /// </summary>
        public override int ExecuteMain(string[] args)
        {
            bArgsToLower = false; // Because table and step names are always case sensitive.
            return base.ExecuteMain(args);
        }

        public override void Init()
        {
            base.Init();

            arguments.AddHelpArgument("idletime", "<how long to wait (in seconds) for server response before abort the batch>]", false);
            arguments.AddHelpArgument("readtables", "<read tables comma-separated read table names>", false);
            arguments.AddHelpArgument("writetables", "<write tables comma-separated write table names>", false);
            arguments.AddHelpArgument("indextables", "<index tables comma-separated table names to rebuild indices on Completion>", false);
        }

        public override int Execute()
        {
            ReadBaseArguments();

            // Event path: returns 0 right after registering the event, so 0 here only means the
            // event was registered, not that the job finished.
            if (ms.Alias.ExecuteJobAsEvent)
            {
                ADIF_Arguments adif_Arguments = new ADIF_Arguments();
                adif_Arguments.Scheme = "RescanColorRules";

                ADIF_Scheme adif_Scheme = ADIF_SchemeManager.ReadScheme(ms.Context, adif_Arguments.Scheme);
                // A missing scheme throws before any event is registered.
                if (adif_Scheme == null)
                    throw new AlfaSystemException(string.Format(Tr.Translate("Provided ADIF scheme {0} does not exist."), adif_Arguments.Scheme));

                // The table lists are passed on as the raw comma-separated strings from the parsed
                // arguments.
                adif_Arguments.ReadTables = arguments.ResultArguments["readtables"];
                adif_Arguments.WriteTables = arguments.ResultArguments["writetables"];
                adif_Arguments.IndexTables = arguments.ResultArguments["indextables"];

                AEMF_AdifImportEventTemplate changeTemplate = ADIF_SchemeManager.CreateAdifImportEventTemplate(adif_Scheme, adif_Arguments);
                // new System.DateTime() is the default value, DateTime.MinValue.
                ms.EventManager.RegisterEvent(changeTemplate, null, null, null, adif_Arguments.GetUserArgs(), "", new System.DateTime());
                logWriter.WriteInfo(Tr.Translate("RescanColorRulesJob will be executed asynchronously."));

                return 0;
            }

            string ns = "ITPlan";
            string cls = "ITPlanSolution.RescanColorRulesJob";
            string mtd = "Execute";
            string packedArgs = GetUserCommandLineArguments();
            rpc = new RemoteProcedureCall(ns, cls, mtd, packedArgs, false);

            // ExitCode starts at 0 and only the catch block sets it to 1; that value is what
            // Execute returns.
            rpc.ExitCode = 0;

            try
            {
                if (ms.IsRemote())
                    ExecuteJobRemote();
                else
                    ExecuteJobLocal();
            }
            catch (Exception ex)
            {
                rpc.ExitCode = 1;
                logWriter.WriteError(ex);
            }
            finally
            {
                // The job log table is dropped only in remote mode, and the finally block runs
                // even when the job threw.
                if (ms.IsRemote())
                    DropJobLogTable();
            }

            return rpc.ExitCode;
        }
    }


}
