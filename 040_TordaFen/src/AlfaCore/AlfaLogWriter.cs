/*
 * Writes tab-separated log entries (UTC timestamp, translated entry type, message) to a file, a
 * caller-supplied stream, an in-memory buffer, and optionally the console. Settings come from the
 * properties or from SetFromCommandLineArguments and must be set before Open. Open resolves the
 * file name and directory and falls back to defaults. It then either deletes the old file or
 * prunes aged entries, and opens a StreamWriter in append mode. Every Write variant ends in
 * Write(string, string) or DirectWrite, and neither touches a file while writer is null; Close
 * sets it back to null.
 */
using System;
using System.IO;
using QuanoLix;


namespace AlfaCore
{
    public class AlfaLogWriter : IAlfaLogWriter
    {
        protected string fileName = "";
        protected string filePath = "";
        protected bool bAppend = true;
        /// <summary>
        /// Int32.MinValue is the "clear-up off" marker; Open prunes entries only when this has been
        /// changed and append mode is on.
        /// </summary>
        protected int clearUpDays = Int32.MinValue;
        /// <summary>
        /// Format of the UTC timestamp appended to the default file name, giving names such as
        /// Tool_&lt;yyyyMMdd_HHmmss&gt;.log.
        /// </summary>
        protected string dtFileAppendixFormat = "_yyyyMMdd_HHmmss";
        /// <summary>
        /// Placeholders are timestamp, entry type and message. ClearUpFile reads the timestamp back
        /// as the first tab-separated field, so a format that moves it breaks pruning.
        /// </summary>
        protected string entryFormat = "{0}\t{1}\t{2}";
        protected bool bAutoFlush = true;
        /// <summary>
        /// Accumulates warning texts raised during Open, because at that point the file writer is
        /// not yet available to record them.
        /// </summary>
        protected string warnings = "";
        /// <summary>
        /// Null means closed; IsOpen, Close, Flush and the Write methods all test this.
        /// </summary>
        protected StreamWriter writer;
        protected bool bVerbose;
        protected bool bWriteConsole;

        // Constructor
        public AlfaLogWriter()
        {
        }

        // Static methods
        public static AlfaNameValueCollection GetCommandLineArguments()
        {
            // Keys here must match the names read back in SetFromCommandLineArguments; the values
            // are help texts only.
            AlfaNameValueCollection opts = new AlfaNameValueCollection(8);
            opts.Add("logpath", "<log file path> (*default is execution path*)");
            opts.Add("logfile", "<log file name> (*default is application name + timestamp + '.log'*)");
            opts.Add("nologappend", "(*this option is only evaluated if -logfile is defined. If set, a new log file is created for each execution*)");
            opts.Add("logverbose", "(*turns on extended logging mode*)");
            opts.Add("logclear", "<number of days> (*default is off*)");
            return opts;
        }

        // Properties
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public bool IsAppendMode
        {
            get { return bAppend; }
            set { bAppend = value; }
        }

        public bool IsAutoFlush
        {
            get { return bAutoFlush; }
            set { bAutoFlush = value; }
        }

        public bool IsOpen
        {
            get { return this.writer != null; }
        }

        public bool IsVerboseMode
        {
            get { return bVerbose; }
            set { bVerbose = value; }
        }

        public bool WriteConsole
        {
            get { return bWriteConsole; }
            set { bWriteConsole = value; }
        }

        public int ClearUpDays
        {
            get { return clearUpDays; }
            set { clearUpDays = value; }
        }

        public string EntryFormat
        {
            get { return entryFormat; }
            set { entryFormat = value; }
        }

        public string DateTimeFileAppendixFormat
        {
            get { return dtFileAppendixFormat; }
            set { dtFileAppendixFormat = value; }
        }

        public string Warnings
        {
            get { return warnings; }
        }

        // Methods
        public virtual void SetFromCommandLineArguments(AlfaNameValueCollection args)
        {
            // Each option is applied only when present, so absent options keep the current field
            // values.
            string aPath = args["logpath"];
            if (aPath != null)
                filePath = aPath;

            string aName = args["logfile"];
            if (aName != null)
                fileName = aName;

            string nolog = args["nologappend"];
            if (nolog != null)
            {
                // An empty value or "TRUE" (any case) turns append mode off; any other value turns
                // it back on.
                string b = Convert.ToString(nolog).Trim();
                if (String.IsNullOrEmpty(b))
                    bAppend = false;
                else if (b.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase))
                    bAppend = false;
                else
                    bAppend = true;
            }

