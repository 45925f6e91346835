/*
 * Runs the full-text search job from the command line. Init declares optional search group,
 * language and table arguments and makes msalias optional. ParseCommandLineArguments can then take
 * msalias, and possibly a search group, from createindex, and it fails if msalias is still
 * missing. Execute either registers an ADIF import event for asynchronous processing and returns
 * 0, or runs the job locally or remotely and returns the ExitCode of a RemoteProcedureCall. Table
 * indices are rebuilt only when that exit code is still 0.
 */
namespace FullTextSearchUtil
{
    using System;
    using System.Collections.Generic;
    using AlfaCore;
    using AlfaCore.Events;
    using AlfaInterfaceCommon.StandardServerJobs;

    public class FullTextSearchUtil_Console : AlfaServerExecutable_Console
    {
        public FullTextSearchUtil_Console(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        public override int ExecuteMain(string[] args)
        {
            // The flag is cleared before the base ExecuteMain runs, so any argument handling
            // inside that call sees the cleared value.
            bArgsToLower = false;
            return base.ExecuteMain(args);
        }

        public override void Init()
        {
            base.Init();

            arguments.AddHelpArgument("searchGroupName", Tr.Translate("<search group name; if not defined, all indexes will be created (rescaned)>"), false);
            arguments.AddHelpArgument("language", Tr.Translate("<language ISO code; if not defined meta-model default culture will be used>"), false);

            arguments.DeleteHelpArgument("logverbose");

            // msalias is not required at parse time because createindex can supply it;
            // ParseCommandLineArguments throws afterwards if neither supplied a value.
            arguments.MandatoryArguments.Remove("msalias");

			arguments.AddHelpArgument("readtables", "<read tables comma-separated read table names>", false);
			arguments.AddHelpArgument("writetables", "<write tables comma-separated write table names>", false);
            //-- database tables where indices will be rebuilt, when execution finishes
            arguments.AddHelpArgument("indextables", "<index tables comma-separated table names to rebuild indices on Completion>", false);
        }

        public override bool ParseCommandLineArguments(string[] args)
        {
            if (!base.ParseCommandLineArguments(args))
                return false;

            if (arguments.ResultArguments["createindex"] != null)
            {
                // When there is more than one result argument, the second key itself (its name,
                // not its value) is stored as the search group name.
                if (arguments.ResultArguments.Count > 1)
                    arguments.ResultArguments.Add("searchgroupname", arguments.ResultArguments.Keys[1]);
                // The value given to createindex is reused as the alias.
                arguments.ResultArguments.Add("msalias", arguments.ResultArguments["createindex"]);
            }
            if (arguments.ResultArguments["msalias"] == null)
                throw new Exception(Tr.Translate("msalias is not defined"));

            return true;
        }

        public override int Execute()
        {
            // Base arguments are read before ms.Alias is consulted below.
            ReadBaseArguments();

            //if job must be executed via Event Framework (async operation), then only corresponding event is registered and this job returns 0
            if (ms.Alias.ExecuteJobAsEvent)
            {
                //-- first create ADIF_Arguments with the scheme name and the user arguments
                ADIF_Arguments userArguments = new ADIF_Arguments();
                userArguments.Scheme = "FullTextSearchUtil";
                userArguments.UserArgs["@SearchGroupName"] = arguments.ResultArguments["searchGroupName"];
                userArguments.UserArgs["@Language"] = arguments.ResultArguments["language"];
                //-- also read/write/index tables are passed on
                userArguments.ReadTables = arguments.ResultArguments["readtables"];
                userArguments.WriteTables = arguments.ResultArguments["writetables"];
                userArguments.IndexTables = arguments.ResultArguments["indextables"];
                // The scheme name is fixed, so a missing FullTextSearchUtil scheme throws
                // AlfaSystemException and no event is registered.
                ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(ms.Context, userArguments.Scheme);
                if (scheme == null)
                    throw new AlfaSystemException(string.Format(Tr.Translate("Provided ADIF scheme {0} does not exist."), userArguments.Scheme));

                //Create event Template
                AEMF_AdifImportEventTemplate ipet = ADIF_SchemeManager.CreateAdifImportEventTemplate(scheme, userArguments);
                //Register it to Event Framework
                ms.EventManager.RegisterEvent(ipet, null, null, null, userArguments.GetUserArgs(), "");
                // The event carries the search group, language and table lists in its user
                // arguments.
                logWriter.WriteInfo(Tr.Translate("FullTextSearch will be executed asynchronously."));
                // A return of 0 here only means the event was registered, not that the search has
                // run.
                return 0;
            }

            rpc = new RemoteProcedureCall("ITPlan", "ITPlanSolution.FullTextSearchUtil", "Execute", GetUserCommandLineArguments(), false);
            // The job counts as a success by default; only the catch block sets the code to 1.
            rpc.ExitCode = 0;

            try
            {
                if (ms.IsRemote())
                    ExecuteJobRemote();
                else
                    ExecuteJobLocal();
            }
            catch (Exception e)
            {
                rpc.ExitCode = 1;
                logWriter.WriteError(e);
            }
            finally
            {
                // This cleanup runs whether or not the job threw, but only for remote execution.
                if (ms.IsRemote())
                    DropJobLogTable();

                // RebuildTableIndices is called only when no exception occurred, so after a
                // failure the indices are left untouched.
                if (rpc.ExitCode == 0)
                    RebuildTableIndices();
            }

            // Returns 0 on success or 1 if the local or remote run threw; the error is logged
            // rather than rethrown.
            return rpc.ExitCode;
        }
    }
}
