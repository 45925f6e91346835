using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using QuanoLix;

namespace AlfaCore
{
  /// <summary>
  /// Runs an ADIF import scheme, the counterpart of ADIF_Export: the import files (a ZIP in the
  /// IDOC folder of ADIF, unpacked into a temp directory) and the import sets are first staged
  /// in the temp tables of the entries, then the entries' methods and SQL commands move the
  /// data on, in one transaction committed as the scheme and the arguments say. A file given in
  /// DebugImportZipFile replaces the IDOC file.
  /// </summary>
  public class ADIF_Import : ADIF_Process
  {
    protected ADIF_ImportScheme scheme = null;

    private static int keyCounter = 0;

    public ADIF_Import()
    {
    }

    public override ADIF_Scheme BaseScheme
    {
      get { return scheme; }
    }

    /// <summary>
    /// A local import file (usually a ZIP) chosen in the ADIF debugger; when set it is imported
    /// instead of the IDOC file of the arguments, and it is left in place.
    /// </summary>
    public string DebugImportZipFile { get; set; } = "";

    /// <summary>
    /// A REST import of a scheme that loads import data must bring its source with the call: the
    /// import file it names, files uploaded with it, or the folder the call unpacked them into.
    /// </summary>
    public static void CheckRequestSourceContent(AlfaCore.Rest.v2.RestAdifImportRequest aRequest, IAlfaContext aCntx, string anImportDir)
    {
      ADIF_ImportScheme scheme = ADIF_SchemeManager.ReadScheme(aCntx, aRequest.Scheme) as ADIF_ImportScheme;
      if (scheme == null || !scheme.ImportDataRequired)
        return;
      if (!string.IsNullOrWhiteSpace(aRequest.ImportFileName) || aRequest.UploadFiles.Count > 0)
        return;
      if (!string.IsNullOrWhiteSpace(anImportDir) && Directory.Exists(anImportDir))
        return;
      throw new AlfaSystemException(string.Format(Tr.Translate("The ADIF scheme {0} imports data, but the service call names no import file."), aRequest.Scheme));
    }

    /// <summary>
    /// A process-wide increasing number, used to make names unique (e.g. temp table indexes).
    /// </summary>
    public static int GetNextKeyCounter()
    {
      return Interlocked.Increment(ref keyCounter);
    }

    /// <summary>
    /// Imports with a scheme already read and initialised by the caller (its import file is in
    /// TempDir) instead of the one named in the arguments.
    /// </summary>
    public virtual void DoWebImport(RemoteProcedureCall aRPC, ADIF_ImportScheme aScheme)
    {
      scheme = aScheme;
      DoImport(aRPC);
    }

