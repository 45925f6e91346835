/*
 * Runs an ADIF export from the command line. ExecuteMain strips the mode switch and hands the rest
 * to the base class entry point. Init registers the export switches. Execute checks them, resolves
 * the export scheme and merges mail and heartbeat settings, then starts the export, either as a
 * registered event or as a direct DoExport call. When the export succeeds and a target file is
 * named, the resulting ZIP is downloaded afterwards.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using AlfaInterfaceCommon.StandardServerJobs;
using System;
using System.IO;

namespace ADIF_Console
{
    public class ADIF_ExportConsole : ADIF_Console
    {
        public ADIF_ExportConsole(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
        /// <summary>
        /// Drops args[0], the -export switch that Program.Main used to choose this class, so the
        /// base parser sees only the export options; for example {"-export","-scheme","S1"} becomes
        /// {"-scheme","S1"}. Program.Main only gets here with at least one argument.
        /// </summary>
        public override int ExecuteMain(string[] args)
        {
            bArgsToLower = false;
            string[] extractedArgs = new string[args.Length - 1];
            for (int i = 1; i < args.Length; i++)
            {
                extractedArgs[i - 1] = args[i];
            }
            return base.ExecuteMain(extractedArgs);
        }

        public override void Init()
        {
            base.Init();
            // Every switch is registered as optional (last argument false); the rule that a scheme
            // or a scheme file must be given is enforced in Execute instead.
            arguments.AddHelpArgument("scheme", "name of export scheme in database", false);
            arguments.AddHelpArgument("schemefile", "name of export scheme XML file", false);
            arguments.AddHelpArgument("exportfile", "complete ZIP file name", false);
            arguments.AddHelpArgument("unzip", "true/false - unzip archive after export", false);
            arguments.AddHelpArgument("heartbeat", "time period for sending debug emails", false);
            arguments.AddHelpArgument("waittime", "time (minutes) to wait if another ADIF process is running", false);
            arguments.AddHelpArgument("sendermail", "sender of debug email", false);
            arguments.AddHelpArgument("recipientmail", "recepient of debug email", false);

            arguments.AddHelpArgument("readtables", "<read tables comma-separated read table names>", false);
            arguments.AddHelpArgument("writetables", "<write tables comma-separated write table names>", false);
            arguments.AddHelpArgument("indextables", "<index tables comma-separated table names to rebuild indices on Completion>", false);
        }

		public override int Execute()
		{
			ReadBaseArguments();
			string scheme = arguments.ResultArguments["scheme"];
			string schemeFile = arguments.ResultArguments["schemefile"];
			string exportfile = arguments.ResultArguments["exportfile"];
			string unzip = arguments.ResultArguments["unzip"];
			string heartbeat = arguments.ResultArguments["heartbeat"];
			string sendermail = arguments.ResultArguments["sendermail"];
			string recepientmail = arguments.ResultArguments["recipientmail"];
			string waittime = arguments.ResultArguments["waittime"];
			// A missing or unparseable -synchronously value counts as true, so the console waits
			// for the event result unless it is told false.
			if (!bool.TryParse(arguments.ResultArguments["synchronously"], out bool synchronously))
			{
				synchronously = true;
			}

			// Exactly one of -scheme and -schemefile must be given; giving neither or both ends
			// with exit code 1 before anything is sent.
			if (String.IsNullOrEmpty(scheme) && String.IsNullOrEmpty(schemeFile))
			{
				logWriter.WriteError(Tr.Translate("Export scheme name or export scheme XML file must be defined."));
				return 1;
			}

			if (!String.IsNullOrEmpty(scheme) && !String.IsNullOrEmpty(schemeFile))
			{
				logWriter.WriteError(Tr.Translate("Export scheme XML file can not be defined if export scheme name is defined."));
				return 1;
			}

			ADIF_Arguments args = new ADIF_Arguments();
			args.Guid = AlfaGuid.New();
			args.SetUserArgs(arguments.ResultArguments);
			args.SetWaitTime(waittime);
			args.Verbose = logWriter.IsVerboseMode;
			args.ReadTables = arguments.ResultArguments["readtables"];
			args.WriteTables = arguments.ResultArguments["writetables"];
			args.IndexTables = arguments.ResultArguments["indextables"];

			// Only the file name part of -exportfile is stored in IDocFile, while the full path is
			// used later for the download. A non-.zip extension throws here, outside the try block
			// below, so that exception leaves Execute.
			if (!string.IsNullOrEmpty(exportfile))
			{
				FileInfo fi = new FileInfo(exportfile);
				if (!fi.Extension.ToUpperInvariant().Equals(".ZIP"))
				{
					throw new Exception(Tr.Translate("File extension must be .ZIP"));
				}
				args.IDocFile = fi.Name;
			}

			bool unzipOnDownload = false;
			if (!String.IsNullOrEmpty(unzip))
			{
				unzipOnDownload = unzip.ToLowerInvariant().Equals("true");
			}

			ADIF_ExportScheme sch = null;

			// A database scheme must exist and must be an export scheme, otherwise Execute returns
			// exit code 1.
			if (String.IsNullOrEmpty(schemeFile))
			{
				ADIF_Scheme sc = ADIF_SchemeManager.ReadScheme(ms.Context, scheme);
				if (sc == null)
				{
					logWriter.WriteError(String.Format(Tr.Translate("Provided export scheme {0} does not exist."), scheme));
					return 1;
				}
				if (!(sc is ADIF_ExportScheme))
				{
					logWriter.WriteError(Tr.Translate("Provided scheme is not an ADIF export scheme."));
					return 1;
				}
				sch = (ADIF_ExportScheme)sc;
			}
			else
			{
				sch = new ADIF_ExportScheme();
				sch.ReadFromFile(ms, schemeFile);
			}

			ADIF_Export export = new ADIF_Export();
			export.Arguments = args;
			export.SetContext(ms.Context);
			// For a scheme file, the scheme returned by CreateNewExportScheme replaces sch, its
			// name becomes the scheme sent with the job, and DeleteSchemeAfterUse is set.
			if (!String.IsNullOrEmpty(schemeFile))
			{
				sch = export.CreateNewExportScheme(schemeFile);
				scheme = sch.Name;
				args.DeleteSchemeAfterUse = true;
			}
			// Scheme values fill only empty argument fields, with -1 marking an unset heartbeat.
			// The command-line values applied inside the try block come later and therefore win.
			if (string.IsNullOrEmpty(args.RecipientMail) && !string.IsNullOrEmpty(sch.RecipientMail))
			{
				args.RecipientMail = sch.RecipientMail;
			}
			if (string.IsNullOrEmpty(args.SenderMail) && !string.IsNullOrEmpty(sch.SenderMail))
			{
				args.SenderMail = sch.SenderMail;
			}
			if (args.DebugHeartBeat == -1 && sch.DebugHeartBeat != -1)
			{
				args.DebugHeartBeat = sch.DebugHeartBeat;
			}

			int exitCode = 0;
			AlfaReference heartBeatJobRef = null;

			try
			{
				args.Scheme = scheme;

				if (!String.IsNullOrEmpty(heartbeat))
				{
					try
					{
						// An unparseable heartbeat is logged at debug level and ignored, which
						// leaves the value taken from the scheme.
						args.DebugHeartBeat = int.Parse(heartbeat);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Internal, ex.Message, ex);
					}
				}

				if (!string.IsNullOrEmpty(sendermail))
				{
					args.SenderMail = sendermail;
				}

				if (!string.IsNullOrEmpty(recepientmail))
				{
					args.RecipientMail = recepientmail;
				}

				// The model source alias chooses the path: an event registered with the event
				// manager, or a DoExport call made here through a freshly built RPC.
				if (ModelSource.Alias.ExecuteJobAsEvent)
				{
					AEMF_AdifExportEventTemplate adifEventTemplate = ADIF_SchemeManager.CreateAdifExportEventTemplate(sch, args);
					Event ev = ms.EventManager.RegisterEvent(adifEventTemplate, null, null, null, args.GetUserArgs());
					logWriter.WriteInfo(Tr.Translate("ADIF Export Event has been registered."));
					if (synchronously)
					{
						// Waits up to idleTime for the event. Any end state other than FINISHED
						// throws, and the catch below turns that into exit code 1. The event
						// reference is kept only on success, so the download step can find the
						// file through the ADIF session.
						EventExecStatus eventExecStatus = ms.EventManager.CheckWaitEventResult(ev.Reference, idleTime);
						exitCode = (eventExecStatus.State == EventStates.FINISHED) ? 0 : 1;
						if (exitCode == 1)
						{
                            if (!string.IsNullOrWhiteSpace(eventExecStatus.Message))
                            {
                                logWriter.WriteError(eventExecStatus.Message);
                            }
                            throw new AlfaSystemException(eventExecStatus.Message);
						}
						heartBeatJobRef = ev.Reference;
					}
				}
				else
				{
					rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Export", "DoExport", args.GetXml(), false, "ADIF Console", ms.User.Reference);
					rpc.GenerateUid();
					export.DoExport(rpc);
					exitCode = rpc.ExitCode;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Internal, ex.Message, ex);
				exitCode = 1;
			}
			finally
			{
				// The job log table is dropped whether the export succeeded or failed.
				DropJobLogTable();
			}

			// The ZIP is fetched only after a successful export, only when -exportfile was given,
			// and not for an event that was registered without waiting for its result.
			if (exitCode == 0 && !string.IsNullOrEmpty(exportfile) && !(ModelSource.Alias.ExecuteJobAsEvent && !synchronously))
			{
				logWriter.WriteInfo(String.Format(Tr.Translate("Download export ZIP {0}..."), exportfile));
				exitCode = 1;

				// The file name comes first from the export object and, if that is empty, from the
				// ADIF session of the finished event.
				string idocFullPath = export.ExportIDocFileName();
				if (string.IsNullOrEmpty(idocFullPath) && !AlfaReference.IsNullOrEmpty(heartBeatJobRef))
				{
					idocFullPath = export.ExportIDocFileNameFromAdifSession(heartBeatJobRef);
				}
				export.DownloadExportZIP(exportfile, unzipOnDownload, true, idocFullPath);

				exitCode = 0;
				logWriter.WriteInfo(Tr.Translate("File has been downloaded"));
			}

			return exitCode;
		}
	}
}
