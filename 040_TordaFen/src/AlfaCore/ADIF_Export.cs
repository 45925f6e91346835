using QuanoLix;
using MibeNor;
#if NET8_0_OR_GREATER
#else
using ObveVo;
#endif
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace AlfaCore
{
  public class ADIF_Export : ADIF_Process
  {
    public const string EXPORT_SCHEME_FILE_NAME = "ADIF_ExportScheme.xml";
    protected ADIF_ExportScheme scheme = null;
    protected string debugResFile = "";

    public static int KeyCounter = 1;

    public ADIF_Export()
    {
    }
    public override ADIF_Scheme BaseScheme
    {
      get { return scheme; }
    }
    protected override String GetDownloadableResultCaption()
    {
      if (string.IsNullOrEmpty(tempDir))
        return null;
      return Tr.Translate("Download Export File");
    }
    public string DebugResultFile
    {
      get { return debugResFile; }
      set { debugResFile = value; }
    }
    //Returns an IDOC filename from the export process.
    public string ExportIDocFileName()
    {
      string iDocFile;

      if (rpc != null && !string.IsNullOrEmpty(rpc.ReturnValue) && Cntx.ModelSource.Alias.DocStorageType == DocStorageType.DefaultIDocFolder)
      {
        try
        {
          iDocFile = new System.IO.FileInfo(rpc.ReturnValue).Name;
        }
        catch
        {
          iDocFile = null;
        }
      }
      else
        return null;

      return iDocFile;
    }
    public static String GetFileNameFromAdifSession(AlfaModelSource ms, AlfaReference evRef)
    {
      try
      {
        if (ms.Alias.DocStorageType == DocStorageType.DefaultIDocFolder)
        {
          string sql = "SELECT IDOC_FILE FROM ALFA_ADIF_SESSION WHERE EVENT = " + "'" + AlfaSql.GetSqlString(evRef.ToString()) + "'" + " ORDER BY ALFA_INSTID DESC";
          AlfaDataSet ds = ms.GetDataSetSql(sql);
          // We can have more than one adif session bound to an event/function run. We need to return only the last one created.
          if (ds != null && ds.Count > 0)
          {
            return ds.GetString(0, SESSION_CLASS_PROPNAME_IDOC_FILE);
          }
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteError(LogSubjects.Exception, "Exception: " + ex.Message, ex);
        throw;
      }
      return "";
    }
    public String ExportIDocFileNameFromAdifSession(AlfaReference evRef)
    {
      try
      {
        if (rpc == null)
          return GetFileNameFromAdifSession(Cntx.ModelSource, evRef);
      }
      catch
      {
        return null;
      }

      return null;
    }
    public void SetScheme(ADIF_ExportScheme aScheme)
    {
      scheme = aScheme;
    }
    public virtual void DoExportDebug(string anArg, ADIF_ExportScheme aScheme)
    {
      scheme = aScheme;
      RemoteProcedureCall rpc = new RemoteProcedureCall();
      rpc.ExecutedBy = ADIF_Process.EXECUTEDBY_EXPANDADIFDEBUGGER;
      rpc.Arg = anArg;
      DoExport(rpc);
    }
    public virtual void DoExport(RemoteProcedureCall aRPC)
    {
      rpc = aRPC;

      string anArg = aRPC.Arg;
      bHasErrors = false;

      bool bLockRequired = false;

      try
      {
        // ------ ARGUMENTS ---------
        args = ReadArguments(anArg);
        LockProcess(args);
        bLockRequired = true;
        // --------------------------

        db = Cntx.ModelSource.DB;
        dbDriver = Cntx.ModelSource.DB.DriverType;

        // ------ EXPORT
        try
        {
          EnterProcess();

          if (string.IsNullOrEmpty(args.Scheme))
            throw new AlfaCoreException(Tr.Translate("ADIF scheme is not defined."));

          tempDir = CreateTmpDir();

          ReadExportScheme(args.Scheme);

          String msg;

          if (!scheme.ParamBackwardCompatibilityMode)
          {
            msg = string.Format(Tr.Translate("Validate Parameters"), scheme.Name);
            DebugProcess(scheme, msg, null, LogLevelDepth.Information);

            AlfaStrArray arr = ValidateArgumentsAndGetDefaultValues(args, scheme);
            if (arr.Count > 0)
              throw new AlfaCoreException(arr.ToText());
          }

          msg = string.Format(Tr.Translate("ADIF scheme {0} has been initialized."), scheme.Name);
          DebugProcess(scheme, msg, null, LogLevelDepth.Information);

          bool commitAfterExport = scheme.CommitAfterRun;
          if (scheme.Owner.Arguments.WithoutCommit)
          {
            commitAfterExport = false;
          }

          msg = string.Format(Tr.Translate("Start export process. Database: {0}. Driver: {1}. Commit after run = {2}. Connection ID: {3}."),
                                           db.Alias != null ? db.Alias.DatabaseName : "xxx",
                                           dbDriver.ToString(),
                                           commitAfterExport, db.Id);

          DebugProcess(scheme, msg, null, LogLevelDepth.Information);

          // 4.0.183 Test Arguments
          if (args?.UserArgs?.Count > 0)
          {
            logWriter.Write("DEBUG_INFO", string.Format(Tr.Translate("The provided ADIF parameters are '{0}'."), args.GetUserArgsAsString(false)));
          }
          else if (scheme.Parameters.Count > 0)
          {
            logWriter.Write("DEBUG_INFO", string.Format(Tr.Translate("ADIF's defined parameter are not set.")));
          }

          msg = Tr.Translate("Prepare database...");
          DebugProcess(scheme, msg, null, LogLevelDepth.Information);

          PrepareDatabase();

          bool bCommit = false;
          if (scheme.Transactional)
            db.StartTransaction();

          try
          {
            for (int i = 0; i < scheme.Items.Count; i++)
            {
              if (scheme.Items[i] is ADIF_ExportSet)
              {
                ADIF_ExportSet exportSet = (ADIF_ExportSet)scheme.Items[i];
                if (exportSet.IsRuntimeActive)
                  exportSet.DoExport(this);
              }
              else if (scheme.Items[i] is ADIF_ExportEntry)
              {
                ADIF_ExportEntry exportEntry = (ADIF_ExportEntry)scheme.Items[i];
                if (exportEntry.IsRuntimeActive)
                {
                  string entryMessage = string.Format(Tr.Translate("Process Entry {0}"), exportEntry.Name);
                  DebugProcess(exportEntry, entryMessage, null, LogLevelDepth.Information);
                  ProcessEntry(exportEntry);
                }
              }
            }
            bCommit = commitAfterExport;
          }
          finally
          {
            if (scheme.Transactional)
              db.EndTransaction(bCommit);
          }

          bDebugException = false;

          // .. no errors
        }
        catch (Exception e)
        {
          e = GetException(e); 

          WriteError(e);
          logWriter.WriteError(e);
          bHasErrors = true;

          // -- Check if the E has been already logged ----
          bDebugException = false;
          bDeleteTempDir = true;

          DebugProcess(this, Tr.Translate("The process has been stopped."), e, LogLevelDepth.Information);

          // -- Rethrow the Error ---
          rpc.ExitCode = 1;
          rpc.Exception = e;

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

            db.OpenBriritorConnection(false); // .. check for transaction ..
            DebugProcess(this, Tr.Translate("Database connection has been recreated."), null, LogLevelDepth.Information);
          }
        }
        finally
        {
          bDebugException = false;
          PostExport();

          // 4.0.163          
          try
          {
            if (args.DeleteSchemeAfterUse && scheme != null && !scheme.Reference.IsEmpty)
              ADIF_SchemeManager.DeleteScheme(Cntx.ModelSource, scheme.Reference);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
          }

          if (!bHasErrors)
          {
            string iDocZipFile = "";
            if (scheme.ExportZipRequired())
            {
              // Create export ZIP file.
              iDocZipFile = CreateExportZIP();
              aRPC.ReturnValue = iDocZipFile;

              // Upload.
              if (!string.IsNullOrEmpty(iDocZipFile) && !string.IsNullOrEmpty(iDocFile))
              {
                DocNodeInfo doc = UploadExportZIP(iDocZipFile);

                if (doc != null && Cntx.ModelSource.Alias.DocStorageType == DocStorageType.DefaultIDocFolder)
                {
                  try
                  {
                    FileInfo f = new FileInfo(iDocZipFile);
                    aRPC.ReturnValue = Path.Combine(f.DirectoryName, doc.Name);
                  }
                  catch { }
                }

                File.Delete(iDocZipFile);
              }
            }
          }
        }

        // ------ EXPORT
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

        rpc.Log = logWriter.GetLocalLog();

        try
        {
          if (logWriter != null && logWriter.Warnings != null && logWriter.CalledFromAdifDebugger())
          {

            for (int i = 0; i < logWriter.Warnings.Count; i++)
            {
              LogWriter.Write(AlfaLogEntryType.WARNING.ToString(), logWriter.Warnings[i]);
            }
            for (int i = 0; i < logWriter.Errors.Count; i++)
            {
              LogWriter.Write(AlfaLogEntryType.ERROR.ToString(), logWriter.Errors[i]);
            }
          }
        }
        catch(Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
        }
      }
    }
    private byte[] GetExportZIP()
    {
      byte[] iDocData = null;

      if (string.IsNullOrEmpty(tempDir))
        return null;

      DirectoryInfo dir = new DirectoryInfo(tempDir);
      if (!dir.Exists)
        return null;

      string msg = string.Format(Tr.Translate("Create export file {0}..."), iDocFile);
      DebugProcess(null, msg, null, LogLevelDepth.Information);

      string iDocFileUp = iDocFile.ToUpperInvariant();
      string fullName = Path.Combine(dir.Parent.FullName, iDocFileUp);

      AlfaStrArray files = new AlfaStrArray();

      FileInfo[] dirs = dir.GetFiles();
      if (dirs == null || dirs.Length == 0)
        return null;

      for (int i = 0; i < dirs.Length; i++)
      {
        files.Add(dirs[i].FullName);
      }

      ZipUtils.UpdateZipFile(fullName, files.GetAsArray(), false, "", null);

      FileInfo fi = new FileInfo(fullName);

      FileStream flx = null;
      try
      {
        flx = fi.OpenRead();

        iDocData = new byte[fi.Length];
        flx.Read(iDocData, 0, (int)fi.Length);
      }
      finally
      {
        if (flx != null)
          flx.Close();
      }

      try
      {
        if (File.Exists(fullName))
          File.Delete(fullName);
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
      }

      return iDocData;
    }
    private string GetExportTableName(ADIF_ExportEntry anEntry)
    {
      if (scheme == null)
        return anEntry.ExportTable;

      string table = anEntry.ExportTable.Trim();
      string arg;

      foreach (string k in args.UserArgs.AllKeys)
      {
        arg = args.UserArgs[k];
        table = table.Replace("@" + k, arg);
      }
      return table;
    }
    protected void PrepareDatabase()
    {
      //.. create or revalidate user arguments table
      CreateUserArgumentsTable(scheme, args);

      //...Rescan items, setup CommandsVeretiy with default values ....
      RescanRunTimeSettings();

      ADIF_ExportEntryArray entries = scheme.GetAllEntries();
      for (int i = 0; i < entries.Count; i++)
      {
        ADIF_ExportEntry entry = entries[i];
        if (entry.IsRuntimeActive)
        {
          for (int j = 0; j < entry.SqlCommands.Count; j++)
          {
            ADIF_SqlCommand cmd = entry.SqlCommands[j];
            if (cmd.ApplyTo != ADIF_SqlCommandObject.external)
            {
              if (cmd.Type.Equals("OnStart"))
              {
                if (cmd.CommandType == ADIF_SqlCommandType.DDLStatement)
                  ExecuteDDLCommand(cmd, db);
              }
            }
          }
        }
      }
    }
    protected void RescanRunTimeSettings()
    {
      ADIF_ExportEntryArray entries = scheme.GetAllEntries();
      for (int i = 0; i < entries.Count; i++)
      {
        entries[i].IsRuntimeActive = entries[i].IsActive;
      }

      for (int i = 0; i < scheme.Items.Count; i++)
      {
        if (scheme.Items[i] is ADIF_ExportSet)
        {
          ADIF_ExportSet set = (ADIF_ExportSet)scheme.Items[i];
          set.ResetRunTimeSettings();
          if (!set.IsRuntimeActive)
          {
            set.DeactivateEntries();
          }
          else
          {
            ADIF_SqlCommandArray sqlCommands = set.SqlCommands.GetByType("OnActivate");
            for (int j = 0; j < sqlCommands.Count; j++)
            {
              try
              {
                ExecuteDMLCommand(sqlCommands[j], db);
              }
              catch (ADIF_CommandCheckException)
              {
                set.IsRuntimeActive = false;
                set.DeactivateEntries();
                break;
              }
            }
          }
        }
        else if (scheme.Items[i] is ADIF_ExportEntry)
        {
          ADIF_ExportEntry entry = (ADIF_ExportEntry)scheme.Items[i];
          if (entry.IsRuntimeActive)
          {
            ADIF_SqlCommandArray sqlCommands = entry.SqlCommands.GetByType("OnActivate");
            for (int j = 0; j < sqlCommands.Count; j++)
            {
              try
              {
                ExecuteDMLCommand(sqlCommands[j], db);
              }
              catch (ADIF_CommandCheckException)
              {
                entry.IsRuntimeActive = false;
                break;
              }
            }
          }
        }
      }
    }
    protected void PostExport()
    {
      if (scheme == null)
        return;

      ADIF_ExportEntryArray entries = scheme.GetAllEntries();

      for (int i = 0; i < entries.Count; i++)
      {
        ADIF_ExportEntry entry = entries[i];
        if (entry.IsRuntimeActive)
        {
          for (int j = 0; j < entry.SqlCommands.Count; j++)
          {
            ADIF_SqlCommand cmd = entry.SqlCommands[j];
            if (cmd.ApplyTo != ADIF_SqlCommandObject.external)
            {
              if (cmd.Type.Equals("OnComplete"))
              {
                if (cmd.CommandType == ADIF_SqlCommandType.DDLStatement)
                  ExecuteDDLCommand(cmd, db);
              }
            }
          }
        }
      }

      // .. delete user args ..
      DeleteUserArgsTable(scheme);
    }
    private string CreateExportZIP()
    {
      if (string.IsNullOrEmpty(tempDir))
        return null;

      DirectoryInfo dir = new DirectoryInfo(tempDir);
      if (!dir.Exists)
        return null;

      string msg = Tr.Translate("Create export ZIP file...");
      DebugProcess(null, msg, null, LogLevelDepth.Information);

      AlfaStrArray files = new AlfaStrArray();

      FileInfo[] dirs = dir.GetFiles();
      if (dirs == null || dirs.Length == 0)
        return null;

      for (int i = 0; i < dirs.Length; i++)
      {
        files.Add(dirs[i].FullName);
      }

      string fullName = iDocFile;
      if (fullName == "")
      {
        fullName = Path.Combine(dir.Parent.FullName, AlfaGuid.New() + ".zip");
      }
      else
      {
        fullName = Path.Combine(this.tempDir, fullName);
      }

      ZipUtils.UpdateZipFile(fullName, files.GetAsArray(), false, "", null);

      return fullName;
    }
    private DocNodeInfo UploadExportZIP(String aFullZipFileName)
    {
      if (string.IsNullOrEmpty(aFullZipFileName))
        return null;

      if (string.IsNullOrEmpty(iDocFile))
        return null;

      string idocFileUp = iDocFile.ToUpperInvariant();

      DocNodeInfo doc = null;
      if (!string.IsNullOrWhiteSpace(iDocFolder))
        doc = Cntx.ModelSource.DocManager.FindDocumentByPath(iDocFolder + idocFileUp);
      else
        doc = Cntx.ModelSource.DocManager.FindDocumentByPath(ADIF_Process.FOLDER_PATH + idocFileUp);

      if (doc != null)
      {
        Cntx.ModelSource.DocManager.DeleteDocument(doc);
      }

      AlfaReference iDocFolderRef = GetAdifIDocFolder();
      DocNodeInfo folder = new DocNodeInfo(DocNodeType.Folder, iDocFolderRef);

      return Cntx.ModelSource.DocManager.UploadDocument(folder, aFullZipFileName, null, null, null,null);
    }

    // Called from the .NET app to download the resulting ZIP file.
    public string DownloadExportZIP(string aFileName, bool anUnzipOnDisk, bool aDeleteIDocAfterDownload, string iDocFileName = null)
    {
      FileInfo fi = new FileInfo(aFileName);
      string idocFileUp = fi.Name.ToUpperInvariant();

      if (!String.IsNullOrEmpty(iDocFileName))
        idocFileUp = iDocFileName;

      DocNodeInfo doc = Cntx.ModelSource.DocManager.FindDocumentByPath(FOLDER_PATH + idocFileUp);
      if (doc == null)
        return "";

      if (fi.Exists)
        fi.Delete();

      // Download.
      Cntx.ModelSource.DocManager.DownloadDocument(doc, aFileName);

      //  Delete ZIP file.
      if (aDeleteIDocAfterDownload)
        Cntx.ModelSource.DocManager.DeleteDocument(doc);

      if (anUnzipOnDisk)
      {
        fi = new FileInfo(aFileName);
        ZipUtils.ExtractZipFile(aFileName, fi.DirectoryName, true, "");
      }

      return aFileName;
    }
    protected void ReadExportScheme(string aSchemeName)
    {
      if (scheme == null)
      {
        ADIF_Scheme s = ADIF_SchemeManager.ReadScheme(Cntx, aSchemeName);
        if (s == null || !(s is ADIF_ExportScheme))
          throw new AlfaCoreException(string.Format(Tr.Translate("Export scheme {0} has not been found or has invalid format."), aSchemeName));

        scheme = (ADIF_ExportScheme)s;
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
    public void ProcessEntry(ADIF_ExportEntry anEntry)
    {
      ExecuteMethods(anEntry, "OnStart");

      // Run SQL commands.
      ADIF_SqlCommandArray commands = anEntry.SqlCommands.GetByType("OnStart", ADIF_SqlCommandType.DMLStatement | ADIF_SqlCommandType.StoredProcedure, ADIF_SqlCommandObject.local);
      ExecuteCommands(commands, db);

      switch (anEntry.ExportType)
      {
        case ADIF_ExportType.CSV:
          ExportToCSV(anEntry);
          break;
        case ADIF_ExportType.XLS:
        case ADIF_ExportType.XLSX:
        case ADIF_ExportType.XLSM:
          ExportToExcel(anEntry);
          break;
        case ADIF_ExportType.XML:
          ExportToXML(anEntry);
          break;

        case ADIF_ExportType.SYSTEM:
          ExportToExternalSystem(anEntry);
          break;
      }

      // Run SQL commands.
      commands = anEntry.SqlCommands.GetByType("OnComplete", ADIF_SqlCommandType.DMLStatement | ADIF_SqlCommandType.StoredProcedure, ADIF_SqlCommandObject.local);
      ExecuteCommands(commands, db);

      ExecuteMethods(anEntry, "OnComplete");
    }


    protected void ExportToCSV(ADIF_ExportEntry anEntry)
    {
      ADIF_SqlCommandArray commands = anEntry.SqlCommands.GetByType("DataExport", ADIF_SqlCommandType.DMLStatement);
      if (commands.Count == 0)
        return;

      ADIF_SqlCommand dataExportCommand = commands[0];
      if (!dataExportCommand.IsActive)
        return;

      string table = anEntry.ExportTable.Trim().ToUpperInvariant();
      if (string.IsNullOrEmpty(table))
        return;

      table = Path.GetFileNameWithoutExtension(table);
      table = table + "." + anEntry.ExportType.ToString();
      table = tempDir + table;

      FileInfo fi = new FileInfo(table);

      string msg = string.Format(Tr.Translate("Entry: {0}: Start CSV Export into '{1}'."), anEntry.Name, fi.Name);
      DebugProcess(anEntry, msg, null, LogLevelDepth.Information);

      String str = dataExportCommand.GetDriverSpecificText(db.DriverType);
      str = str.Trim();
      str = GetParametrizedSql(str);

      msg = string.Format(Tr.Translate("Execute SQL command {0}"), dataExportCommand.Name) + ":\r\n" + str;
      DebugProcess(dataExportCommand, msg, null, LogLevelDepth.Information);

      DataSetReader dataSetReader = GetDataSetReader(dataExportCommand, str, false);
      if (dataSetReader == null || dataSetReader.DataSet == null)
      {
        msg = Tr.Translate("The query has returned no results.");
        DebugProcess(dataExportCommand, msg, null, LogLevelDepth.Information);
        return;
      }

      try
      {
        if (dataSetReader.DataSet.Columns.Count == 0)
        {
          msg = Tr.Translate("Returned data set has no columns.");
          DebugProcess(dataExportCommand, msg, null, LogLevelDepth.Information);
          return;
        }

        msg = string.Format(Tr.Translate("Write to CSV File {0}"), fi.Name);
        DebugProcess(dataExportCommand, msg, null, LogLevelDepth.Information);

        NumberFormatInfo fieldFormat = anEntry.GetNumberFormat();

        string booleanMarkup = "[boolean]";
        string dateMarkup = "[date]";

        // 4.1.75 We have to restore data types for string fields.
        ADIF_DataType[] dataTypes = new ADIF_DataType[dataSetReader.DataSet.Columns.Count];
        for (int i = 0; i < dataSetReader.DataSet.Columns.Count; i++)
        {
          dataTypes[i] = ADIF_DataType.String;

          String fieldName = dataSetReader.DataSet.Columns[i];
          if (fieldName.EndsWith(booleanMarkup))
          {
            dataTypes[i] = ADIF_DataType.Boolean;
            fieldName = fieldName.Replace(booleanMarkup, "");
          }
          if (fieldName.EndsWith(dateMarkup))
          {
            dataTypes[i] = ADIF_DataType.Date;
            fieldName = fieldName.Replace(dateMarkup, "");
          }
          dataSetReader.DataSet.Columns[i] = fieldName;
        }

        FileStream fileStream = null;
        try
        {
          fileStream = fi.Create();

          // 3.2.2 Writing is done with encoding from definition

          using (StreamWriter sw = new StreamWriter(fileStream, anEntry.GetRealEncoding()))
          {
            // 3.2.2 Writer uses custom delimiter if requested.
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < dataSetReader.DataSet.Columns.Count; i++)
            {
              if (i > 0)
                line.Append(anEntry.Delimiter);
              line.Append(NormalizeString(dataSetReader.DataSet.Columns[i], anEntry.Delimiter, anEntry.TextQualifier));
            }
            sw.WriteLine(line.ToString());
            int rec = 0;
            while (dataSetReader.GetNextRow() != null)
            {
              rec++;
              // ------- LINE --------
              line = new StringBuilder();
              for (int i = 0; i < dataSetReader.DataSet.Columns.Count; i++)
              {
                ADIF_DataType type = dataTypes[i];

                if (i > 0)
                  line.Append(anEntry.Delimiter);

                AlfaValue v = dataSetReader.DataSet[0][i];

                if (!v.Defined())
                  continue;

                switch (v.Type)
                {
                  case AlfaValueType.String:
                  case AlfaValueType.Text:
                    {
                      string str2 = v.ToString();

                      if (type == ADIF_DataType.Boolean)
                      {
                        if (str2.ToLowerInvariant().Equals("true"))
                          str2 = anEntry.BooleanTrueValue;
                        else
                          str2 = anEntry.BooleanFalseValue;
                      }

                      line.Append(NormalizeString(str2, anEntry.Delimiter, anEntry.TextQualifier));
                      break;
                    }

                  case AlfaValueType.Integer:
                    {
                      string str2 = v.ToString();

                      if (type == ADIF_DataType.Boolean)
                      {
                        if (str2.Equals("0"))
                          str2 = anEntry.BooleanFalseValue;
                        else
                          str2 = anEntry.BooleanTrueValue;
                      }

                      line.Append(str2);
                      break;
                    }

                  case AlfaValueType.Boolean:
                    {
                      string b = "";
                      if (((AlfaBoolValue)v).Datum == true)
                        b = anEntry.BooleanTrueValue;
                      else
                        b = anEntry.BooleanFalseValue;

                      line.Append(NormalizeString(b, anEntry.Delimiter, anEntry.TextQualifier));
                      break;
                    }

                  case AlfaValueType.Real:
                    {
                      double r = ((AlfaRealValue)v).Datum;
                      string s3 = r.ToString(fieldFormat);
                      line.Append(NormalizeString(s3, anEntry.Delimiter, anEntry.TextQualifier));
                      break;
                    }

                  case AlfaValueType.DateTime:
                    {
                      DateTime d = ((AlfaDateTimeValue)v).Datum;
                      string s3 = FormatDate(d, anEntry.DateFormat);
                      line.Append(NormalizeString(s3, anEntry.Delimiter, anEntry.TextQualifier));
                      break;
                    }

                  default:
                    {
                      string s4 = v.ToString();
                      line.Append(NormalizeString(s4, anEntry.Delimiter, anEntry.TextQualifier));
                      break;
                    }
                }
              }
              sw.WriteLine(line.ToString());
              // -------------------
            }
            sw.Flush();
            msg = string.Format(Tr.Translate("CSV file {0} with {1} records has been closed."), fi.Name, rec);
            DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
          }
        }
        finally
        {
          if (fileStream != null)
            fileStream.Close();
        }
      }
      finally
      {
        dataSetReader.Close();
      }
    }
    private string FormatDate(DateTime aDate, string aFormatStr)
    {
      CultureInfo provider = new CultureInfo(CultureInfo.InvariantCulture.LCID);
      provider.DateTimeFormat.ShortDatePattern = aFormatStr;
      provider.DateTimeFormat.LongDatePattern = aFormatStr;

      return aDate.ToString(aFormatStr, provider);
    }
    private string NormalizeString(string aStr, string aSep, string aTextQualifier)
    {
      StringBuilder sb = new StringBuilder(aStr);
      sb.Replace(aTextQualifier, aTextQualifier + aTextQualifier);

      // if we have a separator in the text, we put it into quotes
      if (aStr.Contains(aSep) || aStr.Contains("\n") || aStr.Contains("\r\n") || aStr.Contains(aTextQualifier))
      {
          sb.Insert(0, aTextQualifier);
          sb.Append(aTextQualifier);
      }

      return sb.ToString();
    }

    protected void ExportToXML(ADIF_ExportEntry anEntry)
    {
      string msg = "";

      string rootTag = anEntry.XmlRootTag.Trim();
      if (string.IsNullOrEmpty(rootTag))
      {
        msg = string.Format(Tr.Translate("Entry {0} does not define an XML root tag."), anEntry.Name);
        DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
        throw new AlfaCoreException(msg);
      }

      string table = anEntry.ExportTable.Trim().ToUpperInvariant();
      if (string.IsNullOrEmpty(table))
        return;

      ADIF_SqlCommandArray commands = anEntry.SqlCommands.GetByType("DataExport", ADIF_SqlCommandType.DMLStatement);
      if (commands.Count == 0)
        return;

      table = Path.GetFileNameWithoutExtension(table);
      table = table + "." + anEntry.ExportType.ToString();
      table = tempDir + table;

      FileInfo fi = new FileInfo(table);

      msg = string.Format(Tr.Translate("Entry: {0}: Start XML Export into '{1}'."), anEntry.Name, fi.Name);
      DebugProcess(anEntry, msg, null, LogLevelDepth.Information);

      AlfaXmlWriter xml = null;
      try
      {
        xml = new AlfaXmlWriter(table, anEntry.GetRealEncoding());
        xml.WriteStartDocument();
        xml.WriteStartElement(rootTag);

        NameValueCollection stack = new NameValueCollection();
        for (int i = 0; i < commands.Count; i++)
        {
          ExecuteXmlCommand(anEntry, commands[i], stack, xml);
        }

        xml.WriteEndElement();
        xml.WriteEndDocument();
        xml.Flush();

        msg = string.Format(Tr.Translate("XML file {0} has been closed."), fi.Name);
        DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
      }
      finally
      {
        if (xml != null)
          xml.Close();
      }
    }
    private void ExportToExternalSystem(ADIF_ExportEntry anEntry)
    {
      string msg = "";
      string fileName = anEntry.ExportTable.Trim().ToUpperInvariant();
      if (string.IsNullOrEmpty(fileName))
        return;

      fileName = Path.GetFileNameWithoutExtension(fileName);
      fileName = fileName + "." + anEntry.ExportType.ToString();
      fileName = tempDir + fileName;

      FileInfo fi = new FileInfo(fileName);

      msg = string.Format(Tr.Translate("Entry: {0}: Start Export."), anEntry.Name);
      DebugProcess(anEntry, msg, null, LogLevelDepth.Information);

      if (anEntry.HasProcessMethods())
      {
        OnProcessEntryByCode(anEntry, fi.FullName);
        return;
      }
    }
    private void ExecuteXmlCommand(ADIF_Entry anEntry, ADIF_SqlCommand aCmd, NameValueCollection aStack, AlfaXmlWriter wr)
    {
      String txt = aCmd.GetDriverSpecificText(this.dbDriver);
      txt = txt.Trim();
      if (string.IsNullOrEmpty(txt))
        return;

      string reqName = aCmd.XmlTagName.Trim();
      if (string.IsNullOrEmpty(reqName))
        return;

      txt = GetParametrizedSql(txt);

      // Substitute names.
      if (aStack.Count > 0)
      {
        AlfaStrArray keys = new AlfaStrArray(aStack.AllKeys);
        keys.Sort();

        for (int i = keys.Count - 1; i >= 0; i--)
        {
          string v = aStack[keys[i]];
          txt = txt.Replace(keys[i], "'" + AlfaSql.GetSqlString(v ?? "") + "'");
        }
      }

      string msg = "";

      if (aStack.Count == 0)
      {
        msg = string.Format(Tr.Translate("Execute SQL Command {0}"), aCmd.Name) + ":\r\n" + txt;
        DebugProcess(aCmd, msg, null, LogLevelDepth.Information);
      }

      DataSetReader dataSetReader = GetDataSetReader(aCmd, txt, true);
      if (dataSetReader == null || dataSetReader.DataSet == null)
      {
        msg = Tr.Translate("The query has returned no results.");
        DebugProcess(aCmd, msg, null, LogLevelDepth.Information);
        return;
      }

      if (aStack.Count == 0)
      {
        msg = Tr.Translate("Write result to XML document and execute sub-commands...");
        DebugProcess(aCmd, msg, null, LogLevelDepth.Information);
      }

      // Check for the wrapping tag.
      string wrappingTag = aCmd.SequenceXmlTagName.Trim();

      try
      {
        // Empty data set ??
        if (dataSetReader.GetNextRow() == null)
        {
          if (!string.IsNullOrEmpty(wrappingTag) && aCmd.WriteEmptyXmlElements)
          {
            wr.WriteStartElement(wrappingTag);
            wr.WriteEndElement();
            return;
          }
        }

        if (dataSetReader.DataSet.Columns.Count <= 1)
        {
          msg = Tr.Translate("Returned dataset has no semantic columns.");
          DebugProcess(aCmd, msg, null, LogLevelDepth.Information);
          return;
        }


        // Cross check the REFSTR column.
        if (!dataSetReader.DataSet.Columns[0].Equals("REFSTR"))
        {
          msg = Tr.Translate("First column of dataset must be 'REFSTR'.");
          DebugProcess(aCmd, msg, null, LogLevelDepth.Information);
          throw new AlfaCoreException(msg);
        }

        NumberFormatInfo fieldFormat = anEntry.GetNumberFormat();

        string booleanMarkup = "[boolean]";
        string dateMarkup = "[date]";
        string cdataMarkup = "[cdata]";

        ADIF_DataType[] dataTypes = new ADIF_DataType[dataSetReader.DataSet.Columns.Count - 1];
        for (int i = 0; i < dataTypes.Length; i++)
          dataTypes[i] = ADIF_DataType.String;

        ADIF_XmlType[] xmlTypes = new ADIF_XmlType[dataSetReader.DataSet.Columns.Count - 1];
        for (int i = 0; i < xmlTypes.Length; i++)
          xmlTypes[i] = ADIF_XmlType.Attribute;

        bool elementsOn = false;
        bool attributesOn = false;

        for (int i = 1; i < dataSetReader.DataSet.Columns.Count; i++)
        {
          String fieldName = dataSetReader.DataSet.Columns[i];


          if (fieldName.StartsWith("E_") && fieldName.Length > 2)
          {
            xmlTypes[i - 1] = ADIF_XmlType.Element;
            fieldName = fieldName.Substring(2);
            elementsOn = true;
          }
          else
          {
            attributesOn = true;
            if (fieldName.StartsWith("A_") && fieldName.Length > 2)
            {
              xmlTypes[i - 1] = ADIF_XmlType.Attribute;
              fieldName = fieldName.Substring(2);
            }
          }

          if (fieldName.EndsWith(booleanMarkup))
          {
            dataTypes[i - 1] = ADIF_DataType.Boolean;
            fieldName = fieldName.Replace(booleanMarkup, "");
          }
          if (fieldName.EndsWith(dateMarkup))
          {
            dataTypes[i - 1] = ADIF_DataType.Date;
            fieldName = fieldName.Replace(dateMarkup, "");
          }
          if (fieldName.EndsWith(cdataMarkup))
          {
            dataTypes[i - 1] = ADIF_DataType.CData;
            fieldName = fieldName.Replace(cdataMarkup, "");
          }

          ADIF_Attribute attr = anEntry.Attributes.FindByColumn(dataSetReader.DataSet.Columns[i]);
          if (attr != null)
          {
            if (attr.XmlType == ADIF_XmlType.Attribute)
            {
              xmlTypes[i - 1] = ADIF_XmlType.Attribute;
              attributesOn = true;
            }
            if (attr.XmlType == ADIF_XmlType.Element)
            {
              xmlTypes[i - 1] = ADIF_XmlType.Element;
              elementsOn = true;
            }
            if (attr.DataType != ADIF_DataType.None)
              dataTypes[i - 1] = attr.DataType;
          }
          dataSetReader.DataSet.Columns[i] = fieldName;
        }

        if (!string.IsNullOrEmpty(wrappingTag))
          wr.WriteStartElement(wrappingTag);

        // 3.2.33
        string cmdVarName = "@" + aCmd.XmlTagName.Trim();
        if (!string.IsNullOrEmpty(aCmd.ParamName))
          cmdVarName = "@" + aCmd.ParamName;

        int rec = 1;
        while (!AlfaDataSet.IsNullOrEmpty(dataSetReader.DataSet))
        {
          wr.WriteStartElement(reqName);

          // Write XML attributes.
          if (attributesOn)
          {
            for (int i = 1; i < dataSetReader.DataSet.Columns.Count; i++)
            {
              int ix = i;
              AlfaValue v = dataSetReader.DataSet[0][ix];
              string fieldName = dataSetReader.DataSet.Columns[i];
              ADIF_XmlType xmlType = xmlTypes[i - 1];
              ADIF_DataType fieldType = dataTypes[i - 1];

              if (xmlType != ADIF_XmlType.Attribute)
                continue;

              string strVal = GetXmlValue(anEntry, fieldType, fieldFormat, v);

              if (string.IsNullOrEmpty(strVal))
              {
                if (aCmd.WriteEmptyXmlAttributes)
                  wr.WriteAttributeString(fieldName, "");
                continue;
              }

              ADIF_Attribute attr = anEntry.Attributes.FindByColumn(dataSetReader.DataSet.Columns[i]);
              if (attr != null && !string.IsNullOrEmpty(attr.Caption))
                wr.WriteAttributeString(attr.Caption, strVal);
              else
                wr.WriteAttributeString(fieldName, strVal);
            }
          }

          // Write XML elements.
          if (elementsOn)
          {
            for (int i = 1; i < dataSetReader.DataSet.Columns.Count; i++)
            {
              int ix = i;
              AlfaValue v = dataSetReader.DataSet[0][ix];
              string fieldName = dataSetReader.DataSet.Columns[i];
              ADIF_XmlType xmlType = xmlTypes[i - 1];
              ADIF_DataType fieldType = dataTypes[i - 1];

              if (xmlType != ADIF_XmlType.Element)
                continue;

              ADIF_Attribute attr = anEntry.Attributes.FindByColumn(dataSetReader.DataSet.Columns[i]);
              string strVal = GetXmlValue(anEntry, fieldType, fieldFormat, v);

              if (string.IsNullOrEmpty(strVal))
              {
                if (aCmd.WriteEmptyXmlElements)
                {
                  if (attr != null)
                  {
                    if (!string.IsNullOrEmpty(attr.XmlTag))
                    {
                      wr.WriteStartElement(attr.XmlTag);
                      if (!string.IsNullOrEmpty(attr.Caption))
                        wr.WriteAttributeString("Name", attr.Caption);
                      else
                        wr.WriteAttributeString("Name", fieldName);
                    }
                    else
                    {
                      wr.WriteStartElement(fieldName);
                    }
                    WriteXmlAttributes(attr, wr);
                  }
                  else
                  {
                    wr.WriteStartElement(fieldName);
                  }
                  wr.WriteString("");
                  wr.WriteEndElement();
                }
                continue;
              }

              if (attr != null)
              {
                if (!string.IsNullOrEmpty(attr.XmlTag))
                {
                  wr.WriteStartElement(attr.XmlTag);
                  if (!string.IsNullOrEmpty(attr.Caption))
                    wr.WriteAttributeString("Name", attr.Caption);
                  else
                    wr.WriteAttributeString("Name", fieldName);
                }
                else
                {
                  wr.WriteStartElement(fieldName);
                }
                WriteXmlAttributes(attr, wr);
              }
              else
              {
                wr.WriteStartElement(fieldName);
              }

              if (fieldType == ADIF_DataType.CData)
              {
                wr.WriteCData(strVal);
              }
              else
              {
                wr.WriteString(strVal);
              }

              wr.WriteEndElement();
            } //for
          } //elements


          // ..
          // Execute commands.
          if (aCmd.SqlCommands.Count > 0)
          {
            // The command must have a declared variable name.
            if (string.IsNullOrEmpty(cmdVarName))
            {
              msg = string.Format(Tr.Translate("SQL command {0} does not define parameter name. Child SQL commands can not be executed."), aCmd.Name);
              DebugProcess(aCmd, msg, null, LogLevelDepth.Information);
              throw new AlfaCoreException(msg);
            }

            try
            {
              for (int i = 0; i < aCmd.SqlCommands.Count; i++)
              {
                aStack[cmdVarName] = dataSetReader.DataSet.GetString(0, "REFSTR");
                ExecuteXmlCommand(anEntry, aCmd.SqlCommands[i], aStack, wr);
              }
            }
            finally
            {
              aStack.Remove(cmdVarName);
            }
          }

          // ..
          wr.WriteEndElement();
          wr.Flush();

          if (dataSetReader.GetNextRow() == null)
            break;
          rec++;
        } //while
      }
      finally
      {
        dataSetReader.Close();
      }

      if (!string.IsNullOrEmpty(wrappingTag))
        wr.WriteEndElement();
    }
    protected void WriteXmlAttributes(ADIF_Attribute anAttr, AlfaXmlWriter wr)
    {
      for (int i = 0; i < anAttr.XmlAttributes.Count; i++)
      {
        ADIF_XmlAttribute attr = anAttr.XmlAttributes[i];
        wr.WriteAttributeString(attr.Name, attr.Value);
      }
    }
    protected string GetXmlValue(ADIF_Entry anEntry, ADIF_DataType aDataType, NumberFormatInfo aNumFormat, AlfaValue aVal)
    {
      if (!aVal.Defined())
        return "";

      string str = "";

      switch (aVal.Type)
      {
        case AlfaValueType.String:
          {
            str = ((AlfaStrValue)aVal).Datum;
            // Clean invalid characters
            str = str.CleanInvalidXmlChars();
            if (aDataType == ADIF_DataType.Boolean)
            {
              if (str.ToLowerInvariant().Equals("true"))
                str = anEntry.BooleanTrueValue;
              else
                str = anEntry.BooleanFalseValue;
            }
            break;
          }

        case AlfaValueType.Text:
          {
            str = ((AlfaTextValue)aVal).Datum;
            // Clean invalid characters
            str = str.CleanInvalidXmlChars();
            break;
          }

        case AlfaValueType.Date:
        case AlfaValueType.DateTime:
          {
            DateTime d = ((AlfaDateTimeValue)aVal).Datum;
            str = FormatDate(d, anEntry.DateFormat);
            break;
          }

        case AlfaValueType.Integer:
          {
            if (aDataType == ADIF_DataType.Boolean)
            {
              if (((AlfaIntValue)aVal).Datum == 0)
                str = anEntry.BooleanFalseValue;
              else
                str = anEntry.BooleanTrueValue;
            }
            else
            {
              str = aVal.ToString();
            }
            break;
          }

        case AlfaValueType.Real:
          {
            str = ((AlfaRealValue)aVal).Datum.ToString(aNumFormat);
            break;
          }

        case AlfaValueType.Boolean:
          {
            if (((AlfaBoolValue)aVal).Datum == true)
              str = anEntry.BooleanTrueValue;
            else
              str = anEntry.BooleanFalseValue;
            break;
          }

        default:
          {
            str = aVal.ToString();
            break;
          }
      }

      return str;
    }


    protected void ExportToExcel(ADIF_ExportEntry anEntry)
    {
      string tableName = GetExportTableName(anEntry);
      tableName = tableName.ToUpperInvariant();
      if (string.IsNullOrEmpty(tableName))
        throw new AlfaCoreException(string.Format(Tr.Translate("Table name for entry {0} is not defined."), anEntry.Name));

      tableName = Path.GetFileNameWithoutExtension(tableName);
      tableName = tableName + "." + anEntry.ExportType.ToString();
      tableName = Path.Combine(tempDir, tableName);

      // 3.3.34
      FileInfo fi = new FileInfo(tableName);

      string msg = "";

      // ----- Integrate attribute ranges, indicators, evaluations. ---------
      EvaluationManager evalManager = new EvaluationManager(Cntx);

      // .. create ranges ..
      for (int i = 0; i < anEntry.Attributes.Count; i++)
      {
        ADIF_Attribute attr = anEntry.Attributes[i];
        attr.ClearRange();

        string rangeValue = attr.Range.Trim();
        // .. we have range specified ..
        if (!string.IsNullOrEmpty(attr.Column) && !string.IsNullOrEmpty(rangeValue))
        {
          rangeValue = GetParametrizedSql(rangeValue);
          // .. runtime list ..
          if (rangeValue.StartsWith("ADIF_RANGE:"))
          {
            msg = string.Format(Tr.Translate("Create range from text for attribute {0}"), attr.Column) + ":\r\n" + rangeValue;
            DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
            AlfaStrArray fields = new AlfaStrArray();
            fields.Set(rangeValue);
            fields.RemoveAt(0);
            AlfaDataSet ds = Cntx.CreateStringDataSet(fields, false, false, false);

            // 5.1.65 If what connector is disabled, does not try to create an dataset
            if (!AlfaDataSet.IsNullOrEmpty(ds))
              attr.RangeObject = new ADIF_Range("RANGE" + i.ToString(), ds);
          }
          else if (rangeValue.StartsWith("ADIF_ENUM:"))
          {
            msg = string.Format(Tr.Translate("Create range from enum for attribute {0}"), attr.Column) + ":\r\n" + rangeValue;
            DebugProcess(anEntry, msg, null, LogLevelDepth.Information);

            AlfaStrArray fields = new AlfaStrArray(rangeValue, ':');
            if (fields.Count > 1)
            {
              AlfaDataSet ds = Cntx.CreateEnumDataSet(fields[1], false, false);
              // 5.1.65 If what connector is disabled, does not try to create an dataset
              if (!AlfaDataSet.IsNullOrEmpty(ds))
                attr.RangeObject = new ADIF_Range("RANGE" + i.ToString(), ds);
            }
          }
          else if (rangeValue.StartsWith("ADIF_NAMEDRANGE:"))
          {
            msg = string.Format(Tr.Translate("Create range from range object for attribute {0}"), attr.Column) + ":\r\n" + rangeValue;
            DebugProcess(anEntry, msg, null, LogLevelDepth.Information);

            AlfaStrArray fields = new AlfaStrArray(rangeValue, ":");
            if (fields.Count > 1)
            {
              ADIF_Range r = anEntry.Ranges.FindByName(fields[1]);
              if (r == null)
              {
                msg = string.Format(Tr.Translate("Cannot find range object {0} for attribute '{1}'"), rangeValue, attr.Column);
                DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
              }
              else
              {
                if (r.DataSet == null)
                {
                  msg = string.Format(Tr.Translate("Execute query for range {0}"), r.Name) + ":\r\n" + rangeValue;
                  DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
                  AlfaDataSet ds = GetDataSet(anEntry, r.Sql);
                  // 5.1.65 If what connector is disabled, does not try to create an dataset
                  if (!AlfaDataSet.IsNullOrEmpty(ds))
                    r.DataSet = ds;
                }
                attr.RangeObject = r;
              }
            }
          }
          else if (rangeValue.StartsWith("ADIF_REPORT:"))
          {
            msg = string.Format(Tr.Translate("Execute range report for attribute {0}"), attr.Column) + ":\r\n" + rangeValue;
            DebugProcess(anEntry, msg, null, LogLevelDepth.Information);

            AlfaStrArray fields = new AlfaStrArray(rangeValue, ':');
            AlfaReport rep = Cntx.ModelSource.ReportManager.GetReport(fields[1]);
            if (rep == null)
            {
              throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("An attempt to fetch a non-existent report was made."), fields[1]));
            }

            AlfaNameValueCollection nv_coll = new AlfaNameValueCollection();
            for (int idx = 0; idx < attr.XmlAttributes.Count; idx++)
            {
              string key = attr.XmlAttributes[idx].Name;
              string val = attr.XmlAttributes[idx].Value;

              val = AlfaSql.GetSqlString(val); // escape single quote denoted as ' in xml file

              AlfaViewDef view_tmp = rep.CreateTmpView(Cntx.ModelSource);

              if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(val) && view_tmp != null)
              {
                AlfaControlDef control = view_tmp.FindControlBySqlParamName(key);

                if (control != null)
                {
                  switch (control.ValueType)
                  {
                    case AlfaValueType.String:
                    case AlfaValueType.Text:
                      val = "'" + val + "'";
                      break;
                  }
                }

                nv_coll.Add(key, val);
              }
            }

            AlfaDataSet ds = GetDataSetByReport(rep, nv_coll);

            // 5.1.65 If what connector is disabled, does not try to create an dataset
            if (!AlfaDataSet.IsNullOrEmpty(ds))
              attr.RangeObject = new ADIF_Range("RANGE" + i.ToString(), ds);
          }
          else
          {
            msg = string.Format(Tr.Translate("Execute Range Query for attribute {0}"), attr.Column) + ":\r\n" + rangeValue;
            DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
            AlfaDataSet ds = GetDataSet(anEntry, rangeValue);
            // 5.1.65 If what connector is disabled, does not try to create an dataset
            if (!AlfaDataSet.IsNullOrEmpty(ds))
              attr.RangeObject = new ADIF_Range("RANGE" + i.ToString(), ds);
          }
        }
        else
        {
          // .. there is no range specified but the range is indicator ..
          if (string.IsNullOrWhiteSpace(attr.EvaluationType) || string.IsNullOrWhiteSpace(attr.IndicatorType))
            continue;

          // Read indicator.
          string sql = "SELECT INDICATORTYPE.REFSTR IREF, EVALUATIONTYPE.REFSTR EREF FROM INDICATORTYPE, EVALUATIONTYPE WHERE EVALUATIONTYPE.TECHNICALNAME = '{0}' AND INDICATORTYPE.TECHNICALNAME = '{1}' AND EVALUATIONTYPE.REFSTR = INDICATORTYPE.EVALUATIONTYPE";
          sql = string.Format(sql, AlfaSql.GetSqlString(attr.EvaluationType), AlfaSql.GetSqlString(attr.IndicatorType));
          AlfaDataSet dataSet = GetDataSet(anEntry, sql);

          if (AlfaDataSet.IsNullOrEmpty(dataSet))
          {
            msg = string.Format(Tr.Translate("Entry '{0}': Invalid Indicator '{1}'. Indicator does not exist."), anEntry.Name, attr.IndicatorType);
            DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
            continue;
          }

          AlfaReference iref = new AlfaReference(dataSet.GetString(0, "IREF"));
          AlfaReference eref = iref;

          if (dataSet.Columns.Contains("EREF"))
            eref = new AlfaReference(dataSet.GetString(0, "EREF"));

          IndicatorType indType = evalManager.GetIndicatorType(iref);
          if (indType == null || indType.RangeDataSet == null)
            continue;

          // .. read indicator values as range, remove " - " from values ..
          AlfaDataSet ss = new AlfaDataSet();
          ss.CopyFrom(indType.RangeDataSet);
          foreach (AlfaDataSetRow r in ss.Rows)
          {
            string v = r.GetString(0, true);
            if (v.Contains(" - "))
            {
              v = v.Replace(" - ", "-");
              r.Values[0].Set(v);
            }
          }

          attr.RangeObject = new ADIF_Range("RANGE" + i, ss);
        }

        if (attr.RangeObject == null || AlfaDataSet.IsNullOrEmpty(attr.RangeObject.DataSet))
        {
          msg = Tr.Translate("Returned dataset is null.");
          DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
        }
        else
        {
          msg = string.Format(Tr.Translate("Range dataset has {0} columns and {1} rows."), attr.RangeObject.DataSet.Columns.Count, attr.RangeObject.DataSet.Count);
          DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
        }
      }
      // ----- END . Integrate attribute ranges, indicators, evaluations. ---------

      msg = string.Format(Tr.Translate("Entry: {0}: Start Excel Export into '{1}'."), anEntry.Name, fi.Name);
      DebugProcess(anEntry, msg, null, LogLevelDepth.Information);

      // .. the export will be done by code ..
      if (anEntry.HasProcessMethods())
      {
        OnProcessEntryByCode(anEntry, fi.FullName);
        return;
      }

      ADIF_SqlCommandArray commands = anEntry.SqlCommands.GetByType("DataExport", ADIF_SqlCommandType.DMLStatement);
      if (commands.Count == 0)
        return;

      ADIF_SqlCommand dataExportCommand = commands[0];
      if (!dataExportCommand.IsActive)
        return;

      string cmdTxt = dataExportCommand.GetDriverSpecificText(db.DriverType);
      cmdTxt = cmdTxt.Trim();
      cmdTxt = GetParametrizedSql(cmdTxt);

      msg = string.Format(Tr.Translate("Execute SQL command {0}"), dataExportCommand.Name) + ":\r\n" + cmdTxt;
      DebugProcess(dataExportCommand, msg, null, LogLevelDepth.Information);

      DataSetReader dataSetReader = GetDataSetReader(dataExportCommand, cmdTxt, true);
      if (dataSetReader == null || dataSetReader.DataSet == null)
      {
        msg = Tr.Translate("The query has returned no results.");
        DebugProcess(dataExportCommand, msg, null, LogLevelDepth.Information);
        return;
      }
      if (dataSetReader.DataSet.Columns.Count == 0)
      {
        dataSetReader.Close();
        msg = Tr.Translate("Returned dataset has no columns.");
        DebugProcess(dataExportCommand, msg, null, LogLevelDepth.Information);
        return;
      }

      msg = string.Format(Tr.Translate("Write to Excel file {0}"), fi.Name);
      DebugProcess(dataExportCommand, msg, null, LogLevelDepth.Information);

      try
      {
        int fileCounter = 0;
        int recCount = 0;

        string excelFileName = fi.Name.Replace(fi.Extension, "");
        if (fileCounter > 0)
          excelFileName = excelFileName + fileCounter.ToString();
        excelFileName = excelFileName + fi.Extension;
        excelFileName = Path.Combine(fi.DirectoryName, excelFileName);

        ADIF_ExcelConnector excel = new ADIF_ExcelConnector(Cntx.ModelSource);
        excel.CreateExportFile(anEntry, dataSetReader.DataSet, excelFileName, args.UserArgs, fileCounter);

        // Write records.
        while (dataSetReader.GetNextRow() != null)
        {
          excel.WriteDataSet(dataSetReader.DataSet);
          recCount++;

          if (anEntry.ExcelMaxRecords > 0 && recCount >= anEntry.ExcelMaxRecords)
          {
            excel.SaveFile();

            msg = string.Format(Tr.Translate("Excel file {0} has been created - {1} records. The number of rows is restricted to {2}"), Path.GetFileName(excel.FileName), recCount, anEntry.ExcelMaxRecords);
            DebugProcess(anEntry, msg, null, LogLevelDepth.Information);

            recCount = 0;
            fileCounter++;
            excel = null;
            return;
          }
        }

        if (excel != null)
        {
          excel.SaveFile();
          msg = string.Format(Tr.Translate("Excel file {0} has been created - {1} records"), Path.GetFileName(excel.FileName), recCount);
          DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
        }
      }
      finally
      {
        dataSetReader.Close();
      }
    }

    private void OnProcessEntryByCode(ADIF_ExportEntry anEntry, String fileName)
    {
      AlfaMethod method = anEntry.Methods.FindByType("OnProcess");
      if (method == null || anEntry.Scheme.ExecutableClass == null)
        return;

      MethodInfo methodInfo = anEntry.Scheme.ExecutableClass.GetMethod(method.Name);
      if (methodInfo == null)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("The method {0} {1} {2} has not been found."), anEntry.Scheme.AssemblyName, anEntry.Scheme.AssemblyClass, method.Name));
      }

      string msg = string.Format(Tr.Translate("Execute code {0}.{1}.{2}"), anEntry.Scheme.AssemblyName, anEntry.Scheme.AssemblyClass, methodInfo.Name);
      DebugProcess(anEntry, msg, null, LogLevelDepth.Information);

      AlfaDataSet result = methodInfo.Invoke(anEntry.Scheme.Executable, new object[] { this, anEntry }) as AlfaDataSet;
      if (result == null)
        return;

      ADIF_ExcelConnector excel = new ADIF_ExcelConnector(Cntx.ModelSource);
      excel.CreateExportFile(anEntry, result, fileName, args.UserArgs, 0);
      excel.WriteDataSet(result);
      excel.SaveFile();
      msg = string.Format(Tr.Translate("Excel file {0} has been created - {1} records"), Path.GetFileName(excel.FileName), result.Count);
      DebugProcess(anEntry, msg, null, LogLevelDepth.Information);
    }
  }
}