            string aClear = args["logclear"];
            if (aClear != null)
            {
                try
                {
                    // A value that does not parse as an integer is logged at debug level and
                    // leaves clearUpDays unchanged, so clear-up stays as it was.
                    clearUpDays = Convert.ToInt32(aClear);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
            }

            string aVerbose = args["logverbose"];
            if (aVerbose != null)
            {
                // Same rule as nologappend: an empty value or "TRUE" enables verbose mode, and
                // anything else disables it.
                string b = Convert.ToString(aVerbose).Trim();
                if (String.IsNullOrEmpty(b))
                    this.bVerbose = true;
                else if (b.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase))
                    this.bVerbose = true;
                else
                    this.bVerbose = false;
            }
        }

        public void Open()
        {
            // With no configured name, a timestamped default is used, so each run gets its own
            // file.
            if (fileName == "")
                fileName = this.GetLogFileDefaultNameWithTimeStamp();
            
            // A directory inside the file name takes precedence over any configured FilePath.
            if (!String.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
                filePath = Path.GetDirectoryName(fileName);

            // Captured before the path is rewritten; only its Name part is used later, combined
            // with the final directory.
            FileInfo fInfo = new FileInfo(fileName);

            if (string.IsNullOrEmpty(filePath))
                filePath = GetLogFileDefaultPath();
            // A missing directory is not created. The default path is used instead, and the
            // warning reaches only the console (if WriteConsole is set) and Warnings, since writer
            // is still null.
            if (!Directory.Exists(filePath))
            {
                string newFilePath = GetLogFileDefaultPath();
                string wrn = string.Format(Tr.Translate("The configured log file path {0} has not been found. The default value {1} is used."), filePath, newFilePath);
                this.WriteWarning(wrn);
                warnings += wrn;

                filePath = newFilePath;
            }
            fileName = Path.Combine(filePath, fInfo.Name);

            string clearUpMsg = "";
            Exception clearUpEx = null;

            // Non-append mode is achieved by deleting the old file; the StreamWriter below always
            // appends. A failed delete is only logged, so writing then continues at the end of the
            // old file.
            if (!bAppend)
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
            }
            else if ((clearUpDays != Int32.MinValue) && bAppend)
            {
                try
                {
                    // Clear-up errors are kept rather than thrown, so the log still opens; they
                    // are reported below only after the writer exists.
                    clearUpMsg = this.ClearUpFile();
                }
                catch(Exception ex)
                {
                    clearUpEx = ex;
                }
            }

            writer = new StreamWriter(fileName, true);
            writer.AutoFlush = bAutoFlush;

            // Clear-up results are written only in verbose mode, once the writer exists.
            if (this.IsVerboseMode)
            {
                if (clearUpEx != null)
                    WriteError(clearUpEx);
                if (clearUpMsg != "")
                    WriteInfo(clearUpMsg);
            }
        }

        public virtual string Open(string logFileName)
        {
            fileName = logFileName;
            Open();
            // Returns the resolved full path, which can differ from the argument after the
            // directory fallback.
            return fileName;
        }

        public virtual void Open(Stream strm)
        {
            // fileName is not changed here. Flush treats an empty fileName as the stream case and
            // flushes in place instead of reopening a file.
            this.writer = new StreamWriter(strm);
            this.writer.AutoFlush = bAutoFlush;
        }

        public virtual void OpenInMemory(int iCapacity)
        {
            MemoryStream mstrm = new MemoryStream(iCapacity);
            Open(mstrm);
        }

        /// <summary>
        /// Expects a writer from OpenInMemory with fileName empty, so Flush keeps the stream open.
        /// The stream is rewound to read everything written, then Close releases the writer and its
        /// stream.
        /// </summary>
        public virtual string CloseInMemory()
        {
            Flush();
            writer.BaseStream.Position = 0;
            StreamReader strmr = new StreamReader(writer.BaseStream);
            string txt = strmr.ReadToEnd();
            Close();
            return txt;
        }

        public string Open(string logFileName, bool append)
        {
            bAppend = append;
            fileName = logFileName;
            Open();
            return fileName;
        }

        public void Close()
        {
            if (writer == null)
                return;
            writer.Close();
            writer = null;
        }

        public void Flush()
        {
            if (writer == null)
                return;
            // Stream-backed writers are flushed in place. File-backed writers are closed and
            // reopened in append mode, so all buffered text is on disk after each Flush.
            if (fileName == "")
            {
                writer.Flush();
                return;
            }
            writer.Close();
            writer = new StreamWriter(fileName, true);
            writer.AutoFlush = bAutoFlush;
        }