    public virtual void DoImport(RemoteProcedureCall aRPC)
    {
      rpc = aRPC;
      bHasErrors = false;
      bool bLockRequired = false;

      try
      {
        args = ReadArguments(aRPC.Arg);
        LockProcess(args);
        bLockRequired = true;

        db = Cntx.ModelSource.DB;
        dbDriver = Cntx.ModelSource.DB.DriverType;

        try
        {
          EnterProcess();

          if (scheme == null && string.IsNullOrEmpty(args.Scheme))
            throw new AlfaCoreException(Tr.Translate("ADIF scheme is not defined."));

          if (string.IsNullOrEmpty(tempDir))
            tempDir = CreateTmpDir();

          ReadImportScheme(args.Scheme);
          DownloadImportZip();

          string msg;
          if (!scheme.ParamBackwardCompatibilityMode)
          {
            msg = Tr.Translate("Validate Parameters");
            DebugProcess(scheme, msg, null, LogLevelDepth.Information);

            AlfaStrArray arr = ValidateArgumentsAndGetDefaultValues(args, scheme);
            if (arr.Count > 0)
              throw new AlfaCoreException(arr.ToText());
          }

          bool commitAfterImport = scheme.CommitAfterRun && !args.WithoutCommit;

          msg = string.Format(Tr.Translate("Start import process. Database: {0}. Driver: {1}. Commit after run = {2}. Connection ID: {3}."),
                              db.Alias != null ? db.Alias.DatabaseName : "xxx",
                              dbDriver.ToString(),
                              commitAfterImport, db.Id);
          DebugProcess(scheme, msg, null, LogLevelDepth.Information);

          if (args?.UserArgs?.Count > 0)
          {
            logWriter.Write("DEBUG_INFO", string.Format(Tr.Translate("The provided ADIF parameters are '{0}'."), args.GetUserArgsAsString(false)));
          }

          CreateUserArgumentsTable(scheme, args);

          ADIF_ImportEntryArray entries = scheme.GetAllEntries();
          // The runtime flags from the stored ones, as the export sets them: an inactive set or
          // entry is skipped below.
          for (int i = 0; i < entries.Count; i++)
            entries[i].IsRuntimeActive = entries[i].IsActive;
          for (int i = 0; i < scheme.Items.Count; i++)
          {
            ADIF_ImportSet set = scheme.Items[i] as ADIF_ImportSet;
            if (set == null)
              continue;
            set.ResetRunTimeSettings();
            if (!set.IsRuntimeActive)
              set.DeactivateEntries();
          }

          // Temp tables of the active entries, after their start DDL statements.
          DebugProcess(scheme, Tr.Translate("Prepare database..."), null, LogLevelDepth.Information);
          for (int i = 0; i < entries.Count; i++)
          {
            if (!entries[i].IsRuntimeActive)
              continue;
            ExecuteEntryDDLCommands(entries[i]);
            if (!string.IsNullOrEmpty(entries[i].TempDBTable))
              CreateTempDatabaseTable(entries[i]);
          }

          UploadData(tempDir);

          bool bCommit = false;
          db.StartTransaction();
          try
          {
            for (int i = 0; i < entries.Count; i++)
            {
              ADIF_ImportEntry entry = entries[i];
              if (!entry.IsRuntimeActive)
                continue;

              DebugProcess(entry, string.Format(Tr.Translate("Process Entry {0}"), entry.Name), null, LogLevelDepth.Information);
              ProcessEntry(entry);
            }
            bCommit = commitAfterImport;
          }
          finally
          {
            db.EndTransaction(bCommit);
          }

          if (scheme.DropTempTables)
          {
            for (int i = 0; i < entries.Count; i++)
            {
              if (entries[i].IsRuntimeActive && !string.IsNullOrEmpty(entries[i].TempDBTable))
                db.DeleteTableIfExists(entries[i].TempDBTable);
            }
          }

          bDebugException = false;
        }
        catch (Exception e)
        {
          e = GetException(e);

          WriteError(e);
          if (logWriter != null)
            logWriter.WriteError(e);
          bHasErrors = true;
          bDebugException = false;

          DebugProcess(this, Tr.Translate("The process has been stopped."), e, LogLevelDepth.Information);

          rpc.ExitCode = 1;
          rpc.Exception = e;

          if (logWriter != null)
            logWriter.Write("EXCEPTION", Tr.Translate("Exit process"));

          if (!db.IsOpen())
          {
            try
            {
              db.Close();
            }
            catch (Exception ex)
            {
              LogHelper.WriteError(LogSubjects.Exception, "Exception: " + ex.Message, ex);
            }

            db.OpenBriritorConnection(false);
            DebugProcess(this, Tr.Translate("Database connection has been recreated."), null, LogLevelDepth.Information);
          }
        }
        finally
        {
          bDebugException = false;
          DropTmpTablesToRemove();
          try
          {
            if (args.DeleteSchemeAfterUse && scheme != null && !scheme.Reference.IsEmpty)
              ADIF_SchemeManager.DeleteScheme(Cntx.ModelSource, scheme.Reference);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
          }
        }
      }
      catch (Exception e)
      {
        rpc.ExitCode = 1;
        rpc.Exception = e;

        WriteError(e);

        throw;
      }
      finally
      {
        if (bDeleteTempDir)
          DeleteTempDirectory();

        ExitProcess("");

        if (bLockRequired)
          UnlockProcess();

        if (logWriter != null)
          rpc.Log = logWriter.GetLocalLog();
      }
    }

