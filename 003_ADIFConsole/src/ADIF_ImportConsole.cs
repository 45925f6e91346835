/*
 * Runs an ADIF import from the command line: it drops the first argument, registers the import
 * options, checks that exactly one scheme source is given, and loads the scheme from the database
 * or from an XML file. When the scheme needs data, it either zips a directory into a temporary
 * archive or uses the given zip, then uploads that archive. Mail and heartbeat settings are merged
 * from the scheme and the command line. The import then runs either as a registered event or
 * through a direct remote procedure call. On success the local input is deleted or renamed as the
 * scheme says, and the job log table is dropped on every exit from the try block.
 */
using System;
using System.IO;

using QuanoLix;
using QuanoLix.Cryptography;

using AlfaCore;
using AlfaCore.Events;

using Microsoft.Extensions.DependencyInjection;


namespace ADIF_Console
    {
    /// <summary>
    /// Import variant of the console; it relies on the base class for argument parsing, logWriter,
    /// the model source ms, rpc and idleTime.
    /// </summary>
    public class ADIF_ImportConsole : ADIF_Console
        {
        public ADIF_ImportConsole(IServiceProvider serviceProvider) : base(serviceProvider)
            {
            }

        public override Int32 ExecuteMain(String[] args)
            {
            bArgsToLower = false;
            // The first argument is dropped and the rest are shifted down by one, so {a, b, c} is
            // passed on as {b, c}.
            String[] newArgs = new String[args.Length - 1];
            for (Int32 i = 1; i < args.Length; i++)
                newArgs[i - 1] = args[i];
            return base.ExecuteMain(newArgs);
            }
        public override void Init()
            {
            base.Init();
            // Every option is registered as not required; the rules on which ones must be present
            // are checked in Execute.
            arguments.AddHelpArgument("scheme", "name of import scheme in database", false);
            arguments.AddHelpArgument("schemefile", "name of import scheme XML file", false);
            arguments.AddHelpArgument("importdir", "path for import folder", false);
            arguments.AddHelpArgument("importfile", "path for import .zip file", false);
            arguments.AddHelpArgument("waittime", "time (minutes) to wait if another ADIF process is running", false);
            arguments.AddHelpArgument("heartbeat", "time period for sending debug mails", false);
            arguments.AddHelpArgument("sendermail", "sender of debug email", false);
            arguments.AddHelpArgument("recipientmail", "recepient of debug email", false);
            arguments.AddHelpArgument("readtables", "<read tables comma-separated read table names>", false);
            arguments.AddHelpArgument("writetables", "<write tables comma-separated write table names>", false);
            arguments.AddHelpArgument("indextables", "<index tables comma-separated table names to rebuild indices on Completion>", false);
            }
        public override Int32 Execute()
            {
            ReadBaseArguments();

            String schemeName = arguments.ResultArguments["scheme"];
            String importSchemeFile = arguments.ResultArguments["schemefile"];
            String importFile = arguments.ResultArguments["importfile"];
            String importDirPath = arguments.ResultArguments["importdir"];
            String debugHeartBeat = arguments.ResultArguments["heartbeat"];
            String senderMail = arguments.ResultArguments["sendermail"];
            String recipientMail = arguments.ResultArguments["recipientmail"];
            String strWaitTime = arguments.ResultArguments["waittime"];
            // A missing or unparsable synchronously value leaves bSynch true, so event mode waits
            // for the result by default.
            if (!bool.TryParse(arguments.ResultArguments["synchronously"], out Boolean bSynch))
                bSynch = true;

            // Exactly one scheme source is accepted: giving neither or both returns exit code 1
            // before anything is created.
            if (String.IsNullOrEmpty(schemeName) && String.IsNullOrEmpty(importSchemeFile))
                {
                logWriter.WriteError(Tr.Translate("Import scheme name or import scheme XML file must be defined."));
                return 1;
                }
            if (!String.IsNullOrEmpty(schemeName) && !String.IsNullOrEmpty(importSchemeFile))
                {
                logWriter.WriteError(Tr.Translate("Import scheme XML file can not be defined if import scheme name is defined."));
                return 1;
                }
            ADIF_Arguments Args = new ADIF_Arguments();
            Args.Guid = AlfaGuid.New();

            ///////////////// Read and save Arguments
            Args.SetUserArgs(arguments.ResultArguments);
            Args.SetWaitTime(strWaitTime);
            Args.Verbose = logWriter.IsVerboseMode;
            Args.ReadTables = arguments.ResultArguments["readtables"];
            Args.WriteTables = arguments.ResultArguments["writetables"];
            Args.IndexTables = arguments.ResultArguments["indextables"];

            // The scheme is loaded this early so that ImportDataRequired can be checked; an XML
            // scheme is later replaced by the one the importer creates from the same file.
            ADIF_ImportScheme importScheme = null;
            if (String.IsNullOrEmpty(importSchemeFile))
                {
                // A name must resolve to a stored scheme of the import kind; a missing scheme or
                // another scheme kind ends with exit code 1.
                ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(ms.Context, schemeName);
                if (scheme == null)
                    {
                    logWriter.WriteError(String.Format(Tr.Translate("Provided import scheme {0} does not exist."), schemeName));
                    return 1;
                    }
                else if (!(scheme is ADIF_ImportScheme))
                    {
                    logWriter.WriteError(Tr.Translate("Provided scheme is not an ADIF import scheme."));
                    return 1;
                    }
                importScheme = (ADIF_ImportScheme)scheme;
                }
            else
                {
                importScheme = new ADIF_ImportScheme();
                importScheme.ReadFromFile(ms, importSchemeFile);
                }
            // Input data is checked only when the scheme requires it; then a file or a directory
            // must be given, and the file is used if both are.
            if (importScheme.ImportDataRequired && String.IsNullOrEmpty(importFile) && String.IsNullOrEmpty(importDirPath))
                {
                logWriter.WriteError(Tr.Translate("Import file or directory must be defined."));
                return 1;
                }
            
            
            ADIF_Import Importer = new ADIF_Import();
            Importer.Arguments = Args;
            Importer.SetContext(ms.Context);

            // Set only when a temporary zip is built, so a zip the user supplied is never deleted
            // after upload.
            Boolean bDeleteFileAfterUse = false;
            if (importScheme.ImportDataRequired)
                {
                if (String.IsNullOrEmpty(importFile))
                    {
                    // The temporary archive is written into the import directory itself under a
                    // fresh GUID name, and upper-cased like a given file path.
                    importFile = new DirectoryInfo(importDirPath).FullName + "\\" + AlfaGuid.New() + ".zip";
                    importFile = importFile.ToUpperInvariant();
                    Importer.ZipDirectory(importDirPath, importFile);
                    bDeleteFileAfterUse = true;
                    }
                else
                    importFile = importFile.ToUpperInvariant();
                }

            // For an XML scheme the importer creates a new scheme, whose name goes into Args and
            // which is flagged for deletion after use.
            if (!String.IsNullOrEmpty(importSchemeFile))
                {
                importScheme = Importer.CreateNewImportScheme(importSchemeFile);
                schemeName = importScheme.Name;
                Args.DeleteSchemeAfterUse = true;
                }

            String localImportFile = importFile;
            if (importScheme.ImportDataRequired)
                {
                // Upload happens before the temporary zip is removed; a failed delete is only
                // logged, so the import still runs.
                DocNodeInfo fInfo = Importer.UploadZipFile(importFile);
                if (bDeleteFileAfterUse)
                    {
                    try
                        {
                        File.Delete(importFile);
                        }
                    catch (Exception e)
                        {
                        LogHelper.WriteDebug(LogSubjects.Application, e.Message, e);
                        }
                    }
                // After the upload, importFile holds the name of the stored document, so IDocFile
                // uses that name; PostAction gets the local path kept before the upload.
                if (fInfo != null && !String.IsNullOrEmpty(fInfo.Name))
                    {
                    importFile = fInfo.Name;
                    }
                }

            // Scheme mail and heartbeat values fill only what Args still lacks, with -1 meaning no
            // heartbeat; command-line values applied inside the try override both.
            if (String.IsNullOrEmpty(Args.RecipientMail) && !String.IsNullOrEmpty(importScheme.RecipientMail))
                {
                Args.RecipientMail = importScheme.RecipientMail;
                }
            if (String.IsNullOrEmpty(Args.SenderMail) && !String.IsNullOrEmpty(importScheme.SenderMail))
                {
                Args.SenderMail = importScheme.SenderMail;
                }
            if (Args.DebugHeartBeat == -1 && importScheme.DebugHeartBeat != -1)
                {
                Args.DebugHeartBeat = importScheme.DebugHeartBeat;
                }

            Int32 exitCode = 0;
            try
                {
                Args.Scheme = schemeName;
                // Only the file name, without its folder, goes into IDocFile.
                if (!String.IsNullOrEmpty(importFile))
                    {
                    FileInfo fi = new FileInfo(importFile);
                    Args.IDocFile = fi.Name;
                    }

                if (!String.IsNullOrEmpty(debugHeartBeat))
                    {
                    try
                        {
                        // A non-numeric heartbeat is logged and ignored, keeping the value taken
                        // so far.
                        Args.DebugHeartBeat =  Int32.Parse(debugHeartBeat);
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

                // Event mode registers the job with the user arguments; without bSynch, exitCode
                // stays 0 right after registration, so PostAction runs without waiting for the
                // import itself.
                if (ModelSource.Alias.ExecuteJobAsEvent)
                    {
                    AEMF_AdifImportEventTemplate Templ = ADIF_SchemeManager.CreateAdifImportEventTemplate(importScheme, Args);
                    Event ev = ms.EventManager.RegisterEvent(Templ, null, null, null, Args.GetUserArgs(), "", new DateTime(), 0, 0, "", "", false, null);
                    logWriter.WriteInfo(Tr.Translate("ADIF Import Event has been registered."));
                    if (bSynch)
                        {
                        // Waits using idleTime; any final state other than FINISHED gives exit
                        // code 1, and the thrown exception is caught below, which skips PostAction
                        // and returns 1.
                        EventExecStatus status = ms.EventManager.CheckWaitEventResult(ev.Reference, idleTime);
                        exitCode = status.State != EventStates.FINISHED ? 1 : 0;

                        if (exitCode == 1)
                            {
                            if (!string.IsNullOrWhiteSpace(status.Message))
                                { base.LogWriter.WriteError(status.Message); }
                            throw new AlfaSystemException(status.Message);
                            }
                        }
                    }
                else
                    {
                    // Direct mode serializes Args to XML and hands it to Importer.DoImport through
                    // the RPC object, whose ExitCode decides the result.
                    String xml = Args.GetXml();
                    this.rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Import", "DoImport", xml, false, "ADIF Console", this.ms.User.Reference);
                    rpc.GenerateUid();
                    Importer.DoImport(rpc);
                    exitCode = rpc.ExitCode;
                    }
                if (exitCode == 0)
                    {
                    // PostAction gets the local path saved before upload, not the stored document
                    // name.
                    PostAction(importScheme, localImportFile, importDirPath);
                    }
                return exitCode;
                }
            catch (Exception ex)
                {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                return 1;
                }
            finally
                {
                // Runs after every return inside the try, successful or not.
                DropJobLogTable();
                }
            }

        /// <summary>
        /// Applies the scheme's file post action to the local input after a successful import; when
        /// a directory was given it acts on that directory's files and ignores the file path.
        /// </summary>
        private void PostAction(ADIF_ImportScheme aScheme, String anImportFile, String anImportDir)
            {
            // && binds tighter than ||, so this returns when no data is required, or when both the
            // file and the directory are empty.
            if (!aScheme.ImportDataRequired || String.IsNullOrEmpty(anImportFile) && String.IsNullOrEmpty(anImportDir))
                return;
            if (aScheme.FilePostAction == ADIF_FilePostAction.Optional)
                return;
            switch (aScheme.FilePostAction)
                {
                case ADIF_FilePostAction.Delete:
                    if (!String.IsNullOrEmpty(anImportDir))
                        {
                        DirectoryInfo d = new DirectoryInfo(anImportDir);
                        // GetFiles lists only the top level of the directory, so files in
                        // subfolders are left as they are.
                        FileInfo[] files = d.GetFiles();
                        if (files == null || files.Length == 0)
                            return;
                        for (Int32 i = 0; i < files.Length; i++)
                            {
                            files[i].Delete();
                            }
                        }
                    else if (!String.IsNullOrEmpty(anImportFile))
                        {
                        FileInfo fi = new FileInfo(anImportFile);
                        fi.Delete();
                        }
                    break;
                case ADIF_FilePostAction.Mark:
                    DateTime dt = DateTime.Now;
                    // The timestamp is day, month, year, underscore, hour, minute, second in local
                    // time, zero-padded, so a file A.ZIP becomes A_<timestamp>.ZIP in the same
                    // folder.
                    String strDate = dt.Day.ToString("D2") + dt.Month.ToString("D2") + dt.Year.ToString("D4") + "_" + dt.Hour.ToString("D2") + dt.Minute.ToString("D2") + dt.Second.ToString("D2");
                    if (!String.IsNullOrEmpty(anImportDir))
                        {
                        DirectoryInfo d = new DirectoryInfo(anImportDir);
                        FileInfo[] files = d.GetFiles();
                        if (files == null || files.Length == 0)
                            return;
                        for (Int32 i = 0; i < files.Length; i++)
                            {
                            FileInfo fi = files[i];
                            String pattern = fi.DirectoryName + "\\" + Path.GetFileNameWithoutExtension(fi.Name) + "_" + strDate + fi.Extension;
                            // Copy followed by delete acts as a rename; CopyTo without overwrite
                            // throws if the marked name already exists, for example after two runs
                            // in the same second, which stops the loop with the original and later
                            // files still in place.
                            fi.CopyTo(pattern);
                            fi.Delete();
                            }
                        }
                    else if (!String.IsNullOrEmpty(anImportFile))
                        {
                        FileInfo fi = new FileInfo(anImportFile);
                        String pattern = fi.DirectoryName + "\\" + Path.GetFileNameWithoutExtension(fi.Name) + "_" + strDate + fi.Extension;
                        fi.CopyTo(pattern);
                        fi.Delete();
                        }
                    break;
                }
            }
        }
    }