        protected virtual string GetLogFileDefaultName()
        {
            // Strips up to two extensions, the second only when it is ".vshost". For example,
            // "Tool.vshost.exe" becomes "Tool.vshost", then "Tool", giving "Tool.log".
            string rslt = AppDomain.CurrentDomain.FriendlyName;
            FileInfo fInfo;
            fInfo = new FileInfo(rslt);
            if (fInfo.Extension != "")
                rslt = rslt.Substring(0, rslt.LastIndexOf(fInfo.Extension));
            fInfo = new FileInfo(rslt);
            if (fInfo.Extension == ".vshost")
                rslt = rslt.Substring(0, rslt.LastIndexOf(fInfo.Extension));
            rslt += ".log";
            return rslt;
        }

        protected virtual string GetLogFileDefaultPath()
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                string tryPath = Path.Combine("Runtime", "tmp");
                // String concatenation assumes BaseDirectory ends with a separator. Any exception
                // falls through to the bare base directory.
                if (Directory.Exists(basePath + tryPath))
                    return basePath + tryPath;
                else
                    return basePath;
            }
            catch (Exception)
            { }
            return basePath;
        }

        protected virtual string GetLogFileDefaultNameWithTimeStamp()
        {
            // Same stripping as GetLogFileDefaultName, then the UTC timestamp in
            // dtFileAppendixFormat is inserted before ".log".
            string rslt = AppDomain.CurrentDomain.FriendlyName;
            FileInfo fInfo;
            fInfo = new FileInfo(rslt);
            if (fInfo.Extension != "")
                rslt = rslt.Substring(0, rslt.LastIndexOf(fInfo.Extension));
            fInfo = new FileInfo(rslt);
            if (fInfo.Extension == ".vshost")
                rslt = rslt.Substring(0, rslt.LastIndexOf(fInfo.Extension));
            rslt = rslt + GetDateTimeString(DateTime.Now, dtFileAppendixFormat) + ".log";
            return rslt;
        }

        protected virtual string GetTempFileName(string fileName)
        {
            var fInfo = new FileInfo(fileName);
            string fName = fInfo.Name;
            string ext = fInfo.Extension;
            if (ext != "")
                fName = fName.Substring(0, fName.LastIndexOf(ext));
            // The unique id goes between name and extension ("app.log" becomes "app<id>.log") in
            // the same directory, so File.Replace in ClearUpFile works within one folder.
            string id = AlfaGuid.New();
            fName += id;
            fName += ext;
            fName = Path.Combine(fInfo.DirectoryName, fName);
            return fName;
        }

        protected virtual string ClearUpFile()
        {
            if (!File.Exists(fileName))
                return string.Format(Tr.Translate("Log Deletion: The file {0} does not exist. No entries with dates older than {1} have been processed."), fileName, clearUpDays);

            string nextLine = "";
            // Boundary is the current UTC time minus clearUpDays. Entries at or before it count as
            // expired; for clearUpDays = 7, anything 7 or more days old is removed.
            DateTime upperBoundary = DateTime.Now.ToUniversalTime();
            upperBoundary = upperBoundary.AddDays(-1 * clearUpDays);

            string tempFileName = "";
            int iNrOfDeleted = 0;
            using (var sReader = new System.IO.StreamReader(fileName))
            {
                // Assumes entries are in time order. Expired lines are counted until the first
                // newer entry is found; from that line on, the rest of the file is copied to a
                // temp file. Lines whose timestamp does not parse are passed over, so they are
                // neither counted nor copied.
                while ((nextLine = sReader.ReadLine()) != null)
                {
                    string[] splits = nextLine.Split(new char[] { '\t' });
                    if (splits.Length == 0)
                        continue;
                    string dtStr = splits[0];
                    DateTime dt = DateTime.MinValue;
                    try
                    {
                        dt = GetDateTime(dtStr);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                    if (dt == DateTime.MinValue)
                        continue;

                    if (dt > upperBoundary)
                    {
                        // With nothing expired, no temp file is written and the original stays
                        // untouched.
                        if (iNrOfDeleted > 0)
                        {
                            tempFileName = GetTempFileName(fileName);

                            using (var sWriter = new System.IO.StreamWriter(tempFileName))
                            {
                                sWriter.WriteLine(nextLine);
                                while ((nextLine = sReader.ReadLine()) != null)
                                    sWriter.WriteLine(nextLine);
                            }
                        }
                        break;
                    }
                    else
                        iNrOfDeleted++;
                }
            }

            // If every dated line expired, the whole file is deleted. Otherwise the temp copy
            // replaces the original without a backup.
            if (tempFileName == "" && iNrOfDeleted > 0)
                File.Delete(fileName);
            else if (tempFileName != "")
                File.Replace(tempFileName, fileName, null);

            return string.Format(Tr.Translate("Log Deletion: {0} entries with dates older than {1} have been removed."), iNrOfDeleted, clearUpDays);
        }

        protected virtual string GetDateTimeString(DateTime dt)
        {
            if (dt == DateTime.MinValue)
                return "";
            // MinValue is written as an empty timestamp. Other values are converted to UTC in XML
            // format, which GetDateTime parses back during clear-up.
            return System.Xml.XmlConvert.ToString(dt, System.Xml.XmlDateTimeSerializationMode.Utc);
        }

        protected virtual DateTime GetDateTime(string dtStr)
        {
            return System.Xml.XmlConvert.ToDateTime(dtStr, System.Xml.XmlDateTimeSerializationMode.Utc);
        }

        protected virtual string GetDateTimeString(DateTime dt, string fmt)
        {
            if (dt == DateTime.MinValue)
                return "";
            // Used for file-name suffixes; converts to UTC before applying the custom format.
            return dt.ToUniversalTime().ToString(fmt);
        }

        public virtual void Write(string anEntryTypeStr, string aMessage)
        {
            // The console line and the file line each take their own DateTime.Now, and the console
            // is written even when no writer is open.
            if (this.bWriteConsole)
                Console.WriteLine(string.Format(entryFormat, GetDateTimeString(DateTime.Now), anEntryTypeStr, aMessage));
            if (writer == null)
                return;
            writer.WriteLine(entryFormat, GetDateTimeString(DateTime.Now), anEntryTypeStr, aMessage);
        }

        public virtual void DirectWrite(System.DateTime aTime, string aType, string aMessage)
        {
            // Uses the caller's timestamp and formats the entry once for both console and file.
            var txt = string.Format(entryFormat, GetDateTimeString(aTime), aType, aMessage);
            if (this.bWriteConsole)
                Console.WriteLine(txt);
            if (writer != null)
                writer.WriteLine(txt);
        }

        public virtual void Write(AlfaLogEntryType anEntryType, string aMessage)
        {
            // Labels pass through Tr.Translate, so the type field in the file depends on the
            // active translation. Values without a case write nothing.
            switch (anEntryType)
            {
                case AlfaLogEntryType.ERROR:
                    Write(Tr.Translate("ERROR"), aMessage);
                    break;
                case AlfaLogEntryType.WARNING:
                    Write(Tr.Translate("WARNING"), aMessage);
                    break;
                case AlfaLogEntryType.INFO:
                    Write(Tr.Translate("INFO"), aMessage);
                    break;
                // NONE entries carry an empty type field.
                case AlfaLogEntryType.NONE:
                    Write("", aMessage);
                    break;
                case AlfaLogEntryType.BEGIN:
                    Write(Tr.Translate("BEGIN"), aMessage);
                    break;
                case AlfaLogEntryType.END:
                    Write(Tr.Translate("END"), aMessage);
                    break;
            }
        }

        public virtual void WriteInfo(string anEntry)
        {
            // Uses the label "INFORMATION", unlike Write(AlfaLogEntryType.INFO), which uses
            // "INFO".
            Write(Tr.Translate("INFORMATION"), anEntry);
        }

        public virtual void WriteWarning(string anEntry)
        {
            Write(Tr.Translate("WARNING"), anEntry);
        }

        public virtual void WriteError(string anEntry)
        {
            Write(Tr.Translate("ERROR"), anEntry);
        }

        public virtual void WriteError(Exception ex)
        {
            this.Write(Tr.Translate("ERROR"), GetExceptionText(ex));
        }

        public string GetExceptionText(Exception ex)
        {
            string rslt = "";
            // Follows InnerException to the innermost exception and returns only its message and
            // stack trace, each ending in CRLF. Outer messages are not included, and a null
            // exception gives "".
            while (ex != null)
            {
                if (ex.InnerException == null)
                {
                    rslt += ex.Message + "\r\n";
                    rslt += ex.StackTrace + "\r\n";
                    break;
                }
                ex = ex.InnerException;
            }
            return rslt;
        }

    }
}