    /// <summary>
    /// A scheme given by the caller is only validated; otherwise the named one is read and
    /// initialised.
    /// </summary>
    protected void ReadImportScheme(string aSchemeName)
    {
      if (scheme == null)
      {
        ADIF_Scheme s = ADIF_SchemeManager.ReadScheme(Cntx, aSchemeName);
        if (s == null || !(s is ADIF_ImportScheme))
          throw new AlfaCoreException(string.Format(Tr.Translate("Import scheme {0} has not been found or has invalid format."), aSchemeName));

        scheme = (ADIF_ImportScheme)s;
        scheme.Owner = this;
        scheme.Init(Cntx.ModelSource);
      }
      else
      {
        scheme.Owner = this;
        AlfaStrArray errors = scheme.ValidateScheme(Cntx.ModelSource);
        if (errors.Count > 0)
          throw new AlfaCoreException(errors.ToText());
      }
    }

    /// <summary>
    /// Fetches the import file named in the arguments (a full IDOC path, or a name in the ADIF
    /// folder) into the temp directory and unpacks it there when it is a ZIP.
    /// </summary>
    protected void DownloadImportZip()
    {
      if (!string.IsNullOrEmpty(DebugImportZipFile))
      {
        if (DebugImportZipFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
          ZipUtils.ExtractZipFile(DebugImportZipFile, tempDir, true, "");
        else
          File.Copy(DebugImportZipFile, Path.Combine(tempDir, Path.GetFileName(DebugImportZipFile)), true);
        return;
      }

      if (string.IsNullOrEmpty(args.IDocFile))
        return;

      string path = args.IDocFile.StartsWith("IDOC:", StringComparison.OrdinalIgnoreCase) ? args.IDocFile : FOLDER_PATH + args.IDocFile;
      DocNodeInfo doc = Cntx.ModelSource.DocManager.FindDocumentByPath(path);
      if (doc == null)
        throw new AlfaCoreException(string.Format(Tr.Translate("Document file '{0}' not found"), path));

      string fileName = Path.Combine(tempDir, Path.GetFileName(path.Replace('\\', Path.DirectorySeparatorChar)));
      Cntx.ModelSource.DocManager.DownloadDocument(doc, fileName);

      if (fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
      {
        ZipUtils.ExtractZipFile(fileName, tempDir, true, "");
        File.Delete(fileName);
      }

      if (args.DeleteImportZip)
        Cntx.ModelSource.DocManager.DeleteDocument(doc);
    }

    /// <summary>
    /// Temporary tables of the jobs the scheme ran (their TmpTablesToRemove), handed to the
    /// import, which drops them when its process ends.
    /// </summary>
    public AlfaStrArray TmpTablesToRemove { get; set; } = new AlfaStrArray();

    /// <summary>Drops the tables of TmpTablesToRemove that exist; a failure is logged.</summary>
    protected void DropTmpTablesToRemove()
    {
      if (TmpTablesToRemove == null)
        return;
      foreach (string table in TmpTablesToRemove)
      {
        try
        {
          if (!string.IsNullOrEmpty(table))
            db.DeleteTableIfExists(table);
        }
        catch (Exception ex)
        {
          LogHelper.WriteError(LogSubjects.Exception, "Exception: " + ex.Message, ex);
        }
      }
      TmpTablesToRemove = new AlfaStrArray();
    }

    /// <summary>
    /// Stages every active set and file entry of the scheme in its temp tables, the files from
    /// the given import directory.
    /// </summary>
    protected virtual void UploadData(string anImportDir)
    {
      AlfaModelSource ms = Cntx.ModelSource;
      NameValueCollection sqlParams = GetSqlParams();
      for (int i = 0; i < scheme.Items.Count; i++)
      {
        object item = scheme.Items[i];
        if (item is ADIF_ImportSet && !((ADIF_ImportSet)item).IsRuntimeActive)
          continue;

        if (item is ADIF_XmlImportSet)
          ((ADIF_XmlImportSet)item).UploadFile(ms, anImportDir, sqlParams);
        else if (item is ADIF_DatabaseImportSet)
          ((ADIF_DatabaseImportSet)item).UploadTables(ms);
        else if (item is ADIF_ADImportSet)
          ((ADIF_ADImportSet)item).UploadTables(ms);
        else if (item is ADIF_FileImportSet)
        {
          ADIF_ImportEntryArray setEntries = ((ADIF_FileImportSet)item).Entries;
          for (int j = 0; j < setEntries.Count; j++)
          {
            if (setEntries[j].IsRuntimeActive)
              UploadEntry(anImportDir, setEntries[j], sqlParams);
          }
        }
        else if (item is ADIF_ImportEntry && ((ADIF_ImportEntry)item).IsRuntimeActive)
          UploadEntry(anImportDir, (ADIF_ImportEntry)item, sqlParams);
      }
    }

    /// <summary>
    /// Stages the file(s) of an entry with the connector of its sub type, then indexes the temp
    /// table.
    /// </summary>
    protected void UploadDataFromFile(string anImportDir, ADIF_ImportEntry anEntry)
    {
      UploadEntry(anImportDir, anEntry, GetSqlParams());
    }

    /// <summary>
    /// Stages the file(s) of an entry from the given directory with the connector of its sub type,
    /// then indexes the temp table. An entry without a temp table (SQL commands only) stages
    /// nothing.
    /// </summary>
    protected void UploadEntry(string anImportDir, ADIF_ImportEntry anEntry, NameValueCollection aParams)
    {
      if (string.IsNullOrEmpty(anEntry.TempDBTable))
        return;
      IAdifConnector connector;
      switch (anEntry.SubType)
      {
        case ADIF_ImportEntry.SubTypes.CSV:
          connector = new ADIF_CsvConnector(Cntx.ModelSource);
          break;
        case ADIF_ImportEntry.SubTypes.HierarchicalJson:
          connector = new ADIF_JsonConnector();
          break;
        default:
          connector = new ADIF_ExcelConnector();
          break;
      }

      int count = connector.UploadFile(anImportDir, anEntry, anEntry.ImportTable, aParams);
      DebugProcess(anEntry, string.Format(Tr.Translate("{0} records of {1} have been loaded into {2}."), count, anEntry.ImportTable, anEntry.TempDBTable), null, LogLevelDepth.Information);
      CreateTableIndexes(anEntry);
    }

    /// <summary>
    /// OnStart methods and commands, the OnProcess methods, then OnComplete commands and methods
    /// of one entry; only the commands on the local database run here.
    /// </summary>
    protected internal virtual void ProcessEntry(ADIF_ImportEntry anEntry)
    {
      ExecuteMethods(anEntry, "OnStart");

      ADIF_SqlCommandArray commands = anEntry.SqlCommands.GetByType("OnStart", ADIF_SqlCommandType.DMLStatement | ADIF_SqlCommandType.StoredProcedure, ADIF_SqlCommandObject.local);
      ExecuteCommands(commands);

      ExecuteMethods(anEntry, "OnProcess");

      commands = anEntry.SqlCommands.GetByType("OnComplete", ADIF_SqlCommandType.DMLStatement | ADIF_SqlCommandType.StoredProcedure, ADIF_SqlCommandObject.local);
      ExecuteCommands(commands);

      ExecuteMethods(anEntry, "OnComplete");
    }
  }
}
