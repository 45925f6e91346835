/*
 * Runs an ADIF update from the command line by turning an update scheme XML file into an import
 * scheme and running it through a direct remote procedure call. The first argument is dropped and
 * the scheme file is required. The derived import scheme is saved before its name is put into the
 * arguments and flagged for deletion after use. Mail and heartbeat settings are merged the same
 * way as for imports. Unlike the import console, it has no event path and no file post action, and
 * the job log table is dropped on every exit from the try block.
 */
using System;

using QuanoLix;
using QuanoLix.Cryptography;

using AlfaCore;
using AlfaCore.Events;

using Microsoft.Extensions.DependencyInjection;


namespace ADIF_Console
{
    public class ADIF_UpdateConsole : ADIF_Console
    {

        public ADIF_UpdateConsole(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        public override Int32 ExecuteMain(String[] args)
        {
            bArgsToLower = false;
            // The first argument is dropped, so {a, b, c} is passed on as {b, c}.
            String[] newArgs = new String[args.Length - 1];
            for (Int32 i = 1; i < args.Length; i++)
                newArgs[i - 1] = args[i];
            return base.ExecuteMain(newArgs);
        }
        public override void Init()
        {
            base.Init();
            // Only schemefile is registered as required; Execute still checks it and returns 1
            // when it is empty.
            arguments.AddHelpArgument("schemefile", "name of update scheme XML file", true);
            arguments.AddHelpArgument("heartbeat", "time period for sending debug emails", false);
            arguments.AddHelpArgument("waittime", "time (minutes) to wait if another ADIF process is running", false);
            arguments.AddHelpArgument("sendermail", "sender of debug email", false);
            arguments.AddHelpArgument("recipientmail", "recepient of debug email", false);
            arguments.AddHelpArgument("readtables", "<read tables comma-separated read table names>", false);
            arguments.AddHelpArgument("writetables", "<write tables comma-separated write table names>", false);
            arguments.AddHelpArgument("indextables", "<index tables comma-separated table names to rebuild indices on Completion>", false);
        }
        public override Int32 Execute()
        {
            ReadBaseArguments();

            String updateSchemeFile = arguments.ResultArguments["schemefile"];
            String debugHeartBeat = arguments.ResultArguments["heartbeat"];
            String senderMail = arguments.ResultArguments["sendermail"];
            String recipientMail = arguments.ResultArguments["recipientmail"];
            String logFile = arguments.ResultArguments["logfile"];
            String strWaitTime = arguments.ResultArguments["waittime"];
            if (String.IsNullOrEmpty(updateSchemeFile))
            {
                logWriter.WriteError(Tr.Translate("Update scheme XML file must be defined."));
                return 1;
            }

            ADIF_Arguments Args = new ADIF_Arguments();
            Args.Guid = AlfaGuid.New();

            ///////////////// Read and save Arguments
            Args.SetUserArgs(arguments.ResultArguments);
            Args.SetWaitTime(strWaitTime);
            Args.ReadTables = arguments.ResultArguments["readtables"];
            Args.WriteTables = arguments.ResultArguments["writetables"];
            Args.IndexTables = arguments.ResultArguments["indextables"];

            // The update scheme is read from the file and converted, and the importer saves the
            // resulting import scheme, which needs the context set just before.
            ADIF_UpdateScheme uScheme = new ADIF_UpdateScheme();
            uScheme.ReadFromFile(ms, updateSchemeFile);
            ADIF_ImportScheme iScheme = uScheme.CreateImportScheme(ms);

            ADIF_Import Importer = new ADIF_Import();
            Importer.SetContext(ms.Context);
            Importer.SaveImportScheme(iScheme);

            Importer.Arguments = Args;
            Importer.SetContext(ms.Context);
            Args.Scheme = iScheme.Name;
            // The saved scheme is flagged so it is removed after use.
            Args.DeleteSchemeAfterUse = true;

            // Scheme values fill only empty Args fields, with -1 meaning no heartbeat;
            // command-line values set inside the try override both.
            if (String.IsNullOrEmpty(Args.RecipientMail) && !String.IsNullOrEmpty(iScheme.RecipientMail))
            {
                Args.RecipientMail = iScheme.RecipientMail;
            }
            if (String.IsNullOrEmpty(Args.SenderMail) && !String.IsNullOrEmpty(iScheme.SenderMail))
            {
                Args.SenderMail = iScheme.SenderMail;
            }
            if (Args.DebugHeartBeat == -1 && iScheme.DebugHeartBeat != -1)
            {
                Args.DebugHeartBeat = iScheme.DebugHeartBeat;
            }

            Int32 exitCode = 0;
            try
            {
                if (!String.IsNullOrEmpty(debugHeartBeat))
                {
                    try
                    {
                        // A non-numeric heartbeat is logged and the earlier value is kept.
                        Args.DebugHeartBeat = Int32.Parse(debugHeartBeat);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Application, e.Message, e);
                    }
                }
                if (!String.IsNullOrEmpty(senderMail))
                    Args.SenderMail = senderMail;
                if (!String.IsNullOrEmpty(recipientMail))
                    Args.RecipientMail = recipientMail;

                String xml = Args.GetXml();
                AlfaReference currentUserReference = null;
                // If reading the current user's reference throws, the call goes ahead with a null
                // user reference.
                try
                {
                    currentUserReference = this.ms.User.Reference;
                }
                catch (Exception)
                {
                }
                this.rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Import", "DoImport", xml, false, "ADIF Console", currentUserReference);
                rpc.GenerateUid();
                Importer.DoImport(rpc);
                exitCode = rpc.ExitCode;

                // The RPC's ExitCode is returned unchanged; exceptions become 1, and
                // DropJobLogTable runs either way.
                return exitCode;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                return 1;
            }
            finally
            {
                DropJobLogTable();
            }
        }
    }
}
